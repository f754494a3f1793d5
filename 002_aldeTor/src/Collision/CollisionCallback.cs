/*
 * Holds one registered collision handler: its id, priority, the two group names it pairs, and the
 * delegate to call.
 */
using aldeTor.GameObjects;
using aldeTor.Mathematics;

namespace aldeTor.Collision {
	public class CollisionCallback {
		public uint							id;
		public int							priority;
		public string						group_a;
		public string						group_b;
		public bool							inter_group;
		public CollisionCallbackDelegate	callback;



		public CollisionCallback() {
			inter_group		= false;
		}
	}
}
