/*
 * Runs the infected-files screen: a virtual list of items held by the antivirus engine's resource
 * guard, with a presenter that turns menu actions into engine calls and a per-file record that
 * feeds a details view. The form implements IFilterView and owns the presenter, which subscribes
 * to the guard's Refreshed and ItemsChanged events in Start and pushes item counts back through
 * SetItemCount. The presenter lists ids newest-first by reversing the guard's order, and the form
 * keeps a matching id snapshot so that list rows map to engine ids. Both event-subscribing classes
 * must be disposed to detach their handlers from the shared engine.
 */
using App.Platform;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using JalviBex.Controls;
using Localizer = Common.LocalizedText;


namespace ActionHandlers
{
    /// <summary>
    /// Keeps the model of one engine item, found by fileId, in step with the resource guard, and
    /// closes its holder as soon as the item can no longer be read.
    /// </summary>
    class InfectedFileRecord : EngineHolder, IStatusProvider, IDisposable
    {
        private bool disposed;

        /// <summary>
        /// Engine id of the item; every guard and AntiVirusApi call in this class is keyed by it.
        /// </summary>
        private uint fileId;

        private IPolicyHolder holder;

        /// <summary>
        /// Filled in place by LoadDetails; the same instance lives for the whole life of the
        /// record.
        /// </summary>
        private InfectedFileModel model;

        public InfectedFileModel GetModel()
        {
            return this.model;
        }

        private void SetModel(InfectedFileModel value)
        {
            this.model = value;
        }

        /// <summary>
        /// Reloads the model first and asks the guard to refresh the item only when the load
        /// succeeds; if the item is gone, the holder is closed instead.
        /// </summary>
        public void Refresh()
        {
            if (this.LoadDetails())
            {
                EngineHolder.GetEngine().GetResourceGuard().RefreshItem(this.fileId, -1);
            }
            else
            {
                this.holder.Close();
            }
        }

        public bool CanRelease()
        {
            return AntiVirusApi.CanRemove(EngineHolder.GetEngine(), this.fileId);
        }

        /// <summary>
        /// Returns the result of the guard's TryClean for this item, the same call that
        /// QuarantineItems makes for each selected id.
        /// </summary>
        public bool IsInfected()
        {
            return EngineHolder.GetEngine().GetResourceGuard().TryClean(this.fileId);
        }

        public void RemoveFile()
        {
            AntiVirusApi.Release(EngineHolder.GetEngine(), this.fileId);
        }

        public void Close()
        {
            this.Dispose();
        }

        /// <summary>
        /// Subscribes one handler to both guard events, so any refresh or change in the item set
        /// reloads this record until Close or Dispose detaches it.
        /// </summary>
        public InfectedFileRecord(IPolicyHolder holder, uint fileId)
        {
            this.holder = holder;
            this.fileId = fileId;
            this.SetModel(new InfectedFileModel());
            // Copies the current settings token into the holder's State before any event can reach
            // the holder.
            holder.State = AppSettings.GetInstance().Token;
            EngineHolder.GetEngine().GetResourceGuard().AddRefreshed(new EventHandler(this.OnInfectedFilesChanged));
            EngineHolder.GetEngine().GetResourceGuard().AddItemsChanged(new EventHandler(this.OnInfectedFilesChanged));
        }

