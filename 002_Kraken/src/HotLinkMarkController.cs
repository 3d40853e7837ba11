/*
 * A pooled, clickable mark laid over a link inside a chat message. Setup stores the menu, sender
 * id, link type and data and writes the label. Position sizes the mark to fit its label and places
 * it under a parent. OnLinkClicked acts on the type: coordinates move the realm camera, while
 * scout results and combats open report dialogs, fetching shared data from the server first when
 * only a shallow record is held.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using JALMELIO;

public class HotLinkMarkController : PoolableObject {
    public TMP_Text text;
    int? senderId;
    HotLinkMarkType type;
    object data;

    ChatMenuController chatMenu;
    RectTransform rectTransform;

    /// <summary>
    /// Bounds used to measure the label. The mark's width is the label's preferred width plus
    /// PADDING_HORIZONTAL, so a label 100 wide gives a mark 162 wide.
    /// </summary>
    static readonly Vector2 MAX_SIZE = new Vector2(389f, 41f);
    static readonly float PADDING_HORIZONTAL = 62f;

    public void Setup(ChatMenuController chatMenu, int? senderId, HotLinkMarkType type, object data) {
        base.Setup();
        rectTransform = GetComponent<RectTransform>();
        this.chatMenu = chatMenu;
        this.senderId = senderId;
        this.type = type;
        this.data = data;

        // COMBAT marks set no label here, so the text keeps whatever it already held.
        if (type == HotLinkMarkType.COORDINATE) {
            // For coordinate marks, data is an int array holding X and then Y.
            int[] coordinate = (int[])data;
            text.text = string.Format("X: {0} Y: {1}", coordinate[0], coordinate[1]);
        } else if (type == HotLinkMarkType.SCOUT_RESULT) {
            text.text = "View";
        }
    }

    public void Position(Transform parent, Vector2 pivot, Vector2 position) {
        // Only the width follows the label; the height keeps the current rect height.
        Vector2 preferredSize = text.GetPreferredValues(MAX_SIZE.x, MAX_SIZE.y);
        float width = preferredSize.x + PADDING_HORIZONTAL;

        rectTransform.SetParent(parent, false);
        rectTransform.sizeDelta = new Vector2(width, rectTransform.rect.height);
        rectTransform.pivot = pivot;
        rectTransform.anchoredPosition = position;
    }

    public void OnLinkClicked() {
        if (type == HotLinkMarkType.COORDINATE) {
            int[] coordinate = (int[])data;
            var nav = SingletonBehaviour<NavigationController>.Instance;
            // Centering the camera and closing the chat and realm menus happen in the callback,
            // after navigation to the realm has finished.
            nav.NavigateToRealm(null, () => {
                nav.realmCameraController.CenterAt(coordinate[0], coordinate[1]);
                KrakenScreenController.Instance.HideMenu<ChatMenuController>();
                KrakenScreenController.Instance.HideRealmMenu();
            });
        } else if (type == HotLinkMarkType.SCOUT_RESULT) {
            // A full ScoutResult opens straight away. Any other data is treated as a
            // ScoutResultShallow and fetched by id together with the sender id, while an activity
            // indicator shows on the chat menu.
            if (data.GetType() == typeof(ScoutResult))
            {
                KrakenScreenController.Instance.ShowDialog<ScoutReportDialogController>( data as ScoutResult, null);
            }
            else
            {
                ActivityIndicatorController.StartActivityIndicator(chatMenu.gameObject);
                CombatManager.GetSharedScoutResult((data as ScoutResultShallow).scoutInstanceId, senderId.Value, KrakenUtility.GetDefaultSuccessCallback<ScoutResult>(chatMenu.gameObject, (ScoutResult scout) =>
                {
                    KrakenScreenController.Instance.ShowDialog<ScoutReportDialogController>(scout, null);
                }), KrakenUtility.GetDefaultFailureCallback(chatMenu.gameObject));
            }
            
        } else if (type == HotLinkMarkType.COMBAT) {
            ActivityIndicatorController.StartActivityIndicator(chatMenu.gameObject);
            // Combats are always fetched by id with the sender id before the report dialog opens.
            CombatManager.GetSharedCombat((data as CombatShallow).combatInstanceId, senderId.Value, KrakenUtility.GetDefaultSuccessCallback<Combat>(chatMenu.gameObject, (Combat combat) =>
            {
                KrakenScreenController.Instance.ShowDialog<BattleReportDialogController>(combat, null, senderId.Value);
            }), KrakenUtility.GetDefaultFailureCallback(chatMenu.gameObject));
        }
    }
}
