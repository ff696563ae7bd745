/*
 * Declares the interfaces and enums that sessions, services, screens and presenters use to talk to
 * each other across several namespaces, plus one concrete class, ItemCollection. Apart from
 * ItemCollection, nothing here has a method body, so behaviour lives in the implementing classes.
 * Several interfaces (IScanSession, IProtectionService, IScanController) use paired Add/Remove
 * methods in place of C# events, so a handler passed to Add must be passed to the matching Remove
 * to detach it. Many enums give two or more names to one numeric value. Any comparison, switch or
 * dictionary keyed by such a value treats the aliases as one, and Enum.ToString may return any of
 * the names. ItemCollection forwards every list operation to an inner List and keeps a modified
 * mark, a name and a version beside it.
 */
namespace JalviBex.Mobile.AntiVirus
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Windows.Forms;
    using App.Platform;

    /// <summary>
    /// Exposes one read-only Kind. Because ProtectionFeature has aliases, two sources can report
    /// equal kinds under different names, for example Pairing and SmsSending, which are both 23.
    /// </summary>
    public interface IScanSource
    {
        ProtectionFeature Kind { get; }
    }

    /// <summary>
    /// Values run consecutively from 1000 (0x3e8) for ScanFailed to 1010 (0x3f2) for Unknown. No
    /// member is 0, so default(ScanState), for example an unset field, matches no named member.
    /// </summary>
    internal enum ScanState
    {
        ScanFailed = 0x3e8,
        UpdateFailed = 0x3e9,
        CleanFailed = 0x3ea,
        DeleteFailed = 0x3eb,
        QuarantineFailed = 0x3ec,
        RestoreFailed = 0x3ed,
        LicenseFailed = 0x3ee,
        ActivationFailed = 0x3ef,
        ConnectionFailed = 0x3f0,
        StorageFull = 0x3f1,
        Unknown = 0x3f2,

        // The names the callers report the errors under.
        Queued = ScanFailed,
        UpdateError = UpdateFailed,
        /// <summary>
        /// B shares 1002 with CleanFailed. A switch over ScanState cannot use both names as
        /// separate case labels, because C# rejects duplicate case values.
        /// </summary>
        B = CleanFailed,
        NoRules = DeleteFailed,
        ResetFailed = QuarantineFailed,
        SaveFailed = RestoreFailed,
        D = LicenseFailed,
        ActivationError = ActivationFailed,
        Error = ConnectionFailed,
        CouldntCompleteOperationError = StorageFull,
        /// <summary>
        /// F shares 1010 with Unknown, the highest value, so a range check such as state &lt;=
        /// ScanState.Unknown covers every member and alias.
        /// </summary>
        F = Unknown
    }

    /// <summary>
    /// Session contract; it is disposable and takes status-change handlers through AddStatusChanged
    /// and RemoveStatusChanged rather than an event.
    /// </summary>
    internal interface IScanSession : IDisposable
    {
        void AddStatusChanged(EventHandler handler);
        void RemoveStatusChanged(EventHandler handler);
        IAlertDialogHost GetSession();
        IProtectionService GetResourceGuard();
        IDataVerifier GetMonitor();
        int GetSecurityFlags();
        string GetAppName();
        int GetStatusCode();
        bool IsEnabled();
        void SetEnabled(bool enabled);
        void Shutdown(bool fullShutdown);
        void ShowWelcome();
        bool IsSessionRunning();
        void TryResume();
        bool TryActivate();
        bool IsReady();
        bool EnsureReady();
        bool StartScan();
        void DisableSecurity();
        void ReportProgress(uint pairingMethod);
        /// <summary>
        /// Takes a non-generic ArrayList, so the element type is not checked at compile time; the
        /// implementation must cast each element.
        /// </summary>
        void ReportDetections(ArrayList smsList);
        void ReportMessage(string pairingCode);
        void StartBackgroundScan();
        void StopBackgroundScan();
        void NotifyScanComplete();
        void NotifyStatusChanged();
        bool HasActiveLicense();
        bool CheckLicense();
        bool StartProtection(bool quickScanRequested);
        /// <summary>
        /// Same flag as StartProtection plus a second flag, so callers must pass both in this
        /// order.
        /// </summary>
        bool StartMonitoring(bool quickScanRequested, bool fromSilentSigUpdate);
        bool IsScanScheduled();
        bool IsUpToDate();
        bool IsMonitoring();
        bool VerifyAssemblyVersion();
        /// <summary>
        /// The message is passed by ref, so the implementation can change it in place for the
        /// caller. The type comes from Microsoft.WindowsCE.Forms, which ties this interface to the
        /// .NET Compact Framework.
        /// </summary>
        bool FilterWindowMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }

    /// <summary>
    /// The screens, in the order of their ids; a screen of a higher level closes over lower ones.
    /// </summary>
    public enum ProtectionFeature
    {
        /// <summary>
        /// A is 0 and each following member adds one, up to n at 27. The alias block below adds
        /// names but no new values.
        /// </summary>
        A,
        a,
        B,
        b,
        C,
        c,
        Restore,
        d,
        E,
        e,
        F,
        f,
        G,
        g,
        H,
        Alert,
        I,
        i,
        J,
        j,
        K,
        k,
        /// <summary>
        /// Ids compare by value, so adding a member in this list renumbers every later member. That
        /// changes which screens rank above which.
        /// </summary>
        Enabled,
        l,
        M,
        m,
        N,
        n,

        // The names the callers use for the same screens.
        Home = A,
        /// <summary>
        /// Home and Overview both equal A, 0, which is also default(ProtectionFeature).
        /// </summary>
        Overview = A,
        VirusProtection = a,
        VirusProtectionMainView = a,
        VirusProtectionStatus = B,
        Firewall = b,
        FirewallStatus = C,
        FirewallDetails = C,
        AntiTheft = c,
        Scan = d,
        /// <summary>
        /// Scanner and Info both map to n, 27, the highest id, so they rank above every other
        /// screen.
        /// </summary>
        Scanner = n,
        InfectedFiles = E,
        InfectedFileDetails = e,
        ScanResults = F,
        /// <summary>
        /// AntiTheftSettings maps to Alert, 15, which is ten ids above AntiTheft (c, 5).
        /// </summary>
        AntiTheftSettings = Alert,
        Settings = G,
        FirewallSettings = g,
        VirusProtectionSettings = H,
        VirusProtectionSettingsView = H,
        About = i,
        Help = i,
        Message = J,
        WelcomeDialog = J,
        /// <summary>
        /// Message, WelcomeDialog, PurchaseInfo and AutomaticUpdatesInfo all equal J, 18; code
        /// keyed by the value sees them as one screen.
        /// </summary>
        PurchaseInfo = J,
        AutomaticUpdatesInfo = J,
        Rules = j,
        FirewallRules = j,
        AddRule = K,
        FirewallRule = K,
        EditRule = k,
        FirewallTriggerRule = k,
        BrowsingProtection = M,
        BrowsingProtectionStatus = N,
        Info = n,
        ActionCenter = l,
        SignatureUpdate = I,
        /// <summary>
        /// ActionCenter, Pairing, PairingByCode, SmsSending, Unpairing and StatusRefresh all equal
        /// l, 23.
        /// </summary>
        Pairing = l,
        PairingByCode = l,
        SmsSending = l,
        Unpairing = l,
        StatusRefresh = l
    }

    /// <summary>
    /// Item list contract. Items are addressed both by a uint id and by an int position, and four
    /// kinds of change notification attach through Add/Remove pairs.
    /// </summary>
    public interface IProtectionService : IDisposable
    {
        void AddRefreshed(EventHandler handler);
        void RemoveRefreshed(EventHandler handler);
        void AddItemsChanged(EventHandler handler);
        void RemoveItemsChanged(EventHandler handler);
        void AddScanCompleted(EventHandler handler);
        void RemoveScanCompleted(EventHandler handler);
        void AddScanStarted(EventHandler handler);
        void RemoveScanStarted(EventHandler handler);
        int GetItemCount();
        int GetUnresolvedCount();
        Collection<uint> GetItemIds();
        void AddOrUpdate(uint itemId, uint status);
        bool CanRemove(uint itemId);
        void Remove(uint itemId);
        bool TryClean(uint itemId);
        bool TryQuarantine(uint itemId);
        /// <summary>
        /// Out parameters come in the order name, mode, resolved, then the includeDetails input,
        /// details, and infected last.
        /// </summary>
        bool GetItemAt(int index, out uint itemId, out string name, out UpdateMode mode, out bool resolved, bool includeDetails, out string[] details, out bool infected);
        /// <summary>
        /// The same data as GetItemAt, but ordered differently: infected comes before the
        /// includeDetails input and details comes last. Named arguments avoid swapping the two
        /// bools.
        /// </summary>
        bool TryGetItem(uint itemId, int index, out string name, out UpdateMode mode, out bool resolved, out bool infected, bool includeDetails, out string[] details);
        /// <summary>
        /// Judges the whole id list at once and returns two answers through out parameters, not one
        /// per item.
        /// </summary>
        void EvaluateItems(IList<uint> itemIds, out bool canClean, out bool canRemove);
        void RefreshFirst(int count);
        void RefreshItem(uint itemId, int index);
    }

    /// <summary>
    /// Success is 0, so an unset ResultCode reads as Success; Forms is 1.
    /// </summary>
    public enum ResultCode
    {
        Success,
        Forms
    }

    /// <summary>
    /// Screen host contract. Screens are opened, checked and closed by ProtectionFeature id, so
    /// aliases with equal values address the same screen.
    /// </summary>
    internal interface IAlertDialogHost : IDisposable
    {
        IRenderer Storage { get; }
        IImageSource Updater { get; }
        IThemeColors Configuration { get; }
        ILayoutMetrics LicenseInfo { get; }
        Form TopForm { get; }
        void BringToFront();
        bool ConfirmExit();
        bool ConfirmProductActivation();
        bool ConfirmUpdate();
        /// <summary>
        /// Takes the same arguments as MessageBox.Show with text, caption, buttons, icon and
        /// default button, and returns the chosen DialogResult.
        /// </summary>
        DialogResult ShowMessage(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton);
        /// <summary>
        /// Takes a ScanState, so valid codes lie between 1000 and 1010.
        /// </summary>
        void ReportError(ScanState state);
        bool Open(ProtectionFeature feature, object argument);
        /// <summary>
        /// Like Open, but with a handler for when the form closes.
        /// </summary>
        bool OpenForm(ProtectionFeature feature, object argument, EventHandler closedHandler);
        bool IsOpen(ProtectionFeature feature);
        void CloseFormsAbove(ProtectionFeature feature);
        void CloseAll();
        void DismissDialog();
        void CloseForm(ProtectionFeature feature);
    }

    public interface IRefreshable
    {
        void Activate();
        void Refresh();
        bool Subscribe();
    }

    /// <summary>
    /// License and recovery contract; InstallLicense takes the license as raw bytes.
    /// </summary>
    public interface IDataVerifier
    {
        bool Activate(bool force, bool silent);
        bool CheckPreconditions();
        bool InstallLicense(byte[] license);
        /// <summary>
        /// The bool return and the out recovered flag are separate results; the caller reads both.
        /// </summary>
        bool TryRecoverFiles(out bool recovered);
        void ShowAutomaticUpdatesInfo();
        void SetDecodedProperty();
    }
}

