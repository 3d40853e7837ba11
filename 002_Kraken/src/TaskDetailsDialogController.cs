/*
 * Shows a dialog that lists the quests of one type as expandable brief cells, with header rows
 * placed among them. Setup supplies the quest type and title before display. OnShow sizes the
 * title area, builds the cells from the quest store, and starts observing quest info so that each
 * store update rebuilds the list. A rebuild destroys every child of the content view and then
 * creates one cell per quest. Headers are inserted afterwards, one frame later when the dialog is
 * active. Observation stops on hide and on destroy, and OnPop clears the cells.
 */
using JALMELIO.Utility;
using System.Collections;
using System.Collections.Generic;
using JALMELIO.Observation;
using UnityEngine;
using UnityEngine.UI;

public class TaskDetailsDialogController : KrakenDialogController {

    public Text title;
    public ScrollRect scrollView;
    public GameObject contentView;
    public GameObject titleHeaderView;
    public GameObject rarityDisplay;
    public TaskInfoHeaderViewController taskInfoHeaderPrefab;
    public TaskInfoCityBriefViewController taskInfoCityBriefPrefab;

    private TaskInfoHeaderViewController firstHeader;
    private TaskInfoHeaderViewController secondHeader;
    /// <summary>
    /// Nullable, so a missing or wrongly typed first Setup argument leaves it null; then no cell
    /// list or header branch matches.
    /// </summary>
    private QuestType? _questType;

    protected override void OnDestroy()
    {
        // Removes the quest info observer so a destroyed dialog is not called back.
        StopObserving();
        base.OnDestroy();
    }

    private void StartObserving()
    {
        Singleton<QuestStore>.Instance.observableQuestInfo.Observe(OnQuestInfoUpdate);
    }

    private void StopObserving()
    {
        Singleton<QuestStore>.Instance.observableQuestInfo.RemoveObservation(OnQuestInfoUpdate);
    }

    public override void OnShow()
    {
        base.OnShow();
        SetupTitleHeader();
        SetupCells();
        // Observation starts after the first direct build; from then on each store change reruns
        // SetupCells through OnQuestInfoUpdate.
        StartObserving();
    }

    public override void OnHide()
    {
        base.OnHide();
        StopObserving();
    }

    public override void OnPop()
    {
        Clean();
        base.OnPop();
    }

    /// <summary>
    /// Expects exactly two arguments, quest type then title. With any other count it logs and
    /// returns, which keeps the previous type and title. The as casts give null when an argument
    /// has the wrong type.
    /// </summary>
    public override void Setup(params object[] args)
    {
        if (args.Length != 2) {
            Logging.LogError("{0}: 2 parameters expected [QuestType, title], got {1}", Logging.GetLogPrefix(this), args.Length);
            return;
        }
        this._questType = args[0] as QuestType?;
        this.title.text = args[1] as string;

        // Opening the city quest list also dismisses any city goal complete toasts still on
        // screen.
        if (this._questType == QuestType.CITY_QUEST)
        {
            KrakenScreenController.Instance.toastOverlay.DismissCategory(ToastType.CityGoalComplete);
        }
    }

    public void OnQuestInfoUpdate()
    {
        SetupCells();
    }


    public void Clean()
    {
        Logging.Log("{0}: Clean", Logging.GetLogPrefix(this));
        // Destroy is deferred until the end of the frame, so the loop still visits every child.
        // Cells are cleaned before they are destroyed; header rows are simply destroyed.
        foreach (Transform child in contentView.transform)
        {
            var gObject = child.gameObject;
            var activityCell = gObject.GetComponent<TaskInfoCityBriefViewController>();
            if (activityCell != null)
            {
                activityCell.Clean();
            }
            Destroy(gObject);
        }
    }

    /// <summary>
    /// An empty list asks the screen controller to hide the dialog, but the method still goes on to
    /// clear the content, which leaves it empty.
    /// </summary>
    public void SetupCellsWithQuest<T>(List<T> quests) where T : BaseQuest
    {
        if (quests.Count == 0) {
            OnBackButtonClicked();
        }

        Clean();
        foreach (var q in quests) {
            var cell = Instantiate(taskInfoCityBriefPrefab, contentView.transform, false) as TaskInfoCityBriefViewController;
            // Must be set before SetupWithQuest, because the cell reads it during setup to choose
            // its expanded state and to enable the details button.
            cell.expandable = true;
            cell.SetupWithQuest(q);
        }
    }

