using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Windows.Forms;

namespace JalviBex.Mobile.AntiVirus
{
    internal class AppFactory : IFormFactory
    {
        public object CreateFactoryObject(ResultCode kind, IScanSession session)
        {
            ResultCode code = kind;
            if (code == ResultCode.Forms)
            {
                return new ScanFormFactory(session);
            }
            return null;
        }
    }
}

namespace App.Platform
{
    public enum Verdict
    {
        Verdict0,
        Verdict1,
        Verdict2
    }

    [Flags]
    public enum ScanOptions
    {
        Option1 = 1,
        Option2 = 2,
        Option3 = 4,
        Option4 = 8,
        A = Option1,
        a = Option2,
        B = Option3
    }

    public enum StatusCode : uint
    {
        Code0,
        Code1,
        Code2,
        Code3,
        Code4,
        Code5,
        Code6,
        Code7,
        Code8,
        Code9,
        Code10,
        Code11,
        Code12,
        Code13,
        Code14,
        Code15,
        Code16,
        Code17,
        Code18,
        Code19,
        Code20,
        Code21,
        Code22,
        Code23,
        Code24,
        Code25,
        Code26,
        Code27,
        Code28,
        Code29,
        Code30,
        Code31,
        Code32,
        Code33,
        Code34,
        Code35,
        Code36,
        Code37,
        Code38,
        Code39,
        Code40,
        Code41,
        Code42,
        Code43,
        Code44,
        Code45,
        Code46,
        Code47,
        Code48,
        Code49,
        Code50,
        Code51,
        Code52,
        Code53,
        Code54,
        Code55,
        Code56,
        Code57,
        Code58,
        Code59,
        Code60,
        Code61,
        Code62,
        Code63,
        Code64,
        Code65,
        Code66,
        Code67,
        Code68,
        Code69,
        Code70,
        Code71,
        Code72,
        Code73,
        Code74,
        Code75,
        Code76,
        Code77,
        Code78,
        Code79,
        Code80,
        Code81,
        Code82,
        Code83,
        Code84,
        Code85,
        Code86,
        Code87,
        Code88,
        Code89,
        Code90,
        Code91,
        Code92,
        Code93,
        Code94,
        Code95,
        Code96,
        Code97,
        Code98,
        Code99,
        Code100,
        Code101,
        Code102,
        Code103,
        Code104,
        Code105,
        Code106,
        Code107,
        Code108,
        Code109,
        Code110,
        Code111,
        Code112,
        Code113,
        Invalid = 4294967295U,

        // The names the settings callers use for the keys above.
        Host = Code1,
        LastSync = Code2,
        LastUpdate = Code3,
        Expiry = Code4,
        Enabled = Code5,
        Visible = Code6,
        Timeout = Code7,
        HomePage = Code8,
        Title = Code9,
        Subtitle = Code10,
        Author = Code11,
        Description = Code12,
        Dirty = Code13,
        Tag = Code14,
        Link = Code15,
        Label = Code16,
        IconUri = Code17,
        Subject = Code18,
        Banner = Code19,
        Category = Code20,
        Keyword = Code21,
        Footer = Code22,
        Locked = Code23,
        Hidden = Code24,
        Archived = Code25,
        Pinned = Code26,
        Body = Code27,
        MaxItems = Code28,
        MinItems = Code29,
        PageSize = Code30,
        PageCount = Code31,
        Locale = Code32,
        Region = Code33,
        Website = Code34,
        Owner = Code35,
        Selected = Code36,
        Expanded = Code37,
        Revision = Code38,
        Sticky = Code39,
        Bookmarked = Code40,
        Starred = Code41,
        Muted = Code42,
        Compact = Code43,
        Rounded = Code44,
        Shadowed = Code45,
        Nickname = Code46,
        Alias = Code47,
        Flagged = Code48,
        Marked = Code49,
        Rank = Code50,
        Tracked = Code51,
        Synced = Code52,
        Shared = Code53,
        Frozen = Code54,
        Queued = Code55,
        Paused = Code56,
        Cached = Code57,
        Prefetched = Code58,
        Endpoint = Code59,
        Logged = Code60,
        Token = Code61,
        Encrypted = Code62,
        Compressed = Code63,
        Exported = Code64,
        A = Code0,
        j1 = Code71,
        K1 = Code72,
        k1 = Code73,
        L1 = Code74,
        l1 = Code75,
        M1 = Code76,
        m1 = Code77,
        N1 = Code78,
        n1 = Code79,
        O1 = Code80,
        o1 = Code81,
        P1 = Code82,
        p1 = Code83,
        Q1 = Code84,
        q1 = Code85,
        R1 = Code86,
        r1 = Code87,
        S1 = Code88,
        s1 = Code89,
        T1 = Code90,
        t1 = Code91,
        U1 = Code92,
        u1 = Code93,
        V1 = Code94,
        v1 = Code95,
        W1 = Code96,
        w1 = Code97,
        X1 = Code98,
        x1 = Code99,
        Y1 = Code100,
        y1 = Code101,
        A2 = Code104,
        a2 = Code105,
        B2 = Code106,
        b2 = Code107,
        C2 = Code108,
        c2 = Code109,
        D2 = Code110,
        E2 = Code112
    }

