/*
 * Renders one row of a notice list for combat, scout, gathering, reinforcement and resource
 * notices. Setup clears the row's previous state, hands off to a per-type method that fills the
 * icon, title, message, timestamp and badge and decides whether the report can be viewed, then
 * applies the parent's trash mode. When a notice refers to a report that CombatStore does not hold
 * yet, or a combat or gathering that is not completed, the row shows a placeholder, observes that
 * store key and requests the report, retrying with exponential backoff through Invoke until it is
 * available. The store callbacks re-run Setup, and Clean cancels the retry and removes the
 * observations. The row's buttons delete the notice or open the matching report dialog.
 */
using UnityEngine;
using UnityEngine.UI;
using Tacticsoft;
using Newtonsoft.Json.Linq;
using JALMELIO.Utility;
using JALMELIO.Observation;

public class CombatDialogItemController : TableViewCell
{
	/// <summary>
	/// Both asset properties go through the singleton on every access rather than caching the
	/// container.
	/// </summary>
	private ColorAssetContainer colorAsset {
		get {
			return SingletonBehaviour<AssetContainerController>.Instance.colorAsset;
		}
	}
	private UIAssetContainer uiAsset {
		get {
			return SingletonBehaviour<AssetContainerController>.Instance.uiAsset;
		}
	}

	[Header("Icon")]
	public Image icon;
	[Header("Texts")]
	public Text title;
	public Text message;
	public Text timestamp;
	[Header("Buttons")]
	public Button deleteButton;
	public Button viewButton;
	[Header("Status")]
	public GameObject status;
	public Image arrow;
	public Image badge;
	[Header("Placeholder")]
	public GameObject content;
	public GameObject placeholder;
	public Animation rotation;

	/// <summary>
	/// Must be assigned before Setup runs, because Setup reads parent.trashToggle to choose between
	/// trash mode and normal mode.
	/// </summary>
	[HideInInspector]
	public CombatDialogController parent;
	/// <summary>
	/// Invoke and CancelInvoke find the method by this name string, so it must keep matching the
	/// GetReportData method name.
	/// </summary>
	private const string GetReportDataInvokeString = "GetReportData";
	private Notice notice;
	/// <summary>
	/// At most one of these three cached reports is set by a Setup pass, and OnViewButtonClicked
	/// uses them to decide which dialog to open.
	/// </summary>
	private Combat combat;
	private ScoutResult scout;
	private ResourceGathering gathering;
	/// <summary>
	/// Each Setup method sets this, and SetViewEnabled ANDs it with the trash-mode value, so a
	/// report that is not available keeps the view button disabled.
	/// </summary>
	private bool viewEnabled;
	/// <summary>
	/// Supplies the retry delay through Current, which MoveNext advances after each retry, and
	/// Setup resets it for every new notice.
	/// </summary>
	private ExponentialBackoff backoff = new ExponentialBackoff(2.0f, 2, 16);

	/// <summary>
	/// Cancelling the pending retry and resetting the backoff first stops a reused cell from
	/// polling for the notice it showed before.
	/// </summary>
	public void Setup (Notice notice)
	{
		CancelInvoke(GetReportDataInvokeString);
		backoff.Reset();
		
		// The three report fields are cleared so that a report from an earlier notice cannot reach
		// the view button.
		this.notice = notice;
		this.combat = null;
		this.scout = null;
		this.gathering = null;

		switch (notice.type)
		{
			case NoticeType.COMBAT:
			{
				SetupCombat();
				break;
			}
			case NoticeType.SCOUT:
			{
				SetupScout();
				break;
			}
			case NoticeType.GATHERING:
			{
				SetupGathering();
				break;
			}
			case NoticeType.SCOUTED:
			{
				SetupScouted();
				break;
			}
			case NoticeType.OFFENSIVE_REINFORCEMENT:
			{
				SetupOffensiveReinforcement();
				break;
			}
			case NoticeType.DEFENSIVE_REINFORCEMENT:
			{
				SetupDefensiveReinforcement();
				break;
			}
			case NoticeType.RESOURCES_RECEIVED:
			{
				SetupResourcesReceived();
				break;
			}
			case NoticeType.RESOURCES_RETURNED:
			{
				SetupResourcesReturned();
				break;
			}
		}

		// This has to run after the switch because SetViewEnabled combines its argument with the
		// viewEnabled value the type method just set. In trash mode the delete button shows, the
		// status is hidden and viewing is off.
		deleteButton.gameObject.SetActive(parent.trashToggle.isOn);
		status.SetActive(!parent.trashToggle.isOn);
		SetViewEnabled(!parent.trashToggle.isOn);
	}

