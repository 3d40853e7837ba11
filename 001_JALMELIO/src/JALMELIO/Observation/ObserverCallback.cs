namespace JALMELIO.Observation
{
    /// <summary>
    /// Notification without data.
    /// </summary>
    public delegate void ObserverCallback();

    /// <summary>
    /// Notification with one value.
    /// </summary>
    public delegate void ObserverCallback<TFirst>(TFirst first);

    /// <summary>
    /// Notification with two values, e.g. old and new value of a key, or added and removed items.
    /// </summary>
    public delegate void ObserverCallback<TFirst, TSecond>(TFirst first, TSecond second);

    /// <summary>
    /// Notification with three values.
    /// </summary>
    public delegate void ObserverCallback<TFirst, TSecond, TThird>(TFirst first, TSecond second, TThird third);
}
