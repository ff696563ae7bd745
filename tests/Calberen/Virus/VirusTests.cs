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
            return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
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

        [Fact]
        public void FromTheHubAScanListsTheOneInfectionWhoseFileIsQuarantinedReleasedAndDeleted()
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
                // "Scan now" scans the device; its results list the one infection.
                ListView hub = OpenHub();
                Tap(hub, 1);
                Assert.True(Until(() => host.TopForm is ScanResultsView));
                List<string> found = ((ScanResultsView)host.TopForm).Infected;
                Assert.Single(found);
                Assert.EndsWith(name, found[0]);

                // The results lead to the infected files, newest first.
                Call(host.TopForm, "OnHandleClick", null, EventArgs.Empty);
                Program.Pump();
                InfectedFilesForm files = Assert.IsType<InfectedFilesForm>(host.TopForm);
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

                // Back on the hub, the scan's date.
                files.Close();
                host.Open(ProtectionFeature.a, null);
                Program.Pump();
                Assert.Equal("Last scan: " + DateTime.Now.ToShortDateString(), hub.Items[1].Text2);
            }
            finally
            {
                File.Delete(file);
                File.Delete(Path.Combine(folder, "clean1.txt"));
                File.Delete(Path.Combine(folder, "clean2.txt"));
            }
        }
    }
}