	/// <summary>
	/// Removes the observation on each non-NULL instance id, matching the ObserveKey calls in the
	/// Setup methods. Clearing notice makes any late callback skip, since every update handler
	/// checks notice != null.
	/// </summary>
	public override void Clean()
	{
		CancelInvoke(GetReportDataInvokeString);

		if (notice != null)
		{
			var combatStore = Singleton<CombatStore>.Instance;
			if (notice.combatInstanceId != Notice.NULL)
			{
				combatStore.combatResults.RemoveObservationOnKey(notice.combatInstanceId, OnCombatUpdate);
			}
			if (notice.scoutInstanceId != Notice.NULL)
			{
				combatStore.scoutResults.RemoveObservationOnKey(notice.scoutInstanceId, OnScoutUpdate);
			}
			if (notice.gatheringInstanceId != Notice.NULL)
			{
				combatStore.gatheringResults.RemoveObservationOnKey(notice.gatheringInstanceId, OnGatheringUpdate);
			}

			notice = null;
		}
		base.Clean();
	}

	#region Setups and Callbacks
	/// <summary>
	/// Has three outcomes: with no combat id it shows fixed "unknown" text and cannot be viewed;
	/// with a completed combat it shows the full outcome text; otherwise it shows the placeholder,
	/// observes the key and fetches the report.
	/// </summary>
	private void SetupCombat()
	{
		if (notice.combatInstanceId == Notice.NULL)
		{
			title.text = "Unknown Battle";
			message.text = "Stories of battle could not be found anywhere";
			timestamp.text = notice.timestamp.TimestampToLocalTime();
			// The badge marks notices newer than the last time the combat list was viewed.
			badge.gameObject.SetActive(notice.timestamp > Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp);

			viewEnabled = false;
			SetShowPlaceholder(false);
		}
		else
		{
			Singleton<CombatStore>.Instance.combatResults.TryGetValue(notice.combatInstanceId, out combat);
			// A combat that is present but not completed also goes to the placeholder branch and
			// is fetched again.
			if (combat != null && combat.completed)
			{
				badge.gameObject.SetActive(notice.timestamp > Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp);
				viewEnabled = true;
				SetShowPlaceholder(false);

				var isUserAttacker = combat.processedData.userSide == CombatSide.ATTACKER;
				// The user won if they attacked and the attacker succeeded, or defended and the
				// attacker failed. For example, a defender with attackerSuccess false gives true,
				// and an attacker with attackerSuccess false gives false.
				var isCaptureWin = isUserAttacker && combat.attackerSuccess || !isUserAttacker && !combat.attackerSuccess;

				title.text = string.Format("{0} {1}", isUserAttacker ? "Attack" : "Defense", isCaptureWin ? "Won!" : "Lost");
				var enemy = "";

				// An unviewed combat gets the active icon, a colour-formatted enemy name and a
				// title coloured by the outcome. A viewed combat gets the disabled icon, a plain
				// name, the minor colour and no badge.
				if (!combat.viewed)
				{
					icon.sprite = isUserAttacker ? uiAsset.activity.attack : uiAsset.activity.defend;
					if (isUserAttacker)
					{
						enemy = KrakenUtility.FormatUsernameWithColor(
							combat.defenderName,
							combat.defenderGroupId,
							combat.defenderGroupName,
							colorAsset.titleNormal,
							colorAsset.textClan,
							colorAsset.textOther,
							false
						);
					}
					else
					{
						enemy = KrakenUtility.FormatUsernameWithColor(
							combat.attackerName,
							combat.attackerGroupId,
							combat.attackerGroupName,
							colorAsset.titleNormal,
							colorAsset.textClan,
							colorAsset.textOther,
							false
						);
					}
						
					title.color = isCaptureWin ? colorAsset.titleClan : colorAsset.titleOther;
				}
				else
				{
					icon.sprite = isUserAttacker ? uiAsset.activity.attackDisabled : uiAsset.activity.defendDisabled;
					if (isUserAttacker)
					{
						enemy = KrakenUtility.FormatUserName(combat.defenderName, combat.defenderGroupId, combat.defenderGroupName);
					}
					else
					{
						enemy = KrakenUtility.FormatUserName(combat.attackerName, combat.attackerGroupId, combat.attackerGroupName);
					}

					title.color = colorAsset.textMinor;
					badge.gameObject.SetActive(false);
				}
				// Land PvE combats show only the time since the combat ended; all other combats
				// also show their X and Y coordinates.
				if (combat.IsLandPve)
				{
					timestamp.text = string.Format("{0}", combat.endTime.TimestampToTimeSince());
				}
				else
				{
					timestamp.text = string.Format("{0} @ X: {1} Y: {2}", combat.endTime.TimestampToTimeSince(), combat.x, combat.y);
				}

				// The WORLD_PVE check comes before the user-side check, so PvE results always use
				// attack wording whatever userSide holds.
				if (combat.defenderType == SiteType.WORLD_PVE)
				{
					if (combat.result == CombatResult.PVE_INVALID)
					{
						title.text = "Attack Unsuccessful";
						message.text = string.Format("{0} was dead on arrival", enemy);
					}
					else if (combat.result == CombatResult.PVE_KILL)
					{
						title.text = combat.attackerSuccess ? "Attack Won!" : "Attack Unsuccessful";
						message.text = string.Format("You destroyed {0}", enemy);
					}
					else if (combat.result == CombatResult.PVE_WITHDRAW)
					{
						title.text = "Attack Unsuccessful";
						message.text = string.Format("withdrew from {0}", enemy);
					}
					else
					{
						title.text = combat.attackerSuccess ? "Attack Won!" : "Attack Lost";
						message.text = string.Format("{0} {1}", "against", enemy);
					}
				}
				else if (isUserAttacker)
				{
					// If user is attacker
					if (combat.result == CombatResult.PVP_INVALID)
					{
						title.text = "Attack Unsuccessful";
						message.text = string.Format("battle @{0} was over", enemy);
						
						// This is the only completed-combat result that turns viewing off; the
						// SetViewEnabled call at the end of Setup applies it.
						viewEnabled = false;
					}
					else if (combat.result == CombatResult.PVP_SHIELD)
					{
						title.text = "Attack Unsuccessful";
						message.text = string.Format("{0} was shielded", enemy);
					}
					else if (combat.result == CombatResult.PVP_TELEPORT)
					{
						title.text = "Attack Unsuccessful";
						message.text = string.Format("{0} teleported away", enemy);
					}
					else if (combat.result == CombatResult.PVP_WITHDRAW)
					{
						// For the attacker, isCaptureWin equals attackerSuccess, so a withdraw
						// with success means the defender retreated. Otherwise the user's own side
						// withdrew.
						if (isCaptureWin)
						{
							title.text = "Attack Won!";
							message.text = string.Format("{0} retreated", enemy);
						}
						else
						{
							title.text = "Attack Unsuccessful";
							message.text = string.Format("withdrew from {0}", enemy);
						}
					}
					else
					{
						title.text = combat.attackerSuccess ? "Attack Won!" : "Attack Lost";
						message.text = string.Format("against {0}", enemy);
					}
				}
				else
				{
					// If user is defender
					if (combat.result == CombatResult.PVP_SHIELD)
					{
						// The defender branch has no PVP_INVALID case, so that result falls
						// through to the generic won or lost text below.
						title.text = "City Shielded";
						message.text = string.Format("against {0}", enemy);
					}
					else if (combat.result == CombatResult.PVP_TELEPORT)
					{
						title.text = "Attack Evaded";
						message.text = string.Format("teleported from {0}", enemy);
					}
					else if (combat.result == CombatResult.PVP_WITHDRAW)
					{
						if (isCaptureWin)
						{
							title.text = "Enemy Withdrew";
							message.text = string.Format("{0} retreated", enemy);
						}
						else
						{
							title.text = "Attack Evaded";
							message.text = string.Format("withdrew from {0}", enemy);
						}
					}
					else
					{
						// The defender wins exactly when the attacker did not succeed.
						title.text = !combat.attackerSuccess ? "Defense Won!" : "Defense Lost";
						message.text = string.Format("against {0}", enemy);
					}
				}
			}
			else // not combat || !combat.completed
			{
				badge.gameObject.SetActive(false);
				viewEnabled = false;
				SetShowPlaceholder(true);
				
				// The observation is registered before the fetch, so OnCombatUpdate can re-run
				// Setup once a completed record reaches the store.
				Singleton<CombatStore>.Instance.combatResults.ObserveKey(notice.combatInstanceId, OnCombatUpdate);
				GetReportData();
			}
		}
	}

