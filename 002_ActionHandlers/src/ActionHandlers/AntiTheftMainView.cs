/*
 * Shows the anti-theft menu as a themed list with two entries, Status and Settings. The
 * constructor creates a FormProtector navigator over the form, builds the controls, and styles and
 * fills the list. Clicking an entry or choosing Done calls a navigator method. Resizing refreshes
 * the header and list bitmaps, the header text position and the item orientation, but only when
 * the size actually changes.
 */
using System;
using System.Windows.Forms;
using App.Platform;
using JalviBex.Controls;
using Localizer = Common.LocalizedText;


namespace ActionHandlers
{

	/// <summary>
	/// Anti-Theft main view
	/// </summary>
	public class AntiTheftMainView : System.Windows.Forms.Form,JalviBex.Mobile.AntiVirus.IScanSource, IDismissable
	{
		/// <summary>
		/// Each value is both the id given to a list item and its position, since the items are
		/// added in this order.
		/// </summary>
		private enum AntiTheftItemKind
		{
			Status = 0,
			Settings = 1
		}

		#region Interface methods
		public JalviBex.Mobile.AntiVirus.ProtectionFeature Kind
		{
			get { return JalviBex.Mobile.AntiVirus.ProtectionFeature.AntiTheft; }
		}

		/// <summary>
		/// Closes the form when it is dismissed through IDismissable.
		/// </summary>
		void IDismissable.Dismiss()
		{
			Close();
		}
		#endregion

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.mainMenu = new System.Windows.Forms.MainMenu();
			this.formHeader = new JalviBex.Controls.MobileSecurity.FormHeader();
			this.listView = new JalviBex.Controls.MobileSecurity.ListView();
			this.panel = new System.Windows.Forms.Panel();
			this.panel.SuspendLayout();
			this.SuspendLayout();
			// 
			// formHeader
			// 
			this.formHeader.BackColor = System.Drawing.Color.FromArgb(((System.Byte)(192)), ((System.Byte)(224)), ((System.Byte)(255)));
			this.formHeader.BackgroundImage = null;
			this.formHeader.Dock = System.Windows.Forms.DockStyle.Top;
			this.formHeader.ForeColor = System.Drawing.Color.White;
			this.formHeader.Location = new System.Drawing.Point(0, 0);
			this.formHeader.Logo = null;
			this.formHeader.LogoPosition = new System.Drawing.Point(0, 0);
			this.formHeader.Name = "formHeader";
			this.formHeader.ProductName= null;
			this.formHeader.ProductNamePosition = new System.Drawing.Point(0, 0);
			this.formHeader.Size = new System.Drawing.Size(240, 51);
			this.formHeader.TabIndex = 0;
			this.formHeader.Text = "Title";
			this.formHeader.TextPosition = new System.Drawing.Point(0, 0);
			this.formHeader.TabStop = false;
			//
			// listView
			//
			this.listView.Dock = DockStyle.Fill;
			this.listView.VirtualMode = false;
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Name = "listView";
			this.listView.Size = new System.Drawing.Size(240, 215);
			this.listView.TabIndex = 1;
		//
		// panel
		//
		this.panel.Controls.Add(listView);
		this.panel.Dock = DockStyle.Fill;
		this.panel.Location = new System.Drawing.Point(0, 51);
		this.panel.Name = "panel";
		this.panel.Size = new System.Drawing.Size(240, 215);
		this.panel.TabStop = false;
			//
			// AntiTheftMainView
			//
			this.AutoScaleDimensions=new System.Drawing.SizeF(96f, 96f);
			this.AutoScaleMode=System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoScroll = true;
			this.ClientSize = new System.Drawing.Size(240, 266);
			this.Controls.Add(this.panel);
			this.Controls.Add(this.formHeader);
			this.Menu = this.mainMenu;
			this.Name = "AntiTheftMainView";
			this.panel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		#region Fields
		/// <summary>
		/// Receives the list clicks and the Done command.
		/// </summary>
		private IPageNavigator navigator;
		private IImageSource imageClass;
		private IRenderer fileClass;
		private IThemeColors colorProvider;
		private ILayoutMetrics metricsProvider;
		private bool disposed = false;
		private bool disposing;
		/// <summary>
		/// The last size that was laid out. It starts at 0x0, so the first resize after loading
		/// runs the layout.
		/// </summary>
		private System.Drawing.Size canvasSize = new System.Drawing.Size(0, 0);
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.MainMenu mainMenu;
		private JalviBex.Controls.MobileSecurity.FormHeader formHeader;
		private System.Windows.Forms.MenuItem doneMenu;
		private System.Windows.Forms.Panel panel;
		private JalviBex.Controls.MobileSecurity.ListView listView;
		/// <summary>
		/// Set at the end of the constructor, so OnResize does nothing while the form is being
		/// built.
		/// </summary>
		bool loaded = false;
		#endregion

