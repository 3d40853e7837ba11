/*
 * Setup takes a training tracker but only calls Clean, whose body is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopTrainingInventoryDisplayController : MonoBehaviour {

    public void Setup(TrainingTimerTracker trainingTimerTracker)
    {
        Clean();
    }

    public void Clean()
    {

    }

}
