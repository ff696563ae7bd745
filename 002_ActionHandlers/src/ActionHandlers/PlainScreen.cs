/*
 * The common frame of the screens this program lacked (scan, scan results, info, anti-theft
 * settings): the themed header at the top and a content panel below, both drawn with the
 * session's renderer, images, colours and metrics as the other screens draw theirs.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using JalviBex.Controls.MobileSecurity;
using JalviBex.Mobile.AntiVirus;
using App.Platform;

namespace ActionHandlers
{
	internal abstract class PlainScreen : Form, IScanSource
	{
		protected readonly IRenderer renderer;
		protected readonly IImageSource imageSource;
		protected readonly IThemeColors colors;
		protected readonly ILayoutMetrics metrics;
		protected readonly FormHeader header;
		protected readonly Panel content;
		protected readonly MainMenu mainMenu;
		private Size lastSize = new Size(0, 0);

		protected PlainScreen(IRenderer renderer, IImageSource imageSource, IThemeColors colors, ILayoutMetrics metrics, string title)
		{
			this.renderer = renderer;
			this.imageSource = imageSource;
			this.colors = colors;
			this.metrics = metrics;
			this.SuspendLayout();
			this.header = new FormHeader();
			this.header.Dock = DockStyle.Top;
			this.header.Height = metrics.BarHeight;
			this.header.Text = title;
			this.header.Font = metrics.GetRegularFont;
			this.header.ForeColor = colors.LightTextColor();
			this.header.TabStop = false;
			this.content = new Panel();
			this.content.Dock = DockStyle.Fill;
			this.content.BackColor = colors.PanelColor();
			this.content.ForeColor = colors.ForeColor();
			this.content.Font = metrics.GetRegularFont;
			this.Controls.Add(this.content);
			this.Controls.Add(this.header);
			this.mainMenu = new MainMenu();
			this.Menu = this.mainMenu;
			this.Text = renderer.GetString("FormTitle");
			this.MinimizeBox = false;
			this.ResumeLayout(false);
		}

		public abstract ProtectionFeature Kind { get; }

		protected MenuItem AddMenuItem(string text, EventHandler click)
		{
			MenuItem item = new MenuItem();
			item.Text = text;
			item.Click += click;
			this.mainMenu.MenuItems.Add(item);
			return item;
		}

		/// <summary>
		/// A label of one or more lines, stacked below the previous controls of the panel.
		/// </summary>
		protected Label AddLine(string text, bool bold)
		{
			Label label = new Label();
			label.Text = text;
			label.Font = bold ? this.metrics.GetBoldFont : this.metrics.GetRegularFont;
			label.Location = new Point(this.metrics.SideMargin, this.NextTop());
			label.Width = Math.Max(10, this.content.ClientSize.Width - 2 * this.metrics.SideMargin);
			label.Height = label.Font.Height + 4;
			label.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
			this.content.Controls.Add(label);
			return label;
		}

		protected int NextTop()
		{
			int top = this.metrics.SideMargin;
			foreach (Control control in this.content.Controls)
			{
				top = Math.Max(top, control.Bottom + this.metrics.MicroGap);
			}
			return top;
		}

		protected override void OnResize(EventArgs e)
		{
			if (this.Size != this.lastSize && this.ClientRectangle.Width > 0)
			{
				this.lastSize = this.Size;
				this.header.Height = this.metrics.BarHeight;
				this.header.BackgroundImage = this.imageSource.GetBitmap(ImageKind.Header, new Size(this.ClientRectangle.Width, this.metrics.BarHeight));
				Point? position = this.metrics.CalculateTextPosition(this.header.Text, this.header.Font);
				if (position.HasValue)
				{
					this.header.TextPosition = position.Value;
				}
			}
			base.OnResize(e);
		}
	}
}
