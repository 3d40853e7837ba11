/*
 * Static entry points for chat. Links open the chat menu, diplomacy board, player options and
 * topic modal, and thin accessors read and write last-read markers kept in PreferenceStore. Server
 * calls send messages and share reports or coordinates into the clan chat. After a successful send
 * the result goes to ChatStore, then PollChat asks the server for anything newer than the store's
 * last ids, and only then does the caller's optional success callback run. Share methods first run
 * ShareCheck, which stops with an alert when the user has no clan, and their success path adds a
 * toast through GetShareCallback. FormatMessage rewrites coordinate text into a uniform X/Y form
 * and strips angle-bracket tags for display.
 */
using System.Text.RegularExpressions;
using System.Text;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class ChatService : AbstractPointsService
{
  public static void ChatLink()
  {
    KrakenScreenController.Instance.ShowMenu<ChatMenuController>();
  }

  public static void ChatLink(ChatMenuMode mode)
  {
    KrakenScreenController.Instance.ShowMenu<ChatMenuController>(mode);
  }

  public static void DiplomacyBoardLink(int groupId)
  {
    // The boards open only once the config supplies a comment price; otherwise the user gets a
    // placeholder alert.
    if (Singleton<ConfigStore>.Instance.postGroupCommentPrice != null)
    {
      KrakenScreenController.Instance.ShowMenu<ChatMenuController>(ChatMenuMode.DIPLOMACY, groupId);
      // The other overlays are hidden after the menu opens so nothing covers the board.
      KrakenScreenController.Instance.HideDialogs();
      KrakenScreenController.Instance.HideModals();
      KrakenScreenController.Instance.HidePopup();
    }
    else
    {
      KrakenScreenController.Instance.ShowAlertModal("Diplomacy Boards", "Coming soon!");
    }
  }
  
  public static void ChatPlayerOptionsLink(int userId, ChatMessage chatMessage)
  {
    // The user's own messages need no server lookup. For anyone else, the other user's packet is
    // fetched first, with the activity indicator attached to the top HUD.
    if (userId == UserStore.Instance.gameUser.userId)
    {
      KrakenScreenController.Instance.ShowDialog<ChatPlayerOptionsDialogController>(chatMessage);
    }
    else
    {
      GameObject gameObjectToAttachActivityIndicator = KrakenScreenController.Instance.topHud.gameObject;
      ActivityIndicatorController.StartActivityIndicator(gameObjectToAttachActivityIndicator, true);
      UserManager.GetOtherUserPacket(userId, delegate(OtherUserPacket userPacket)
        {
          ActivityIndicatorController.StopActivityIndicator(gameObjectToAttachActivityIndicator);
          KrakenScreenController.Instance.ShowDialog<ChatPlayerOptionsDialogController>(userPacket, chatMessage);
        },
        KrakenUtility.GetDefaultFailureCallback(gameObjectToAttachActivityIndicator)
      );
    }
  }

  public static void ChatTopicLink()
  {
    KrakenScreenController.Instance.ShowModal<ChatTopicModalController>();
  }

  /// <summary>
  /// These accessors only read and write the markers stored in PreferenceStore.
  /// </summary>
  public static int GetLastReadGroupChatId()
  {
    return PreferenceStore.Instance.lastReadGroupChatId;
  }
  public static int GetLastReadGroupCommentModifyTime()
  {
    return PreferenceStore.Instance.lastReadGroupCommentModifyTime;
  }
  public static void SetLastReadGroupChatId(int lastReadId)
  {
    PreferenceStore.Instance.lastReadGroupChatId = lastReadId;
  }
  public static void SetLastReadGroupCommentModifyTime(int lastModifyTime)
  {
    PreferenceStore.Instance.lastReadGroupCommentModifyTime = lastModifyTime;
  }

  public static void ShareScoutReport(
    int scoutInstanceId,
    RemoteSuccessCallback<GroupChat> success = null,
    RemoteFailureCallback<JObject> failure = null
  )
  {
    // ShareCheck guards the groupId.Value read below, which would throw if the user has no clan.
    if (!ShareCheck()) return;
    MessageManager.SendGroupScoutReport(
      Singleton<GroupStore>.Instance.groupId.Value,
      scoutInstanceId,
      GetShareCallback(
        ToastType.ScoutReportSharedConfirmation,
        delegate(GroupChat groupChat)
        {
          if (success != null)
          {
            success(groupChat);
          }
        }
      ),
      failure
    );
  }

  public static void ShareCombatReport(
    int combatInstanceId,
    RemoteSuccessCallback<GroupChat> success = null,
    RemoteFailureCallback<JObject> failure = null
  )
  {
    if (!ShareCheck()) return;
    MessageManager.SendGroupCombatReport(
      Singleton<GroupStore>.Instance.groupId.Value,
      combatInstanceId,
      GetShareCallback(
        ToastType.CombatResultShared,
        delegate(GroupChat groupChat)
        {
          if (success != null)
          {
            success(groupChat);
          }
        }
      ),
      failure
    );
  }

  public static void ShareCoordinate(
    int x,
    int y,
    string name = null,
    RemoteSuccessCallback<GroupChat> success = null,
    RemoteFailureCallback<JObject> failure = null
  )
  {
    if (!ShareCheck()) return;

    // An optional name is placed before the coordinate text, separated by one space.
    string message = RealmCoordinate.ToString(x, y);
    if (!string.IsNullOrEmpty(name))
    {
      message = string.Format("{0} {1}", name, message);
    }

    MessageManager.SendGroupChat(
      Singleton<GroupStore>.Instance.groupId.Value,
      message,
      GetShareCallback(
        ToastType.CoordinateShared,
        delegate(GroupChat groupChat)
        {
          if (success != null)
          {
            success(groupChat);
          }
        }
      ),
      failure
    );
  }

  public static void SendGlobalMessage(
    string message,
    RemoteSuccessCallback<GlobalMessage> success = null,
    RemoteFailureCallback<JObject> failure = null
  )
  {
    MessageManager.SendGlobalMessage(
      message,
      delegate(GlobalMessage globalMessage)
      {
        // ChatStore is told about the sent message before PollChat reads its last ids.
        Singleton<ChatStore>.Instance.OnSendGlobalMessage(globalMessage);
        PollChat();

        if (success != null)
        {
          success(globalMessage);
        }
      },
      failure
    );
  }

  public static void SendGroupChat(
    string message,
    RemoteSuccessCallback<GroupChat> success = null,
    RemoteFailureCallback<JObject> failure = null
  )
  {
    // Needs a clan. Unlike the share methods, nothing checks groupId here, and reading Value on an
    // empty nullable throws.
    MessageManager.SendGroupChat(
      Singleton<GroupStore>.Instance.groupId.Value,
      message,
      delegate(GroupChat groupChat)
      {
        Singleton<ChatStore>.Instance.OnSendGroupChat(groupChat);
        PollChat();

        if (success != null)
        {
          success(groupChat);
        }
      },
      failure
    );
  }

  public static void PostGroupComment(
    int groupId,
    string message,
    RemoteSuccessCallback<GroupComment> success = null,
    RemoteFailureCallback<JObject> failure = null
  )
  {
    // Posts to the board of the given group id rather than the user's own clan, so there is no
    // clan check.
    GroupWallManager.PostGroupComment(
      groupId,
      message,
      delegate(GroupCommentUpdate data)
      {
        Singleton<ChatStore>.Instance.OnPostGroupComment(data.groupComment);
        PollChat();

        if (success != null) success(data.groupComment);
      },
      failure
    );
  }

  public static void PollChat()
  {
    ChatStore chatStore = Singleton<ChatStore>.Instance;
    // Passes the store's newest global message id, clan chat id and comment modify time so the
    // server can return only newer items. No success handler is given here.
    PollManager.PollChat(
      chatStore.globalMessagesLastId,
      chatStore.groupChatLastId,
      chatStore.groupCommentLastModifyTime,
      null,
      KrakenUtility.GetDefaultFailureCallback(null, null, null, true)
    );
  }

  private static bool ShareCheck()
  {
    if (!Singleton<GroupStore>.Instance.groupId.HasValue)
    {
      KrakenScreenController.Instance.ShowAlertModal("Join A Clan!", "Join a clan to share coordinates and reports!");
      return false;
    }
    return true;
  }

  /// <summary>
  /// Builds the success handler every share method uses: poll, then show the given toast, then run
  /// the extra callback if one was passed.
  /// </summary>
  private static RemoteSuccessCallback<GroupChat> GetShareCallback(
    ToastType toastType,
    RemoteSuccessCallback<GroupChat> additionalCallback
  )
  {
    return delegate(GroupChat groupChat)
      {
        PollChat();
        KrakenScreenController.Instance.toastOverlay.EnqueueToast(toastType);
        if (additionalCallback != null)
        {
          additionalCallback(groupChat);
        }
      };
  }

  public static string FormatMessage(string message)
  {
    message = FormatHotLink(message);
    // Hot links are formatted first, then anything between angle brackets is removed non-greedily,
    // so "a <b>c</b>" becomes "a c". The inserted coordinate text has no angle brackets, so it
    // survives this step.
    message = Regex.Replace(message, "<.*?>", string.Empty);
    return message;
  }

  private static string FormatHotLink(string message)
  {
    // Accepts three forms, each bounded by whitespace or the start or end of the string: 12x34y,
    // 34y12x, and x:12 y:34 with optional spaces. The bounding whitespace is part of the match and
    // gets replaced, which is why the replacement text starts and ends with a space.
    string hotLinkCoordinateRegex = @"(^|\s)((\d+(X|x)\d+(Y|y))|(\d+(Y|y)\d+(X|x))|((X|x):\s*\d+\s*(Y|y):\s*\d+))($|\s)";
    string nonWhitespaceAdjacentDigitRegex = @"(\d+)";

    MatchCollection outerMatches = Regex.Matches(message, hotLinkCoordinateRegex, RegexOptions.IgnoreCase);
    StringBuilder resultMessage = new StringBuilder();
    int currentIndex = 0;
    //iterate matches in case there's more than one in the message
    foreach (Match match in outerMatches)
    {
      int matchIndex = match.Index;
      int matchLength = match.Length;
      //find the inner matches to extract the message location
      MatchCollection innerMatches = Regex.Matches(message.Substring(matchIndex, matchLength), nonWhitespaceAdjacentDigitRegex, RegexOptions.IgnoreCase);
      int xLocation = -1;
      int yLocation = -1;
      // The first number found becomes x and the second y. In the "34y12x" form the two are
      // swapped afterwards, so each value follows its letter.
      foreach (Match innerMatch in innerMatches)
      {
        if (xLocation == -1)
        {
          // TryParse sets the value to 0 if the digits overflow int, so such a number is treated
          // as 0.
          int.TryParse(innerMatch.Groups[1].Value, out xLocation);
        }
        else
        {
          int.TryParse(innerMatch.Groups[1].Value, out yLocation);
        }
      }

      // Group 6 is the y-first alternative of the outer pattern.
      if (match.Groups[6].Success)
      {
        int swapLocation = xLocation;
        xLocation = yLocation;
        yLocation = swapLocation;
      }

      // if x or y are out of range return the message unformatted
      RealmMap currentWorldMap = Singleton<RealmStore>.Instance.currentWorldMap;
      // Only values above the map width or height are rejected. A rejection returns the whole
      // original message, dropping any earlier matches that were already rewritten.
      if (xLocation > currentWorldMap.width || yLocation > currentWorldMap.height) return message;

      StringBuilder locationString = new StringBuilder();
      // Non-breaking spaces keep the coordinate on one line. Example: "go 12x34y now" has the
      // match " 12x34y ", which gives x 12 and y 34, and the result is "go X: 12 Y: 34 now".
      locationString.Append(" X:\u00A0");
      locationString.Append(xLocation.ToString());
      locationString.Append("\u00A0Y:\u00A0");
      locationString.Append(yLocation.ToString());
      locationString.Append(" ");
      resultMessage.Append(message.Substring(currentIndex, matchIndex - currentIndex));
      resultMessage.Append(locationString.ToString());
      // currentIndex marks the end of the last match, so the next iteration copies the plain text
      // that lies between matches.
      currentIndex = matchIndex+matchLength;
    }
    //if we have worked the message make sure to add the rest
    if (currentIndex < message.Length)
    {
      // Copies the text after the last match. With no matches this copies the whole message, and
      // an empty message yields an empty string.
      resultMessage.Append(message.Substring(currentIndex));
    }

    return resultMessage.ToString();
  }
}
