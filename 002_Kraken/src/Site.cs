/*
 * A map site in the realm, placed by integer tile coordinates and typed by casting objectType to
 * SiteType. The x and y setters clear the cached layout position, so Position is recomputed from
 * the tile layout on its next read. The pve, resourceNode and wonder properties each look up a
 * tech tree entry keyed by level, but only for a matching site type, and keep the first non-null
 * result. IsInRange also treats a site as in range when a scanned tile of the range names it as
 * its parent tile.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class Site : RealmObject, IQuadTreeObject
{
  private int _x;
  private int _y;
  private Vector2? _position;

  private WorldPve _pve;

  /// <summary>
  /// Marked NonSerialized, so serializers that honour the attribute skip it; resourceNode refills
  /// it lazily.
  /// </summary>
  [NonSerialized]
  private ResourceNode _resourceNode;

  [NonSerialized]
  private Wonder _wonder;

  public int x
  {
    set
    {
      // Only a real change clears the cached position, so assigning the same value keeps it.
      if (value != _x)
      {
        _x        = value;
        _position = null;
      }
    }
    get
    {
      return _x;
    }
  }
  public int y
  {
    set
    {
      if (value != _y)
      {
        _y        = value;
        _position = null;
      }
    }
    get
    {
      return _y;
    }
  }

  public RealmCoordinate Coordinate
  {
    get
    {
      return new RealmCoordinate
             {
               x = x,
               y = y
             };
    }
  }
    public string CoordinateString
    {
        get
        {
            return RealmCoordinate.ToString(x, y);
        }
    }


  public SiteType siteType
  {
    get
    {
      return (SiteType)objectType;
    }
  }

  public bool isShielded
  {
    get
    {
      // Shielded when state is 1 and either no expiry is set or the current server time is still
      // before the expiry timestamp.
      return state == 1 && (stateExpiryTime == null || Store.timeSyncStore.CurrentServerTime < KrakenUtility.TimestampToDateTime((int)stateExpiryTime));
    }
  }

  public bool IsInRange(RealmRange range)
  {
    var siteInRange = false;

    if (range.Contains(x, y))
      siteInRange = true;

    // When the anchor tile lies outside the range, tiles in the range are scanned for one whose
    // parent tile is this site, which catches sites covering several tiles.
    if (!siteInRange)
    {
      for (var i = range.Left; i <= range.Right; i++)
      {
        var j = range.Bottom;

        while (j <= range.Top)
        {
          var realmMapTileData = Store.realmStore.currentWorldMap.GetTileData(i, j);

          if (realmMapTileData.parentTileX == x && realmMapTileData.parentTileY == y)
          {
            siteInRange = true;

            break;
          }
          // Inner columns visit only the bottom and top rows; edge columns visit every row. With
          // Bottom 0 and Top 4, column Left checks rows 0 to 4, while an inner column checks row
          // 0, steps by 4 to row 4, then stops at 8.
          if (i > range.Left && i < range.Right)
            j += Math.Max(1, range.Top - range.Bottom);
          else
            j++;
        }
      }
    }
    return siteInRange;
  }

	public bool IsInFrustumRange(RealmFrustumRange frustumRange) {
    return frustumRange.Contains(Coordinate);
  }

  public Vector2 Position
  {
    get
    {
      // Computed from the layout on first read and cached until x or y changes.
      return _position ?? (Vector2)(_position = RealmLayoutTileController.GetTilePosition(x, y));
    }
  }

  public WorldPve pve
	{
    get
    {
      if(siteType == SiteType.WORLD_PVE)
      {
        // level acts as the tech tree pve id here; a null lookup result is not kept, so later
        // reads look it up again.
        return _pve ?? (_pve = Singleton<TechTreeStore>.Instance.techTree.pves.GetValueOrDefault((int) level));
      }

      return null;
    }
  }

  public ResourceNode resourceNode
	{
    get
    {
      if(siteType == SiteType.RESOURCE_NODE)
      {
        return _resourceNode ?? (_resourceNode = Singleton<TechTreeStore>.Instance.techTree.resourceNodes.GetValueOrDefault((int) level));
      }

      return null;
    }
  }

  public Wonder wonder
	{
    get
    {
      // Several site types count as wonders, so the check uses the wonderSiteTypes set rather than
      // one value.
      if(KrakenUtility.wonderSiteTypes.Contains(siteType))
      {
        return _wonder ?? (_wonder = Singleton<TechTreeStore>.Instance.techTree.wonders.GetValueOrDefault((int) level));
      }

      return null;
    }
  }

	/// <summary>
	/// The quad tree uses raw tile coordinates, not the layout position from Position.
	/// </summary>
	public Vector2 GetQuadTreePosition() {
		return new Vector2(x, y);
	}
}
