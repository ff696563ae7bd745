/*
 * Shows the firewall rules of one profile as a themed list and forwards menu actions to a rules
 * presenter. The presenter calls back through the IFocusable members to confirm prompts, reload
 * the list and close the form. The constructor builds the controls, creates the presenter and then
 * fills the list, so every later read of the rules goes through the presenter's collection. Each
 * list item carries its rule number as its Id, and the menu handlers hand that Id back to the
 * presenter. Form events reload the list when the collection is flagged modified and offer a save
 * on close.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using JalviBex.Mobile.AntiVirus;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Controls.Drawing;
using App.Platform;
using App.Shell;
using App.Device;
using Model;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
    public class RulesView : Form, IScanSource, IFocusable
    {
        IRenderer renderer;
        IImageSource imageSource;
        IThemeColors colors;
        ILayoutMetrics metrics;
        IBackgroundWorker presenter;
        /// <summary>
        /// isDisposing makes the form event handlers return early during teardown; isInitialized
        /// keeps OnResize idle until the constructor has finished.
        /// </summary>
        bool isDisposing, isInitialized, isDisposed;
        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu;
        private MenuItem doneMenuItem;
        private MenuItem menuMenuItem;
        private MenuItem addRuleMenuItem;
        private MenuItem addTriggerRuleMenuItem;
        private MenuItem removeRuleMenuItem;
        private MenuItem resetRulesMenuItem;
        private FormHeader formHeader;
        private Panel panel;
        private MenuItem editMenuItem;
        private JalviBex.Controls.MobileSecurity.ListView listView;
        private MenuItem toggleMenuItem;
        public override bool Focused { get { return base.Focused; } }
        /// <summary>
        /// Last size handled by OnResize; an unchanged size skips rebuilding the header and
        /// background bitmaps.
        /// </summary>
        Size lastSize = new Size();
        /// <summary>
        /// Order matters: controls must exist before Methods styles them, and the presenter must
        /// exist before Methods calls ReloadRules, which reads its rules.
        /// </summary>
        public RulesView(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics, string profileName)
        {
            this.imageSource = imageSource;
            this.colors = colors;
            this.renderer = renderer;
            this.metrics = metrics;
            InitializeComponent();
            // The rule-set id given to the presenter is metrics.MaxTextWidth.
            presenter = new RulesPresenter(this, profileName, metrics.MaxTextWidth);
            Methods();
            Localizer.LocalizeControls("F.FirewallCustomRules", this);
            Localizer.LocalizeMenus("F.FirewallCustomRules", menuMenuItem);
            isInitialized = true;
        }

        #region IScanSource Members

        public ProtectionFeature Kind
        {
            get { return ProtectionFeature.FirewallRules; }
        }

        #endregion

        #region IFocusable Members

        /// <summary>
        /// Yes/No prompt with Yes as the default button; the presenter saves only on Yes.
        /// </summary>
        public DialogResult ConfirmSaveChanges()
        {
            string message = Localizer.GetText("F.FirewallCustomRules.Save.Changes.Confirmation");
            string caption = this.renderer.GetString("FormTitle");
            DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            return result;
        }

        public DialogResult ConfirmResetChanges()
        {
            string message = Localizer.GetText("F.FirewallCustomRules.Reset.Confirmation");
            string caption = this.renderer.GetString("FormTitle");
            DialogResult result = MessageBox.Show(message, caption, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
            return result;
        }

        /// <summary>
        /// Rebuilds the list from scratch. Hidden rules are left out, each ungrouped rule gets its
        /// own item, and each category gets a single item taken from its first rule, showing that
        /// rule's enabled state. For rules A (no category) and B and C (same category), the list
        /// holds A and B. The previous focused index is restored by position, not by rule.
        /// </summary>
        public void ReloadRules()
        {
            int focusedIndex = listView.FocusedItemIndex;
            listView.Items.Clear();
            List<Sensitivity> addedCategories = new List<Sensitivity>();
            DeviceInfo rule;
            foreach (IConfiguration config in presenter.Rules) {
                rule = (DeviceInfo)config;
                if ((rule.Station & AccessFlags.Hidden) != AccessFlags.Hidden) {
                    if (rule.Category == Sensitivity.None) {
                        listView.Items.Add(this.CreateListItem(rule));
                        listView.Items[listView.Items.Count - 1].Enabled = rule.IsEnabled;
                    } else {
                        if (!addedCategories.Contains(rule.Category)) {
                            listView.Items.Add(this.CreateListItem(rule));
                            listView.Items[listView.Items.Count - 1].Enabled = rule.IsEnabled;
                            addedCategories.Add(rule.Category);
                        }
                    }
                }
            }

            listView.FocusedItemIndex = focusedIndex;
        }

        #endregion

        #region Form event handlers

        /// <summary>
        /// When the presenter finds no rules it has already closed the form, so focus is set only
        /// otherwise; base.OnLoad sits in finally so the Load event still fires if the presenter
        /// throws.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!isDisposing) {
                try {
                    if (presenter.EnsureRulesExist()) {
                        listView.FocusedItemIndex = 0;
                    }

                } finally {
                    base.OnLoad(e);
                }
            }
        }

        /// <summary>
        /// Rebuilds only when the collection is flagged modified, so changes that set the flag
        /// appear once this form is active again.
        /// </summary>
        protected override void OnActivated(EventArgs e)
        {
            if (isDisposing) {
                return;
            }

            try {
                if (presenter.Rules.IsModified) {
                    this.ReloadRules();
                }

            } finally {
                base.OnActivated(e);
            }
        }

        /// <summary>
        /// Sizes the header to the bar height, regenerates the header and list background bitmaps
        /// for the new sizes, then repositions the header text; base.OnResize runs in finally
        /// either way.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (isDisposing || !isInitialized) {
                return;
            }

            if (this.Size == lastSize) {
                base.OnResize(e);
                return;
            }

            lastSize = this.Size;
            try {
                formHeader.Height = metrics.BarHeight;
                formHeader.BackgroundImage = imageSource.GetBitmap(ImageKind.Header, new Size(this.ClientRectangle.Width, metrics.BarHeight));
                listView.ParentBackgroundImage = this.renderer.GetBitmap(ImageKind.Background, panel.Size);
                this.UpdateHeaderTextPosition();
            } finally {
                base.OnResize(e);
            }
        }

        /// <summary>
        /// Closing, including through CloseView, is where unsaved changes get their save prompt.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            try {
                presenter.PromptDiscardChanges();
            } finally {
                base.OnClosed(e);
            }
        }

        #endregion

        /// <summary>
        /// Applies theme colors and metrics to the list and header, loads the rules, sets the
        /// toggle text from the first item, then builds the soft-key menu for the platform.
        /// </summary>
        private void Methods()
        {
            MinimizeBox = false;
            menuMenuItem.Text = Localizer.GetText("B.Menu");
            listView.SelectedItemColor = colors.AccentColor();
            listView.SelectedItemTextColor = colors.HighlightColor();
            listView.UnselectedItemColor = colors.FrameColor();
            listView.UnselectedItemTextColor = colors.ShadowColor();
            listView.DimmedSelectedItemTextColor = colors.FocusColor();
            listView.DimmedUnselectedItemTextColor = colors.PressedColor();
            listView.DisabledItemBrightness = colors.ToolbarHeight();
            listView.Opacity = (byte)colors.Opacity();
            // Set list parameters
            listView.ItemHeight = metrics.ContentPadding;
            listView.ItemType = ItemType.ImageAndTwoText;
            listView.Font = metrics.GetRegularFont;
            listView.BoldFont = metrics.GetBoldFont;
            // Customize form header
            formHeader.Font = metrics.GetRegularFont;
            formHeader.ForeColor = colors.LightTextColor();
            this.ReloadRules();
            // With an empty list the toggle keeps its designer text.
            if (listView.Items.Count != 0)
            {
                if (listView.Items[0].Enabled) {
                    toggleMenuItem.Text = Localizer.GetText("F.FirewallCustomRules.Disable");
                }else {
                    toggleMenuItem.Text = Localizer.GetText("F.FirewallCustomRules.Enable");
                }
            }

            // Set menu for device
            if (!PlatformInfo.IsPocketPC()) {
                doneMenuItem.Text = Localizer.GetText("F.Settings.Firewall.Done");
                doneMenuItem.Click += new EventHandler(OnDoneClick);
            }else{
                menuMenuItem.MenuItems.Remove(toggleMenuItem);
                mainMenu.MenuItems.Clear();
                mainMenu.MenuItems.Add(toggleMenuItem);
                mainMenu.MenuItems.Add(menuMenuItem);
            }
        }
        /// <summary>
        /// When metrics give no position for the title in this font, the title text is cleared
        /// instead of placed.
        /// </summary>
        private void UpdateHeaderTextPosition()
        {
            Nullable<Point> tPosition = metrics.CalculateTextPosition(formHeader.Text, formHeader.Font);
            if (tPosition.HasValue) {
                formHeader.TextPosition = tPosition.Value;
            }else {
                formHeader.Text = null;
            }

        }

        /// <summary>
        /// A grouped rule's icon reflects the direction of its whole category; the item's Id is the
        /// rule number that the menu handlers pass back to the presenter.
        /// </summary>
        private JalviBex.Controls.ListViewItem CreateListItem(DeviceInfo rule)
        {
            FirewallDirection direction = rule.Tier;
            if (rule.Category != Sensitivity.None) {
                direction = this.GetGroupDirection(rule.Category, rule.Tier);
            } return new JalviBex.Controls.ListViewItem(rule.Number, this.GetDirectionIcon(direction), rule.Name, GetPortText(rule));
        }

        /// <summary>
        /// Returns GetBoth as soon as any rule in the category has a tier other than the given one,
        /// such as an incoming and an outgoing rule in one group; otherwise it returns the given
        /// direction.
        /// </summary>
        private FirewallDirection GetGroupDirection(Sensitivity category, FirewallDirection direction)
        {
            foreach (DeviceInfo rule in presenter.Rules) {
                if ((rule.Category == category) && direction != rule.Tier) {
                    return FirewallDirection.GetBoth;
                }
            } return direction;
        }

        /// <summary>
        /// Any direction other than incoming, outgoing or both also gets the bidirectional icon.
        /// </summary>
        private System.Drawing.Bitmap GetDirectionIcon(FirewallDirection direction)
        {
            if (direction == FirewallDirection.GetIncoming) {
                return imageSource.GetBitmap(ImageKind.IncomingRule, metrics.IconSize);
            }else if (direction == FirewallDirection.GetOutgoing) {
                return imageSource.GetBitmap(ImageKind.OutgoingRule, metrics.IconSize);
            }else if (direction == FirewallDirection.GetBoth) {
                return imageSource.GetBitmap(ImageKind.BidirectionalRule, metrics.IconSize);
            } return imageSource.GetBitmap(ImageKind.BidirectionalRule, metrics.IconSize);

        }

        /// <summary>
        /// Predefined rules show no port text. When Handle is 4 the text is the port label plus the
        /// localized range template filled with Version and Revision, such as 8080 and 8090;
        /// otherwise it is the label plus Version alone. The numbers use invariant digits, while
        /// the template is formatted with the localizer culture.
        /// </summary>
        private static string GetPortText(DeviceInfo rule)
        {
            if ((rule.Station & AccessFlags.Predefined) != AccessFlags.Predefined) {
                if ((rule.Kind != ErrorState.NotSet) || (rule.Kind != ErrorState.Invalid)) {
                    if (rule.Handle == 4) {
                        string portLabel = Localizer.GetText("F.FirewallCustomRules.Port");
                        CultureInfo culture = Localizer.Culture;
                        string rangeFormat = Localizer.GetText("F.FirewallCustomRules.PortRange");
                        object[] ports = new object[] {rule.Version.ToString("D", CultureInfo.InvariantCulture) , rule.Revision.ToString("D", CultureInfo.InvariantCulture)
                        };
                        return portLabel + string.Format(culture, rangeFormat, ports);
                    }else {
                        return Localizer.GetText("F.FirewallCustomRules.Port") + rule.Version.ToString("D", CultureInfo.InvariantCulture);
                    }
                }
            } return "";
        }

        #region Menu event handlers

        private void OnAddRuleClick(object sender, EventArgs e)
        {
            presenter.RequestAddRule();
        }

        private void OnDoneClick(object sender, EventArgs e)
        {
            presenter.RequestClose();
        }

        private void OnResetRulesClick(object sender, EventArgs e)
        {
            presenter.ResetProfile();
        }

        /// <summary>
        /// A focused index of -1 means no item is focused, so there is nothing to remove.
        /// </summary>
        private void OnRemoveRuleClick(object sender, EventArgs e)
        {
            if (listView.FocusedItemIndex == -1) {
                return;
            }
            presenter.RemoveRule(listView.Items[listView.FocusedItemIndex].Id);
        }

        private void OnAddTriggerRuleClick(object sender, EventArgs e)
        {
            presenter.RequestAddTriggerRule();
        }

        private void OnEditClick(object sender, EventArgs e)
        {
            if (listView.FocusedItemIndex == -1) {
                return;
            }
            presenter.RequestEditRule(listView.Items[listView.FocusedItemIndex].Id);
        }

        /// <summary>
        /// The item and menu text change only when the presenter found the rule. The list shows one
        /// item per category and the presenter flips the whole category, so updating the focused
        /// item is enough; Refresh repaints it.
        /// </summary>
        private void OnToggleEnabledClick(object sender, EventArgs e)
        {
            if (listView.FocusedItemIndex == -1) {
                return;
            }

            if (listView.Items[listView.FocusedItemIndex].Enabled) {
                if (presenter.SetRuleEnabled(listView.Items[listView.FocusedItemIndex].Id, false)) {
                    listView.Items[listView.FocusedItemIndex].Enabled = false;
                    toggleMenuItem.Text = Localizer.GetText("F.FirewallCustomRules.Enable");
                }
            } else {
                if (presenter.SetRuleEnabled(listView.Items[listView.FocusedItemIndex].Id, true)) {
                    listView.Items[listView.FocusedItemIndex].Enabled = true;
                    toggleMenuItem.Text = Localizer.GetText("F.FirewallCustomRules.Disable");
                }
            } this.listView.Refresh();
        }

        /// <summary>
        /// Finds the rule whose number matches the focused item's Id and mirrors it into the menu.
        /// Predefined rules cannot be removed, and the toggle text names the opposite of the rule's
        /// enabled state.
        /// </summary>
        private void OnFocusedItemChanged(object sender, EventArgs e)
        {
            if (listView.FocusedItemIndex < 0) {
                return;
            }
            foreach (IConfiguration config in presenter.Rules) {
                if (listView.Items[listView.FocusedItemIndex] != null) {
                    if (((DeviceInfo)config).Number == listView.Items[listView.FocusedItemIndex].Id) {
                        if ((((DeviceInfo)config).Station & AccessFlags.Predefined) == AccessFlags.Predefined) {
                            this.removeRuleMenuItem.Enabled = false;
                        }else {
                            this.removeRuleMenuItem.Enabled = true;
                        }
                        if (((DeviceInfo)config).IsEnabled) {
                            toggleMenuItem.Text = Localizer.GetText("F.FirewallCustomRules.Disable");
                        }else {
                            toggleMenuItem.Text = Localizer.GetText("F.FirewallCustomRules.Enable");
                        }
                        return;
                    }
                }
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// isDisposing is set first so event handlers raised during teardown return early. The
        /// presenter is disposed, which clears its rules, references are dropped, and base.Dispose
        /// runs in finally; isDisposed turns repeat calls into no-ops.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!isDisposed) {
                isDisposing = true;
                try {
                    if (disposing) {
                        if (presenter != null) {
                            presenter.Dispose();
                            presenter = null;
                        }

                        if (components != null) {
                            components.Dispose();
                        }

                    }

                    this.renderer = null;
                    imageSource = null;
                    colors = null;
                    presenter = null;
                    isDisposed = true;
                } finally {
                    base.Dispose(disposing);
                }
            }
        }

        #endregion

        #region IFocusable Members

        /// <summary>
        /// Used by the presenter to close the form; Close raises OnClosed, which prompts to save
        /// unsaved changes.
        /// </summary>
        void IFocusable.CloseView()
        {
            Close();
        }

        #endregion

        /// <summary>
        /// Designer layout; Methods later overrides the list's colors, fonts, item height and item
        /// type, and replaces the menu texts it sets.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.doneMenuItem = new System.Windows.Forms.MenuItem();
            this.menuMenuItem = new System.Windows.Forms.MenuItem();
            this.addRuleMenuItem = new System.Windows.Forms.MenuItem();
            this.addTriggerRuleMenuItem = new System.Windows.Forms.MenuItem();
            this.toggleMenuItem = new System.Windows.Forms.MenuItem();
            this.editMenuItem = new System.Windows.Forms.MenuItem();
            this.removeRuleMenuItem = new System.Windows.Forms.MenuItem();
            this.resetRulesMenuItem = new System.Windows.Forms.MenuItem();
            this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
            this.panel = new System.Windows.Forms.Panel();
            this.listView = new JalviBex.Controls.MobileSecurity.ListView();
            this.panel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.Add(this.doneMenuItem);
            this.mainMenu.MenuItems.Add(this.menuMenuItem);
            // 
            // doneMenuItem
            // 
            this.doneMenuItem.Text = "Done";
            // 
            // menuMenuItem
            // 
            this.menuMenuItem.MenuItems.Add(this.addRuleMenuItem);
            this.menuMenuItem.MenuItems.Add(this.addTriggerRuleMenuItem);
            this.menuMenuItem.MenuItems.Add(this.toggleMenuItem);
            this.menuMenuItem.MenuItems.Add(this.editMenuItem);
            this.menuMenuItem.MenuItems.Add(this.removeRuleMenuItem);
            this.menuMenuItem.MenuItems.Add(this.resetRulesMenuItem);
            this.menuMenuItem.Text = "Menu";
            // 
            // addRuleMenuItem
            // 
            this.addRuleMenuItem.Text = "AddRule";
            this.addRuleMenuItem.Click += new System.EventHandler(this.OnAddRuleClick);
            // 
            // addTriggerRuleMenuItem
            // 
            this.addTriggerRuleMenuItem.Text = "AddTriggerRule";
            this.addTriggerRuleMenuItem.Click += new System.EventHandler(this.OnAddTriggerRuleClick);
            // 
            // toggleMenuItem
            // 
            this.toggleMenuItem.Text = "Disable";
            this.toggleMenuItem.Click += new System.EventHandler(this.OnToggleEnabledClick);
            // 
            // editMenuItem
            // 
            this.editMenuItem.Text = "Edit";
            this.editMenuItem.Click += new System.EventHandler(this.OnEditClick);
            // 
            // removeRuleMenuItem
            // 
            this.removeRuleMenuItem.Text = "RemoveRule";
            this.removeRuleMenuItem.Click += new System.EventHandler(this.OnRemoveRuleClick);
            // 
            // resetRulesMenuItem
            // 
            this.resetRulesMenuItem.Text = "ResetRules";
            this.resetRulesMenuItem.Click += new System.EventHandler(this.OnResetRulesClick);
            // 
            // formHeader
            // 
            this.formHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.formHeader.BackgroundImage = null;
            this.formHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.formHeader.ForeColor = System.Drawing.Color.White;
            this.formHeader.Location = new System.Drawing.Point(0, 0);
            this.formHeader.Logo = null;
            this.formHeader.LogoPosition = new System.Drawing.Point(0, 0);
            this.formHeader.Name = "formHeader";
            this.formHeader.ProductName = null;
            this.formHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
            this.formHeader.Size = new System.Drawing.Size(240, 51);
            this.formHeader.TabIndex = 0;
            this.formHeader.TabStop = false;
            this.formHeader.Text = "FirewallCustomRules";
            this.formHeader.TextPosition = new System.Drawing.Point(0, 0);
            // 
            // panel
            // 
            this.panel.Controls.Add(this.listView);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 51);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(240, 217);
            // 
            // listView
            // 
            this.listView.BoldFont = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold);
            this.listView.DimmedSelectedItemTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(153)))), ((int)(((byte)(153)))), ((int)(((byte)(153)))));
            this.listView.DimmedUnselectedItemTextColor = System.Drawing.Color.FromArgb(((int)(((byte)(70)))), ((int)(((byte)(62)))), ((int)(((byte)(63)))));
            this.listView.DisabledItemBrightness = 80;
            this.listView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listView.FocusedItemIndex = -1;
            this.listView.ItemHeight = 40;
            this.listView.ItemType = JalviBex.Controls.ItemType.TwoTextOneLine;
            this.listView.Location = new System.Drawing.Point(0, 0);
            this.listView.Name = "listView";
            this.listView.ParentBackgroundImage = null;
            this.listView.SelectedItemColor = System.Drawing.Color.Blue;
            this.listView.SelectedItemFocusRectangleColor = System.Drawing.Color.Black;
            this.listView.SelectedItemTextColor = System.Drawing.Color.White;
            this.listView.Size = new System.Drawing.Size(240, 217);
            this.listView.TabIndex = 0;
            this.listView.UnselectedItemColor = System.Drawing.Color.White;
            this.listView.UnselectedItemFocusRectangleColor = System.Drawing.Color.Black;
            this.listView.UnselectedItemTextColor = System.Drawing.Color.Black;
            this.listView.VirtualListSize = 0;
            this.listView.VirtualMode = false;
            this.listView.FocusedItemIndexChanged += new System.EventHandler(this.OnFocusedItemChanged);
            // 
            // RulesView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.formHeader);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FirewallRulesView";
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
    }
}
