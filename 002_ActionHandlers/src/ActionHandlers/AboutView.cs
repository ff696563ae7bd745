/*
 * Builds the About form, whose text is filled in by a small presenter. The AboutView constructor
 * creates an AboutPresenter over itself, applies theme colours and fonts, and calls the
 * presenter's Start. Start reads the assembly version, build kind, scanner database
 * version, owner and subscription data, and writes them back through the view's setters.
 * SetAboutText then joins those strings into one scrollable label. Resizing re-lays the
 * header, background and label only when the form size changes. The Done menu and
 * ISettingsValues.CloseView both close the form through the presenter.
 */
using System;
using System.Windows.Forms;
using App.Device;
using App.Platform;
using JalviBex.Mobile.AntiVirus;
using Localizer = Common.LocalizedText;

namespace ActionHandlers
{
	/// <summary>
	/// Reports itself as the About feature through IScanSource and exposes string setters and
	/// CloseView through ISettingsValues, so the presenter writes values and closes the form
	/// without touching any controls.
	/// </summary>
	public class AboutView : System.Windows.Forms.Form, JalviBex.Mobile.AntiVirus.IScanSource, ISettingsValues
	{
		#region Fields
		/// <summary>
		/// The presenter created in the constructor: Start fills the values and RequestClose
		/// closes the form.
		/// </summary>
		IStartable viewBehavior;
		IRenderer fileClass;
		IImageSource imageClass;
		IThemeColors colorProvider;
		ILayoutMetrics metricsProvider;

		/// <summary>
		/// The last size that was laid out. It starts empty, so the first resize after loading
		/// always runs the layout.
		/// </summary>
		private System.Drawing.Size formSize;
		private bool disposed=false;
		/// <summary>
		/// Set by Dispose so that OnLoad, OnResize and OnKeyDown stop touching controls during
		/// teardown.
		/// </summary>
		private bool disposing;
		/// <summary>
		/// Set only at the end of the constructor, so resize and key events raised while controls
		/// are being built are ignored.
		/// </summary>
		private bool loaded = false;
		#endregion Fields

		#region JalviBex.Mobile.AntiVirus.IScanSource methods
		public  JalviBex.Mobile.AntiVirus.ProtectionFeature Kind
		{
			get { return JalviBex.Mobile.AntiVirus.ProtectionFeature.About; }
		}
		#endregion JalviBex.Mobile.AntiVirus.IScanSource methods

		#region Properties

		/// <summary>
		/// The getter and setter pairs return null until Start sets them. The presenter reads
		/// the revision label and subscription number back and appends to what they already hold.
		/// </summary>
		public string GetMajorMinorVersion()
		{
			return majorMinorVersion;
		}
		public void SetMajorMinorVersion(string majorMinorVersion)
		{
			this.majorMinorVersion=majorMinorVersion;
		}

		public string GetBuildNumber()
		{
			return buildNumber;
		}
		public void SetBuildNumber(string buildNumber)
		{
			this.buildNumber=buildNumber;
		}

		public string GetRevisionLabel()
		{
			return revisionLabel;
		}
		public void SetRevisionLabel(string revisionLabel)
		{
			this.revisionLabel=revisionLabel;
		}

		public string GetScannerBuild()
		{
			return scannerBuild;
		}
		public void SetScannerBuild(string scannerBuild)
		{
			this.scannerBuild=scannerBuild;
		}

		public string GetOwnerName()
		{
			return ownerName;
		}
		public void SetOwnerName(string ownerName)
		{
			this.ownerName=ownerName;
		}

		public string GetSubscriptionNumber()
		{
			return subscriptionNumber;
		}
		public void SetSubscriptionNumber(string subscriptionNumber)
		{
			this.subscriptionNumber=subscriptionNumber;
		}

		public string GetImsiNumber()
		{
			return imsiNumber;
		}
		public void SetImsiNumber(string imsiNumber)
		{
			this.imsiNumber=imsiNumber;
		}

		#endregion Properties

