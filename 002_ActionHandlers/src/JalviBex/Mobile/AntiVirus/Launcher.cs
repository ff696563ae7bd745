using CoreDll = DeviceState.Kernel;
using System;
using System.Diagnostics;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using App.Crypto;
using App.Device;
using App.Platform;
using App.Shell;
using Model;
using Localizer = Common.LocalizedText;
using MemoryCheck = Common.MemoryHelper;

namespace JalviBex.Mobile.AntiVirus
{
    public sealed class Launcher
    {
        private static void Main(string[] args)
        {
            IntPtr instanceEvent = CoreDll.CreateEvent(IntPtr.Zero, false, false, "8E4DFA1513074922B3480E2DE078FAD1");
            if (Marshal.GetLastWin32Error() != 183)
            {
                try
                {
                    if (instanceEvent != IntPtr.Zero)
                    {
                        uint processId = (uint)Process.GetCurrentProcess().Id;
                        CoreDll.SetEventData(instanceEvent, processId);
                    }
                }
                catch
                {
                }
                int i = 4;
                bool flag2;
                do
                {
                    string text = null;
                    string text2 = null;
                    bool flag = false;

                    try
                    {
                        try
                        {
                            Localizer.ResourceManager = (new ResourceManager("JalviBex.Mobile.AntiVirus.Calberen.Resource.Common.strings", Assembly.GetExecutingAssembly()));
                        }
                        catch (OutOfMemoryException)
                        {
                            throw new Exception("Not enough memory to complete the operation.");
                        }
                        LanguageCulture language = LanguageCulture.GetCurrent();
                        language.PersistLanguage();
                        Localizer.Culture = null;
                        if (ProtectionService.IsSetupDone())
                        {
                            ProtectionService.LaunchLauncher();
                        }
                        if (MemoryCheck.HasEnoughMemory())
                        {
                            bool flag3 = Launcher.StartSession(args);
                            ScanEventBinder.Bind(Launcher.session, ProtectionMonitor.GetInstance());
                            flag = true;
                            if (flag3)
                            {
                                MainForm form = new MainForm();
                                MessagePump.RunWithForm(form);
                            }
                        }
                        else
                        {
                            var host = new PluginHost();
                            string text3 = host.GetString("ShortApplicationName");
                            MessageBox.Show(string.Format(Localizer.Culture, Localizer.GetText("M.Error.NotEnoughMemoryToStartAv"), text3), text3, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
                            CoreDll.CloseHandle(instanceEvent);
                            instanceEvent = IntPtr.Zero;
                            return;
                        }
                    }
                    catch (OutOfMemoryException ex)
                    {
                        text2 = ex.ToString();
                        text = Localizer.GetText("M.Error.NotEnoughMemoryToCompleteTheOperation");
                    }
                    catch (Exception ex2)
                    {
                        text2 = ex2.ToString();
                        text = ex2.Message;
                    }
                    catch
                    {
                        text2 = "Application terminated abnormally";
                        text = text2;
                    }
                    finally
                    {
                        ScanEventBinder.Unbind();
                        if (Launcher.session != null)
                        {
                            Launcher.session.Dispose();
                            Launcher.session = null;
                        }
                        SubscriptionPluginHost.ReleaseInstance();
                        ProtectionMonitor.ReleaseInstance();
                        LanguageCulture.InitializeLanguage();
                        ErrorReporter.Report(text, text2, flag || i == 0);
                    }
                    if (flag)
                    {
                        break;
                    }
                    flag2 = --i >= 0;
                }
                while (flag2);
                CoreDll.EventModify(instanceEvent, 3U);
                CoreDll.CloseHandle(instanceEvent);
                instanceEvent = IntPtr.Zero;
            }
            else
            {
                // The program runs already: its window comes to the front (on the device the
                // Compact Framework does this for the second start).
                using (PluginHost host = new PluginHost())
                {
                    WindowActivation.ActivateOther(host.GetString("FormTitle"));
                }
                CoreDll.CloseHandle(instanceEvent);
                instanceEvent = IntPtr.Zero;
            }
        }

        private static bool StartSession(string[] args)
        {
            FileMarker.WriteStateFile();
            if (!ProtectionService.TryInitialize() || !ProtectionService.CheckPrerequisites())
            {
                return false;
            }
            IntPtr service = ServiceApi.GetServiceHandle("FSS0:", IntPtr.Zero, 0U);
            if (service == CoreDll.InvalidHandle)
            {
                throw new Exception(string.Format(Localizer.Culture, Localizer.GetText("M.Error.InternalError"), new object[]
                {
                    "66"
                }));
            }
            IFormFactory factory = new AppFactory();
            Launcher.session = new ProtectionService(factory);
            EngineHolder.SetEngine(Launcher.session);
            CommandLine commandLine = new CommandLine(args);
            bool flag = commandLine.GetValue("/showminimized") == "1";
            bool flag2 = AppSettings.GetInstance().Timeout == 6;
            if (!flag && (!flag2 || !LicenseState.BoolSettingAccessor.NestedFlagAccessor.Flag()))
            {
                Launcher.session.TryResume();
            }
            Launcher.session.ShowWelcome();
            Dispatcher.GetInstance().Enable(new ExitCode[] { ExitCode.Code23 });
            MessagePump.AddFilter(new WindowMessageHook());
            return true;
        }

        private Launcher()
        {
        }

        private static IScanSession session;
    }
}
