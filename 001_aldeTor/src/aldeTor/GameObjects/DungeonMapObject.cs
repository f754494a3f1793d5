/*
 * Keeps a sparse record of occupied tiles on a tile map, builds several procedural maze layouts by
 * writing floor and wall values into the tilemap asset's map, and places sprites and doors on that
 * map. used_spaces is the shared state. Placement routines and two maze builders mark tiles in it,
 * PlaceObject and PlaceDoor retry until MarkSpaceUsed accepts a tile, and FillWithTreasures puts a
 * treasure only on tiles still unmarked. Tile coordinates become world positions as (tile + 0.5) *
 * sprite size, the tile's centre. Many methods read player record 0 to pick their behaviour by
 * play mode and level type.
 */
using System;
using System.Collections.Generic;
using aldeTor.TileMaps;
using aldeTor.Scenes;
using aldeTor.Mathematics;
using aldeTor.Assets;
using GamePlay;

namespace aldeTor.GameObjects
{

	public class DungeonMapObject : TileMapObject
	{
		/// <summary>
		/// Outer key is the column x and inner key is the row y. A value above 0 means occupied.
		/// UnMarkSpaceUsed leaves entries at 0 instead of removing them, so a present key does not
		/// by itself mean used.
		/// </summary>
		public Dictionary<int,Dictionary<int,int> > used_spaces;

		public DungeonMapObject ()
		{
			this.used_spaces = new Dictionary<int,Dictionary<int,int>>();
		}

		/// <summary>
		/// Returns true only when the column exists, the row exists inside it and the stored value
		/// is above 0. A missing column, a missing row or a stored 0 all read as free.
		/// </summary>
		public bool CheckSpaceUsed(int x, int y)
		{
			bool used;
			Dictionary<int, int> used_dict = null;
			int val;

			used = false;

			if ( this.used_spaces.TryGetValue(x, out used_dict)) {
				if ( used_dict.TryGetValue(y, out val)) {
					if ( val > 0 ) {
						used = true;
			}	}	}

			return used;
		}

		/// <summary>
		/// Returns false and changes nothing if the tile is already used. The retry loops in
		/// PlaceObject, PlaceRescueCharacter and PlaceDoor depend on this to reject a candidate and
		/// draw another. The column dictionary is created on first use.
		/// </summary>
		public bool MarkSpaceUsed(int x, int y)
		{
			Dictionary<int, int> used_dict = null;

			if (this.CheckSpaceUsed(x,y)) {
				return false;
			}

			if ( ! this.used_spaces.TryGetValue(x, out used_dict)) {
				used_dict = new Dictionary<int, int>();
				this.used_spaces[x] = used_dict;
			}
			used_dict[y] = 1;

			return true;
		}

		public bool MarkSpaceUsed(iVec2 vec)
		{
			return this.MarkSpaceUsed(vec.x, vec.y);
		}

		/// <summary>
		/// Sets the stored value to 0 rather than deleting the key. Returns true only if the tile
		/// was marked before. A tile never recorded stays unrecorded and returns false.
		/// </summary>
		public bool UnMarkSpaceUsed(int x, int y)
		{
			bool used;
			Dictionary<int, int> used_dict = null;
			int val;

			used = false;

			if ( this.used_spaces.TryGetValue(x, out used_dict)) {
				if ( used_dict.TryGetValue(y, out val)) {
					if ( val > 0 ) {
						used = true;
						used_dict[y] = 0;
			}	}	}

			return used;
		}

		public void ClearUsedSpaces()
		{
			foreach (KeyValuePair<int, Dictionary<int, int>> kv in this.used_spaces) {
				kv.Value.Clear();
			}
			this.used_spaces.Clear();
		}

		/// <summary>
		/// Runs every frame after the base loop. In MaximaMash mode with fill_with_treasures set,
		/// it looks up the "postfx" actor and, if one exists, sets settings.bcgt.x to 0 each time.
		/// </summary>
		public override void Loop(uint time_delta)
		{
			base.Loop (time_delta);

			PlayerRecord rec = Game.GetPlayerRecord(0);

			if ( rec.play_mode == PlayMode.MaximaMash
				&& rec.mmash_lvl_info.fill_with_treasures ) {

				GameObject obj = null;
				Scene.FindSceneActor<GameObject>("postfx", ref obj);
				if ( obj != null ) {
					((PostFxObject)obj).settings.bcgt.x = 0.0f;
				}
			}
		}

		/// <summary>
		/// which picks the item name. Any value other than 1 to 4 falls through to default and
		/// gives small_coin, so small_coin takes every result outside that range.
		/// </summary>
		public void AddTreasure(int map_x, int map_y)
		{
			GameObject obj = null;
			GameSpriteObject gobj;
			string name;
			int which = Engine.random.RandSmall(0,6);

			switch(which) {
			default:
			case 0:
				name = "small_coin";
				break;
			case 1:
				name = "large_coin";
				break;
			case 2:
				name = "ruby";
				break;
			case 3:
				name = "ring";
				break;
			case 4:
				name = "emerald";
				break;
			}

			Scene.CreateSceneActor(name, out obj);

			// If the scene cannot create the actor, the method leaves without placing anything and
			// without marking the tile.
			if (obj == null)  {
				return;
			}

			gobj = (GameSpriteObject)obj;

			gobj.placed = true;
			// Puts the treasure at the tile centre. For example, map_x 3 with a 16-pixel sprite
			// width gives 3.5 * 16 = 56.
			gobj.mat.x = (map_x + 0.5f) * this.spritesheet_asset.sprite_width;
			gobj.mat.y = (map_y + 0.5f) * this.spritesheet_asset.sprite_height;
			gobj.mat.z = 10.0f;
			gobj.UpdateObjMatrix();
			gobj.AddLight(false);
		}

