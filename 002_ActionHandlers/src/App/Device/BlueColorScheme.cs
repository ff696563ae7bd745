using System.Drawing;
using App.Platform;

namespace App.Device
{
	internal class BlueColorScheme : ColorScheme
	{
		public BlueColorScheme()
			: base()
		{}

        public override Color AccentColor() { return Color.FromArgb(0, 38, 100); }
        public override Color LightTextColor() { return Color.FromArgb(46, 55, 118); }
	}
}
