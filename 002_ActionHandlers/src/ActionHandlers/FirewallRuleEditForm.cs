/*
 * Shows an editable firewall rule and hands its loading, validation and saving to a presenter
 * object built in the constructor from the injected services. The constructor builds the controls,
 * then InitializeView styles, sizes and fills them. OnLoad lays them out and asks the presenter to
 * copy the rule into the form's properties, and OnClosing asks it to apply the values unless
 * Cancel was chosen. Port boxes are filtered as the user types, clamped to the presenter's limit,
 * and corrected as a pair when focus leaves them. UpdateLayout chooses a side-by-side or stacked
 * arrangement from label widths and shrinks the scrolling panel above the on-screen keyboard.
 */
using Localizer = Common.LocalizedText;
using TextMeasure = Common.GdiCanvas;

namespace ActionHandlers
{
    using JalviBex.Controls;
    using JalviBex.Controls.MobileSecurity;
    using JalviBex.Mobile.AntiVirus;
    using Model;
    using App.Platform;
    using App.Device;
    using Microsoft.WindowsCE.Forms;
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using App.Shell;

    /// <summary>
    /// The form passes itself to the presenter, so its public properties and the two error methods
    /// are what that object reads and writes; each property maps straight onto one control.
    /// </summary>
    public class FirewallRuleEditForm : Form, IScanSource, IScanProfile
    {
        private const int ViewVersion = 1;
        /// <summary>
        /// Set at the end of the constructor; until then OnResize and the input panel handler skip
        /// layout, because the controls are not yet styled or sized.
        /// </summary>
        private bool initialized;
        private bool disposed;
        /// <summary>
        /// Set at the start of Dispose so that resize, focus and input panel events raised during
        /// teardown do not touch controls that are being released.
        /// </summary>
        private bool disposing;
        /// <summary>
        /// Set only by the Cancel menu item; OnClosing then closes without asking the presenter to
        /// apply anything.
        /// </summary>
        private bool cancelled;
        private IRenderer renderer;
        private IImageSource imageSource;
        private IThemeColors colors;
        private ILayoutMetrics metrics;
        /// <summary>
        /// Starts at zero so that the first resize after construction always differs and runs
        /// layout, backgrounds and header text.
        /// </summary>
        private Size lastSize = new Size(0, 0);
        /// <summary>
        /// Last accepted text of whichever port box changed most recently. All four port boxes
        /// share it, and OnPortTextChanged restores it when a change is rejected.
        /// </summary>
        private string previousPortText;
        private IRecordMatcher presenter;
        /// <summary>
        /// Tested against one typed character at a time in OnPortKeyPress, so an unanchored
        /// single-digit pattern is enough.
        /// </summary>
        private Regex digitRegex = new Regex("[0-9]");
        private IContainer components;
        private FormHeader formHeader;
        private JalviBex.Controls.BackgroundPanel backgroundPanel;
        private JalviBex.Controls.CheckBox enableRuleCheckBox;
        private JalviBex.Controls.TransparentLabel directionLabel;
        private JalviBex.Controls.TransparentLabel portsLabel;
        private JalviBex.Controls.TransparentLabel protocolLabel;
        private JalviBex.Controls.TransparentLabel ruleNameLabel;
        private JalviBex.Controls.CustomTextBox startPortTextBox;
        private JalviBex.Controls.CustomTextBox endPortTextBox;
        private JalviBex.Controls.CustomTextBox ruleNameTextBox;
        private JalviBex.Controls.CustomTextBox existingStartPortTextBox;
        private JalviBex.Controls.CustomTextBox existingEndPortTextBox;
        private JalviBex.Controls.TransparentLabel thenAllowConnectionLabel;
        private JalviBex.Controls.TransparentLabel ifConnectionExistsLabel;
        private JalviBex.Controls.TransparentLabel existingProtocolLabel;
        private JalviBex.Controls.ComboBox existingProtocolComboBox;
        private JalviBex.Controls.ComboBox directionComboBox;
        private JalviBex.Controls.ComboBox protocolComboBox;
        private JalviBex.Controls.TransparentLabel hyphenLabel;
        private JalviBex.Controls.TransparentLabel existingHyphenLabel;
        private JalviBex.Controls.TransparentLabel existingPortsLabel;
        private Microsoft.WindowsCE.Forms.InputPanel inputPanel;
        private MainMenu mainMenu;
        private MenuItem leftMenuItem;
        private MenuItem rightMenuItem;
        private Panel panel;

        /// <summary>
        /// The presenter is created before the controls because InitializeView already calls
        /// Priority() on it to size the port boxes and cap their length.
        /// </summary>
        public FirewallRuleEditForm(IRenderer provider, IImageSource design, IThemeColors atheneSettings, ILayoutMetrics resolutionContext, IConfiguration tableAdapter, string verifiedRegEx)
        {
            this.renderer = provider;
            this.imageSource = design;
            this.colors = atheneSettings;
            this.metrics = resolutionContext;
            this.presenter = new SignatureUpdater(this, resolutionContext, tableAdapter, verifiedRegEx);
            this.InitializeComponent();
            this.InitializeView();
            this.initialized = true;
        }

        public ProtectionFeature Kind
        {
            get
            {
                return ProtectionFeature.FirewallTriggerRule;
            }
        }

        /// <summary>
        /// The setter is inverted: true disables every label, text box and combo box, and false
        /// enables them. The enable check box and background panel are not in the chain, so the
        /// rule can still be switched back on while the fields are greyed.
        /// </summary>
        public bool FieldsEnabled
        {
            set
            {
                this.ruleNameLabel.Enabled = this.ifConnectionExistsLabel.Enabled = this.existingProtocolLabel.Enabled = this.existingPortsLabel.Enabled = this.existingHyphenLabel.Enabled = this.thenAllowConnectionLabel.Enabled = this.protocolLabel.Enabled = this.directionLabel.Enabled = this.portsLabel.Enabled = this.hyphenLabel.Enabled = this.ruleNameTextBox.Enabled = this.existingProtocolComboBox.Enabled = this.existingStartPortTextBox.Enabled = this.existingEndPortTextBox.Enabled = this.protocolComboBox.Enabled = this.directionComboBox.Enabled = this.startPortTextBox.Enabled = this.endPortTextBox.Enabled = !value;
            }
        }

        public bool EnableRule
        {
            get
            {
                return this.enableRuleCheckBox.Checked;
            }
            set
            {
                this.enableRuleCheckBox.Checked = value;
            }
        }

        public string RuleName
        {
            get
            {
                return this.ruleNameTextBox.Text;
            }
            set
            {
                this.ruleNameTextBox.Text = value;
            }
        }

