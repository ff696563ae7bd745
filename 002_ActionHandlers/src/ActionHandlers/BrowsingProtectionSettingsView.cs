/*
 * Implements the browsing protection settings form as the view half of a view/presenter pair. It
 * builds and styles its controls, lays them out for the current screen and input panel, and
 * forwards user actions to a BrowsingProtectionPresenter that it creates itself. The presenter
 * reads and writes settings through the view's properties, so the constructor must run
 * InitializeComponent before the presenter fills the controls and before SetColors picks the combo
 * box entry. Closing runs the presenter's save check. Layout work is skipped until construction
 * finishes, and again once disposal starts.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using App.Platform;
using Localizer = Common.LocalizedText;
using TextMeasure = Common.GdiCanvas;

namespace ActionHandlers
{
	/// <summary>
	/// View in the BrowsingProtectionSettings MVP implementation.
	/// </summary>
	public class BrowsingProtectionSettingsView : System.Windows.Forms.Form,
		IScanSource, IStateMonitor
	{
		private JalviBex.Controls.MobileSecurity.FormHeader formHeader;
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem doneMenuItem;
		private System.Windows.Forms.Panel panel;
		private JalviBex.Controls.BackgroundPanel backgroundPanel;
		private JalviBex.Controls.ComboBox networkToUseComboBox;
		private JalviBex.Controls.TransparentLabel browserInfoLabel;
		private JalviBex.Controls.TransparentLabel networkToUseLabel;
		private JalviBex.Controls.TransparentLinkLabel setIEDefaultLinkLabel;
		private JalviBex.Controls.CheckBox browsingProtectionCheckBox;
		private InputPanel inputPanel;

		/// <summary>
		/// Created in the constructor with this form as its view; every settings read, save and
		/// default-browser action goes through it.
		/// </summary>
		private IQueueProcessor presenter;
		private IRenderer stringTable;
		private IImageSource graphicsTable;
		private IThemeColors themeTable;
		private ILayoutMetrics commonSettingsTable;
		/// <summary>
		/// Size seen at the last handled resize; it starts at 0 by 0, so the first real resize is
		/// never skipped.
		/// </summary>
		private Size lastSize;
		/// <summary>
		/// Backing field for the network choice. The presenter sets it from settings, the combo box
		/// handler sets it from the selection, and the presenter reads it on save.
		/// </summary>
		private bool myOperatorSelected;

		/// <summary>
		/// Set at the start of Dispose so that the load, resize, activation and input panel
		/// handlers stop touching controls that are being torn down.
		/// </summary>
		private bool ignoreLayout = false;
		/// <summary>
		/// False until the constructor finishes its first layout; OnResize and RedoLayout return
		/// early while it is false.
		/// </summary>
		private bool ready;

		/// <summary>
		/// Makes repeated Dispose calls do nothing.
		/// </summary>
		private bool m_bDisposed;
		private IContainer components;

		#region View API
		public ProtectionFeature Kind
		{
			get
			{
				return ProtectionFeature.m;
			}
		}

		public bool NetworkSelectorEnabled
		{
			get
			{
				return this.networkToUseComboBox.Enabled;
			}
			set
			{
				this.networkToUseComboBox.Enabled = value;
			}
		}

		public bool BrowsingProtectionChecked
		{
			get
			{
				return this.browsingProtectionCheckBox.Checked;
			}
			set
			{
				this.browsingProtectionCheckBox.Checked = value;
			}
		}

		public bool MyOperatorSelected
		{
			get
			{
				// Kept in a field rather than read from the combo box, so it keeps its value while
				// no combo item is selected.
				return this.myOperatorSelected;
			}
			set
			{
				this.myOperatorSelected = value;
			}
		}

		#endregion

		public BrowsingProtectionSettingsView(
			IRenderer stringTable,
			IImageSource graphicsTable,
			IThemeColors themeTable,
			ILayoutMetrics commonSettingsTable)
		{
			this.lastSize = new Size(0, 0);

			this.stringTable = stringTable;
			this.graphicsTable = graphicsTable;
			this.themeTable = themeTable;
			this.commonSettingsTable = commonSettingsTable;
			// Created before InitializeComponent; the presenter constructor only stores the view,
			// so no control is touched yet.
			this.presenter = new BrowsingProtectionPresenter(this);
			InitializeComponent();

			// The Done item is added only when the device is not a smartphone. It closes the form
			// through the presenter, which still leads to OnClosing and the save check.
			if (!PlatformInfo.IsSmartphone())
			{
				this.doneMenuItem = new MenuItem();
				this.doneMenuItem.Text = Localizer.GetText("SP.Menu.Done");
				this.mainMenu.MenuItems.Add(this.doneMenuItem);
				this.doneMenuItem.Click += new EventHandler(this.OnDoneMenuItemClick);
				Localizer.LocalizeMenus("F.Settings.BrowsingProtection", this.mainMenu);
			}

			// Settings are loaded into the controls only when DefaultBrowser.IsIExploreDefault
			// reports true. Otherwise MyOperatorSelected stays false, and the combo box starts on
			// the all-operators entry.
			if (this.presenter.IsAntiVirusEnabled())
			{
				this.presenter.Load();
			}

            // Must follow Load, because SetColors selects the combo entry from
            // MyOperatorSelected.
            this.SetColors();

            Localizer.LocalizeControls("F.Settings.BrowsingProtection", this);

            this.ResizeAllControls();
			// Set only after this first layout, so resize events raised while the form is being
			// built are ignored.
			this.ready = true;
		}

		/// <summary>
		/// Shows a message that the operation could not be completed.
		/// </summary>
		public void ShowErrorMessage()
		{
			// Called by the presenter when applying the default browser fails. The text comes from
			// Localizer, but the title comes from the injected string table.
			string contents = Localizer.GetText("F.Settings.BrowsingProtection.CouldNotCompleteOperation");
			string title =
				this.stringTable.GetString("FormTitle");
			MessageBox.Show(
				contents,
				title,
				MessageBoxButtons.OK,
				MessageBoxIcon.Exclamation,
				MessageBoxDefaultButton.Button1);
		}

		/// <summary>
		/// Sets the initial focus when the form is loaded.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			// Skipped once disposal has begun. The link gets focus when it is visible, which
			// SetControlVisiblityAndContents arranges when the protected browser is not the
			// default; otherwise the check box gets focus.
			if (!this.ignoreLayout)
			{
				try
				{
					// Ensure the MinimizeBox is not shown since it overlaps with the OK menu.
					this.MinimizeBox = false;

					if (this.setIEDefaultLinkLabel.Visible)
					{
						this.setIEDefaultLinkLabel.Focus();
					}
					else
					{
						this.browsingProtectionCheckBox.Focus();
					}
				}
				finally
				{
					// Runs in finally, so the base Load processing happens even if setting focus
					// throws.
					base.OnLoad(e);
				}
			}
		}

		/// <summary>
		/// Perform the resizing of all the contents of the form when the form is
		/// maximized or restored.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			// Before ready is set, the base handler is not called either, so Resize listeners see
			// nothing during construction.
			if(this.ignoreLayout || !this.ready)
			{
				return;
			}
			if(this.Size == this.lastSize)
			{
				// platform sometimes sends onresize event even if size doesn't change
				// do performance optimization to ignore those no-need-to-do redundant things.
				base.OnResize(e);
				return;
			}

			try
			{
				// Recorded before the relayout, so an identical follow-up resize is skipped even
				// if a step below throws.
				this.lastSize = this.Size;
				this.ResizeAllControls();
				// The header bitmap and the background bitmap are sized from formHeader.Size and
				// panel.Size, so these steps must follow ResizeAllControls, which sets those
				// sizes.
				this.SetEmbeddedImages();
				this.ReplaceInFormHeader();
				this.SetLogo();
			}
			finally
			{
				base.OnResize(e);
			}
		}

		/// <summary>
		/// Make sure all controls are correctly sized before the view is rendered.
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			if (!this.ignoreLayout)
			{
				try
				{
					// ResizeAllControls asks the presenter about the default browser again, so
					// each activation brings the link and the check box state up to date.
					this.ResizeAllControls();
				}
				finally
				{
					base.OnActivated(e);
				}
			}
		}

		/// <summary>
		/// Handles the OnClosing event and saves the changed settings.
		/// </summary>
		protected override void OnClosing(CancelEventArgs e)
		{
			try
			{
				// SaveOnClose always returns false, so closing is never cancelled. It commits
				// changed settings unless CloseWithoutSaving ran first.
				e.Cancel = this.presenter.SaveOnClose();
			}
			finally
			{
				base.OnClosing(e);
			}
		}

		/// <summary>
		/// Handles the click event on DoneMenuItem and closes the form.
		/// </summary>
		private void OnDoneMenuItemClick(object sender, System.EventArgs e)
		{
			// The presenter only calls FormHasClosing, which closes the form. OnClosing then runs
			// SaveOnClose, and because formHasClosed is still false, changed settings are
			// committed.
			this.presenter.AcceptAndClose();
		}

		/// <summary>
		/// Sets the fonts and colors of all of the controls in the form.
		/// </summary>
		private void SetColors()
		{
			// Runs once, from the constructor. Besides fonts and colors, it fills and sizes the
			// combo box, selects its entry and creates the input panel, so calling it again would
			// add the two items a second time.
			this.formHeader.Font = commonSettingsTable.GetRegularFont;
			this.formHeader.ForeColor = themeTable.LightTextColor();

			this.backgroundPanel.BackColor = themeTable.PanelColor();
			this.backgroundPanel.Opacity = (byte)themeTable.Opacity();

			this.browserInfoLabel.Font = commonSettingsTable.GetRegularFont;
			this.browserInfoLabel.ForeColor = themeTable.ShadowColor();
			this.browserInfoLabel.Opacity = (byte)themeTable.Opacity();
			this.browserInfoLabel.BackColor = themeTable.PanelColor();

			this.setIEDefaultLinkLabel.Font = commonSettingsTable.GetRegularFont;
			this.setIEDefaultLinkLabel.Opacity = (byte) themeTable.Opacity();
			this.setIEDefaultLinkLabel.BackColor = themeTable.PanelColor();

			this.networkToUseLabel.Font = commonSettingsTable.GetRegularFont;
			this.networkToUseLabel.ForeColor = themeTable.ShadowColor();
			this.networkToUseLabel.Opacity = (byte)themeTable.Opacity();
			this.networkToUseLabel.BackColor = themeTable.PanelColor();


			this.browsingProtectionCheckBox.Text = "EnableBrowsingProtection";
			this.browsingProtectionCheckBox.Visible = true;
			// The check box copies the background panel's opacity and color so that it blends with
			// the panel behind it.
			this.browsingProtectionCheckBox.Opacity = this.backgroundPanel.Opacity;
			this.browsingProtectionCheckBox.BackColor = this.backgroundPanel.BackColor;
			this.browsingProtectionCheckBox.ForeColor = themeTable.ForeColor();
            this.browsingProtectionCheckBox.DisabledControlForeColor = themeTable.DisabledColor();
            this.browsingProtectionCheckBox.Font = commonSettingsTable.GetRegularFont;

			this.networkToUseComboBox.Font = commonSettingsTable.GetRegularFont;
			// My operator is added first and all operators second; the selection and
			// OnComboBoxTextChanged match entries by localized text, not by index.
			this.networkToUseComboBox.Items.Add(Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeMyOperator"));
			this.networkToUseComboBox.Items.Add(Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeAllOperators"));

			// Set the size of the comboBox to fit the longer of the possible
			// strings (English, etc.)
			if (TextMeasure.MeasureText(Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeMyOperator"), this.Font).Width >
				TextMeasure.MeasureText(Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeAllOperators"), this.Font).Width)

			{
				// Example: if the two strings measure 150 and 120 pixels and the minimum margin is
				// 10, the width becomes 160. The text is measured with the form's font.
				this.networkToUseComboBox.Width =
					TextMeasure.MeasureText(Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeMyOperator"), this.Font).Width
					+ commonSettingsTable.OuterBorder;
			}
			else
			{
				this.networkToUseComboBox.Width =
					TextMeasure.MeasureText(Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeAllOperators"), this.Font).Width
					+ commonSettingsTable.OuterBorder;
			}

			// Caps the width so that the box plus a window margin on each side fits the background
			// panel; with a 240-pixel panel and 8-pixel margins, the limit is 224.
			if(this.networkToUseComboBox.Width + (2 * commonSettingsTable.HeaderPadding) >
				this.backgroundPanel.Width
				)
			{
				// The text is too wide, resize the options drop down box so as not
				// to overlap the logo.
				this.networkToUseComboBox.Width =
					(this.backgroundPanel.Width - (2 * commonSettingsTable.HeaderPadding));
			}

			// Select the current network setting in the combo box.
			if (this.MyOperatorSelected)
			{
				// Matched by the same localized strings that were added above, so both places must
				// use the same keys.
				this.networkToUseComboBox.SelectedItem =
					Localizer.GetText(
                    "F.Settings.BrowsingProtection.NetworkTypeMyOperator");
			}
			else
			{
				this.networkToUseComboBox.SelectedItem =
					Localizer.GetText(
					"F.Settings.BrowsingProtection.NetworkTypeAllOperators");
			}

			// Redo the layout when the input panel is shown or hidden.
			if (PlatformInfo.IsSmartphone())
			{
				// The input panel exists only on smartphones, and ResizeAllControls checks it for
				// null before reading it.
				this.inputPanel = new InputPanel();
				inputPanel.EnabledChanged += new EventHandler(this.RedoLayout);
			}
		}

		/// <summary>
		/// Redoes the layout of all the contents in this Form.
		/// </summary>
		private void RedoLayout(object sender, EventArgs e)
		{
			// Ignores input panel changes during construction and after disposal has started.
			if (this.ignoreLayout || !this.ready)
			{
				return;
			}
			this.ResizeAllControls();
		}

		/// <summary>
		/// Handles the sizing and layout of the controls on the screen as they
		/// appear.
		/// </summary>
		private void ResizeAllControls()
		{
			// Called from the constructor, on resize, on activation, on input panel changes and
			// after a successful default-browser change. It also refreshes control state through
			// SetControlVisiblityAndContents, which queries the presenter each time.
			this.formHeader.Height = commonSettingsTable.BarHeight;

			// Ensure that the panel does not go behind the SIP-panel when it is enabled.
			if (PlatformInfo.IsSmartphone() && this.inputPanel != null &&
				this.inputPanel.Enabled)
			{
				// Example: a 268-pixel client area, a 44-pixel header and an 80-pixel input panel
				// leave 144 pixels for the panel.
				this.panel.Height = this.ClientRectangle.Height - this.formHeader.Height - this.inputPanel.Bounds.Height;

				if (this.panel.Height == 0)
				{
					// No SIP-button found from the screen.
					this.panel.Height = ClientRectangle.Height - this.formHeader.Height;
				}
			}
			else
			{
				this.panel.Height = ClientRectangle.Height - this.formHeader.Height;
			}

			// Runs before positioning, because it changes the label text and the link visibility,
			// which determine the heights used below.
			this.SetControlVisiblityAndContents();

			this.browserInfoLabel.Location = new System.Drawing.Point(commonSettingsTable.HeaderPadding, this.backgroundPanel.Top + commonSettingsTable.HeaderPadding);

			// The label's height follows its wrapped text within the panel width minus both
			// margins, and the controls below are placed from its Bottom.
			this.browserInfoLabel.ResizeToTextSize(this.panel.Width - (2 * commonSettingsTable.HeaderPadding));

			// The link sits between the info label and the check box only when the protected
			// browser is not the default; otherwise the check box moves up under the label.
			if (!this.presenter.IsAntiVirusEnabled())
			{
				this.setIEDefaultLinkLabel.Location = new System.Drawing.Point(commonSettingsTable.HeaderPadding, this.browserInfoLabel.Bottom + commonSettingsTable.HeaderPadding);
                this.setIEDefaultLinkLabel.ResizeToTextSize(this.panel.Width - (2 * commonSettingsTable.HeaderPadding));

				this.browsingProtectionCheckBox.Location = new System.Drawing.Point(commonSettingsTable.HeaderPadding, this.setIEDefaultLinkLabel.Bottom + commonSettingsTable.HeaderPadding);
			}
			else
			{
                this.browsingProtectionCheckBox.Location = new System.Drawing.Point(commonSettingsTable.HeaderPadding, this.browserInfoLabel.Bottom + commonSettingsTable.HeaderPadding); 
			}

            this.browsingProtectionCheckBox.ResizeToCheckBoxSize(this.Width - (2 * commonSettingsTable.HeaderPadding));

            this.networkToUseLabel.Location = new System.Drawing.Point(commonSettingsTable.HeaderPadding, this.browsingProtectionCheckBox.Bottom + commonSettingsTable.HeaderPadding);
			this.networkToUseLabel.ResizeToTextSize(this.panel.Width - (2 * commonSettingsTable.HeaderPadding));

			// Example: a 94-pixel label, a 100-pixel combo box, an 8-pixel window margin and a
			// 4-pixel base margin need 214 pixels. With a 240-pixel panel and background panel,
			// the box stays on the label's row, right-aligned at x = 240 - 100 - 8 = 132. Wider
			// content moves it below the label at the left margin.
			if ((this.networkToUseLabel.Width + this.networkToUseComboBox.Width + (2 * commonSettingsTable.HeaderPadding) + commonSettingsTable.HeaderPadding) > this.panel.Width)
			{
				this.networkToUseComboBox.Location = new System.Drawing.Point(commonSettingsTable.HeaderPadding, this.networkToUseLabel.Bottom + commonSettingsTable.EdgeGap);
			}
			else
			{
				this.networkToUseComboBox.Location = new System.Drawing.Point(
					this.backgroundPanel.Width - this.networkToUseComboBox.Width - commonSettingsTable.HeaderPadding,
					this.networkToUseLabel.Top);
			}

			// When the combo box ends below the visible panel, the background panel is stretched
			// to cover it plus a margin, so the auto-scrolling panel can scroll to it; otherwise
			// the background panel just fills the visible height.
			bool hasScrollBar = (this.networkToUseComboBox.Bottom > this.panel.Height);
			this.backgroundPanel.Height = hasScrollBar ? this.networkToUseComboBox.Bottom - this.backgroundPanel.Top + commonSettingsTable.HeaderPadding :
				this.panel.Height;

			// Only the panel's direct children are checked; if more than one reports focus, the
			// last one found is used.
			Control controlWithFocus = null;
			foreach(Control control in this.panel.Controls)
			{
				if(control.Focused){
					controlWithFocus = control;
				}
			}
			if(controlWithFocus != null)
			{
				// Workaround for a problem on WM5SP that causes some controls not to be
				// drawn.
				this.Focus();
				controlWithFocus.Focus();
			}

		}

		/// <summary>
		/// Updates the background image for FormHeader.
		/// </summary>
		private void SetEmbeddedImages()
		{
			// The bitmap is requested at the header's current size, so ResizeAllControls must set
			// the header height first.
			this.formHeader.BackgroundImage =
				this.graphicsTable.GetBitmap(ImageKind.Header,
																 this.formHeader.Size);
		}

		/// <summary>
		/// Replaces FormHeader's title strings with corresponding strings
		/// from string table.
		/// </summary>
		private void ReplaceInFormHeader()
		{
			string stringContent =
				Localizer.GetText("F.Main.BrowsingProtection.Title");

			// Centering is computed from the header's current text and font, before the new title
			// replaces that text; a null result leaves the header with no text.
			Point? tuple =
				commonSettingsTable.CalculateTextPosition(
				this.formHeader.Text,
				this.formHeader.Font);

			if(tuple.HasValue)
			{
				this.formHeader.Text = stringContent;
				this.formHeader.TextPosition = tuple.Value;
			}
			else
			{
				this.formHeader.Text = null;
			}
		}

		/// <summary>
		/// Sets the background image of the content controls.
		/// </summary>
		private void SetLogo()
		{
			// One background bitmap, sized to the panel, is shared by all content controls so that
			// their transparent areas show the same image.
			this.backgroundPanel.ParentBackgroundImage =
				this.stringTable.GetBitmap(ImageKind.Background, this.panel.Size);

			this.networkToUseLabel.ParentBackgroundImage =
				this.backgroundPanel.ParentBackgroundImage;

			this.browsingProtectionCheckBox.ParentBackgroundImage =
				this.backgroundPanel.ParentBackgroundImage;

			this.setIEDefaultLinkLabel.ParentBackgroundImage =
				this.backgroundPanel.ParentBackgroundImage;

			this.browserInfoLabel.ParentBackgroundImage =
				this.backgroundPanel.ParentBackgroundImage;
		}

		/// <summary>
		/// Calls presenter to update values when something has changed.
		/// </summary>
		private void OnBrowsingProtectionCheckBoxClicked(object sender,
												  EventArgs e)
		{
			// The presenter enables the network selector only while the box is checked and
			// AppSettings.Compressed is true.
			this.presenter.UpdateCheckBoxState();
		}

		/// <summary>
		/// Calls presenter to update values when something has likely been changed.
		/// </summary>
		private void OnBrowsingProtectionCheckBoxKeyUp(object sender,
												KeyEventArgs e)
		{
			// Only the Return key causes an update; other keys leave the network selector as it
			// was.
			if (e.KeyCode == Keys.Return)
			{
				this.presenter.UpdateCheckBoxState();
			}
		}

		/// <summary>
		/// Gets called when the user changes the comboBox value.
		/// </summary>
		private void OnComboBoxTextChanged(object sender,
			System.EventArgs e)
		{
			// A null selection leaves MyOperatorSelected unchanged. Any item whose text is not the
			// my-operator string counts as all operators.
			if (this.networkToUseComboBox.SelectedItem != null)
			{
				if (this.networkToUseComboBox.SelectedItem.ToString().CompareTo(
					Localizer.GetText("F.Settings.BrowsingProtection.NetworkTypeMyOperator")) == 0)
				{
					this.MyOperatorSelected = true;
					return;
				}
				this.MyOperatorSelected = false;
			}
		}

		/// <summary>
		/// Gets called when the user clicks the link that sets the default browser.
		/// </summary>
		private void OnSetIEDefaultLinkLabelClicked(object sender, System.EventArgs e)
		{
			// ValidateAntiVirusState applies the browser associations and shows the error message
			// itself if that fails. The relayout runs only on success; it queries the default
			// browser again, so the link hides and the check box becomes usable.
			if (this.presenter.ValidateAntiVirusState())
			{
				this.ResizeAllControls();
			}
		}

		/// <summary>
		/// Gets called when the user presses a key on the link that sets the default browser.
		/// </summary>
		private void OnSetIEDefaultLinkLabelKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Only Return on the link attempts the change.
			if (e.KeyCode == Keys.Return && this.presenter.ValidateAntiVirusState())
			{
				this.ResizeAllControls();
			}
		}

		/// <summary>
		/// Sets the accurate labelstrings and visibilities for the accurate state
		/// the browserProtection is currently in.
		/// </summary>
		private void SetControlVisiblityAndContents()
		{
			// When the protected browser is not the default, the check box is forced off and
			// disabled. SaveOnClose ignores the check box in that state, so this forced value is
			// never saved.
			if (!this.presenter.IsAntiVirusEnabled())
			{
				this.browserInfoLabel.Text = Localizer.GetText("F.Settings.BrowsingProtection.BrowsingProtectionWarning");
				this.setIEDefaultLinkLabel.Visible = true;
				this.browsingProtectionCheckBox.Enabled = false;
				this.browsingProtectionCheckBox.Checked = false;
			}
			else
			{
				this.setIEDefaultLinkLabel.Visible = false;
				this.browserInfoLabel.Text = Localizer.GetText("F.Settings.BrowsingProtection.IEDefaultBrowser");
				this.BrowsingProtectionChecked = this.presenter.IsBrowsingProtectionEnabled();
				this.browsingProtectionCheckBox.Enabled = true;
			}

			// Update the network selector to match the check box state.
			this.presenter.UpdateCheckBoxState();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!this.m_bDisposed)
			{
				// Raised before any teardown, so layout handlers triggered during disposal return
				// early.
				ignoreLayout = true;
				try
				{
					if (disposing && components != null)
					{
						components.Dispose();
						components = null;
					}
					this.m_bDisposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();

			this.panel = new System.Windows.Forms.Panel();
			this.browsingProtectionCheckBox = new JalviBex.Controls.CheckBox();
			this.browserInfoLabel = new JalviBex.Controls.TransparentLabel();
			this.networkToUseLabel = new JalviBex.Controls.TransparentLabel();
      this.setIEDefaultLinkLabel = new JalviBex.Controls.TransparentLinkLabel();
			this.networkToUseComboBox = new JalviBex.Controls.ComboBox();
			this.backgroundPanel = new JalviBex.Controls.BackgroundPanel();
			this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();

			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel
			// 

			this.panel.AutoScroll = true;
			this.panel.BackColor = System.Drawing.SystemColors.InactiveBorder;
			this.panel.Controls.Add(this.browsingProtectionCheckBox);
			this.panel.Controls.Add(this.browserInfoLabel);
			this.panel.Controls.Add(this.networkToUseLabel);
			this.panel.Controls.Add(this.setIEDefaultLinkLabel);
			this.panel.Controls.Add(this.networkToUseComboBox);
			this.panel.Controls.Add(this.backgroundPanel);
			this.panel.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel.Location = new System.Drawing.Point(0, 44);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(240, 194);
			// 
			// browsingProtectionCheckBox
			// 
			this.browsingProtectionCheckBox.BackColor = System.Drawing.Color.White;
			this.browsingProtectionCheckBox.Checked = false;
            this.browsingProtectionCheckBox.DisabledControlForeColor = System.Drawing.Color.Empty;
			this.browsingProtectionCheckBox.HighlightColor = System.Drawing.SystemColors.Highlight;
			this.browsingProtectionCheckBox.Location = new System.Drawing.Point(21, 113);
			this.browsingProtectionCheckBox.Name = "browsingProtectionCheckBox";
			this.browsingProtectionCheckBox.Opacity = ((System.Byte)(255));
			this.browsingProtectionCheckBox.ParentBackgroundImage = null;
            this.browsingProtectionCheckBox.Size = new System.Drawing.Size(133, 22);
			this.browsingProtectionCheckBox.TabIndex = 1;
			this.browsingProtectionCheckBox.WordWrap = true;
			this.browsingProtectionCheckBox.Click += new System.EventHandler(this.OnBrowsingProtectionCheckBoxClicked);
			this.browsingProtectionCheckBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnBrowsingProtectionCheckBoxKeyUp);
			// 
			// browserInfoLabel
			// 
            this.browserInfoLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
            this.browserInfoLabel.Location = new System.Drawing.Point(21, 50);
			this.browserInfoLabel.Name = "browserInfoLabel";
			this.browserInfoLabel.ParentBackgroundImage = null;
            this.browserInfoLabel.Size = new System.Drawing.Size(133, 22);
			this.browserInfoLabel.TabIndex = 4;
			this.browserInfoLabel.TabStop = false;
			this.browserInfoLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.browserInfoLabel.WordWrap = true;
			// 
			// networkToUseLabel
			// 
            this.networkToUseLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
            this.networkToUseLabel.Location = new System.Drawing.Point(21, 141);
			this.networkToUseLabel.Name = "networkToUseLabel";
			this.networkToUseLabel.ParentBackgroundImage = null;
			this.networkToUseLabel.Size = new System.Drawing.Size(94, 18);
			this.networkToUseLabel.TabIndex = 3;
			this.networkToUseLabel.TabStop = false;
			this.networkToUseLabel.Text = "NetworkToUse";
			this.networkToUseLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.networkToUseLabel.WordWrap = false;
			// 
			// setIEDefaultLinkLabel
			// 
            this.setIEDefaultLinkLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
            this.setIEDefaultLinkLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Underline);
			this.setIEDefaultLinkLabel.Location = new System.Drawing.Point(21, 84);
			this.setIEDefaultLinkLabel.Name = "setIEDefaultLinkLabel";
			this.setIEDefaultLinkLabel.ParentBackgroundImage = null;
			this.setIEDefaultLinkLabel.Size = new System.Drawing.Size(133, 23);
			this.setIEDefaultLinkLabel.TabIndex = 2;
			this.setIEDefaultLinkLabel.Text = "SetIEDefaultLink";
			this.setIEDefaultLinkLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.setIEDefaultLinkLabel.WordWrap = true;
			this.setIEDefaultLinkLabel.Click += new System.EventHandler(this.OnSetIEDefaultLinkLabelClicked);
			this.setIEDefaultLinkLabel.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnSetIEDefaultLinkLabelKeyUp);
			// 
			// networkToUseComboBox
			// 
			this.networkToUseComboBox.Location = new System.Drawing.Point(121, 141);
			this.networkToUseComboBox.Name = "networkToUseComboBox";
			this.networkToUseComboBox.Size = new System.Drawing.Size(100, 18);
			this.networkToUseComboBox.TabIndex = 2;
			this.networkToUseComboBox.Text = "comboBox1";
			this.networkToUseComboBox.TextChanged += new System.EventHandler(this.OnComboBoxTextChanged);
			// 
			// backgroundPanel
			// 
			this.backgroundPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.backgroundPanel.EdgeWidth = 1;
			this.backgroundPanel.Location = new System.Drawing.Point(0, 0);
			this.backgroundPanel.Name = "backgroundPanel";
			this.backgroundPanel.ParentBackgroundImage = null;
			this.backgroundPanel.Size = new System.Drawing.Size(240, 35);
			// 
			// formHeader
			// 
			this.formHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(224)), ((System.Byte)(255)));
			this.formHeader.BackgroundImage = null;
			this.formHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.formHeader.ForeColor = System.Drawing.SystemColors.Window;
			this.formHeader.Location = new System.Drawing.Point(0, 0);
			this.formHeader.Logo = null;
			this.formHeader.LogoPosition = new System.Drawing.Point(0, 0);
			this.formHeader.Name = "formHeader";
			this.formHeader.ProductName = null;
			this.formHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
			this.formHeader.Size = new System.Drawing.Size(240, 44);
			this.formHeader.TabIndex = 2;
			this.formHeader.TabStop = false;
			this.formHeader.Text = "Title";
			this.formHeader.TextPosition = new System.Drawing.Point(64, 30);

			//
			// BrowsingProtectionSettingsView
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 268);
			this.Controls.Add(this.panel);

			this.Controls.Add(this.formHeader);
			this.KeyPreview = true;
			this.Menu = this.mainMenu;
			this.Name = "BrowsingProtectionSettingsView";
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Gets called when the form has been requested to be closed.
		/// </summary>
		void IStateMonitor.FormHasClosing()
		{
			// The presenter closes the form through this method; Close raises OnClosing, where the
			// save check runs.
			this.Close();
		}

	}
}
