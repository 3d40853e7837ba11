/*
 * Rank list datum that shows the description of one role's permission, looked up in role strings
 * fetched from the asset store when the datum is built; Clean releases that query.
 */
using UnityEngine;

public class PermissionDatum : IRankDatum
{
	public int roleKey;

	public int permissionKey;

	public RoleStringContainer roleContainer;

	public string ReuseId => "Permission";

	public string DisplayName => string.Empty;

	public string DisplayValue
	{
		get
		{
			string result = string.Empty;
			RoleInfo roleInfo = roleContainer.getRoleInfo(roleKey);
			// If several permissions share the key, the last match wins; with no match the value
			// stays an empty string.
			for (int i = 0; i < roleInfo.permissions.Count; i++)
			{
				if (roleInfo.permissions[i].key == permissionKey)
				{
					result = roleInfo.permissions[i].description;
				}
			}
			return result;
		}
	}

	public Sprite DisplayIcon => null;

	public PermissionDatum(int roleKey, int permissionKey)
	{
		this.roleKey = roleKey;
		this.permissionKey = permissionKey;
		roleContainer = AssetStore.Instance.GetRolePermissionStrings(this);
	}

	public void Clean()
	{
		AssetStore.Instance.ClearQueriedAssets(this);
	}
}
