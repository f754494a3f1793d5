using System;

namespace aldeTor.TileMaps
{
    /// <summary>
    /// A width x height grid of tile numbers; row 0 is the bottom row. Reads outside the grid are
    /// answered as edge_mode says, and writes outside it are dropped.
    /// </summary>
    public class TileMap
    {
        public int width;
        public int height;
        public eEdgeMode edge_mode;
        public bool render_tile_zero;

        int[] tiles;

        public TileMap(int width, int height)
            : this(width, height, eEdgeMode.TileZero)
        {
        }

        public TileMap(int width, int height, eEdgeMode edge_mode)
        {
            this.width = width;
            this.height = height;
            this.edge_mode = edge_mode;
            tiles = new int[width * height];
        }

        /// <summary>
        /// Maps one coordinate into 0..size-1 by the edge mode; false means the read is tile zero.
        /// </summary>
        bool EdgeCoord(ref int v, int size)
        {
            if (v >= 0 && v < size)
                return true;
            switch (edge_mode)
            {
                case eEdgeMode.Repeat:
                    v = ((v % size) + size) % size;
                    return true;
                case eEdgeMode.Clamp:
                    v = Math.Max(0, Math.Min(size - 1, v));
                    return true;
                case eEdgeMode.Mirror:
                    // -1 reads 0 and size reads size-1, as a reflection across the edge.
                    int period = size * 2;
                    v = ((v % period) + period) % period;
                    if (v >= size)
                        v = period - 1 - v;
                    return true;
            }
            return false;
        }

        public int GetTile(int x, int y)
        {
            if (width <= 0 || height <= 0)
                return 0;
            if (!EdgeCoord(ref x, width) || !EdgeCoord(ref y, height))
                return 0;
            return tiles[x + y * width];
        }

        public void SetTile(int x, int y, int tile)
        {
            if (x < 0 || y < 0 || x >= width || y >= height)
                return;
            tiles[x + y * width] = tile;
        }
    }
}
