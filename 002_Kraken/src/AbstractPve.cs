/*
 * Abstract base with public fields for a PvE entry's costs, stats, display assets and rewards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Lets Unity serialize these public fields inside other serialized objects.
/// </summary>
[Serializable]
public abstract class AbstractPve
{
    public int id;
    public string name;
    public int energyCost;
    public long attack;
    public int experience;
    public bool isElite;
    public string displayedAsset;
    public string displayedPreviewBannerAsset;
    public string displayedResultBannerAsset;
    public int displayedTroopId;
    public List<RewardDescription> rewardDescriptions;
}
