/// <summary>
/// Called when a store purchase went through, or when the player gave up on it.
/// </summary>
public delegate void PurchaseButtonCallback();
