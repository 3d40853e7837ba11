/*
 * Fills one notice row. The notice type chooses the gain or loss icon, whose name and avatar are
 * shown (owner or ally), the message, and one or two stat layouts. The type also sets
 * actionUserId, whose profile the view button opens. SetValue chooses the sign and colour gradient
 * of each stat and shows its layout.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;
using JALMELIO.Extension;
using Tacticsoft;

public class AllyDialogNoticeItemController : TableViewCell {

    public Image avatar;
    public TMP_Text username;
    public Image actionIcon;
    public TMP_Text message;
    public TMP_Text timestamp;
    public StatLayoutController leftLayout;
    public StatLayoutController rightLayout;
    public Sprite gainSprite;
    public Sprite lossSprite;

    /// <summary>
    /// Null when the row has no profile to open; the view button then does nothing.
    /// </summary>
    private int? actionUserId;

    private ColorAssetContainer colorAsset {
        get {
            return SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
        }
    }

    /// <summary>
    /// The relative time comes from the notice timestamp for every type.
    /// </summary>
    public void Setup(Notice notice) {
        timestamp.text = KrakenUtility.TimestampToTimeSince(notice.timestamp);

        if (notice.type == NoticeType.ALLY_HIRE) {
            actionIcon.sprite = gainSprite;
            actionUserId = notice.ownerUserId;
            username.text = KrakenUtility.FormatTagAndUsernameWithColor(notice.ownerUsername, colorAsset.textClan, colorAsset.textOther);
            SetAvatar(notice.ownerAvatarType, notice.ownerAvatarId);
            message.text = "Hired you as an ally!";
            // The difference between previous cost and current cost is how much gold the ally owner spent on this ally
            long cost = notice.cost - notice.previousCost;
            SetValue(leftLayout, "My Value:", cost, false, true);
            SetValue(rightLayout, "Profit:", notice.profit);
        } else if (notice.type == NoticeType.ALLY_DROP) {
            actionIcon.sprite = lossSprite;
            actionUserId = notice.ownerUserId;
            username.text = KrakenUtility.FormatTagAndUsernameWithColor(notice.ownerUsername, colorAsset.textClan, colorAsset.textOther);
            SetAvatar(notice.ownerAvatarType, notice.ownerAvatarId);
            message.text = "Dropped you as an ally!";
            // Shown in red and without a sign, because isLoss suppresses the "+".
            long cost = notice.cost - notice.previousCost;
            SetValue(leftLayout, "My Value:", cost, true);
            // Hidden for drop and refund rows; SetValue activates the layout again, so reused
            // cells show it for other types.
            rightLayout.gameObject.SetActive(false);
        } else if (notice.type == NoticeType.ALLY_REFUND) {
            actionIcon.sprite = lossSprite;
            // You can't view the profile of an ally who hasn't been set
            actionUserId = null;
            username.text = KrakenUtility.FormatTagAndUsernameWithColor(notice.allyUsername, colorAsset.textClan, colorAsset.textOther);
            SetAvatar(notice.allyAvatarType, notice.allyAvatarId);
            message.text = "Reset";
            SetValue(leftLayout, "Refund:", notice.refund);
            rightLayout.gameObject.SetActive(false);
        } else if (notice.type == NoticeType.ALLY_SOLD) {
            actionIcon.sprite = lossSprite;
            actionUserId = notice.allyUserId;
            username.text = KrakenUtility.FormatTagAndUsernameWithColor(notice.allyUsername, colorAsset.textClan, colorAsset.textOther);
            SetAvatar(notice.allyAvatarType, notice.allyAvatarId);
            message.text = "Hired away by\n" + KrakenUtility.FormatTagAndUsernameWithColor(notice.ownerUsername, colorAsset.textClan, colorAsset.textOther);
            SetValue(leftLayout, "Refund:", notice.refund);
            SetValue(rightLayout, "Profit:", notice.profit);
        }
    }

    public void OnViewButtonClicked() {
        if (actionUserId.HasValue) {
            ProfileService.ProfileLink(actionUserId.Value);
        }
    }

    /// <summary>
    /// itemId stays 0 unless avatarType is 1 and avatarId is set. The sprite is assigned in the
    /// async callback, not before return.
    /// </summary>
    private void SetAvatar(int avatarType, int avatarId) {
        int itemId = 0;
        if (avatarType != Notice.NULL && avatarType == 1 && avatarId != Notice.NULL) {
            itemId = avatarId;
        }
        AssetStore.Instance.GetItemAssetAsync(this, itemId, (Sprite sprite) => {
            avatar.sprite = sprite;
        }, "Default_Avatar");
    }

    /// <summary>
    /// "+" is added only when showSign is set and the value is not a loss. The red gradient marks a
    /// loss and gold is used otherwise. The layout is always activated, undoing the hiding done in
    /// Setup.
    /// </summary>
    private void SetValue(StatLayoutController layout, string label, long stat, bool isLoss = false, bool showSign = false) {
        layout.labelText = label;
        layout.statText = (showSign && !isLoss ? "+" : string.Empty) + KrakenUtility.FormatDecimal(stat, true);
        if (isLoss) {
            layout.tmpStat.colorGradientPreset = colorAsset.redGradient;
        } else {
            layout.tmpStat.colorGradientPreset = colorAsset.goldGradient;
        }
        layout.gameObject.SetActive(true);
    }

}
