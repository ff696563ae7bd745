using System;
using System.Runtime.InteropServices;

namespace App.Device
{
	internal sealed class NotificationApi
	{
		[DllImport("coredll.dll", EntryPoint = "CeSetUserNotificationEx", SetLastError = true)]
		public static extern IntPtr SetUserNotification(IntPtr handle, ref UserNotification notification, IntPtr userNotification);

		[DllImport("coredll.dll", EntryPoint = "CeClearUserNotification")]
		public static extern bool ClearUserNotification(IntPtr handle);

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct UserNotification
		{
			public uint NotificationId;

			public uint NotificationType;

			public uint NotificationFlags;

			public unsafe char* Title;

			public unsafe char* Message;

			public DeviceState.Kernel.SystemTime StartTime;

			public DeviceState.Kernel.SystemTime Duration;
		}

		public struct NotificationInfo
		{
			public uint Id;

			public unsafe char* Title;

			public unsafe char* Text;

			public unsafe char* Sound;

			public uint Flags;

			public uint Priority;
		}

		public const uint NotifyFlagOne = 1u;

		public const uint NotifyFlagTwo = 2u;

		public const uint NotifyFlagThree = 3u;

		public const uint NotifyFlagFour = 4u;

		public const uint NotifyNone = 0u;

		public const uint NotifyOne = 1u;

		public const uint NotifyTwo = 2u;

		public const uint NotifyThree = 3u;

		public const uint NotifyFour = 4u;

		public const uint NotifyFive = 5u;

		public const uint NotifySix = 6u;

		public const uint NotifySeven = 7u;

		public const uint NotifyEight = 8u;

		public const uint NotifyNine = 9u;

		public const uint NotifyTen = 10u;

		public const uint NotifyEleven = 11u;

		public const uint NotifyTwelve = 12u;

		private NotificationApi()
		{
		}
	}
}