    public interface IMessageFilter
    {
        bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message message);
    }

    internal delegate void ScanCallback();

    public enum ScanPhase
    {
        Phase0,
        Phase1,
        Phase2,
        Phase3,
        Phase4,
        Phase5,

        // The images the screens ask for.
        StatusAlert = Phase0,
        Logo = Phase1,
        EnabledBy = Phase2,
        TwoLineEnabledBy = Phase3,
        StatusOk = Phase4,
        StatusWarning = Phase5
    }

    public enum ScanKind
    {
        Kind0,
        Kind1,
        Kind2,
        Kind3,
        Kind4,
        Kind5,
        Kind6,
        Kind7,

        // The names the callers use for the licence states.
        A = Kind0,
        a = Kind1,
        B = Kind2,
        b = Kind3,
        C = Kind4,
        c = Kind5,
        D = Kind6,
        d = Kind7,
        g = 13,
        NotActivated = D,
        Default = A,
        Update = B,
        ChoosingUpdate = b
    }

    public interface IImageSource : IDisposable
    {
        Stream LoadStyleStream(ScanPhase phase, Size size);

        Bitmap GetBitmap(ImageKind kind, Size size);

        Stream LoadTypeStream(ImageKind kind, Size size);
    }

    public enum ImageKind
    {
        Image0,
        Image1,
        Image2,
        Image3,
        Image4,
        Image5,
        Image6,
        Image7,
        Image8,
        Image9,
        Image10,
        Image11,
        Image12,
        Image13,
        Image14,
        Image15,
        Image16,
        Image17,
        Image18,

        // The images the screens ask for.
        VirusProtectionIcon = Image0,
        FirewallIcon = Image1,
        AntiTheftIcon = Image2,
        BrowsingProtectionIcon = Image3,
        BackupIcon = Image4,
        SettingsIcon = Image5,
        BuyIcon = Image6,
        LearnMoreIcon = Image7,
        Header = Image9,
        Background = Image10,
        InfectedFile = Image11,
        QuarantinedFile = Image12,
        IncomingRule = Image15,
        OutgoingRule = Image16,
        BidirectionalRule = Image17
    }

    public interface IThemeColors
    {
        Color FrameColor();

        int Opacity();

        Color BorderColor();

        Color ShadowColor();

        Color AccentColor();

        Color SeparatorColor();

        Color HighlightColor();

        Color LightTextColor();

        Color ForeColor();

        Color DisabledColor();

        int HeaderHeight();

        int ToolbarHeight();

        Color PanelColor();

        Color GridColor();

        Color HoverColor();

        Color FocusColor();

        Color PressedColor();

        Color WarningColor();

        Color ErrorColor();
    }

    public interface IRenderer : IDisposable
    {
        void DrawHeader(Graphics graphics, Point location, int width, string title, bool highlighted);

        Size GetHeaderSize(bool compact);

        Rectangle GetLogoHyperlinkRectangle(Graphics graphics);

        string GetString(string key);

        Bitmap GetBitmap(ImageKind kind, Size size);
    }

    public interface ILayoutMetrics
    {
        int BarHeight { get; }

        int HeaderPadding { get; }

        int ContentPadding { get; }

        int ButtonSpacing { get; }

        int VerticalChromeHeight { get; }

        int SideMargin { get; }

        int OuterBorder { get; }

        int TextInset { get; }

        int MicroGap { get; }

        int InnerBorder { get; }

        int EdgeGap { get; }

        Size IconSize { get; }

        Size ButtonSize { get; }

        int MaxTextWidth { get; }

        Point? CalculateTextPosition(string text, Font font);

        Size MeasureLabel(Label label, int maxWidth);

        Font GetRegularFont { get; }

        Font GetBoldFont { get; }
    }

    internal interface IDialogHost
    {
        DialogResult GetResult();

        void SetResult(DialogResult result);

        string GetTitle();

        void SetTitle(string title);

        void Dismiss();
    }

    internal enum DialogChoice
    {
        Choice0,
        Choice1,
        Choice2,

        // The kinds of build.
        Alpha = Choice0,
        Beta = Choice1,
        Final = Choice2,
        B = Final
    }
}

