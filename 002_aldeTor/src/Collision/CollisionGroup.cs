/*
 * Tracks the ids of collision objects that share one group name; Add appends an id and Remove
 * drops only its first occurrence.
 */
using System.Collections.Generic;

using aldeTor.GameObjects;

namespace aldeTor.Collision {
	public class CollisionGroup {
		private string							name;
		public  List<uint>						object_ids;

		public CollisionGroup(string name) {
			this.name = name;
			object_ids = new List<uint>();
		}

		public void Add(CollisionObject obj) {
			object_ids.Add(obj.id);
		}

		public void Remove(CollisionObject obj) {
			object_ids.Remove(obj.id);
		}
	}
}
