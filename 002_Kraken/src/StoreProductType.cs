/// <summary>
/// How a store product is offered: a promotion, a promotion given free, or a package.
/// </summary>
public enum StoreProductType
{
	PACKAGE,
	PROMO,
	PROMO_GIFT,
}
