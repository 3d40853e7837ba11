/*
 * Shows a reinforcement report built from a notice and an optional combat, with an overview tab
 * (description, banner and both combat sides) and a participants tab backed by a TableView. Setup
 * stores the notice and combat in inherited fields and makes this dialog the table's data source.
 * The table then calls the row count, height and cell methods, which lay rows out as a user
 * header, the user participants, an enemy header and the enemy participants. Pushing marks the
 * combat viewed and opens the overview tab; popping records the notice as last closed and clears
 * assets and both side views.
 */
using System;
using System.Linq;
using JALMELIO.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;

/// <summary>
/// Serves as the participants table's data source; notice, combat, IsAttacker, UserCollection,
/// EnemyCollection and ShowEnemyStats are inherited from CombatReportDialogController.
/// </summary>
public class ReinforcementReportDialogController : CombatReportDialogController, ITableViewDataSource
{
    // ========================
    //  Public Inspector Data
    // ========================

    [Header("General")]
    public GameObject initiatorsContainer;
    public GameObject participantsContainer;
    public GameObject powerContainer;
    public ToggleGroup tabs;
    public Toggle overviewTab;
    public GameObject overviewArrow;
    public Toggle participantTab;
    public GameObject participantArrow;

    [Header("Overview - General")]
    public ScrollRect overviewScrollRect;
    public BattleReportDialogCombatSide userSide;
    public BattleReportDialogCombatSide enemySide;

    [Header("Overview - Banner")]
    public Image bannerBackground;
    public Sprite bannerVictorySprite;
    public Sprite bannerDefeatSprite;
    public Text bannerText;

    [Header("Overview - Description")]
    public GameObject descContainer;
    public TMP_Text descText;

    [Header("Participants")]
    public TableView participantTableView;
    public BattleReportParticipantHeaderController participantHeaderPrefab;
    public BattleReportParticipantItemController participantItemPrefab;

    // ===========
    //  Accessors
    // ===========

    private ColorAssetContainer colorAsset
    {
        get { return AssetContainerController.Instance.colorAsset; }
    }

    // ==========================
    //  Public Member Functions
    // ==========================