        public void Dispose()
        {
            this.ReleaseHandlers(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The disposed flag makes repeated calls do nothing; the handlers are detached only on the
        /// disposing path.
        /// </summary>
        protected void ReleaseHandlers(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    EngineHolder.GetEngine().GetResourceGuard().RemoveRefreshed(new EventHandler(this.OnInfectedFilesChanged));
                    EngineHolder.GetEngine().GetResourceGuard().RemoveItemsChanged(new EventHandler(this.OnInfectedFilesChanged));
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// Runs for both guard events; when the item can no longer be found, for example after it
        /// was deleted elsewhere, the holder is closed.
        /// </summary>
        private void OnInfectedFilesChanged(object sender, EventArgs e)
        {
            if (!this.LoadDetails())
            {
                this.holder.Close();
            }
        }

        /// <summary>
        /// Reads the item with TryGetItem and fills the model only on success, returning false so
        /// that callers can close the holder.
        /// </summary>
        private bool LoadDetails()
        {
            string fileName;
            UpdateMode threat;
            bool removed;
            bool flag;
            string[] signatures;
            if (EngineHolder.GetEngine().GetResourceGuard().TryGetItem(this.fileId, -1, out fileName, out threat, out removed, out flag, true, out signatures))
            {
                this.GetModel().FilePath = fileName;
                this.GetModel().Threat = threat;
                // Cleared first so that each reload replaces the signature list instead of
                // appending duplicates.
                this.GetModel().Infections.Clear();
                foreach (string signature in signatures)
                {
                    this.GetModel().Infections.Add(signature);
                }
                // Called only after path, threat and infections are all set, so the holder never
                // renders a half-filled model.
                this.holder.RefreshDetails();
                return true;
            }
            return false;
        }
    }

    /// <summary>
    /// The list view for infected files; it shows rows through the presenter and translates user
    /// actions into presenter calls.
    /// </summary>
    public class InfectedFilesForm : Form, IScanSource, IFilterView
    {
        private IScanCache presenter;
        private IRenderer renderer;
        private IImageSource images;
        private IThemeColors colors;
        private ILayoutMetrics metrics;
        private BackgroundPanel emptyBackground;
        private TransparentLabel emptyLabel;
        private bool disposing;
        private bool initialized;
        private bool disposed;
        private ContextMenu contextMenu;
        private IContainer components;
        private MainMenu mainMenu;
        private Panel panel;
        private JalviBex.Controls.MobileSecurity.ListView listView;
        private MenuItem leftMenuItem;
        private FormHeader formHeader;
        private MenuItem menuMenuItem;
        private MenuItem showDetailsMenuItem;
        private MenuItem releaseMenuItem;
        private MenuItem deleteMenuItem;
        private MenuItem quarantineMenuItem;
        private MenuItem selectAllMenuItem;
        private MenuItem contextReleaseMenuItem;
        private MenuItem contextDeleteMenuItem;
        private MenuItem contextQuarantineMenuItem;
        /// <summary>
        /// Id snapshot in display order: row i of the list shows itemIds[i]; it is replaced on each
        /// SetItemCount.
        /// </summary>
        private IList<uint> itemIds = new List<uint>();
        /// <summary>
        /// Starts at 0x0, so the first OnResize after construction always runs the full layout.
        /// </summary>
        private Size lastSize = new Size(0, 0);

        public ProtectionFeature Kind
        {
            get { return ProtectionFeature.E; }
        }

        /// <summary>
        /// Resizes the virtual list to count and carries the selection and focus across the change
        /// by id rather than by row index.
        /// </summary>
        public void SetItemCount(int count)
        {
            IList<uint> list = this.presenter.GetIds();
            IList<uint> list2 = this.GetSelectedIds();
            uint num;
            // The focused id is read from the old snapshot before VirtualListSize changes, because
            // the old row index means nothing in the new list.
            if ((this.itemIds.Count > 0) && (this.listView.FocusedItemIndex >= 0))
            {
                num = this.itemIds[this.listView.FocusedItemIndex];
            }
            else
            {
                // 0 stands for no focused item; focus is then restored only if the new list
                // contains id 0.
                num = 0u;
            }
            this.listView.VirtualListSize = count;
            if (list.Count > 0)
            {
                foreach (uint num2 in list2)
                {
                    if (list.Contains(num2))
                    {
                        // Example: old itemIds [7,5,3] with row 1 (id 5) selected; new list
                        // [9,7,5,3] gives IndexOf(5) = 2, so row 2 is selected.
                        int num3 = list.IndexOf(num2);
                        if (!this.listView.SelectedItems.Contains(num3))
                        {
                            this.listView.SelectedItems.Add(num3);
                        }
                    }
                }
                if (list.Contains(num))
                {
                    this.listView.FocusedItemIndex = list.IndexOf(num);
                }
            }
            // A non-empty list with a valid focus but no selection gets the focused row selected,
            // so the action menus have a target.
            if (((this.listView.VirtualListSize > 0) && (this.listView.SelectedItems.Count == 0)) && (this.listView.FocusedItemIndex >= 0))
            {
                this.listView.SelectedItems.Add(this.listView.FocusedItemIndex);
            }
            // Replaced only at the end because GetSelectedIds above had to read the old snapshot.
            this.itemIds = list;
            this.UpdateEmptyState();
        }

        public int GetItemCount()
        {
            return this.listView.VirtualListSize;
        }

        /// <summary>
        /// InitializeComponent must run before the presenter starts, since Start calls
        /// SetItemCount, which uses listView; initialized is set last so OnResize skips layout
        /// during construction.
        /// </summary>
        public InfectedFilesForm(IRenderer renderer, IImageSource images, IThemeColors colors, ILayoutMetrics metrics)
        {
            this.images = images;
            this.colors = colors;
            this.renderer = renderer;
            this.metrics = metrics;
            this.InitializeComponent();
            this.presenter = new InfectedFilesPresenter(this);
            this.presenter.Start();
            this.ApplyTheme();
            Localizer.LocalizeControls("F.InfectedFiles", this);
            // The whole menu tree is localized under the form's key, then the Menu caption is
            // overwritten with the main form's text.
            Localizer.LocalizeMenus("F.InfectedFiles", this.menuMenuItem);
            this.menuMenuItem.Text = Localizer.GetText("F.Main.MI.Menu");
            this.initialized = true;
        }

        /// <summary>
        /// The default button is Button2, No, so pressing Enter does not delete.
        /// </summary>
        public DialogResult ConfirmDelete()
        {
            string value = this.renderer.GetString("FormTitle");
            string value2 = Localizer.GetText("M.ConfirmDelete.DeleteSelectedInfectedFiles");
            return MessageBox.Show(value2, value, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2);
        }

        /// <summary>
        /// A null fileName means more than one delete failed and gives the generic message;
        /// otherwise the name fills the format string in the localizer's culture.
        /// </summary>
        public void ShowDeleteFailed(string fileName)
        {
            string value = this.renderer.GetString("FormTitle");
            string text;
            if (fileName != null)
            {
                CultureInfo culture = Localizer.Culture;
                string format = Localizer.GetText("M.DeleteFailed.UnableToDeleteFile");
                object[] args = new object[1];
                args[0] = fileName;
                text = string.Format(culture, format, args);
            }
            else
            {
                text = Localizer.GetText("M.DeleteFailed.UnableToDeleteSomeOfTheSelectedFiles");
            }
            MessageBox.Show(text, value, MessageBoxButtons.OK, MessageBoxIcon.Hand, MessageBoxDefaultButton.Button1);
        }

        /// <summary>
        /// Shows the empty overlay for zero items; otherwise removes it if it exists, re-enables
        /// the menus and puts focus and selection on the first row, then repaints.
        /// </summary>
        public void UpdateEmptyState()
        {
            if (this.listView.VirtualListSize == 0)
            {
                this.ShowEmptyState();
            }
            else
            {
                // emptyLabel being non-null marks that the overlay is showing; both overlay
                // controls are removed and disposed together.
                if (this.emptyLabel != null)
                {
                    this.leftMenuItem.Enabled = true;
                    this.menuMenuItem.Enabled = true;
                    this.panel.Controls.Remove(this.emptyLabel);
                    this.emptyLabel.Dispose();
                    this.emptyLabel = null;
                    this.panel.Controls.Remove(this.emptyBackground);
                    this.emptyBackground.Dispose();
                    this.emptyBackground = null;
                    this.listView.FocusedItemIndex = 0;
                    this.listView.SelectedItems.Add(0);
                }
                this.listView.Invalidate();
            }
        }

        /// <summary>
        /// Puts focus and selection on the first row when the form opens; the finally block still
        /// runs base.OnLoad if that throws.
        /// </summary>
        protected override void OnLoad(EventArgs e)
        {
            if (!this.disposing)
            {
                try
                {
                    this.listView.FocusedItemIndex = 0;
                    this.listView.SelectedItems.Add(0);
                }
                finally
                {
                    base.OnLoad(e);
                }
            }
        }

        /// <summary>
        /// Skipped while disposing or before construction ends; the costly work runs only when the
        /// size has really changed.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            if (!this.disposing && this.initialized)
            {
                if (this.Size == this.lastSize)
                {
                    base.OnResize(e);
                }
                else
                {
                    this.lastSize = this.Size;
                    try
                    {
                        this.formHeader.Height = this.metrics.BarHeight;
                        // The header bitmap is rebuilt at the current client width and bar height,
                        // so it stretches with the form.
                        this.formHeader.BackgroundImage = this.images.GetBitmap(ImageKind.Header, new Size(this.ClientRectangle.Width, this.metrics.BarHeight));
                        this.listView.ParentBackgroundImage = this.renderer.GetBitmap(ImageKind.Background, this.panel.Size);
                        // The overlay reuses the list's new background image, so it has to be laid
                        // out after the image is replaced.
                        this.LayoutEmptyState();
                        this.PositionHeaderText();
                    }
                    finally
                    {
                        base.OnResize(e);
                    }
                }
            }
        }

        /// <summary>
        /// Runs once; disposing the presenter detaches its guard handlers, so no engine event
        /// reaches this form after it is disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (!this.disposed)
            {
                // Set first so that OnLoad and OnResize, if raised during teardown, do nothing.
                this.disposing = true;
                try
                {
                    if (disposing)
                    {
                        if (this.presenter != null)
                        {
                            this.presenter.Dispose();
                            this.presenter = null;
                        }
                        if (this.components != null)
                        {
                            this.components.Dispose();
                            this.components = null;
                        }
                    }
                    this.renderer = null;
                    this.images = null;
                    this.colors = null;
                    this.disposed = true;
                }
                finally
                {
                    base.Dispose(disposing);
                }
            }
        }

        /// <summary>
        /// Applies theme colours and metrics over the designer defaults and sets the soft keys for
        /// the platform.
        /// </summary>
        private void ApplyTheme()
        {
            this.MinimizeBox = false;
            this.listView.SelectedItemColor = this.colors.AccentColor();
            this.listView.UnselectedItemColor = this.colors.FrameColor();
            this.listView.Opacity = ((byte)this.colors.Opacity());
            this.listView.UnselectedItemTextColor = this.colors.ShadowColor();
            this.listView.SelectedItemTextColor = this.colors.HighlightColor();
            this.listView.ItemHeight = this.metrics.VerticalChromeHeight;
            this.listView.RetrieveVirtualItem += new JalviBex.Controls.RetrieveVirtualItemEventHandler(this.OnRetrieveVirtualItem);
            this.listView.Font = this.metrics.GetRegularFont;
            this.listView.BoldFont = this.metrics.GetBoldFont;
            // Replaces the ImageAndTwoText layout set in InitializeComponent.
            this.listView.ItemType = ItemType.TwoTextOneLine;
            this.formHeader.Font = this.metrics.GetRegularFont;
            this.formHeader.ForeColor = this.colors.LightTextColor();
            // On PocketPC, Show Details moves from the menu to the left soft key and the list gets
            // a context menu with the three actions; the return skips the Done wiring.
            if (PlatformInfo.IsPocketPC())
            {
                this.menuMenuItem.MenuItems.Remove(this.showDetailsMenuItem);
                this.leftMenuItem.Text = Localizer.GetText("F.InfectedFiles.ShowDetails");
                this.leftMenuItem.Click += new EventHandler(this.OnShowDetailsClick);
                this.contextMenu = new ContextMenu();
                this.contextMenu.Popup += new EventHandler(this.OnMenuPopup);
                this.contextMenu.MenuItems.Add(this.contextDeleteMenuItem);
                this.contextMenu.MenuItems.Add(this.contextReleaseMenuItem);
                this.contextMenu.MenuItems.Add(this.contextQuarantineMenuItem);
                Localizer.LocalizeMenus("F.InfectedFiles", this.contextMenu);
                this.listView.ContextMenu = this.contextMenu;
                return;
            }
            // On other platforms, the left soft key is Done, which closes the form through the
            // presenter.
            this.leftMenuItem.Text = Localizer.GetText("F.Settings.VirusProtection.Done");
            this.leftMenuItem.Click += new EventHandler(this.OnDoneClick);
        }

        /// <summary>
        /// Creates the label and background only once and keeps them until UpdateEmptyState removes
        /// them; it disables Menu, and on PocketPC also the left key, since with no rows there are
        /// no details to show.
        /// </summary>
        private void ShowEmptyState()
        {
            if (this.emptyLabel == null)
            {
                this.emptyLabel = new TransparentLabel();
                this.emptyLabel.Text = Localizer.GetText("F.InfectedFiles.NoInfectedFiles");
                this.emptyLabel.Font = this.metrics.GetRegularFont;
                this.emptyLabel.Opacity = ((byte)this.colors.Opacity());
                this.emptyLabel.BackColor = this.colors.PanelColor();
                this.panel.Controls.Add(this.emptyLabel);
            }
            if (this.emptyBackground == null)
            {
                this.emptyBackground = new BackgroundPanel();
                this.emptyBackground.Dock = DockStyle.Top;
                this.emptyBackground.EdgeWidth = 1;
                this.emptyBackground.Location = new Point(0, 0);
                this.emptyBackground.BackColor = this.colors.PanelColor();
                this.emptyBackground.Opacity = ((byte)this.colors.Opacity());
                this.panel.Controls.Add(this.emptyBackground);
            }
            this.LayoutEmptyState();
            this.menuMenuItem.Enabled = false;
            if (PlatformInfo.IsPocketPC())
            {
                this.leftMenuItem.Enabled = false;
            }
        }

        /// <summary>
        /// Example: client width 240 with HeaderPadding 8 lets the label wrap at 224; a label 100
        /// wide is then placed at x = 70, y = 8.
        /// </summary>
        private void LayoutEmptyState()
        {
            if (this.emptyLabel != null)
            {
                this.emptyLabel.ParentBackgroundImage = this.listView.ParentBackgroundImage;
                // HeaderPadding << 1 is twice the padding, one for each side.
                this.emptyLabel.ResizeToTextSize(base.ClientSize.Width - (this.metrics.HeaderPadding << 1));
                this.emptyLabel.Location = new Point((base.ClientSize.Width - this.emptyLabel.Width) / 2, this.metrics.HeaderPadding);
            }
            if (this.emptyBackground != null)
            {
                this.emptyBackground.Height = this.panel.Height;
                this.emptyBackground.ParentBackgroundImage = this.listView.ParentBackgroundImage;
            }
        }

        /// <summary>
        /// If the metrics cannot place the title, the header text is cleared instead of being drawn
        /// in a bad spot.
        /// </summary>
        private void PositionHeaderText()
        {
            Point? position = this.metrics.CalculateTextPosition(this.formHeader.Text, this.formHeader.Font);
            if (position != null)
            {
                this.formHeader.TextPosition = position.Value;
            }
            else
            {
                this.formHeader.Text = null;
            }
        }

        /// <summary>
        /// Runs on each popup of either menu: Delete needs any selection, while Release and
        /// Quarantine follow the presenter's check of the selected ids.
        /// </summary>
        private void UpdateMenuState()
        {
            bool enabled;
            bool enabled2;
            List<uint> list = this.GetSelectedIds();
            this.presenter.GetActionAvailability(list, out enabled, out enabled2);
            // The main menu and context menu items are kept in step, whichever menu is opened.
            this.contextReleaseMenuItem.Enabled = (this.releaseMenuItem.Enabled = enabled);
            this.contextQuarantineMenuItem.Enabled = (this.quarantineMenuItem.Enabled = enabled2);
            this.contextDeleteMenuItem.Enabled = (this.deleteMenuItem.Enabled = (list.Count != 0));
        }

        /// <summary>
        /// Builds each visible row on demand from the presenter: file name, state text and an icon.
        /// </summary>
        private void OnRetrieveVirtualItem(int index, out JalviBex.Controls.ListViewItem item)
        {
            uint num;
            string name;
            string subItem;
            bool flag;
            this.presenter.LoadItem(index, out num, out name, out subItem, out flag);
            Bitmap bitmap = null;
            // The LoadItem flag chooses the icon: true gives the infected-file image, false the
            // quarantined one.
            if (flag)
            {
                bitmap = this.images.GetBitmap(ImageKind.InfectedFile, this.metrics.ButtonSize);
            }
            else
            {
                bitmap = this.images.GetBitmap(ImageKind.QuarantinedFile, this.metrics.ButtonSize);
            }
            item = new JalviBex.Controls.ListViewItem(0, bitmap, name, subItem);
        }

        /// <summary>
        /// Checks both bounds before indexing, because a click can come while the snapshot and list
        /// size differ.
        /// </summary>
        private void OnItemClicked(object sender, int index)
        {
            if (((this.itemIds.Count > 0) && (this.listView.FocusedItemIndex >= 0)) && (this.listView.FocusedItemIndex < this.itemIds.Count))
            {
                this.presenter.ShowItemDetails(this.itemIds[this.listView.FocusedItemIndex]);
            }
        }

        private void OnDoneClick(object sender, EventArgs e)
        {
            this.presenter.Close();
        }

        private void OnShowDetailsClick(object sender, EventArgs e)
        {
            if ((this.itemIds.Count != 0) && (this.listView.FocusedItemIndex >= 0))
            {
                this.presenter.ShowItemDetails(this.itemIds[this.listView.FocusedItemIndex]);
            }
        }

        private void OnReleaseClick(object sender, EventArgs e)
        {
            this.presenter.ReleaseItems(this.GetSelectedIds());
        }

        private void OnDeleteClick(object sender, EventArgs e)
        {
            this.presenter.ConfirmAndDelete(this.GetSelectedIds());
        }

        private void OnQuarantineClick(object sender, EventArgs e)
        {
            this.presenter.QuarantineItems(this.GetSelectedIds());
        }

        private void OnSelectAllClick(object sender, EventArgs e)
        {
            this.listView.SelectAllItems();
        }

        private void OnMenuPopup(object sender, EventArgs e)
        {
            this.UpdateMenuState();
        }

        /// <summary>
        /// Maps selected row indices to ids through the current snapshot; with an empty snapshot it
        /// returns an empty list, which keeps Delete disabled.
        /// </summary>
        private List<uint> GetSelectedIds()
        {
            List<uint> result = new List<uint>();
            if (this.itemIds != null && this.itemIds.Count > 0)
            {
                foreach (int index in this.listView.SelectedItems) {
                    result.Add(this.itemIds[index]);
                }
            }
            return result;
        }

        /// <summary>
        /// Designer setup: creates the menus, list and header and wires their events; many texts,
        /// colours and sizes here are replaced later by ApplyTheme, localization and OnResize.
        /// </summary>
        private void InitializeComponent()
        {
            this.mainMenu = new MainMenu();
            this.leftMenuItem = new MenuItem();
            this.menuMenuItem = new MenuItem();
            this.deleteMenuItem = new MenuItem();
            this.releaseMenuItem = new MenuItem();
            this.quarantineMenuItem = new MenuItem();
            this.showDetailsMenuItem = new MenuItem();
            this.selectAllMenuItem = new MenuItem();
            this.contextDeleteMenuItem = new MenuItem();
            this.contextReleaseMenuItem = new MenuItem();
            this.contextQuarantineMenuItem = new MenuItem();
            this.panel = new Panel();
            this.listView = new JalviBex.Controls.MobileSecurity.ListView();
            this.formHeader = new FormHeader();
            this.panel.SuspendLayout();
            base.SuspendLayout();
            this.mainMenu.MenuItems.Add(this.leftMenuItem);
            this.mainMenu.MenuItems.Add(this.menuMenuItem);
            this.leftMenuItem.Text = "";
            this.menuMenuItem.Text = "Menu";
            this.menuMenuItem.MenuItems.Add(this.deleteMenuItem);
            this.menuMenuItem.MenuItems.Add(this.releaseMenuItem);
            this.menuMenuItem.MenuItems.Add(this.quarantineMenuItem);
            this.menuMenuItem.MenuItems.Add(this.showDetailsMenuItem);
            this.menuMenuItem.MenuItems.Add(this.selectAllMenuItem);
            this.menuMenuItem.Popup += new EventHandler(this.OnMenuPopup);
            this.deleteMenuItem.Text = "Delete";
            this.deleteMenuItem.Click += new EventHandler(this.OnDeleteClick);
            this.releaseMenuItem.Text = "Release";
            this.releaseMenuItem.Click += new EventHandler(this.OnReleaseClick);
            this.quarantineMenuItem.Text = "Quarantine";
            this.quarantineMenuItem.Click += new EventHandler(this.OnQuarantineClick);
            this.showDetailsMenuItem.Text = "ShowDetails";
            this.showDetailsMenuItem.Click += new EventHandler(this.OnShowDetailsClick);
            this.selectAllMenuItem.Text = "SelectAll";
            this.selectAllMenuItem.Click += new EventHandler(this.OnSelectAllClick);
            this.contextDeleteMenuItem.Text = "Delete";
            this.contextDeleteMenuItem.Click += new EventHandler(this.OnDeleteClick);
            this.contextReleaseMenuItem.Text = "Release";
            this.contextReleaseMenuItem.Click += new EventHandler(this.OnReleaseClick);
            this.contextQuarantineMenuItem.Text = "Quarantine";
            this.contextQuarantineMenuItem.Click += new EventHandler(this.OnQuarantineClick);
            this.panel.Controls.Add(this.listView);
            this.panel.Dock = DockStyle.Fill;
            this.panel.Location = new Point(0, 50);
            this.panel.Name = "panel";
            this.panel.Size = new Size(240, 218);
            this.listView.BoldFont = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold);
            this.listView.DimmedSelectedItemTextColor = Color.FromArgb(153, 153, 153);
            this.listView.DimmedUnselectedItemTextColor = Color.FromArgb(70, 62, 63);
            this.listView.DisabledItemBrightness = 80;
            this.listView.Dock = DockStyle.Fill;
            this.listView.FocusedItemIndex = 0;
            this.listView.ItemHeight = 40;
            this.listView.ItemType = ItemType.ImageAndTwoText;
            this.listView.Location = new Point(0, 0);
            this.listView.Name = "listView";
            this.listView.ParentBackgroundImage = null;
            this.listView.Selectable = true;
            this.listView.SelectedItemColor = Color.Blue;
            this.listView.SelectedItemFocusRectangleColor = Color.Black;
            this.listView.SelectedItemTextColor = Color.White;
            this.listView.Size = new Size(240, 218);
            this.listView.TabIndex = 1;
            this.listView.UnselectedItemColor = Color.White;
            this.listView.UnselectedItemFocusRectangleColor = Color.Black;
            this.listView.UnselectedItemTextColor = Color.Black;
            this.listView.VirtualListSize = 1;
            this.listView.VirtualMode = true;
            this.listView.ItemClicked += new ItemClickedEventHandler(this.OnItemClicked);
            this.formHeader.BackColor = Color.FromArgb(192, 224, 255);
            this.formHeader.BackgroundImage = null;
            this.formHeader.Dock = DockStyle.Top;
            this.formHeader.ForeColor = Color.White;
            this.formHeader.Location = new Point(0, 0);
            this.formHeader.Logo = null;
            this.formHeader.LogoPosition = new Point(0, 0);
            this.formHeader.Name = "formHeader";
            this.formHeader.ProductName = null;
            this.formHeader.ProductNamePosition = new Point(0, 0);
            this.formHeader.Size = new Size(240, 50);
            this.formHeader.TabIndex = 0;
            this.formHeader.TabStop = false;
            this.formHeader.Text = "InfectedFiles";
            this.formHeader.TextPosition = new Point(0, 0);
            this.AutoScaleMode = AutoScaleMode.None;
            this.AutoScroll = true;
            base.ClientSize = new Size(240, 268);
            base.Controls.Add(this.panel);
            base.Controls.Add(this.formHeader);
            this.Menu = this.mainMenu;
            base.Name = "InfectedFilesView";
            this.panel.ResumeLayout(false);
            base.ResumeLayout(false);
        }

