// Stand-in for the Precise Locale plug-in: answers the device language from the running process's culture.
using System.Globalization;

public static class PreciseLocale
{
	/// <summary>
	/// The device language and region as "en-US"; a culture without region gives the language
	/// alone ("en"), and the invariant culture gives "en".
	/// </summary>
	public static string GetLanguageID()
	{
		var culture = CultureInfo.CurrentUICulture;
		if (culture == null || string.IsNullOrEmpty(culture.Name))
		{
			return "en";
		}
		return culture.Name;
	}
}
