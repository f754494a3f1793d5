/*
 * Sort orders for render list nodes. The base comparer treats all nodes as equal, and the two
 * subclasses order nodes by camera-space position.
 */
using System.Collections.Generic;

namespace aldeTor.Render
{
	public class RenderListNodeComparer : IComparer<RenderListNode>
	{
		public virtual int Compare(RenderListNode x, RenderListNode y)
		{
			return 0;
		}
	}

	public class RenderListNodeComparerGreaterZ : RenderListNodeComparer
	{
		public override int Compare(RenderListNode x, RenderListNode y)
		{
			// In both orders, culled nodes sort after unculled ones.
			if (x.culled != y.culled)
			{
				if (x.culled) return 1;
				if (y.culled) return -1;
			}

			// Larger z comes first, then smaller y, then larger x.
			if (x.cam_pos.z > y.cam_pos.z) return -1;
			if (x.cam_pos.z < y.cam_pos.z) return 1;

			if (x.cam_pos.y < y.cam_pos.y) return -1;
			if (x.cam_pos.y > y.cam_pos.y) return 1;

			if (x.cam_pos.x < y.cam_pos.x) return 1;
			if (x.cam_pos.x > y.cam_pos.x) return -1;

			return 0;
		}
	}

	public class RenderListNodeComparerLesserZ : RenderListNodeComparer
	{
		public override int Compare(RenderListNode x, RenderListNode y)
		{
			if (x.culled != y.culled)
			{
				if (x.culled) return 1;
				if (y.culled) return -1;
			}

			// Smaller z comes first, then larger y, then smaller x.
			if (x.cam_pos.z > y.cam_pos.z) return 1;
			if (x.cam_pos.z < y.cam_pos.z) return -1;

			if (x.cam_pos.y < y.cam_pos.y) return 1;
			if (x.cam_pos.y > y.cam_pos.y) return -1;

			if (x.cam_pos.x > y.cam_pos.x) return 1;
			if (x.cam_pos.x < y.cam_pos.x) return -1;

			return 0;
		}
	}

}
