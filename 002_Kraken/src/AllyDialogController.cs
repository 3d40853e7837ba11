/*
 * Runs an ally dialog with three tabs (notices, own allies, search). Each tab has a table view,
 * and this class is the data source for all three. Setup picks the starting tab, OnShow subscribes
 * to store observations and turns that tab on, and OnHide removes the same observations. OnPush
 * resets per-visit state and calls UpdateTabs, which loads data for whichever tab is on. Server
 * responses fill the notices, ownAllies and searchedAllies lists that the ITableViewDataSource
 * methods read. The notice and own tables use row 0 as a stats header, so list index is row - 1.
 * Search rows map straight to searchedAllies, with an optional trailing load-more row.
 */
using System;
using System.Collections.Generic;
using JALMELIO;
using JALMELIO.Extension;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;

using TMPro;
using Tacticsoft;

public class AllyDialogController : KrakenDialogController, ITableViewDataSource, ILoadMoreItemDelegate {

    public enum TabIndex {
        NoticeTab,
        OwnTab,
        SearchTab
    }

    public enum SearchMode {
        CostRange,
        Username
    }

    /// <summary>
    /// Page size for cost searches; the offset of the next page is the number of allies already in
    /// searchedAllies.
    /// </summary>
    private static int SEARCH_LIMIT = 25;

    [Header("Notice Tab")]
    public TableViewTabController noticeTab;
    public GameObject emptyNoticeView;
    public AllyDialogStatsItemController noticeHeaderPrefab;
    public AllyDialogNoticeItemController noticePrefab;
    public AllyDialogProfitController noticeFooter;

    [Header("Own Tab")]
    public TableViewTabController ownTab;
    public GameObject emptyOwnView;
    public AllyDialogStatsItemController ownHeaderPrefab;
    public AllyDialogAllyItemController allyPrefab;

    [Header("Search Tab")]
    public TableViewTabController searchTab;
    public GameObject emptySearchView;
    public TMP_Text ownedCount;
    public GameObject costRangeContainer;
    public GameObject usernameContainer;
    public TMP_InputField minCostInput;
    public TMP_InputField maxCostInput;
    public MiniActivityIndicatorController searchIndicator;
    public LoadMoreItemController loadMorePrefab;

    [HideInInspector]
    public bool allyStatusLoaded;

    private readonly List<Notice> notices = new List<Notice>();
    private readonly List<Ally> ownAllies = new List<Ally>();
    private readonly List<Ally> searchedAllies = new List<Ally>();
    /// <summary>
    /// Consumed once in OnShow and then set to null, so later shows of the same dialog keep
    /// whatever tab is current.
    /// </summary>
    private TableViewTabController startingTab;
    private SearchMode searchMode;
    /// <summary>
    /// Adds one extra row after the search results; set true when a cost page returned at least one
    /// ally, and false after a username search.
    /// </summary>
    private bool showLoadMore;
    /// <summary>
    /// Passed to the load-more cell on setup, so a cell created or reused during a pending request
    /// still shows its loading state.
    /// </summary>
    private bool isLoadingMore;
    /// <summary>
    /// Parameters of the latest SearchByCost call; each response compares its own parameters to
    /// these and is dropped if they differ.
    /// </summary>
    private long lastMinCost;
    private long lastMaxCost;

    /// <summary>
    /// Example: no args and zero ally notices gives SearchTab, while args[0] = 1 gives OwnTab
    /// whatever the notice count is. The search mode is reset to CostRange on every setup.
    /// </summary>
    public override void Setup(params object[] args) {
        TabIndex tab = TabIndex.NoticeTab;
        // If the user doesn't have any notices, take them to the search tab instead
        if (Singleton<NoticeStore>.Instance.GetAllyNoticeCount() == 0) {
            tab = TabIndex.SearchTab;
        }
        if (args.Length >= 1) {
            tab = (TabIndex) (int) args[0];
        }

        switch (tab) {
            case TabIndex.NoticeTab:
                startingTab = noticeTab;
                break;
            case TabIndex.OwnTab:
                startingTab = ownTab;
                break;
            case TabIndex.SearchTab:
                startingTab = searchTab;
                break;
            // Reached when args[0] holds an int outside the enum's values.
            default:
                startingTab = noticeTab;
                break;
        }
        searchMode = SearchMode.CostRange;
    }

