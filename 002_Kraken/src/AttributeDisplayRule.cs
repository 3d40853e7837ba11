/// <summary>
/// How an attribute value is written out (AttributeDisplayRuleExtensions.ApplyRule).
/// </summary>
public enum AttributeDisplayRule
{
	DisplayInt,
	DisplayPercent,
	DisplayDecimal,
	DisplayUnscaledDecimal,
	DisplayTime,
	DisplayRate,
	DisplayRateMinutes,
	DisplayRateHours,
	DisplayUnlock,
	DisplayNothing,
}
