/// <summary>
/// Where a timer tracker stands.
/// </summary>
public enum TimerState
{
	/// <summary>The tracker holds no model.</summary>
	STATE_UNUSED,
	/// <summary>There is a model, but its timer has not started (e.g. a quest not yet begun).</summary>
	STATE_UNSTARTED,
	/// <summary>Running, and others can help it along.</summary>
	STATE_HELPABLE,
	STATE_RUNNING,
	/// <summary>Within the free speedup period before the end: finishing it costs nothing.</summary>
	STATE_FREE,
	STATE_FINISHED,
	/// <summary>The model is gone and the tracker was removed.</summary>
	STATE_CLEANED,
	/// <summary>A segment timer before its segment begins.</summary>
	BEFORE_NEXT,
	/// <summary>A segment timer inside its segment.</summary>
	STATE_NEW,
}