		#region ISettingsValues
		string majorMinorVersion;
		string buildNumber;
		string revisionLabel;
		string scannerBuild;
		string ownerName;
		string subscriptionNumber;
		string imsiNumber;
		#endregion ISettingsValues

		#region Constructors

		public AboutView(IRenderer fileClass,IImageSource imageClass,
						IThemeColors colorProvider, ILayoutMetrics metricsProvider) : base()
		{
			#region Interface methods
			// The presenter only stores this reference here. Values are read later, once the
			// controls exist.
			viewBehavior=new AboutPresenter(this);
			#endregion Interface methods

			this.fileClass=fileClass;
			this.imageClass=imageClass;
			this.colorProvider=colorProvider;
			this.metricsProvider=metricsProvider;
			this.InitializeComponent();
			this.InitializeLabels();

			// The Done menu is added only when IsPdaDevice is false. It routes through the
			// presenter to CloseView.
			if( ! PlatformInfo.IsPocketPC())
			{
				this.doneMenu = new MenuItem();
				this.doneMenu.Text=Localizer.GetText("SP.Menu.Done");
				this.mainMenu.MenuItems.Add( this.doneMenu );
				this.doneMenu.Click+=new System.EventHandler(this.DoneView);
			}

			Localizer.LocalizeControls("F.About", this);

			// Must run before SetAboutText, which reads every value this call sets.
			this.viewBehavior.Start();

			this.SetAboutText();
			this.loaded=true;
		}

		protected override void OnLoad(System.EventArgs e)
		{
			if (this.disposing)
				return;
			try
			{
				MinimizeBox = false;
			}
			finally
			{
				base.OnLoad(e);
			}
		}

		protected override void OnResize(System.EventArgs e)
		{
			if (this.disposing || !loaded)
				return;

			// An unchanged size skips the relayout and its bitmap requests.
			if (this.Size==formSize)
			{
				base.OnResize(e);
				return;
			}
			try
			{
				this.formSize=this.Size;
				this.panelResized();
				this.aboutViewPanelResized();
				this.labelResized();
			}
			finally
			{
				base.OnResize(e);
			}
		}


		/// <summary>
		/// Handling the up and down keys.
		/// </summary>
		protected override void OnKeyDown(System.Windows.Forms.KeyEventArgs e)
		{
			if (this.disposing || !loaded)
				return;
			try
			{
				if ( e.KeyCode==System.Windows.Forms.Keys.Up )
				{
					// The AutoScrollPosition getter returns negative offsets and the setter takes
					// positive ones, so the signs are flipped. Scrolled 32 pixels down, the getter
					// gives (0,-32) and Up sets (0,16), moving 16 pixels per key press.
					this.panel.AutoScrollPosition=new System.Drawing.Point(- this.panel.AutoScrollPosition.X, -this.panel.AutoScrollPosition.Y - 16 );
				}
				if ( e.KeyCode==System.Windows.Forms.Keys.Down )
				{
					this.panel.AutoScrollPosition=new System.Drawing.Point(- this.panel.AutoScrollPosition.X, -this.panel.AutoScrollPosition.Y + 16 );
				}

			}
			finally
			{
				base.OnKeyDown(e);
			}
		}
		#endregion Constructors

		#region Event handling
		void DoneView(object sender, System.EventArgs e)
		{
			this.viewBehavior.RequestClose();
		}
		#endregion Event handling

		#region Set view attributes
		private void InitializeLabels()
		{
			this.formHeader.Font=this.metricsProvider.GetRegularFont;
			this.formHeader.ForeColor=this.colorProvider.LightTextColor();
			this.panelBackground.BackColor=this.colorProvider.PanelColor();
			this.panelBackground.Opacity=(byte)colorProvider.Opacity();
			this.aboutViewLabel.Opacity=(byte)colorProvider.Opacity();
			this.aboutViewLabel.BackColor=this.colorProvider.PanelColor();
			this.aboutViewLabel.Font=this.metricsProvider.GetRegularFont;
			this.aboutViewLabel.ForeColor=this.colorProvider.ShadowColor();
		}
		#endregion Set view attributes

