// Stand-in for the PSM runtime: replaces the device's image size value (used for its screen sizes).

namespace Sce.PlayStation.Core.Imaging
{
    /// <summary>A width and height in pixels.</summary>
    public struct ImageSize
    {
        public int Width;
        public int Height;

        public ImageSize(int width, int height)
        {
            Width = width;
            Height = height;
        }
    }
}
