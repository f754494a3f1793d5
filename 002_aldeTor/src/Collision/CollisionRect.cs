using aldeTor.Mathematics;

namespace aldeTor.Collision {
	/// <summary>
	/// Axis-aligned box stored as signed offsets or absolute edges; nothing enforces bottom &lt;=
	/// top, left &lt;= right or back &lt;= front.
	/// </summary>
	public class CollisionRect {
		public					float	bottom;
		public					float	left;
		public					float	back;
		public					float	top;
		public					float	right;
		public					float	front;



		public CollisionRect() {
			bottom	= 0;
			top		= 0;
			left	= 0;
			right	= 0;
			back	= 0;
			front	= 0;
		}



		public void Copy(CollisionRect dst) {
			dst.top		= top;
			dst.bottom	= bottom;
			dst.left 	= left;
			dst.right	= right;
			dst.front	= front;
			dst.back	= back;
		}


		public CollisionRect Clone() {
			CollisionRect new_c_rect;

			new_c_rect = new CollisionRect();
			this.Copy(new_c_rect);

			return new_c_rect;
		}

		public void Set(CollisionRect src) {
			top		= src.top;
			bottom	= src.bottom;
			left	= src.left;
			right	= src.right;
			front	= src.front;
			back	= src.back;
		}

		/// <summary>
		/// Turns local offsets into world edges, e.g. center.x 10 with src.left -2 and src.right 3
		/// gives left 8, right 13.
		/// </summary>
		public void Set(CollisionRect src, Vec3 center) {
			top		= center.y + src.top;
			bottom	= center.y + src.bottom;
			left	= center.x + src.left;
			right	= center.x + src.right;
			front	= center.z + src.front;
			back	= center.z + src.back;
		}

		// Be careful this is easy to get to cancel out your previous work, only toggle one to use it.  It is best to Set |Clone this rect then Flip |flip that rect.
		// Also note this is not equivelent to Mirror, because doing a double flip might not cancel out, also comparing one flipped axis will compare the wrong values.
		// basically you flip all the negative axis and swap them with the respective positive axis. So right becomes left and flipped left becomes right.
		public void Flip(bool flip_x, bool flip_y, bool flip_z) {
			float swap;

			// Flipping x on left -2, right 3 gives left -3, right 2, so the box keeps its order
			// and mirrors about zero.
			if (flip_x) {
				swap	= left;
				left	= -right;
				right	= -swap;
			}

			if (flip_y) {
				swap	= bottom;
				bottom	= -top;
				top		= -swap;
			}

			if (flip_z) {
				swap	= back;
				back	= -front;
				front	= -swap;
			}
		}


		/// <summary>
		/// Edges that only touch count as a hit because the tests use strict less-than and
		/// greater-than.
		/// </summary>
		public static bool CollisionTest(CollisionRect a, CollisionRect b) {
			if (	a.right < b.left	||
					a.left > b.right	||
					a.top < b.bottom	||
					a.bottom > b.top	||
					a.front < b.back	||
					a.back > b.front		) {
				return false;
			}

			return true;
		}

		/// <summary>
		/// Same test as above, with each box shifted by its own position first, so the rects can
		/// stay in local space.
		/// </summary>
		public static bool CollisionTest(Vec3 pos_a, CollisionRect a, Vec3 pos_b, CollisionRect b) {
			if (	pos_a.x + a.right	< pos_b.x + b.left 		||
					pos_a.x + a.left 	> pos_b.x + b.right		||
					pos_a.y + a.top		< pos_b.y + b.bottom 	||
					pos_a.y + a.bottom	> pos_b.y + b.top		||
					pos_a.z + a.front	< pos_b.z + b.back		||
					pos_a.z + a.back	> pos_b.z + b.front			) {
				return false;
			}

			return true;
		}



		/// <summary>
		/// Ignores front and back, so boxes at any depth overlap if x and y overlap.
		/// </summary>
		public static bool CollisionTest2D(CollisionRect a, CollisionRect b) {
			if (	a.right < b.left	||
					a.left > b.right	||
					a.top < b.bottom	||
					a.bottom > b.top		) {
				return false;
			}

			return true;
		}

		public static bool CollisionTest2D(Vec3 pos_a, CollisionRect a, Vec3 pos_b, CollisionRect b) {
			if (	pos_a.x + a.right	< pos_b.x + b.left 		||
					pos_a.x + a.left 	> pos_b.x + b.right		||
					pos_a.y + a.top		< pos_b.y + b.bottom 	||
					pos_a.y + a.bottom	> pos_b.y + b.top			) {
				return false;
			}

			return true;
		}
	}
}
