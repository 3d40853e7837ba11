using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Utility;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;

/// <summary>
/// The game's shared helpers: default request callbacks, number, time and name formatting, and the
/// checks run before a march. Formatting helpers that read naturally on a value are extension
/// methods.
/// </summary>
public static class KrakenUtility
{
	public const string DEFAULT_TIME_STRING = "--:--";

	/// <summary>
	/// Sites that are wonders.
	/// </summary>
	public static readonly HashSet<SiteType> wonderSiteTypes = new HashSet<SiteType> { SiteType.WONDER };

	/// <summary>
	/// Abbreviation units, smallest first; a value is abbreviated with the largest unit it reaches.
	/// </summary>
	public enum NameOfNumber
	{
		NONE = 0,
		k_KILO = 1,
		k_MILLION = 2,
		k_BILLION = 3,
		k_TRILLION = 4,
	}

	/// <summary>
	/// The abbreviation unit from which a component starts shortening numbers, as set in the scene.
	/// </summary>
	public enum IndexToNameOfNumberMapping
	{
		NONE = 0,
		KILO = 1,
		MILLION = 2,
		BILLION = 3,
		TRILLION = 4,
	}

	static readonly string[] NUMBER_SUFFIXES = { string.Empty, "K", "M", "B", "T" };

	public static NameOfNumber GetNameOfNumber(IndexToNameOfNumberMapping index)
	{
		return (NameOfNumber)(int)index;
	}

	// REQUEST CALLBACKS

	/// <summary>
	/// Stops the activity indicator on the requesting object, then calls extraCallback.
	/// </summary>
	public static RemoteSuccessCallback<JObject> GetDefaultSuccessCallback(GameObject requesting = null, RemoteSuccessCallback<JObject> extraCallback = null)
	{
		return GetDefaultSuccessCallback<JObject>(requesting, extraCallback);
	}

	public static RemoteSuccessCallback<T> GetDefaultSuccessCallback<T>(GameObject requesting, RemoteSuccessCallback<T> extraCallback)
	{
		return delegate (T data)
		{
			if (requesting != null)
			{
				ActivityIndicatorController.StopActivityIndicator(requesting);
			}
			if (extraCallback != null)
			{
				extraCallback(data);
			}
		};
	}

	/// <summary>
	/// Logs the failure and stops the activity indicator on the requesting object. A request made
	/// from the UI (one with a requesting object) shows the error to the player; with reportError
	/// the failure is also reported to analytics. Then extraCallback and failCallbackData get it.
	/// </summary>
	public static RemoteFailureCallback<JObject> GetDefaultFailureCallback(GameObject requesting = null, Action<JObject, string> extraCallback = null, Action<JObject, string> failCallbackData = null, bool reportError = true)
	{
		return delegate (JObject data, string message)
		{
			string displayMessage = LogFailure(data, message);

			if (requesting != null)
			{
				ActivityIndicatorController.StopActivityIndicator(requesting);
				if (KrakenScreenController.Instance != null)
				{
					KrakenScreenController.Instance.ShowAlertModal("Whoops!", displayMessage);
				}
			}

			if (reportError)
			{
				SharedAnalyticsManager.LogError("RequestFailure", new Dictionary<string, object> { { "message", displayMessage } });
			}

			if (extraCallback != null)
			{
				extraCallback(data, message);
			}
			if (failCallbackData != null)
			{
				failCallbackData(data, message);
			}
		};
	}

	/// <summary>
	/// For requests that handle their own failures (e.g. background polls): logged, reported and
	/// handed to onFailure.
	/// </summary>
	public static RemoteFailureCallback<JObject> GetDefaultFailureCallback(Action<JObject, string> onFailure)
	{
		return GetDefaultFailureCallback(null, null, onFailure, true);
	}

	public static RemoteFailureCallback<JObject> GetDefaultFailureCallback(Action<JObject, string> onFailure, GameObject requesting, bool reportError)
	{
		return GetDefaultFailureCallback(requesting, null, onFailure, reportError);
	}

