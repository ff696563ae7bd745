using System.Collections.Generic;
using System.Windows.Forms;
using ActionHandlers;
using App.Device;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen.Screens
{
    /// <summary>Jobs 16 and 17: anti-theft's hub, status and its settings behind the device's password prompt.</summary>
    [Collection("Calberen session")]
    public class AntiTheftTests
    {
        private static void Enter(string password, string confirmation)
        {
            Screens.Field<TextBox>(Screens.Top, "passwordBox").Text = password;
            Screens.Field<TextBox>(Screens.Top, "confirmationBox").Text = confirmation;
        }

        [Fact]
        public void TheSettingsAreKeptAndThenOpenOnlyWithTheirPassword()
        {
            List<string> shown = new List<string>();
            try
            {
                Screens.Start(Screens.AllFeatures);
                Dispatcher.GetInstance().SetPassword("");
                // No password yet: the prompt lets the owner in.
                Screens.Tap(ThreatCategory.B);
                Screens.Tap("Settings", "ListViewClick");
                AntiTheftSettingsView settings = Assert.IsType<AntiTheftSettingsView>(Screens.Top);
                Screens.Field<CheckBox>(settings, "lockBox").Checked = true;
                Screens.Field<CheckBox>(settings, "wipeBox").Checked = false;
                Enter("s3cret-code", "s3cret-code");
                using (Screens.Answer(shown, DialogResult.Yes))
                {
                    Screens.Choose(settings.Menu, "Done");
                }
                Assert.Equal(new[] { "Do you want to save the changes?" }, shown);
                Assert.True(settings.IsDisposed);
                Program.EndSession();

                Screens.Start(Screens.AllFeatures);
                Screens.Tap(ThreatCategory.B);
                Screens.Tap("Status", "ListViewClick");
                Assert.IsType<AntiTheftStatusView>(Screens.Top);
                Assert.Equal("On", Screens.StatusOf("Remote lock:"));
                Assert.Equal("Off", Screens.StatusOf("Remote wipe:"));

                Screens.Host.Open(ProtectionFeature.Settings, null);
                foreach (string wrong in new[] { "", "s3cret-cod" })
                {
                    Screens.Type(wrong);
                    Screens.Tap("Anti-theft", "m_listItemClicked");
                    Assert.IsType<SettingsView>(Screens.Top);
                }
                Screens.Type("s3cret-code");
                Screens.Tap("Anti-theft", "m_listItemClicked");
                Assert.True(Screens.Field<CheckBox>(Assert.IsType<AntiTheftSettingsView>(Screens.Top), "lockBox").Checked);
            }
            finally
            {
                Dispatcher.GetInstance().SetPassword("");
                Screens.Type(null);
                Program.EndSession();
            }
        }
    }
}