		#region Constructors
		public AntiTheftMainView(IRenderer fileClass, IImageSource imageClass, IThemeColors colorProvider, ILayoutMetrics metricsProvider) : base()
		{
			this.navigator = new FormProtector(this);
			this.fileClass = fileClass;
			this.imageClass = imageClass;
			this.colorProvider = colorProvider;
			this.metricsProvider = metricsProvider;

			this.InitializeComponent();
			// Runs after InitializeComponent because it styles and fills controls created there.
			InitializeAttributes();

			// The Done menu is only created when IsPdaDevice is false.
			if( !PlatformInfo.IsPocketPC())
			{
				this.doneMenu = new MenuItem();
				this.doneMenu.Text = Localizer.GetText("F.Settings.VirusProtection.Done");
				this.doneMenu.Click += new EventHandler(DoneView);
				this.mainMenu.MenuItems.Add( this.doneMenu );
			}
			this.loaded = true;
		}
		#endregion


		protected override void OnLoad(EventArgs e)
		{
			if (this.disposing)
				return;
			try
			{
				// Puts focus on the first entry, Status, when the form opens.
				this.listView.FocusedItemIndex = 0;
			}
			finally
			{
				base.OnLoad(e);
			}
		}

		/// <summary>
		/// Set anti-theft view attributes
		/// </summary>
		private void InitializeAttributes()
		{
			// Set initial state
			this.MinimizeBox = false;

			this.listView.ItemClicked+=new JalviBex.Controls.ItemClickedEventHandler(this.ListViewClick);
			this.listView.SelectedItemColor = this.colorProvider.AccentColor();
			this.listView.SelectedItemTextColor = this.colorProvider.HighlightColor();
			this.listView.UnselectedItemColor = this.colorProvider.FrameColor();
			this.listView.Opacity = (byte)this.colorProvider.Opacity();

			this.CreateListItems();

			this.listView.ItemHeight = this.metricsProvider.VerticalChromeHeight;

			this.formHeader.Text = Localizer.GetText("F.Main.AntiTheft.Title");
			this.formHeader.ForeColor = this.colorProvider.LightTextColor();

			this.listView.Font = this.metricsProvider.GetRegularFont;
			this.listView.BoldFont = this.metricsProvider.GetBoldFont;

			// Orientation is set from the current screen shape and recomputed on each resize.
			this.listView.ItemType = CalculateListItemLayout();
			this.formHeader.Font = this.metricsProvider.GetRegularFont;

		}

		/// <summary>
		/// Handling layout of the list items depending on the screen size.
		/// </summary>
		private void LabelResized()
		{
			// The header text is positioned by the metrics provider, and cleared when no position
			// is returned.
			string title = Localizer.GetText("F.Main.AntiTheft.Title");
			System.Nullable<System.Drawing.Point>  location=this.metricsProvider.CalculateTextPosition(title, this.formHeader.Font);
			if (location.HasValue)
			{
				this.formHeader.Text=title;
				this.formHeader.TextPosition=location.Value;
			}
			else
			{
				this.formHeader.Text=null;
			}
		}