	/// <summary>
	/// Logs a failed request and returns the text to show: the server's exception message when the
	/// response carries one, else the transport message.
	/// </summary>
	public static string LogFailure(JObject data, string message)
	{
		string displayMessage = message;
		JToken exception;
		if (data != null && data.TryGetValue("exception", out exception) && exception != null && exception.Type != JTokenType.Null)
		{
			displayMessage = exception.Type == JTokenType.String ? exception.Value<string>() : exception.ToString();
		}
		if (string.IsNullOrEmpty(displayMessage))
		{
			displayMessage = "Unknown Error";
		}
		Logging.LogError("Request failed: {0}{1}", displayMessage, data != null ? "\n" + data.ToString() : string.Empty);
		return displayMessage;
	}

	/// <summary>
	/// For data the client should have but does not (e.g. a tech tree entry): the problem is logged
	/// and reported, and the player is offered a restart. onPrompted runs when the player answers
	/// the prompt, just before the restart.
	/// </summary>
	public static void PromptToRestartGame(string actionName, string message, string title, Action onPrompted = null)
	{
		Logging.LogError("Missing client data ({0}): {1}", actionName, message);
		SharedAnalyticsManager.LogError(actionName);
		if (KrakenScreenController.Instance != null)
		{
			KrakenScreenController.Instance.ShowAlertModal(title, message, null, delegate ()
			{
				if (onPrompted != null)
				{
					onPrompted();
				}
				KrakenApplication.Instance.Restart();
			}, "Restart");
		}
	}

	/// <summary>
	/// The arguments of NotificationModalController for a start-up notice: its text, the close
	/// action, a "Go To" action opening the notice's link (null without one), and the items the
	/// notice granted.
	/// </summary>
	public static object[] GetStartupNoticeArgs(StartupNotice startupNotice, GameState gameState, UnityAction onClose)
	{
		UnityAction gotoAction = null;
		if (!string.IsNullOrEmpty(startupNotice.url))
		{
			string url = startupNotice.url;
			gotoAction = delegate ()
			{
				Application.OpenURL(url);
				if (onClose != null)
				{
					onClose();
				}
			};
		}

		var rewards = new List<UnlockItem>();
		if (startupNotice.unlockResult != null && startupNotice.unlockResult.grantedItems != null)
		{
			foreach (var grantedItem in startupNotice.unlockResult.grantedItems)
			{
				// Each entry is [item id, amount].
				if (grantedItem != null && grantedItem.Count >= 2)
				{
					rewards.Add(new UnlockItem { unlockType = UnlockType.ITEM, itemId = grantedItem[0], amount = grantedItem[1] });
				}
			}
		}

		return new object[] { startupNotice.text ?? string.Empty, onClose, gotoAction, rewards };
	}

	// NUMBERS

	/// <summary>
	/// Whole number with thousands separators (when addCommaDivider), abbreviated from a thousand
	/// on when shortHand: 1234567 gives "1.2M", 999 gives "999".
	/// </summary>
	public static string FormatDecimal(double value, bool shortHand = true, bool addCommaDivider = true)
	{
		return FormatDecimal(value, shortHand ? NameOfNumber.k_KILO : NameOfNumber.NONE, addCommaDivider);
	}

	public static string FormatDecimal(this long value, bool shortHand = true, bool addCommaDivider = true)
	{
		return FormatDecimal((double)value, shortHand, addCommaDivider);
	}

	/// <summary>
	/// Abbreviates from the given unit on (NONE never abbreviates); an abbreviated value keeps one
	/// decimal, dropped when it is zero.
	/// </summary>
	public static string FormatDecimal(double value, NameOfNumber shortenFrom, bool addCommaDivider = true)
	{
		return FormatNumber(value, shortenFrom, addCommaDivider, false);
	}

