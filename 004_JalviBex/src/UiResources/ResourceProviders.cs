using System.Drawing;

namespace UiResources
{
    /// <summary>
    /// Bitmap ids of the customization plug-in (its GetBitmap answers Background, id 0).
    /// </summary>
    public enum ImageKind
    {
        Background = 0,
        Header = 1
    }

    /// <summary>
    /// Gives the screens their images.
    /// </summary>
    public interface IImageProvider
    {
        Bitmap GetImage(ImageKind kind, Size size);
    }

    /// <summary>
    /// Gives the screens their operator texts and images.
    /// </summary>
    public interface IResourceProvider : IImageProvider
    {
        string GetString(string key);
    }

    /// <summary>
    /// Colours of the screens.
    /// </summary>
    public interface IThemeProvider
    {
        Color HeaderTextColor { get; }

        Color BackgroundColor { get; }

        int Opacity { get; }

        Color TextColor { get; }
    }
}
