using System;
using System.Drawing;
using System.Windows.Forms;

namespace Common
{
	public class ConfirmationDialog : MessageDialog
	{
		private Button button1;
		private Button button2;
		public ConfirmationDialog(string message, string caption, string checkText, string yesText, string noText, bool isChecked)
			: base(message, caption, checkText, yesText, noText, isChecked)
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
		}
		protected override void OnLoad(EventArgs e)
		{
			ControlBox = false;
			base.OnLoad(e);
		}
		protected override void LayoutControls()
		{
			base.LayoutControls();
			if (SystemIdentity.IsPocketPc())
			{
				LayoutButtons();
			}
		}

		protected override void AddMenu(string yesText, string noText)
		{
			if (SystemIdentity.IsPocketPc())
			{
				this.CeButtons(yesText, noText);
			}
			else
			{
				CreateMenu(yesText, noText);
			}
		}
		private void CeButtons(string yesText, string noText)
		{
			button1 = new Button();
			button1.Size = new Size(80, 20);
			button1.Text = yesText;
			button1.Click += new EventHandler(OnYesClicked);

			button2 = new Button();
			button2.Size = new Size(80, 20);
			button2.Text = noText;
			button2.Click += new EventHandler(OnNoClicked);

			this.Controls.Add(button1);
			this.Controls.Add(button2);
		}
		private void LayoutButtons()
		{
			int y = mainCheckBox().Bottom + TextPainter.ScaleVertical(8);

			Rectangle r = this.ClientRectangle;
			int x = (r.Width - button1.Width)/2;
			if (button2 == null)
			{
				button1.Location = new Point(x, y);
			}
			else
			{
				int width = button1.Width + TextPainter.ScaleHorizontal(8) + button2.Width;
				x = (this.ClientRectangle.Width - width) / 2;

				button1.Location = new Point(x, y);
				x += button1.Width + TextPainter.ScaleHorizontal(8);
				button2.Location = new Point(x, y);
			}
		}
	}
}