	public static string FormatDecimal(this long value, NameOfNumber shortenFrom, bool addCommaDivider = true)
	{
		return FormatDecimal((double)value, shortenFrom, addCommaDivider);
	}

	/// <summary>
	/// As FormatDecimal, but an abbreviated value is cut rather than rounded: 1999 gives "1.9K".
	/// </summary>
	public static string FormatTruncatedDecimal(double value, bool abbreviate = true, bool addCommaDivider = true)
	{
		return FormatNumber(value, abbreviate ? NameOfNumber.k_KILO : NameOfNumber.NONE, addCommaDivider, true);
	}

	/// <summary>
	/// FormatDecimal with a sign: "+1,200", or "-1,200" when negative is set or the value is below
	/// zero.
	/// </summary>
	public static string FormatDecimalSigned(double value, NameOfNumber shortenFrom = NameOfNumber.k_KILO, bool addCommaDivider = true, bool negative = false)
	{
		bool isNegative = negative || value < 0;
		string text = FormatDecimal(Math.Abs(value), shortenFrom, addCommaDivider);
		return (isNegative ? "-" : "+") + text;
	}

	/// <summary>
	/// Number with up to one decimal ("12.5", "12"); abbreviated from a thousand on when shortHand.
	/// </summary>
	public static string FormatDouble(this double value, bool shortHand = false, bool addCommaDivider = true)
	{
		if (shortHand && Math.Abs(value) >= 1000)
		{
			return FormatDecimal(value, true, addCommaDivider);
		}
		double rounded = Math.Round(value, 1, MidpointRounding.AwayFromZero);
		return rounded.ToString(addCommaDivider ? "#,0.#" : "0.#", CultureInfo.InvariantCulture);
	}

	public static string FormatDouble(this float value, bool shortHand = false, bool addCommaDivider = true)
	{
		return FormatDouble((double)value, shortHand, addCommaDivider);
	}

	public static string FormatTroopCount(double count)
	{
		return FormatDecimal(count, true, true);
	}

	/// <summary>
	/// Amount of an item or reward: "x12"; zero shows "x0" only with positiveZero, else "0".
	/// </summary>
	public static string FormatItemCount(double count, bool positiveZero = false, bool shortHand = true, bool addCommaDivider = true)
	{
		string text = FormatDecimal(count, shortHand, addCommaDivider);
		if (count > 0 || (count == 0 && positiveZero))
		{
			return "x" + text;
		}
		return text;
	}

	/// <summary>
	/// A fraction as a percentage with the given decimals: 0.4567 with 2 gives "45.67%".
	/// </summary>
	public static string FormatPercentage(double fraction, int decimals = 0)
	{
		decimals = Mathf.Clamp(decimals, 0, 10);
		return (fraction * 100.0).ToString("F" + decimals, CultureInfo.InvariantCulture) + "%";
	}

	/// <summary>
	/// A store price as given by the store ("$0.99"); a bare number gets a dollar sign.
	/// </summary>
	public static string FormatCurrency(string price)
	{
		if (string.IsNullOrEmpty(price))
		{
			return string.Empty;
		}
		double amount;
		if (double.TryParse(price, NumberStyles.Number, CultureInfo.InvariantCulture, out amount))
		{
			return FormatCurrency(amount);
		}
		return price;
	}

	public static string FormatCurrency(double price)
	{
		return "$" + price.ToString("#,0.00", CultureInfo.InvariantCulture);
	}

	public static string GetOrdinal(int number)
	{
		int lastTwo = Math.Abs(number) % 100;
		if (lastTwo >= 11 && lastTwo <= 13)
		{
			return "th";
		}
		switch (Math.Abs(number) % 10)
		{
			case 1: return "st";
			case 2: return "nd";
			case 3: return "rd";
			default: return "th";
		}
	}

