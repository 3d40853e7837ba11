using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Emoji codes typed in chat and mail (e.g. ":)") and the text each is shown as (e.g. a sprite tag
/// of the emoji font).
/// </summary>
[Serializable]
public class EmojiStringContainer : ScriptableObject
{
	[Serializable]
	public class Emoji
	{
		public string code;
		public string replacement;
	}

	public List<Emoji> emojis = new List<Emoji>();

	/// <summary>
	/// The text with every emoji code replaced; longer codes are replaced first, so a code that
	/// contains a shorter one wins.
	/// </summary>
	public string ReplaceEmoji(string text)
	{
		if (string.IsNullOrEmpty(text) || emojis == null || emojis.Count == 0)
		{
			return text;
		}
		var ordered = new List<Emoji>(emojis);
		ordered.RemoveAll(emoji => emoji == null || string.IsNullOrEmpty(emoji.code));
		ordered.Sort((a, b) => b.code.Length.CompareTo(a.code.Length));
		foreach (var emoji in ordered)
		{
			text = text.Replace(emoji.code, emoji.replacement ?? string.Empty);
		}
		return text;
	}
}
