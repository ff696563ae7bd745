/*
 * Answers device connectivity questions using registry DWORD values and the telephony line API.
 * The registry checks read one value each and report false when the read fails. IsNetworkAvailable
 * opens a line through OpenConnection, queries its equipment state, and closes every handle it
 * opened.
 */
using System;
using System.Runtime.InteropServices;
namespace Common
{
	public sealed class NetworkState
	{
		private NetworkState()
		{
		}

		public static bool IsNetworkAvailable()
		{
			return NetworkState.IsConnected();
		}

		public static bool IsPhoneActive()
		{
			uint num = 0u;
			bool result = false;
			// Only the bit tested below matters; other bits in Status are ignored, and a failed
			// read leaves the result false.
			if (RegistryHelper.GetDwordValue((UIntPtr)2147483650u, "System\\State\\Phone", "Status", ref num))
			{
				if ((num & 512u) == 512u)
				{
					result = true;
				}
			}
			return result;
		}

		public static bool IsDeviceCradled()
		{
			uint num = 0u;
			// Any nonzero Cradled value counts, unlike the bit tests in the other registry checks.
			return RegistryHelper.GetDwordValue((UIntPtr)2147483650u, "System\\State\\Hardware", "Cradled", ref num) && num > 0u;
		}

		public static bool IsWifiEnabled()
		{
			uint num = 0u;
			return RegistryHelper.GetDwordValue((UIntPtr)2147483650u, "System\\State\\Hardware", "WiFi", ref num) && (num & 16u) == 16u;
		}

		private static bool IsConnected()
		{
			IntPtr hManager = IntPtr.Zero;
			IntPtr hConnection = IntPtr.Zero;
			int num = 0;
			bool result = false;
			try
			{
				// Each later step runs only after a zero return, so a failure at any stage yields
				// false.
				num = NetworkState.OpenConnection(ref hManager, ref hConnection);
				if (num == 0)
				{
					uint num2 = 0u;
					uint num3 = 0u;
					num = global::Catalog.CellularLine.LineGetEquipmentState(hConnection, ref num2, ref num3);
					if (num == 0)
					{
						result = (num3 == 2u);
					}
				}
			}
			finally
			{
				// Handles are released in reverse order of opening, and handles still zero after a
				// failed open are skipped.
				if (hConnection != IntPtr.Zero)
				{
					global::Catalog.Tapi.LineClose(hConnection);
				}
				if (hManager != IntPtr.Zero)
				{
					global::Catalog.Tapi.LineShutdown(hManager);
				}
			}
			return result;
		}

		/// <summary>
		/// Runs initialize, version negotiation and line open in order, each only after the
		/// previous call returned zero, and returns the first nonzero code or 0.
		/// </summary>
		internal static int OpenConnection(ref IntPtr manager, ref IntPtr connection)
		{
			global::Catalog.Tapi.LineInitializeExParams bx = default(global::Catalog.Tapi.LineInitializeExParams);
			bx.dwTotalSize = (uint)Marshal.SizeOf(typeof(global::Catalog.Tapi.LineInitializeExParams));
			bx.dwOptions = 2u;
			uint num = 0u;
			uint num2 = 131074u;
			int num3 = 0;
			num3 = global::Catalog.Tapi.LineInitializeEx(ref manager, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref num, ref num2, ref bx);
			uint num4 = 0u;
			global::Catalog.Tapi.LineExtensionId bz = default(global::Catalog.Tapi.LineExtensionId);
			if (num3 == 0)
			{
				// The version negotiated into num4 is the one that LineOpen receives.
				num3 = global::Catalog.Tapi.LineNegotiateApiVersion(manager, 0u, 0u, 4294967295u, ref num4, ref bz);
			}
			global::Catalog.Tapi.LineCallParams ca = default(global::Catalog.Tapi.LineCallParams);
			ca.dwTotalSize = (uint)Marshal.SizeOf(typeof(global::Catalog.Tapi.LineCallParams));
			if (num3 == 0)
			{
				num3 = global::Catalog.Tapi.LineOpen(manager, 0u, ref connection, num4, 0u, 0u, 1u, 0u, ref ca);
			}
			return num3;
		}
	}
}