        /// <summary>
        /// The getter casts the selected item, which SetupTexts sets to TCP, so an item is selected
        /// from construction on. The setter selects the first item whose Value matches and leaves
        /// the selection as it was when none does.
        /// </summary>
        public ErrorState ExistingProtocol
        {
            get
            {
                return ((ProtocolSelection) this.existingProtocolComboBox.SelectedItem).Value;
            }
            set
            {
                foreach (ProtocolSelection selection in this.existingProtocolComboBox.Items)
                {
                    if (selection.Value == value)
                    {
                        this.existingProtocolComboBox.SelectedItem = selection;
                        break;
                    }
                }
            }
        }

        public string ExistingStartPort
        {
            get
            {
                return this.existingStartPortTextBox.Text;
            }
            set
            {
                this.existingStartPortTextBox.Text = value;
            }
        }

        public string ExistingEndPort
        {
            get
            {
                return this.existingEndPortTextBox.Text;
            }
            set
            {
                this.existingEndPortTextBox.Text = value;
            }
        }

        public ErrorState Protocol
        {
            get
            {
                return ((ProtocolSelection) this.protocolComboBox.SelectedItem).Value;
            }
            set
            {
                foreach (ProtocolSelection selection in this.protocolComboBox.Items)
                {
                    if (selection.Value == value)
                    {
                        this.protocolComboBox.SelectedItem = selection;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// The getter uses "as", so it yields null rather than throwing if the selected item is not
        /// a FirewallDirection.
        /// </summary>
        public FirewallDirection Direction
        {
            get
            {
                FirewallDirection direction = this.directionComboBox.SelectedItem as FirewallDirection;
                return direction;
            }
            set
            {
                this.directionComboBox.SelectedItem = value;
            }
        }

        public string StartPort
        {
            get
            {
                return this.startPortTextBox.Text;
            }
            set
            {
                this.startPortTextBox.Text = value;
            }
        }

        public string EndPort
        {
            get
            {
                return this.endPortTextBox.Text;
            }
            set
            {
                this.endPortTextBox.Text = value;
            }
        }

        /// <summary>
        /// Always true; this form never offers a read-only mode.
        /// </summary>
        public bool IsEditable
        {
            get
            {
                return true;
            }
        }

        public void ShowRuleNameError() {
            MessageBox.Show(Localizer.GetText("F.FirewallRuleEdit.SpecifyRuleName"), this.renderer.GetString("FormTitle"));
        }

        public void ShowPortsError()
        {
            MessageBox.Show(Localizer.GetText("F.FirewallRuleEdit.SpecifyRulePorts"), this.renderer.GetString("FormTitle"));
        }

        /// <summary>
        /// Layout runs before CopyToEntry so the fields exist at their final sizes when the
        /// presenter fills them. Focus then goes to the name box. base.OnLoad is in finally so the
        /// Load event is raised even if one of these steps throws.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                this.UpdateLayout();
                this.presenter.CopyToEntry();
                this.ruleNameTextBox.Focus();
            }
            finally
            {
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Only a real size change redoes the work. Backgrounds and header text are rebuilt here
        /// and not in OnLoad because the bitmaps and the header text position depend on the current
        /// size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (this.disposing || !this.initialized)
            {
                return;
            }
            if (this.Size == this.lastSize)
            {
                base.OnResize(e);
                return;
            }
            try
            {
                this.lastSize = this.Size;
                this.UpdateLayout();
                this.UpdateBackgrounds();
                this.UpdateHeaderText();
            }
            finally
            {
                base.OnResize(e);
            }
        }
        /// <summary>
        /// Moving focus to the check box first makes any focused port box raise LostFocus, so its
        /// range correction runs before the presenter reads the values. If ApplyAndSchedule returns
        /// false, e.Cancel keeps the form open for the user to correct the input.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                this.enableRuleCheckBox.Focus();
                if (this.cancelled)
                {
                    return;
                }
                if (this.presenter.ApplyAndSchedule())
                {
                    return;
                }
                e.Cancel = true;
            }
            finally
            {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// Done only calls Close, and saving happens in OnClosing. On Pocket PC, where the menu has
        /// no Done item, closing the form by any other path also reaches OnClosing with cancelled
        /// false and applies the rule.
        /// </summary>
        private void OnDoneClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnCancelClick(object sender, EventArgs e)
        {
            this.cancelled = true;
            this.Close();
        }

        /// <summary>
        /// On non–Pocket PC devices this makes Up on the first control wrap around. If the panel is
        /// scrolled down, it jumps back to the top. If it is already at the top, it scrolls to the
        /// bottom by asking for an offset of the whole form height and moves focus to the last port
        /// box.
        /// </summary>
        private void OnEnableRuleKeyDown(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode == Keys.Up) && !PlatformInfo.IsPocketPC())
            {
                if (this.panel.AutoScrollPosition != new Point(0, 0))
                {
                    this.panel.AutoScrollPosition = new Point(0, 0);
                }
                else
                {
                    this.panel.AutoScrollPosition = new Point(0, base.Height);
                    this.endPortTextBox.Focus();
                }
            }
        }

        /// <summary>
        /// Selecting the whole text means the first digit typed replaces the old port instead of
        /// being appended to it.
        /// </summary>
        private void OnPortGotFocus(object sender, EventArgs e)
        {
            CustomTextBox textBox = sender as CustomTextBox;
            if (textBox != null)
            {
                textBox.SelectionStart = 0;
                textBox.SelectionLength = textBox.Text.Length;
            }
        }

        /// <summary>
        /// Checks only the pair the sender belongs to, so leaving an existing-connection box never
        /// rewrites the allowed ports. When IsRangeValid rejects a pair, both boxes take the text
        /// of the box just left. For example, leaving the end box with start "900" and end "20"
        /// sets both to "20" if the presenter refuses that pair, so the last edited value wins and
        /// the range shrinks to a single port.
        /// </summary>
        private void OnPortLostFocus(object sender, EventArgs e)
        {
            CustomTextBox textBox = sender as CustomTextBox;
            if (textBox == null)
            {
                return;
            }
            if (!sender.Equals(this.startPortTextBox) && !sender.Equals(this.endPortTextBox))
            {
                if (!this.presenter.IsRangeValid(this.existingStartPortTextBox.Text, this.existingEndPortTextBox.Text))
                {
                    this.existingStartPortTextBox.Text = this.existingEndPortTextBox.Text = textBox.Text;
                }
            }
            else if (!this.presenter.IsRangeValid(this.startPortTextBox.Text, this.endPortTextBox.Text))
            {
                this.startPortTextBox.Text = this.endPortTextBox.Text = textBox.Text;
            }
        }

        /// <summary>
        /// Allows digits and Backspace (Keys.Back converted to its character). Any other character
        /// is marked handled, so it never reaches the box. Pasted text and text set in code bypass
        /// this filter, which is why OnPortTextChanged checks again.
        /// </summary>
        private void OnPortKeyPress(object sender, KeyPressEventArgs e)
        {
            if (!this.digitRegex.IsMatch(e.KeyChar.ToString()) && (e.KeyChar != Convert.ToChar(Keys.Back, CultureInfo.CurrentCulture)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// The pattern repeats [0-9] as many times as the text is long, so it matches only when
        /// every character is a digit. A digit string above MaxPort() is replaced by that limit.
        /// For example, with a limit of 500, typing 612 gives 500. That assignment raises
        /// TextChanged again, and the second pass finds the value within the limit and keeps it.
        /// Empty or non-digit text falls to the else branch and is replaced by the last accepted
        /// text, with the caret placed at its end.
        /// </summary>
        private void OnPortTextChanged(object sender, EventArgs e)
        {
            CustomTextBox textBox= sender as CustomTextBox;
            Regex regex = new Regex("[0-9]{" + textBox.Text.Length + "}");
            if ((textBox != null) && ((textBox.Text.Length > 0) && regex.IsMatch(textBox.Text)))
            {
                int num = Convert.ToInt32(textBox.Text, CultureInfo.InvariantCulture);
                if (num > this.presenter.MaxPort())
                {
                    textBox.Text = this.presenter.MaxPort().ToString(CultureInfo.CurrentCulture);
                }
            }
            else
            {
                textBox.Text = this.previousPortText;
                textBox.SelectionStart = this.previousPortText.Length;
                textBox.ScrollToCaret();
            }
            this.previousPortText = textBox.Text;
        }

        /// <summary>
        /// The end box is last in tab order, so focus moving from it to the check box means the
        /// user wrapped forward on a non–Pocket PC device. A Y offset equal to panel height minus
        /// content height means the panel is scrolled fully down while content overflows; the panel
        /// is then scrolled to the top. Otherwise focus is forced back to the end box, the panel
        /// scrolls to the bottom, and range correction is skipped for this move. Every other focus
        /// change falls through to the shared pair check.
        /// </summary>
        private void OnEndPortLostFocus(object sender, EventArgs e)
        {
            if (!this.disposing && (this.enableRuleCheckBox.Focused && !PlatformInfo.IsPocketPC()))
            {
                if ((this.panel.AutoScrollPosition.Y == (this.panel.Height - this.backgroundPanel.Height)) && (this.backgroundPanel.Height > this.panel.Height))
                {
                    this.panel.AutoScrollPosition = new Point(0, 0);
                }
                else
                {
                    this.endPortTextBox.Focus();
                    this.panel.AutoScrollPosition = new Point(0, base.Height);
                    return;
                }
            }
            this.OnPortLostFocus(sender, e);
        }

        /// <summary>
        /// The keyboard's visibility changes the space left for the panel, so layout is redone, but
        /// not before construction finishes or during disposal.
        /// </summary>
        private void OnInputPanelEnabledChanged(object sender, EventArgs e)
        {
            if (!this.disposing && this.initialized)
            {
                this.UpdateLayout();
            }
        }

        /// <summary>
        /// Order matters here. Fonts and texts must be set before ResizeControls measures the
        /// labels. The port boxes' MaxLength uses the same Priority() digit count that
        /// ResizeControls uses for their width. The input panel is created only on Pocket PC, so
        /// everywhere else it stays null and UpdateLayout ignores it. The check box is ticked as
        /// the default until the presenter copies the rule in during OnLoad.
        /// </summary>
        private void InitializeView()
        {
            this.formHeader.ForeColor = this.colors.LightTextColor();
            this.SetupMenu();
            this.SetupTexts();
            this.ApplyOpacity();
            this.ApplyColors();
            this.ResizeControls();
            this.ruleNameTextBox.MaxLength = this.metrics.MaxTextWidth;
            this.existingStartPortTextBox.MaxLength = this.existingEndPortTextBox.MaxLength = this.startPortTextBox.MaxLength = this.endPortTextBox.MaxLength = this.presenter.Priority();
            if (PlatformInfo.IsPocketPC())
            {
                this.inputPanel = new Microsoft.WindowsCE.Forms.InputPanel();
                this.inputPanel.EnabledChanged += (EventHandler) ((sender, e) =>
                {
                    this.OnInputPanelEnabledChanged(sender, e);
                });
            }
            this.existingStartPortTextBox.SetInputMode(InputMode.Numeric);
            this.existingEndPortTextBox.SetInputMode(InputMode.Numeric);
            this.startPortTextBox.SetInputMode(InputMode.Numeric);
            this.endPortTextBox.SetInputMode(InputMode.Numeric);
            this.enableRuleCheckBox.Checked = true;
        }

        /// <summary>
        /// The panel takes the client height below the header, minus the keyboard when it is shown.
        /// For example, a 268-pixel client with a 51-pixel header and an 80-pixel keyboard leaves
        /// 137. A result of exactly zero falls back to the full height below the header.
        /// </summary>
        private void UpdateLayout()
        {
            this.formHeader.Height = this.metrics.BarHeight;
            if ((this.inputPanel != null) && this.inputPanel.Enabled)
            {
                this.panel.Height = (this.ClientRectangle.Height - this.formHeader.Height) - this.inputPanel.Bounds.Height;
                if (this.panel.Height == 0)
                {
                    this.panel.Height = this.ClientRectangle.Height - this.formHeader.Height;
                }
            }
            else
            {
                this.panel.Height = this.ClientRectangle.Height - this.formHeader.Height;
            }
            this.enableRuleCheckBox.Location = new Point(this.metrics.HeaderPadding, this.backgroundPanel.Top + this.metrics.HeaderPadding);
            // Space left for a label beside the input column. For example, a 240-pixel panel with
            // a margin of 3 and a 110-pixel name box leaves 124, so any checked label wider than
            // that switches to the stacked layout. Only four labels are checked: the
            // existing-connection protocol and ports labels share their text with protocolLabel
            // and portsLabel, and the two heading labels have rows of their own in both layouts.
            int num = (this.panel.Width - (2 * this.metrics.HeaderPadding)) - this.ruleNameTextBox.Width;
            if ((this.ruleNameLabel.Width > num) || ((this.protocolLabel.Width > num) || ((this.directionLabel.Width > num) || (this.portsLabel.Width > num))))
            {
                this.LayoutNarrow();
            }
            else
            {
                this.LayoutWide();
            }
            // If the controls reach past the visible panel, the background is stretched to just
            // below the last port row so the auto-scrolling panel can scroll. Otherwise the
            // background fills the panel exactly.
            bool flag = (this.startPortTextBox.Bottom - this.backgroundPanel.Top) + this.backgroundPanel.Border > this.panel.Height;
            this.backgroundPanel.Height = flag ? ((this.startPortTextBox.Bottom - this.backgroundPanel.Top) + this.metrics.HeaderPadding) : this.panel.Height;
            this.backgroundPanel.Invalidate();
            // After moving controls, focus goes to the form and back to the control that had it.
            // That control therefore gets fresh LostFocus and GotFocus events, so a port box's
            // pair check runs and its text is reselected.
            Control control = null;
            foreach (Control control2 in this.panel.Controls)
            {
                if (control2.Focused)
                {
                    control = control2;
                }
            }
            if (control != null)
            {
                this.Focus();
                control.Focus();
            }
        }

        /// <summary>
        /// Labels sit in a left column and inputs are right-aligned in a column starting at the
        /// name box's left edge. num is half the height difference between a text box and a label,
        /// so each label is centred on its row.
        /// </summary>
        private void LayoutWide()
        {
            int num = (this.ruleNameTextBox.Height - this.ruleNameLabel.Height) / 2;
            this.ruleNameLabel.Location = new Point(this.enableRuleCheckBox.Left, (this.enableRuleCheckBox.Bottom + this.metrics.MicroGap) + num);
            this.ruleNameTextBox.Location = new Point((this.backgroundPanel.Width - this.ruleNameTextBox.Width) - this.metrics.HeaderPadding, this.enableRuleCheckBox.Bottom + this.metrics.MicroGap);
            this.ifConnectionExistsLabel.Location = new Point(this.enableRuleCheckBox.Left, this.ruleNameTextBox.Bottom + (2 * this.metrics.MicroGap));
            this.existingProtocolComboBox.Location = new Point(this.ruleNameTextBox.Left, (this.ifConnectionExistsLabel.Bottom + num) + this.metrics.MicroGap);
            this.existingProtocolLabel.Location = new Point(this.enableRuleCheckBox.Left, this.existingProtocolComboBox.Top + num);
            this.existingPortsLabel.Location = new Point(this.enableRuleCheckBox.Left, (this.existingProtocolComboBox.Bottom + this.metrics.MicroGap) + num);
            // The end box is right-aligned with the combo above it, the hyphen sits one scaled
            // pixel to its left, and the start box starts the column. ResizeControls makes the
            // combo exactly two port widths plus two pixels plus the hyphen, so the three pieces
            // fill the row.
            this.existingEndPortTextBox.Location = new Point(this.existingProtocolComboBox.Right - this.existingEndPortTextBox.Width, this.existingProtocolComboBox.Bottom + this.metrics.MicroGap);
            this.existingHyphenLabel.Location = new Point((this.existingEndPortTextBox.Left - DrawingHelper.ScaleX(1)) - this.existingHyphenLabel.Width, this.existingPortsLabel.Top);
            this.existingStartPortTextBox.Location = new Point(this.ruleNameTextBox.Left, this.existingEndPortTextBox.Top);
            this.thenAllowConnectionLabel.Location = new Point(this.enableRuleCheckBox.Left, this.existingStartPortTextBox.Bottom + (2 * this.metrics.MicroGap));
            this.protocolComboBox.Location = new Point(this.ruleNameTextBox.Left, (this.thenAllowConnectionLabel.Bottom + num) + this.metrics.MicroGap);
            this.protocolLabel.Location = new Point(this.enableRuleCheckBox.Left, this.protocolComboBox.Top + num);
            this.directionLabel.Location = new Point(this.enableRuleCheckBox.Left, (this.protocolComboBox.Bottom + this.metrics.MicroGap) + num);
            this.directionComboBox.Location = new Point(this.ruleNameTextBox.Left, this.protocolComboBox.Bottom + this.metrics.MicroGap);
            this.portsLabel.Location = new Point(this.enableRuleCheckBox.Left, (this.directionComboBox.Bottom + this.metrics.MicroGap) + num);
            this.endPortTextBox.Location = new Point(this.directionComboBox.Right - this.endPortTextBox.Width, this.directionComboBox.Bottom + this.metrics.MicroGap);
            this.hyphenLabel.Location = new Point((this.endPortTextBox.Left - DrawingHelper.ScaleX(1)) - this.hyphenLabel.Width, this.portsLabel.Top);
            this.startPortTextBox.Location = new Point(this.ruleNameTextBox.Left, this.endPortTextBox.Top);
        }

        /// <summary>
        /// Each label is placed above its own control, and everything is aligned to the check box's
        /// left edge. num is used only to centre each hyphen against its port boxes, which run left
        /// to right: start, hyphen, end, with one scaled pixel between each.
        /// </summary>
        private void LayoutNarrow()
        {
            int num = (this.ruleNameTextBox.Height - this.ruleNameLabel.Height) / 2;
            this.ruleNameLabel.Location = new Point(this.enableRuleCheckBox.Left, this.enableRuleCheckBox.Bottom + this.metrics.MicroGap);
            this.ruleNameTextBox.Location = new Point(this.enableRuleCheckBox.Left, this.ruleNameLabel.Bottom);
            this.ifConnectionExistsLabel.Location = new Point(this.enableRuleCheckBox.Left, this.ruleNameTextBox.Bottom + this.metrics.MicroGap);
            this.existingProtocolLabel.Location = new Point(this.enableRuleCheckBox.Left, this.ifConnectionExistsLabel.Bottom + this.metrics.MicroGap);
            this.existingProtocolComboBox.Location = new Point(this.enableRuleCheckBox.Left, this.existingProtocolLabel.Bottom);
            this.existingPortsLabel.Location = new Point(this.enableRuleCheckBox.Left, this.existingProtocolComboBox.Bottom + this.metrics.MicroGap);
            this.existingStartPortTextBox.Location = new Point(this.enableRuleCheckBox.Left, this.existingPortsLabel.Bottom);
            this.existingHyphenLabel.Location = new Point(this.existingStartPortTextBox.Right + DrawingHelper.ScaleX(1), this.existingStartPortTextBox.Top + num);
            this.existingEndPortTextBox.Location = new Point(this.existingHyphenLabel.Right + DrawingHelper.ScaleX(1), this.existingPortsLabel.Bottom);
            this.thenAllowConnectionLabel.Location = new Point(this.enableRuleCheckBox.Left, this.existingStartPortTextBox.Bottom + this.metrics.MicroGap);
            this.protocolLabel.Location = new Point(this.enableRuleCheckBox.Left, this.thenAllowConnectionLabel.Bottom + this.metrics.MicroGap);
            this.protocolComboBox.Location = new Point(this.enableRuleCheckBox.Left, this.protocolLabel.Bottom);
            this.directionLabel.Location = new Point(this.enableRuleCheckBox.Left, this.protocolComboBox.Bottom + this.metrics.MicroGap);
            this.directionComboBox.Location = new Point(this.enableRuleCheckBox.Left, this.directionLabel.Bottom);
            this.portsLabel.Location = new Point(this.enableRuleCheckBox.Left, this.directionComboBox.Bottom + this.metrics.MicroGap);
            this.startPortTextBox.Location = new Point(this.enableRuleCheckBox.Left, this.portsLabel.Bottom);
            this.hyphenLabel.Location = new Point(this.startPortTextBox.Right + DrawingHelper.ScaleX(1), this.startPortTextBox.Top + num);
            this.endPortTextBox.Location = new Point(this.hyphenLabel.Right + DrawingHelper.ScaleX(1), this.portsLabel.Bottom);
        }

        /// <summary>
        /// The header image and the panel background are requested at the current sizes, so they
        /// have to be rebuilt after every size change. The translucent controls receive the panel
        /// bitmap as their parent background so they can draw their tinted fill over it.
        /// </summary>
        private void UpdateBackgrounds()
        {
            this.formHeader.BackgroundImage = this.imageSource.GetBitmap(ImageKind.Header, this.formHeader.Size);
            Image background = this.renderer.GetBitmap(ImageKind.Background, this.panel.Size);
            this.hyphenLabel.ParentBackgroundImage = background;
            this.backgroundPanel.ParentBackgroundImage = this.enableRuleCheckBox.ParentBackgroundImage = this.ruleNameLabel.ParentBackgroundImage = this.ifConnectionExistsLabel.ParentBackgroundImage = this.existingProtocolLabel.ParentBackgroundImage = this.existingPortsLabel.ParentBackgroundImage = this.existingHyphenLabel.ParentBackgroundImage = this.thenAllowConnectionLabel.ParentBackgroundImage = this.protocolLabel.ParentBackgroundImage = this.directionLabel.ParentBackgroundImage = this.portsLabel.ParentBackgroundImage = background;
        }

        /// <summary>
        /// One opacity value from the theme is shared by the background panel, the check box and
        /// every label, so they blend the same way over the background bitmap.
        /// </summary>
        private void ApplyOpacity()
        {
            this.backgroundPanel.Opacity = this.enableRuleCheckBox.Opacity = this.ruleNameLabel.Opacity = this.ifConnectionExistsLabel.Opacity = this.existingProtocolLabel.Opacity = this.existingPortsLabel.Opacity = this.existingHyphenLabel.Opacity = this.thenAllowConnectionLabel.Opacity = this.protocolLabel.Opacity = this.directionLabel.Opacity = this.portsLabel.Opacity = this.hyphenLabel.Opacity = (byte) this.colors.Opacity();
        }

        /// <summary>
        /// Labels get separate colours for the disabled state that FieldsEnabled switches on, and
        /// each text box gets border colours for both states. The check box foreground is first
        /// given the shadow colour with the labels and then overwritten with the normal fore
        /// colour.
        /// </summary>
        private void ApplyColors()
        {
            this.backgroundPanel.BackColor = this.enableRuleCheckBox.BackColor = this.ruleNameLabel.BackColor = this.ifConnectionExistsLabel.BackColor = this.existingProtocolLabel.BackColor = this.existingPortsLabel.BackColor = this.existingHyphenLabel.BackColor = this.thenAllowConnectionLabel.BackColor = this.protocolLabel.BackColor = this.directionLabel.BackColor = this.portsLabel.BackColor = this.hyphenLabel.BackColor = this.colors.PanelColor();
            this.enableRuleCheckBox.ForeColor = this.ruleNameLabel.ForeColor = this.ifConnectionExistsLabel.ForeColor = this.existingProtocolLabel.ForeColor = this.existingPortsLabel.ForeColor = this.existingHyphenLabel.ForeColor = this.thenAllowConnectionLabel.ForeColor = this.protocolLabel.ForeColor = this.directionLabel.ForeColor = this.portsLabel.ForeColor = this.hyphenLabel.ForeColor = this.colors.ShadowColor();
            this.ruleNameLabel.DisabledControlTextColor = this.ifConnectionExistsLabel.DisabledControlTextColor = this.existingProtocolLabel.DisabledControlTextColor = this.existingPortsLabel.DisabledControlTextColor = this.existingHyphenLabel.DisabledControlTextColor = this.thenAllowConnectionLabel.DisabledControlTextColor = this.protocolLabel.DisabledControlTextColor = this.directionLabel.DisabledControlTextColor = this.portsLabel.DisabledControlTextColor = this.hyphenLabel.DisabledControlTextColor = this.colors.HoverColor();
            this.ruleNameTextBox.EnabledBorderColor = this.colors.ForeColor();
            this.ruleNameTextBox.DisabledBorderColor = this.colors.DisabledColor();
            this.existingEndPortTextBox.EnabledBorderColor = this.colors.ForeColor();
            this.existingEndPortTextBox.DisabledBorderColor = this.colors.DisabledColor();
            this.existingStartPortTextBox.EnabledBorderColor = this.colors.ForeColor();
            this.existingStartPortTextBox.DisabledBorderColor = this.colors.DisabledColor();
            this.startPortTextBox.EnabledBorderColor = this.colors.ForeColor();
            this.startPortTextBox.DisabledBorderColor = this.colors.DisabledColor();
            this.endPortTextBox.EnabledBorderColor = this.colors.ForeColor();
            this.endPortTextBox.DisabledBorderColor = this.colors.DisabledColor();
            this.enableRuleCheckBox.ForeColor = this.colors.ForeColor();
            this.enableRuleCheckBox.DisabledControlForeColor = this.colors.DisabledColor();
        }

        /// <summary>
        /// The check box and combos take the text-box height so every row has the same height,
        /// which the label centring in LayoutWide relies on. Each port box is wide enough for
        /// Priority() copies of the digit "8" plus padding on both sides. For example, an "8" 7
        /// pixels wide, five digits and a padding of 2 give 39, and with a 10-pixel hyphen the name
        /// box and combos become 2×39 + 2 + 10 = 90.
        /// </summary>
        private void ResizeControls()
        {
            this.enableRuleCheckBox.Height = this.existingProtocolComboBox.Height = this.protocolComboBox.Height = this.directionComboBox.Height = this.ruleNameTextBox.Height;
            int num = this.Width - (2 * this.metrics.HeaderPadding);
            this.ruleNameLabel.ResizeToTextSize(num);
            this.ifConnectionExistsLabel.ResizeToTextSize(num);
            this.existingProtocolLabel.ResizeToTextSize(num);
            this.existingPortsLabel.ResizeToTextSize(num);
            this.existingHyphenLabel.ResizeToTextSize(num);
            this.thenAllowConnectionLabel.ResizeToTextSize(num);
            this.protocolLabel.ResizeToTextSize(num);
            this.directionLabel.ResizeToTextSize(num);
            this.portsLabel.ResizeToTextSize(num);
            this.hyphenLabel.ResizeToTextSize(num);
            this.existingStartPortTextBox.Width = this.existingEndPortTextBox.Width = this.startPortTextBox.Width = this.endPortTextBox.Width = (TextMeasure.MeasureText("8", this.Font).Width * this.presenter.Priority()) + (2 * this.metrics.InnerBorder);
            this.ruleNameTextBox.Width = this.existingProtocolComboBox.Width = this.protocolComboBox.Width = this.directionComboBox.Width = ((2 * this.startPortTextBox.Width) + (2 * DrawingHelper.ScaleX(1))) + this.hyphenLabel.Width;
            this.enableRuleCheckBox.ResizeToCheckBoxSize(this.Width - (2 * this.metrics.HeaderPadding));
        }

        /// <summary>
        /// On Pocket PC the right soft key is blanked and disabled, and the left one cancels. On
        /// other devices the left soft key is Done and the right one is Cancel.
        /// </summary>
        private void SetupMenu()
        {
            if (PlatformInfo.IsPocketPC())
            {
                this.leftMenuItem.Text = Localizer.GetText("B.Cancel");
                this.leftMenuItem.Click += new EventHandler(this.OnCancelClick);
                this.rightMenuItem.Text = string.Empty;
                this.rightMenuItem.Enabled = false;
            }
            else
            {
                this.leftMenuItem.Text = Localizer.GetText("SP.Menu.Done");
                this.leftMenuItem.Click += new EventHandler(this.OnDoneClick);
                this.rightMenuItem.Text = Localizer.GetText("B.Cancel");
                this.rightMenuItem.Click += new EventHandler(this.OnCancelClick);
            }
        }

        /// <summary>
        /// One font is applied to every control before any text is measured. Items.Add returns the
        /// index of the new item, so assigning it to SelectedIndex selects the first entry of each
        /// list: TCP for both protocol lists and the first direction for the direction list.
        /// </summary>
        private void SetupTexts()
        {
            this.formHeader.Font = this.enableRuleCheckBox.Font = this.ruleNameLabel.Font = this.ifConnectionExistsLabel.Font = this.existingProtocolLabel.Font = this.existingPortsLabel.Font = this.existingHyphenLabel.Font = this.thenAllowConnectionLabel.Font = this.protocolLabel.Font = this.directionLabel.Font = this.portsLabel.Font = this.hyphenLabel.Font = this.ruleNameTextBox.Font = this.existingProtocolComboBox.Font = this.existingStartPortTextBox.Font = this.existingEndPortTextBox.Font = this.protocolComboBox.Font = this.directionComboBox.Font = this.startPortTextBox.Font = this.endPortTextBox.Font = this.metrics.GetRegularFont;
            this.enableRuleCheckBox.Text = Localizer.GetText("F.FirewallRuleEdit.EnableRule");
            this.ruleNameLabel.Text = Localizer.GetText("F.FirewallRuleEdit.RuleName");
            this.ifConnectionExistsLabel.Text = Localizer.GetText("F.FirewallRuleEdit.IfConnectionExists");
            this.thenAllowConnectionLabel.Text = Localizer.GetText("F.FirewallRuleEdit.ThenAllowConnection");
            this.existingProtocolLabel.Text = this.protocolLabel.Text = Localizer.GetText("F.FirewallRuleEdit.Protocol");
            this.directionLabel.Text = Localizer.GetText("F.FirewallRuleEdit.Direction");
            this.existingPortsLabel.Text = this.portsLabel.Text = Localizer.GetText("F.FirewallRuleEdit.Ports");
            this.existingProtocolComboBox.SelectedIndex = this.existingProtocolComboBox.Items.Add(new ProtocolSelection(ErrorState.Tcp));
            this.existingProtocolComboBox.Items.Add(new ProtocolSelection(ErrorState.Udp));
            this.protocolComboBox.SelectedIndex = this.protocolComboBox.Items.Add(new ProtocolSelection(ErrorState.Tcp));
            this.protocolComboBox.Items.Add(new ProtocolSelection(ErrorState.Udp));
            this.directionComboBox.SelectedIndex = this.directionComboBox.Items.Add(FirewallDirection.GetOutgoing);
            this.directionComboBox.Items.Add(FirewallDirection.GetIncoming);
            this.directionComboBox.Items.Add(FirewallDirection.GetBoth);
        }

        /// <summary>
        /// The metrics return a header position only when the title fits at the header's font. When
        /// they return none, the header is left without text instead of being clipped.
        /// </summary>
        private void UpdateHeaderText()
        {
            string text = Localizer.GetText("F.FirewallRuleEdit.FirewallTriggerRuleEdit");
            Point? nullable = this.metrics.CalculateTextPosition(text, this.formHeader.Font);
            if (nullable.HasValue)
            {
                this.formHeader.Text = text;
                this.formHeader.TextPosition = nullable.Value;
            }
            else
            {
                this.formHeader.Text = null;
            }
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing, and the disposing flag is raised
        /// first so that event handlers fired during teardown return early. The input panel is
        /// disposed separately because it was created in code and is not held by components.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                this.disposing = true;
                try
                {
                    if (disposing)
                    {
                        if (this.components != null)
                        {
                            this.components.Dispose();
                            this.components = null;
                        }
                        if (this.inputPanel != null)
                        {
                            this.inputPanel.Dispose();
                            this.inputPanel = null;
                        }
                    }
                    this.renderer = null;
                    this.colors = null;
                    this.imageSource = null;
                    this.disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        #region Designer Boilerplate

        /// <summary>
        /// Builds and wires the controls. Sizes and positions set here are replaced by
        /// ResizeControls and the layout methods. The three other port boxes share OnPortLostFocus,
        /// while the end box uses OnEndPortLostFocus for its wrap-around scrolling. TabIndex values
        /// give the focus order from the check box through the name, existing-connection fields,
        /// protocol and direction to the two allowed ports.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new MainMenu();
            this.leftMenuItem = new MenuItem();
            this.rightMenuItem = new MenuItem();
            this.panel = new Panel();
            this.enableRuleCheckBox = new JalviBex.Controls.CheckBox();
            this.ruleNameTextBox = new JalviBex.Controls.CustomTextBox();
            this.existingStartPortTextBox = new JalviBex.Controls.CustomTextBox();
            this.existingEndPortTextBox = new JalviBex.Controls.CustomTextBox();
            this.startPortTextBox = new JalviBex.Controls.CustomTextBox();
            this.endPortTextBox = new JalviBex.Controls.CustomTextBox();
            this.existingProtocolComboBox = new JalviBex.Controls.ComboBox();
            this.protocolComboBox = new JalviBex.Controls.ComboBox();
            this.directionComboBox = new JalviBex.Controls.ComboBox();
            this.ruleNameLabel = new JalviBex.Controls.TransparentLabel();
            this.ifConnectionExistsLabel = new JalviBex.Controls.TransparentLabel();
            this.existingProtocolLabel = new JalviBex.Controls.TransparentLabel();
            this.existingPortsLabel = new JalviBex.Controls.TransparentLabel();
            this.existingHyphenLabel = new JalviBex.Controls.TransparentLabel();
            this.thenAllowConnectionLabel = new JalviBex.Controls.TransparentLabel();
            this.protocolLabel = new JalviBex.Controls.TransparentLabel();
            this.directionLabel = new JalviBex.Controls.TransparentLabel();
            this.portsLabel = new JalviBex.Controls.TransparentLabel();
            this.hyphenLabel = new JalviBex.Controls.TransparentLabel();
            this.backgroundPanel = new JalviBex.Controls.BackgroundPanel();
            this.formHeader = new FormHeader();
            this.panel.SuspendLayout();
            base.SuspendLayout();
            this.mainMenu.MenuItems.Add(this.leftMenuItem);
            this.mainMenu.MenuItems.Add(this.rightMenuItem);
            this.leftMenuItem.Text = "";
            this.rightMenuItem.Text = "";
            this.panel.AutoScroll = true;
            this.panel.Controls.Add(this.enableRuleCheckBox);
            this.panel.Controls.Add(this.ruleNameTextBox);
            this.panel.Controls.Add(this.existingStartPortTextBox);
            this.panel.Controls.Add(this.existingEndPortTextBox);
            this.panel.Controls.Add(this.startPortTextBox);
            this.panel.Controls.Add(this.endPortTextBox);
            this.panel.Controls.Add(this.existingProtocolComboBox);
            this.panel.Controls.Add(this.protocolComboBox);
            this.panel.Controls.Add(this.directionComboBox);
            this.panel.Controls.Add(this.ruleNameLabel);
            this.panel.Controls.Add(this.ifConnectionExistsLabel);
            this.panel.Controls.Add(this.existingProtocolLabel);
            this.panel.Controls.Add(this.existingPortsLabel);
            this.panel.Controls.Add(this.existingHyphenLabel);
            this.panel.Controls.Add(this.thenAllowConnectionLabel);
            this.panel.Controls.Add(this.protocolLabel);
            this.panel.Controls.Add(this.directionLabel);
            this.panel.Controls.Add(this.portsLabel);
            this.panel.Controls.Add(this.hyphenLabel);
            this.panel.Controls.Add(this.backgroundPanel);
            this.panel.Dock = DockStyle.Top;
            this.panel.Location = new Point(0, 0x33);
            this.panel.Name = "panel";
            this.panel.Size = new Size(240, 0xd9);
            this.enableRuleCheckBox.Checked = false;
            this.enableRuleCheckBox.HighlightColor = SystemColors.Highlight;
            this.enableRuleCheckBox.Location = new Point(3, 6);
            this.enableRuleCheckBox.Name = "enableRuleCheckBox";
            this.enableRuleCheckBox.Opacity = 0xff;
            this.enableRuleCheckBox.Size = new Size(110, 0x15);
            this.enableRuleCheckBox.TabIndex = 0;
            this.enableRuleCheckBox.KeyDown += new KeyEventHandler(this.OnEnableRuleKeyDown);
            this.ruleNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ruleNameTextBox.Location = new Point(0x7f, 0x21);
            this.ruleNameTextBox.Name = "ruleNameTextBox";
            this.ruleNameTextBox.Size = new Size(110, 0x15);
            this.ruleNameTextBox.TabIndex = 1;
            this.existingStartPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.existingStartPortTextBox.Location = new Point(0x7f, 0x62);
            this.existingStartPortTextBox.Name = "existingStartPortTextBox";
            this.existingStartPortTextBox.Size = new Size(0x26, 0x15);
            this.existingStartPortTextBox.TabIndex = 3;
            this.existingStartPortTextBox.GotFocus += new EventHandler(this.OnPortGotFocus);
            this.existingStartPortTextBox.LostFocus += new EventHandler(this.OnPortLostFocus);
            this.existingStartPortTextBox.TextChanged += new EventHandler(this.OnPortTextChanged);
            this.existingStartPortTextBox.KeyPress += new KeyPressEventHandler(this.OnPortKeyPress);
            this.existingEndPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.existingEndPortTextBox.Location = new Point(0xbb, 0x62);
            this.existingEndPortTextBox.Name = "existingEndPortTextBox";
            this.existingEndPortTextBox.Size = new Size(50, 0x15);
            this.existingEndPortTextBox.TabIndex = 4;
            this.existingEndPortTextBox.GotFocus += new EventHandler(this.OnPortGotFocus);
            this.existingEndPortTextBox.LostFocus += new EventHandler(this.OnPortLostFocus);
            this.existingEndPortTextBox.TextChanged += new EventHandler(this.OnPortTextChanged);
            this.existingEndPortTextBox.KeyPress += new KeyPressEventHandler(this.OnPortKeyPress);
            this.startPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.startPortTextBox.Location = new Point(0x7c, 0xc1);
            this.startPortTextBox.Name = "startPortTextBox";
            this.startPortTextBox.Size = new Size(0x26, 0x15);
            this.startPortTextBox.TabIndex = 7;
            this.startPortTextBox.GotFocus += new EventHandler(this.OnPortGotFocus);
            this.startPortTextBox.LostFocus += new EventHandler(this.OnPortLostFocus);
            this.startPortTextBox.TextChanged += new EventHandler(this.OnPortTextChanged);
            this.startPortTextBox.KeyPress += new KeyPressEventHandler(this.OnPortKeyPress);
            this.endPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.endPortTextBox.Location = new Point(0xb8, 0xc1);
            this.endPortTextBox.Name = "endPortTextBox";
            this.endPortTextBox.Size = new Size(50, 0x15);
            this.endPortTextBox.TabIndex = 8;
            this.endPortTextBox.GotFocus += new EventHandler(this.OnPortGotFocus);
            this.endPortTextBox.LostFocus += new EventHandler(this.OnEndPortLostFocus);
            this.endPortTextBox.TextChanged += new EventHandler(this.OnPortTextChanged);
            this.endPortTextBox.KeyPress += new KeyPressEventHandler(this.OnPortKeyPress);
            this.existingProtocolComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.existingProtocolComboBox.Location = new Point(0x7f, 70);
            this.existingProtocolComboBox.Name = "existingProtocolComboBox";
            this.existingProtocolComboBox.Size = new Size(110, 0x16);
            this.existingProtocolComboBox.TabIndex = 2;
            this.protocolComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.protocolComboBox.Location = new Point(0x7c, 0x88);
            this.protocolComboBox.Name = "protocolComboBox";
            this.protocolComboBox.Size = new Size(110, 0x16);
            this.protocolComboBox.TabIndex = 5;
            this.directionComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.directionComboBox.Location = new Point(0x7c, 0xa5);
            this.directionComboBox.Name = "directionComboBox";
            this.directionComboBox.Size = new Size(110, 0x16);
            this.directionComboBox.TabIndex = 6;
            this.ruleNameLabel.DisabledControlTextColor = Color.Gray;
            this.ruleNameLabel.Location = new Point(3, 0x21);
            this.ruleNameLabel.Name = "ruleNameLabel";
            this.ruleNameLabel.Size = new Size(110, 0x15);
            this.ruleNameLabel.TabStop = false;
            this.ruleNameLabel.TextAlign = ContentAlignment.TopLeft;
            this.ruleNameLabel.WordWrap = false;
            this.ifConnectionExistsLabel.DisabledControlTextColor = Color.Gray;
            this.ifConnectionExistsLabel.Location = new Point(0, 0x39);
            this.ifConnectionExistsLabel.Name = "ifConnectionExistsLabel";
            this.ifConnectionExistsLabel.Size = new Size(110, 10);
            this.ifConnectionExistsLabel.TabStop = false;
            this.ifConnectionExistsLabel.TextAlign = ContentAlignment.TopLeft;
            this.ifConnectionExistsLabel.WordWrap = false;
            this.existingProtocolLabel.DisabledControlTextColor = Color.Gray;
            this.existingProtocolLabel.Location = new Point(0, 0x47);
            this.existingProtocolLabel.Name = "existingProtocolLabel";
            this.existingProtocolLabel.Size = new Size(110, 0x15);
            this.existingProtocolLabel.TabStop = false;
            this.existingProtocolLabel.TextAlign = ContentAlignment.TopLeft;
            this.existingProtocolLabel.WordWrap = false;
            this.existingPortsLabel.DisabledControlTextColor = Color.Gray;
            this.existingPortsLabel.Location = new Point(3, 0x62);
            this.existingPortsLabel.Name = "existingPortsLabel";
            this.existingPortsLabel.Size = new Size(110, 0x15);
            this.existingPortsLabel.TabStop = false;
            this.existingPortsLabel.TextAlign = ContentAlignment.TopLeft;
            this.existingPortsLabel.WordWrap = false;
            this.existingHyphenLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.existingHyphenLabel.DisabledControlTextColor = Color.Gray;
            this.existingHyphenLabel.Location = new Point(0xab, 0x62);
            this.existingHyphenLabel.Name = "existingHyphenLabel";
            this.existingHyphenLabel.Size = new Size(10, 0x15);
            this.existingHyphenLabel.TabStop = false;
            this.existingHyphenLabel.Text = "-";
            this.existingHyphenLabel.TextAlign = ContentAlignment.TopLeft;
            this.existingHyphenLabel.WordWrap = false;
            this.thenAllowConnectionLabel.DisabledControlTextColor = Color.Gray;
            this.thenAllowConnectionLabel.Location = new Point(3, 0x7b);
            this.thenAllowConnectionLabel.Name = "thenAllowConnectionLabel";
            this.thenAllowConnectionLabel.Size = new Size(110, 10);
            this.thenAllowConnectionLabel.TabStop = false;
            this.thenAllowConnectionLabel.TextAlign = ContentAlignment.TopLeft;
            this.thenAllowConnectionLabel.WordWrap = false;
            this.protocolLabel.DisabledControlTextColor = Color.Gray;
            this.protocolLabel.Location = new Point(0, 0x89);
            this.protocolLabel.Name = "protocolLabel";
            this.protocolLabel.Size = new Size(110, 0x15);
            this.protocolLabel.TabStop = false;
            this.protocolLabel.TextAlign = ContentAlignment.TopLeft;
            this.protocolLabel.WordWrap = false;
            this.directionLabel.DisabledControlTextColor = Color.Gray;
            this.directionLabel.Location = new Point(0, 0xa4);
            this.directionLabel.Name = "directionLabel";
            this.directionLabel.Size = new Size(110, 0x15);
            this.directionLabel.TabStop = false;
            this.directionLabel.TextAlign = ContentAlignment.TopLeft;
            this.directionLabel.WordWrap = false;
            this.portsLabel.DisabledControlTextColor = Color.Gray;
            this.portsLabel.Location = new Point(0, 0xc1);
            this.portsLabel.Name = "portsLabel";
            this.portsLabel.Size = new Size(110, 0x15);
            this.portsLabel.TabStop = false;
            this.portsLabel.TextAlign = ContentAlignment.TopLeft;
            this.portsLabel.WordWrap = false;
            this.hyphenLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.hyphenLabel.DisabledControlTextColor = Color.Gray;
            this.hyphenLabel.Location = new Point(0xa8, 0xc1);
            this.hyphenLabel.Name = "hyphenLabel";
            this.hyphenLabel.Size = new Size(10, 0x15);
            this.hyphenLabel.TabStop = false;
            this.hyphenLabel.Text = "-";
            this.hyphenLabel.TextAlign = ContentAlignment.TopLeft;
            this.hyphenLabel.WordWrap = false;
            this.backgroundPanel.BackColor = Color.FromArgb(192, 0xff, 192);
            this.backgroundPanel.Dock = DockStyle.Top;
            this.backgroundPanel.EdgeWidth = 1;
            this.backgroundPanel.Location = new Point(0, 0);
            this.backgroundPanel.Name = "backgroundPanel";
            this.backgroundPanel.Size = new Size(240, 0xd6);
            this.formHeader.BackColor = Color.FromArgb(0xc0, 0xe0, 0xff);
            this.formHeader.Dock = DockStyle.Top;
            this.formHeader.Location = new Point(0, 0);
            this.formHeader.LogoPosition = new Point(0, 0);
            this.formHeader.Name = "formHeader";
            this.formHeader.ProductNamePosition = new Point(0, 0);
            this.formHeader.Size = new Size(240, 0x33);
            this.formHeader.TabStop = false;
            this.formHeader.Text = "formHeader1";
            this.formHeader.TextPosition = new Point(0, 0);
            this.AutoScaleMode = AutoScaleMode.None;
            base.ClientSize = new Size(240, 0x10c);
            base.Controls.Add(this.panel);
            base.Controls.Add(this.formHeader);
            base.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FirewallTriggerRuleEditView";
            this.panel.ResumeLayout(false);
            base.ResumeLayout(false);
        }
        #endregion
    }
}
