using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The game's asset store: asset names are built from a channel and parts joined by "_" (for
/// example GetAssetName(AssetChannel.CityBuilding, "Farm", "3") gives "CityBuilding_Farm_3"),
/// each channel's assets live in the bundle named like the channel in lower case, and the helpers
/// below name the icons, prefabs and string containers the screens ask for.
/// </summary>
public class AssetStore : BaseAssetStore {

    /// <summary>
    /// Joins the parts and marks where the bundle part of a name ends. Some helpers also glue two
    /// values into one part with it (reward type and id, building id and level), so the result has
    /// the same shape as separate parts.
    /// </summary>
    private const string SEPARATOR = "_";
    private const string DEFAULT = "Default";

    /// <summary>
    /// Lets callers name the "no channel" value as AssetStore.AssetChannel.None.
    /// </summary>
    public static class AssetChannel {
        /// <summary>
        /// Inside AssetStore the simple name AssetChannel means this nested class, which hides the
        /// enum; that is why the members below spell the enum as global::AssetChannel.
        /// </summary>
        public const global::AssetChannel None = global::AssetChannel.None;
    }

    /// <summary>
    /// Hides the base Instance with a typed one. The cast throws InvalidCastException when the
    /// shared instance is some other BaseAssetStore, and gives null when none is set.
    /// </summary>
    public static new AssetStore Instance {
        get { return (AssetStore)_instance; }
    }

    /// <summary>
    /// The asset configuration is read once, when the store is built.
    /// </summary>
    public AssetStore()
        : base(AssetConfig.instance) {
    }

    // ------------ Names ------------

    public static string GetChannelName(global::AssetChannel channel) {
        // Gives the enum member's name, so the first part of a name is spelled as in AssetChannel,
        // for example CityBuilding.
        return channel.ToStringCached();
    }

    /// <summary>
    /// Joins the channel and the non-empty parts with "_".
    /// </summary>
    public static string GetAssetName(global::AssetChannel channel, string name, string subName = null, string variant = null) {
        // Missing parts are dropped rather than left as empty segments: GetAssetName(UI,
        // "ChestIcon", "Default", null) gives UI_ChestIcon_Default, and a null name with subName
        // "Icon" gives UI_Icon.
        return Join(channel, new object[] { name, subName, variant });
    }

    /// <summary>
    /// Same naming for parts of any type (ids, levels, ranks).
    /// </summary>
    public string GetAssetName(global::AssetChannel channel, params object[] parts) {
        // Calls whose parts are all strings, up to three, bind to the static overload; calls with
        // ints or other values bind here. Both go through Join, so GetAssetName(Troop, "Icon", 12,
        // 3) gives Troop_Icon_12_3, the same as the strings "12" and "3" would.
        return Join(channel, parts);
    }

    private static string Join(global::AssetChannel channel, IEnumerable<object> parts) {
        // The channel always comes first, even when every part is empty, so Troop with no parts
        // gives just Troop.
        var names = new List<string> { GetChannelName(channel) };
        if (parts != null) {
            foreach (var part in parts) {
                // Each part is converted with ToString. A null part, or one that converts to an
                // empty string, is skipped.
                string text = part == null ? null : part.ToString();
                if (!string.IsNullOrEmpty(text)) {
                    names.Add(text);
                }
            }
        }
        return string.Join(SEPARATOR, names);
    }

    protected override string GetBundleNameForAsset(string assetName) {
        // An ordinal search, so the current culture cannot change the match.
        int separator = assetName.IndexOf(SEPARATOR, StringComparison.Ordinal);
        // The bundle is the text before the first "_", in lower case: CityBuilding_Farm_3 gives
        // citybuilding. A name with no "_", or one that starts with it (index 0), is used whole,
        // in lower case.
        return (separator > 0 ? assetName.Substring(0, separator) : assetName).ToLowerInvariant();
    }

    // ------------ Plain access ------------

    public T GetAsset<T>(object caller, global::AssetChannel channel, string name, string subName = null, string variant = null) where T : Object {
        // Synchronous load by the composed name; what a missing asset returns is up to the base
        // store.
        return GetAsset<T>(caller, GetAssetName(channel, name, subName, variant));
    }

    /// <summary>
    /// For callers that leave the type to the callback: the asset is a prefab.
    /// </summary>
    public void GetAssetAsync(object caller, string assetName, Action<GameObject> callback) {
        GetAssetAsync<GameObject>(caller, assetName, callback, null);
    }

    public LoadingStatus GetAssetInBackgroundWithProgress<T>(object caller, global::AssetChannel channel, string name, Action<T> callback) where T : Object {
        // Only the name part is used here; there is no subName or variant.
        return GetAssetInBackgroundWithProgress<T>(caller, GetAssetName(channel, name), callback);
    }

