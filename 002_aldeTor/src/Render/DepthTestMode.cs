/*
 * Depth test settings: None, which is 0, or a LessThan or GreaterThan comparison.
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
    public enum DepthTestMode {
        None = 0,
        LessThan,
        GreaterThan
    };
}
