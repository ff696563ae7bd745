using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using ActionHandlers;
using App.Device;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using Xunit;
using ListView = JalviBex.Controls.MobileSecurity.ListView;
using Ui = Security.Tests.Calberen.Screens.Screens;

namespace Security.Tests.Calberen.Virus
{
    /// <summary>
    /// Jobs 3–7: virus protection on an activated device (the tests begin behind the licence check), its screens opened
    /// as the home screen's presenter opens them, through the engine stand-in. Each test has the screens on its own thread.
    /// </summary>
    [Collection("Calberen session")]
    public class VirusTests : IDisposable
    {
        private const string TestFile = "X5O!P%@AP[4\\PZX54(P^)7CC)7}$EICAR-STANDARD-ANTIVIRUS-TEST-FILE!$H+H*";
        private readonly IAlertDialogHost host;

        public VirusTests()
        {
            Dispatcher.Reset();
            Program.StartSession(DateTime.Now.AddDays(100), DateTime.Now);
            host = EngineHolder.GetEngine().GetSession();
        }

        public void Dispose()
        {
            Program.EndSession();
            Dispatcher.Reset();
        }

        private static T Field<T>(object owner, string name)
        {
            Type type = owner.GetType();
            while (type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance) == null)
            {
                type = type.BaseType;
            }
            return (T)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
        }

        private static object Call(object owner, string name, params object[] args)
        {
            return owner.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(owner, args);
        }

        private static bool Until(Func<bool> condition)
        {
            for (int i = 0; i < 200 && !condition(); i++)
            {
                Program.Pump();
            }
            return condition();
        }

        /// <summary>The virus protection hub, as the home screen opens it, and its item list.</summary>
        private ListView OpenHub()
        {
            Assert.True(host.Open(ProtectionFeature.a, null));
            Program.Pump();
            return Field<ListView>(Assert.IsType<VirusProtectionMainView>(host.TopForm), "_VirusProtectionItemList");
        }

