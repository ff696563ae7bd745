using System;
using System.Runtime.InteropServices;

namespace App.Device
{
	internal sealed class TapiLineApi
	{
		[StructLayout(LayoutKind.Sequential)]
		public struct LineInitParams
		{
			public uint StructSize;

			public uint ApiVersion;

			public uint NumDevices;

			public uint Options;

			public IntPtr Handle;

			public uint Reserved;
		}

		public struct LineVersionRange
		{
			public uint VersionSize;

			public uint VersionLow;

			public uint VersionHigh;

			public uint VersionFlags;
		}

		public struct LineNegotiateParams
		{
			public uint NegotiateSize;

			public uint NegotiateLow;

			public uint NegotiateHigh;

			public uint NegotiateFlags;
		}

		public struct LineOpenParams
		{
			public uint OpenSize;

			public uint OpenFlagsA;

			public uint OpenFlagsB;

			public uint OpenFlagsC;

			public uint OpenMediaMode;

			public uint OpenMediaFlags;

			public uint OpenCallParams;

			public uint OpenCallFlags;

			public LineVersionRange OpenDeviceId;

			public uint Reserved01;

			public uint Reserved02;

			public uint Reserved03;

			public uint Reserved04;

			public uint Reserved05;

			public uint Reserved06;

			public uint Reserved07;

			public uint Reserved08;

			public uint Reserved09;

			public uint Reserved10;

			public uint Reserved11;

			public uint Reserved12;

			public uint Reserved13;

			public uint Reserved14;

			public uint Reserved15;

			public uint Reserved16;

			public uint Reserved17;

			public uint Reserved18;

			public uint Reserved19;

			public uint Reserved20;

			public uint Reserved21;

			public uint Reserved22;

			public uint Reserved23;

			public uint Reserved24;

			public uint Reserved25;

			public uint Reserved26;

			public uint Reserved27;

			public uint Reserved28;

			public uint Reserved29;

			public uint Reserved30;

			public uint Reserved31;

			public uint Reserved32;

			public uint Reserved33;
		}

		public const uint LineFlagsExt = 131074u;

		public const int LineVersionTwo = 2;

		public const uint LineOpenFlagOne = 1u;

		public const uint LineOpenFlagTwo = 2u;

		public const uint LineOpenFlagFour = 4u;

		public const uint LineOpenFlag16 = 16u;

		[DllImport("coredll.dll", EntryPoint = "lineInitializeEx")]
		public static extern int InitializeLine(ref IntPtr lineApp, IntPtr instance, IntPtr callback, IntPtr appName, ref uint deviceCount, ref uint apiVersion, ref LineInitParams parameters);

		[DllImport("coredll.dll", EntryPoint = "lineNegotiateAPIVersion")]
		public static extern int NegotiateApiVersion(IntPtr lineApp, uint deviceId, uint lowVersion, uint highVersion, ref uint apiVersion, ref LineNegotiateParams extensionId);

		[DllImport("coredll.dll", EntryPoint = "lineOpen")]
		public static extern int OpenLine(IntPtr lineApp, uint deviceId, ref IntPtr line, uint apiVersion, uint extVersion, uint callbackInstance, uint privileges, uint mediaModes, ref LineOpenParams callParams);

		[DllImport("coredll.dll", EntryPoint = "lineShutdown")]
		public static extern int ShutdownLine(IntPtr lineApp);

		[DllImport("coredll.dll", EntryPoint = "lineClose")]
		public static extern int CloseLine(IntPtr line);

		private TapiLineApi()
		{
		}
	}
}
