/*
 * Declares coredll shell bindings for file information, launching programs and special folder
 * paths, plus the flag, show-window and folder-id constants passed to them.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Plugins
{
	internal sealed class ShellNative
	{
		/// <summary>
		/// Mirrors the native execute-info structure field by field in sequential order, so the
		/// fields must not be reordered. String fields are raw pointers that the caller pins, and
		/// Size must be set to Marshal.SizeOf before the call.
		/// </summary>
		public struct ShellExecuteInfo
		{
			public uint Size;

			public uint Mask;

			public IntPtr Window;

			public IntPtr Verb;

			public IntPtr File;

			public IntPtr Parameters;

			public IntPtr Directory;

			public int Show;

			public IntPtr InstanceApp;

			public IntPtr IdList;

			public IntPtr Class;

			public IntPtr ClassKey;

			public uint HotKey;

			public IntPtr Icon;

			/// <summary>
			/// Receives the new process handle only when Mask includes SeeMaskNoCloseProcess.
			/// </summary>
			public IntPtr Process;
		}

		public const uint ShgfiIcon = 256u;

		public const uint ShgfiDisplayName = 512u;

		public const uint ShgfiTypeName = 1024u;

		public const uint ShgfiAttributes = 2048u;

		public const uint ShgfiSysIconIndex = 16384u;

		/// <summary>
		/// Zero, so large icons are requested simply by leaving out ShgfiSmallIcon.
		/// </summary>
		public const uint ShgfiLargeIcon = 0u;

		public const uint ShgfiSmallIcon = 1u;

		public const uint ShgfiUseFileAttributes = 16u;

		public const uint ShgfiPidl = 8u;

		public const int SeeMaskClassName = 1;

		public const int SeeMaskHotKey = 32;

		public const int SeeMaskNoCloseProcess = 64;

		public const int SeeMaskFlagNoUi = 1024;

		public const int SwHide = 0;

		public const int SwMinimize = 6;

		public const int CsidlFonts = 20;

		public const int SwShow = 5;

		public const int CsidlPrograms = 2;

		public const int CsidlStartup = 7;

		public const int CsidlWindows = 36;

		public const int CsidlProgramFiles = 38;

		/// <summary>
		/// The caller supplies fileInfo with its length in fileInfoSize and reads the result from
		/// its bytes.
		/// </summary>
		[DllImport("coredll", EntryPoint = "SHGetFileInfo")]
		public static extern uint ShGetFileInfo(string path, uint fileAttributes, byte[] fileInfo, uint fileInfoSize, uint flags);

		/// <summary>
		/// Returns nonzero on success; info is passed by ref so that Process can be written back.
		/// </summary>
		[DllImport("coredll", EntryPoint = "ShellExecuteEx")]
		public static extern int ShellExecuteEx(ref ShellExecuteInfo info);

		/// <summary>
		/// path needs enough capacity for the folder path, and folder takes one of the Csidl
		/// values.
		/// </summary>
		[DllImport("coredll", EntryPoint = "SHGetSpecialFolderPath")]
		public static extern bool ShGetSpecialFolderPath(IntPtr owner, StringBuilder path, int folder, bool create);

		private ShellNative()
		{
		}
	}
}