    /// <summary>
    /// The data source must be set on all three tables before any RefreshTableView call asks them
    /// for rows.
    /// </summary>
    protected override void Awake() {
        base.Awake();
        noticeTab.tableView.dataSource = this;
        ownTab.tableView.dataSource = this;
        searchTab.tableView.dataSource = this;
    }

    public override void OnHide() {
        base.OnHide();
        ActivityIndicatorController.StopActivityIndicator(gameObject);
        // Remove observations in OnHide rather than OnPop
        // Callbacks can still occur after the dialog is pushed, but before it is pop, which leads to incorrect behavior
        Singleton<NoticeStore>.Instance.notices.RemoveObservation(OnNoticesUpdate);
        AllyStore.Instance.allyStatsInfo.RemoveObservation(OnAllyStatsInfoUpdate);
        AllyStore.Instance.ally.RemoveObservation(OnAllyStatusUpdate);
        AllyStore.Instance.unlootableResources.RemoveObservationOnKey(ResourceType.GOLD, OnAllyStatusUpdate);
        Singleton<AttributeStore>.Instance.attributes.RemoveObservationOnKey(AttributeKey.ALLY_SLOTS_ADDITION, OnAllyStatsInfoUpdate);
    }

    /// <summary>
    /// These five observations pair one-to-one with the removals in OnHide, so adding one here
    /// needs a matching removal there. UpdateVisitedAllies then applies ally changes that AllyStore
    /// collected while the dialog was hidden.
    /// </summary>
    public override void OnShow() {
        base.OnShow();
        Singleton<NoticeStore>.Instance.notices.Observe(OnNoticesUpdate);
        AllyStore.Instance.allyStatsInfo.Observe(OnAllyStatsInfoUpdate);
        AllyStore.Instance.ally.Observe(OnAllyStatusUpdate);
        AllyStore.Instance.unlootableResources.ObserveKey(ResourceType.GOLD, OnAllyStatusUpdate);
        Singleton<AttributeStore>.Instance.attributes.ObserveKey(AttributeKey.ALLY_SLOTS_ADDITION, OnAllyStatsInfoUpdate);
        if (startingTab != null) {
            startingTab.isOn = true;
            startingTab.RefreshTableView();
            startingTab = null;
        }
        UpdateVisitedAllies();
    }

    /// <summary>
    /// keepUpdatedAllies stays set while the dialog is on the stack and is cleared in OnPop. Only
    /// the notice and own tables are scrolled to the top, so search results keep their position.
    /// allyStatusLoaded is reset so the notice header shows blanks until the status request
    /// returns.
    /// </summary>
    public override void OnPush() {
        base.OnPush();
        AllyStore.Instance.keepUpdatedAllies = true;
        noticeTab.tableView.scrollY = 0.0f;
        ownTab.tableView.scrollY = 0.0f;
        UpdateSearchMode();
        allyStatusLoaded = false;
        OnTabClicked(true);
    }

    public override void OnPop() {
        AllyStore.Instance.keepUpdatedAllies = false;
        base.OnPop();
    }

    /// <summary>
    /// Tab toggles report both turning on and turning off; reloading only on the active call keeps
    /// a switch from loading data twice. Passing true makes the search tab refill max cost from
    /// displayed gold.
    /// </summary>
    public void OnTabClicked(bool active) {
        if (active) {
            UpdateTabs(true);
        }
    }

    public void OnCollectClicked() {
        noticeFooter.OnCollectClicked();
    }

