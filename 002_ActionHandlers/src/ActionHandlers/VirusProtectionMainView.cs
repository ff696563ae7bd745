/*
 * Shows the main antivirus screen as a five-row list and passes each row click to a MainPresenter
 * that is created with this form as its view. The form and the presenter share state through the
 * IDateTracker members. The last scan and update dates stored here, and the presenter's
 * RealTimeEnabled, are read each time the list is built. The list is built in the constructor and
 * rebuilt from scratch on every activation after RefreshStatus. OnResize regenerates the header
 * and background bitmaps only when the size changes, and the _isDisposed and _isInitialized flags
 * keep the UI overrides from acting before construction ends or once disposal starts.
 */
#region Using directives

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using App.Platform;
using JalviBex.Controls;
using JalviBex.Mobile.AntiVirus;
using Localizer = Common.LocalizedText;

using ListViewItem = JalviBex.Controls.ListViewItem;

#endregion


namespace ActionHandlers
{
	public class VirusProtectionMainView : Form, IScanSource, IDateTracker
	{
		/// <summary>
		/// Null means no scan date is known, and the list then shows the NotScanned text instead of
		/// a date.
		/// </summary>
		private DateTime? _lastScannedDate;
		private DateTime? _lastUpdatedDate;


		public ProtectionFeature Kind
		{
			get { return ProtectionFeature.VirusProtectionMainView; }
		}

		public DateTime? GetLastUpdateDate()
		{
			return _lastUpdatedDate;
		}

		/// <summary>
		/// Only stores the value; the list shows it the next time InitializeListItems runs, which
		/// happens on activation, not on this call.
		/// </summary>
		public void SetLastUpdateDate( DateTime? value )
		{
			_lastUpdatedDate = value;
		}

		public DateTime? GetLastScanDate()
		{
			return _lastScannedDate;
		}

		public void SetLastScanDate( DateTime? value )
		{
			_lastScannedDate = value;
		}

		#region Construction & Destruction

		/// <summary>
		/// Services are stored before InitializeComponent and InitializeUi because InitializeUi
		/// reads the fonts, colors and presenter; _isInitialized is set last so any resize raised
		/// while the controls are being created is ignored.
		/// </summary>
		public VirusProtectionMainView( IRenderer stringLoader, IImageSource imageLoader, IThemeColors displayProperties, ILayoutMetrics measurements )
		{
			_presenter = new MainPresenter( this );
			_imageLoader = imageLoader;
			_displayProperties = displayProperties;
			_stringLoader = stringLoader;
			_measurements = measurements;

			InitializeComponent();
			InitializeUi();
			_isInitialized = true;
		}

		#endregion


		#region UI Event Handlers

		// see also:
		// OnResize

		protected override void OnLoad( EventArgs e )
		{
			if ( !_isDisposed )
			{
				try
				{
					// Focuses the first row (Status); the finally makes sure base.OnLoad still
					// raises Load if setting focus throws, while a disposed form skips both.
					_VirusProtectionItemList.FocusedItemIndex = 0;
				}
				finally
				{
					base.OnLoad( e );
				}
			}
		}

		protected override void OnActivated( EventArgs e )
		{
			if ( _isDisposed )
			{
				return;
			}

			// on.Activated is called after OnLoad, and so on first load the statuses are already updated.
			// However, on later activations, the statuses should be sych, hence this event handler.

			try
			{
				// Clear is needed because InitializeListItems only appends, so without it each
				// activation would add five more rows; the focused index is saved first and
				// restored after the rebuild, e.g. row 2 stays highlighted.
				int index = _VirusProtectionItemList.FocusedItemIndex;
				_VirusProtectionItemList.Items.Clear();
				_presenter.RefreshStatus();
				InitializeListItems();
				_VirusProtectionItemList.FocusedItemIndex = index;
			}
			finally
			{
				base.OnActivated( e );
			}
		}

		protected override void OnResize( EventArgs e )
		{
			// Returns without calling base until construction finishes or once disposal starts, so
			// no bitmaps are requested from services that may be unset.
			if ( _isDisposed || !_isInitialized )
			{
				return;
			}
			// An unchanged size skips regenerating bitmaps but still calls base; _lastResize
			// starts at 0x0, so the first non-empty size is always processed.
			if ( this.Size == _lastResize )
			{
				base.OnResize( e );
				return;
			}
			_lastResize = this.Size;

			try
			{
				_virusProtectionFormHeader.Height = _measurements.BarHeight;
				// The header bitmap is requested at the current client width and bar height, so it
				// has to be rebuilt whenever the width changes.
				_virusProtectionFormHeader.BackgroundImage = _imageLoader.GetBitmap( ImageKind.Header, new Size( this.ClientRectangle.Width, _measurements.BarHeight ) );

				_VirusProtectionItemList.ParentBackgroundImage = _stringLoader.GetBitmap( ImageKind.Background, _VirusProtectionItemListBackgroundPanel.Size );

				ResizeListViewVisuals();
				// The item type depends on orientation, so it is reapplied after a rotation.
				_VirusProtectionItemList.ItemType = GetListItemType();
			}
			finally
			{
				base.OnResize( e );
			}
		}

