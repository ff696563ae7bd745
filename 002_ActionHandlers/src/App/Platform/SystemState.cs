namespace App.Platform
{
	using RegistryHelper = global::Common.RegistryHelper;
	using System;
	using System.Runtime.InteropServices;
	using App.Device;
	using App.Process;

	/// <summary>
	/// Contains a set of useful device and OS specific functions.
	/// </summary>
	public sealed class SystemState
	{
		/// <summary>
		/// The HKEY_LOCAL_MACHINE registry root.
		/// </summary>
		private static readonly UIntPtr LocalMachine = new UIntPtr(0x80000002u);

		/// <summary>
		/// The registry key holding the hardware state.
		/// </summary>
		private const string HardwareStateKey = "System\\State\\Hardware";

		/// <summary>
		/// The registry key holding the phone state.
		/// </summary>
		private const string PhoneStateKey = "System\\State\\Phone";

		/// <summary>
		/// Determines if the telephony radio reports a busy state.
		/// </summary>
		public static bool IsDeviceBusy()
		{
			return CheckEquipmentState();
		}

		/// <summary>
		/// Opens a telephony line and checks the radio state reported for it.
		/// </summary>
		/// <returns>True if the radio state equals 2, false otherwise.</returns>
		private static bool CheckEquipmentState()
		{
			IntPtr lineApp = IntPtr.Zero;
			IntPtr line = IntPtr.Zero;
			
			int result;
			bool busy = false;

			try
			{
				result = InitializeTelephony(ref lineApp, ref line);

				if (result == 0)
				{
					uint equipmentState = 0;
					uint radioState = 0;
					result = TelephonyLineApi.GetEquipmentState(line, ref equipmentState, ref radioState);

					if (result == 0)
					{
						busy = (radioState == 2);
					}
				}

				return (busy);
			}
			finally
			{
				if (line != IntPtr.Zero)
				{
					TapiLineApi.CloseLine(line);
				}

				if (lineApp != IntPtr.Zero)
				{
					TapiLineApi.ShutdownLine(lineApp);
				}
			}
		}

		/// <summary>
		/// Initializes the telephony API and opens a line.
		/// </summary>
		/// <param name="lineApp">On exit, contains the telephony application handle.</param>
		/// <param name="line">On exit, contains the opened line handle.</param>
		/// <returns>Zero if successful, an error code otherwise.</returns>			
		internal static int InitializeTelephony(ref IntPtr lineApp, ref IntPtr line)
		{
			// Initialize the telephony API
			TapiLineApi.LineInitParams initParams;
			initParams = new TapiLineApi.LineInitParams();
			initParams.StructSize = (uint)Marshal.SizeOf(typeof(TapiLineApi.LineInitParams));
			initParams.Options = 2;

			uint deviceCount = 0;
			uint apiVersion = 0x00020002;

			int result = 0;

			result =
				TapiLineApi.
					InitializeLine(ref lineApp, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, ref deviceCount,
						ref apiVersion, ref initParams);

			// Negotiate the API version
			uint negotiatedVersion = 0;
			TapiLineApi.LineNegotiateParams extensionId;
			extensionId = new TapiLineApi.LineNegotiateParams();

			if (result == 0)
			{
				result = TapiLineApi.NegotiateApiVersion(lineApp, 0, 0, System.UInt32.MaxValue, ref negotiatedVersion, ref extensionId);
			}

			TapiLineApi.LineOpenParams openParams;
			openParams = new TapiLineApi.LineOpenParams();
			openParams.OpenSize = (uint)Marshal.SizeOf(typeof(TapiLineApi.LineOpenParams));

			// Open the line
			if (result == 0)
			{
				result = TapiLineApi.OpenLine(lineApp, 0, ref line, negotiatedVersion, 0, 0, 1, 0, ref openParams);
			}

			return (result);
		}

		private SystemState()
		{
		}

		/// <summary>
		/// Checks whether the device is cradled.
		/// </summary>
		/// <returns>True if the device is cradled, false otherwise.</returns>
		public static bool IsCradled()
		{
			uint value = 0;

			if (RegistryHelper.GetDwordValue(LocalMachine, HardwareStateKey, "Cradled", ref value) && value != 0)
			{
				return (true);
			}

			return (false);
		}

		/// <summary>
		/// Checks whether the device is connected via Wi-Fi.
		/// </summary>
		/// <returns>True if the device is connected via Wi-Fi, false otherwise.</returns>
		public static bool IsWifiConnected()
		{
			uint value = 0;

			if (RegistryHelper.GetDwordValue(LocalMachine, HardwareStateKey, "WiFi", ref value) &&
				(value & 0x00000010) == 0x00000010)
			{
				return (true);
			}

			return (false);
		}

		/// <summary>
		/// Checks whether a phone call is in progress.
		/// </summary>
		/// <returns>True if a call is in progress, false otherwise.</returns>
		public static bool IsInCall()
		{
			uint value = 0;
			bool inCall = false;

			if (RegistryHelper.GetDwordValue(LocalMachine,
				PhoneStateKey, "Status", ref value) &&
				(value & 0x00000200) == 0x00000200)
			{
				inCall = true;
			}

			return (inCall);
		}
	}
}
