using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Display strings of one clan role (from the role strings asset): its name, description, icon
/// and the text of each permission it grants.
/// </summary>
[Serializable]
public class RoleInfo
{
	[Serializable]
	public class PermissionInfo
	{
		/// <summary>
		/// The Permission value as an int.
		/// </summary>
		public int key;
		public string description;
	}

	/// <summary>
	/// The Role value as an int.
	/// </summary>
	public int key;
	public string name;
	public string description;
	public Sprite icon;
	public List<PermissionInfo> permissions = new List<PermissionInfo>();
}
