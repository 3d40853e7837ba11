using System;
using JALMELIO.UI;
using UnityEngine;

/// <summary>
/// Screen base of the game: the dialog, modal, menu and popup stacks of BaseScreenController plus
/// the game's alert and confirmation shortcuts. The screen enabled last is the active one that
/// ActiveKrakenScreenController hands out (the splash screen at login, the main screen in game).
/// </summary>
public abstract class BaseKrakenScreenController : BaseScreenController
{
    private static BaseKrakenScreenController activeScreen;

    public static BaseKrakenScreenController ActiveScreen
    {
        get { return activeScreen; }
    }

    protected override void Awake()
    {
        base.Awake();
        activeScreen = this;
    }

    protected virtual void OnEnable()
    {
        activeScreen = this;
    }

    protected override void OnDestroy()
    {
        if (activeScreen == this)
        {
            activeScreen = null;
        }
        base.OnDestroy();
    }

    #region Alerts

    /// <summary>
    /// Shows the alert modal with an optional icon; the callback runs when the alert hides.
    /// </summary>
    public void ShowAlertModal(string title, string message, Sprite icon = null, Action callback = null, string buttonLabel = null)
    {
        ShowModal<AlertModalController>(title, message, icon, AlertButtonLabel(buttonLabel), callback);
    }

    /// <summary>
    /// Shows the alert modal whose icon is loaded by the given call (caller, on loaded).
    /// </summary>
    public void ShowAlertModalAsync(string title, string message, Action<object, Action<Sprite>> iconLoader = null, Action callback = null, string buttonLabel = null)
    {
        ShowModal<AlertModalController>(title, message, iconLoader, AlertButtonLabel(buttonLabel), callback);
    }

    /// <summary>
    /// Shows the alert modal with a 3D prefab (a building) loaded by the given call.
    /// </summary>
    public void ShowAlertModalAsyncWithPrefab(string title, string message, Action<object, Action<GameObject>> prefabLoader, Action callback = null, string buttonLabel = null)
    {
        ShowModal<AlertModalController>(title, message, prefabLoader, AlertButtonLabel(buttonLabel), callback);
    }

    /// <summary>
    /// Shows the confirmation modal; empty labels keep the modal's own defaults.
    /// </summary>
    public void ShowConfirmationModal(string title, string message, Sprite icon = null, Action continueCallback = null, Action cancelCallback = null, string continueLabel = null, string cancelLabel = null)
    {
        ShowModal<ConfirmationModalController>(title, message, icon, continueCallback, cancelCallback, continueLabel, cancelLabel);
    }

    private static string AlertButtonLabel(string buttonLabel)
    {
        return string.IsNullOrEmpty(buttonLabel) ? "OK" : buttonLabel;
    }

    #endregion
}
