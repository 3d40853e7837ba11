/*
 * Shows the report for one combat in two tabs: an overview built from the combat's processed data,
 * and a table that lists each participant. Setup takes the combat, a notice and an optional
 * participant id, then chooses whose point of view the data is processed from and builds the
 * overview. OnPush subscribes to store updates for the combat, the user's offensive march and any
 * linked result combat, and each update reprocesses the data and rebuilds the overview.
 * SetupOverview first removes the pooled items made by the last build, so it can run again at any
 * time. OnPop drops every subscription and releases loaded assets.
 */
using System;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Extension;
using JALMELIO.Utility;
using TMPro;
using Tacticsoft;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Also acts as the data source for the participant table, which asks it for the row count, row
/// heights and cells.
/// </summary>
public class BattleReportDialogController : CombatReportDialogController, ITableViewDataSource
{
    [Header("General")]
    public RectTransform content;
    public ToggleGroup tabs;
    public Toggle overviewTab;
    public GameObject overviewArrow;
    public Toggle participantTab;
    public GameObject participantArrow;
    public RectTransform header;
    public RectTransform footer;
    
    [Header("Overview - General")]
    public ScrollRect overviewScrollRect;
    public BattleReportDialogCombatSide userSide;
    public BattleReportDialogCombatSide enemySide;
    public ObjectPool rewardItemPool;
    public ObjectPool troopItemPool;
    public ObjectPool pvpDragonItemPool;
    public ObjectPool pveDragonItemPool;
    
    [Header("Overview - Banner")]
    public Image bannerBackground;
    public Sprite bannerVictorySprite;
    public Sprite bannerDefeatSprite;
    public ParticleSystem successParticles;
    public GameObject coordinates;
    public Text bannerText;
    public TMP_Text locationText;
    
    [Header("Overview - HP")]
    public GameObject hpContainer;
    public GameObject defaultHpBackground;
    public Image hpBackground;
    public TMP_Text hpText;
    public TMP_Text damageText;
    public ProgressBarStyleController originalHpBar;
    public ProgressBarStyleController hpBar;
    
    [Header("Overview - Troops")]
    public LayoutElement totalTroopKilledRow;
    public LayoutElement totalTroopInjuredRow;
    public LayoutElement totalTroopSurvivedRow;
    public LayoutElement totalTroopGarrisonedRow;
    public LayoutElement soloTroopKilledRow;
    public LayoutElement soloTroopInjuredRow;
    public LayoutElement soloTroopSurvivedRow;
    public LayoutElement soloTroopGarrisonedRow;
    public LayoutElement pveTroopRow;
    public BattleReportDialogTroopGroupController pveTroopLayout;
    
    [Header("Overview - Heroes")]
    public LayoutElement pvpHeroRow;
    public LayoutElement pveHeroRow;
    public LayoutGroup pveHeroLayout;
    public StatLayoutController pveHeroStatLayout;
    
    [Header("Overview - Rewards")]
    public GameObject resourceLootContainer;
    public CostLayoutController resourceLootLayout;
    public GameObject otherResourceContainer;
    public TMP_Text otherResourceTitle;
    public CostLayoutController otherResourceLayout;
    public LayoutElement rewardContainer;
    public GridLayoutGroup rewardGridView;
    public TMP_Text slayerChestInventoryFull;
    
    [Header("Overview - Other")]
    public TMP_Text descText;
    public GameObject pvpAllyContainer;
    public CombatAllyLayoutController pveAllyLayout;

    [Header("Participants")]
    public TableView participantTableView;
    public BattleReportParticipantHeaderController participantHeaderPrefab;
    public BattleReportParticipantItemController participantItemPrefab;

    /// <summary>
    /// Key of the user's offensive march while it is observed; OnPop uses it to remove that
    /// observation and then resets it to null.
    /// </summary>
    private RealmKey marchKey;
    /// <summary>
    /// Combat named by combat.resultCombatInstanceId, set only by OnResultCombatUpdate and cleared
    /// in OnPop; SetupDesc reads it for the PVE_INVALID text.
    /// </summary>
    private Combat resultCombat;
    /// <summary>
    /// User whose point of view the processed data is built for; OnCombatUpdate compares it with
    /// the logged-in user to pick how to reprocess.
    /// </summary>
    private int participantId;

