/*
 * Six blend settings for rendering; None is 0, the value of an unset field.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

using aldeTor;
using aldeTor.Assets;
using aldeTor.TileMaps;
using aldeTor.Time;

namespace aldeTor.Render
{
    public enum BlendMode {
        None = 0,
        Blend,
        Add,
        Sub,
        Mult,
        AddRGB_ReplaceA
    };
}
