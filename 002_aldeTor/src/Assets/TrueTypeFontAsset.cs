/*
 * Holds settings for rendering a TrueType font: source file, point size, color, offset,
 * antialiasing and alpha handling. The defaults are 8 points, a zero offset, color all ones and
 * alpha mode Keep. Initialize and Release do no work.
 */
using System;
using aldeTor.Mathematics;

namespace aldeTor.Assets {
    public class TrueTypeFontAsset : Asset {
        public String ttf;
        public int point_size;
        public Vec4 color;
        public Vec3 offset;
        public bool antialias;
        public eTrueTypeFontAssetAlphaMode alpha_mode;
        public Byte alpha_step_threshold;
        public String src_filename;

        public TrueTypeFontAsset() {
            offset = new Vec3(0f);
            color = new Vec4(1f);
            point_size = 8;
            alpha_mode = eTrueTypeFontAssetAlphaMode.Keep;
        }

        public override bool Initialize() {
            return true;
        }

        public override void Release() {

        }
    }
}
