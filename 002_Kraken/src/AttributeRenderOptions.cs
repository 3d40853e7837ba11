/*
 * Holds per-attribute display settings (label, category, sort position, icon and formatting rule)
 * as a serializable struct. It also turns a raw float into display text according to the chosen
 * rule.
 */
using System;
using UnityEngine;

[Serializable]
public struct AttributeRenderOptions {
  /// <summary>
  /// Defaults the label to the enum name, leaves the category empty and uses whole-number
  /// formatting, so options built from a key alone still render.
  /// </summary>
  public AttributeRenderOptions(AttributeKey attribute) {
    this.attribute = attribute;
    name = attribute.ToString();
    category = String.Empty;
    sortOrder = 0;
    icon = null;
    displayRule = AttributeDisplayRule.DisplayInt;
  }

  public string name;
  public AttributeKey attribute;
  public string category;
  public int sortOrder;
  public Sprite icon;
  public AttributeDisplayRule displayRule;
}

public static class AttributeDisplayRuleExtensions {
  public static string ApplyRule(this AttributeDisplayRule rule, float value) {
    string result;

    switch (rule) {
    case AttributeDisplayRule.DisplayNothing:
      result = String.Empty;
      break;
    case AttributeDisplayRule.DisplayPercent:
      // Percent expects hundredths: 2500 becomes 25 before formatting and gets a trailing "%".
      result = String.Format("{0}%", (value / 100f).FormatDouble());
      break;
    case AttributeDisplayRule.DisplayDecimal:
      // Divides by 10000, so 15000 shows as 1.5.
      result = (value / 10000f).FormatDouble();
      break;
    case AttributeDisplayRule.DisplayUnscaledDecimal:
      result = (value).FormatDouble();
      break;
    case AttributeDisplayRule.DisplayTime:
      // The value is read as a number of seconds.
      result = TimeSpan.FromSeconds(value).FormatAbbreviatedTimeSpan();
      break;
    case AttributeDisplayRule.DisplayRate:
      result = String.Format("{0}", (value).FormatDouble());
      break;
    case AttributeDisplayRule.DisplayRateMinutes:
      // Per-second rates are scaled, so 0.5 per second shows as 30 per minute; the hourly case
      // multiplies by 3600 the same way.
      result = String.Format("{0}", (60f * value).FormatDouble());
      break;
    case AttributeDisplayRule.DisplayRateHours:
      result = String.Format("{0}", (3600f * value).FormatDouble());
      break;
    case AttributeDisplayRule.DisplayUnlock:
      // Any positive value counts as unlocked; zero or negative is locked.
      result = value > 0 ? "UNLOCKED" : "LOCKED";
      break;
    case AttributeDisplayRule.DisplayInt:
    default:
      // Unlisted rules also land here; the cast to long truncates toward zero, so 2.9 shows as 2.
      result = ((long) value).FormatDecimal();
      break;
    }

    return result;
  }
}
