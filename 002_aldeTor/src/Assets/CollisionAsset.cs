/*
 * Declares the collision asset types: an empty base deriving from Asset, an asset holding one
 * rectangle, and an asset holding rectangles keyed by string name. Both concrete types create
 * their containers in the constructor and report success from Initialize without doing any work.
 */
using System;
using aldeTor.Collision;
using aldeTor.Mathematics;

namespace aldeTor.Assets {
    public class CollisionAsset : Asset {
        public CollisionAsset() {
        }
    }



    public class CollisionBoxAsset : CollisionAsset {
        public CollisionRect rect;
        public Boolean test2d;

        public CollisionBoxAsset() {
            rect = new CollisionRect();
        }

        public override Boolean Initialize() {
            return true;
        }
    }

    public class CollisionBoxCollectionAsset : CollisionAsset {
        public System.Collections.Generic.Dictionary<String, CollisionRect> collection;
        public Boolean test2d;

        public CollisionBoxCollectionAsset() {
            collection = new System.Collections.Generic.Dictionary<String, CollisionRect>();
            // Set explicitly to false, which is also the default for a Boolean field, so it
            // matches CollisionBoxAsset; the sprite-based collection asset starts at true instead.
            test2d = false;
        }

        public override Boolean Initialize() {
            return true;
        }
    }
}
