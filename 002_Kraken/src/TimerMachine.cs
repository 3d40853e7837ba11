/*
 * Shows a countdown to a server-time target, refreshed once a second. Two small controllers supply
 * SetText for a TextMeshPro or legacy UI Text label, and the abstract base does all the timing and
 * formatting. The base calls Tick through InvokeRepeating, measures the seconds left against
 * TimeSyncStore's server time and writes the formatted or completion text. It raises
 * OnTimerFinishedAction when the target passes, then stops.
 */
using UnityEngine;
using System;
using TMPro;
using UnityEngine.UI;

[RequireComponent(typeof(TMP_Text))]
public class TimerTMPController : BaseTimerTextController {
	public TMP_Text textView { get; private set; }

	private void Awake() {
		// A textView that is already set is kept, so GetComponent runs only when it is still
		// empty.
		if (textView == null) {
			textView = GetComponent<TMP_Text>();
		}
	}

	protected override void SetText(string newString) {
		textView.text = newString;
	}
}

[RequireComponent(typeof(Text))]
public class TimerTextController : BaseTimerTextController {
	public Text textView { get; private set; }

	private void Awake() {
		if (textView == null) {
			textView = GetComponent<Text>();
		}
	}

	protected override void SetText(string newString) {
		textView.text = newString;
	}
}

public abstract class BaseTimerTextController : MonoBehaviour {
	public bool abbreviated;
	/// <summary>
	/// The formatted time replaces {0}, so a format such as "Ends in {0}" wraps the countdown in
	/// fixed text.
	/// </summary>
	public string format = "{0}";

	private string completion;
	private bool running = false;
	private DateTime targetTime;

	public delegate void TimerFinishedAction();

	public event TimerFinishedAction OnTimerFinishedAction;

	public void StartTicking(DateTime targetTime) {
		StartTicking(targetTime, null);
	}

	/// <summary>
	/// If the timer is already running, only the target and completion text change and no second
	/// repeating invoke is started.
	/// </summary>
	public void StartTicking(DateTime targetTime, string completion) {
		this.targetTime = targetTime;
		this.completion = completion;
		if (!running) {
			running = true;
			// A delay of 0 makes the first Tick run at once, with later ticks every second.
			InvokeRepeating("Tick", 0, 1f);
		}
	}

	public void StopTicking() {
		CancelInvoke("Tick");
		running = false;
	}

	protected virtual void Tick() {
		TimeSyncStore timeSyncStore = TimeSyncStore.Instance;
		if (running) {
			DateTime now = timeSyncStore.CurrentServerTime;
			// The finished event fires before the last text is written, so that last write shows
			// the completion text or zero.
			if (now > targetTime) {
				running = false;
				if (OnTimerFinishedAction != null) {
					OnTimerFinishedAction();
				}
			}

			// The cast truncates toward zero, so 90.7 seconds left shows as 90, and a target
			// already passed gives a negative count that the next line clamps to 0.
			int totalSecondsLeft = (int)(targetTime - now).TotalSeconds;
			totalSecondsLeft = Mathf.Max(0, totalSecondsLeft);

			// The completion text appears only at zero and only when one was given; otherwise zero
			// is formatted like any other value.
			if (totalSecondsLeft <= 0 && completion != null) {
				SetText(completion);
			} else {
				string formattedTime;
				if (abbreviated) {
					formattedTime = KrakenUtility.FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(totalSecondsLeft), true);
				} else {
					formattedTime = KrakenUtility.FormatTimeSpan(TimeSpan.FromSeconds(totalSecondsLeft), true, true);
				}
				SetText(string.Format(format, formattedTime));
			}
		}
		// Cancels the repeating invoke once the timer has finished or was stopped between ticks.
		if (!running) {
			StopTicking();
		}
	}

	protected abstract void SetText(string newString);
}
