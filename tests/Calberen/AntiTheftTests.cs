using System.Collections.Generic;
using System.Windows.Forms;
using ActionHandlers;
using App.Device;
using App.Platform;
using Xunit;

namespace Security.Tests.Calberen
{
    /// <summary>Job 17: the anti-theft settings as their presenter (ProtectionPresenter) checks and saves them.</summary>
    [Collection("Calberen session")]
    public class AntiTheftTests
    {
        /// <summary>The settings screen as the presenter sees it: what the user typed, and what it was told.</summary>
        private class View : IScanSettings
        {
            public bool Muted, Compact, Rounded, Shadowed, Changed;
            public string Nickname = "", License = "", Password = AntiTheftSettingsView.Placeholder, Confirmation = AntiTheftSettingsView.Placeholder;
            public DialogResult Answer = DialogResult.Yes;
            public readonly List<string> Told = new List<string>();

            public void SetMuted(bool value) { Muted = value; }
            public void SetCompact(bool value) { Compact = value; }
            public void SetRounded(bool value) { Rounded = value; }
            public void SetShadowed(bool value) { Shadowed = value; }
            public void SetNickname(string value) { Nickname = value; }
            public void SetLicense(string value) { License = value; }
            public bool IsMuted() { return Muted; }
            public bool IsCompact() { return Compact; }
            public bool IsRounded() { return Rounded; }
            public bool IsShadowed() { return Shadowed; }
            public string GetNickname() { return Nickname; }
            public string GetLicense() { return License; }
            public string GetPassword() { return Password; }
            public string GetConfirmation() { return Confirmation; }
            public string GetPlaceholder() { return AntiTheftSettingsView.Placeholder; }
            public void StorePassword(string value) { }
            public void StoreConfirmation(string value) { }
            public bool IsPasswordChanged() { return Changed; }
            public DialogResult AskToSave() { Told.Add("save?"); return Answer; }
            public void CloseSettings() { Told.Add("closed"); }
            public void ShowEmptyValueError() { Told.Add("empty"); }
            public void ShowKeyMissingError() { Told.Add("no key"); }
            public void ShowPasswordMismatchError() { Told.Add("mismatch"); }
            public void ShowWeakPasswordError() { Told.Add("weak"); }
        }

        private static View Open(out ProtectionPresenter presenter)
        {
            Program.InstallProductConfiguration();
            Dispatcher.Reset();
            Dispatcher.Initialize();
            View view = new View();
            presenter = new ProtectionPresenter(view);
            presenter.LoadSettings();
            return view;
        }

        [Theory]
        [InlineData("", "", "weak")]
        [InlineData("abc", "abc", "weak")]
        [InlineData("12345678", "12345678", "weak")]
        [InlineData("aaaaaaaa", "aaaaaaaa", "weak")]
        [InlineData("abcdefgh", "abcdefgx", "mismatch")]
        public void ALockPasswordMustBeStrongAndConfirmed(string password, string confirmation, string told)
        {
            ProtectionPresenter presenter;
            View view = Open(out presenter);
            view.Compact = true;
            view.Password = password;
            view.Confirmation = confirmation;
            view.Changed = true;
            // True keeps the screen open for the correction.
            Assert.True(presenter.HandleUnsavedChanges());
            Assert.Equal(new[] { told }, view.Told.ToArray());
        }

        [Fact]
        public void TheSimChangeAlertNeedsANumber()
        {
            ProtectionPresenter presenter;
            View view = Open(out presenter);
            view.Shadowed = true;
            view.Nickname = "";
            Assert.True(presenter.HandleUnsavedChanges());
            Assert.Equal(new[] { "empty" }, view.Told.ToArray());
        }

        [Fact]
        public void AStrongPasswordIsSavedInTheEngineAndAskedFor()
        {
            ProtectionPresenter presenter;
            View view = Open(out presenter);
            view.Compact = !AppSettings.GetInstance().Compact;
            view.Password = "tr0ub4dor";
            view.Confirmation = "tr0ub4dor";
            view.Changed = true;
            Assert.False(presenter.HandleUnsavedChanges());
            Assert.Equal(new[] { "save?" }, view.Told.ToArray());
            Assert.True(presenter.ValidateKey("tr0ub4dor"));
            Assert.False(presenter.ValidateKey("wrong"));
        }

        [Fact]
        public void NothingChangedAsksNothing()
        {
            ProtectionPresenter presenter;
            View view = Open(out presenter);
            Assert.False(presenter.HandleUnsavedChanges());
            Assert.Empty(view.Told);
        }
    }
}
