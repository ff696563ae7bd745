namespace App.Rendering.Scaling
{
    /// <summary>
    /// Description of an image, from IScreenSurface.GetInfo.
    /// </summary>
    public struct ImageInfo
    {
        private uint width;
        private uint height;

        public ImageInfo(uint width, uint height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// Width in pixels.
        /// </summary>
        public uint A()
        {
            return width;
        }

        /// <summary>
        /// Height in pixels.
        /// </summary>
        public uint a()
        {
            return height;
        }
    }
}
