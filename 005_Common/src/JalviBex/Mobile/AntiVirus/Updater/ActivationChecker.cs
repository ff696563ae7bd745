namespace JalviBex.Mobile.AntiVirus.Updater
{
    using Common;

    /// <summary>
    /// Registers the phone number (MSISDN) with the service: an SMS carrying the device's id to the service's number.
    /// </summary>
    internal sealed class ActivationChecker
    {
        private ActivationChecker()
        {
        }

        public static void ReportStatus(string number)
        {
            SmsSender.SendSms(number, PhoneIdentity.DeviceId());
        }
    }
}
