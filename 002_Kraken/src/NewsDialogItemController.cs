/*
 * Fills one notice row: a title from the type table (falling back to "News"), the message text and
 * a relative time. The view button works only when the callback table has an entry for the notice
 * type and trash mode is off. In trash mode the delete button shows in place of the view image. A
 * view click runs that type's callback, and a delete click shows an alert.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Tacticsoft;
using UnityEngine.UI;
using JALMELIO.Extension;

public class NewsDialogItemController : TableViewCell {
	private delegate void NewsDialogItemOnClickCallback(Notice notice);
	
	public Image icon;
	public Text title;
	public Text message;
	public Text timestamp;

	public Button viewButton;
	public Image viewImage;
	
	public Button deleteButton;
	
	private static readonly string newsTypeTitleDefault = "News";
	/// <summary>
	/// Notice types not listed here show the default title.
	/// </summary>
	private static Dictionary<NoticeType, string> newsTypeTitles = new Dictionary<NoticeType, string> {
		{NoticeType.IMPORTANT_NEWS,		"IMPORTANT NEWS"},
		{NoticeType.MESSAGE, 			"Message"},
		{NoticeType.COMBAT, 			"Battle report"},
		{NoticeType.SCOUT, 				"Scout report"},
		{NoticeType.GROUP_MESSAGE, 		"Clan message"},
		{NoticeType.GROUP_ALERT, 		"Clan alert"},
		{NoticeType.TROOPS_RECEIVED, 	"Troops received"},
		{NoticeType.SPEEDUP_RECEIVED, 	"Speed up received"},
	};
	
	/// <summary>
	/// Only types listed here get an enabled view button and a click handler.
	/// </summary>
	private static readonly Dictionary<NoticeType, NewsDialogItemOnClickCallback> actionableCallbacks = new Dictionary<NoticeType, NewsDialogItemOnClickCallback> {
	};
	
	private NewsDialogController parent;
	
	private Notice notice;
	
	public void Setup(NewsDialogController parent, Notice notice, int lastViewedId) {
		this.parent = parent;
		this.notice = notice;
		
		var isOldNotice = notice.id <= lastViewedId;
		
		title.text = newsTypeTitles.GetValueOrDefault(notice.type, newsTypeTitleDefault);
		message.text = notice.data.GetValueOrDefault("message", string.Empty) as string;
		timestamp.text = KrakenUtility.TimestampToTimeSince(notice.timestamp);
		
		var actionable = actionableCallbacks.ContainsKey(notice.type);
		// Read from the parent's toggle on each Setup, so a table reload is what switches rows in
		// and out of trash mode.
		var trashActive = parent.trashToggle.isOn;
		viewButton.interactable = actionable && !trashActive;
		viewImage.enabled = actionable;
		// The image is enabled only for actionable types, and its object is hidden in trash mode.
		viewImage.gameObject.SetActive(!trashActive);
		
		deleteButton.gameObject.SetActive(trashActive);
	}
	
	public void OnViewButtonClicked() {
		// A type with no entry yields null, so the click does nothing.
		var callback = actionableCallbacks.GetValueOrDefault(notice.type);
		if(callback != null) {
			callback(notice);
		}
	}
	
	public void OnDeleteButtonClicked() {
		KrakenScreenController.Instance.ShowAlertModal("Not There Yet", "Notice deletion has not been implemented yet.");
	}
}
