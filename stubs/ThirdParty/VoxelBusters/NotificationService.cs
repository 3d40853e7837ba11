// Stand-in for VoxelBusters' NotificationService: keeps scheduled local notifications in memory and registers for remote ones with a stand-in device token.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace VoxelBusters.NativePlugins
{
	[Flags]
	public enum NotificationType
	{
		None = 0,
		Badge = 1,
		Sound = 2,
		Alert = 4
	}

	public class NotificationService
	{
		public delegate void RegisterForRemoteNotificationCompletion(string deviceToken, string error);
		public delegate void ReceivedNotificationResponse(CrossPlatformNotification notification);

		/// <summary>The token handed out on remote registration; there is no push service behind it.</summary>
		public const string StandInDeviceToken = "stand-in-device-token";

		public static event RegisterForRemoteNotificationCompletion DidFinishRegisterForRemoteNotificationEvent;
		public static event ReceivedNotificationResponse DidLaunchWithLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidLaunchWithRemoteNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveLocalNotificationEvent;
		public static event ReceivedNotificationResponse DidReceiveRemoteNotificationEvent;

		private readonly Dictionary<string, CrossPlatformNotification> scheduled = new Dictionary<string, CrossPlatformNotification>();
		private NotificationType enabledTypes = NotificationType.None;
		private int nextId;

		/// <summary>The local notifications waiting to fire, by the id ScheduleLocalNotification gave.</summary>
		public IDictionary<string, CrossPlatformNotification> ScheduledNotifications { get { return scheduled; } }

		/// <summary>The kinds of notification the user allowed: those the app registered for (the user says yes).</summary>
		public NotificationType EnabledNotificationTypes()
		{
			return enabledTypes;
		}

		public void RegisterNotificationTypes(NotificationType types)
		{
			enabledTypes = types;
		}

		/// <summary>Answers on the next frame with the stand-in device token.</summary>
		public void RegisterForRemoteNotifications()
		{
			EngineLoop.Post(() =>
			{
				var handler = DidFinishRegisterForRemoteNotificationEvent;
				if (handler != null) handler(StandInDeviceToken, null);
			});
		}

		public void UnregisterForRemoteNotifications()
		{
		}

		public string ScheduleLocalNotification(CrossPlatformNotification notification)
		{
			string id = (++nextId).ToString();
			scheduled[id] = notification;
			return id;
		}

		public void CancelLocalNotification(string notificationID)
		{
			if (notificationID != null) scheduled.Remove(notificationID);
		}

		public void CancelAllLocalNotification()
		{
			scheduled.Clear();
		}

		/// <summary>Clears delivered notifications from the notification centre (there is none).</summary>
		public void ClearNotifications()
		{
		}
	}
}