namespace Commands
{
    internal enum ProductKind
    {
        Product0,
        Product1,
        Product2,
        Product3,
        Product4,
        Product5,

        // The answers of the engine to an import task.
        Succeeded = Product0,
        Failed = Product1,
        Forced = Product2,
        Postponed = Product3,
        Declined = Product4
    }

    public enum LogLevel
    {
        Level0,
        Level1,
        Level2,
        Invalid = Level2
    }
}

namespace Platform
{
    public enum Severity
    {
        Severity0,
        Severity1,
        Severity2
    }

    public enum Category
    {
        Category0,
        Category1,
        Category2,
        Category3,
        Category4,

        // How a rule's ports are given.
        E = Category0,
        a = Category1
    }

    internal enum Mode
    {
        Mode0,
        Mode1,
        Mode2,
        Mode3
    }

    internal interface IScanSettings
    {
        bool IsXpOrLater();

        bool ExecuteStringOperation(string s);

        bool ExecuteSecondStringOperation(string s);

        bool ExecuteNoArgOperation();

        bool ExecuteFlagsOperation(PlatformHelper.AccessFlags flags);

        bool ExecuteBoolOperation(bool _onaccess);

        bool ExecuteBoolOperationAlt(bool _onwrite);

        bool ExecuteBoolOperationThird(bool _onexecute);

        bool ExecuteBoolStringOperation(bool _autoupdate, string s);

        bool QueryTimestamps(out DateTime? first, out App.Crypto.ScanAction action, out DateTime? last, out DateTime? start);
    }
}

namespace App.Shell
{
    internal enum Channel
    {
        Channel0,
        Channel1,
        Channel2,

        // What becomes of an infected item: Remove deletes it, Clean moves it into quarantine
        // (the screens' Quarantine), Quarantine brings it out again (their Release).
        Remove = Channel0,
        Quarantine = Channel1,
        Clean = Channel2
    }

    public interface IConfiguration
    {
        bool IsEnabled { get; set; }

        int Id { get; set; }

        App.Device.AccessFlags Station { get; set; }

        Model.Sensitivity Category { get; set; }

        string Name { get; set; }

        int Number { get; set; }

        short Rank { get; set; }

        short Weight { get; set; }

        int Level { get; set; }

        int Slot { get; set; }

        App.Device.FirewallDirection Tier { get; set; }

        Platform2.ScanFlags Zone { get; set; }

        Model.ErrorState Kind { get; set; }

        Model.ErrorState BackupKind { get; set; }

        IPAddress Netmask { get; set; }

        IPAddress Address { get; set; }

        int Handle { get; set; }

        int Version { get; set; }

        int Revision { get; set; }

        int Speed { get; set; }

        int Depth { get; set; }

        int Width { get; set; }

        int Height { get; set; }

        int Angle { get; set; }

        int Offset { get; set; }

        int Length { get; set; }

        int Count { get; set; }

        int Limit { get; set; }

        int Index { get; set; }

        int Phase { get; set; }

        int Step { get; set; }

        int Gain { get; set; }

        int Bias { get; set; }

        int Scale { get; set; }

        int CompareWith(object other);

        object Clone();
    }

    public enum Level
    {
        Level0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        A = Level0,
        a = Level1
    }
}

namespace Model
{
    public enum ErrorState
    {
        Any = -1,
        Ip,
        Tcp = 6,
        Udp = 17,
        NotSet = Any,
        Invalid = Ip
    }

