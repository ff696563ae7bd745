using System.Drawing;

namespace LayoutMetrics
{
    /// <summary>
    /// Fonts and sizes of the screens.
    /// </summary>
    public interface IMetricsProvider
    {
        Font NormalFont { get; }

        Font BoldFont { get; }

        int ComboBoxPadding { get; }

        int HeaderHeight { get; }

        int Margin { get; }

        int Spacing { get; }

        Point? GetHeaderTextPosition(string text, Font font);
    }
}
