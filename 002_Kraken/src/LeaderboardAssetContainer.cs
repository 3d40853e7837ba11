/*
 * Holds the trophy sprites, assigned in the inspector as one array.
 */
using UnityEngine;

[System.Serializable]
public class LeaderboardAssetContainer : ScriptableObject
{
    public Sprite[] trophies;
}
