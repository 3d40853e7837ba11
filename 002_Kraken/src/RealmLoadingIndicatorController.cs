/*
 * Shows a spinning loading indicator in the realm view while a poll or a spawn is in progress,
 * with an optional delay first. Both flags feed UpdateState, which activates the object when
 * either flag is set in the realm view. Otherwise it deactivates the object and cancels any
 * pending delayed show. The rotation plays only while the object is enabled.
 */
using UnityEngine;
using TMPro;
using JALMELIO.UI;

public class RealmLoadingIndicatorController : AbstractViewController 
{
    public Animation rotation;
    public float delay {get;set;}

    bool _isPolling = false;
    /// <summary>
    /// The setter calls UpdateState only when the value actually changes, as does IsSpawning.
    /// </summary>
    public bool isPolling
    {
        get {
            return _isPolling;
        }
        set {
            if (value != _isPolling)
            {
                _isPolling = value;
                UpdateState();
            }
        }
    }

    bool _isSpawning = false;
    public bool IsSpawning
    {
        get
        {
            return _isSpawning;
        }
        set
        {
            if (value != _isSpawning)
            {
                _isSpawning = value;
                UpdateState();
            }
        }
    }

    /// <summary>
    /// The show branch runs only when inactive, so repeated calls do not restart the timer; the
    /// hide branch also cancels a delayed show that has not fired yet.
    /// </summary>
    private void UpdateState()
    {
        NavigationController controller = NavigationController.Instance;
        // If the object is already active and these conditions still hold, neither branch runs and
        // the indicator stays up.
        if ((_isPolling || _isSpawning) &&
            controller.inRealmView &&
            !gameObject.activeSelf)
        {
            if (delay > 0)
            {
                Invoke("ActivateWithDelay", delay);
            }
            else
            {
                gameObject.SetActive(true);
            }
        }
        else if ((!_isPolling && !_isSpawning) || !controller.inRealmView)
        {
            if (gameObject.activeSelf)
            {
                gameObject.SetActive(false);
            }
            CancelInvoke("ActivateWithDelay");
        }
    }

    private void ActivateWithDelay()
    {
        // Activates only if the delay was not cleared in the meantime, then sets it to zero, so
        // later shows by this instance happen at once.
        if (delay > 0)
        {
            gameObject.SetActive(true);
            delay = 0;
        }
    }

	protected override void OnEnable ()
	{
        base.OnEnable();
		if (!rotation.isPlaying) 
		{
			rotation.Play();
		}
	}
    
	protected override void OnDisable ()
	{
        base.OnDisable();
		if (rotation.isPlaying) 
		{
			rotation.Stop();
		}
	}
}
