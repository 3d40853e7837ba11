/*
 * Table header cell showing a prefix and a total with thousands grouping, such as "Troops:
 * 12,345".
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

public class ResourceRowHeaderController : TableViewCell 
{
	public Text title;

	public void Setup(string prefix, ulong totalTroopCount)
	{
		title.text = string.Format("{0}: {1:n0}", prefix, totalTroopCount);
	}
}
