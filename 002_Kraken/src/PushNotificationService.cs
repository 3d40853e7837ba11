using System;
using System.Collections;
using System.Collections.Generic;
using JALMELIO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using VoxelBusters.NativePlugins;
using Logging = JALMELIO.Utility.Logging;

public class PushNotificationService {
    private static Dictionary<LocalNotificationType, Dictionary<int, string>> notifications =
        new Dictionary<LocalNotificationType, Dictionary<int, string>>();
    private static bool registered = false;

    public static bool IsGranted() {
        return (int)NPBinding.NotificationService.EnabledNotificationTypes() > 0;
    }

    public static bool IsEnabled() {
        return IsGranted() && PreferenceStore.Instance.notificationEnabled;
    }

    public static void SetEnabled(bool enabled) {
        PreferenceStore.Instance.notificationEnabled = enabled;
        UpdateRegistration(true);
    }

    public static void Register() {
        if (registered) {
            return;
        }
        registered = true;

        VoxelBusters.NativePlugins.NotificationService.DidFinishRegisterForRemoteNotificationEvent +=
            OnRemoteNotificationsRegistered;
        VoxelBusters.NativePlugins.NotificationService.DidLaunchWithLocalNotificationEvent += OnLaunchFromLocalNotification;
        VoxelBusters.NativePlugins.NotificationService.DidLaunchWithRemoteNotificationEvent += OnLaunchFromRemoteNotification;
        VoxelBusters.NativePlugins.NotificationService.DidReceiveLocalNotificationEvent += OnReceivedLocalNotification;
        VoxelBusters.NativePlugins.NotificationService.DidReceiveRemoteNotificationEvent += OnReceivedRemoteNotification;

        NPBinding.NotificationService.RegisterNotificationTypes(NotificationType.Alert | NotificationType.Badge | NotificationType.Sound);
        NPBinding.NotificationService.RegisterForRemoteNotifications();
    }

    public static void Unregister() {
        if (!registered) {
            return;
        }
        registered = false;

        VoxelBusters.NativePlugins.NotificationService.DidFinishRegisterForRemoteNotificationEvent -=
            OnRemoteNotificationsRegistered;
        VoxelBusters.NativePlugins.NotificationService.DidLaunchWithLocalNotificationEvent -= OnLaunchFromLocalNotification;
        VoxelBusters.NativePlugins.NotificationService.DidLaunchWithRemoteNotificationEvent -= OnLaunchFromRemoteNotification;
        VoxelBusters.NativePlugins.NotificationService.DidReceiveLocalNotificationEvent -= OnReceivedLocalNotification;
        VoxelBusters.NativePlugins.NotificationService.DidReceiveRemoteNotificationEvent -= OnReceivedRemoteNotification;

        NPBinding.NotificationService.UnregisterForRemoteNotifications();

        NPBinding.NotificationService.CancelAllLocalNotification();
        notifications.Clear();
    }

    public static void UpdateRegistration(bool promptIfNeeded) {
        if (IsGranted()) {
            if (PreferenceStore.Instance.notificationEnabled) {
                Register();
            }
            else {
                Unregister();
            }
        }
        else if (PreferenceStore.Instance.notificationEnabled && promptIfNeeded) {
            ShowGrantPrompt();
        }
    }

    private static void ShowGrantPrompt() {
        KrakenScreenController.Instance.conversationOverlayController.PauseConversation();
        Action<bool> callback = (confirmed) => {
            if (confirmed) {
                PreferenceStore.Instance.notificationEnabled = true;
                Register();
            }
            KrakenScreenController.Instance.conversationOverlayController.ResumeConversation();
        };
        FancyConfirmationModalController modal = KrakenScreenController.Instance.ShowModal<FancyConfirmationModalController>(
            "Turn Notifications On?",
            "Notifications are good for you, me, and all your little villager buddies down there. Do them a favour and turn these on.\n\nYou can always customize them later on in your settings.",
            "Not Now",
            "Yes!",
            callback
        );
        AssetBundleService.GetStoryCharacterAssetAsync(modal, "Quest_Giver_Olga", (characterAsset) => {
            if (characterAsset != null) {
                modal.SetSprite(characterAsset.questIcon);
            }
        });
    }

    public static bool IsScheduled(LocalNotificationType type) {
        return IsScheduled(type, 0);
    }

