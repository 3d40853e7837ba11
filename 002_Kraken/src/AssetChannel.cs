/// <summary>
/// Families of bundled assets. An asset's name starts with its channel's name, and a channel's
/// assets are kept in the bundle of that name (in lower case).
/// </summary>
public enum AssetChannel {
    None,
    UI,
    City,
    CityBuilding,
    CityCharacter,
    Troop,
    Dragon,
    Research,
    Store,
    Story,
    Biome,
    BattleReport,
    QuestTheme,
    QuestRewardTier,
    AudioConfig,
    MapTerrain,
    MapFx,
    RealmBuilding,
    RealmDragon,
    RealmTroop,
}
