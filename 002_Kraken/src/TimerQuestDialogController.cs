/*
 * Dialog with two tabs of timed quests, city and clan. Each tab shows a refresh countdown and one
 * view per quest, or a placeholder when there are none. currentView holds the selected tab; Setup
 * can set it from an integer argument. OnShow forces a rebuild of that tab, starts observing the
 * duration quest store, and requests quests if none were fetched yet. Store updates rebuild the
 * current tab, while a tab switch rebuilds only when the tab changes. The clan tab shows the
 * no-clan view when the player has no group and no ongoing clan timer quests.
 */
using UnityEngine;
using UnityEngine.UI;

public class TimerQuestDialogController : KrakenDialogController
{
    /// <summary>
    /// Setup casts integers to this enum: 0 is None, 1 is city, 2 is clan.
    /// </summary>
    public enum ViewState
    {
        None,
        CityTimerQuests,
        ClanTimerQuests
    }

    [HeaderAttribute("Tabs")]
    public Toggle cityTimerQuestToggle;
    public Toggle clanTimerQuestToggle;
    public TableViewTabController cityTimerQuestTab;
    public TableViewTabController clanTimerQuestTab;

    [HeaderAttribute("Views")]
    public GameObject cityView;
    public GameObject clanView;
    public GameObject noClanView;

    [HeaderAttribute("Content mounts")]
    public Transform cityRefreshTimerMount;
    public Transform cityQuestMount;
    public Transform clanRefreshTimerMount;
    public Transform clanQuestMount;

    [HeaderAttribute("Prefabs")]
    public TimerQuestRefreshTimerController refreshTimerPrefab;
    public TimerQuestViewController timerQuestViewPrefab;
    public GameObject noQuestsViewPrefab;

    [HeaderAttribute("Rarity style asset")]
    public TimerQuestRarityAsset rarityAsset;

    private ViewState currentView = ViewState.None;

    /// <summary>
    /// All three views stay hidden until a tab is built; city is the default tab.
    /// </summary>
    protected override void Awake()
    {
        base.Awake();
        cityView.SetActive(false);
        clanView.SetActive(false);
        noClanView.SetActive(false);

        currentView = ViewState.CityTimerQuests;
    }

    public void ShowCityTimerQuests()
    {
        UpdateState(ViewState.CityTimerQuests);
    }

    public void ShowClanTimerQuests()
    {
        UpdateState(ViewState.ClanTimerQuests);
    }

    /// <summary>
    /// If the group step is not unfolded yet, the modal for that step is shown instead of the clan
    /// join dialog.
    /// </summary>
    public void OnJoinClanClicked()
    {
        if( !UnfoldingService.IsUnfolded(UnfoldingStep.GROUP) ) {
            UnfoldingService.ShowMissingUnfoldingModal(UnfoldingStep.GROUP);
            return;
        }
        KrakenScreenController.Instance.ShowDialog<ClanJoinDialogController>();
    }

    /// <summary>
    /// The first argument is unboxed as an int before it becomes a ViewState. Only the clan tab
    /// sets the toggles; the city tab relies on their existing state.
    /// </summary>
    public override void Setup(params object[] args)
    {
        if (args.Length >= 1) {
            currentView = (ViewState)((int)args[0]);
        }

        if (currentView == ViewState.ClanTimerQuests) {
            cityTimerQuestToggle.isOn = false;
            clanTimerQuestToggle.isOn = true;
        }
    }

    public override void OnShow()
    {
        base.OnShow();
        // Forcing is needed because currentView already equals the tab being shown, which would
        // otherwise skip the rebuild.
        UpdateState(currentView, true);
        StartObserving();

        // Special case: if we haven't fetched quest data from the server this session, do that now
        if( Singleton<DurationQuestStore>.Instance.QuestInfo.lastUpdated == null ) {
            ActivityIndicatorController.StartActivityIndicator(this.gameObject, true);
            DurationQuestManager.GetQuests(KrakenUtility.GetDefaultSuccessCallback(this.gameObject), KrakenUtility.GetDefaultFailureCallback(this.gameObject), true);
        }
    }

    public override void OnHide()
    {
        base.OnHide();
        StopObserving();
    }

    public override void OnPop()
    {
        base.OnPop();
    }

    private void UpdateState(ViewState newView)
    {
        UpdateState(newView, false);
    }

    private void UpdateViewsActiveState(ViewState viewState)
    {
        if (viewState == ViewState.CityTimerQuests) {
            cityView.SetActive(true);
            clanView.SetActive(false);
            noClanView.SetActive(false);
        }
        else {
            // Show the clan view if the player is in a clan OR if they have any clan timer quests ongoing
            var isInGroup = Singleton<GroupStore>.Instance.isInGroup;
            var hasGroupOngoingTimerQuests = Singleton<QuestStore>.Instance.clanTimerQuestOngoing > 0;

            var tmpForSingleStep = isInGroup || hasGroupOngoingTimerQuests;

            cityView.SetActive(false);
            clanView.SetActive(tmpForSingleStep);
            noClanView.SetActive(!tmpForSingleStep);
        }
    }

