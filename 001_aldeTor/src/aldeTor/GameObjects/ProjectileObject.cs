/*
 * Moves a sprite in one grid direction and handles what happens when it meets a wall. Each frame,
 * Loop moves it by time_delta times speed, optionally snapping it onto its tile's row or column
 * first. When the next tile blocks motion or lies within border_pad of the map edge, Loop clamps
 * the sprite to the middle of its current tile. A wall hit then either spends a bounce and
 * reverses through TurnAround, or spawns the hit-wall actor and kills the projectile. The MakeHit
 * methods create the configured actor and place it either at a given position or at the
 * projectile's tile or center.
 */
using Sce.PlayStation.Core;

using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Scenes;

namespace aldeTor.GameObjects
{
	public class ProjectileObject : GameSpriteObject
	{	
		//direction of travel
		public MoveDir dir;
		public float speed;

		public string bounce_sound;
		public string hit_wall_sound;

		public string hit_wall_actor;
		public string hit_monster_actor;

		/// <summary>
		/// Added to the fixed depth of 20 that Loop sets every frame.
		/// </summary>
		public float z_pad;

		public bool pass_through_monsters;
		public int bounce_count;
		public bool freeze_monsters;

		public bool snap_hit_wall_object_to_map_sqr;
		public bool snap_to_map_grid;

		/// <summary>
		/// Depth given to a hit-wall sprite placed by tile. Light actors placed by tile use -28
		/// instead.
		/// </summary>
		public float dflt_hit_wall_z;

		/// <summary>
		/// Number of tiles from the map edge that count as a wall even when those tiles don't block
		/// motion.
		/// </summary>
		public int border_pad;

		public int kill_count;
		public uint weapon_group_id;

