// Stand-in for the PSM runtime: replaces the device's pixel formats and pixel buffer options.

using System;

namespace Sce.PlayStation.Core.Graphics
{
    /// <summary>Formats of colour and depth pixels.</summary>
    public enum PixelFormat
    {
        None = 0,
        Rgba,
        Luminance,
        LuminanceAlpha,
        Depth16,
        Depth24,
    }

    /// <summary>Options of a pixel buffer, such as a texture.</summary>
    [Flags]
    public enum PixelBufferOption
    {
        None = 0,
        /// <summary>The buffer can be the colour target of a frame buffer.</summary>
        Renderable = 1,
    }
}
