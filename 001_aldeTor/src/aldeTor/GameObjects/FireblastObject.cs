/*
 * Builds and animates spreading fire made of one-tile blasts on the tile map. MakeNewFireBlast
 * places one blast in the "dungeon" scene with a collision box child and a separate light object
 * that points back to it by id. A blast whose dir is MoveDir.Dir_Count acts as a center: GrowOut
 * tries to spawn an arm in each of the four directions and records the successful ones in
 * grown_mask. A directional blast instead extends one tile per Grow call, giving each new blast
 * one less generation and linking the pair through fireblast_parent_id and fireblast_kid_id. Loop
 * drives each blast every frame: it checks the tile on the first update, notices when the parent
 * is gone, grows once after growth_rate, picks the sprite frame and kills the blast after
 * lifetime.
 */
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Scenes;

using Sce.PlayStation.Core;


namespace aldeTor.GameObjects
{
	public class FireblastObject : MonsterObject
	{
		/// <summary>
		/// Set once this blast has spawned its follower, or once it can no longer grow; Loop only
		/// calls Grow while this is false.
		/// </summary>
		bool grown;

		public uint growth_rate;
		public uint lifetime;
		/// <summary>
		/// Remaining tiles the stream may still extend. A value of -1 marks a stopped end that
		/// never grows and shows the end frame.
		/// </summary>
		public int generation;
		public int flip_timer;
		
		public uint fireblast_parent_id;
		public uint fireblast_kid_id;
		/// <summary>
		/// Latched true by Loop the first time the parent id no longer resolves; it switches
		/// SetImage from the mid-stream frames to the fading or moving-away frames.
		/// </summary>
		bool parent_dead;
		
		public bool player_spawned;

		// in case this is a center blast 
		TileBorderMask grown_mask;
		bool flipped;
		/// <summary>
		/// Rest position that SetImage offsets mat from during the grow-in slide and the
		/// moving-away phase.
		/// </summary>
		public Vec3 origin;
		/// <summary>
		/// When set to a real direction, FireFireblast refuses every other direction. Dir_Count
		/// means no restriction.
		/// </summary>
		public MoveDir force_grow_dir;

		/// <summary>
		/// Returns false and leaves fireblast null if the dungeon scene or the blast can't be made.
		/// If the collision box or the light fails, the half-built blast is killed before returning
		/// false.
		/// </summary>
		public static bool MakeNewFireBlast(out FireblastObject fireblast, string clock, float x, float y, float z, bool add_exp_light)
		{
			fireblast = null;
			
			// find the scene to put the blast in
			SceneObject scene = null;
			Engine.objects.FindKid("dungeon", ref scene);

			if (scene == null)
			{
				return false;
			}
			
			scene.CreateKid<FireblastObject>(ref fireblast);

			if (fireblast == null)
			{
				return false;
			}
			
			fireblast.name = "fireblast";
			fireblast.render_layer = "main";
			fireblast.spritesheet = "sprites";

			fireblast.mat.x = x;
			fireblast.mat.y = y;
			fireblast.mat.z = z;
			fireblast.placed = true;
			// Runs after x, y and z are set so that origin holds the spawn point that later frame
			// offsets are measured from.
			fireblast.mat.CopyTrans(fireblast.origin);
			
			// Gives the blast its own copy of the clock name. The light below gets a separate copy
			// of its own.
			fireblast.clock = string.Copy(clock);

			CollisionBoxObject cb = null;
			fireblast.CreateKid<CollisionBoxObject>(ref cb);

			if (cb == null)
			{
				fireblast.Kill();
				return false;
			}
			
			cb.collision_group = "lightning";
			// The box follows the blast's position, so Loop's UpdateRect after UpdateObjMatrix
			// keeps the hit area on the sprite.
			cb.use_parent_pos = true;

			cb.SetFromAsset("lightning_colbox");
			
			FireblastLightObject light = null;
			// The light is made as a kid of the scene, not of the blast. The two are tied only
			// through game_sprite_id and light_id.
			scene.CreateKid<FireblastLightObject>(ref light);

			if (light == null)
			{
				fireblast.Kill();
				return false;
			}

			light.game_sprite_id = fireblast.id;

			light.position.x = fireblast.mat.x;
			light.position.y = fireblast.mat.y;
			light.position.z = fireblast.mat.z;

			light.shadcast = false;

			light.diffuse.color.r = 1.6f;
			light.diffuse.color.g = 1f;
			light.diffuse.color.b = 0.6f;

			light.falloff_radius = 16f;
			light.falloff_exp = 1.5f;
			light.static_position = true;
			light.static_color = true;

			light.clock = string.Copy(clock);

			fireblast.light_id = light.id;
					
			// explosion light
			if (add_exp_light)
			{
				// The explosion light is optional. If creating it fails, the call still succeeds.
				PumpkinBombExplodeLightObject light2 = null;
				scene.CreateKid<PumpkinBombExplodeLightObject>(ref light2);

				if (light2 != null)
				{
					light2.position.x = fireblast.mat.x;
					light2.position.y = fireblast.mat.y;
					light2.position.z = fireblast.mat.z;
				}
			}
		
			return true;
		}

