/*
 * Fills the header cell of a reinforcement table. It picks the background and title by whether the
 * rows belong to the user's side, and shows total army strength or "???" when stats are hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class BattleReportParticipantHeaderController : Tacticsoft.TableViewCell
{
    // view attribute
    public Image background;
    public TMP_Text title;
    public TMP_Text powerText;

    public Sprite userBackground;
    public Sprite enemyBackground;

    public void Setup(long power, bool isUserSide, bool showStats) {
        if(isUserSide) {
            background.sprite = userBackground;
            title.text = "My Reinforcements";
        }
        else {
            background.sprite = enemyBackground;
            title.text = "Enemy Reinforcements";
        }

        string powerStr;
        if(showStats) powerStr = KrakenUtility.FormatDecimal(power);
        else powerStr = "???";
        powerText.text = string.Format("Total Army Strength: {0}", powerStr);
    }
}
