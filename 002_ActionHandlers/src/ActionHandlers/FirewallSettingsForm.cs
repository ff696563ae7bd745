/*
 * Shows and edits the device firewall's protection level and a packet-log option, as the view half
 * of a pair with FirewallSettingsPresenter: the form owns the controls and message boxes, and the
 * presenter reads and writes AppSettings and the dispatcher through the IRulesProvider members
 * this form implements. The constructor builds and styles the controls, fills the level list, then
 * lets the presenter's Load decide whether the combo is enabled and which level is selected.
 * Layout runs only in OnResize, and only after the constructor has finished. Closing, from the
 * Done menu or any other way, goes through OnClosing, which stores the packet-log choice when it
 * is shown and asks the presenter whether to save the level or cancel the close.
 */
using System.Drawing;
using System.Windows.Forms;
using App.Platform;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Localizer = Common.LocalizedText;
using TextMeasure = Common.GdiCanvas;
using RegistryHelper = Common.RegistryHelper;

namespace ActionHandlers
{
    /**
     * The view that is used by the user to change the firewall settings on the device
     */
    public class FirewallSettingsForm : Form, IScanSource, IRulesProvider
    {
        /*<summary>The presenter that controls the displayed information on the view</summary>*/
        IPathResolver internalFirewallSettingsPresenter;

        /// <summary>
        /// Rendering dependencies handed in by the constructor: the theme supplies the content
        /// background bitmap, the image source the header bitmap, and the colors and metrics drive
        /// UpdateStyles and UpdateSizes.
        /// </summary>
        private IRenderer internalTheme;
        private IImageSource internalIconFactory;
        private IThemeColors internalColors;
        private ILayoutMetrics internalStyle;

        /// <summary>
        /// Set at the end of the first Dispose call, so a second call does nothing at all, not even
        /// base.Dispose.
        /// </summary>
        bool internalDisposed = false;

        /// <summary>
        /// Form size the last layout pass ran for; OnResize compares against it and skips relayout
        /// when the size has not changed, and starting at 0x0 makes any non-empty first size
        /// trigger layout.
        /// </summary>
        Size internalAppliedSize = new Size(0, 0);
        /// <summary>
        /// Raised at the start of Dispose; OnLoad and OnResize check it and stop touching controls.
        /// </summary>
        bool internalIsDisposing = false;
        /// <summary>
        /// Stays false until the constructor's last step, so resize events raised while controls
        /// are built and styled are ignored entirely.
        /// </summary>
        bool internalIsActivated = false;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        // A main menu for PocketPC and Smartphone
        private System.Windows.Forms.MainMenu internalMainMenu;
        // A "Done" menu button for Smartphone
        private System.Windows.Forms.MenuItem internalDoneButton;

        private FormHeader internalFormHeader;
        private BackgroundPanel transparentPanel;
        private TransparentLabel securityLevelDesciptionLabel;
        private Panel panel;
        /// <summary>
        /// Holds ProtectionLevel objects added in UpdateStyles; SelectedLevel reads and writes its
        /// SelectedItem.
        /// </summary>
        private JalviBex.Controls.ComboBox firewallSettingsLevelComboBox;
        private TransparentLinkLabel editRulesetLinkLabel;
        /// <summary>
        /// InitializeComponent puts this in no container; UpdateStyles adds it to transparentPanel
        /// only when the build check keeps it visible.
        /// </summary>
        private JalviBex.Controls.CheckBox enablePacketLogCheckBox;

        public ProtectionFeature Kind
        {
            // Reports ProtectionFeature.g as this view's kind.
            get { return ProtectionFeature.g; }
        }

        /// <summary>
        /// Get the option the user has chosen.
        /// </summary>
        public ProtectionLevel SelectedLevel
        {
            get
            {
                // The as cast yields null when nothing is selected, so readers such as the
                // presenter's ConfirmDiscard may receive null.
                ProtectionLevel item = this.firewallSettingsLevelComboBox.SelectedItem as ProtectionLevel;
                return item;
            }
            set
            {
                this.firewallSettingsLevelComboBox.SelectedItem = value;
            }
        }

