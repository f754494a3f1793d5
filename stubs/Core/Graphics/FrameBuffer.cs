// Stand-in for the PSM runtime: replaces the device's frame buffer (the screen or a render target).

namespace Sce.PlayStation.Core.Graphics
{
    public class FrameBuffer
    {
        private readonly bool isScreen;
        private readonly int screenWidth;
        private readonly int screenHeight;

        /// <summary>An off-screen frame buffer; give it targets with SetColorTarget and SetDepthTarget.</summary>
        public FrameBuffer()
        {
        }

        /// <summary>The screen of a GraphicsContext.</summary>
        internal FrameBuffer(int width, int height)
        {
            isScreen = true;
            screenWidth = width;
            screenHeight = height;
        }

        public Texture2D ColorTarget { get; private set; }
        public DepthBuffer DepthTarget { get; private set; }

        /// <summary>Size of the screen, else of the colour target, else of the depth target.</summary>
        public int Width
        {
            get { return isScreen ? screenWidth : ColorTarget != null ? ColorTarget.Width : DepthTarget != null ? DepthTarget.Width : 0; }
        }

        public int Height
        {
            get { return isScreen ? screenHeight : ColorTarget != null ? ColorTarget.Height : DepthTarget != null ? DepthTarget.Height : 0; }
        }

        /// <summary>True when the buffer can be drawn to: the screen, or targets of one size.</summary>
        public bool Status
        {
            get
            {
                if (isScreen)
                    return true;
                if (ColorTarget == null && DepthTarget == null)
                    return false;
                if (ColorTarget != null && DepthTarget != null)
                    return ColorTarget.Width == DepthTarget.Width && ColorTarget.Height == DepthTarget.Height;
                return true;
            }
        }

        public void SetColorTarget(Texture2D texture, int level)
        {
            ColorTarget = texture;
        }

        public void SetDepthTarget(DepthBuffer buffer)
        {
            DepthTarget = buffer;
        }
    }
}
