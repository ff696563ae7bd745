/*
 * Declares the Windows CE registry functions exported by coredll.dll, together with the value
 * types, access flags and predefined root-key handles they take. Each function returns 0 on
 * success and a Win32 error code otherwise. SetLastError lets callers read that code through
 * Marshal.GetLastWin32Error.
 */
namespace Common {
	using System;
	using System.Text;	
	using System.Windows.Forms;
	using System.Runtime.InteropServices;	

	internal sealed class NativeRegistry {
		/// <summary>
		/// The numbers match the Win32 registry types REG_NONE, REG_SZ, REG_BINARY and REG_DWORD;
		/// RegQueryValueEx also writes the type it finds into this enum.
		/// </summary>
		public enum ValueKind : uint {
			None = 0,
			String = 1,
			Binary = 3,
			Dword = 4,
		};

		// values describing how the registry should open the keys
		[Flags]
		public enum AccessRights : uint {
			None             = 0x00000000,
			QueryValue       = 0x00000001,
			SetValue         = 0x00000002,
			CreateSubKey     = 0x00000004,
			EnumerateSubKeys = 0x00000008,
			Notify           = 0x00000010,
			CreateLink       = 0x00000020,
		};

		/// <summary>
		/// Passed as dwOptions to RegCreateKeyEx to ask for a key with default behaviour.
		/// </summary>
		public const int NoOptions = 0;

		// Registry Open Commands
		public static readonly UIntPtr ClassesRootKey = new UIntPtr(0x80000000);
		public static readonly UIntPtr CurrentUserKey = new UIntPtr(0x80000001);
		public static readonly UIntPtr LocalMachineKey = new UIntPtr(0x80000002);
		public static readonly UIntPtr UsersKey = new UIntPtr(0x80000003);

		/// <summary>
		/// Private constructor, since the class only groups static declarations and constants.
		/// </summary>
		private NativeRegistry() {
		}

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegCreateKeyEx(UIntPtr hKey, string lpSubKey, uint Reserved, System.Text.StringBuilder lpClass, uint dwOptions, AccessRights samDesired, IntPtr lpSecurityAttributes, ref UIntPtr phkResult, ref uint lpdwDisposition);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegOpenKeyEx(UIntPtr hKey, string lpSubKey, uint Reserved, AccessRights samDesired, ref UIntPtr phkResult);

		/// <summary>
		/// Called first with a null buffer, this stores the needed byte count in lpcbData; a second
		/// call with a buffer of that size then reads the data.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegQueryValueEx(UIntPtr hKey, string lpValueName, IntPtr lpdwReserved, ref ValueKind lpType, byte[] lpData, ref uint lpcbData);

		/// <summary>
		/// cbData is a byte count, so for REG_SZ it must cover every UTF-16 character including the
		/// terminating null.
		/// </summary>
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegSetValueEx(UIntPtr hKey, string lpValueName, uint Reserved, ValueKind dwType, byte[] lpData, uint cbData);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegDeleteKey(UIntPtr hKey, string lpSubKey);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegDeleteValue(UIntPtr hKey, string lpValueName);

		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegFlushKey(UIntPtr hKey);
		
		[DllImport("coredll.dll", SetLastError=true)]
		public static extern int RegCloseKey(UIntPtr hKey);
	}
}
