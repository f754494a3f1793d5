/*
 * Builds mazes with MazeMaker2 on seeded tile maps and checks them only through the tiles. The
 * border and even/even corners must be wall and odd/odd cells floor. Every cell must be reachable
 * from (1, 1), and either the passages form a tree or no dead-end corridor is longer than the
 * given length. A second test checks that the seed alone fixes the maze.
 */
using System.Collections.Generic;
using aldeTor;
using aldeTor.TileMaps;
using Xunit;

namespace tests
{
	public class MazeMaker2Tests
	{
		const int FLOOR = 16;
		const int WALL = 32;
		static readonly int[] DX = { 1, 0, -1, 0 };
		static readonly int[] DY = { 0, 1, 0, -1 };

		/// <summary>
		/// The seed is set just before the build, so equal seeds give equal mazes; the area
		/// overload takes a rectangle and no max_len, which is why the area case in the theory
		/// passes 0.
		/// </summary>
		static TileMap Build(int w, int h, int max_len, bool area_call, int seed)
		{
			TileMap map = new TileMap(w, h);
			// Stale tiles, as left by a previous level, must all be overwritten.
			for (int y = 0; y < h; y++)
				for (int x = 0; x < w; x++)
					map.SetTile(x, y, 99);
			MazeMaker2 maker = new MazeMaker2();
			maker.SetFloorAndWall(FLOOR, WALL);
			Engine.random.SetSeed(seed);
			if (area_call)
				maker.MakeMaze2(map, 0, 0, w, h, true);
			else
				maker.MakeMaze2(map, true, 0, max_len);
			return map;
		}

		// Open neighbour cells of the odd/odd cell (x, y), read from the tiles.
		static List<(int, int)> Links(TileMap map, int x, int y)
		{
			var links = new List<(int, int)>();
			for (int d = 0; d < 4; d++)
			{
				int nx = x + 2 * DX[d], ny = y + 2 * DY[d];
				// A link counts only when the neighbour cell lies inside the border and the tile
				// between the two cells is floor; from (1, 1) going left gives x = -1, which is
				// dropped.
				if (nx > 0 && ny > 0 && nx < map.width - 1 && ny < map.height - 1 && map.GetTile(x + DX[d], y + DY[d]) == FLOOR)
					links.Add((nx, ny));
			}
			return links;
		}

		[Theory]
		[InlineData(13, 7, 0, false)]
		[InlineData(13, 7, 8, false)]
		[InlineData(23, 15, 0, true)]
		[InlineData(23, 15, 0, false)]
		[InlineData(45, 31, 8, false)]
		[InlineData(109, 101, 0, false)]
		[InlineData(109, 101, 8, false)]
		[InlineData(109, 101, 3, false)]
		public void MazeKeepsTheLayoutRules(int w, int h, int max_len, bool area_call)
		{
			for (int seed = 1; seed <= 5; seed++)
			{
				TileMap map = Build(w, h, max_len, area_call, seed);
				int cells = 0, passages = 0;
				for (int y = 0; y < h; y++)
				{
					for (int x = 0; x < w; x++)
					{
						int t = map.GetTile(x, y);
						Assert.True(t == FLOOR || t == WALL);
						// Once the border, even/even and odd/odd tiles are checked, what remains
						// are the tiles between two cells, and each floor one among them is a
						// passage.
						if (x == 0 || y == 0 || x == w - 1 || y == h - 1 || (x % 2 == 0 && y % 2 == 0))
							Assert.Equal(WALL, t);
						else if (x % 2 == 1 && y % 2 == 1)
							Assert.Equal(FLOOR, t);
						else if (t == FLOOR)
							passages++;
						// Cells are counted on the odd/odd grid inside the border, so 13 by 7 has
						// 6 by 3 = 18 cells.
						if (x % 2 == 1 && y % 2 == 1 && x < w - 1 && y < h - 1)
							cells++;
					}
				}

				// Every cell is reached from (1, 1).
				var seen = new HashSet<(int, int)> { (1, 1) };
				var todo = new Queue<(int, int)>(seen);
				while (todo.Count > 0)
				{
					var (x, y) = todo.Dequeue();
					foreach (var n in Links(map, x, y))
						if (seen.Add(n))
							todo.Enqueue(n);
				}
				Assert.Equal(cells, seen.Count);

				// Connected with exactly cells - 1 passages means there is no loop: 18 cells need
				// 17 passages.
				if (max_len == 0)
				{
					// A perfect maze: a tree over the cells.
					Assert.Equal(cells - 1, passages);
					continue;
				}

				// From each dead end, walk the corridor to the first junction (3+ links); the
				// cells walked, dead end included, must not exceed max_len.
				foreach (var start in seen)
				{
					// Only dead ends, cells with a single link, start a walk.
					if (Links(map, start.Item1, start.Item2).Count != 1)
						continue;
					(int, int) prev = (-1, -1), cur = start;
					int len = 0;
					while (true)
					{
						var links = Links(map, cur.Item1, cur.Item2);
						// The dead end itself (len 0) never stops the walk; after that a cell with
						// three or more links ends it uncounted, a two-link cell goes on along the
						// link that doesn't lead back, and another dead end stops it once no link
						// is left.
						if (len > 0 && links.Count > 2)
							break;
						len++;
						links.Remove(prev);
						if (links.Count == 0)
							break;
						prev = cur;
						cur = links[0];
					}
					Assert.True(len <= max_len, $"{w}x{h} seed {seed}: closed path of {len} from {start}");
				}
			}
		}

		[Theory]
		[InlineData(45, 31, 8)]
		[InlineData(23, 15, 0)]
		public void SameSeedGivesSameMaze(int w, int h, int max_len)
		{
			TileMap a = Build(w, h, max_len, false, 1234);
			TileMap b = Build(w, h, max_len, false, 1234);
			TileMap c = Build(w, h, max_len, false, 1235);
			bool differs = false;
			for (int y = 0; y < h; y++)
			{
				for (int x = 0; x < w; x++)
				{
					Assert.Equal(a.GetTile(x, y), b.GetTile(x, y));
					differs |= a.GetTile(x, y) != c.GetTile(x, y);
				}
			}
			// One differing tile anywhere is enough, so a different seed must change the maze
			// somewhere.
			Assert.True(differs);
		}
	}
}
