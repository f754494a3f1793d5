/*
 * Looks up an attachment offset for a sprite's current frame, indexed first by sprite.image.colomn
 * and then by sprite.image.row. GetAttachmentPoint copies the stored point into the asset's own
 * output field and negates axes for flipped images. When no point is stored, it hands back the
 * safety point and reports false.
 */
using System;
using System.Collections.Generic;
using aldeTor.GameObjects;
using aldeTor.Mathematics;

namespace aldeTor.Assets {
    public class SpriteAttachmentPointByRow {
        public Dictionary<int, Vec2> row;

        public SpriteAttachmentPointByRow() {
            row = new Dictionary<int, Vec2>();
        }
    }

    public class SpriteAttachmentAsset : Asset {
        Vec2 safety, output;
        public Dictionary<int, SpriteAttachmentPointByRow> col;

        public SpriteAttachmentAsset() {
            col = new Dictionary<int, SpriteAttachmentPointByRow>();
            safety = new Vec2();
            output = new Vec2();
        }

        public Boolean GetAttachmentPoint(SpriteObject sprite, out Vec2 point) {
            SpriteAttachmentPointByRow pt_by_row;
            // A missing column or a missing row ends the lookup here, with the safety point and
            // false.
            if (!col.TryGetValue(sprite.image.colomn, out pt_by_row)) {
                point = safety;
                return false;
            }

            if (!pt_by_row.row.TryGetValue(sprite.image.row, out point)) {
                point = safety;
                return false;
            }
            output.Set(point);

            // Mirroring applies only when the sprite has a spritesheet asset. Example: stored (4,
            // 2) with flip_x set gives (-4, 2), and with both flips set gives (-4, -2).
            if (sprite.spritesheet_asset != null) {
                if (sprite.image.flip_x) { output.x *= -1; }
                if (sprite.image.flip_y) { output.y *= -1; }
            }

            point = output;

            return true;
        }
    }
}
