using System.Drawing;
using System.Windows.Forms;
using App.Platform;
using TextHelper = Common.GdiCanvas;

namespace App.Crypto
{
	/// <summary>
	/// Operator customization of the header layout.
	/// </summary>
	internal class LorroliaLayout : MessageLayout
	{
		public LorroliaLayout() :
            base()
        {
        }

        public override Point? CalculateTextPosition(string text, Font font)
        {
            Point? point = null;

            Size headerSize = new Size(Screen.PrimaryScreen.Bounds.Width, this.BarHeight);
            Size textSize = TextHelper.MeasureText(text, font);

            if (headerSize == new Size(240, 50))
            {
                point = new Point(92, 39 - textSize.Height / 2);
            }
            else if (headerSize == new Size(480, 100))
            {
                point = new Point(186, 78 - textSize.Height / 2);
            }
            else
            {
                return base.CalculateTextPosition(text, font);
            }

            return point;

        }
	}
}
