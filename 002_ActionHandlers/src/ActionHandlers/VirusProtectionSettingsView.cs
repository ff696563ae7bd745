/*
 * Presents the virus protection settings, a real-time scanning check box and an automatic update
 * mode combo box, and lets a ScanController presenter read and write them through the
 * IEngineSelector get and set methods. The constructor fills the combo box with every
 * AutomaticUpdatesMode and localizes the controls before calling Load, so the presenter works with
 * a populated combo box. Evaluate runs when the form is closing, and Stop runs when Done is
 * chosen. OnResize computes the layout, placing the controls differently when _isMobileEdition is
 * set, and then regenerates the header and background bitmaps at the new sizes.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using App.Device;
using App.Platform;
using JalviBex.Controls;
using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using Localizer = Common.LocalizedText;
using TextMeasure = Common.GdiCanvas;


namespace ActionHandlers
{
	public	class	VirusProtectionSettingsView : Form, IScanSource, IEngineSelector
	{
		#region Fields
		private				IRequestHandler						_presenter;
		private				IRenderer							_stringLoader;
		private				IImageSource						_imageLoader;
		private				IThemeColors						_displayProperties;
		private				ILayoutMetrics						_measurements;
		private				Size								_lastResize;
		/// <summary>
		/// Set once in the constructor; when true, the check box is hidden and the layout puts the
		/// label at the top.
		/// </summary>
		private				bool								_isMobileEdition;
		private				bool								_isDisposeCompleted;
		private				bool								_isDisposed;
		private				bool								_isInitialized;

		#endregion
		
		public ProtectionFeature Kind
		{
			get { return ProtectionFeature.VirusProtectionSettingsView; }
		}


		/// <summary>
		/// Enabled tells whether the user may change the check box, not its value, which
		/// GetRealTimeChecked reads.
		/// </summary>
		public bool GetRealTimeEnabled()
		{
			return _realtimeScanningEnabledCheckBox.Enabled;
		}

		public void SetRealTimeEnabled( bool enabled )
		{
			_realtimeScanningEnabledCheckBox.Enabled = enabled;
		}

		public bool GetUpdatesEnabled()
		{
			return _AutomaticUpdatesModeGroupBox.Enabled;
		}

		public void SetUpdatesEnabled( bool enabled )
		{
			_AutomaticUpdatesModeGroupBox.Enabled = enabled;
		}

		public bool GetRealTimeChecked()
		{
			return _realtimeScanningEnabledCheckBox.Checked;
		}

		public void SetRealTimeChecked( bool isChecked )
		{
			_realtimeScanningEnabledCheckBox.Checked = isChecked;
		}

		/// <summary>
		/// The as cast gives null when nothing is selected or the selected item is not an
		/// AutomaticUpdatesMode.
		/// </summary>
		public AutomaticUpdatesMode GetSelectedMode()
		{
			return _AutomaticUpdatesModeGroupBox.SelectedItem as AutomaticUpdatesMode;
		}

		public void SetSelectedMode( AutomaticUpdatesMode mode )
		{
			this._AutomaticUpdatesModeGroupBox.SelectedItem = mode;
		}
		#region Construction & Destruction

		/// <summary>
		/// InitializeUi adds the combo items before _presenter.Load runs, and _isInitialized is set
		/// last so resizes raised during construction are ignored.
		/// </summary>
		public	VirusProtectionSettingsView( IRenderer stringLoader, IImageSource imageLoader, IThemeColors displayProperties, ILayoutMetrics measurements)
		{
			_stringLoader = stringLoader;
			_imageLoader = imageLoader;
			_displayProperties = displayProperties;
			_measurements = measurements;
			_presenter = new ScanController( this );

			InitializeComponent();
			InitializeUi();

			if ( !PlatformInfo.IsPocketPC() )
			{
				_doneMenuItem = new MenuItem();
				_doneMenuItem.Text = Localizer.GetText( "SP.Menu.Done" );
				_mainMenu.MenuItems.Add( _doneMenuItem );
				_doneMenuItem.Click += new EventHandler( _doneMenuItem_Click );
			}

			Localizer.LocalizeControls( "F.Settings.VirusProtection", this );
			Localizer.LocalizeMenus( "F.Settings.VirusProtection", this._mainMenu );

			_presenter.Load();

			// Mobile edition requires both a visible integrity checker and a ScanKind.Default
			// protection state.
			_isMobileEdition = LicenseState.IntegrityChecker.Visible() && Dispatcher.GetInstance().GetProtectionState() == ScanKind.Default;
			if ( _isMobileEdition )
			{
				_realtimeScanningEnabledCheckBox.Visible = false;
			}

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
					// The finally raises Load through base even if focusing the check box throws.
					this.MinimizeBox = false;
					_realtimeScanningEnabledCheckBox.Focus();
				}
				finally
				{
					base.OnLoad( e );
				}
			}
		}

		protected override void OnResize( EventArgs e )
		{
			if ( _isDisposed || !_isInitialized )
			{
				return;
			}
			if ( this.Size == _lastResize )
			{
				base.OnResize(e);
				return;
			}

			try
			{
				// Controls are sized and placed first because the header and background bitmaps
				// are requested at the sizes ResizeAndPlaceControls sets.
				_lastResize = this.Size;

				ResizeAndPlaceControls();
				InitializeImages();
				ResizeTexts();
				InitializeBackgroundImages();
			}
			finally
			{
				base.OnResize(e);
			}
		}

		protected override void OnClosing( CancelEventArgs e )
		{
			try
			{
				// The finally passes the Closing event to base even if Evaluate throws.
				_presenter.Evaluate();

			}
			finally
			{
				base.OnClosing( e );
			}
		}
		#endregion

		#region Methods


		private void _doneMenuItem_Click( object sender, EventArgs e )
		{
			_presenter.Stop();
		}

		private void InitializeUi()
		{
			_formHeader.Font = _measurements.GetRegularFont;
			_formHeader.ForeColor = _displayProperties.LightTextColor();
			_backgroundPanel.BackColor = _displayProperties.PanelColor();
			_backgroundPanel.Opacity = (byte) _displayProperties.Opacity();

			_realtimeScanningLabel.Font = _measurements.GetRegularFont;
			_realtimeScanningLabel.ForeColor = _displayProperties.ShadowColor();
			_realtimeScanningLabel.Opacity = (byte) _displayProperties.Opacity();
			_realtimeScanningLabel.BackColor = _displayProperties.PanelColor();

			_realtimeScanningEnabledCheckBox.Text = "RealTimeProtection";
			_realtimeScanningEnabledCheckBox.ForeColor = _displayProperties.ShadowColor();
			_realtimeScanningEnabledCheckBox.Font = _measurements.GetRegularFont;
			_realtimeScanningEnabledCheckBox.Opacity = (byte) _displayProperties.Opacity();
			_realtimeScanningEnabledCheckBox.BackColor = _displayProperties.PanelColor();
			_realtimeScanningEnabledCheckBox.ForeColor = _displayProperties.ForeColor();
			_realtimeScanningEnabledCheckBox.DisabledControlForeColor = _displayProperties.DisabledColor();

			// AutomaticUpdates

			// get the candidate items' width
			int width;

			// The combo box only widens, e.g. width 74, mode text 80 wide and HeaderPadding 8: 88
			// exceeds 74, so the width becomes 80 plus InnerBorder.
			foreach ( AutomaticUpdatesMode item in AutomaticUpdatesMode.Values() )
			{
				this._AutomaticUpdatesModeGroupBox.Items.Add( item );
				
				width = TextMeasure.MeasureText(item.ToString(), this._AutomaticUpdatesModeGroupBox.Font).Width;
				
				if( width + _measurements.HeaderPadding > this._AutomaticUpdatesModeGroupBox.Width )
					this._AutomaticUpdatesModeGroupBox.Width = width + _measurements.InnerBorder;
			}

		}

		private void ResizeAndPlaceControls()
		{
			// resize form header
			_formHeader.Height = _measurements.BarHeight;

			// The check box gets the panel width minus HeaderPadding on both sides, e.g. 240 - 2*8
			// = 224.
			_realtimeScanningEnabledCheckBox.ResizeToCheckBoxSize( _panel.Width - 2*_measurements.HeaderPadding );


			// In mobile edition the hidden check box goes below the combo box's current position;
			// otherwise it sits at the padded top-left corner.
			if (this._isMobileEdition) {
				_realtimeScanningEnabledCheckBox.Location = new Point( _measurements.HeaderPadding, _AutomaticUpdatesModeGroupBox.Bottom + _measurements.TextInset  );
			}
			else {
				this._realtimeScanningEnabledCheckBox.Location = new Point(_measurements.HeaderPadding, _measurements.HeaderPadding );;
			}

			_realtimeScanningLabel.ResizeToTextSize( this.Width - 2 *_measurements.HeaderPadding );
			_realtimeScanningLabel.Location = new Point( _measurements.HeaderPadding , _realtimeScanningEnabledCheckBox.Bottom+_measurements.TextInset );
			
			// resize background panel
			_panel.Height = this.Height - _panel.Top;

			// The scrolling panel fills the form below its top, and the background panel keeps the
			// same height so its bitmap covers the visible area.
			_backgroundPanel.Height = _panel.Height;


			if ( _isMobileEdition  ) {
				_realtimeScanningLabel.Location = new Point( _measurements.HeaderPadding, _measurements.HeaderPadding );
				// If the label and combo box each fit in half the panel, e.g. panel 240 with label
				// 100+8 and combo 90+8 both under 120, the combo box moves to x 120 under the
				// label with width 112 and the method returns.
				if( _realtimeScanningLabel.Width + _measurements.HeaderPadding < _panel.Width / 2  && 
					_AutomaticUpdatesModeGroupBox.Width + _measurements.HeaderPadding < _panel.Width / 2 ) {
					_AutomaticUpdatesModeGroupBox.Location = new Point(_panel.Width / 2, _realtimeScanningLabel.Bottom + _measurements.MicroGap);
					_AutomaticUpdatesModeGroupBox.Width =  _panel.Width / 2 - _measurements.HeaderPadding;
					return;
				}

				// else default:
				_AutomaticUpdatesModeGroupBox.Location = new Point(_measurements.HeaderPadding, _realtimeScanningLabel.Bottom + _measurements.MicroGap);
			}
			else {
				_realtimeScanningLabel.Location = new Point(_measurements.HeaderPadding, _realtimeScanningEnabledCheckBox.Bottom + _measurements.TextInset);

				// The side-by-side case puts the combo box at the label's row in the right half;
				// otherwise it drops below the label at the left padding.
				if( _realtimeScanningLabel.Width + _measurements.HeaderPadding < _panel.Width / 2  && 
					_AutomaticUpdatesModeGroupBox.Width + _measurements.HeaderPadding < _panel.Width / 2 ) {
					_AutomaticUpdatesModeGroupBox.Location = new Point(_panel.Width / 2, _realtimeScanningEnabledCheckBox.Bottom + _measurements.TextInset);
					_AutomaticUpdatesModeGroupBox.Width =  _panel.Width / 2 - _measurements.HeaderPadding;
					return;
				}

				//other wise default:
				_AutomaticUpdatesModeGroupBox.Location = new Point(_measurements.HeaderPadding, _realtimeScanningLabel.Bottom + _measurements.MicroGap);
			}

		}

		private void InitializeImages()
		{
			this._formHeader.BackgroundImage = _imageLoader.GetBitmap( ImageKind.Header, _formHeader.Size );
		}

		private void ResizeAndRetextFormHeaderTextLabel()
		{
			// When no position can be computed the header text is cleared instead of drawn at an
			// old position.
			Point? pos = _measurements.CalculateTextPosition( _formHeader.Text, _formHeader.Font );

			if ( pos.HasValue )
			{
				this._formHeader.TextPosition = pos.Value;
			}
			else
			{
				this._formHeader.Text = null;
			}
		}

		private void InitializeBackgroundImages()
		{
			// One bitmap is made at the background panel size and shared with the check box and
			// label, so these transparent controls draw the same image behind them.
			this._backgroundPanel.ParentBackgroundImage = _stringLoader.GetBitmap( ImageKind.Background, _backgroundPanel.Size );
			
			this._realtimeScanningEnabledCheckBox.ParentBackgroundImage = this._backgroundPanel.ParentBackgroundImage;
			this._realtimeScanningLabel.ParentBackgroundImage = this._backgroundPanel.ParentBackgroundImage;
		}

		private void ResizeTexts()
		{
			ResizeAndRetextFormHeaderTextLabel();
		}
		#endregion

		private  void VirusProtectionSettingsView_KeyDown( object sender, KeyEventArgs e )
		{
			// Attached to the check box's KeyDown; off Pocket PC, Up scrolls the panel to the top,
			// or, if already there, scrolls to the bottom and focuses the combo box.
			if ( e.KeyCode == System.Windows.Forms.Keys.Up && !PlatformInfo.IsPocketPC())
			{
				if ( _panel.AutoScrollPosition != new Point( 0,0) ) {
					_panel.AutoScrollPosition = new Point(0,0);
				}
				else {
					_panel.AutoScrollPosition = new Point( 0, this.Height);
					_AutomaticUpdatesModeGroupBox.Focus();
				}
			}
		}
 
		protected override void Dispose( bool disposing )
		{
			// Later calls return at once, and _isDisposed stops OnLoad and OnResize from acting
			// during teardown.
			if ( _isDisposeCompleted )
			{
				return;
			}
			_isDisposed = true;

			try
			{
				if ( disposing )
				{
					if ( components != null )
					{
						components.Dispose();
						components = null;
					}
				}
				_isDisposeCompleted = true;
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// Design-time layout; positions, sizes, fonts and colors set here are largely replaced by
		/// InitializeUi and the OnResize layout.
		/// </summary>
		private void InitializeComponent()
		{
			this._mainMenu = new System.Windows.Forms.MainMenu();
			this._realtimeScanningLabel = new JalviBex.Controls.TransparentLabel();
			this._formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
			this._backgroundPanel = new JalviBex.Controls.BackgroundPanel();
			this._AutomaticUpdatesModeGroupBox = new JalviBex.Controls.ComboBox();
			this._realtimeScanningEnabledCheckBox = new JalviBex.Controls.CheckBox();
			this._panel = new System.Windows.Forms.Panel();
			this._backgroundPanel.SuspendLayout();
			this._panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _realtimeScanningLabel
			// 
			this._realtimeScanningLabel.Location = new System.Drawing.Point( 8, 60 );
			this._realtimeScanningLabel.Name = "automaticUpdatesLabel";
			this._realtimeScanningLabel.Opacity = ( (byte) ( 255 ) );
			this._realtimeScanningLabel.ParentBackgroundImage = null;
			this._realtimeScanningLabel.Size = new System.Drawing.Size( 106, 21 );
			this._realtimeScanningLabel.TabIndex = 5;
			this._realtimeScanningLabel.TabStop = false;
			this._realtimeScanningLabel.Text = "AutomaticUpdates";
			this._realtimeScanningLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this._realtimeScanningLabel.WordWrap = false;
			// 
			// _formHeader
			// 
			this._formHeader.BackColor = System.Drawing.Color.FromArgb( ( (int) ( ( (byte) ( 192 ) ) ) ), ( (int) ( ( (byte) ( 224 ) ) ) ), ( (int) ( ( (byte) ( 255 ) ) ) ) );
			this._formHeader.BackgroundImage = null;
			this._formHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this._formHeader.ForeColor = System.Drawing.SystemColors.Window;
			this._formHeader.Location = new System.Drawing.Point( 0, 0 );
			this._formHeader.Logo = null;
			this._formHeader.LogoPosition = new System.Drawing.Point( 0, 0 );
			this._formHeader.Name = "formHeader";
			this._formHeader.ProductName = null;
			this._formHeader.ProductNamePosition = new System.Drawing.Point( 0, 0 );
			this._formHeader.Size = new System.Drawing.Size( 176, 50 );
			this._formHeader.TabIndex = 3;
			this._formHeader.TabStop = false;
			this._formHeader.Text = "Title";
			this._formHeader.TextPosition = new System.Drawing.Point( 64, 30 );
			// 
			// _backgroundPanel
			// 
			this._backgroundPanel.BackColor = System.Drawing.Color.White;
			this._backgroundPanel.Controls.Add( this._AutomaticUpdatesModeGroupBox );
			this._backgroundPanel.Controls.Add( this._realtimeScanningEnabledCheckBox );
			this._backgroundPanel.Controls.Add( this._realtimeScanningLabel );
			this._backgroundPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._backgroundPanel.EdgeWidth = 1;
			this._backgroundPanel.Location = new System.Drawing.Point( 0, 0 );
			this._backgroundPanel.Name = "backgroundPanel";
			this._backgroundPanel.ParentBackgroundImage = null;
			this._backgroundPanel.Size = new System.Drawing.Size( 176, 212 );
			// 
			// _AutomaticUpdatesModeGroupBox
			// 
			this._AutomaticUpdatesModeGroupBox.Location = new System.Drawing.Point( 120, 59 );
			this._AutomaticUpdatesModeGroupBox.Name = "automaticUpdatesModeComboBox";
			this._AutomaticUpdatesModeGroupBox.Size = new System.Drawing.Size( 74, 22 );
			this._AutomaticUpdatesModeGroupBox.TabIndex = 1;
			// 
			// _realtimeScanningEnabledCheckBox
			// 
			this._realtimeScanningEnabledCheckBox.BackColor = System.Drawing.SystemColors.Window;
			this._realtimeScanningEnabledCheckBox.Checked = false;
			this._realtimeScanningEnabledCheckBox.HighlightColor = System.Drawing.SystemColors.Highlight;
			this._realtimeScanningEnabledCheckBox.Location = new System.Drawing.Point( 8, 23 );
			this._realtimeScanningEnabledCheckBox.Name = "realTimeScanningEnabledCheckBox";
			this._realtimeScanningEnabledCheckBox.Opacity = ( (byte) ( 255 ) );
			this._realtimeScanningEnabledCheckBox.ParentBackgroundImage = null;
			this._realtimeScanningEnabledCheckBox.Size = new System.Drawing.Size( 220, 20 );
			this._realtimeScanningEnabledCheckBox.TabIndex = 0;
			this._realtimeScanningEnabledCheckBox.KeyDown += new System.Windows.Forms.KeyEventHandler( this.VirusProtectionSettingsView_KeyDown );
			// 
			// _panel
			// 
			this._panel.AutoScroll = true;
			this._panel.Controls.Add( this._backgroundPanel );
			this._panel.Dock = System.Windows.Forms.DockStyle.Top;
			this._panel.Location = new System.Drawing.Point( 0, 50 );
			this._panel.Name = "panel";
			this._panel.Size = new System.Drawing.Size( 176, 215 );
			// 
			// VirusProtectionSettingsView
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 96F, 96F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.BackColor = System.Drawing.Color.White;
			this.ClientSize = new System.Drawing.Size( 176, 180 );
			this.Controls.Add( this._panel );
			this.Controls.Add( this._formHeader );
			this.KeyPreview = true;
			this.Menu = _mainMenu;
			this.Name = "VirusProtectionSettingsView";
			this._backgroundPanel.ResumeLayout( false );
			this._panel.ResumeLayout( false );
			this.ResumeLayout( false );

		}
		private MenuItem _doneMenuItem;


		private System.ComponentModel.IContainer components;
		private MainMenu _mainMenu;
		private TransparentLabel _realtimeScanningLabel;
		private FormHeader _formHeader;
		private BackgroundPanel _backgroundPanel;
		private JalviBex.Controls.ComboBox _AutomaticUpdatesModeGroupBox;
		private JalviBex.Controls.CheckBox _realtimeScanningEnabledCheckBox;
		private Panel _panel;

		#region IEngineSelector Members


		/// <summary>
		/// Explicit interface member through which the presenter can close the form.
		/// </summary>
		void IEngineSelector.Close()
		{
			this.Close();
		}

		#endregion
	}
}
