/*
 * Shows the details of one infected file, picked by infectionIndex, and offers delete and
 * release-or-quarantine actions through an InfectedFileRecord presenter held as IStatusProvider.
 * The constructor builds the controls, calls the presenter's Refresh, then builds the menu from
 * State, whose X and Y flag sets decide which items are enabled and in what order they appear.
 * Each activation rebuilds the status list from the presenter's model: path, quarantine status,
 * size, creation time and numbered infection names. Menu actions call back into the presenter; a
 * delete that the presenter approves closes the form, and disposal closes the presenter.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App.Platform;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
    /**<summary>this class displays the status of the selected infected file</summary>*/
    public class InfectedFileDetailsForm : Form, IScanSource, IPolicyHolder
    {
        /// <summary>
        /// wasDisposed stops a second Dispose; isDisposing, set first in Dispose, makes
        /// RefreshDetails, OnResize and OnActivated return early.
        /// </summary>
        bool wasDisposed;
        bool isDisposing;
        IStatusProvider internalPresenter;
        IRenderer theme;
        IImageSource iconFactory;
        IThemeColors colors;
        ILayoutMetrics style;
        System.ComponentModel.IContainer components;
        FormHeader formHeader;
        StatusPanel statusPanelInfectedFileDetails;
        Panel panel;
        MainMenu mainMenu;
        MenuItem doneButton;
        MenuItem menuButton;
        MenuItem deleteButton;
        MenuItem internalReleaseMenuItem;
        /// <summary>
        /// Flag pair read through X() and Y(); set through the State property, and read by
        /// UpdateStyles and RefreshDetails.
        /// </summary>
        PositionPair state;

        /**<summary>Identifies the view</summary>*/
        public ProtectionFeature Kind
        {
            // Reports ProtectionFeature.e as this view's kind.
            get { return ProtectionFeature.e; }
        }

        public PositionPair State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
            }
        }

        public void RefreshDetails()
        {
            if (isDisposing)
            {
                return;
            }

            // The file at FilePath must exist: FileInfo.Length throws FileNotFoundException
            // otherwise.
            FileInfo fileInfo = new FileInfo(internalPresenter.GetModel().FilePath);
            long fileLength = fileInfo.Length;
            float fileSize = (float)fileLength / 1024;

            IList<StatusPanelItem> statusItems = new List<StatusPanelItem>()
            {
                new StatusPanelItem(Localizer.GetText("F.InfectedFileDetails.FileName"), internalPresenter.GetModel().FilePath)
            };

            string status;
            // A Threat value of 0 means quarantined: the menu then offers Release, enabled by the
            // ScanOptions.B flag in State.X(); any other value offers Quarantine, enabled by
            // ScanOptions.a.
            if ((int)internalPresenter.GetModel().Threat == 0)
            {
                status = Localizer.GetText("F.InfectedFiles.Quarantined");

                internalReleaseMenuItem.Text = Localizer.GetText("F.InfectedFiles.Release");
                internalReleaseMenuItem.Enabled = (this.State.X() & ScanOptions.B) == ScanOptions.B;
            }
            else
            {
                status = Localizer.GetText("F.InfectedFiles.Released");

                internalReleaseMenuItem.Text = Localizer.GetText("F.InfectedFiles.Quarantine");
                internalReleaseMenuItem.Enabled = (this.State.X() & ScanOptions.a) == ScanOptions.a;
            }

            statusItems.Add(new StatusPanelItem(Localizer.GetText("F.InfectedFileDetails.Status"), status));

            // Kilobytes are 1024-byte units: 2560 bytes shows as 2.50 KB followed by 2,560 bytes
            // in parentheses, with separators from the current UI culture.
            statusItems.Add(new StatusPanelItem(Localizer.GetText("F.NotScannedFileDetails.Size"), string.Format(Localizer.Culture, Localizer.GetText("F.NotScannedFileDetails.Xkb"), fileSize.ToString("N2", System.Globalization.CultureInfo.CurrentUICulture)) + " (" + string.Format(Localizer.Culture, Localizer.GetText("F.NotScannedFileDetails.Xbytes"), fileLength.ToString("N0", System.Globalization.CultureInfo.CurrentUICulture)) + ")"));
            statusItems.Add(new StatusPanelItem(Localizer.GetText("F.NotScannedFileDetails.Created"), fileInfo.CreationTime.ToString(System.Globalization.CultureInfo.CurrentCulture)));

            // Starts null, so a file with no infection names passes null to the panel; otherwise
            // each name gets a line like 1. name, ending in CR LF.
            string infection = null;
            int index = 1;
            foreach (string infectionName in internalPresenter.GetModel().Infections)
            {
                infection += index.ToString(System.Globalization.CultureInfo.CurrentUICulture) + ". " + infectionName + "\r\n";
                index++;
            }

            statusItems.Add(new StatusPanelItem(Localizer.GetText("F.InfectedFileDetails.InfectionsDetected"), infection));

            this.statusPanelInfectedFileDetails.SetStatusItems(statusItems);
        }

        /// <summary>
        /// Last size OnResize laid out for; an equal size skips the relayout.
        /// </summary>
        Size internalAppliedSize = new Size(0, 0);

        public InfectedFileDetailsForm(IRenderer theme, IImageSource iconFactory, IThemeColors colors, ILayoutMetrics style, uint infectionIndex)
        {
            this.theme = theme;
            this.iconFactory = iconFactory;
            this.colors = colors;
            this.style = style;

            // The presenter receives this view and the infection index; it is created before
            // InitializeComponent and first used after it.
            internalPresenter = new InfectedFileRecord(this, infectionIndex);

            this.InitializeComponent();
            // Runs before UpdateStyles, which builds the menu from State; in this constructor only
            // Refresh comes between creating the controls and that read.
            internalPresenter.Refresh();
            this.UpdateStyles();
        }

        protected override void OnResize(System.EventArgs e)
        {
            // No construction flag is checked here: any size change after creation relayouts the
            // header and the status background.
            if (this.isDisposing)
            {
                return;
            }
            if (this.Size == this.internalAppliedSize)
            {
                base.OnResize(e);
                return;
            }
            try
            {
                this.internalAppliedSize = this.Size;

                // Update the size and position of the header
                this.formHeader.Height = this.style.BarHeight;

                // update the logo on the header
                this.formHeader.BackgroundImage = this.iconFactory.GetBitmap(ImageKind.Header, this.formHeader.Size);
               
                //update the header texts and check whether they will even fit the header
                this.UpdateHeaderTexts();
                // The status background is sized from the docked panel, not from the form.
                this.statusPanelInfectedFileDetails.ParentBackgroundImage = this.theme.GetBitmap(ImageKind.Background, this.panel.Size);
            }
            finally
            {
                base.OnResize(e);
            }
        }

        protected override void OnActivated(System.EventArgs e)
        {
            if (isDisposing)
            {
                return;
            }
            try
            {
                // Runs on every activation, rebuilding the list and the release menu text from the
                // model as it is then.
                this.RefreshDetails();
            }
            finally
            {
                base.OnActivated(e);
            }
        }

        private void CloseButton_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        private void ReleaseOrQuarantineMenuItem_Click(object sender, System.EventArgs e)
        {
            // Uses the same Threat test as RefreshDetails: 0 calls RemoveFile and anything else
            // calls IsInfected, matching the Release and Quarantine texts.
            if ((int)internalPresenter.GetModel().Threat == 0)
            {
                internalPresenter.RemoveFile();
            }
            else
            {
                internalPresenter.IsInfected();
            }
        }

        private void DeleteButton_Click(object sender, System.EventArgs e)
        {
            // The form closes only when CanRelease returns true; otherwise it stays open.
            if (internalPresenter.CanRelease())
            {
                Close();
            }
        }

        private void UpdateStyles()
        {
            // Update the status panel style.
            this.statusPanelInfectedFileDetails.Opacity = (byte)this.colors.Opacity();
            this.statusPanelInfectedFileDetails.BackColor = this.colors.PanelColor();
            this.statusPanelInfectedFileDetails.Font = this.style.GetRegularFont;
            this.statusPanelInfectedFileDetails.ForeColor = this.colors.ShadowColor();

            // Update the header style
            this.formHeader.ForeColor = this.colors.LightTextColor();
            this.formHeader.Font = this.style.GetRegularFont;

            // Build the menu
            if (PlatformInfo.IsPocketPC())
            {
                // On PocketPC both items sit on the menu bar, with Delete first when State.Y()
                // carries ScanOptions.A and Release/Quarantine first otherwise.
                if ((this.State.Y() & ScanOptions.A) == ScanOptions.A)
                {
                    this.mainMenu.MenuItems.Add(this.deleteButton);
                    this.mainMenu.MenuItems.Add(this.internalReleaseMenuItem);
                }
                else
                {
                    this.mainMenu.MenuItems.Add(this.internalReleaseMenuItem);
                    this.mainMenu.MenuItems.Add(this.deleteButton);
                }
            }
            else
            {
                // Elsewhere the bar holds Done and a Menu submenu containing Delete, then
                // Release/Quarantine.
                this.menuButton = new MenuItem();
                this.menuButton.Text = Localizer.GetText("B.Menu");
                this.doneButton = new MenuItem();
                this.doneButton.Text = Localizer.GetText("SP.Menu.Done");
                this.doneButton.Click += new System.EventHandler(this.CloseButton_Click);
                this.menuButton.MenuItems.Add(this.deleteButton);
                this.menuButton.MenuItems.Add(this.internalReleaseMenuItem);
                this.mainMenu.MenuItems.Add(this.doneButton);
                this.mainMenu.MenuItems.Add(this.menuButton);
            }

            // Click handlers are attached here, so this method must run only once, as the
            // constructor does; Delete is enabled only when State.X() carries ScanOptions.B, while
            // the release item's text waits for RefreshDetails.
            this.deleteButton.Text = Localizer.GetText("F.InfectedFiles.Delete");
            this.deleteButton.Click += new System.EventHandler(this.DeleteButton_Click);
            this.internalReleaseMenuItem.Click += new System.EventHandler(this.ReleaseOrQuarantineMenuItem_Click);
            this.deleteButton.Enabled = (this.State.X() & ScanOptions.B) == ScanOptions.B;
        }

        private void UpdateHeaderTexts()
        {
            string headerText = Localizer.GetText("F.InfectedFileDetails.InfectedFileDetails");
            System.Nullable<System.Drawing.Point> textPosition = this.style.CalculateTextPosition(headerText, this.formHeader.Font);

            if (textPosition != null)
            {
                // Text is set on every call, so a header cleared at a small size gets its text
                // back on a later resize where it fits.
                this.formHeader.Text = headerText;
                this.formHeader.TextPosition = textPosition.Value;
            }
            else
            {
                this.formHeader.Text = null;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (!this.wasDisposed)
            {
                this.isDisposing = true;

                try
                {
                    if (disposing)
                    {
                        if (components != null)
                        {
                            components.Dispose();
                            components = null;
                        }

                        // The presenter is closed only for an explicit dispose; the references
                        // below are dropped either way.
                        this.internalPresenter.Close();
                    }

                    // release resources
                    theme = null;
                    colors = null;
                    iconFactory = null;
                    internalPresenter = null;

                    this.wasDisposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Menu item texts start empty; UpdateStyles and RefreshDetails fill them.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new System.Windows.Forms.MainMenu();
            this.deleteButton = new System.Windows.Forms.MenuItem();
            this.internalReleaseMenuItem = new System.Windows.Forms.MenuItem();
            this.panel = new System.Windows.Forms.Panel();
            this.statusPanelInfectedFileDetails = new StatusPanel();
            this.formHeader = new FormHeader();
            this.panel.SuspendLayout();
            this.SuspendLayout();

            // set text for MenuItems
            this.deleteButton.Text = "";
            this.internalReleaseMenuItem.Text = "";

            // 
            // panel
            // 
            this.panel.Controls.Add(this.statusPanelInfectedFileDetails);
            this.panel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel.Location = new System.Drawing.Point(0, 51);
            this.panel.Name = "panel";
            this.panel.Size = new System.Drawing.Size(240, 217);

            // 
            // statusPanelInfectedFileDetails
            // 
            this.statusPanelInfectedFileDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.statusPanelInfectedFileDetails.Location = new System.Drawing.Point(0, 0);
            this.statusPanelInfectedFileDetails.Name = "statusPanel";
            this.statusPanelInfectedFileDetails.ParentBackgroundImage = null;
            this.statusPanelInfectedFileDetails.Size = new System.Drawing.Size(240, 217);
            this.statusPanelInfectedFileDetails.TabIndex = 0;
            // 
            // formHeader
            // 
            this.formHeader.BackColor = System.Drawing.Color.FromArgb(192, 224, 255);
            this.formHeader.BackgroundImage = null;
            this.formHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.formHeader.Location = new System.Drawing.Point(0, 0);
            this.formHeader.Logo = null;
            this.formHeader.LogoPosition = new System.Drawing.Point(0, 0);
            this.formHeader.Name = "formHeader";
            this.formHeader.ProductName = null;
            this.formHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
            this.formHeader.Size = new System.Drawing.Size(240, 51);
            this.formHeader.TabIndex = 1;
            this.formHeader.TabStop = false;
            this.formHeader.Text = "formHeader1";
            this.formHeader.TextPosition = new System.Drawing.Point(0, 0);
            // 
            // InfectedFileDetailsView
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.AutoScroll = true;
            this.ClientSize = new System.Drawing.Size(240, 268);
            this.Controls.Add(this.panel);
            this.Controls.Add(this.formHeader);
            this.Menu = this.mainMenu;
            this.MinimizeBox = false;
            this.Name = "InfectedFileDetailsView";
            this.panel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Explicit IPolicyHolder member for the presenter; it routes to Form.Close.
        /// </summary>
        void IPolicyHolder.Close()
        {
            this.Close();
        }
    }
}
