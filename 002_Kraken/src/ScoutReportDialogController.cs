/*
 * Shows one scout report. Setup takes the scout result and its notice, resolves the site through
 * the base class, returns earlier pooled rows, then fills the date, banner, resources, footer,
 * troop and dragon lists and ally stats. OnPush marks an unviewed report as viewed on the server
 * and scrolls to the top; OnPop returns the pooled rows. The troop and dragon containers get
 * heights computed from fixed row heights plus their list insets.
 */
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Utility;
using JALMELIO.Extension;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ScoutReportDialogController : CombatReportDialogController
{
	/// <summary>
	/// Fixed pixel heights used to compute the minimum heights of the troop and dragon containers.
	/// </summary>
	private const float TROOP_HEADER_HEIGHT = 50f;
	private const float TROOP_ROW_HEIGHT = 132f;
	private const float DRAGON_ROW_HEIGHT = 102f;

	[Header("Prefabs")]
	public ObjectPool troopItemPool;

	public ObjectPool dragonItemPool;

	[Header("General")]
	public TMP_Text dateText;
	public ButtonStyleController shareButton;
	public ButtonStyleController attackButton;
	public StatLayoutController marchLayout;
	public ScrollRect scrollRect;

	[Header("Banner")]
	public TMP_Text tagText;
	public TMP_Text usernameText;
	public TMP_Text powerText;
	public TMP_Text locationText;

	[Header("General Stats")]
	public TMP_Text resourcesTitle;

    public CostLayoutController resourcesLayout;
	public CombatAllyLayoutController allyStatLayout;

	[Header("Troops")]
	public TMP_Text troopTitleText;

	public LayoutElement troopContainer;
	public LayoutGroup troopListLayout;
	public StatLayoutController troopHeader;

	[Header("Dragons")]
	public TMP_Text dragonTitleText;

	public LayoutElement dragonContainer;
	public LayoutGroup dragonListLayout;

	private List<ScoutReportDialogTroopItemController> troopItems = new List<ScoutReportDialogTroopItemController>();
	private List<ScoutReportDialogDragonItemController> dragonItems = new List<ScoutReportDialogDragonItemController>();

	private ColorAssetContainer colorAsset { get { return SingletonBehaviour<AssetContainerController>.Instance.colorAsset; } }
	private UIAssetContainer uiAsset { get { return SingletonBehaviour<AssetContainerController>.Instance.uiAsset; } }
	
	public override void Setup(params object[] args)
	{
		// The scout result comes first and the notice second; a null notice hides the share
		// button.
		if (args.Length != 2)
		{
			Logging.LogError("{0}: 2 parameters expected [(ScoutResult) scoutResult, (Notice) notice], got {1}", Logging.GetLogPrefix(this), args.Length);
			return;
		}

		notice = args[1] as Notice;
		scout = args[0] as ScoutResult;

		SetUpSite();

		// Earlier rows are returned before filling, so a reused dialog does not keep old entries.
		Clean();

		dateText.text = KrakenUtility.TimestampToLocalTime(scout.timestamp);

		OnSiteUpdate();
		SetupBanner();
        SetupResources();
		SetupFooter();
		SetupTroops();
		SetupDragons();
		SetupAllyStats();
	}

    public override void OnPush()
    {
        base.OnPush();

        if (scout.viewed == false)
		{
			CombatManager.ViewScoutResult(scout.scoutInstanceId, null, KrakenUtility.GetDefaultFailureCallback(null, null, null, true), true);
			// The flag is set locally without waiting for the response, so reopening the report
			// does not send the call again.
			scout.viewed = true;
		}

		scrollRect.verticalNormalizedPosition = 1f;
    }

    public override void OnPop()
    {
        Clean();

        base.OnPop();
    }

	private void Clean()
	{
		foreach (ScoutReportDialogTroopItemController item in troopItems)
		{
			item.poolableComponent.Destroy();
		}
		troopItems.Clear();

		foreach (ScoutReportDialogDragonItemController item in dragonItems)
		{
			item.poolableComponent.Destroy();
		}
		dragonItems.Clear();

		allyStatLayout.Clean();
	}

	protected override void OnSiteUpdate()
	{
		// For other targets the tag is "[group name]" or empty when there is no group id. For
		// resource nodes the tag holds the formatted occupier name and the name line holds the
		// node's name, both empty when node data is missing.
		if (scout.targetType != SiteType.RESOURCE_NODE)
		{
			tagText.text = scout.targetGroupId == null ? string.Empty : string.Format("[{0}]", scout.targetGroupName);
			usernameText.text = scout.targetName;
		}
		else
		{
			if (site != null && site.resourceNode != null)
			{
				tagText.text = KrakenUtility.FormatUserName(scout.targetName, scout.targetGroupId, scout.targetGroupName);
				usernameText.text = site.resourceNode.name;
			}
			else
			{
				tagText.text = string.Empty;
				usernameText.text = string.Empty;
			}
		}

		attackButton.SetStyle(siteAttackable ? ButtonStyleEnum.CHALLENGE : ButtonStyleEnum.CHALLENGE_DISABLE);
	}

	public override void OnShareButtonClicked()
    {
        ChatService.ShareScoutReport(scout.scoutInstanceId, null, KrakenUtility.GetDefaultFailureCallback());
    }

	private void SetupBanner()
	{
		// The tag is drawn in the defensive color when the target's group id equals the player's
		// own, otherwise in the offensive one.
		tagText.color = Singleton<GroupStore>.Instance.groupId == scout.targetGroupId ? colorAsset.outlinedTextDefensive : colorAsset.outlinedTextOffensive;
		powerText.text = KrakenUtility.FormatDecimal(scout.attack, KrakenUtility.NameOfNumber.NONE, false);
		locationText.text = KrakenUtility.FormatCoordinate(scout.x, scout.y);
	}

    private void SetupResources()
    {
        resourcesLayout.Setup(scout.res1, scout.res2, scout.res3);
		    if (scout.targetType != SiteType.RESOURCE_NODE)
		    {
			    resourcesTitle.text = "Lootable Resources";
		    }
		    else 
		    {
			    resourcesTitle.text = "Available Resources";
		    }
    }

	private void SetupFooter()
	{
		shareButton.gameObject.SetActive(notice != null);
		marchLayout.statText = KrakenUtility.GetMarchTimeToSite(scout.x, scout.y);
	}

	private void SetupTroops()
	{
		Transform listLayout = troopListLayout.transform;
		RectTransform troopListLayoutRT = troopListLayout.GetComponent<RectTransform>();
		long totalTroopCount = 0;
		List<ScoutReportDialogTroopItemController> garrisonTroops = new List<ScoutReportDialogTroopItemController>();
		ScoutReportDialogTroopItemController item = null;

		// Each troop splits into a field row for amount minus garrisoned amount and a garrison row
		// for the garrisoned amount; rows with 0 are skipped. Field rows are added at once,
		// garrison rows are held back.
		foreach (ScoutTroop troop in scout.sortedTroops)
		{
			if (troop.amount - troop.garrisonedAmount > 0)
			{
				item = troopItemPool.GetObject().GetComponent<ScoutReportDialogTroopItemController>();
				item.Setup(troop, troop.amount - troop.garrisonedAmount);
				item.transform.SetParent(listLayout);
				troopItems.Add(item);
			}
			if (troop.garrisonedAmount > 0)
			{
				item = troopItemPool.GetObject().GetComponent<ScoutReportDialogTroopItemController>();
				item.Setup(troop, troop.garrisonedAmount);
				garrisonTroops.Add(item);
			}
			totalTroopCount += troop.amount;
		}

		if (garrisonTroops.Count > 0)
		{
			// An index equal to the field row count puts the header right after those rows, with
			// the garrison rows appended below it.
			troopHeader.transform.SetSiblingIndex(troopItems.Count);
			troopHeader.gameObject.SetActive(true);
		}
		else
		{
			troopHeader.gameObject.SetActive(false);
		}

		foreach (ScoutReportDialogTroopItemController garrison in garrisonTroops)
		{
			garrison.transform.SetParent(listLayout);
			troopItems.Add(garrison);
		}

		// At least one row is reserved, e.g. 0 rows give 132. Three field and two garrison rows
		// give 132 * 5 + 50 = 710 before the list's insets are added.
		float height = TROOP_ROW_HEIGHT * Mathf.Max(1, troopItems.Count);
		if (garrisonTroops.Count > 0)
		{
			height += TROOP_HEADER_HEIGHT;
		}

		troopContainer.minHeight = height - troopListLayoutRT.offsetMax.y + troopListLayoutRT.offsetMin.y;

		// The title counts the full amount of every troop, field and garrisoned together.
		troopTitleText.text = string.Format("Enemy Troops ({0})", KrakenUtility.FormatDecimal(totalTroopCount, shortHand: false));
	}

	private void SetupDragons()
	{
		string label = scout.targetType == SiteType.USER_CITY ? "Guardian Dragons" : "Dragons";
		dragonTitleText.text = string.Format("{0} ({1})", label, KrakenUtility.FormatDecimal(scout.sortedHeroes.Count, shortHand: false));

		Transform listLayout = dragonListLayout.transform;
		RectTransform dragonListLayoutRT = dragonListLayout.GetComponent<RectTransform>();
		foreach (ScoutHero dragon in scout.sortedHeroes)
		{
			ScoutReportDialogDragonItemController item = dragonItemPool.GetObject().GetComponent<ScoutReportDialogDragonItemController>();
			item.Setup(dragon, scout.targetType);
			item.transform.SetParent(listLayout);
			dragonItems.Add(item);
		}

		// Same sizing as the troops without a header, and at least one row is reserved, so 0
		// dragons still give 102 plus insets.
		dragonContainer.minHeight = DRAGON_ROW_HEIGHT * Mathf.Max(1, scout.sortedHeroes.Count) - dragonListLayoutRT.offsetMax.y + dragonListLayoutRT.offsetMin.y;
	}

	private void SetupAllyStats()
	{
		allyStatLayout.SetCount(scout.allyCount);
		// The biome name comes from spot, which this class does not set.
		allyStatLayout.SetBiomeMultiplier(spot.BiomeName, scout.allyAttackMultiplier);
	}
}
