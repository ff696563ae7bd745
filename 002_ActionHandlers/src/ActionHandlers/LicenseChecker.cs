/*
 * Only GetEngine does anything: it passes the fixed license address to the inherited B; the
 * constructor and SetEnabled store nothing.
 */
namespace ActionHandlers
{
    using App.Platform;

    internal partial class LicenseChecker : EngineHolder, IUpdateHandler
    {
        private const string LicenseServerUrl = "http://mobile.license-server.example/license/08/";

        public LicenseChecker(LicenseOptions options)
        {
        }

        public void GetEngine()
        {
            this.B("http://mobile.license-server.example/license/08/");
        }

        public void SetEnabled(bool enabled)
        {
        }
    }
}