		/// <summary>
		/// Treasure goes on every interior tile that is unused and has tile properties without
		/// block_motion. The tiles it fills are not marked used, so later placements can still land
		/// on them.
		/// </summary>
		public void FillWithTreasures()
		{
			int t;
			TileProperties props = null;
			int x, y;
			PlayerRecord rec = Game.GetPlayerRecord(0);

			// clear the entrances from the used areas
			UnMarkSpaceUsed(rec.entry_map_pos.x + 1, rec.entry_map_pos.y);
			// Together with the lines around it, this frees the tiles one and two steps from the
			// entry position in each of the four directions, so those tiles can also get treasure.
			UnMarkSpaceUsed(rec.entry_map_pos.x + 2, rec.entry_map_pos.y);
			UnMarkSpaceUsed(rec.entry_map_pos.x - 1, rec.entry_map_pos.y);
			UnMarkSpaceUsed(rec.entry_map_pos.x - 2, rec.entry_map_pos.y);
			UnMarkSpaceUsed(rec.entry_map_pos.x, rec.entry_map_pos.y + 1);
			UnMarkSpaceUsed(rec.entry_map_pos.x, rec.entry_map_pos.y + 2);
			UnMarkSpaceUsed(rec.entry_map_pos.x, rec.entry_map_pos.y - 1);
			UnMarkSpaceUsed(rec.entry_map_pos.x, rec.entry_map_pos.y - 2);

			// Starts at 1 and stops one short of width and height, so the outer border row and
			// column never get treasure.
			for( y = 1; y < this.tilemap_asset.map.height-1; y++) {
				for ( x = 1; x < this.tilemap_asset.map.width-1; x++) {
					// A tile counts as free when its column is absent, its row is absent or its
					// value is 0 or below, which is the same test CheckSpaceUsed makes.
					if (  ! this.used_spaces.ContainsKey(x) 
					   || ! this.used_spaces[x].ContainsKey(y)
					   || this.used_spaces[x][y] <= 0 ) {

						t = this.tilemap_asset.map.GetTile(x, y);
						// A tile whose properties cannot be looked up is skipped, as is a tile
						// that blocks motion. Only the last branch places treasure.
						if ( ! this.tileproperties_sheet_asset.GetTileProperties(t, out props)) {
							props = null;
						}
						else if ( props.block_motion ) {
							props = null;
						}
						else {
							this.AddTreasure(x,y);
						}
	}	}	}	}

		/// <summary>
		/// Returns false at once, without killing obj, when either asset is missing. Boss and door
		/// types go to their own fixed or rule-based placers, and WizardObject uses the same
		/// PlaceDragon routine as DragonObject.
		/// </summary>
		public bool PlaceObject(GameSpriteObject obj)
		{
			bool placed;
			int trys;
			iVec2 vec = new iVec2();

			placed = false;
			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return placed;
			}

			if ( obj is DragonObject ) {
				return PlaceDragon((MonsterObject)obj);
			}

			if ( obj is BlueDragonObject ) {
				return PlaceBlueDragon((MonsterObject)obj);
			}

			if ( obj is SnakeObject ) {
				return PlaceSnake((MonsterObject)obj);
			}

			if ( obj is WizardObject ) {
				return PlaceDragon((MonsterObject)obj);
			}

			if ( obj is WormObject ) {
				return PlaceWorm((MonsterObject)obj);
			}

			if ( obj is TosserBossObject ) {
				return PlaceTosser((TosserBossObject)obj);
			}

			if ( obj is DoorObject ) {
				return PlaceDoor((DoorObject)obj);
			}

			PlayerRecord rec = Game.GetPlayerRecord(0);
			// In RescueRelish mode, an object named "rescue_character" uses its own placement,
			// which always succeeds.
			if ( rec.play_mode == PlayMode.RescueRelish ) {
				if ( obj.name.Equals("rescue_character") ) {
					return PlaceRescueCharacter(obj);
			}	}

			// Makes up to 100 attempts. Each attempt draws a candidate tile for the level type and
			// keeps it only if MarkSpaceUsed accepts it. A level type with no case here reuses
			// whatever vec already holds.
			for (trys = 0; trys < 100; trys++) {
				switch ( rec.level_type ) {
				case LevelType.Dungeon:
					vec.x = this.tilemap_asset.map.width/2;
					vec.y = this.tilemap_asset.map.height/2;
				
					vec.x = Engine.random.Rand(0, vec.x);
					vec.y = Engine.random.Rand(0, vec.y);

					// Maps a random index r to the odd tile 1 + 2r, so Dungeon objects only land
					// on odd columns and rows. For example, r = 4 gives 9.
					vec.x = 1 + vec.x*2;
					vec.y = 1 + vec.y*2;
					break;
				case LevelType.Dragon:
					vec.x = this.tilemap_asset.map.width/2;
					
					vec.x = Engine.random.RandSmall(0, vec.x);
					// Dragon levels use an odd column but any row that RandSmall returns between 2
					// and height-2.
					vec.y = Engine.random.RandSmall(2, this.tilemap_asset.map.height-2);

					vec.x = 1 + vec.x*2;
					break;
				case LevelType.Snake:
				case LevelType.StoneGiant:
					vec.x = Engine.random.RandSmall(1,this.tilemap_asset.map.width-1);
					vec.y = this.tilemap_asset.map.height/2;
					
					vec.y = Engine.random.RandSmall(0, vec.y);

					// Snake and StoneGiant levels use any column but only odd rows.
					vec.y = 1 + vec.y*2;
					break;
				case LevelType.Wizard:
				case LevelType.PumpkinHead:
					vec.x = Engine.random.RandSmall(1,this.tilemap_asset.map.width-1);
					vec.y = Engine.random.RandSmall(1,this.tilemap_asset.map.height-1);
					// Wizard and PumpkinHead levels test the tile itself. The continue skips
					// MarkSpaceUsed and uses up one of the 100 attempts when the properties are
					// missing or the tile blocks motion.
					int tile = this.tilemap_asset.map.GetTile(vec.x, vec.y); 
					TileProperties tile_properties;
					if ( ! this.tileproperties_sheet_asset.GetTileProperties(tile, out tile_properties)) {
						continue;
					}
					if ( tile_properties.block_motion) {
						continue;
					}
					break;
				case LevelType.BlueDragon:
					// KeySpriteObjects land on a small grid beside the map centre, mirrored to the
					// other side on a coin flip. Other objects are drawn from the left quarter and
					// may be mirrored to the right.
					if ( obj is KeySpriteObject) {
						vec.x = Engine.random.Rand(1,3);
						vec.y = Engine.random.Rand(-1,2);
						vec.x = this.tilemap_asset.map.width/2 - 1 + vec.x*2;
						vec.y = this.tilemap_asset.map.height/2 + 1 + vec.y*2;

						if ( Engine.random.CoinFlip() ) {
							vec.x = this.tilemap_asset.map.width-1 - vec.x;
						}
					} else {
						vec.x = this.tilemap_asset.map.width/4;
						vec.y = this.tilemap_asset.map.height/2;
					
						vec.x = Engine.random.Rand(0, vec.x);
						vec.y = Engine.random.Rand(0, vec.y);

						vec.x = 1 + vec.x*2;
						if ( Engine.random.CoinFlip() ) {
							// Mirrors across the vertical centre line. With width 21, x = 3
							// becomes 20 - 3 = 17.
							vec.x = this.tilemap_asset.map.width-1 - vec.x;
						}
						vec.y = 1 + vec.y*2;
					} 
					break;
				}

				placed = this.MarkSpaceUsed(vec.x, vec.y);
				if ( placed ) {
					break;
				}
			}

			if ( placed) {
				obj.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
				obj.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;
			} else {
				placed = false;
				// After 100 rejected tiles the object is killed and false is returned. On success
				// only x and y are set; z is left as it was.
				obj.Kill();
			}

			return placed;
		}