namespace ActionHandlers
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using App.Device;
    using App.Platform;
    using JalviBex.Controls.MobileSecurity;
    using MessageQueue;
    using Model;

    /// <summary>
    /// Plain string getter and setter pairs for seven values, plus CloseView.
    /// </summary>
    internal interface ISettingsValues
    {
        string GetMajorMinorVersion();
        void SetMajorMinorVersion(string majorMinorVersion);
        string GetBuildNumber();
        void SetBuildNumber(string buildNumber);
        string GetRevisionLabel();
        void SetRevisionLabel(string revisionLabel);
        string GetScannerBuild();
        void SetScannerBuild(string scannerBuild);
        string GetOwnerName();
        void SetOwnerName(string ownerName);
        string GetSubscriptionNumber();
        void SetSubscriptionNumber(string subscriptionNumber);
        string GetImsiNumber();
        void SetImsiNumber(string imsiNumber);
        void CloseView();
    }

    internal interface IStartable
    {
        void Start();
        void RequestClose();
    }

    internal interface IMessageSink
    {
        void Run();
        void ShowMessage(string message);
    }

    internal interface IDismissable
    {
        void Dismiss();
    }

    internal interface IPageNavigator
    {
        void Dismiss();
        void CheckWindow();
        void Stop();
    }

    /// <summary>
    /// Configuration screen contract. Initialize takes the ThreatCategory list that SelectItem and
    /// SetItemEnabled later address one category at a time.
    /// </summary>
    internal interface IConfigurationView
    {
        bool IsActive();
        void SetControlsEnabled(bool value);
        /// <summary>
        /// ScanDepth has three values, 0 to 2.
        /// </summary>
        void SetScanDepth(ScanDepth value);
        void SetProtectionStyle(ThemeStyle value);
        void SetUpdateStyle(ThemeStyle value);
        void SetSubscriptionStyle(ThemeStyle value);
        void SetShowEnabledBy(bool value);
        void SetPrimaryAction(ScanMode value);
        void SetPrimaryActionEnabled(bool value);
        void SetSecondaryAction(ScanMode value);
        void SetSecondaryActionEnabled(bool value);
        void SelectItem(ThreatCategory category);
        void SetItemEnabled(ThreatCategory category, bool enabled);
        void Initialize(IList<ThreatCategory> categories);
        void RefreshStatus();
        void ShowAntiTheftNotSupported();
        void ShowAntiTheftSettingsNotSupported();
    }

    /// <summary>
    /// The anti-theft settings screen as its presenter (ProtectionPresenter) sees it: the lock
    /// password and its confirmation, the three remote commands, the alert with its number, and
    /// the owner's text.
    /// </summary>
    internal interface IScanSettings
    {
        void SetMuted(bool value);
        void SetCompact(bool value);
        void SetRounded(bool value);
        void SetShadowed(bool value);
        void SetNickname(string value);
        void SetLicense(string value);
        bool IsMuted();
        bool IsCompact();
        bool IsRounded();
        bool IsShadowed();
        string GetNickname();
        string GetLicense();
        string GetPassword();
        string GetConfirmation();
        string GetPlaceholder();
        void StorePassword(string value);
        void StoreConfirmation(string value);
        bool IsPasswordChanged();
        DialogResult AskToSave();
        void CloseSettings();
        void ShowEmptyValueError();
        void ShowKeyMissingError();
        void ShowPasswordMismatchError();
        void ShowWeakPasswordError();
    }

    /// <summary>
    /// None is 0, so an unset ScanMode reads as None.
    /// </summary>
    public enum ScanMode
    {
        None,
        Activate,
        ScanAll,
        Update,

        // The names the presenter uses for the same commands: B updates (always enabled, as on the
        // virus protection hub), b scans (enabled with real-time scanning, as the hub's Scan now).
        A = None,
        a = Activate,
        B = Update,
        b = ScanAll
    }

    /// <summary>
    /// The anti-theft settings presenter (ProtectionPresenter) as its screen sees it.
    /// </summary>
    internal interface IFileScanner
    {
        void LoadSettings();
        void SuspendPrompts();
        void CommitChanges();
        bool HandleUnsavedChanges();
        bool CheckLicense();
        void EnforceWeakPasswordRule();
        bool IsFrequencyEnabled();
        bool EnsureCachedKey();
        bool ValidateKey(string key);
    }

    internal interface IRevealable
    {
        void CloseView();
    }

    internal interface IViewController
    {
        void Close();
        void ShowPrimary();
        void ShowSecondary();
        void LaunchBrowser();
    }

    internal interface IRetryable
    {
        /// <summary>
        /// Returns the shared ItemCollection type, whose IsModified mark is set only through Save
        /// or its setter.
        /// </summary>
        Commands.ItemCollection GetRules();
        void SaveEnabledState();
        void RequestClose();
    }

    internal interface IEventNotifier
    {
        /// <summary>
        /// Write-only; the notifier exposes no way to read the progress back.
        /// </summary>
        int Progress { set; }
        void Notify(string message, Stage stage);
        void Clear();
    }

    internal interface ICancellable
    {
        void Exit();
    }

    internal interface IProgressReporter
    {
        void ShowFirewall();
        void ShowVirusProtection();
        void ShowAntiTheft();
        void ShowBrowsingProtection();
    }

    internal interface IPauseable
    {
        void Exit();
        void ShowSettingsPage();
        void ShowDetailsPage();
    }

    /// <summary>
    /// Holds two sets of the same kinds of values: Existing protocol and ports, and the editable
    /// protocol, direction and ports. Ports travel as strings, so they must be parsed and checked,
    /// as IRecordMatcher.IsRangeValid does with string arguments.
    /// </summary>
    internal interface IScanProfile
    {
        bool FieldsEnabled { set; }
        bool EnableRule { get; set; }
        string RuleName { get; set; }
        ErrorState ExistingProtocol { get; set; }
        string ExistingStartPort { get; set; }
        string ExistingEndPort { get; set; }
        ErrorState Protocol { get; set; }
        FirewallDirection Direction { get; set; }
        string StartPort { get; set; }
        string EndPort { get; set; }
        /// <summary>
        /// Read-only, while FieldsEnabled is write-only, so the two cannot be read back
        /// symmetrically.
        /// </summary>
        bool IsEditable { get; }
        void ShowRuleNameError();
        void ShowPortsError();
    }

    internal interface IRecordMatcher
    {
        int MaxPort();
        int Priority();
        void CopyToEntry();
        bool ApplyAndSchedule();
        /// <summary>
        /// Takes both ends of a range as unparsed strings.
        /// </summary>
        bool IsRangeValid(string from, string to);
    }

    public interface ILifecycle
    {
        void Close();
        void Refresh();
    }

    /// <summary>
    /// Both dates are nullable, so getters may return null and setters accept it.
    /// </summary>
    internal interface IDateTracker
    {
        DateTime? GetLastScanDate();
        void SetLastScanDate(DateTime? date);
        DateTime? GetLastUpdateDate();
        void SetLastUpdateDate(DateTime? date);
        void Close();
    }

    internal interface IStatusProvider
    {
        InfectedFileModel GetModel();
        void Refresh();
        void Close();
        bool CanRelease();
        bool IsInfected();
        void RemoveFile();
    }

    internal interface IEngineSelector
    {
        bool GetRealTimeEnabled();
        void SetRealTimeEnabled(bool enabled);
        bool GetUpdatesEnabled();
        void SetUpdatesEnabled(bool enabled);
        bool GetRealTimeChecked();
        void SetRealTimeChecked(bool isChecked);
        AutomaticUpdatesMode GetSelectedMode();
        void SetSelectedMode(AutomaticUpdatesMode mode);
        void Close();
    }

    internal interface IFilterView
    {
        void SetItemCount(int count);
        int GetItemCount();
        DialogResult ConfirmDelete();
        void ShowDeleteFailed(string message);
        void UpdateEmptyState();
        void Close();
    }

    internal interface IStartupHook
    {
        void Run();
    }

    /// <summary>
    /// Eight members, 0 to 7; each letter alias below repeats one of them.
    /// </summary>
    public enum ThreatCategory
    {
        VirusProtection,
        Firewall,
        AntiTheft,
        BrowsingProtection,
        Backup,
        Settings,
        Buy,
        LearnMore,

        // The names the presenter uses for the same items.
        A = VirusProtection,
        a = Firewall,
        B = AntiTheft,
        b = BrowsingProtection,
        C = Backup,
        c = Settings,
        D = Buy,
        d = LearnMore
    }

    internal interface IVirusSignatureLoader : IDisposable
    {
        void Load();
        void RefreshView();
        void CheckSubscriptionState();
        void HandleAction(ThreatCategory category, bool isSubscribeSelected);
        bool IsActionEnabled(ThreatCategory category);
        void RunDeviceCommand();
        void EnableProtection();
        void RequestSync();
        void RunSecondaryCommand();
        bool TryEnableDeviceProtection();
    }

    /// <summary>
    /// Protected is 0, Warning 1 and Alert 2; A, a and B repeat these.
    /// </summary>
    public enum ScanDepth
    {
        Protected,
        Warning,
        Alert,

        // The names the presenter uses for the same states.
        A = Protected,
        a = Warning,
        B = Alert
    }

    public interface IEnablable
    {
        bool IsEnabled();
        void SetEnabled(bool enabled);
        void CloseView();
    }

    internal interface IStateMonitor
    {
        bool NetworkSelectorEnabled { get; set; }
        bool BrowsingProtectionChecked { get; set; }
        bool MyOperatorSelected { get; set; }
        void ShowErrorMessage();
        void FormHasClosing();
    }

    internal interface IQueueProcessor
    {
        void Load();
        void AcceptAndClose();
        void CloseWithoutSaving();
        bool SaveOnClose();
        bool ValidateAntiVirusState();
        bool IsAntiVirusEnabled();
        bool IsBrowsingProtectionEnabled();
        void UpdateCheckBoxState();
    }

    /// <summary>
    /// Reader contract with a Priority, an EntryCount and a bool-returning ReadNext; it is
    /// disposable in addition to Close.
    /// </summary>
    internal interface IHistoryReader : IDisposable
    {
        Priority Priority { get; }
        int EntryCount { get; }
        bool ReadNext();
        void Open();
        void Close();
        void Clear();
    }

    public interface IStatusPanelHost
    {
        string Title { get; set; }
        void CloseView();
        void ShowItems(IList<StatusPanelItem> items);
    }

    public interface IFocusable
    {
        void CloseView();
        void ReloadRules();
        bool Focused { get; }
        DialogResult ConfirmSaveChanges();
        DialogResult ConfirmResetChanges();
    }

    /// <summary>
    /// Rules are addressed by int index into Rules for removal, editing and enabling.
    /// </summary>
    internal interface IBackgroundWorker : IDisposable
    {
        Commands.ItemCollection Rules { get; }
        void RequestClose();
        bool EnsureRulesExist();
        void PromptDiscardChanges();
        void ResetProfile();
        void RemoveRule(int index);
        void RequestAddRule();
        void RequestAddTriggerRule();
        void RequestEditRule(int index);
        /// <summary>
        /// Returns whether the change took, unlike RemoveRule, which returns nothing.
        /// </summary>
        bool SetRuleEnabled(int index, bool enabled);
    }

    internal interface IRulesProvider
    {
        ProtectionLevel SelectedLevel { get; set; }
        bool ComboEnabled { get; set; }
        void ShowDenyAllWarning();
        DialogResult AskAllowAll();
        void Close();
    }

    internal interface IPathResolver
    {
        void Load();
        void ShowLink(string link);
        void Close();
        bool ConfirmDiscard();
    }

    internal interface IServiceRunner
    {
        bool RealTimeEnabled { get; }
        void CloseView();
        void OpenScanner();
        void OpenQuarantine();
        void ExitApplication();
        void OpenSettings();
        void ShowNotImplemented();
        void OpenUpdates();
        void RefreshStatus();
    }

    internal interface IPolicyHolder
    {
        PositionPair State { get; set; }
        void Close();
        void RefreshDetails();
    }

    internal interface IRequestHandler
    {
        void Load();
        void Stop();
        void Evaluate();
    }

    /// <summary>
    /// ConfirmAndDelete returns a new id list rather than changing the one it is given.
    /// </summary>
    internal interface IScanCache : IDisposable
    {
        void Close();
        void Start();
        List<uint> ConfirmAndDelete(List<uint> itemIds);
        void ReleaseItems(IList<uint> itemIds);
        void QuarantineItems(IList<uint> itemIds);
        void ShowItemDetails(uint itemId);
        /// <summary>
        /// Reads one item by position into four out values; GetItemId gives only the id for a
        /// position.
        /// </summary>
        void LoadItem(int index, out uint itemId, out string name, out string threat, out bool infected);
        uint GetItemId(int index);
        void GetActionAvailability(IList<uint> itemIds, out bool canRelease, out bool canDelete);
        List<uint> GetIds();
    }

    internal interface IUpdateHandler
    {
        void Update();
        void SetAutomatic(bool enabled);
    }
}

