using System;
using System.Runtime.InteropServices;

namespace Commands
{
	internal sealed class ShellApi
	{
		[DllImport("aygshell", EntryPoint = "SHCloseApps")]
		public static extern bool CloseApps(uint memoryNeeded);

		[DllImport("aygshell.dll", EntryPoint = "#155")]
		public static extern int ActivateApp(ref ActivationInfo info);

		[DllImport("aygshell.dll", EntryPoint = "SHRecognizeGesture")]
		public static extern uint RecognizeGesture(GestureInfo info);

		[DllImport("aygshell.dll", EntryPoint = "#158")]
		public static extern int ActivateAppWithInfo(uint flags, ref ActivationInfo info);

		[DllImport("aygshell.dll", EntryPoint = "#157")]
		public static extern int QueryAppState(ref Guid classId, uint flags);

		[DllImport("aygshell.dll", EntryPoint = "DMProcessConfigXML", CharSet = CharSet.Unicode)]
		public static extern uint ProcessConfigXml(string configXml, uint flags, out IntPtr result);

		public enum ShellMessage
		{
			GestureStarted = 433,
			GestureEnded
		}

		public struct ConfigEntry
		{
			public unsafe char* ConfigText;

			public SizePair ConfigSize;
		}

		[StructLayout(LayoutKind.Sequential)]
		public class GestureInfo
		{
			public uint Flags;

			public IntPtr WindowHandle = IntPtr.Zero;

			public int ResultType;

			public int GestureId;

			public uint ArgumentSize;
		}

		public struct ActivationInfo
		{
			public uint Size;

			public uint Mask;

			public int Flags;

			public uint Verb;

			public IntPtr Instance;

			public uint Style;

			public Guid ClassGuid;

			public IntPtr Hotkey;

			public unsafe char* AppName;

			public unsafe char* Arguments;

			public int ShowCommand;

			public ConfigEntry Minimum;

			public ConfigEntry Maximum;

			public unsafe char* Title;

			public unsafe char* Directory;
		}

		public struct SizePair
		{
			public uint Width;

			public uint Height;
		}

		public const uint FlagLz = 8u;

		public const uint TimeoutMs = 1000u;

		public const uint FlagMb = 1u;

		public const uint FlagMc = 2u;

		public const uint FlagMd = 8u;

		public const uint FlagC = 16u;

		public const uint FlagD = 1u;

		public const uint FlagDLower = 2u;

		public const uint Flag4 = 4u;

		public const uint FlagE = 8u;

		public const uint FlagF = 16u;

		public const uint Flag32 = 32u;

		public const uint Flag64 = 64u;

		public const uint Flag128 = 128u;

		public const uint Flag256 = 256u;

		public const uint Flag512 = 512u;

		public const uint FlagNone = 0u;

		public const uint FlagI = 1u;

		public const uint FlagJ = 2u;

		public const uint FlagJLower = 4u;

		public const uint FlagK = 8u;

		public const int ShowMode = 2;

		public const uint FlagKLower = 1u;

		public const uint FlagL = 2u;

		public const uint FlagLLower = 8u;

		public const uint FlagM = 16u;

		public const uint FlagMLower = 32u;

		public const uint FlagN = 64u;

		public const uint FlagNLower = 128u;

		public const uint Flag256Upper = 256u;

		public const uint Flag512Upper = 512u;

		public const uint Flag1024 = 1024u;

		private ShellApi()
		{
		}
	}
}
