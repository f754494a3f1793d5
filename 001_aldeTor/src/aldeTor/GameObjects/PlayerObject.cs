/*
 * Drives the player character in a tile maze each frame. Loop refreshes the shared player record
 * `prec` from `Game.GetPlayerRecord(0)` and applies the MaximaMash level effects. It also handles
 * respawn after dying, pause triggers and the verboten, teleport and frozen timers. It then calls
 * UpdatePos for grid-locked movement, sets facing and animation, and on an action press calls the
 * handler for the current power-up. Most handlers spawn a scene actor next to the player and set
 * `current_powerup` to None. At the end of Loop it updates the RescueRelish follower, which
 * replays `turn_history`, then the hourglass freeze and the armour overlay. Loop must set `prec`
 * before UpdatePos and the handlers run, because they all read it.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using GamePlay;

namespace aldeTor.GameObjects
{

	public class PlayerObject : GameSpriteObject
	{
		/// <summary>
		/// Input record of player 0. Loop assigns it lazily on the first frame that reaches
		/// movement, so PowerUpSwitchLoop returns early until then.
		/// </summary>
		PlayerInputRecord  ir;
		/// <summary>
		/// Replaced on every Loop call by `Game.GetPlayerRecord(0)`, so values written here persist
		/// on the shared record rather than on this object.
		/// </summary>
		public PlayerRecord prec;
		/// <summary>
		/// Copy of the sprite image taken when the shield goes up; PutDownSheild restores it.
		/// </summary>
		SpriteImage pre_sheild_image = new SpriteImage();
		public Dictionary<MoveDir, string> walk_animations = new Dictionary<MoveDir, string>();
		public string die_animation;
		public MoveDir face_dir;
		public MovementAxis movement_axis;
		/// <summary>
		/// Amount `follower_dist` shrinks per unit of time_delta while the player stands still;
		/// UpdateFollower clamps the result to 5.
		/// </summary>
		float follower_speed = 0.075f;
		/// <summary>
		/// Set when UpdatePos switches axis at an intersection. While it is true, the other axis
		/// can't be picked again until the player leaves the turning window or the tile, or holds
		/// at most one direction.
		/// </summary>
		bool movement_axis_changed;
		/// <summary>
		/// While positive, UpdatePos refuses any move that would bring the player closer to
		/// `verboten_pos` on the axis being moved along. Loop counts it down, and any accepted move
		/// zeroes it.
		/// </summary>
		int verboten_timer = 0;
		Vec3 verboten_pos = new Vec3();
		/// <summary>
		/// While positive, Loop skips input, movement and actions and only pins z and moves the
		/// follower. Lightning, magic blast and teleporting set it.
		/// </summary>
		int frozen_timer = 0;
		/// <summary>
		/// Started by StopTeleporting; when Loop counts it to zero the player is shown again,
		/// collision comes back and the teleport power-up is used up.
		/// </summary>
		int teleport_timer = 0;
		/// <summary>
		/// Object ids of active magic shields, filled from index 0 up to
		/// `prec.magicsheild_on_count`.
		/// </summary>
		uint[] magicsheild_ids = new uint[4];
		/// <summary>
		/// Id of the armour overlay sprite, or 0 when none has been created or it was killed.
		/// </summary>
		uint armour_id = 0;
		/// <summary>
		/// Scratch vector that GetCoordsFromHistory writes the follower position into.
		/// </summary>
		Vec3 test3 = new Vec3();
		/// <summary>
		/// Countdown to the next random character change in MaximaMash levels with character
		/// switching.
		/// </summary>
		public int next_character_switch = 0;
		/// <summary>
		/// Countdown to the next automatic power-up rotation when the level has the bag of holding.
		/// </summary>
		public int next_powerup_switch;

		public PlayerObject ()
		{
		}

		/// <summary>
		/// Blocks movement toward `pos` for `timeout` time units, or until the first move that is
		/// allowed. PutUpSheild also clears the timer.
		/// </summary>
		public void SetVerbotenPos(Vec3 pos, int timeout){
			verboten_pos.Set(pos);
			verboten_timer = timeout;
		}

		/// <summary>
		/// Speed carried between frames for acceleration. It is reset to 0 whenever no direction is
		/// held.
		/// </summary>
		float current_speed;
		/// <summary>
		/// Tile where the last axis switch happened; used so that reaching a new tile clears
		/// `movement_axis_changed`.
		/// </summary>
		iVec2 prev_map_turn_intersection = new iVec2();
		int prev_map_x;
		int prev_map_y;
		/// <summary>
		/// Direction of the last successful move. Comparing it with `prev_moved_dir` tells
		/// UpdatePos when to record a turn point.
		/// </summary>
		MoveDir moved_dir;
		MoveDir prev_moved_dir;

		public uint super_light_time;
		public bool super_light_on;
		/// <summary>
		/// Turn points of the player, newest first at index 0. UpdatePos adds them only in
		/// RescueRelish after the rescue, and UpdateFollower trims them.
		/// </summary>
		public List<Vec3> turn_history = new List<Vec3>();

		public uint follower_id;
		/// <summary>
		/// How far behind the player, measured along `turn_history`, the follower is placed; kept
		/// between 5 and 17.
		/// </summary>
		public float follower_dist;
		/// <summary>
		/// Player centre from the previous UpdateFollower call, used to measure how far the player
		/// moved.
		/// </summary>
		float prev_x;
		float prev_y;

		/// <summary>
		/// Moves the player along one axis at a time and keeps them centred on the tile corridor.
		/// Blocking is judged only from the four tiles next to the tile the player starts the frame
		/// in. Note `can_move_up` reads the tile at map_y-1 and `can_move_down` the tile at
		/// map_y+1. The down key lowers `mat.y`, so it is gated by `can_move_up`, and the up key by
		/// `can_move_down`.
		/// </summary>
		void UpdatePos(uint time_delta){
			int map_x;
			int map_y;
			map.GetMapCoords(center, out map_x, out map_y);
			float x;
			float y;
			TileProperties tile_props=null;
			prev_moved_dir = moved_dir;
			prev_map_x = map_x;
			prev_map_y = map_y;
			bool can_move_left;
			bool can_move_right;
			bool can_move_up;
			bool can_move_down;

			map.GetTileProps(map_x-1, map_y, out tile_props);
			can_move_left = !tile_props.block_motion;

			map.GetTileProps(map_x+1, map_y, out tile_props);
			can_move_right = !tile_props.block_motion;

			map.GetTileProps(map_x, map_y -1, out tile_props);
			can_move_up = !tile_props.block_motion;

			map.GetTileProps(map_x, map_y +1, out tile_props);
			can_move_down = !tile_props.block_motion;

			uint left = ir.left.held;
			uint right = ir.right.held;
			uint up = ir.up.held;
			uint down = ir.down.held;

			// In MaximaMash levels with reversed controls, each held value is read from the
			// opposite key before anything else uses it.
			if (prec.play_mode == PlayMode.MaximaMash)
			if (prec.mmash_lvl_info.reverse_controls) {
				left = ir.right.held;
				right = ir.left.held;
				up = ir.down.held;
				down = ir.up.held;
			}

			// The count includes all four keys. With two or more held, the player must be within 2
			// units of the tile centre to turn; with one or none, the window widens to 7 and the
			// turn latch is cleared.
			float not_turning_dist = 2;
			int l_and_r_held = 0;

			if (left>0)
				l_and_r_held++;
			if (right>0)
				l_and_r_held++;
			if (up>0)
				l_and_r_held++;
			if (down>0)
				l_and_r_held++;

			if (l_and_r_held <=1) {
				not_turning_dist = 7;
				movement_axis_changed = false;
			}
			// Releasing every key drops speed to 0, so the next press accelerates from rest.
			if (l_and_r_held==0) {
				current_speed = 0;
			}

			// Offset of the player inside its tile. For example, with 16-wide tiles, map_x 3 and
			// `mat.x` 57, x is 9, one unit right of a half width of 8.
			x = mat.x - map_x* map.spritesheet_asset.sprite_width;
			y = mat.y - map_y* map.spritesheet_asset.sprite_height;
			// A turn is only considered near the tile centre. The latch blocks the opposite switch
			// until the player reaches a different tile or leaves the window.
			if (Math.Abs(x-map.spritesheet_asset.half_sprite_width) < not_turning_dist &&
			    Math.Abs(y-map.spritesheet_asset.half_sprite_height) < not_turning_dist) {
				if (map_x != prev_map_turn_intersection.x ||
				    map_y != prev_map_turn_intersection.y) {
					movement_axis_changed = false;
				}
				if (movement_axis_changed == false) {
					var prev_movement_axis = movement_axis;
					// A held key switches axis only when the neighbour it leads into is open. When
					// both keys of a pair are held, the second check decides.
					if (movement_axis == MovementAxis.Horz) {
						if (down>0)
							if (can_move_up)
								movement_axis = MovementAxis.Vert;
						if (up>0)
							if (can_move_down)
								movement_axis = MovementAxis.Vert;
					} else {
						if (left>0)
							if (can_move_left)
								movement_axis = MovementAxis.Horz;
						if (right>0)
							if (can_move_right)
								movement_axis = MovementAxis.Horz;
					}
					if (prev_movement_axis != movement_axis) {
						movement_axis_changed = true;
						prev_map_turn_intersection.x = map_x;
						prev_map_turn_intersection.y = map_y;
					}
				}
			} else {
				movement_axis_changed = false;
			}

			float move;
			float time_delta_floats = (float)time_delta;
			float speed_frames_per_second = prec.speed_acc;
			float speed_max = prec.speed_max;
			if (prec.state == PlayerState.Sheilding)
				speed_max = prec.speed_max_with_sheild;
			if (prec.play_mode == PlayMode.MaximaMash) {
				if (prec.mmash_lvl_info.player_2x_speed) {
					speed_max *= 2;
					speed_frames_per_second *=2;
				}
				if (prec.mmash_lvl_info.player_half_speed) {
					speed_max *= 0.5f;
					speed_frames_per_second *=0.5f;
				}
			}

			// The frame is split into time spent accelerating and time at top speed. With
			// `current_speed` 0, `speed_max` 0.1, `speed_acc` 0.001 and time_delta 16, the
			// acceleration time is min(100, 16) = 16. Move is then 0.001*256 = 0.256 and speed
			// becomes 0.016, with no time left over.
			float timethatgoesintoaccel = Math.Min(((float)(speed_max-current_speed))/speed_frames_per_second, time_delta_floats);
			timethatgoesintoaccel = Math.Max(timethatgoesintoaccel, 0);
			float timeremaining =  time_delta_floats-timethatgoesintoaccel;
			current_speed = Math.Min(current_speed, speed_max);
			move = (current_speed*timethatgoesintoaccel) + (speed_frames_per_second*(timethatgoesintoaccel*timethatgoesintoaccel));
			current_speed += timethatgoesintoaccel*speed_frames_per_second;
			current_speed = Math.Min(current_speed, speed_max);
			move +=  current_speed* timeremaining;

			// Left wins over right and down over up when both are held. The axis is only left as
			// it was, so turning happens solely in the intersection logic above.
			if (movement_axis==MovementAxis.Horz) {
				if (left>0) {
					// Moving left is allowed only if the player is not to the right of
					// `verboten_pos`. Example: with `verboten_pos.x` 100 and `mat.x` 110, left is
					// refused but right is allowed and ends the block.
					if (verboten_timer <= 0 || verboten_pos.x >= mat.x) {
						mat.x -= move;
						verboten_timer = 0;
						moved_dir = MoveDir.Left;
					}
					movement_axis = MovementAxis.Horz;
				} else
				if (right>0) {
					if (verboten_timer <= 0 || verboten_pos.x <= mat.x) {
						mat.x += move;
						verboten_timer = 0;
						moved_dir = MoveDir.Right;
					}
					movement_axis = MovementAxis.Horz;
				}
			} else {
				if (down>0) {
					if (verboten_timer <= 0 || verboten_pos.y >= mat.y) {
						mat.y -= move;
						verboten_timer = 0;
						moved_dir = MoveDir.Down;
					}
					movement_axis = MovementAxis.Vert;
				} else
				if (up>0) {
					if (verboten_timer <= 0 || verboten_pos.y <= mat.y) {
						mat.y += move;
						verboten_timer = 0;
						moved_dir = MoveDir.Up;
					}
					movement_axis = MovementAxis.Vert;
				}
			}

			// Offset is recomputed after the move but still relative to the tile the frame started
			// in.
			x = mat.x - map_x* map.spritesheet_asset.sprite_width;
			y = mat.y - map_y* map.spritesheet_asset.sprite_height;
			float x_low = map.spritesheet_asset.half_sprite_width;
			float x_high = map.spritesheet_asset.half_sprite_width;
			float y_low = map.spritesheet_asset.half_sprite_height;
			float y_high = map.spritesheet_asset.half_sprite_height;

			// Treating the cross-axis sides as blocked pulls the player back onto the corridor
			// centre line while moving along the other axis.
			if (movement_axis == MovementAxis.Vert) {
				can_move_left = false;
				can_move_right = false;
			}
			if (movement_axis == MovementAxis.Horz) {
				can_move_up = false;
				can_move_down = false;
			}

			float absorb_pwr = 1;

			// With `absorb_pwr` 1, any offset past the centre toward a blocked side is removed
			// completely. Example: half width 8 and x 9 with the right side blocked gives `mat.x`
			// += -1, back to centre.
			if (!can_move_left) {
				if (x < x_low) {
					mat.x += (x_low-x)*absorb_pwr;
				}
			}
			if (!can_move_right) {
				if (x > x_high) {
					mat.x += (x_high-x)*absorb_pwr;
				}
			}
			if (!can_move_up) {
				if (y < y_low) {
					mat.y += (y_low-y)*absorb_pwr;
				}
			}
			if (!can_move_down) {
				if (y > y_high) {
					mat.y += (y_high-y)*absorb_pwr;
				}
			}

			mat.z = 20;

			UpdateObjMatrix();
			colbox.UpdateRect();
			// Position and tile are published to the shared record from the new centre, after the
			// matrix and collision box are refreshed.
			prec.player_pos.Set(center);
			map.GetMapCoords(center, out prec.player_map_pos.vals[0], out prec.player_map_pos.vals[1]);

			// Set once the player's tile first differs from the entry tile; it is never cleared
			// here.
			if (!prec.player_entered_maze) {
				if (prec.player_map_pos.x != prec.entry_map_pos.x ||
				    prec.player_map_pos.y != prec.entry_map_pos.y)
				{
					prec.player_entered_maze=true;
				}
			}

			// Turn points are recorded only after the rescue, so the follower can walk the same
			// path.
			if (prec.play_mode == PlayMode.RescueRelish) {
				if (prec.rescue_relish_rescue_done) {
					if (moved_dir != prev_moved_dir) {
						turn_history.Insert(0, center.Clone());
					}
				}
			}
		}

		/// <summary>
		/// Throws a knife in the facing direction. The throw fails, with a fail sound and the
		/// power-up kept, if the next tile blocks motion or lies in the outer ring of the map. For
		/// a map 20 wide, only columns 1 to 18 pass.
		/// </summary>
		public void ThrowKnife()
		{
			string actor_name = null;
			int map_x;
			int map_y;
			map.GetMapCoords(center, out map_x, out map_y);
			switch (face_dir) {
			case MoveDir.Left:
				actor_name = "knife_left";
				map_x--;
				break;
			case MoveDir.Right:
				actor_name = "knife_right";
				map_x++;
				break;
			case MoveDir.Up:
				actor_name = "knife_up";
				map_y++;
				break;
			case MoveDir.Down:
				actor_name = "knife_down";
				map_y--;
				break;
			}
			if (string.IsNullOrEmpty (actor_name))
				return;
			TileProperties tile_props=null;
			map.GetTileProps(map_x, map_y, out tile_props);
			// The map bounds are checked after GetTileProps has already been called with the
			// neighbour coordinates.
			if (tile_props.block_motion ||
			    map_x<1 || map_y<1 ||
			    map_x > map.tilemap_asset.map.width-2 ||
			    map_y > map.tilemap_asset.map.height-2) {
				Engine.sound.SoundPlay (1, "throw_knife_fail", 0, GamePlay.Game.save_data.sfx_volume);
				return;
			}
			GameObject obj;
			Scene.CreateSceneActor (actor_name, out obj);
			var kobj = (ProjectileObject)obj;
			kobj.placed = true;
			kobj.mat.Trans (mat.x, mat.y, mat.z);
			// The z offset follows the dir the created actor carries: -1 for up, 2 otherwise.
			if (kobj.dir == MoveDir.Up) {
				kobj.z_pad = -1;
			} else {
				kobj.z_pad = 2;
			}
			kobj.mat.z += kobj.z_pad;
			// The power-up is used up only when a knife was actually spawned.
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "throw_knife", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Spawns one fireball 2 units out from the player in `fdir`, tagged with the shared weapon
		/// group. It returns false when the next tile blocks motion; unlike the knife, it has no
		/// map-border check.
		/// </summary>
		public bool CreateFireball(MoveDir fdir, uint weapon_group_id) {
			string actor_name = null;
			int map_x;
			int map_y;
			float fx = mat.x;
			float fy = mat.y;
			float offset = 2;
			map.GetMapCoords(center, out map_x, out map_y);
			switch (fdir) {
			case MoveDir.Left:
				actor_name = "fireball_left";
				map_x--;
				fx-=offset;
				break;
			case MoveDir.Right:
				actor_name = "fireball_right";
				map_x++;
				fx+=offset;
				break;
			case MoveDir.Up:
				actor_name = "fireball_up";
				map_y++;
				fy+=offset;
				break;
			case MoveDir.Down:
				actor_name = "fireball_down";
				map_y--;
				fy-=offset;
				break;
			}
			if (string.IsNullOrEmpty (actor_name))
				return false;
			TileProperties tile_props=null;
			map.GetTileProps(map_x, map_y, out tile_props);
			if (tile_props.block_motion) {
				return false;
			}
			GameObject obj;
			Scene.CreateSceneActor (actor_name, out obj);
			var kobj = (ProjectileObject)obj;
			kobj.placed = true;
			kobj.AddLight(false);
			kobj.mat.Trans (fx, fy, mat.z);
			if (kobj.dir == MoveDir.Up) {
				kobj.z_pad = -1;
			} else {
				kobj.z_pad = 2;
			}
			kobj.mat.z += kobj.z_pad;
			kobj.weapon_group_id = weapon_group_id;
			return true;
		}

		/// <summary>
		/// Fires two fireballs in opposite directions along the facing axis, both in one weapon
		/// group. Any face_dir other than up or down gives a left/right pair. The power-up is used
		/// up unless both sides are blocked.
		/// </summary>
		public void ThrowFireball()
		{
			// A group id is taken even when both fireballs end up blocked.
			uint wga_id = prec.GetNextWeaponGroupID();
			bool a;
			bool b;
			switch (face_dir) {
			case MoveDir.Up:
			case MoveDir.Down:
				a = CreateFireball (MoveDir.Up, wga_id);
				b = CreateFireball (MoveDir.Down, wga_id);
				break;
			case MoveDir.Left:
			case MoveDir.Right:
			default:
				a = CreateFireball (MoveDir.Right, wga_id);
				b = CreateFireball (MoveDir.Left, wga_id);
				break;
			}
			if (!a && !b) {
				Engine.sound.SoundPlay (1, "throw_knife_fail", 0, GamePlay.Game.save_data.sfx_volume);
				return;
			}
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "shoot_fireball", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Spawns a pumpkin bomb in the facing direction with no tile check, so it can't fail after
		/// the actor name is chosen. It is marked as player spawned and given a light.
		/// </summary>
		public void ThrowPbomb()
		{
			string actor_name = null;
			int map_x;
			int map_y;
			map.GetMapCoords(center, out map_x, out map_y);
			switch (face_dir) {
			case MoveDir.Left:
				actor_name = "ppbomb_left";
				break;
			case MoveDir.Right:
				actor_name = "ppbomb_right";
				break;
			case MoveDir.Up:
				actor_name = "ppbomb_up";
				break;
			case MoveDir.Down:
				actor_name = "ppbomb_down";
				break;
			}
			if (string.IsNullOrEmpty (actor_name))
				return;

			GameObject obj;
			Scene.CreateSceneActor (actor_name, out obj);
			var kobj = (PumpkinBombObject)obj;
			kobj.placed = true;
			kobj.mat.Trans (mat.x, mat.y, mat.z);
			kobj.player_spawned = true;
			if (kobj.dir == MoveDir.Up) {
				kobj.z_pad = -1;
			} else {
				kobj.z_pad = 2;
			}
			kobj.mat.z += kobj.z_pad;
			kobj.AddLight (true);

			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "throw_knife", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Throws an axe. A single `axe` actor is used and its direction is set from face_dir. The
		/// tile and border checks match ThrowKnife.
		/// </summary>
		public void ThrowAxe()
		{
			string actor_name = "axe";
			int map_x;
			int map_y;
			map.GetMapCoords(center, out map_x, out map_y);
			switch (face_dir) {
			case MoveDir.Left:
				map_x--;
				break;
			case MoveDir.Right:
				map_x++;
				break;
			case MoveDir.Up:
				map_y++;
				break;
			case MoveDir.Down:
				map_y--;
				break;
			}
			TileProperties tile_props=null;
			map.GetTileProps(map_x, map_y, out tile_props);
			if (tile_props.block_motion ||
				map_x<1 || map_y<1 ||
				map_x > map.tilemap_asset.map.width-2 ||
				map_y > map.tilemap_asset.map.height-2) {
				Engine.sound.SoundPlay (1, "throw_knife_fail", 0, GamePlay.Game.save_data.sfx_volume);
				return;
			}
			GameObject obj;
			Scene.CreateSceneActor (actor_name, out obj);
			var kobj = (ThrowingAxeObject)obj;
			kobj.placed = true;
			kobj.mat.Trans (mat.x, mat.y, mat.z);
			kobj.dir = face_dir;
			if (kobj.dir == MoveDir.Up) {
				kobj.z_pad = -1;
			} else {
				kobj.z_pad = 2;
			}
			kobj.mat.z += kobj.z_pad;
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "throw_axe", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Throws a boomerang. Like ThrowAxe, except only the blocking flag of the next tile is
		/// checked, not the map border.
		/// </summary>
		public void ThrowBoomerang()
		{
			string actor_name = "boomerang";
			int map_x;
			int map_y;
			map.GetMapCoords(center, out map_x, out map_y);
			switch (face_dir) {
			case MoveDir.Left:
				map_x--;
				break;
			case MoveDir.Right:
				map_x++;
				break;
			case MoveDir.Up:
				map_y++;
				break;
			case MoveDir.Down:
				map_y--;
				break;
			}
			TileProperties tile_props=null;
			map.GetTileProps(map_x, map_y, out tile_props);
			if (tile_props.block_motion) {
				Engine.sound.SoundPlay (1, "throw_knife_fail", 0, GamePlay.Game.save_data.sfx_volume);
				return;
			}
			GameObject obj;
			Scene.CreateSceneActor (actor_name, out obj);
			var kobj = (BoomerangObject)obj;
			kobj.placed = true;
			kobj.mat.Trans (mat.x, mat.y, mat.z);
			kobj.dir = face_dir;
			if (kobj.dir == MoveDir.Up) {
				kobj.z_pad = -1;
			} else {
				kobj.z_pad = 2;
			}
			kobj.mat.z += kobj.z_pad;
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "throw_boomerang", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Launches a magic ball from 6 units in front of the player at z 20 plus the z pad. It is
		/// never refused, so the power-up is always used up.
		/// </summary>
		public void FireMagicBall()
		{
			GameObject obj;
			Scene.CreateSceneActor ("magicball", out obj);
			var kobj = (MagicBallObject)obj;
			kobj.placed = true;
			kobj.mat.Trans (mat.x, mat.y, 20);
			kobj.speed = 0.11f;
			kobj.UpdateObjMatrix ();
			kobj.AddLight (false);
			kobj.face_dir = face_dir;
			float finger_width=6;
			switch (face_dir) {
			case MoveDir.Left:
				kobj.mat.x -= finger_width;
				break;
			case MoveDir.Right:
				kobj.mat.x += finger_width;
				break;
			case MoveDir.Down:
				kobj.mat.y -= finger_width;
				break;
			case MoveDir.Up:
				kobj.mat.y += finger_width;
				break;
			}
			switch (face_dir) {
			case MoveDir.Left:
			case MoveDir.Right:
			case MoveDir.Down:
				kobj.z_pad = 2;
				break;
			case MoveDir.Up:
				kobj.z_pad = -1;
				break;
			}
			kobj.mat.z+=kobj.z_pad;

			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "magicball_fire", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Spawns one lightning bolt 12 units from the player centre in `ldir`, 10 below the
		/// player's z. Any direction not listed is treated as left. The bolt copies this object's
		/// clock, and its first child collision box takes the `player_lightning_colbox` settings.
		/// </summary>
		public void FireLightning(MoveDir ldir, uint weapon_id) {
			var fx = center.x;
			var fy = center.y;
			float xoff = 12;
			switch (ldir) {
			case MoveDir.Left:
			default:
				fx-=xoff;
				break;
			case MoveDir.Right:
				fx+=xoff;
				break;
			case MoveDir.Up:
				fy+=xoff;
				break;
			case MoveDir.Down:
				fy-=xoff;
				break;
			}
			GameObject obj=null;
			LightningObject kobj = null;
			Scene.CreateSceneActor ("lightning", out obj);
			kobj = (LightningObject)obj;
			kobj.placed = true;
			kobj.mat.x = fx;
			kobj.mat.y = fy;
			kobj.mat.z = mat.z-10;
			kobj.dir = ldir;
			kobj.generation = 5;
			kobj.lifetime = 1000;
			kobj.growth_rate = 50;
			kobj.player_spawned = true;
			obj.clock = String.Copy (clock);
			kobj.weapon_group_id = weapon_id;

			CollisionBoxObject col_obj = null;
			if (kobj.FindKid (0, ref col_obj)) {
				col_obj.SetFromAsset ("player_lightning_colbox");
			}
		}

		/// <summary>
		/// Fires lightning in all four directions under one weapon group. It then freezes the
		/// player for 1000 and stops the walk animation so the player stands still while casting.
		/// </summary>
		public void ShootLightning()
		{
			var weapon_group_id = prec.GetNextWeaponGroupID();
			FireLightning(MoveDir.Left, weapon_group_id);
			FireLightning(MoveDir.Right, weapon_group_id);
			FireLightning(MoveDir.Up, weapon_group_id);
			FireLightning(MoveDir.Down, weapon_group_id);
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (127, "wizard_shoot_electricity", 0, GamePlay.Game.save_data.sfx_volume);
			frozen_timer = 1000;
			AnimationObject anim_obj = null;
			FindKid (0, ref anim_obj);
			if (anim_obj!=null)
				anim_obj.SetSpeed (0);
		}

		/// <summary>
		/// Drops a lit torch at the player's centre at z 10. If the actor can't be created, nothing
		/// changes and the power-up is kept.
		/// </summary>
		public void LightTorch()
		{
			GameObject obj;
			SpriteObject kobj=null;
			if (!Scene.CreateSceneActor ("lit_torch", out obj))
				return;
			kobj = (SpriteObject)obj;
			kobj.mat.Trans (center);
			kobj.mat.z = 10;
			if (kobj is GameSpriteObject)
				((GameSpriteObject)kobj).AddLight(true);
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay (1, "torch_light", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Saves the current image before switching to the shield animation, so PutDownSheild can
		/// restore the walking frame. Raising the shield also lifts any verboten block.
		/// </summary>
		public void PutUpSheild()
		{
			pre_sheild_image.Set (image);
			SetAnim ("player_sheild_stand", false, true);
			prec.state = GamePlay.PlayerState.Sheilding;
			Engine.sound.SoundPlay (1, "put_up_sheild", 0, GamePlay.Game.save_data.sfx_volume);
			verboten_timer = 0;
		}

		/// <summary>
		/// Undoes PutUpSheild. Loop calls it as soon as the action button is released while
		/// shielding.
		/// </summary>
		public void PutDownSheild()
		{
			image.Set (pre_sheild_image);
			AnimationObject obj = null;
			FindKid (0, ref obj);
			if (obj!=null)
				obj.ClearAnimation ();
			prec.state = GamePlay.PlayerState.Walking;
			Engine.sound.SoundPlay (1, "put_down_sheild", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Creates three clouds at y-4, y and y+4 around the player, each 5 above in z, jittered up
		/// to 3 units in x and randomly mirrored. It stops at the first cloud that can't be
		/// created.
		/// </summary>
		public void SpawnTeleportCloud()
		{
			GameObject obj=null;
			for (int x = 0; x < 3; x++)
			{
				if (!Scene.CreateSceneActor("teleport_cloud", out obj))
					return;
				SpriteObject kobj = (SpriteObject)obj;
				kobj.mat.Trans(this.mat.x, this.mat.y,this.mat.z +5);
				kobj.mat.y = this.mat.y - 4 + x * 4;
				kobj.mat.x += Engine.random.Rand(-3f,3f);

				kobj.image.flip_x = Engine.random.CoinFlip();
				kobj.clock = String.Copy(this.clock);
			}
		}

		/// <summary>
		/// Hides the player and turns off collision. After the 500 freeze the player can still move
		/// while hidden, until the teleport power-up is pressed again and StopTeleporting runs.
		/// </summary>
		public void StartTeleporting()
		{
			Engine.sound.SoundPlay (1, "wizard_appear", 0, GamePlay.Game.save_data.sfx_volume);
			hide = true;
			colbox.active = false;
			prec.teleporting = true;
			SpawnTeleportCloud();
			frozen_timer = 500;
		}

		/// <summary>
		/// Reappearing is delayed: `teleport_timer` of 300 runs out before the 500 freeze, so the
		/// player is visible again while still frozen for about 200 more.
		/// </summary>
		public void StopTeleporting()
		{
			GamePlay.Game.GetPlayerRecord(0);
			SpawnTeleportCloud ();
			teleport_timer = 300;
			frozen_timer = 500;
			Engine.sound.SoundPlay (1, "wizard_appear", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Creates a shield actor that circles this player at radius 7 and stores its id at
		/// `index`, so the Off methods and MagicSheildCheckUp can find it.
		/// </summary>
		public void CreateMagicSheild(int index)
		{
			GamePlay.Game.GetPlayerRecord(0);
			GameObject obj = null;

			Scene.CreateSceneActor ("magicsheild", out obj);
			magicsheild_ids [index] = obj.id;

			var sheild_obj = (MagicSheildObject)obj;
			sheild_obj.player_id = this.id;
			sheild_obj.radius = 7;
			sheild_obj.angle_speed = 0.03f;
		}

		/// <summary>
		/// At most one shield may be active; with one already on, it returns false and Loop keeps
		/// the power-up. Since the cap is 1, this method only ever fills slot 0.
		/// </summary>
		public bool MagicSheildOn(bool do_sound) {
			var prec = GamePlay.Game.GetPlayerRecord (0);
			if (prec.magicsheild_on_count >= 1)
				return false;
			CreateMagicSheild (prec.magicsheild_on_count);
			prec.magicsheild_on_count++;
			if (do_sound)
				Engine.sound.SoundPlay (1, "magicsheild_on", 0, GamePlay.Game.save_data.sfx_volume);
			return true;
		}

		/// <summary>
		/// Calls MagicSheildOff repeatedly until the count reaches 0. Each call removes the most
		/// recently added shield.
		/// </summary>
		public void MagicSheildAllOff(bool do_sound) {
			var prec = GamePlay.Game.GetPlayerRecord (0);
			while (prec.magicsheild_on_count > 0) {
				MagicSheildOff (do_sound);
			}
		}

		/// <summary>
		/// Removes the shield with the given object id. It swaps that id into the last active slot,
		/// then calls the bool overload, which always removes the last slot, so the active ids stay
		/// packed from index 0. An id that isn't found leaves everything unchanged.
		/// </summary>
		public void MagicSheildOff(uint magichsheild_id) {
			var prec = GamePlay.Game.GetPlayerRecord (0);
			if (prec.magicsheild_on_count <= 0)
				return;
			uint ms_id;
			int index = prec.magicsheild_on_count - 1;
			for (int i=0; i<prec.magicsheild_on_count; i++) {
				if (magicsheild_ids [i] == magichsheild_id) {
					ms_id = magicsheild_ids [index];
					magicsheild_ids [index] = magicsheild_ids [i];
					magicsheild_ids [i] = ms_id;
					MagicSheildOff (true);
					return;
				}
			}
		}

		/// <summary>
		/// Pops the last active shield: decrements the count, kills the object if it still exists
		/// and zeroes the slot.
		/// </summary>
		public void MagicSheildOff(bool do_sound) {
			if (prec.magicsheild_on_count <= 0)
				return;
			prec.magicsheild_on_count--;
			GameObject obj = null;
			GameObject.FindObject (magicsheild_ids [prec.magicsheild_on_count], ref obj);
			if (obj!=null)
				obj.Kill();
			magicsheild_ids [prec.magicsheild_on_count] = 0;
			if (do_sound)
				Engine.sound.SoundPlay (1, "magicsheild_off", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Recreates any active shield whose object can no longer be found, keeping the same slot.
		/// </summary>
		public void MagicSheildCheckUp() {
			if (prec.magicsheild_on_count <= 0)
				return;
			MagicSheildObject obj = null;
			for (int i = 0; i < prec.magicsheild_on_count; i++) {
				GameObject.FindObject (magicsheild_ids [i], ref obj);
				if (obj == null) {
					CreateMagicSheild (i);
				}
			}
		}

		/// <summary>
		/// Puffs dust at the player's position, low at z -28, drifting opposite to face_dir.
		/// </summary>
		public void MakeDustPoof() {
			GameObject obj;
			Scene.CreateSceneActor ("dust_plume", out obj);
			var kobj = (DustPoofObject)obj;
			kobj.mat.Trans(mat.x, mat.y, -28f);
			kobj.speed = 0.035f;
			switch (face_dir) {
			case MoveDir.Left:
				kobj.dir = MoveDir.Right;
				break;
			case MoveDir.Right:
				kobj.dir = MoveDir.Left;
				break;
			case MoveDir.Up:
				kobj.dir = MoveDir.Down;
				break;
			case MoveDir.Down:
				kobj.dir = MoveDir.Up;
				break;
			}
		}

		/// <summary>
		/// Fires an ice blast in the facing direction with the same tile and border rules as
		/// ThrowKnife. It also picks the disappear actor that matches the direction for when the
		/// blast hits a wall.
		/// </summary>
		public void FireIceBlast()
		{
			GameObject obj=null;
			IceBlastObject kobj=null;
			int map_x;
			int map_y;
			TileProperties tile_props=null;

			map.GetMapCoords(center, out map_x, out map_y);
			switch (face_dir) {
			case MoveDir.Left:
				map_x-= 1;
				break;
			case MoveDir.Right:
				map_x+=1;
				break;
			case MoveDir.Up:
				map_y+=1;
				break;
			case MoveDir.Down:
				map_y-=1;
				break;
			}
			map.GetTileProps(map_x, map_y, out tile_props);
			if (tile_props.block_motion ||
				map_x<1 || map_y<1 ||
				map_x > map.tilemap_asset.map.width-2 ||
				map_y > map.tilemap_asset.map.height-2) {
				Engine.sound.SoundPlay (1, "throw_knife_fail", 0, GamePlay.Game.save_data.sfx_volume);
				return;
			}
			// If the actor can't be created it returns silently: no fail sound, and the power-up
			// is kept.
			if (!Scene.CreateSceneActor("iceblast", out obj))
				return;
			kobj = (IceBlastObject)obj;
			kobj.placed = true;
			kobj.AddLight(false);
			kobj.dir = face_dir;
			kobj.mat.Trans(mat.x, mat.y, mat.z);
			if (kobj.dir == MoveDir.Up) {
				kobj.z_pad = -1;
			} else {
				kobj.z_pad = 2;
			}
			kobj.mat.z += kobj.z_pad;
			kobj.dflt_hit_wall_z = 15;
			switch (kobj.dir) {
			case MoveDir.Right:
				kobj.hit_wall_actor = "iceblast_right_disappear";
				break;
			case MoveDir.Left:
				kobj.hit_wall_actor = "iceblast_left_disappear";
				break;
			case MoveDir.Up:
				kobj.hit_wall_actor = "iceblast_up_disappear";
				break;
			case MoveDir.Down:
				kobj.hit_wall_actor = "iceblast_down_disappear";
				break;
			}			
			Engine.sound.SoundPlay(1, "shoot_iceball", 0, GamePlay.Game.save_data.sfx_volume);
			prec.current_powerup = PowerUpType.None;
		}

		/// <summary>
		/// Spawns four blasts spaced evenly around the player, at start angles 0, 1.57, 3.14 and
		/// 4.71. Each grows from radius 4 to 140 over 2000 while the player is frozen. If any spawn
		/// fails, it returns with the freeze at 2000 and the power-up kept.
		/// </summary>
		public void FireMagicBlast() {
			GameObject obj = null;
			MagicBlastObject kobj = null;
			int blast_count = 4;
			frozen_timer = 2000;
			for (int i=0; i< blast_count; i++) {
				if (!Scene.CreateSceneActor("magicblast", out obj))
					return;
				kobj = (MagicBlastObject)obj;
				kobj.placed = true;
				kobj.AddLight(false);
				kobj.player_id = this.id;
				kobj.radius_start= 4;
				kobj.radius_stop = 140;
				// 6.28 is used for a full turn in radians, so i/4 of it spaces the four blasts a
				// quarter turn apart.
				kobj.angle_start = 6.28f * ((float)i/(float)blast_count);
				kobj.angle_speed = 0.0075f;
				kobj.radius_time = frozen_timer;
			}
			AnimationObject anim_obj = null;
			FindKid (0, ref anim_obj);
			if (anim_obj!=null)
				anim_obj.SetSpeed (0);
			Engine.sound.SoundPlay (1, "magicblast_fire", 0, GamePlay.Game.save_data.sfx_volume);
			//make the character stop while the player blasts from his fingers.
			frozen_timer = frozen_timer-250;
			prec.current_powerup = PowerUpType.None;
		}

		/// <summary>
		/// Stops the super light and switches off the `player_superlight` light if it exists in the
		/// scene.
		/// </summary>
		public void SuperLightOff() {
			super_light_time = 0;
			super_light_on = false;
			PointLightObject obj = null;
			Scene.FindSceneActor<PointLightObject>("player_superlight", ref obj);
			if (obj ==null)
				return;
			obj.off = true;
		}

		/// <summary>
		/// Only starts the timer; SuperLightUpdate finds the light and drives its radius on later
		/// frames.
		/// </summary>
		public void SuperLightOn() {
			super_light_time = 0;
			super_light_on = true;
			Engine.sound.SoundPlay (1, "superlight_cast", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Grows the light radius from 4 to 300 over the first 1500, then shrinks it back to 4 over
		/// the next 8500 and switches it off. At 750, dtp is 0.5; at 5750, (5750-1500)/8500 is also
		/// 0.5 on the shrinking ramp. While the light can't be found, time doesn't advance.
		/// </summary>
		public void SuperLightUpdate(uint time_delta) {
			int delay = 1500;
			int dim_time = 8500;
			float star_size=300, end_size=4;
			if (!super_light_on)
				return;
			PointLightObject obj = null;
			Scene.FindSceneActor<PointLightObject>("player_superlight", ref obj);
			if (obj ==null)
				return;
			super_light_time += time_delta;
			float dtp;
			if (super_light_time < delay) {
				dtp = (float)super_light_time / delay;
				obj.falloff_radius = MathHelpers.LinearInterp (end_size, star_size, dtp);
				obj.off = false;
			} else {
				dtp = ((float)(super_light_time - delay))/dim_time;
				if (dtp > 1) {
					dtp = 1;
					super_light_on = false;
					obj.off = true;
				}
				obj.falloff_radius = MathHelpers.LinearInterp (star_size, end_size, dtp);
			}
		}

		/// <summary>
		/// Starts the hourglass freeze for `conf.hourglass_max_time`. The first tick sound comes
		/// after 500 and the stop sound 500 before the end. The looping ambient sound starts silent
		/// and fades up to the sfx volume over 500.
		/// </summary>
		public void FreezeTimeOn()
		{
			prec.hourglass_timer = GamePlay.Game.conf.hourglass_max_time;
			prec.hourglass_off_sound_timer = prec.hourglass_timer - 500;
			prec.hourglass_ping_sound_timer = 500;
			prec.hourglass_pings = 0;
			Engine.sound.SoundPlay (0x3FE00000u, "hourglass_start", 0, GamePlay.Game.save_data.sfx_volume);
			Engine.sound.SoundPlay (0x3FE00000u, "hourglass_ambient", 0, 0, 0f, true);
			Engine.sound.SoundSetVol ("hourglass_ambient", GamePlay.Game.save_data.sfx_volume, 500);
			Engine.triggers.SetTrigger ("new_hourglass_timer");
		}

		/// <summary>
		/// Ends the freeze: clears the hourglass timers, restores the `monster` clock speed to 1
		/// and stops every sound on the channel mask used by FreezeTimeOn.
		/// </summary>
		public void FreezeTimeOff()
		{
			prec = Game.GetPlayerRecord (0);
			prec.hourglass_timer = 0;
			prec.hourglass_ping_sound_timer = 0;
			prec.hourglass_off_sound_timer = 0;
			Engine.clocks.SetSpeed ("monster", 1);
			Engine.sound.SoundStopByChannelMask (0x3FE00000u);
		}

		/// <summary>
		/// Runs only from the end of Loop, so the hourglass doesn't count down while the player is
		/// frozen, dying or paused. The monster clock is set to 0 on every counting frame. Example
		/// with a 10000 total: ticks at 500, 1500 and so on, with the stop sound at 9500.
		/// </summary>
		public void FreezeTimeLoop(uint time_delta)
		{
			if (prec.hourglass_timer > 0) {
				prec.hourglass_timer -= (int)time_delta;
				Engine.clocks.SetSpeed ("monster", 0);
				if (prec.hourglass_timer > 0) {
					prec.hourglass_ping_sound_timer -= (int)time_delta;
					if (prec.hourglass_ping_sound_timer <= 0) {
						Engine.sound.SoundPlay (1<<6, "hourglass_ping", 0, GamePlay.Game.save_data.sfx_volume);
						prec.hourglass_ping_sound_timer = 1000;
						prec.hourglass_pings++;
					} 
					prec.hourglass_off_sound_timer-=(int)time_delta;
					if (prec.hourglass_off_sound_timer <=0) {
						// A very large value so the stop sound and fade-out don't repeat before
						// the timer ends.
						prec.hourglass_off_sound_timer = 1000000;
						Engine.sound.SoundPlay (0x3FE00000u, "hourglass_stop", 0, GamePlay.Game.save_data.sfx_volume);
						Engine.sound.SoundSetVol("hourglass_ambient", 0, 500);
					}
				} else {
					FreezeTimeOff ();
    			}
			}
		}

		/// <summary>
		/// Spawns the armour overlay and remembers its id so ArmourLoop can find it each frame.
		/// </summary>
		public void CreateArmour()
		{
			GameObject obj;
			Scene.CreateSceneActor ("player_armour", out obj);
			if (obj != null)
				armour_id = obj.id;
		}

		/// <summary>
		/// While armour is worn, it keeps an overlay sprite 1 above the player in z, copying the
		/// player's matrix, column, visibility and upside-down flip, and recreates the overlay if
		/// it has gone. The row is picked by character: above 7 gives 11, 4 to 7 gives 13, and 0 to
		/// 3 gives 12. Without armour, it kills the overlay and resets the id.
		/// </summary>
		public void ArmourLoop() {
			if (prec.wearing_armour) {
				SpriteObject armour_obj = null;
				GameObject.FindObject (armour_id, ref armour_obj);
				if (armour_obj == null) {
					CreateArmour ();
					GameObject.FindObject (armour_id, ref armour_obj);
				}
				if (armour_obj == null)
					return;
				armour_obj.mat.Set (mat);
				armour_obj.mat.z += 1;
				armour_obj.UpdateObjMatrix ();
				armour_obj.image.colomn = this.image.colomn;
				if (prec.character > 7)
					armour_obj.image.row = 11;
				else if (prec.character > 3)
					armour_obj.image.row = 13;
				else
					armour_obj.image.row = 12;
				armour_obj.hide = this.hide;
				if (prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.upsidedown_player) {
					armour_obj.image.flip_y = true;
				} else {
					armour_obj.image.flip_y = false;
				}
			} else {
				GameObject armour_obj = null;
				if (armour_id > 0)
					if (GameObject.FindObject (armour_id, ref armour_obj)) {
						armour_obj.Kill ();
						armour_id = 0;
					}
			}
		}

		public void MainLightUpdate(uint time_delta) {
		}

		/// <summary>
		/// Moves to the next power-up and shows its icon floating above the player.
		/// </summary>
		public void SwitchPowerUp() {
			prec.current_powerup = PowerUpObject.RotatePowerup (prec.current_powerup);
			GamePlay.Game.CreateFloatingPowerupIcon (prec.current_powerup, -4, 10, this);
			Engine.sound.SoundPlay (32, "pickup_powerup", 0, GamePlay.Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Bag-of-holding cycling: every 1000 to 3000 the current power-up rotates. It pauses while
		/// frozen, teleporting or holding the action button. With no power-up, the countdown is
		/// capped at 1000 so an item appears within that time.
		/// </summary>
		public void PowerUpSwitchLoop (uint time_delta) {
			if (prec == null || ir == null)
				return;
			if (frozen_timer > 0)
				return;
			if (ir.action.held > 0)
				return;
			if (prec.teleporting)
				return;
			if (prec.current_powerup == PowerUpType.None)
				if (next_powerup_switch > 1000)
					next_powerup_switch = 1000;
			next_powerup_switch -= (int)time_delta;
			if (next_powerup_switch <= 0) {
				next_powerup_switch = Engine.random.Rand(1000, 3000);
				SwitchPowerUp ();
			}
		}

		/// <summary>
		/// Per-frame update; the order of steps is what lets early returns skip later work.
		/// </summary>
		public override void Loop (uint time_delta)
		{
			base.Loop (time_delta);
			// Checked every frame, so the player light is added on the first Loop and again
			// whenever `light_id` returns to 0.
			if (light_id == 0)
				AddLight (true);
			// Sprite row follows the current character, so a character switch shows on the same
			// frame.
			prec = Game.GetPlayerRecord(0);
			image.row = prec.character;

			if (prec.play_mode == PlayMode.MaximaMash) {
				if (prec.mmash_lvl_info.player_character_switching) {
					next_character_switch -= (int)time_delta;
					if (next_character_switch <= 0) {
						prec.RotateCharacter();
						next_character_switch = Engine.random.Rand(2000, 6000);
					}
				}
			}
			if (prec.play_mode == PlayMode.MaximaMash) {
				if (prec.mmash_lvl_info.bag_of_holding) {
					PowerUpSwitchLoop (time_delta);
				}
			}
			if (prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.upsidedown_player) {
				image.flip_y = true;
			} else {
				image.flip_y = false;
			}
			// While dying, nothing else runs until the fade-out reports done. Then the player
			// respawns at the entry position and direction, the fade-in is triggered and the
			// player is visible and collidable again.
			if (prec.state == PlayerState.Dying) {
				if (Engine.triggers.CheckTrigger("fade_done")) {
					Engine.triggers.ClearTrigger("fade_out");
					Engine.triggers.ClearTrigger("fade_done");
					Engine.triggers.SetTrigger("fade_in");
					prec.state = GamePlay.PlayerState.Walking;
					colbox.active=true;
					mat.Trans(prec.entry_pos);
					UpdateObjMatrix();
					face_dir = prec.entry_dir;
					this.SetAnim(walk_animations[face_dir], true, true);
					hide = false;
				} else {
					return;
				}
			}
			// Any of these triggers halts the player entirely for the frame, including timers, the
			// follower, the hourglass and the armour.
			if (Engine.triggers.CheckTrigger ("paused"))
				return;
			if (Engine.triggers.CheckTrigger ("fade_out"))
				return;
			if (Engine.triggers.CheckTrigger ("player_pause"))
				return;
			if (Engine.triggers.CheckTrigger ("save_error_on")) {
				return;
			}

			MainLightUpdate (time_delta);
			SuperLightUpdate (time_delta);

			if (verboten_timer > 0)
				verboten_timer -= (int)time_delta;

			// The teleport timer runs before the frozen check, so the player reappears even while
			// still frozen.
			if (teleport_timer > 0)
			{
				teleport_timer -= (int)time_delta;
				if (teleport_timer <=0)
				{
					hide=false;
					colbox.active=true;
					prec.teleporting=false;
					prec.current_powerup = PowerUpType.None;
					teleport_timer=0;
				}
			}

			if (frozen_timer > 0)
				frozen_timer -= (int)time_delta;

			// While frozen, the player is kept at z 20 and the follower keeps closing in, but no
			// input is read.
			if (frozen_timer > 0)
			{
				mat.z = 20;
				UpdateObjMatrix();
				if (prec.play_mode==PlayMode.RescueRelish) {
					if (prec.rescue_relish_rescue_done) {
						UpdateFollower (time_delta);
					}
				}
				return;
			}

			// Taken from player 0's input only once; later frames reuse the same record.
			if (ir == null)
				ir = Engine.input.game_input.player_input [0];
			// Walking moves the player and drives the walk animation; a shielding or dead player
			// skips this. Shield movement is handled in the second switch below.
			switch (prec.state) {
			case PlayerState.Sheilding:
			case PlayerState.Dead:
				break;
			case PlayerState.Walking:
			case PlayerState.Dying:
			default:
				UpdatePos (time_delta);
				AnimationObject anim_obj = null;
				FindKid (0, ref anim_obj);
				if (anim_obj != null) {
					if (ir.down.held > 0 || ir.up.held > 0 || ir.left.held > 0 || ir.right.held > 0) {
						anim_obj.SetSpeed (1);
						if (prec.play_mode==PlayMode.MaximaMash) {
							if (prec.mmash_lvl_info.player_2x_speed) {
								anim_obj.SetSpeed (2);
							}
							if (prec.mmash_lvl_info.player_half_speed) {
								anim_obj.SetSpeed (0.75f);
							}
						}
					}
					else
						anim_obj.SetSpeed (0);

					// On the horizontal axis left/right decide facing first, on the vertical axis
					// down/up. Raw input is used, and with no key held the previous facing is
					// kept.
					if (movement_axis == MovementAxis.Horz) {
						if (ir.left.held > 0) {
							face_dir = MoveDir.Left;
						}
						else
						if (ir.right.held > 0) {
							face_dir = MoveDir.Right;
						}
						else
						if (ir.down.held > 0) {
							face_dir = MoveDir.Down;
						}
						else
						if (ir.up.held > 0) {
							face_dir = MoveDir.Up;
						}
					} else {
						if (ir.down.held > 0) {
							face_dir = MoveDir.Down;
						}
						else
						if (ir.up.held > 0) {
							face_dir = MoveDir.Up;
						}
						else
						if (ir.left.held > 0) {
							face_dir = MoveDir.Left;
						}
						else
						if (ir.right.held > 0) {
							face_dir = MoveDir.Right;
						}
					}

					// With reversed controls, facing is computed from the raw keys and then
					// flipped, so it matches the swapped movement from UpdatePos.
					if (prec.play_mode==PlayMode.MaximaMash) {
						if (prec.mmash_lvl_info.reverse_controls) {
							if (ir.down.held > 0 || ir.up.held > 0 || ir.left.held > 0 || ir.right.held > 0) {
								face_dir = GamePlay.Game.FlipDir (face_dir);
							}
						}
					}
					// Moonwalking only reverses the animation; face_dir, used for aiming
					// power-ups, stays as it is.
					MoveDir anim_dir = face_dir;
					if (prec.play_mode==PlayMode.MaximaMash) {
						if (prec.mmash_lvl_info.player_moonwalks) {
							anim_dir = GamePlay.Game.FlipDir (face_dir);
						}
					}
					SetAnim (walk_animations[anim_dir], true, true);
				}
				break;
			}

			// While shielding, the player moves at the shield speed cap. The shield stays up only
			// as long as the action button is held.
			switch (prec.state) {
				case PlayerState.Sheilding:
					{
						UpdatePos (time_delta);
						if (ir.down.held > 0 || ir.up.held > 0 || ir.left.held > 0 || ir.right.held > 0) {
							SetAnim ("player_sheild_walk", true, false);
							AnimationObject anim_obj = null;
							FindKid (0, ref anim_obj);
							if (anim_obj != null)
								anim_obj.SetSpeed (1);
						} else {
							SetAnim ("player_sheild_stand", false, false);
						}
						if (ir.action.held == 0)
							PutDownSheild ();
						break;
					}
			}

			// A fresh action press uses the current power-up. Shield, teleport, magic shield and
			// armour presses may leave it in place; the others listed are used up when their
			// effect succeeds.
			if (ir.action.pressed > 0) {
					var prev_powerup = prec.current_powerup;
					switch (prec.current_powerup) {
					case PowerUpType.Knife:
						ThrowKnife ();
						break;
					case PowerUpType.Sheild:
						if (prec.state != PlayerState.Sheilding) {
							PutUpSheild ();
						}
					break;
					case PowerUpType.Torch:
						LightTorch ();
						break;
					case PowerUpType.Fireball:
						ThrowFireball ();
						break;
					case PowerUpType.Lightning:
						ShootLightning ();
						break;
					case PowerUpType.Teleport:
						if (prec.teleporting)
						{
							StopTeleporting();
						} else
						{
							StartTeleporting();
						}
						break;
					case PowerUpType.Pbomb:
						ThrowPbomb();
						break;
					case PowerUpType.Axe:
						ThrowAxe();
						break;
					case PowerUpType.MagicBall:
						FireMagicBall();
						break;
					case PowerUpType.MagicBlast:
						FireMagicBlast();
						break;
					case PowerUpType.SuperLight:
						SuperLightOn();
						prec.current_powerup = PowerUpType.None;
						break;
					case PowerUpType.MagicSheild:
						if (MagicSheildOn (true)) {
							prec.current_powerup = PowerUpType.None;
						}
						break;
					case PowerUpType.IceBlast:
						FireIceBlast();
						break;
					case PowerUpType.Armour:
						if (!prec.wearing_armour) {
							prec.wearing_armour = true;
							Engine.sound.SoundPlay(1, "armour_on", 0, GamePlay.Game.save_data.sfx_volume);
							prec.current_powerup = PowerUpType.None;
						}
						break;
					case PowerUpType.FreezeTimeSpell:
						FreezeTimeOn(); 
						prec.current_powerup = PowerUpType.None;
						break;
					case PowerUpType.EspSpell:
						// The ESP spell is used up even when a MaximaMash level with no exit stops
						// it from taking effect.
						if (prec.play_mode != PlayMode.MaximaMash || !prec.mmash_lvl_info.no_exit) {
							prec.esp_timer = GamePlay.Game.conf.esp_total_time;
							Engine.sound.SoundPlay (1<<6, "esp_cast", 0, GamePlay.Game.save_data.sfx_volume);
						}
						prec.current_powerup = PowerUpType.None;
						break;
					}
					// Use-item progress is counted only when this press emptied a non-armour
					// power-up slot. A teleport, emptied later by the timer, isn't counted here.
					if (prev_powerup != PowerUpType.None)
					if (prec.current_powerup == PowerUpType.None)
					if (prev_powerup != PowerUpType.Armour) {
						GamePlay.Game.achievements.UpdateProgress_UseItem (GamePlay.Game.save_data.ap, prec, prev_powerup);
					}
			}

			if (prec.play_mode==PlayMode.RescueRelish) {
				if (prec.rescue_relish_rescue_done) {
					UpdateFollower (time_delta);
				}
			}

			FreezeTimeLoop (time_delta);
			ArmourLoop ();
		}

		/// <summary>
		/// Spawns the follower and uses the rescued character as its sprite row.
		/// </summary>
		public void CreateFollower()
		{
			GameObject obj;
			Scene.CreateSceneActor ("player_follower", out obj);
			if (obj != null) {
				follower_id = obj.id;
				GameSpriteObject gso = (GameSpriteObject)obj;
				gso.image.row = prec.rescue_relish_current_character;
			}
		}

		/// <summary>
		/// Walks `dist` units back along the player's trail, starting at the floored centre and
		/// following `turn_history` from newest to oldest with Manhattan step lengths. Example:
		/// centre (100,50), history [(90,50),(90,30)], dist 15. The first step of 10 leaves 5. The
		/// second segment is 20 long, so dtp is 0.25 and the follower faces up. If the history runs
		/// out, the result is the last point reached and the facing falls back to face_dir.
		/// </summary>
		public void GetCoordsFromHistory(float dist, Vec3 result, out int history_index, out MoveDir follower_face_dir) {
			test.Set(center);
			test.Floor ();

			dist = (float)Math.Ceiling (dist);
			follower_face_dir = MoveDir.Dir_Count;
			int hit_idx=0;
			for (; hit_idx < turn_history.Count; hit_idx++) {
				float dx;
				float dy;
				float step_dist;
				Vec3 history_node;
				history_node = turn_history [hit_idx];
				dx = Math.Abs (test.x - history_node.x);
				dy = Math.Abs (test.y - history_node.y);
				step_dist = dx + dy;

				if (step_dist < dist) {
					dist -= step_dist;
					test.Set (history_node);
				} else {
					// Facing is the direction from the older point toward the newer one, which is
					// the way the follower walks along that segment.
					if (test.x > history_node.x)
						follower_face_dir = MoveDir.Right;
					else
					if (test.x < history_node.x)
						follower_face_dir = MoveDir.Left;
					else
					if (test.y < history_node.y)
						follower_face_dir = MoveDir.Down;
					else
					if (test.y > history_node.y)
						follower_face_dir = MoveDir.Up;
					float dtp = dist / step_dist;
					test.x = MathHelpers.LinearInterp (test.x, history_node.x, dtp);
					test.y = MathHelpers.LinearInterp (test.y, history_node.y, dtp);
					break;
				}
			}
			if (follower_face_dir == MoveDir.Dir_Count)
				follower_face_dir = face_dir;

			// Index of the segment where the walk stopped, or the history count if it ran out.
			// UpdateFollower keeps two entries past it.
			history_index = hit_idx;
			result.Set(test);
		}

		/// <summary>
		/// Places the follower `follower_dist` along the trail and sets its facing and animation,
		/// creating the follower if it can't be found. Standing still shrinks the distance by 0.075
		/// per unit of time, so after 100 it drops by 7.5. Moving adds the whole-unit distance
		/// moved. The result is clamped to 5..17.
		/// </summary>
		public void UpdateFollower(uint time_delta)
		{
			float closest_dist= 5;
			float farthest_dist = 17;
			GameSpriteObject obj = null;
			GameObject.FindObject (follower_id, ref obj);
			if (obj == null) {
				CreateFollower ();
				GameObject.FindObject (follower_id, ref obj);
			}
			if (obj == null)
				return;
			obj.placed = true;
			float dist_moved = Math.Abs (center.x - prev_x) + Math.Abs (center.y - prev_y);
			if (dist_moved == 0) {
				follower_dist -= (follower_speed*time_delta);
			} else {
				// Floor both the distance and the positions so the follower's offset advances in
				// whole units and the trail lookup lands on consistent points.
				follower_dist = (float)Math.Floor (follower_dist);
				dist_moved = Math.Abs ((float)Math.Floor (center.x) - (float)Math.Floor(prev_x)) + 
						Math.Abs ((float)Math.Floor (center.y) - (float)Math.Floor(prev_y));

				if (dist_moved > 0) {
					follower_dist = follower_dist + dist_moved;
				}
			}
			prev_x = center.x;
			prev_y = center.y;

			follower_dist = Math.Max (closest_dist, follower_dist);
			follower_dist = Math.Min (follower_dist, farthest_dist);

			int history_idx;
			MoveDir follower_face_dir;
			GetCoordsFromHistory (follower_dist, test3, out history_idx, out follower_face_dir);
			if (obj.mat.x != test3.x) {
				obj.mat.x = test3.x;
			}
			obj.mat.Trans(test3);
			// A follower with a lower y than the player gets a z just above the player's,
			// otherwise just below, so the two sprites never share one z.
			if (obj.mat.y < Math.Floor (center.y))
				obj.mat.z = center.z + 0.01f;
			else
				obj.mat.z = center.z - 0.01f;
			obj.UpdateObjMatrix();
			if (obj.colbox != null)
				obj.colbox.UpdateRect();

			// History older than two entries past the follower's segment can't be reached within
			// the 17 cap from this point, so it is dropped to keep the list short.
			int br_idx=history_idx+2;
			if (br_idx < turn_history.Count) {
				turn_history.RemoveRange (br_idx, turn_history.Count - br_idx);
			}

			AnimationObject anim_obj = null;
			obj.FindKid (0, ref anim_obj);
			if (anim_obj != null) {
				// At the closest distance the follower stands still, so its walk animation is
				// stopped.
				if (follower_dist <= closest_dist)
					anim_obj.SetSpeed (0);
				else
					anim_obj.SetSpeed (1);
				if (follower_face_dir != MoveDir.Dir_Count)
					obj.SetAnim (walk_animations [follower_face_dir], true, true);
			}
		}
	}
}
