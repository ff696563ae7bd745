/*
 * The anti-theft settings screen (the factory's Alert/AntiTheftSettings case), opened after the
 * device's password prompt. Its presenter is ProtectionPresenter: it fills the screen from the
 * stored settings, and when the screen closes it checks the entries (weak password, mismatched
 * confirmation, alert without number), asks before saving and saves only what changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using JalviBex.Mobile.AntiVirus;
using App.Platform;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
	internal class AntiTheftSettingsView : PlainScreen, IScanSettings
	{
		/// <summary>
		/// What the password fields hold until the user types: it stands for "no new password".
		/// </summary>
		public const string Placeholder = "\u2022\u2022\u2022\u2022\u2022\u2022";

		private readonly IFileScanner presenter;
		private readonly CheckBox lockBox;
		private readonly CheckBox wipeBox;
		private readonly CheckBox alarmBox;
		private readonly CheckBox alertBox;
		private readonly TextBox numberBox;
		private readonly TextBox ownerBox;
		private readonly TextBox passwordBox;
		private readonly TextBox confirmationBox;
		private string storedPassword = string.Empty;
		private string storedConfirmation = string.Empty;
		private bool passwordChanged;
		private bool filling;
		private bool closing;

		public AntiTheftSettingsView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics)
			: base(renderer, imageSource, colors, metrics, Localizer.GetText("F.Settings.AntiTheft.Title"))
		{
			this.content.AutoScroll = true;
			this.lockBox = this.AddCheckBox(Localizer.GetText("F.Settings.AntiTheft.RemoteLock"));
			this.wipeBox = this.AddCheckBox(Localizer.GetText("F.Settings.AntiTheft.RemoteWipe"));
			this.alarmBox = this.AddCheckBox(Localizer.GetText("F.Settings.AntiTheft.RemoteAlarm"));
			this.alertBox = this.AddCheckBox(Localizer.GetText("F.Settings.AntiTheft.SimChangeAlert"));
			this.AddLine(Localizer.GetText("F.Settings.AntiTheft.AlertNumber"), false);
			this.numberBox = this.AddTextBox(false);
			this.AddLine(Localizer.GetText("F.Settings.AntiTheft.OwnerInfo"), false);
			this.ownerBox = this.AddTextBox(false);
			this.AddLine(Localizer.GetText("F.Settings.AntiTheft.Password"), false);
			this.passwordBox = this.AddTextBox(true);
			this.AddLine(Localizer.GetText("F.Settings.AntiTheft.Confirmation"), false);
			this.confirmationBox = this.AddTextBox(true);
			this.passwordBox.LostFocus += new EventHandler(this.OnPasswordLeft);
			this.AddMenuItem(Localizer.GetText("F.Settings.VirusProtection.Done"), this.OnDoneClick);
			this.AddMenuItem(Localizer.GetText("F.Settings.AntiTheft.Cancel"), this.OnCancelClick);
			this.presenter = new ProtectionPresenter(this);
		}

		public override ProtectionFeature Kind
		{
			get { return ProtectionFeature.Alert; }
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Without the device key the settings cannot be kept; the presenter says so.
			if (!this.presenter.EnsureCachedKey())
			{
				this.presenter.SuspendPrompts();
				return;
			}
			this.filling = true;
			this.presenter.LoadSettings();
			this.passwordBox.Text = Placeholder;
			this.confirmationBox.Text = Placeholder;
			this.passwordChanged = false;
			this.filling = false;
		}

		protected override void OnClosing(CancelEventArgs e)
		{
			// A validation error keeps the screen open so the entry can be corrected.
			if (this.presenter.HandleUnsavedChanges())
			{
				e.Cancel = true;
				this.closing = false;
			}
			base.OnClosing(e);
		}

		private CheckBox AddCheckBox(string text)
		{
			CheckBox box = new CheckBox();
			box.Text = text;
			box.Location = new Point(this.metrics.SideMargin, this.NextTop());
			box.Width = Math.Max(10, this.content.ClientSize.Width - 2 * this.metrics.SideMargin);
			box.Height = box.Font.Height + 8;
			box.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.content.Controls.Add(box);
			return box;
		}

		private TextBox AddTextBox(bool password)
		{
			TextBox box = new TextBox();
			box.Location = new Point(this.metrics.SideMargin, this.NextTop());
			box.Width = Math.Max(10, this.content.ClientSize.Width - 2 * this.metrics.SideMargin);
			box.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			if (password)
			{
				box.PasswordChar = '*';
				box.TextChanged += new EventHandler(this.OnPasswordChanged);
			}
			this.content.Controls.Add(box);
			return box;
		}

		private void OnPasswordChanged(object sender, EventArgs e)
		{
			if (!this.filling)
			{
				this.passwordChanged = true;
			}
		}

		private void OnPasswordLeft(object sender, EventArgs e)
		{
			if (this.passwordChanged && !this.closing)
			{
				this.presenter.EnforceWeakPasswordRule();
			}
		}

		private void OnDoneClick(object sender, EventArgs e)
		{
			this.closing = true;
			this.presenter.CommitChanges();
		}

		private void OnCancelClick(object sender, EventArgs e)
		{
			this.closing = true;
			this.presenter.SuspendPrompts();
		}

		private static void Tell(string key)
		{
			IAlertDialogHost host = EngineHolder.GetEngine().GetSession();
			host.ShowMessage(Localizer.GetText(key), Localizer.GetText("F.Settings.AntiTheft.Title"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
		}

		// IScanSettings: what the presenter reads and sets.

		public void SetMuted(bool value) { this.alarmBox.Checked = value; }
		public void SetCompact(bool value) { this.lockBox.Checked = value; }
		public void SetRounded(bool value) { this.wipeBox.Checked = value; }
		public void SetShadowed(bool value) { this.alertBox.Checked = value; }
		public void SetNickname(string value) { this.numberBox.Text = value ?? string.Empty; }
		public void SetLicense(string value) { this.ownerBox.Text = value ?? string.Empty; }
		public bool IsMuted() { return this.alarmBox.Checked; }
		public bool IsCompact() { return this.lockBox.Checked; }
		public bool IsRounded() { return this.wipeBox.Checked; }
		public bool IsShadowed() { return this.alertBox.Checked; }
		public string GetNickname() { return this.numberBox.Text; }
		public string GetLicense() { return this.ownerBox.Text; }
		public string GetPassword() { return this.passwordBox.Text; }
		public string GetConfirmation() { return this.confirmationBox.Text; }
		public string GetPlaceholder() { return Placeholder; }
		public void StorePassword(string value) { this.storedPassword = value; }
		public void StoreConfirmation(string value) { this.storedConfirmation = value; }
		public bool IsPasswordChanged() { return this.passwordChanged; }

		public DialogResult AskToSave()
		{
			IAlertDialogHost host = EngineHolder.GetEngine().GetSession();
			return host.ShowMessage(Localizer.GetText("M.AntiTheft.SaveChanges"), Localizer.GetText("F.Settings.AntiTheft.Title"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
		}

		public void CloseSettings()
		{
			this.closing = true;
			this.Close();
		}

		public void ShowEmptyValueError() { Tell("M.AntiTheft.EmptyNumber"); }
		public void ShowKeyMissingError() { Tell("M.AntiTheft.KeyMissing"); }
		public void ShowPasswordMismatchError() { Tell("M.AntiTheft.PasswordMismatch"); }
		public void ShowWeakPasswordError() { Tell("M.AntiTheft.WeakPassword"); }
	}
}