namespace App.Process
{
    using App.Platform;

    /// <summary>
    /// None is 0 and is the default, distinct from both Success and Failure.
    /// </summary>
    internal enum ProbeResult
    {
        None,
        Success,
        Failure
    }

    /// <summary>
    /// Every method takes a StatusCode first. Reads return bool for success and deliver the value
    /// through out or ref parameters.
    /// </summary>
    internal interface IFilterRule
    {
        void Reset();
        void Refresh();
        bool TrySetMode(StatusCode code, out bool value);
        bool TryGetCount(StatusCode code, out int value);
        bool ReadName(StatusCode code, out string value, uint maxLength);
        /// <summary>
        /// The buffer is passed by ref so the implementation may swap in another array, and the
        /// length comes back separately. ReadBlockWithName instead passes its length by ref as a
        /// uint.
        /// </summary>
        bool ReadBlock(StatusCode code, ref byte[] buffer, out int length);
        bool WriteFlag(StatusCode code, bool value);
        bool WriteValue(StatusCode code, int value);
        bool WriteText(StatusCode code, string value);
        bool WriteBlock(StatusCode code, byte[] value);
        bool TryWriteCheck(StatusCode code, string name, out bool value);
        bool TryWriteCount(StatusCode code, string name, out int value);
        bool ReadText(StatusCode code, string name, out string value, uint maxLength);
        bool ReadBlockWithName(StatusCode code, string name, ref byte[] buffer, ref uint length);
    }
}

