/*
 * Base form for the feature status pages: a header bar over a StatusPanel that shows label/value
 * rows. Subclasses set Presenter. Each activation calls Presenter.Refresh, which builds the rows
 * and returns them through ShowItems. The Done menu and IStatusPanelHost.CloseView both close the
 * form, the first by going through the presenter. Resizes rebuild the header and background
 * bitmaps and re-place the title. m_closing, set in Dispose, stops later resize and activation
 * work.
 */
using App.Platform;
using JalviBex.Controls.Drawing;
using JalviBex.Controls.MobileSecurity;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
  public class StatusView : Form, IStatusPanelHost
  {
    /// <summary>
    /// Starts false and becomes true only at the end of the constructor, so OnResize ignores
    /// resizes raised while the controls are still being set up.
    /// </summary>
    private bool m_presenterClosed = false;
    private bool m_disposing = false;
    /// <summary>
    /// A subclass must set this before the form is first activated, because OnActivated calls
    /// Refresh on it directly.
    /// </summary>
    private ILifecycle m_presenter;
    private IRenderer m_source;
    private IImageSource m_imageSource;
    private IThemeColors m_appearance;
    private ILayoutMetrics m_layout;
    private Size m_currentSize;
    private bool m_closing;
    private System.ComponentModel.IContainer components;
    private FormHeader m_calberenFormHeader;
    private StatusPanel m_listView;
    private MainMenu mainMenu1;
    private Panel testPanel1;
    private MenuItem m_menuItemDone;
    private string m_title;

    public string Title
    {
      get
      {
        // Returns the explicitly set title if there is one, otherwise whatever text the header
        // currently holds.
        return this.m_title ?? this.m_calberenFormHeader.Text;
      }
      set
      {
        // Kept apart from the header text because drawTitle may clear the header text when the
        // layout gives no position.
        this.m_title = value;
        this.m_calberenFormHeader.Text = value;
      }
    }

    protected ILifecycle Presenter
    {
      get
      {
        return this.m_presenter;
      }
      set
      {
        this.m_presenter = value;
      }
    }

    public StatusView(IRenderer source, IImageSource imageSource, IThemeColors appearance, ILayoutMetrics layout)
    {
      this.m_currentSize = new Size(0, 0);
      this.m_imageSource = imageSource;
      this.m_source = source;
      this.m_appearance = appearance;
      this.m_layout = layout;
      this.InitializeComponent();
      this.m_listView.Opacity = (byte) this.m_appearance.Opacity();
      this.m_listView.BackColor = this.m_appearance.PanelColor();
      this.m_listView.Font = layout.GetRegularFont;
      this.m_listView.ForeColor = appearance.ShadowColor();
      this.m_calberenFormHeader.Font = layout.GetRegularFont;
      this.m_calberenFormHeader.ForeColor = appearance.LightTextColor();
      if (!PlatformInfo.IsPocketPC())
      {
        this.m_menuItemDone = new MenuItem();
        this.m_menuItemDone.Text = Localizer.GetText("F.Settings.VirusProtection.Done");
        this.m_menuItemDone.Click += new EventHandler(this.OnDoneClicked);
        this.mainMenu1.MenuItems.Add(this.m_menuItemDone);
      }
      this.m_presenterClosed = true;
    }

    /// <summary>
    /// Replaces the panel's rows with the given list; presenters call this once per Refresh.
    /// </summary>
    public void ShowItems(IList<StatusPanelItem> statusItems)
    {
      this.m_listView.SetStatusItems(statusItems);
    }

    protected override void OnResize(EventArgs e)
    {
      if (this.m_closing || !this.m_presenterClosed)
        return;
      // The same size skips the bitmap rebuild. m_currentSize starts at 0x0, so the first resize
      // after construction always rebuilds.
      if (this.Size == this.m_currentSize)
      {
        base.OnResize(e);
      }
      else
      {
        try
        {
          this.m_currentSize = this.Size;
          this.m_calberenFormHeader.Height = this.m_layout.BarHeight;
          // The header bitmap is sized from the client width and the layout bar height, not from
          // the header control's current size.
          this.m_calberenFormHeader.BackgroundImage = (Image) this.m_imageSource.GetBitmap(ImageKind.Header, new Size(this.ClientRectangle.Width, this.m_layout.BarHeight));
          this.m_listView.ParentBackgroundImage = (Image) this.m_source.GetBitmap(ImageKind.Background, this.testPanel1.Size);
          this.drawTitle();
        }
        finally
        {
          base.OnResize(e);
        }
      }
    }

    protected override void OnActivated(EventArgs e)
    {
      if (this.m_closing)
        return;
      try
      {
        // Refreshing on every activation means the page reloads its data each time the form is
        // activated again.
        this.Presenter.Refresh();
      }
      finally
      {
        base.OnActivated(e);
      }
    }

    private void drawTitle()
    {
      // Fills m_title from the header on first use, so designer text still survives a later clear
      // of the header.
      if (this.m_title == null)
        this.m_title = this.m_calberenFormHeader.Text;
      string headerText = this.m_title;
      // With no position, the header text becomes null while m_title keeps the title for the next
      // resize.
      Point? textPosition = this.m_layout.CalculateTextPosition(headerText, this.m_calberenFormHeader.Font);
      if (textPosition.HasValue)
      {
        this.m_calberenFormHeader.Text = headerText;
        this.m_calberenFormHeader.TextPosition = textPosition.Value;
      }
      else
        this.m_calberenFormHeader.Text = null;
    }

    private void OnDoneClicked(object sender, EventArgs e)
    {
      // Goes through the presenter, which calls CloseView, so this path ends at the same Close a
      // presenter's own Close call reaches.
      this.Presenter.Close();
    }

    protected override void Dispose(bool disposing)
    {
      // Runs the body once. m_closing is set first so the resize and activation handlers stop, and
      // base.Dispose runs in finally even if cleanup throws.
      if (this.m_disposing)
        return;
      this.m_closing = true;
      try
      {
        if (disposing)
        {
          if (this.m_menuItemDone != null)
            this.m_menuItemDone.Click -= new EventHandler(this.OnDoneClicked);
          if (this.components != null)
            this.components.Dispose();
        }
        this.m_appearance = (IThemeColors) null;
        this.m_imageSource = (IImageSource) null;
        this.m_source = (IRenderer) null;
        this.Presenter = (ILifecycle) null;
        this.m_disposing = true;
      }
      finally
      {
        base.Dispose(disposing);
      }
    }

    /// <summary>
    /// Fixed 240-pixel sizes apply until OnResize sets the header height and images from the
    /// layout.
    /// </summary>
    private void InitializeComponent()
    {
      this.m_calberenFormHeader = new FormHeader();
      this.m_listView = new StatusPanel();
      this.mainMenu1 = new MainMenu();
      this.testPanel1 = new Panel();
      this.SuspendLayout();
      this.m_calberenFormHeader.BackColor = SystemColors.Window;
      this.m_calberenFormHeader.BackgroundImage = (Image) null;
      this.m_calberenFormHeader.Dock = DockStyle.Top;
      this.m_calberenFormHeader.ForeColor = Color.White;
      this.m_calberenFormHeader.Location = new Point(0, 0);
      this.m_calberenFormHeader.Logo = (AlphaBitmap) null;
      this.m_calberenFormHeader.LogoPosition = new Point(0, 0);
      this.m_calberenFormHeader.Name = "formHeader";
      this.m_calberenFormHeader.ProductName = (AlphaBitmap) null;
      this.m_calberenFormHeader.ProductNamePosition = new Point(0, 0);
      this.m_calberenFormHeader.Size = new Size(240, 50);
      this.m_calberenFormHeader.TabIndex = 1;
      this.m_calberenFormHeader.Text = "StatusView";
      this.m_calberenFormHeader.TextPosition = new Point(0, 0);
      this.m_listView.Dock = DockStyle.Fill;
      this.m_listView.Location = new Point(0, 50);
      this.m_listView.Name = "statusPanel1";
      this.m_listView.Size = new Size(240, 218);
      this.m_listView.TabIndex = 3;
      this.testPanel1.Dock = DockStyle.Fill;
      this.testPanel1.Location = new Point(0, 50);
      this.testPanel1.Name = "testPanel1";
      this.testPanel1.Size = new Size(240, 218);
      this.testPanel1.Controls.Add((Control) this.m_listView);
      this.AutoScaleDimensions = new SizeF(96f, 96f);
      this.AutoScaleMode = AutoScaleMode.Dpi;
      this.AutoScroll = true;
      this.ClientSize = new Size(240, 268);
      this.Controls.Add((Control) this.testPanel1);
      this.Controls.Add((Control) this.m_calberenFormHeader);
      this.Menu = this.mainMenu1;
      this.MinimizeBox = false;
      this.Name = "StatusView";
      this.ResumeLayout(false);
    }

    /// <summary>
    /// An explicit interface member, so presenters reach it only through IStatusPanelHost.
    /// </summary>
    void IStatusPanelHost.CloseView()
    {
      this.Close();
    }
  }
}
