namespace JalviBex.Mobile.AntiVirus.Updater
{
    using System;

    public interface IUpdateView : IDisposable
    {
        IntPtr IconHandle { get; }

        string StatusText { get; set; }

        FormState State { get; set; }

        int ProgressValue { get; set; }

        int DownloadTotal { get; set; }

        int ProgressTotal { get; set; }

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

    public enum FormState
    {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
        State5 = 5,
    }

    public enum ActivationState
    {
        State0 = 0,
        State1 = 1,
        State2 = 2,
        State3 = 3,
        State4 = 4,
        State5 = 5,
    }

    public enum FormEvent
    {
        Event0 = 0,
        Event1 = 1,
        Event2 = 2,
        Event3 = 3,
        Event4 = 4,
    }

    public enum ActionKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
    }

    public enum ResultKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
    }

    internal enum LaunchOption : uint
    {
        Option1 = 1u,
        Option2 = 2u,
    }

    public enum IconKind
    {
        Kind0 = 0,
        Kind1 = 1,
        Kind2 = 2,
        Kind3 = 3,
        Kind4 = 4,
        Kind5 = 5,
        Kind6 = 6,
    }
}