		#region constructor / destructor / super class functions

		public override void Dispose()
		{
			base.Dispose();
		}

		public FireblastObject()
		{
			// Both values use the same units as total_time: a blast starts its follower after 250
			// and dies after 5000.
			lifetime = 5000;
			growth_rate = 250;
			grown = false;
			parent_dead = false;
			grown_mask = 0;
			// Each blast starts on a random flip state, which Loop then toggles on its own timer.
			flipped = Engine.random.CoinFlip();
			origin = new Vec3();

			force_grow_dir = MoveDir.Dir_Count;
		}

		#endregion

		/// <summary>
		/// Spawns one arm of a center blast on the neighbouring tile in ldir and returns whether it
		/// was made. For example, from tile (5,7) with 16-pixel sprites, Left targets tile (4,7)
		/// and places the new blast at (72,120). Only block_motion is checked here; a tile with no
		/// properties is allowed.
		/// </summary>
		public bool FireFireblast(MoveDir ldir)
		{
			if (force_grow_dir != MoveDir.Dir_Count && ldir != force_grow_dir)
			{
				return false;
			}
			
			// get the position we are growing to
			int my_map_x;
			int my_map_y;
			
			map.GetMapCoords(center, out my_map_x, out my_map_y);

			int x = my_map_x;
			int y = my_map_y;
			
			TileProperties p = null;

			switch (ldir)
			{
				case MoveDir.Left:

					x -= 1;
					break;

				case MoveDir.Right:

					x += 1;
					break;

				case MoveDir.Up:
					
					// On this map y grows upward, so Up adds one and Down subtracts one.
					y += 1;
					break;

				case MoveDir.Down:

					y -= 1;
					break;
			}
			
			map.GetTileProps(x, y, out p);

			if (p != null && p.block_motion)
			{
				return false;
			}

			float grow_x = (x + 0.5f) * spritesheet_asset.sprite_width;
			float grow_y = (y + 0.5f) * spritesheet_asset.sprite_height;

			// make the new fire blast
			FireblastObject fb = null;
			MakeNewFireBlast(out fb, clock, grow_x, grow_y, origin.z, false);

			if (fb == null)
			{
				return false;
			}

			// set the fire blast properties
			fb.dir = ldir;
			// The arm keeps the center's generation unchanged, unlike Grow, which subtracts one.
			fb.generation = generation;
			fb.lifetime = lifetime;
			fb.growth_rate = growth_rate;

			// The center only records itself as the parent. It stores no kid id, so BreakStream
			// started on the center does not follow into its arms.
			fb.fireblast_parent_id = id;
			
			fb.player_spawned = player_spawned;

			// If this blast's collision box is switched off, the arm's box is switched off too, so
			// the arm can't hit things its center can't.
			if (colbox != null && !colbox.active)
			{
				fb.FindKid<CollisionBoxObject>(0, ref fb.colbox);
				
				if (fb.colbox != null)
				{
					fb.colbox.active = false;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Tries all four directions and then sets grown, so Loop never calls this a second time,
		/// even when no arm could be placed.
		/// </summary>
		public void GrowOut()
		{
			if ((FireFireblast(MoveDir.Left)))
			{
				grown_mask |= TileBorderMask.Left;
			}
			
			if ((FireFireblast(MoveDir.Right)))
			{
				grown_mask |= TileBorderMask.Right;
			}

			bool do_down;
			do_down = FireFireblast(MoveDir.Down);
			if (do_down)
			{
				grown_mask |= TileBorderMask.Bottom;
			}

			bool do_up;
			do_up = FireFireblast(MoveDir.Up);
			if (do_up)
			{
				grown_mask |= TileBorderMask.Top;
			}

			grown = true;
		}

		/// <summary>
		/// Cuts the stream at this blast. The parent becomes a stopped end (generation -1, with
		/// grown cleared), every later blast along the kid chain is killed, and then this blast is
		/// killed.
		/// </summary>
		public void BreakStream()
		{
			FireblastObject monster = null;
			FireblastObject fb = null;
			
			if (FindObject(fireblast_parent_id, ref monster))
			{
				monster.grown = false;
				monster.generation = -1;
				
				monster.SetImage();
			}

			uint id = fireblast_kid_id;
			// The next id is read before each Kill, so the walk does not depend on a killed
			// blast's fields. It ends at the first id FindObject cannot resolve.
			while (FindObject(id, ref fb))
			{
				id = fb.fireblast_kid_id;
				fb.Kill();
			}

			Kill();
		}

		/// <summary>
		/// Extends the stream by one tile in dir. A player-spawned blast steps from its exact
		/// position, while any other blast snaps to the tile center first. Each stop condition sets
		/// generation to -1, which turns this blast into a stream end.
		/// </summary>
		public void Grow()
		{
			if (dir == MoveDir.Dir_Count)
			{
				GrowOut();
				return;
			}

			TileProperties p;

			int x, y;
			map.GetMapCoords(center, out x, out y);
			
			float grow_to_x;
			float grow_to_y;

			if (player_spawned)
			{
				grow_to_x = mat.x;
				grow_to_y = mat.y;
			}
			else
			{
				grow_to_x = (x + 0.5f) * spritesheet_asset.sprite_width;
				grow_to_y = (y + 0.5f) * spritesheet_asset.sprite_height;
			}

			switch (dir)
			{
				case MoveDir.Left:

					grow_to_x -= spritesheet_asset.sprite_width;
					x -= 1;

					break;

				case MoveDir.Right:

					grow_to_x += spritesheet_asset.sprite_width;
					x += 1;

					break;

				case MoveDir.Up:

					grow_to_y += spritesheet_asset.sprite_height;
					y += 1;

					break;

				case MoveDir.Down:

					grow_to_y -= spritesheet_asset.sprite_height;
					y -= 1;

					break;
			}

			// Tiles on the outermost ring of the map count as out of bounds, so the stream never
			// reaches the edge row or column.
			if (x >= map.tilemap_asset.map.width - 1 || x <= 0
				|| y >= map.tilemap_asset.map.height - 1 || y <= 0)
			{
				generation = -1;
				return;
			}
			if (map.GetTileProps(x, y, out p) && p.block_motion)
			{
				generation = -1;
				return;
			}

			// A blast that the player did not spawn is also kept to its own half of the map
			// horizontally. On a map 20 tiles wide, a right-moving stream from x=8 may reach x=9
			// but stops before x=10.
			if (!player_spawned)
			{
				if (dir == MoveDir.Right && x >= map.tilemap_asset.map.width / 2)
				{
					generation = -1;
					return;
				}
				else if (dir == MoveDir.Left && x <= map.tilemap_asset.map.width / 2)
				{
					generation = -1;
					return;
				}
			
				if (dir == MoveDir.Down && y <= 0)
				{
					generation = -1;
					return;
				}
				else if (dir == MoveDir.Up && y >= map.tilemap_asset.map.height - 1)
				{
					generation = -1;
					return;
				}
			}

			// make the new fire blast
			FireblastObject fb = null;
			MakeNewFireBlast(out fb, clock, grow_to_x, grow_to_y, origin.z, false);

			// If creation fails, grown stays false, so Loop tries to grow again on the next frame.
			if (fb == null)
			{
				return;
			}

			// set the fire blast properties
			fb.dir = dir;
			// With generation 2, the chain grows children of generation 1, 0 and -1; the last one
			// doesn't grow, so three tiles are added after this one.
			fb.generation = generation - 1;

			grown = true;

			fireblast_kid_id = fb.id;
			fb.fireblast_parent_id = id;
			fb.growth_rate = growth_rate;
			fb.lifetime = lifetime;

			fb.player_spawned = player_spawned;

			// Only player-spawned children swap in the player collision asset.
			if (player_spawned)
			{
				CollisionBoxObject colbox = null;
				if (fb.FindKid<CollisionBoxObject>(0, ref colbox))
				{
					colbox.SetFromAsset("player_lightning_colbox");
				}
			}
		}
		
		/// <summary>
		/// Picks the frame for a center blast. While growing, the frame is 2*total_time/growth_rate
		/// capped at 1, so with a rate of 250 the times 0 to 124 show frame 10 and later times show
		/// frame 11. After that, grown_mask selects a junction frame, with mirroring for the
		/// left/right and top/bottom variants.
		/// </summary>
		public void SetImageCenterBlast()
		{			
			mat.z = origin.z;

			if (!grown || total_time < growth_rate)
			{
				int index = (int)(2 * total_time / growth_rate);
				
				if (index > 1)
				{
					index = 1;
				}
				
				image.Set(10 + index, 4, false, false);
				
				return;
			}

			switch (grown_mask)
			{
				case TileBorderMask.Left:
					image.Set(10, 8, false, false);
					break;
				case TileBorderMask.Right:
					image.Set(10, 8, true, false);
					break;
				case TileBorderMask.Left | TileBorderMask.Right:
					image.Set(11, 8, false, false);
					break;

				case TileBorderMask.Bottom:
					image.Set(10, 9, false, false);
					break;
				case TileBorderMask.Bottom | TileBorderMask.Left:
					image.Set(12, 4, false, false);
					break;
				case TileBorderMask.Bottom | TileBorderMask.Right:
					image.Set(12, 4, true, false);
					break;
				case TileBorderMask.Bottom | TileBorderMask.Left | TileBorderMask.Right:
					image.Set(13, 4, false, false);
					break;
				
				case TileBorderMask.Top:
					image.Set(10, 9, false, true);
					break;
				case TileBorderMask.Top | TileBorderMask.Left:
					image.Set(12, 4, false, true);
					break;
				case TileBorderMask.Top | TileBorderMask.Right:
					image.Set(12, 4, true, true);
					break;
				case TileBorderMask.Top | TileBorderMask.Left | TileBorderMask.Right:
					image.Set(13, 4, false, true);
					break;
				
				case TileBorderMask.Top | TileBorderMask.Bottom:
					image.Set(11, 9, false, false);
					break;
				case TileBorderMask.Top | TileBorderMask.Bottom | TileBorderMask.Left:
					image.Set(14, 4, false, false);
					break;
				case TileBorderMask.Top | TileBorderMask.Bottom | TileBorderMask.Right:
					image.Set(14, 4, true, false);
					break;
				case TileBorderMask.Top | TileBorderMask.Bottom | TileBorderMask.Left | TileBorderMask.Right:
				// An empty mask (no arm spawned) falls into the default and shows the full-cross
				// frame.
				default:
					image.Set(15, 4, false, false);
					break;
			}
		}
		
		/// <summary>
		/// Sets frame and position for a directional blast, in three phases: sliding in while
		/// growing, mid-stream while the parent is alive, and fading or moving away once the parent
		/// is gone.
		/// </summary>
		public void SetImage()
		{
			if (dir == MoveDir.Dir_Count)
			{
				SetImageCenterBlast();
				return;
			}

			int index;
	
			//growing in progress
			if (!grown || total_time < growth_rate)
			{
				index = (int)(3 * total_time / growth_rate);
				if (index > 2)
				{
					index = 2;
				}
				
				
				float grow_per = (float)total_time / (float)growth_rate;
				if (grow_per > 1)
				{
					grow_per = 1;
				}

				// The blast slides from 16 units back toward its parent to its origin. At
				// total_time 125 with a rate of 250, grow_per is 0.5 and a left-moving blast sits
				// at origin.x + 8.
				float grow_dist = 16 * (1 - grow_per);

				switch (dir)
				{
					case MoveDir.Left:

						image.Set(10, 8, true, flipped);
						mat.x = origin.x + grow_dist;
						break;

					case MoveDir.Right:

						image.Set(10, 8, false, flipped);
						mat.x = origin.x - grow_dist;
						break;

					case MoveDir.Up:

						image.Set(10, 9, flipped, true);
						mat.y = origin.y - grow_dist;
						break;

					case MoveDir.Down:

						image.Set(10, 9, flipped, false);
						mat.y = origin.y + grow_dist;
						break;
				}

				mat.z = origin.z - 0.01f;

				return;
			}

			bool moving_away = true;

			int hold_time = (int)(growth_rate);
			// Fading starts one growth period before death. With the defaults, disapear_time is
			// 5000 - 250 = 4750.
			int disapear_time = (int)(lifetime) - hold_time;

			index = (int)((int)total_time - (int)growth_rate);

			mat.x = origin.x;
			mat.y = origin.y;
			mat.z = origin.z;

			float move_away = 0f;
			
			//not comming out of the parent fire blast
			if (!parent_dead)
			{
				//in mid stream
				index = 11;
				
				//hit a corner
				if (generation == -1)
				{
					index = 10;
					moving_away = false;
				}
			} 
			else
			{
				//speed the fire up over time
				if (generation >= 0)
				{
					// per rises from 0 at disapear_time to 1 at lifetime; at total_time 4875 it is
					// 0.5. Before disapear_time it is negative.
					float per = (float)((int)total_time - disapear_time) / (float)hold_time;
					if (per > 1)
					{
						per = 1;
					}
					move_away = MathHelpers.LinearInterp(0f, 12f, per);

					index = 10;

					mat.z = origin.z - 0.01f;
				}
				//mid flame spot / stopped flame point or about to disappear
				else
				{
					// Integer steps through frames 12 to 14 during the last growth period. With
					// the defaults, offsets 0 to 83 from 4750 give frame 12, 84 to 166 give frame
					// 13, and later offsets give frame 14. Earlier times truncate to zero or below
					// and are clamped to frame 12.
					index = (int)(3 * ((int)total_time - disapear_time) / hold_time);

					if (index > 2)
					{
						index = 2;
					}
					if (index < 0)
					{
						index = 0;
					}
					
					index = 12 + index; 
				}
			}
			
			switch (dir)
			{
				case MoveDir.Left:

					// moving_away decides which way the frame is mirrored, so a stopped end and a
					// moving blast face opposite ways along the same axis.
					image.Set(index, 8, !moving_away, flipped);
					mat.x = origin.x - move_away;
					break;

				case MoveDir.Right:

					image.Set(index, 8, moving_away, flipped);
					mat.x = origin.x + move_away;
					break;

				case MoveDir.Up:

					image.Set(index, 9, flipped, !moving_away);
					mat.y = origin.y + move_away;
					break;

				case MoveDir.Down:

					image.Set(index, 9, flipped, moving_away);
					mat.y = origin.y - move_away;
					break;
			}

		}

		/// <summary>
		/// Puts the blast at depth 30, shifted by a small amount per direction so that overlapping
		/// blasts of different directions keep a fixed draw order.
		/// </summary>
		public void SetZ()
		{
			mat.z = 30;
			
			switch (dir)
			{
				case MoveDir.Left:

					mat.z -= 0.01f;
					break;
				
				case MoveDir.Right:

					mat.z -= 0.02f;
					break;
				
				case MoveDir.Up:

					mat.z -= 0.03f;
					break;
				
				case MoveDir.Down:

					mat.z -= 0.04f;
					break;
			}

		}


		#region game loop

		/// <summary>
		/// Does nothing further while the "paused" trigger is set; the base loop still runs first.
		/// </summary>
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			if (Engine.triggers.CheckTrigger("paused"))
			{
				return;
			}
			
			// On the first update, the blast is killed if it landed on the map's outer ring, on a
			// tile with no properties, or on a blocking tile.
			if (updates == 1)
			{
				TileProperties p;
				
				int x, y;
				map.GetMapCoords(center, out x, out y);

				if (x >= map.tilemap_asset.map.width - 1 || x <= 0
					|| y >= map.tilemap_asset.map.height - 1 || y <= 0)
				{
					Kill();
					return;
				}

				if (!map.GetTileProps(x, y, out p) || p.block_motion)
				{
					Kill();
					return;
				}
				
				// Resetting to 0 makes the timer go negative this same frame (for a nonzero
				// delta), so the first flip and a fresh random delay happen right away.
				flip_timer = 0;
			}

			if (!parent_dead)
			{
				GameObject obj = null;
				
				if (!FindObject(fireblast_parent_id, ref obj))
				{
					parent_dead = true;
				}
			}

			// A stopped end is marked grown so the growth check below never fires for it.
			if (generation < 0)
			{
				grown = true;
			}

			if (generation >= 0 && total_time > growth_rate && !grown)
			{
				Grow();
			}
			
			SetImage();
			
			flip_timer -= (int)time_delta;
			if (flip_timer < 0)
			{
				flipped = !flipped;
				
				// The next flip comes after 64 plus 16 times a small random step; for example, a
				// step of 2 gives 96.
				flip_timer = 64 + 16 * Engine.random.RandSmall(0,3);
			}
			
			// Kill does not end this call, so the matrix and collision rectangle below are still
			// updated on the final frame.
			if (total_time > lifetime)
			{
				Kill();				
			}
			
			UpdateObjMatrix();
			if (colbox != null)
			{
				colbox.UpdateRect();
			}
		}

		#endregion
	}
}