		/// <summary>
		/// Returns true whenever both assets exist. When 100 attempts fail, it falls back to column
		/// width/2 of row height-2 without marking that tile used.
		/// </summary>
		public bool PlaceRescueCharacter(GameSpriteObject obj)
		{
			bool placed;
			int trys;
			iVec2 vec = new iVec2();

			placed = false;
			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return placed;
			}

			PlayerRecord rec = Game.GetPlayerRecord(0);

			for (trys = 0; trys < 100; trys++) {
				switch ( rec.level_type ) {
				case LevelType.Dungeon:
				case LevelType.Dragon:
				case LevelType.Snake:
				case LevelType.Wizard:
				case LevelType.PumpkinHead:
				case LevelType.StoneGiant:
					vec.y = this.tilemap_asset.map.height-2;

					// Every level type except BlueDragon puts the character on row height-2, in a
					// column drawn between width/3 and 2*width/3.
					vec.x = Engine.random.Rand(this.tilemap_asset.map.width/3, 2*this.tilemap_asset.map.width/3);
					break;
				case LevelType.BlueDragon:
					// BlueDragon levels use the same near-centre, coin-flip mirrored grid as
					// KeySpriteObject in PlaceObject.
					vec.x = Engine.random.Rand(1,3);
					vec.y = Engine.random.Rand(-1,2);
					vec.x = this.tilemap_asset.map.width/2 - 1 + vec.x*2;
					vec.y = this.tilemap_asset.map.height/2 + 1 + vec.y*2;

					if ( Engine.random.CoinFlip() ) {
						vec.x = this.tilemap_asset.map.width-1 - vec.x;
					}
					break;
				}

				placed = this.MarkSpaceUsed(vec.x, vec.y);
				if ( placed ) {
					break;
				}
			}

			if ( ! placed ) {
				// just place him at the door
				vec.y = this.tilemap_asset.map.height-2;
				vec.x = this.tilemap_asset.map.width/2;

				placed = true;
			}

			if ( placed) {
				obj.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
				obj.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;
			}

