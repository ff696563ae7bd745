/*
 * Edits one firewall rule in a Windows Forms dialog, exposing each field as a property that the
 * controller built in the constructor (a SignatureUpdater held as IRecordMatcher) reads and
 * writes. The constructor builds, styles and sizes the controls. OnLoad lays them out and calls
 * CopyToEntry. While the user edits, key, text and focus handlers keep the port boxes numeric and
 * within the controller's limit. OnClosing asks ApplyAndSchedule whether the dialog may close,
 * unless Cancel was chosen. Layout is redone on resize and when the on-screen input panel toggles,
 * and the initialized and disposed flags make those handlers do nothing during construction and
 * teardown.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using App.Device;
using App.Platform;
using App.Shell;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Microsoft.WindowsCE.Forms;
using Model;
using Localizer = Common.LocalizedText;
using TextMeasure = Common.GdiCanvas;

namespace ActionHandlers
{
    public class FirewallRuleEditView : Form, IScanSource, IScanProfile
    {
        /// <summary>
        /// Always reports the rule editor, whatever the rule contents.
        /// </summary>
        public ProtectionFeature Kind
        {
            get { return ProtectionFeature.FirewallRule; }
        }

        /// <summary>
        /// Write-only: the assigned value is negated before it is applied to every label, text box
        /// and combo box. The enable check box itself is left untouched.
        /// </summary>
        public bool FieldsEnabled
        {
            set
            {
                ruleNameLabel.Enabled = protocoLabel.Enabled = directionLabel.Enabled = portsLabel.Enabled =
                    hyphenLabel.Enabled = endPortTextBox.Enabled = protocolComboBox.Enabled =
                    directionComboBox.Enabled = startPortTextBox.Enabled = ruleNameTextBox.Enabled = !value;
            }
        }

        public bool EnableRule
        {
            get { return enableRuleCheckBox.Checked; }
            set { enableRuleCheckBox.Checked = value; }
        }

        public string RuleName
        {
            get { return ruleNameTextBox.Text; }
            set { ruleNameTextBox.Text = value; }
        }

        /// <summary>
        /// The getter casts the selected item directly, so it depends on SetResources having
        /// selected the first item. The setter walks the items and selects the first one whose
        /// Value equals the argument; if none matches, the selection stays as it was.
        /// </summary>
        public ErrorState Protocol
        {
            get { return ((ProtocolSelection)protocolComboBox.SelectedItem).Value; }
            set
            {
                foreach (ProtocolSelection protocolSelection in protocolComboBox.Items)
                {
                    if (protocolSelection.Value == value)
                    {
                        protocolComboBox.SelectedItem = protocolSelection;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns null when nothing is selected or the selected item is not a FirewallDirection.
        /// Setting a value not among the items added in SetResources is left to the combo box to
        /// handle.
        /// </summary>
        public FirewallDirection Direction
        {
            get
            {
                FirewallDirection fireWallDirection = directionComboBox.SelectedItem as FirewallDirection;
                return fireWallDirection;
            }
            set
            {
                directionComboBox.SelectedItem = value;
            }
        }

        public string StartPort
        {
            get { return startPortTextBox.Text; }
            set { startPortTextBox.Text = value; }
        }

        public string EndPort
        {
            get { return endPortTextBox.Text; }
            set { endPortTextBox.Text = value; }
        }

        /// <summary>
        /// Held in its own field and not linked to the protocol combo box, so it can differ from
        /// Protocol.
        /// </summary>
        public ErrorState ExistingProtocol
        {
            get { return localFirewallRuleProtocol; }
            set { localFirewallRuleProtocol = value; }
        }

        /// <summary>
        /// Fixed interface members: ExistingStartPort and ExistingEndPort always read as null and discard writes, and
        /// IsEditable is always false.
        /// </summary>
        public string ExistingStartPort
        {
            get { return null; }
            set { }
        }

        public string ExistingEndPort
        {
            get { return null; }
            set { }
        }

        public bool IsEditable
        {
            get { return false; }
        }

        /// <summary>
        /// Gap in pixels, scaled for the screen, between each port box and the hyphen label; it is
        /// also counted into the width of the name and combo fields.
        /// </summary>
        private readonly int TextBoxMarginMediumInPixels = DrawingHelper.ScaleX(1);
        private IRenderer renderer;
        private IImageSource imageSource;
        private IThemeColors themeColors;
        private ILayoutMetrics layoutMetrics;
        private IRecordMatcher ruleEditController;
        /// <summary>
        /// Last accepted text of whichever port box changed most recently; a rejected edit is
        /// rolled back to it.
        /// </summary>
        private string previousStartPort;
        private bool initialized;
        /// <summary>
        /// disposed is set at the start of Dispose so handlers fired during teardown return early;
        /// isDisposed stops Dispose from running its body twice.
        /// </summary>
        private bool disposed;
        private bool isDisposed;
        /// <summary>
        /// Set only by the Cancel menu handler so that OnClosing skips ApplyAndSchedule.
        /// </summary>
        private bool isCanceling;
        /// <summary>
        /// Starts empty so the first real resize always runs the layout.
        /// </summary>
        private Size lastClientSize = new Size(0, 0);
        /// <summary>
        /// Unanchored and matches a single digit, so it is only meant to be tested against one
        /// typed character.
        /// </summary>
        private readonly Regex regularExpressionForNumbereOnly = new Regex("[0-9]");
        private InputPanel inputPanel;
        private ErrorState localFirewallRuleProtocol;

        private IContainer components;
        private FormHeader formHeader;
        private Panel panel;
        private MainMenu mainMenu;
        private MenuItem menuItemDone;
        private MenuItem menuItemCancel;
        private BackgroundPanel backgroundPanel;
        private JalviBex.Controls.CheckBox enableRuleCheckBox;
        private TransparentLabel directionLabel;
        private TransparentLabel portsLabel;
        private TransparentLabel protocoLabel;
        private TransparentLabel ruleNameLabel;
        private CustomTextBox startPortTextBox;
        private CustomTextBox endPortTextBox;
        private CustomTextBox ruleNameTextBox;
        private JalviBex.Controls.ComboBox directionComboBox;
        private JalviBex.Controls.ComboBox protocolComboBox;
        private TransparentLabel hyphenLabel;

        public FirewallRuleEditView(IRenderer renderer, IImageSource imageSource,
            IThemeColors themeColors, ILayoutMetrics layoutMetrics, IConfiguration configuration,
            string localLanguage
            )
        {
            this.renderer = renderer;
            this.imageSource = imageSource;
            this.themeColors = themeColors;
            this.layoutMetrics = layoutMetrics;
            // The controller receives this view before InitializeComponent runs, so it must not
            // touch the controls from its own constructor.
            ruleEditController = new SignatureUpdater(this, layoutMetrics, configuration, localLanguage);

            this.InitializeComponent();
            this.Initialize();
            // Set last so that OnResize and the input panel handler ignore the layout events
            // raised while the controls are being created.
            initialized = true;
        }

        public void ShowRuleNameError()
        {
            MessageBox.Show(Localizer.GetText("F.FirewallRuleEdit.SpecifyRuleName"),
                renderer.GetString("FormTitle"));
        }

        public void ShowPortsError()
        {
            MessageBox.Show(Localizer.GetText("F.FirewallRuleEdit.SpecifyRulePorts"),
                renderer.GetString("FormTitle"));
        }

        /// <summary>
        /// Lays out first so the controller's CopyToEntry fills controls that already have their
        /// final sizes, then puts the caret in the name box. The finally block ensures the base
        /// Load event is still raised if something throws.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            try
            {
                this.SetLocationAndHeight();
                ruleEditController.CopyToEntry();
                ruleNameTextBox.Focus();
            }
            finally
            {
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// Returns without calling the base handler while not initialized or after disposal. If the
        /// size has not changed since the last pass, only the base handler runs, which avoids
        /// relayout and bitmap rebuilding. Note that the comparison uses the form Size.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (disposed || !initialized)
            {
                return;
            }

            if (Size == lastClientSize)
            {
                base.OnResize(e);
                return;
            }

            try
            {
                lastClientSize = Size;

                this.SetLocationAndHeight();
                this.SetBackgroudImages();
                this.SetHeaderProductNameTextPosition();
            }
            finally
            {
                base.OnResize(e);
            }
        }

        /// <summary>
        /// Moving focus to the check box first makes any focused port box raise LostFocus, so its
        /// synchronize step has run before the values are applied. After Cancel the apply is
        /// skipped; otherwise a false result from ApplyAndSchedule cancels the close and keeps the
        /// dialog open.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            try
            {
                enableRuleCheckBox.Focus();

                if (!isCanceling && !ruleEditController.ApplyAndSchedule())
                {
                    e.Cancel = true;
                }
            }
            finally
            {
                base.OnClosing(e);
            }
        }

        /// <summary>
        /// On Pocket PC this is the Done soft key; closing routes through OnClosing, which applies
        /// the edits.
        /// </summary>
        private void OnMenuDoneClick(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnMenuItemCancelClick(object sender, EventArgs e)
        {
            isCanceling = true;
            this.Close();
        }

        /// <summary>
        /// Bound only to the check box, the first control. On non-smartphone devices, pressing Up
        /// while the panel is scrolled returns it to the top. Pressing Up when it is already at the
        /// top scrolls to the bottom and focuses the end port box, wrapping around the form.
        /// </summary>
        private void OnUpKey(object sender, KeyEventArgs e)
        {
            if ((e.KeyCode != Keys.Up) || (PlatformInfo.IsSmartphone()))
            {
                return;
            }

            if (panel.AutoScrollPosition != new Point(0, 0))
            {
                panel.AutoScrollPosition = new Point(0, 0);
            }
            else
            {
                panel.AutoScrollPosition = new Point(0, Height);
                endPortTextBox.Focus();
            }
        }

        /// <summary>
        /// Selects all text when a port box gains focus, so the next digit typed replaces the old
        /// value.
        /// </summary>
        private void OnGotFocusSelectText(object sender, EventArgs e)
        {
            CustomTextBox customTextBox = sender as CustomTextBox;
            if (customTextBox != null)
            {
                customTextBox.SelectionStart = 0;
                customTextBox.SelectionLength = customTextBox.Text.Length;
            }
        }

        /// <summary>
        /// Runs when either port box loses focus. If the controller rejects the start/end pair,
        /// both boxes get the text of the box just left. For example, if it rejects start 100 with
        /// end 50, leaving the end box sets both to 50.
        /// </summary>
        private void OnLostFocusSynchronizeStartPorts(object sender, EventArgs e)
        {
            CustomTextBox customTextBox = sender as CustomTextBox;
            if (!ruleEditController.IsRangeValid(startPortTextBox.Text, endPortTextBox.Text) && (customTextBox != null))
            {
                startPortTextBox.Text = endPortTextBox.Text = customTextBox.Text;
            }
        }

        /// <summary>
        /// Swallows every character except a digit 0-9 and Backspace, whose key code converts to
        /// the backspace character. This filters typing only, not pasted or assigned text, which
        /// the TextChanged check handles.
        /// </summary>
        private void OnKeyPressRestrictNumber(object sender, KeyPressEventArgs e)
        {
            if (!regularExpressionForNumbereOnly.IsMatch(e.KeyChar.ToString()) &&
                (e.KeyChar != Convert.ToChar(Keys.Back, CultureInfo.CurrentCulture)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Shared by both port boxes. The pattern requires as many digits as the text has
        /// characters, so the text "80" builds [0-9]{2} and passes, while "8a" fails. A passing
        /// value above the limit from MaxPort is replaced by that limit. Empty or non-numeric
        /// text is rolled back to the last accepted text, with the caret moved to its end. The
        /// assignments here fire TextChanged again, and that nested pass sees an accepted value.
        /// </summary>
        private void OnStartPortTextChangedValidateMaxValue(object sender, EventArgs e)
        {
            CustomTextBox customTextBox = sender as CustomTextBox;
            Regex regularExpression = new Regex("[0-9]{" + customTextBox.Text.Length + "}");
            if ((customTextBox != null) && (customTextBox.Text.Length > 0) &&
                regularExpression.IsMatch(customTextBox.Text))
            {
                int port = Convert.ToInt32(customTextBox.Text, CultureInfo.InvariantCulture);
                if (port > ruleEditController.MaxPort())
                {
                    customTextBox.Text = ruleEditController.MaxPort().ToString(CultureInfo.CurrentCulture);
                }
            }
            else
            {
                customTextBox.Text = previousStartPort;
                customTextBox.SelectionStart = previousStartPort.Length;
                customTextBox.ScrollToCaret();
            }

            previousStartPort = customTextBox.Text;
        }

        /// <summary>
        /// Handles focus leaving the end box for the check box, for example when focus wraps after
        /// the last field, on non-smartphone devices only. If the panel is already scrolled fully
        /// down and the content is taller than the panel, the panel scrolls back to the top and
        /// focus moves on. Otherwise focus is pulled back to the end box, the panel scrolls down,
        /// and the port synchronization is skipped for this pass.
        /// </summary>
        private void OnEndPortLostFocus(object sender, EventArgs e)
        {
            if (!disposed && enableRuleCheckBox.Focused && !PlatformInfo.IsSmartphone())
            {
                if (panel.AutoScrollPosition.Y ==
                    (panel.Height - backgroundPanel.Height) && (backgroundPanel.Height >= panel.Height))
                {
                    panel.AutoScrollPosition = new Point(0, 0);
                }
                else
                {
                    endPortTextBox.Focus();
                    panel.AutoScrollPosition = new Point(0, Height);
                    return;
                }
            }

            OnLostFocusSynchronizeStartPorts(sender, e);
        }

        /// <summary>
        /// Relays the soft input panel toggle into a relayout so the panel shrinks or grows around
        /// it; it is ignored outside the constructed and undisposed window.
        /// </summary>
        private void OnInputPanelEnabledChanged(object sender, EventArgs e)
        {
            if (disposed || !initialized)
            {
                return;
            }

            this.SetLocationAndHeight();
        }

        /// <summary>
        /// Runs once after InitializeComponent, and the order matters: fonts and texts from
        /// SetResources come before the labels are resized to their text, and port widths come
        /// before the wider fields, which are derived from them. The checkbox, both combos and the
        /// name box get the same height so the rows line up.
        /// </summary>
        private void Initialize()
        {
            formHeader.ForeColor = themeColors.LightTextColor();
            this.SetMenu();
            this.SetResources();
            this.SetColors();

            backgroundPanel.Opacity =
                enableRuleCheckBox.Opacity =
                ruleNameLabel.Opacity = protocoLabel.Opacity = directionLabel.Opacity = portsLabel.Opacity =
                hyphenLabel.Opacity = (byte)themeColors.Opacity();

            ruleNameLabel.ForeColor = protocoLabel.ForeColor = directionLabel.ForeColor = portsLabel.ForeColor =
                hyphenLabel.ForeColor = themeColors.ShadowColor();

            enableRuleCheckBox.Height = protocolComboBox.Height = directionComboBox.Height = ruleNameTextBox.Height;

            int labelMaxWidth = Width - (2 * layoutMetrics.MicroGap);
            ruleNameLabel.ResizeToTextSize(labelMaxWidth);
            protocoLabel.ResizeToTextSize(labelMaxWidth);
            directionLabel.ResizeToTextSize(labelMaxWidth);
            portsLabel.ResizeToTextSize(labelMaxWidth);
            hyphenLabel.ResizeToTextSize(labelMaxWidth);

            // Each port box fits Priority() digit widths of "8" plus inner margins; for example a
            // 6 px glyph, Priority() of 5 and 2 px margins give 6*5+2*2 = 34 px. The wide fields
            // then equal two port boxes, two gaps and the hyphen, so the port row spans exactly
            // the combo width.
            startPortTextBox.Width = endPortTextBox.Width = TextMeasure.MeasureText("8", Font).Width *
                ruleEditController.Priority() + 2 * layoutMetrics.OuterBorder;

            ruleNameTextBox.Width = protocolComboBox.Width = 
                directionComboBox.Width = (2 * startPortTextBox.Width) + ((2 * TextBoxMarginMediumInPixels) + hyphenLabel.Width);

            enableRuleCheckBox.ResizeToCheckBoxSize(Width - (2 * layoutMetrics.MicroGap));
                
            ruleNameTextBox.MaxLength = layoutMetrics.MaxTextWidth;
            // Caps typed length at the same Priority() digit count used for the width.
            startPortTextBox.MaxLength = endPortTextBox.MaxLength = ruleEditController.Priority();

            // The input panel does not exist on smartphones, so SetLocationAndHeight treats a null
            // inputPanel as having no keyboard to leave room for.
            if (!PlatformInfo.IsSmartphone())
            {
                inputPanel = new InputPanel();
                inputPanel.EnabledChanged += OnInputPanelEnabledChanged;
            }

            startPortTextBox.SetInputMode(InputMode.Numeric);
            endPortTextBox.SetInputMode(InputMode.Numeric);

            // A new rule defaults to enabled; CopyToEntry in OnLoad runs later and can change
            // this.
            enableRuleCheckBox.Checked = true;
        }

        private void SetColors()
        {
            backgroundPanel.BackColor = enableRuleCheckBox.BackColor = ruleNameLabel.BackColor = protocoLabel.BackColor =
                directionLabel.BackColor = portsLabel.BackColor = hyphenLabel.BackColor = themeColors.PanelColor();

            ruleNameLabel.DisabledControlTextColor = protocoLabel.DisabledControlTextColor =
                directionLabel.DisabledControlTextColor = portsLabel.DisabledControlTextColor =
                hyphenLabel.DisabledControlTextColor = themeColors.HoverColor();

            ruleNameTextBox.EnabledBorderColor = startPortTextBox.EnabledBorderColor = endPortTextBox.EnabledBorderColor =
                enableRuleCheckBox.ForeColor = themeColors.ForeColor();

            ruleNameTextBox.DisabledBorderColor = startPortTextBox.DisabledBorderColor = endPortTextBox.DisabledBorderColor =
                enableRuleCheckBox.DisabledControlForeColor =
                themeColors.DisabledColor();
        }

        /// <summary>
        /// On smartphones the left soft key becomes Cancel and the right one is blanked and
        /// disabled. Elsewhere the left key is Done and the right key is Cancel.
        /// </summary>
        private void SetMenu()
        {
            if (PlatformInfo.IsSmartphone())
            {
                menuItemDone.Text = Localizer.GetText("B.Cancel");
                menuItemDone.Click += OnMenuItemCancelClick;

                menuItemCancel.Text = string.Empty;
                menuItemCancel.Enabled = false;
            }
            else
            {
                menuItemDone.Text = Localizer.GetText("SP.Menu.Done");
                menuItemDone.Click += OnMenuDoneClick;

                menuItemCancel.Text = Localizer.GetText("B.Cancel");
                menuItemCancel.Click += OnMenuItemCancelClick;
            }
        }

        private void SetResources()
        {
            formHeader.Font = enableRuleCheckBox.Font = ruleNameLabel.Font = protocoLabel.Font =
                directionLabel.Font = portsLabel.Font = hyphenLabel.Font =
                ruleNameTextBox.Font = protocolComboBox.Font = directionComboBox.Font =
                startPortTextBox.Font = endPortTextBox.Font = layoutMetrics.GetRegularFont;

            enableRuleCheckBox.Text = Localizer.GetText("F.FirewallRuleEdit.EnableRule");
            ruleNameLabel.Text = Localizer.GetText("F.FirewallRuleEdit.RuleName");
            protocoLabel.Text = Localizer.GetText("F.FirewallRuleEdit.Protocol");
            directionLabel.Text = Localizer.GetText("F.FirewallRuleEdit.Direction");
            portsLabel.Text = Localizer.GetText("F.FirewallRuleEdit.Ports");

            // Items.Add returns the new index, so the first item added, UDP and TCP, becomes the
            // selected default. The direction combo uses the same pattern to select the value from
            // Code().
            protocolComboBox.SelectedIndex =
                protocolComboBox.Items.Add(new ProtocolSelection(ErrorState.Any));
            protocolComboBox.Items.Add(new ProtocolSelection(ErrorState.Tcp));

            directionComboBox.SelectedIndex = directionComboBox.Items.Add(FirewallDirection.GetOutgoing);
            directionComboBox.Items.Add(FirewallDirection.GetIncoming);
            directionComboBox.Items.Add(FirewallDirection.GetBoth);
        }

        /// <summary>
        /// Recomputes the panel height below the header, minus the input panel when it is shown. If
        /// that result is 0, the full height is used instead. The layout then picks a style and
        /// sizes the background for scrolling.
        /// </summary>
        private void SetLocationAndHeight()
        {
            formHeader.Height = layoutMetrics.BarHeight;

            if ((inputPanel != null) && inputPanel.Enabled)
            {
                panel.Height = (ClientRectangle.Height - formHeader.Height) - inputPanel.Bounds.Height;

                if (panel.Height == 0)
                {
                    panel.Height = ClientRectangle.Height - formHeader.Height;
                }
            }
            else
            {
                panel.Height = ClientRectangle.Height - formHeader.Height;
            }

            enableRuleCheckBox.Location = new Point(layoutMetrics.MicroGap,
                backgroundPanel.Top + layoutMetrics.MicroGap);

            // Space left for a label beside the fields. For example, a 240 px panel with 3 px
            // margins and a 110 px field leaves 124 px, so any label wider than that switches to
            // the stacked layout.
            int maxLabelWidthHorizontalLayout = panel.Width -
                (2 * layoutMetrics.MicroGap) - ruleNameTextBox.Width;

            if ((ruleNameLabel.Width > maxLabelWidthHorizontalLayout) || (protocoLabel.Width > maxLabelWidthHorizontalLayout) ||
                (directionLabel.Width > maxLabelWidthHorizontalLayout) || (portsLabel.Width > maxLabelWidthHorizontalLayout))
            {
                this.SetLocationsVerticalLayout();
            }
            else
            {
                this.SetLocationsHorizontalLayout();
            }

            // When the port row plus the border reaches past the panel, the background grows to
            // that row plus one margin so the auto-scroll panel can scroll to it; otherwise it
            // just fills the panel.
            bool needScroll = startPortTextBox.Bottom - backgroundPanel.Top +
                               backgroundPanel.Border > panel.Height;
            backgroundPanel.Height = needScroll
                ? startPortTextBox.Bottom - backgroundPanel.Top + layoutMetrics.MicroGap
                : panel.Height;

            backgroundPanel.Invalidate(); // Redraw control after Height change.
            // After the relayout, focus is taken by the form and then given back to the control
            // that held it, so that control is focused again in its new position.
            Control focused = null;
            foreach(Control control in panel.Controls)
            {
                if (control.Focused)
                {
                    focused = control;
                }
            }
            if (focused != null)
            {
                this.Focus();
                focused.Focus();
            }
        }

        /// <summary>
        /// Labels sit at the left margin and fields are right-aligned. Each label is shifted down
        /// by half the height difference, for example (21 - 15) / 2 = 3 px. The end port box is
        /// right-aligned with the combos, the hyphen sits just left of it, and the start box starts
        /// at the field column.
        /// </summary>
        private void SetLocationsHorizontalLayout()
        {
            int ruleLabelTop = (ruleNameTextBox.Height - ruleNameLabel.Height) / 2;
            ruleNameLabel.Location = new Point(enableRuleCheckBox.Left, enableRuleCheckBox.Bottom +
                layoutMetrics.MicroGap + ruleLabelTop);
            ruleNameTextBox.Location = new Point((backgroundPanel.Width - ruleNameTextBox.Width -
                layoutMetrics.MicroGap), enableRuleCheckBox.Bottom +
                layoutMetrics.MicroGap);
            protocoLabel.Location = new Point(enableRuleCheckBox.Left, ruleNameTextBox.Bottom +
                layoutMetrics.MicroGap + ruleLabelTop);
            protocolComboBox.Location = new Point(ruleNameTextBox.Left, ruleNameTextBox.Bottom +
                layoutMetrics.MicroGap);
            directionLabel.Location = new Point(enableRuleCheckBox.Left, protocolComboBox.Bottom +
                layoutMetrics.MicroGap + ruleLabelTop);
            directionComboBox.Location = new Point(ruleNameTextBox.Left, protocolComboBox.Bottom +
                layoutMetrics.MicroGap);
            portsLabel.Location = new Point(enableRuleCheckBox.Left, directionComboBox.Bottom +
                layoutMetrics.MicroGap + ruleLabelTop);
            endPortTextBox.Location = new Point(directionComboBox.Right - endPortTextBox.Width,
                directionComboBox.Bottom + layoutMetrics.MicroGap);
            hyphenLabel.Location = new Point(endPortTextBox.Left - TextBoxMarginMediumInPixels - hyphenLabel.Width, portsLabel.Top);
            startPortTextBox.Location = new Point(ruleNameTextBox.Left, endPortTextBox.Top);
        }

        /// <summary>
        /// Each label is stacked above its field at the left margin. The port row is start box,
        /// hyphen and end box from the left, with the hyphen centred vertically against the start
        /// box.
        /// </summary>
        private void SetLocationsVerticalLayout()
        {
            ruleNameLabel.Location = new Point(enableRuleCheckBox.Left, enableRuleCheckBox.Bottom +
                layoutMetrics.MicroGap);
            ruleNameTextBox.Location = new Point(enableRuleCheckBox.Left, ruleNameLabel.Bottom);
            protocoLabel.Location = new Point(enableRuleCheckBox.Left, ruleNameTextBox.Bottom +
                layoutMetrics.MicroGap);
            protocolComboBox.Location = new Point(enableRuleCheckBox.Left, protocoLabel.Bottom);
            directionLabel.Location = new Point(enableRuleCheckBox.Left, protocolComboBox.Bottom +
                layoutMetrics.MicroGap);
            directionComboBox.Location = new Point(enableRuleCheckBox.Left, directionLabel.Bottom);
            portsLabel.Location = new Point(enableRuleCheckBox.Left, directionComboBox.Bottom +
                layoutMetrics.MicroGap);
            startPortTextBox.Location = new Point(enableRuleCheckBox.Left, portsLabel.Bottom);
            int textBoxPortVerticalMiddclePosition = startPortTextBox.Height / 2 - hyphenLabel.Height / 2;
            hyphenLabel.Location = new Point(startPortTextBox.Right + TextBoxMarginMediumInPixels,
                startPortTextBox.Top + textBoxPortVerticalMiddclePosition);
            endPortTextBox.Location = new Point(hyphenLabel.Right + TextBoxMarginMediumInPixels,
                startPortTextBox.Top);
        }

        /// <summary>
        /// Rebuilds the header and background bitmaps at the current sizes, so it runs on resize
        /// only. The transparent controls all share one background bitmap as their parent image.
        /// </summary>
        private void SetBackgroudImages()
        {
            formHeader.BackgroundImage = imageSource.GetBitmap(ImageKind.Header, formHeader.Size);
            Bitmap background = renderer.GetBitmap(ImageKind.Background, panel.Size);
            backgroundPanel.ParentBackgroundImage =
                enableRuleCheckBox.ParentBackgroundImage = ruleNameLabel.ParentBackgroundImage = protocoLabel.ParentBackgroundImage =
                directionLabel.ParentBackgroundImage = portsLabel.ParentBackgroundImage = hyphenLabel.ParentBackgroundImage =
                background;
        }

        /// <summary>
        /// A null position from the metrics clears the header text instead of showing it misplaced.
        /// </summary>
        private void SetHeaderProductNameTextPosition()
        {
            string headerText = Localizer.GetText("F.FirewallRuleEdit.FirewallRuleEdit");
            Point? location = layoutMetrics.CalculateTextPosition(headerText, formHeader.Font);
            if (location != null)
            {
                formHeader.Text = headerText;
                formHeader.TextPosition = location.Value;
            }
            else
            {
                formHeader.Text = null;
            }
        }

        #region Dispose

        /// <summary>
        /// Disposable children are released only on an explicit dispose, while the injected
        /// references are dropped either way. The finally block ensures the base form is always
        /// disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!isDisposed)
            {
                disposed = true;

                // Dispose objects which needs disposing and perform other cleaning tasks
                try
                {
                    if (disposing)
                    {
                        if (components != null)
                        {
                            components.Dispose();
                            components = null;
                    
                        }

                        if (inputPanel != null)
                        {
                            inputPanel.Dispose();
                            inputPanel = null;
                        }
                    }
                    renderer = null;
                    themeColors = null;
                    imageSource = null;

                    isDisposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        /// <summary>
        /// The positions and sizes set here are overwritten by Initialize and SetLocationAndHeight.
        /// Both port boxes share the select-on-focus, digit filter and max-value handlers, but the
        /// end box has its own LostFocus handler for scroll wrapping.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new MainMenu();
            this.menuItemDone = new MenuItem();
            this.menuItemCancel = new MenuItem();
            this.panel = new Panel();
            this.hyphenLabel = new TransparentLabel();
            this.directionComboBox = new JalviBex.Controls.ComboBox();
            this.protocolComboBox = new JalviBex.Controls.ComboBox();
            this.startPortTextBox = new CustomTextBox();
            this.endPortTextBox = new CustomTextBox();
            this.ruleNameTextBox = new CustomTextBox();
            this.directionLabel = new TransparentLabel();
            this.portsLabel = new TransparentLabel();
            this.protocoLabel = new TransparentLabel();
            this.ruleNameLabel = new TransparentLabel();
            this.enableRuleCheckBox = new JalviBex.Controls.CheckBox();
            this.backgroundPanel = new BackgroundPanel();
            this.formHeader = new FormHeader();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.menuItemDone);
            this.mainMenu.MenuItems.Add(this.menuItemCancel);
            // 
            // menuItemDone
            // 
            this.menuItemDone.Text = "";
            // 
            // menuItemCancel
            // 
            this.menuItemCancel.Text = "";
            // 
            // panel
            // 
            this.panel.AutoScroll = true;
            this.panel.Controls.Add(this.hyphenLabel);
            this.panel.Controls.Add(this.directionComboBox);
            this.panel.Controls.Add(this.protocolComboBox);
            this.panel.Controls.Add(this.startPortTextBox);
            this.panel.Controls.Add(this.endPortTextBox);
            this.panel.Controls.Add(this.ruleNameTextBox);
            this.panel.Controls.Add(this.directionLabel);
            this.panel.Controls.Add(this.portsLabel);
            this.panel.Controls.Add(this.protocoLabel);
            this.panel.Controls.Add(this.ruleNameLabel);
            this.panel.Controls.Add(this.enableRuleCheckBox);
            this.panel.Controls.Add(this.backgroundPanel);
            this.panel.Dock = DockStyle.Top;
            this.panel.Location = new Point(0, 51);
            this.panel.Name = "panel";
            this.panel.Size = new Size(240, 217);
            // 
            // hyphenLabel
            // 
            this.hyphenLabel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.hyphenLabel.DisabledControlTextColor = Color.Gray;
            this.hyphenLabel.Location = new Point(164, 122);
            this.hyphenLabel.Name = "hyphenLabel";
            this.hyphenLabel.Size = new Size(10, 21);
            this.hyphenLabel.TabStop = false;
            this.hyphenLabel.Text = "-";
            this.hyphenLabel.TextAlign = ContentAlignment.TopLeft;
            this.hyphenLabel.WordWrap = false;
            // 
            // directionComboBox
            // 
            this.directionComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.directionComboBox.Location = new Point(120, 94);
            this.directionComboBox.Name = "directionComboBox";
            this.directionComboBox.Size = new Size(110, 22);
            this.directionComboBox.TabIndex = 3;
            // 
            // protocolComboBox
            // 
            this.protocolComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.protocolComboBox.Location = new Point(120, 65);
            this.protocolComboBox.Name = "protocolComboBox";
            this.protocolComboBox.Size = new Size(110, 22);
            this.protocolComboBox.TabIndex = 2;
            // 
            // startPortTextBox
            // 
            this.startPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.startPortTextBox.Location = new Point(120, 122);
            this.startPortTextBox.Name = "startPortTextBox";
            this.startPortTextBox.Size = new Size(38, 21);
            this.startPortTextBox.TabIndex = 4;
            this.startPortTextBox.GotFocus += new EventHandler(this.OnGotFocusSelectText);
            this.startPortTextBox.LostFocus += new EventHandler(this.OnLostFocusSynchronizeStartPorts);
            this.startPortTextBox.TextChanged += new EventHandler(this.OnStartPortTextChangedValidateMaxValue);
            this.startPortTextBox.KeyPress += new KeyPressEventHandler(this.OnKeyPressRestrictNumber);
            // 
            // endPortTextBox
            // 
            this.endPortTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.endPortTextBox.Location = new Point(180, 122);
            this.endPortTextBox.Name = "endPortTextBox";
            this.endPortTextBox.Size = new Size(50, 21);
            this.endPortTextBox.TabIndex = 5;
            this.endPortTextBox.GotFocus += new EventHandler(this.OnGotFocusSelectText);
            this.endPortTextBox.LostFocus += new EventHandler(this.OnEndPortLostFocus);
            this.endPortTextBox.TextChanged += new EventHandler(this.OnStartPortTextChangedValidateMaxValue);
            this.endPortTextBox.KeyPress += new KeyPressEventHandler(this.OnKeyPressRestrictNumber);
            // 
            // ruleNameTextBox
            // 
            this.ruleNameTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.ruleNameTextBox.Location = new Point(120, 33);
            this.ruleNameTextBox.Name = "ruleNameTextBox";
            this.ruleNameTextBox.Size = new Size(110, 21);
            this.ruleNameTextBox.TabIndex = 1;
            // 
            // directionLabel
            // 
            this.directionLabel.DisabledControlTextColor = Color.Gray;
            this.directionLabel.Location = new Point(3, 93);
            this.directionLabel.Name = "directionLabel";
            this.directionLabel.Size = new Size(110, 21);
            this.directionLabel.TabStop = false;
            this.directionLabel.TextAlign = ContentAlignment.TopLeft;
            this.directionLabel.WordWrap = false;
            // 
            // portsLabel
            // 
            this.portsLabel.DisabledControlTextColor = Color.Gray;
            this.portsLabel.Location = new Point(3, 122);
            this.portsLabel.Name = "portsLabel";
            this.portsLabel.Size = new Size(110, 21);
            this.portsLabel.TabStop = false;
            this.portsLabel.TextAlign = ContentAlignment.TopLeft;
            this.portsLabel.WordWrap = false;
            // 
            // protocoLabel
            // 
            this.protocoLabel.DisabledControlTextColor = Color.Gray;
            this.protocoLabel.Location = new Point(3, 66);
            this.protocoLabel.Name = "protocoLabel";
            this.protocoLabel.Size = new Size(110, 21);
            this.protocoLabel.TabStop = false;
            this.protocoLabel.TextAlign = ContentAlignment.TopLeft;
            this.protocoLabel.WordWrap = false;
            // 
            // ruleNameLabel
            // 
            this.ruleNameLabel.DisabledControlTextColor = Color.Gray;
            this.ruleNameLabel.Location = new Point(3, 33);
            this.ruleNameLabel.Name = "ruleNameLabel";
            this.ruleNameLabel.Size = new Size(110, 21);
            this.ruleNameLabel.TabStop = false;
            this.ruleNameLabel.TextAlign = ContentAlignment.TopLeft;
            this.ruleNameLabel.WordWrap = false;
            // 
            // enableRuleCheckBox
            // 
            this.enableRuleCheckBox.Checked = false;
            this.enableRuleCheckBox.HighlightColor = SystemColors.Highlight;
            this.enableRuleCheckBox.Location = new Point(3, 6);
            this.enableRuleCheckBox.Name = "enableRuleCheckBox";
            this.enableRuleCheckBox.Opacity = 255;
            this.enableRuleCheckBox.Size = new Size(110, 21);
            this.enableRuleCheckBox.TabIndex = 0;
            this.enableRuleCheckBox.KeyDown += new KeyEventHandler(this.OnUpKey);
            // 
            // backgroundPanel
            // 
            this.backgroundPanel.BackColor = Color.FromArgb(192, 255, 192);
            this.backgroundPanel.Dock = DockStyle.Top;
            this.backgroundPanel.EdgeWidth = 1;
            this.backgroundPanel.Location = new Point(0, 0);
            this.backgroundPanel.Name = "backgroundPanel";
            this.backgroundPanel.Size = new Size(240, 217);
            // 
            // formHeader
            // 
            this.formHeader.BackColor = Color.FromArgb(192, 224, 255);
            this.formHeader.Dock = DockStyle.Top;
            this.formHeader.Location = new Point(0, 0);
            this.formHeader.LogoPosition = new Point(0, 0);
            this.formHeader.Name = "formHeader";
            this.formHeader.ProductNamePosition = new Point(0, 0);
            this.formHeader.Size = new Size(240, 51);
            this.formHeader.TabStop = false;
            this.formHeader.Text = "formHeader1";
            this.formHeader.TextPosition = new Point(0, 0);
            // 
            // FirewallRuleEditView
            // 
            this.AutoScaleMode = AutoScaleMode.None;
            this.ClientSize = new Size(240, 268);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.formHeader);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FirewallRuleEditView";
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