		public ProjectileObject()
		{
			z_pad = 0;
			pass_through_monsters = false;
			border_pad = 1;
			snap_hit_wall_object_to_map_sqr = true;
			snap_to_map_grid = false;
			dflt_hit_wall_z = -28f;
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			mat.z = 20f + z_pad;
			
			// A projectile with no direction is not moved and not wall-checked.
			if (dir == MoveDir.Dir_Count)
			{
				return;
			}

			if (map == null)
			{
				return;
			}

			int my_tile_x;
			int my_tile_y;
			map.GetMapCoords(center, out my_tile_x, out my_tile_y);

			float hit_wall_offset_x;
			float hit_wall_offset_y;

			bool hit_wall = false;

			float mod_speed;
			mod_speed = speed;
			
			// move projectile in a assigned direction

			//snap to map grid so we can travel in tunnels
			if (snap_to_map_grid)
			{
				switch (dir)
				{
					case MoveDir.Left:
					case MoveDir.Right:

						// Horizontal movers are held on their tile row's center line, so they can
						// move through one-tile-wide corridors.
						mat.y = (my_tile_y + 0.5f) * map.spritesheet_asset.sprite_height;
						break;
					
					case MoveDir.Up:
					case MoveDir.Down:

						mat.x = (my_tile_x + 0.5f) * map.spritesheet_asset.sprite_height;
						break;
				}
			}

			// move
			switch (dir)
			{
				case MoveDir.Left:

					mat.x -= time_delta * mod_speed;
					break;

				case MoveDir.Right:

					mat.x += time_delta * mod_speed;
					break;

				case MoveDir.Down:

					mat.y -= time_delta * mod_speed;
					break;

				case MoveDir.Up:

					mat.y += time_delta * mod_speed;
					break;
			}


			//put the projectile back into its cell if it hits a wall
			hit_wall_offset_x = mat.x - (my_tile_x * map.spritesheet_asset.sprite_width);
			// Offsets of the new position from the lower-left corner of the tile the projectile
			// was in before moving.
			hit_wall_offset_y = mat.y - (my_tile_y * map.spritesheet_asset.sprite_height);

			float tile_buffer_x;
			float tile_buffer_y;

			tile_buffer_x = 0;
			tile_buffer_y = 0;

			float left_min;
			float left_max;
			float down_min;
			float down_max;
			
			// The buffers are zero, so the stop point is exactly the middle of the tile. For
			// example, with 16-pixel tiles at tile x 3, an offset of 4 from 48 moves mat.x from 52
			// to 56.
			left_min = map.spritesheet_asset.sprite_width / 2 - tile_buffer_x;
			left_max = map.spritesheet_asset.sprite_width / 2 + tile_buffer_x;
			down_min = map.spritesheet_asset.sprite_height / 2 - tile_buffer_y;
			down_max = map.spritesheet_asset.sprite_height / 2 + tile_buffer_y;

			//we may have hit on a link that it not in this current map
			TileProperties hit_wall_tile = null;
			
			switch (dir)
			{
				case MoveDir.Left:

					map.GetTileProps(my_tile_x - 1, my_tile_y, out hit_wall_tile);
					
					// The clamp only applies once the projectile has passed the tile's middle
					// toward the wall, so it still travels up to the center of the last open tile.
					if (hit_wall_tile.block_motion || my_tile_x <= border_pad)
					{
						if (hit_wall_offset_x < left_min)
						{
							mat.x -= hit_wall_offset_x;
							mat.x += left_min;
							hit_wall = true;
						}
					}

					break;
				
				case MoveDir.Right:

					map.GetTileProps(my_tile_x + 1, my_tile_y, out hit_wall_tile);
					
					if (hit_wall_tile.block_motion || my_tile_x >= map.tilemap_asset.map.width - 1 - border_pad)
					{
						if (hit_wall_offset_x > left_max)
						{
							mat.x -= hit_wall_offset_x;
							mat.x += left_max;
							hit_wall = true;
						}
					}

					break;
				
				case MoveDir.Up:

					map.GetTileProps(my_tile_x, my_tile_y + 1, out hit_wall_tile);
					
					if (hit_wall_tile.block_motion || my_tile_y >= map.tilemap_asset.map.height - 1 - border_pad)
					{
						if (hit_wall_offset_y > down_max)
						{
							mat.y -= hit_wall_offset_y;
							mat.y += down_max;
							hit_wall = true;
						}
					}

					break;
				
				case MoveDir.Down:

					map.GetTileProps(my_tile_x, my_tile_y - 1, out hit_wall_tile);
					
					if (hit_wall_tile.block_motion || my_tile_y <= border_pad)
					{
						if (hit_wall_offset_y < down_min)
						{
							mat.y -= hit_wall_offset_y;
							mat.y += down_min;
							hit_wall = true;
						}
					}

					break;


			}
			
			UpdateObjMatrix();
			// The collision rectangle is refreshed after the clamp, so it matches the corrected
			// position.
			colbox.UpdateRect();

			if (hit_wall)
			{
				// Each bounce uses up one count, plays the optional sound and reverses direction.
				// When no bounces are left, the wall hit ends the projectile.
				if (bounce_count > 0)
				{
					bounce_count -= 1;

					if (bounce_sound != null)
					{
						Engine.sound.SoundPlay(1, bounce_sound, 0, GamePlay.Game.save_data.sfx_volume, 0, false);
					}

					TurnAround();
				}
				else
				{
					// A null pos tells MakeHitWallActor to place the actor at the tile center;
					// otherwise it goes at the projectile's center.
					Vec3 pos = null;
					if (!snap_hit_wall_object_to_map_sqr)
					{
						pos = center;
					}
					MakeHitWallActor(pos);
					
					Kill();
				}
			}
		}

		/// <summary>
		/// Reverses the direction and mirrors the sprite on the matching axis. An object with no
		/// direction is left as it is.
		/// </summary>
		public void TurnAround()
		{
			switch (dir)
			{
				case MoveDir.Left:

					dir = MoveDir.Right;
					image.flip_x= !image.flip_x;
					
					break;
				case MoveDir.Right:

					dir = MoveDir.Left;
					image.flip_x= !image.flip_x;

					break;
				case MoveDir.Down:

					dir = MoveDir.Up;
					image.flip_y= !image.flip_y;

					break;
				case MoveDir.Up:

					dir = MoveDir.Down;
					image.flip_y= !image.flip_y;
					
					break;
				default:

					return;
			}
		}
		
