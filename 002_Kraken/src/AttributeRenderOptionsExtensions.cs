/*
 * Orders, filters and formats attribute render options, dividing a raw value by the attribute's
 * scale before the display rule is applied.
 */
using System;

public static class AttributeRenderOptionsExtensions {
  public static int CompareTo(this AttributeRenderOptions self, AttributeRenderOptions other) {
    // Options with a null category always compare as greater; otherwise the category text decides,
    // then sortOrder.
    if (self.category != null) {
      int order = self.category.CompareTo(other.category);
      return order != 0 ? order : self.sortOrder.CompareTo(other.sortOrder);
    } else {
      return 1;
    }
  }

  public static bool ShouldDisplay(this AttributeRenderOptions self) {
    return self.displayRule != AttributeDisplayRule.DisplayNothing;
  }

  public static string ApplyDisplayRule(this AttributeRenderOptions self, float value) {
    value /= self.attribute.GetScale();
    return self.displayRule.ApplyRule(value);
  }
}
