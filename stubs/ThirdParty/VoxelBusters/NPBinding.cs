// Stand-in for VoxelBusters Native Plugins' NPBinding: the entry point to the notification service and the app utilities.
namespace VoxelBusters.NativePlugins
{
	public static class NPBinding
	{
		private static readonly NotificationService notificationService = new NotificationService();
		private static readonly Utility utility = new Utility();

		public static NotificationService NotificationService { get { return notificationService; } }
		public static Utility Utility { get { return utility; } }
	}

	public class Utility
	{
		/// <summary>The number shown on the app icon (kept, as there is no icon).</summary>
		public int ApplicationIconBadgeNumber { get; private set; }

		public void SetApplicationIconBadgeNumber(int badgeNumber)
		{
			ApplicationIconBadgeNumber = badgeNumber;
		}
	}
}
