/*
 * Shows which login services are linked to the account. Each time it is enabled, it requests link
 * info and hides every service row and the error text. On success every configured row is shown,
 * linked or unlinked according to the returned name. On failure only the error text is shown, and
 * the rows stay hidden.
 */
using UnityEngine;
using Newtonsoft.Json.Linq;

using JALMELIO;
using JALMELIO.Extension;
using TMPro;
using UnityEngine.UI;


public class SettingsAccountDetailsController : MonoBehaviour 
{
    /// <summary>
    /// Inspector settings for one service row: the channel it shows, its UI parts, its two text
    /// colours and the text shown while unlinked.
    /// </summary>
    [System.Serializable]
    public class Service
    {
        [Header("Service")]
        public Channel channel;

        [Header("UI")]
        public GameObject container;
        public Button iconButton;
        public Button textButton;
        public TMP_Text text;
        public GameObject disclosureIcon;
        public GameObject checkmarkIcon;

        [Header("Colors")]
        public Color unlinkedColor;
        public Color linkedColor;
        
        [Header("Default Strings")]
        public string signInText;
    }

    [Header("Configuration")]
    public Service[] services;

    [Header("UI")]
    public TMP_Text errorMessage;

    void OnEnable()
    {
        LinkManager.GetLinkDisplayInfo(OnGetLinkDisplayInfoSuccess, OnGetLinkDisplayInfoFailure);
        foreach (var service in services)
        {
            service.container.SetActive(false);
        }
        errorMessage.gameObject.SetActive(false);
    }

    void Start()
    {
    }

    void OnGetLinkDisplayInfoSuccess(LinkDisplayInfoPacket data)
    {
        foreach (var service in services)
        {
            // A null or empty name for the channel puts the row in the unlinked state.
            string name = data.userLinkInfo.GetValueOrNull(service.channel);
            UpdateServiceUI(service, name);
        }
    }

    void OnGetLinkDisplayInfoFailure(JObject data, string error)
    {
        errorMessage.gameObject.SetActive(true);
        errorMessage.text = error;
    }

    void UpdateServiceUI(Service service, string name)
    {
        service.container.SetActive(true);
        // A linked row shows the name, a checkmark and disabled buttons; an unlinked row turns
        // both buttons back on, since rows are refreshed on every enable.
        if (!string.IsNullOrEmpty(name))
        {
            service.text.text = name;
            service.text.color = service.linkedColor;
            service.checkmarkIcon.SetActive(true);
            service.disclosureIcon.SetActive(false);
            service.iconButton.interactable = false;
            service.textButton.interactable = false;
        }
        else
        {
            service.text.text = service.signInText;
            service.text.color = service.unlinkedColor;
            service.checkmarkIcon.SetActive(false);
            service.disclosureIcon.SetActive(true);
            service.iconButton.interactable = true;
            service.textButton.interactable = true;
        }
    }
}
