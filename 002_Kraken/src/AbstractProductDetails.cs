using System;
using System.Collections.Generic;

/// <summary>
/// A store product as the server describes it: id, texts, kind, art (title, reveal) and title
/// colours (0xRRGGBB). Subclasses tell what it gives.
/// </summary>
public abstract class AbstractProductDetails
{
	public string productId;
	public string productName;
	public string productDescription;
	public string contentTitle;
	public StoreProductType productType;

	public string titleAsset;
	public string revealAsset;
	public bool titleInBackground;
	public int titleTopColor;
	public int titleBottomColor;

	/// <summary>
	/// What buying it gives, as fixed rewards.
	/// </summary>
	public abstract List<Reward> AsRewardList();

	/// <summary>
	/// What buying it gives, with ranges where the amount is not fixed.
	/// </summary>
	public abstract List<RewardDescription> AsRewardDescriptionList();
}
