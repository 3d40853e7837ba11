using UnityEngine;
using JALMELIO;

/// <summary>
/// Shared base for the preference store; the second type argument lets the base keep one instance
/// typed as PreferenceStore.
/// </summary>
public class BasePreferenceStore : BaseStore<BasePreferenceStore, PreferenceStore> {
    protected const string KEY_KRAKEN_REFRESH_TOKEN = "playtest_refresh_token";

    public BasePreferenceStore () :
        base () {
    }
}
