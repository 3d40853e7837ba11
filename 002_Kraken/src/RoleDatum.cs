/*
 * Rank-list datum for one role key. The constructor looks up the role's name, description and icon
 * once, from strings queried under this instance, and Clean later clears that query. Every
 * instance shares the reuse id "Role".
 */
using UnityEngine;

public class RoleDatum : IRankDatum
{
	public int roleKey;

	public RoleStringContainer roleContainer;

	private RoleInfo roleInfo;

	public RoleDatum(int key)
	{
		roleKey = key;
		roleContainer = AssetStore.Instance.GetRolePermissionStrings(this);
		roleInfo = roleContainer.getRoleInfo(roleKey);
	}

	public string ReuseId
	{
		get
		{
			return "Role";
		}
	}

	public string DisplayName
	{
		get
		{
			return roleInfo.name;
		}
	}

	public string DisplayValue
	{
		get
		{
			return roleInfo.description;
		}
	}

	public Sprite DisplayIcon
	{
		get
		{
			return roleInfo.icon;
		}
	}

	public void Clean()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
	}
}