namespace Platform2
{
    using System;
    using Model;

    internal interface IDeviceQuery
    {
        bool IsRunning();
        bool Register(string name);
        Commands.ItemCollection GetList(string name, byte nameLength);
        bool RefreshList(string name, byte flags);
        bool PushEntries(string name, byte flags);
        bool GetVersion(out uint major, out uint minor, out uint build);
        /// <summary>
        /// Eight uint counters returned through out parameters in a fixed order; the bool reports
        /// success.
        /// </summary>
        bool GetStatistics(out uint scanned, out uint infected, out uint cleaned, out uint deleted, out uint quarantined, out uint skipped, out uint errors, out uint total);
        bool Close();
        bool SetFlag(bool value);
        bool GetFlag(out bool value);
    }

    /// <summary>
    /// Bits are powers of two from 1 to 0x100. None and Default are both 0, and Flags lets values
    /// be combined, for example Files | Archives = 3.
    /// </summary>
    [Flags]
    public enum ScanFlags
    {
        Files = 1,
        None = 0,
        Archives = 2,
        Memory = 4,
        Registry = 8,
        Email = 0x10,
        Cards = 0x20,
        Default = 0,
        Removable = 0x40,
        Network = 0x80,
        Compressed = 0x100,
        /// <summary>
        /// Triggered and F equal Compressed (0x100), Conditional equals Archives (2), and b equals
        /// Memory (4). A test such as (flags &amp; Archives) != 0 is therefore also a test for
        /// Conditional, and HasFlag(None) is true for every value.
        /// </summary>
        Triggered = Compressed,
        Conditional = Archives,
        b = Memory,
        F = Compressed
    }

