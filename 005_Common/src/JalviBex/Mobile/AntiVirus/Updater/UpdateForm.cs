/*
 * Windows Forms view for the updater, showing three step labels (check, download, install), a
 * progress bar, a status line and a Cancel/Retry soft key. A one-shot 500 ms timer set up in the
 * constructor resets the display and starts the worker. After that, the getters and setters for
 * state and progress and HandleFormEvent update the display, and DoUpdateUI either exits the
 * process or re-enables closing. Notification pop-ups are built from HTML whose button paragraph
 * GetParameters turns into soft keys. All pop-ups share one icon, loaded from a library copied to
 * the temporary folder.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Common;
using DeviceState;
using Devices;

namespace JalviBex.Mobile.AntiVirus.Updater
{
	internal class UpdateForm : Form, IUpdateView, IDisposable
	{
		/// <summary>
		/// Control code passed to KernelIoControl when the restart question answers with command
		/// 98.
		/// </summary>
		private const uint IOCTL_HAL_REBOOT = 0x0101003C;

		/// <summary>
		/// Set once Dispose has released everything, so later Dispose calls and the finalizer do
		/// nothing.
		/// </summary>
		private bool resources_released;

		/// <summary>
		/// Y position of the separator drawn in OnPaint, recomputed by SetControlSize as one pixel
		/// below update_info_label.
		/// </summary>
		private int line;

		private ActionButton update_btn;

		private MenuItem menu_item;

		private MainMenu menu;

		/// <summary>
		/// One field per pop-up kind. A non-null value means that pop-up exists, and ShowPrompt
		/// then will not create a second one.
		/// </summary>
		private HtmlDialog restart_popup;

		private HtmlDialog check_popup;

		private HtmlDialog download_popup;

		private HtmlDialog transfer_popup;

		/// <summary>
		/// Bitmap handle loaded in GetSipDetails and given to every pop-up as its icon. It is
		/// deleted only in Dispose, not in ReleaseDialogs.
		/// </summary>
		private IntPtr sip_bitmap;

		/// <summary>
		/// The bold font marks the step in progress, and small_font marks steps that are idle,
		/// finished, failed or cancelled. Both are owned and disposed by this form.
		/// </summary>
		private Font normal_font;

		private Font small_font;

		/// <summary>
		/// Module handle from LoadLibraryEx. Zero means it is not loaded, so the next ShowPrompt
		/// loads it. ReleaseDialogs or Dispose frees it.
		/// </summary>
		private IntPtr hSipWnd = IntPtr.Zero;

		/// <summary>
		/// Divisor that SetProgressValue uses in SizeCounter state; progress_total is the divisor
		/// in FileCounter state.
		/// </summary>
		private int download_total;

		private int progress_total;

		/// <summary>
		/// Active step. SetState reads the old value to restyle the step being left before
		/// switching.
		/// </summary>
		private FormState current_state;

		private UpdaterApplication _updater;

		/// <summary>
		/// Fires once after construction to start the update, then disables itself.
		/// </summary>
		private Timer timerur;

		private ProgressBar progressBar;

		private global::Common.IconKind status_label;

		private Label update_info_label;

		private IconLabel check_for_updates_label;

		private Label action_label;

		private IconLabel download_updates_label;

		private IconLabel install_updates_label;

		public string GetStatusText()
		{
			return action_label.Text;
		}

		public void SetStatusText(string value)
		{
			action_label.Text = value;
		}

		public int GetDownloadTotal()
		{
			return download_total;
		}

		public void SetDownloadTotal(int value)
		{
			download_total = value;
		}

		public int GetProgressTotal()
		{
			return progress_total;
		}

		public void SetProgressTotal(int value)
		{
			progress_total = value;
		}

		public int GetProgressValue()
		{
			return progressBar.Value;
		}

		/// <summary>
		/// Turns a raw count into a percentage of the total for the current state. For example, in
		/// FileCounter with progress_total 8, a value of 2 gives 2*100/8 = 25. The matching total
		/// must be set to a nonzero value first. Other states leave the bar as it is.
		/// </summary>
		public void SetProgressValue(int value)
		{
			try
			{
				switch (current_state)
				{
				case FormState.FileCounter:
					progressBar.Value = checked(value * 100) / progress_total;
					break;
				case FormState.SizeCounter:
					progressBar.Value = checked(value * 100) / download_total;
					break;
				}
			}
			catch (OverflowException)
			{
			}
		}

		/// <summary>
		/// Returns the form's native window handle. Taking mouse capture briefly makes GetCapture
		/// return this window, and the previous capture state is then restored.
		/// </summary>
		public IntPtr AcquireIconHandle()
		{
			bool capture = base.Capture;
			Capture = true;
			IntPtr result = NativeMethods.GetCapture();
			Capture = capture;
			return result;
		}

		public FormState GetState()
		{
			return current_state;
		}

		/// <summary>
		/// Switches the step display in two passes. First the step being left is restyled (regular
		/// font, not-processed icon, bar reset or hidden), unless the old state is NoCounter. Then
		/// the new step gets the bold font and the in-progress icon. Example: going from
		/// FileCounter to SizeCounter resets the bar to 0, may hide it, then makes it visible again
		/// with the download label bold.
		/// </summary>
		public void SetState(FormState counter)
		{
			if (current_state != FormState.NoCounter)
			{
				switch (current_state)
				{
				case FormState.CheckUpdate:
					check_for_updates_label.Font = small_font;
					check_for_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
					break;
				case FormState.FileCounter:
					progressBar.Value = 0;
					// When files were downloaded, the download label is left as it is on leaving
					// the file phase, so it is not reset to not processed.
					if (!_updater.GetUpdater().HasDownloadedFiles())
					{
						download_updates_label.Font = small_font;
						download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
						progressBar.Visible = false;
					}
					break;
				case FormState.SizeCounter:
					download_updates_label.Font = small_font;
					download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
					progressBar.Value = 0;
					progressBar.Visible = false;
					break;
				case FormState.DeleteFiles:
					// Leaving the delete phase resets the install label only if nothing was
					// installed.
					if (!_updater.GetUpdater().HasInstalledFiles())
					{
						install_updates_label.Font = small_font;
						install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
					}
					break;
				case FormState.InstallUpdates:
					install_updates_label.Font = small_font;
					install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
					break;
				}
			}
			current_state = counter;
			switch (current_state)
			{
			case FormState.CheckUpdate:
				check_for_updates_label.Font = normal_font;
				check_for_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.InProgress);
				break;
			case FormState.FileCounter:
			case FormState.SizeCounter:
				progressBar.Visible = true;
				download_updates_label.Font = normal_font;
				download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.InProgress);
				break;
			case FormState.InstallUpdates:
			case FormState.DeleteFiles:
				// Cancel is disabled once installing or deleting begins.
				update_btn.Enabled = false;
				install_updates_label.Font = normal_font;
				install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.InProgress);
				break;
			}
		}

		/// <summary>
		/// The order matters here. The fonts must exist before InitializeMenu assigns normal_font,
		/// and update_btn is created in InitializeMenu before InitUIStatus uses it. The timer is
		/// enabled last, so its first tick sees a fully built form.
		/// </summary>
		public UpdateForm(UpdaterApplication updater)
		{
			sip_bitmap = IntPtr.Zero;
			normal_font = new Font("Tahoma", 8f, FontStyle.Bold);
			small_font = new Font("Tahoma", 8f, FontStyle.Regular);
			timerur = new Timer();
			_updater = updater;
			InitializeComponent();
			LocalizedText.LocalizeControls("F.Update", this);
			LocalizedText.LocalizeControls("B", this);
			InitializeMenu();
			progressBar.BringToFront();
			Text = updater.StringResource.Localize("FormTitle");
			if (updater.IsProductActivated())
			{
				// For an activated product, the header text is replaced by the activation text.
				update_info_label.Text = LocalizedText.GetText("F.Update.ProductActivation");
			}
			InitUIStatus();
			timerur.Tick += SubscriptionActivationInfoClosed;
			timerur.Interval = 500;
			timerur.Enabled = true;
		}

		/// <summary>
		/// The finalizer path frees only the native library and bitmap handles.
		/// </summary>
		~UpdateForm()
		{
			Dispose(false);
		}

		/// <summary>
		/// Hides Form.Dispose so that Dispose(true) runs here and finalization is suppressed.
		/// </summary>
		public new void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Creates at most one dialog per kind and leaves an existing one alone. The icon library
		/// is loaded on first use. Each dialog's HTML must end with a right-aligned paragraph of
		/// buttons named cmd:N, because GetParameters strips that paragraph and maps its buttons to
		/// soft keys.
		/// </summary>
		public void ShowPrompt(ActionKind popup_type)
		{
			switch (popup_type)
			{
			case ActionKind.VirusDbUpdateQuestion:
				if (restart_popup != null)
				{
					break;
				}
				if (hSipWnd == IntPtr.Zero)
				{
					GetSipDetails();
				}
				restart_popup = new HtmlDialog();
				restart_popup.Icon = sip_bitmap;
				restart_popup.CommandReceived += InfoOptionSelected;
				// Only the restart question sets these flags. With the maximum duration, it stays
				// until it is answered.
				restart_popup.Flags = HtmlDialog.EFlags.ForceMessage | HtmlDialog.EFlags.Critical | HtmlDialog.EFlags.DisplayOn;
				restart_popup.Duration = uint.MaxValue;
				restart_popup.Caption = _updater.StringResource.Localize("LongApplicationName");
				// Yes sends command 98, which InfoOptionSelected handles by clearing the
				// pending-restart value and sending the reboot control code. No sends 2, which
				// that handler ignores.
				restart_popup.Html = "<html><body><p>" + string.Format(CultureInfo.InvariantCulture, LocalizedText.GetText("M.ConfirmDeviceRestart.Msg"), _updater.StringResource.Localize("ShortApplicationName")) + " " + LocalizedText.GetText("M.ConfirmDeviceRestart.Question") + "</p><p align=right><input type=button name='cmd:98' value='" + LocalizedText.GetText("N.B.Yes") + "'><input type=button name='cmd:2' value='" + LocalizedText.GetText("N.B.No") + "'></p></body></html>";
				GetParameters(restart_popup);
				restart_popup.Show();
				break;
			case ActionKind.CheckForUpdates:
				if (check_popup != null)
				{
					break;
				}
				if (hSipWnd == IntPtr.Zero)
				{
					GetSipDetails();
				}
				check_popup = new HtmlDialog();
				check_popup.Icon = sip_bitmap;
				check_popup.CommandReceived += InfoOptionSelected;
				check_popup.Duration = uint.MaxValue;
				check_popup.Caption = _updater.StringResource.Localize("LongApplicationName");
				// The Details link sends 99, which brings the updater window forward. Hide sends
				// 2.
				check_popup.Html = "<html><body><p>" + LocalizedText.GetText("F.Update.CheckingForUpdates") + "</p><p align=right><a href =\"cmd:99\">" + LocalizedText.GetText("N.B.Details") + "</a></p><p align=right><input type=button name='cmd:2' value='" + LocalizedText.GetText("N.B.Hide") + "'></p></body></html>";
				GetParameters(check_popup);
				check_popup.Show();
				break;
			case ActionKind.DownloadingUpdates:
				if (download_popup != null)
				{
					break;
				}
				if (hSipWnd == IntPtr.Zero)
				{
					GetSipDetails();
				}
				download_popup = new HtmlDialog();
				download_popup.Icon = sip_bitmap;
				download_popup.CommandReceived += InfoOptionSelected;
				download_popup.Duration = uint.MaxValue;
				download_popup.Caption = _updater.StringResource.Localize("LongApplicationName");
				download_popup.Html = "<html><body><p>" + string.Format(CultureInfo.InvariantCulture, LocalizedText.GetText("N.DownloadingAvUpdate"), _updater.StringResource.Localize("ShortApplicationName")) + "</p><p align=right><a href =\"cmd:99\">" + LocalizedText.GetText("N.B.Details") + "</a></p><p align=right><input type=button name='cmd:2' value='" + LocalizedText.GetText("N.B.Hide") + "'></p></body></html>";
				GetParameters(download_popup);
				download_popup.Show();
				break;
			case ActionKind.SubscriptionTransferred:
				if (transfer_popup != null)
				{
					break;
				}
				if (hSipWnd == IntPtr.Zero)
				{
					GetSipDetails();
				}
				transfer_popup = new HtmlDialog();
				transfer_popup.Icon = sip_bitmap;
				// This notice gets no CommandReceived handler and a duration of 10. Its OK button
				// only supplies the soft key command 3 and its caption.
				transfer_popup.Duration = 10u;
				transfer_popup.Caption = _updater.StringResource.Localize("LongApplicationName");
				transfer_popup.Html = "<html><body><p>" + LocalizedText.GetText("N.SubscriptionTransferred") + "</p><p align=right><input type=button name='cmd:3' value='" + LocalizedText.GetText("N.B.OK") + "'></p></body></html>";
				GetParameters(transfer_popup);
				transfer_popup.Show();
				break;
			}
		}

		/// <summary>
		/// Removes and disposes the pop-up of the given kind and clears its field, so ShowPrompt
		/// can create it again. The restart question is not handled here; only ReleaseDialogs and
		/// Dispose close it.
		/// </summary>
		public void ClosePrompt(ActionKind popup_type)
		{
			switch (popup_type)
			{
			case ActionKind.CheckForUpdates:
				if (check_popup != null)
				{
					check_popup.Remove(); check_popup.Dispose();
					check_popup = null;
				}
				break;
			case ActionKind.DownloadingUpdates:
				if (download_popup != null)
				{
					download_popup.Remove(); download_popup.Dispose();
					download_popup = null;
				}
				break;
			case ActionKind.SubscriptionTransferred:
				if (transfer_popup != null)
				{
					transfer_popup.Remove(); transfer_popup.Dispose();
					transfer_popup = null;
				}
				break;
			}
		}

		/// <summary>
		/// Removes every pop-up and frees the icon library, keeping sip_bitmap until Dispose.
		/// OnClosing calls this before exiting the process.
		/// </summary>
		public void ReleaseDialogs()
		{
			if (restart_popup != null)
			{
				restart_popup.Remove(); restart_popup.Dispose();
				restart_popup = null;
			}
			if (check_popup != null)
			{
				check_popup.Remove(); check_popup.Dispose();
				check_popup = null;
			}
			if (download_popup != null)
			{
				download_popup.Remove(); download_popup.Dispose();
				download_popup = null;
			}
			if (transfer_popup != null)
			{
				transfer_popup.Remove(); transfer_popup.Dispose();
				transfer_popup = null;
			}
			if (hSipWnd != IntPtr.Zero)
			{
				Kernel.FreeLibrary(hSipWnd);
				hSipWnd = IntPtr.Zero;
			}
			// Keeps the form reachable until the native calls above have completed.
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Returns true only for a Yes answer. With product_activation, a ConfirmationDialog with a
		/// check box is shown and its checked state is returned through check_box. Otherwise the
		/// window is activated and a Yes/No MessageBox is shown, with check_box left false.
		/// defaultNo makes No (Button2) the default, but only the MessageBox uses it.
		/// </summary>
		public bool ConfirmAction(string text, string caption, bool defaultNo, bool product_activation, string label_yes, out bool check_box)
		{
			MessageBoxDefaultButton defaultButton = ((!defaultNo) ? MessageBoxDefaultButton.Button1 : MessageBoxDefaultButton.Button2);
			check_box = false;
			DialogResult dialogResult;
			if (product_activation)
			{
				ConfirmationDialog questionDialog = new ConfirmationDialog(text, caption, label_yes, LocalizedText.GetText("N.B.Yes"), LocalizedText.GetText("N.B.No"), false);
				dialogResult = questionDialog.ShowDialog();
				check_box = ((MessageDialog)questionDialog).IsChecked();
			}
			else
			{
				_updater.ActivateWindow();
				dialogResult = MessageBox.Show(text, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, defaultButton);
			}
			return dialogResult == DialogResult.Yes;
		}

		/// <summary>
		/// Busy only re-enables the button, restores the cursor and returns. Any other event clears
		/// a wait cursor, marks unfinished steps and hands over to DoUpdateUI. UpdateNeeded in
		/// auto-update mode hides the form first and then continues the same way.
		/// </summary>
		public void HandleFormEvent(FormEvent Status)
		{
			if (Status == FormEvent.UpdateNeeded && _updater.AutoUpdateMode)
			{
				Hide();
			}
			if (Status == FormEvent.Busy)
			{
				update_btn.Enabled = true;
				Cursor.Current = Cursors.Default;
				return;
			}
			if (Cursor.Current == Cursors.WaitCursor)
			{
				Cursor.Current = Cursors.Default;
			}
			// A successful run that downloaded and installed nothing marks both later steps as not
			// processed.
			if (!_updater.GetUpdater().HasDownloadedFiles() && !_updater.GetUpdater().HasInstalledFiles() && Status == FormEvent.LastUpdateSuccessful)
			{
				download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
				install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotProcessed);
			}
			if (Status != FormEvent.LastUpdateSuccessful)
			{
				// Greys the steps that never started. A stop during the check greys download and
				// install, and a stop during the download greys install.
				switch (current_state)
				{
				case FormState.CheckUpdate:
					download_updates_label.ForeColor = SystemColors.GrayText;
					install_updates_label.ForeColor = SystemColors.GrayText;
					break;
				case FormState.FileCounter:
				case FormState.SizeCounter:
					install_updates_label.ForeColor = SystemColors.GrayText;
					break;
				}
			}
			DoUpdateUI(Status);
		}

		/// <summary>
		/// Runs at most once to completion. Pop-ups, controls, fonts, the timer and the icon cache
		/// are released only on explicit disposal. The library handle and the bitmap are freed on
		/// both the explicit and the finalizer paths. base.Dispose runs in finally even if a
		/// release throws.
		/// </summary>
		protected override void Dispose(bool explicitDisposing)
		{
			if (resources_released)
			{
				return;
			}
			try
			{
				if (explicitDisposing)
				{
					if (restart_popup != null)
					{
						restart_popup.Dispose();
						restart_popup = null;
					}
					if (check_popup != null)
					{
						check_popup.Dispose();
						check_popup = null;
					}
					if (download_popup != null)
					{
						download_popup.Dispose();
						download_popup = null;
					}
					if (transfer_popup != null)
					{
						transfer_popup.Dispose();
						transfer_popup = null;
					}
					if (timerur != null)
					{
						timerur.Dispose();
						timerur = null;
					}
					if (progressBar != null)
					{
						progressBar.Dispose();
						progressBar = null;
					}
					if (status_label != null)
					{
						status_label.Dispose();
						status_label = null;
					}
					if (check_for_updates_label != null)
					{
						check_for_updates_label.Dispose();
						check_for_updates_label = null;
					}
					if (download_updates_label != null)
					{
						download_updates_label.Dispose();
						download_updates_label = null;
					}
					if (install_updates_label != null)
					{
						install_updates_label.Dispose();
						install_updates_label = null;
					}
					if (action_label != null)
					{
						action_label.Dispose();
						action_label = null;
					}
					if (update_info_label != null)
					{
						update_info_label.Dispose();
						update_info_label = null;
					}
					if (status_label != null)
					{
						status_label.Dispose();
						status_label = null;
					}
					if (normal_font != null)
					{
						normal_font.Dispose();
						normal_font = null;
					}
					if (small_font != null)
					{
						small_font.Dispose();
						small_font = null;
					}
					IconCache.ReleaseInstance();
				}
				if (hSipWnd != IntPtr.Zero)
				{
					Kernel.FreeLibrary(hSipWnd);
					hSipWnd = IntPtr.Zero;
				}
				if (sip_bitmap != IntPtr.Zero)
				{
					Gdi32.DeleteObject(sip_bitmap);
					sip_bitmap = IntPtr.Zero;
				}
				// Reached only when every release succeeded. After an exception the flag stays
				// false, so a later call tries again.
				resources_released = true;
			}
			finally
			{
				base.Dispose(explicitDisposing);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Removes the title bar buttons at load. ControlBox false also makes OnClosing refuse to
		/// close until DoUpdateUI sets it back to true.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			try
			{
				base.ControlBox = false;
				base.MaximizeBox = false;
				base.MinimizeBox = false;
			}
			finally
			{
				base.OnLoad(e);
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			try
			{
				using (Pen drawingPen = new Pen(Color.Black))
				{
					// Draws the separator across the full width at the y stored in line.
					e.Graphics.DrawLine(drawingPen, 0, line, base.Width, line);
				}
			}
			finally
			{
				base.OnPaint(e);
			}
		}

		/// <summary>
		/// Closing is refused while ControlBox is false. Otherwise the pop-ups and the library are
		/// released, the application's main form reference is cleared and the whole process is
		/// asked to exit.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
				if (!base.ControlBox)
				{
					e.Cancel = true;
					return;
				}
				e.Cancel = false;
				ReleaseDialogs();
				_updater.MainForm = null;
				ProcessHelper.ExitApplication();
			}
			finally
			{
				base.OnClosing(e);
			}
		}

		/// <summary>
		/// Lays the controls out again on every resize, including the explicit call from
		/// DoUpdateUI.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			try
			{
				SetControlSize();
			}
			finally
			{
				base.OnResize(e);
			}
		}

		/// <summary>
		/// Builds the soft-key menu with the Cancel/Retry button first and an empty item second.
		/// The button's text also acts as the mode that UpdateBtnClick reads.
		/// </summary>
		private void InitializeMenu()
		{
			status_label.TitleColor = SystemColors.ControlText;
			status_label.TitleFont = normal_font;
			update_btn = new ActionButton();
			update_btn.MenuItem.Text = LocalizedText.GetText("B.Cancel");
			update_btn.MenuItem.Click += UpdateBtnClick;
			menu_item = new MenuItem();
			menu = new MainMenu();
			menu.MenuItems.Add(update_btn.MenuItem);
			menu.MenuItems.Add(menu_item);
			Menu = menu;
		}

		/// <summary>
		/// Positions controls from the client width, scaling design pixel values with TextPainter.
		/// Only the action_label height and the progress bar top depend on orientation. Example:
		/// for a 240-wide client with update_info_label at Left 4, the header becomes 240 - 2*4 =
		/// 232 wide.
		/// </summary>
		private void SetControlSize()
		{
			update_info_label.Width = ClientRectangle.Width - update_info_label.Left * 2;
			update_info_label.Height = TextPainter.ScaleVertical(16);
			line = update_info_label.Bottom + 1;
			Rectangle bounds = Screen.PrimaryScreen.Bounds;
			// A screen at least as wide as it is tall counts as landscape, so a square screen
			// takes the landscape values.
			bool landscape = bounds.Width >= Screen.PrimaryScreen.Bounds.Height;
			status_label.Location = new Point(TextPainter.ScaleHorizontal(4), line + TextPainter.ScaleVertical(10));
			status_label.Width = ClientRectangle.Width - status_label.Left - TextPainter.ScaleHorizontal(4);
			status_label.Height = TextPainter.ScaleVertical(77);
			check_for_updates_label.Location = new Point(TextPainter.ScaleHorizontal(12), TextPainter.ScaleVertical(47));
			// Insets the step labels inside status_label by the same margin on both sides.
			check_for_updates_label.Width = status_label.Width - (check_for_updates_label.Left - status_label.Left) * 2;
			download_updates_label.Location = new Point(check_for_updates_label.Left, check_for_updates_label.Bottom + TextPainter.ScaleVertical(2));
			download_updates_label.Width = check_for_updates_label.Width;
			install_updates_label.Location = new Point(check_for_updates_label.Left, download_updates_label.Bottom + TextPainter.ScaleVertical(2));
			install_updates_label.Width = check_for_updates_label.Width;
			action_label.Left = status_label.Left;
			action_label.Top = status_label.Bottom + TextPainter.ScaleVertical(8);
			action_label.Width = ClientRectangle.Width - action_label.Left - TextPainter.ScaleHorizontal(4);
			progressBar.Left = status_label.Left;
			progressBar.Width = ClientRectangle.Width - progressBar.Left - TextPainter.ScaleHorizontal(4);
			progressBar.Height = TextPainter.ScaleVertical(20);
			if (landscape)
			{
				action_label.Height = TextPainter.ScaleVertical(48);
				progressBar.Top = TextPainter.ScaleVertical(152);
				return;
			}
			action_label.Height = TextPainter.ScaleVertical(52);
			progressBar.Top = TextPainter.ScaleVertical(172);
		}

		/// <summary>
		/// Final display for the three terminal events. Depending on auto-update mode, activation
		/// and subscription transfer, each can call ProcessHelper.ExitApplication. Otherwise the
		/// bar is reset and hidden, and ControlBox is set to true so the form can be closed.
		/// </summary>
		private void DoUpdateUI(FormEvent Status)
		{
			string updatersMessage;
			string str;
			switch (Status)
			{
			case FormEvent.LastUpdateSuccessful:
				// In auto-update mode, or after an activation whose subscription transfer
				// finished, the process exits only when nothing was downloaded. Downloaded files
				// keep it running to ask for a restart.
				if (_updater.AutoUpdateMode || (_updater.IsProductActivated() && _updater.SubscriptionTransferFinished))
				{
					if (!_updater.GetUpdater().HasDownloadedFiles())
					{
						ProcessHelper.ExitApplication();
					}
				}
				Cursor.Current = Cursors.Default;
				progressBar.Value = 0;
				progressBar.Visible = false;
				base.ControlBox = true;
				// The message is built in order: the activation notice, then up-to-date
				// protection, then the completion line, then the restart request when files are
				// waiting.
				updatersMessage = (_updater.IsProductActivated() ? (LocalizedText.GetText("F.Update.ProductActivationComplete") + " ") : "");
				if (!_updater.IsProductActivated() || !FeatureFlags.LoggingFlags.IsTracingEnabled)
				{
					DateTime? expiryDate = SettingsStore.GetInstance().ExpiryDate;
					DateTime dateTime = DateTime.UtcNow;
					// Protection is reported as up to date only when a stored expiry date exists
					// and lies after the current UTC time. A null date adds nothing.
					if (expiryDate.HasValue && expiryDate > dateTime)
					{
						updatersMessage += LocalizedText.GetText("F.Update.VirusProtectionUpToDate");
					}
				}
				if (!_updater.IsProductActivated() && !_updater.GetUpdater().HasInstalledFiles() && !_updater.GetUpdater().HasDownloadedFiles() && FeatureFlags.LoggingFlags.IsTracingEnabled)
				{
					updatersMessage = ((!_updater.AutoUpdateMode) ? (updatersMessage + LocalizedText.GetText("F.Update.ManualUpdateComplete")) : (updatersMessage + LocalizedText.GetText("F.Update.UpdateComplete")));
				}
				if (_updater.GetUpdater().HasDownloadedFiles())
				{
					string text = updatersMessage;
					str = " ";
					CultureInfo currentCulture = CultureInfo.InvariantCulture;
					string representation = LocalizedText.GetText("M.ConfirmDeviceRestart.Msg");
					object[] args = new object[1] { _updater.StringResource.Localize("ShortApplicationName") };
					updatersMessage = text + str + string.Format(currentCulture, representation, args);
				}
				// Success removes the Cancel/Retry key from the menu, and the forced resize runs
				// the layout again.
				Menu.MenuItems.Remove(update_btn.MenuItem);
				OnResize(new EventArgs());
				action_label.Text = updatersMessage;
				if (_updater.GetUpdater().HasDownloadedFiles())
				{
					// Downloaded files need a device restart, so the restart question is shown.
					ShowPrompt(ActionKind.VirusDbUpdateQuestion);
				}
				break;
			case FormEvent.UpdateFailed:
			{
				// Failure exits for a non-activated product in auto-update mode, or for an
				// activated product whose subscription transfer finished. Otherwise the window is
				// brought forward so Retry is visible.
				if ((_updater.AutoUpdateMode && !_updater.IsProductActivated()) || (_updater.IsProductActivated() && _updater.SubscriptionTransferFinished))
				{
					ProcessHelper.ExitApplication();
				}
				else
				{
					_updater.ActivateWindow();
				}
				Cursor.Current = Cursors.Default;
				progressBar.Value = 0;
				progressBar.Visible = false;
				update_btn.Enabled = true;
				// With the text set to Retry, the next UpdateBtnClick restarts the update instead
				// of cancelling.
				update_btn.Text = LocalizedText.GetText("B.Retry");
				base.ControlBox = true;
				// Gives the step that was active when the run stopped the failed icon and the
				// regular font.
				switch (current_state)
				{
				case FormState.CheckUpdate:
					check_for_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.Failed);
					check_for_updates_label.Font = small_font;
					break;
				case FormState.FileCounter:
				case FormState.SizeCounter:
					download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.Failed);
					download_updates_label.Font = small_font;
					break;
				case FormState.InstallUpdates:
				case FormState.DeleteFiles:
					install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.Failed);
					install_updates_label.Font = small_font;
					break;
				}
				break;
			}
			case FormEvent.UpdateCancelled:
			{
				// Cancellation exits in every case except a run outside auto-update mode for an
				// activated product whose subscription transfer has not finished.
				if (_updater.AutoUpdateMode || !_updater.IsProductActivated() || _updater.SubscriptionTransferFinished)
				{
					ProcessHelper.ExitApplication();
				}
				Cursor.Current = Cursors.Default;
				progressBar.Value = 0;
				progressBar.Visible = false;
				update_btn.Enabled = true;
				update_btn.Text = LocalizedText.GetText("B.Retry");
				base.ControlBox = true;
				switch (current_state)
				{
				case FormState.CheckUpdate:
					check_for_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.Cancelled);
					check_for_updates_label.Font = small_font;
					break;
				case FormState.FileCounter:
				case FormState.SizeCounter:
					download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.Cancelled);
					download_updates_label.Font = small_font;
					break;
				case FormState.InstallUpdates:
				case FormState.DeleteFiles:
					install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.Cancelled);
					install_updates_label.Font = small_font;
					break;
				}
				break;
			}
			}
		}

		/// <summary>
		/// Handles pop-up commands. 98 deletes the pending-restart registry value, flushes the key
		/// and sends the reboot control code. 99 activates the updater window. Any other command
		/// number does nothing.
		/// </summary>
		private void InfoOptionSelected(object sender, HtmlActionEventArgs e)
		{
			switch (e.CommandId)
			{
			case 98:
				RegistryHelper.DeleteValue(RegistryHelper.DefaultRootKey, RegistryValues.GetUpdaterKeyPath(), RegistryValues.GetRestartPendingValue());
				// The flush comes before the control code so the deleted value is written out
				// first.
				RegistryHelper.FlushKey(RegistryHelper.DefaultRootKey);
				uint bytesReturned;
				WindowApi.KernelIoControl(IOCTL_HAL_REBOOT, 0u, 0u, null, 0u, out bytesReturned);
				break;
			case 99:
				_updater.ActivateWindow();
				break;
			}
		}

		/// <summary>
		/// Copies a resource library from the executable folder to the temporary folder and loads
		/// it. A failed copy is ignored, and whatever file is already at the target is loaded. A
		/// bitmap resource is then chosen by the device value read with index 88: exactly 96, 97 to
		/// 191, or 192 and above. A value below 96 matches none of these and leaves sip_bitmap at
		/// zero.
		/// </summary>
		private void GetSipDetails()
		{
			try
			{
				File.Copy(AppPaths.GetExecutableFolder() + "\\" + AppPaths.GetSipName(), AppPaths.GetTemporaryPath() + "\\" + AppPaths.GetSipFileName(), true);
			}
			catch (Exception)
			{
			}
			hSipWnd = Kernel.LoadLibraryEx(AppPaths.GetTemporaryPath() + "\\" + AppPaths.GetSipFileName(), IntPtr.Zero, 2u);
			IntPtr windowDC = NativeMethods.GetDC(IntPtr.Zero);
			int deviceCaps = Gdi32.GetDeviceCaps(windowDC, 88);
			bool standardDpi = deviceCaps == 96;
			bool mediumDpi = deviceCaps >= 96 && deviceCaps < 192;
			bool highDpi = deviceCaps >= 192;
			// The screen device context is released right after the value is read, before the
			// image is loaded.
			NativeMethods.ReleaseDC(IntPtr.Zero, windowDC);
			if (standardDpi)
			{
				sip_bitmap = NativeMethods.LoadImage(hSipWnd, "#102", 0, 0, 0, 0);
			}
			else if (mediumDpi)
			{
				sip_bitmap = NativeMethods.LoadImage(hSipWnd, "#120", 0, 0, 0, 0);
			}
			else if (highDpi)
			{
				sip_bitmap = NativeMethods.LoadImage(hSipWnd, "#107", 0, 0, 0, 0);
			}
			GC.KeepAlive(this);
		}

		/// <summary>
		/// Resets the pre-run look: no active step, normal text colour, not-run icons, Cancel
		/// enabled and an empty status line.
		/// </summary>
		private void InitUIStatus()
		{
			current_state = FormState.NoCounter;
			download_updates_label.ForeColor = SystemColors.ControlText;
			install_updates_label.ForeColor = SystemColors.ControlText;
			check_for_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotRun);
			download_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotRun);
			install_updates_label.IconHandle = IconCache.GetInstance().GetIcon(IconKind.NotRun);
			update_btn.Text = LocalizedText.GetText("B.Cancel");
			update_btn.Enabled = true;
			action_label.Text = "";
		}

		/// <summary>
		/// Used for both the first run and Retry. The display is reset before the worker starts, so
		/// its first updates land on a clean form.
		/// </summary>
		private void DirectlyStartUpdate()
		{
			InitUIStatus();
			_updater.StartWorker();
		}

		/// <summary>
		/// Timer tick that starts the update, then disables the timer so it runs once.
		/// </summary>
		private void SubscriptionActivationInfoClosed(object Sender, EventArgs e)
		{
			DirectlyStartUpdate();
			timerur.Enabled = false;
		}

		/// <summary>
		/// The button's current text selects the action, compared against the localized strings set
		/// in InitUIStatus and DoUpdateUI. Cancel shows a wait cursor, disables the button and sets
		/// the updater's cancel flag; the button stays disabled until HandleFormEvent or DoUpdateUI
		/// enables it again. Retry locks closing again and restarts the update.
		/// </summary>
		private void UpdateBtnClick(object Sender, EventArgs e)
		{
			if (update_btn.Text == LocalizedText.GetText("B.Cancel"))
			{
				Cursor.Current = Cursors.WaitCursor;
				update_btn.Enabled = false;
				_updater.GetUpdater().CanceledByUser = true;
			}
			else if (update_btn.Text == LocalizedText.GetText("B.Retry"))
			{
				base.ControlBox = false;
				DirectlyStartUpdate();
			}
		}

		/// <summary>
		/// Moves the HTML buttons onto soft keys. It finds the first paragraph starting with &lt;p
		/// align=right&gt;&lt;input and removes it from the HTML, then reads up to two cmd:N
		/// numbers and two value='...' captions in order. Example: name='cmd:98' value='Yes'
		/// followed by name='cmd:2' value='No' gives a left key of 98 "Yes" and a right key of 2
		/// "No". The Details link paragraph stays, because it begins with &lt;a. The HTML must
		/// contain that button paragraph.
		/// </summary>
		private static void GetParameters(HtmlDialog popup)
		{
			string text = popup.Html;
			int num = text.IndexOf("<p align=right><input", StringComparison.OrdinalIgnoreCase);
			string text2 = text.Substring(num, text.Length - num);
			int num2 = text2.IndexOf("</p>", StringComparison.OrdinalIgnoreCase);
			// Adding 4 keeps the closing </p> inside the text that is removed.
			text2 = text2.Substring(0, num2 + 4);
			popup.Html = text.Replace(text2, "");
			num = text2.IndexOf("cmd:", StringComparison.OrdinalIgnoreCase) + 4;
			string text3 = text2.Substring(num, text2.Length - num);
			// Parses the digits between cmd: and the next quote, for example 98 from cmd:98'.
			popup.LeftSoftKeyCommand = Convert.ToUInt16(text3.Substring(0, text3.IndexOf("'", StringComparison.OrdinalIgnoreCase)), CultureInfo.InvariantCulture);
			if (text3.IndexOf("cmd:", StringComparison.OrdinalIgnoreCase) != -1)
			{
				num = text3.IndexOf("cmd:", StringComparison.OrdinalIgnoreCase) + 4;
				text3 = text3.Substring(num, text3.Length - num);
				// A second cmd: sets the right key's command. With one button, the right command
				// is left unchanged and only the right caption is set to empty.
				popup.RightSoftKeyCommand = Convert.ToUInt16(text3.Substring(0, text3.IndexOf("'", StringComparison.OrdinalIgnoreCase)), CultureInfo.InvariantCulture);
			}
			num = text2.IndexOf("value='", StringComparison.OrdinalIgnoreCase) + 7;
			text3 = text2.Substring(num, text2.Length - num);
			popup.LeftSoftKeyText = text3.Substring(0, text3.IndexOf("'", StringComparison.OrdinalIgnoreCase));
			if (text3.IndexOf("value='", StringComparison.OrdinalIgnoreCase) != -1)
			{
				num = text3.IndexOf("value='", StringComparison.OrdinalIgnoreCase) + 7;
				text3 = text3.Substring(num, text3.Length - num);
				popup.RightSoftKeyText = text3.Substring(0, text3.IndexOf("'", StringComparison.OrdinalIgnoreCase));
			}
			else
			{
				popup.RightSoftKeyText = "";
			}
		}

		/// <summary>
		/// Creates the controls at design positions for a 234x288 client area. SetControlSize later
		/// replaces most of these positions and sizes.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(UpdateForm));
			progressBar = new ProgressBar();
			action_label = new Label();
			update_info_label = new Label();
			status_label = new global::Common.IconKind();
			install_updates_label = new IconLabel();
			download_updates_label = new IconLabel();
			check_for_updates_label = new IconLabel();
			progressBar.Location = new Point(4, 172);
			progressBar.Size = new Size(216, 20);
			progressBar.Visible = false;
			action_label.Font = new Font("Tahoma", 8f, FontStyle.Regular);
			action_label.Location = new Point(4, 116);
			action_label.Size = new Size(216, 52);
			update_info_label.Font = new Font("Tahoma", 8f, FontStyle.Bold);
			update_info_label.ForeColor = SystemColors.ActiveCaption;
			update_info_label.Location = new Point(4, 4);
			update_info_label.Size = new Size(120, 16);
			update_info_label.Text = "Update";
			status_label.Location = new Point(4, 31);
			status_label.Size = new Size(228, 77);
			status_label.Text = "Status";
			install_updates_label.Font = new Font("Tahoma", 8f, FontStyle.Regular);
			install_updates_label.Bitmap = (Bitmap)resources.GetObject("InstallUpdatesImageLabel.Image");
			install_updates_label.Location = new Point(12, 83);
			install_updates_label.Size = new Size(94, 16);
			install_updates_label.Text = "InstallUpdates";
			install_updates_label.TransparentColor = Color.Empty;
			download_updates_label.Font = new Font("Tahoma", 8f, FontStyle.Regular);
			download_updates_label.Bitmap = (Bitmap)resources.GetObject("DownloadUpdatesImageLabel.Image");
			download_updates_label.Location = new Point(12, 65);
			download_updates_label.Size = new Size(113, 16);
			download_updates_label.Text = "DownloadUpdates";
			download_updates_label.TransparentColor = Color.Empty;
			check_for_updates_label.Font = new Font("Tahoma", 8f, FontStyle.Regular);
			check_for_updates_label.Bitmap = (Bitmap)resources.GetObject("CheckForUpdatesImageLabel.Image");
			check_for_updates_label.Location = new Point(12, 47);
			check_for_updates_label.Size = new Size(111, 16);
			check_for_updates_label.Text = "CheckForUpdates";
			check_for_updates_label.TransparentColor = Color.Empty;
			ClientSize = new Size(234, 288);
			Controls.Add(install_updates_label);
			Controls.Add(download_updates_label);
			Controls.Add(check_for_updates_label);
			Controls.Add(status_label);
			Controls.Add(update_info_label);
			Controls.Add(action_label);
			Controls.Add(progressBar);
		}
	}
}
