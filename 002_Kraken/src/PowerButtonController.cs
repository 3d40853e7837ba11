/*
 * Keeps a label showing total power. The total is the POWER attribute, queried with a base of 0,
 * plus each troop type's count times that type's power from the tech tree, over city troops and
 * every march. Start registers observers on the three power addition keys and on both troop
 * collections, and each observer recomputes the whole sum. OnDestroy removes the same observers.
 * Pressing the button opens the leaderboard dialog.
 */
using JALMELIO;
using DG.Tweening;
using System;
using UnityEngine;
using UnityEngine.UI;

public class PowerButtonController : JALMELIO.UI.AbstractViewController {

    public Text power;

    protected override void Start()
    {
        base.Start();

        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.RESEARCH_POWER_ADDITION, OnPowerUpdate);
        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.BUILDING_POWER_ADDITION, OnPowerUpdate);
        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.EQUIPMENT_POWER_ADDITION, OnPowerUpdate);
        Singleton<TroopStore>.Instance.cityTroops.Observe(OnTroopUpdate);
        Singleton<TroopStore>.Instance.marchTroops.Observe(OnTroopUpdate);

        UpdatePowerText();

        // Hidden right after subscribing; the observers stay registered until the button is
        // destroyed, so the text keeps updating while hidden.
        this.gameObject.SetActive(false);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.RESEARCH_POWER_ADDITION, OnPowerUpdate);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.BUILDING_POWER_ADDITION, OnPowerUpdate);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.EQUIPMENT_POWER_ADDITION, OnPowerUpdate);
        Singleton<TroopStore>.Instance.cityTroops.RemoveObservation(OnTroopUpdate);
        Singleton<TroopStore>.Instance.marchTroops.RemoveObservation(OnTroopUpdate);
    }

    private void OnPowerUpdate(object oldValue, object newValue)
    {
        UpdatePowerText();
    }

    private void OnTroopUpdate()
    {
        UpdatePowerText();
    }

    private void UpdatePowerText()
    {
        var troopDefs = Singleton<TechTreeStore>.Instance.techTree.troops;
        // Casts the attribute total to ulong and uses it as the starting value; troop power is
        // added on top.
        ulong powerCounter = (ulong)Singleton<AttributeStore>.Instance.Query(AttributeType.POWER, 0f, AttributeContext.POWER_ALL, AttributeTarget.GENERAL);

        foreach (var kvp in Singleton<TroopStore>.Instance.cityTroops)
        {
            // Troop types missing from the tech tree add nothing to the total.
            if (troopDefs.ContainsKey(kvp.Key))
            {
                // For example, 50 troops of a type with power 4 add 200.
                powerCounter += (kvp.Value * (uint)troopDefs[kvp.Key].power);
            }
        }

        // Each value of marchTroops is its own troop map, summed the same way as city troops.
        foreach (var troopMap in Singleton<TroopStore>.Instance.marchTroops.Values)
        {
            foreach (var troop in troopMap)
            {
                if (troopDefs.ContainsKey(troop.Key))
                {
                    powerCounter += (troop.Value * (uint)troopDefs[troop.Key].power);
                }
            }
        }

        // "n0" groups thousands and drops decimals, so 1234567 shows as "1,234,567" under a
        // culture that uses commas.
        power.text = String.Format("{0:n0}", powerCounter);
    }
    public void OnPress()
    {
        KrakenScreenController.Instance.ShowDialog<LeaderboardDialogController>(false);
    }
}
