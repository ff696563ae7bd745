/*
 * Declares the update window contract and the enums that drive it. IUpdateView exposes status
 * text, a FormState, progress and download counters, and a handler for FormEvent values. It also
 * shows confirmation and prompt dialogs, with prompts chosen by ActionKind. Several enums give
 * values a second name, and both names are the same constant.
 */
namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    /// <summary>
    /// Disposable, so the owner releases it through Dispose; ReleaseDialogs is a separate call.
    /// </summary>
    public interface IUpdateView : IDisposable
    {
        IntPtr AcquireIconHandle();

        string GetStatusText();

        void SetStatusText(string value);

        FormState GetState();

        void SetState(FormState state);

        int GetProgressValue();

        void SetProgressValue(int value);

        int GetDownloadTotal();

        void SetDownloadTotal(int value);

        int GetProgressTotal();

        void SetProgressTotal(int value);

        /// <summary>
        /// Gives two results: the bool return and optionChecked, which every implementation must
        /// assign before returning.
        /// </summary>
        bool ConfirmAction(string title, string message, bool showFirst, bool showSecond, string option, out bool optionChecked);

        void ShowPrompt(ActionKind kind);

        void ClosePrompt(ActionKind kind);

        void ReleaseDialogs();

        void HandleFormEvent(FormEvent formEvent);
    }

    internal enum RequestKind
    {
        Primary = 0,
        Combined = 1,
        Secondary = 2,
        Imsi = 3,
        PostImsi = 4,
        Imei = 5,
    }

    /// <summary>
    /// Six states, 0 through 5, each with one alias. Because an alias shares its value, a switch
    /// cannot list both names of one value, and ToString may print either name.
    /// </summary>
    public enum FormState
    {
        Checking = 0,
        DownloadingDatabase = 1,
        DownloadingSoftware = 2,
        InstallingSoftware = 3,
        InstallingDatabase = 4,
        Finished = 5,
        CheckUpdate = Checking,
        FileCounter = DownloadingDatabase,
        SizeCounter = DownloadingSoftware,
        InstallUpdates = InstallingSoftware,
        DeleteFiles = InstallingDatabase,
        NoCounter = Finished,
    }

    public enum ActivationState
    {
        AwaitingSms = 0,
        AwaitingConfirmation = 1,
        Subscribed = 2,
        Trial = 3,
        Activated = 4,
        None = 5,
    }

    /// <summary>
    /// Five events, 0 through 4, each with an alias of the same value, so comparing against either
    /// name gives the same result.
    /// </summary>
    public enum FormEvent
    {
        Resumed = 0,
        DownloadDeclined = 1,
        Cancelled = 2,
        Failed = 3,
        Succeeded = 4,
        Busy = Resumed,
        UpdateNeeded = DownloadDeclined,
        UpdateCancelled = Cancelled,
        UpdateFailed = Failed,
        LastUpdateSuccessful = Succeeded,
    }

    /// <summary>
    /// VirusDbUpdateQuestion is the only value without an alias; the other three values each have
    /// two names.
    /// </summary>
    public enum ActionKind
    {
        Checking = 0,
        Downloading = 1,
        ServerMessage = 2,
        VirusDbUpdateQuestion = 3,
        CheckForUpdates = Checking,
        DownloadingUpdates = Downloading,
        SubscriptionTransferred = ServerMessage,
    }

    public enum ResultKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
    }

    /// <summary>
    /// Has no member for 0, so an uninitialised LaunchOption holds a value that matches no name.
    /// </summary>
    internal enum LaunchOption : uint
    {
        Option1 = 1u,
        Option2 = 2u,
    }

    public enum IconKind
    {
        Kind0 = 0,
        NotRun = 1,
        Failed = 2,
        NotProcessed = 3,
        Cancelled = 4,
        InProgress = 5,
        Main = 6,
    }

    /// <summary>
    /// One step of the update run.
    /// </summary>
    internal interface IUpdateModule
    {
    }

    /// <summary>
    /// As with LaunchOption, the default value 0 matches no named member; Default itself is 1.
    /// </summary>
    internal enum ProvisioningFlags : uint
    {
        Default = 1,
    }
}
