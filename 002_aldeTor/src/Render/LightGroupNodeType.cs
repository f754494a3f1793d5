/*
 * Four kinds of light node: ambient, directional, point and spot, with Ambient as 0.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Time;

namespace aldeTor.Render
{
    public enum LightGroupNodeType
    {
        Ambient = 0,
        Directional,
        Point,
        Spot
    }
}
