namespace Common
{
	using System;
	using System.Text;
	using Catalog;
	using DeviceState;

	/// <summary>
	/// Identity of the device and of its phone line (TAPI general line info).
	/// </summary>
	public sealed class SystemIdentity
	{
		private const uint SPI_GETPLATFORMTYPE = 257;
		private const uint SPI_GETOEMINFO = 258;
		private const int Manufacturer = 0;
		private const int Revision = 2;
		private const int SerialNumber = 3;
		private const int SubscriberNumber = 4;

		private SystemIdentity()
		{
		}

		/// <summary>
		/// True when the device has a phone line.
		/// </summary>
		public static bool IsLicensed()
		{
			return ReadLineInfo(SerialNumber) != null;
		}

		public static string GetImsi()
		{
			return ReadLineInfo(SubscriberNumber);
		}

		/// <summary>
		/// The phone's IMSI, empty on a device without a phone line.
		/// </summary>
		public static string IsEvaluation()
		{
			string imsi = IsLicensed() ? GetImsi() : "";
			return imsi == null ? "" : imsi;
		}

		/// <summary>
		/// The phone's IMEI, null when it cannot be read.
		/// </summary>
		public static string GetDeviceId()
		{
			string imei = ReadLineInfo(SerialNumber);
			return imei == null || imei.Length == 0 ? null : imei;
		}

		public static string GetMachineInfo()
		{
			return ReadParameter(SPI_GETOEMINFO);
		}

		public static string GetOsVersion()
		{
			return Environment.OSVersion.Version.ToString();
		}

		public static string GetFirmwareRevision()
		{
			string revision = ReadLineInfo(Revision);
			return revision == null ? "" : revision;
		}

		public static string GetManufacturer()
		{
			string manufacturer = ReadLineInfo(Manufacturer);
			return manufacturer == null ? "" : manufacturer;
		}

		/// <summary>
		/// A Pocket PC without soft keys (before Windows Mobile 5), whose dialogs carry their own buttons.
		/// </summary>
		public static bool IsPocketPc()
		{
			return string.Compare(ReadParameter(SPI_GETPLATFORMTYPE), "PocketPC", StringComparison.OrdinalIgnoreCase) == 0
				&& Environment.OSVersion.Version.Major < 5;
		}

		public static bool IsNotSmartPhone()
		{
			return string.Compare(ReadParameter(SPI_GETPLATFORMTYPE), "SmartPhone", StringComparison.OrdinalIgnoreCase) != 0;
		}

		private static string ReadParameter(uint action)
		{
			StringBuilder value = new StringBuilder(256);
			return NativeMethods.SystemParametersInfo(action, (uint)value.Capacity, value, 0) ? value.ToString() : "";
		}

		/// <summary>
		/// Reads one text of LINEGENERALINFO (by the index of its size/offset pair), null without a line.
		/// </summary>
		private static string ReadLineInfo(int field)
		{
			IntPtr lineApp = IntPtr.Zero;
			IntPtr line = IntPtr.Zero;
			try
			{
				if (NetworkState.OpenConnection(ref lineApp, ref line) != 0)
				{
					return null;
				}
				byte[] info = new byte[1024];
				BitConverter.GetBytes(info.Length).CopyTo(info, 0);
				if (CellularLine.LineGetGeneralInfo(line, info) != 0)
				{
					return null;
				}
				int size = BitConverter.ToInt32(info, 12 + field * 8);
				int offset = BitConverter.ToInt32(info, 16 + field * 8);
				return Encoding.Unicode.GetString(info, offset, size).TrimEnd('\0');
			}
			finally
			{
				if (line != IntPtr.Zero)
				{
					Tapi.LineClose(line);
				}
				if (lineApp != IntPtr.Zero)
				{
					Tapi.LineShutdown(lineApp);
				}
			}
		}
	}
}
