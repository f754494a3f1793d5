using System;
using aldeTor;

namespace aldeTor.TileMaps
{
	/// <summary>
	/// Builds the normal dungeon mazes and the title backdrop. The area gets a wall ring, a floor
	/// cell at every odd/odd offset and walls on the even rows and columns. A randomized depth-first
	/// search then opens the walls between cells so that all cells are joined (a perfect maze).
	/// All randomness comes from Engine.random, so reseeding it rebuilds the same maze.
	/// </summary>
	public class MazeMaker2
	{
		private int floor;
		private int wall;

		// The cell lattice of the current maze, indexed cx + cy*cells_w. open_east and open_north
		// mark the passages to the right and to the upper neighbour cell.
		private int cells_w;
		private int cells_h;
		private bool[] open_east;
		private bool[] open_north;
		// scratch list of candidate directions for PickDir
		private int[] dirs;

		public MazeMaker2()
		{
			this.floor = 0;
			this.wall = 0;
			this.dirs = new int[4];
		}

		public void SetFloorAndWall(int floor, int wall)
		{
			this.floor = floor;
			this.wall = wall;
		}

		/// <summary>
		/// Builds a maze over the whole map. clear_area first sets every tile to wall, extra_loops
		/// opens that many more random walls, and max_closed_path_len bounds the dead ends (see
		/// BoundClosedPaths). 0 turns either of the last two off.
		/// </summary>
		public void MakeMaze2(TileMap map, bool clear_area, int extra_loops, int max_closed_path_len)
		{
			this.Build(map, 0, 0, map.width, map.height, clear_area, extra_loops, max_closed_path_len);
		}

		/// <summary>
		/// Builds a perfect maze over the area [x,x+w) x [y,y+h). Without clear_area only the ring,
		/// the cells and the opened passages are written, over whatever the area held.
		/// </summary>
		public void MakeMaze2(TileMap map, int x, int y, int w, int h, bool clear_area)
		{
			this.Build(map, x, y, w, h, clear_area, 0, 0);
		}

		private void Build(TileMap map, int start_x, int start_y, int w, int h, bool clear_area, int extra_loops, int max_closed_path_len)
		{
			int x, y;
			int stop_x = start_x + w;
			int stop_y = start_y + h;

			if ( clear_area ) {
				for( y = start_y; y < stop_y; y++) {
					for ( x = start_x; x < stop_x; x++) {
						map.SetTile(x, y, this.wall);
					}
				}
			}

			// Cells sit at odd offsets inside the ring. An even width or height leaves its last
			// column or row as wall.
			this.cells_w = (w - 1)/2;
			this.cells_h = (h - 1)/2;
			if ( this.cells_w > 0 && this.cells_h > 0 ) {
				int count = this.cells_w*this.cells_h;
				this.open_east = new bool[count];
				this.open_north = new bool[count];

				this.Carve();
				this.AddLoops(extra_loops);
				if ( max_closed_path_len > 0 ) {
					this.BoundClosedPaths(max_closed_path_len);
				}

				for( int cell = 0; cell < count; cell++) {
					x = start_x + 1 + 2*(cell % this.cells_w);
					y = start_y + 1 + 2*(cell / this.cells_w);
					map.SetTile(x, y, this.floor);
					if ( this.open_east[cell] ) {
						map.SetTile(x + 1, y, this.floor);
					}
					if ( this.open_north[cell] ) {
						map.SetTile(x, y + 1, this.floor);
					}
				}
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, this.wall);
				map.SetTile(stop_x - 1, y, this.wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, this.wall);
				map.SetTile(x, stop_y - 1, this.wall);
			}
		}

		// The cell next to cell in direction dir (0 right, 1 up, 2 left, 3 down), or -1 when that
		// is off the lattice.
		private int Neighbour(int cell, int dir)
		{
			int cx = cell % this.cells_w;
			int cy = cell / this.cells_w;
			switch ( dir ) {
				case 0:
					return (cx + 1 < this.cells_w) ? cell + 1 : -1;
				case 1:
					return (cy + 1 < this.cells_h) ? cell + this.cells_w : -1;
				case 2:
					return (cx > 0) ? cell - 1 : -1;
				default:
					return (cy > 0) ? cell - this.cells_w : -1;
			}
		}