    /// <summary>
    /// Only swaps which input container is visible; the current results stay until a new search
    /// runs.
    /// </summary>
    public void OnSearchToggleClicked() {
        searchMode = searchMode == SearchMode.CostRange ? SearchMode.Username : SearchMode.CostRange;
        UpdateSearchMode();
    }

    /// <summary>
    /// Both fields are parsed and rewritten with group separators before validation. Example: min
    /// "500" and max "200" shows the min/max alert, while min "" and max "1000" searches from 0 to
    /// 1000.
    /// </summary>
    public void OnCostRangeEndEdit(bool forceMinUpdate = true) {
        long minCost = ParseCost(minCostInput.text);
        long maxCost = ParseCost(maxCostInput.text);
        minCostInput.text = KrakenUtility.FormatDecimal(minCost, false);
        maxCostInput.text = KrakenUtility.FormatDecimal(maxCost, false);

        // Because this clause comes first, a search for min = 0, max = 0 will show a dialog instead of performing a search
        // This is okay because it is not intended for users to search for allies with both min cost and max cost at 0
        if (maxCost < 1) {
            KrakenScreenController.Instance.ShowAlertModal("Ooops", "There's no allies that cost nothing!");
        } else if (minCost > maxCost) {
            KrakenScreenController.Instance.ShowAlertModal("Ooops", "Min value should be less than max value");
        } else {
            SearchByCost(minCost, maxCost);
        }
    }

    /// <summary>
    /// Username results replace the whole list in one response with no paging, so the load-more row
    /// is turned off and the table is scrolled to the top.
    /// </summary>
    public void OnUsernameInputEndEdit(string username) {
        AllyManager.SearchAlliesByUsername(username, (AllyListPacket response) => {
            searchedAllies.Clear();
            searchedAllies.AddRange(response.allies);
            showLoadMore = false;
            searchTab.RefreshTableView();
            searchTab.tableView.scrollY = 0f;
            emptySearchView.SetActive(searchedAllies.Count == 0);
        }, KrakenUtility.GetDefaultFailureCallback(gameObject));
    }

    /// <summary>
    /// Called by an ally cell with its own row. In the own tab row 0 is the header, so the list
    /// index is row - 1; search rows index the list directly. The list entry is replaced and the
    /// same cell is set up again with the new ally.
    /// </summary>
    public void OnAllyUpdated(int row, Ally ally) {
        TableViewCell cell;
        if (ownTab.isOn) {
            ownAllies[row - 1] = ally;
            cell = ownTab.tableView.GetCellAtRow(row);
            (cell as AllyDialogAllyItemController).Setup(this, row, ally);
        } else if (searchTab.isOn) {
            searchedAllies[row] = ally;
            cell = searchTab.tableView.GetCellAtRow(row);
            (cell as AllyDialogAllyItemController).Setup(this, row, ally);
        }
    }

    /// <summary>
    /// All three tab controls are refreshed, then only the active tab loads data. The notice tab
    /// requests status at most once per push, guarded by allyStatusLoaded. The own tab fetches the
    /// full ally list behind an activity indicator, which is stopped in the callback or in OnHide.
    /// For search, updateCostRange true resets max cost to displayed gold and searches; false
    /// searches again with the current fields.
    /// </summary>
    private void UpdateTabs(bool updateCostRange) {
        noticeTab.RefreshTab();
        ownTab.RefreshTab();
        searchTab.RefreshTab();
        if (noticeTab.isOn) {
            if (!allyStatusLoaded) {
                AllyService.GetStatus(gameObject, () => { allyStatusLoaded = true; OnAllyStatusUpdate(); });
            }
            UpdateNoticeFooter();
            OnNoticesUpdate();
        } else if (ownTab.isOn) {
            ActivityIndicatorController.StartActivityIndicator(gameObject, false);
            AllyManager.GetAllies((AllyListPacket response) => {
                ownAllies.Clear();
                ownAllies.AddRange(response.allies);
                ownTab.RefreshTableView();
                emptyOwnView.SetActive(ownAllies.Count == 0);
                ActivityIndicatorController.StopActivityIndicator(gameObject);
            }, KrakenUtility.GetDefaultFailureCallback(gameObject));
        } else if (searchTab.isOn) {
            // If the list is empty, reload the table view to force the placeholder ally item view to become centered
            // If not, this update will happen on SearchByCost anyways
            if (searchedAllies.Count == 0) {
                searchTab.RefreshTableView();
            }
            OnAllyStatsInfoUpdate();
            if (updateCostRange) {
                OnResourcesUpdate();
            } else {
                OnCostRangeEndEdit(false);
            }
        }
    }

