using UnityEngine;

/// <summary>
/// Sound of a realm combat: the battle loop while the combat runs, the result sting when it ends,
/// and the troops' own events ("deploying", "attacking", "celebrating") per side and troop.
/// </summary>
public class CombatAudioController : AudioEmitter
{
    public string battleLoopEventName = "animation.realm.combat.loop";
    public string victoryEventName = "animation.realm.combat.victory";
    public string defeatEventName = "animation.realm.combat.defeat";

    private int? combatInstanceId;
    private bool loopPlaying;
    private bool resultPlayed;

    /// <summary>
    /// Follows the combat: starts the loop once it runs, and ends it with the result when it is
    /// completed. The result is played once per combat.
    /// </summary>
    public void OnCombatUpdate(Combat combat)
    {
        if (combat == null)
        {
            return;
        }
        if (combatInstanceId != combat.combatInstanceId)
        {
            Reset();
            combatInstanceId = combat.combatInstanceId;
        }

        if (combat.completed)
        {
            if (loopPlaying)
            {
                StopEvent(battleLoopEventName);
                loopPlaying = false;
            }
            if (!resultPlayed)
            {
                resultPlayed = true;
                bool playerWon = combat.IsPlayerAttacker ? combat.attackerSuccess : !combat.attackerSuccess;
                PlayEvent(playerWon ? victoryEventName : defeatEventName);
            }
        }
        else if (!loopPlaying)
        {
            loopPlaying = true;
            PlayEvent(battleLoopEventName);
        }
    }

    public void PlayTroopEvent(string action, CombatSide side, int troopId)
    {
        PlayEvent(string.Format("animation.realm.troop.{0}.{1}.{2}", troopId, side.ToString().ToLowerInvariant(), action));
    }

    /// <summary>
    /// Stops every sound of the previous combat, for reuse on another.
    /// </summary>
    public void Reset()
    {
        if (loopPlaying)
        {
            StopEvent(battleLoopEventName);
        }
        loopPlaying = false;
        resultPlayed = false;
        combatInstanceId = null;
    }
}
