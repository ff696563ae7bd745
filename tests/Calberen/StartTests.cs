using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using ActionHandlers;
using App.Platform;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen
{
    [CollectionDefinition("Calberen session", DisableParallelization = true)]
    public class CalberenSessionCollection
    {
    }

    /// <summary>Job 1: the start as Launcher makes it, and the home screen.</summary>
    [Collection("Calberen session")]
    public class StartTests
    {
        private static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        /// <summary>Starts as Launcher does and hands the home screen to the check; ends the session after it.</summary>
        private static void WithHome(DateTime? expiry, DateTime? lastUpdate, Action<ProtectionStatusForm> check)
        {
            IScanSession session = Program.StartSession(expiry, lastUpdate);
            try
            {
                Assert.NotNull(session);
                Program.Pump();
                IAlertDialogHost host = session.GetSession();
                Assert.True(host.IsOpen(ProtectionFeature.A));
                ProtectionStatusForm home = Assert.IsType<ProtectionStatusForm>(host.TopForm);
                Assert.Equal(ProtectionFeature.Home, ((IScanSource)home).Kind);
                // The presenter fills the screen when it is first activated.
                Assert.True(home.IsInitialized());
                check(home);
            }
            finally
            {
                Program.EndSession();
            }
        }

        [Fact]
        public void TheSessionStartedAsLauncherDoesOpensTheHomeScreen()
        {
            WithHome(null, null, delegate(ProtectionStatusForm home)
            {
                // No subscription, never updated.
                MainProtectionStatusPanel status = Field<MainProtectionStatusPanel>(home, "statusPanel");
                Assert.Equal("Security overview", status.Title);
                Assert.Equal("Not activated", status.SubscriptionStatusLine);
                Assert.Equal("Updated never", status.UpdateStatusLine);

                // The carousel of the features.
                CarouselMenu carousel = Field<CarouselMenu>(home, "carouselMenu");
                List<string> items = new List<string>();
                foreach (CarouselItem item in carousel.CarouselItems)
                {
                    items.Add(item.Text);
                }
                Assert.Contains("Virus protection", items);
                Assert.Contains("Firewall", items);
                Assert.Contains("Settings", items);
            });
        }

        /// <summary>
        /// A disclaimer an installed update left pending shows the installed product's terms before the start: No ends
        /// the program and keeps it pending, Yes accepts it and opens the home screen.
        /// </summary>
        [Fact]
        public void APendingDisclaimerShowsItsTermsAndOnlyYesStartsTheProgram()
        {
            Program.InstallProductConfiguration();
            Common.RegistryHelper.SetDwordValue(Common.RegistryHelper.DefaultRootKey, App.Platform.RegistrySettings.RootKey(), App.Platform.RegistrySettings.Disclaimer(), 1);
            List<string> terms = new List<string>();
            uint pending = 0;
            try
            {
                using (Screens.Screens.Answer(terms, DialogResult.No))
                {
                    Assert.Null(Program.Launch(null, null));
                }
                Program.EndSession();
                Assert.True(Common.RegistryHelper.GetDwordValue(Common.RegistryHelper.DefaultRootKey, App.Platform.RegistrySettings.RootKey(), App.Platform.RegistrySettings.Disclaimer(), ref pending));
                using (Screens.Screens.Answer(terms, DialogResult.Yes))
                {
                    Assert.IsType<ProtectionStatusForm>(Program.Launch(null, null).GetSession().TopForm);
                }
                Assert.False(Common.RegistryHelper.GetDwordValue(Common.RegistryHelper.DefaultRootKey, App.Platform.RegistrySettings.RootKey(), App.Platform.RegistrySettings.Disclaimer(), ref pending));
                Assert.Equal(2, terms.Count);
                Assert.StartsWith("JalviBex Mobile Security", terms[0]);
            }
            finally
            {
                Program.EndSession();
            }
        }

        /// <summary>An item hidden and shown again is the one the presenter selects, not the one taken away.</summary>
        [Fact]
        public void AnItemShownAgainIsTheOneSelected()
        {
            WithHome(null, null, delegate(ProtectionStatusForm home)
            {
                bool shown = AppSettings.GetInstance().Exported;
                try
                {
                    foreach (bool exported in new bool[] { true, false, true })
                    {
                        AppSettings.GetInstance().Exported = exported;
                        home.RefreshStatus();
                    }
                    home.SelectItem(ThreatCategory.Buy);
                    CarouselMenu carousel = Field<CarouselMenu>(home, "carouselMenu");
                    Assert.Equal("Buy", carousel.CarouselItems[carousel.SelectedItemIndex].Text);
                }
                finally
                {
                    AppSettings.GetInstance().Exported = shown;
                }
            });
        }

        /// <summary>The subscription line: days left up to a year, expired after the expiry day.</summary>
        [Theory]
        [InlineData(100, "Subscribed, 100 days left")]
        [InlineData(-10, "Subscription expired")]
        public void TheHomeScreenShowsTheSubscription(int daysLeft, string line)
        {
            DateTime updated = new DateTime(2026, 3, 4, 12, 0, 0);
            WithHome(DateTime.Now.AddDays(daysLeft), updated, delegate(ProtectionStatusForm home)
            {
                MainProtectionStatusPanel status = Field<MainProtectionStatusPanel>(home, "statusPanel");
                Assert.Equal(line, status.SubscriptionStatusLine);
                Assert.Equal("Updated " + updated.ToString(CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, CultureInfo.CurrentCulture), status.UpdateStatusLine);
            });
        }
    }
}
