namespace Commands
{
  using System.Drawing;
  using App.Platform;

  internal class CyteNoTheme : ColorScheme
  {
    public override Color AccentColor
    {
      get { return Color.FromArgb(173, 187, 194); }
    }
  }
}