    /// <summary>
    /// Each method but Clear takes a params array of ExitCode, so callers can pass zero or more
    /// codes directly.
    /// </summary>
    internal interface IFileExclusions
    {
        bool Add(ExitCode code, params string[] values);
        void Remove(params ExitCode[] codes);
        void Enable(params ExitCode[] codes);
        void Disable(params ExitCode[] codes);
        void Clear();
        bool Contains(ExitCode code);
    }

    /// <summary>
    /// File is 0, so an unset ItemKind reads as File.
    /// </summary>
    public enum ItemKind
    {
        File,
        Folder,
        Archive,
        Memory,
        Message,
        Other
    }
}

namespace App.Device
{
    using System;

    /// <summary>
    /// Two bits: Read | Write is 3. Predefined is the same bit as Read, and Hidden and B are the
    /// same bit as Write, so each set bit answers to two or three names.
    /// </summary>
    [Flags]
    public enum AccessFlags
    {
        None = 0,
        Read = 1,
        Write = 2,
        Predefined = Read,
        Hidden = Write,
        B = Write
    }
}

namespace App.Crypto
{
    using System;
    using System.Collections.Generic;
    using App.Device;
    using App.Platform;
    using App.Shell;

    /// <summary>
    /// TryGetServerTime returns the time as a nullable DateTime and also returns year, month and
    /// day as separate uints.
    /// </summary>
    internal interface IScanReport
    {
        bool SetEnabled(bool enabled);
        bool HasLicense();
        bool SetVisible(bool visible);
        bool IsActivated();
        bool IsWindowsXpOrLater();
        bool TryGetServerTime(out DateTime? time, out uint year, out uint month, out uint day);
    }