    public void SetupCells()
    {
        var questInfo = Singleton<QuestStore>.Instance.observableQuestInfo.val;

        // Only the city, realm and story types have a cell list; timer quest types get a header
        // without any new cells.
        if (_questType == QuestType.CITY_QUEST)
        {
            SetupCellsWithQuest(questInfo.cityQuests);
        }
        else if (_questType == QuestType.REALM_QUEST)
        {
            SetupCellsWithQuest(questInfo.realmQuests);
        }
        else if (_questType == QuestType.STORY_QUEST)
        {
            SetupCellsWithQuest(questInfo.storyQuests);
        }
        // When active, headers wait until the end of the frame, after the deferred destroys of old
        // rows have completed. An inactive object cannot run coroutines, so in that case headers
        // are added at once.
        if (gameObject.activeSelf) {
            StartCoroutine(DelayedLayout());
        } else {
            SetupSessionHeaders();
        }
    }

    private IEnumerator DelayedLayout()
    {
        yield return new WaitForEndOfFrame();
        SetupSessionHeaders();
    }

    public void SetupSessionHeaders()
    {
        // City quests get a Current header at index 0. If the content then holds more than one
        // child, a Misc header goes at index 2, which leaves exactly one cell under the first
        // header. Example: a header and three cells become header, cell, Misc header, cell, cell.
        if (_questType == QuestType.CITY_QUEST)
        {
            firstHeader = Instantiate(taskInfoHeaderPrefab);
            InsertHeaderAtIndex(firstHeader, 0);
            firstHeader.Setup("Current " + SingletonBehaviour<StringContainerController>.Instance.taskStringContainer.GetTaskStrings(_questType).taskDefaultTitle, null);

            if (contentView.transform.childCount > 1)
            {
                secondHeader = Instantiate(taskInfoHeaderPrefab);
                InsertHeaderAtIndex(secondHeader, 2);
                secondHeader.Setup("Misc " + SingletonBehaviour<StringContainerController>.Instance.taskStringContainer.GetTaskStrings(_questType).taskDefaultTitlePlural, null);
            }
        }
        else if (_questType == QuestType.CITY_TIMER_QUEST)
        {
            var cityRefreshTracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_CITY_TIMER_QUEST_REFRESH);
            firstHeader = Instantiate(taskInfoHeaderPrefab);
            InsertHeaderAtIndex(firstHeader, 0);
            firstHeader.Setup("Tasks refilled in ", cityRefreshTracker);
        }
        else if (_questType == QuestType.CLAN_TIMER_QUEST)
        {
            var clanRefreshTracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_CLAN_TIMER_QUEST_REFRESH);
            firstHeader = Instantiate(taskInfoHeaderPrefab);
            InsertHeaderAtIndex(firstHeader, 0);
            firstHeader.Setup("Tasks refilled in ", clanRefreshTracker);
        }
        else if (_questType == QuestType.REALM_QUEST)
        {
            var cityRefreshTracker = SingletonBehaviour<TimerTrackingController>.Instance.GetTracker(TimerType.QUESTING_REALM_QUEST_REFRESH);
            firstHeader = Instantiate(taskInfoHeaderPrefab);
            InsertHeaderAtIndex(firstHeader, 0);
            firstHeader.Setup("Tasks refilled in ", cityRefreshTracker);
        }
    }

    /// <summary>
    /// Parenting with worldPositionStays false keeps the prefab's local layout. SetSiblingIndex
    /// then moves the header from the end of the list to the requested position.
    /// </summary>
    public void InsertHeaderAtIndex(TaskInfoHeaderViewController header, int index)
    {
        header.transform.SetParent(contentView.transform, false);
        header.transform.SetSiblingIndex(index);
    }

    public void SetupTitleHeader()
    {
        var titleHeaderRect = titleHeaderView.transform as RectTransform;
        var scrollRectTransform = scrollView.transform as RectTransform;
        // City quests hide the rarity display and use a 70 unit header; other types show it and
        // use 90. The scroll view's top offset is set to the negative of the same height so that
        // the list starts right under the header.
        if (_questType == QuestType.CITY_QUEST) {
            this.rarityDisplay.gameObject.SetActive(false);

            titleHeaderRect.sizeDelta = new Vector2(titleHeaderRect.sizeDelta.x, 70);
            scrollRectTransform.offsetMax = new Vector2(scrollRectTransform.offsetMax.x, -70);
        }
        else {
            this.rarityDisplay.gameObject.SetActive(true);
            titleHeaderRect.sizeDelta = new Vector2(titleHeaderRect.sizeDelta.x, 90);
            scrollRectTransform.offsetMax = new Vector2(scrollRectTransform.offsetMax.x, -90);
        }
    }

    /// <summary>
    /// Also reached from SetupCellsWithQuest when the list is empty, so an empty refresh plays the
    /// back sound and closes the dialog.
    /// </summary>
    public override void OnBackButtonClicked()
    {
        AudioController.Instance.PlayInterfaceGenericBack();
        KrakenScreenController.Instance.HideDialog<TaskDetailsDialogController>();
    }

}