        public bool ComboEnabled
        {
            get
            {
                return this.firewallSettingsLevelComboBox.Enabled;
            }
            set
            {
                this.firewallSettingsLevelComboBox.Enabled = value;
                // Reads the selection as it stands when this runs: the link is hidden only when
                // the combo is disabled and the selected level is not Custom, and an enabled combo
                // or a Custom selection shows it. The presenter's Load sets this property before
                // it sets SelectedLevel, so that decision sees the selection from before Load.
                if (!ComboEnabled && SelectedLevel != ProtectionLevel.Custom())
                {
                    //hide the Edit RuleSet link
                    this.editRulesetLinkLabel.Visible = false;
                }
                else
                {
                    //show the Edit RuleSet link
                    this.editRulesetLinkLabel.Visible = true;
                }
            }
        }

        /*<summary>
        Constructor - creates the firewall settings dialog that shows
        the current firewall state and availible menu items.
        </summary>*/

        public FirewallSettingsForm(IRenderer theme, IImageSource iconFactory, IThemeColors colors, ILayoutMetrics style)
        {
            this.internalIconFactory = iconFactory;
            this.internalTheme = theme;
            this.internalColors = colors;
            this.internalStyle = style;

            // The presenter's constructor only stores this view, so creating it before
            // InitializeComponent touches no controls.
            this.internalFirewallSettingsPresenter = new FirewallSettingsPresenter(this);

            //
            // Required for Windows Form Designer support
            //
            InitializeComponent();

            // On PocketPC no Done item is added; elsewhere Done closes through the presenter,
            // which calls IRulesProvider.Close on this form and so reaches OnClosing.
            if (!PlatformInfo.IsPocketPC())	// Check wheter we are running on Smartphone
            {
                this.internalDoneButton = new MenuItem();
                this.internalDoneButton.Text = Localizer.GetText("SP.Menu.Done");
                this.internalMainMenu.MenuItems.Add(this.internalDoneButton);
                this.internalDoneButton.Click += new System.EventHandler(this.CloseButton_Click);

                // Menus are localized only in this branch, after the Done item exists, with the
                // same form key the controls use below.
                Localizer.LocalizeMenus("F.Settings.Firewall", this.internalMainMenu);
            }

            Localizer.LocalizeControls("F.Settings.Firewall", this);

            // Must run before Load: it fills the combo with every ProtectionLevel, and Load's
            // SelectedLevel assignment selects from that list.
            this.UpdateStyles();

            this.internalFirewallSettingsPresenter.Load();
            // Mirrors the item Load selected into the combo's SelectedValue as well.
            this.firewallSettingsLevelComboBox.SelectedValue = this.SelectedLevel;

            // From here on OnResize performs layout.
            this.internalIsActivated = true;
        }

