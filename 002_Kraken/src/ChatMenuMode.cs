/// <summary>
/// Tabs of the chat menu. Stored as its number in the preferences, so values must keep their
/// numbers.
/// </summary>
public enum ChatMenuMode {
    GLOBAL = 0,
    GROUP = 1,
    DIPLOMACY = 2,
}
