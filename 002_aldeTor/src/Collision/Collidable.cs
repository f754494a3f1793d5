/*
 * Declares a callback type that takes one CollisionData and returns nothing.
 */
using aldeTor.Mathematics;

namespace aldeTor.Collision
{
    public delegate void CollisionCallbackDelegate(CollisionData cdata);
}