    public enum Sensitivity
    {
        Level0,
        Level1,
        Level2,
        Level3,
        Level4,
        Level5,
        Level6,
        Level7,
        Level8,
        Level9,
        Level10,
        None = Level0
    }

    internal interface IDeviceState
    {
        bool IsAvailable { get; }

        bool IsBusy { get; }

        App.Shell.Level GetLevel(out uint code);

        bool GetScanOptions(out bool enabled, out bool scanAll, out bool cleanAll);

        void SetOptions(int shortcuts, bool blockScan, bool shredderPrompt);

        Commands.LogLevel GetLogLevel();

        bool Save();

        void Reset();
    }

    public enum Priority
    {
        Priority0,
        Priority1,
        Priority2,
        Priority3,
        Priority4,

        // The states of a scan the scanner reports.
        Started = Priority0,
        Aborted = Priority1,
        Completed = Priority2,
        Failed = Priority3
    }

    public enum ExitCode
    {
        Code0,
        Code1,
        Code2,
        Code3,
        Code4,
        Code5,
        Code6,
        Code7,
        Code8,
        Code9,
        Code10,
        Code11,
        Code12,
        Code13,
        Code14,
        Code15,
        Code16,
        Code17,
        Code18,
        Code19,
        Code20,
        Code21,
        Code22,
        Code23,
        Code24,
        Code25,
        Code26,
        Code27,
        Code28,
        Code29,
        Code30,
        Code31,
        Code32,
        Code33,
        Code34,
        Code35,
        Code36,

        // The names the callers use for the notifications.
        A = Code0,
        a = Code1,
        b = Code3,
        C = Code4,
        d = Code7,
        E = Code8,
        e = Code9,
        F = Code10,
        f = Code11,
        G = Code12,
        g = Code13,
        H = Code14,
        h = Code15,
        I = Code16,
        j = Code19,
        K = Code20,
        k = Code21,
        l = Code23,
        M = Code24,
        N = Code26,
        p = Code31,
        Q = Code32,
        R = Code34,
        r = Code35,
        ScanError = Code2,
        ScanCompleted = Code5,
        RestartRequired = Code6,
        ScanSkipped = Code17,
        WelcomeShown = Code18,
        ActionCenterOpened = Code22,
        Scan = Code25,
        Quarantine = Code27,
        Settings = Code28,
        Main = Code29
    }
}

namespace MessageQueue
{
    internal interface IStatusReporter
    {
        App.Platform.ScanKind Kind { get; }

        bool IsRunning();

        Platform2.ItemKind GetLastResult(out DateTime time);
    }

    public enum Stage
    {
        Stage0,
        Stage1,
        Stage2,
        Stage3,

        // The states of a scanned file.
        Scanning = Stage0,
        Clean = Stage1,
        Infected = Stage2,
        Failed = Stage3
    }
}

namespace JalviBex.Mobile.AntiVirus
{
    public enum UpdateMode
    {
        Mode0,
        Mode1,

        // How an infected item is handled.
        Automatic = Mode0,
        Manual = Mode1,
        F = Automatic
    }

    internal interface IFormFactory
    {
        object CreateFactoryObject(ResultCode kind, IScanSession session);
    }

    internal interface IScanListener
    {
        void Apply(IScanSession session);
    }

    internal interface IScanService : IDisposable
    {
        event EventHandler ScanStateChanged;

        void Start();

        void ChangeSubscriptionNumber(string number);

        void Record(string text, App.Platform.ScanKind kind, DateTime time);

        void CancelSubscription(string number);

        bool LastOperationSucceeded();

        string ReadSubscriptionNumber();

        void Stop();

        bool FilterMessage(ref Microsoft.WindowsCE.Forms.Message message);

        bool IsImsiInRange(string imsi);

        string GetStringValue(App.Platform.PluginProperty property);

        void SetStringValue(App.Platform.PluginProperty property, string value);

        int GetIntegerValue(App.Platform.PluginProperty property);

        void SetIntegerValue(App.Platform.PluginProperty property, int value);

        bool GetBooleanValue(App.Platform.PluginProperty property);

        void SetBooleanValue(App.Platform.PluginProperty property, bool value);
    }
}
