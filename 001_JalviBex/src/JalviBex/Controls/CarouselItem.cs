using System;
using System.Drawing;
using JalviBex.Controls.MobileSecurity;

namespace JalviBex.Controls
{
    /// <summary>
    /// One icon with its text in a <see cref="CarouselMenu"/>.
    /// </summary>
    public class CarouselItem : IDisposable
    {
        private Image image;
        private Bitmap dimmedImage;
        private string text;
        private bool enabled = true;
        private int disabledItemImageBrightness = 100;
        private CarouselMenu owner;

        /// <summary>
        /// Raised with the item as sender when the item is clicked.
        /// </summary>
        public event EventHandler<EventArgs> Click;

        /// <summary>
        /// The icon; a disabled item gives it dimmed to DisabledItemImageBrightness.
        /// </summary>
        public Image Image
        {
            get
            {
                if (enabled || image == null)
                {
                    return image;
                }
                if (dimmedImage == null)
                {
                    dimmedImage = new Bitmap(image);
                    ListView.DimImage(dimmedImage, disabledItemImageBrightness);
                }
                return dimmedImage;
            }
            set { image = value; ReleaseDimmedImage(); Repaint(); }
        }

        public string Text
        {
            get { return text; }
            set { text = value; Repaint(); }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; Repaint(); }
        }

        /// <summary>
        /// Brightness of a disabled item's icon, in percent.
        /// </summary>
        public int DisabledItemImageBrightness
        {
            get { return disabledItemImageBrightness; }
            set { disabledItemImageBrightness = value; ReleaseDimmedImage(); Repaint(); }
        }

        internal CarouselMenu Owner
        {
            set { owner = value; }
        }

        internal void PerformClick()
        {
            if (Click != null)
            {
                Click(this, EventArgs.Empty);
            }
        }

        public void Dispose()
        {
            ReleaseDimmedImage();
        }

        private void ReleaseDimmedImage()
        {
            if (dimmedImage != null)
            {
                dimmedImage.Dispose();
                dimmedImage = null;
            }
        }

        private void Repaint()
        {
            if (owner != null)
            {
                owner.Invalidate();
            }
        }
    }
}
