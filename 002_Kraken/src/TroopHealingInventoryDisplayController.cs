/*
 * Setup takes a healing tracker but only calls Clean, whose body is empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class TroopHealingInventoryDisplayController : MonoBehaviour {

    public void Setup(HealingTimerTracker healingTimerTracker)
    {
        Clean();
    }

    public void Clean()
    {

    }

}