    internal interface IServiceControl
    {
        bool IsConnected();
        ProtectionLevel GetInfo();
        void Connect();
        bool HasFeature();
        /// <summary>
        /// Returns two flags through out parameters; the bool result reports whether they were
        /// read.
        /// </summary>
        bool GetStates(out bool enabled, out bool active);
        bool IsSupported();
        bool Enable();
        bool SetMode(bool value);
        bool SetPower(bool value);
        bool Detect();
        bool IsActive();
        void Start();
        bool IsOnline();
        bool IsPresent();
    }

    /// <summary>
    /// Scanner contract with four notifications attached through Add/Remove pairs. Entries are
    /// addressed by an index and a subIndex pair.
    /// </summary>
    internal interface IScanController : IDisposable
    {
        void AddStarted(EventHandler handler);
        void RemoveStarted(EventHandler handler);
        void AddCompleted(EventHandler handler);
        void RemoveCompleted(EventHandler handler);
        void AddIdle(EventHandler handler);
        void RemoveIdle(EventHandler handler);
        void AddItemScanned(EventHandler handler);
        void RemoveItemScanned(EventHandler handler);
        bool QueryRunning();
        void Pause();
        void Resume();
        bool SetEnabledFlag(bool enabled);
        /// <summary>
        /// Returns a bool and takes include and exclude patterns; BeginScanAsync takes only a path
        /// and the recursion flag and returns nothing.
        /// </summary>
        bool RunNativeScan(string path, bool recursive, string include, string exclude);
        void BeginScanAsync(string path, bool recursive);
        void Abort();
        void SetCapture(bool capture);
        bool IsAvailable();
        bool GetLimit(out uint limit);
        bool GetPosition(out uint position);
        bool GetPathInfo(uint index, uint subIndex, out string path, out bool isFolder, out bool exists);
        bool GetSize(uint index, uint subIndex, out uint size, out bool exact);
        /// <summary>
        /// Takes a third index, linkIndex, beside the index and subIndex pair that the other
        /// accessors use.
        /// </summary>
        bool GetLinkTarget(uint index, uint subIndex, uint linkIndex, out string target);
        bool SetTimes(uint index, uint subIndex);
        bool ListEntries(List<FileEntry> entries);
        /// <summary>
        /// Returns four uint figures through out parameters and has no success result.
        /// </summary>
        void GetVolumeInfo(out uint total, out uint free, out uint used, out uint clusterSize);
        bool SetFlags(uint index, Channel channel);
    }

