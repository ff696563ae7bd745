/*
 * Colour scheme that replaces three base ColorScheme colours: a mid-blue accent, a white highlight
 * and a dark navy text colour.
 */
namespace App.Process
{
  using System.Drawing;
  using App.Platform;

  internal class BravelorTheme : ColorScheme
  {
    public override Color AccentColor()
    {
      return Color.FromArgb(88, 139, 196);
    }

    public override Color HighlightColor()
    {
      return Color.FromArgb(255, 255, 255);
    }

    public override Color LightTextColor()
    {
      return Color.FromArgb(26, 35, 77);
    }
  }
}