	/// <summary>
	/// "1st", "2nd", "11th"...
	/// </summary>
	public static string FormatOrdinal(this int number)
	{
		return number.ToString(CultureInfo.InvariantCulture) + GetOrdinal(number);
	}

	public static string FormatCoordinate(int x, int y)
	{
		return string.Format("X: {0} Y: {1}", x, y);
	}

	static string FormatNumber(double value, NameOfNumber shortenFrom, bool addCommaDivider, bool truncate)
	{
		string wholeFormat = addCommaDivider ? "#,0" : "0";
		double magnitude = Math.Abs(value);
		int unit = 0;
		if (shortenFrom != NameOfNumber.NONE)
		{
			while (unit + 1 < NUMBER_SUFFIXES.Length && magnitude >= Math.Pow(1000, unit + 1))
			{
				unit++;
			}
			if (unit < (int)shortenFrom)
			{
				unit = 0;
			}
		}

		if (unit == 0)
		{
			double whole = truncate ? Math.Truncate(value) : Math.Round(value, MidpointRounding.AwayFromZero);
			return whole.ToString(wholeFormat, CultureInfo.InvariantCulture);
		}

		double scaled = value / Math.Pow(1000, unit);
		scaled = truncate ? Math.Truncate(scaled * 10) / 10 : Math.Round(scaled, 1, MidpointRounding.AwayFromZero);
		// Rounding may reach the next unit: 999,960 gives "1M" rather than "1000K".
		if (Math.Abs(scaled) >= 1000 && unit + 1 < NUMBER_SUFFIXES.Length)
		{
			unit++;
			scaled = scaled / 1000;
		}
		return scaled.ToString(addCommaDivider ? "#,0.#" : "0.#", CultureInfo.InvariantCulture) + NUMBER_SUFFIXES[unit];
	}

	// TIME

	static readonly DateTime EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// A server timestamp (seconds since 1970, UTC) as a UTC date.
	/// </summary>
	public static DateTime TimestampToDateTime(this int timestamp)
	{
		return EPOCH.AddSeconds(timestamp);
	}

	public static DateTime TimestampToDateTime(this long timestamp)
	{
		return EPOCH.AddSeconds(timestamp);
	}

	public static DateTime TimestampToDateTime(this double timestamp)
	{
		return EPOCH.AddSeconds(timestamp);
	}

	public static double DatetimeToTimestamp(DateTime dateTime)
	{
		return (dateTime.ToUniversalTime() - EPOCH).TotalSeconds;
	}