        /// <summary>
        /// Explicit IFilterView.Close so the presenter can close the form through the interface.
        /// </summary>
        void IFilterView.Close()
        {
            this.Close();
        }
    }

    /// <summary>
    /// Turns form requests into engine calls and pushes guard changes back to the view:
    /// ItemsChanged resets the item count and Refreshed updates the empty state.
    /// </summary>
    class InfectedFilesPresenter : EngineHolder, IScanCache, IDisposable
    {
        private IFilterView view;
        private bool disposed;

        public InfectedFilesPresenter(IFilterView view)
        {
            this.view = view;
        }

        public void Dispose()
        {
            this.DisposeCore(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// An empty id list gives false for both without asking the engine.
        /// </summary>
        public void GetActionAvailability(IList<uint> ids, out bool canRelease, out bool canQuarantine)
        {
            canRelease = false;
            canQuarantine = false;
            if (ids.Count != 0)
            {
                EngineHolder.GetEngine().GetResourceGuard().EvaluateItems(ids, out canRelease, out canQuarantine);
            }
        }

        /// <summary>
        /// Reverses the guard's order so the newest item comes first. Example: guard ids [10,11,12]
        /// give [12,11,10].
        /// </summary>
        public List<uint> GetIds()
        {
            Collection<uint> linkedReadOnlyCollection = EngineHolder.GetEngine().GetResourceGuard().GetItemIds();
            List<uint> list = new List<uint>(linkedReadOnlyCollection.Count);
            for (int i = linkedReadOnlyCollection.Count - 1; i >= 0; i--)
            {
                list.Add((uint)linkedReadOnlyCollection[i]);
            }
            return list;
        }

        /// <summary>
        /// Uses the same reversal as GetIds: with 3 items, position 0 reads guard index 2, so rows
        /// and itemIds stay in line.
        /// </summary>
        public void LoadItem(int position, out uint id, out string fileName, out string state, out bool canBeReleasedOrDeleted)
        {
            int index = EngineHolder.GetEngine().GetResourceGuard().GetItemCount();
            UpdateMode h;
            bool flag;
            string[] array;
            // On failure, both strings are set to empty; id and the flag keep whatever GetItemAt
            // wrote.
            if (!EngineHolder.GetEngine().GetResourceGuard().GetItemAt(index - 1 - position, out id, out fileName, out h, out flag, false, out array, out canBeReleasedOrDeleted))
            {
                state = "";
                fileName = "";
                return;
            }
            fileName = Path.GetFileName(fileName);
            // UpdateMode.F shows as Quarantined; every other mode shows as Released.
            if (h == UpdateMode.F)
            {
                state = Localizer.GetText("F.InfectedFiles.Quarantined");
                return;
            }
            state = Localizer.GetText("F.InfectedFiles.Released");
        }

        /// <summary>
        /// Loads the whole row just to return its id.
        /// </summary>
        public uint GetItemId(int position)
        {
            uint result;
            string fileName;
            string state;
            bool canBeReleasedOrDeleted;
            LoadItem(position, out result, out fileName, out state, out canBeReleasedOrDeleted);
            return result;
        }

        /// <summary>
        /// Returns the input unchanged when the user declines; otherwise returns the list that
        /// AntiVirusApi.Delete returns, which this method treats as the failures to report.
        /// </summary>
        public List<uint> ConfirmAndDelete(List<uint> ids)
        {
            if (this.view.ConfirmDelete() != DialogResult.Yes)
            {
                return ids;
            }
            // ItemsChanged is detached during the delete so the view is updated once afterwards,
            // not on each change the delete raises.
            EngineHolder.GetEngine().GetResourceGuard().RemoveItemsChanged(new EventHandler(OnCountChanged));
            List<uint> list = AntiVirusApi.Delete(EngineHolder.GetEngine(), ids);
            if (list.Count > 0)
            {
                string fileName = null;
                // Only a single failure is reported by name; for several, a null name brings up
                // the generic message.
                if (list.Count == 1)
                {
                    fileName = GetFileName(list[0]);
                }
                this.view.ShowDeleteFailed(fileName);
            }
            EngineHolder.GetEngine().GetResourceGuard().AddItemsChanged(new EventHandler(OnCountChanged));
            this.OnCountChanged(null, EventArgs.Empty);
            return list;
        }

        /// <summary>
        /// Refreshed is detached while TryClean runs for each id, then one manual call updates the
        /// view; TryClean's results are ignored.
        /// </summary>
        public void QuarantineItems(IList<uint> ids)
        {
            EngineHolder.GetEngine().GetResourceGuard().RemoveRefreshed(new EventHandler(OnStateChanged));
            foreach (uint num in ids)
            {
                EngineHolder.GetEngine().GetResourceGuard().TryClean(num);
            }
            EngineHolder.GetEngine().GetResourceGuard().AddRefreshed(new EventHandler(OnStateChanged));
            this.OnStateChanged(null, EventArgs.Empty);
        }

        /// <summary>
        /// Same pattern as QuarantineItems: one batch release with Refreshed detached, then one
        /// view update.
        /// </summary>
        public void ReleaseItems(IList<uint> ids)
        {
            EngineHolder.GetEngine().GetResourceGuard().RemoveRefreshed(new EventHandler(OnStateChanged));
            AntiVirusApi.Release(EngineHolder.GetEngine(), ids);
            EngineHolder.GetEngine().GetResourceGuard().AddRefreshed(new EventHandler(OnStateChanged));
            this.OnStateChanged(null, EventArgs.Empty);
        }

        public void ShowItemDetails(uint id)
        {
            EngineHolder.GetEngine().GetSession().Open(ProtectionFeature.e, id);
        }

        public void Close()
        {
            this.view.Close();
        }

        /// <summary>
        /// Pushes the initial count before subscribing, so the view has its first list before any
        /// event arrives.
        /// </summary>
        public void Start()
        {
            this.view.SetItemCount(EngineHolder.GetEngine().GetResourceGuard().GetItemCount());
            EngineHolder.GetEngine().GetResourceGuard().AddRefreshed(new EventHandler(OnStateChanged));
            EngineHolder.GetEngine().GetResourceGuard().AddItemsChanged(new EventHandler(OnCountChanged));
        }

        /// <summary>
        /// The flag makes repeated disposal do nothing; handlers are detached only on the disposing
        /// path.
        /// </summary>
        protected void DisposeCore(bool disposing)
        {
            if (!this.disposed)
            {
                if (disposing)
                {
                    EngineHolder.GetEngine().GetResourceGuard().RemoveRefreshed(new EventHandler(OnStateChanged));
                    EngineHolder.GetEngine().GetResourceGuard().RemoveItemsChanged(new EventHandler(OnCountChanged));
                }
                this.disposed = true;
            }
        }

        /// <summary>
        /// The TryGetItem result is not checked; the name is taken from whatever path it writes.
        /// </summary>
        private static string GetFileName(uint id)
        {
            string result;
            UpdateMode h;
            bool flag;
            bool flag2;
            string[] array;
            EngineHolder.GetEngine().GetResourceGuard().TryGetItem(id, -1, out result, out h, out flag, out flag2, false, out array);
            return Path.GetFileName(result);
        }

        /// <summary>
        /// Refreshed changes state but not the item count, so only the empty state is rechecked.
        /// </summary>
        private void OnStateChanged(object sender, EventArgs e)
        {
            this.view.UpdateEmptyState();
        }

        /// <summary>
        /// Reads a new count from the guard; SetItemCount then reloads the id snapshot and maps the
        /// selection onto it.
        /// </summary>
        private void OnCountChanged(object sender, EventArgs e)
        {
            this.view.SetItemCount(EngineHolder.GetEngine().GetResourceGuard().GetItemCount());
        }
    }
}
