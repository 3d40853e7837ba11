/// <summary>
/// Maps a VariantType to its fixed asset string: BTN, ICON and POI give their constants, while NONE
/// and any other value give null.
/// </summary>
public class RewardAsset {
	public enum VariantType {
		NONE,
		BTN,
		ICON,
		POI,
	}

	public static readonly string ASSET_BTN = "Btn";
	public static readonly string ASSET_ICON = "Icon";
	public static readonly string ASSET_POI = "POI";

	public static string GetAssetVariantType(VariantType variant) {
		switch (variant) {
			case VariantType.BTN:
				return ASSET_BTN;
			case VariantType.ICON:
				return ASSET_ICON;
			case VariantType.POI:
				return ASSET_POI;
			default:
				return null;
		}
	}
}
