using Tacticsoft;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controller for an individual item in the table.
/// </summary>
public class StoreItemContentsItemController : TableViewCell
{
    public const float ICON_SIZE = 80;

    public RewardItemController iconController;
    public TMP_Text title;
    public TMP_Text count;

    private RewardDescription rewardDescription;

    /// <summary>
    /// Keeps the description so OnEnable can rebuild the cell when it is shown again.
    /// </summary>
    public void Setup(RewardDescription item)
    {
        rewardDescription = item;

        // configure the item icon
        iconController.SetSize(ICON_SIZE);
        iconController.Setup(item);

        // configure title text
        if (string.IsNullOrEmpty(item.majorText))
        {
            title.text = Reward.GetName(item.rewardType, item.rewardAssetId);
        }
        else
        {
            title.text = item.majorText;
        }

        // check if we have one of this item and if so, show the amount
        string countText = item.countText;
        // A count line is shown only when a count text exists. Otherwise the text is blanked so a
        // reused cell shows no old count.
        if (!string.IsNullOrEmpty(countText))
        {
            count.text = string.Format("{0} {1}", "×", countText);
        }
        else
        {
            count.text = string.Empty;
        }
    }

    private void OnEnable()
    {
        if (rewardDescription != null)
        {
            Setup(rewardDescription);
        }
    }

    /// <summary>
    /// Clearing rewardDescription means OnEnable will not rebuild a cell that is waiting for reuse.
    /// </summary>
    public override void StoreForReuse()
    {
        base.StoreForReuse();

        rewardDescription = null;
        iconController.Destroy();
    }

    public override void Clean()
    {
        base.Clean();

        iconController.Destroy();
    }
}
