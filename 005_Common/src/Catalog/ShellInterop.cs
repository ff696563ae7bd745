/*
 * Declares P/Invoke bindings for shell functions in coredll: file information lookup, process
 * launch through ShellExecuteEx and special folder path lookup, with the flag values each accepts.
 * The constructor is private, so the class only holds static members.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Catalog
{
  public sealed class ShellInterop
  {
        // SHGetFileInfo Flags
        public const uint SHGFI_ICON = 0x00000100;
        public const uint SHGFI_DISPLAYNAME = 0x00000200;
        public const uint SHGFI_TYPENAME = 0x00000400;
        public const uint SHGFI_ATTRIBUTES = 0x00000800;
        public const uint SHGFI_SYSICONINDEX = 0x00004000;
        /// <summary>
        /// LARGEICON is 0, so SHGFI_ICON yields a large icon whenever SHGFI_SMALLICON is left out.
        /// </summary>
        public const uint SHGFI_LARGEICON = 0x00000000;
        public const uint SHGFI_SMALLICON = 0x00000001;
        public const uint SHGFI_USEFILEATTRIBUTES = 0x00000010;
        public const uint SHGFI_PIDL = 0x00000008;

        // ShellExecuteEx fmask Members
        public const int SEE_MASK_CLASSNAME = 0x00000001;
        public const int SEE_MASK_HOTKEY = 0x00000020;
        public const int SEE_MASK_NOCLOSEPROCESS = 0x00000040;
        public const int SEE_MASK_FLAG_NO_UI = 0x00000400;

        // nShow 
        public const int SW_HIDE = 0;
        public const int SW_MINIMIZE = 6;

        // Constants for SHGetSpecialFolderPath
        // nFolder
        public const int CSIDL_FONTS = 0x00000014;
        public const int CSIDL_PERSONAL = 0x00000005;
        public const int CSIDL_PROGRAMS = 0x00000002;
        public const int CSIDL_STARTUP = 0x00000007;
        public const int CSIDL_WINDOWS = 0x00000024;
        public const int CSIDL_PROGRAM_FILES = 0x00000026;

		/// <summary>
		/// psfi is a raw buffer that receives the file information, and cbFileInfo must give its
		/// length in bytes so the native side stays within it.
		/// </summary>
		[DllImport("coredll", EntryPoint="SHGetFileInfo")]
		public static extern uint GetFileInfo(string pszPath,
            uint dwFileAttributes,
            byte[] psfi,
            uint cbFileInfo,
			uint uFlags);

        [DllImport("coredll", EntryPoint = "ShellExecuteEx")]
		public static extern int ShellExecuteEx(ref ShellExecuteInfo pExecInfo);

        /// <summary>
        /// lpszPath must already have room for a full path of MAX_PATH characters before the call;
        /// fCreate asks for the folder to be created if it is missing.
        /// </summary>
        [DllImport("coredll", EntryPoint = "SHGetSpecialFolderPath")]
        public static extern bool GetSpecialFolderPath(IntPtr hwndOwner,
            StringBuilder lpszPath, int nFolder, bool fCreate);

        private ShellInterop()
        {
        }

	/// <summary>
	/// Strings are held as IntPtr, so the caller must place them in unmanaged memory and free them
	/// afterwards. cbSize must be set to Marshal.SizeOf of this struct before calling
	/// ShellExecuteEx.
	/// </summary>
	public struct ShellExecuteInfo
	{
		public uint cbSize;
		public uint fMask;
		public IntPtr hwnd;
		public IntPtr lpVerb;
		public IntPtr lpFile;
		public IntPtr lpParameters;
		public IntPtr lpDirectory;
		public int nShow;
		public IntPtr hInstApp;
		public IntPtr lpIDList;
		public IntPtr lpClass;
		public IntPtr hkeyClass;
		public uint dwHotKey;
		public IntPtr hIcon;
		public IntPtr hProcess;
	}
  }
}
