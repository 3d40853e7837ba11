namespace JALMELIO.Prerequisite
{
    /// <summary>
    /// What a prerequisite node is. Sets (SET, ALL_OF / SET_ALL, ANY_ONE_OF / SET_ANY_ONE) hold
    /// other nodes; the rest compare one value, looked up by id, with an operand.
    /// </summary>
    public enum PrerequisiteType
    {
        VALUE,
        REQUIREMENT,
        BUILDING,
        RESEARCH,
        UPGRADE,
        LEVEL,
        STAT,
        SKILL,
        ITEM,
        QUEST,
        ACHIEVEMENT,
        HERO_RANK,
        CLAN_LEVEL,

        /// <summary>All of the nodes, as made by PrerequisiteSet.Merge.</summary>
        SET,
        ALL_OF,
        SET_ALL,
        ANY_ONE_OF,
        SET_ANY_ONE,
    }
}
