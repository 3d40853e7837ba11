/// <summary>
/// The level a dragon's experience falls in (lower) and the next one (upper, null at the top),
/// with their level numbers.
/// </summary>
public class HeroLevelRange
{
	public int upperId;
	public HeroLevelCurveItem upperLevel;
	public int lowerId;
	public HeroLevelCurveItem lowerLevel;

	public HeroLevelRange(int upperId, HeroLevelCurveItem upperLevel, int lowerId, HeroLevelCurveItem lowerLevel)
	{
		this.upperId = upperId;
		this.upperLevel = upperLevel;
		this.lowerId = lowerId;
		this.lowerLevel = lowerLevel;
	}

	/// <summary>
	/// No levels known.
	/// </summary>
	public static HeroLevelRange Empty()
	{
		return new HeroLevelRange(0, null, 0, null);
	}
}
