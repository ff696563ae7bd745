/*
 * Shows the settings menu form: a header bar over a list of feature entries, each carrying a
 * numeric Id from ItemId. The constructor builds the controls, decides which entries to hide and
 * fills the list. Clicks are mapped by Id to a SettingsNavigator, which opens the chosen page.
 * Resizes rebuild the header and list background images and re-place the title. Dispose sets
 * m_exitAllowed first, so load and resize events that arrive afterwards do nothing.
 */
using App.Device;
using App.Platform;
using JalviBex.Controls;
using JalviBex.Controls.Drawing;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
  public class SettingsView : Form, IScanSource
  {
    /// <summary>
    /// Guards Dispose so its body runs once; a second call returns before reaching base.Dispose.
    /// </summary>
    private bool m_disposing = false;
    private AlphaBitmap m_normalHeaderBackground = (AlphaBitmap) null;
    private AlphaBitmap m_normalNameBackground = (AlphaBitmap) null;
    private AlphaBitmap m_normalItemBackground = (AlphaBitmap) null;
    /// <summary>
    /// Set at the start of Dispose; OnLoad and OnResize check it to skip work once teardown has
    /// begun.
    /// </summary>
    private bool m_exitAllowed;
    private IProgressReporter m_presenter;
    private IRenderer m_textSource;
    private IImageSource m_imageSource;
    private IThemeColors m_appearance;
    private ILayoutMetrics m_layout;
    /// <summary>
    /// The last size for which backgrounds were built. Starting at 0x0 makes the first real resize
    /// rebuild them.
    /// </summary>
    private Size m_size;
    /// <summary>
    /// When true, the firewall and browsing protection entries are left out of the list.
    /// </summary>
    private bool m_exclude;
    private System.ComponentModel.IContainer components;
    private FormHeader headerPanel;
    private JalviBex.Controls.MobileSecurity.ListView settingsItemList;
    private Panel backgroundPanel;
    private MainMenu mainMenu1;
    private MenuItem m_menuItemDone;

    public ProtectionFeature Kind
    {
      get
      {
        return ProtectionFeature.G;
      }
    }

    public SettingsView(IRenderer textSource, IImageSource imageSource, IThemeColors appearance, ILayoutMetrics layout)
    {
      this.m_size = new Size(0, 0);
      this.m_textSource = textSource;
      this.m_imageSource = imageSource;
      this.m_appearance = appearance;
      this.m_layout = layout;
      this.m_presenter = new SettingsNavigator(this);
      this.InitializeComponent();
      // Must be computed before initializeItems, which reads it. Entries are hidden only when the
      // integrity checker is visible and the protection state equals ScanKind.A.
      this.m_exclude = LicenseState.IntegrityChecker.Visible() && Dispatcher.GetInstance().GetProtectionState() == ScanKind.A;
      this.initializeItems();
    }

    protected override void OnLoad(EventArgs e)
    {
      // Focusing item 0 and the base load both happen only while the form is not being disposed.
      if (!this.m_exitAllowed)
      {
        try
        {
          // The finally block ensures base.OnLoad still runs if setting the focus index throws.
          this.settingsItemList.FocusedItemIndex = 0;
        }
        finally
        {
          base.OnLoad(e);
        }
      }
    }

    protected override void OnResize(EventArgs e)
    {
      if (this.m_exitAllowed)
        return;
      // An unchanged size skips the bitmap work; only a new size rebuilds the header and list
      // backgrounds.
      if (this.Size == this.m_size)
      {
        base.OnResize(e);
      }
      else
      {
        this.m_size = this.Size;
        // Header height is set before the bitmap is requested, so the image is built at the new
        // header size.
        this.headerPanel.Height = this.m_layout.BarHeight;
        this.headerPanel.BackgroundImage = (Image) this.m_imageSource.GetBitmap(ImageKind.Header, this.headerPanel.Size);
        this.settingsItemList.ParentBackgroundImage = (Image) this.m_textSource.GetBitmap(ImageKind.Background, this.settingsItemList.Size);
        this.drawTitle();
        base.OnResize(e);
      }
    }

    private void m_listItemClicked(object sender, int itemIndex)
    {
      // Switches on the item's stored Id, not its position, because hidden entries shift
      // positions. For example, with firewall and browsing protection hidden and anti-theft shown,
      // position 1 holds Id 2 and opens anti-theft. Backup (Id 4) has no case, so clicking it does
      // nothing.
      switch ((SettingsView.ItemId) this.settingsItemList.Items[itemIndex].Id)
      {
        case SettingsView.ItemId.VirusProtection:
          this.m_presenter.ShowVirusProtection();
          break;
        case SettingsView.ItemId.Firewall:
          this.m_presenter.ShowFirewall();
          break;
        case SettingsView.ItemId.AntiTheft:
          this.m_presenter.ShowAntiTheft();
          break;
        case SettingsView.ItemId.BrowsingProtection:
          this.m_presenter.ShowBrowsingProtection();
          break;
      }
    }

    /// <summary>
    /// Styles the list from the theme and layout, then adds entries in Id order. The virus
    /// protection entry is always added and the rest depend on m_exclude and license flags, so the
    /// list is never empty.
    /// </summary>
    private void initializeItems()
    {
      this.settingsItemList.Selectable = false;
      this.settingsItemList.UnselectedItemColor = this.m_appearance.FrameColor();
      this.settingsItemList.SelectedItemColor = this.m_appearance.AccentColor();
      this.settingsItemList.UnselectedItemTextColor = this.m_appearance.ShadowColor();
      this.settingsItemList.SelectedItemTextColor = this.m_appearance.HighlightColor();
      this.settingsItemList.Opacity = (byte) this.m_appearance.Opacity();
      this.settingsItemList.ItemHeight = this.m_layout.VerticalChromeHeight;
      this.settingsItemList.Font = this.m_layout.GetRegularFont;
      this.settingsItemList.BoldFont = this.m_layout.GetBoldFont;
      this.settingsItemList.ItemType = ItemType.ImageAndText;
      // The first argument is the entry's Id; it must match an ItemId value, since
      // m_listItemClicked casts it back.
      this.settingsItemList.Items.Add(new JalviBex.Controls.ListViewItem(0, this.m_imageSource.GetBitmap(ImageKind.VirusProtectionIcon, this.m_layout.ButtonSize), Localizer.GetText("F.Main.Carousel.VirusProtection"), ""));
      if (!this.m_exclude)
        this.settingsItemList.Items.Add(new JalviBex.Controls.ListViewItem(1, this.m_imageSource.GetBitmap(ImageKind.FirewallIcon, this.m_layout.ButtonSize), Localizer.GetText("F.Main.Carousel.Firewall"), ""));
      if (LicenseState.FlagC.Ready())
        this.settingsItemList.Items.Add(new JalviBex.Controls.ListViewItem(2, this.m_imageSource.GetBitmap(ImageKind.AntiTheftIcon, this.m_layout.ButtonSize), Localizer.GetText("F.Main.Carousel.AntiTheft"), ""));
      if (LicenseState.FlagLower.Locked() && !this.m_exclude)
        this.settingsItemList.Items.Add(new JalviBex.Controls.ListViewItem(3, this.m_imageSource.GetBitmap(ImageKind.BrowsingProtectionIcon, this.m_layout.ButtonSize), Localizer.GetText("F.Main.Carousel.BrowsingProtection"), ""));
      if (LicenseState.FlagD.Hidden())
        this.settingsItemList.Items.Add(new JalviBex.Controls.ListViewItem(4, this.m_imageSource.GetBitmap(ImageKind.BackupIcon, this.m_layout.ButtonSize), Localizer.GetText("F.Main.Carousel.Backup"), ""));
      this.headerPanel.ForeColor = this.m_appearance.LightTextColor();
      this.headerPanel.Font = this.m_layout.GetRegularFont;
      this.Text = this.m_textSource.GetString("FormTitle");
      // The Done menu item exists only on platforms that are not Pocket PC; Dispose uses the same
      // test before unhooking it.
      if (!PlatformInfo.IsPocketPC())
      {
        this.m_menuItemDone = new MenuItem();
        this.m_menuItemDone.Text = Localizer.GetText("SP.Menu.Done");
        this.m_menuItemDone.Click += new EventHandler(this.m_menuItemDone_Click);
        this.mainMenu1.MenuItems.Add(this.m_menuItemDone);
      }
    }

    /// <summary>
    /// Draws the localized Settings text. When the layout returns no position, the header text is
    /// set to null.
    /// </summary>
    private void drawTitle()
    {
      string key = Localizer.GetText("F.Settings.Settings");
      Point? textPosition = this.m_layout.CalculateTextPosition(key, this.headerPanel.Font);
      if (textPosition.HasValue)
      {
        this.headerPanel.Text = key;
        this.headerPanel.TextPosition = textPosition.Value;
      }
      else
        this.headerPanel.Text = null;
    }

    private void m_menuItemDone_Click(object sender, EventArgs e)
    {
      this.Close();
    }

    /// <summary>
    /// Sets m_exitAllowed before anything else so events raised during teardown are ignored.
    /// Controls, bitmaps and the menu handler are released only when disposing is true, while the
    /// service references are dropped either way. base.Dispose runs in finally even if a release
    /// throws.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (this.m_disposing)
        return;
      this.m_exitAllowed = true;
      try
      {
        if (disposing)
        {
          if (this.components != null)
          {
            this.components.Dispose();
            this.components = (System.ComponentModel.IContainer) null;
          }
          if (this.m_normalHeaderBackground != null)
          {
            this.m_normalHeaderBackground.Dispose();
            this.m_normalHeaderBackground = (AlphaBitmap) null;
          }
          if (this.m_normalNameBackground != null)
          {
            this.m_normalNameBackground.Dispose();
            this.m_normalNameBackground = (AlphaBitmap) null;
          }
          if (this.m_normalItemBackground != null)
          {
            this.m_normalItemBackground.Dispose();
            this.m_normalItemBackground = (AlphaBitmap) null;
          }
          // Must match the condition in initializeItems; m_menuItemDone is only created when that
          // test passes.
          if (!PlatformInfo.IsPocketPC())
            this.m_menuItemDone.Click -= new EventHandler(this.m_menuItemDone_Click);
        }
        this.m_textSource = (IRenderer) null;
        this.m_appearance = (IThemeColors) null;
        this.m_imageSource = (IImageSource) null;
        this.m_presenter = (IProgressReporter) null;
        this.m_disposing = true;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Sets up controls with fixed 240-pixel sizes. The real header height and background images
    /// are applied later in OnResize.
    /// </summary>
    private void InitializeComponent()
    {
      this.headerPanel = new FormHeader();
      this.settingsItemList = new JalviBex.Controls.MobileSecurity.ListView();
      this.backgroundPanel = new Panel();
      this.mainMenu1 = new MainMenu();
      this.backgroundPanel.SuspendLayout();
      this.SuspendLayout();
      this.headerPanel.BackColor = Color.FromArgb(192, 224, 255);
      this.headerPanel.BackgroundImage = (Image) null;
      this.headerPanel.Dock = DockStyle.Top;
      this.headerPanel.Location = new Point(0, 0);
      this.headerPanel.Logo = (AlphaBitmap) null;
      this.headerPanel.LogoPosition = new Point(0, 0);
      this.headerPanel.Name = "formHeader";
      this.headerPanel.ProductName = (AlphaBitmap) null;
      this.headerPanel.ProductNamePosition = new Point(0, 0);
      this.headerPanel.Size = new Size(240, 50);
      this.headerPanel.TabIndex = 0;
      this.headerPanel.Text = "Settings";
      this.headerPanel.TextPosition = new Point(0, 0);
      this.headerPanel.TabStop = false;
      this.settingsItemList.Dock = DockStyle.Fill;
      this.settingsItemList.FocusedItemIndex = -1;
      this.settingsItemList.VirtualListSize = 0;
      this.settingsItemList.Location = new Point(0, 0);
      this.settingsItemList.Name = "settingsItemList";
      this.settingsItemList.ParentBackgroundImage = (Image) null;
      this.settingsItemList.SelectedItemColor = Color.Blue;
      this.settingsItemList.SelectedItemFocusRectangleColor = Color.White;
      this.settingsItemList.SelectedItemTextColor = Color.White;
      this.settingsItemList.Size = new Size(240, 218);
      this.settingsItemList.TabIndex = 1;
      this.settingsItemList.UnselectedItemColor = Color.White;
      this.settingsItemList.UnselectedItemFocusRectangleColor = Color.Black;
      this.settingsItemList.UnselectedItemTextColor = Color.Black;
      this.settingsItemList.ItemClicked += new ItemClickedEventHandler(this.m_listItemClicked);
      this.backgroundPanel.Controls.Add((Control) this.settingsItemList);
      this.backgroundPanel.Dock = DockStyle.Fill;
      this.backgroundPanel.Location = new Point(0, 50);
      this.backgroundPanel.Name = "backgroundPanel";
      this.backgroundPanel.Size = new Size(240, 218);
      this.backgroundPanel.TabStop = false;
      this.AutoScaleMode = AutoScaleMode.None;
      this.AutoScroll = true;
      this.ClientSize = new Size(240, 268);
      this.Controls.Add((Control) this.backgroundPanel);
      this.Controls.Add((Control) this.headerPanel);
      this.Menu = this.mainMenu1;
      this.MinimizeBox = false;
      this.Name = "SettingsMainView";
      this.backgroundPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }

    /// <summary>
    /// Values 0 to 4 equal the Ids given to the list entries in initializeItems.
    /// </summary>
    private enum ItemId
    {
      VirusProtection,
      Firewall,
      AntiTheft,
      BrowsingProtection,
      Backup,
    }
  }
}
