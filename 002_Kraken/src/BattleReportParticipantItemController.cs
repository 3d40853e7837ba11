/*
 * Table cell for one reinforcement participant, showing their name and power (or "???"). Clicking
 * the cell opens that participant's profile.
 */
using UnityEngine;
using TMPro;

public class BattleReportParticipantItemController : Tacticsoft.TableViewCell
{
    // view attribute
    public UnityEngine.UI.Image icon;
    public TMP_Text username;
    public TMP_Text power;

    CombatParticipant participant;

    public void Setup(CombatParticipant participant, bool showStats) {
        this.participant = participant;

        username.text = participant.displayName;
        if(showStats) power.text = KrakenUtility.FormatDecimal(participant.attackTotal);
        else power.text = "???";
    }

    /// <summary>
    /// Does nothing until Setup has stored a participant.
    /// </summary>
    public void OnCellClick() {
        if(participant != null) {
            ProfileService.ProfileLink(participant.ownerId);
        }
    }
}
