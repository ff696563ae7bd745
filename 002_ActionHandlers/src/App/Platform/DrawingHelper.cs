/*
 * Screen-metric and drawing helpers built on GDI. DPI values come from the screen device context,
 * which each lookup fetches and releases, and ScaleX/ScaleY use a factor computed once at class
 * initialisation. The class also draws a labelled frame, shortens text with an ellipsis and packs
 * colours into COLORREF values.
 */
namespace App.Platform
{
  using GdiNative = global::DeviceState.NativeMethods;
  using GdiSurface = global::Common.GdiCanvas;
  using System;
  using System.Drawing;

  internal sealed class DrawingHelper
  {
    /// <summary>
    /// GetDeviceCaps indices for logical pixels per inch.
    /// </summary>
    private const int LogPixelsX = 88;
    private const int LogPixelsY = 90;
    private const int CornerSize = 4;
    private const int ItemMargin = 4;

    private DrawingHelper()
    {
    }

    public static int GetLogicalDpiX()
    {
      IntPtr hdc = GdiNative.GetDC(IntPtr.Zero);
      int height = GdiNative.GetDeviceCaps(hdc, LogPixelsX);
      GdiNative.ReleaseDC(IntPtr.Zero, hdc);
      return height;
    }

    public static void DrawLabel(GdiSurface myGdi, Rectangle bounds, string text, Color color, Color background)
    {
      using (Font fontToFontSize = new Font("Tahoma", 8, FontStyle.Bold))
      {
        DrawLabel(myGdi, bounds, text, color, background, fontToFontSize);
      }
    }

    /// <summary>
    /// The top edge sits half a text height down and is broken for the label; e.g. bounds
    /// (10,20,100,50) with 40x12 text draws the top line from x=62 to x=110 at y=26, then the
    /// right, bottom and left sides, then a stub from x=10 to x=14.
    /// </summary>
    public static void DrawLabel(GdiSurface myGdi, Rectangle bounds, string text, Color color, Color background, Font controlFont)
    {
      Size txtwh = GdiSurface.MeasureText(text, controlFont);

      Point imgPt = new Point(bounds.Left + CornerSize + ItemMargin + txtwh.Width + ItemMargin,
          bounds.Top + txtwh.Height / 2);

      Point tr = new Point(bounds.Right, imgPt.Y);
      Point br = new Point(tr.X, bounds.Bottom);
      Point bl = new Point(bounds.Left, br.Y);

      Point tl2 = new Point(bounds.Left, imgPt.Y);
      Point tl3 = new Point(bounds.Left + CornerSize, imgPt.Y);

      // 0
      myGdi.DrawLine(color, imgPt.X, imgPt.Y, tr.X, tr.Y);
      // 1
      myGdi.DrawLine(color, tr.X, tr.Y, br.X, br.Y);
      // 3
      myGdi.DrawLine(color, br.X, br.Y, bl.X, bl.Y);
      // 4
      myGdi.DrawLine(color, bl.X, bl.Y, tl2.X, tl2.Y);
      // 5
      myGdi.DrawLine(color, tl2.X, tl2.Y, tl3.X, tl3.Y);

      myGdi.DrawText(text, controlFont, color, background,
          new Rectangle(bounds.Left + CornerSize + ItemMargin, bounds.Top, txtwh.Width, txtwh.Height));

    }

    public static int GetFontHeightPixels(Font font)
    {
      IntPtr hdc = GdiNative.GetDC(IntPtr.Zero);
      int dpi = GdiNative.GetDeviceCaps(hdc, LogPixelsY);
      GdiNative.ReleaseDC(IntPtr.Zero, hdc);

      // e.g. a 9 pt font at 96 dpi gives 9*96/72 = 12 pixels; adding 0.5 rounds to the nearest
      // pixel.
      float pt = font.Size * dpi / 72;
      return (int)(pt + 0.5);
    }

    /// <summary>
    /// Relative to 96 dpi: at 192 dpi the factor is 2.0, so 10 becomes 20; fractions are truncated.
    /// </summary>
    public static int ScaleX(int dimension)
    {
      return (int)(dimension * ConversionFactor.HorizontalDpi);
    }

    public static int ScaleY(int dimension)
    {
      return (int)(dimension * ConversionFactor.VerticalDpi);
    }

    // The text needs to be clipped
    public static string TruncateWithEllipsis(Graphics gr, string text, Font font, float width)
    {
      // If the text is too wide, the width of 'W' gives a starting length, then the prefix grows
      // one character at a time and the longest prefix that fits alongside '...' is returned.
      SizeF size = gr.MeasureString(text, font);
      if (size.Width > width)
      {
        SizeF szEllipsis = gr.MeasureString("...", font);

        int ellipsisWidth = (int)szEllipsis.Width;

        float adjustedWidth = width - ellipsisWidth;
        int estimatedLen = (int)(adjustedWidth / gr.MeasureString("W", font).Width);

        string substr = string.Empty;
        float sizeSubstr = 0;
        for (int i = estimatedLen + 1; i <= text.Length; ++i)
        {
          substr = text.Substring(0, i);
          sizeSubstr = gr.MeasureString(substr, font).Width;
          if (sizeSubstr > adjustedWidth)
            return text.Substring(0, i - 1) + "...";
          else if (sizeSubstr == adjustedWidth)
            return substr + "...";
        }
      }
      return text;
    }

    // Retrieve the color value
    public static uint ToColorRef(Color color)
    {
      // Red sits in the low byte; e.g. (255, 128, 0) gives 0x000080FF.
      return (uint)(color.R + (color.G << 8) + (color.B << 16));
    }

    private static DpiScale DetermineConversionFactor()
    {
      DpiScale conv;
      IntPtr hdc = GdiNative.GetDC(IntPtr.Zero);

      // Read once, when ConversionFactor is initialised.
      conv.HorizontalDpi = GdiNative.GetDeviceCaps(hdc, LogPixelsX) / 96d;
      conv.VerticalDpi = GdiNative.GetDeviceCaps(hdc, LogPixelsY) / 96d;

      GdiNative.ReleaseDC(IntPtr.Zero, hdc);
      return conv;
    }

    private static readonly DpiScale ConversionFactor = DetermineConversionFactor();

    public enum DpiAwareness
    {
      Unaware,
      SystemAware,
      PerMonitorAware,
    }

    private struct DpiScale
    {
      public double HorizontalDpi;
      public double VerticalDpi;
    }
  }
}
