/*
 * Lists general notices in a table, newest first, and shows which ones arrived since the last
 * viewing. Setup records the previous last-viewed id before rebuilding the list, then stores the
 * highest notice id seen as the new last-viewed id. OnShow and OnHide add and remove an observer,
 * so the list is rebuilt whenever the notice store changes. The table data source methods read the
 * filtered list, and row heights grow with the message text.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Tacticsoft;
using UnityEngine.UI;
using JALMELIO.Extension;

public class NewsDialogController : KrakenDialogController, ITableViewDataSource {
	public NewsDialogItemController itemController;
	public TableView tableView;
	public Toggle trashToggle;
	public Image trashIcon;

	/// <summary>
	/// Captured before Setup advances the stored value, so rows counted as new stay marked new for
	/// this whole showing.
	/// </summary>
	private int previousLastViewedId;
	/// <summary>
	/// Stays -1 when the store holds no notices, and Setup then leaves the stored id unchanged.
	/// </summary>
	private int maxNoticeId;

	protected override void Awake() {
		base.Awake();
		tableView.dataSource = this;
	}
	
	public override void Setup (params object[] args){
		trashToggle.isOn = false;
		previousLastViewedId = NoticeStore.Instance.lastViewedId;
		OnNoticesUpdate();
		tableView.scrollY = 0;
		
		// With lastViewedId 10 and notices up to id 14, the store gets 14 while cells still
		// compare against 10, so ids 11 to 14 show as new.
		if(maxNoticeId >= 0 && maxNoticeId > NoticeStore.Instance.lastViewedId) {
			NoticeStore.Instance.SetLastViewedId(maxNoticeId);
		}
	}
	
	public override void OnShow(){
		base.OnShow();
		NoticeStore.Instance.notices.Observe(this.OnNoticesUpdate);
	}
	
	public override void OnHide(){
		NoticeStore.Instance.notices.RemoveObservation(this.OnNoticesUpdate);
		base.OnHide();
	}
	
	/// <summary>
	/// Static, so every instance of this dialog shares one list.
	/// </summary>
	static List<Notice> notices = new List<Notice>();
	public void OnNoticesUpdate() {
		notices.Clear();
		maxNoticeId = -1;
		foreach(var notice in NoticeStore.Instance.notices.Values) {
			if(notice.type != NoticeType.COMBAT &&
				notice.type != NoticeType.SCOUT &&
			   	notice.type != NoticeType.DEFENDED_CITY_UNDER_ATTACK &&
				notice.type != NoticeType.GATHERING &&                                          
				notice.type != NoticeType.SCOUTED &&
				notice.type != NoticeType.OFFENSIVE_REINFORCEMENT &&
				notice.type != NoticeType.DEFENSIVE_REINFORCEMENT &&
				!notice.isAllyNotice) {
				notices.Add(notice);
			}
			// The maximum covers all notices, including the excluded types, so opening this dialog
			// also counts those as viewed.
			if(notice.id > maxNoticeId) {
				maxNoticeId = notice.id;
			}
		}
		// Comparing n2 to n1 sorts by timestamp in descending order.
		notices.Sort( (Notice n1, Notice n2) => n2.timestamp.CompareTo(n1.timestamp) );
		tableView.ReloadData();
	}
	
	// ITableViewDataSource

	public int GetNumberOfRowsForTableView(TableView tableView) {
		return notices.Count;
	}
	
	public float GetHeightForRowInTableView(TableView tableView, int row) {
		var notice = notices[row];
		
		var messageContent = notice.data.GetValueOrDefault("message", string.Empty) as string;
		
		var message = itemController.message;
		var messageSize = message.rectTransform.rect.size;
		
		var messageSettings = message.GetGenerationSettings(messageSize);
		// Subtracting the height of a two-line sample means a message of two lines or fewer adds
		// no extra row height.
		var oneLineHeight = message.cachedTextGenerator.GetPreferredHeight(".\n.", messageSettings);
		var messageHeight = message.cachedTextGenerator.GetPreferredHeight(messageContent, messageSettings) - oneLineHeight;
		
		// Mathf.Max keeps every row at least as tall as the template cell.
		return (itemController.transform as RectTransform).rect.height + Mathf.Max(messageHeight, 0);
	}
	
	public TableViewCell GetCellForRowInTableView(TableView tableView, int row) {
		var cell = tableView.GetReusableCell(itemController.reuseIdentifier) as NewsDialogItemController;
		if(cell == null) {
			cell = GameObject.Instantiate(itemController);
			cell.name = "NewsMenuCell";
		}
		
		// Each cell gets the id captured in Setup, not the value now stored.
		cell.Setup(this, notices[row], previousLastViewedId);
		return cell;
	}

	/// <summary>
	/// Cells read parent.trashToggle.isOn themselves; the reload re-runs their Setup so they switch
	/// to delete buttons.
	/// </summary>
	public void OnTrashButtonClicked(bool enabled) {
		var uiAsset = AssetContainerController.Instance.uiAsset;
		trashIcon.sprite = enabled ? uiAsset.misc.trashOn : uiAsset.misc.trashOff;
		tableView.ReloadData();
	}
}
