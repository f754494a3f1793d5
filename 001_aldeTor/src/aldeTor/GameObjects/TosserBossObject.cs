/*
 * A boss that walks up and down a single map column and stops on odd rows to throw projectiles to
 * the left, to the right or to both sides. Loop runs the base update, then exits when the boss is
 * dead or the "paused" trigger is set, and otherwise calls TosserBoss. TosserBoss fixes the column
 * from throw_left and throw_right and finds the tile under a point 8 units below the center. While
 * throw_time is positive, it hands the frame to ThrowingActors, which plays stand and throw
 * animations in timed phases and spawns projectiles through ThrowActor. Any time left over is
 * spent walking, and the boss turns around at walls or map edges.
 */
namespace aldeTor.GameObjects
{
	using System;
	using Sce.PlayStation.Core;
	using Sce.PlayStation.Core.Environment;
	using Sce.PlayStation.Core.Graphics;
	using Sce.PlayStation.Core.Imaging;
	using Sce.PlayStation.Core.Input;
	using aldeTor;
	using aldeTor.Mathematics;
	using aldeTor.Assets;
	using aldeTor.Helpers;
	using aldeTor.Scenes;
	using GamePlay;

	public class TosserBossObject : MonsterObject
	{
		public string walk_down_animation;
		public string stand_down_animation;
		public string throw_down_animation;

		public string walk_up_animation;
		public string stand_up_animation;
		public string throw_up_animation;

		public string left_throw_actor;
		public string right_throw_actor;

		public bool throw_left;
		public bool throw_right;

		public string throw_sound;

		/// <summary>
		/// Set when a throw starts and cleared once the boss leaves a tile's middle band, so one
		/// pass through a tile starts at most one throw.
		/// </summary>
		private bool threw_actors;
		/// <summary>
		/// Counts the projectiles thrown in the current throw, so each throw phase spawns once even
		/// though it runs every frame.
		/// </summary>
		private int actors_thrown;

		public int bottom_throwing_y;
	
		/// <summary>
		/// Remaining throw time, reduced by each time_delta; while it is positive the boss stands
		/// and throws instead of walking.
		/// </summary>
		private int throw_time;
		private int throw_time_segment_1;
		private int throw_time_segment_2;
		private int throw_time_segment_3;
	
		public TosserBossObject() : base()
		{
			threw_actors = false;
			actors_thrown = 0;
			dir = MoveDir.Down;
			bottom_throwing_y = 1;
			throw_sound = "shoot_fireball";
		}	
	
		public override void Loop(uint time_delta)
		{	
			base.Loop(time_delta);
			if (is_dead)
			{
				colbox.active = false;
				return;
			}
			
			if (Engine.triggers.CheckTrigger("paused"))
				return;		
			
			TosserBoss(time_delta);	
		
			UpdateObjMatrix();
			colbox.UpdateRect();
		}
		
		/// <summary>
		/// Spawns the side's configured actor at the center of the given tile, shifted 6 units
		/// toward that side. If actor_dir is neither Left nor Right, or the created actor is not a
		/// ProjectileObject, it returns before the sound plays.
		/// </summary>
		public void ThrowActor(MoveDir actor_dir, int map_x, int map_y)
		{
			PlayerRecord player = Game.GetPlayerRecord(0);
			GameObject actor = null;
			ProjectileObject proj = null;
			float x = 0f, y = 0f;
			y = -2f;
			if (actor_dir == MoveDir.Right)
			{
				Scene.CreateSceneActor(right_throw_actor, out actor);
				x = 6f;
			}
			if (actor_dir == MoveDir.Left)
			{
				Scene.CreateSceneActor(left_throw_actor, out actor);
				x = -6f;
			}
			// The vertical offset depends on the boss's own facing (-2 facing up, 1 otherwise),
			// and the same value is stored in z_pad.
			if (dir == MoveDir.Up)
			{
				y = -2f;
			}
			else
			{
				y = 1f;
			}
			
			if (actor == null || !(actor is ProjectileObject))
			 	return;
			
			proj = (ProjectileObject)actor;
			proj.placed = true;
			
			proj.mat.Trans(center);
			proj.speed = player.tosser_throw_speed;
			proj.AddLight(false);
						
			// Set to the center of the tile
			proj.mat.x = ((float)map_x + 0.5f)*map.spritesheet_asset.sprite_width;
			proj.mat.y = ((float)map_y + 0.5f)*map.spritesheet_asset.sprite_height;
			
			proj.mat.x += x;
			proj.mat.y += y;
			proj.z_pad = y;

			if (throw_sound != null)
			{
				float sfx_volume = Game.save_data.sfx_volume;				
				Engine.sound.SoundPlay(128, throw_sound, 0, sfx_volume, 0f, false);
			}			
		}