	private void SetupScout()
	{
		// With no scout id, the message text is read from the notice's "message" data entry
		// instead of a report.
		if (notice.scoutInstanceId == Notice.NULL)
		{
			icon.sprite = uiAsset.activity.scoutDisabled;
			title.text = "Scout Unsuccessful";
			title.color = colorAsset.textMinor;
			timestamp.text = string.Format("{0}", notice.timestamp.TimestampToTimeSince());
			message.text = (string)notice.data["message"];

			badge.gameObject.SetActive(notice.timestamp > Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp);
			viewEnabled = false;
			SetShowPlaceholder(false);
		}
		else
		{
			Singleton<CombatStore>.Instance.scoutResults.TryGetValue(notice.scoutInstanceId, out scout);
			// Scout results have no completed flag, so any stored result counts as available.
			if (scout != null)
			{
				title.text = "Scout Successful";
				var enemy = "";
				if (!scout.viewed)
				{
					icon.sprite = uiAsset.activity.scout;
					title.color = colorAsset.titleNormal;

					enemy = KrakenUtility.FormatUsernameWithColor(
						scout.targetName,
						scout.targetGroupId,
						scout.targetGroupName,
						colorAsset.titleNormal,
						colorAsset.textClan,
						colorAsset.textOther,
						false
					);

				}
				else
				{
					icon.sprite = uiAsset.activity.scoutDisabled;
					title.color = colorAsset.textMinor;
					enemy = KrakenUtility.FormatUserName(scout.targetName, scout.targetGroupId, scout.targetGroupName);
				}
				
				timestamp.text = string.Format("{0} @ X: {1} Y: {2}", scout.timestamp.TimestampToTimeSince(), scout.x, scout.y);
				message.text = string.Format("You scouted {0}", enemy);

				badge.gameObject.SetActive(notice.timestamp > Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp);
				viewEnabled = true;
				SetShowPlaceholder(false);
			}
			else
			{
				badge.gameObject.SetActive(false);
				viewEnabled = false;
				SetShowPlaceholder(true);
				
				Singleton<CombatStore>.Instance.scoutResults.ObserveKey(notice.scoutInstanceId, OnScoutUpdate);
				GetReportData();
			}
		}
	}

