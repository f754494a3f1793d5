/*
 * Bundles one detected contact for a callback: for each side, its collision object, its parent
 * game object and its group name, read from the object's collision_group when built.
 */
using aldeTor.GameObjects;
using aldeTor.Mathematics;

namespace aldeTor.Collision {
	public class CollisionData {
		public string					group_a;
		public GameObject				parent_a;
		public CollisionObject			collision_object_a;

		public string					group_b;
		public GameObject				parent_b;
		public CollisionObject			collision_object_b;

		public CollisionData(GameObject parent_a, CollisionObject a, GameObject parent_b, CollisionObject b) {
			group_a					= a.collision_group;
			this.parent_a			= parent_a;
			this.collision_object_a	= a;

			group_b					= b.collision_group;
			this.parent_b			= parent_b;
			this.collision_object_b	= b;
		}
	}
}
