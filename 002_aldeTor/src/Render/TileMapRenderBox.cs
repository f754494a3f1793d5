/*
 * A rectangular range of tiles, with a center, for drawing part of a tile map.
 */
using aldeTor.Mathematics;

namespace aldeTor.Render
{
	public class TileMapRenderBox
	{
		public Vec3 center;

		public int start_x;
		public int start_y;
		public int width;
		public int height;

		public TileMapRenderBox()
		{
			center = new Vec3();
		}

		public bool Compare(TileMapRenderBox b)
		{
			// center is ignored; two boxes are equal when they cover the same tile range.
			if (b.start_x != this.start_x || b.start_y != this.start_y || b.width != this.width || b.height != this.height) return false;

			return true;
		}

		/// <summary>
		/// Copies the tile range but not center.
		/// </summary>
		public void Set(TileMapRenderBox src)
		{
			this.start_x = src.start_x;
			this.start_y = src.start_y;
			this.width = src.width;
			this.height = src.height;
		}
	}

}