    /// <summary>
    /// Lazy caches for the hero row sizes. Each is computed on first read and then kept, because
    /// SetupPvp and SetupPveHeroes later overwrite the rows' minHeight that the padding values are
    /// derived from.
    /// </summary>
    private float? _PvpHeroRowPaddingY;
    private float? _PvpHeroRowHeight;
    private float? _PveHeroRowPaddingY;
    private float? _PveHeroRowHeight;
    /// <summary>
    /// Items taken from the pools during a build, kept so that Clean can destroy them before the
    /// next build.
    /// </summary>
    private List<RewardItemCellController> rewardItems = new List<RewardItemCellController>();
    private List<BattleReportDialogDragonItemController> pveDragonItems = new List<BattleReportDialogDragonItemController>();
    private ColorAssetContainer colorAsset => AssetContainerController.Instance.colorAsset;
    private float PvpHeroRowPaddingY
    {
        get
        {
            if (!_PvpHeroRowPaddingY.HasValue)
            {
                _PvpHeroRowPaddingY = pvpHeroRow.minHeight - PvpHeroRowHeight;
            }

            return _PvpHeroRowPaddingY.Value;
        }
    }
    /// <summary>
    /// Height of one PvP hero item, read from the preferredHeight of the LayoutElement on the
    /// pool's prefab.
    /// </summary>
    private float PvpHeroRowHeight
    {
        get
        {
            if (!_PvpHeroRowHeight.HasValue)
            {
                _PvpHeroRowHeight = pvpDragonItemPool.pooledObject.GetComponent<LayoutElement>().preferredHeight;
            }

            return _PvpHeroRowHeight.Value;
        }
    }
    /// <summary>
    /// Same padding rule as the PvP row, using the PvE hero row's designed minHeight and the PvE
    /// item height.
    /// </summary>
    private float PveHeroRowPaddingY
    {
        get
        {
            if (!_PveHeroRowPaddingY.HasValue)
            {
                _PveHeroRowPaddingY = pveHeroRow.minHeight - PveHeroRowHeight;
            }

            return _PveHeroRowPaddingY.Value;
        }
    }
    /// <summary>
    /// Height of one PvE hero item, read from the LayoutElement on the PvE dragon pool's prefab.
    /// </summary>
    private float PveHeroRowHeight
    {
        get
        {
            if (!_PveHeroRowHeight.HasValue)
            {
                _PveHeroRowHeight = pveDragonItemPool.pooledObject.GetComponent<LayoutElement>().preferredHeight;
            }

            return _PveHeroRowHeight.Value;
        }
    }
    
