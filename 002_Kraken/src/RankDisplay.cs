/*
 * Feeds a list of rank entries to a CollectionView as its data source, and each entry's reuse id
 * chooses which pooled item template displays it.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using JALMELIO;
using JALMELIO.UI;
using TMPro;

public class RankDisplay : MonoBehaviour, ICollectionViewDataSource
{
	public CollectionView collectionView;

	List<IRankDatum> rankList;

	private void Awake()
	{
		rankList = new List<IRankDatum>();
		collectionView.SetDataSource(this);
	}

	public void Clean()
	{
		collectionView.Clean();
		rankList.Clear();
	}

	/// <summary>
	/// Only appends; the view is not refreshed until OnDataSetChanged is called.
	/// </summary>
	public void AddData(IRankDatum datum)
	{
		rankList.Add(datum);
	}

	public void OnDataSetChanged()
	{
		collectionView.OnDataSetChanged();
	}

	#region ICollectionViewDataSource

	public int GetItemCount()
	{
		return rankList.Count;
	}

	public string GetReuseIdentifier(int index)
	{
		return rankList[index].ReuseId;
	}

	/// <summary>
	/// Fetches a pooled instance matching the entry's reuse id and, when it carries an IRankItem,
	/// clears it and fills it from the entry before handing back its poolable component.
	/// </summary>
	public BasePoolableObject GetItemAt(int index)
	{
		IRankDatum datum = rankList[index];
		GameObject ot = collectionView.GetItemInstance(index, datum.ReuseId);
		IRankItem rankItem = ot == null ? null : ot.GetComponent<IRankItem>();
		if (rankItem != null)
		{
			rankItem.Clean();
			rankItem.SetupDatum(datum);
		}
		return ot.GetComponent<BasePoolableObject>();
	}

	public void OnItemSelected(int index)
	{

	}

	#endregion
}
