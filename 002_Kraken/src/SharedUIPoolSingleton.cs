/*
 * Holds the scene-wide UI object pools, plus a small resource display component. The singleton's
 * Awake registers the first instance. A later duplicate logs an error, destroys the pool objects
 * it references and then removes its own component. SimpleResourceDisplay shows the first nonzero
 * amount among four resources and points, with a sign and the matching icon. When all amounts are
 * zero it falls back to a "Free!" label. Its queried assets are cleared each time it is disabled.
 */
using UnityEngine;
using UnityEngine.UI;


public class SharedUIPoolSingleton : SingletonBehaviour<SharedUIPoolSingleton> {

	public BaseObjectPool prerequisiteTextDisplayPool;
	public BaseObjectPool prerequisiteBasicDisplayPool;
	public BaseObjectPool prerequisiteSetDisplayPool;
	public BaseObjectPool attributeDisplayPool;
	public BaseObjectPool columnarAttributeDisplayPool;
	public BaseObjectPool listTitleDisplayPool;
	public BaseObjectPool resourceCostDisplayPool;

	void Awake () {
		if(_instance == null) {
			Instance = this;
		}
		else {
			JALMELIO.Utility.Logging.LogError("SharedUIPoolSingleton: another Instance already exists. Destroying myself.");
			Destroy(prerequisiteTextDisplayPool.gameObject);
			Destroy(prerequisiteBasicDisplayPool.gameObject);
			Destroy(prerequisiteSetDisplayPool.gameObject);
			Destroy(attributeDisplayPool.gameObject);
			Destroy(listTitleDisplayPool.gameObject);
			Destroy(resourceCostDisplayPool.gameObject);
			// Destroy(this) removes only this component, not its GameObject.
			Destroy(this);
		}
	}

}

public class SimpleResourceDisplay : MonoBehaviour
{
    [Header("Components")]
    public Text amount;
    public TMPro.TextMeshProUGUI amountText;
    public Image icon;

    [Header("Optional")]
    public Text name;

    [Header("Settings")]
    public bool alwaysSigned = true;

    /// <summary>
    /// Only one amount is shown. Resources are checked from 1 to 4 and then points, so res1=0,
    /// res2=-30, res3=10 shows resource 2 as -30. Returns true only when every argument is zero.
    /// </summary>
    public bool Setup(long res1 = 0, long res2 = 0, long res3 = 0, long res4 = 0, long points = 0)
    {
        var rewardType = Reward.Type.NONE;
        var rewardId = 0;
        var amount = 0L;

        if (res1 != 0)
        {
            rewardType = Reward.Type.RESOURCE;
            rewardId = 1;
            amount = res1;
        }
        else if (res2 != 0)
        {
            rewardType = Reward.Type.RESOURCE;
            rewardId = 2;
            amount = res2;
        }
        else if (res3 != 0)
        {
            rewardType = Reward.Type.RESOURCE;
            rewardId = 3;
            amount = res3;
        }
        else if (res4 != 0)
        {
            rewardType = Reward.Type.RESOURCE;
            rewardId = 4;
            amount = res4;
        }
        else if(points != 0)
        {
            rewardType = Reward.Type.JEWEL;
            rewardId = 0;
            amount = points;
        }

        if (rewardType != Reward.Type.NONE)
        {
            // Amounts of zero or above get a "+" only when alwaysSigned is set.
            var rewardText = string.Format((amount >= 0 ? (this.alwaysSigned ? "+{0}" : "{0}") : "-{0}"), KrakenUtility.FormatDecimal(amount));

            if(this.amount != null)
            {
                this.amount.text = rewardText;
            }

            if(this.amountText != null)
            {
                this.amountText.text = rewardText;
            }

            this.icon.gameObject.SetActive(true);
            // The reward id chosen above picks the icon here and, cast to ResourceType, the title
            // below.
            this.icon.sprite = AssetStore.Instance.GetRewardIconAsset(this, rewardType, rewardId);

            if (this.name != null)
            {
                this.icon.gameObject.SetActive(true);
                this.name.text = SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.AssetByType((ResourceType)rewardId).title;
            }

            return false;
        }
        else
        {
            var rewardText = "Free!";

            if (this.amount != null)
            {
                this.amount.text = rewardText;
            }

            if (this.amountText != null)
            {
                this.amountText.text = rewardText;
            }

            // When every amount is zero, the icon is hidden but still given the jewel sprite, and
            // the name shows the jewel title.
            this.icon.gameObject.SetActive(false);
            this.icon.sprite = AssetStore.Instance.GetRewardIconAsset(this, Reward.Type.JEWEL, 1);

            if (this.name != null)
            {
                this.icon.gameObject.SetActive(false);
                this.name.text = SingletonBehaviour<StringContainerController>.Instance.resourceStringContainer.jewel.title;
            }

            return true;
        }
    }

    /// <summary>
    /// Clears assets queried under this component each time it is disabled.
    /// </summary>
    private void OnDisable()
    {
        AssetStore.Instance.ClearQueriedAssets(this);
    }
}