    /// <summary>
    /// Expects args as [Combat, Notice] or [Combat, Notice, participant id]. With a third argument
    /// the data is processed as that participant. Otherwise the logged-in user is the participant
    /// and the combat's own processedData is used.
    /// </summary>
    public override void Setup(params object[] args)
    {
        // Any other argument count logs the error and returns before any field is set.
        if (args.Length < 2 || args.Length > 3)
        {
            Logging.LogError("{0}: 2 or 3 parameters expected [(Combat) combat, (Notice) notice], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }
        
        // The "as" cast leaves notice null when args[1] is not a Notice; a null notice later keeps
        // the footer hidden.
        notice = args[1] as Notice;
        
        combat = args[0] as Combat;
        if (args.Length == 3)
        {
            // Convert.ToInt32 accepts any convertible boxed value, such as a long or a numeric
            // string.
            participantId = Convert.ToInt32(args[2]);
            processedCombatData = combat.ProcessDataAsUser(participantId);
        }
        else
        {
            participantId = UserStore.Instance.gameUser.userId;
            processedCombatData = combat.processedData;
        }

        SetUpSite();

        // The HP section is not built here; only OnSiteUpdate builds it.
        SetupOverview();
    }

    protected override void Awake()
    {
        base.Awake();
        // Set here so that the table asks this dialog for rows before the participant tab is first
        // opened.
        participantTableView.dataSource = this;
    }
    
    /// <summary>
    /// Runs each time the dialog is pushed. It subscribes to the updates that OnPop later removes,
    /// and it resets the dialog to the overview tab.
    /// </summary>
    public override void OnPush()
    {
        base.OnPush();

        // The local viewed flag is set straight away, so a later push does not report the view
        // again.
        if (!combat.viewed)
        {
            CombatManager.ViewCombatResult(combat.combatInstanceId, null, KrakenUtility.GetDefaultFailureCallback());
            combat.viewed = true;
        }

        // Only the attacker watches its offensive march that targets this combat, and the combat's
        // own store entry.
        if (IsAttacker)
        {
            March userOffensiveMarch = Singleton<RealmStore>.Instance.GetUserMarchWithTargetActivity(MarchType.USER_OFFENSIVE_STATIC, combat.combatInstanceId);
            if (userOffensiveMarch != null)
            {
                marchKey = userOffensiveMarch.key;
                Singleton<RealmStore>.Instance.marches.ObserveKey(marchKey, OnUserOffensiveMarchUpdate);
            }
            
            Singleton<CombatStore>.Instance.combatResults.ObserveKey(combat.combatInstanceId, OnCombatUpdate);
        }
        
        // A linked result combat is both observed and fetched; when it arrives,
        // OnResultCombatUpdate redraws the description.
        if (combat.resultCombatInstanceId != null)
        {
            Singleton<CombatStore>.Instance.combatResults.ObserveKey(combat.resultCombatInstanceId.Value, OnResultCombatUpdate);
            ActivityIndicatorController.StartActivityIndicator(gameObject);
            CombatManager.GetCombat(combat.resultCombatInstanceId.Value, KrakenUtility.GetDefaultSuccessCallback(gameObject), KrakenUtility.GetDefaultFailureCallback(gameObject));
        }

        // Setting the toggles does not by itself set the panels, so OnTabClicked(true) is called
        // to apply the overview layout directly.
        overviewTab.isOn = true;
        participantTab.isOn = false;
        
        OnTabClicked(true);
    }
    
    public override void OnShow()
    {
        // The particles play only for a won combat.
        if (IsSuccess)
        {
            successParticles.Play();
        }
    }
    
    /// <summary>
    /// Mirrors OnPush. The combat observer is removed whatever the side, and the result combat
    /// observer is removed only when one was added.
    /// </summary>
    public override void OnPop()
    {
        if (marchKey != null)
        {
            Singleton<RealmStore>.Instance.marches.RemoveObservationOnKey(marchKey, OnUserOffensiveMarchUpdate);
            marchKey = null;
        }
        
        Singleton<CombatStore>.Instance.combatResults.RemoveObservationOnKey(combat.combatInstanceId, OnCombatUpdate);
        if (combat.resultCombatInstanceId != null)
        {
            Singleton<CombatStore>.Instance.combatResults.RemoveObservationOnKey(combat.resultCombatInstanceId.Value, OnResultCombatUpdate);
        }

        // Clearing resultCombat keeps a later push from showing an old name before the new fetch
        // ends.
        resultCombat = null;
        // The default clearAssets = true also releases the assets this dialog queried, unlike the
        // rebuilds inside SetupOverview.
        Clean();
        base.OnPop();
    }

    /// <summary>
    /// Removes everything the last build made. SetupOverview passes false so that queried assets,
    /// such as the HP background sprite, stay loaded between rebuilds; OnPop passes true.
    /// </summary>
    private void Clean(bool clearAssets = true)
    {
        if (clearAssets)
        {
            assetStore.ClearQueriedAssets(this);
        }

        userSide.Clean();
        enemySide.Clean();
        
        pveTroopLayout.Clean();
        pveAllyLayout.Clean();

        // Each pooled item is destroyed and the list is emptied, so that a rebuild does not add
        // rows beside the old ones.
        foreach (BattleReportDialogDragonItemController pveDragonItem in pveDragonItems)
        {
            pveDragonItem.Destroy();
        }
        pveDragonItems.Clear();

        foreach (RewardItemCellController rewardItem in rewardItems)
        {
            rewardItem.Destroy();
        }
        rewardItems.Clear();
    }

    /// <summary>
    /// Reacts only when the march leaves the store (newVal is null) while the store is not paused
    /// and a combat is set, and then fetches the combat again behind an activity indicator.
    /// </summary>
    public void OnUserOffensiveMarchUpdate(March oldVal, March newVal)
    {
        if (!Singleton<RealmStore>.Instance.Paused && newVal == null && combat != null)
        {
            ActivityIndicatorController.StartActivityIndicator(gameObject);
            CombatManager.GetCombat(combat.combatInstanceId, KrakenUtility.GetDefaultSuccessCallback(gameObject), KrakenUtility.GetDefaultFailureCallback(gameObject));
        }
    }
    
    /// <summary>
    /// Keeps the point of view chosen in Setup: data for another participant is reprocessed as that
    /// participant, and the user's own view uses processedData.
    /// </summary>
    public void OnCombatUpdate(Combat oldVal, Combat newVal)
    {
        combat = newVal;

        if (participantId != UserStore.Instance.gameUser.userId)
        {
            processedCombatData = combat.ProcessDataAsUser(participantId);
        }
        else
        {
            processedCombatData = combat.processedData;
        }

        SetupOverview();
    }

    /// <summary>
    /// Stores the linked combat and rebuilds, so that a PVE_INVALID description shows that combat's
    /// attacker name in place of "...".
    /// </summary>
    public void OnResultCombatUpdate(Combat oldVal, Combat newVal)
    {
        resultCombat = newVal;
        SetupOverview();
    }
    
    /// <summary>
    /// Both toggles call this. The call with active == false comes from the toggle being switched
    /// off and is ignored, so only the toggle being switched on changes the panels.
    /// </summary>
    public void OnTabClicked(bool active)
    {
        if (active)
        {
            if (overviewTab.isOn)
            {
                overviewScrollRect.gameObject.SetActive(true);
                // A normalized position of 1 puts a vertical ScrollRect at its top.
                overviewScrollRect.verticalNormalizedPosition = 1;
                overviewArrow.SetActive(true);
                participantTableView.gameObject.SetActive(false);
                participantArrow.SetActive(false);
            }
            else
            {
                overviewScrollRect.gameObject.SetActive(false);
                overviewArrow.SetActive(false);
                participantTableView.gameObject.SetActive(true);
                participantTableView.scrollY = 0;
                participantArrow.SetActive(true);

                // Reloading rebuilds the rows from the current processed data, which may have
                // changed since the tab was last shown.
                participantTableView.ReloadData();
            }
        }
    }

    protected override void OnSiteUpdate()
    {
        // Site updates can come before Setup has set a combat; in that case nothing is drawn.
        if (combat == null)
        {
            return;
        }

        SetupHpStats();
    }

    /// <summary>
    /// The user's panel maps to the attacker side when the viewer attacked and to the defender side
    /// otherwise; the enemy handler maps the other way.
    /// </summary>
    public void OnUserInitiatorClick()
    {
        ShowInitiator(IsAttacker ? CombatSide.ATTACKER : CombatSide.DEFENDER);
    }
    public void OnEnemyInitiatorClick()
    {
        ShowInitiator(IsAttacker ? CombatSide.DEFENDER : CombatSide.ATTACKER);
    }

    /// <summary>
    /// A profile opens only when the clicked side is a user city; any other site type does nothing.
    /// </summary>
    private void ShowInitiator(CombatSide side)
    {
        if (CombatSide.ATTACKER == side && combat.attackerType == SiteType.USER_CITY)
        {
            ProfileService.ProfileLink(combat.attackerId);
        }
        else if (CombatSide.DEFENDER == side && combat.defenderType == SiteType.USER_CITY)
        {
            ProfileService.ProfileLink(combat.defenderId);
        }
    }
    
    public override void OnShareButtonClicked()
    {
        ChatService.ShareCombatReport(combat.combatInstanceId, null, KrakenUtility.GetDefaultFailureCallback(null, null, null, false));
    }

    /// <summary>
    /// Rebuilds every overview section except HP from the current combat and processed data, then
    /// sizes the content area to fit the tabs and footer.
    /// </summary>
    private void SetupOverview()
    {
        if (combat == null)
        {
            return;
        }

        Clean(false);

        SetupDesc();
        SetupBanner();
        SetupResourceLoot();
        SetupOtherResource();
        SetupRewards();
        
        // This local variable hides the enemySide field for the rest of the method, and the calls
        // below get the CombatSide value.
        CombatSide enemySide = IsAttacker ? CombatSide.DEFENDER : CombatSide.ATTACKER;
        SetupPvp(enemySide);
        SetupPve(enemySide);

        // The footer shows only when the dialog was opened with a notice and the combat is not
        // land PvE; the tabs show only for PvP.
        bool pve = notice != null && !combat.IsLandPve;
        bool pvp = combat.IsPvp;
        
        tabs.gameObject.SetActive(pvp);
        footer.gameObject.SetActive(pve);
        
        float tabsHeight = 0;
        if (pvp)
        {
            var rectTransform = tabs.GetComponent<RectTransform>();
            tabsHeight = rectTransform.sizeDelta.y;
        }
        // The content's top inset is the header height plus the tabs height, e.g. 120 + 80 gives
        // offsetMax.y = -200. Its bottom inset is the footer height when the footer shows, and 0
        // otherwise.
        content.offsetMax = new Vector2(content.offsetMax.x, -header.sizeDelta.y - tabsHeight);
        content.offsetMin = new Vector2(content.offsetMin.x, pve ? footer.sizeDelta.y : 0);
    }

    /// <summary>
    /// Builds one rich-text sentence of the form "&lt;name&gt; &lt;act&gt;
    /// &lt;enemyName&gt;&lt;result&gt;!", with the viewer's side first.
    /// </summary>
    private void SetupDesc()
    {
        string attackerName;
        // A side is shown as "You" only when it is a user city owned by the logged-in user; other
        // sides get their formatted name with their group name.
        if (combat.attackerType == SiteType.USER_CITY && combat.attackerId == UserStore.Instance.gameUser.userId)
        {
            attackerName = "You";
        }
        else
        {
            attackerName = KrakenUtility.FormatUserName(combat.attackerName, null, combat.attackerGroupName);
        }
        
        string defenderName;
        if (combat.defenderType == SiteType.USER_CITY && combat.defenderId == UserStore.Instance.gameUser.userId)
        {
            defenderName = "You";
        }
        else
        {
            defenderName = KrakenUtility.FormatUserName(combat.defenderName, null, combat.defenderGroupName);
        }

        string name = IsAttacker ? attackerName : defenderName;
        string enemyName = IsAttacker ? defenderName : attackerName;
        
        Color nameColor = colorAsset.textClan;
        Color enemyNameColor = colorAsset.textOther;
        
        string act;
        string result;
        
        // A shield result has no trailing clause, e.g. "You were shielded against by X!" for the
        // attacker.
        if (combat.result == CombatResult.PVP_SHIELD)
        {
            act = IsAttacker ? "were shielded against by" : "shielded against";
            result = "";
        }
        else if (combat.result == CombatResult.PVP_TELEPORT)
        {
            act = IsAttacker ? "attempted to attack" : "defended against";
            result = IsAttacker ? " who teleported" : " by teleporting";
        }
        else if (combat.result == CombatResult.PVP_WITHDRAW || combat.result == CombatResult.PVE_WITHDRAW)
        {
            // For withdrawals, attackerSuccess decides who withdrew. If the attacker succeeded,
            // the defender withdrew: the attacker reads "You attacked X who withdrew!" and the
            // defender reads "You withdrew against X!".
            if (combat.attackerSuccess)
            {
                act = IsAttacker ? "attacked" : "withdrew against";
                result = IsAttacker ? " who withdrew" : "";
            }
            else
            {
                act = IsAttacker ? "withdrew against" : "defended against";
                result = IsAttacker ? "" : " who withdrew";
            }
        }
        else if (combat.result == CombatResult.PVE_KILL)
        {
            act = "destroyed";
            result = "";
        }
        else if (combat.result == CombatResult.PVE_INVALID)
        {
            // Here the sentence always names the defender first, both names use textOther, and the
            // enemy is the result combat's attacker, e.g. "Y was already defeated by Z!". "..."
            // stands in until resultCombat has loaded.
            act = "was already defeated by";
            result = "";
            name = defenderName;
            
            nameColor = colorAsset.textOther;
            enemyName = resultCombat != null ? KrakenUtility.FormatUserName(resultCombat.attackerName, null, resultCombat.attackerGroupName) : "...";
        }
        else
        {
            // Default case, e.g. a winning attacker reads "You attacked X and won!".
            act = IsAttacker ? "attacked" : "defended against";
            result = IsSuccess ? " and won" : " and lost";
        }
        
        descText.text = $"<color=#{nameColor.ToHex()}>{name}</color> {act} <color=#{enemyNameColor.ToHex()}>{enemyName}</color>{result}!";
    }

    /// <summary>
    /// Picks the victory or defeat sprite and text from IsSuccess. Coordinates show for every
    /// combat that is not land PvE.
    /// </summary>
    private void SetupBanner()
    {
        if (IsSuccess)
        {
            bannerBackground.sprite = bannerVictorySprite;
            bannerText.text = "Victory!";
        }
        else
        {
            bannerBackground.sprite = bannerDefeatSprite;
            bannerText.text = "Defeat";
        }

        if (combat.IsLandPve)
        {
            coordinates.SetActive(false);
        }
        else
        {
            locationText.text = KrakenUtility.FormatCoordinate(combat.x, combat.y);
            coordinates.SetActive(true);
        }
    }

    /// <summary>
    /// The attacker sees the looted userResources in the benefit color, and the defender sees
    /// defenderResources in the warning color.
    /// </summary>
    private void SetupResourceLoot()
    {
        Dictionary<ResourceType, int> resources;
        Color color;
        
        if (IsAttacker)
        {
            resources = processedCombatData.userResources;
            color = colorAsset.textBenefit;
        }
        else
        {
            resources = processedCombatData.defenderResources;
            color = colorAsset.textWarning;
        }
        
        // The dictionary is indexed directly, so each of gold, food and stone must be a key in it.
        // The row shows when at least one of them is positive.
        if (resources[ResourceType.GOLD] > 0
            || resources[ResourceType.FOOD] > 0
            || resources[ResourceType.STONE] > 0)
        {
            resourceLootLayout.Setup(resources, color, false, false);
            resourceLootContainer.SetActive(true);
        }
        else
        {
            resourceLootContainer.SetActive(false);
        }
    }

    /// <summary>
    /// In world or land PvE this row shows bonus resources from allies. In other combats it shows
    /// only to the defender, as destroyed ally gold. A PvP attacker never sees it.
    /// </summary>
    private void SetupOtherResource()
    {
        bool shouldShow = false;
        
        if (combat.IsWorldPve || combat.IsLandPve)
        {
            var resources = processedCombatData.userAllyBonusResources;
            if (resources[ResourceType.GOLD] > 0
                || resources[ResourceType.FOOD] > 0
                || resources[ResourceType.STONE] > 0)
            {
                otherResourceTitle.text = "Bonus From Allies";
                otherResourceLayout.Setup(resources, colorAsset.textBenefit, false, true);
                shouldShow = true;
            }
        }
        else if (!IsAttacker)
        {
            var defenderDestroyedResources = processedCombatData.defenderDestroyedResources;
            // Only gold is checked, though the whole dictionary is passed to the layout.
            if (defenderDestroyedResources[ResourceType.GOLD] > 0)
            {
                otherResourceTitle.text = "Destroyed Ally Gold";
                otherResourceLayout.Setup(defenderDestroyedResources, colorAsset.textWarning, false, false);
                shouldShow = true;
            }
        }

        otherResourceContainer.SetActive(shouldShow);
    }

    /// <summary>
    /// Copies the user's CombatLoot entries into a Reward list, makes one pooled cell for each, and
    /// sizes the grid's container to fit them.
    /// </summary>
    private void SetupRewards()
    {
        List<Reward> rewards = new List<Reward>();
        foreach (CombatLoot loot in processedCombatData.userRewards)
        {
            rewards.Add(loot);
        }

        if (rewards.Count > 0)
        {
            var content = rewardGridView.transform;
            var rewardContentRectTransform = rewardGridView.GetComponent<RectTransform>();
            bool clanBoxFull = false;
            foreach (Reward reward in rewards)
            {
                // A shared clan chest fills the inventory when the current chest count plus its
                // amount is more than the slot attribute truncated to int, e.g. 8 + 3 > 10. After
                // the flag becomes true it stays true for every later reward in the loop, so
                // earlier cells are set up without it.
                if (reward.rewardType == Reward.Type.SENDER_AND_CLAN_SHARED_CLAN_CHEST)
                {
                    float clanChestSlots = Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.CLAN_CHEST_SLOTS_ADDITION);
                    int countClanChest = Singleton<ClanRewardStore>.Instance.GetUserPveChestCount();
                    
                    if (countClanChest + reward.amount > (int) clanChestSlots)
                    {
                        clanBoxFull = true;
                    }
                }
                
                RewardItemCellController rewardItem = rewardItemPool.GetObject().GetComponent<RewardItemCellController>();
                rewardItem.Setup(reward, true, colorAsset.textBenefit, clanBoxFull);
                rewardItem.transform.SetParent(content);
                rewardItems.Add(rewardItem);
            }
            slayerChestInventoryFull.gameObject.SetActive(clanBoxFull);

            // The grid's own vertical insets, -offsetMax.y + offsetMin.y, e.g. -(-20) + 10 = 30.
            // The height of the "inventory full" text is added when that text shows.
            float rewardContainerOffset = -rewardContentRectTransform.offsetMax.y + rewardContentRectTransform.offsetMin.y;
            if (clanBoxFull)
            {
                rewardContainerOffset += slayerChestInventoryFull.GetComponent<RectTransform>().sizeDelta.y;
            }
            
            rewardContainer.minHeight = rewardGridView.GetHeight(rewards.Count, 0) + rewardContainerOffset;
            rewardContainer.gameObject.SetActive(true);
        }
        else
        {
            rewardContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Draws the HP panel only for world PvE whose first defender participant has an owner group id
    /// found in the tech tree's pves; every other case hides the panel.
    /// </summary>
    private void SetupHpStats()
    {
        long hitPointTotal = 0;
        long defenderTroopTotalCount = 0;
        long defenderTroopSurvivedCount = 0;
        
        string resultImageKey = null;

        if (combat.IsWorldPve && processedCombatData.defender.participants.Count > 0)
        {
            CombatParticipant defenderParticipant = processedCombatData.defender.participants[0];
            if (defenderParticipant.ownerGroupId.HasValue)
            {
                WorldPve worldPve = Singleton<TechTreeStore>.Instance.techTree.pves.GetValueOrDefault(defenderParticipant.ownerGroupId.Value);
                if (worldPve != null)
                {
                    resultImageKey = AssetStore.GetAssetName(AssetChannel.BattleReport, worldPve.displayedResultBannerAsset);
                    defenderTroopSurvivedCount = processedCombatData.defender.all.troopSurvivedCount;
                    defenderTroopTotalCount = processedCombatData.defender.all.troopTotalCount;
                    // The larger of the starting troop total and the PvE's hitpoints is the
                    // denominator, so neither ratio below goes over 1. Because this value is at
                    // least the troop total, it is positive whenever the panel is drawn.
                    hitPointTotal = Math.Max(defenderTroopTotalCount, worldPve.hitpoints);
                }
            }
        }

        if (defenderTroopTotalCount > 0)
        {
            // The sprite loads asynchronously. A null sprite falls back to the default background,
            // and a null resultImageKey cannot reach this call because the total stays 0 unless
            // the key was set.
            assetStore.GetAssetAsync<Sprite>(this, resultImageKey, (sprite) =>
            {
                if (sprite != null)
                {
                    hpBackground.sprite = sprite;
                    hpBackground.gameObject.SetActive(true);
                    defaultHpBackground.SetActive(false);
                }
                else
                {
                    hpBackground.gameObject.SetActive(false);
                    defaultHpBackground.SetActive(true);
                }
            });

            // Example: hitpoints 1000, total 400, survived 250 gives HP 25% and damage (400 - 250)
            // / 1000 = 15%.
            var hpProgress = (float) defenderTroopSurvivedCount / (float) hitPointTotal;
            hpText.text = $"HP: {KrakenUtility.FormatPercentage(hpProgress, 2)}";

            var dmgProgress = (float) (defenderTroopTotalCount - defenderTroopSurvivedCount) / (float) hitPointTotal;
            damageText.text = $"{KrakenUtility.FormatPercentage(dmgProgress, 2)} Damage Dealt!";
            
            // The back bar shows the troops at the start of the battle and the front bar shows the
            // survivors, both on the same scale, so the gap between them shows the damage.
            originalHpBar.Setup(hitPointTotal);
            originalHpBar.SetProgress(defenderTroopTotalCount);
            
            hpBar.Setup(hitPointTotal);
            hpBar.SetProgress(defenderTroopSurvivedCount);
            
            hpContainer.gameObject.SetActive(true);
        }
        else
        {
            hpContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Sets up both sides with the troop and PvP dragon pools; the enemy's stats show only when
    /// ShowEnemyStats allows. For non-PvP combats it hides all PvP rows and the ally block.
    /// </summary>
    private void SetupPvp(CombatSide enemy)
    {
        if (combat.IsPvp)
        {
            userSide.Setup(combat, processedCombatData, processedCombatData.userSide,
                troopItemPool, pvpDragonItemPool, true, false);
            enemySide.Setup(combat, processedCombatData, enemy, troopItemPool, pvpDragonItemPool, ShowEnemyStats, false);

            // Each shared row takes the taller of the two sides' layouts, so the user and enemy
            // columns stay aligned.
            totalTroopKilledRow.minHeight = Mathf.Max(userSide.totalTroopKilledLayout.GetMinHeight(), enemySide.totalTroopKilledLayout.GetMinHeight());
            totalTroopInjuredRow.minHeight = Mathf.Max(userSide.totalTroopInjuredLayout.GetMinHeight(), enemySide.totalTroopInjuredLayout.GetMinHeight());
            totalTroopSurvivedRow.minHeight = Mathf.Max(userSide.totalTroopSurvivedLayout.GetMinHeight(), enemySide.totalTroopSurvivedLayout.GetMinHeight());
            totalTroopGarrisonedRow.minHeight = Mathf.Max(userSide.totalTroopGarrisonedLayout.GetMinHeight(), enemySide.totalTroopGarrisonedLayout.GetMinHeight());
            
            totalTroopKilledRow.gameObject.SetActive(true);
            totalTroopInjuredRow.gameObject.SetActive(true);
            totalTroopSurvivedRow.gameObject.SetActive(true);
            totalTroopGarrisonedRow.gameObject.SetActive(true);
            
            // Rally combats recompute the solo row heights.
            if (combat.IsRallyCombat)
            {
                soloTroopKilledRow.minHeight = Mathf.Max(userSide.soloTroopKilledLayout.GetMinHeight(), enemySide.soloTroopKilledLayout.GetMinHeight());
                soloTroopInjuredRow.minHeight = Mathf.Max(userSide.soloTroopInjuredLayout.GetMinHeight(), enemySide.soloTroopInjuredLayout.GetMinHeight());
                soloTroopSurvivedRow.minHeight = Mathf.Max(userSide.soloTroopSurvivedLayout.GetMinHeight(), enemySide.soloTroopSurvivedLayout.GetMinHeight());
                soloTroopGarrisonedRow.minHeight = Mathf.Max(userSide.soloTroopGarrisonedLayout.GetMinHeight(), enemySide.soloTroopGarrisonedLayout.GetMinHeight());
                
                soloTroopKilledRow.gameObject.SetActive(true);
                soloTroopInjuredRow.gameObject.SetActive(true);
                soloTroopSurvivedRow.gameObject.SetActive(true);
                soloTroopGarrisonedRow.gameObject.SetActive(true);
            }
            else if (combat.defenderReinforceSize > 0)
            {
                soloTroopKilledRow.gameObject.SetActive(true);
                soloTroopInjuredRow.gameObject.SetActive(true);
                soloTroopSurvivedRow.gameObject.SetActive(true);
                soloTroopGarrisonedRow.gameObject.SetActive(true);
            }
            else
            {
                soloTroopKilledRow.gameObject.SetActive(false);
                soloTroopInjuredRow.gameObject.SetActive(false);
                soloTroopSurvivedRow.gameObject.SetActive(false);
                soloTroopGarrisonedRow.gameObject.SetActive(false);
            }
            
            // Sized for the side with more heroes, e.g. 3 versus 1 heroes with 120 per item and 30
            // padding gives 3 * 120 + 30 = 390.
            pvpHeroRow.minHeight = Mathf.Max(processedCombatData.attacker.all.heroes.Count, processedCombatData.defender.all.heroes.Count) * PvpHeroRowHeight + PvpHeroRowPaddingY;
            pvpHeroRow.gameObject.SetActive(true);

            pvpAllyContainer.SetActive(true);
        }
        else
        {
            totalTroopKilledRow.gameObject.SetActive(false);
            totalTroopInjuredRow.gameObject.SetActive(false);
            totalTroopSurvivedRow.gameObject.SetActive(false);
            totalTroopGarrisonedRow.gameObject.SetActive(false);
            soloTroopKilledRow.gameObject.SetActive(false);
            soloTroopInjuredRow.gameObject.SetActive(false);
            soloTroopSurvivedRow.gameObject.SetActive(false);
            soloTroopGarrisonedRow.gameObject.SetActive(false);
            
            pvpHeroRow.gameObject.SetActive(false);
            
            pvpAllyContainer.SetActive(false);
        }
    }

    /// <summary>
    /// For world or land PvE the sides are set up with null pools, and the troop, hero and ally
    /// sections are filled from the user's "all" collection; otherwise those sections are hidden.
    /// </summary>
    private void SetupPve(CombatSide enemy)
    {
        if (combat.IsWorldPve || combat.IsLandPve)
        {
            userSide.Setup(combat, processedCombatData, processedCombatData.userSide, null, null, true, true);
            enemySide.Setup(combat, processedCombatData, enemy, null, null, true, true);
            
            SetupPveTroops(UserCollection.all);
            SetupPveHeroes(UserCollection.all);
            SetupPveAllyStats(UserCollection.all);
        }
        else
        {
            pveTroopRow.gameObject.SetActive(false);
            pveHeroRow.gameObject.SetActive(false);
            pveAllyLayout.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Passes the surviving troops together with the starting total, and sizes the row to the
    /// layout's resulting height.
    /// </summary>
    private void SetupPveTroops(CombatParticipantCollection collection)
    {
        pveTroopLayout.Setup(collection.troopSurvivedList, troopItemPool, true, false, collection.troopTotalCount);
        pveTroopRow.minHeight = pveTroopLayout.GetMinHeight();
        pveTroopRow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Adds one pooled item for each hero, then sizes the row. Example: 2 heroes, 120 per item, 30
    /// padding and 10 vertical layout padding give 240 + 30 + 10 = 280. With no heroes the (count -
    /// 1) term takes one layout padding away: 30 - 10 = 20.
    /// </summary>
    private void SetupPveHeroes(CombatParticipantCollection collection)
    {
        foreach (CombatHero hero in collection.heroes)
        {
            BattleReportDialogDragonItemController dragonItem = pveDragonItemPool.GetObject().GetComponent<BattleReportDialogDragonItemController>();
            dragonItem.Setup(hero, true);
            dragonItem.transform.SetParent(pveHeroLayout.transform);
            pveDragonItems.Add(dragonItem);
        }

        pveHeroStatLayout.SetBiome(spot.BiomeName);
        pveHeroStatLayout.SetBonus(collection.heroAttackMultiplier);

        pveHeroRow.minHeight = collection.heroes.Count * PveHeroRowHeight + PveHeroRowPaddingY + pveHeroLayout.padding.vertical * (collection.heroes.Count - 1);
        pveHeroRow.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows how many allies there are, and their attack multiplier for the spot's biome.
    /// </summary>
    private void SetupPveAllyStats(CombatParticipantCollection collection)
    {
        pveAllyLayout.SetCount(collection.allyCount);
        pveAllyLayout.SetBiomeMultiplier(spot.BiomeName, collection.allyAttackMultiplier);

        pveAllyLayout.gameObject.SetActive(true);
    }
    
    /// <summary>
    /// One row for each attacker and each defender participant, plus two header rows. Example: 2
    /// user and 3 enemy participants give 7 rows.
    /// </summary>
    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        return processedCombatData.attacker.participants.Count + processedCombatData.defender.participants.Count + 2;
    }

    /// <summary>
    /// Row 0 is the user's header, and the row just after the user's participants is the enemy
    /// header. With 2 user participants, rows 0 and 3 are headers, rows 1 to 2 are the user's and
    /// rows 4 to 6 are the enemy's.
    /// </summary>
    private TableViewCell GetPrefabForRow(TableView tableView, int row)
    {
        CombatSideCollection collection;
        if (IsAttacker)
        {
            collection = processedCombatData.attacker;
        }
        else
        {
            collection = processedCombatData.defender;
        }
        
        if (row == 0 || row == collection.participants.Count + 1)
        {
            return participantHeaderPrefab;
        }

        return participantItemPrefab;
    }
    
    /// <summary>
    /// Height comes from the prefab's rect, so every header row has the same height and every
    /// participant row has the same height.
    /// </summary>
    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        TableViewCell prefab = GetPrefabForRow(tableView, row);
        return (prefab.transform as RectTransform).rect.height;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        TableViewCell prefab = GetPrefabForRow(tableView, row);
        
        // A cell of the same prefab type is reused when the table has one; otherwise a new one is
        // made and named after the prefab.
        TableViewCell cell = tableView.GetReusableCell(prefab.reuseIdentifier);
        if( cell == null )
        {
            cell = Instantiate<TableViewCell>(prefab);
            cell.name = prefab.name;
        }
        
        if (prefab == participantHeaderPrefab)
        {
            // Only row 0 belongs to the user; the other header shows the enemy side's total
            // attack.
            bool isMe = row == 0;
            long totalAttack = isMe ? UserCollection.all.attackTotal : EnemyCollection.all.attackTotal;
            
            ((BattleReportParticipantHeaderController) cell).Setup(totalAttack, isMe, ShowEnemyStats);
        }
        else
        {
            CombatParticipant participant;
            
            // Participant rows map to list indexes by skipping the headers. With 2 user
            // participants, row 2 gives user index 1 and row 5 gives enemy index 5 - 2 - 2 = 1.
            if (row <= UserCollection.participants.Count)
            {
                int userIndex = row - 1;
                participant = UserCollection.participants[userIndex];
            }
            else
            {
                int userIndex = row - 2 - UserCollection.participants.Count;
                participant = EnemyCollection.participants[userIndex];
            }
            
            ((BattleReportParticipantItemController) cell).Setup(participant, ShowEnemyStats);
        }
        
        return cell;
    }
}
