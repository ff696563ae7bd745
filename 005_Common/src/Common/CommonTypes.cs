/*
 * Holds shared enums and the transfer-link contract used across the program. KeyCode numbers the
 * entries that IPreferenceStore reads and writes. ErrorKind selects the properties that
 * INotificationSource reads and writes. IDeviceLink moves data between a URI and a stream the
 * caller supplies, and it raises Progress through the StatusChanged delegate.
 */
namespace Common
{
    using System;
    using System.IO;
    using System.Net;

    /// <summary>
    /// Backed by uint, with values running 0 through 113 without gaps, so a key can be cast to and
    /// from its number; Invalid is the only value outside that range.
    /// </summary>
    public enum KeyCode : uint
    {
        A = 0u,
        Locale = 1u,
        ExpiryDate = 2u,
        LastCheckTime = 3u,
        LastInstallTime = 4u,
        IsEnabled = 5u,
        ShowNotifications = 6u,
        RetryCount = 7u,
        ServerUrl = 8u,
        UserName = 9u,
        ProxyUser = 10u,
        ProxyHost = 11u,
        ApiKey = 12u,
        AutoDownload = 13u,
        ClientId = 14u,
        MirrorUrl = 15u,
        Signature = 16u,
        ProxyUrl = 17u,
        Token = 18u,
        FallbackUrl = 19u,
        Region = 20u,
        Channel = 21u,
        Branch = 22u,
        IsPaused = 23u,
        IsSilent = 24u,
        ShowTray = 25u,
        AllowRollback = 26u,
        ReleaseNotes = 27u,
        Timeout = 28u,
        MaxRetries = 29u,
        PollInterval = 30u,
        BatchSize = 31u,
        Pin = 32u,
        DeviceName = 33u,
        ReportUrl = 34u,
        Description = 35u,
        IsTrial = 36u,
        UseProxy = 37u,
        Product = 38u,
        VerboseLogging = 39u,
        TelemetryOptIn = 40u,
        AutoStart = 41u,
        RequireSignature = 42u,
        ShowProgress = 43u,
        CheckOnStartup = 44u,
        IsCompressed = 45u,
        InstallPath = 46u,
        Message = 47u,
        IsManaged = 48u,
        IsVisible = 49u,
        Priority = 50u,
        IsLocked = 51u,
        IsDefault = 52u,
        IsHidden = 53u,
        IsReadOnly = 54u,
        IsArchived = 55u,
        HasUpdates = 56u,
        IsMandatory = 57u,
        IsPreview = 58u,
        ServerName = 59u,
        IsFirstRun = 60u,
        SubscriptionTier = 61u,
        Unattended = 62u,
        KeepBackups = 63u,
        ShowErrors = 64u,
        Key65 = 65u,
        Key66 = 66u,
        Key67 = 67u,
        Key68 = 68u,
        Key69 = 69u,
        Key70 = 70u,
        j1 = 71u,
        K1 = 72u,
        k1 = 73u,
        L1 = 74u,
        l1 = 75u,
        M1 = 76u,
        m1 = 77u,
        N1 = 78u,
        n1 = 79u,
        O1 = 80u,
        o1 = 81u,
        P1 = 82u,
        p1 = 83u,
        Q1 = 84u,
        q1 = 85u,
        R1 = 86u,
        r1 = 87u,
        S1 = 88u,
        s1 = 89u,
        T1 = 90u,
        t1 = 91u,
        U1 = 92u,
        u1 = 93u,
        V1 = 94u,
        v1 = 95u,
        W1 = 96u,
        w1 = 97u,
        X1 = 98u,
        x1 = 99u,
        Y1 = 100u,
        y1 = 101u,
        Key102 = 102u,
        Key103 = 103u,
        A2 = 104u,
        a2 = 105u,
        B2 = 106u,
        b2 = 107u,
        C2 = 108u,
        c2 = 109u,
        D2 = 110u,
        Key111 = 111u,
        E2 = 112u,
        Key113 = 113u,
        /// <summary>
        /// Equals uint.MaxValue, the largest uint, so it cannot collide with any real key in the 0
        /// to 113 range.
        /// </summary>
        Invalid = 4294967295u,
    }

    /// <summary>
    /// Despite its name, its values pick which typed property INotificationSource reads or writes;
    /// they run 0 through 16 without gaps.
    /// </summary>
    public enum ErrorKind
    {
        Preview = 0,
        SmsActivationMode = 1,
        Visible = 2,
        ScannerEnabled = 3,
        DeviceName = 4,
        ApiKey = 5,
        Region = 6,
        Kind7 = 7,
        ResponseXml = 8,
        ImsiSent = 9,
        RegistrationState = 10,
        Kind11 = 11,
        Kind12 = 12,
        Kind13 = 13,
        Kind14 = 14,
        Kind15 = 15,
        Kind16 = 16,
    }

    public enum RecordState
    {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
    }

    /// <summary>
    /// Nineteen levels with values 0 through 18 and no gaps.
    /// </summary>
    public enum Priority
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
        Level3 = 3,
        Level4 = 4,
        Level5 = 5,
        Level6 = 6,
        Level7 = 7,
        Level8 = 8,
        Level9 = 9,
        Level10 = 10,
        Level11 = 11,
        Level12 = 12,
        Level13 = 13,
        Level14 = 14,
        Level15 = 15,
        Level16 = 16,
        Level17 = 17,
        Level18 = 18,
    }

    public enum Mode
    {
        Mode0 = 0,
        Mode1 = 1,
        Mode2 = 2,
    }

    internal enum Severity
    {
        Level0 = 0,
        Level1 = 1,
        Level2 = 2,
    }

    /// <summary>
    /// Follows the sender-plus-arguments event pattern but with its own argument type, so handlers
    /// must match this delegate rather than EventHandler.
    /// </summary>
    internal delegate void StatusChanged(object sender, TransferProgressEventArgs e);

    /// <summary>
    /// Disposable, so whoever creates a link is responsible for releasing it through Dispose.
    /// </summary>
    internal interface IDeviceLink : IDisposable
    {
        event StatusChanged Progress;

        /// <summary>
        /// Writes the response body into the output stream, which the caller owns, and returns the
        /// response headers through the out parameter; every implementation must assign that
        /// parameter before returning normally.
        /// </summary>
        void Download(Uri address, WebHeaderCollection requestHeaders, out WebHeaderCollection responseHeaders, Stream output, bool flag);

        /// <summary>
        /// Same shape as Download but also takes a form string; request and response headers are
        /// passed in and out the same way.
        /// </summary>
        void UploadForm(Uri address, WebHeaderCollection requestHeaders, string form, out WebHeaderCollection responseHeaders, Stream output, bool flag);

        /// <summary>
        /// Pause, Resume and Abort take no arguments, so they act on the link's own current
        /// transfer rather than on a named one.
        /// </summary>
        void Pause();

        void Resume();

        void Abort();
    }
}
