/*
 * Caches the player's settings in fields and saves each one through Unity PlayerPrefs. The
 * constructor reads most values once, using the DEFAULT_ constants when a key is unset. After
 * that, getters return the cached field, and most setters write to PlayerPrefs only when the value
 * actually changes. Booleans are stored as 0/1 ints, the chat mode as its enum int, and the item
 * and equipment dictionaries as JSON strings that are saved whole after each edit. Bookmark
 * visibility and store-promo dates load lazily per key into in-memory caches, while tutorial
 * conversations and unfolding steps are read from PlayerPrefs on every access.
 */
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Observation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class PreferenceStore : BasePreferenceStore {
    // Preference Key Constants
    const string KEY_CLEAR_CACHE = "clear_cache";
    /// <summary>
    /// Each KEY_ string is the name the value is saved under in PlayerPrefs. Renaming one makes
    /// values that are already saved unreachable, and its default is read instead.
    /// </summary>
    const int DEFAULT_CLEAR_CACHE = 0;

    const string KEY_CLEAR_TECH_TREE = "clear_tech_tree";
    const int DEFAULT_CLEAR_TECH_TREE = 0;

    const string KEY_CONFIRM_JEWEL_AMOUNT = "confirm_jewel_amount";
    /// <summary>
    /// Any negative stored amount is read back by confirmJewelAmount as int.MaxValue.
    /// </summary>
    const int DEFAULT_CONFIRM_JEWEL_AMOUNT = 5000;

    const string KEY_MASTER_VOLUME_AMOUNT = "masterVolume_amount";
    /// <summary>
    /// Volume setters clamp to 0..1, so this default is the top of the range.
    /// </summary>
    const float DEFAULT_MASTER_VOLUME_AMOUNT = 1.0f;

    const string KEY_MUSIC_VOLUME_AMOUNT = "musicVolume_amount";
    const float DEFAULT_MUSIC_VOLUME_AMOUNT = 1.0f;

    const string KEY_MARCH_AUTOFILL_TOGGLE = "marchAutofill_toggle";
    /// <summary>
    /// Stored as 1/0; the default of 1 reads as true in marchAutoFillToggle.
    /// </summary>
    const int DEFAULT_MARCH_AUTOFILL_TOGGLE = 1;

    const string KEY_SCREEN_TIMEOUT = "screen_timeout";
    /// <summary>
    /// 1 reads as true, which keeps the system sleep setting; 0 means never sleep (see the
    /// screenTimeout setter).
    /// </summary>
    const int DEFAULT_SCREEN_TIMEOUT = 1;

    const string KEY_COMPLETED_TUTORIAL_CONVERSATION_DICTIONARY = "tutorial_conversation_dictionary";
    /// <summary>
    /// When the key is unset, "{}" deserializes to an empty dictionary rather than null.
    /// </summary>
    const string DEFAULT_COMPLETED_TUTORIAL_CONVERSATION_DICTIONARY = "{}";

    const string KEY_OWNED_ITEM_DICTIONARY = "owned_item_dictionary";
    const string DEFAULT_OWNED_ITEM_DICTIONARY = "{}";

    const string KEY_OWNED_EQUIPMENT_DICTIONARY = "owned_equipment_dictionary";
    const string DEFAULT_OWNED_EQUIPMENT_DICTIONARY = "{}";

    /// <summary>
    /// Has the same string as the base constant. Because `new` hides the inherited one, uses in
    /// this class bind here, and both resolve to the same stored key.
    /// </summary>
    protected new const string KEY_KRAKEN_REFRESH_TOKEN = "playtest_refresh_token";

    /// <summary>
    /// In-memory cache of bookmark visibility, filled lazily by GetBookmarkVisibility and kept in
    /// step by SetBookmarkVisibility and DeleteBookmarkVisibility.
    /// </summary>
    public ObservableDictionary<int, bool> bookmarkVisibility = new ObservableDictionary<int, bool>();

    // Keys for storing state per bookmark
    const string PREFIX_BOOKMARK_VISIBILITY = "pin_visibility_";

    // Keys for storing state per unfolding
    const string PREFIX_UNFOLDING_STEP = "unfolding_step_";

    /// <summary>
    /// Has no DEFAULT_ constant; the constructor falls back to
    /// RealmCameraController.CAMERA_ZOOM_DEFAULT.
    /// </summary>
    const string KEY_REALM_CAMERA_ZOOM_LEVEL = "realm_camera_zoom_level";

    const string CHAT_MENU_MODE = "chat_menu_mode";
    const ChatMenuMode DEFAULT_CHAT_MENU_MODE = ChatMenuMode.GLOBAL;

    const string KEY_LAST_READ_GROUP_CHAT_ID = "last_read_group_chat_id";
    const int DEFAULT_LAST_READ_GROUP_CHAT_ID = 0;

    const string KEY_LAST_READ_GROUP_COMMENT_MODIFY_TIME = "last_read_group_comment_modify_time";
    const int DEFAULT_LAST_READ_GROUP_COMMENT_MODIFY_TIME = 0;

    /// <summary>
    /// Its default of 0 is written inline in the constructor.
    /// </summary>
    const string KEY_LAST_READ_ALLY_NOTICE_TIME = "ally_notice_timestamp";

    /// <summary>
    /// Used in two ways: on its own as a shared key that is only read, and as the start of every
    /// per-type key built by GetLastSeenStorePromoStartDatePrefKey.
    /// </summary>
    const string PREFIX_LAST_SEEN_STORE_PROMO_START_DATE = "last_store_promo_start_date";
    const int DEFAULT_LAST_SEEN_STORE_PROMO_START_DATE = 0;

    const string KEY_LAST_NOTIFICATION_ASK_DATE = "last_notiication_ask_date";
    const int DEFAULT_LAST_NOTIFICATION_ASK_DATE = 0;

    const string KEY_NOTIFICATION_ENABLED = "notification_enabled";
    const int DEFAULT_NOTIFICATION_ENABLED = 1;

    /// <summary>
    /// Raised by the volume setters with the already clamped value, and only after it changed.
    /// </summary>
    public delegate void PreferenceChangeHandler<T> (T value);
    public event PreferenceChangeHandler<float> MasterVolumeChanged;
    public event PreferenceChangeHandler<float> MusicVolumeChanged;

    /// <summary>
    /// The `as` cast yields null if the base singleton is not a PreferenceStore.
    /// </summary>
    public static PreferenceStore Instance {
        get {
            return _instance as PreferenceStore;
        }
    }

    /// <summary>
    /// Cached copies of the stored values. The int fields behind bool properties hold 1 for true
    /// and 0 for false.
    /// </summary>
    protected int _clearTechTree;
    protected int _clearCache;
    protected int _confirmJewelAmount;
    protected float _masterVolumeAmount;
    protected float _musicVolumeAmount;
    protected int _marchAutoFillToggle;
    protected int _screenTimeout;
    /// <summary>
    /// Only assigned by the completedTutorialConversationDictionary getter; it is not used as a
    /// cache between calls.
    /// </summary>
    protected Dictionary<int, Dictionary<int, List<int>>> _completedTutorialConversationDictionary;
    protected Dictionary<int, int> _discoveredItemDictionary;
    protected Dictionary<int, int> _discoveredEquipmentDictionary;
    protected float _realmCameraZoomLevel;
    protected ChatMenuMode _chatMenuMode;
    protected int _lastReadGroupChatId;
    protected int _lastReadGroupCommentModifyTime;
    protected int _lastReadAllyNoticeTime;
    /// <summary>
    /// Lazily created cache, keyed by the full per-type pref key, of resolved promo start dates.
    /// </summary>
    protected Dictionary<string, int> _lastSeenStorePromoDates;
    protected int _lastNotificationAskDate;
    protected int _notificationEnabled;


    public PreferenceStore () : base() {
        // Passes the current refreshToken value as the fallback when the key is absent. If
        // refreshToken then reads as null or empty, the field is forced to null.
        _refreshToken = PlayerPrefs.GetString(KEY_KRAKEN_REFRESH_TOKEN, refreshToken);
        if (string.IsNullOrEmpty(refreshToken)) {
            _refreshToken = null;
        }

        _clearCache = PlayerPrefs.GetInt(KEY_CLEAR_CACHE, DEFAULT_CLEAR_CACHE);
        _clearTechTree = PlayerPrefs.GetInt(KEY_CLEAR_TECH_TREE, DEFAULT_CLEAR_TECH_TREE);
        _confirmJewelAmount = PlayerPrefs.GetInt(KEY_CONFIRM_JEWEL_AMOUNT, DEFAULT_CONFIRM_JEWEL_AMOUNT);
        _masterVolumeAmount = PlayerPrefs.GetFloat(KEY_MASTER_VOLUME_AMOUNT, DEFAULT_MASTER_VOLUME_AMOUNT);
        _musicVolumeAmount = PlayerPrefs.GetFloat(KEY_MUSIC_VOLUME_AMOUNT, DEFAULT_MUSIC_VOLUME_AMOUNT);
        _marchAutoFillToggle = PlayerPrefs.GetInt(KEY_MARCH_AUTOFILL_TOGGLE, DEFAULT_MARCH_AUTOFILL_TOGGLE);
        _screenTimeout = PlayerPrefs.GetInt(KEY_SCREEN_TIMEOUT, DEFAULT_SCREEN_TIMEOUT);
        // Newtonsoft returns null for the JSON text "null". The discoveredItemDictionary getter
        // replaces a null field with an empty dictionary.
        _discoveredItemDictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(PlayerPrefs.GetString(KEY_OWNED_ITEM_DICTIONARY, DEFAULT_OWNED_ITEM_DICTIONARY));
        _discoveredEquipmentDictionary = JsonConvert.DeserializeObject<Dictionary<int, int>>(PlayerPrefs.GetString(KEY_OWNED_EQUIPMENT_DICTIONARY, DEFAULT_OWNED_EQUIPMENT_DICTIONARY));
        _realmCameraZoomLevel = PlayerPrefs.GetFloat(KEY_REALM_CAMERA_ZOOM_LEVEL, RealmCameraController.CAMERA_ZOOM_DEFAULT);
        // Stored as the enum's int value and cast straight back, with no range check.
        _chatMenuMode = (ChatMenuMode)PlayerPrefs.GetInt(CHAT_MENU_MODE, (int)DEFAULT_CHAT_MENU_MODE);
        _lastReadGroupChatId = PlayerPrefs.GetInt(KEY_LAST_READ_GROUP_CHAT_ID, DEFAULT_LAST_READ_GROUP_CHAT_ID);
        _lastReadGroupCommentModifyTime = PlayerPrefs.GetInt(KEY_LAST_READ_GROUP_COMMENT_MODIFY_TIME, DEFAULT_LAST_READ_GROUP_COMMENT_MODIFY_TIME);
        _lastReadAllyNoticeTime = PlayerPrefs.GetInt(KEY_LAST_READ_ALLY_NOTICE_TIME, 0);
        _lastNotificationAskDate = PlayerPrefs.GetInt(KEY_LAST_NOTIFICATION_ASK_DATE, DEFAULT_LAST_NOTIFICATION_ASK_DATE);
        _notificationEnabled = PlayerPrefs.GetInt(KEY_NOTIFICATION_ENABLED, DEFAULT_NOTIFICATION_ENABLED);
    }

    public override string refreshToken {
        get {
            return base.refreshToken;
        }
        set {
            // Writes only when the token differs from the cached one. Null or empty values are
            // ignored, so this setter can never clear a stored token.
            if (_refreshToken == null || !_refreshToken.Equals(value)) {
                if (string.IsNullOrEmpty(value) == false) {
                    PlayerPrefs.SetString(KEY_KRAKEN_REFRESH_TOKEN, value);
                    _refreshToken = value;
                }
            }
        }
    }

    public bool clearTechTree {
        get {
            return _clearTechTree == 1;
        }

        set {
            // Converts the bool to 1/0 so it can be compared with the cached int and saved with
            // SetInt. An unchanged value is not written again.
            int storeValue = value ? 1 : 0;

            if (_clearTechTree.Equals(storeValue) == false) {
                PlayerPrefs.SetInt(KEY_CLEAR_TECH_TREE, storeValue);
                _clearTechTree = storeValue;
            }
        }
    }

    public bool clearCache {
        get {
            return _clearCache == 1;
        }

        set {
            int storeValue = value ? 1 : 0;

            if (_clearCache.Equals(storeValue) == false) {
                PlayerPrefs.SetInt(KEY_CLEAR_CACHE, storeValue);
                _clearCache = storeValue;
            }
        }
    }

    public int confirmJewelAmount {
        get {
            // The stored value itself is left alone. For example, a stored -1 is returned as
            // 2147483647, while 5000 is returned as 5000.
            if (_confirmJewelAmount < 0) {
                return int.MaxValue;
            } else {
                return _confirmJewelAmount;
            }
        }

        set {
            // Stores the raw value, negatives included; only the getter maps them.
            if (_confirmJewelAmount != value) {
                PlayerPrefs.SetInt(KEY_CONFIRM_JEWEL_AMOUNT, value);
                _confirmJewelAmount = value;
            }
        }
    }

    public float masterVolumeAmount {
        get {
            return _masterVolumeAmount;
        }

        set {
            // Clamping comes before the comparison. So setting 1.3 when the value is already 1.0
            // clamps to 1.0, writes nothing and raises no event.
            value = Mathf.Clamp01(value);

            if (_masterVolumeAmount != value) {
                PlayerPrefs.SetFloat(KEY_MASTER_VOLUME_AMOUNT, value);
                _masterVolumeAmount = value;

                // The null check skips the call when nothing is subscribed.
                if (MasterVolumeChanged != null) {
                    MasterVolumeChanged(value);
                }
            }
        }
    }

    public float musicVolumeAmount {
        get {
            return _musicVolumeAmount;
        }

        set {
            value = Mathf.Clamp01(value);

            if (_musicVolumeAmount != value) {
                PlayerPrefs.SetFloat(KEY_MUSIC_VOLUME_AMOUNT, value);
                _musicVolumeAmount = value;

                // Listeners receive the clamped value, not the argument that was passed in.
                if (MusicVolumeChanged != null) {
                    MusicVolumeChanged(value);
                }
            }
        }
    }

    public bool marchAutoFillToggle {
        get {
            return _marchAutoFillToggle == 1;
        }

        set {
            int storeValue = value ? 1 : 0;

            if (_marchAutoFillToggle.Equals(storeValue) == false) {
                PlayerPrefs.SetInt(KEY_MARCH_AUTOFILL_TOGGLE, storeValue);
                _marchAutoFillToggle = storeValue;
            }
        }
    }

    public bool screenTimeout {
        get {
            return _screenTimeout == 1;
        }

        set {
            int storeValue = value ? 1 : 0;

            if (_screenTimeout.Equals(storeValue) == false) {
                PlayerPrefs.SetInt(KEY_SCREEN_TIMEOUT, storeValue);
                _screenTimeout = storeValue;

                // Screen.sleepTimeout is only applied here, on a change. The constructor loads the
                // flag without touching the screen setting.
                Screen.sleepTimeout = value ? SleepTimeout.SystemSetting : SleepTimeout.NeverSleep;
            }
        }
    }

    public Dictionary<int, Dictionary<int, List<int>>> completedTutorialConversationDictionary {
        // Replaces the stored JSON with the serialized argument on every call, even if nothing
        // changed. The field is not updated.
        set {
            PlayerPrefs.SetString(KEY_COMPLETED_TUTORIAL_CONVERSATION_DICTIONARY, JsonConvert.SerializeObject(value));
        }

        get {
            // Re-reads and re-parses PlayerPrefs on every access, so each call returns a new
            // object. Edits to a returned dictionary are not saved unless it is assigned back
            // through the setter.
            _completedTutorialConversationDictionary = JsonConvert.DeserializeObject<Dictionary<int, Dictionary<int, List<int>>>>(PlayerPrefs.GetString(KEY_COMPLETED_TUTORIAL_CONVERSATION_DICTIONARY, DEFAULT_COMPLETED_TUTORIAL_CONVERSATION_DICTIONARY));
            return _completedTutorialConversationDictionary;
        }
    }

    public Dictionary<int, int> discoveredItemDictionary {
        get {
            // Guards against a null field, such as JSON "null" loaded by the constructor.
            if (_discoveredItemDictionary == null) {
                _discoveredItemDictionary = new Dictionary<int, int>();
            }
            return this._discoveredItemDictionary;
        }

        set {
            // Passes the assigned dictionary to the Merge extension on the existing one instead of
            // replacing it, then saves the whole dictionary as JSON.
            _discoveredItemDictionary.Merge(value);
            PlayerPrefs.SetString(KEY_OWNED_ITEM_DICTIONARY, JsonConvert.SerializeObject(_discoveredItemDictionary));
        }
    }

    /// <summary>
    /// Adds the item or overwrites its count, then reserializes and saves the entire dictionary, so
    /// each call costs time in proportion to the dictionary's size.
    /// </summary>
    public void discoverItem(int itemId, int count) {
        _discoveredItemDictionary[itemId] = count;
        PlayerPrefs.SetString(KEY_OWNED_ITEM_DICTIONARY, JsonConvert.SerializeObject(_discoveredItemDictionary));
    }

    public Dictionary<int, int> discoveredEquipmentDictionary {
        get {
            if (_discoveredEquipmentDictionary == null) {
                _discoveredEquipmentDictionary = new Dictionary<int, int>();
            }
            return this._discoveredEquipmentDictionary;
        }

        set {
            _discoveredEquipmentDictionary.Merge(value);
            PlayerPrefs.SetString(KEY_OWNED_EQUIPMENT_DICTIONARY, JsonConvert.SerializeObject(_discoveredEquipmentDictionary));
        }
    }

    /// <summary>
    /// Same as discoverItem, but for equipment: records the level per id and saves the whole
    /// dictionary.
    /// </summary>
    public void DiscoverEquipment(int experienceUnitId, int level) {
        _discoveredEquipmentDictionary[experienceUnitId] = level;
        PlayerPrefs.SetString(KEY_OWNED_EQUIPMENT_DICTIONARY, JsonConvert.SerializeObject(_discoveredEquipmentDictionary));
    }

    /// <summary>
    /// Removing an id that is absent changes nothing, but the dictionary is still rewritten.
    /// </summary>
    public void ResetEquipmentDiscovery(int experienceUnitId) {
        _discoveredEquipmentDictionary.Remove(experienceUnitId);
        PlayerPrefs.SetString(KEY_OWNED_EQUIPMENT_DICTIONARY, JsonConvert.SerializeObject(_discoveredEquipmentDictionary));
    }

    /// <summary>
    /// Ids never stored read as 0, so they count as hidden. After the first read the value comes
    /// from the cache, so PlayerPrefs is not consulted again for that id.
    /// </summary>
    public bool GetBookmarkVisibility(int bookmarkId) {
        // Check if bookmark has already been seen:
        if (bookmarkVisibility.ContainsKey(bookmarkId)) {
            // If it has, return the cached value
            return bookmarkVisibility[bookmarkId];
        } else {
            // If it hasn't, load the stored value and update the cache
            return bookmarkVisibility[bookmarkId] = PlayerPrefs.GetInt(GetBookmarkVisibilityPrefKey(bookmarkId), 0) == 1;
        }
    }

    /// <summary>
    /// Updates PlayerPrefs and the cache together, so the next GetBookmarkVisibility returns this
    /// value without reading storage.
    /// </summary>
    public void SetBookmarkVisibility(int bookmarkId, bool visible) {
        int value = visible ? 1 : 0;
        PlayerPrefs.SetInt(GetBookmarkVisibilityPrefKey(bookmarkId), value);
        bookmarkVisibility[bookmarkId] = visible;
    }

    /// <summary>
    /// Dropping the cache entry makes the next GetBookmarkVisibility reload from PlayerPrefs, where
    /// the key is now gone, so it returns false.
    /// </summary>
    public void DeleteBookmarkVisibility(int bookmarkId) {
        PlayerPrefs.DeleteKey(GetBookmarkVisibilityPrefKey(bookmarkId));
        bookmarkVisibility.Remove(bookmarkId);
    }

    string GetBookmarkVisibilityPrefKey(int bookmarkId) {
        // For example, bookmarkId 42 gives "pin_visibility_42".
        return string.Format("{0}{1}", PREFIX_BOOKMARK_VISIBILITY, bookmarkId);
    }

    string GetUnfoldingStepPrefKey(int unfoldingOrdinal) {
        // For example, ordinal 3 gives "unfolding_step_3".
        return string.Format("{0}{1}", PREFIX_UNFOLDING_STEP, unfoldingOrdinal);
    }

    public int GetUnfoldingStepState(int unfoldingOrdinal) {
        // Not cached; unset steps read as 0.
        return PlayerPrefs.GetInt(GetUnfoldingStepPrefKey(unfoldingOrdinal), 0);
    }

    public void SetUnfoldingStepState(int unfoldingOrdinal, int level) {
        PlayerPrefs.SetInt(GetUnfoldingStepPrefKey(unfoldingOrdinal), level);
    }

    public void ResetUnfoldings() {
        // Writes 0 for every UnfoldingStep enum value. It goes through the Instance singleton
        // rather than this, so it acts on whichever store Instance returns.
        foreach (UnfoldingStep step in System.Enum.GetValues(typeof(UnfoldingStep))) {
            PreferenceStore.Instance.SetUnfoldingStepState((int)step, 0);
        }
    }

    public float realmCameraZoomLevel {
        get { return _realmCameraZoomLevel; }
        set {
            if (_realmCameraZoomLevel != value) {
                PlayerPrefs.SetFloat(KEY_REALM_CAMERA_ZOOM_LEVEL, value);
                _realmCameraZoomLevel = value;
            }
        }
    }

    public ChatMenuMode chatMenuMode {
        get { return _chatMenuMode; }
        set {
            if (_chatMenuMode != value) {
                PlayerPrefs.SetInt(CHAT_MENU_MODE, (int)value);
                _chatMenuMode = value;
            }
        }
    }

    public int lastReadGroupChatId {
        get { return _lastReadGroupChatId; }
        set {
            // Unlike most setters, this one writes to PlayerPrefs on every assignment, even when
            // the value is unchanged.
            _lastReadGroupChatId = value;
            PlayerPrefs.SetInt(KEY_LAST_READ_GROUP_CHAT_ID, value);
        }
    }

    public int lastReadGroupCommentModifyTime {
        get { return _lastReadGroupCommentModifyTime; }
        set {
            // Also writes on every assignment, with no change check.
            _lastReadGroupCommentModifyTime = value;
            PlayerPrefs.SetInt(KEY_LAST_READ_GROUP_COMMENT_MODIFY_TIME, value);
        }
    }

    public int lastReadAllyNoticeTime {
        get { return _lastReadAllyNoticeTime; }
        set {
            if (_lastReadAllyNoticeTime != value) {
                PlayerPrefs.SetInt(KEY_LAST_READ_ALLY_NOTICE_TIME, value);
                _lastReadAllyNoticeTime = value;
            }
        }
    }

    /// <summary>
    /// Returns the larger of the shared legacy key and the per-type key, then caches it under the
    /// per-type key. For example, shared 1000 and per-type 1500 give 1500. Later reads use the
    /// cache only.
    /// </summary>
    public int GetLastSeenStorePromoStartDate(bool isLocal, StoreProductType type) {
        if (_lastSeenStorePromoDates == null) {
            _lastSeenStorePromoDates = new Dictionary<string, int>();
        }

        string prefKey = GetLastSeenStorePromoStartDatePrefKey(isLocal, type);

        if (!_lastSeenStorePromoDates.ContainsKey(prefKey)) {
            // Read only here and never written by this class; it acts as a floor for every product
            // type.
            int lastSeenStorePromoDate = PlayerPrefs.GetInt(PREFIX_LAST_SEEN_STORE_PROMO_START_DATE, DEFAULT_LAST_SEEN_STORE_PROMO_START_DATE);
            int lastSeenStorePromoDateForProductType = PlayerPrefs.GetInt(prefKey, DEFAULT_LAST_SEEN_STORE_PROMO_START_DATE);

            _lastSeenStorePromoDates[prefKey] = Mathf.Max(lastSeenStorePromoDate, lastSeenStorePromoDateForProductType);
        }

        return _lastSeenStorePromoDates[prefKey];
    }

    /// <summary>
    /// Sets only the per-type key and the cache. The cache takes the timestamp as given, so the
    /// next Get returns it even when it is lower than the shared key. After a restart, though, the
    /// max is taken again.
    /// </summary>
    public void SetLastSeenStorePromoStartDate(bool isLocal, StoreProductType type, int timestamp) {
        if (_lastSeenStorePromoDates == null) {
            _lastSeenStorePromoDates = new Dictionary<string, int>();
        }

        string prefKey = GetLastSeenStorePromoStartDatePrefKey(isLocal, type);
        _lastSeenStorePromoDates[prefKey] = timestamp;

        PlayerPrefs.SetInt(prefKey, timestamp);
    }

    string GetLastSeenStorePromoStartDatePrefKey(bool isLocal, StoreProductType type) {
        // bool formats as "True" or "False" and the enum as its name. So isLocal true gives
        // "last_store_promo_start_dateTrue-" followed by the type name.
        return string.Format("{0}{1}-{2}", PREFIX_LAST_SEEN_STORE_PROMO_START_DATE, isLocal, type);
    }

    public int lastNotificationAskDate {
        get { return _lastNotificationAskDate; }
        set {
            if (_lastNotificationAskDate != value) {
                PlayerPrefs.SetInt(KEY_LAST_NOTIFICATION_ASK_DATE, value);
                _lastNotificationAskDate = value;
            }
        }
    }

    public bool notificationEnabled {
        // The default of 1 means notifications read as enabled until turned off.
        get { return _notificationEnabled == 1; }
        set {
            int val = value ? 1 : 0;
            if (_notificationEnabled.Equals(val) == false) {
                PlayerPrefs.SetInt(KEY_NOTIFICATION_ENABLED, val);
                _notificationEnabled = val;
            }
        }

    }
}