        /// <summary>Taps an item of a list, as the list's own tap does.</summary>
        private static void Tap(ListView list, int index)
        {
            typeof(JalviBex.Controls.CustomListView).GetMethod("ActivateItem", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(list, new object[] { index });
            Program.Pump();
        }

        /// <summary>The infected files screen's row: its file name and state.</summary>
        private static string Row(InfectedFilesForm form, int position)
        {
            object[] args = { position, 0u, null, null, false };
            Call(Field<object>(form, "presenter"), "LoadItem", args);
            return args[2] + " " + args[3];
        }

        /// <summary>
        /// With real-time scanning switched on in its settings, the home screen's Scan all scans the device; the
        /// results list the one infection, and their soft key leads to the infected files, where it is handled.
        /// </summary>
        [Fact]
        public void ScanAllListsTheOneInfectionWhoseFileIsQuarantinedReleasedAndDeleted()
        {
            string name = "eicar-" + Guid.NewGuid().ToString("N") + ".com";
            string folder = AppPaths.DocumentsFolder();
            string file = Path.Combine(folder, name);
            Directory.CreateDirectory(folder);
            File.WriteAllText(file, TestFile);
            File.WriteAllText(Path.Combine(folder, "clean1.txt"), "hello");
            File.WriteAllText(Path.Combine(folder, "clean2.txt"), "EICAR in words is no test file");
            try
            {
                Ui.Tap(ThreatCategory.c);
                Ui.Tap("Virus protection", "m_listItemClicked");
                IEngineSelector settings = Assert.IsType<VirusProtectionSettingsView>(Ui.Top);
                Assert.True(settings.GetRealTimeEnabled());
                settings.SetRealTimeChecked(true);
                Ui.Top.Close();
                Program.Pump();
                Ui.Host.Open(ProtectionFeature.Home, null);
                Program.Pump();
                Assert.True(Ui.Find(Ui.Top.Menu, "Scan all").Enabled);
                Ui.Choose(Ui.Top.Menu, "Scan all");
                Assert.True(Until(() => Ui.Top is ScanResultsView));
                List<string> found = ((ScanResultsView)Ui.Top).Infected;
                Assert.Single(found);
                Assert.EndsWith(name, found[0]);

                // The results' soft key leads to the infected files, newest first.
                Ui.Choose(Ui.Top.Menu, "Infected files");
                InfectedFilesForm files = Assert.IsType<InfectedFilesForm>(Ui.Top);
                Assert.Equal(name + " Released", Row(files, 0));

                // Quarantine moves the file out of its folder; Release brings it back.
                Field<MenuItem>(files, "quarantineMenuItem").PerformClick();
                Program.Pump();
                Assert.False(File.Exists(file));
                Assert.Equal(name + " Quarantined", Row(files, 0));
                Field<MenuItem>(files, "releaseMenuItem").PerformClick();
                Program.Pump();
                Assert.Equal(TestFile, File.ReadAllText(file));
                Assert.Equal(name + " Released", Row(files, 0));

                // The details of the quarantined file delete it for good.
                Field<MenuItem>(files, "quarantineMenuItem").PerformClick();
                uint id = ((List<uint>)Call(Field<object>(files, "presenter"), "GetIds"))[0];
                Assert.True(host.Open(ProtectionFeature.InfectedFileDetails, id));
                Program.Pump();
                InfectedFileDetailsForm details = Assert.IsType<InfectedFileDetailsForm>(host.TopForm);
                Field<MenuItem>(details, "deleteButton").PerformClick();
                Program.Pump();
                Assert.True(details.IsDisposed);
                Assert.False(File.Exists(file));
                Assert.DoesNotContain(id, (List<uint>)Call(Field<object>(files, "presenter"), "GetIds"));

                // On the hub, the scan's date.
                files.Close();
                Program.Pump();
                Assert.Equal("Last scan: " + DateTime.Now.ToShortDateString(), OpenHub().Items[1].Text2);
            }
            finally
            {
                File.Delete(file);
                File.Delete(Path.Combine(folder, "clean1.txt"));
                File.Delete(Path.Combine(folder, "clean2.txt"));
            }
        }

        [Fact]
        public void TheHubShowsTheUpdateDateAndItsStatusTheInfectionsAndRealTimeScanning()
        {
            ListView hub = OpenHub();
            Assert.Equal("Updated: " + DateTime.Now.ToShortDateString(), hub.Items[2].Text2);
            Tap(hub, 0);
            StatusView status = Assert.IsType<VirusProtectionStatusView>(host.TopForm);
            IList<JalviBex.Controls.MobileSecurity.StatusPanelItem> items = Field<IList<JalviBex.Controls.MobileSecurity.StatusPanelItem>>(Field<object>(status, "m_listView"), "m_StatusItemList");
            Assert.Equal(EngineHolder.GetEngine().GetResourceGuard().GetItemCount().ToString(), items[0].ValueList[0]);
            Assert.Equal(AppSettings.GetInstance().Enabled ? "Real-time scanning is on" : "Real-time scanning is off", items[1].ValueList[0]);
        }

        [Fact]
        public void TheUpdateEntryStartsTheUpdater()
        {
            // Yes to the question whether to update.
            List<System.Diagnostics.Process> updaters = null;
            using (Ui.Answer(new List<string>(), DialogResult.Yes))
            {
                Tap(OpenHub(), 2);
                Until(delegate
                {
                    updaters = Program.StartedUpdaters();
                    return updaters.Count > 0;
                });
            }
            Assert.NotEmpty(updaters);
            updaters.ForEach(delegate(System.Diagnostics.Process updater) { updater.Kill(); });
        }

        [Fact]
        public void SettingsChangedOnTheirScreenAreKeptAcrossARestart()
        {
            Assert.True(host.Open(ProtectionFeature.VirusProtectionSettings, null));
            IEngineSelector settings = Assert.IsType<VirusProtectionSettingsView>(host.TopForm);
            Assert.True(settings.GetRealTimeEnabled() && settings.GetUpdatesEnabled());
            bool realTime = !settings.GetRealTimeChecked();
            AutomaticUpdatesMode mode = settings.GetSelectedMode() == AutomaticUpdatesMode.InHomeNetwork() ? AutomaticUpdatesMode.Never() : AutomaticUpdatesMode.InHomeNetwork();
            settings.SetRealTimeChecked(realTime);
            settings.SetSelectedMode(mode);
            ((Form)settings).Close();

            Program.EndSession();
            Dispatcher.Reset();
            Program.StartSession(DateTime.Now.AddDays(100), DateTime.Now);
            Assert.True(EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.VirusProtectionSettings, null));
            settings = Assert.IsType<VirusProtectionSettingsView>(EngineHolder.GetEngine().GetSession().TopForm);
            Assert.Equal(realTime, settings.GetRealTimeChecked());
            Assert.Same(mode, settings.GetSelectedMode());
        }

        [Fact]
        public void OnADeviceNotActivatedTheSettingsAreDisabledAndNotKept()
        {
            Program.EndSession();
            Dispatcher.Reset();
            Program.StartSession(null, null);
            bool realTime = AppSettings.GetInstance().Enabled;
            Assert.True(EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.VirusProtectionSettings, null));
            IEngineSelector settings = Assert.IsType<VirusProtectionSettingsView>(EngineHolder.GetEngine().GetSession().TopForm);
            Assert.False(settings.GetRealTimeEnabled() || settings.GetUpdatesEnabled());
            settings.SetRealTimeChecked(!realTime);
            ((Form)settings).Close();
            Assert.Equal(realTime, AppSettings.GetInstance().Enabled);
        }
    }
}
