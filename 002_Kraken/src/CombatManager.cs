/*
 * Static wrappers that turn combat, scout and gathering requests into calls on the application's
 * single remote client. Each method packs its arguments into a string-keyed payload under
 * snake_case wire names, then hands the path, payload, callbacks and retry flag to
 * KrakenApplication.Instance.remoteClient.PerformRemoteCall. The methods return void, so callers
 * learn the outcome only through the success or failure callback. Methods whose success callback
 * takes a typed object instead of a JObject pass it through the inherited Wrap first; the rest
 * hand the callback over unchanged. The methods share no state and need no particular call order.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Linq;
using JALMELIO;

/// <summary>
/// Declares no fields and every member is static, so nothing is kept between calls.
/// </summary>
public class CombatManager : BaseManager
{
    /// <summary>
    /// Sends the integer exactly as passed under the key "timestamp", with no unit conversion done
    /// here.
    /// </summary>
    public static void UpdateCombatTimestamp(
        int timestamp,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "timestamp", timestamp }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/update_combat_timestamp",
                payload,
                success,
                failure,
                retry
            );
    }


    /// <summary>
    /// ViewScoutResult and ViewGatheringResult below build the same one-key "instance_id" payload
    /// and differ only in the endpoint path, so the same integer passed to the wrong method reaches
    /// a different endpoint.
    /// </summary>
    public static void ViewCombatResult(
        int instanceId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/view_combat_result",
                payload,
                success,
                failure,
                retry
            );
    }

    public static void ViewScoutResult(
        int instanceId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/view_scout_result",
                payload,
                success,
                failure,
                retry
            );
    }

    public static void ViewGatheringResult(
        int instanceId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/view_gathering_result",
                payload,
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// GetCombat, GetScout and GetGathering mirror the three View methods: the same "instance_id"
    /// payload, but a get_ path instead of view_.
    /// </summary>
    public static void GetCombat(
        int instanceId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/get_combat",
                payload,
                success,
                failure,
                retry
            );
    }

    public static void GetScout(
        int instanceId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/get_scout",
                payload,
                success,
                failure,
                retry
            );
    }

    public static void GetGathering(
        int instanceId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/get_gathering",
                payload,
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// Unlike the methods above, the payload carries two ids, instance and participant, and success
    /// expects a Combat rather than a JObject, so it is passed through the inherited Wrap before
    /// reaching the remote client.
    /// </summary>
    public static void GetSharedCombat(
        int instanceId,
        int participantId,
        RemoteSuccessCallback<Combat> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "instance_id", instanceId },
            { "participant_id", participantId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/get_shared_combat",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }

    /// <summary>
    /// Same pattern as GetSharedCombat, but the second id goes under "scouter_id" and success
    /// expects a ScoutResult, again adapted by Wrap.
    /// </summary>
    public static void GetSharedScoutResult(
        int instanceId,
        int scouterId,
        RemoteSuccessCallback<ScoutResult> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object> {
            { "instance_id", instanceId },
            { "scouter_id", scouterId }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/get_shared_scout_result",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }

    /// <summary>
    /// Only deletionHandle is required; each nullable instance id is added only when it has a
    /// value, so a null id leaves its key out of the payload entirely instead of sending a null.
    /// Example: RemoveResultNotice(7, scoutInstanceId: 3) sends deletion_handle 7 and
    /// scout_instance_id 3 and nothing else. The failure parameter is named onFailureCallback here,
    /// which matters to callers using named arguments.
    /// </summary>
    public static void RemoveResultNotice(
        long deletionHandle,
        int? combatInstanceId = null, int? scoutInstanceId = null, int? gatheringInstanceId = null,
        RemoteSuccessCallback<JObject> success = null,
        RemoteFailureCallback<JObject> onFailureCallback = null,
        bool retry = true)
    {
        var payload = new Dictionary<string, object>
        {
            { "deletion_handle", deletionHandle }
        };

        if (combatInstanceId.HasValue) {
            payload["combat_instance_id"] = combatInstanceId.Value;
        }

        if (scoutInstanceId.HasValue) {
            payload["scout_instance_id"] = scoutInstanceId.Value;
        }

        if (gatheringInstanceId.HasValue) {
            payload["gathering_instance_id"] = gatheringInstanceId.Value;
        }

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/remove_result_notice",
                payload,
                success,
                onFailureCallback,
                retry
            );
    }

    public static void RemoveResultNotices(
        IEnumerable<long> deletionHandles,
        IEnumerable<int> combatInstanceIds = null,
        IEnumerable<int> scoutInstanceIds = null,
        IEnumerable<int> gatheringInstanceIds = null,
        RemoteSuccessCallback<JObject> success = null,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        // A null or empty handle sequence short-circuits: no request is made, success, if given,
        // is invoked at once with null, and failure is never called, so success handlers must
        // accept a null JObject. Count() walks the whole sequence to get its size.
        if (deletionHandles == null || deletionHandles.Count() <= 0) {
            if (success != null) {
                success(null);
            }
            return;
        }

        // The sequences are placed in the payload as the IEnumerable objects given; nothing here
        // turns them into lists or arrays.
        Dictionary<string, object> payload = new Dictionary<string, object>() {
            { "deletion_handles", deletionHandles }
        };

        // As in RemoveResultNotice, a null id sequence omits its key, while an empty but non-null
        // one is still added.
        if (combatInstanceIds != null) {
            payload["combat_instance_ids"] = combatInstanceIds;
        }
        
        if (scoutInstanceIds != null) {
            payload["scout_instance_ids"] = scoutInstanceIds;
        }
        
        if (gatheringInstanceIds != null) {
            payload["gathering_instance_ids"] = gatheringInstanceIds;
        }
        
        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/remove_result_notices",
                payload,
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// Troops and heroes are nested dictionaries keyed by user id; both are turned into JSON text
    /// by JsonConvert before going into the payload, so the server receives strings, not nested
    /// objects. Example: troopsByUserId {5: {2: 100}} becomes the string {"5":{"2":100}}, with the
    /// integer keys written as JSON property names. targetType, side and biome are plain ints sent
    /// unchanged, and success expects CombatStats via Wrap.
    /// </summary>
    public static void GetTotalAttack(
        Dictionary<int, Dictionary<int, ulong>> troopsByUserId,
        Dictionary<int, List<int>> heroesByUserId,
        int targetType,
        int side,
        int biome,
        RemoteSuccessCallback<CombatStats> success,
        RemoteFailureCallback<JObject> failure = null, bool retry = true)
    {
        var payload = new Dictionary<string, object>()
        {
            { "troops_by_user_id", JsonConvert.SerializeObject(troopsByUserId) },
            { "heroes_by_user_id", JsonConvert.SerializeObject(heroesByUserId) },
            { "target_type", targetType },
            { "side", side },
            { "biome", biome }
        };

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/combat/get_total_attack",
                payload,
                Wrap(success),
                failure,
                retry
            );
    }
}