		#endregion


		private void InitializeUi()
		{
			// Labels
			MinimizeBox = false;
			_VirusProtectionItemList.Font = _measurements.GetRegularFont;
			_VirusProtectionItemList.BoldFont = _measurements.GetBoldFont;
			_VirusProtectionItemList.ForeColor = _displayProperties.ShadowColor();

			_virusProtectionFormHeader.Font = _measurements.GetRegularFont;
			_virusProtectionFormHeader.ForeColor = _displayProperties.LightTextColor();

			// List
			_VirusProtectionItemList.SelectedItemColor = _displayProperties.AccentColor();
			_VirusProtectionItemList.SelectedItemTextColor = _displayProperties.HighlightColor();
			_VirusProtectionItemList.UnselectedItemColor = _displayProperties.FrameColor();
			_VirusProtectionItemList.Opacity = (byte) _displayProperties.Opacity();

			// The list reads the stored dates and the presenter's RealTimeEnabled, so it is built
			// after RefreshStatus.
			_presenter.RefreshStatus();
			InitializeListItems();

			// On Pocket PC no Done item is created and _doneMenuItem stays null, which Dispose
			// checks.
			if ( !PlatformInfo.IsPocketPC() )
			{
				_doneMenuItem = new MenuItem();
				_doneMenuItem.Text = Localizer.GetText( "F.Settings.VirusProtection.Done" );
				_doneMenuItem.Click += new EventHandler( _doneMenuItem_Click );
				_mainMenu.MenuItems.Add( _doneMenuItem );
			}
		}

		private void ResizeListViewVisuals()
		{
			if ( Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height )
			{
				_VirusProtectionItemList.ItemHeight = _measurements.ContentPadding;
			}
			else
			{
				_VirusProtectionItemList.ItemHeight = _measurements.ContentPadding;
			}
			SetMobileHeaderTitle( Localizer.GetText( "F.Main.VirusProtection.Title" ) );
		}

		private void SetMobileHeaderTitle( string title )
		{
			// When no position can be computed the title is cleared rather than drawn at a stale
			// position.
			Point? pos = _measurements.CalculateTextPosition( title, _virusProtectionFormHeader.Font );

			if ( pos.HasValue )
			{
				_virusProtectionFormHeader.Text = title;
				_virusProtectionFormHeader.TextPosition = pos.Value;
			}
			else
			{
				_virusProtectionFormHeader.Text = null;
			}
		}

		/// <summary>
		/// Landscape (width greater than height, e.g. 320x240) gives TwoTextTwoLine; portrait or
		/// square (e.g. 240x320) gives TwoTextOneLine.
		/// </summary>
		private static ItemType GetListItemType()
		{
			ItemType type;

			if ( Screen.PrimaryScreen.Bounds.Width > Screen.PrimaryScreen.Bounds.Height )
			{
				type = ItemType.TwoTextTwoLine;
			}
			else
			{
				type = ItemType.TwoTextOneLine;
			}
			return type;
		}

