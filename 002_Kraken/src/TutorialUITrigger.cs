/*
 * Turns inspector settings into a TutorialTrigger and hands it to the tutorial controller at set
 * points in the object's life. With fireOnEnable it adds the trigger on each enable after Start
 * and removes it on disable. With fireOnPool it does the same when the object is granted from or
 * returned to its pool. The trigger is built once, on first use, and reused for every add and
 * remove.
 */
using UnityEngine;

/// <summary>
/// Notifies the tutorial controller when this component is enabled,
/// disabled, or started. All variables to be set like a PlayMakerFSM with 
/// Event triggers much like the UI component PlayMakerFSM
/// </summary>
public class TutorialUITrigger : MonoBehaviour, IPoolableLifecycleListener
{
    [Header("Trigger")]
    public TutorialTrigger.TriggerType triggerType;

    public int intParameter1;
    public int intParameter2;
    public string strParameter;

    /// <summary>
    /// Cached on first access, so later changes to triggerType or the parameters are not picked up.
    /// </summary>
    private TutorialTrigger _tutorialTrigger;

    public bool fireOnPool;

    private bool started;

    [Header("Fires")]
    public bool fireOnEnable = true;

    /// <summary>
    /// The factory builds an instance for triggerType, and the parameters are copied by subclass:
    /// intParameter2 is only used by TwoIntTutorialTrigger and strParameter only by
    /// StringTutorialTrigger. Other trigger types get no parameters.
    /// </summary>
    protected TutorialTrigger tutorialTrigger
    {
        get
        {
            if (_tutorialTrigger == null)
            {
                // construct an appropriate trigger based on triggerType and parameters provided
                _tutorialTrigger = TutorialTriggerConverter.GetTriggerObject(triggerType);
                _tutorialTrigger.triggerType = triggerType;

                if (_tutorialTrigger is IntTutorialTrigger)
                {
                    var intTrigger = _tutorialTrigger as IntTutorialTrigger;
                    intTrigger.intParameter = intParameter1;
                }
                else if (_tutorialTrigger is TwoIntTutorialTrigger)
                {
                    var twoIntTrigger = _tutorialTrigger as TwoIntTutorialTrigger;
                    twoIntTrigger.intParameter1 = intParameter1;
                    twoIntTrigger.intParameter2 = intParameter2;
                }
                else if (_tutorialTrigger is StringTutorialTrigger)
                {
                    var strTrigger = _tutorialTrigger as StringTutorialTrigger;
                    strTrigger.strParameter = strParameter;
                }

            }
            return _tutorialTrigger;
        }
    }

    // Use this for initialization
    private void Start()
    {
        // OnEnable skips the first enable because started is still false, so the first add happens
        // here.
        started = true;
        OnEnable();
    }

    private void OnEnable()
    {
        // Adding requires a running tutorial, checked through RunningInstance, while Instance is
        // then used for the call.
        if (started && fireOnEnable && TutorialController.RunningInstance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.AddTrigger(tutorialTrigger);
        }
    }

    private void OnDisable()
    {
        // Removal is gated only by fireOnEnable and an existing controller instance, not by
        // started or RunningInstance.
        if (fireOnEnable && SingletonBehaviour<TutorialController>.Instance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(tutorialTrigger, true);
        }
    }

    // -------------------------------------------------- //
    // Pool Functions
    // -------------------------------------------------- //
    public void OnInitialized()
    {

    }

    /// <summary>
    /// Follows the same pattern as enable and disable, but it is gated by fireOnPool and does not
    /// need Start to have run.
    /// </summary>
    public void OnGrantedFromPool()
    {
        if (fireOnPool && TutorialController.RunningInstance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.AddTrigger(tutorialTrigger);
        }
    }

    public void OnReturnToPool()
    {
        if (fireOnPool && SingletonBehaviour<TutorialController>.Instance != null)
        {
            SingletonBehaviour<TutorialController>.Instance.RemoveTrigger(tutorialTrigger, true);
        }
    }
}
