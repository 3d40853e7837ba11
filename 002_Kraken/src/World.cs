/*
 * Describes a world map's size and its grid of square segments, and maps tile coordinates to
 * segment ids numbered row by row from the origin. GetSegmentIds calls GetSegmentId with clamping
 * on two corners to collect every segment a rectangle touches. The biome methods translate between
 * biome names and ids in both directions.
 */
using System.Collections.Generic;
using System.Linq;
using JALMELIO.Extension;
using UnityEngine;

public class World
{
  #region Serialized
  public int gameId;
  public int worldId;
  public string name;
  public int segmentSize;
  public int width;
  public int height;
  public WorldMeta meta;
  public Dictionary<string, int> biomes;
  #endregion

  public int GetSegmentId(int x, int y, bool forceInRange = false)
  {
    // Out-of-range coordinates give -1 unless forceInRange is set, which clamps them to the
    // nearest edge; with width 100, x 130 becomes 99.
    if (x < 0 || x >= width) {
      if (forceInRange) {
        x = Mathf.Min(width - 1, Mathf.Max(0, x));
      } else {
        return -1;
      }
    }

    if (y < 0 || y >= height) {
      if (forceInRange) {
        y = Mathf.Min(height - 1, Mathf.Max(0, y));
      } else {
        return -1;
      }
    }

    // With segmentSize 10 and width 100, tile (25, 37) is row 3 and column 2, so its id is 3 * 10
    // + 2 = 32.
    var row = y / segmentSize;
    var col = x / segmentSize;
    var segmentCols = width / segmentSize;
    return row * segmentCols + col;
  }

  public HashSet<int> GetSegmentIds(int minX, int minY, int maxX, int maxY)
  {
    var segmentCols = width / segmentSize;

    var bottomLeftId  = GetSegmentId(minX, minY, true);
    var topRightId    = GetSegmentId(maxX, maxY, true);

    // bottomLeftRow holds the column (id modulo segmentCols) and bottomLeftCol the row (id divided
    // by segmentCols); id 32 with 10 columns gives column 2, row 3.
    var bottomLeftRow = bottomLeftId % segmentCols;
    var bottomLeftCol = bottomLeftId / segmentCols;

    var topRightRow   = topRightId % segmentCols;
    var topRightCol   = topRightId / segmentCols;

    var segmentIds = new HashSet<int>();

    for (var colIndex = bottomLeftRow; colIndex <= topRightRow; colIndex++) {
      for (var rowIndex = bottomLeftCol; rowIndex <= topRightCol; rowIndex++) {
        // Rebuilds each id as row * segmentCols + column, covering the inclusive block of segments
        // between the two corners.
        segmentIds.Add(rowIndex * segmentCols + colIndex);
      }
    }

    return segmentIds;
  }

  public int GetBiomeId(string biome)
  {
    return biomes.GetValueOrDefault(biome);
  }

  public string GetBiomeName(int biomeId)
  {
    // Reverse lookup by linear scan; returns the first name found in enumeration order for the id,
    // or null when no name has it.
    foreach (var kvp in biomes)
    {
      if (kvp.Value == biomeId)
        return kvp.Key;
    }

    return null;
  }
}
