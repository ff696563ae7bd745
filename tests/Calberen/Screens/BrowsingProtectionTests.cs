using ActionHandlers;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen.Screens
{
    /// <summary>Jobs 13-15: browsing protection's hub, status and settings, and the safe browser.</summary>
    [Collection("Calberen session")]
    public class BrowsingProtectionTests
    {
        /// <summary>
        /// From the home screen to the settings: protection switched on and the network to use changed, both kept
        /// after a restart.
        /// </summary>
        [Fact]
        public void BrowsingProtectionSwitchedOnAndItsNetworkAreKeptAfterARestart()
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
                JalviBex.Controls.ComboBox network = Screens.Field<JalviBex.Controls.ComboBox>(settings, "networkToUseComboBox");
                Assert.True(box.Enabled);
                if (!box.Checked)
                {
                    Assert.False(network.Enabled);
                    Screens.Call(box, "OnClick", System.EventArgs.Empty);
                }
                Assert.True(box.Checked && network.Enabled);
                network.SelectedIndex = 1 - network.SelectedIndex;
                bool myOperator = settings.MyOperatorSelected;
                Screens.Choose(settings.Menu, "Done");
                Assert.IsType<BrowsingProtectionView>(Screens.Top);
                Program.EndSession();

                Screens.Start(Screens.AllFeatures);
                Screens.Tap(ThreatCategory.b);
                Screens.Tap("Status", "OnItemClicked");
                Assert.IsType<BrowsingProtectionStatusView>(Screens.Top);
                Assert.Equal("On", Screens.StatusOf("Browsing protection status"));
                Screens.Host.Open(ProtectionFeature.Settings, null);
                Screens.Tap("Browsing protection", "m_listItemClicked");
                Assert.True(Screens.Field<JalviBex.Controls.CheckBox>(Screens.Top, "browsingProtectionCheckBox").Checked);
                Assert.Equal(myOperator, ((BrowsingProtectionSettingsView)Screens.Top).MyOperatorSelected);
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
