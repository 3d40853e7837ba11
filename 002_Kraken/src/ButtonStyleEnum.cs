/// <summary>
/// Looks a styled button can take; each maps to a ButtonAsset of the UI asset container.
/// </summary>
public enum ButtonStyleEnum
{
    BUTTON_STYLE_NONE,
    BUTTON_STYLE_ROUND_GREEN,
    BUTTON_STYLE_ROUND_YELLOW,
    BUTTON_STYLE_ROUND_PURPLE,
    BUTTON_STYLE_SQUARE_WHITE,
    BUTTON_STYLE_SQUARE_RED,
    BUTTON_STYLE_GLOW_GREEN,
    BUTTON_STYLE_CIRCLE_GREY,
    PRIMARY_RIGHT_ARROW,
    BLUE_RIGHT_ARROW,
    CHALLENGE,
    CHALLENGE_DISABLE,
}