    public static bool IsScheduled(LocalNotificationType type, int eventId) {
        return notifications.ContainsKey(type) && notifications[type].ContainsKey(eventId);
    }

    public static void Schedule(LocalNotificationOptions options) {
        if (!registered) {
            return;
        }
        if (IsScheduled(options.type, options.eventId)) {
            Unschedule(options.type, options.eventId);
        }

        IDictionary userInfo = new Dictionary<string, string>();
        CrossPlatformNotification.iOSSpecificProperties iosProps = new CrossPlatformNotification.iOSSpecificProperties();
        CrossPlatformNotification.AndroidSpecificProperties androidProps =
            new CrossPlatformNotification.AndroidSpecificProperties();

        androidProps.ContentTitle = Application.productName;
        androidProps.TickerText = options.text;
        androidProps.LargeIcon = options.icon;
        androidProps.Tag = options.type.ToString() + "-" + options.eventId;

        CrossPlatformNotification notification = new CrossPlatformNotification();

        notification.AlertBody = options.text;
        notification.FireDate = DateTime.Now.AddSeconds(options.delay);
        notification.UserInfo = userInfo;
        notification.iOSProperties = iosProps;
        notification.AndroidProperties = androidProps;

        if (!notifications.ContainsKey(options.type)) {
            notifications[options.type] = new Dictionary<int, string>();
        }

        notifications[options.type][options.eventId] = NPBinding.NotificationService.ScheduleLocalNotification(notification);
    }

    public static void Unschedule(LocalNotificationType type) {
        Unschedule(type, 0);
    }

    public static void Unschedule(LocalNotificationType type, int eventId) {
        if (IsScheduled(type, eventId)) {
            var id = notifications[type][eventId];
            NPBinding.NotificationService.CancelLocalNotification(id);
            notifications[type].Remove(eventId);
        }
    }

    public static void UnscheduleAll(LocalNotificationType type) {
        if (notifications.ContainsKey(type)) {
            int[] keys = new int[notifications[type].Count];
            notifications[type].Keys.CopyTo(keys, 0);
            for (int i = 0; i < keys.Length; ++i) {
                var id = notifications[type][keys[i]];
                NPBinding.NotificationService.CancelLocalNotification(id);
            }
            notifications[type].Clear();
        }
    }

    public static void UnscheduleAll() {
        NPBinding.NotificationService.CancelAllLocalNotification();
        NPBinding.NotificationService.ClearNotifications();
        notifications.Clear();
    }

    public static void ClearIconBadge() {
        NPBinding.Utility.SetApplicationIconBadgeNumber(0);
    }

    public static void ClearNotifications() {
        NPBinding.NotificationService.ClearNotifications();
    }

    private static void OnLaunchFromLocalNotification(CrossPlatformNotification notification) {
    }

    private static void OnLaunchFromRemoteNotification(CrossPlatformNotification notification) {
    }

    private static void OnReceivedLocalNotification(CrossPlatformNotification notification) {
    }

    private static void OnReceivedRemoteNotification(CrossPlatformNotification notification) {
    }

    private static void OnKrakenRegistrationSuccess(JObject data) {
#if UNITY_IOS || UNITY_ANDROID
        Logging.Log("Registered Push Notifications with Kraken Server");
#endif
    }

    private static void OnKrakenRegistrationFailure(JObject data, string message) {
#if UNITY_IOS || UNITY_ANDROID
        Logging.LogError("Error when enabling push notifications: " + message);
#endif
    }

    private static void OnRemoteNotificationsRegistered(string deviceToken, string error) {
        if (String.IsNullOrEmpty(error)) {
#if UNITY_IOS
            PushNotificationManager.EnableAPNS(
#else
            PushNotificationManager.EnableGCM(
#endif
                deviceToken,
                new RemoteSuccessCallback<JObject>(OnKrakenRegistrationSuccess),
                new RemoteFailureCallback<JObject>(OnKrakenRegistrationFailure)
            );
        }
        else {
            Logging.LogError("Push Notifications Registration Error: {0}", error);
            KrakenScreenController.Instance.ShowAlertModal(
                "Uh oh",
                "Your villagers are anxious. To warn you of incoming attacks and important updates, enable notifications from Settings > Notifications > Heckfire."
            );
            var actionData = new Dictionary<string, object>() {
                { "error", error },
                { "token", deviceToken },
            };
            KrakenApplication.Instance.feedbackManager.SendDebugData("PushNotificationRegistration", actionData);
        }

    }
}
