/*
 * Builds the single-line text for a chat bar entry. Setup picks a colored scope tag from the chat
 * mode, then SetUsernameAndMessage cleans the username and picks the body by message kind. Every
 * bit of user text passes through EscapeRichText, so a '<' in it shows as a literal character.
 * Plain messages get the scope and colored name prefix, while shared reports and group changes
 * replace the whole line.
 */
using System;
using JALMELIO.Extension;
using TMPro;

public class ChatBarItemController : PoolableObject
{
	public TMP_Text text;

	public void Setup(ChatMenuMode mode, ChatMessage chatMessage)
	{
		string scope;
		// Any mode other than GLOBAL is labelled as clan chat.
		if (mode == ChatMenuMode.GLOBAL)
		{
			scope = $"<color=#{SingletonBehaviour<AssetContainerController>.Instance.colorAsset.textOther.ToHex()}>[Realm]</color>";
		}
		else
		{
			scope = $"<color=#{SingletonBehaviour<AssetContainerController>.Instance.colorAsset.textClan.ToHex()}>[Clan]</color>";
		}
		SetUsernameAndMessage(scope, chatMessage);
	}

	private void SetUsernameAndMessage(string scope, ChatMessage chatMessage)
	{
		string text = chatMessage.username;
		// Only text up to the first ']' is dropped: "[K]Bob" gives IndexOf 2, so Substring(3)
		// leaves "Bob".
		if (text.Contains("]"))
		{
			text = text.Substring(text.IndexOf("]") + 1);
		}
		text = EscapeRichText(text);
		string text2 = string.Empty;
		bool flag = false;
		if (chatMessage.objectData == null)
		{
			// The message is cut before escaping, so the 80-character limit counts raw characters,
			// not the longer escaped form.
			if (chatMessage.message.Length > 80)
			{
				text2 = chatMessage.message.Substring(0, 80);
			}
			else
			{
				text2 = chatMessage.message;
			}
			text2 = SingletonBehaviour<StringContainerController>.Instance.emojiStringContainer.ReplaceEmoji(EscapeRichText(text2));
		}
		else if (chatMessage.IsScoutResult)
		{
			flag = true;
			text2 = $"{EscapeRichText(chatMessage.username)} shared a scout report!";
		}
		else if (chatMessage.IsCombat)
		{
			flag = true;
			text2 = $"{EscapeRichText(chatMessage.username)} shared a battle report!";
		}
		else if (chatMessage.IsGroupMemberChange)
		{
			flag = true;
			GroupMemberChange groupMemberChange = chatMessage.objectData as GroupMemberChange;
			text2 = $"{EscapeRichText(groupMemberChange.username)}{chatMessage.GroupMemberChangeMessage}";
		}
		else if (chatMessage.IsClanChest)
		{
			text2 = (chatMessage.objectData as UserClanChestShallow).message;
		}
		// When flag is set the body stands alone. Clan chest text, and any objectData of no listed
		// kind (which leaves the body empty), still get the prefix.
		if (flag)
		{
			this.text.text = text2;
		}
		else
		{
			this.text.text = $"{scope}<color=#{SingletonBehaviour<AssetContainerController>.Instance.colorAsset.usernameOther.ToHex()}>{text}:</color> {text2}";
		}
	}

	private static string EscapeRichText(string value)
	{
		if (string.IsNullOrEmpty(value))
		{
			return value;
		}
		// Each '<' is wrapped in noparse so TextMeshPro draws it literally instead of starting a
		// tag.
		return value.Replace("<", "<noparse><</noparse>");
	}
}
