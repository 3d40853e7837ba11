// Stand-in for VoxelBusters' CrossPlatformNotification: the content and timing of a local notification.
using System;
using System.Collections;

namespace VoxelBusters.NativePlugins
{
	public class CrossPlatformNotification
	{
		public string AlertBody { get; set; }
		public DateTime FireDate { get; set; }
		public IDictionary UserInfo { get; set; }
		public iOSSpecificProperties iOSProperties { get; set; }
		public AndroidSpecificProperties AndroidProperties { get; set; }

		public class iOSSpecificProperties
		{
		}

		public class AndroidSpecificProperties
		{
			public string ContentTitle { get; set; }
			public string TickerText { get; set; }
			public string LargeIcon { get; set; }
			public string Tag { get; set; }
		}
	}
}
