/*
 * Schedules a forced sync of created resources shortly before the next start or end of a resource
 * creation competition. Whenever the observed competition collection changes, it finds the
 * earliest such boundary that lies more than maxRandomBufferTime seconds in the future. If that
 * boundary is earlier than the one already scheduled, it replaces the pending Invoke. Disabling
 * drops the observation and all pending invokes, and each sync resets the scheduled time so the
 * next update can schedule again.
 */
using UnityEngine;

using JALMELIO.Observation;

using System;
public class ResourceCreationCompetitionController : MonoBehaviour
{
    public int maxRandomBufferTime = 10;

    private double lastScheduledProgressionTime = 0;

    void OnEnable()
    {
        Singleton<CompetitionStore>.Instance.competitionInstances.Observe(OnCompetitionsUpdate);
    }

    void OnDisable()
    {
        Singleton<CompetitionStore>.Instance.competitionInstances.RemoveObservation(OnCompetitionsUpdate);
        CancelInvoke();
        lastScheduledProgressionTime = 0;
    }

    public void OnCompetitionsUpdate()
    {
        var now = KrakenUtility.DatetimeToTimestamp(Singleton<TimeSyncStore>.Instance.CurrentServerTime);
        var maxTimestamp = now + maxRandomBufferTime;

        // Starts the minimum at Int32.MaxValue; an instance id of 0 marks that nothing qualified.
        double minCompetitionUpdateTime = Int32.MaxValue;
        var minCompetitionInstanceId = 0;

        foreach (CompetitionInstance competitionInstance in Singleton<CompetitionStore>.Instance.competitionInstances.Values)
        {
            if (competitionInstance.competition.isResourceCreationCompetition)
            {
                // For each instance, the end date is checked only when the start date did not
                // become the new minimum.
                if (competitionInstance.progressionStartDate > maxTimestamp
                    && competitionInstance.progressionStartDate < minCompetitionUpdateTime)
                {
                    minCompetitionUpdateTime = competitionInstance.progressionStartDate;
                    minCompetitionInstanceId = competitionInstance.instanceId;
                }
                else if (competitionInstance.progressionEndDate > maxTimestamp
                    && competitionInstance.progressionEndDate < minCompetitionUpdateTime)
                {
                    minCompetitionUpdateTime = competitionInstance.progressionEndDate;
                    minCompetitionInstanceId = competitionInstance.instanceId;
                }
            }
        }

        if (minCompetitionInstanceId != 0)
        {
            // Reschedules only when nothing is pending or the new boundary is earlier than the
            // pending one.
            if (lastScheduledProgressionTime == 0 || minCompetitionUpdateTime < lastScheduledProgressionTime)
            {
                CancelInvoke("OnForceSyncCreatedResources");

                // Seeding from the user id and instance id makes the buffer depend only on this
                // user and competition rather than on the current random state.
                UnityEngine.Random.seed = (UserStore.Instance.gameUser.userId.ToString() + minCompetitionInstanceId.ToString()).GetHashCode();
                float randomBufferTime = UnityEngine.Random.value * maxRandomBufferTime;
                // Fires up to maxRandomBufferTime seconds before the boundary; for example, a
                // boundary 1000 s ahead with a buffer of 4.2 fires after 995.8 s.
                double invokeTime = minCompetitionUpdateTime - now - randomBufferTime;
                Invoke("OnForceSyncCreatedResources", (float)invokeTime);
                lastScheduledProgressionTime = minCompetitionUpdateTime;

                // Reseeds from the tick count so later users of UnityEngine.Random don't continue
                // the fixed sequence.
                UnityEngine.Random.seed = Environment.TickCount;
            }
        }
    }

    private void OnForceSyncCreatedResources()
    {
        // Cleared first so the next competitions update can schedule the following boundary.
        lastScheduledProgressionTime = 0;
        SingletonBehaviour<ResourceUpdateController>.Instance.SyncCreatedResources(null, null, false);
    }
}
