/*
 * Two cooperating pieces drive a browsing-protection screen. ProtectionPresenter copies stored
 * settings into an IScanSettings view. When that view closes, it compares the edited values with
 * the stored ones, rejects bad input and asks before saving. It then writes only the changed
 * values to RuleStore and marks the engine status as Error if any write fails.
 * BrowsingProtectionView is a form with three list entries whose clicks go to a BrowserActions
 * controller. It rebuilds its header and background images when its size changes, and re-enables
 * or disables the safe-browser entry each time it is activated.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using JalviBex.Controls;
using JalviBex.Controls.Drawing;
using JalviBex.Controls.MobileSecurity;

using JalviBex.Mobile.AntiVirus;

using App.Device;
using App.Platform;
using Localizer = Common.LocalizedText;
using RegistryHelper = Common.RegistryHelper;

namespace ActionHandlers
{
	internal class ProtectionPresenter: EngineHolder, IFileScanner
	{
		private IScanSettings view;

		/// <summary>
		/// Anchored with \A and \z, so it matches whole strings only: exactly "12345678", anything
		/// of 0 to 7 characters such as "abc", or one character repeated such as "aaaaaaaa".
		/// </summary>
		private const string WeakPasswordPattern = "\\A12345678\\z|\\A.{0,7}\\z|\\A(.{1})(\\1)+\\z";

		/// <summary>
		/// Set only by SuspendPrompts and never cleared. Once true, HandleUnsavedChanges and
		/// EnforceWeakPasswordRule do nothing.
		/// </summary>
		private bool suspended = false;

		/// <summary>
		/// Read at construction and read again lazily by EnsureCachedKey while it is null or empty.
		/// </summary>
		private string cachedKey;

		public ProtectionPresenter(IScanSettings view)
		{
			this.view = view;
			this.cachedKey = ProtectionPresenter.ReadKey();
		}

		/// <summary>
		/// Fills the view from AppSettings. HandleUnsavedChanges later compares the view against
		/// the same AppSettings values, so any difference it finds comes from user edits.
		/// </summary>
		public void LoadSettings()
		{
			AppSettings settings = AppSettings.GetInstance();
			this.view.SetMuted(settings.Muted);
			this.view.SetCompact(settings.Compact);
			this.view.SetRounded(settings.Rounded);
			this.view.SetShadowed(settings.Shadowed);
			this.view.SetNickname(settings.Nickname);
			this.view.SetLicense(Dispatcher.GetInstance().GetLicense());
		}

		public void SuspendPrompts()
		{
			this.suspended = true;
			this.view.CloseSettings();
		}

		public void CommitChanges()
		{
			this.view.CloseSettings();
		}

		/// <summary>
		/// Returns true only after showing a validation error, so the caller can keep the settings
		/// open. It returns false when suspended, when nothing changed, when the user declines to
		/// save, or after saving.
		/// </summary>
		public bool HandleUnsavedChanges()
		{
			if (!this.suspended)
			{
				// A field still showing the placeholder counts as no entry, so only real text is
				// stored back.
				if (this.view.GetPassword().Length > 0 && !this.view.GetPassword().Equals(this.view.GetPlaceholder()))
				{
					this.view.StorePassword(this.view.GetPassword());
				}

				if (this.view.GetConfirmation().Length > 0 && !this.view.GetConfirmation().Equals(this.view.GetPlaceholder()))
				{
					this.view.StoreConfirmation(this.view.GetConfirmation());
				}

				// Each flag is true when the view's value differs from the stored setting.
				bool aHPCurrentMenu = !(AppSettings.GetInstance().Muted == this.view.IsMuted());
				bool aHONotification = !(AppSettings.GetInstance().Compact == this.view.IsCompact());
				bool aHPPopup = !(AppSettings.GetInstance().Rounded == this.view.IsRounded());
				bool aHPScanWinFile = false;
				// Shadowed and nickname share one flag because ApplyChanges saves them together
				// through SetShadowed.
				if (AppSettings.GetInstance().Shadowed != this.view.IsShadowed() || !AppSettings.GetInstance().Nickname.Equals(this.view.GetNickname()))
				{
					aHPScanWinFile = true;
				}

				// Turning shadowed on requires a nickname of at least one character.
				if (this.view.IsShadowed() && this.view.GetNickname().Length < 1)
				{
					this.view.ShowEmptyValueError();
					return true;
				}

				// Passwords are checked only when one of these options is on and either field
				// holds something other than the placeholder. For example, "abc" fails as weak,
				// and "abcdefgh" with confirmation "abcdefgx" fails as mismatched.
				if (this.view.IsCompact() || this.view.IsRounded() || this.view.IsMuted())
				{
					if (string.Compare(this.view.GetPassword(), this.view.GetPlaceholder(), StringComparison.Ordinal) != 0 || string.Compare(this.view.GetConfirmation(), this.view.GetPlaceholder(), StringComparison.Ordinal) != 0)
					{
						if (Regex.Match(this.view.GetPassword(), "\\A12345678\\z|\\A.{0,7}\\z|\\A(.{1})(\\1)+\\z").Success)
						{
							this.view.ShowWeakPasswordError();
							return true;
						}

						if (!this.view.GetPassword().Equals(this.view.GetConfirmation()))
						{
							this.view.ShowPasswordMismatchError();
							return true;
						}
					}
				}

				// The save prompt appears only when at least one setting or the password changed.
				if (aHPCurrentMenu || aHPPopup || aHONotification || aHPScanWinFile || this.view.IsPasswordChanged())
				{
					if (this.view.AskToSave() == DialogResult.Yes)
					{
						this.ApplyChanges(aHONotification, aHPPopup, aHPScanWinFile, aHPCurrentMenu);
					}
				}
			}
			return false;
		}

		public bool CheckLicense()
		{
			return Platform.NativeMethods.IsLicenseValid(this.view.GetLicense());
		}

		public void EnforceWeakPasswordRule()
		{
			if (!this.suspended && Regex.Match(this.view.GetPassword(), "\\A12345678\\z|\\A.{0,7}\\z|\\A(.{1})(\\1)+\\z").Success)
			{
				this.view.ShowWeakPasswordError();
			}
		}

		/// <summary>
		/// The value starts at 0, so if the read leaves it untouched the result is false. Any
		/// nonzero value means enabled.
		/// </summary>
		public bool IsFrequencyEnabled()
		{
			bool flag = false;
			uint num = 0;
			RegistryHelper.GetDwordValue(RegistryHelper.DefaultRootKey, "Comm\\Security\\LASSD\\AE\\{50C13377-C66D-400C-889E-C316FC4AB374}", "AEFrequencyType", ref num);
			flag = (num == 0 ? false : true);
			return flag;
		}

		/// <summary>
		/// Returns true when a non-empty key is cached. Otherwise it shows the missing-key error
		/// and returns false.
		/// </summary>
		public bool EnsureCachedKey()
		{
			if (this.cachedKey == null || this.cachedKey.Length < 1)
			{
				this.cachedKey = ProtectionPresenter.ReadKey();
			}

			if (this.cachedKey == null || this.cachedKey.Length < 1)
			{
				this.view.ShowKeyMissingError();
				return false;
			}
			else
			{
				return true;
			}
		}

		public bool ValidateKey(string key)
		{
			return Dispatcher.GetInstance().VerifyPassword(key);
		}

		private ProtectionPresenter()
		{
		}

		/// <summary>
		/// Each write result is combined with &amp;=, which does not short-circuit. Every requested
		/// write is therefore attempted, and a single failure still leaves flag false.
		/// </summary>
		private void ApplyChanges(bool aHONotification, bool aHPPopup, bool aHPScanWinFile, bool aHPCurrentMenu)
		{
			bool flag = true;

			// The placeholder is never saved as a password, even if the changed flag is set.
			if (this.view.IsPasswordChanged() && !this.view.GetPassword().Equals(this.view.GetPlaceholder()))
			{
				flag &= Dispatcher.GetInstance().SetPassword(this.view.GetPassword());
			}

			if (aHONotification)
			{
				flag &= Dispatcher.GetInstance().SetCompact(this.view.IsCompact());
			}

			if (aHPPopup)
			{
				flag &= Dispatcher.GetInstance().SetRounded(this.view.IsRounded());
			}

			if (aHPCurrentMenu)
			{
				flag &= Dispatcher.GetInstance().SetMuted(this.view.IsMuted());
			}

			if (aHPScanWinFile)
			{
				flag &= Dispatcher.GetInstance().SetShadowed(this.view.IsShadowed(), this.view.GetNickname());
			}

			// A failed write is reported only through the engine status, not through the view.
			if (!flag)
			{
				EngineHolder.GetEngine().GetSession().ReportError(ScanState.Error);
			}
		}

		private static string ReadKey()
		{
			return DeviceEnvironment.GetHardwareId();
		}
	}

	public class BrowsingProtectionView: Form, IScanSource, IRevealable
	{
		private IViewController controller;
	
	private IRenderer renderer;
	
	private IImageSource imageSource;
	
	private IThemeColors colors;
	
	private ILayoutMetrics metrics;
	
	/// <summary>
	/// Set at the start of Dispose so that the load, resize and activation handlers skip their work
	/// during teardown.
	/// </summary>
	private bool disposing = false;
	
	private bool initialized = false;
	
	private bool disposed = false;
	
	/// <summary>
	/// Starts at 0 by 0, so the first real resize always rebuilds the images.
	/// </summary>
	private Size lastSize = new Size(0, 0);
	
	private IContainer components;
	
	private MainMenu mainMenu;
	
	private FormHeader formHeader;
	
	private MenuItem doneMenuItem;
	
	private Panel panel;
	
	private JalviBex.Controls.MobileSecurity.ListView listView;

		public ProtectionFeature Kind
		{
			get { return ProtectionFeature.BrowsingProtection; }
		}
	
	/// <summary>
	/// InitializeComponent must run first because InitializeView uses the controls it creates.
	/// initialized is set last, so resizes during construction are ignored. The Done menu item is
	/// added only when the device is not a smartphone.
	/// </summary>
	public BrowsingProtectionView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics)
	{
		this.controller = new BrowserActions(this);
		this.renderer = renderer;
		this.imageSource = imageSource;
		this.colors = colors;
		this.metrics = metrics;
		this.InitializeComponent();
		this.InitializeView();
		if (!PlatformInfo.IsSmartphone())
		{
			this.doneMenuItem = new MenuItem();
			this.doneMenuItem.Text = Localizer.GetText("F.Settings.VirusProtection.Done");
			this.doneMenuItem.Click += new EventHandler(this.OnDoneClick);
			this.mainMenu.MenuItems.Add(this.doneMenuItem);
		}
		this.initialized = true;
	}
	
	protected override void OnLoad(EventArgs e)
	{
		if (!this.disposing)
		{
			try
			{
				this.listView.FocusedItemIndex = 0;
			}
			finally
			{
				base.OnLoad(e);
			}
		}
	}
	
	protected override void OnResize(EventArgs e)
	{
		if (this.disposing || !this.initialized)
		{
			return;
		}
		// An unchanged size skips re-rendering the header and background bitmaps.
		if (base.Size == this.lastSize)
		{
			base.OnResize(e);
			return;
		}
		this.lastSize = base.Size;
		try
		{
			this.formHeader.Height = this.metrics.BarHeight;
			this.formHeader.BackgroundImage = this.imageSource.GetBitmap(ImageKind.Header, new Size(this.ClientRectangle.Width, this.metrics.BarHeight));
			this.listView.ParentBackgroundImage = this.renderer.GetBitmap(ImageKind.Background, this.panel.Size);
			this.UpdateHeaderText();
			// The screen orientation may have changed, which switches between single-line and
			// double-line items.
			this.listView.ItemType = BrowsingProtectionView.GetItemType();
		}
		finally
		{
			base.OnResize(e);
		}
	}
	
	protected override void OnActivated(EventArgs e)
	{
		if (!this.disposing)
		{
			try
			{
				// Availability is checked again on every activation, so returning from another
				// screen refreshes the entry.
				if (!Dispatcher.GetInstance().IsSafeBrowserAvailable())
				{
					// Indexing by ItemIndex works only because AddItems adds the entries in enum
					// order.
					this.listView.Items[(int)BrowsingProtectionView.ItemIndex.SafeBrowser].Enabled = false;
				}
				else
				{
					this.listView.Items[(int)BrowsingProtectionView.ItemIndex.SafeBrowser].Enabled = true;
				}
			}
			finally
			{
				base.OnActivated(e);
			}
		}
	}
	
	private void InitializeView()
	{
		this.MinimizeBox = false;
		this.listView.ItemClicked += new ItemClickedEventHandler(this.OnItemClicked);
		this.listView.SelectedItemColor = this.colors.AccentColor();
		this.listView.SelectedItemTextColor = this.colors.HighlightColor();
		this.listView.UnselectedItemColor = this.colors.FrameColor();
		this.listView.Opacity = (byte)this.colors.Opacity();
		this.AddItems();
		this.listView.ItemHeight = this.metrics.ContentPadding;
		this.listView.ForeColor = this.colors.ShadowColor();
		this.formHeader.Text = Localizer.GetText("F.Main.BrowsingProtection.Title");
		this.formHeader.ForeColor = this.colors.LightTextColor();
		this.listView.Font = this.metrics.GetRegularFont;
		this.listView.BoldFont = this.metrics.GetBoldFont;
		this.listView.ItemType = BrowsingProtectionView.GetItemType();
		this.formHeader.Font = this.metrics.GetRegularFont;
	}
	
	private void AddItems()
	{
		// Each entry's id and position both come from ItemIndex, which keeps clicks and enabling
		// in step.
		this.listView.Items.Add(new JalviBex.Controls.ListViewItem((int)BrowsingProtectionView.ItemIndex.Status, null, Localizer.GetText("F.Main.BrowsingProtection.Status"), Localizer.GetText("F.Main.BrowsingProtection.ViewDetails")));
		this.listView.Items.Add(new JalviBex.Controls.ListViewItem((int)BrowsingProtectionView.ItemIndex.Settings, null, Localizer.GetText("F.Main.BrowsingProtection.Settings"), Localizer.GetText("F.Main.BrowsingProtection.ViewSettings")));
		this.listView.Items.Add(new JalviBex.Controls.ListViewItem((int)BrowsingProtectionView.ItemIndex.SafeBrowser, null, Localizer.GetText("F.Main.BrowsingProtection.SafeBrowser"), Localizer.GetText("F.Main.BrowsingProtection.StartHere")));
	}
	
	private void UpdateHeaderText()
	{
		string str = Localizer.GetText("F.Main.BrowsingProtection.Title");
		// When no title position is returned, the header text is cleared rather than drawn at a
		// stale position.
		Point? point = this.metrics.CalculateTextPosition(str, this.formHeader.Font);
		if (point.HasValue)
		{
			this.formHeader.Text = str;
			this.formHeader.TextPosition = point.Value;
			return;
		}
		this.formHeader.Text = null;
	}
	
	/// <summary>
	/// Landscape screens get single-line items. A square screen has height equal to width, so it
	/// gets double-line items.
	/// </summary>
	private static ItemType GetItemType()
	{
		ItemType itemType;
		Rectangle bounds = Screen.PrimaryScreen.Bounds;
		if (bounds.Height < Screen.PrimaryScreen.Bounds.Width)
		{
			itemType = ItemType.TwoTextOneLine;
		}
		else
		{
			itemType = ItemType.TwoTextTwoLine;
		}
		return itemType;
	}
	
	private void OnItemClicked(object sender, int index)
	{
		// Clicks on disabled entries, such as an unavailable safe browser, are ignored.
		if (this.listView.Items[index] != null && this.listView.Items[index].Enabled)
		{
			switch ((BrowsingProtectionView.ItemIndex)index)
			{
				case BrowsingProtectionView.ItemIndex.Status:
				{
					this.controller.ShowSecondary();
					break;
				}
				case BrowsingProtectionView.ItemIndex.Settings:
				{
					this.controller.ShowPrimary();
					break;
				}
				case BrowsingProtectionView.ItemIndex.SafeBrowser:
				{
					this.controller.LaunchBrowser();
					break;
				}
				default:
				{
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// The Done item hands control to the controller's Close.
	/// </summary>
	private void OnDoneClick(object sender, EventArgs e)
	{
		this.controller.Close();
	}
	
	/// <summary>
	/// The disposed guard makes repeated calls return early. It is set only on the disposing path,
	/// and the base class is always disposed.
	/// </summary>
	protected override void Dispose(bool disposing)
	{
		if (this.disposed)
		{
			return;
		}
		this.disposing = true;
		try
		{
			if (disposing)
			{
				if (this.listView != null)
				{
					this.listView.ItemClicked -= new ItemClickedEventHandler(this.OnItemClicked);
				}
				if (this.components != null)
				{
					this.components.Dispose();
				}
				this.renderer = null;
				this.imageSource = null;
				this.colors = null;
				this.controller = null;
				this.disposed = true;
			}
		}
		finally
		{
			base.Dispose(disposing);
		}
	}
	
	private void InitializeComponent()
	{
		this.mainMenu = new MainMenu();
		this.formHeader = new FormHeader();
		this.listView = new global::JalviBex.Controls.MobileSecurity.ListView();
		this.panel = new Panel();
		this.panel.SuspendLayout();
		this.SuspendLayout();
		this.formHeader.BackColor = Color.FromArgb(192, 224, 255);
		this.formHeader.BackgroundImage = null;
		this.formHeader.Dock = DockStyle.Top;
		this.formHeader.ForeColor = Color.White;
		this.formHeader.Location = new Point(0, 0);
		this.formHeader.Logo = null;
		this.formHeader.LogoPosition = new Point(0, 0);
		this.formHeader.Name = "formHeader";
		this.formHeader.ProductName = null;
		this.formHeader.ProductNamePosition = new Point(0, 0);
		this.formHeader.Size = new Size(240, 51);
		this.formHeader.TabIndex = 0;
		this.formHeader.Text = "Title";
		this.formHeader.TextPosition = new Point(0, 0);
		this.formHeader.TabStop = false;
		this.listView.Dock = DockStyle.Fill;
		this.listView.VirtualMode = false;
		this.listView.Location = new Point(0, 0);
		this.listView.Name = "listView";
		this.listView.Size = new Size(240, 215);
		this.listView.TabIndex = 1;
		this.panel.Controls.Add(this.listView);
		this.panel.Dock = DockStyle.Fill;
		this.panel.Location = new Point(0, 51);
		this.panel.Name = "panel";
		this.panel.Size = new Size(240, 215);
		this.panel.TabStop = false;
		base.AutoScaleDimensions = new SizeF(96f, 96f);
		base.AutoScaleMode = AutoScaleMode.Dpi;
		base.AutoScroll = true;
		base.Controls.Add(this.panel);
		base.Controls.Add(this.formHeader);
		this.Menu = this.mainMenu;
		this.Name = "BrowsingProtectionView";
		this.panel.ResumeLayout(false);
		this.ResumeLayout(false);
	}
	
	/// <summary>
	/// Lets other code close this screen through IRevealable.
	/// </summary>
	void IRevealable.CloseView()
	{
		this.Close();
	}
	
	/// <summary>
	/// Values 0, 1 and 2 serve both as list positions and as item ids.
	/// </summary>
	private enum ItemIndex
	{
		Status,
		Settings,
		SafeBrowser
	}
}
}
