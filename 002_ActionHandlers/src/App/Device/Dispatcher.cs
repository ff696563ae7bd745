namespace App.Device
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Runtime.InteropServices;
    using App.Crypto;
    using App.Platform;
    using App.Process;
    using App.Shell;
    using Commands;
    using Model;
    using Platform2;

    /// <summary>
    /// The device's protection state as the screens see it: the engine's services (protection,
    /// browsing protection, firewall, anti-theft, scanner) behind one object, the settings store it
    /// attaches to AppSettings and LicenseState, and the notifications the program shows.
    /// Initialize creates it, Reset drops it.
    /// </summary>
    internal partial class Dispatcher : IFileExclusions
    {
        private static Dispatcher instance;

        private readonly IFilterRule store;
        private readonly IServiceControl service;
        private readonly IScanReport browsing;
        private readonly IDeviceQuery firewall;
        private readonly global::Platform.IScanSettings antiTheft;
        private readonly IScanController scanner;

        /// <summary>
        /// The notifications on screen, by code, and the codes that may not be shown.
        /// </summary>
        private readonly List<ExitCode> shown = new List<ExitCode>();
        private readonly List<ExitCode> disabled = new List<ExitCode>();
        private bool updatePending;

        private Dispatcher(IFilterRule store, IServiceControl service, IScanReport browsing, IDeviceQuery firewall, global::Platform.IScanSettings antiTheft, IScanController scanner)
        {
            this.store = store;
            this.service = service;
            this.browsing = browsing;
            this.firewall = firewall;
            this.antiTheft = antiTheft;
            this.scanner = scanner;
            this.AttachSettings();
        }

        /// <summary>
        /// The settings and the licence state read and write the engine's store.
        /// </summary>
        private void AttachSettings()
        {
            AppSettings.GetInstance().AttachStore(this.store);
            LicenseState.GetInstance().SetStore(this.store);
        }

        public static Dispatcher GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Detaches the settings from the store and drops the object; Initialize makes a new one.
        /// </summary>
        public static void Reset()
        {
            if (instance != null)
            {
                instance.Clear();
                instance.scanner.Dispose();
                AppSettings.GetInstance().ReleaseStore();
                LicenseState.GetInstance().ClearStore();
                instance = null;
            }
        }

        /// <returns>True while the engine's service answers.</returns>
        public static bool IsAvailable()
        {
            return instance != null && instance.service.IsConnected();
        }

        /// <summary>
        /// Reads the settings again from the store and tells their listeners.
        /// </summary>
        public void Refresh()
        {
            this.store.Refresh();
            AppSettings.GetInstance().RaiseRefreshed();
            AppSettings.GetInstance().RaiseChanged();
        }

        /// <summary>
        /// The licence state: not activated until an activation stored the subscription's expiry,
        /// expired once that date has passed.
        /// </summary>
        public ScanKind GetProtectionState()
        {
            DateTime? expiry = AppSettings.GetInstance().LastSync;
            if (!expiry.HasValue)
            {
                return ScanKind.NotActivated;
            }
            return expiry.Value < DateTime.Now ? ScanKind.g : ScanKind.B;
        }

        /// <summary>
        /// The owner's text the anti-theft settings show, kept beside the alert number.
        /// </summary>
        public string GetLicense()
        {
            return AppSettings.GetInstance().Alias;
        }

        /// <summary>
        /// The safe browser can start only while Internet Explorer is the default browser.
        /// </summary>
        public bool IsSafeBrowserAvailable()
        {
            return DefaultBrowser.IsIExploreDefault();
        }

        public bool HasLicense()
        {
            ScanKind state = this.GetProtectionState();
            return state != ScanKind.NotActivated && state != ScanKind.g;
        }

        public ProtectionLevel GetFirewallLevel()
        {
            return this.service.GetInfo();
        }

        /// <summary>
        /// How current the virus definitions are: Level1 when they were never updated, else Level0
        /// with the days since the last update.
        /// </summary>
        public Level GetUpdateLevel(out uint days)
        {
            DateTime? updated = AppSettings.GetInstance().LastUpdate;
            if (!updated.HasValue)
            {
                days = 0;
                return Level.Level1;
            }
            days = (uint)Math.Max((DateTime.Now - updated.Value).Days, 0);
            return Level.Level0;
        }

        public bool IsProtectionActive()
        {
            return this.service.IsActive();
        }

        public bool IsRealTimeEnabled()
        {
            return AppSettings.GetInstance().Enabled;
        }

        public bool UpdatesEnabled()
        {
            return AppSettings.GetInstance().Dirty;
        }

        public bool RoamingUpdatesEnabled()
        {
            return AppSettings.GetInstance().Selected;
        }

        public bool IsServiceRunning()
        {
            return this.service.IsPresent();
        }

        public void StartService()
        {
            this.service.Start();
        }

        public bool IsOnline()
        {
            return this.service.IsOnline();
        }

        public bool Detect()
        {
            return this.service.Detect();
        }

        public bool IsPaired()
        {
            return AppSettings.GetInstance().Shared;
        }

        public bool IsUpdateDue()
        {
            return this.updatePending;
        }

        public void SetUpdatePending(bool pending)
        {
            this.updatePending = pending;
        }

        public bool IsUpToDate()
        {
            return !this.updatePending && AppSettings.GetInstance().LastUpdate.HasValue;
        }

        public bool IsScanRunning()
        {
            return this.scanner.QueryRunning();
        }

        public bool IsBrowsingProtectionSupported()
        {
            return this.browsing.IsWindowsXpOrLater();
        }

        public bool IsBrowsingProtectionEnabled()
        {
            return AppSettings.GetInstance().Tracked;
        }

        public bool EnableDisableBrowsingProtection(bool enabled)
        {
            return this.browsing.SetEnabled(enabled);
        }

        public bool ChangeNetworkSetting(bool myOperatorOnly)
        {
            return this.browsing.SetVisible(myOperatorOnly);
        }

        public bool GetBrowsingStatistics(out DateTime? lastVerification, out uint reserved, out uint verified, out uint blocked)
        {
            return this.browsing.TryGetServerTime(out lastVerification, out reserved, out verified, out blocked);
        }

        public ItemCollection GetRules(string name, byte ruleSet)
        {
            return this.firewall.GetList(name, ruleSet);
        }

        public bool ResetRules(string name, byte ruleSet)
        {
            return this.firewall.RefreshList(name, ruleSet);
        }

        public bool SaveRules(string name, byte ruleSet)
        {
            return this.firewall.PushEntries(name, ruleSet);
        }

        public bool ApplyRules(string name)
        {
            return this.firewall.Register(name);
        }

        public bool SetPacketLog(bool enabled)
        {
            return this.firewall.SetFlag(enabled);
        }

        public bool GetStatistics(out uint value1, out uint value2, out uint value3, out uint value4, out uint value5, out uint value6, out uint value7, out uint value8)
        {
            return this.firewall.GetStatistics(out value1, out value2, out value3, out value4, out value5, out value6, out value7, out value8);
        }

        public bool GetLockInfo(out DateTime? lastLock, out ScanAction lockType, out DateTime? lastUnlock, out DateTime? previousUnlock)
        {
            return this.antiTheft.QueryTimestamps(out lastLock, out lockType, out lastUnlock, out previousUnlock);
        }

        public bool SetPassword(string password)
        {
            return this.antiTheft.ExecuteStringOperation(password);
        }

        public bool VerifyPassword(string password)
        {
            return this.antiTheft.ExecuteSecondStringOperation(password);
        }

        public bool SetCompact(bool value)
        {
            return this.antiTheft.ExecuteBoolOperation(value);
        }

        public bool SetRounded(bool value)
        {
            return this.antiTheft.ExecuteBoolOperationAlt(value);
        }

        public bool SetMuted(bool value)
        {
            return this.antiTheft.ExecuteBoolOperationThird(value);
        }

        public bool SetShadowed(bool value, string nickname)
        {
            return this.antiTheft.ExecuteBoolStringOperation(value, nickname);
        }

        public void GetDatabaseVersion(out uint major, out uint minor, out uint build, out uint revision)
        {
            this.scanner.GetVolumeInfo(out major, out minor, out build, out revision);
        }

        /// <summary>
        /// The engine's scanner, which also keeps the list of infected items.
        /// </summary>
        public IScanController GetScanner()
        {
            return this.scanner;
        }

        /// <summary>
        /// Starts the Updater in its activation mode, which confirms the licence with the update
        /// server; a silent update shows no questions.
        /// </summary>
        public bool StartUpdate(bool silent)
        {
            return this.StartUpdater(true, silent);
        }

        /// <summary>
        /// Tells the engine the modes the Updater asks it for (activation, quiet), then starts it.
        /// </summary>
        private bool StartUpdater(bool activation, bool silent)
        {
            MessageQueue.NativeApi.StartUpdateRequest modes = new MessageQueue.NativeApi.StartUpdateRequest();
            modes.SecurityUpdate = activation ? 1 : 0;
            modes.QuietMode = silent ? 1 : 0;
            MessageQueue.NativeApi.Call(MessageQueue.NativeApi.NativeOperation.StartUpdate, modes, null);
            DeviceState.Kernel.ProcessInformation info;
            string updater = AppPaths.InstallFolder() + "\\" + AppPaths.UpdaterExeName();
            if (DeviceState.Kernel.CreateProcess(updater, string.Empty, IntPtr.Zero, IntPtr.Zero, 0, 0, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, out info) == 0)
            {
                return false;
            }
            DeviceState.Kernel.CloseHandle(info.ProcessHandle);
            DeviceState.Kernel.CloseHandle(info.ThreadHandle);
            return true;
        }

        /// <summary>
        /// The update the user asks for: the Updater, with its questions.
        /// </summary>
        public bool PrepareActivation()
        {
            return this.StartUpdater(false, false);
        }

        public bool PrepareLicenseInstall(out bool useTempDatabaseFolder, out bool recover)
        {
            return this.service.GetStates(out useTempDatabaseFolder, out recover);
        }

        /// <summary>
        /// The licence file's state: Level0 when none is installed, Level1 when it holds data,
        /// Invalid when it is empty.
        /// </summary>
        public LogLevel CheckLicenseFile()
        {
            string path = Path.Combine(AppPaths.InstallFolder(), AppPaths.LicenceFileName());
            if (!File.Exists(path))
            {
                return LogLevel.Level0;
            }
            return new FileInfo(path).Length > 0 ? LogLevel.Level1 : LogLevel.Invalid;
        }

        public bool IsUpdatePossible()
        {
            return this.scanner.IsAvailable();
        }

        public bool ImportFiles(string filePattern, bool interactive, string gatewayAddress, string pin)
        {
            return this.scanner.RunNativeScan(filePattern, interactive, gatewayAddress, pin);
        }

        public void LockTemporaryFiles()
        {
            this.scanner.Pause();
        }

        public void UnlockTemporaryFiles()
        {
            this.scanner.Resume();
        }

        /// <summary>
        /// Shows the notification of the code, unless the code is disabled.
        /// </summary>
        public bool Add(ExitCode code, params string[] values)
        {
            if (this.disabled.Contains(code))
            {
                return false;
            }
            string text = values == null ? code.ToString() : code + ": " + string.Join(" ", values);
            if (!Notifications.Show(code, text))
            {
                return false;
            }
            if (!this.shown.Contains(code))
            {
                this.shown.Add(code);
            }
            return true;
        }

        public void Remove(params ExitCode[] codes)
        {
            foreach (ExitCode code in codes)
            {
                if (this.shown.Remove(code))
                {
                    Notifications.Hide(code);
                }
            }
        }

        public void Enable(params ExitCode[] codes)
        {
            foreach (ExitCode code in codes)
            {
                this.disabled.Remove(code);
            }
        }

        public void Disable(params ExitCode[] codes)
        {
            foreach (ExitCode code in codes)
            {
                if (!this.disabled.Contains(code))
                {
                    this.disabled.Add(code);
                }
            }
        }

        public void Clear()
        {
            this.Remove(this.shown.ToArray());
        }

        public bool Contains(ExitCode code)
        {
            return this.shown.Contains(code);
        }

        /// <summary>
        /// The shell's notification bubble (SHNotificationAdd/SHNotificationRemove).
        /// </summary>
        private static class Notifications
        {
            private static Guid owner = typeof(Dispatcher).GUID;

            public static unsafe bool Show(ExitCode code, string text)
            {
                ShellApi.ActivationInfo data = new ShellApi.ActivationInfo();
                fixed (char* html = (text + '\0').ToCharArray())
                {
                    data.Size = (uint)Marshal.SizeOf(data);
                    data.Mask = (uint)code;
                    data.ClassGuid = owner;
                    data.AppName = html;
                    return ShellApi.ActivateApp(ref data) == 0;
                }
            }

            public static void Hide(ExitCode code)
            {
                ShellApi.QueryAppState(ref owner, (uint)code);
            }
        }
    }
}