	private void SetupGathering()
	{
		if (notice.gatheringInstanceId == Notice.NULL)
		{
			title.text = "Unknown Gathering";
			message.text = "Stories of gathering could not be found anywhere";
			timestamp.text = notice.timestamp.TimestampToLocalTime();
			badge.gameObject.SetActive(notice.timestamp > Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp);

			viewEnabled = false;
			SetShowPlaceholder(false);
		}
		else
		{
			Singleton<CombatStore>.Instance.gatheringResults.TryGetValue(notice.gatheringInstanceId, out gathering);
			if (gathering != null && gathering.completed)
			{
				// The node's display name is looked up in the tech tree by resNodeId. It then goes
				// through the username formatters with group id 0 and an empty group name.
				var resource = Singleton<TechTreeStore>.Instance.techTree.resourceNodes[gathering.resNodeId].name;

				if (!gathering.viewed)
				{
					icon.sprite = uiAsset.activity.loot;
					title.color = colorAsset.titleNormal;
					resource = KrakenUtility.FormatUsernameWithColor(resource, 0, string.Empty, colorAsset.titleNormal, colorAsset.textClan, colorAsset.textOther, false);
				}
				else
				{
					icon.sprite = uiAsset.activity.lootDisabled;
					title.color = colorAsset.textMinor;
					resource = KrakenUtility.FormatUserName(resource, 0, string.Empty);

					badge.gameObject.SetActive(false);
				}
				// DEFENCE_FAILURE means the march was attacked, and every BOUNCED_* result means
				// gathering never happened. Any other result is shown as a success.
				switch (gathering.result)
				{
					case ActivityModelResult.DEFENCE_FAILURE:
						title.text = "Gathering Unsuccessful";
						message.text = string.Format("You were attacked at {0}", resource);
						break;
					case ActivityModelResult.BOUNCED_ATTACK_FAILURE:
					case ActivityModelResult.BOUNCED_NODE_DEPLETED:
					case ActivityModelResult.BOUNCED_CLAN_MEMBER:
					case ActivityModelResult.BOUNCED_SHIELDED:
					case ActivityModelResult.BOUNCED_INVALID:
						title.text = "Gathering Unsuccessful";
						message.text = string.Format("You couldn't gather at {0}", resource);
						break;
					default:
						title.text = "Gathering Successful";
						message.text = string.Format("You gathered {0}", resource);
						break;
				}
				timestamp.text = string.Format("{0} @ X: {1} Y: {2}", gathering.endTime.TimestampToTimeSince(), gathering.x, gathering.y);

				badge.gameObject.SetActive(notice.timestamp > Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp);
				viewEnabled = true;
				SetShowPlaceholder(false);
			}
			else
			{
				badge.gameObject.SetActive(false);
				viewEnabled = false;
				SetShowPlaceholder(true);
			
				Singleton<CombatStore>.Instance.gatheringResults.ObserveKey(notice.gatheringInstanceId, OnGatheringUpdate);
				GetReportData();
			}
		}
	}