			return placed;
		}

		/// <summary>
		/// Chooses the door tile in one of three ways: reuse a stored entrance, reuse the entry
		/// position, or search the map edges. On success it records the door in the player record.
		/// </summary>
		public bool PlaceDoor(DoorObject door)
		{
			bool placed;
			int trys;
			iVec2 vec = new iVec2();
			int key_idx;

			placed = false;
			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return placed;
			}

			PlayerRecord rec = Game.GetPlayerRecord(0);

			if ( rec.play_mode == PlayMode.RescueRelish
				&& rec.rescue_relish_return_phase) {

				// On the return leg, rounds after boss_levels_every count back through
				// level_entrance. For example, with boss_levels_every 5 and round 7, the index is
				// 5 - (7 - 5) - 1 = 2; round 6 gives 3, and round 9 gives 0.
				key_idx = Game.conf.boss_levels_every-(rec.rescue_relish_round-Game.conf.boss_levels_every)-1;
				vec.Set(rec.level_entrance[key_idx]);
				door.face_dir = rec.level_entrance_dirs[key_idx];
				placed = true;

				// The return-phase door sets the player's key count to 1.
				rec.keys = 1;
			} else if ( rec.play_mode == PlayMode.RescueRelish
				&& rec.level_type != LevelType.Dungeon) {

				// The entry position is used as it is, without MarkSpaceUsed checking whether it
				// is free.
				vec.Set(rec.entry_map_pos);
				door.face_dir = rec.entry_dir;
				placed = true;
			} else {
				// Searches up to 100 times. If every candidate is taken, placed stays false, the
				// door is not positioned and nothing is recorded.
				for (trys = 0; trys < 100; trys++) {
					if ( rec.level_type != LevelType.Dungeon) {
						vec.y = this.tilemap_asset.map.height-1;
					
						// Door columns are odd and start at 3, as 3 + 2 * r. This keeps the door
						// off the corner tiles.
						vec.x = 3 + Engine.random.RandSmall(0, this.tilemap_asset.map.width/2-2)*2;
						door.face_dir = MoveDir.Down;
					} else if ( Engine.random.CoinFlip()) {
						if (Engine.random.CoinFlip()) {
							vec.y = this.tilemap_asset.map.height-1;
							door.face_dir = MoveDir.Down;
						} else {
							vec.y = 0;
							door.face_dir = MoveDir.Up;
						}
						vec.x = 3 + Engine.random.RandSmall(0, this.tilemap_asset.map.width/2-2)*2;
					} else {
						if (Engine.random.CoinFlip()) {
							vec.x = this.tilemap_asset.map.width-1;
							door.face_dir = MoveDir.Left;
						} else {
							vec.x = 0;
							door.face_dir = MoveDir.Right;
						}
						vec.y = 3 + Engine.random.RandSmall(0, this.tilemap_asset.map.height/2-2)*2;
					}

					placed = this.MarkSpaceUsed(vec.x, vec.y);
					if ( placed ) {
						break;
					}
				}
			}

			if ( placed) {
				door.map_pos.Set(vec);
				door.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
				door.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;

				// Marks the four orthogonal neighbours as well, so later placements cannot take
				// tiles next to the door. These calls ignore a false result for neighbours already
				// marked.
				this.MarkSpaceUsed(vec.Clone(1, 0));
				this.MarkSpaceUsed(vec.Clone(-1,0));
				this.MarkSpaceUsed(vec.Clone(0, 1));
				this.MarkSpaceUsed(vec.Clone(0, -1));

				// Copies the door tile and facing into the player record for use elsewhere.
				rec.door_map_pos.Set(door.map_pos);
				door.mat.CopyTrans(rec.door_pos);
				rec.door_dir = door.face_dir;

				// On the outbound leg of RescueRelish, each level's door is added to level_doors
				// and level_door_dirs.
				if ( rec.play_mode == PlayMode.RescueRelish
					&& ! rec.rescue_relish_return_phase) {

					//// fill in this level's door map info to re-use in the
					//// rescue relish victory level
					rec.level_doors.Add(vec.Clone());
					rec.level_door_dirs.Add(door.face_dir);
				}
			}

			return placed;
		}

		/// <summary>
		/// Uses a fixed tile: column 2 on row height-2, so height 15 gives (2, 13). The tile is
		/// marked used, and the method returns true whether or not it was already taken.
		/// </summary>
		public bool PlaceDragon(MonsterObject dragon)
		{
			iVec2 vec = new iVec2();

			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return false;
			}

			vec.x = 2;
			vec.y = this.tilemap_asset.map.height-2;

			this.MarkSpaceUsed(vec.x, vec.y);

			dragon.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
			dragon.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;

			return true;
		}

		/// <summary>
		/// Uses the fixed tile (2, 7) whatever the map size, and marks it used with the same
		/// unconditional success.
		/// </summary>
		public bool PlaceSnake(MonsterObject dragon)
		{
			iVec2 vec = new iVec2();

			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return false;
			}

			vec.x = 2;
			vec.y = 7;

			this.MarkSpaceUsed(vec.x, vec.y);

			dragon.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
			dragon.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;

			return true;
		}

		/// <summary>
		/// Starts at the map centre. Unless the tosser throws both left and right, the row is
		/// redrawn from RandSmall(2, height-3).
		/// </summary>
		public bool PlaceTosser(TosserBossObject tosser)
		{
			iVec2 vec = new iVec2();

			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return false;
			}

			vec.x = this.tilemap_asset.map.width/2;
			vec.y = this.tilemap_asset.map.height/2;

			if ( ! tosser.throw_left
				|| ! tosser.throw_right){
				vec.y = Engine.random.RandSmall(2, this.tilemap_asset.map.height-3);
			}

			this.MarkSpaceUsed(vec.x, vec.y);

			tosser.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
			tosser.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;

			return true;
		}

		/// <summary>
		/// Does not touch used_spaces. It repeats the start arithmetic of MakeSwirlMaze, then steps
		/// one column right. For example, width 25 and height 15 give map_width 26, w = 13 - (12/2
		/// + 1) = 6, h = 7 - (0 - 1) = 8, and after w++ the tile is (7, 8).
		/// </summary>
		public bool PlaceBlueDragon(MonsterObject bdragon)
		{
			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return false;
			}

			int map_height = this.tilemap_asset.map.height;
			int map_width = this.tilemap_asset.map.width + 1;
			int w, h;

			w = map_width / 2;
			h = map_height / 2;

			int maze_dimens = (map_width - map_height + 1);
			int y2;

			y2 = 0;
			w -= maze_dimens/2 + 1;
			h -= y2/2 - 1;

			w++;

			bdragon.mat.x = (w + 0.5f)*spritesheet_asset.sprite_width;
			bdragon.mat.y = (h + 0.5f)*spritesheet_asset.sprite_height;
			bdragon.image.flip_x = true;

			return true;
		}

		/// <summary>
		/// Places the worm one row above the centre tile and marks that tile used.
		/// </summary>
		public bool PlaceWorm(MonsterObject worm)
		{
			iVec2 vec = new iVec2();

			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return false;
			}

			vec.x = this.tilemap_asset.map.width/2;
			vec.y = this.tilemap_asset.map.height/2 - 1;

			this.MarkSpaceUsed(vec);

			worm.mat.x = (vec.x + 0.5f) * this.spritesheet_asset.sprite_width;
			worm.mat.y = (vec.y + 0.5f) * this.spritesheet_asset.sprite_height;

			return true;
		}

		/// <summary>
		/// Converts the object's centre to map coordinates through the base class and frees that
		/// tile. The return value is false in every path.
		/// </summary>
		public bool UnPlaceObject(GameSpriteObject obj)
		{
			bool placed = false;
			int tx, ty;
			if ( this.tilemap_asset == null || this.spritesheet_asset == null ) {
				return false;
			}

			base.GetMapCoords(obj.center, out tx, out ty);
			this.UnMarkSpaceUsed(tx, ty);

			return placed;
		}

		/// <summary>
		/// Recursively cuts full-width floor rows through the wall columns until no uncut stretch
		/// is longer than max_len. For example, start 2, stop 13 and max_len 5 give dim 11, half 5,
		/// and an odd dim puts the split at row 7. Both remaining halves are then 5 long, so the
		/// recursion stops.
		/// </summary>
		private void SplitDragonWalls(TileMap map, int floor, int start_x, int stop_x, int start_y, int stop_y, int max_len)
		{
			int x;
			int y;

			int _dim = (stop_y-start_y);
			if ( _dim <= max_len) {
				return;
			}

			int _half_dim = _dim/2;
			int split_y = 0;
			if ( _dim % 2 == 0) {
				// For an even dim the split moves one row toward the start. Dim 10 from row 2
				// splits at row 6.
				split_y = start_y+_half_dim-1;
			} else {
				split_y = start_y+_half_dim;
			}

			y = split_y;
			for(x = start_x; x < stop_x; x++) {
				map.SetTile(x,y,floor);
			}

			this.SplitDragonWalls(map, floor, start_x, stop_x, start_y, split_y, max_len);
			this.SplitDragonWalls(map, floor, start_x, stop_x, split_y+1, stop_y, max_len);
		}

		/// <summary>
		/// Makes a single pass with no recursion. Down the centre column it opens a floor tile
		/// every 4 rows, and it opens tiles a quarter-width to each side 2 rows lower. For example,
		/// x 1 to 20 gives dim 19, split 10 and quarter 4, so the side openings are at columns 6
		/// and 14.
		/// </summary>
		private void SplitSnakeWalls(TileMap map, int floor, int start_x, int stop_x, int start_y, int stop_y, int max_len)
		{
			int x;
			int y;

			int _dim = (stop_x-start_x);
			if ( _dim <= max_len) {
				return;
			}

			int _half_dim = _dim/2;
			int _quart_dim = _half_dim/2;
			int split_x = 0;
			if ( _dim % 2 == 0) {
				split_x = start_x+_half_dim-1;
			} else {
				split_x = start_x+_half_dim;
			}

			x = split_x;
			for(y = start_y; y < stop_y; y += 4) {
				map.SetTile(x,y,floor);
				map.SetTile(x-_quart_dim,y+2,floor);
				map.SetTile(x+_quart_dim,y+2,floor);
			}
		}

		/// <summary>
		/// Opens roughly cuts evenly spaced gaps in a horizontal wall. For example, start 0, stop
		/// 20 and cuts 3 give div 5, so gaps open at 5, 10 and 15. The loop stops before stop_x-1,
		/// so with cuts 0 the only candidate, start + dim, is never reached and no gap opens.
		/// </summary>
		private void CutWallsX(TileMap map, int floor, int start_x, int stop_x, int y, int cuts)
		{
			int x;

			int _dim = (stop_x-start_x);

			int div = _dim/(cuts+1);

			if ( div <= 0) {
				return;
			}

			x = start_x+div;
			while (x < stop_x-1) {
				map.SetTile(x,y,floor);

				x += div;
			}
		}

		/// <summary>
		/// Vertical counterpart of CutWallsX, with the same spacing and stopping rule applied to
		/// rows in column x.
		/// </summary>
		private void CutWallsY(TileMap map, int floor, int x, int start_y, int stop_y, int cuts)
		{
			int y;

			int _dim = (stop_y-start_y);

			int div = _dim/(cuts+1);

			if ( div <= 0) {
				return;
			}

			y = start_y+div;
			while (y < stop_y-1) {
				map.SetTile(x,y,floor);

				y += div;
			}
		}

		/// <summary>
		/// Opens floor columns across a horizontal wall band. A span longer than 4 that fits within
		/// max_len is retried with max_len dim-1, which forces at least one split. With
		/// center_split, one column opens at the middle and the recursion continues on each side.
		/// Without it, two columns open a quarter-width either side of the middle and there is no
		/// recursion.
		/// </summary>
		private void SplitWallsX(TileMap map, int floor, int start_x, int stop_x, int start_y, int stop_y, int max_len, bool center_split)
		{
			int x;
			int y;

			int _dim = (stop_x-start_x);
			if ( _dim <= max_len) {
				if ( _dim > 4 ) {
					this.SplitWallsX(map, floor, start_x, stop_x, start_y, stop_y, _dim-1, center_split);
				}
				return;
			}

			int _half_dim = _dim/2;
			int _quart_dim = _half_dim/2;
			int split_x = 0;
			if ( _dim % 2 == 0) {
				// For example, dim 10 from 0 gives half 5, quarter 2 and split 4. A centre split
				// opens column 4; otherwise columns 2 and 6 open.
				split_x = start_x+_half_dim-1;
			} else {
				split_x = start_x+_half_dim;
			}

			x = split_x;
			for(y = start_y; y < stop_y; y++) {
				if ( center_split ) {
					map.SetTile(x,y,floor);
				} else {
					map.SetTile(x-_quart_dim,y,floor);
					map.SetTile(x+_quart_dim,y,floor);
				}
			}

			if ( split_x - start_x > max_len) {
				if ( center_split) {
					// Each sub-range drops one tile at its outer edge, start_x+1 and stop_x-1, so
					// the corner tiles of a ring are never opened by the recursion.
					this.SplitWallsX(map, floor, start_x+1, split_x, start_y, stop_y, max_len, center_split);
					this.SplitWallsX(map, floor, split_x+1, stop_x-1, start_y, stop_y, max_len, center_split);
				}
			}
		}

		/// <summary>
		/// Same algorithm as SplitWallsX, transposed to split a vertical wall band by rows.
		/// </summary>
		private void SplitWallsY(TileMap map, int floor, int start_x, int stop_x, int start_y, int stop_y, int max_len, bool center_split)
		{
			int x;
			int y;

			int _dim = (stop_y-start_y);
			if ( _dim <= max_len) {
				if ( _dim > 4 ) {
					this.SplitWallsY(map, floor, start_x, stop_x, start_y, stop_y, _dim-1, center_split);
				}
				return;
			}

			int _half_dim = _dim/2;
			int _quart_dim = _half_dim/2;
			int split_y = 0;
			if ( _dim % 2 == 0) {
				split_y = start_y+_half_dim-1;
			} else {
				split_y = start_y+_half_dim;
			}

			y = split_y;
			for(x = start_x; x < stop_x; x++) {
				if ( center_split ) {
					map.SetTile(x,y,floor);
				} else {
					map.SetTile(x,y-_quart_dim,floor);
					map.SetTile(x,y+_quart_dim,floor);
				}
			}

			if ( split_y - start_y > max_len) {
				if ( center_split) {
					this.SplitWallsY(map, floor, start_x, stop_x, start_y+1, split_y, max_len, center_split);
					this.SplitWallsY(map, floor, start_x, stop_x, split_y+1, stop_y-1, max_len, center_split);
				}
			}
		}

		/// <summary>
		/// Redraws the border with fixed tile values. Each side chooses between two values by
		/// whether the tile one step inside equals floor. The four corners are written last, so
		/// they override both passes.
		/// </summary>
		public void MakeMazeOuterWall(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				if ( map.GetTile(start_x + 1, y) == floor) {
					map.SetTile(start_x + 0, y, 5);
				} else {
					map.SetTile(start_x + 0, y, 4);
				}
				if ( map.GetTile(stop_x - 2, y) == floor) {
					map.SetTile(stop_x - 1, y, 7);
				} else {
					map.SetTile(stop_x - 1, y, 8);
				}
			}

			for( x = start_x; x < stop_x; x++) {
				if ( map.GetTile(x, start_y + 1) == floor) {
					map.SetTile(x, start_y + 0, 10);
				} else {
					map.SetTile(x, start_y + 0, 12);
				}
				if ( map.GetTile(x, stop_y - 2) == floor) {
					map.SetTile(x, stop_y - 1, 2);
				} else {
					map.SetTile(x, stop_y - 1, 6);
				}
			}

			map.SetTile(start_x + 0, start_y + 0, 9);
			map.SetTile(start_x + 0, stop_y - 1, 1);

			map.SetTile(stop_x - 1, start_y + 0, 11);
			map.SetTile(stop_x - 1, stop_y - 1, 3);
		}

		/// <summary>
		/// Fills the map with floor, then raises wall columns at every even x from 2 to width-2
		/// between rows 2 and height-3. The top two and bottom two rows stay open as corridors.
		/// Horizontal gaps are cut with SplitDragonWalls, using a stretch of 4 under height 12 and
		/// 5 otherwise, and the border is walled last.
		/// </summary>
		public void MakeDragonMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			for( y = start_y + 2; y < stop_y - 2; y++) {
				for ( x = start_x + 2; x < stop_x - 1; x += 2) {
					map.SetTile(x, y, wall);
				}
			}

			if ( map.height < 12 ) {
				this.SplitDragonWalls(map, floor, start_x, stop_x, start_y + 2, stop_y - 2, 4);
			} else {
				this.SplitDragonWalls(map, floor, start_x, stop_x, start_y + 2, stop_y - 2, 5);
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}
		}

		public void MakeSnakeMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			int halfx;
			int ypos = 0;
			// Builds solid horizontal walls on every even row from 2 up to height-3, filling each
			// pair of columns x and x+1 from column 2 on. SplitSnakeWalls then opens the passages.
			for( y = start_y + 2; y < stop_y - 2; y += 2) {
				halfx = 0;
				for (	x = start_x + 2; 
						x < stop_x - 2; 
						x += 2) {

					map.SetTile(x, y, wall);
					map.SetTile(x+1, y, wall);

					halfx++;
				}
				ypos++;
			}

			this.SplitSnakeWalls(map, floor, start_x+1, stop_x-1, start_y + 2, stop_y - 2, 5);

			// Clears the ring one tile inside the border to floor, so a corridor runs all the way
			// round before the border is walled.
			for( y = start_y + 1; y < stop_y - 1; y++) {
				map.SetTile(start_x+1, y, floor);
				map.SetTile(stop_x - 2, y, floor);
			}

			for( x = start_x + 1; x < stop_x - 1; x++) {
				map.SetTile(x, start_y + 1, floor);
				map.SetTile(x, stop_y - 2, floor);
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x, stop_y-1, wall);
			}
		}

		/// <summary>
		/// Places wall posts at every even x and y inside the ring. halfy is the wall-row index and
		/// xpos is the post index. Their values mod 4 choose which posts get a stub down (only on
		/// even wall rows) or a stub to the right, which alternates the pattern every two wall
		/// rows.
		/// </summary>
		public void MakeWizardMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			int halfx = 0, halfy = 0;
			int ypos = 0;
			int xpos;
			for( y = start_y + 2; y < stop_y - 2; y += 2) {
				if ( ypos % 2 == 0 ) {
					halfx = 1;
				} else {
					halfx = 0;
				}
				ypos++;
				xpos = 0;
				for (	x = start_x + 2; 
						x < stop_x - 2; 
						x += 2) {

					map.SetTile(x, y, wall);

					halfx++;
					if ( halfy % 4 >= 2 ) {
						if ( xpos % 4 < 2 && halfy % 2 == 0) {
							map.SetTile(x, y + 1, wall);
						}
						if ( xpos % 4 == 2) {
							map.SetTile(x+1, y, wall);
						}
					} else {
						if ( xpos % 4 > 1 && halfy % 2 == 0) {
							map.SetTile(x, y+1, wall);
						}
						if ( xpos % 4 == 0) {
							map.SetTile(x+1, y, wall);
						}
					}

					xpos++;
				}
				halfy++;
			}

			for( y = start_y + 1; y < stop_y - 1; y++) {
				map.SetTile(start_x+1, y, floor);
				map.SetTile(stop_x - 2, y, floor);
			}

			for( x = start_x + 1; x < stop_x - 1; x++) {
				map.SetTile(x, start_y + 1, floor);
				map.SetTile(x, stop_y - 2, floor);
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}

			// Runs after the border, so every tile with x % 4 == 1 and y % 4 == 1 is set to the
			// fixed value 2, overriding whatever was there, corridor tiles included.
			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					if ( x % 4 == 1 && y % 4 == 1) {
						map.SetTile(x, y, 2);
					}
				}
			}
		}

		/// <summary>
		/// Fills the map with wall, then carves a rectangular spiral outward from near the centre.
		/// The legs turn Right, Down, Left, Up. Each turn lengthens the next horizontal or vertical
		/// leg by 2, and carving stops once the leg's end leaves the map. For example, width 25 and
		/// height 15 start at (6, 8): the first leg carves x 6 to 18, and the next goes from y 8
		/// down to 6.
		/// </summary>
		public void MakeSwirlMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int w, h;
			int maze_dimens;
			int h_adv;
			MoveDir dir;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, wall);
				}
			}

			max_x++;

			w = start_x + max_x / 2;
			h = start_y + max_y / 2;

			maze_dimens = (max_x - max_y + 1);
			h_adv = 0;

			dir = MoveDir.Right;

			w -= maze_dimens/2 + 1;
			h -= h_adv/2 - 1;

			// Reserves the first four tiles of the spiral's opening leg, so placement routines
			// keep off them.
			this.MarkSpaceUsed(new iVec2(w, h));
			this.MarkSpaceUsed(new iVec2(w+1, h));
			this.MarkSpaceUsed(new iVec2(w+2, h));
			this.MarkSpaceUsed(new iVec2(w+3, h));

			int _floor_rand = 3;
			int dim;
			int _dim;
			do {
				switch (dir) {
				case MoveDir.Left:
				case MoveDir.Right:
					dim = maze_dimens;
					break;
				default:
					dim = h_adv;
					break;
				}
				// The test is <= dim, so each leg carves both end tiles. The corner tile is carved
				// again as the start of the next leg.
				for( x = w, y = h, _dim = 0; _dim <= dim; _dim++) {
					switch (dir) {
					case MoveDir.Left:
						x = w - _dim;
						break;
					case MoveDir.Right:
						x = w + _dim;
						break;
					case MoveDir.Up:
						y = h + _dim;
						break;
					case MoveDir.Down:
						y = h - _dim;
						break;
					}
					map.SetTile(x, y, floor);

					// Only interior steps count down. When the countdown drops below 0, one side
					// tile next to the leg is opened and the countdown restarts at RandSmall(3,
					// 7).
					if ( _dim > 0 && _dim < dim) {
						_floor_rand--;
					}

					if ( _floor_rand < 0 ) {
						_floor_rand = Engine.random.RandSmall(3,7);

						switch (dir) {
						case MoveDir.Left:
							map.SetTile(x, y-1, floor);
							break;
						case MoveDir.Right:
							map.SetTile(x, y+1, floor);
							break;
						case MoveDir.Up:
							map.SetTile(x-1, y, floor);
							break;
						case MoveDir.Down:
							map.SetTile(x+1, y, floor);
							break;
						}
					}
				}

				switch (dir) {
				case MoveDir.Left:
					dir = MoveDir.Up;
					w -= dim;
					break;
				case MoveDir.Right:
					dir = MoveDir.Down;
					w += dim;
					break;
				case MoveDir.Down:
					dir = MoveDir.Left;
					h -= dim;
					break;
				case MoveDir.Up:
					dir = MoveDir.Right;
					h += dim;
					break;
				}
				switch (dir) {
				case MoveDir.Left:
				case MoveDir.Right:
					maze_dimens += 2;
					break;
				case MoveDir.Up:
				case MoveDir.Down:
					h_adv += 2;
					break;
				}

			} while ( w >= 0 && h >= 0 && w < max_x && h < max_y);

			// Sets fixed tiles on row 2, leaving floor at column 2 between walls. The border pass
			// below then rewrites column 0.
			map.SetTile(start_x + 0, 2, wall);
			map.SetTile(start_x + 1, 2, wall);
			map.SetTile(start_x + 2, 2, floor);
			map.SetTile(start_x + 3, 2, wall);
			map.SetTile(start_x + 4, 2, wall);

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}
		}

		/// <summary>
		/// Fills the map with floor. For each even offset x up to xrng, it grows maxrungs by 2 (1,
		/// 3, 5, …) and draws vertical walls of that length from the top and bottom inner edges at
		/// columns _start_x+x and _stop_x-x. Each gets a horizontal cap back toward the side, so
		/// the four quadrants mirror each other. For example, width 21 gives _start_x 2, _stop_x 18
		/// and xrng 8, so offsets 0 to 8 use rung lengths 1 to 9.
		/// </summary>
		public void MakeCrossMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			int maxrungs;
			int maxrungstep = (stop_x-start_x)/2-1;

			maxrungstep /= 2;
			maxrungs = -1;

			int _start_x = start_x+2;
			int _stop_x = stop_x-1-2;
			int xrng;
			xrng = (_stop_x - _start_x)/2;

			for ( x = 0; x <= xrng; x += 2) {
				maxrungs += 2;

				int _start_y = start_y+2;
				int _stop_y = stop_y-1-2;
				for (int _r = -1; _r < maxrungs; _r++) {
					map.SetTile(_start_x+x, _start_y+_r, wall);
					map.SetTile(_start_x+x, _stop_y-_r, wall);
					
					map.SetTile(_stop_x-x, _start_y+_r, wall);
					map.SetTile(_stop_x-x, _stop_y-_r, wall);
				}

				for (int _r = -1; _r < x; _r++) {
					map.SetTile(_start_x+_r, _start_y+maxrungs-1, wall);
					map.SetTile(_start_x+_r, _stop_y-(maxrungs-1), wall);

					map.SetTile(_stop_x-_r, _start_y+maxrungs-1, wall);
					map.SetTile(_stop_x-_r, _stop_y-(maxrungs-1), wall);
				}
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}
		}

		public void MakeCrossShuteMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			int half_w = max_x/2;
			int half_h = max_y/2;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			int split_x = half_w;
			int split_y = half_h;

			int horiz_w = stop_y-1;
			int vert_w = stop_x-1;

			int maze_w = 2;

			// Every second column from the left, mirrored right and mirrored top to bottom, gets a
			// vertical wall from row 2 to split_y-1 and then a horizontal wall along split_y
			// toward the centre. split_x and split_y shrink by 2 per column, so the L shapes nest
			// inward.
			for( x = 0; x < half_w; x += 2 ) {
				for( y = maze_w; y < split_y; y++) {
					map.SetTile(x, y, wall);
					map.SetTile(vert_w - x, y, wall);
					map.SetTile(x, horiz_w-y, wall);
					map.SetTile(vert_w - x, horiz_w-y, wall);
				}
				int _x;
				// The loop leaves y equal to split_y, which is the row the CutWallsX calls below
				// cut gaps into.
				for( y = split_y, _x = x; _x < half_w; _x++) {
					map.SetTile(_x, y, wall);
					map.SetTile(vert_w - _x, y, wall);
					map.SetTile(_x, horiz_w - y, wall);
					map.SetTile(vert_w - _x, horiz_w - y, wall);
				}

				// The gap count scales with the remaining width. For example, split_x 12 gives 2
				// cuts, while any split_x under 6 gives 0 cuts, which opens no gap.
				int step = split_x/6;
				this.CutWallsX(map, floor, x, half_w, y, step);
				this.CutWallsX(map, floor, half_w, vert_w - x, y, step);
				this.CutWallsX(map, floor, x, half_w, horiz_w - y, step);
				this.CutWallsX(map, floor, half_w, vert_w - x, horiz_w - y, step);

				step = split_y/6;
				this.CutWallsY(map, floor, x, maze_w, split_y, step);
				this.CutWallsY(map, floor, vert_w - x, maze_w, split_y, step);
				this.CutWallsY(map, floor, x, horiz_w - split_y, horiz_w - maze_w, step);
				this.CutWallsY(map, floor, vert_w - x, horiz_w - split_y, horiz_w - maze_w, step);

				split_y -= 2;
				split_x -= 2;

			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}
		}

		/// <summary>
		/// Builds horizontal walls on every second row from 2, spanning columns 2 to width-3. Gaps
		/// are cut in the left half, and each left tile x is then copied to stop_x-1-x, so the rows
		/// are left–right symmetric.
		/// </summary>
		public void MakeStoneGiantMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			int stop_y = start_y + max_y;
			int stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			int half_w = (max_x - start_x)/2;

			int _half = 0;
			for ( y = start_y + 2; y < stop_y; y += 2 ) {
				int _start_x, _stop_x;

				int onw;
				// Both wide branches give 3 gaps. Narrower maps use (half_w - 2) / 5, so half_w 15
				// gives 2.
				if ( half_w >= 24 ) {
					onw = 3;
				} else if ( half_w >= 20 ) {
					onw = 3;
				} else {
					onw = (half_w-2)/5;
				}

				_start_x = start_x + 2;
				_stop_x = stop_x - 2;

				int _xoff = 0;
				for ( x = _start_x; x < _stop_x; x++) {
					map.SetTile(x, y, wall);
				}
				// Alternate rows open the centre tile and use one fewer side gap. For example,
				// width 31 on an even row opens column 15, then CutWallsX(2, 15, 1) opens column
				// 8, which mirrors to 30 - 8 = 22.
				if ( _half % 2 == 0 ) {
					map.SetTile(start_x+half_w, y, floor);
					onw--;

					if ( half_w == 20 ) {
						_xoff = -1;
					}
				}

				this.CutWallsX(map, floor, _start_x+_xoff, start_x+half_w, y, onw);

				_start_x = start_x + 2;
				for ( x = _start_x; x < start_x + half_w; x++) {
					map.SetTile(stop_x - 1 - x, y, map.GetTile(x, y));
				}

				_half++;
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}
		}

		/// <summary>
		/// Draws concentric wall rings that move in 2 tiles per side each pass until the ring has
		/// no width or height left. Each ring's edges are split with SplitWallsX and SplitWallsY.
		/// Even passes use a single centre gap and odd passes use paired quarter gaps. For example,
		/// width 21 and height 15 give rings from (2, 2)–(18, 12), (4, 4)–(16, 10) and (6, 6)–(14,
		/// 8).
		/// </summary>
		public void MakeDodgemMaze(int floor, int wall)
		{
			TileMap map = this.tilemap_asset.map;

			int split_dim = 5;
			int maxrungstep = 5;

			int x, y;
			int start_x, start_y;
			int max_x, max_y;
			int stop_x, stop_y;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			stop_y = start_y + max_y;
			stop_x = start_x + max_x;

			for( y = start_y; y < stop_y; y++) {
				for ( x = start_x; x < stop_x; x++) {
					map.SetTile(x, y, floor);
				}
			}

			int _start_x = start_x;
			int _stop_x = stop_x;
			int _start_y = start_y;
			int _stop_y = stop_y;
			
			int _trys = 0;
			bool split_x;
			while (true) {
				_start_x += 2;
				_stop_x -= 2;
				_start_y += 2;
				_stop_y -= 2;

				if ( _stop_x - _start_x <= 0
					|| _stop_y - _start_y <= 0 ) {
					break;
				}

				for( y = _start_y+1; y < _stop_y-1; y++) {
					map.SetTile(_start_x, y, wall);
					map.SetTile(_stop_x-1, y, wall);
				}

				for ( x = _start_x; x < _stop_x; x++) {
					map.SetTile(x, _start_y, wall);
					map.SetTile(x, _stop_y-1, wall);
				}

				if ( _trys % 2 == 0 ) {
					split_x = true;
				} else {
					split_x = false;
				}
				this.SplitWallsX(map, floor, _start_x, _stop_x+1, _start_y, _start_y+1, split_dim, split_x);
				this.SplitWallsX(map, floor, _start_x, _stop_x+1, _stop_y-1, _stop_y, split_dim, split_x);

				// Once a ring is less than 6 tall, maxrungstep stays 2 for the rest of the passes,
				// so the vertical edges of the inner rings are split more finely.
				if ( _stop_y - _start_y < 6 ) {
					maxrungstep = 2;
				}
				this.SplitWallsY(map, floor, _start_x, _start_x+1, _start_y, _stop_y, maxrungstep, split_x);
				this.SplitWallsY(map, floor, _stop_x-1, _stop_x, _start_y, _stop_y, maxrungstep, split_x);

				_trys++;
			}

			for( y = start_y+1; y < stop_y-1; y++) {
				map.SetTile(start_x+1, y, floor);
				map.SetTile(stop_x - 2, y, floor);
			}

			for( x = start_x+1; x < stop_x-1; x++) {
				map.SetTile(x, start_y+1, floor);
				map.SetTile(x, stop_y - 2, floor);
			}

			for( y = start_y; y < stop_y; y++) {
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for( x = start_x; x < stop_x; x++) {
				map.SetTile(x, start_y, wall);
				map.SetTile(x,stop_y-1, wall);
			}

			int half_x, half_y;

			half_x = (map.width/2);
			half_y = (map.height/2);

			// Reserves twelve tiles around the map centre, but not the centre tile itself: two
			// steps left and right, the tiles above and below, the four diagonals, and the tiles
			// above and below the two-step columns.
			this.MarkSpaceUsed(new iVec2(half_x+2, half_y));
			this.MarkSpaceUsed(new iVec2(half_x-2, half_y));
			this.MarkSpaceUsed(new iVec2(half_x, half_y+1));
			this.MarkSpaceUsed(new iVec2(half_x, half_y-1));

			this.MarkSpaceUsed(new iVec2(half_x+1, half_y+1));
			this.MarkSpaceUsed(new iVec2(half_x+1, half_y-1));
			this.MarkSpaceUsed(new iVec2(half_x-1, half_y+1));
			this.MarkSpaceUsed(new iVec2(half_x-1, half_y-1));

			this.MarkSpaceUsed(new iVec2(half_x+2, half_y+1));
			this.MarkSpaceUsed(new iVec2(half_x+2, half_y-1));
			this.MarkSpaceUsed(new iVec2(half_x-2, half_y+1));
			this.MarkSpaceUsed(new iVec2(half_x-2, half_y-1));
		}

		/// <summary>
		/// Walks the same spiral path as MakeSwirlMaze without changing tiles. It adds up the
		/// pixels travelled and spawns an iceball each time fire_dist (iceball speed times fire
		/// rate) is reached. This loop runs while h &gt;= 2, where MakeSwirlMaze stops only at h
		/// &gt;= 0. Iceballs are not marked in used_spaces.
		/// </summary>
		public void MakeIceBalls()
		{
			PlayerRecord rec;
			GameObject obj;
			WandererObject iball;

			TileMap map = this.tilemap_asset.map;

			int w, h;
			int x, y;
			int start_x, start_y;
			int max_x, max_y;
			int maze_dimens;
			int h_adv;
			MoveDir dir;

			dir = MoveDir.Right;
			h_adv = 0;

			start_y = 0;
			start_x = 0;

			max_y = map.height;
			max_x = map.width;

			rec = Game.GetPlayerRecord(0);

			max_x++;

			w = start_x + max_x / 2;
			h = start_y + max_y / 2;

			maze_dimens = (max_x - max_y + 1);

			w -= maze_dimens/2 + 1;
			h -= h_adv/2 - 1;

			int dim;
			int _dim;
			float final_dim_pix;
			float dist = 0;
			float fire_dist = rec.bluedragon_iceball_speed * rec.bluedragon_fire_rate;
			do {
				switch (dir) {
				case MoveDir.Left:
				case MoveDir.Right:
					dim = maze_dimens;
					break;
				default:
					dim = h_adv;
					break;
				}
				for( x = w, y = h, _dim = 0; _dim < dim; _dim++) {
					float _dim_pix = 0;
					switch (dir) {
					case MoveDir.Left:
						_dim_pix = spritesheet_asset.sprite_width;
						break;
					case MoveDir.Right:
						_dim_pix = spritesheet_asset.sprite_width;
						break;
					case MoveDir.Up:
						_dim_pix = spritesheet_asset.sprite_height;
						break;
					case MoveDir.Down:
						_dim_pix = spritesheet_asset.sprite_height;
						break;
					}

					// The leftover distance is carried across tiles. For example, with 16-pixel
					// tiles and fire_dist 40, two tiles bring dist to 32. The third tile crosses
					// 40, so an iceball is placed 8 pixels along from that tile's centre and dist
					// restarts at 8. At most one iceball is created per tile step, even when
					// fire_dist is shorter than a tile.
					if ( dist + _dim_pix >= fire_dist) {
						final_dim_pix = fire_dist - dist;
						dist = dist + _dim_pix - fire_dist;

						float adjx = 0;
						float adjy = 0;
						switch (dir) {
						case MoveDir.Left:
							adjx = -1.0f * final_dim_pix;
							break;
						case MoveDir.Right:
							adjx = final_dim_pix;
							break;
						case MoveDir.Up:
							adjy = final_dim_pix;
							break;
						case MoveDir.Down:
							adjy = -1.0f * final_dim_pix;
							break;
						}

						//// create iceball
						if ( Scene.CreateSceneActor("iceball", out obj)) {
							iball = (WandererObject)obj;
							iball.mat.x = (x + 0.5f) * this.spritesheet_asset.sprite_width;
							iball.mat.y = (y + 0.5f) * this.spritesheet_asset.sprite_height;

							iball.mat.x += adjx;
							iball.mat.y += adjy;

							iball.placed = true;
							iball.speed = rec.bluedragon_iceball_speed;

							// The iceball starts moving in the direction of the current leg, at
							// the record's iceball speed, with a total_time of 500 plus
							// RandSmall(0, 99).
							iball.dir = dir;

							iball.AddLight(false);
							iball.total_time = (uint)(500 + Engine.random.RandSmall(0,99));
						}
					} else {
						dist += _dim_pix;
					}

					// The step is taken after any spawn, so the spawn uses the tile the walk is
					// on. Up increases y here just as it does in MakeSwirlMaze.
					switch (dir) {
					case MoveDir.Left:
						x = x - 1;
						break;
					case MoveDir.Right:
						x = x + 1;
						break;
					case MoveDir.Up:
						y = y + 1;
						break;
					case MoveDir.Down:
						y = y - 1;
						break;
					}
				}

				switch (dir) {
				case MoveDir.Left:
					dir = MoveDir.Up;
					w -= dim;
					break;
				case MoveDir.Right:
					dir = MoveDir.Down;
					w += dim;
					break;
				case MoveDir.Down:
					dir = MoveDir.Left;
					h -= dim;
					break;
				case MoveDir.Up:
					dir = MoveDir.Right;
					h += dim;
					break;
				}

				switch (dir) {
				case MoveDir.Left:
				case MoveDir.Right:
					maze_dimens += 2;
					break;
				case MoveDir.Up:
				case MoveDir.Down:
					h_adv += 2;
					break;
				}

			} while ( w >= 0 && h >= 2 && w < max_x && h < max_y);
		}
	}
}
