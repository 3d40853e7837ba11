using TMPro;

/// <summary>
/// Pooled line of the dragon spire's ability list: the ability's name and its effects.
/// </summary>
public class DragonSpireDialogAbilityItemController : PoolableObject
{
    public TMP_Text nameText;
    public TMP_Text descriptionText;

    public HeroAbility ability { get; private set; }

    public void Setup(HeroAbility ability)
    {
        this.ability = ability;
        if (nameText != null)
        {
            nameText.text = ability != null ? ability.name : string.Empty;
        }
        if (descriptionText != null)
        {
            descriptionText.text = Describe(ability);
        }
    }

    /// <summary>
    /// Lists the ability's attributes as "name +value" lines.
    /// </summary>
    private static string Describe(HeroAbility ability)
    {
        if (ability == null || ability.attributes == null)
        {
            return string.Empty;
        }
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        foreach (System.Collections.Generic.KeyValuePair<string, float> attribute in ability.attributes)
        {
            if (builder.Length > 0)
            {
                builder.Append('\n');
            }
            builder.AppendFormat("{0} {1}{2}", attribute.Key, attribute.Value >= 0f ? "+" : string.Empty, attribute.Value);
        }
        return builder.ToString();
    }
}