    /// <summary>
    /// Entries whose userId appears in AllyStore.updatedAllies are replaced in both lists. Only the
    /// visible tab's table is refreshed. The store is then cleared so the same updates are not
    /// applied again on the next show.
    /// </summary>
    private void UpdateVisitedAllies() {
        Dictionary<int, Ally> visited = AllyStore.Instance.updatedAllies;
        for (int i = 0; i < ownAllies.Count; i++) {
            if (visited.ContainsKey(ownAllies[i].userId)) {
                ownAllies[i] = visited[ownAllies[i].userId];
            }
        }
        for (int i = 0; i < searchedAllies.Count; i++) {
            if (visited.ContainsKey(searchedAllies[i].userId)) {
                searchedAllies[i] = visited[searchedAllies[i].userId];
            }
        }
        if (visited.Count > 0) {
            if (ownTab.isOn) {
                ownTab.RefreshTableView(false);
            } else if (searchTab.isOn) {
                searchTab.RefreshTableView(false);
            }
        }
        AllyStore.Instance.ClearUpdatedAllies();
    }

    /// <summary>
    /// The table's bottom offset is raised by the footer's height only when there is gold to
    /// collect, so the footer does not cover the last rows. When profit is 0 the offset is 0 and
    /// the footer's Setup hides its container.
    /// </summary>
    private void UpdateNoticeFooter() {
        noticeFooter.Setup(gameObject);
        long profit = AllyStore.Instance.unlootableResources.GetValueOrDefault(ResourceType.GOLD);
        float offsetMin = profit > 0L ? noticeFooter.transform.GetComponent<RectTransform>().sizeDelta.y : 0.0f;
        noticeTab.tableView.transform.GetComponent<RectTransform>().offsetMin = new Vector2(0.0f, offsetMin);
    }

    private void UpdateSearchMode() {
        if (searchMode == SearchMode.CostRange) {
            costRangeContainer.SetActive(true);
            usernameContainer.SetActive(false);
        } else {
            costRangeContainer.SetActive(false);
            usernameContainer.SetActive(true);
        }
    }

    /// <summary>
    /// Example: "1,500" becomes 1500, and an empty field becomes 0.
    /// </summary>
    private long ParseCost(string text) {
        // Commas should be removed because FormatDecimal adds commas as group separators, but they are not real numbers
        return text.Length > 0 ? long.Parse(text.Replace(",", string.Empty)) : 0;
    }

    /// <summary>
    /// Offset 0 replaces the list and any other offset appends a page. SearchAllies takes max
    /// before min. showLoadMore stays true while pages are non-empty, so paging ends only after an
    /// empty page. Example: 25 allies loaded, the load-more request at offset 25 returns 0, and the
    /// load-more row is removed. A stale response returns before StopAnimation, so only the newest
    /// response stops the indicator.
    /// </summary>
    private void SearchByCost(long minCost, long maxCost, int offset = 0) {
        lastMinCost = minCost;
        lastMaxCost = maxCost;
        searchIndicator.StartAnimation();
        AllyManager.SearchAllies(maxCost, minCost, SEARCH_LIMIT, offset, (AllyListPacket response) => {
            // If response doesn't match the most recent request's parameters, throw it out
            // This guards against cases where the user is fiddling with the cost field fast, and responses get out of order
            if (lastMinCost != minCost || lastMaxCost != maxCost) {
                return;
            }
            searchIndicator.StopAnimation();
            if (offset == 0) {
                searchedAllies.Clear();
            }
            searchedAllies.AddRange(response.allies);
            showLoadMore = response.allies.Count > 0;
            isLoadingMore = false;
            searchTab.RefreshTableView(offset == 0);
            emptySearchView.SetActive(searchedAllies.Count == 0);
        }, KrakenUtility.GetDefaultFailureCallback(gameObject));
    }