	private void SetupScouted()
	{
		// No report is fetched here; viewed depends only on the timestamps. For example, a notice
		// at 100 with lastViewedCombatTimestamp 100 counts as viewed, so the badge is off and the
		// plain username is shown.
		bool viewed = notice.timestamp <= Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp;
		title.text = "Scouted";

		var enemy = "";
		if (!viewed)
		{
			icon.sprite = uiAsset.activity.scout;
			title.color = colorAsset.titleNormal;
			enemy = KrakenUtility.FormatTagAndUsernameWithColor(notice.fromUsername, colorAsset.textClan, colorAsset.textOther);
		}
		else
		{
			icon.sprite = uiAsset.activity.scoutDisabled;
			title.color = colorAsset.textMinor;
			enemy = notice.fromUsername;
		}
		
		timestamp.text = notice.timestamp.TimestampToTimeSince();
		message.text = string.Format("You were scouted by {0}", enemy);

		badge.gameObject.SetActive(!viewed);
		viewEnabled = true;
		SetShowPlaceholder(false);
	}

	/// <summary>
	/// The combat is looked up only so the reinforcement dialog can receive it. Until it is present
	/// the row shows the placeholder and fetches it, and the title is always "Rally Unsuccessful".
	/// </summary>
	private void SetupOffensiveReinforcement()
	{
		// Get the combat information for backup
		Singleton<CombatStore>.Instance.combatResults.TryGetValue(notice.combatInstanceId, out combat);

		if (combat != null)
		{
			// Check if the reinforcement is viewed
			bool viewed = notice.timestamp <= Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp;
			
			title.text = "Rally Unsuccessful";
			if (!viewed)
			{
				icon.sprite = uiAsset.activity.attack;
				title.color = colorAsset.titleNormal;
				message.text = notice.message.FormatColor();
			}
			else
			{
				icon.sprite = uiAsset.activity.attackDisabled;
				title.color = colorAsset.textMinor;
				message.text = notice.message.FormatColor(true);
			}
			
			timestamp.text = notice.timestamp.TimestampToTimeSince();

			badge.gameObject.SetActive(!viewed);
			viewEnabled = true;
			SetShowPlaceholder(false);
		}
		else
		{
			badge.gameObject.SetActive(false);
			viewEnabled = false;
			SetShowPlaceholder(true);
		
			Singleton<CombatStore>.Instance.combatResults.ObserveKey(notice.combatInstanceId, OnCombatUpdate);
			GetReportData();
		}
	}