	/// <summary>
	/// The timestamp in the device's local time, e.g. "2024-05-01 18:30".
	/// </summary>
	public static string TimestampToLocalTime(this int timestamp)
	{
		return TimestampToDateTime(timestamp).ToLocalTime().ToString("yyyy-MM-dd HH:mm", CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// How long ago the timestamp was, by server time: "just now", "5m ago", "3h ago", "2d ago".
	/// </summary>
	public static string TimestampToTimeSince(this int timestamp)
	{
		DateTime now = Singleton<TimeSyncStore>.Instance != null ? Singleton<TimeSyncStore>.Instance.CurrentServerTime : DateTime.UtcNow;
		TimeSpan since = now - TimestampToDateTime(timestamp);
		if (since.TotalMinutes < 1)
		{
			return "just now";
		}
		if (since.TotalHours < 1)
		{
			return string.Format("{0}m ago", (int)since.TotalMinutes);
		}
		if (since.TotalDays < 1)
		{
			return string.Format("{0}h ago", (int)since.TotalHours);
		}
		return string.Format("{0}d ago", (int)since.TotalDays);
	}

	/// <summary>
	/// Clock form: "1:02:03", or "01:02:03" when padded; hours are left out below an hour unless
	/// padded ("2:03"). With showDays, whole days are shown apart ("1d 02:03:04"). Negative spans
	/// count as zero.
	/// </summary>
	public static string FormatTimeSpan(TimeSpan timeSpan, bool padded = false, bool showDays = false)
	{
		if (timeSpan < TimeSpan.Zero)
		{
			timeSpan = TimeSpan.Zero;
		}
		int days = showDays ? timeSpan.Days : 0;
		int hours = showDays ? timeSpan.Hours : (int)timeSpan.TotalHours;
		string clock;
		if (padded)
		{
			clock = string.Format("{0:00}:{1:00}:{2:00}", hours, timeSpan.Minutes, timeSpan.Seconds);
		}
		else if (hours > 0 || days > 0)
		{
			clock = string.Format("{0}:{1:00}:{2:00}", hours, timeSpan.Minutes, timeSpan.Seconds);
		}
		else
		{
			clock = string.Format("{0}:{1:00}", timeSpan.Minutes, timeSpan.Seconds);
		}
		return days > 0 ? string.Format("{0}d {1}", days, clock) : clock;
	}

	/// <summary>
	/// Short form with the two largest units: "1d 4h", "3h 20m", "5m 2s", "45s". With
	/// truncateSingleUnit a zero second unit is left out ("3h" for "3h 0m"). The second unit is
	/// padded with zeros to minUnitWidth digits ("5m 02s").
	/// </summary>
	public static string FormatAbbreviatedTimeSpan(this TimeSpan timeSpan, bool truncateSingleUnit = false, int minUnitWidth = 2)
	{
		if (timeSpan < TimeSpan.Zero)
		{
			timeSpan = TimeSpan.Zero;
		}
		long totalSeconds = (long)Math.Ceiling(timeSpan.TotalSeconds);
		long[] values = { totalSeconds / 86400, (totalSeconds / 3600) % 24, (totalSeconds / 60) % 60, totalSeconds % 60 };
		string[] units = { "d", "h", "m", "s" };

		int first = 0;
		while (first < values.Length - 1 && values[first] == 0)
		{
			first++;
		}

		string format = minUnitWidth > 0 ? new string('0', minUnitWidth) : "0";
		var builder = new StringBuilder();
		builder.Append(values[first].ToString(CultureInfo.InvariantCulture)).Append(units[first]);
		if (first < values.Length - 1 && !(truncateSingleUnit && values[first + 1] == 0))
		{
			builder.Append(' ').Append(values[first + 1].ToString(format, CultureInfo.InvariantCulture)).Append(units[first + 1]);
		}
		return builder.ToString();
	}

	/// <summary>
	/// Seconds in words: "1 hour 30 minutes", "45 seconds".
	/// </summary>
	public static string FormatFullTimeSpan(int seconds)
	{
		var timeSpan = TimeSpan.FromSeconds(Math.Max(0, seconds));
		var parts = new List<string>();
		AddTimePart(parts, (int)timeSpan.TotalDays, "day");
		AddTimePart(parts, timeSpan.Hours, "hour");
		AddTimePart(parts, timeSpan.Minutes, "minute");
		AddTimePart(parts, timeSpan.Seconds, "second");
		return parts.Count == 0 ? "0 seconds" : string.Join(" ", parts.ToArray());
	}

	static void AddTimePart(List<string> parts, int amount, string unit)
	{
		if (amount > 0)
		{
			parts.Add(string.Format("{0} {1}{2}", amount, unit, amount == 1 ? string.Empty : "s"));
		}
	}

	// TEXT

	public static string ToTitleCase(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.Replace('_', ' ').ToLowerInvariant());
	}

	/// <summary>
	/// "SITE_INFO" or "site info" gives "siteInfo".
	/// </summary>
	public static string ToCamelCase(this string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return text;
		}
		var words = text.Split(new[] { '_', ' ', '-' }, StringSplitOptions.RemoveEmptyEntries);
		var builder = new StringBuilder();
		for (int i = 0; i < words.Length; i++)
		{
			string word = words[i].ToLowerInvariant();
			if (i > 0)
			{
				word = char.ToUpperInvariant(word[0]) + word.Substring(1);
			}
			builder.Append(word);
		}
		return builder.ToString();
	}

