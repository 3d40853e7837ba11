using Newtonsoft.Json;

using System;
using System.Text.RegularExpressions;

public class ChatMessage
{
    public enum Type
    {
        /// <summary>
        /// Stays the value when the message has no embedded object or parsing fails.
        /// </summary>
        NONE,

        GROUP_MEMBER_CHANGE,
        SCOUT_RESULT,
        COMBAT,
        REMOVED,
        CLAN_CHEST,

        /// <summary>
        /// The explicit 100 keeps the legacy scout type apart from the sequential values above.
        /// </summary>
        SCOUT_RESULT_OLD = 100
    }

    public int id;
    public int? userId;
    public string username;
    public int? usernameRgb;
    public string message;
    public int timestamp;
    public bool? active;

    /// <summary>
    /// Whitelist of types that may be deserialized from a message; any other resolvable type name
    /// is rejected with a warning.
    /// </summary>
    private static readonly System.Type[] objectTypes =
    {
        typeof(GroupMemberChange),
        typeof(ScoutResultShallow),
        typeof(CombatShallow),
        typeof(ScoutResult),
        typeof(UserClanChestShallow)
    };

    /// <summary>
    /// Once set, parsing is not retried, so a failed parse leaves the type NONE and the data null
    /// for good.
    /// </summary>
    private bool objectParsed = false;
    private Type _objectType;
    private object _objectData;
    /// <summary>
    /// Cached display text; null means it has not been built yet.
    /// </summary>
    private string _chatItemMessage = null;

    public Type objectType
    {
        get
        {
            if (!objectParsed)
            {
                ParseObject();
            }
            return _objectType;
        }
    }

    public object objectData
    {
        get
        {
            if (!objectParsed)
            {
                ParseObject();
            }
            return _objectData;
        }
    }

    protected void ParseObject()
    {
        if (!objectParsed)
        {
            // Set before any check so that every early return below still counts as parsed.
            objectParsed = true;

            string viewPrefix = "view://";
            if (message != null && message.StartsWith(viewPrefix))
            {
                int contentStartIndex = message.IndexOf('#');
                // A missing '#' gives -1 and ends parsing with no object.
                if (contentStartIndex < viewPrefix.Length)
                {
                    return;
                }
                string typeString = message.Substring(viewPrefix.Length, (contentStartIndex - viewPrefix.Length));
                // Type.GetType with an unqualified name searches only the calling assembly and
                // mscorlib.
                System.Type type = System.Type.GetType(typeString);
                if (type == null)
                {
                    JALMELIO.Utility.Logging.LogWarning("{0}: Cannot find objectType \"{1}\"", JALMELIO.Utility.Logging.GetLogPrefix(this), typeString);
                    return;
                }
                if (Array.IndexOf(objectTypes, type) < 0)
                {
                    JALMELIO.Utility.Logging.LogWarning("{0}: Unsupported objectType \"{1}\"", JALMELIO.Utility.Logging.GetLogPrefix(this), typeString);
                    return;
                }

                try
                {
                    // Everything after the first '#' is the JSON payload.
                    _objectData = JsonConvert.DeserializeObject(message.Substring(contentStartIndex + 1), type);
                }
                catch (JsonException e)
                {
                    JALMELIO.Utility.Logging.LogWarning("{0}: Cannot parse objectType \"{1}\": {2}", JALMELIO.Utility.Logging.GetLogPrefix(this), typeString, e.Message);
                    return;
                }
                if (type == typeof(GroupMemberChange))
                {
                    _objectType = Type.GROUP_MEMBER_CHANGE;
                }
                else if (type == typeof(ScoutResultShallow))
                {
                    _objectType = Type.SCOUT_RESULT;
                }
                else if (type == typeof(CombatShallow))
                {
                    _objectType = Type.COMBAT;
                }
                else if (type == typeof(ScoutResult))
                {
                    _objectType = Type.SCOUT_RESULT_OLD;
                }
                else if (type == typeof(UserClanChestShallow))
                {
                    _objectType = Type.CLAN_CHEST;
                }
                else
                {
                    _objectType = Type.NONE;
                }
            }
        }
    }

    public bool IsScoutResult
    {
        get
        {
            return objectType == Type.SCOUT_RESULT || objectType == Type.SCOUT_RESULT_OLD;
        }
    }

    public bool IsCombat
    {
        get
        {
            return objectType == Type.COMBAT;
        }
    }

    public bool IsClanChest
    {
        get
        {
            return objectType == Type.CLAN_CHEST;
        }
    }

    public bool IsGroupMemberChange
    {
        get
        {
            return objectType == Type.GROUP_MEMBER_CHANGE;
        }
    }

    public bool IsRemoved
    {
        get
        {
            // Removed only when active is explicitly false; null counts as not removed.
            return active != null && active == false;
        }
    }

    public string GroupMemberChangeMessage
    {
        get
        {
            if (IsGroupMemberChange)
            {
                var groupMemberChange = objectData as GroupMemberChange;
                string changeMessage = null;
                // joined wins over kicked, and with neither set the member is reported as having
                // left. Example: joined false, kicked true gives " has been kicked from the clan".
                if (groupMemberChange.joined)
                {
                    changeMessage = "joined";
                }
                else if (groupMemberChange.kicked)
                {
                    changeMessage = "been kicked from";
                }
                else
                {
                    changeMessage = "left";
                }
                return string.Format(" has {0} the clan", changeMessage);
            }
            return null;
        }
    }

    public string chatItemMessage
    {
        get
        {
            // Built once and cached, so later changes to message or active do not change the text.
            if (_chatItemMessage == null)
            {
                // An embedded object is checked before the removed flag, so a removed scout report
                // still shows its report text.
                if (IsScoutResult)
                {
                    string targetName = null;
                    if (objectType == Type.SCOUT_RESULT)
                    {
                        targetName = (objectData as ScoutResultShallow).targetName;
                    }
                    else if (objectType == Type.SCOUT_RESULT_OLD)
                    {
                        targetName = (objectData as ScoutResult).targetName;
                    }
                    _chatItemMessage = string.Format("Shared a Scout Report on\n{0} <nobr>--<size=20>View</size>------</nobr> ", targetName);
                }
                else if (IsCombat)
                {
                    _chatItemMessage = "Shared a Battle Report <nobr>--<size=20>View</size>------</nobr> ";
                }
                else if (IsGroupMemberChange)
                {
                    var groupMemberChange = objectData as GroupMemberChange;
                    _chatItemMessage = string.Format("<font=\"Cubano_Regular\">{0}</font> {1}", groupMemberChange.username, GroupMemberChangeMessage);
                }
                else if (IsClanChest)
                {
                    _chatItemMessage = (objectData as UserClanChestShallow).message;
                }
                else if (IsRemoved)
                {
                    _chatItemMessage = "Message was Removed";
                }
                else
                {
                    // Matches "X: n Y: n" as a whole token bounded by start, end or whitespace;
                    // the surrounding whitespace is consumed and put back as single spaces.
                    // Example: "go X: 12 Y: 34 now" becomes "go <nobr>--<size=20>X: 12 Y:
                    // 34</size>------</nobr> now".
                    string pattern = @"(?:^|\s+)(X:\s\d+\sY:\s\d+)(?:\s+|$)";
                    _chatItemMessage = Regex.Replace(message, pattern, " <nobr>--<size=20>$1</size>------</nobr> ");
                    // Emoji replacement runs after the coordinate markup and only for plain text.
                    _chatItemMessage = StringContainerController.Instance.emojiStringContainer.ReplaceEmoji(_chatItemMessage);
                }
            }
            return _chatItemMessage;
        }
    }
}
