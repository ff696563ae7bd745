using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;
using ActionHandlers;
using App.Device;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using Xunit;

namespace Security.Tests.Calberen.Screens
{
    /// <summary>Jobs 2, 18, 19 and 22-24: the settings menu, About, notification buttons, learn more, help and exit.</summary>
    [Collection("Calberen session")]
    public class MenuTests
    {
        private static List<string> SettingsEntries()
        {
            List<string> entries = new List<string>();
            foreach (JalviBex.Controls.ListViewItem item in Screens.Field<JalviBex.Controls.MobileSecurity.ListView>(Screens.Top, "settingsItemList").Items)
            {
                entries.Add(item.Text1);
            }
            return entries;
        }

        /// <summary>
        /// Runs the program's message loop as Launcher does; each step runs on it in turn, from another thread as the
        /// user's taps come. True when the loop ended by itself after the steps.
        /// </summary>
        private static bool Run(params Action[] steps)
        {
            Control home = Screens.Top;
            Exception failure = null;
            bool timedOut = false;
            ManualResetEvent ended = new ManualResetEvent(false);
            Thread user = new Thread(delegate()
            {
                try
                {
                    foreach (Action step in steps)
                    {
                        Thread.Sleep(500);
                        home.Invoke(step);
                    }
                    if (!ended.WaitOne(5000))
                    {
                        timedOut = true;
                        home.Invoke(new MethodInvoker(MessagePump.PostQuit));
                    }
                }
                catch (Exception e)
                {
                    // Once the loop has ended, the home screen is gone: nothing is left to tap.
                    if (!home.IsDisposed)
                    {
                        failure = e;
                        home.BeginInvoke(new MethodInvoker(MessagePump.PostQuit));
                    }
                }
            });
            user.Start();
            MessagePump.RunWithForm(new MainForm());
            ended.Set();
            user.Join();
            if (failure != null)
            {
                throw failure;
            }
            return !timedOut;
        }

        /// <summary>The entries follow the product's features; each opens its settings screen.</summary>
        [Fact]
        public void TheSettingsMenuListsTheProductsFeatures()
        {
            try
            {
                Screens.Start();
                Screens.Tap(ThreatCategory.c);
                Assert.Equal(new[] { "Virus protection", "Firewall" }, SettingsEntries());
                Program.EndSession();

                Screens.Start(Screens.AllFeatures);
                Screens.Tap(ThreatCategory.c);
                Assert.Equal(new[] { "Virus protection", "Firewall", "Anti-theft", "Browsing protection" }, SettingsEntries());
                Screens.Tap("Virus protection", "m_listItemClicked");
                Assert.IsType<VirusProtectionSettingsView>(Screens.Top);
                Screens.Host.Open(ProtectionFeature.Settings, null);
                Screens.Tap("Firewall", "m_listItemClicked");
                Assert.IsType<FirewallSettingsForm>(Screens.Top);
            }
            finally
            {
                Program.EndSession();
            }
        }

        [Fact]
        public void AboutShowsTheVersion()
        {
            try
            {
                Screens.Start();
                Screens.Choose(Screens.Top.Menu, "About");
                Assert.IsType<AboutView>(Screens.Top);
                Assert.StartsWith("Version 6.1 build 16361", Screens.Field<Control>(Screens.Top, "aboutViewLabel").Text);
            }
            finally
            {
                Program.EndSession();
            }
        }

        /// <summary>The device reports the button of a notification on the engine's queue; its screen opens.</summary>
        [Fact]
        public void ANotificationsButtonOpensItsScreen()
        {
            try
            {
                Screens.Start(Screens.AllFeatures);
                App.Crypto.NativeTypes.MessageQueueOptions options = new App.Crypto.NativeTypes.MessageQueueOptions();
                options.Size = (uint)Marshal.SizeOf(options);
                options.MaxMessageSize = 12;
                IntPtr queue = MessageQueue.MessageQueueApi.CreateQueue("75A47EEB-9BAF-4068-974D-6C26DEBC43E0", ref options);
                byte[] message = new byte[12];
                BitConverter.GetBytes(7).CopyTo(message, 0);
                BitConverter.GetBytes((uint)Model.ExitCode.Q).CopyTo(message, 4);
                BitConverter.GetBytes(1u).CopyTo(message, 8);
                Assert.True(MessageQueue.MessageQueueApi.WriteQueue(queue, message, 12, 0, 0));
                MessageQueue.MessageQueueApi.CloseQueue(queue);
                for (int i = 0; i < 20 && !(Screens.Top is AntiTheftSettingsView); i++)
                {
                    Program.Pump();
                }
                Assert.IsType<AntiTheftSettingsView>(Screens.Top);
            }
            finally
            {
                Program.EndSession();
            }
        }