		#region Panel layout
		/// <summary>
		/// Fits the label to the form width minus two margins, makes the panel fill the form below
		/// its top, and sizes the background to the larger of the panel and the label plus margins.
		/// </summary>
		private void panelResized()
		{
			this.formHeader.Height=this.metricsProvider.BarHeight;
			this.aboutViewLabel.ResizeToTextSize( this.Width - 2*this.metricsProvider.HeaderPadding );
			this.aboutViewLabel.Location=new System.Drawing.Point(this.metricsProvider.HeaderPadding, this.metricsProvider.HeaderPadding);
			this.aboutViewLabel.WordWrap=true;

			this.panel.Height=this.Height - panel.Top;
			// With a 200-pixel panel, a 150-pixel label and a 4-pixel margin, 200 > 158, so the
			// background matches the panel. A 300-pixel label makes the background 308 pixels
			// high, which the panel then scrolls.
			if (this.panel.Height > (this.aboutViewLabel.Height + 2*this.metricsProvider.HeaderPadding) )
			{
				this.panelBackground.Height = this.panel.Height;
			}
			else
			{
				this.panelBackground.Height = this.aboutViewLabel.Height + 2*this.metricsProvider.HeaderPadding;
				// Content taller than the panel resets scrolling to the top after the background
				// height changes.
				this.panel.AutoScrollPosition = new System.Drawing.Point(0, 0);
			}
			// The background bitmap is requested at the panel size and shared with the label, so
			// the label is drawn over the same image.
			this.panelBackground.ParentBackgroundImage = (System.Drawing.Image)this.fileClass.GetBitmap(ImageKind.Background, panel.Size);
			this.aboutViewLabel.ParentBackgroundImage=panelBackground.ParentBackgroundImage;
			this.aboutViewLabel.Location=new System.Drawing.Point(this.metricsProvider.HeaderPadding, this.metricsProvider.HeaderPadding);
		}


		void SetAboutText()
		{
			this.aboutViewLabel.Text=string.Format(Localizer.Culture,Localizer.GetText("F.About.Version"), this.GetMajorMinorVersion(), this.GetBuildNumber())
						+ "\r\n" + this.GetRevisionLabel()
						+ "\r\n" + this.GetScannerBuild()
						+ "\r\n" + Localizer.GetText("F.About.Owner") + this.GetOwnerName()
						+ "\r\n" + Localizer.GetText("F.About.SubscriptionNumber")
						+ "\r\n" + this.GetSubscriptionNumber()
						+ "\r\n\r\n" + Localizer.GetText("F.About.Copyright")
						+ "\r\n" + Localizer.GetText("F.About.AllRightsReserved")
						+ "\r\n" + (this.fileClass.GetString("F.About.Hyperlink") ?? Localizer.GetText("F.About.Hyperlink"));

			System.String extraLinks=(this.fileClass.GetString("F.About.Hyperlink2") ?? Localizer.GetText("F.About.Hyperlink2"));
			// The second link line is added only when it is non-null and not empty.
			if (extraLinks!=null && extraLinks.Length > 0)
			{
				this.aboutViewLabel.Text	+= "\r\n" + extraLinks;
			}
			this.aboutViewLabel.Text +=	"\r\n\r\n" + Localizer.GetText("F.About.OtherCopyrights");
			// The extra line appears only when a value was set, which the presenter does only for
			// Alpha builds.
			if (this.GetImsiNumber() != null && this.GetImsiNumber().Length>0)
			{
				this.aboutViewLabel.Text +="\r\n\r\n"+Localizer.GetText("F.About.Imsi")+this.GetImsiNumber();
			}

		}

		private void aboutViewPanelResized()
		{
			this.formHeader.BackgroundImage = (System.Drawing.Image)this.imageClass.GetBitmap(ImageKind.Header, this.formHeader.Size);
		}
		#endregion Panel layout

		private void labelResized()
		{
			// When the metrics give no position for the header text, the text is cleared instead.
			System.Nullable<System.Drawing.Point> location=this.metricsProvider.CalculateTextPosition(this.formHeader.Text, this.formHeader.Font);
			if (location.HasValue)
			{
				this.formHeader.TextPosition=location.Value;
				return;
			}

			this.formHeader.Text=null;
			return;
		}

