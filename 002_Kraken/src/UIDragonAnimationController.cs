/*
 * Wraps an Animator's hatch, eat and celebrate bools and its triggers. Each trigger or bool change
 * restarts an idle timer. After a random delay between minIdleDelay and maxIdleDelay, the timer
 * sets the "bored" bool to true, and it repeats for as long as the coroutine runs.
 */
using UnityEngine;
using System.Collections;

public class UIDragonAnimationController : MonoBehaviour {
	private const string PARAM_BORED = "bored";
	private const string PARAM_HATCH = "hatch";
	private const string PARAM_EAT = "eat";
	private const string PARAM_CELEBRATE = "celebrate";

    [Header ("Controllers")]
	public Animator animator;
    public UIDragonController controller;

    [Header ("Parameters")]
    public float minIdleDelay = 15f;
    public float maxIdleDelay = 30f;

    void Start () {
        StartBoredTimer ();
	}

	public void Trigger (string triggerName) {
		animator.SetTrigger (triggerName);
		StartBoredTimer ();
	}

	public bool hatch {
		get { 
			return animator.GetBool (PARAM_HATCH);
		}
		set {
			animator.SetBool (PARAM_HATCH, value);
			StartBoredTimer ();
		}
	}

	public bool eat {
		get {
			return animator.GetBool (PARAM_EAT);
		}
		set {
			animator.SetBool (PARAM_EAT, value);
			StartBoredTimer ();
		}
	}

	public bool celebrate {
		get {
			return animator.GetBool (PARAM_CELEBRATE);
		}
		set {
			animator.SetBool (PARAM_CELEBRATE, value);
			StartBoredTimer ();
		}
	}

    private void StartBoredTimer () {
		// Stopping every coroutine first keeps only one timer running; it also stops any other
		// coroutine on this behaviour.
		StopAllCoroutines ();
		StartCoroutine (ExecuteBoredTimer ());
    }

    private IEnumerator ExecuteBoredTimer () {
        while (true) {
			// A new random delay is drawn on each pass. The loop only sets "bored" to true and
			// never clears it.
			yield return new WaitForSeconds (Random.Range (minIdleDelay, maxIdleDelay));
			animator.SetBool (PARAM_BORED, true);
		}
	}
}
