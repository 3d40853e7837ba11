/*
 * Fills one table row with an ally's details and sends its buttons to the ally service. Setup must
 * run before any button handler, because the handlers use the parent, row and ally it stores. Hire
 * and drop results go back to the parent dialog with the stored row index, so that dialog can
 * refresh the matching entry. Clean resets the three bonus layouts, and the next Setup overwrites
 * the text and avatar.
 */
using UnityEngine;
using UnityEngine.UI;
using JALMELIO.Extension;

public class AllyDialogAllyItemController : Tacticsoft.TableViewCell
{
    public Image avatar;
    public TMPro.TMP_Text username;
    public StatLayoutController cost;
    public StatLayoutController bonusOne;
    public StatLayoutController bonusTwo;
    public StatLayoutController bonusThree;
    public Button hireButton;
    public Button dropButton;

    /// <summary>
    /// Stored by Setup for the button callbacks; row is the index reported back through
    /// OnAllyUpdated.
    /// </summary>
    private AllyDialogController parent;
    private int row;
    private Ally ally;

    public void Setup(AllyDialogController parent, int row, Ally ally)
    {
        this.parent = parent;
        this.row = row;
        this.ally = ally;

        ColorAssetContainer colors = SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
        username.text = KrakenUtility.FormatUsernameWithColor(ally.username, ally.groupId, ally.groupTag, colors.usernameOther, colors.textClan, colors.textOther);

        cost.statText = KrakenUtility.FormatDecimal(ally.cost, false, false);


        // Only icon-type avatars pass their own id; any other avatar type requests id 0.
        int iconId = ally.avatarType == (int)AvatarType.Icon ? ally.avatarId : 0;

        // The sprite arrives through a callback, so the avatar can change after Setup has
        // returned.
        AssetStore.Instance.GetItemAssetAsync(this, iconId, (sprite) =>
        {
            avatar.sprite = sprite;
        }, "Default_Avatar");

        // Exactly one of the two buttons is visible: owners see drop and everyone else sees hire.
        bool isOwner = ally.OwnedByMe;
        hireButton.gameObject.SetActive(!isOwner);
        dropButton.gameObject.SetActive(isOwner);

        // The three slots are fixed to biomes 3, 4 and 5, each paired below with that biome's
        // attack multiplier.
        bonusOne.SetBiome(3, true);
        bonusTwo.SetBiome(4, true);
        bonusThree.SetBiome(5, true);

        bonusOne.SetBonus(ally.biome3AttackMultiplier);
        bonusTwo.SetBonus(ally.biome4AttackMultiplier);
        bonusThree.SetBonus(ally.biome5AttackMultiplier);
    }

    public void OnViewButtonClicked()
    {
        ProfileService.ProfileLink(ally.userId);
    }

    public void OnHireButtonClicked()
    {
        AllyService.BuyAlly(parent.gameObject, ally, (updatedAlly) =>
        {
            parent.OnAllyUpdated(row, updatedAlly);
        });
    }

    public void OnDropButtonClicked()
    {
        AllyService.DropAlly(parent.gameObject, ally, (updatedAlly) =>
        {
            parent.OnAllyUpdated(row, updatedAlly);
        });
    }

    public override void Clean()
    {
        bonusOne.Clean();
        bonusTwo.Clean();
        bonusThree.Clean();
    }
}
