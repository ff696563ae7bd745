/*
 * Colour scheme overriding only the accent colour, with pure red.
 */
namespace Platform
{
  using System.Drawing;
  using App.Platform;

  internal class GalrotroTheme : ColorScheme
  {
    public override Color AccentColor()
    {
      return Color.FromArgb(230, 0, 0);
    }
  }
}
