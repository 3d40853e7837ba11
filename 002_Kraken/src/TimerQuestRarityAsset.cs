/*
 * Maps a quest's integer rarity to a stroke color and a background sprite. There are overloads for
 * TimerQuest, which reads its own rarity, and DurationQuest, which reads the nested quest's
 * rarity. The integer is compared against the Rarity enum values cast to int. A value matching
 * none of the five listed rarities logs an error and falls back to the default color or sprite.
 */
using UnityEngine;
using Kraken;
using JALMELIO.Utility;

public class TimerQuestRarityAsset : ScriptableObject
{
	[Header ("Colours")]
	public Color defaultBodyStroke;
	public Color basicBodyStroke;
	public Color commonBodyStroke;
    public Color uncommonBodyStroke;
    public Color rareBodyStroke;
    public Color epicBodyStroke;

	[Header ("Backgrounds")]
	public Sprite defaultBackground;
	public Sprite basicBackground;
	public Sprite commonBackground;
    public Sprite uncommonBackground;
    public Sprite rareBackground;
    public Sprite epicBackground;

    /// <summary>
    /// For example, a rarity equal to (int)Rarity.RARE returns rareBodyStroke, while a value
    /// outside the five cases returns defaultBodyStroke after logging. A null quest throws before
    /// the switch is reached.
    /// </summary>
    public Color StrokeForQuest(TimerQuest timerQuest) 
    {
        switch(timerQuest.rarity)
        {
            case (int)Rarity.BASIC:
                return basicBodyStroke;
            case (int)Rarity.COMMON:
                return commonBodyStroke;
            case (int)Rarity.UNCOMMON:
                return uncommonBodyStroke;
            case (int)Rarity.RARE:
                return rareBodyStroke;
            case (int)Rarity.EPIC:
                return epicBodyStroke;
            default:
                Logging.LogError("Unknown timer quest rarity " + timerQuest.rarity);
                return defaultBodyStroke;
        }
    }

    /// <summary>
    /// Uses the same table as the TimerQuest overload. A change to one mapping needs the same
    /// change here to keep both quest kinds looking alike.
    /// </summary>
    public Color StrokeForQuest(DurationQuest quest)
    {
        switch (quest.quest.rarity)
        {
            case (int)Rarity.BASIC:
                return basicBodyStroke;
            case (int)Rarity.COMMON:
                return commonBodyStroke;
            case (int)Rarity.UNCOMMON:
                return uncommonBodyStroke;
            case (int)Rarity.RARE:
                return rareBodyStroke;
            case (int)Rarity.EPIC:
                return epicBodyStroke;
            default:
                Logging.LogError("Unknown timer quest rarity " + quest.quest.rarity);
                return defaultBodyStroke;
        }
    }

    /// <summary>
    /// Every branch assigns result, so null is returned only when the chosen sprite field itself is
    /// unassigned.
    /// </summary>
    public Sprite BackgroundForQuest(TimerQuest timerQuest) 
    {
		Sprite result = null;
        switch(timerQuest.rarity)
        {
            case (int)Rarity.BASIC:
				result = basicBackground;
				break;
            case (int)Rarity.COMMON:
				result = commonBackground;
				break;
            case (int)Rarity.UNCOMMON:
				result = uncommonBackground;
				break;
            case (int)Rarity.RARE:
				result = rareBackground;
				break;
            case (int)Rarity.EPIC:
				result = epicBackground;
				break;
            default:
                Logging.LogError("Unknown timer quest rarity " + timerQuest.rarity);
				result = defaultBackground;
				break;
        }

		return result;
    }

    /// <summary>
    /// Mirrors the TimerQuest overload but reads the rarity from quest.quest, so a DurationQuest
    /// with no nested quest throws.
    /// </summary>
    public Sprite BackgroundForQuest(DurationQuest quest)
    {
        Sprite result = null;
        switch (quest.quest.rarity)
        {
            case (int)Rarity.BASIC:
                result = basicBackground;
                break;
            case (int)Rarity.COMMON:
                result = commonBackground;
                break;
            case (int)Rarity.UNCOMMON:
                result = uncommonBackground;
                break;
            case (int)Rarity.RARE:
                result = rareBackground;
                break;
            case (int)Rarity.EPIC:
                result = epicBackground;
                break;
            default:
                Logging.LogError("Unknown timer quest rarity " + quest.quest.rarity);
                result = defaultBackground;
                break;
        }

        return result;
    }
}
