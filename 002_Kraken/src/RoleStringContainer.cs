using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Name, description, icon and permission texts of each clan rank, by role key.
/// </summary>
[Serializable]
public class RoleStringContainer : ScriptableObject
{
	public List<RoleInfo> roles = new List<RoleInfo>
	{
		new RoleInfo { key = (int)Role.OWNER, name = "Leader", description = "Leads the clan.", permissions = PermissionTexts() },
		new RoleInfo { key = (int)Role.OFFICER, name = "Officer", description = "Helps lead the clan.", permissions = PermissionTexts() },
		new RoleInfo { key = (int)Role.MEMBER, name = "Member", description = "A member of the clan.", permissions = PermissionTexts() },
		new RoleInfo { key = (int)Role.PENDING, name = "Pending", description = "Asked to join the clan." },
	};

	/// <summary>
	/// The text of each permission; which of them a rank holds is the tech tree's to say.
	/// </summary>
	static List<RoleInfo.PermissionInfo> PermissionTexts()
	{
		string[] texts = { "Change members' ranks", "Remove members", "Accept join requests", "Update the clan topic", "Update the clan description", "Hand over the clan" };
		var permissions = new List<RoleInfo.PermissionInfo>();
		for (int key = 0; key < texts.Length; key++)
		{
			permissions.Add(new RoleInfo.PermissionInfo { key = key, description = texts[key] });
		}
		return permissions;
	}

	/// <summary>
	/// The info of the role; a role without an entry gets one named after the role.
	/// </summary>
	public RoleInfo getRoleInfo(int roleKey)
	{
		if (roles != null)
		{
			foreach (var role in roles)
			{
				if (role != null && role.key == roleKey)
				{
					return role;
				}
			}
		}
		string name = Enum.IsDefined(typeof(Role), roleKey) ? ((Role)roleKey).ToString() : roleKey.ToString();
		return new RoleInfo { key = roleKey, name = name.Substring(0, 1) + name.Substring(1).ToLowerInvariant(), description = string.Empty };
	}
}
