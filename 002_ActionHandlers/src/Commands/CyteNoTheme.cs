/*
 * Colour scheme overriding only the accent colour, with a grey-blue.
 */
namespace Commands
{
  using System.Drawing;
  using App.Platform;

  internal class CyteNoTheme : ColorScheme
  {
    public override Color AccentColor()
    {
      return Color.FromArgb(173, 187, 194);
    }
  }
}
