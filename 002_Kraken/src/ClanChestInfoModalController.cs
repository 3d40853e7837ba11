/*
 * Info modal that, when shown, loads two chest sprites asynchronously: the default chest into the
 * monster-chest image and the chest asset named "Diamond_Chest" into the clan-chest image. The
 * continue button hides it.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;

public class ClanChestInfoModalController : KrakenModalController
{
    #region Inspector Variables
    // Images
    public Image monsterChestImage;
    public Image clanChestImage;
    #endregion

    #region BaseKrakenModalController Methods Override
    public override void OnShow()
    {
        // Each sprite arrives through its callback, so the images may stay empty for a moment
        // after showing.
        base.OnShow();

        AssetStore.Instance.GetDefaultChestSprite(this, (chestSprite) => {
            monsterChestImage.sprite = chestSprite;
        }, null);

        AssetStore.Instance.GetChestSpriteAsync(this, "Diamond_Chest", (chestSprite) => {
            clanChestImage.sprite = chestSprite;
        }, null);
    }
    #endregion

    #region Controller Methods
    public void OnContinueButtonClicked()
    {
        KrakenScreenController.Instance.HideModal<ClanChestInfoModalController>();
    }
    #endregion
}
