using System;
using UnityEngine;

/// <summary>
/// What a toast kind shows: title and body format strings for one toast, for a plural amount and
/// for a stack of toasts, an icon (given, or loaded from an asset channel by name) and a style.
/// A disabled definition drops its toasts.
/// </summary>
[Serializable]
public class ToastNotificationDefinition
{
    [Serializable]
    public class Strings
    {
        public string title;
        public string body;
    }

    public bool enabled = true;
    public ToastStyle style = ToastStyle.Default;

    public Sprite icon;
    public AssetChannel assetChannel = AssetChannel.None;
    public string assetName;

    public Strings singular = new Strings();
    public Strings plural = new Strings();
    public Strings stack = new Strings();
}
