namespace Common {
	using System;
	using System.Text;	
	using System.Windows.Forms;
	using System.Runtime.InteropServices;
	
	public sealed class RegistryHelper {
		public static readonly UIntPtr DefaultRootKey = NativeRegistry.LocalMachineKey;

		private RegistryHelper() {
		}

		public static bool KeyExists(UIntPtr hRootKey, string lpszSubKey) {
			// define the key
			UIntPtr hKey = UIntPtr.Zero;

			try {
				// open the registry key
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// the key exists if it could be opened
				if (result != 0) {
					return false;
				}
				return true;
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}
		}

		public static bool TryCreateKey(UIntPtr hRootKey, string lpszSubKey) {
			// check the parameters
			if (hRootKey == UIntPtr.Zero || lpszSubKey == null) {
				return false;
			}

			// define the key
			UIntPtr hKey = UIntPtr.Zero;
			uint lpdwDisposition = 0;

			try {
				// create the registry key
				return (NativeRegistry.RegCreateKeyEx(hRootKey, lpszSubKey, 0, null, 0, NativeRegistry.AccessRights.None, IntPtr.Zero, ref hKey, ref lpdwDisposition) == 0);
			}
			finally {
				// cleanup the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}
		}
		
		public static bool DeleteKey(UIntPtr hRootKey, string lpszSubKey) {
			return (NativeRegistry.RegDeleteKey(hRootKey, lpszSubKey) == 0);
		}

		public static bool SetStringValue(UIntPtr hRootKey, string lpszSubKey, string lpszValueName, string lpszString) {
			// check params
			if (hRootKey == UIntPtr.Zero || lpszSubKey == null || lpszValueName == null || lpszString == null) {
				return false;
			}

			// define the key
			UIntPtr hKey = UIntPtr.Zero;

			try {
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// if the open failed then return
				if (result != 0) {
					return false;
				}

				// ensure the string is null terminated
				if (!lpszString.EndsWith("\0", StringComparison.Ordinal)) {
					lpszString = lpszString + "\0";
				}

				// create the buffer to write to the registry, remember that Strings are null terminated wide char strings
				byte[] buffer = Encoding.Unicode.GetBytes(lpszString);

				// now save the new key to the registry
				result = NativeRegistry.RegSetValueEx(hKey, lpszValueName, 0, NativeRegistry.ValueKind.String, buffer, (uint)(buffer.Length));

				// check the result
				if (result != 0) {
					return false;
				}
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}

			// all done
			return true;
		}

		public static bool SetDwordValue(UIntPtr hRootKey, string lpszSubKey, string lpszValueName, uint dwValue) {
			// check params
			if (hRootKey == UIntPtr.Zero || lpszSubKey == null || lpszValueName == null) {
				return false;
			}

			// define the key
			UIntPtr hKey = UIntPtr.Zero;

			try {
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// if the open failed then return
				if (result != 0) {
					return false;
				}

				// create a 4 byte buffer
				byte[] buffer = BitConverter.GetBytes(dwValue);

				// now save the new key to the registry
				result = NativeRegistry.RegSetValueEx(hKey, lpszValueName, 0, NativeRegistry.ValueKind.Dword, buffer, (uint)(buffer.Length));

				// check the result
				if (result != 0) {
					return false;
				}
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}

			// all done
			return true;
		}

		public static bool SetBinaryValue(UIntPtr hRootKey, string lpszSubKey, string lpszValueName, byte[] lpBuffer) {
			// check params
			if (hRootKey == UIntPtr.Zero || lpszSubKey == null || lpszValueName == null || lpBuffer == null) {
				return false;
			}

			// define the key
			UIntPtr hKey = UIntPtr.Zero;

			try {
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// if the open failed then return
				if (result != 0) {
					return false;
				}

				// now save the new key to the registry
				result = NativeRegistry.RegSetValueEx(hKey, lpszValueName, 0, NativeRegistry.ValueKind.Binary, lpBuffer, (uint)(lpBuffer.Length));

				// check the result
				if (result != 0) {
					return false;
				}
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}

			// all done
			return true;
		}

		public static bool GetStringValue(UIntPtr hRootKey, string lpszSubKey, string lpszValueName, ref string lpszString) {
			// define the key
			UIntPtr hKey = UIntPtr.Zero;

			try {
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// if the open failed then return
				if (result != 0) {
					return false;
				}

				// define some vars to do this
				byte[] buffer = null;
				uint buffSize = 0;
				NativeRegistry.ValueKind type = NativeRegistry.ValueKind.None;

				result = NativeRegistry.RegQueryValueEx(hKey, lpszValueName, IntPtr.Zero, ref type, null, ref buffSize);

				// check the result
				if (result != 0) {
					return false;
				}

				// ok now we can do the query
				type = NativeRegistry.ValueKind.None;
				buffer = new byte[buffSize];

				// Read the value
				result = NativeRegistry.RegQueryValueEx(hKey, lpszValueName, IntPtr.Zero, ref type, buffer, ref buffSize);

				// check the result
				if (result != 0) {
					return false;
				}

				// return the string
				lpszString = Encoding.Unicode.GetString(buffer, 0, (int)buffSize).TrimEnd('\0');

				// all done
				return true;
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}
		}

		public static bool GetDwordValue(UIntPtr hRootKey, string lpszSubKey, string lpszValueName, ref uint dwValue) {
			UIntPtr hKey = UIntPtr.Zero;

			try {
				// open the registry key
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// if the open failed then return
				if (result != 0) {
					return false;
				}

				// define some vars to do this
				byte[] buffer = null;
				uint buffSize = 0;
				NativeRegistry.ValueKind type = NativeRegistry.ValueKind.None;

				// do this so we can find the size
				result = NativeRegistry.RegQueryValueEx(hKey, lpszValueName, IntPtr.Zero, ref type, null, ref buffSize);

				// create a empty buffer
				buffer = new byte[Marshal.SizeOf(typeof(uint))];
				buffSize = (uint)(buffer.Length);

				// ok now we can do the query
				type = NativeRegistry.ValueKind.None;

				// Read the value
				result = NativeRegistry.RegQueryValueEx(hKey, lpszValueName, IntPtr.Zero, ref type, buffer, ref buffSize);

				// check the result
				if (result != 0) {
					return false;
				}

				// return the value
				dwValue = BitConverter.ToUInt32(buffer, 0);
				return true;
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}
		}

		public static bool DeleteValue(UIntPtr hRootKey, string lpszSubKey, string lpszValueName) {
			// open the key
			UIntPtr hKey = UIntPtr.Zero;

			try {
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.None, ref hKey);

				// if the open failed then return
				if (result != 0) {
					return false;
				}

				// now delete the value
				return NativeRegistry.RegDeleteValue(hKey, lpszValueName) == 0;
			}
			finally {
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}
		}

