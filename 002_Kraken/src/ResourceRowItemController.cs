/*
 * Table cell that shows one resource centered or two side by side, each with its icon and a "×"
 * amount with thousands grouping.
 */
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;
using JALMELIO;

public class ResourceRowItemController : TableViewCell
{
	public Entry left;
	public Entry right;
	public Entry center;

	public override void Clean()
	{
		base.Clean();
		// Releases the icons queried by earlier SetupEntry calls, since each Setup loads new ones.
		AssetStore.Instance.ClearQueriedAssets(this);
	}

	public void Setup(ResourceRowItem i1, ResourceRowItem i2)
	{
		Clean();

		left.container.SetActive(false);
		right.container.SetActive(false);
		center.container.SetActive(false);

		// A missing second item means a single, centered entry; otherwise left and right are
		// filled and center stays hidden.
		if (i2 == null)
		{
			SetupEntry(center, i1);
		}
		else
		{
			SetupEntry(left, i1);
			SetupEntry(right, i2);
		}
	}

	private void SetupEntry(Entry entry, ResourceRowItem item)
	{
		if (item == null) 
		{
			entry.container.SetActive(false);
		}
		else
		{
			entry.container.SetActive(true);
			entry.icon.sprite = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.RESOURCE, (int) item.resourceType, SizeVarientSprite.Size.SMALL);
			entry.amount.text = string.Format("{0} {1:n0}", "×", item.amount);
		}
	}

    [System.Serializable]
    public class Entry
    {
        public GameObject container;
        public Image icon;
        public Text amount;
    }
}
