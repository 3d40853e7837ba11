/// <summary>
/// Pair of neighbouring hero ranks around a shard count: the upper rank not yet reached and the
/// rank below it, each with its rank number. Empty() means no range was found.
/// </summary>
public struct HeroRankRange
{
    public int upperId;
    public HeroRank upperRank;

    public int lowerId;
    public HeroRank lowerRank;

    public HeroRankRange(int upperId, HeroRank upperRank, int lowerId, HeroRank lowerRank)
    {
        this.upperId = upperId;
        this.upperRank = upperRank;
        this.lowerId = lowerId;
        this.lowerRank = lowerRank;
    }

    public static HeroRankRange Empty()
    {
        HeroRankRange range = new HeroRankRange();
        range.upperId = 0;
        range.upperRank = null;
        range.lowerId = 0;
        range.upperRank = null;
        return range;
    }
}
