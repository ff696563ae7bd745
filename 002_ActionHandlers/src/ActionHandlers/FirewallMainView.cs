/*
 * Shows the firewall start screen as a form with a header and a two-entry list, and routes each
 * list click through FirewallMainPresenter, which raises the firewall details or settings event on
 * the engine's event processor. The "Done" menu item also goes through the presenter, which calls
 * back into the form's ICancellable.Exit to close it. OnResize rebuilds the header bitmap, the
 * list background, the item height, the header text and the item type, but only after the
 * constructor has finished and only when the size has really changed. Dispose sets a flag that
 * OnLoad and OnResize check, so late events do no work once teardown has begun.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
    /// <summary>
    /// Holds the view only as ICancellable, so the only thing it can do to the form is close it.
    /// </summary>
    internal class FirewallMainPresenter : EngineHolder, IPauseable
    {
        private ICancellable firewallView;

        public FirewallMainPresenter(ICancellable firewallView) : base()
        {
            this.firewallView = firewallView;
        }

        /// <summary>
        /// Closes the view by calling Exit on it; ExitClick reaches this from the "Done" menu item.
        /// </summary>
        public void Exit()
        {
            this.firewallView.Exit();
        }

        public void ShowSettingsPage()
        {
            // Passes a null argument; what opens afterwards is decided by the engine's event
            // processor.
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.FirewallSettings, null);
        }

        public void ShowDetailsPage()
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.FirewallDetails, null);
        }
    }

    public class FirewallMainView : Form, IScanSource, ICancellable
    {
        /// <summary>
        /// Values must match the indexes given to the list items in CreateListViewItem, because
        /// ListViewItemClicked casts the clicked index straight to this enum.
        /// </summary>
        private enum FirewallAction
        {
            ShowDetails = 0,
            ShowSettings = 1
        }

        private IRenderer viewport;
        private IImageSource resourceController;
        private IThemeColors themeColors;
        private ILayoutMetrics uiResourceProvider;
        private IPauseable presenter;
        /// <summary>
        /// Set as Dispose begins, so OnLoad and OnResize stop touching controls that are being torn
        /// down.
        /// </summary>
        private bool disposed;
        /// <summary>
        /// Set only after handlers and fonts are assigned, so resizes raised while
        /// InitializeComponent sets ClientSize are ignored.
        /// </summary>
        private bool isInitialized;
        /// <summary>
        /// Guards Dispose so its body runs only once, even if Dispose is called again.
        /// </summary>
        private bool fullyDisposed;
        private IContainer components;
        private MainMenu mainMenu;
        private FormHeader formHeader;
        private Panel firewallItemListBackgroundPanel;
        private JalviBex.Controls.MobileSecurity.ListView firewallItemList;
        private MenuItem menuItemExit;
        /// <summary>
        /// Starts at 0x0, so the first real resize always rebuilds the header and list images.
        /// </summary>
        private Size lastSize = new Size(0, 0);

        public ProtectionFeature Kind
        {
            get { return ProtectionFeature.Firewall; }
        }

        public FirewallMainView(IRenderer viewport, IImageSource resources, IThemeColors themeColors, 
            ILayoutMetrics uiResourceProvider)
        {
            // Passes this form as ICancellable, so the presenter's exit path closes this form.
            this.presenter = new FirewallMainPresenter(this);
            this.resourceController = resources;
            this.viewport = viewport;
            this.themeColors = themeColors;
            this.uiResourceProvider = uiResourceProvider;
            
            InitializeComponent();
            
            // Must follow InitializeComponent, because it configures the list, header and menu
            // created there.
            AssignEventHandlers();
            isInitialized = true;
        }

        protected override void OnLoad(EventArgs e)
        {
            if (!disposed)
            {
                try
                {
                    firewallItemList.FocusedItemIndex = 0;
                }
                finally
                {
                    // In finally, so the Load event is still raised if setting the focus throws.
                    base.OnLoad(e);
                }
            }
        }

        protected override void OnResize(EventArgs e)
        {
            if (disposed || !isInitialized)
            {
                return;
            }

            // An unchanged size, e.g. a repeated 240x268 resize, skips rebuilding the bitmaps and
            // only lets the base class run.
            if (Size == lastSize)
            {
                base.OnResize(e);
                return;
            }

            lastSize = Size;

            try
            {
                formHeader.Height = uiResourceProvider.BarHeight;
                formHeader.BackgroundImage = resourceController.GetBitmap(
                    ImageKind.Header, 
                    new Size(ClientRectangle.Width, uiResourceProvider.BarHeight)
                );
                // The background comes from the viewport, not from resourceController, and is
                // sized to the panel that hosts the list.
                firewallItemList.ParentBackgroundImage = viewport.GetBitmap(
                    ImageKind.Background, firewallItemListBackgroundPanel.Size
                );
                firewallItemList.ItemHeight = uiResourceProvider.ContentPadding;
                AdjustHeaderText();
                firewallItemList.ItemType = GetItemType();
            }
            finally
            {
                base.OnResize(e);
            }
        }

        private void AssignEventHandlers()
        {
            firewallItemList.ItemClicked += new ItemClickedEventHandler(this.ListViewItemClicked);
            firewallItemList.SelectedItemColor = themeColors.AccentColor();
            firewallItemList.SelectedItemTextColor = themeColors.HighlightColor();
            firewallItemList.UnselectedItemColor = themeColors.FrameColor();
            firewallItemList.Opacity = (byte)themeColors.Opacity();
            firewallItemList.Font = uiResourceProvider.GetRegularFont;
            firewallItemList.BoldFont = uiResourceProvider.GetBoldFont;
            firewallItemList.ItemType = GetItemType();
            formHeader.Font = uiResourceProvider.GetRegularFont;
            formHeader.ForeColor = themeColors.LightTextColor();
            CreateListViewItem();
            
            // On PDA builds menuItemExit stays null, which is why Dispose checks it before
            // unhooking.
            if (!PlatformInfo.IsPocketPC())
            {
                menuItemExit = new MenuItem();
                menuItemExit.Text = Localizer.GetText("F.Settings.VirusProtection.Done");
                menuItemExit.Click += new EventHandler(this.ExitClick);
                mainMenu.MenuItems.Add(menuItemExit);
            }
        }

        private void AdjustHeaderText()
        {
            string title = Localizer.GetText("F.Main.Firewall.Title");
            Point? newTextPosition = uiResourceProvider.CalculateTextPosition(title, formHeader.Font);
            // With no position returned, the header text is cleared rather than left at an old
            // position.
            if (newTextPosition.HasValue)
            {
                formHeader.Text = title;
                formHeader.TextPosition = newTextPosition.GetValueOrDefault();                
            }
            else
            {
                formHeader.Text = null;
            }
        }

        private static ItemType GetItemType()
        {
            ItemType itemType;
            // Uses the primary screen rather than the form size: 320x240 gives Type1 (landscape),
            // while 240x320 or a square screen gives Type2.
            if (Screen.PrimaryScreen.Bounds.Height < Screen.PrimaryScreen.Bounds.Width)
            {
                itemType = ItemType.TwoTextTwoLine;
            }
            else
            {
                itemType = ItemType.TwoTextOneLine;
            }
            return itemType;
        }

        private void CreateListViewItem()
        {
            // The first argument, 0 or 1, is the index that ListViewItemClicked maps to
            // FirewallAction.
            firewallItemList.Items.Add(new JalviBex.Controls.ListViewItem(0, null, Localizer.GetText("F.Main.Firewall.Status"), Localizer.GetText("F.Main.Firewall.ViewDetails")));
            firewallItemList.Items.Add(new JalviBex.Controls.ListViewItem(1, null, Localizer.GetText("F.Main.Firewall.Settings"), Localizer.GetText("F.Main.Firewall.ViewSettings")));
        }

        private void ListViewItemClicked(object sender, int itemIndex)
        {
            // Any index other than 0 or 1 matches no case and does nothing.
            switch ((FirewallAction) itemIndex)
            {
                case FirewallAction.ShowDetails :
                    presenter.ShowDetailsPage();
                    break;
                case FirewallAction.ShowSettings :
                    presenter.ShowSettingsPage();
                    break;
            }
        }
        
        private void ExitClick(object sender, EventArgs e)
        {
            presenter.Exit();            
        }

        protected override void Dispose(bool disposing)
        {
            if (!fullyDisposed)
            {
                disposed = true;

                try
                {
                    // Managed objects are released only when disposing; the finalizer path skips
                    // them.
                    if (disposing)
                    {
                        if (firewallItemList != null)
                        {
                            // Unhooked before disposal, so a late click cannot reach a presenter
                            // that has been released.
                            firewallItemList.ItemClicked -= this.ListViewItemClicked;
                            firewallItemList.Dispose();
                        }
                        if (menuItemExit != null)
                        {
                            menuItemExit.Click -= this.ExitClick;
                        }
                        if (components != null)
                        {
                            components.Dispose();
                        }
                    }

                    // References are dropped on both paths, and base.Dispose runs in finally even
                    // if an earlier step throws.
                    viewport = null;
                    resourceController = null;
                    themeColors = null;
                    presenter = null;
                    fullyDisposed = true;
                }
                finally
                {
                    base.Dispose(disposing);    
                }
            }
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
            this.firewallItemList = new JalviBex.Controls.MobileSecurity.ListView();
            this.firewallItemListBackgroundPanel = new System.Windows.Forms.Panel();
            this.firewallItemListBackgroundPanel.SuspendLayout();
            this.SuspendLayout();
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
            this.formHeader.Text = "Firewall";
            this.formHeader.TextPosition = new System.Drawing.Point(0, 0);
            this.formHeader.TabStop = false;
            // 
            // firewallItemList
            // 
            this.firewallItemList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.firewallItemList.FocusedItemIndex = -1;
            this.firewallItemList.ItemHeight = 40;
            this.firewallItemList.Location = new System.Drawing.Point(0, 0);
            this.firewallItemList.Name = "firewallItemList";
            this.firewallItemList.VirtualListSize = 3;
            this.firewallItemList.ParentBackgroundImage = null;
            this.firewallItemList.SelectedItemColor = System.Drawing.Color.Blue;
            this.firewallItemList.SelectedItemFocusRectangleColor = System.Drawing.Color.Black;
            this.firewallItemList.SelectedItemTextColor = System.Drawing.Color.White;
            this.firewallItemList.Size = new System.Drawing.Size(240, 217);
            this.firewallItemList.TabIndex = 1;
            this.firewallItemList.UnselectedItemColor = System.Drawing.Color.White;
            this.firewallItemList.UnselectedItemFocusRectangleColor = System.Drawing.Color.Black;
            this.firewallItemList.UnselectedItemTextColor = System.Drawing.Color.Black;
            // 
            // firewallItemListBackgroundPanel
            // 
            this.firewallItemListBackgroundPanel.Controls.Add(this.firewallItemList);
            this.firewallItemListBackgroundPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.firewallItemListBackgroundPanel.Location = new System.Drawing.Point(0, 51);
            this.firewallItemListBackgroundPanel.Name = "firewallItemListBackgroundPanel";
            this.firewallItemListBackgroundPanel.Size = new System.Drawing.Size(240, 217);
            this.firewallItemListBackgroundPanel.TabStop = false;
            // 
            // FirewallMainView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.firewallItemListBackgroundPanel);
            this.Controls.Add(this.formHeader);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "FirewallMainView";
            this.firewallItemListBackgroundPanel.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        /// <summary>
        /// Implemented explicitly, so it is reached only through the ICancellable reference that
        /// the presenter holds.
        /// </summary>
        void ICancellable.Exit()
        {
            Close();
        }
    }
}