		private bool IsOpen(int cell, int dir)
		{
			int next = this.Neighbour(cell, dir);
			if ( next < 0 ) {
				return false;
			}
			switch ( dir ) {
				case 0:
					return this.open_east[cell];
				case 1:
					return this.open_north[cell];
				case 2:
					return this.open_east[next];
				default:
					return this.open_north[next];
			}
		}

		private void Open(int cell, int dir)
		{
			switch ( dir ) {
				case 0:
					this.open_east[cell] = true;
					break;
				case 1:
					this.open_north[cell] = true;
					break;
				case 2:
					this.open_east[this.Neighbour(cell, dir)] = true;
					break;
				default:
					this.open_north[this.Neighbour(cell, dir)] = true;
					break;
			}
		}

		// Picks at random one direction from cell whose neighbour is on the lattice and is either
		// unvisited (visited given) or still walled off (visited null). Returns -1 if there is none.
		private int PickDir(int cell, bool[] visited)
		{
			int n = 0;
			for( int dir = 0; dir < 4; dir++) {
				int next = this.Neighbour(cell, dir);
				if ( next < 0 ) {
					continue;
				}
				if ( visited != null ? !visited[next] : !this.IsOpen(cell, dir) ) {
					this.dirs[n++] = dir;
				}
			}
			if ( n == 0 ) {
				return -1;
			}
			return this.dirs[Engine.random.Rand(0, n)];
		}

		// Randomized depth-first search from a random cell, with an explicit stack: walk to a
		// random unvisited neighbour while there is one, otherwise step back.
		private void Carve()
		{
			int count = this.cells_w*this.cells_h;
			bool[] visited = new bool[count];
			int[] stack = new int[count];
			int top = 0;

			int cell = Engine.random.Rand(0, count);
			visited[cell] = true;
			stack[top++] = cell;
			while ( top > 0 ) {
				cell = stack[top - 1];
				int dir = this.PickDir(cell, visited);
				if ( dir < 0 ) {
					top--;
					continue;
				}
				this.Open(cell, dir);
				cell = this.Neighbour(cell, dir);
				visited[cell] = true;
				stack[top++] = cell;
			}
		}

		// Opens up to extra_loops more walls, each between a random cell and a random walled-off
		// neighbour, so the maze gets loops.
		private void AddLoops(int extra_loops)
		{
			for( int i = 0; i < extra_loops; i++) {
				int cell = Engine.random.Rand(0, this.cells_w*this.cells_h);
				int dir = this.PickDir(cell, null);
				if ( dir >= 0 ) {
					this.Open(cell, dir);
				}
			}
		}

		private int Links(int cell)
		{
			int links = 0;
			for( int dir = 0; dir < 4; dir++) {
				if ( this.IsOpen(cell, dir) ) {
					links++;
				}
			}
			return links;
		}

		// The closed path length of a dead end (a cell with one passage): the number of cells
		// walked from it along the corridor up to the first junction (a cell with three or four
		// passages), counting the dead end but not the junction. A corridor that ends in another
		// dead end counts both ends. The walk gives up once the count passes limit.
		private int ClosedPathLength(int cell, int limit)
		{
			int prev = -1;
			int len = 0;
			while ( true ) {
				int links = 0;
				int next = -1;
				for( int dir = 0; dir < 4; dir++) {
					if ( this.IsOpen(cell, dir) ) {
						links++;
						if ( this.Neighbour(cell, dir) != prev ) {
							next = this.Neighbour(cell, dir);
						}
					}
				}
				if ( prev >= 0 && links > 2 ) {
					return len;
				}
				len++;
				if ( next < 0 || len > limit ) {
					return len;
				}
				prev = cell;
				cell = next;
			}
		}

		// Every dead end whose closed path is longer than max_len gets a wall opened between it and
		// a random walled-off neighbour cell, so its corridor becomes part of a loop. Opening only
		// adds passages, so dead ends only disappear and corridors only shorten, and one pass in
		// cell order leaves no closed path longer than max_len.
		private void BoundClosedPaths(int max_len)
		{
			int count = this.cells_w*this.cells_h;
			for( int cell = 0; cell < count; cell++) {
				if ( this.Links(cell) != 1 || this.ClosedPathLength(cell, max_len) <= max_len ) {
					continue;
				}
				int dir = this.PickDir(cell, null);
				if ( dir >= 0 ) {
					this.Open(cell, dir);
				}
			}
		}
	}
}
