using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Common;
using Devices;
using JalviBex.Mobile.AntiVirus.Updater;
using Xunit;

namespace Security.Tests.Updater
{
    /// <summary>The Updater's update run, as UpdateController runs it, against the update server stand-in.</summary>
    public class UpdaterTests : IDisposable
    {
        private readonly string folder = Path.Combine(AppPaths.GetTemporaryPath(), "server-" + Guid.NewGuid().ToString("N"));
        private readonly int port;
        private readonly UpdateServer.Server server;
        private readonly View view = new View();
        private readonly UpdaterApplication loader = new UpdaterApplication();
        private readonly UpdateController controller;

        public UpdaterTests()
        {
            Directory.CreateDirectory(folder);
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            server = new UpdateServer.Server(folder, port);

            // The device's product configuration, then the program's own start: strings, databases, version, update mode.
            LocalizedText.AddResources(new System.Resources.ResourceManager("JalviBex.Mobile.AntiVirus.Updater.Resource.Common.strings", typeof(UpdateController).Assembly));
            NativeHandleApi store = new NativeHandleApi();
            store.SetText(KeyCode.D2, "FSMAV");
            store.SetText(KeyCode.E2, "");
            store.SetText(KeyCode.c2, "");
            store.SetFlag(KeyCode.m1, false);
            store.SetFlag(KeyCode.p1, false);
            ScannerService.InitializeDatabases();
            SettingsStore.GetInstance().MirrorUrl = new Uri("http://127.0.0.1:" + port + "/avupdate.xml");
            typeof(UpdaterApplication).GetMethod("ReadVersionInfo", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(loader, null);
            loader.MainForm = view;
            controller = new UpdateController(loader, new EventDispatcher(view));
        }

        public void Dispose()
        {
            server.Dispose();
            Directory.Delete(folder, true);
        }

        /// <summary>The server's avupdate answer offering the database with this counter (and the installed software).</summary>
        private void Offer(int databaseCounter)
        {
            Offer(databaseCounter, loader.ClientVersion);
        }

        private void Offer(int databaseCounter, string softwareVersion)
        {
            Offer(databaseCounter, softwareVersion, "");
        }

        private void Offer(int databaseCounter, string softwareVersion, string operatorSection)
        {
            string url = "http://127.0.0.1:" + port + "/";
            File.WriteAllText(Path.Combine(folder, "avupdate.xml"),
                "<avupdate><product><license_information><devicechanged>0</devicechanged><ticketnumber></ticketnumber>" +
                "<servicestate>0</servicestate><key></key><servicewarningnotification>0</servicewarningnotification>" +
                "<servicecriticalwarningnotification>0</servicecriticalwarningnotification><updatewarningnotification>0</updatewarningnotification>" +
                "<updatecriticalwarningnotification>0</updatecriticalwarningnotification><smsact>0</smsact><actnbr></actnbr>" +
                "<purchasemode>0</purchasemode><purchaseurl>" + url + "buy</purchaseurl></license_information>" +
                "<software><version>" + softwareVersion + "</version><size>0</size><filename>" + url + "sw.cab</filename><forced>0</forced></software>" +
                "<database><lastsignatureid>" + databaseCounter + "</lastsignatureid><softwareversionrequired>1.0.0</softwareversionrequired>" +
                "<size>11</size><filename>" + url + "db.dat</filename></database>" +
                "<subscriptionexpires>31.12.2030</subscriptionexpires>" + operatorSection + "</product></avupdate>");
            File.WriteAllText(Path.Combine(folder, "db.dat"), "definitions");
            File.WriteAllText(Path.Combine(folder, "sw.cab"), "cabinet");
        }

        [Fact]
        public void TheCheckFindsANewerDatabaseAndTheLicenceServerRefusesTheRun()
        {
            Offer(loader.DefinitionsUpdateCounter + 1);

            controller.CheckForUpdates();

            Assert.Equal(2, server.Log.Count);
            Assert.StartsWith("POST /avupdate.xml?PLATFORM=FSMAV&KEY=", server.Log[0]);
            Assert.Contains("&NEW_KEY=", server.Log[1]);
            Assert.True(controller.DownloadRequired);
            Assert.Equal(new Uri("http://127.0.0.1:" + port + "/buy"), SettingsStore.GetInstance().ReportUrl);
            Assert.Equal("The update server did not accept your subscription.", view.Messages[view.Messages.Count - 1]);
            Assert.Equal(FormEvent.Failed, view.Events[view.Events.Count - 1]);
        }

        [Fact]
        public void TheCheckFindsNothingNewerWhenTheServersDatabaseIsTheInstalledOne()
        {
            Offer(loader.DefinitionsUpdateCounter);

            controller.CheckForUpdates();

            Assert.False(controller.DownloadRequired);
            Assert.False(controller.UpdateAvailable);
        }

        [Fact]
        public void BehindTheLicenceCheckTheDatabaseIsDownloadedAndTheEngineInstallsIt()
        {
            Offer(loader.DefinitionsUpdateCounter + 1);
            controller.CheckForUpdates();

            new DatabaseDownloadModule(controller).Execute();
            Assert.True(File.Exists(AppPaths.PendingUpdateFile()));
            new DatabaseInstallModule(controller).Execute();

            uint major, minor, build, counter;
            ScannerService.Instance().GetVersion(out major, out minor, out build, out counter);
            Assert.Equal(loader.DefinitionsUpdateCounter + 1, (int)counter);
            Assert.False(Directory.Exists(AppPaths.PendingUpdateFolder()));
            Assert.Equal("GET /db.dat", server.Log[2].Substring(0, 11));

            // With a software update accepted the database waits for it; with no download to stage, the install fails.
            controller.SetDownloadAccepted(true);
            Assert.Throws<UpdaterException>(() => new DatabaseInstallModule(controller).Execute());
        }

        [Fact]
        public void BehindTheLicenceCheckANewerSoftwareIsDownloadedAndHandedToTheInstaller()
        {
            Offer(loader.DefinitionsUpdateCounter, "9.0.0");
            controller.CheckForUpdates();
            Assert.True(controller.UpdateAvailable);
            string device = Path.GetDirectoryName(AppPaths.GetTemporaryPath());
            string log = Path.Combine(device, "device.log");
            long logged = File.Exists(log) ? new FileInfo(log).Length : 0;

            new SoftwareDownloadModule(controller).Execute();
            Assert.Equal("cabinet", File.ReadAllText(AppPaths.GetSoftwareUpdatePath()));
            // The device has no installer program: the install fails and the update stays for the next try.
            Assert.Throws<UpdaterException>(() => new SoftwareInstallModule(controller).Install());

            string asked = File.ReadAllText(log).Substring((int)logged);
            Assert.Contains(@"\Windows\wceload.exe /noui /delete 0 """ + AppPaths.GetSoftwareUpdatePath() + @"""", asked);
            Assert.Contains(@"<characteristic type=""JalviBex Anti-Virus""><parm name=""uninstall"" value=""1""/>",
                File.ReadAllText(Path.Combine(device, "provisioning.log")));
            Assert.True(File.Exists(AppPaths.GetSoftwareUpdatePath()));
        }

        [Fact]
        public void BehindTheLicenceCheckTheOperatorsSettingsAreFetchedAndKept()
        {
            string url = "http://127.0.0.1:" + port + "/spconfig.xml";
            Offer(loader.DefinitionsUpdateCounter, loader.ClientVersion,
                "<sdconf><op_id>1</op_id><new_op>1</new_op><ver>1</ver><confurl>" + url + "</confurl><swverreq>1.0.0</swverreq></sdconf>");
            string spconfig = "<spconfig><provider><cont><type>0</type></cont></provider></spconfig>";
            File.WriteAllText(Path.Combine(folder, "spconfig.xml"), spconfig);
            controller.CheckForUpdates();
            SettingsStore.GetInstance().ShowErrors = true;

            new StartupCheckModule(controller).Execute(true);

            Assert.StartsWith("GET /spconfig.xml?KEY=", server.Log[2]);
            Assert.StartsWith("POST /spconfig.xml?PLATFORM=FSMAV", server.Log[3]);
            Assert.Equal(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(spconfig)), SettingsStore.GetInstance().ReleaseNotes);
            Assert.False(SettingsStore.GetInstance().ShowErrors);
        }

        [Fact]
        public void AnUnreachableServerEndsTheRunWithTheConnectionError()
        {
            server.Dispose();

            controller.CheckForUpdates();

            Assert.Equal("Could not connect to the update server.", view.Messages[view.Messages.Count - 1]);
            Assert.Equal(FormEvent.Failed, view.Events[view.Events.Count - 1]);
        }

        [Fact]
        public void AnAnswerThatIsNoAvupdateDocumentIsInternalError2002()
        {
            File.WriteAllText(Path.Combine(folder, "avupdate.xml"), "<html>maintenance</html>");

            controller.CheckForUpdates();

            Assert.Equal("Internal error (2002).", view.Messages[view.Messages.Count - 1]);
        }

        /// <summary>The update form's part the run reports to.</summary>
        private class View : IUpdateView
        {
            public readonly List<string> Messages = new List<string>();
            public readonly List<FormEvent> Events = new List<FormEvent>();
            private FormState state;
            private int progress, downloadTotal, progressTotal;

            public IntPtr AcquireIconHandle() { return IntPtr.Zero; }
            public string GetStatusText() { return Messages.Count == 0 ? "" : Messages[Messages.Count - 1]; }
            public void SetStatusText(string value) { if (value.Length != 0) Messages.Add(value); }
            public FormState GetState() { return state; }
            public void SetState(FormState value) { state = value; }
            public int GetProgressValue() { return progress; }
            public void SetProgressValue(int value) { progress = value; }
            public int GetDownloadTotal() { return downloadTotal; }
            public void SetDownloadTotal(int value) { downloadTotal = value; }
            public int GetProgressTotal() { return progressTotal; }
            public void SetProgressTotal(int value) { progressTotal = value; }
            public bool ConfirmAction(string title, string message, bool showFirst, bool showSecond, string option, out bool optionChecked) { optionChecked = false; return false; }
            public void ShowPrompt(ActionKind kind) { }
            public void ClosePrompt(ActionKind kind) { }
            public void ReleaseDialogs() { }
            public void HandleFormEvent(FormEvent formEvent) { Events.Add(formEvent); }
            public void Dispose() { }
        }
    }
}
