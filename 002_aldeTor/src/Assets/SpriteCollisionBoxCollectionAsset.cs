/*
 * Stores named collision rectangles per sprite frame. The outer dictionary is keyed by image
 * column, each row object is keyed by row, and each cell maps box names to rectangles. Unlike
 * CollisionBoxCollectionAsset, test2d starts true here, and no Initialize override is declared in
 * this class.
 */
using System;
using aldeTor.Collision;
using aldeTor.GameObjects;

namespace aldeTor.Assets {
    public class SpriteCollisionBoxes {
        public System.Collections.Generic.Dictionary<String, CollisionRect> collection;

        public SpriteCollisionBoxes() {
            collection = new System.Collections.Generic.Dictionary<String, CollisionRect>();
        }
    }


    public class SpriteColboxesByRow {
        public System.Collections.Generic.Dictionary<int, SpriteCollisionBoxes> row;
        public SpriteColboxesByRow() {
            row = new System.Collections.Generic.Dictionary<int, SpriteCollisionBoxes>();
        }
    }

    public class SpriteCollisionBoxCollectionAsset : CollisionAsset {
        public System.Collections.Generic.Dictionary<int, SpriteColboxesByRow> col;
        public Boolean test2d;
        public SpriteCollisionBoxCollectionAsset() {
            test2d = true;
            col = new System.Collections.Generic.Dictionary<int, SpriteColboxesByRow>();
        }
    }
}
