/*
 * Static wrappers for competition requests: each builds a payload of integer ids under snake_case
 * keys and forwards it with the caller's callbacks and retry flag to the application's remote
 * client. Every path here ends with a slash. GetActiveCompetitions sends no payload, while the
 * other methods take typed success callbacks and pass them through the inherited Wrap. The two
 * constants give names to values for parameters that are otherwise plain ints.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class CompetitionManager : BaseManager
{
    /// <summary>
    /// Names the value 0 for callers of GetLeaderboard, whose leaderboardType parameter is a plain
    /// int.
    /// </summary>
    public const int DEFAULT_LEADERBOARD_TYPE = 0;

    /// <summary>
    /// Names the value 0 for the plain-int contributionScope parameter of
    /// GetParticipantContributions.
    /// </summary>
    public const int PARTICIPANT_CONTRIBUTION_SCOPE_USER = 0;

    /// <summary>
    /// Uses the PerformRemoteCall overload without a payload argument, so only the path, callbacks
    /// and retry flag are passed.
    /// </summary>
    public static void GetActiveCompetitions(
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/competition/get_active_competitions/",
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// Success receives a ResponsePacket of UserCompetition after going through Wrap.
    /// </summary>
    public static void GetProgress(
        int competitionInstanceId,
        RemoteSuccessCallback<ResponsePacket<UserCompetition>> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "competition_instance_id", competitionInstanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/competition/get_progress/",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }

    /// <summary>
    /// All four ids are required and sent as given; leaderboardType has no default here even though
    /// DEFAULT_LEADERBOARD_TYPE exists.
    /// </summary>
    public static void GetLeaderboard(
        int competitionInstanceId,
        int classId,
        int divisionId,
        int leaderboardType,
        RemoteSuccessCallback<ResponsePacket<CompetitionLeaderboard>> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "competition_instance_id", competitionInstanceId },
            { "class_id", classId },
            { "division_id", divisionId },
            { "leaderboard_type", leaderboardType }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/competition/get_leaderboard/",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }

    /// <summary>
    /// Both CollectRewards overloads post to the same collect_rewards path; this one omits the
    /// "level" key and the next adds it, so which overload a call binds to decides whether a level
    /// reaches the server.
    /// </summary>
    public static void CollectRewards(
        int competitionInstanceId,
        int participantId,
        RemoteSuccessCallback<RewardCollectingPacket> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "competition_instance_id", competitionInstanceId },
            { "participant_id", participantId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/competition/collect_rewards/",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }

    public static void CollectRewards(
        int competitionInstanceId,
        int participantId,
        int level,
        RemoteSuccessCallback<RewardCollectingPacket> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "competition_instance_id", competitionInstanceId },
            { "participant_id", participantId },
            { "level", level }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/competition/collect_rewards/",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }
    
    /// <summary>
    /// Unlike GetProgress and GetLeaderboard, success here expects the leaderboard object directly
    /// rather than inside a ResponsePacket.
    /// </summary>
    public static void GetParticipantContributions(
        int competitionInstanceId,
        int participantId,
        int contributionScope,
        RemoteSuccessCallback<CompetitionParticipantContributionLeaderboard> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "competition_instance_id", competitionInstanceId },
            { "participant_id", participantId },
            { "contribution_scope", contributionScope }

        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/competition/get_participant_contributions/",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }
}