		/// <summary>
		/// Splits the throw into quarters; for example, 1000 gives boundaries at 250, 500 and 750,
		/// which ThrowingActors compares against the falling throw_time.
		/// </summary>
		private void SetThrowTime(int time)
		{
			threw_actors = true;
			actors_thrown = 0;
			throw_time = time;
			throw_time_segment_1 = throw_time / 4;
			throw_time_segment_2 = throw_time_segment_1 * 2;
			throw_time_segment_3 = throw_time_segment_1 * 3;
		}		
		
		/// <summary>
		/// With both sides, above 750 (of 1000) the boss stands facing right, from 750 to 500 it
		/// throws right, from 500 to 250 it stands flipped, and below that it throws left. With a
		/// single side, it stands above the half mark and throws below it.
		/// </summary>
		public uint ThrowingActors(uint time_delta, int map_x, int map_y)
		{
			uint remaining_time = 0;
			
			throw_time -= (int)time_delta;
			
			if (throw_left && throw_right)
			{
				if (throw_time > throw_time_segment_3)
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(stand_up_animation, true, true);
					}
					else
					{
						SetAnim(stand_down_animation, true, true);
					}
					image.flip_x = false;
				}
				else if (throw_time > throw_time_segment_2)
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(throw_up_animation, false, true);
					}			
					else
					{
						SetAnim(throw_down_animation, false, true);
					}
					
