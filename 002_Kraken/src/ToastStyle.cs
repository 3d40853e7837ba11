/// <summary>
/// Look of a toast (text tint and material, background); Default is taken from the toast prefab.
/// </summary>
public enum ToastStyle
{
    Default,
    Positive,
    Negative,
    Warning,
}