    /// <summary>
    /// Loads every asset of a channel; the callback gets them by full asset name.
    /// </summary>
    public Dictionary<string, LoadingStatus> GetAllChannelAssetsInBackgroundWithProgress<T>(object caller, global::AssetChannel channel, Action<Dictionary<string, T>> callback) where T : Object {
        // The short names from GetChannelAssetNames get the channel put in front here, so a tile
        // sprite id S becomes MapTerrain_S.
        var names = GetChannelAssetNames(channel).Select(name => GetAssetName(channel, name));
        return GetAssetsInBackgroundWithProgress<T>(caller, names, callback);
    }

    /// <summary>
    /// The short names of a channel's assets, as the game data lists them.
    /// </summary>
    private IEnumerable<object> GetChannelAssetNames(global::AssetChannel channel) {
        // A set, so a sprite shared by several tile types is requested only once.
        var result = new HashSet<object>();
        // Only MapTerrain yields names. For every other channel the set stays empty and nothing is
        // requested.
        if (channel == global::AssetChannel.MapTerrain) {
            var realmStore = Singleton<RealmStore>.Instance;
            // With no realm store or no current map, the set stays empty as well.
            RealmMap map = realmStore != null ? realmStore.currentWorldMap : null;
            if (map != null && map.serializedTileTypesList != null) {
                foreach (var tileType in map.serializedTileTypesList) {
                    result.Add(tileType.spriteId);
                }
            }
        }
        return result;
    }

    // ------------ String and style containers ------------

    public AttributeStringContainer GetAttributeStrings(object caller) {
        // The string and style containers are single UI-bundle assets loaded synchronously,
        // UI_AttributeStrings here. The getters below differ only in type and name.
        return GetAsset<AttributeStringContainer>(caller, global::AssetChannel.UI, "AttributeStrings");
    }

    public NotificationStringContainer GetNotificationStrings(object caller) {
        return GetAsset<NotificationStringContainer>(caller, global::AssetChannel.UI, "NotificationStrings");
    }

    public RoleStringContainer GetRolePermissionStrings(object caller) {
        return GetAsset<RoleStringContainer>(caller, global::AssetChannel.UI, "RolePermissionStrings");
    }

    public FontMaterialAssetContainer GetFontMaterials(object caller) {
        return GetAsset<FontMaterialAssetContainer>(caller, global::AssetChannel.UI, "FontMaterials");
    }

    public QuestAssetContainer GetQuestAssets(object caller) {
        return GetAsset<QuestAssetContainer>(caller, global::AssetChannel.UI, "QuestAssets");
    }

    // ------------ Rewards ------------

    private static string GetRewardAssetName(string kind, Reward.Type rewardType, int rewardId, SizeVarientSprite.Size size) {
        // Type and id form one part, so reward id 7 of some type T at size NONE is named
        // UI_RewardIcon_T_7. Any other size is added as its enum name: UI_RewardIcon_T_7_<size>.
        return GetAssetName(global::AssetChannel.UI, kind, rewardType.ToString() + SEPARATOR + rewardId,
            size == SizeVarientSprite.Size.NONE ? null : size.ToString());
    }

    public Sprite GetRewardIconAsset(object caller, Reward.Type rewardType, int rewardId, SizeVarientSprite.Size size = SizeVarientSprite.Size.NONE) {
        return GetAsset<Sprite>(caller, GetRewardAssetName("RewardIcon", rewardType, rewardId, size));
    }

    public void GetRewardIconAssetAsync(object caller, Reward.Type rewardType, int rewardId, SizeVarientSprite.Size size, Action<Sprite> callback, bool withDefault = false) {
        Sprite defaultSprite = withDefault ? GetAsset<Sprite>(caller, GetAssetName(global::AssetChannel.UI, "RewardIcon", DEFAULT)) : null;
        GetAssetAsync<Sprite>(caller, GetRewardAssetName("RewardIcon", rewardType, rewardId, size), callback, defaultSprite);
    }

    public Sprite GetRewardBtnAsset(object caller, Reward.Type rewardType, int rewardId, SizeVarientSprite.Size size) {
        return GetAsset<Sprite>(caller, GetRewardAssetName("RewardBtn", rewardType, rewardId, size));
    }

    public void GetRewardPOIAssetAsync(object caller, Reward.Type rewardType, int rewardId, Action<Sprite> callback) {
        // Goes to the realmbuilding bundle with no size part: RealmBuilding_POI_<type>_<id>.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.RealmBuilding, "POI", rewardType.ToString() + SEPARATOR + rewardId), callback);
    }

    public void GetTroopPOIAssetAsync(object caller, int troopId, int level, Action<Sprite> callback) {
        // Troop and level are separate parts: RealmTroop_POI_12_3 for troop 12 at level 3.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.RealmTroop, "POI", troopId, level), callback);
    }

