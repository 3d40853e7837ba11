/*
 * Static wrappers that equip, clear, dispel and craft equipment through the application's remote
 * client. Enum arguments are cast to int before sending, so the server sees their numeric values,
 * and the optional hero type is sent only when present. Each call forwards the caller's JObject
 * callbacks and retry flag unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JALMELIO;

public class EquipmentManager : BaseManager
{

    /// <summary>
    /// equipmentType goes out as "slot_type" and slot as "slot", both as ints; together with the
    /// optional hero type they name where the equipment goes.
    /// </summary>
    public static void EquipEquipment(
        int equipmentId,
        ExperienceUnitType equipmentType,
        ExperienceUnitSlot slot,
        int? heroType,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "user_equipment_id", equipmentId },
            { "slot_type", ((int)equipmentType) },
            { "slot", ((int)slot) }
        };
        // A null heroType leaves "hero_type" out of the payload instead of sending a null.
        if (heroType.HasValue) {
            payload["hero_type"] = heroType.Value;
        }

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/equipment/equip/",
                payload,
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// Identifies the slot the same way as EquipEquipment, including the optional hero type, but
    /// sends no equipment id.
    /// </summary>
    public static void ClearEquipment(
        ExperienceUnitType equipmentType,
        ExperienceUnitSlot slot,
        int? heroType,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>
        {
            { "slot_type", (int)equipmentType },
            { "slot", (int)slot }
        };
        if (heroType.HasValue) {
            payload["hero_type"] = heroType.Value;
        }

        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/equipment/clear/",
                payload,
                success,
                failure,
                retry
            );
    }

    public static void DispelEquipment(
        int equipmentId,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>()
        {
            {"user_equipment_id", equipmentId }
        };
        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/equipment/dispel/",
                payload,
                success,
                failure,
                retry
            );
    }

    /// <summary>
    /// level is sent under "expected_level" rather than "level", and usePoints goes as a bool under
    /// "use_points".
    /// </summary>
    public static void CraftEquipment(
        int equipmentId,
        int level,
        bool usePoints,
        RemoteSuccessCallback<JObject> success,
        RemoteFailureCallback<JObject> failure = null,
        bool retry = true)
    {
        Dictionary<string, object> payload = new Dictionary<string, object>()
        {
            { "user_equipment_id", equipmentId },
            { "expected_level", level },
            { "use_points", usePoints }
        };
        KrakenApplication
            .Instance
            .remoteClient
            .PerformRemoteCall(
                "game/equipment/craft/",
                payload,
                success,
                failure,
                retry
            );
    }
}