		private void InitializeListItems()
		{
			string lastScanString = "";

			_VirusProtectionItemList.ItemType = GetListItemType();

			// Real Protection status -----------------------------------
			_VirusProtectionItemList.Items.Add( new ListViewItem( (int) ItemAction.ScanNow, null, ( Localizer.GetText( "F.Main.VirusProtection.Status" ) ), ( Localizer.GetText( "F.Main.VirusProtection.ViewDetails" ) ) ) );

			// ScanNow -----------------------------------
			if ( _lastScannedDate != null )
			{
				// The date is formatted with the current culture's short date pattern, then
				// substituted into the localized text, which serves as a format string under
				// Localizer.Culture.
				lastScanString = string.Format( Localizer.Culture, Localizer.GetText( "F.Main.VirusProtection.LastScan" ), _lastScannedDate.Value.ToString( System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture ) );
			}
			else
			{
				lastScanString = Localizer.GetText( "F.Main.VirusProtection.NotScanned" );
			}
			// Each row's tag is an ItemAction value, and rows are added with tags 0 to 4 in order,
			// so a row's position and tag match.
			ListViewItem scanNowItem = new ListViewItem( (int) ItemAction.Update, null, ( Localizer.GetText( "F.Main.VirusProtection.ScanNow" ) ), lastScanString );
			// The scan row is enabled only while the presenter reports RealTimeEnabled; the other
			// rows are always enabled.
			scanNowItem.Enabled = _presenter.RealTimeEnabled;
			_VirusProtectionItemList.Items.Add( scanNowItem );

			// Update -----------------------------------
			if ( _lastUpdatedDate != null )
			{
				lastScanString = string.Format( Localizer.Culture, Localizer.GetText( "F.Main.VirusProtection.Updated" ), _lastUpdatedDate.Value.ToString( System.Globalization.CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern, System.Globalization.CultureInfo.CurrentCulture ) );
			}
			else
			{
				lastScanString = Localizer.GetText( "F.Main.VirusProtection.NotUpdated" );
			}
			// always allow update
			ListViewItem updateItem = new ListViewItem( (int) ItemAction.ViewDetails, null, ( Localizer.GetText( "F.Main.VirusProtection.Update" ) ), lastScanString );
			_VirusProtectionItemList.Items.Add( updateItem );

			// InfectedFiles -----------------------------------
			_VirusProtectionItemList.Items.Add( new ListViewItem( (int) ItemAction.ViewInfections, null, ( Localizer.GetText( "F.Main.VirusProtection.InfectedFiles" ) ), ( Localizer.GetText( "F.Main.VirusProtection.ViewInfections" ) ) ) );

			// Settings -----------------------------------
			_VirusProtectionItemList.Items.Add( new ListViewItem( (int) ItemAction.ViewSettings, null, ( Localizer.GetText( "F.Main.VirusProtection.Settings" ) ), ( Localizer.GetText( "F.Main.VirusProtection.ViewSettings" ) ) ) );
		}


		private void _VirusProtectionItemListBackgroundPanel_ItemClicked( object sender, int itemIndex )
		{
			// The received int is cast directly to ItemAction, so a value outside 0..4 matches no
			// case and is ignored.
			switch ( (ItemAction) itemIndex )
			{
			case ItemAction.ScanNow:
				_presenter.OpenScanner();
				break;
			case ItemAction.Update:
				_presenter.OpenQuarantine();
				break;
			case ItemAction.ViewDetails:
				_presenter.ExitApplication();
				break;
			case ItemAction.ViewInfections:
				_presenter.OpenSettings();
				break;
			case ItemAction.ViewSettings:
				_presenter.OpenUpdates();
				break;
			}
		}

		private void _doneMenuItem_Click( object sender, EventArgs e )
		{
			_presenter.CloseView();
		}


		protected override void Dispose( bool disposing )
		{
			// Once a previous call has finished, later calls return at once; _isDisposed is set
			// first so OnLoad, OnActivated and OnResize stop acting during teardown.
			if ( _isDisposeCompleted )
			{
				return;
			}
			_isDisposed = true;

			try
			{
				if ( disposing )
				{
					if ( _VirusProtectionItemList != null )
					{
						// Handlers are removed only when disposing is true, the managed path,
						// before the components are disposed.
						_VirusProtectionItemList.ItemClicked -= new ItemClickedEventHandler( _VirusProtectionItemListBackgroundPanel_ItemClicked );
					}
					if ( _doneMenuItem != null )
					{
						_doneMenuItem.Click -= new EventHandler( _doneMenuItem_Click );
					}
					if ( components != null )
					{
						components.Dispose();
						components = null;
					}
				}

				// _isDisposeCompleted is set only after these steps, so if anything above throws,
				// a later call runs again.
				_stringLoader = null;
				_imageLoader = null;
				_displayProperties = null;
				_presenter = null;
				_isDisposeCompleted = true;
			}
			finally
			{
				base.Dispose( disposing );
			}
		}