		private void CreateListItems()
		{
			// Item for anti-theft status
			this.listView.Items.Add(new JalviBex.Controls.ListViewItem(
				((int)AntiTheftItemKind.Status), 
				null,
				Localizer.GetText("F.Main.AntiTheft.Status"),
				Localizer.GetText("F.Main.AntiTheft.ViewDetails")));

			// Item for anti-theft settings.
			this.listView.Items.Add(new JalviBex.Controls.ListViewItem(
				((int)AntiTheftItemKind.Settings), 
				null,
				Localizer.GetText("F.Main.AntiTheft.Settings"),
				Localizer.GetText("F.Main.AntiTheft.ViewSettings")));
		}
		/// <summary>
		/// Calculates the list item layout orientation depending on the
		/// display size.
		/// </summary>
		/// <returns>A value indicating how the items are laid out in
		/// the list - vertically or horizontally</returns>
		private static JalviBex.Controls.ItemType CalculateListItemLayout()
		{
			JalviBex.Controls.ItemType calculatedItemType;
			// A 320x240 screen is wider than it is tall, giving Vertical. A 240x320 or square
			// screen gives Horizontal.
			System.Drawing.Rectangle resolution = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
			if (resolution.Height < System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width)
			{
				calculatedItemType = JalviBex.Controls.ItemType.TwoTextTwoLine;
			}
			else
			{
				calculatedItemType = JalviBex.Controls.ItemType.TwoTextOneLine;
			}
			return calculatedItemType;
		}

#region Panel resize
		#region Panel layout

		protected override void OnResize(EventArgs e)
		{
			if (this.disposing || !loaded)
				return;

			if (this.Size==canvasSize)
			{
				base.OnResize(e);
				return;
			}
			this.canvasSize=this.Size;
			try
			{
				// The header height is set before its bitmap is requested at the client width and
				// title height, so the image matches the resized header.
				this.formHeader.Height = this.metricsProvider.BarHeight;
				this.formHeader.BackgroundImage = (System.Drawing.Image)this.imageClass.GetBitmap(ImageKind.Header,
																			new System.Drawing.Size(this.ClientRectangle.Width,this.metricsProvider.BarHeight));
				this.listView.ParentBackgroundImage = (System.Drawing.Image)fileClass.GetBitmap(
					ImageKind.Background,
					this.panel.Size);
				this.LabelResized();
				this.listView.ItemType = CalculateListItemLayout();
			}
			finally
			{
				base.OnResize(e);
			}
		}
		#endregion Panel layout
#endregion Panel resize

	#region Event handling
		private void ListViewClick(object sender,int index)
		{
			// The clicked index maps back to the enum. Status calls Stop, Settings calls
			// CheckWindow, and any other index does nothing.
			switch ((AntiTheftItemKind) index)
			{
					case AntiTheftItemKind.Status:
					this.navigator.Stop();
					break;

				case AntiTheftItemKind.Settings:
					this.navigator.CheckWindow();
					break;
			}
		}
		/// <summary>
		/// Handles the Done menu item.
		/// </summary>
		void DoneView(object sender, System.EventArgs e)
		{
			// Done calls the navigator's Dismiss.
			this.navigator.Dismiss();
		}
	#endregion Event handling
#region Dispose
		protected override void Dispose(bool disposing)
		{
			// The disposing flag stops the event overrides early. The click handler is detached
			// and references are dropped only when disposing is true, which is also the only path
			// that sets disposed.
			if( !this.disposed )
			{
				this.disposing = true;
				try
				{
					if( disposing )
					{
						if (listView!=null)
						{
							listView.ItemClicked-=new JalviBex.Controls.ItemClickedEventHandler(this.ListViewClick);
						}
						if( components != null )
						{
							components.Dispose();
						}
						this.fileClass=null;
						this.imageClass=null;
						this.colorProvider=null;
						this.navigator= null;
						this.disposed = true;
					}
				}
				finally
				{
					base.Dispose(disposing);
				}
			}
		}
	#endregion Dispose
	}
}