    /// <summary>
    /// None is 0 and is the default.
    /// </summary>
    public enum ScanAction
    {
        None,
        Local,
        Remote
    }
}

namespace Commands
{
    using System.Collections;
    using System.Collections.Generic;
    using App.Shell;

    /// <summary>
    /// List wrapper with three extra properties: IsModified, Name and Version. All list operations
    /// forward to the inner list unchanged.
    /// </summary>
    public class ItemCollection : IList<IConfiguration>, ICollection<IConfiguration>, IEnumerable<IConfiguration>, IEnumerable
    {
        /// <summary>
        /// Created in the constructor and never replaced, so every member works on the same list.
        /// </summary>
        private IList<IConfiguration> items;
        /// <summary>
        /// Starts false. Add, Insert, Remove, RemoveAt, Clear and the indexer setter do not change
        /// it; only Save and the IsModified setter do.
        /// </summary>
        private bool isModified;
        private string name;
        /// <summary>
        /// A byte, so it holds only 0 to 255, and it starts at 0.
        /// </summary>
        private byte version;

        public bool IsModified
        {
            get { return this.isModified; }
            set { this.isModified = value; }
        }

        public string Name
        {
            get { return this.name; }
            set { this.name = value; }
        }

        public byte Version
        {
            get { return this.version; }
            set { this.version = value; }
        }