    public override void Setup(params object[] args)
    {
        // Accepts [notice] or [notice, combat]; without a combat the table gets no data source and
        // SetupBanner hides the initiators.
        if (args.Length < 1 || args.Length > 2)
        {
            Logging.LogError("{0}: 1 or 2 parameters expected [(Notice) notice, (Combat) combat], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }

        notice = args[0] as Notice;

        // Setup the combat if possible 
        if (args.Length == 2)
        {
            combat = args[1] as Combat;
            processedCombatData = combat.processedData;
            // From here on the table asks this dialog for rows, which reads the combat stored just
            // above.
            participantTableView.dataSource = this;
        }

        // Setup the actual dialog
        SetupOverview();
    }

    /// <summary>
    /// Awake is called when the script instance is being loaded.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();

        // The table's data source is assigned here when a combat exists at Awake, and in Setup
        // once a combat is supplied; without it the table never asks this dialog for rows.
        if (combat != null)
        {
            participantTableView.dataSource = this;
        }
    }

    public override void OnPush()
    {
        base.OnPush();

        // Mark combat as viewed if necessary
        if (combat != null && !combat.viewed)
        {
            // No success callback is given; the local viewed flag is set immediately, so a later
            // push does not send the request again.
            CombatManager.ViewCombatResult(combat.combatInstanceId, null, KrakenUtility.GetDefaultFailureCallback());
            combat.viewed = true;
        }

        // Setting isOn and then calling OnTabClicked(true) directly shows the overview on every
        // push, even when the toggle was already on and raised no change event.
        overviewTab.isOn = true;
        OnTabClicked(true);
    }

    public override void OnPop()
    {
        if (notice != null)
        {
            // Records this notice as last closed, then drops it so a second pop does not record it
            // again.
            Singleton<NoticeStore>.Instance.SetLastClosedId(notice.id);
            notice = null;
        }

        assetStore.ClearQueriedAssets(this);

        // Clean the combat log
        userSide.Clean();
        enemySide.Clean();

        base.OnPop();
    }

    /// <summary>
    /// Calls with false are ignored; on a true call, overviewTab.isOn decides which panel and arrow
    /// pair is shown.
    /// </summary>
    public void OnTabClicked(bool active)
    {
        if (active)
        {
            if (overviewTab.isOn)
            {
                overviewScrollRect.gameObject.SetActive(true);
                overviewArrow.SetActive(true);
                participantTableView.gameObject.SetActive(false);
                participantArrow.SetActive(false);
            }
            else
            {
                overviewScrollRect.gameObject.SetActive(false);
                overviewArrow.SetActive(false);
                participantTableView.gameObject.SetActive(true);
                participantArrow.SetActive(true);
                // The table rebuilds its rows from the current combat each time the participants
                // tab opens.
                participantTableView.ReloadData();
            }
        }
    }

    public void OnUserInitiatorClick()
    {
        // The user is the attacker when IsAttacker is true, so the user and enemy buttons always
        // map to opposite combat sides.
        ShowInitiator(IsAttacker ? CombatSide.ATTACKER : CombatSide.DEFENDER);
    }

    public void OnEnemyInitiatorClick()
    {
        ShowInitiator(IsAttacker ? CombatSide.DEFENDER : CombatSide.ATTACKER);
    }

    private void ShowInitiator(CombatSide side)
    {
        // Only user cities have a profile to open; other initiator site types do nothing.
        if (side == CombatSide.ATTACKER && combat.attackerType == SiteType.USER_CITY)
        {
            ProfileService.ProfileLink(combat.attackerId);
        }
        else if (side == CombatSide.DEFENDER && combat.defenderType == SiteType.USER_CITY)
        {
            ProfileService.ProfileLink(combat.defenderId);
        }
    }

    // ===========================
    //  Non-Public Member Functions
    // ===========================

    private void SetupOverview()
    {
        SetupDesc();
        SetupBanner();
    }

    private void SetupDesc()
    {
        if (notice == null || string.IsNullOrEmpty(notice.message))
        {
            descContainer.SetActive(false);
        }
        else
        {
            descText.text = KrakenUtility.FormatColor(notice.message);
            // The container stays hidden if formatting leaves the text empty.
            descContainer.SetActive(!string.IsNullOrEmpty(descText.text));
        }
    }

    private void SetupBanner()
    {
        // This method sets the victory sprite and the "Return" label unconditionally, whether or
        // not a combat is present.
        bannerBackground.sprite = bannerVictorySprite;
        bannerText.text = "Return";

        if (combat != null)
        {
            userSide.Setup(combat, combat.processedData, combat.processedData.userSide, null, null, combat.IsPvp, true);
            // The enemy panel shows whichever side the user is not.
            enemySide.Setup(combat, combat.processedData, IsAttacker ? CombatSide.DEFENDER : CombatSide.ATTACKER, null, null, combat.IsPvp, true);

            initiatorsContainer.gameObject.SetActive(true);
        }
        else
        {
            initiatorsContainer.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// For example, 3 attacker and 2 defender participants give 7 rows.
    /// </summary>
    public int GetNumberOfRowsForTableView(TableView tableView)
    {
        if (combat == null)
        {
            return 0;
        }
        else
        {
            // You will need to have one header for the user's participant, and one header for the enemy participants
            // The extra +2 is cover the initial headers
            return combat.processedData.attacker.participants.Count + combat.processedData.defender.participants.Count + 2;
        }
    }

    /// <summary>
    /// With 3 user participants, rows 0 and 4 are headers, rows 1 to 3 are user participants and
    /// rows 5 onward are enemy participants.
    /// </summary>
    private TableViewCell GetPrefabForRow(TableView tableView, int row)
    {
        // Row 0 and the row right after the last user participant are headers; every other row
        // is a participant.
        if (row == 0 || row == UserCollection.participants.Count + 1)
        {
            return participantHeaderPrefab;
        }
        else
        {
            return participantItemPrefab;
        }
    }

    public float GetHeightForRowInTableView(TableView tableView, int row)
    {
        TableViewCell prefab = GetPrefabForRow(tableView, row);
        // Row heights come from the prefab's RectTransform, so each row kind always takes its
        // prefab's fixed height.
        return (prefab.transform as RectTransform).rect.height;
    }

    public TableViewCell GetCellForRowInTableView(TableView tableView, int row)
    {
        TableViewCell prefab = GetPrefabForRow(tableView, row);
        // Reuse is keyed by the prefab's reuseIdentifier, so header cells and participant cells
        // are recycled separately.
        TableViewCell cell = tableView.GetReusableCell(prefab.reuseIdentifier) as TableViewCell;

        // Allocate new Cell if none is available for reuse
        if (cell == null)
        {
            cell = Instantiate<TableViewCell>(prefab);
            // Giving the new cell the prefab's name drops the "(Clone)" suffix Unity adds on
            // instantiation.
            cell.name = prefab.name;
        }

        // Otherwise update reused cells with new data
        if (prefab == participantHeaderPrefab)
        {
            // Row 0 is the user header; the only other header row belongs to the enemy side.
            bool isUser = row == 0;
            long attackTotal = isUser ? UserCollection.all.attackTotal : EnemyCollection.all.attackTotal;
            ((BattleReportParticipantHeaderController)cell).Setup(attackTotal, isUser, ShowEnemyStats);
        }
        else
        {
            CombatParticipant participant;
            if (row <= UserCollection.participants.Count)
            {
                // Row 1 is the first user participant, at index 0.
                int index = row - 1;
                participant = UserCollection.participants[index];
            }
            else
            {
                // Skips both header rows and all user participants: with 3 user participants, row
                // 5 maps to enemy index 0.
                int index = row - 2 - UserCollection.participants.Count;
                participant = EnemyCollection.participants[index];
            }
            ((BattleReportParticipantItemController)cell).Setup(participant, ShowEnemyStats);
        }

        return cell;
    }
}