		public static bool SetStringValueAndFlush(UIntPtr hRootKey, string lpszSubKey, string lpszValueName, string lpszString) {
			// ensure the string is null terminated
			if (!lpszString.EndsWith("\0", StringComparison.Ordinal)) {
				lpszString = lpszString + "\0";
			}

			// define the key
			UIntPtr hKey = UIntPtr.Zero;

			// create the buffer to write to the registry, remember that Strings are null terminated wide char strings
			byte[] buffer = Encoding.Unicode.GetBytes(lpszString);

			try {
				// open the key
				int result = NativeRegistry.RegOpenKeyEx(hRootKey, lpszSubKey, 0, NativeRegistry.AccessRights.SetValue, ref hKey);

				// now save the new key to the registry
				result = NativeRegistry.RegSetValueEx(hKey, lpszValueName, 0, NativeRegistry.ValueKind.String, buffer, (uint)buffer.Length);

				// check the result
				if (result != 0) {
					return false;
				}
			}
			finally {
				FlushKey(hRootKey);
				// close the key
				if (hKey != UIntPtr.Zero) {
					NativeRegistry.RegCloseKey(hKey);
				}
			}

			// all done
			return true;
		}

		public static int FlushKey(UIntPtr hRootKey) {
			return NativeRegistry.RegFlushKey(hRootKey);
		}
	}
}