        public void ShowDenyAllWarning()
        {
            // Called by the presenter when DenyAll is chosen; it only informs, and the save still
            // goes ahead.
            MessageBox.Show(Localizer.GetText("M.ConfirmRulesetDenyAll"), Localizer.GetText("SP.MessageBox.Alert"), MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        public DialogResult AskAllowAll()
        {
            // The presenter cancels the form's close when this returns No; Yes, the default
            // button, lets the AllowAll level be saved.
            return MessageBox.Show(Localizer.GetText("M.ConfirmRulesetAllowAll"), Localizer.GetText("SP.MessageBox.Confirm"), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
        }

        protected override void OnLoad(System.EventArgs e)
        {
            // While the form is being disposed, everything is skipped, including base.OnLoad and
            // so the Load event.
            if (!this.internalIsDisposing)
            {
                try
                {
                    this.MinimizeBox = false;
                    this.firewallSettingsLevelComboBox.Focus();
                }
                finally
                {
                    // In finally so the Load event is still raised if setting focus throws.
                    base.OnLoad(e);
                }
            }
        }

        protected override void OnResize(System.EventArgs e)
        {
            // Before construction ends, or during disposal, the base handler is not called either,
            // so Resize listeners get nothing.
            if (this.internalIsDisposing || !this.internalIsActivated)
            {
                return;
            }
            // Same size as last applied: pass the event on without redoing layout.
            if (Size == this.internalAppliedSize)
            {
                base.OnResize(e);
                return;
            }
            try
            {
                this.internalAppliedSize = this.Size;
                // UpdateSizes must come first: UpdateLogos sizes the header bitmap from the header
                // height set here, and UpdateBackgrounds sizes the background from the panel
                // height set here.
                this.UpdateSizes();
                this.UpdateLogos();
                this.UpdateHeaderTexts();
                this.UpdateBackgrounds();
            }
            finally
            {
                base.OnResize(e);
            }
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                // The value is stored only when the checkbox is shown, i.e. when UpdateStyles did
                // not hide it for this build; it goes to the registry as 1 or 0 and then to the
                // dispatcher.
                if (this.enablePacketLogCheckBox.Visible)
                {
                    RegistryHelper.SetDwordValue(RegistryHelper.DefaultRootKey, RegistrySettings.RootKey(), "EnablePacketFilterLog", (uint)(this.enablePacketLogCheckBox.Checked ? 1 : 0));
                    App.Device.Dispatcher.GetInstance().SetPacketLog(this.enablePacketLogCheckBox.Checked);
                }

                // Runs after the packet-log value is stored, so that value is kept even if the
                // close is cancelled; true, returned when the user answers No to AllowAll, keeps
                // the form open.
                e.Cancel = internalFirewallSettingsPresenter.ConfirmDiscard();
            }
            finally
            {
                base.OnClosing(e);
            }
        }

        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            // Goes through the presenter, which calls back into IRulesProvider.Close on this form.
            internalFirewallSettingsPresenter.Close();
        }

        private void UpdateStyles()
        {
            //Header
            this.internalFormHeader.Font = this.internalStyle.GetRegularFont;
            this.internalFormHeader.ForeColor = this.internalColors.LightTextColor();

            //Panel
            this.transparentPanel.BackColor = this.internalColors.PanelColor();
            this.transparentPanel.Opacity = (byte)this.internalColors.Opacity();

            //Security Level Line
            this.securityLevelDesciptionLabel.Font = this.internalStyle.GetRegularFont;
            this.securityLevelDesciptionLabel.ForeColor = this.internalColors.ShadowColor();
            this.securityLevelDesciptionLabel.Opacity = (byte)this.internalColors.Opacity();
            this.securityLevelDesciptionLabel.BackColor = this.internalColors.PanelColor();

            //Edit Ruleset
            this.editRulesetLinkLabel.Font = this.internalStyle.GetRegularFont;
            this.editRulesetLinkLabel.Opacity = (byte)this.internalColors.Opacity();
            this.editRulesetLinkLabel.BackColor = this.internalColors.PanelColor();
            // Width is measured with a leading space added to the text; UpdateSizes measures it
            // the same way when it re-measures.
            this.editRulesetLinkLabel.Width = TextMeasure.MeasureText(" " + this.editRulesetLinkLabel.Text, this.editRulesetLinkLabel.Font).Width;

            //Enable Packet Logging
            BuildInfo buildInfo = new BuildInfo();
            // A BuildTime result of DialogChoice.B hides the checkbox; it is then never added to
            // the panel, and OnClosing skips storing it.
            if (buildInfo.BuildTime() == DialogChoice.B)
            {
                //hide the Packet Logging check box
                this.enablePacketLogCheckBox.Visible = false;
            }
            else
            {
                this.enablePacketLogCheckBox.Opacity = this.transparentPanel.Opacity;
                this.enablePacketLogCheckBox.BackColor = this.transparentPanel.BackColor;
                this.enablePacketLogCheckBox.ForeColor = this.internalColors.ForeColor();
                this.enablePacketLogCheckBox.DisabledControlForeColor = this.internalColors.DisabledColor();
                this.enablePacketLogCheckBox.Font = this.internalStyle.GetRegularFont;

                uint value = 0;
                // The checkbox is changed only when the registry read succeeds, and only a stored
                // 1 checks it; 0 or any other value unchecks it.
                if (RegistryHelper.GetDwordValue(RegistryHelper.DefaultRootKey, RegistrySettings.RootKey(), "EnablePacketFilterLog", ref value))
                {
                    this.enablePacketLogCheckBox.Checked = value == 1;
                }

                this.transparentPanel.Controls.Add(this.enablePacketLogCheckBox);
            }

            //ComboBox
            this.firewallSettingsLevelComboBox.Font = this.internalStyle.GetRegularFont;
            foreach (ProtectionLevel option in ProtectionLevel.Values())
            {
                this.firewallSettingsLevelComboBox.Items.Add(option);

                int width = TextMeasure.MeasureText(option.ToString(), this.firewallSettingsLevelComboBox.Font).Width;
                // Every ProtectionLevel is listed, and the combo only ever grows: with width 111,
                // HeaderPadding 8 and SideMargin 12, a 105-pixel text gives 105 + 8 = 113 > 111,
                // so the width becomes 105 + 12 = 117.
                if (width + this.internalStyle.HeaderPadding > this.firewallSettingsLevelComboBox.Width)
                {
                    //adjust the width of comboBox to display whole text
                    this.firewallSettingsLevelComboBox.Width = width + this.internalStyle.SideMargin;
                }
            }
        }

        private void UpdateSizes()
        {
            // Update the size and position of the header, status label
            // and the status panel
            this.internalFormHeader.Height = this.internalStyle.BarHeight;
            // Panel and transparentPanel take the client height left under the header.
            this.panel.Height = this.ClientRectangle.Height - this.internalFormHeader.Height;
            this.transparentPanel.Height = this.panel.Height;

            // The label is fitted to its text within the form width less padding on both sides,
            // and pinned at the padding corner.
            this.securityLevelDesciptionLabel.ResizeToTextSize(this.Width - 2 * this.internalStyle.HeaderPadding);
            this.securityLevelDesciptionLabel.Location = new Point(this.internalStyle.HeaderPadding, this.internalStyle.HeaderPadding);

            {
                //actually this gives the width of securityLevelDesciptionLabel 
                //based on padding which we have given
                Size controlSize = this.securityLevelDesciptionLabel.Size;

                //we can check securityLevelDesciptionLabel text and combobox width are within half of available width
                if (controlSize.Width + this.internalStyle.HeaderPadding < this.panel.Width / 2
                    && this.firewallSettingsLevelComboBox.Width + this.internalStyle.HeaderPadding < this.panel.Width / 2)
                {
                    //we can set firewallSettingsLevelComboBox on the right side of securityLevelDesciptionLabel text
                    this.firewallSettingsLevelComboBox.Location = new Point(this.panel.Size.Width / 2, this.internalStyle.HeaderPadding);
                    // Side by side only when label and combo, each plus padding, fit in half the
                    // panel: with panel width 240, padding 8, label 104 and combo 111, 112 and 119
                    // are both under 120, so the combo starts at x 120 and is set to width 112.
                    // Otherwise it drops below the label at x = padding and keeps its width.
                    this.firewallSettingsLevelComboBox.Width = (this.panel.Width / 2) - this.internalStyle.HeaderPadding;
                }
                else
                {
                    //we need to set firewallSettingsLevelComboBox below of securityLevelDesciptionLabel text
                    this.firewallSettingsLevelComboBox.Location = new Point(this.internalStyle.HeaderPadding, this.securityLevelDesciptionLabel.Bottom + this.internalStyle.MicroGap);
                }

                // The checkbox follows the combo's x, whichever branch placed it, TextInset below
                // the combo.
                this.enablePacketLogCheckBox.Location = new Point(this.firewallSettingsLevelComboBox.Location.X, this.firewallSettingsLevelComboBox.Bottom + this.internalStyle.TextInset);
                this.enablePacketLogCheckBox.ResizeToCheckBoxSize(this.Width - 2 * this.internalStyle.HeaderPadding);

                //The following is to get exact width, if text give
                //larger width otherwise give ruleset width
                if (this.editRulesetLinkLabel.Width > this.panel.Width - 2 * this.internalStyle.HeaderPadding)
                {
                    // A link wider than the panel less padding on both sides is clamped to that
                    // width; otherwise it is re-measured from its text.
                    this.editRulesetLinkLabel.Width = this.panel.Width - 2 * this.internalStyle.HeaderPadding;
                }
                else
                {
                    this.editRulesetLinkLabel.Width = TextMeasure.MeasureText(" " + this.editRulesetLinkLabel.Text, this.editRulesetLinkLabel.Font).Width;
                }

                // Anchors the link bottom-right: with form width 240, link width 136 and padding
                // 8, x is 240 - 136 - 8 = 96, and y leaves the padding below it inside
                // transparentPanel.
                this.editRulesetLinkLabel.Location = new Point(this.Width - this.editRulesetLinkLabel.Width - this.internalStyle.HeaderPadding, this.transparentPanel.Height - this.editRulesetLinkLabel.Height - this.internalStyle.HeaderPadding);
            }
        }

        /// <summary>
        /// Asks the image source for a bitmap at the header's current size, so it depends on the
        /// height UpdateSizes set.
        /// </summary>
        private void UpdateLogos()
        {
            // Update the logo on the header.
            this.internalFormHeader.BackgroundImage = this.internalIconFactory.GetBitmap(ImageKind.Header, this.internalFormHeader.Size);
        }

        private void UpdateHeaderTexts()
        {
            // Update the header texts and check whether they will even fit the header.
            System.Nullable<Point> textPosition = this.internalStyle.CalculateTextPosition(this.internalFormHeader.Text, this.internalFormHeader.Font);

            // Only a non-null position is applied; otherwise the text is set to null, and this
            // method never sets it back.
            if (textPosition != null)
            {
                this.internalFormHeader.TextPosition = textPosition.Value;
            }
            else
            {
                this.internalFormHeader.Text = null;
            }
        }

        private void UpdateBackgrounds()
        {
            // Update the backgrounds on the content area.
            this.transparentPanel.ParentBackgroundImage = this.internalTheme.GetBitmap(ImageKind.Background, this.transparentPanel.Size);
            // Label, link and checkbox get the panel's bitmap as their parent background image.
            this.securityLevelDesciptionLabel.ParentBackgroundImage = this.transparentPanel.ParentBackgroundImage;
            this.editRulesetLinkLabel.ParentBackgroundImage = this.transparentPanel.ParentBackgroundImage;
            this.enablePacketLogCheckBox.ParentBackgroundImage = this.transparentPanel.ParentBackgroundImage;
        }

        private void EditRulesetLinkLabel_Click(object sender, System.EventArgs e)
        {
            // Opens the Custom level's rule set: its Name is passed as the path, and the presenter
            // opens it in a session under ProtectionFeature.j.
            this.internalFirewallSettingsPresenter.ShowLink(ProtectionLevel.Custom().Name());
        }

        private void FirewallSettingsView_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            // Attached to the link's KeyDown; Return opens the same rule set as a click.
            if (e.KeyCode == System.Windows.Forms.Keys.Return)
            {
                //Edit RuleSet
                this.internalFirewallSettingsPresenter.ShowLink(ProtectionLevel.Custom().Name());
            }

            // Checked separately from Return; on non-PocketPC, Down moves focus to the combo.
            if (!PlatformInfo.IsPocketPC() && e.KeyCode == System.Windows.Forms.Keys.Down)
            {
                //It is required to set the focus to the comboBox 
                //this will take care of displaying combobox text to white colour
                this.firewallSettingsLevelComboBox.Focus();
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.internalDisposed)
            {
                // Set before any cleanup so OnLoad and OnResize stop working with controls that
                // are going away.
                this.internalIsDisposing = true;

                try
                {
                    if (disposing && components != null)
                    {
                        components.Dispose();
                        components = null;
                    }

                    this.internalDisposed = true;
                }
                finally
                {
                    // In finally so base disposal runs even if disposing the components throws;
                    // the guard above still limits it to one call.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Builds the controls at fixed design-time sizes that UpdateSizes replaces later; the
        /// packet-log checkbox is created here but left without a parent.
        /// </summary>
        private void InitializeComponent()
        {
            this.internalMainMenu = new System.Windows.Forms.MainMenu();
            this.panel = new System.Windows.Forms.Panel();
            this.transparentPanel = new BackgroundPanel();
            this.editRulesetLinkLabel = new TransparentLinkLabel();
            this.firewallSettingsLevelComboBox = new JalviBex.Controls.ComboBox();
            this.securityLevelDesciptionLabel = new TransparentLabel();
            this.internalFormHeader = new FormHeader();
            this.enablePacketLogCheckBox = new JalviBex.Controls.CheckBox();
            this.panel.SuspendLayout();
            this.transparentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel
            // 
            this.panel.Controls.Add(this.transparentPanel);
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 50);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(240, 216);

            // 
            // transparentPanel
            // 
            this.transparentPanel.BackColor = Color.White;
            this.transparentPanel.Controls.Add(this.editRulesetLinkLabel);
            this.transparentPanel.Controls.Add(this.firewallSettingsLevelComboBox);
            this.transparentPanel.Controls.Add(this.securityLevelDesciptionLabel);
            this.transparentPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.transparentPanel.EdgeWidth = 1;
            this.transparentPanel.Location = new System.Drawing.Point(0, 0);
            this.transparentPanel.Name = "transparentPanel";
            this.transparentPanel.ParentBackgroundImage = null;
            this.transparentPanel.Size = new System.Drawing.Size(240, 213);
            // 
            // editRulesetLinkLabel
            // 
            this.editRulesetLinkLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
            this.editRulesetLinkLabel.Font = new System.Drawing.Font("Tahoma", 9F, System.Drawing.FontStyle.Underline);
            this.editRulesetLinkLabel.Location = new System.Drawing.Point(82, 178);
            this.editRulesetLinkLabel.Name = "editRulesetLinkLabel";
            this.editRulesetLinkLabel.ParentBackgroundImage = null;
            this.editRulesetLinkLabel.Size = new System.Drawing.Size(136, 19);
            this.editRulesetLinkLabel.TabIndex = 2;
            this.editRulesetLinkLabel.Text = "EditRuleset";
            this.editRulesetLinkLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.editRulesetLinkLabel.WordWrap = false;
            this.editRulesetLinkLabel.Click += new System.EventHandler(this.EditRulesetLinkLabel_Click);
            this.editRulesetLinkLabel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.FirewallSettingsView_KeyDown);
            // 
            // firewallSettingsLevelComboBox
            // 
            this.firewallSettingsLevelComboBox.Location = new System.Drawing.Point(119, 23);
            this.firewallSettingsLevelComboBox.Name = "firewallSettingsLevelComboBox";
            this.firewallSettingsLevelComboBox.Size = new System.Drawing.Size(111, 22);
            this.firewallSettingsLevelComboBox.TabIndex = 0;

            //
            // securityLevelDesciptionLabel
            //
            this.securityLevelDesciptionLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
            this.securityLevelDesciptionLabel.Location = new System.Drawing.Point(9, 23);
            this.securityLevelDesciptionLabel.Name = "firewallLevelLabel";
            this.securityLevelDesciptionLabel.Opacity = 255;
            this.securityLevelDesciptionLabel.ParentBackgroundImage = null;
            this.securityLevelDesciptionLabel.Size = new System.Drawing.Size(104, 22);
            this.securityLevelDesciptionLabel.TabIndex = 1;
            this.securityLevelDesciptionLabel.TabStop = false;
            this.securityLevelDesciptionLabel.Text = "SecurityLevel";
            this.securityLevelDesciptionLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.securityLevelDesciptionLabel.WordWrap = false;
            // 
            // internalFormHeader
            // 
            this.internalFormHeader.BackColor = Color.FromArgb(192, 224, 255);
            this.internalFormHeader.BackgroundImage = null;
            this.internalFormHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.internalFormHeader.ForeColor = System.Drawing.SystemColors.Window;
            this.internalFormHeader.Location = new System.Drawing.Point(0, 0);
            this.internalFormHeader.Logo = null;
            this.internalFormHeader.LogoPosition = new System.Drawing.Point(0, 0);
            this.internalFormHeader.Name = "formHeader";
            this.internalFormHeader.ProductName = null;
            this.internalFormHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
            this.internalFormHeader.Size = new System.Drawing.Size(240, 50);
            this.internalFormHeader.TabIndex = 2;
            this.internalFormHeader.TabStop = false;
            this.internalFormHeader.Text = "Title";
            this.internalFormHeader.TextPosition = new System.Drawing.Point(64, 30);

            // 
            // enablePacketLogCheckBox
            // 
            this.enablePacketLogCheckBox.BackColor = Color.White;
            this.enablePacketLogCheckBox.HighlightColor = System.Drawing.SystemColors.Highlight;
            this.enablePacketLogCheckBox.Location = new System.Drawing.Point(34, 82);
            this.enablePacketLogCheckBox.Name = "enablePacketLogCheckBox";
            this.enablePacketLogCheckBox.Size = new System.Drawing.Size(150, 22);
            this.enablePacketLogCheckBox.TabIndex = 1;
            this.enablePacketLogCheckBox.Text = "Enable Packet Log";

            // 
            // FirewallSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 266);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.internalFormHeader);
            this.KeyPreview = true;
            this.Menu = this.internalMainMenu;
            this.Name = "FirewallSettingsView";
            this.panel.ResumeLayout(false);
            this.transparentPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Explicit IRulesProvider member the presenter calls; it routes to Form.Close, which
        /// raises OnClosing and its save check.
        /// </summary>
        void IRulesProvider.Close()
        {
            this.Close();
        }
    }
}
