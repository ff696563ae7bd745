using System;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using App.Platform;
using JalviBex.Mobile.AntiVirus;

namespace Security.Tests.Calberen
{
    /// <summary>
    /// The main program as its Launcher joins it: the device's product configuration in the engine's store, the
    /// string table, and the session that Launcher.StartSession starts (and Main's finally block ends).
    /// </summary>
    internal static class Program
    {
        public static readonly Assembly Calberen = typeof(Launcher).Assembly;

        /// <summary>
        /// The product configuration a device with the product installed holds in the engine's store (the values
        /// LicenseState reads; read failures there stop the start): every switch off, every number 0, every text
        /// empty but the product id. The switches named are on instead (a test's own licence for the features they
        /// hold).
        /// </summary>
        public static void InstallProductConfiguration(params string[] switchedOn)
        {
            Commands.DeviceCommands store = new Commands.DeviceCommands();
            foreach (string flag in "k1 K1 M1 m1 l1 p1 Q1 q1 R1 r1 T1 t1 U1 u1 V1 v1 W1 w1 X1 x1 Y1 A2 a2 b2 n1".Split(' '))
            {
                store.WriteFlag((StatusCode)Enum.Parse(typeof(StatusCode), flag), Array.IndexOf(switchedOn, flag) >= 0);
            }
            foreach (string number in "j1 N1 O1 o1 P1 y1 C2".Split(' '))
            {
                store.WriteValue((StatusCode)Enum.Parse(typeof(StatusCode), number), 0);
            }
            foreach (string text in "L1 S1 s1 B2 c2 E2".Split(' '))
            {
                store.WriteText((StatusCode)Enum.Parse(typeof(StatusCode), text), "");
            }
            store.WriteText(StatusCode.D2, "FSMAV");
        }

        /// <summary>Launcher.Main's first steps: the string table and the language.</summary>
        public static void LoadStrings()
        {
            Common.LocalizedText.ResourceManager = new ResourceManager("JalviBex.Mobile.AntiVirus.Calberen.Resource.Common.strings", Calberen);
            LanguageCulture.GetCurrent().PersistLanguage();
            Common.LocalizedText.Culture = null;
        }

        /// <summary>
        /// Launcher.StartSession, then the binding Main makes; the session, or null when the start was refused.
        /// Before it, the subscription's expiry and the last update in the engine's store (null: none).
        /// </summary>
        public static IScanSession StartSession(DateTime? expiry, DateTime? lastUpdate, params string[] switchedOn)
        {
            InstallProductConfiguration(switchedOn);
            // A device whose user has accepted the disclaimer (an installed update may have left it pending).
            Common.RegistryHelper.DeleteValue(Common.RegistryHelper.DefaultRootKey, RegistrySettings.RootKey(), RegistrySettings.Disclaimer());
            return Launch(expiry, lastUpdate);
        }

        /// <summary>StartSession on the device as it is.</summary>
        public static IScanSession Launch(DateTime? expiry, DateTime? lastUpdate)
        {
            LoadStrings();
            Commands.DeviceCommands store = new Commands.DeviceCommands();
            store.WriteText(StatusCode.LastSync, "");
            store.WriteText(StatusCode.LastUpdate, "");
            // The device-state object raises its scanner's events on the thread that made it: this one.
            App.Device.Dispatcher.Reset();
            App.Device.Dispatcher.Initialize();
            if (expiry.HasValue)
            {
                AppSettings.GetInstance().LastSync = expiry;
            }
            if (lastUpdate.HasValue)
            {
                AppSettings.GetInstance().LastUpdate = lastUpdate;
            }
            bool started = (bool)typeof(Launcher).GetMethod("StartSession", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
            IScanSession session = (IScanSession)typeof(Launcher).GetField("session", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            if (started)
            {
                ScanEventBinder.Bind(session, ProtectionMonitor.GetInstance());
                // The window manager activates the home screen shortly after it shows.
                ActionHandlers.ProtectionStatusForm home = session.GetSession().TopForm as ActionHandlers.ProtectionStatusForm;
                for (int i = 0; i < 100 && home != null && !home.IsActive(); i++)
                {
                    Pump();
                }
            }
            return started ? session : null;
        }

        /// <summary>Main's finally block.</summary>
        public static void EndSession()
        {
            ScanEventBinder.Unbind();
            FieldInfo field = typeof(Launcher).GetField("session", BindingFlags.NonPublic | BindingFlags.Static);
            IScanSession session = (IScanSession)field.GetValue(null);
            if (session != null)
            {
                session.Dispose();
                field.SetValue(null, null);
            }
            SubscriptionPluginHost.ReleaseInstance();
            ProtectionMonitor.ReleaseInstance();
            LanguageCulture.InitializeLanguage();
            // The process would end here; the next test starts afresh.
            App.Device.Dispatcher.Reset();
        }

        /// <summary>The Updater processes this process has started (the device starts them as its children).</summary>
        public static System.Collections.Generic.List<System.Diagnostics.Process> StartedUpdaters()
        {
            System.Collections.Generic.List<System.Diagnostics.Process> updaters = new System.Collections.Generic.List<System.Diagnostics.Process>();
            foreach (System.Diagnostics.Process process in System.Diagnostics.Process.GetProcesses())
            {
                string stat = System.IO.File.Exists("/proc/" + process.Id + "/stat") ? System.IO.File.ReadAllText("/proc/" + process.Id + "/stat") : "";
                string line = System.IO.File.Exists("/proc/" + process.Id + "/cmdline") ? System.IO.File.ReadAllText("/proc/" + process.Id + "/cmdline") : "";
                if (line.Contains("Updater.exe") && stat.Split(' ')[3] == System.Diagnostics.Process.GetCurrentProcess().Id.ToString())
                {
                    updaters.Add(process);
                }
            }
            return updaters;
        }

        /// <summary>Lets the shown forms handle their pending messages (layout, painting).</summary>
        public static void Pump()
        {
            for (int i = 0; i < 20; i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10);
            }
        }
    }
}
