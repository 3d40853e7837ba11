using System.Collections.Generic;
using JALMELIO;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Realm actions the screens call: biome lookups for a tile, whether a march or a teleport is
/// possible, which map segments matter now, and the march, shield and teleport requests (through
/// WorldManager and PointsManager, with the activity indicator and default error handling).
/// </summary>
public class WorldService : AbstractPointsService
{
	/// <summary>
	/// The teleport item is cast as a spell of the same id.
	/// </summary>
	public const int TELEPORT_SPELL_ID = 1901000001;
	public const int TELEPORT_SPELL_LEVEL = 1;

	/*
	 * Biomes
	 */

	/// <summary>
	/// The biome id of a tile: its tile type's name looked up in the current world's biome list;
	/// 0 when unknown.
	/// </summary>
	public static int GetBiomeId(int x, int y)
	{
		var realmStore = Singleton<RealmStore>.Instance;
		World world = realmStore.CurrentWorld;
		RealmMap map = realmStore.currentWorldMap;
		if (world == null || world.biomes == null || map == null)
		{
			return 0;
		}

		RealmMapTileData tileData = map.GetTileData(x, y);
		if (tileData == null || tileData.tileType == null || tileData.tileType.name == null)
		{
			return 0;
		}

		return world.GetBiomeId(tileData.tileType.name);
	}

	public static int GetBiomeId(RealmCoordinate coordinate)
	{
		return GetBiomeId(coordinate.x, coordinate.y);
	}

	/// <summary>
	/// The current world's name for a biome id; an empty string when unknown.
	/// </summary>
	public static string GetBiomeName(int biomeId)
	{
		World world = Singleton<RealmStore>.Instance.CurrentWorld;
		if (world == null || world.biomes == null)
		{
			return string.Empty;
		}
		return world.GetBiomeName(biomeId) ?? string.Empty;
	}

	public static string GetBiomeName(int x, int y)
	{
		return GetBiomeName(GetBiomeId(x, y));
	}

	public static string GetBiomeName(RealmCoordinate coordinate)
	{
		return GetBiomeName(coordinate.x, coordinate.y);
	}

	/*
	 * Checks
	 */

	/// <summary>
	/// A march can go from the user's city to a tile on the same island or on an island the city's
	/// island lists as a destination.
	/// </summary>
	public static bool CanMarch(int x, int y, MarchType marchType)
	{
		var realmStore = Singleton<RealmStore>.Instance;
		Site userCity = realmStore.UserCitySite;
		RealmMap map = realmStore.currentWorldMap;
		if (userCity == null)
		{
			return false;
		}
		if (map == null)
		{
			return true;
		}

		RealmMapIsland? sourceIsland = map.GetIsland(userCity.x, userCity.y);
		RealmMapIsland? targetIsland = map.GetIsland(x, y);
		if (!sourceIsland.HasValue || !targetIsland.HasValue)
		{
			return false;
		}

		return sourceIsland.Value.CanReach(targetIsland.Value.id);
	}

	/// <summary>
	/// A city can move to a teleportable tile that nothing stands on and that its marches can
	/// reach.
	/// </summary>
	public static bool CanTeleport(RealmCoordinate coordinate)
	{
		var realmStore = Singleton<RealmStore>.Instance;
		RealmMap map = realmStore.currentWorldMap;
		if (map == null)
		{
			return false;
		}

		RealmMapTileData tileData = map.GetTileData(coordinate.x, coordinate.y);
		if (tileData == null || !tileData.teleportable)
		{
			return false;
		}
		if (tileData.parentTileX != -1 && tileData.parentTileY != -1)
		{
			return false;
		}
		if (map.IsOccupied(coordinate.x, coordinate.y) || realmStore.GetSiteAt(coordinate.x, coordinate.y) != null)
		{
			return false;
		}

		return CanMarch(coordinate.x, coordinate.y, MarchType.USER_CASTING);
	}

