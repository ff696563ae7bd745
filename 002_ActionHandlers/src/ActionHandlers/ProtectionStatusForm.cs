/*
 * Runs the main security screen: a header, a status panel with three themed status lines and an
 * image chosen by scan depth, and a scrolling carousel of feature items, plus soft-key menus. A
 * presenter made in the constructor pushes state in through the setters, calls Initialize once
 * with the categories to show, and calls RefreshStatus to redraw; the setters only store values,
 * so nothing on screen changes until RefreshStatus runs. Each real size change reloads fonts,
 * layout, backgrounds and item icons, then reconciles the carousel with itemStates and the
 * presenter's IsActionEnabled. Item and menu clicks go to the presenter, and a disposing flag
 * makes the activation and resize handlers do nothing once teardown has begun.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using App.Platform;
using JalviBex.Controls;
using JalviBex.Controls.Drawing;
using JalviBex.Controls.MobileSecurity;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
    /// <summary>
    /// The one form instance serves as both the scan source and the configuration view, so the
    /// presenter drives the same object through either interface.
    /// </summary>
    public class ProtectionStatusForm : Form, JalviBex.Mobile.AntiVirus.IScanSource, IConfigurationView
    {
        public bool IsActive() { return isActive; }
        public void SetActive(bool value) { isActive = value; }

        public bool IsInitialized() { return isInitialized; }
        public void SetInitialized(bool value) { isInitialized = value; }

        /// <summary>
        /// Turns the menus and carousel on or off as a group, for example around the exit
        /// confirmation.
        /// </summary>
        public void SetControlsEnabled(bool value)
        {
            // The primary menu item comes back on only if the stored primary action is also
            // enabled. With value true and IsPrimaryActionEnabled() false, the item stays
            // disabled.
            primaryActionMenuItem.Enabled = (!this.IsPrimaryActionEnabled()) ? false : value;
            menuMenuItem.Enabled = value;
            carouselMenu.Enabled = value;
            // Focus returns to the carousel only when enabling and only if the form itself holds
            // focus, so focus is never pulled away from another window.
            if (value && Focused)
                carouselMenu.Focus();
        }

        /// <summary>
        /// Stored only; RefreshStatus reads it to pick the status image.
        /// </summary>
        public void SetScanDepth(ScanDepth value) { scanDepth = value; }

        /// <summary>
        /// Each style supplies both the caption and the tint for one status line, which
        /// RefreshStatus copies into the panel.
        /// </summary>
        private ThemeStyle GetProtectionStyle() { return protectionStyle; }
        public void SetProtectionStyle(ThemeStyle value) { protectionStyle = value; }

        private ThemeStyle GetUpdateStyle() { return updateStyle; }
        public void SetUpdateStyle(ThemeStyle value) { updateStyle = value; }

        private ThemeStyle GetSubscriptionStyle() { return subscriptionStyle; }
        public void SetSubscriptionStyle(ThemeStyle value) { subscriptionStyle = value; }

        /// <summary>
        /// Read only by LoadEnabledByImages, which runs inside Initialize, so it has to be set
        /// before Initialize to have any effect.
        /// </summary>
        public void SetShowEnabledBy(bool value) { showEnabledBy = value; }

        #region Properties
        /// <summary>
        /// A primary or secondary action whose integer value is 0 shows a blank menu text in
        /// UpdateMenuItems.
        /// </summary>
        public ScanMode GetPrimaryAction() { return primaryAction; }
        public void SetPrimaryAction(ScanMode value) { primaryAction = value; }

        public bool IsPrimaryActionEnabled() { return primaryActionEnabled; }
        public void SetPrimaryActionEnabled(bool value) { primaryActionEnabled = value; }

        public ScanMode GetSecondaryAction() { return secondaryAction; }
        public void SetSecondaryAction(ScanMode value) { secondaryAction = value; }

        public bool IsSecondaryActionEnabled() { return secondaryActionEnabled; }
        public void SetSecondaryActionEnabled(bool value) { secondaryActionEnabled = value; }

        #endregion Properties

        #region IConfigurationView
        /// <summary>
        /// Before Initialize, or for a category that was never registered, the call is ignored.
        /// Otherwise it scans the item-to-category map and selects the first item mapped to that
        /// category.
        /// </summary>
        public void SelectItem(ThreatCategory category)
        {
            if (this.IsInitialized() && itemStates.ContainsKey(category))
            {
                foreach (KeyValuePair<CarouselItem, ThreatCategory> entry in carouselItems)
                    {
                        if (entry.Value == category)
                        {
                            carouselMenu.SelectedItem = entry.Key;
                            break;
                        }
                    }
            }
        }

        /// <summary>
        /// Only updates the stored flag, and categories not passed to Initialize are ignored; the
        /// carousel shows the change on the next UpdateCarouselItems run, from RefreshStatus or a
        /// resize.
        /// </summary>
        public void SetItemEnabled(ThreatCategory category, bool enabled)
        {
            if (itemStates.Keys.Contains(category))
                itemStates[category] = enabled;
        }

        /// <summary>
        /// Meant to run once: the Add calls here and in the text loaders throw on a repeated key,
        /// so a duplicate category or a second call fails.
        /// </summary>
        public void Initialize(IList<ThreatCategory> categories)
        {
            // Every category starts enabled, and this insertion order sets the order in which the
            // carousel items are created.
            foreach (ThreatCategory category in categories)
                {
                    itemStates.Add(category, true);
                }
            this.LoadLogo();
            this.LoadEnabledByImages();
            // The item texts must be loaded before CreateCarouselItems, because CreateCarouselItem
            // reads itemTexts for each category.
            this.LoadItemTexts();
            // Icons are not set here; they are assigned from itemImages when UpdateCarouselItems
            // runs after a resize.
            this.CreateCarouselItems();

            this.ApplyCarouselColors();
            // UpdateMenuItems looks up action names in actionTexts, so this has to be filled
            // before the first RefreshStatus.
            this.LoadActionTexts();

            statusPanel.Title = Localizer.GetText("F.Main.SecurityOverview");
            menuMenuItem.Text = Localizer.GetText("F.Main.MI.Menu");
            exitMenuItem.Text = Localizer.GetText("F.Main.MI.Exit");
            aboutMenuItem.Text = Localizer.GetText("F.Main.MI.About");
            // Setting the flag last keeps RefreshStatus and SelectItem inert until every item and
            // text exists.
            SetInitialized(true);
        }

        /// <summary>
        /// Redraws the whole status area and reconciles the carousel and menus from the values
        /// stored by the setters.
        /// </summary>
        public void RefreshStatus()
        {
            if (!IsInitialized())
                return;
            // The header bitmap is reloaded on every refresh, not only on resize.
            UpdateHeaderBackground();
            // The previous status image is released first. If scanDepth matches none of the three
            // cases, the panel is then given null and shows no image.
            if (statusImage != null)
            {
                statusImage.Dispose();
                statusImage = null;
            }

            // Each depth loads its own style image at the metric size, and the using block closes
            // each stream once the AlphaBitmap has been built from it.
            switch (scanDepth)
            {
                case ScanDepth.Protected:
                    using (Stream stream = imageSource.LoadStyleStream(ScanPhase.StatusOk, layoutMetrics.IconSize))
                    {
                        statusImage = new AlphaBitmap(stream);
                    }
                    break;
                case ScanDepth.Warning:
                    using (Stream stream = imageSource.LoadStyleStream(ScanPhase.StatusWarning, layoutMetrics.IconSize))
                    {
                        statusImage = new AlphaBitmap(stream);
                    }
                    break;
                case ScanDepth.Alert:
                    using (Stream stream = imageSource.LoadStyleStream(ScanPhase.StatusAlert, layoutMetrics.IconSize))
                    {
                        statusImage = new AlphaBitmap(stream);
                    }
                    break;
            }

            statusPanel.StatusImage = statusImage;

            statusPanel.ProtectionStatusLine = this.GetProtectionStyle().GetCaption();
            statusPanel.ProtectionStatusLineColor = this.GetProtectionStyle().GetTint();
            statusPanel.UpdateStatusLine = this.GetUpdateStyle().GetCaption();
            statusPanel.UpdateStatusLineColor = this.GetUpdateStyle().GetTint();
            statusPanel.SubscriptionStatusLine = this.GetSubscriptionStyle().GetCaption();
            statusPanel.SubscriptionStatusLineColor = this.GetSubscriptionStyle().GetTint();

            // The carousel is updated before the menus, and both read state the presenter has
            // already pushed through the setters.
            this.UpdateCarouselItems();
            this.UpdateMenuItems();
        }

        /// <summary>
        /// Shows a modal exclamation box whose caption comes from the renderer's FormTitle string;
        /// the settings variant below shows the same message.
        /// </summary>
        public void ShowAntiTheftNotSupported()
        {
            string message = Localizer.GetText("M.AntiTheftNotSupported");
            string caption = renderer.GetString("FormTitle");
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }

        public void ShowAntiTheftSettingsNotSupported()
        {
            string message = Localizer.GetText("M.AntiTheftNotSupported");
            string caption = renderer.GetString("FormTitle");
            MessageBox.Show(message, caption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation, MessageBoxDefaultButton.Button1);
        }
        #endregion IConfigurationView



        #region AntivirusView
        /// <summary>
        /// Identifies this form to the scan side as the overview feature.
        /// </summary>
        public JalviBex.Mobile.AntiVirus.ProtectionFeature Kind
        {
            get { return JalviBex.Mobile.AntiVirus.ProtectionFeature.Overview; }
        }
        #endregion
        #region Private variables
        /// <summary>
        /// Set only after a full managed cleanup, so a second Dispose call does nothing.
        /// </summary>
        private bool disposed;

        /// <summary>
        /// Field, not the Dispose parameter of the same name; once Dispose sets it, OnActivated,
        /// OnDeactivate and OnResize return at once, so they never touch controls that are being
        /// torn down.
        /// </summary>
        bool disposing = false;
        /// <summary>
        /// Maps each registered category to whether its item is enabled; its keys decide which
        /// categories exist and in what order they are reconciled.
        /// </summary>
        private IDictionary<ThreatCategory, bool> itemStates = new Dictionary<ThreatCategory, bool>();
        /// <summary>
        /// Reverse map from carousel item to category, used by clicks, selection and
        /// reconciliation. Items created later by UpdateCarouselItems are added to it as well.
        /// </summary>
        private IDictionary<CarouselItem, ThreatCategory> carouselItems = new Dictionary<CarouselItem, ThreatCategory>();
        /// <summary>
        /// Icon streams stay open for as long as the bitmaps built from them, and are closed only
        /// when the bitmaps are replaced or the form is disposed.
        /// </summary>
        private readonly IDictionary<ThreatCategory, System.IO.Stream> itemImageStreams = new Dictionary<ThreatCategory, System.IO.Stream>();
        private readonly IDictionary<ThreatCategory, Bitmap> itemImages = new Dictionary<ThreatCategory, Bitmap>();
        private readonly IDictionary<ThreatCategory, string> itemTexts = new Dictionary<ThreatCategory, string>();
        private readonly IDictionary<ScanMode, string> actionTexts = new Dictionary<ScanMode, string>();

        AlphaBitmap logo;
        AlphaBitmap statusImage;

        /// <summary>
        /// Same pairing for the header: the stream is kept alongside the bitmap made from it and
        /// released with it.
        /// </summary>
        Stream headerStream;
        Bitmap headerBitmap;
        /// <summary>
        /// Starts as an empty size, so the first resize to a real size always runs the full
        /// rebuild.
        /// </summary>
        private Size lastSize;
        private readonly IImageSource imageSource;
        private readonly IThemeColors themeColors;
        private readonly IRenderer renderer;
        private readonly ILayoutMetrics layoutMetrics;
        private IVirusSignatureLoader presenter;



        bool showEnabledBy;
        private ScanDepth scanDepth;

        private Font statusFont;
        private Font carouselFont;
        #endregion

        /// <summary>
        /// Takes its rendering, image, color and layout services from the caller and keeps them for
        /// its whole lifetime.
        /// </summary>
        public ProtectionStatusForm(IRenderer renderer, IImageSource imageSource, IThemeColors themeColors, ILayoutMetrics layoutMetrics)
        {

            // The presenter receives the form before the services are stored and before the
            // controls exist, so it must not touch controls during its own construction.
            presenter = new ProtectionStatusPresenter(this);

            this.imageSource = imageSource;
            this.themeColors = themeColors;
            this.renderer = renderer;
            this.layoutMetrics = layoutMetrics;

            InitializeComponent();
        }

        /// <summary>
        /// Each activation marks the form active, checks subscription state and moves focus to the
        /// carousel.
        /// </summary>
        protected override void OnActivated(System.EventArgs e)
        {
            if (disposing)
            {
                return;
            }
            try
            {
                SetActive(true);
                // The engine call runs only while Initialize has not yet completed, so it is
                // skipped on later activations.
                if (!IsInitialized())
                    presenter.Load();
                presenter.CheckSubscriptionState();
                // When both conditions hold, the carousel selection is forced to the item at index
                // 2.
                if (LicenseState.IntegrityChecker.Visible() && (int)App.Device.Dispatcher.GetInstance().GetProtectionState() == 0)
                    carouselMenu.SelectedItemIndex = 2;
                carouselMenu.Focus();
            }
            finally
            {
                // Runs in finally, so the base Activated event still fires if a presenter call
                // throws.
                base.OnActivated(e);
            }
        }
        protected override void OnDeactivate(System.EventArgs e)
        {
            if (disposing)
                return;
            SetActive(false);
            base.OnDeactivate(e);
        }
        /// <summary>
        /// Rebuilds layout and images only when the size actually changed; repeated resize events
        /// with the same size fall straight through to the base handler.
        /// </summary>
        protected override void OnResize(System.EventArgs e)
        {
            if (disposing)
            {
                return;
            }
            if (Size == lastSize)
            {

                base.OnResize(e);
                return;
            }
            lastSize = Size;
            // Order matters: LayoutControls sets the header and picture-box sizes that
            // UpdateBackground and UpdateHeaderBackground load images for, and LoadItemImages must
            // fill itemImages before UpdateCarouselItems assigns them.
            UpdateFonts();
            LayoutControls();
            UpdateBackground();
            UpdateHeaderBackground();
            LoadItemImages();
            // Before Initialize, itemStates is empty, so this does nothing.
            UpdateCarouselItems();
            base.OnResize(e);
        }

        /// Button event handlers
        #region Event handling

        private void OnExitClick(object sender, System.EventArgs e)
        {
            // Controls are disabled while the native confirmation is open, so no other command can
            // start.
            SetControlsEnabled(false);
            // A nonzero result from the native confirmation means the user confirmed; the last
            // flag is 16 on builds from 21234 up and 0 on older ones.
            if (Platform.NativeMethods.ShowConfirmation(Platform.NativeMethods.Signature.ToByteArray(), "", Handle, (uint)((Environment.OSVersion.Version.Build >= 21234) ? 16 : 0), System.IntPtr.Zero) != 0)
            {
                // On a confirmed exit the controls stay disabled unless the presenter call returns
                // false, in which case the screen is usable again.
                if (!presenter.TryEnableDeviceProtection())
                {
                    SetControlsEnabled(true);
                    return;
                }
            }
            else
            {
                // On cancel, focus goes back to the form and the controls are enabled again.
                Focus();
                SetControlsEnabled(true);
            }
        }

        /// <summary>
        /// Sends the presenter command for the stored primary action; any other action value does
        /// nothing.
        /// </summary>
        private void OnPrimaryActionClick(object sender, System.EventArgs e)
        {
            switch (GetPrimaryAction())
            {
                case ScanMode.Activate:
                    presenter.EnableProtection();
                    return;
                case ScanMode.Update:
                    presenter.RequestSync();
                    return;
                case ScanMode.ScanAll:
                    presenter.RunSecondaryCommand();
                    return;
                default:
                    return;
            }
        }
        /// <summary>
        /// Same dispatch as the primary handler, but keyed on the stored secondary action.
        /// </summary>
        private void OnSecondaryActionClick(object sender, System.EventArgs e)
        {
            switch (GetSecondaryAction())
            {
                case ScanMode.Activate:
                    presenter.EnableProtection();
                    return;
                case ScanMode.Update:
                    presenter.RequestSync();
                    return;
                case ScanMode.ScanAll:
                    presenter.RunSecondaryCommand();
                    return;
                default:
                    return;
            }
        }

        /// <summary>
        /// The sender has to be an item registered in carouselItems; any other sender makes the
        /// lookup throw.
        /// </summary>
        private void OnCarouselItemClick(object sender, System.EventArgs e)
        {
            // The item's current enabled flag goes along with its category, so the presenter also
            // gets clicks on dimmed items.
            ThreatCategory category = carouselItems[sender as CarouselItem];
            presenter.HandleAction(category, itemStates[category]);
        }

        private void OnAboutClick(object sender, System.EventArgs e)
        {
            presenter.RunDeviceCommand();
        }
        #endregion
        #region UI displaying methods
        /// <summary>
        /// Replaces both fonts at their scaled sizes, disposing the old ones first so repeated
        /// resizes do not keep stale font handles.
        /// </summary>
        private void UpdateFonts()
        {
            if (carouselFont != null)
                carouselFont.Dispose();
            carouselFont = new Font(Font.Name, ScreenScaling.GetFontSize(), FontStyle.Regular);
            carouselMenu.Font = carouselFont;
            carouselMenu.ForeColor = themeColors.ShadowColor();

            if (statusFont != null)
                statusFont.Dispose();
            statusFont = new Font(Font.Name, ScreenScaling.GetSmallFontSize(), Font.Style);
            statusPanel.Font = statusFont;
            statusPanel.ForeColor = themeColors.ShadowColor();
            statusPanel.BackColor = themeColors.PanelColor();
        }

        /// <summary>
        /// Releases the old header bitmap and then its stream before loading a new pair sized to
        /// the header's current size.
        /// </summary>
        private void UpdateHeaderBackground()
        {
            if (headerBitmap != null)
            {
                headerBitmap.Dispose();
                headerBitmap = null;
            }
            if (headerStream != null)
            {
                headerStream.Close();
                headerStream = null;
            }
            // The stream stays open in headerStream because the bitmap built from it is still in
            // use.
            headerStream = imageSource.LoadTypeStream(ImageKind.Header, formHeader.Size);
            headerBitmap = new Bitmap(headerStream);
            formHeader.BackgroundImage = headerBitmap;
        }

        /// <summary>
        /// The status panel and carousel get the same background image, so their translucent
        /// drawing matches the picture behind them.
        /// </summary>
        private void UpdateBackground()
        {
            backgroundPictureBox.Image = renderer.GetBitmap(ImageKind.Background, backgroundPictureBox.Size);
            statusPanel.ParentControlBackgroundImage = backgroundPictureBox.Image;
            carouselMenu.ParentControlBackgroundImage = backgroundPictureBox.Image;
        }
        /// <summary>
        /// Copies theme colors into the carousel's selected, unselected and dimmed item styles; it
        /// runs once from Initialize.
        /// </summary>
        private void ApplyCarouselColors()
        {
            carouselMenu.SelectedItemBackgroundColor = themeColors.AccentColor();
            carouselMenu.SelectedItemBorderColor = themeColors.SeparatorColor();
            carouselMenu.SelectedItemTextColor = themeColors.HighlightColor();

            carouselMenu.UnselectedItemBackgroundColor = themeColors.FrameColor();
            carouselMenu.UnselectedItemBorderColor = themeColors.BorderColor();
            carouselMenu.UnselectedItemTextColor = themeColors.ShadowColor();

            carouselMenu.DimmedSelectedItemTextColor = themeColors.GridColor();
            carouselMenu.DimmedUnselectedItemTextColor = themeColors.HoverColor();

            carouselMenu.SelectedItemBorderWidth = 1;
            carouselMenu.Opacity = themeColors.Opacity();
            carouselMenu.DisabledItemBrightness = themeColors.HeaderHeight();
        }

        /// <summary>
        /// Uses Add, so a second call throws because every category key already exists.
        /// </summary>
        private void LoadItemTexts()
        {
            itemTexts.Add(ThreatCategory.VirusProtection, (renderer.GetString("F.Main.Carousel.VirusProtection") ?? Localizer.GetText("F.Main.Carousel.VirusProtection")));
            itemTexts.Add(ThreatCategory.Firewall, (renderer.GetString("F.Main.Carousel.Firewall") ?? Localizer.GetText("F.Main.Carousel.Firewall")));
            itemTexts.Add(ThreatCategory.AntiTheft, (renderer.GetString("F.Main.Carousel.AntiTheft") ?? Localizer.GetText("F.Main.Carousel.AntiTheft")));
            itemTexts.Add(ThreatCategory.BrowsingProtection, (renderer.GetString("F.Main.Carousel.BrowsingProtection") ?? Localizer.GetText("F.Main.Carousel.BrowsingProtection")));
            itemTexts.Add(ThreatCategory.Backup, (renderer.GetString("F.Main.Carousel.Backup") ?? Localizer.GetText("F.Main.Carousel.Backup")));
            itemTexts.Add(ThreatCategory.Settings, (renderer.GetString("F.Main.Carousel.Settings") ?? Localizer.GetText("F.Main.Carousel.Settings")));
            itemTexts.Add(ThreatCategory.Buy, (renderer.GetString("F.Main.Carousel.Buy") ?? Localizer.GetText("F.Main.Carousel.Buy")));
            itemTexts.Add(ThreatCategory.LearnMore, (renderer.GetString("F.Main.Carousel.LearnMore") ?? Localizer.GetText("F.Main.Carousel.LearnMore")));
        }



        /// <summary>
        /// Only these three actions have names; UpdateMenuItems requires any nonzero action it
        /// shows to be one of them.
        /// </summary>
        private void LoadActionTexts()
        {
            actionTexts.Add(ScanMode.Activate, Localizer.GetText("F.Main.MI.Activate"));
            actionTexts.Add(ScanMode.Update, Localizer.GetText("F.Main.MI.Update"));
            actionTexts.Add(ScanMode.ScanAll, Localizer.GetText("F.Main.MI.ScanAll"));
        }

        /// <summary>
        /// Rebuilds every category icon at the scaled size for the current screen, even for
        /// categories the carousel does not show.
        /// </summary>
        private void LoadItemImages()
        {
            // Bitmaps are disposed before the streams they were built from are closed.
            foreach (Bitmap bitmap in itemImages.Values)
                {
                    bitmap.Dispose();
                }
            itemImages.Clear();

            foreach (System.IO.Stream stream in itemImageStreams.Values)
                {
                    stream.Close();
                }
            itemImageStreams.Clear();

            itemImageStreams.Add(ThreatCategory.VirusProtection, imageSource.LoadTypeStream(ImageKind.VirusProtectionIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.Firewall, imageSource.LoadTypeStream(ImageKind.FirewallIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.AntiTheft, imageSource.LoadTypeStream(ImageKind.AntiTheftIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.BrowsingProtection, imageSource.LoadTypeStream(ImageKind.BrowsingProtectionIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.Backup, imageSource.LoadTypeStream(ImageKind.BackupIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.Settings, imageSource.LoadTypeStream(ImageKind.SettingsIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.Buy, imageSource.LoadTypeStream(ImageKind.BuyIcon, new Size(0, ScreenScaling.ResolveMinimum())));
            itemImageStreams.Add(ThreatCategory.LearnMore, imageSource.LoadTypeStream(ImageKind.LearnMoreIcon, new Size(0, ScreenScaling.ResolveMinimum())));

            // Indexer assignment, not Add, so a bitmap is replaced cleanly on a later reload.
            foreach (ThreatCategory category in itemImageStreams.Keys)
            {
                itemImages[category] = new Bitmap(itemImageStreams[category]);
            }
        }

        /// <summary>
        /// The logo is loaded as a square whose two sides both come from ResolveMinimum.
        /// </summary>
        private void LoadLogo()
        {
            using (Stream stream = imageSource.LoadStyleStream(ScanPhase.Logo, new Size(ScreenScaling.ResolveMinimum(), ScreenScaling.ResolveMinimum())))
            {
                logo = new AlphaBitmap(stream);
            }
            statusPanel.Logo = logo;
        }
        /// <summary>
        /// Loads the two enabled-by images only when showEnabledBy was set; otherwise the panel
        /// keeps its default values.
        /// </summary>
        private void LoadEnabledByImages()
        {
            if (showEnabledBy)
            {
                using (System.IO.Stream stream = imageSource.LoadStyleStream(ScanPhase.TwoLineEnabledBy, new Size(0, ScreenScaling.GetIconSize())))
                {
                    statusPanel.TwoLineEnabledByImage = new AlphaBitmap(stream);
                }
                using (System.IO.Stream stream = imageSource.LoadStyleStream(ScanPhase.EnabledBy, new Size(0, ScreenScaling.GetSpacing())))
                {
                    statusPanel.EnabledByImage = new AlphaBitmap(stream);
                }
            }
        }

        /// <summary>
        /// Creates one item per registered category in itemStates order. Later additions and
        /// removals happen only in UpdateCarouselItems.
        /// </summary>
        private void CreateCarouselItems()
        {
            foreach (ThreatCategory category in itemStates.Keys)
            {
                CarouselItem item = CreateCarouselItem(category);
                carouselMenu.CarouselItems.Add(item);



            }
        }

        /// <summary>
        /// Builds one item, wires its click to OnCarouselItemClick and records it in carouselItems.
        /// A duplicate item key would throw.
        /// </summary>
        private CarouselItem CreateCarouselItem(ThreatCategory category)
        {
            CarouselItem item = new CarouselItem();

            item.DisabledItemImageBrightness = 80;
            item.Text = itemTexts[category];
            item.Click += new System.EventHandler<System.EventArgs>(OnCarouselItemClick);


            carouselItems.Add(new KeyValuePair<CarouselItem, ThreatCategory>(item, category));
            return item;
        }
        /// <summary>
        /// Reconciles the carousel with itemStates: for each category in order, hidden items are
        /// removed and newly allowed ones are inserted where their category's order puts them.
        /// </summary>
        private void UpdateCarouselItems()
        {
            ThreatCategory category;
            // The position in the carousel: it rises only for the categories that are shown, so
            // with a hidden category before it an item's position is lower than its category's
            // place in the order.
            int index = 0;
            bool found;
            foreach (KeyValuePair<ThreatCategory, bool> pair in itemStates)
            {
                category = pair.Key;
                found = false;
                // Linear search for the item of this category; found records whether it is
                // currently shown.
                foreach (CarouselItem item in carouselMenu.CarouselItems)
                {
                    if (carouselItems[item] == category)
                    {
                        found = true;
                        // The presenter decides visibility; enabled-versus-dimmed comes from
                        // itemStates.
                        if (!presenter.IsActionEnabled(category))
                        {
                            // The loop breaks right after Remove, so the modified collection is
                            // never enumerated further.
                            carouselMenu.CarouselItems.Remove(item);
                            carouselItems.Remove(item);
                            item.Dispose();
                            // A selection before this position needs no change. Otherwise it moves
                            // back one: selection 5 with a removal at position 2 becomes 4.
                            if (carouselMenu.SelectedItemIndex >= index)
                            {
                                carouselMenu.SelectedItemIndex -= 1;
                            }
                            index--;
                            break;
                        }
                        // Items that stay visible get their current enabled flag and the icon
                        // loaded for this size.
                        item.Enabled = itemStates[category];
                        item.Image = itemImages[category];

                        break;
                    }
                }
                // Missing and now allowed: a new item is inserted at its position.
                if (!found && presenter.IsActionEnabled(category))
                {
                    carouselMenu.CarouselItems.Insert(index, CreateCarouselItem(category));
                    // Moves the selection with its item: selection 3 with an insert at position 1
                    // becomes 4, so the same item stays selected.
                    if (carouselMenu.SelectedItemIndex >= index)
                        carouselMenu.SelectedItemIndex += 1;
                }
                if (found || presenter.IsActionEnabled(category))
                {
                    index++;
                }
            }

        }

        /// <summary>
        /// Copies the stored action state into the two menu items; a zero action clears the text.
        /// </summary>
        private void UpdateMenuItems()
        {
            primaryActionMenuItem.Enabled = this.IsPrimaryActionEnabled();
            // A nonzero action without an entry in actionTexts would throw KeyNotFoundException
            // here.
            primaryActionMenuItem.Text = (int)this.GetPrimaryAction() != 0 ? actionTexts[this.GetPrimaryAction()] : "";
            secondaryActionMenuItem.Enabled = this.IsSecondaryActionEnabled();
            secondaryActionMenuItem.Text = (int)this.GetSecondaryAction() != 0 ? actionTexts[this.GetSecondaryAction()] : "";
        }

        /// <summary>
        /// Header at the top, content filling the rest, status panel inset, and the carousel below
        /// the panel; high-resolution screens get larger gaps.
        /// </summary>
        private void LayoutControls()
        {
            formHeader.Location = new System.Drawing.Point(0, 0);
            formHeader.Width = ClientRectangle.Width;
            formHeader.Height = layoutMetrics.BarHeight;

            // The content panel starts at the header's bottom edge and takes the remaining client
            // height.
            contentPanel.Location = new System.Drawing.Point(0, formHeader.Bottom);
            contentPanel.Width = ClientRectangle.Width;
            contentPanel.Height = ClientRectangle.Height - formHeader.Height;

            backgroundPictureBox.Location = new System.Drawing.Point(0, 0);
            backgroundPictureBox.Size = contentPanel.Size;

            if (PlatformInfo.IsHighResolution())
            {
                statusPanel.Location = new System.Drawing.Point(DrawingHelper.ScaleX(4), DrawingHelper.ScaleY(15));
            }
            else
            {
                statusPanel.Location = new System.Drawing.Point(DrawingHelper.ScaleX(4), DrawingHelper.ScaleY(4));
            }

            // Margins are symmetric: with a content width of 240 and a left inset of 4, the panel
            // is 240 − 8 = 232 wide.
            statusPanel.Width = contentPanel.Width - 2 * statusPanel.Left;
            statusPanel.Height = ScreenScaling.GetCompactRowHeight();
            statusPanel.Opacity = (byte)themeColors.Opacity();

            if (PlatformInfo.IsHighResolution())
            {
                carouselMenu.Location = new System.Drawing.Point(0, statusPanel.Bottom + DrawingHelper.ScaleY(20));
            }
            else
            {
                carouselMenu.Location = new System.Drawing.Point(0, statusPanel.Bottom + DrawingHelper.ScaleY(4));
            }
            carouselMenu.Width = contentPanel.Width;
            carouselMenu.Height = ScreenScaling.GetRowHeight();

        }

        #endregion
        /// <summary>
        /// Disposes managed resources once, marks teardown first so the event handlers stop, and
        /// always calls the base Dispose.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!disposed)
            {
                // Set before any cleanup, because disposing controls can raise deactivate or
                // resize events while this method is still running.
                this.disposing = true;
                try
                {
                    if (disposing)
                    {
                        if (components != null)
                        {
                            components.Dispose();
                            components = null;
                        }
                        // The icon streams are disposed here; the header stream is not handled in
                        // this method.
                        foreach (IDisposable stream in itemImageStreams.Values)
                        {
                            stream.Dispose();
                        }
                        itemImageStreams.Clear();
                        if (headerBitmap != null)
                        {
                            headerBitmap.Dispose();
                            headerBitmap = null;
                        }
                        if (logo != null)
                        {
                            logo.Dispose();
                            logo = null;
                        }
                        if (statusImage != null)
                        {
                            statusImage.Dispose();
                            statusImage = null;
                        }
                        if (statusFont != null)
                        {
                            statusFont.Dispose();
                            statusFont = null;
                        }
                        if (carouselFont != null)
                        {
                            carouselFont.Dispose();
                            carouselFont = null;
                        }
                        // Items are disposed one by one and the list is cleared before the
                        // carousel itself is disposed.
                        if (carouselMenu != null)
                        {
                            if (carouselMenu.CarouselItems != null)
                            {
                                foreach (CarouselItem item in carouselMenu.CarouselItems)
                                {
                                    if (item != null)
                                        item.Dispose();
                                }
                                carouselMenu.CarouselItems.Clear();
                            }
                            carouselMenu.Dispose();
                            carouselMenu = null;
                        }

                        // The presenter is released last, after all the UI resources it may refer
                        // to.
                        if (presenter != null)
                        {
                            presenter.Dispose();
                            presenter = null;
                        }

                    }
                    disposed = true;
                }
                finally
                {
                    // In finally, so the base form is disposed even if a step above throws.
                    base.Dispose(disposing);
                }
            }
        }


        #region Designer stuff

        private System.ComponentModel.IContainer components;
        private MainMenu mainMenu;
        private FormHeader formHeader;
        private MenuItem primaryActionMenuItem;
        private MenuItem menuMenuItem;
        private Panel contentPanel;
        private MainProtectionStatusPanel statusPanel;
        private PictureBox backgroundPictureBox;
        /// <summary>
        /// Its items are owned by the carousel and are disposed together with it in Dispose.
        /// </summary>
        private JalviBex.Controls.CarouselMenu carouselMenu;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();

            this.primaryActionMenuItem = new System.Windows.Forms.MenuItem();

            this.menuMenuItem = new System.Windows.Forms.MenuItem();
            this.aboutMenuItem = new System.Windows.Forms.MenuItem();
            this.exitMenuItem = new System.Windows.Forms.MenuItem();
            this.contentPanel = new System.Windows.Forms.Panel();
            this.carouselMenu = new JalviBex.Controls.CarouselMenu();
            this.statusPanel = new JalviBex.Controls.MobileSecurity.MainProtectionStatusPanel();
            this.backgroundPictureBox = new System.Windows.Forms.PictureBox();
            this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
            this.secondaryActionMenuItem = new System.Windows.Forms.MenuItem();
            this.contentPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // mainMenu1
            // 
            this.mainMenu.MenuItems.Add(this.primaryActionMenuItem);

            this.mainMenu.MenuItems.Add(this.menuMenuItem);
            // 
            // MenuItem1
            // 
            this.primaryActionMenuItem.Text = "";
            this.primaryActionMenuItem.Click += new System.EventHandler(this.OnPrimaryActionClick);
            // 
            // MenuItem2
            // 
            this.menuMenuItem.MenuItems.Add(this.secondaryActionMenuItem);
            this.menuMenuItem.MenuItems.Add(this.aboutMenuItem);
            this.menuMenuItem.MenuItems.Add(this.exitMenuItem);
            this.menuMenuItem.Text = "Menu";
            // 
            // AboutMI
            // 
            this.aboutMenuItem.Text = "About";
            this.aboutMenuItem.Click += new System.EventHandler(this.OnAboutClick);
            // 
            // ExitMI
            // 
            this.exitMenuItem.Text = "Exit";
            this.exitMenuItem.Click += new System.EventHandler(this.OnExitClick);
            // 
            // panel1
            // 
            this.contentPanel.Controls.Add(this.carouselMenu);

            this.contentPanel.Controls.Add(this.statusPanel);
            this.contentPanel.Controls.Add(this.backgroundPictureBox);
            this.contentPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.contentPanel.Location = new System.Drawing.Point(0, 52);
            this.contentPanel.Name = "panel1";
            this.contentPanel.Size = new System.Drawing.Size(240, 216);
            // 
            // carouselMenu1
            // 
            this.carouselMenu.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.carouselMenu.DisabledItemBrightness = 0;
            this.carouselMenu.Location = new System.Drawing.Point(0, 120);
            this.carouselMenu.Name = "carouselMenu1";
            this.carouselMenu.Opacity = 0;
            this.carouselMenu.ParentControlBackgroundImage = null;
            this.carouselMenu.SelectedItemBackgroundColor = System.Drawing.Color.Empty;
            this.carouselMenu.SelectedItemBorderColor = System.Drawing.Color.Empty;

            this.carouselMenu.SelectedItemBorderWidth = 0;
            this.carouselMenu.SelectedItemTextColor = System.Drawing.Color.Empty;
            this.carouselMenu.Size = new System.Drawing.Size(240, 90);
            this.carouselMenu.TabIndex = 3;
            this.carouselMenu.UnselectedItemBackgroundColor = System.Drawing.Color.Empty;
            this.carouselMenu.UnselectedItemBorderColor = System.Drawing.Color.Empty;
            this.carouselMenu.UnselectedItemBorderWidth = 0;
            this.carouselMenu.UnselectedItemTextColor = System.Drawing.Color.Empty;
            // 
            // mainProtectionStatusPanel1
            // 
            this.statusPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.statusPanel.BackColor = System.Drawing.Color.White;
            this.statusPanel.EnabledByImage = null;
            this.statusPanel.Location = new System.Drawing.Point(4, 4);
            this.statusPanel.Name = "mainProtectionStatusPanel1";
            this.statusPanel.ParentControlBackgroundImage = null;
            this.statusPanel.Size = new System.Drawing.Size(232, 108);
            this.statusPanel.StatusImage = null;
            this.statusPanel.SubscriptionStatusLine = null;
            this.statusPanel.SubscriptionStatusLineColor = System.Drawing.Color.Black;
            this.statusPanel.TabIndex = 1;
            this.statusPanel.Title = "";
            this.statusPanel.UpdateStatusLine = null;
            this.statusPanel.UpdateStatusLineColor = System.Drawing.Color.Black;
            this.statusPanel.TabStop = false;
            // 
            // pictureBox1
            // 
            this.backgroundPictureBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.backgroundPictureBox.Location = new System.Drawing.Point(0, 0);
            this.backgroundPictureBox.Name = "pictureBox1";
            this.backgroundPictureBox.Size = new System.Drawing.Size(240, 216);
            this.backgroundPictureBox.TabStop = false;
            // 
            // formHeader1
            // 
            this.formHeader.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(192)))), ((int)(((byte)(224)))), ((int)(((byte)(255)))));
            this.formHeader.BackgroundImage = null;
            this.formHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.formHeader.Location = new System.Drawing.Point(0, 0);
            this.formHeader.Logo = null;
            this.formHeader.LogoPosition = new System.Drawing.Point(0, 0);
            this.formHeader.Name = "formHeader1";
            this.formHeader.ProductName = null;
            this.formHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
            this.formHeader.Size = new System.Drawing.Size(240, 52);
            this.formHeader.TabIndex = 1;
            this.formHeader.TextPosition = new System.Drawing.Point(0, 0);
            this.formHeader.TabStop = false;
            // 
            // menuItem1
            // 
            this.secondaryActionMenuItem.Text = "Secondary Action";
            this.secondaryActionMenuItem.Click += new System.EventHandler(this.OnSecondaryActionClick);
            // 

            // ProtectionStatusView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);

            this.Controls.Add(this.contentPanel);
            this.Controls.Add(this.formHeader);
            this.Menu = this.mainMenu;
            this.Name = "ProtectionStatusView";
            this.contentPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }
        #endregion

        private MenuItem aboutMenuItem;
        private MenuItem exitMenuItem;
        private MenuItem secondaryActionMenuItem;
        #endregion

        /// <summary>
        /// Guards RefreshStatus and SelectItem, and decides whether OnActivated calls the
        /// presenter's Load.
        /// </summary>
        private bool isInitialized;
        private bool isActive;

        private ThemeStyle protectionStyle;
        private ThemeStyle updateStyle;
        private ThemeStyle subscriptionStyle;
        /// <summary>
        /// Written only through the setters; nothing is redrawn until RefreshStatus calls
        /// UpdateMenuItems.
        /// </summary>
        private ScanMode primaryAction;
        private bool primaryActionEnabled;
        private ScanMode secondaryAction;
        private bool secondaryActionEnabled;

    }
}
