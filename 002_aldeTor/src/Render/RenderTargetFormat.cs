/*
 * Render target formats: one to four channels at 8 bits, 16 bits and 16-bit float, in that order,
 * then two depth formats. R8 is 0, so Rgba8 is 3.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Render;
using aldeTor.TileMaps;
using aldeTor.Time;

namespace aldeTor.Render
{
    public enum RenderTargetFormat {
        R8 = 0,
        Rg8,
        Rgb8,
        Rgba8,

        R16,
        Rg16,
        Rgb16,
        Rgba16,

        R16f,
        Rg16f,
        Rgb16f,
        Rgba16f,
        
        Depth16,
        Depth24
    };
}