	/// <summary>
	/// Needs no report lookup. The view button later opens the reinforcement dialog with only the
	/// notice.
	/// </summary>
	private void SetupDefensiveReinforcement()
	{
		bool viewed = notice.timestamp <= Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp;

		title.text = "Reinforcement Returned!";
		if (!viewed)
		{
			icon.sprite = uiAsset.activity.defend;
			title.color = colorAsset.titleNormal;
			message.text = notice.message.FormatColor();
		}
		else
		{
			icon.sprite = uiAsset.activity.defendDisabled;
			title.color = colorAsset.textMinor;
			message.text = notice.message.FormatColor(true);
		}
		
		timestamp.text = notice.timestamp.TimestampToTimeSince();

		badge.gameObject.SetActive(!viewed);
		viewEnabled = true;
		SetShowPlaceholder(false);
	}

	private void SetupResourcesReceived()
	{
		bool viewed = notice.timestamp <= Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp;

		title.text = "Resources Received!";
		if (!viewed)
		{
			icon.sprite = uiAsset.activity.loot;
			title.color = colorAsset.titleNormal;
		}
		else
		{
			icon.sprite = uiAsset.activity.lootDisabled;
			title.color = colorAsset.textMinor;
		}
		
		timestamp.text = notice.timestamp.TimestampToTimeSince();
		message.text = notice.message;

		badge.gameObject.SetActive(!viewed);
		viewEnabled = true;
		SetShowPlaceholder(false);
	}

	/// <summary>
	/// Unlike resources received, viewing stays off here, and OnViewButtonClicked has no branch for
	/// this type.
	/// </summary>
	private void SetupResourcesReturned()
	{
		bool viewed = notice.timestamp <= Singleton<NoticeStore>.Instance.lastViewedCombatTimestamp;

		title.text = "Resource March Returned";
		if (!viewed)
		{
			icon.sprite = uiAsset.activity.loot;
			title.color = colorAsset.titleNormal;
		}
		else
		{
			icon.sprite = uiAsset.activity.lootDisabled;
			title.color = colorAsset.textMinor;
		}
		
		timestamp.text = notice.timestamp.TimestampToTimeSince();
		message.text = notice.message;

		badge.gameObject.SetActive(!viewed);
		viewEnabled = false;
		SetShowPlaceholder(false);
	}

	/// <summary>
	/// Rally combats re-render as soon as they appear, because offensive reinforcement rows only
	/// need the combat to exist. Other combats re-render only once completed.
	/// </summary>
	private void OnCombatUpdate(Combat oldValue, Combat newValue)
	{
		if (newValue != null && (newValue.IsRallyCombat || newValue.completed) && notice != null)
		{
			Setup(notice);
		}
	}

	/// <summary>
	/// Any non-null scout result re-renders the row, matching SetupScout's rule that any stored
	/// result is available.
	/// </summary>
	private void OnScoutUpdate(ScoutResult oldValue, ScoutResult newValue)
	{
		if (newValue != null && notice != null)
		{
			Setup(notice);
		}
	}

	private void OnGatheringUpdate(ResourceGathering oldValue, ResourceGathering newValue)
	{
		if (newValue != null && notice != null)
		{
			Setup(notice);
		}
	}
	#endregion

