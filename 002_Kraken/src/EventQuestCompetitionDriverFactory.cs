/*
 * Keeps one EventQuestCompetitionDriver per competition instance in the store, adding drivers to
 * the HUD controller and removing them as instances come and go. It re-syncs on every change to
 * instances or progress, and also on a repeating timer at half the shorter warning time, e.g.
 * windows of 60 s and 300 s give a 30 s tick.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class EventQuestCompetitionDriverFactory: BaseQuestDriverFactory
{
    public float endingWarningTime;
    public float beginningWarningTime;

    //Start observing the competition store
    //whenever there is an update from it, create a new driver for each item inside storage

    public override void StartFactory(BaseQuestHudController controller)
    {
        base.StartFactory(controller);
        CompetitionStore.Instance.competitionInstances.Observe(OnCompetitionUpdate);
        CompetitionStore.Instance.competitionProgresses.Observe(OnCompetitionUpdate);
        OnCompetitionUpdate();
        // InvokeRepeating calls the method by name, so OnCompetitionUpdate has to keep this name.
        float tickInterval = Mathf.Min(endingWarningTime, beginningWarningTime) / 2.0f;
        InvokeRepeating("OnCompetitionUpdate", tickInterval, tickInterval);
    }

    public void OnCompetitionUpdate()
    {
        HashSet<int> competeIdSet = new HashSet<int>();
        foreach (CompetitionInstance comp in CompetitionStore.Instance.competitionInstances.Values) {
            UserCompetition userCompetition = null;
            CompetitionStore.Instance.competitionProgresses.TryGetValue(comp.instanceId, out userCompetition);

            BaseQuestDriver driver = null;
            // A driver is created and added to the controller only for an instance id not seen
            // before; existing drivers are reused and get the new data.
            if (!activeDrivers.TryGetValue(comp.instanceId, out driver)) {
                driver = new EventQuestCompetitionDriver(endingWarningTime, beginningWarningTime);
                controller.AddDriver(driver);
                activeDrivers[comp.instanceId] = driver;
            }
           
            (driver as EventQuestCompetitionDriver).UpdateCompetition(comp, userCompetition);
            competeIdSet.Add(comp.instanceId);
        }

        // Keys are copied first because entries are removed from activeDrivers inside the loop.
        List<int> retiredCompetitionIds = new List<int>(activeDrivers.Keys);
        //checking for competition that are in the drivers but are not in competition store -> should remove them
        foreach (int compId in retiredCompetitionIds)
        {
            if (!competeIdSet.Contains(compId)) {
                BaseQuestDriver driver = activeDrivers[compId];
                activeDrivers.Remove(compId);
                controller.RemoveDriver(driver);
            }
        }
    }
}
