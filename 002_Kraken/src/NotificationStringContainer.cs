using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// How each toast type is shown: its texts, icon and whether it is shown at all.
/// </summary>
[Serializable]
public class NotificationStringContainer : ScriptableObject
{
	[Serializable]
	public class ToastEntry
	{
		public ToastType type;
		public ToastNotificationDefinition definition = new ToastNotificationDefinition();
	}

	public List<ToastEntry> toasts = new List<ToastEntry>();

	/// <summary>
	/// The definition of the toast type; a type without an entry is shown with its name as title
	/// and no text.
	/// </summary>
	public ToastNotificationDefinition GetToastDefinition(ToastType type)
	{
		if (toasts != null)
		{
			foreach (var toast in toasts)
			{
				if (toast != null && toast.definition != null && toast.type.Equals(type))
				{
					return toast.definition;
				}
			}
		}
		var definition = new ToastNotificationDefinition();
		string title = type.ToString().Replace('_', ' ');
		definition.singular.title = title;
		definition.singular.body = string.Empty;
		definition.plural.title = title;
		definition.plural.body = string.Empty;
		definition.stack.title = title;
		definition.stack.body = string.Empty;
		return definition;
	}
}
