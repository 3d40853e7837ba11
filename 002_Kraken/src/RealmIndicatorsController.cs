using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws a line from source to destination for every march that crosses the shown part of the
/// map: the player's own marches in one colour, the clan's in another, everyone else's in a third.
/// Lines of marches that ended or left the range are taken away.
/// </summary>
public class RealmIndicatorsController : MonoBehaviour
{
	public Color ownMarchColor = Color.green;
	public Color clanMarchColor = Color.cyan;
	public Color otherMarchColor = Color.red;
	public float lineWidth = 0.15f;
	public Material lineMaterial;

	private readonly Dictionary<RealmKey, LineRenderer> marchLines = new Dictionary<RealmKey, LineRenderer>();

	/// <summary>
	/// Brings the lines in step with the marches in range; new lines are drawn only with spawn.
	/// </summary>
	public void UpdateMarchLines(RealmRange range, Transform container, bool spawn)
	{
		var marches = Singleton<RealmStore>.Instance.marches;
		var shown = new HashSet<RealmKey>();
		foreach (var entry in marches)
		{
			March march = entry.Value;
			if (march == null || !Crosses(range, march))
			{
				continue;
			}
			LineRenderer line;
			if (!marchLines.TryGetValue(entry.Key, out line) || line == null)
			{
				if (!spawn)
				{
					continue;
				}
				line = CreateLine(entry.Key, container);
				marchLines[entry.Key] = line;
			}
			shown.Add(entry.Key);
			Draw(line, march);
		}
		foreach (var key in new List<RealmKey>(marchLines.Keys))
		{
			if (!shown.Contains(key))
			{
				if (marchLines[key] != null)
				{
					Destroy(marchLines[key].gameObject);
				}
				marchLines.Remove(key);
			}
		}
	}

	private void OnDisable()
	{
		foreach (var line in marchLines.Values)
		{
			if (line != null)
			{
				Destroy(line.gameObject);
			}
		}
		marchLines.Clear();
	}

	/// <summary>
	/// True when the march's path passes through the range (its box overlaps it).
	/// </summary>
	private static bool Crosses(RealmRange range, March march)
	{
		int left = Mathf.Min(march.sourceX, march.destinationX);
		int right = Mathf.Max(march.sourceX, march.destinationX);
		int bottom = Mathf.Min(march.sourceY, march.destinationY);
		int top = Mathf.Max(march.sourceY, march.destinationY);
		return left <= range.Right && right >= range.Left && bottom <= range.Top && top >= range.Bottom;
	}

	private LineRenderer CreateLine(RealmKey key, Transform container)
	{
		var lineObject = new GameObject(string.Format("MarchLine {0}", key));
		lineObject.transform.SetParent(container != null ? container : transform, false);
		var line = lineObject.AddComponent<LineRenderer>();
		line.useWorldSpace = false;
		line.positionCount = 2;
		line.startWidth = lineWidth;
		line.endWidth = lineWidth;
		line.sortingOrder = RealmHelper.GetIndicatorSortingOrder();
		if (lineMaterial != null)
		{
			line.sharedMaterial = lineMaterial;
		}
		return line;
	}

	private void Draw(LineRenderer line, March march)
	{
		Vector2 from = RealmLayoutTileController.GetTilePosition(march.sourceX, march.sourceY);
		Vector2 to = RealmLayoutTileController.GetTilePosition(march.destinationX, march.destinationY);
		line.SetPosition(0, from);
		line.SetPosition(1, to);
		Color color = march.OwnedByMe ? ownMarchColor : (march.OwnedByMyClan ? clanMarchColor : otherMarchColor);
		line.startColor = color;
		line.endColor = color;
	}
}
