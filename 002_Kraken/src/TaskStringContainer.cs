using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Default titles of each kind of task (quest class), singular and plural.
/// </summary>
[Serializable]
public class TaskStringContainer : ScriptableObject
{
	[Serializable]
	public class TaskStrings
	{
		/// <summary>Name of the quest class, e.g. "CityQuest".</summary>
		public string questClass;
		public string taskDefaultTitle;
		public string taskDefaultTitlePlural;
	}

	public List<TaskStrings> tasks = new List<TaskStrings>();

	/// <summary>
	/// The titles of the quest class; a class without an entry is titled after its name
	/// ("CityTimerQuest" gives "City Timer Quest" and "City Timer Quests").
	/// </summary>
	public TaskStrings GetTaskStrings(Type questClass)
	{
		string className = questClass != null ? questClass.Name : null;
		if (tasks != null && className != null)
		{
			foreach (var task in tasks)
			{
				if (task != null && task.questClass == className)
				{
					return task;
				}
			}
		}
		string title = className == null ? "Task" : SplitWords(className);
		return new TaskStrings { questClass = className, taskDefaultTitle = title, taskDefaultTitlePlural = title + "s" };
	}

	public TaskStrings GetTaskStrings(BaseQuest quest)
	{
		return GetTaskStrings(quest != null ? quest.GetType() : null);
	}

	public TaskStrings GetTaskStrings(QuestType? questType)
	{
		return GetTaskStrings(questType.HasValue ? BaseQuest.GetQuestClassByType(questType.Value) : null);
	}

	static string SplitWords(string name)
	{
		var builder = new System.Text.StringBuilder();
		for (int i = 0; i < name.Length; i++)
		{
			if (i > 0 && char.IsUpper(name[i]) && !char.IsUpper(name[i - 1]))
			{
				builder.Append(' ');
			}
			builder.Append(name[i]);
		}
		return builder.ToString();
	}
}
