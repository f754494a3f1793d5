/*
 * Orders collision callbacks so a higher priority comes first and, for equal priorities, the lower
 * (earlier registered) id comes first.
 */
using System.Collections.Generic;

namespace aldeTor.Collision {
	public class CollisionCallbackComparer : IComparer<CollisionCallback> {
		public virtual int Compare(CollisionCallback x, CollisionCallback y)	{
			// high priorities first
			if (x.priority > y.priority) {
				return -1;
			} else if (x.priority < y.priority) {
				return 1;
			}
			
			//low ids first
			if (x.id < y.id) {
				return -1;
			} else if (y.id < x.id) {
				return 1;
			}
			
			// Zero only when both priority and id match.
			return 0;
		}
	}
}
