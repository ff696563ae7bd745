namespace Platform
{
  using System.Drawing;
  using App.Platform;

  internal class GalrotroTheme : ColorScheme
  {
    public override Color AccentColor
    {
      get { return Color.FromArgb(230, 0, 0); }
    }
  }
}
