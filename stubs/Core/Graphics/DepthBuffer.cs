// Stand-in for the PSM runtime: replaces the device's depth buffer of a render target.

namespace Sce.PlayStation.Core.Graphics
{
    public class DepthBuffer
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        public PixelFormat Format { get; private set; }

        public DepthBuffer(int width, int height, PixelFormat format)
        {
            Width = width;
            Height = height;
            Format = format;
        }
    }
}