	static readonly Regex NAMED_COLOR_TAG = new Regex("<color=(clan|other|offensive|defensive)>", RegexOptions.IgnoreCase);

	/// <summary>
	/// Turns the named colour tags of server messages (&lt;color=clan&gt;, other, offensive,
	/// defensive) into the game's colours; outlined picks the colours made for outlined text.
	/// </summary>
	public static string FormatColor(this string message, bool outlined = false)
	{
		if (string.IsNullOrEmpty(message) || SingletonBehaviour<AssetContainerController>.Instance == null)
		{
			return message;
		}
		var colors = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
		return NAMED_COLOR_TAG.Replace(message, match =>
		{
			Color color;
			switch (match.Groups[1].Value.ToLowerInvariant())
			{
				case "clan": color = colors.textClan; break;
				case "other": color = colors.textOther; break;
				case "offensive": color = outlined ? colors.outlinedTextOffensive : colors.textOther; break;
				default: color = outlined ? colors.outlinedTextDefensive : colors.textClan; break;
			}
			return string.Format("<color=#{0}>", color.ToHex());
		});
	}

	/// <summary>
	/// Splits "[TAG] name" into "TAG" and "name"; without a tag, tag is empty.
	/// </summary>
	public static void SplitTagAndUsername(string tagAndUsername, out string tag, out string username)
	{
		tag = string.Empty;
		username = tagAndUsername ?? string.Empty;
		if (username.StartsWith("["))
		{
			int close = username.IndexOf(']');
			if (close > 0)
			{
				tag = username.Substring(1, close - 1);
				username = username.Substring(close + 1).TrimStart();
			}
		}
	}

	/// <summary>
	/// "[TAG] name", or the bare name without a tag.
	/// </summary>
	public static string FormatUserName(string username, int? groupId, string groupTag)
	{
		if (string.IsNullOrEmpty(groupTag))
		{
			return username;
		}
		return string.Format("[{0}] {1}", groupTag, username);
	}

	/// <summary>
	/// The player's own clan is recognised by id, or by tag when no id is known.
	/// </summary>
	static bool IsOwnGroup(int? groupId, string groupTag)
	{
		var groupStore = Singleton<GroupStore>.Instance;
		if (groupStore == null || !groupStore.groupId.HasValue)
		{
			return false;
		}
		if (groupId.HasValue)
		{
			return groupId.Value == groupStore.groupId.Value;
		}
		return !string.IsNullOrEmpty(groupTag) && groupTag == groupStore.groupTag;
	}

	/// <summary>
	/// The tag in brackets, coloured with clanColor for the player's own clan and otherColor for
	/// any other; an empty tag gives an empty string.
	/// </summary>
	public static string FormatTagWithColor(int? groupId, string groupTag, Color clanColor, Color otherColor)
	{
		if (string.IsNullOrEmpty(groupTag))
		{
			return string.Empty;
		}
		Color color = IsOwnGroup(groupId, groupTag) ? clanColor : otherColor;
		return string.Format("<color=#{0}>[{1}]</color>", color.ToHex(), groupTag);
	}

	/// <summary>
	/// The coloured tag (see FormatTagWithColor, left out when showTag is false) followed by the
	/// name in nameColor.
	/// </summary>
	public static string FormatUsernameWithColor(string username, int? groupId, string groupTag, Color nameColor, Color clanColor, Color otherColor, bool showTag = true)
	{
		string name = string.Format("<color=#{0}>{1}</color>", nameColor.ToHex(), username);
		string tag = showTag ? FormatTagWithColor(groupId, groupTag, clanColor, otherColor) : string.Empty;
		return string.IsNullOrEmpty(tag) ? name : tag + " " + name;
	}

