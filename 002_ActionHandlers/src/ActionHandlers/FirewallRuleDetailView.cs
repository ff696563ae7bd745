/*
 * Windows Forms dialog showing one firewall rule: a themed header, a check box that toggles the
 * rule, and a word-wrapped label describing its protocol, ports, direction and any conditional
 * connection, all inside a scrollable panel. The constructor creates a FirewallRuleController with
 * itself as the view, builds and styles the controls, and adds a Done menu item off smartphones.
 * It then fills the check box and text, and only afterwards sets constructed, which gates the
 * resize and key handlers. On close the controller saves the check box state. Layout and bitmaps
 * are rebuilt only when the form size actually changes.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.Text;

using App.Device;
using App.Platform;
using App.Shell;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Localizer = Common.LocalizedText;
using Platform2;

namespace ActionHandlers
{
    /// <summary>
    /// Firewall rule view.
    /// </summary>
    public class FirewallRuleDetailView : System.Windows.Forms.Form, IScanSource, IEnablable
    {
        #region Fields
        /// <summary>
        /// Presenter that handles this view.
        /// </summary>
        private IRetryable controller;

        /// <summary>
        /// <see cref="IRenderer"/> that will provide all the needed graphics resources.
        /// </summary>
        private IRenderer renderer;

        /// <summary>
        /// Image cache.
        /// </summary>
        private IImageSource imageSource;

        /// <summary>
        /// Colors from Theming Drawing API.
        /// </summary>
        private IThemeColors themeColors;

        /// <summary>
        /// Device specific settings.
        /// </summary>
        private ILayoutMetrics layoutMetrics;

        /// <summary>
        /// Most recent form size.
        /// </summary>
        private Size lastSize;

        /// <summary>
        /// Disposed.
        /// </summary>
        private bool disposed = false;

        /// <summary>
        /// Disposing.
        /// </summary>
        private bool isDisposing;

        /// <summary>
        /// Constructed.
        /// </summary>
        private bool constructed = false;
        #endregion

        #region Controls
        /// <summary>
        /// Container for this component.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Handles the menu.
        /// </summary>
        private System.Windows.Forms.MainMenu mainMenu;

        /// <summary>
        /// Application header.
        /// </summary>
        private FormHeader formHeader;

        /// <summary>
        /// Background panel.
        /// </summary>
        private BackgroundPanel backgroundPanel;

        /// <summary>
        /// Label for rule description.
        /// </summary>
        private TransparentLabel textLabel;

        /// <summary>
        /// Scrollable panel.
        /// </summary>
        private System.Windows.Forms.Panel panel;

        /// <summary>
        /// Done button.
        /// </summary>
        private System.Windows.Forms.MenuItem doneMenuItem;

        /// <summary>
        /// Check box used to enable and disable the rule.
        /// </summary>
        private CheckBox checkBox;
        #endregion

        #region Properties
        /// <summary>
        /// Gets whether rule is enabled.
        /// </summary>
        public bool IsEnabled()
        {
            // The controller reads this when the form closes to decide whether the rule's state
            // changed.
            return this.checkBox.Checked;
        }

        /// <summary>
        /// Sets whether rule is enabled.
        /// </summary>
        public void SetEnabled(bool enabled)
        {
            this.checkBox.Checked = enabled;
        }

        /// <summary>
        /// Gets the protection feature this view belongs to.
        /// </summary>
        public ProtectionFeature Kind
        {
            get
            {
                // Always reports the same fixed value, whatever rule is shown.
                return ProtectionFeature.Enabled;
            }
        }
        #endregion

        /// <summary>
        /// <see cref="FirewallRuleDetailView"/>
        /// </summary>
        public FirewallRuleDetailView(IRenderer renderer, IImageSource imageSource, IThemeColors themeColors, ILayoutMetrics layoutMetrics, IConfiguration rule, String groupId)
        {
            // The controller is created before the controls exist. That is acceptable because it
            // reads the check box only later, on close or on a Done click.
            this.controller = new FirewallRuleController(this, layoutMetrics, groupId, rule);
            this.renderer = renderer;
            this.imageSource = imageSource;
            this.themeColors = themeColors;
            this.layoutMetrics = layoutMetrics;

            InitializeComponent();
            // Must follow InitializeComponent, since it sets fonts, colors and text on the
            // controls that method creates.
            this.SetDrawingProperties();
            // The Done menu item exists only on non-smartphone platforms. On smartphones the form
            // is closed by other means, and doneMenuItem stays null.
            if (!PlatformInfo.IsSmartphone())
            {
                this.doneMenuItem = new System.Windows.Forms.MenuItem();
                this.doneMenuItem.Text = Localizer.GetText("F.Settings.Firewall.Done");
                this.mainMenu.MenuItems.Add(doneMenuItem);
                this.doneMenuItem.Click += new System.EventHandler(this.DoneMenuItem_Click);
            }

            // Starting the check box at the rule's own state means an untouched close finds no
            // difference and saves nothing.
            this.checkBox.Checked = rule.IsEnabled;
            // Building the text calls GetRules, which queries the Dispatcher during construction.
            this.textLabel.Text = FormatRuleText(rule);
            // Set last, so resize and key events raised while the form is still being built are
            // ignored.
            this.constructed = true;
        }

        #region MainView methods
        /// <summary>
        /// <see cref="EventHandler"/>
        /// </summary>
        protected override void OnClosed(System.EventArgs e)
        {
            try
            {
                // The save runs in try so base.OnClosed still runs if it throws; the exception
                // still propagates afterwards.
                this.controller.SaveEnabledState();
            }
            finally
            {
                base.OnClosed(e);
            }
        }

        /// <summary>
        /// <see cref="EventHandler"/>
        /// </summary>
        protected override void OnLoad(System.EventArgs e)
        {
            // Skips load work once Dispose has started.
            if (isDisposing) return;

            try
            {
                this.MinimizeBox = false;
            }
            finally
            {
                base.OnLoad(e);
            }
        }

        /// <summary>
        /// <see cref="EventHandler"/>
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            if (isDisposing || !constructed) return;
            // An unchanged size only forwards to the base handler, avoiding a rebuild of layout
            // and background bitmaps.
            if (Size == lastSize)
            {
                base.OnResize(e);
                return;
            }

            try
            {
                // The order matters: ResizeControls sets the header height that
                // SetHeaderBackground uses for the header bitmap size, and FitTitle then positions
                // the title.
                lastSize = Size;
                this.ResizeControls();
                this.SetHeaderBackground();
                this.FitTitle();
            }
            finally
            {
                base.OnResize(e);
            }
        }

        /// <summary>
        /// <see cref="KeyEventArgs"/>
        /// </summary>
        protected override void OnKeyUp(System.Windows.Forms.KeyEventArgs e)
        {
            if (isDisposing || !constructed) return;

            try
            {
                // AutoScrollPosition reads back as negative offsets but is set with positive ones,
                // hence the negation. For example, if the panel is scrolled 40 down, Y reads -40,
                // and Up sets 40 - 16 = 24, moving 16 pixels toward the top.
                if (e.KeyCode == System.Windows.Forms.Keys.Up) this.panel.AutoScrollPosition = new System.Drawing.Point(-this.panel.AutoScrollPosition.X, -this.panel.AutoScrollPosition.Y - 16);
                if (e.KeyCode == System.Windows.Forms.Keys.Down) this.panel.AutoScrollPosition = new System.Drawing.Point(-this.panel.AutoScrollPosition.X, -this.panel.AutoScrollPosition.Y + 16);
            }

            finally
            {
                base.OnKeyUp(e);
            }
        }
        #endregion

        #region Functions
        /// <summary>
        /// Handles the menu item.
        /// </summary>
        private void DoneMenuItem_Click(object sender, System.EventArgs e)
        {
            // Goes through the controller, which calls CloseView back on this form. Close then
            // raises OnClosed, where the state is saved.
            this.controller.RequestClose();
        }

        /// <summary>
        /// Set the drawing properties and dimensions.
        /// </summary>
        private void SetDrawingProperties()
        {
            this.formHeader.Font = this.layoutMetrics.GetRegularFont;
            this.formHeader.ForeColor = this.themeColors.LightTextColor();
            this.formHeader.Text = Localizer.GetText("F.FirewallRuleEdit.FirewallRuleEdit");
            this.backgroundPanel.BackColor = this.themeColors.PanelColor();
            // The theme opacity is narrowed to a byte for each control that takes it.
            this.backgroundPanel.Opacity = (byte)this.themeColors.Opacity();
            this.textLabel.Opacity = (byte)this.themeColors.Opacity();
            this.textLabel.BackColor = this.themeColors.PanelColor();
            this.textLabel.Font = this.layoutMetrics.GetRegularFont;
            this.textLabel.ForeColor = this.themeColors.ShadowColor();
            this.checkBox.Opacity = (byte)this.themeColors.Opacity();
            // The check box sits at the top-left of the background panel, inset by HeaderPadding
            // on both axes.
            this.checkBox.Location = new Point(this.layoutMetrics.HeaderPadding, this.layoutMetrics.HeaderPadding);
            this.checkBox.BackColor = this.themeColors.PanelColor();
            this.checkBox.Font = this.layoutMetrics.GetRegularFont;
            this.checkBox.ForeColor = this.themeColors.ShadowColor();
            this.checkBox.Text = Localizer.GetText("F.FirewallRuleEdit.EnableRule");
        }

        /// <summary>
        /// Resize the drawing properties.
        /// </summary>
        private void ResizeControls()
        {
            this.formHeader.Height = this.layoutMetrics.BarHeight;
            // Both label and check box wrap to the form width minus padding on each side. For
            // example, width 240 with padding 8 gives 224.
            this.textLabel.ResizeToTextSize(this.Width - 2 * this.layoutMetrics.HeaderPadding);
            this.checkBox.ResizeToCheckBoxSize(this.Width - 2 * this.layoutMetrics.HeaderPadding);
            this.textLabel.WordWrap = true;

            // The panel stretches from its top edge down to the bottom of the form.
            this.panel.Height = this.Height - this.panel.Top;
            // When the panel is taller than the content (label + check box + two paddings), the
            // background simply fills the panel. Otherwise the background grows to the content
            // height so the panel can scroll, and the scroll is reset to the top. For example,
            // content 150 + 30 + 16 = 196 in a 210 panel gives a 210 background.
            if (this.panel.Height > this.textLabel.Height + this.checkBox.Height + 2 * this.layoutMetrics.HeaderPadding)
                this.backgroundPanel.Height = this.panel.Height;
            else
            {
                this.backgroundPanel.Height = this.textLabel.Height + this.checkBox.Height + 2 * this.layoutMetrics.HeaderPadding;
                this.panel.AutoScrollPosition = new System.Drawing.Point(0, 0);
            }

            // One background bitmap, sized to the visible panel, is shared by the panel, label and
            // check box so their transparent drawing matches.
            this.backgroundPanel.ParentBackgroundImage = (Image)this.renderer.GetBitmap(ImageKind.Background, this.panel.Size);
            this.textLabel.ParentBackgroundImage = this.backgroundPanel.ParentBackgroundImage;
            this.checkBox.ParentBackgroundImage = this.backgroundPanel.ParentBackgroundImage;
            // Placed after the check box is resized, so the label starts MicroGap below the check
            // box's new bottom edge.
            this.textLabel.Location = new Point(this.layoutMetrics.HeaderPadding, this.checkBox.Bottom + this.layoutMetrics.MicroGap);
        }

        /// <summary>
        /// Format rule text.
        /// </summary>
        private String FormatRuleText(IConfiguration rule)
        {
            // The text is the rule name, a blank line, then the formatted rule entries.
            StringBuilder text = new StringBuilder();
            text.Append(rule.Name);
            text.Append("\r\n");
            text.Append("\r\n");

            foreach (DeviceInfo ci in this.controller.GetRules())
            {
                // Items marked Hidden are skipped entirely.
                if ((ci.Station & AccessFlags.Hidden) != AccessFlags.Hidden)
                {
                    // For category 0 the loop returns at the first non-hidden item, but it formats
                    // the passed rule, not that item. If every item is hidden or the list is
                    // empty, only the name is returned.
                    if (rule.Category == 0)
                    {
                        if ((rule.Zone & ScanFlags.Conditional) == ScanFlags.Conditional)
                            text.Append(FormatConditionText(rule));
                        text.Append(FormatProtocolText(rule));
                        return text.ToString();
                    }
                    else
                    {
                        // For other categories, every visible item of the same category is
                        // appended, each followed by a blank line.
                        if (ci.Category == rule.Category)
                        {
                            if ((ci.Zone & ScanFlags.Conditional) == ScanFlags.Conditional)
                                text.Append(FormatConditionText(ci));
                            text.Append(FormatProtocolText(ci));
                            text.Append("\r\n");
                            text.Append("\r\n");
                        }
                    }
                }
            }

            return text.ToString();
        }

        /// <summary>
        /// Produces three lines: protocol, port (or port range), and direction. The cast to
        /// DeviceInfo throws InvalidCastException if the rule is another IConfiguration type.
        /// </summary>
        private static String FormatProtocolText(IConfiguration rule)
        {
            StringBuilder text = new StringBuilder();
            text.Append(Localizer.GetText("F.FirewallRuleEdit.Protocol"));
            text.Append(" ");
            text.Append(rule.Kind);
            text.Append(" ");
            text.Append("\r\n");
            text.Append(FormatPort((DeviceInfo)rule));
            text.Append("\r\n");
            text.Append(Localizer.GetText("F.FirewallRuleEdit.Direction"));
            text.Append(" ");
            text.Append(rule.Tier);
            return text.ToString();
        }

        /// <summary>
        /// Formats the connection condition of a rule.
        /// </summary>
        private static String FormatConditionText(IConfiguration localRule)
        {
            // The condition block names the required protocol (BackupKind) and port from the
            // Depth/Width fields, followed by the allow-connection line.
            StringBuilder str = new StringBuilder();
            str.Append(Localizer.GetText("F.FirewallRuleEdit.IfConnectionExists"));
            str.Append("\r\n");
            str.Append(Localizer.GetText("F.FirewallRuleEdit.Protocol"));
            str.Append(" ");
            str.Append(localRule.BackupKind);
            str.Append("\r\n");
            str.Append(FormatConditionPort(localRule));
            str.Append("\r\n");
            str.Append("\r\n");
            str.Append(Localizer.GetText("F.FirewallRuleEdit.ThenAllowConnection"));
            str.Append("\r\n");
            return str.ToString();
        }

        #region Genenerate Strings
        private static String FormatPort(IConfiguration localFilter)
        {
            // Handle 4 formats Version and Revision as the two ends of a range through the
            // localized PortRange pattern under Localizer.Culture. The digits themselves use the
            // invariant culture.
            if (localFilter.Handle == 4)
            {
                return Localizer.GetText("F.FirewallCustomRules.Port") + String.Format(Localizer.Culture, Localizer.GetText("F.FirewallCustomRules.PortRange"),
                        new object[] {
                            localFilter.Version.ToString("D", CultureInfo.InvariantCulture),
                            localFilter.Revision.ToString("D", CultureInfo.InvariantCulture)});
            }

            // Version 0 is shown as the localized "All" rather than as a number.
            if (localFilter.Version == 0) return Localizer.GetText("F.FirewallCustomRules.Port") + Localizer.GetText("F.FirewallCustomRules.All");
            return Localizer.GetText("F.FirewallCustomRules.Port") + localFilter.Version.ToString("D", CultureInfo.InvariantCulture);
        }

        private static String FormatConditionPort(IConfiguration localFilter)
        {
            // Same range handling as FormatPort but on Depth and Width. There is no "All" case
            // here, so a Depth of 0 prints as 0.
            if (localFilter.Handle == 4)
            {
                return Localizer.GetText("F.FirewallCustomRules.Port") + String.Format(Localizer.Culture, Localizer.GetText("F.FirewallCustomRules.PortRange"),
                        new object[] {
                            localFilter.Depth.ToString("D", CultureInfo.InvariantCulture),
                            localFilter.Width.ToString("D", CultureInfo.InvariantCulture)});
            }

            return Localizer.GetText("F.FirewallCustomRules.Port") + localFilter.Depth.ToString("D", CultureInfo.InvariantCulture);
        }
        #endregion

        /// <summary>
        /// Set the <see cref="FormHeader"/> bitmap.
        /// </summary>
        private void SetHeaderBackground()
        {
            // The header bitmap is requested at the header's current size, which ResizeControls
            // has just set.
            this.formHeader.BackgroundImage = (Image)this.imageSource.GetBitmap(ImageKind.Header, this.formHeader.Size);
        }

        /// <summary>
        /// Determine how to fit the text to the title bar.
        /// </summary>
        private void FitTitle()
        {
            Point? titlePosition = layoutMetrics.CalculateTextPosition(this.formHeader.Text, this.formHeader.Font);
            // A null position means the title cannot be placed, so the header text is cleared
            // instead.
            if (titlePosition == null) this.formHeader.Text = null;
            else this.formHeader.TextPosition = (Point)titlePosition;
        }

        /// <summary>
        /// <see cref="Dispose(bool)"/>
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // The disposed flag makes repeated Dispose calls no-ops. isDisposing is raised first
            // so OnLoad, OnResize and OnKeyUp return early during teardown.
            if (!this.disposed)
            {
                isDisposing = true;

                try
                {
                    if (disposing)
                    {
                        if (components != null)
                        {
                            this.components.Dispose();
                            components = null;
                        }
                    }

                    this.disposed = true;
                }
                finally
                {
                    // Base disposal runs even if releasing components throws.
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Builds the UI.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
            this.backgroundPanel = new JalviBex.Controls.BackgroundPanel();
            this.textLabel = new JalviBex.Controls.TransparentLabel();
            this.panel = new System.Windows.Forms.Panel();
            this.checkBox = new JalviBex.Controls.CheckBox();
            this.backgroundPanel.SuspendLayout();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            this.formHeader.BackColor = System.Drawing.Color.FromArgb(192, 224, 255);
            this.formHeader.BackgroundImage = null;
            this.formHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.formHeader.ForeColor = System.Drawing.SystemColors.Window;
            this.formHeader.Location = new System.Drawing.Point(0, 0);
            this.formHeader.Logo = null;
            this.formHeader.LogoPosition = new System.Drawing.Point(0, 0);
            this.formHeader.Name = "formHeader";
            this.formHeader.ProductName = null;
            this.formHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
            this.formHeader.Size = new System.Drawing.Size(240, 56);
            this.formHeader.TabIndex = 0;
            this.formHeader.TabStop = false;
            this.formHeader.Text = "Firewall rule details";
            this.formHeader.TextPosition = new System.Drawing.Point(64, 30);
            this.backgroundPanel.BackColor = System.Drawing.Color.White;
            this.backgroundPanel.Controls.Add(this.checkBox);
            this.backgroundPanel.Dock = System.Windows.Forms.DockStyle.Top;
            this.backgroundPanel.EdgeWidth = 1;
            this.backgroundPanel.Location = new System.Drawing.Point(0, 0);
            this.backgroundPanel.Name = "backgroundPanel";
            this.backgroundPanel.ParentBackgroundImage = null;
            this.backgroundPanel.Size = new System.Drawing.Size(240, 191);
            this.textLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.textLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
            this.textLabel.Location = new System.Drawing.Point(3, 16);
            this.textLabel.Name = "textLabel";
            this.textLabel.ParentBackgroundImage = null;
            this.textLabel.Size = new System.Drawing.Size(195, 163);
            this.textLabel.TabIndex = 2;
            this.textLabel.TabStop = false;
            this.textLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
            this.textLabel.WordWrap = false;
            this.panel.AutoScroll = true;
            this.panel.Controls.Add(this.textLabel);
            this.panel.Controls.Add(this.backgroundPanel);
            this.panel.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel.Location = new System.Drawing.Point(0, 56);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(240, 201);
            this.checkBox.Checked = false;
            this.checkBox.HighlightColor = System.Drawing.SystemColors.Highlight;
            this.checkBox.Location = new System.Drawing.Point(17, 16);
            this.checkBox.Name = "checkBox";
            this.checkBox.Opacity = ((byte)(255));
            this.checkBox.ParentBackgroundImage = null;
            this.checkBox.Size = new System.Drawing.Size(150, 150);
            this.checkBox.TabIndex = 0;
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.ClientSize = new System.Drawing.Size(240, 266);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.formHeader);
            this.KeyPreview = true;
            this.Menu = this.mainMenu;
            this.Name = "FirewallRuleDetailView";
            this.backgroundPanel.ResumeLayout(false);
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        /// <summary>
        /// Explicit interface member, reachable only through IEnablable, which the controller uses
        /// in RequestClose.
        /// </summary>
        void IEnablable.CloseView()
        {
            this.Close();
        }
    }
}
