/// <summary>
/// Run by TimerTrackingController when a scheduled time is reached.
/// </summary>
public delegate void TimerScheduledCallback();
