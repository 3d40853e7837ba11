/*
 * Leaderboard data. One lists participants of a competition instance, for a class and division,
 * with score and rank. The other lists contributions to one participant with amount and rank. The
 * flags and group fields may be absent.
 */
using System.Collections.Generic;

public class CompetitionLeaderboard
{
    public int competitionInstanceId;
    public int classId;
    public int divisionId;
    public List<CompetitionLeaderboardItem> leaderboard;
}

public class CompetitionLeaderboardItem
{
    public int participantId;
    public long score;
    public int rank;
    public string participantName;
    /// <summary>
    /// Nullable, so a missing value stays distinct from false.
    /// </summary>
    public bool? isOwnParticipant;
    public int? groupId;
    public string groupTag;
}

public class CompetitionParticipantContributionLeaderboard
{
    public int competitionInstanceId;
    public int participantId;
    public int contributionScope;
    public List<CompetitionParticipantContributionLeaderboardItem> leaderboard;
}

public class CompetitionParticipantContributionLeaderboardItem
{
    public int contributionId;
    public long amount;
    public int rank;
    public string name;
    public bool? isOwnContribution;
    public int? groupId;
    public string groupTag;
}
