/*
 * Reports the running platform as a fixed name string. Also offers static helpers that turn
 * dictionaries into text, count words and hash strings with MD5.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Security.Cryptography;
using runtime = System.Runtime;
using System.Text;
using System;
using System.Linq;

public class BaseUtility
{
	public static readonly string PLATFORM_ANDROID = "Android";
	public static readonly string PLATFORM_IOS = "iOS";


	/// <summary>
	/// Null in the editor and on any player platform other than Android or iPhone.
	/// </summary>
	public static string platform
	{
		get
		{
			string retVal = null;
			if (Application.isEditor == false)
			{
				if (Application.platform == RuntimePlatform.Android)
					retVal = PLATFORM_ANDROID;
				else if (Application.platform == RuntimePlatform.IPhonePlayer)
					retVal = PLATFORM_IOS;
			}
			return retVal;
		}
	}

	public static string editorPlatform
	{
		get
		{
            string retVal = PLATFORM_IOS;
			return retVal;
		}
	}

	/// <summary>
	/// Use this when editor runs should behave as iOS, since platform alone is null there.
	/// </summary>
	public static string thePlatform
	{
		get
		{
			return Application.isEditor ? editorPlatform : platform;
		}
	}

	
	public static string DictToString<KeyT, ValueT>(Dictionary<KeyT, ValueT> dict)
	{
		if (dict != null)
		{
			 return string.Join("\n", dict.Select(pair => pair.Key.ToString() + " : " + (pair.Value != null ? pair.Value.ToString() : "<null>")).ToArray());
		}
		else
			return "<null>";
	}


	/// <summary>
	/// Starts a new string whenever the next "key : value" line would push the current one past
	/// maxLengthPerString. With a limit of 10 and 6-character lines, each string holds one line. A
	/// single line longer than the limit is kept whole.
	/// </summary>
	public static string[] DictToStrings<KeyT, ValueT>(Dictionary<KeyT, ValueT> dict, int maxLengthPerString = 16000)
	{
		string colonStr = " : ";
		string nullStr = "<null>";
		StringBuilder sb = new StringBuilder();
		List<string> strings = new List<string>();
		foreach (var pair in dict)
		{
			string theStr = pair.Key + colonStr + ((pair.Value != null) ? pair.Value.ToString() : nullStr) + Environment.NewLine;
			// if this next entry (new string ln) would cause us to exceed our maxLengthPerString, start a new string
			if (sb.Length + theStr.Length > maxLengthPerString)
			{
				strings.Add(sb.ToString());
				sb.Length = 0;
			}
			sb.Append(theStr);
		}
		if (sb.Length > 0)
		{
			strings.Add(sb.ToString());
		}
		return strings.ToArray();
	}


	/// <summary>
	/// Each outer pass skips a run of non-whitespace, counts one word, then skips the whitespace
	/// after it. "one two" gives 2, and an empty string gives 0.
	/// </summary>
	public static int WordCount(String text)
	{
		int counter = 0;
		int i = 0;
		while (i < text.Length)
		{
			while (i < text.Length && !char.IsWhiteSpace(text[i]))
			{
				i++;
			}
			counter++;

			while (i < text.Length && char.IsWhiteSpace(text[i]))
			{
				i++;
			}
		}
		return counter;
	}

	/// <summary>
	/// Encodes the input as ASCII and returns the MD5 as 32 uppercase hex characters, unlike the
	/// lowercase form that GetBundleHash returns.
	/// </summary>
	public static string CalculateMD5Hash(string input)
	{
		MD5 md5 = MD5.Create();
		byte[] inputBytes = System.Text.Encoding.ASCII.GetBytes(input);
		byte[] hash = md5.ComputeHash(inputBytes);

		StringBuilder sb = new StringBuilder();
		for (int i = 0; i < hash.Length; i++)
		{
			sb.Append(hash[i].ToString("X2"));
		}
		return sb.ToString();

	}
}
