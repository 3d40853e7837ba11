/*
 * Lists the services an account can be linked with. The JALMELIO ID option opens the login dialog
 * and passes true as its argument. The error text starts hidden.
 */
using UnityEngine;
using TMPro;
using Newtonsoft.Json.Linq;

public class LinkServiceSelectionDialogController : KrakenDialogController
{
    public TMP_Text errorMessage;

    bool isLogin;

    protected override void Start()
    {
        base.Start();
        errorMessage.gameObject.SetActive(false);
    }

    public void OnJalmelioIdLoginClicked()
    {
        ActiveKrakenScreenController.Instance.ShowDialog<JalmelioIdLoginDialogController>(true);
    }
}