        [Fact]
        public void LearnMoreOpensItsAddressWhenTheUserAgrees()
        {
            List<string> shown = new List<string>();
            try
            {
                Screens.Start(Screens.AllFeatures);
                int before = Screens.DeviceLog().Length;
                using (Screens.Answer(shown, DialogResult.No, DialogResult.Yes))
                {
                    Screens.Tap(ThreatCategory.d);
                    Assert.Equal("", Screens.DeviceLog().Substring(before));
                    Screens.Tap(ThreatCategory.d);
                }
                Assert.Equal(2, shown.Count);
                Assert.Contains("open http://www.jalvibex.example/mobile", Screens.DeviceLog().Substring(before));
            }
            finally
            {
                Program.EndSession();
            }
        }

        /// <summary>The help key's message starts the device's help viewer on the program's page.</summary>
        [Fact]
        public void TheHelpKeyStartsTheHelpViewer()
        {
            try
            {
                Screens.Start();
                int before = Screens.DeviceLog().Length;
                // The shell posts WM_HELP to the window in front.
                Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
                MethodInfo post = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI").GetMethod("PostMessage", BindingFlags.NonPublic | BindingFlags.Static, null, new[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null);
                Run(delegate { post.Invoke(null, new object[] { Screens.Top.Handle, Enum.ToObject(msg, 0x53), IntPtr.Zero, IntPtr.Zero }); },
                    delegate { MessagePump.PostQuit(); });
                Assert.Contains("start peghelp.exe file:", Screens.DeviceLog().Substring(before));
            }
            finally
            {
                Program.EndSession();
            }
        }

        /// <summary>
        /// With the keyboard, through the program's message loop: Return on the carousel opens the virus protection hub
        /// alone (the key's release does not act on the hub's list as well); Down and Return there start a scan.
        /// </summary>
        [Fact]
        public void ReturnOnTheCarouselOpensTheHubWhereDownAndReturnStartAScan()
        {
            try
            {
                Screens.Start();
                bool hubAlone = false;
                bool scanning = false;
                Assert.True(Run(
                    delegate { Screens.Field<Control>(Screens.Top, "carouselMenu").Focus(); SendKeys.Send("{ENTER}"); },
                    delegate { hubAlone = Screens.Top is VirusProtectionMainView; SendKeys.Send("{DOWN}{ENTER}"); },
                    delegate { scanning = Screens.Host.IsOpen(ProtectionFeature.Scan); MessagePump.PostQuit(); }));
                Assert.True(hubAlone);
                Assert.True(scanning);
            }
            finally
            {
                Program.EndSession();
            }
        }

        /// <summary>Exit asks for the password when one is set, then for confirmation, and ends the program.</summary>
        [Fact]
        public void ExitWithThePasswordEndsTheProgram()
        {
            List<string> shown = new List<string>();
            try
            {
                Screens.Start();
                Dispatcher.GetInstance().SetPassword("s3cret-code");
                IDisposable answers = Screens.Answer(shown, DialogResult.Yes);
                bool refused = false;
                bool ended = Run(
                    delegate { Screens.Type("wrong"); Screens.Find(Screens.Top.Menu, "Exit").PerformClick(); },
                    delegate { refused = Screens.Top is ProtectionStatusForm && shown.Count == 0; },
                    delegate { Screens.Type("s3cret-code"); Screens.Find(Screens.Top.Menu, "Exit").PerformClick(); });
                answers.Dispose();
                Assert.True(refused);
                Assert.True(ended);
                Assert.Null(Dispatcher.GetInstance());
            }
            finally
            {
                Screens.Type(null);
                Dispatcher.Initialize();
                Dispatcher.GetInstance().SetPassword("");
                Program.EndSession();
            }
        }
    }
}
