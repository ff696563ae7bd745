namespace JalviBex.Mobile.AntiVirus.Updater
{
    using Common;

    /// <summary>
    /// The user cancelled the update run.
    /// </summary>
    public class LicenseCheckException : ConfigException
    {
        public LicenseCheckException()
        {
        }
    }
}
