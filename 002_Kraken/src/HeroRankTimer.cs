/// <summary>
/// Records a hero rank timer: start and completion times, hero type and expected value.
/// </summary>
public class HeroRankTimer
{
    public int startDate;
    public int completionDate;
    public int heroType;
    public int expectedValue;
}