	/// <summary>
	/// A shield cannot go up while the user's own armies are out attacking or scouting.
	/// </summary>
	public static bool CanUserShield
	{
		get
		{
			foreach (March march in Singleton<RealmStore>.Instance.userMarches.Values)
			{
				if (march.returning)
				{
					continue;
				}
				switch (march.marchType)
				{
					case MarchType.USER_OFFENSIVE_STATIC:
					case MarchType.USER_SCOUTING:
					case MarchType.USER_RALLY_JOIN:
						return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// True when other players' defensive marches head for or stand in the user's city.
	/// </summary>
	public static bool IsUserReinforced()
	{
		int userId = UserStore.Instance.gameUser.userId;
		foreach (March march in Singleton<RealmStore>.Instance.marches.Values)
		{
			if (march.marchType == MarchType.USER_DEFENSIVE &&
				!march.OwnedByMe &&
				!march.returning &&
				march.destinationSiteObjectType == (int)SiteObjectType.PLAYER &&
				march.destinationSiteObjectId == userId)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// The segments under the realm camera (with its buffer) while the realm is shown, plus the
	/// user's city segment when asked for.
	/// </summary>
	public static HashSet<int> GetRelevantSegmentIds(bool alwaysIncludeUserCity)
	{
		var segmentIds = new HashSet<int>();
		var realmStore = Singleton<RealmStore>.Instance;
		World world = realmStore.CurrentWorld;
		if (world == null || world.segmentSize <= 0)
		{
			return segmentIds;
		}

		var navigation = SingletonBehaviour<NavigationController>.Instance;
		if (navigation != null && navigation.inRealmView && navigation.realmCameraController != null)
		{
			RealmRange range = navigation.realmCameraController.bufferRange;
			if (range.IsValid)
			{
				segmentIds.UnionWith(world.GetSegmentIds(range.Left, range.Bottom, range.Right, range.Top));
			}
		}

		if (alwaysIncludeUserCity)
		{
			Site userCity = realmStore.UserCitySite;
			if (userCity != null)
			{
				segmentIds.Add(world.GetSegmentId(userCity.x, userCity.y, true));
			}
		}

		return segmentIds;
	}

	/// <summary>
	/// Points the realm camera at the user's new march when the realm is on screen.
	/// </summary>
	public static void FollowUserMarchConditionally(March march)
	{
		if (march == null || !march.OwnedByMe)
		{
			return;
		}

		var navigation = SingletonBehaviour<NavigationController>.Instance;
		if (navigation == null || !navigation.inRealmView || navigation.realmCameraController == null)
		{
			return;
		}

		// The march may already have been replaced by a newer copy from the store.
		March current = march;
		Singleton<RealmStore>.Instance.marches.TryGetValue(march.key, out current);
		navigation.realmCameraController.FollowMarch(current ?? march, RealmHelper.OBJECT_ONSCREEN_OFFSET);
	}

	/*
	 * Requests
	 */

	/// <summary>
	/// Sends a scout to a site. The user's own shield is dropped by scouting, so that is confirmed
	/// first. On success the realm menu (and, when hideDialogs, every screen) closes and the camera
	/// follows the scout.
	/// </summary>
	public static void SendUserScoutingMarchCall(GameObject requestingController, Site site, bool hideDialogs)
	{
		if (site == null || !KrakenUtility.PreMarchCheck())
		{
			return;
		}

		System.Action scout = () =>
		{
			ActivityIndicatorController.StartActivityIndicator(requestingController, true);
			WorldManager.SendUserScoutingMarch(site.objectType, site.objectId, site.x, site.y,
				delegate(UserMarchPacket packet)
				{
					ActivityIndicatorController.StopActivityIndicator(requestingController);
					if (hideDialogs)
					{
						KrakenScreenController.Instance.HideAll();
					}
					else
					{
						KrakenScreenController.Instance.HideRealmMenu();
					}
					FollowUserMarchConditionally(packet != null ? packet.RequestMarch : null);
				},
				KrakenUtility.GetDefaultFailureCallback(requestingController));
		};
		KrakenUtility.ConfirmIfShielded("Scout", scout);
	}

	/// <summary>
	/// Calls a march back. Without callbacks the indicator is simply stopped on success and the
	/// default error handling runs on failure.
	/// </summary>
	public static void RecallUserMarchCall(GameObject requestingController, March march,
		RemoteSuccessCallback<JObject> success = null, RemoteFailureCallback<JObject> failure = null)
	{
		if (march == null || !march.recallable)
		{
			return;
		}

		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		WorldManager.RecallUserMarch((int)march.marchType, march.objectId,
			success ?? delegate(JObject data)
			{
				ActivityIndicatorController.StopActivityIndicator(requestingController);
			},
			failure ?? KrakenUtility.GetDefaultFailureCallback(requestingController));
	}

	/// <summary>
	/// Buys a march speed-up with points after the usual points confirmation.
	/// </summary>
	public static void SpeedupUserMarchCall(GameObject requestingController, March march,
		RemoteSuccessCallback<UserMarchPacket> success, RemoteFailureCallback<JObject> failure = null)
	{
		if (march == null || !march.speedable)
		{
			return;
		}

		string detail = string.Format("Speed up march to {0}", march.targetName);
		OperationContinueCallback speedup = () =>
		{
			ActivityIndicatorController.StartActivityIndicator(requestingController, true);
			PointsManager.BuyMarchSpeedup((int)march.marchType, march.objectId,
				success ?? delegate(UserMarchPacket data)
				{
					ActivityIndicatorController.StopActivityIndicator(requestingController);
				},
				failure ?? KrakenUtility.GetDefaultFailureCallback(requestingController));
		};
		ConfirmPoints(requestingController, march.speedupCost, "Speed Up", detail, speedup);
	}

	/// <summary>
	/// Uses a shield item on the user's city (an instant spell of the item's id at the city tile).
	/// </summary>
	public static void ApplyShieldCall(GameObject requestingController, int itemId)
	{
		Site userCity = Singleton<RealmStore>.Instance.UserCitySite;
		if (userCity == null)
		{
			return;
		}

		if (!CanUserShield)
		{
			KrakenScreenController.Instance.ShowAlertModal("Cannot Shield", "Your city cannot be shielded while your troops are out attacking or scouting.");
			return;
		}

		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		WorldManager.ApplyInstantSpell(itemId, userCity.x, userCity.y, null,
			delegate(JObject data)
			{
				ActivityIndicatorController.StopActivityIndicator(requestingController);
				KrakenScreenController.Instance.HideDialogs();
			},
			KrakenUtility.GetDefaultFailureCallback(requestingController));
	}

	/// <summary>
	/// Moves the user's city to a tile by casting the teleport spell there; the camera then follows
	/// the teleporting march.
	/// </summary>
	public static void TeleportCall(GameObject requestingController, RealmCoordinate coordinate)
	{
		if (!CanTeleport(coordinate))
		{
			KrakenScreenController.Instance.ShowAlertModal("Cannot Teleport", "Your city cannot be moved to this location.");
			return;
		}

		ActivityIndicatorController.StartActivityIndicator(requestingController, true);
		WorldManager.SendUserCastingMarch(coordinate.x, coordinate.y, TELEPORT_SPELL_ID, TELEPORT_SPELL_LEVEL,
			delegate(UserMarchPacket packet)
			{
				ActivityIndicatorController.StopActivityIndicator(requestingController);
				KrakenScreenController.Instance.HideAll();
				March march = packet != null ? packet.RequestMarch : null;
				SingletonBehaviour<NavigationController>.Instance.NavigateToRealm(null, () =>
				{
					FollowUserMarchConditionally(march);
				});
			},
			KrakenUtility.GetDefaultFailureCallback(requestingController));
	}
}
