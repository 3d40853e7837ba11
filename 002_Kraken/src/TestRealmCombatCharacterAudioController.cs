/*
 * Holds only a troop id set on the component, with no behaviour of its own.
 */
using UnityEngine;

public class TestRealmCombatCharacterAudioController : MonoBehaviour {
    public int troopId;
}
