using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen
{
    /// <summary>
    /// Jobs 8–10: the operator's SIM check at the start, activate and buy as the main program starts them, through the subscription plug-in it loads from
    /// bin/, against the licence and billing stand-in; the operator's configuration beside the plug-in.
    /// </summary>
    [Collection("Calberen session")]
    public class SubscriptionTests : IDisposable
    {
        private static readonly string Bin = Path.GetDirectoryName(typeof(SubscriptionTests).Assembly.Location);
        private readonly int port;
        private readonly LicenseServer.LicenseServer server;

        public SubscriptionTests()
        {
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            server = new LicenseServer.LicenseServer(port);
        }

        public void Dispose()
        {
            Program.EndSession();
            File.Delete(Path.Combine(Bin, "fsmsspl.ini"));
            ResetOperatorConfiguration();
            server.Dispose();
        }

        /// <summary>The operator's configuration, read again as the plug-in does when it is told it changed.</summary>
        private static void WriteOperatorConfiguration(string key, string value)
        {
            Common.ConfigStore store = new Common.ConfigStore();
            store.SetValue(key, value);
            store.SaveAs(Path.Combine(Bin, "fsmsspl.ini"));
            ResetOperatorConfiguration();
        }

        private static void ResetOperatorConfiguration()
        {
            Assembly.LoadFrom(Path.Combine(Bin, "fsmsspl.dll")).GetType("JalviBex.Mobile.AntiVirus.SubscriptionPlugin.SubscriptionState")
                .GetMethod("ResetInstance").Invoke(null, null);
        }

        private static Form OpenForm(string typeName)
        {
            Program.Pump();
            foreach (Form form in Application.OpenForms)
            {
                if (form.GetType().Name == typeName && form.Visible)
                {
                    return form;
                }
            }
            throw new InvalidOperationException(typeName + " is not open");
        }

        [Fact]
        public void ASimOutsideTheOperatorsRangeStopsTheStartWithAWarning()
        {
            string imsi = Common.SystemIdentity.GetImsi();
            WriteOperatorConfiguration("serviceprovider.imsirange", imsi.StartsWith("00101") ? "00102" : "00101");
            System.Collections.Generic.List<string> warnings = new System.Collections.Generic.List<string>();
            using (Security.Tests.Calberen.Screens.Screens.Answer(warnings, DialogResult.OK))
            {
                Assert.Null(Program.StartSession(null, null));
            }
            Assert.NotEmpty(warnings);
        }

        [Fact]
        public void ActivateOnTheHomeScreenOpensThePluginsScreensWhereAnEmptyNumberIsRefused()
        {
            WriteOperatorConfiguration("activation.activationwithsubscriptionnumber", "true");
            IScanSession session = Program.StartSession(null, null);
            AppSettings.GetInstance().Endpoint = "http://127.0.0.1:" + port + "/activate";
            Program.Pump();
            ProtectionStatusForm home = Assert.IsType<ProtectionStatusForm>(session.GetSession().TopForm);
            Assert.Equal("Activate", home.Menu.MenuItems[0].Text);
            home.Menu.MenuItems[0].PerformClick();

            // The plug-in's own screens: the activation type, then the subscription number.
            Form selection = OpenForm("ActivationTypeSelectionView");
            ((ComboBox)selection.Controls.Find("activationTypeComboBox", true)[0]).SelectedIndex = 1;
            selection.Menu.MenuItems[1].PerformClick();
            Form request = OpenForm("ActivationRequest");
            request.Menu.MenuItems[1].PerformClick();
            Assert.Equal(Common.LocalizedText.GetText("M.Error.CannotAuthenticate"), request.Controls.Find("answer", true)[0].Text);
            Assert.Equal(0, server.RequestCount);

            // Leaving the plug-in's screens leaves the device as it was.
            request.Close();
            Program.Pump();
            Assert.Null(AppSettings.GetInstance().LastSync);
            Assert.Same(home, session.GetSession().TopForm);
        }

        [Fact]
        public void AFreeEvaluationStartsTheUpdaterInItsActivationMode()
        {
            IScanSession session = Program.StartSession(null, null);
            using (Security.Tests.Calberen.Screens.Screens.Answer(new System.Collections.Generic.List<string>(), DialogResult.Yes))
            {
                ((Form)session.GetSession().TopForm).Menu.MenuItems[0].PerformClick();
                OpenForm("ActivationTypeSelectionView").Menu.MenuItems[1].PerformClick();
                Program.Pump();
            }

            // The modes the Updater reads at its start, before it has ended its run; then the run's end, as the Updater reports it.
            bool activation, quiet, software;
            Common.ScannerService.Instance().GetUpdateStatus(out activation, out quiet, out software);
            Program.StartedUpdaters().ForEach(delegate(System.Diagnostics.Process updater) { updater.Kill(); });
            Common.ScannerService.Instance().ReportUpdateResult(0, false, false);
            Assert.True(activation && !quiet && !software);
        }

        [Fact]
        public void BuyOnAnExpiredSubscriptionIsAnsweredUnpaid()
        {
            WriteOperatorConfiguration("purchase.url", "http://127.0.0.1:" + port + "/purchase?number=$(SubscriptionNumber)&request=$(RequestType)");
            DateTime expiry = DateTime.Now.AddDays(-10);
            // Renewing is offered by the product (a test's own licence for it); the subscription address came with an update,
            // whose check keeps it under the Updater's name for it.
            IScanSession session = Program.StartSession(expiry, DateTime.Now, "M1");
            Common.SettingsStore updater = Common.SettingsStore.GetInstance();
            updater.SetBackend(new Devices.NativeHandleApi());
            updater.ReportUrl = new Uri("http://127.0.0.1:" + port + "/");
            Program.Pump();
            ProtectionStatusForm home = Assert.IsType<ProtectionStatusForm>(session.GetSession().TopForm);

            // The renew item of the carousel.
            object presenter = typeof(ProtectionStatusForm).GetField("presenter", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(home);
            presenter.GetType().GetMethod("HandleAction").Invoke(presenter, new object[] { ThreatCategory.D, false });
            Program.Pump();
            Assert.Equal(1, server.RequestCount);
            Assert.Equal(expiry.Date, AppSettings.GetInstance().LastSync.Value.Date);
        }
    }
}
