using ActionHandlers;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen.Screens
{
    /// <summary>Jobs 13-15: browsing protection's hub, status and settings, and the safe browser.</summary>
    [Collection("Calberen session")]
    public class BrowsingProtectionTests
    {
        /// <summary>From the home screen to the settings, switched on, and still on after a restart.</summary>
        [Fact]
        public void BrowsingProtectionSwitchedOnStaysOnAfterARestart()
        {
            try
            {
                // A product without browsing protection shows no entry for it.
                Screens.Start();
                Assert.Null(Screens.Entry(ThreatCategory.b));
                Program.EndSession();

                Screens.Start(Screens.AllFeatures);
                Screens.Tap(ThreatCategory.b);
                Assert.IsType<BrowsingProtectionView>(Screens.Top);
                Screens.Tap("Settings", "OnItemClicked");
                BrowsingProtectionSettingsView settings = Assert.IsType<BrowsingProtectionSettingsView>(Screens.Top);
                JalviBex.Controls.CheckBox box = Screens.Field<JalviBex.Controls.CheckBox>(settings, "browsingProtectionCheckBox");
                Assert.True(box.Enabled);
                Screens.Call(box, "OnClick", System.EventArgs.Empty);
                bool on = box.Checked;
                Screens.Choose(settings.Menu, "Done");
                Assert.IsType<BrowsingProtectionView>(Screens.Top);
                Program.EndSession();

                Screens.Start(Screens.AllFeatures);
                Screens.Tap(ThreatCategory.b);
                Screens.Tap("Status", "OnItemClicked");
                Assert.IsType<BrowsingProtectionStatusView>(Screens.Top);
                Assert.Equal(on ? "On" : "Off", Screens.StatusOf("Browsing protection status"));
                Screens.Host.Open(ProtectionFeature.Settings, null);
                Screens.Tap("Browsing protection", "m_listItemClicked");
                Assert.Equal(on, Screens.Field<JalviBex.Controls.CheckBox>(Screens.Top, "browsingProtectionCheckBox").Checked);
            }
            finally
            {
                Program.EndSession();
            }
        }

        /// <summary>The safe browser is started through the device's shell, which has no such program here.</summary>
        [Fact]
        public void TheSafeBrowserIsStartedThroughTheDevice()
        {
            try
            {
                Screens.Start(Screens.AllFeatures);
                Screens.Tap(ThreatCategory.b);
                int before = Screens.DeviceLog().Length;
                Screens.Tap("Safe browser", "OnItemClicked");
                Assert.Contains("start IExplore.exe : not on this device", Screens.DeviceLog().Substring(before));
            }
            finally
            {
                Program.EndSession();
            }
        }
    }
}
