/*
 * Bundles one local notification's type, event id, text, delay and icon; the constructor defaults
 * delay to zero and icon to a fixed file name.
 */
using UnityEngine;

public struct LocalNotificationOptions {
    public LocalNotificationType type;
    public string text;
    public int delay;
    public int eventId;
    public string icon;
    public LocalNotificationOptions(LocalNotificationType type, int eventId, string text, int delay = 0, string icon = "app_icon.png") {
        this.type = type;
        this.eventId = eventId;
        this.text = text;
        this.delay = delay;
        this.icon = icon;
    }
}
