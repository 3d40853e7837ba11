/*
 * Matches asset bundle names against a list of bundle patterns, and reads bundle names, variants
 * and file hashes. A pattern is "root" or "root.variant" for an exact name, or "prefix*" with an
 * optional ".variant" for a name prefix. GetAnyMatchingIndex tries the exact patterns first, then
 * the longest matching prefix, and returns the list index or -1.
 */
using System.IO;
using System.Security.Cryptography;
using System;
using System.Linq;
using UnityEngine;

public class AssetBundleUtility
{
	public static bool IsPrefix(string bundleString)
	{
		return bundleString.Contains("*");
	}

	/// <summary>
	/// Returns the text before the first "*", so "ui*.hd" gives "ui". Call it only after IsPrefix
	/// is true, because IndexOf returns -1 otherwise.
	/// </summary>
	public static string GetPrefix(string bundleString)
	{
		return bundleString.Substring(0, bundleString.IndexOf("*"));
	}

	public static bool HasSuffix(string bundleString)
	{
		return bundleString.Contains(".");
	}

	public static string GetSuffix(string bundleString)
	{
		return bundleString.Substring(bundleString.LastIndexOf(".") + 1);
	}

	/// <summary>
	/// Drops the text from the last "." onward, so "a.b.hd" gives the root "a.b", while GetSuffix
	/// gives "hd".
	/// </summary>
	public static string GetRoot(string bundleString)
	{
		if (HasSuffix(bundleString))
		{
			return bundleString.Substring(0, bundleString.LastIndexOf("."));
		}
		else
		{
			return bundleString;
		}
	}

	/// <summary>
	/// Skips empty patterns and patterns containing "*". The first pattern whose root equals
	/// bundleName wins if it has no variant or if its variant equals bundleVariant, so a null
	/// bundleVariant matches only variant-free patterns.
	/// </summary>
	public static int GetExactMatchingIndex(string[] bundleList, string bundleName, string bundleVariant = null)
	{
		int bundleIndex = -1;
		for (int i = 0; i < bundleList.Length; i++)
		{
			var item = bundleList[i];
			if (string.IsNullOrEmpty(item)) continue;
			if (IsPrefix(item)) continue;
			var hasSuffix = HasSuffix(item);
			if (GetRoot(item) == bundleName)
			{
				if (!hasSuffix || (hasSuffix && bundleVariant == GetSuffix(item)))
				{
					bundleIndex = i;
					break;
				}
			}
		}
		return bundleIndex;
	}

	/// <summary>
	/// Keeps the longest matching prefix, and the earlier one on ties. A bare "*" has an empty
	/// prefix, so it matches every name with length 0 and loses to any longer match. For "ui_main",
	/// "ui*" beats "*", and "ui_m*" beats both.
	/// </summary>
	public static int GetPrefixMatchingIndex(string[] bundleList, string bundleName, string bundleVariant = null)
	{
		int bundleIndex = -1;
		int prefixLength = -1;
		for (int i = 0; i < bundleList.Length; i++)
		{
			var item = bundleList[i];
			if (string.IsNullOrEmpty(item)) continue;
			if (!IsPrefix(item)) continue;
			var prefix = GetPrefix(item);
			var hasSuffix = HasSuffix(item);
			if (bundleName.StartsWith(prefix))
			{
				if (!hasSuffix || (hasSuffix && bundleVariant == GetSuffix(item)))
				{
					if (prefixLength < prefix.Length)
					{
						prefixLength = prefix.Length;
						bundleIndex = i;
					}
				}
			}
		}
		return bundleIndex;
	}

	public static int GetAnyMatchingIndex(string[] bundleList, string bundleName, string bundleVariant = null)
	{
		int bundleIndex = -1;
		if ((bundleIndex = GetExactMatchingIndex(bundleList, bundleName, bundleVariant)) != -1)
		{
		}
		else if ((bundleIndex = GetPrefixMatchingIndex(bundleList, bundleName, bundleVariant)) != -1)
		{
		}
		else
			bundleIndex = Array.IndexOf(bundleList, "*");
		return bundleIndex;
	}

	public static string GetBundleNameFromBundleFileName(string bundleFileName)
	{
		int idx = bundleFileName.LastIndexOf(".");
		if (idx >= 0)
			return bundleFileName.Substring(0, idx);
		else
			return bundleFileName;
	}

	public static string GetBundleVariantFromBundleFileName(string bundleFileName)
	{
		int idx = bundleFileName.LastIndexOf(".");
		if (idx >= 0)
			return bundleFileName.Substring(idx + 1);
		else
			return null;
	}

	/// <summary>
	/// Returns the file's MD5 as 32 lowercase hex characters without dashes, or null when the file
	/// does not exist.
	/// </summary>
	public static string GetBundleHash(string path)
	{
		if (File.Exists(path))
		{
			using (var md5 = MD5.Create())
			{
				using (var stream = File.OpenRead(path))
				{
					return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", string.Empty).ToLower();
				}
			}
		}

		return null;
	}
}