    public void GetTentPOIAssetAsync(object caller, Action<Sprite> callback) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.RealmBuilding, "POI", "Tent"), callback);
    }

    // ------------ Troops and dragons ------------

    /// <summary>
    /// With withDefault, the channel's default icon stands in when the asked one is missing.
    /// </summary>
    private Sprite GetDefaultSprite(object caller, global::AssetChannel channel, string kind, bool withDefault) {
        return withDefault ? GetAsset<Sprite>(caller, GetAssetName(channel, kind, DEFAULT)) : null;
    }

    public void GetTroopIconAssetAsync(object caller, int troopId, int level, Action<Sprite> callback, bool withDefault = false) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Troop, "Icon", troopId, level), callback,
            GetDefaultSprite(caller, global::AssetChannel.Troop, "Icon", withDefault));
    }

    public void GetHeroListAssetAsync(object caller, int heroType, int heroRank, Action<Sprite> callback, bool withDefault = false) {
        HeroRank rank = null;
        var techTree = Singleton<TechTreeStore>.Instance.techTree;
        // Each level of the lookup is checked, so a missing tech tree, rank table or hero type
        // leads to the numeric name instead of an exception. TryGetValue leaves rank null when the
        // rank is absent.
        if (techTree != null && techTree.heroRanks != null && techTree.heroRanks.ContainsKey(heroType)) {
            techTree.heroRanks[heroType].TryGetValue(heroRank, out rank);
        }
        if (rank != null) {
            // A rank found in the tech tree names its sprite by displayedAsset.
            GetHeroListAssetAsync(caller, rank, callback, withDefault);
        } else {
            // The name comes from the raw numbers: Dragon_List_5_2 for hero type 5, rank 2.
            GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Dragon, "List", heroType, heroRank), callback,
                GetDefaultSprite(caller, global::AssetChannel.Dragon, "List", withDefault));
        }
    }

    public void GetHeroListAssetAsync(object caller, HeroRank heroRank, Action<Sprite> callback, bool withDefault = false) {
        // Needs a non-null heroRank; the other overload calls this only with a rank it found.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Dragon, "List", heroRank.displayedAsset), callback,
            GetDefaultSprite(caller, global::AssetChannel.Dragon, "List", withDefault));
    }

    public void GetHeroRankAssetAsync(object caller, int heroType, Action<Sprite> callback, bool withDefault = false) {
        // Named by hero type only, as in Dragon_Rank_5, so every rank of a type shares it.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Dragon, "Rank", heroType), callback,
            GetDefaultSprite(caller, global::AssetChannel.Dragon, "Rank", withDefault));
    }

    public void GetHeroTierAssetAsync(object caller, int heroTier, Action<Sprite> callback, bool withDefault = false) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Dragon, "Tier", heroTier), callback,
            GetDefaultSprite(caller, global::AssetChannel.Dragon, "Tier", withDefault));
    }

    // ------------ Items ------------

    private string GetItemAssetName(object itemKey) {
        return GetAssetName(global::AssetChannel.UI, "Item", itemKey);
    }

    public void GetItemAssetAsync(object caller, int itemId, Action<Sprite> callback, string defaultAssetName = null) {
        // defaultAssetName names another item sprite, so "Default" gives UI_Item_Default.
        Sprite defaultSprite = defaultAssetName != null ? GetAsset<Sprite>(caller, GetItemAssetName(defaultAssetName)) : null;
        GetAssetAsync<Sprite>(caller, GetItemAssetName(itemId), callback, defaultSprite);
    }

    public void GetItemAssetAsync(object caller, int itemId, Action<Sprite> callback, bool withDefault) {
        GetItemAssetAsync(caller, itemId, callback, withDefault ? DEFAULT : null);
    }

    public void GetItemAssetAsync(object caller, CounterUnit item, Action<Sprite> callback, string defaultAssetName = null) {
        if (item == null) {
            Sprite defaultSprite = defaultAssetName != null ? GetAsset<Sprite>(caller, GetItemAssetName(defaultAssetName)) : null;
            if (callback != null) {
                callback(defaultSprite);
            }
            return;
        }
        GetItemAssetAsync(caller, item.id, callback, defaultAssetName);
    }

    public void GetItemAssetAsync(object caller, CounterUnit item, Action<Sprite> callback, bool withDefault) {
        GetItemAssetAsync(caller, item, callback, withDefault ? DEFAULT : null);
    }

    // ------------ Equipment ------------

    /// <summary>
    /// The icon of an empty equipment slot.
    /// </summary>
    public Sprite GetDefaultEquipmentIcon(object caller, ExperienceUnitSlot slot) {
        // One empty-slot icon per slot, named after the slot's enum name:
        // UI_Equipment_Default_<slot>.
        return GetAsset<Sprite>(caller, GetAssetName(global::AssetChannel.UI, "Equipment", DEFAULT, slot.ToString()));
    }

    /// <summary>
    /// The icon of a piece of equipment; the slot's default icon when it has none.
    /// </summary>
    public void GetEquipmentAssetAsync(object caller, ExperienceUnit unit, ExperienceUnitSlot slot, Action<Sprite> callback) {
        Sprite defaultIcon = GetDefaultEquipmentIcon(caller, slot);
        if (unit == null) {
            if (callback != null) {
                callback(defaultIcon);
            }
            return;
        }
        // Named by the unit's id only; the slot does not enter the name.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.UI, "Equipment", unit.id), callback, defaultIcon);
    }

    // ------------ Story ------------

    /// <summary>
    /// A character's portrait for conversations and hints.
    /// </summary>
    public void GetConversationSpriteAsync(object caller, string characterName, Action<Sprite> callback) {
        // Named Story_Portrait_<name>. A null or empty name drops out and leaves Story_Portrait.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Story, "Portrait", characterName), callback);
    }

    // ------------ Chests, groups, research, buildings ------------

    public void GetChestPrefabAsync(object caller, string chestName, Action<GameObject> callback) {
        // UI_Chest_Default is loaded synchronously on every call and stands in for a missing
        // chest.
        GameObject defaultPrefab = GetAsset<GameObject>(caller, GetAssetName(global::AssetChannel.UI, "Chest", DEFAULT));
        GetAssetAsync<GameObject>(caller, GetAssetName(global::AssetChannel.UI, "Chest", chestName), callback, defaultPrefab);
    }

    public void GetDefaultChestPrefab(object caller, Action<GameObject> callback) {
        GetChestPrefabAsync(caller, DEFAULT, callback);
    }

    /// <summary>
    /// A chest's sprite; variant names one of its looks (e.g. "Icon"), null for the plain one.
    /// </summary>
    public void GetChestSpriteAsync(object caller, string chestName, Action<Sprite> callback, string variant = null) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.UI, "ChestIcon", chestName, variant), callback);
    }

    public void GetDefaultChestSprite(object caller, Action<Sprite> callback, string variant = null) {
        GetChestSpriteAsync(caller, DEFAULT, callback, variant);
    }

    public void GetGroupSpriteAsync(object caller, int groupAvatarId, Action<Sprite> callback) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.UI, "GroupAvatar", groupAvatarId), callback);
    }

    public void GetDefaultGroupSprite(object caller, Action<Sprite> callback) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.UI, "GroupAvatar", DEFAULT), callback);
    }

    /// <summary>
    /// A research sprite; variant names its state's look (e.g. "Locked", "Unlocked"), null for the plain one.
    /// </summary>
    public void GetResearchSpriteAsync(object caller, string assetName, Action<Sprite> callback, string variant = null) {
        // assetName comes right after the channel: Research_<assetName>_<variant>.
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.Research, assetName, variant), callback);
    }

    /// <summary>
    /// The city prefab of a building at a level: a prefab holding the building's controller. With
    /// withDefault, the default building stands in when the level has no prefab.
    /// </summary>
    public void GetCityBuildingPrefabAsync(object caller, int buildingId, int level, Action<GameObject> callback, bool withDefault = false) {
        BuildingController defaultBuilding = withDefault ? GetAsset<BuildingController>(caller, GetAssetName(global::AssetChannel.CityBuilding, DEFAULT)) : null;
        GetAssetAsync<BuildingController>(caller, GetAssetName(global::AssetChannel.CityBuilding, buildingId, level), building => {
            if (callback != null) {
                callback(building != null ? building.gameObject : null);
            }
        }, defaultBuilding);
    }

    /// <summary>
    /// Stands in for a land's art when nothing better is known (rubble, unknown buildings).
    /// </summary>
    public GameObject GetDefaultCityBuildingPrefab(object caller) {
        // Loads CityBuilding_Default_Structure synchronously through its CityStructureController;
        // returns null when that load gives nothing.
        var structure = GetAsset<CityStructureController>(caller, GetAssetName(global::AssetChannel.CityBuilding, DEFAULT, "Structure"));
        return structure != null ? structure.gameObject : null;
    }

    public void GetCityBuildingSpriteAsync(object caller, int buildingId, int level, Action<Sprite> callback) {
        GetAssetAsync<Sprite>(caller, GetAssetName(global::AssetChannel.CityBuilding, "Icon", buildingId + SEPARATOR + level), callback, GetDefaultCityBuildingSprite(caller));
    }

    public Sprite GetDefaultCityBuildingSprite(object caller) {
        return GetAsset<Sprite>(caller, GetAssetName(global::AssetChannel.CityBuilding, "Icon", DEFAULT));
    }
}