	/// <summary>
	/// A "[TAG] name" string with both parts coloured by clan: clanColor when the tag is the
	/// player's own clan, otherColor otherwise.
	/// </summary>
	public static string FormatTagAndUsernameWithColor(string tagAndUsername, Color clanColor, Color otherColor)
	{
		string tagLabel;
		string usernameLabel;
		FormatTagAndUsernameWithColor(tagAndUsername, clanColor, otherColor, out tagLabel, out usernameLabel);
		return string.IsNullOrEmpty(tagLabel) ? usernameLabel : tagLabel + " " + usernameLabel;
	}

	public static string FormatTagAndUsernameWithColor(string tagAndUsername, Color clanColor, Color otherColor, out string tagLabel, out string usernameLabel)
	{
		string tag;
		string username;
		SplitTagAndUsername(tagAndUsername, out tag, out username);
		Color color = IsOwnGroup(null, tag) ? clanColor : otherColor;
		tagLabel = string.IsNullOrEmpty(tag) ? string.Empty : string.Format("<color=#{0}>[{1}]</color>", color.ToHex(), tag);
		usernameLabel = string.Format("<color=#{0}>{1}</color>", color.ToHex(), username);
		return string.IsNullOrEmpty(tagLabel) ? usernameLabel : tagLabel + " " + usernameLabel;
	}

	// SORTING

	const int CITY_OVERLAY_SORTING_OFFSET = 10000;

	/// <summary>
	/// City objects lower on the screen are drawn over those above them.
	/// </summary>
	public static int BuildingTransformToSortingOrder(Transform transform)
	{
		return -Mathf.RoundToInt(transform.position.y * 10f);
	}

	/// <summary>
	/// Overlays (signs, labels) keep the buildings' order among themselves but draw over every
	/// building.
	/// </summary>
	public static int CityOverlayTransformToSortingOrder(Transform transform)
	{
		return CITY_OVERLAY_SORTING_OFFSET + BuildingTransformToSortingOrder(transform);
	}

	// MARCH CHECKS