	/// <summary>
	/// Both the caller's value and viewEnabled must be true. When disabled, the arrow is drawn at
	/// half alpha and the button cannot be clicked.
	/// </summary>
	private void SetViewEnabled(bool enabled)
	{
		enabled &= viewEnabled;
		arrow.color = enabled ? Color.white : new Color(1.0f, 1.0f, 1.0f, 0.5f);
		viewButton.interactable = enabled;
	}

	/// <summary>
	/// The content and placeholder objects are toggled as a pair. The isPlaying checks keep the
	/// rotation animation from being restarted or stopped twice.
	/// </summary>
	private void SetShowPlaceholder(bool show)
	{
		if (show)
		{
			content.SetActive(false);
			placeholder.SetActive(true);
			if (rotation.isPlaying)
			{
				rotation.Stop();
			}
		}
		else
		{
			content.SetActive(true);
			placeholder.SetActive(false);
			if (!rotation.isPlaying)
			{
				rotation.Play();
			}
		}
	}
	
	#region Button Click Handlers
	/// <summary>
	/// The server request is sent only when the notice has a deletion handle. The notice is always
	/// removed from NoticeStore at once, without waiting for the server's answer.
	/// </summary>
	public void OnDeleteButtonClicked()
	{
		if (notice.deletionHandle != Notice.NULL)
		{
			RemoteFailureCallback<JObject> callback;
			switch (notice.type)
			{
				case NoticeType.COMBAT:
					callback = KrakenUtility.GetDefaultFailureCallback();
					CombatManager.RemoveResultNotice(notice.deletionHandle, notice.combatInstanceId, null, null, onFailureCallback: callback);
					break;
				case NoticeType.SCOUT:
					// Each typed case passes its own instance id in its position among the three
					// id arguments and leaves the other two null.
					CombatManager.RemoveResultNotice(notice.deletionHandle, null, notice.scoutInstanceId, null, onFailureCallback: KrakenUtility.GetDefaultFailureCallback());
					break;
				case NoticeType.GATHERING:
					callback = KrakenUtility.GetDefaultFailureCallback();
					CombatManager.RemoveResultNotice(notice.deletionHandle, null, null, notice.gatheringInstanceId, onFailureCallback: callback);
					// Gathering deletion also drops the cached gathering result from the local
					// store.
					if (Singleton<CombatStore>.Instance.gatheringResults.ContainsKey(notice.gatheringInstanceId))
					{
						Singleton<CombatStore>.Instance.gatheringResults.Remove(notice.gatheringInstanceId);
					}
					break;
				case NoticeType.OFFENSIVE_REINFORCEMENT:
				case NoticeType.DEFENSIVE_REINFORCEMENT:
				case NoticeType.RESOURCES_RECEIVED:
				case NoticeType.RESOURCES_RETURNED:
				default:
					callback = KrakenUtility.GetDefaultFailureCallback();
					CombatManager.RemoveResultNotice(notice.deletionHandle, onFailureCallback: callback);
					break;
			}
		}

		Singleton<NoticeStore>.Instance.notices.Remove(notice.id);
	}

	/// <summary>
	/// The order of checks matters. Offensive reinforcement is kept out of the first branch so its
	/// combat goes to the reinforcement dialog instead of the battle report. A type with no
	/// matching branch and nothing cached opens nothing.
	/// </summary>
	public void OnViewButtonClicked()
	{
		if (combat != null && notice.type != NoticeType.OFFENSIVE_REINFORCEMENT)
		{
			KrakenScreenController.Instance.ShowDialog<BattleReportDialogController>(combat, notice);
		}
		else if (scout != null)
		{
			KrakenScreenController.Instance.ShowDialog<ScoutReportDialogController>(scout, notice);
		}
		else if (gathering != null)
		{
			KrakenScreenController.Instance.ShowDialog<GatheringReportDialogController>(gathering, notice);
		}
		else if (notice.type == NoticeType.SCOUTED)
		{
			KrakenScreenController.Instance.ShowDialog<ScoutedReportDialogController>(notice);
		}
		else if (notice.type == NoticeType.OFFENSIVE_REINFORCEMENT)
		{
			KrakenScreenController.Instance.ShowDialog<ReinforcementReportDialogController>(notice, combat);
		}
		else if (notice.type == NoticeType.DEFENSIVE_REINFORCEMENT)
		{
			KrakenScreenController.Instance.ShowDialog<ReinforcementReportDialogController>(notice);
		}
		else if (notice.type == NoticeType.RESOURCES_RECEIVED)
		{
			KrakenScreenController.Instance.ShowDialog<ResourceReportDialogController>(notice);
		}
	}