					image.flip_x = false;
					if (actors_thrown < 1)
					{
						ThrowActor(MoveDir.Right, map_x, map_y);
						actors_thrown = actors_thrown + 1;
					}
				}
				else if (throw_time > throw_time_segment_1)
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(stand_up_animation, true, true);
					}
					else
					{
						SetAnim(stand_down_animation, true, true);
					}					
					image.flip_x = true;
				}
				else
				{					
					if (dir == MoveDir.Up)
					{
						SetAnim(throw_up_animation, false, true);
					}
					else
					{
						SetAnim(throw_down_animation, false, true);
					}
					
					image.flip_x = true;
					if (actors_thrown < 2)
					{						
						ThrowActor(MoveDir.Left, map_x, map_y);
						actors_thrown = actors_thrown + 1;
					}
				}		
			}
			else if (throw_right)
			{
				if (throw_time > throw_time_segment_2)
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(stand_up_animation, true, true);
					}
					else
					{
						SetAnim(stand_down_animation, true, true);
					}					
					image.flip_x = false;
				}
				else
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(throw_up_animation, false, true);
					}						
					else
					{
						SetAnim(throw_down_animation, false, true);
					}
					
					image.flip_x = false;
					if (actors_thrown < 1)
					{
						ThrowActor(MoveDir.Right, map_x, map_y);
						actors_thrown = actors_thrown + 1;
					}
				}
			}
			else if (throw_left)
			{
				if (throw_time > throw_time_segment_2)
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(stand_up_animation, true, true);
					}
					else
					{
						SetAnim(stand_down_animation, true, true);
					}						
					image.flip_x = true;
				}
				else
				{
					if (dir == MoveDir.Up)
					{
						SetAnim(throw_up_animation, false, true);
					}						
					else
					{
						SetAnim(throw_down_animation, false, true);
					}
					
					image.flip_x = true;
					if (actors_thrown < 1)
					{
						ThrowActor(MoveDir.Left, map_x, map_y);
						actors_thrown = actors_thrown + 1;
					}						
				}
			}		
			
			// Returns the time that ran past zero, so the rest of the frame can be spent walking;
			// for example, throw_time 30 with a delta of 50 returns 20.
			if (throw_time < 0)
				remaining_time = (uint)Math.Abs(throw_time);
				
			return remaining_time;			
		}
	
		// update code
		public void TosserBoss(uint time_delta)
		{	
			if (!placed || map == null)
			{
				// set on start, so we can position based on which actors are on during start
				return;
			}
			
			// Each update, we place ourselves in the column matching our throwing sides
			if (throw_left && throw_right)
			{
				// Both sides: the middle column. Right only: column 1. Left only: column width-2.
				// Every position is at the center of its tile.
				mat.x = ((float)(map.tilemap_asset.map.width/2) + 0.5f) * map.spritesheet_asset.sprite_width;
			}
			else if (throw_right)
			{
				mat.x = (1f + 0.5f)*map.spritesheet_asset.sprite_width;
			}
			else if (throw_left)
			{
				mat.x = ((float)map.tilemap_asset.map.width - 2f + 0.5f) * map.spritesheet_asset.sprite_width;
			}
			
			mat.CopyTrans(center);
			
			// Tile lookups use a point 8 units below the center, and map_y_offset later subtracts
			// the same 8 so that both refer to that point.
			test.Set(center);
			test.y -= 8f;
			int map_x, map_y;
			map.GetMapCoords(test, out map_x, out map_y);	

			PlayerRecord player = Game.GetPlayerRecord(0);
			
			speed = player.tosser_speed;
			
			float full_speed = speed;
			
			bool hit = false;
			
			if (throw_time > 0)
			{
				// Walking only goes on with whatever time ThrowingActors reports as left over from
				// the throw.
				time_delta = ThrowingActors(time_delta, map_x, map_y);
				if (time_delta <= 0)
					return;
			}			
			
			switch (dir)
			{
				case MoveDir.Down:
					SetAnim(walk_down_animation, true, false);
					break;
				case MoveDir.Up:
					SetAnim(walk_up_animation, true, false);
					break;			
			}			
			
			switch (dir)
			{			
				case MoveDir.Up:
					mat.y += (float)time_delta * full_speed;
					break;
				case MoveDir.Down:
					mat.y -= (float)time_delta * full_speed;
					break;				
			}		
			
			// Offset of the probe point within its tile row. It is measured after the move, but
			// against the row found before the move.
			float map_y_offset = mat.y - 8f - map_y * map.spritesheet_asset.sprite_height;
			
			full_speed *= 16f;
			
			// The tolerance grows with speed; at a speed of 0.05 the probe must be within 0.8
			// units of the tile's vertical middle.
			if (Math.Abs(map.spritesheet_asset.half_sprite_height - map_y_offset) <= full_speed)
			{
				// near the middle of the tile, prepare to throw
				if (!threw_actors && map_y % 2 == 1 && map_y >= bottom_throwing_y)
				{
					// Only odd rows at or above bottom_throwing_y start a throw, and threw_actors
					// blocks a second start until the band is left.
					SetThrowTime(player.tosser_throw_time);
				}
			}
			else
			{
				// Leaving the middle band re-arms throwing for the next qualifying row.
				threw_actors = false;
			}
			
			float map_y_start_threshold = map.spritesheet_asset.sprite_height / 2f - 0f;
			float map_y_end_threshold = map.spritesheet_asset.sprite_height / 2f + 0f;
	
			TileProperties props = null;

			switch (dir)
			{				
				case MoveDir.Down:		
					// check down
					map.GetTileProps(map_x, map_y, out props);
					// Moving down checks the probe's own tile and stops at row 1, snapping the
					// boss back to the tile middle once it passes it.
					if (props.block_motion || map_y <= 1)
					{
						// we hit a wall, go back to the start of the map pos
						if (map_y_offset < map_y_start_threshold)
						{
							mat.y -= map_y_offset;
							mat.y += map_y_start_threshold;
							hit = true;
						}
					}
					break;
				case MoveDir.Up:
					// check up
					map.GetTileProps(map_x, map_y+2, out props);
					// Moving up checks two rows above the probe and stops at height-4.
					if (props.block_motion || map_y >= map.tilemap_asset.map.height - 4)
					{
						// we hit a wall, go back to the end of the map pos
						if (map_y_offset > map_y_end_threshold)
						{
							mat.y -= map_y_offset;
							mat.y += map_y_end_threshold;
							hit = true;
						}
					}
					break;								
			}
			
			if (hit)
			{
				// On a hit, the boss reverses direction with TurnAround.
				TurnAround();		
			}							
		}	
	}
}
