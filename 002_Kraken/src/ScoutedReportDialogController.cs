/*
 * Shows a notice that the player was scouted. The Notice passed to Setup supplies the timestamp
 * and the scouting player's name, and the text colours the player with the defensive colour and
 * the scout with the offensive colour. When the dialog pops, the notice id is stored in
 * NoticeStore as the last closed one.
 */
using JALMELIO.Extension;
using JALMELIO.UI;
using TMPro;
using UnityEngine;

public class ScoutedReportDialogController : KrakenDialogController
{
	[Header("General")]
	public TMP_Text dateText;

	[Header("Banner")]
	public TMP_Text tagText;

	public TMP_Text usernameText;

	public TMP_Text descText;

	private Notice notice;

	private ColorAssetContainer colorAsset
	{
		get
		{
			return AssetContainerController.Instance.colorAsset;
		}
	}

	public override void Setup(params object[] args)
	{
		// A wrong argument count only logs the error, which leaves notice null, so OnPop then
		// skips the NoticeStore update.
		if (args.Length != 1)
		{
			JALMELIO.Utility.Logging.LogError("{0}: 1 parameters expected [(Notice) notice], got {1}", JALMELIO.Utility.Logging.GetLogPrefix(this), args.Length);
		}
		else
		{
			notice = (args[0] as Notice);
			dateText.text = KrakenUtility.TimestampToLocalTime(notice.timestamp);
			string label;
			string label2;
			KrakenUtility.FormatTagAndUsernameWithColor(notice.fromUsername, colorAsset.outlinedTextDefensive, colorAsset.outlinedTextOffensive, out label, out label2);
			tagText.text = label;
			usernameText.text = label2;
			descText.text = string.Format("<color=#{1}>You</color> were scouted by <color=#{2}>{0}</color>!", notice.fromUsername, colorAsset.outlinedTextDefensive.ToHex(), colorAsset.outlinedTextOffensive.ToHex());
		}
	}

	public override void OnPop()
	{
		if (notice != null)
		{
			Singleton<NoticeStore>.Instance.SetLastClosedId(notice.id);
			// Clearing notice keeps a second pop from recording the id again.
			notice = null;
		}
		base.OnPop();
	}
}
