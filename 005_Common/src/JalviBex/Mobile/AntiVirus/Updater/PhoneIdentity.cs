namespace JalviBex.Mobile.AntiVirus.Updater
{
	using Microsoft.Win32;
	using Common;

	/// <summary>
	/// The <c>PhoneIdentity</c> class provides the phone's unique ID.
	/// </summary>
	public sealed class PhoneIdentity
	{
		/// <summary>
		/// Gets the device ID.
		/// </summary>
		public static string DeviceId()
		{
				string imsi;
				
				if (SystemIdentity.IsLicensed())
				{
					imsi    = SystemIdentity.GetDeviceId();
					
					if (imsi == null)
					{
						imsi = CreateDeviceId();
					}
				}
				else
				{
					imsi	= CreateDeviceId();
				}

				return imsi;
		}

		/// <summary>
		/// Updater's version of ``randominizing'' the device ID
		/// </summary>
		/// <returns>Device ID</returns>
		private static string CreateDeviceId()
		{
			ProtectedKey deviceIdentify = new ProtectedKey();
			string deviceID			= deviceIdentify.GetBase64();

			// ``Removing'' the padding
			deviceID = deviceID.Replace("=", "");

			// Avoiding using + in the URL as it is a special char
			deviceID = deviceID.Replace("+", "@");

			return deviceID;
		}

		/// <summary>
		/// Private constructor
		/// </summary>
		private PhoneIdentity()
		{
		}
	}
}
