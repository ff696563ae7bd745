using System;
using System.Runtime.InteropServices;
using System.Text;

namespace App.Shell
{
	internal sealed class ShellFileApi
	{
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct ShellExecuteInfo
		{
			public uint ExecuteSize;

			public uint ExecuteMask;

			public IntPtr ExecuteHwnd;

			public IntPtr ExecuteVerb;

			public IntPtr ExecuteFile;

			public IntPtr ExecuteParameters;

			public IntPtr ExecuteDirectory;

			public int ExecuteShowCmd;

			public IntPtr ExecuteInstance;

			public IntPtr ExecuteClass;

			public IntPtr ExecuteClassKey;

			public IntPtr ExecuteHotkey;

			public uint ExecuteIcon;

			public IntPtr ExecuteMonitor;

			public IntPtr ExecuteProcess;
		}

		public const uint ShFileFlag256 = 256u;

		public const uint ShFileFlag512 = 512u;

		public const uint ShFileFlag1024 = 1024u;

		public const uint ShFileFlag2048 = 2048u;

		public const uint ShFileFlag16384 = 16384u;

		public const uint ShFileFlagZero = 0u;

		public const uint ShFileFlagOne = 1u;

		public const uint ShFileFlag16 = 16u;

		public const uint ShFileFlagEight = 8u;

		public const int IconSizeSmall = 1;

		public const int IconSizeLarge = 32;

		public const int AttributeFlag = 64;

		public const int TypeFlag = 1024;

		public const int NoFlags = 0;

		public const int ViewSix = 6;

		public const int ViewTwenty = 20;

		public const int ViewFive = 5;

		public const int ViewTwo = 2;

		public const int ViewSeven = 7;

		public const int ViewThirtySix = 36;

		public const int ViewThirtyEight = 38;

		[DllImport("coredll", EntryPoint = "SHGetFileInfo")]
		public static extern uint GetFileInfo(string path, uint attributes, byte[] fileInfo, uint fileInfoSize, uint flags);

		[DllImport("coredll", EntryPoint = "ShellExecuteEx")]
		public static extern int ExecuteShell(ref ShellExecuteInfo info);

		[DllImport("coredll", EntryPoint = "SHGetSpecialFolderPath")]
		public static extern bool GetSpecialFolderPath(IntPtr owner, StringBuilder path, int folder, bool create);

		private ShellFileApi()
		{
		}
	}
}