		/// <summary>
		/// Design-time layout; the header and list fonts, colors, opacity, item height and header
		/// height set here are replaced by InitializeUi and OnResize.
		/// </summary>
		private void InitializeComponent()
		{
			this._mainMenu = new System.Windows.Forms.MainMenu();
			this._virusProtectionFormHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
			this._VirusProtectionItemList = new JalviBex.Controls.MobileSecurity.ListView();
			this._VirusProtectionItemListBackgroundPanel = new System.Windows.Forms.Panel();
			this._VirusProtectionItemListBackgroundPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _virusProtectionFormHeader
			// 
			this._virusProtectionFormHeader.BackColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 192 ) ) ) ), ( (int) ( ( (byte) ( 224 ) ) ) ), ( (int) ( ( (byte) ( 255 ) ) ) ) );
			this._virusProtectionFormHeader.BackgroundImage = null;
			this._virusProtectionFormHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this._virusProtectionFormHeader.ForeColor = System.Drawing.Color.White;
			this._virusProtectionFormHeader.Location = new System.Drawing.Point( 0, 0 );
			this._virusProtectionFormHeader.Logo = null;
			this._virusProtectionFormHeader.LogoPosition = new System.Drawing.Point( 0, 0 );
			this._virusProtectionFormHeader.Name = "formHeader";
			this._virusProtectionFormHeader.ProductName = null;
			this._virusProtectionFormHeader.ProductNamePosition = new System.Drawing.Point( 0, 0 );
			this._virusProtectionFormHeader.Size = new System.Drawing.Size( 240, 50 );
			this._virusProtectionFormHeader.TabIndex = 0;
			this._virusProtectionFormHeader.TabStop = false;
			this._virusProtectionFormHeader.Text = "Virus Protection";
			this._virusProtectionFormHeader.TextPosition = new System.Drawing.Point( 0, 0 );
			// 
			// _VirusProtectionItemList
			// 
			this._VirusProtectionItemList.Dock = System.Windows.Forms.DockStyle.Fill;
			this._VirusProtectionItemList.FocusedItemIndex = -1;
			this._VirusProtectionItemList.ForeColor = System.Drawing.Color.Black;
			this._VirusProtectionItemList.ItemHeight = 40;
			this._VirusProtectionItemList.Location = new System.Drawing.Point( 0, 0 );
			this._VirusProtectionItemList.Name = "listView";
			this._VirusProtectionItemList.Opacity = ( (byte) ( 120 ) );
			this._VirusProtectionItemList.VirtualMode = false;
			this._VirusProtectionItemList.VirtualListSize = 5;
			this._VirusProtectionItemList.ParentBackgroundImage = null;
			this._VirusProtectionItemList.SelectedItemColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 192 ) ) ) ), ( (int) ( ( (byte) ( 192 ) ) ) ), ( (int) ( ( (byte) ( 0 ) ) ) ) );
			this._VirusProtectionItemList.SelectedItemFocusRectangleColor = System.Drawing.Color.Black;
			this._VirusProtectionItemList.SelectedItemTextColor = System.Drawing.Color.White;
			this._VirusProtectionItemList.Size = new System.Drawing.Size( 240, 218 );
			this._VirusProtectionItemList.TabIndex = 2;
			this._VirusProtectionItemList.UnselectedItemColor = System.Drawing.Color.White;
			this._VirusProtectionItemList.UnselectedItemFocusRectangleColor = System.Drawing.Color.Black;
			this._VirusProtectionItemList.UnselectedItemTextColor = System.Drawing.Color.Black;
			this._VirusProtectionItemList.ItemClicked += new JalviBex.Controls.ItemClickedEventHandler( this._VirusProtectionItemListBackgroundPanel_ItemClicked );
			// 
			// _virusProtectionItemListBackgroundPanel
			// 
			this._VirusProtectionItemListBackgroundPanel.Controls.Add( this._VirusProtectionItemList );
			this._VirusProtectionItemListBackgroundPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._VirusProtectionItemListBackgroundPanel.Location = new System.Drawing.Point( 0, 50 );
			this._VirusProtectionItemListBackgroundPanel.Name = "virusProtectionItemListBackgroundPanel";
			this._VirusProtectionItemListBackgroundPanel.Size = new System.Drawing.Size( 240, 218 );
			this._VirusProtectionItemListBackgroundPanel.TabStop = false;
			// 
			// VirusProtectionMainView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size( 240, 268 );
			this.Controls.Add( this._VirusProtectionItemListBackgroundPanel );
			this.Controls.Add( this._virusProtectionFormHeader );
			this.Menu = _mainMenu;
			this.Name = "VirusProtectionMainView";
			this._VirusProtectionItemListBackgroundPanel.ResumeLayout( false );
			this.ResumeLayout( false );
		}
		private MenuItem _doneMenuItem;


		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu _mainMenu;
		private JalviBex.Controls.MobileSecurity.FormHeader _virusProtectionFormHeader;
		private System.Windows.Forms.Panel _VirusProtectionItemListBackgroundPanel;
		private JalviBex.Controls.MobileSecurity.ListView _VirusProtectionItemList;

		#region Enums etc...

		/// <summary>
		/// Values double as row tags and must follow the order in which InitializeListItems adds
		/// rows.
		/// </summary>
		private enum ItemAction
		{
			ScanNow = 0,
			Update = 1,
			ViewDetails = 2,
			ViewInfections = 3,
			ViewSettings = 4
		}

		#endregion


		#region Fields

		private bool _isDisposed = false;
		private bool _isInitialized = false;
		private bool _isDisposeCompleted = false;

		// services
		private IRenderer _stringLoader;
		private IImageSource _imageLoader;
		private IThemeColors _displayProperties;
		private ILayoutMetrics _measurements;
		private IServiceRunner _presenter;

		private System.Drawing.Size _lastResize = new Size( 0, 0 );

		/// <summary>
		/// Explicit interface member through which the presenter can close the form.
		/// </summary>
		void IDateTracker.Close()
		{
			this.Close();
		}

		#endregion
	}
}