    /// <summary>
    /// Adapter that matches the observer signature of AllyStore.ally; the values are ignored.
    /// </summary>
    private void OnAllyStatusUpdate(AllyStatusPacket oldValue, AllyStatusPacket newValue) {
        OnAllyStatusUpdate();
    }

    /// <summary>
    /// Adapter for the gold key observation on unlootableResources.
    /// </summary>
    private void OnAllyStatusUpdate(long oldValue, long newValue) {
        OnAllyStatusUpdate();
    }

    /// <summary>
    /// Acts only while the notice tab is on. The header is updated only if row 0 currently has a
    /// cell.
    /// </summary>
    private void OnAllyStatusUpdate() {
        if (noticeTab.isOn) {
            UpdateNoticeFooter();
            TableViewCell noticeHeader = noticeTab.tableView.GetCellAtRow(0);
            if (noticeHeader != null) {
                (noticeHeader as AllyDialogStatsItemController).UpdateStats();
            }
        }
    }

    /// <summary>
    /// Keeps only ally notices and sorts them newest first, because n2 is compared to n1. Example:
    /// timestamps 5, 9, 7 become 9, 7, 5, and LastViewedNoticeTimestamp is set to 9.
    /// </summary>
    private void OnNoticesUpdate() {
        if (noticeTab.isOn) {
            notices.Clear();
            foreach (Notice notice in Singleton<NoticeStore>.Instance.notices.Values) {
                if (notice.isAllyNotice) {
                    notices.Add(notice);
                }
            }
            notices.Sort((Notice n1, Notice n2) => n2.timestamp.CompareTo(n1.timestamp));
            if (notices.Count > 0) {
                AllyStore.Instance.LastViewedNoticeTimestamp = notices[0].timestamp;
                emptyNoticeView.SetActive(false);
            } else {
                emptyNoticeView.SetActive(true);
            }
            noticeTab.RefreshTableView();
        }
    }

    /// <summary>
    /// In the own tab the header cell at row 0 is refreshed if it exists. In the search tab
    /// ownedCount shows count over the ALLY_SLOTS_ADDITION attribute value; stats.count 3 with
    /// slots 10 gives "3/10".
    /// </summary>
    private void OnAllyStatsInfoUpdate() {
        if (ownTab.isOn) {
            TableViewCell ownHeader = ownTab.tableView.GetCellAtRow(0);
            if (ownHeader != null) {
                (ownHeader as AllyDialogStatsItemController).UpdateStats();
            }
        } else if (searchTab.isOn) {
            AllyStatsInfo stats = AllyStore.Instance.Stats;
            int slots = (int) Singleton<AttributeStore>.Instance.GetValueForAttributeKey(AttributeKey.ALLY_SLOTS_ADDITION);
            ownedCount.text = string.Format("{0}/{1}", stats.count, slots);
        }
    }

    /// <summary>
    /// Adapter for the ALLY_SLOTS_ADDITION key observation; the old and new values are ignored.
    /// </summary>
    private void OnAllyStatsInfoUpdate(object oldAllySlots, object newAllySlots) {
        OnAllyStatsInfoUpdate();
    }

    /// <summary>
    /// The amount of displayedResources entry 1 becomes the max cost, and OnCostRangeEndEdit then
    /// formats both fields and runs the search.
    /// </summary>
    private void OnResourcesUpdate() {
        if (searchTab.isOn) {
            Resource displayGold = Singleton<ResourceStore>.Instance.displayedResources[1];
            long max = (long) displayGold.amount;
            maxCostInput.text = KrakenUtility.FormatDecimal(max, false);
            OnCostRangeEndEdit();
        }
    }

