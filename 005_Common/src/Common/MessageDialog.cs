using System;
using System.Drawing;
using System.Windows.Forms;
using DeviceState;

namespace Common
{
	public class MessageDialog : Form, System.IDisposable
	{
		private const int SM_CYBORDER = 6;
		private bool disposed;
		private Label label1;
		private CheckBox checkBox1;
		public bool IsChecked()
		{
			return checkBox1.Checked;
		}

		public MessageDialog(string message, string caption, string checkText, string yesText, string noText, bool isChecked)
		{
			base.Text = caption;
			Init(message, checkText, yesText, noText, isChecked);
			Resize += new EventHandler(OnFormResized);
			if (checkBox1 != null)
			{
				checkBox1.Focus();
			}
		}

		new public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		protected CheckBox mainCheckBox()
		{
			return checkBox1;
		}
		#region Dispose

		protected override void Dispose(bool isDisposing)
		{
			if (!disposed)
			{
				try
				{
					this.Hide();
					if (isDisposing)
					{
						while (Controls.Count > 0)
						{
							Control c = Controls[0];
							if (c != null)
							{
								this.DisposeControl(c);
							}
						}
					}
				}
				finally
				{
					// Always call base.
					base.Dispose(isDisposing);
				}
				disposed = true;
			}
		}
		#endregion
		protected internal void OnYesClicked(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Yes;
		}

		protected internal void OnNoClicked(object sender, EventArgs e)
		{
			DialogResult = DialogResult.No;
		}

		protected internal void OnFormResized(object sender, EventArgs e)
		{
			LayoutControls();
		}

		protected virtual void AddMenu(string yesText, string noText)
		{
			CreateMenu(yesText, noText);
		}
		protected void CreateMenu(string yesText, string noText)
		{
			MenuItem mi1 = new MenuItem();
			mi1.Text = yesText;
			mi1.Click += new EventHandler(OnYesClicked);
			MenuItem mi2 = new MenuItem();
			mi2.Text = noText;
			mi2.Click += new EventHandler(OnNoClicked);
			MainMenu mm = new MainMenu();
			mm.MenuItems.Add(mi1);
			mm.MenuItems.Add(mi2);
			Menu = mm;
		}
		protected virtual void LayoutControls()
		{
			ClientSize = new Size(ClientRectangle.Width, ClientRectangle.Height);

			label1.Width = ClientRectangle.Width - TextPainter.ScaleHorizontal(8);
			label1.Height = GdiCanvas.MeasureWrappedText(label1.Text, label1.Font, label1.Width - 2).Height;

			checkBox1.Width = ClientRectangle.Width - TextPainter.ScaleHorizontal(8);
			checkBox1.Location = new Point(TextPainter.ScaleHorizontal(4), label1.Bottom + TextPainter.ScaleVertical(8));
		}
		protected virtual void DisposeControl(Control c)
		{
			while (c.Controls.Count > 0)
			{
				Control c2 = c.Controls[0];
				if (c2 != null)
				{
					this.DisposeControl(c2);
				}
			}

			if (c.Font != null)
			{
				c.Font.Dispose();
				c.Font = null;
			}

			c.Dispose();
		}

		private void Init(string message, string checkText, string yesText, string noText, bool isChecked)
		{
			label1 = new Label();
			checkBox1 = new CheckBox();

			// label1
			if (SystemIdentity.IsNotSmartPhone())
			{
				label1.Font = new Font("Tahoma", 9, FontStyle.Regular);
				checkBox1.Font = new Font("Tahoma", 9, FontStyle.Regular);
			}
			else
			{
				label1.Font = new Font("Nina", 10, FontStyle.Regular);
				checkBox1.Font = new Font("Nina", 10, FontStyle.Regular);
			}
			label1.Text = message;
			checkBox1.Text = checkText;
			checkBox1.Checked = isChecked;

			// label
			label1.Location = new Point(TextPainter.ScaleHorizontal(4), TextPainter.ScaleVertical(4));

			int lineHeight, ascent;
			if (GdiCanvas.TryGetFontMetrics(checkBox1.Font, out lineHeight, out ascent))
			{
				checkBox1.Height = lineHeight + NativeMethods.GetSystemMetrics(SM_CYBORDER) * 4 + TextPainter.ScaleVertical(3);
			}
			AddMenu(yesText, noText);

			Controls.Add(label1);
			Controls.Add(checkBox1);
		}

	}
}
