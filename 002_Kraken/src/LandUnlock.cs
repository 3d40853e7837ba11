using System;
using System.Collections.Generic;

/// <summary>
/// Rules for when a land tile is shown, based on which other lands the player has already cleared.
/// </summary>
[Serializable]
public class LandUnlock
{
    public int landID;
    // list below is the lands of which any one must be unlocked to show this tile
    public List<int> requireAny;
    // list below is all the lands that must be unlocked to show this tile
    public List<int> requireAll;

    public LandUnlock(int landID)
    {
        this.landID = landID;
        this.requireAny = new List<int>();
        this.requireAll = new List<int>();
    }

    /// <summary>
    /// A land counts as cleared only if it is in LandStore with no landPve, is not unexplored and
    /// has no exploration running. Every land in requireAll must be cleared, and at least one in
    /// requireAny when it lists any.
    /// </summary>
    public bool IsMet()
    {
        Land land = null;
        int requireAllCount = this.requireAll.Count;
        for (int i = 0; i < requireAllCount; i++)
        {
            if (!Singleton<LandStore>.Instance.lands
              .TryGetValue(this.requireAll[i], out land))
            {
                return false;
            }
            if (land.landPve != null || land.unexplored || land.exploration != null)
            {
                return false;
            }
        }

        // An empty requireAny asks for nothing more, so requireAll alone decides.
        bool met = this.requireAny.Count == 0;
        for (int j = 0; j < this.requireAny.Count; j++)
        {
            if (Singleton<LandStore>.Instance.lands
              .TryGetValue(this.requireAny[j], out land) && land.landPve == null
              && !land.unexplored && land.exploration == null)
            {
                met = true;
                break;
            }
        }
        return met;
    }

    public override String ToString()
    {
        return String.Format("[LandUnlock] landID: {0}", landID);
    }
}