    /// <summary>
    /// The fields are checked again here without an alert, because this is called from the
    /// load-more cell rather than by editing. The next page starts at the current count; with 25
    /// allies loaded, offset is 25.
    /// </summary>
    public void OnLoadMore() {
        // Guard against cases where allies are requested while maxCost is 0
        long minCost = ParseCost(minCostInput.text);
        long maxCost = ParseCost(maxCostInput.text);
        if (maxCost < 1 || minCost > maxCost) {
            return;
        }

        // The load-more cell is the last row; GetCellAtRow can return null, in which case the
        // request still runs without the animation.
        int row = GetNumberOfRowsForTableView(searchTab.tableView) - 1;
        LoadMoreItemController view = (LoadMoreItemController) searchTab.tableView.GetCellAtRow(row);
        if (view != null) {
            isLoadingMore = true;
            view.StartAnimation();
        }
        SearchByCost(minCost, maxCost, searchedAllies.Count);
    }

    /// <summary>
    /// Example: 3 notices gives 4 rows, and 25 searched allies with showLoadMore gives 26 rows.
    /// </summary>
    public int GetNumberOfRowsForTableView(TableView tableView) {
        if (tableView == noticeTab.tableView) {
            return notices.Count + 1; // First is header
        } else if (tableView == ownTab.tableView) {
            return ownAllies.Count + 1; // First is header
        } else {
            int rows = searchedAllies.Count;
            if (showLoadMore) {
                rows++;
            }
            return rows;
        }
    }

    /// <summary>
    /// In the search table, row searchedAllies.Count is the load-more row, which exists only while
    /// showLoadMore is true.
    /// </summary>
    private TableViewCell GetPrefabForRow(TableView tableView, int row) {
        if (tableView == noticeTab.tableView) {
            return row == 0 ? noticeHeaderPrefab : noticePrefab;
        } else if (tableView == ownTab.tableView) {
            return row == 0 ? ownHeaderPrefab : allyPrefab;
        }
        if (row == searchedAllies.Count) {
            return loadMorePrefab;
        }
        return allyPrefab;
    }

    /// <summary>
    /// Each row's height comes from its prefab's rect, so headers, items and the load-more row can
    /// differ in height.
    /// </summary>
    public float GetHeightForRowInTableView(TableView tableView, int row) {
        TableViewCell prefab = GetPrefabForRow(tableView, row);
        return (prefab.transform as RectTransform).rect.height;
    }

    /// <summary>
    /// A pooled cell with the prefab's reuseIdentifier is reused when available, otherwise the
    /// prefab is instantiated. Every row, new or reused, is then set up from the list entry for its
    /// row, using row - 1 in the tables that have a header.
    /// </summary>
    public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
        TableViewCell prefab = GetPrefabForRow(tableView, row);
        TableViewCell cell = tableView.GetReusableCell(prefab.reuseIdentifier);
        if (cell == null) {
            cell = (TableViewCell) Instantiate(prefab);
            cell.name = prefab.name;
        }

        if (tableView == noticeTab.tableView) {
            if (prefab == noticeHeaderPrefab) {
                (cell as AllyDialogStatsItemController).Setup(this, TabIndex.NoticeTab);
            } else {
                (cell as AllyDialogNoticeItemController).Setup(notices[row - 1]);
            }
        } else if (tableView == ownTab.tableView) {
            if (prefab == ownHeaderPrefab) {
                (cell as AllyDialogStatsItemController).Setup(this, TabIndex.OwnTab);
            } else {
                (cell as AllyDialogAllyItemController).Setup(this, row, ownAllies[row - 1]);
            }
        } else if (prefab == allyPrefab) {
            (cell as AllyDialogAllyItemController).Setup(this, row, searchedAllies[row]);
        } else if (prefab == loadMorePrefab) {
            (cell as LoadMoreItemController).Setup(this, "load more", isLoadingMore);
        }
        return cell;
    }

}