	/// <summary>
	/// Returns the id of the report still missing or incomplete, or null when it is available or no
	/// notice is set. Only the first non-NULL id, checked as combat then scout then gathering, is
	/// considered. For example, combat id 42 stored with completed false returns 42.
	/// </summary>
	private int? GetUnavailableReportInstanceId()
	{
		int? instanceId = null;
		if (notice != null)
		{
			if (notice.combatInstanceId != Notice.NULL)
			{
				Combat combat;
				if (!Singleton<CombatStore>.Instance.combatResults.TryGetValue(notice.combatInstanceId, out combat) || combat == null || !combat.completed)
				{
					instanceId = notice.combatInstanceId;
				}
			}
			else if (notice.scoutInstanceId != Notice.NULL)
			{
				ScoutResult result;
				if (!Singleton<CombatStore>.Instance.scoutResults.TryGetValue(notice.scoutInstanceId, out result) || result == null)
				{
					instanceId = notice.scoutInstanceId;
				}
			}
			else if (notice.gatheringInstanceId != Notice.NULL)
			{
				ResourceGathering result;
				if (!Singleton<CombatStore>.Instance.gatheringResults.TryGetValue(notice.gatheringInstanceId, out result) || result == null || !result.completed)
				{
					instanceId = notice.gatheringInstanceId;
				}
			}
		}
		return instanceId;
	}

	/// <summary>
	/// Runs directly from the Setup methods and by name through Invoke for retries. It tests the
	/// ids in the same order as GetUnavailableReportInstanceId, so the request type matches the id
	/// returned.
	/// </summary>
	private void GetReportData()
	{
		int? instanceId = GetUnavailableReportInstanceId();
		if (instanceId.HasValue)
		{
			if (notice.combatInstanceId != Notice.NULL)
			{
				CombatManager.GetCombat(instanceId.Value, OnGetReportDataSuccess, KrakenUtility.GetDefaultFailureCallback(failCallbackData: OnGetReportDataFailure));
			}
			else if (notice.scoutInstanceId != Notice.NULL)
			{
				CombatManager.GetScout(instanceId.Value, OnGetReportDataSuccess, KrakenUtility.GetDefaultFailureCallback(failCallbackData: OnGetReportDataFailure));
			}
			else if (notice.gatheringInstanceId != Notice.NULL)
			{
				CombatManager.GetGathering(instanceId.Value, OnGetReportDataSuccess, KrakenUtility.GetDefaultFailureCallback(failCallbackData: OnGetReportDataFailure));
			}
		}
	}

	/// <summary>
	/// The response body is not read here; the store is checked again instead. The pending retry is
	/// cancelled first so that only one is ever queued. If the report is still unavailable,
	/// GetReportData is scheduled after backoff.Current seconds and the backoff is then advanced.
	/// </summary>
	private void OnGetReportDataSuccess(JObject data)
	{
		CancelInvoke(GetReportDataInvokeString);
		if (GetUnavailableReportInstanceId().HasValue)
		{
			Invoke(GetReportDataInvokeString, backoff.Current);
			backoff.MoveNext();
		}
	}

	/// <summary>
	/// After logging, a failure takes the same re-check and retry path as a success, so failed
	/// requests are retried with the same backoff.
	/// </summary>
	private void OnGetReportDataFailure(JObject data, string message)
	{
		Logging.LogError("Error getting report data {0}", message);
		OnGetReportDataSuccess(data);
	}
	#endregion

	/// <summary>
	/// Marked serializable so Unity can store and edit the read and unread sprite pair in the
	/// inspector.
	/// </summary>
	[System.Serializable]
	public class CombatIcon
	{
		public Sprite unread;
		public Sprite read;
	}
}