		/// <summary>
		/// Plays the optional hit sound and creates the hit_wall_actor in the scene. A sprite actor
		/// gets position, clock and matrix; a game sprite is also marked placed, given a light and
		/// has its collision box set up. A point-light actor only gets clock and position.
		/// </summary>
		public virtual void MakeHitWallActor(Vec3 pos)
		{
			if (map == null)
			{
				return;
			}

			if (hit_wall_sound != null)
			{
				Engine.sound.SoundPlay(1, hit_wall_sound, 0, GamePlay.Game.save_data.sfx_volume, 0, false);
			}

			if (hit_wall_actor != null)
			{
				GameObject go = null;
				SpriteObject obj = null;
				Scene.CreateSceneActor(hit_wall_actor, out go);

				if (go != null)
				{
					if (go is SpriteObject)
					{
						obj = (SpriteObject)go;

						if (pos != null)
						{
							obj.mat.x = pos.x;
							obj.mat.y = pos.y;
							obj.mat.z = pos.z;	
						}
						else
						{
							int my_tile_x;
							int my_tile_y;
							map.GetMapCoords(this.center, out my_tile_x, out my_tile_y);

							obj.mat.x = (my_tile_x + 0.5f) * map.spritesheet_asset.sprite_width;
							obj.mat.y = (my_tile_y + 0.5f) * map.spritesheet_asset.sprite_height;
							obj.mat.z = dflt_hit_wall_z;
						}

						obj.clock = string.Copy(clock);
						obj.UpdateObjMatrix();

						if (go is GameSpriteObject)
						{
							GameSpriteObject g_obj = (GameSpriteObject)obj;

							g_obj.placed = true;
							g_obj.AddLight(false);
							g_obj.FindKid<CollisionBoxObject>(0, ref g_obj.colbox);
							g_obj.colbox.UpdateRect();
						}
					}
					else if (go is PointLightObject)
					{
						PointLightObject light = (PointLightObject)go;
						light.clock = string.Copy(clock);

						if (pos != null)
						{
							light.position.x = pos.x;
							light.position.y = pos.y;
							light.position.z = pos.z;
						}
						else
						{
							int my_tile_x;
							int my_tile_y;
							map.GetMapCoords(this.center, out my_tile_x, out my_tile_y);
							
							light.position.x = (my_tile_x + 0.5f) * map.spritesheet_asset.sprite_width;
							light.position.y = (my_tile_y + 0.5f) * map.spritesheet_asset.sprite_height;
							light.position.z = -28;
						}
					}
				}
			}
		}
		/// <summary>
		/// A player hit reuses the wall-hit behaviour.
		/// </summary>
		public virtual void MakeHitPlayerActor(Vec3 pos)
		{
			MakeHitWallActor(pos);
		}
		
		/// <summary>
		/// Creates hit_monster_actor at pos or at the projectile's center. Sprite actors are raised
		/// by 1 in depth, and light actors are placed at the same point.
		/// </summary>
		public virtual void MakeHitMonsterActor(Vec3 pos)
		{
			if (map == null)
			{
				return;
			}

			if (hit_monster_actor != null)
			{
				int my_tile_x;
				int my_tile_y;
				map.GetMapCoords(this.center, out my_tile_x, out my_tile_y);

				GameObject go = null;
				SpriteObject obj = null;
				Scene.CreateSceneActor(hit_monster_actor, out go);
				
				if (go != null)
				{
					if (go is SpriteObject)
					{
						obj = (SpriteObject)go;

						if (pos != null)
						{
							obj.mat.Trans(pos);
						}
						else
						{
							obj.mat.Trans(center);
						}
						
						obj.mat.z += 1;
						obj.UpdateObjMatrix();

						if (go is GameSpriteObject)
						{
							GameSpriteObject g_obj = (GameSpriteObject)obj;

							g_obj.placed = true;
							g_obj.AddLight(false);
							g_obj.FindKid<CollisionBoxObject>(0, ref g_obj.colbox);
							g_obj.colbox.UpdateRect();
						}
					}
					else if (go is PointLightObject)
					{
						PointLightObject light = (PointLightObject)go;

						if (pos != null)
						{
							light.position.Set(pos);
						}
						else
						{
							light.position.Set(center);
						}
					}
				}
			}
		}
	}
}