	/// <summary>
	/// A march needs the player's city on the realm and a free march slot: fewer of the player's
	/// marches out (on their way, stationed or coming home) than the config's slots. Otherwise the
	/// player is told why and false is returned.
	/// </summary>
	public static bool PreMarchCheck()
	{
		var realmStore = Singleton<RealmStore>.Instance;
		if (realmStore == null || realmStore.UserCitySite == null)
		{
			ShowAlert("Cannot March", "Your city is not on the realm yet.");
			return false;
		}
		if (realmStore.userMarches.Count >= Singleton<ConfigStore>.Instance.GameConfig.marchSlots)
		{
			ShowAlert("No March Slots", "All your march slots are in use. Wait for a march to come home.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// A march is led by a dragon: one must be hatched and at home. Otherwise the player is told
	/// and false is returned.
	/// </summary>
	public static bool CheckMarchHero()
	{
		var heroStore = Singleton<HeroStore>.Instance;
		if (heroStore != null && heroStore.userHeroes != null)
		{
			foreach (var hero in heroStore.userHeroes.Values)
			{
				if (hero != null && hero.unlocked && hero.active && !hero.locationType.HasValue)
				{
					return true;
				}
			}
		}
		ShowAlert("No Dragon", "A dragon must lead your march, and all your dragons are away or not hatched yet.");
		return false;
	}

	/// <summary>
	/// Attacking, defending, rallying or scouting drops the player's shield: while shielded the
	/// player confirms first; otherwise the action runs at once.
	/// </summary>
	public static void ConfirmIfShielded(string actionName, Action action)
	{
		var userCity = Singleton<RealmStore>.Instance != null ? Singleton<RealmStore>.Instance.UserCitySite : null;
		if (userCity != null && userCity.isShielded && KrakenScreenController.Instance != null)
		{
			KrakenScreenController.Instance.ShowConfirmationModal(
				string.Format("{0}?", actionName),
				string.Format("{0} will drop the shield on your city. Continue?", actionName),
				null,
				delegate ()
				{
					if (action != null)
					{
						action();
					}
				},
				null,
				actionName);
			return;
		}
		if (action != null)
		{
			action();
		}
	}

	/// <summary>
	/// A site moving to another place (teleporting) cannot be marched on until it has arrived.
	/// </summary>
	public static bool CheckSpawningState(Site site)
	{
		if (site == null)
		{
			return false;
		}
		if (site.ActiveState == (int)SiteState.TELEPORTING)
		{
			ShowAlert("Not Yet", "This site is moving. Try again when it has arrived.");
			return false;
		}
		return true;
	}

	/// <summary>
	/// Enough PVE energy for a monster of the given level: its base cost from the tech tree,
	/// adjusted by the player's energy efficiency.
	/// </summary>
	public static bool CheckPveEnergy(int level)
	{
		WorldPve pve = null;
		var techTreeStore = Singleton<TechTreeStore>.Instance;
		if (techTreeStore != null && techTreeStore.techTree != null)
		{
			foreach (var candidate in techTreeStore.techTree.pves.Values)
			{
				if (candidate != null && candidate.level == level)
				{
					pve = candidate;
					break;
				}
			}
		}
		if (pve == null)
		{
			return HasPveEnergy(0);
		}
		int energyCost = (int)Singleton<AttributeStore>.Instance.QuerySingleIndexed(
			pve.EnergyEfficiencyAttributeType,
			pve.energyCost,
			AttributeContext.NONE,
			AttributeTarget.GENERAL,
			AttributeModifier.ALL,
			AttributeTarget.PER_PVE_LEVEL,
			pve.level);
		return HasPveEnergy(energyCost);
	}

	/// <summary>
	/// Enough PVE energy for a monster on the player's land, at its base cost.
	/// </summary>
	public static bool CheckLandPveEnergy(LandPve landPve)
	{
		return HasPveEnergy(landPve != null ? landPve.energyCost : 0);
	}

	static bool HasPveEnergy(int energyCost)
	{
		Energy energy = null;
		var resourceStore = Singleton<ResourceStore>.Instance;
		if (resourceStore != null)
		{
			resourceStore.userEnergy.TryGetValue((int)EnergyType.PVE, out energy);
		}
		float available = energy != null ? (float)energy.DisplayedAmount : 0f;
		if (available < energyCost)
		{
			ShowAlert("Not Enough Energy", string.Format("You need {0} energy to attack this monster.", energyCost));
			return false;
		}
		return true;
	}

	/// <summary>
	/// Time for a march from the player's city to the tile, at the given speed in tiles per
	/// second (the player's march speed when none is given); the default time string when the
	/// city is not on the realm.
	/// </summary>
	public static string GetMarchTimeToSite(int x, int y, float? marchSpeed = null)
	{
		var userCity = Singleton<RealmStore>.Instance != null ? Singleton<RealmStore>.Instance.UserCitySite : null;
		if (userCity == null)
		{
			return DEFAULT_TIME_STRING;
		}
		float speed = marchSpeed.HasValue
			? marchSpeed.Value
			: Singleton<AttributeStore>.Instance.Query(AttributeType.MARCH_SPEED, Singleton<ConfigStore>.Instance.GameConfig.marchSpeedBase);
		if (speed <= 0)
		{
			return DEFAULT_TIME_STRING;
		}
		float distance = Vector2.Distance(new Vector2(userCity.x, userCity.y), new Vector2(x, y));
		return FormatAbbreviatedTimeSpan(TimeSpan.FromSeconds(distance / speed), true, 0);
	}

	static void ShowAlert(string title, string message)
	{
		if (KrakenScreenController.Instance != null)
		{
			KrakenScreenController.Instance.ShowAlertModal(title, message);
		}
		else
		{
			Logging.LogWarning("{0}: {1}", title, message);
		}
	}
}
