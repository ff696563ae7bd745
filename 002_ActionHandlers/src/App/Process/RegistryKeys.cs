namespace App.Process
{
	internal sealed class RegistryKeys
	{
		public const uint NotifyRegistryPhone = 2147483650u;

		public const string PhoneStatePath = "System\\State\\Phone";

		public const string PhoneStatusValue = "Status";

		public const uint PhoneFlag512 = 512u;

		public const uint HardwareFlag = 2147483650u;

		public const string HardwarePath = "System\\State\\Hardware";

		public const string HardwareCradledValue = "Cradled";

		public const uint WifiFlag = 2147483650u;

		public const string HardwarePathAlt = "System\\State\\Hardware";

		public const string WifiValue = "WiFi";

		public const uint WifiFlag16 = 16u;

		private RegistryKeys()
		{
		}
	}
}
