using System.Drawing;
using App.Platform;

namespace App.Process
{
	internal class OrangeColorScheme : ColorScheme
	{
	    public OrangeColorScheme() : base()
		{}

        public override Color AccentColor() { return Color.FromArgb(247, 148, 30); }
        public override Color GridColor() { return Color.FromArgb(200, 200, 200); }

	}
}
