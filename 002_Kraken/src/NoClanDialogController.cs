/*
 * Opens the clan join dialog through KrakenScreenController when FindClan runs.
 */
using UnityEngine;

public class NoClanDialogController : MonoBehaviour {

    public void FindClan() {
        KrakenScreenController.Instance.ShowDialog<ClanJoinDialogController>();
    }

}
