using System;
using System.Runtime.InteropServices;

namespace App.Process
{
	internal sealed class TelephonyLineApi
	{
		[DllImport("cellcore.dll", EntryPoint = "lineGetGeneralInfo")]
		public static extern int GetGeneralInfo(IntPtr lineHandle, byte[] buffer);

		[DllImport("cellcore.dll", EntryPoint = "lineGetCurrentSystemType")]
		public static extern int GetCurrentSystemType(IntPtr lineHandle, ref uint systemType);

		[DllImport("cellcore.dll", EntryPoint = "lineGetRadioPresence")]
		public static extern int GetRadioPresence(IntPtr lineHandle, ref uint presence);

		[DllImport("cellcore.dll", EntryPoint = "lineGetEquipmentState")]
		public static extern int GetEquipmentState(IntPtr lineHandle, ref uint state, ref uint supportedStates);

		public const uint LineFlagNone = 0u;

		public const uint LineFlagOne = 1u;

		public const uint LineFlagTwo = 2u;

		public const uint LineFlagFour = 4u;

		public const uint LineFlagEight = 8u;

		public const uint LineFlagSixteen = 16u;

		public const uint LineFlagD = 1u;

		public const uint LineFlagDLower = 2u;

		public const uint LineStateE = 1u;

		public const uint LineStateELower = 2u;

		public const uint LineStateF = 3u;

		private TelephonyLineApi()
		{
		}
	}
}
