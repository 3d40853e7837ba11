/*
 * Base table cell for one dragon row. Setup cleans first, then stores the parent dialog and hero
 * and asks AssetStore for the dragon portrait and rank icon with this cell as the query owner. It
 * then fills in shard progress text. Clean clears those queries so a recycled cell drops the
 * previous hero's requests. Setup is virtual so derived cells can extend it.
 */
using JALMELIO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

public class DragonListDialogItemController : TableViewCell
{
    public Image dragonIcon;

    public TMP_Text shardText;
    public TMP_Text shardRequirementText;

    public Image rankIcon;

    protected DragonListDialogController parent;
    protected UserHero userHero;

    protected AssetStore assetStore
    {
        get
        {
            return AssetStore.Instance;
        }
    }

    public virtual void Setup(DragonListDialogController parent, UserHero userHero)
    {
        Clean();

        this.parent = parent;
        this.userHero = userHero;

        // Dragon icon
        if (userHero.HeroRank != null) {
            // Uses the rank-specific portrait when HeroRank is set; otherwise it uses the overload
            // keyed by heroType.
            assetStore.GetHeroListAssetAsync(this, userHero.HeroRank, delegate(Sprite sprite) {
                dragonIcon.sprite = sprite;
            }, true);
        } else {
            assetStore.GetHeroListAssetAsync(this, userHero.heroType, 1, delegate(Sprite sprite) {
                dragonIcon.sprite = sprite;
            }, true);
        }

        // Rank icon
        assetStore.GetHeroRankAssetAsync(this, userHero.heroType, delegate(Sprite sprite) {
            // Both sprite callbacks write into fields of this cell, which is why Clean drops the
            // queries before reuse.
            rankIcon.sprite = sprite;
        }, true);

        // update shard progress information
        if (shardText != null && shardRequirementText != null)
        {
            // Text fields are optional per prefab; with RankShardsEnd 50 and 12 shards the texts
            // read "12" and "/50", and with no end both are blank.
            if (userHero.RankShardsEnd != null)
            {
                shardText.text = string.Format("{0}", userHero.shards);
                shardRequirementText.text = string.Format("/{0}", userHero.RankShardsEnd);
            }
            else {
                shardText.text = string.Empty;
                shardRequirementText.text = string.Empty;
            }
        }
    }

    public override void Clean()
    {
        assetStore.ClearQueriedAssets(this);
        base.Clean();
    }

    public void OnHide()
    {
        Clean();
    }

    public void OnItemClicked()
    {
        // Opens the spire dialog for this row's hero, passing false as its second argument.
        KrakenScreenController.Instance.ShowDialog<DragonSpireDialogController>(userHero, false);
    }
}