    private void UpdateState(ViewState newView, bool forceUpdate)
    {
        // Selecting the tab that is already shown does nothing unless forced.
        if (newView == currentView && !forceUpdate) {
            return;
        }

        currentView = newView;

        if (currentView == ViewState.CityTimerQuests) {
            RefreshCityQuests();
        }
        else if (currentView == ViewState.ClanTimerQuests) {
            RefreshClanQuests();
        }

        RefreshTabs();
    }


    private void RefreshTabs()
    {
        cityTimerQuestTab.RefreshTab();
        clanTimerQuestTab.RefreshTab();
    }
    protected override void OnDestroy()
    {
        StopObserving();
        base.OnDestroy();
    }

    private void StartObserving()
    {
        Singleton<DurationQuestStore>.Instance.observableQuestInfo.Observe(OnDurationQuestInfoUpdated);    
    }

    private void StopObserving()
    {
        Singleton<DurationQuestStore>.Instance.observableQuestInfo.RemoveObservation(OnDurationQuestInfoUpdated);    
    }

    /// <summary>
    /// Any view other than city, including None, rebuilds the clan tab.
    /// </summary>
    private void OnDurationQuestInfoUpdated()
    {
        if (currentView == ViewState.CityTimerQuests) {
            RefreshCityQuests();
        }
        else {
            RefreshClanQuests();
        }
    }

    private void RefreshCityQuests()
    {
        // Children are destroyed from the last index down. Destroy is deferred, so the new views
        // sit beside the old ones until the frame ends.
        var childCount = cityRefreshTimerMount.childCount;
        for (var i = childCount - 1; i >= 0; i--) {
            var child = cityRefreshTimerMount.GetChild(i);
            Destroy(child.gameObject);
        }

        childCount = cityQuestMount.childCount;
        for (var i = childCount - 1; i >= 0; i--) {
            var child = cityQuestMount.GetChild(i);
            Destroy(child.gameObject);
        }

        // create timer to track active
        CreateRefreshTimer(ViewState.CityTimerQuests, cityRefreshTimerMount);

        var quests = Singleton<DurationQuestStore>.Instance.QuestInfo.cityQuests;

        // A null quest list counts as empty and gets the placeholder view.
        var count = quests?.Count ?? 0;
        if (count > 0) {

            for (var i = 0; i < count; i ++ ) {
                CreateTimerQuestView(ViewState.CityTimerQuests, quests[i], cityQuestMount);
            }

        }
        else {
            CreateNoQuestsView(cityQuestMount);
        }


        // View visibility is updated after the content is rebuilt, so the clan tab re-checks group
        // membership on every refresh.
        UpdateViewsActiveState(ViewState.CityTimerQuests);
    }

    private void RefreshClanQuests()
    {
        var childCount = clanRefreshTimerMount.childCount;
        for (var i = childCount - 1; i >= 0; i--) {
            var child = clanRefreshTimerMount.GetChild(i);
            Destroy(child.gameObject);
        }

        childCount = clanQuestMount.childCount;
        for (var i = childCount - 1; i >= 0; i--) {
            var child = clanQuestMount.GetChild(i);
            Destroy(child.gameObject);
        }

        // create timer to track active 

        // nb: we show the timer inside this method or it will be torn down
        // in the "no clan" view
        CreateRefreshTimer(ViewState.ClanTimerQuests, clanRefreshTimerMount);

        var quests = Singleton<DurationQuestStore>.Instance.QuestInfo.clanQuests;

        var count = quests?.Count ?? 0;
        if (count > 0) {

            for (var i = 0; i < count; i++) {
                CreateTimerQuestView(ViewState.ClanTimerQuests, quests[i], clanQuestMount);
            }

        }
        else {
            CreateNoQuestsView(clanQuestMount);
        }


        UpdateViewsActiveState(ViewState.ClanTimerQuests);
    }

    private void CreateRefreshTimer(ViewState viewState, Transform parent)
    {
        var newView = Object.Instantiate(refreshTimerPrefab);
        // Parented with worldPositionStays false to keep the prefab's layout; tracking starts only
        // after that.
        newView.transform.SetParent(parent, false);
        newView.StartTimerTracking(viewState);
    }

    private void CreateTimerQuestView(ViewState viewState, DurationQuest quest, Transform parent)
    {
        var newView = Object.Instantiate(timerQuestViewPrefab);
        newView.transform.SetParent(parent, false);
        // Each quest view is given this dialog, the tab and its quest.
        newView.SetupWithQuest(this, viewState, quest);
    }

    private void CreateNoQuestsView(Transform parent)
    {
        var newView = Object.Instantiate(noQuestsViewPrefab);
        newView.transform.SetParent(parent, false);
    }
}