        /// <summary>
        /// The get and set forward to List, which throws ArgumentOutOfRangeException when index is
        /// below 0 or at least Count.
        /// </summary>
        public IConfiguration this[int index]
        {
            get { return this.items[index]; }
            set { this.items[index] = value; }
        }

        /// <summary>
        /// Name is set here; IsModified stays false and Version stays 0.
        /// </summary>
        public ItemCollection()
        {
            this.items = new List<IConfiguration>();
            this.Name = "";
        }

        public int Count => this.items.Count;

        /// <summary>
        /// The inner object is a List, which reports false here.
        /// </summary>
        public bool IsReadOnly => this.items.IsReadOnly;

        public int IndexOf(IConfiguration item) => this.items.IndexOf(item);

        /// <summary>
        /// List accepts index equal to Count, which appends; a larger index throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public void Insert(int index, IConfiguration item)
        {
            this.items.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            this.items.RemoveAt(index);
        }

        public void Add(IConfiguration item)
        {
            this.items.Add(item);
        }

        public void Clear()
        {
            this.items.Clear();
        }

        public bool Contains(IConfiguration item) => this.items.Contains(item);

        public void CopyTo(IConfiguration[] array, int arrayIndex)
        {
            this.items.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Removes only the first item equal to the argument and returns false if none is found.
        /// </summary>
        public bool Remove(IConfiguration item) => this.items.Remove(item);

        /// <summary>
        /// Adding to or removing from the collection during a foreach over this enumerator makes
        /// List throw InvalidOperationException.
        /// </summary>
        public IEnumerator<IConfiguration> GetEnumerator() => this.items.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => this.items.GetEnumerator();

        /// <summary>
        /// Marks the rules as changed (or not): the rule list saves marked rules when it closes.
        /// </summary>
        public void Save(bool modified)
        {
            // Only stores the flag; it writes no data itself, and Save(false) clears an earlier
            // mark.
            this.IsModified = modified;
        }
    }
}