		#region Dispose
		protected override void Dispose(bool disposing)
		{
			// The disposed flag makes repeated calls do nothing. base.Dispose runs in finally,
			// even if disposing the components throws.
			if (!this.disposed)
			{
				this.disposing = true;
				try
				{
					if (disposing && components != null)
					{
						components.Dispose();
						this.components = null;
					}
					this.disposed = true;
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
		#endregion Dispose

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
			this.panelBackground = new JalviBex.Controls.BackgroundPanel();
			this.aboutViewLabel = new JalviBex.Controls.TransparentLabel();
			this.panel = new System.Windows.Forms.Panel();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			//
			// formHeader
			//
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
			this.formHeader.Text = "About";
			this.formHeader.TextPosition = new System.Drawing.Point(64, 30);	

			//
			// panelBackground
			//
			this.panelBackground.BackColor = System.Drawing.Color.White;
			this.panelBackground.Dock = System.Windows.Forms.DockStyle.Top;
			this.panelBackground.EdgeWidth = 1;
			this.panelBackground.Location = new System.Drawing.Point(0, 0);
			this.panelBackground.Name = "panelBackground";
			this.panelBackground.ParentBackgroundImage = null;
			this.panelBackground.Size = new System.Drawing.Size(240, 191);
			//
			// aboutViewLabel
			//
			this.aboutViewLabel.Anchor = System.Windows.Forms.AnchorStyles.None;
			this.aboutViewLabel.DisabledControlTextColor = System.Drawing.Color.Gray;
			this.aboutViewLabel.Location = new System.Drawing.Point(3, 16);
			this.aboutViewLabel.Name = "aboutViewLabel";
			this.aboutViewLabel.ParentBackgroundImage = null;
			this.aboutViewLabel.Size = new System.Drawing.Size(195, 163);
			this.aboutViewLabel.TabIndex = 2;
			this.aboutViewLabel.TabStop = false;
			this.aboutViewLabel.TextAlign = System.Drawing.ContentAlignment.TopLeft;
			this.aboutViewLabel.WordWrap = false;
			//
			// panel
			//
			this.panel.AutoScroll = true;
			this.panel.Controls.Add(this.aboutViewLabel);
			this.panel.Controls.Add(this.panelBackground);
			this.panel.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel.Location = new System.Drawing.Point(0, 56);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(240, 201);
			//
			// AboutView
			//
			this.AutoScaleDimensions=new System.Drawing.SizeF(96f, 96f);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Dpi;
			this.ClientSize = new System.Drawing.Size(240, 266);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.formHeader);
			this.KeyPreview = true;
			this.Menu = mainMenu;
			this.Name = "AboutView";
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion Windows Form Designer generated code

		#region Componentti
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu;
		private JalviBex.Controls.MobileSecurity.FormHeader formHeader;
		private JalviBex.Controls.BackgroundPanel panelBackground;
		private JalviBex.Controls.TransparentLabel aboutViewLabel;
		private System.Windows.Forms.Panel panel;
		private MenuItem doneMenu;
		#endregion Komponentti

		/// <summary>
		/// Called by the presenter's RequestClose.
		/// </summary>
		void ISettingsValues.CloseView()
		{
			Close();
		}

		/// <summary>
		/// The answers a message dialog offers.
		/// </summary>
		public enum DialogButtons
		{
			Ok,
			YesNo
		}
	}

	#region ISettingsValues presenter
	/// <summary>
	/// Fills an ISettingsValues view from the assembly, build info, rule store, engine and
	/// platform, and forwards close requests to it.
	/// </summary>
	internal class AboutPresenter : EngineHolder, IStartable
	{
		#region attributes
		private ISettingsValues view;
		#endregion attributes

		#region constructors
		public AboutPresenter(ISettingsValues ownerForm)
			:base()
		{
			this.view=ownerForm;
		}
		#endregion constructors

		#region methods from IStartable
		/// <summary>
		/// Fills in the about view values.
		/// </summary>
		public void Start()
		{
			// Version 3.2.145 gives "3.2" here and "145" as the build number, both formatted with
			// the invariant culture.
			this.view.SetMajorMinorVersion(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Major.ToString(System.Globalization.CultureInfo.InvariantCulture)
				+ "."+System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString(System.Globalization.CultureInfo.InvariantCulture));

			this.view.SetBuildNumber(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.Build.ToString(System.Globalization.CultureInfo.InvariantCulture));

			BuildInfo revision=new BuildInfo();
			// Alpha and Beta append their revision to the existing label, which is null at first
			// and so adds nothing. Final replaces the label outright.
			switch (revision.BuildTime())
			{
				case DialogChoice.Alpha:
					this.view.SetRevisionLabel(this.view.GetRevisionLabel()+"(Alpha Revision "+revision.BuildRevision()+")");
					break;
				case DialogChoice.Beta:
					this.view.SetRevisionLabel(this.view.GetRevisionLabel()+"(Beta Revision "+revision.BuildRevision()+")");
					break;
				case DialogChoice.Final:
					// The not-activated text appears only when protection is not activated and the
					// product username is empty. A non-empty username is shown in parentheses, and
					// anything else leaves the label empty.
					if (Dispatcher.GetInstance().GetProtectionState() == ScanKind.NotActivated && EngineHolder.GetEngine().GetAppName().Length==0)
					{
						this.view.SetRevisionLabel("("+Localizer.GetText("F.Main.NotActivated")+")");
					}
					else if (EngineHolder.GetEngine().GetAppName().Length>0)
						this.view.SetRevisionLabel("("+EngineHolder.GetEngine().GetAppName()+")");
					else
						this.view.SetRevisionLabel(string.Empty);
					break;
			}

			uint major;
			uint minor;
			uint build;
			uint revisionNumber;
			// The first three parts form a "major.minor.build" string, and the revision number is
			// passed to the format as a separate argument.
			Dispatcher.GetInstance().GetDatabaseVersion(out major, out minor, out build, out revisionNumber);

			System.String fullVersion=major+ "."+minor+"."+build;
			this.view.SetScannerBuild(string.Format(Localizer.Culture, Localizer.GetText("F.About.ScannerBuild"), fullVersion, revisionNumber.ToString(System.Globalization.CultureInfo.InvariantCulture)));

			this.view.SetOwnerName(PlatformInfo.GetOwnerName());
			ScanKind state=Dispatcher.GetInstance().GetProtectionState();
			// A not-activated state shows "-". Otherwise the current IMSI is appended to the
			// existing subscription value.
			if( state == ScanKind.NotActivated)
				this.view.SetSubscriptionNumber("-");
			else
			{
				System.String imsi = AppSettings.GetInstance().Category;
				// A 12-character value is split into three groups of four, so "111122223333"
				// becomes "1111-2222-3333". Any other length is appended unchanged.
				if( imsi.Length == 12 )
				{
					System.String formatted = this.view.GetSubscriptionNumber() + imsi.Substring(0, 4);
					formatted += "-";
					formatted += imsi.Substring(4, 4);
					formatted += "-";
					formatted += imsi.Substring(8, 4);
					this.view.SetSubscriptionNumber(formatted);
				}
				else
				{
					System.String dummy = this.view.GetSubscriptionNumber() + imsi;
					this.view.SetSubscriptionNumber(dummy);
				}
			}

			// Only Alpha builds fill this slot, with the skin name. Other builds set null, so
			// SetAboutText leaves that line out.
			if (revision.BuildTime()==DialogChoice.Alpha)
			{
				this.view.SetImsiNumber(DeviceEnvironment.GetSimImsi());
			}
			else
			{
				this.view.SetImsiNumber(null);
			}
		}

		/// <summary>
		/// Handles "Done" button
		/// </summary>
		public void RequestClose()
		{
			this.view.CloseView();
		}
		#endregion methods from IStartable
	}
	#endregion ISettingsValues presenter
}
