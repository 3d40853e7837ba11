/// <summary>
/// How a timer text writes the time left: plain, zero-padded or abbreviated.
/// </summary>
public enum TextTimerDriverDisplayType
{
    DISPLAY_TIME,
    DISPLAY_TIME_PADDED,
    DISPLAY_TIME_ABBREVIATED,
}
