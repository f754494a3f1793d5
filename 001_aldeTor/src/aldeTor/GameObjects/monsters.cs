/*
 * Implements maze monsters as sprite objects updated once per frame through Loop. MonsterObject
 * sets the draw depth for live or dead monsters and can reverse direction. WandererObject moves
 * along its facing and snaps to tile centres; at a centre or a wall it picks a new open direction,
 * optionally steering toward player 0 or its start tile. The torch variant reuses that movement
 * with its own two-frame animation. DragonObject paces horizontally, pausing at walls and firing
 * fireballs at even columns, while BlueDragonObject stands still and spawns rightward iceballs on
 * a timer, with rates taken from player 0's record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Scenes;
using aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class MonsterObject : GameSpriteObject
{
	public MoveDir dir;
	public float speed;
	public bool is_dead;
	public float dead_z;

	public MonsterObject()
	{
		is_dead = false;
		// Dead monsters are drawn at this depth instead of the live depth of 20 set in Loop.
		dead_z = -10f;
	}

	public override void Loop(uint time_delta)
	{
		base.Loop(time_delta);

		if (is_dead)
		{
			mat.z = dead_z;
		}
		else
		{
			mat.z = 20f;
		}
	}

	public void TurnAround()
	{
		switch (dir)
		{
			case MoveDir.Left:
				dir = MoveDir.Right;
			break;

			case MoveDir.Right:
				dir = MoveDir.Left;
			break;

			case MoveDir.Down:
				dir = MoveDir.Up;
			break;

			case MoveDir.Up:
				dir = MoveDir.Down;
			break;
		}
	}

	/// <summary>
	/// Reverses only when pos lies ahead in the current direction, e.g. facing Left with pos.x
	/// below center.x; a point behind leaves dir unchanged.
	/// </summary>
	public void TurnAwayFrom(Vec3 pos)
	{
		switch (dir)
		{
			case MoveDir.Left:
				if (pos.x < center.x)
				{
					dir = MoveDir.Right;
				}
			break;

			case MoveDir.Right:
				if (pos.x > center.x)
				{
					dir = MoveDir.Left;
				}
			break;

			case MoveDir.Down:
				if (pos.y < center.y)
				{
					dir = MoveDir.Up;
				}
			break;

			case MoveDir.Up:
				if (pos.y > center.y)
				{
					dir = MoveDir.Down;
				}
			break;
		}

	}

}

public class WandererObject : MonsterObject
{
	/// <summary>
	/// Weight out of 1000 for steering toward a target at a junction; 0 disables steering.
	/// </summary>
	public int smarts;
	/// <summary>
	/// When true the steering target is placed_map_pos instead of player 0's map position.
	/// </summary>
	public bool seek_start_place;
	public Dictionary<MoveDir, string> walk_animations;
	public string die_sound;
	public string treasure_drop_low;
	public string treasure_drop_high;
	public int treasure_drop_high_odds;
	/// <summary>
	/// Added to the animation column after the direction offset, moving the walk frames to other
	/// columns of the sheet.
	/// </summary>
	public int colomn_shift;
	public SpriteImage die_image;
	public bool is_iceball;
	public bool force_turn_only;
	public bool die_on_dead_end;
	public int animate_speed_mod;
	public int animate_speed_div;
	
	public WandererObject()
	{
		walk_animations = new Dictionary<MoveDir, string>();
		treasure_drop_low = "small_coin";
		treasure_drop_high = "large_coin";
		treasure_drop_high_odds = 300;
		die_image = new SpriteImage();

		// With 400 and 200, Animate yields frame (total_time % 400) / 200, so frame 0 for the
		// first half of each cycle and frame 1 for the second.
		animate_speed_mod = 400;
		animate_speed_div = animate_speed_mod/2;
	}
	
	public override void Loop(uint time_delta)
	{
		base.Loop(time_delta);

		if (is_dead)
		{
			return;
		}

		// While the paused trigger is set the wanderer neither moves nor refreshes its matrix or
		// collision box.
		if (Engine.triggers.CheckTrigger("paused"))
		{
			return;
		}	

		PlayerRecord player = Game.GetPlayerRecord(0);

		if (frozen == false)
		{
			Wander(time_delta);
		}
		else if (frozen == true)
		{
			// Frozen wanderers skip Wander entirely, so they neither move nor animate, and show
			// one fixed frame.
			image.Set(8, 8, false, false);
		}

		// Runs after movement so the drawn position and collision rectangle follow this frame's
		// changes to mat.
		UpdateObjMatrix();
		colbox.UpdateRect();
	}

	//.............................................................
	//main logic for monsters that wander
	public void Wander(uint time_delta)
	{
		// Movement needs a placement and a map; without either the wanderer stays still and is not
		// animated.
		if (placed == false)
		{	
			return;
		}	
	
		if (map == null)
		{
			return;
		}

		int map_pos_x;
		int map_pos_y;

		// The tile is read from center before moving, so every tile test below uses the tile the
		// wanderer occupied at the start of the frame.
		map.GetMapCoords(center, out map_pos_x, out map_pos_y);

		float map_x_pixel_offset;
		float map_y_pixel_offset;

		bool force_turn = false;

		switch (dir)
		{
			case MoveDir.Left:
				mat.x -= (float)time_delta * speed;
			break;

			case MoveDir.Right:
				mat.x += (float)time_delta * speed;
			break;

			case MoveDir.Down:
				mat.y -= (float)time_delta * speed;
			break;

			case MoveDir.Up:
				mat.y += (float)time_delta * speed;
			break;
		}

		//check if we should snap to exact tile position
		map_x_pixel_offset = (mat.x) - (map_pos_x * map.spritesheet_asset.sprite_width);
		// Offsets are measured from the tile's origin corner, so an offset of half the sprite size
		// means the wanderer sits on the tile centre.
		map_y_pixel_offset = (mat.y) - (map_pos_y * map.spritesheet_asset.sprite_height);

		if (force_turn_only == false)
		{
			// Snapping happens once per tile: after a turn the tile is stored in
			// last_turn_map_pos, so the wanderer can leave that centre without triggering again.
			if (map_pos_x != last_turn_map_pos.x ||
				map_pos_y != last_turn_map_pos.y)
			{
				// Tolerance is sixteen time units of travel, e.g. speed 0.05 gives 0.8 pixels
				// either side of the centre.
				float max_move_before_check = speed * 16f;

				if (
					(Math.Abs((map.spritesheet_asset.half_sprite_width) - map_x_pixel_offset) <= max_move_before_check) &&
					(Math.Abs((map.spritesheet_asset.half_sprite_height) - map_y_pixel_offset) <= max_move_before_check)
					)
				{
					// Reaching a centre counts as a decision point, so junctions get a fresh
					// direction choice even with no wall ahead.
					force_turn = true;

					mat.x = (mat.x - (map_x_pixel_offset));
					mat.x = mat.x + (map.spritesheet_asset.half_sprite_width);

					mat.y = (mat.y - (map_y_pixel_offset));
					mat.y = mat.y + (map.spritesheet_asset.half_sprite_height);				
				}
			}
		} // . check snap

		float half_sprite_size_min = ((map.spritesheet_asset.sprite_width/2) - 0f);
		float half_sprite_size_max = ((map.spritesheet_asset.sprite_width/2) + 0f);
		float half_sprite_size_min_v = ((map.spritesheet_asset.sprite_height/2) - 0f);
		float half_sprite_size_max_v = ((map.spritesheet_asset.sprite_height/2) + 0f);

		TileProperties t_props = null;

		switch (dir)
		{
			case MoveDir.Left:
				map.GetTileProps(map_pos_x-1, map_pos_y, out t_props);
				
				// Past the tile centre heading left, if the tile to the left blocks or the
				// wanderer is at column 1 or less, it is pulled back to the centre and must turn.
				if (map_x_pixel_offset < half_sprite_size_min)
				{
					if (t_props.block_motion == true || map_pos_x <= 1)
					{
						mat.x = (mat.x - (map_x_pixel_offset));
						mat.x = mat.x + (half_sprite_size_min);
						force_turn = true;
					}
				}
			break;
			case MoveDir.Right:
				map.GetTileProps(map_pos_x+1, map_pos_y, out t_props);
				
				if (map_x_pixel_offset > half_sprite_size_max)
				{
					// Mirrors the left case, treating column width-2 and beyond as the right edge.
					if (t_props.block_motion == true || map_pos_x >= (map.tilemap_asset.map.width - 2))
					{
						mat.x = (mat.x - (map_x_pixel_offset));
						mat.x = mat.x + (half_sprite_size_max);
						force_turn = true;
					}
				}
			break;
			case MoveDir.Down:
				// The vertical cases fetch tile properties only once past the centre, while the
				// horizontal cases fetch them first.
				if (map_y_pixel_offset < half_sprite_size_min_v)
				{
					map.GetTileProps(map_pos_x, map_pos_y-1, out t_props);

					if (t_props.block_motion == true || map_pos_y <= 1)
					{
						mat.y = (mat.y - (map_y_pixel_offset));
						mat.y = mat.y + (half_sprite_size_min_v);
						force_turn = true;
					}
				}
			break;
			case MoveDir.Up:
				if (map_y_pixel_offset > half_sprite_size_max_v)
				{
					map.GetTileProps(map_pos_x, map_pos_y+1, out t_props);

					if (t_props.block_motion == true || map_pos_y >= (map.tilemap_asset.map.height - 2))
					{
						mat.y = (mat.y - (map_y_pixel_offset));
						mat.y = mat.y + (half_sprite_size_max_v);
						force_turn = true;
					}
				}
			break;
		}

		//pick a new direction because we've hit something
		if (force_turn == true)
		{
			// Candidates exclude the reverse of the current direction and moves into the outer
			// border rows and columns, so reversing only happens through the dead-end branch.
			available_dirs_count = 0;

			if (dir != MoveDir.Right && 
				map_pos_x > 1)
			{
				map.GetTileProps(map_pos_x-1, map_pos_y, out t_props);

				if (t_props.block_motion == false)
				{
					available_dirs[available_dirs_count] = MoveDir.Left;
					available_dirs_count++;
				}
			}

			if (dir != MoveDir.Left && 
				map_pos_x < (map.tilemap_asset.map.width-2))
			{
				map.GetTileProps(map_pos_x+1, map_pos_y, out t_props);

				if (t_props.block_motion == false)
				{
					available_dirs[available_dirs_count] = MoveDir.Right;
					available_dirs_count++;
				}
			}

			if (dir != MoveDir.Up && 
				map_pos_y > 1)
			{
				map.GetTileProps(map_pos_x, map_pos_y-1, out t_props);

				if (t_props.block_motion == false)
				{
					available_dirs[available_dirs_count] = MoveDir.Down;
					available_dirs_count++;
				}
			}

			if (dir != MoveDir.Down && 
				map_pos_y < (map.tilemap_asset.map.height-2))
			{
				map.GetTileProps(map_pos_x, map_pos_y+1, out t_props);

				if (t_props.block_motion == false)
				{
					available_dirs[available_dirs_count] = MoveDir.Up;
					available_dirs_count++;
				}
			}

			//dead end: either die or turn around
			if (available_dirs_count == 0)
			{
				// Wanderers flagged to die on dead ends are killed here and skip animation;
				// iceballs first spawn their vanish effect.
				if (die_on_dead_end)
				{
					if (is_iceball)
					{
						MakeIceballDisappear();
					}

					base.Kill();
					return;
				}

				TurnAround();
			}
			//pick best direction
			else if (available_dirs_count == 1)
			{
				// A single open direction is taken without any random draw.
				dir = available_dirs[0];
			}
			else
			{
				//pick direction with a smart random component
				dir = MoveDir.Dir_Count;
				if (smarts > 0 && Engine.random.CoinFlipWeighted(1000, smarts))
				{
					int type_pos_x;
					int type_pos_y;
					PlayerRecord pr;

					pr = Game.GetPlayerRecord(0);
					type_pos_x = pr.player_map_pos.x;
					type_pos_y = pr.player_map_pos.y;

					if (seek_start_place == true)
					{
						type_pos_x = placed_map_pos.x;
						type_pos_y = placed_map_pos.y;
					}

					// A coin flip picks the scan order, so when two candidates both approach the
					// target neither always wins. Example: at (5,5) with target (2,8) and
					// candidates Left then Up, the forward scan picks Left and the backward scan
					// picks Up.
					if (Engine.random.CoinFlip())
					{
					for (int k=0; k<available_dirs_count && dir == MoveDir.Dir_Count; k++)
					{
						if (available_dirs[k] == MoveDir.Down && map_pos_y > type_pos_y)
						{
							dir = available_dirs[k];
						}
						if (available_dirs[k] == MoveDir.Up && map_pos_y < type_pos_y)
						{
							dir = available_dirs[k];
						}

						if (available_dirs[k] == MoveDir.Left && map_pos_x > type_pos_x)
						{
							dir = available_dirs[k];
						}
						if (available_dirs[k] == MoveDir.Right && map_pos_x < type_pos_x)
						{
							dir = available_dirs[k];
						}
					}//. for directions
					}
					else
					{
					for (int k=(available_dirs_count-1); k>=0 && dir == MoveDir.Dir_Count; k--)
					{
						if (available_dirs[k] == MoveDir.Down && map_pos_y > type_pos_y)
						{
							dir = available_dirs[k];
						}
						if (available_dirs[k] == MoveDir.Up && map_pos_y < type_pos_y)
						{
							dir = available_dirs[k];
						}

						if (available_dirs[k] == MoveDir.Left && map_pos_x > type_pos_x)
						{
							dir = available_dirs[k];
						}
						if (available_dirs[k] == MoveDir.Right && map_pos_x < type_pos_x)
						{
							dir = available_dirs[k];
						}
					}//. for directions
					}				
				} //. if smarts are not 0
				
				if (dir == MoveDir.Dir_Count)
				{
					// Random pick among the candidates when steering is off, the weighted flip
					// failed, or no candidate moves toward the target.
					int index = Engine.random.RandSmall(0, available_dirs_count);
					dir = available_dirs[index];
				}
			}


			// Recorded so the centre snap does not repeat on the same tile.
			last_turn_map_pos.Set(map_pos_x, map_pos_y);
		} // .. if force_turn

		if (is_iceball == false)
		{
			Animate();
		}
		else
		{
			AnimateAsIce();
		}
	}//.Wander


	/// <summary>
	/// Spawns a direction-specific vanish effect; the generic name is used only when dir is none of
	/// the four moves.
	/// </summary>
	public void MakeIceballDisappear()
	{
		GameObject obj;

		string spawn =  "iceball_disappear";

		switch (dir)
		{
			case MoveDir.Left:
				spawn = "iceblast_left_disappear";
			break;
			case MoveDir.Right:
				spawn = "iceblast_right_disappear";
			break;
			case MoveDir.Up:
				spawn = "iceblast_up_disappear";
			break;
			case MoveDir.Down:
				spawn = "iceblast_down_disappear";
			break;

		}

		if (Scene.CreateSceneActor(spawn, out obj) == true)
		{
			SpriteObject spr = obj as SpriteObject;
			spr.static_position = true;
			this.mat.CopyTo(spr.mat);
			// The effect copies this iceball's transform, so it appears where the iceball
			// vanished, then takes a depth of -25.
			spr.mat.z = -25f;
			spr.UpdateObjMatrix();
		}
	}

	public void Animate()
	{
		PlayerRecord p = Game.GetPlayerRecord(0);

		// Example: total_time 650 gives 650 % 400 = 250, then 250 / 200 = 1, so facing Up shows
		// column 2 + 1 = 3 before colomn_shift is added.
		int anim_frame = (int)((total_time % animate_speed_mod)/animate_speed_div);

		//..handle moonwalk weirdness as needed
		MoveDir anim_dir = dir;
		// In MaximaMash levels with moonwalking monsters the walk art uses the opposite direction,
		// while movement keeps dir.
		if (p.play_mode == PlayMode.MaximaMash &&
			p.mmash_lvl_info.monsters_moonwalk == true)
		{
			anim_dir = Game.FlipDir(dir);
		}

		switch (anim_dir)
		{
			case MoveDir.Down:
				image.colomn = 0 + anim_frame;
			break;
			case MoveDir.Up:
				image.colomn = 2 + anim_frame;
			break;
			case MoveDir.Right:
				image.colomn = 4 + anim_frame;
			break;
			case MoveDir.Left:
				image.colomn = 6 + anim_frame;
			break;
		}

		image.colomn += colomn_shift; 
	}

	public void AnimateAsIce()
	{
		// The first 250 time units show two launch frames from row 15, columns 10 and 11.
		if (total_time < 125)
		{
			image.row = 15;
			image.colomn = 10;
			image.flip_x = true;
			image.flip_y = false;
		}
		else if (total_time < 125*2)
		{
			image.row = 15;
			image.colomn = 11;
			image.flip_x = true;
			image.flip_y = false;
		}
		else
		{
			// After launch the frame alternates every 150 units of a 300-unit cycle by changing
			// only a flip: flip_x for vertical travel and flip_y for horizontal travel. Up and
			// Left are also mirrored relative to Down and Right.
			uint ufo_32 = total_time % 300;
			int anim_frame = (int)(ufo_32 / 150);

			switch (dir)
			{
				case MoveDir.Down:
					image.row = 13;
					image.colomn = 10;
					if (anim_frame > 0)
					{
						image.flip_x = false;
					}
					else
					{
						image.flip_x = true;
					}
					image.flip_y = false;
				break;
				case MoveDir.Up:
					image.row = 13;
					image.colomn = 10;
					if (anim_frame > 0)
					{
						image.flip_x = false;
					}
					else
					{
						image.flip_x = true;
					}
					image.flip_y = true;
				break;
				case MoveDir.Right:
					image.row = 14;
					image.colomn = 10;
					image.flip_x = true;
					if (anim_frame > 0)
					{
						image.flip_y = false;
					}
					else
					{
						image.flip_y = true;
					}
				break;
				case MoveDir.Left:
					image.row = 14;
					image.colomn = 10;
					image.flip_x = false;
					if (anim_frame > 0)
					{
						image.flip_y = false;
					}
					else
					{
						image.flip_y = true;
					}
				break;
			}//.switch
		}
	}
}

public class WanderingTorchObject : WandererObject
{
	/// <summary>
	/// Countdown that drives the torch's two-frame flicker, started at a random offset so torches
	/// do not flicker in step.
	/// </summary>
	private int anim_time;

	public WanderingTorchObject() : base()
	{
		anim_time = Engine.random.RandSmall(0, 200);
	}

	public override void Loop(uint time_delta)
	{
		base.Loop(time_delta);

		anim_time = anim_time - (int) time_delta;

		if (anim_time < 0)
		{
			// Wraps the countdown; e.g. anim_time 30 with time_delta 50 becomes -20, then 179,
			// giving frame 1.
			anim_time += (199);
		}

		int anim_frame = (int)(anim_time / 100);

		image.row = 3; // 4 row
		image.colomn = anim_frame;
		image.flip_y = false;
		
		// Runs after the base Loop, so these depths override the live depth of 20 set there.
		mat.z = 12f;
		center.z = 12f;
	}

}

public class DragonObject : MonsterObject
{
	/// <summary>
	/// Set once a fireball is fired near a tile centre, so only one fires per centre pass; cleared
	/// when the dragon leaves the centre or turns.
	/// </summary>
	bool shot_fireball;
	/// <summary>
	/// Pause left after a wall turn; while positive the dragon idles and does not move.
	/// </summary>
	int move_delay;
	/// <summary>
	/// Time left to hold the shoot animation before it switches back to walking.
	/// </summary>
	int mouth_open;

	public DragonObject() : base()
	{
		shot_fireball = false;
		move_delay = 0;
		mouth_open = 0;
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
		{
			return;
		}	

		Dragon(time_delta);

		UpdateObjMatrix();
		colbox.UpdateRect();
	}

	//.............................................................
	//main logic for monster
	public void Dragon(uint time_delta)
	{
		if (placed == false)
		{	
			return;
		}	
	
		if (map == null)
		{
			return;
		}

		int map_pos_x;
		int map_pos_y;
		map.GetMapCoords(center, out map_pos_x, out map_pos_y);

		float map_x_pixel_offset;
		bool force_turn = false;

		GamePlay.PlayerRecord g = GamePlay.Game.GetPlayerRecord(0);
		// Speed is read again from player 0's record every frame.
		speed = g.dragon_speed;
		float very_close_speed = speed;

		move_delay -= (int) time_delta;

		// This early return also skips the wall and animation logic below.
		if (move_delay > 0)
		{
			SetAnim("dragon_idle", true, true);
			return;
		}
		else
		{
			move_delay = 0;
		}

		switch (dir)
		{
			case MoveDir.Left:
				mat.x -= (float)time_delta * speed;
			break;
			case MoveDir.Right:
				mat.x += (float)time_delta * speed;
			break;
		}

		//check if we should snap to exact tile position
		map_x_pixel_offset = (mat.x) - (map_pos_x * map.spritesheet_asset.sprite_width);

		// Uses the same sixteen-unit tolerance as the wanderer snap: e.g. dragon_speed 0.1 fires
		// within 1.6 pixels of a tile centre.
		very_close_speed *= 16f;

		if (
			(Math.Abs((map.spritesheet_asset.half_sprite_width) - map_x_pixel_offset) <= very_close_speed)
			)
		{
			//shoot a fireball
			if (!shot_fireball)
			{
			// Fires only on even tile columns, e.g. columns 4 and 6 but not 5.
			if (map_pos_x % 2 == 0)
			{
				GameObject projectile;
				ProjectileObject prsprite = null;
				Scene.CreateSceneActor("dragon_fireball", out projectile);
				prsprite = projectile as ProjectileObject;

				prsprite.placed = true;
				prsprite.mat.Trans(center);
				prsprite.mat.y -= 2f;
				prsprite.speed = g.fireball_speed;
				prsprite.AddLight(false);
				// The fireball's x is placed on the tile centre, then moved 16 pixels toward the
				// facing side.
				prsprite.mat.x = ((float)map_pos_x + 0.5f) * map.spritesheet_asset.sprite_width;

				switch (dir) // offset so it comes from the correct mouth
				{
					case MoveDir.Left:
						prsprite.mat.x -= 16f;
					break;

					case MoveDir.Right:
						prsprite.mat.x += 16f;
					break;
				}

				shot_fireball = true;
				SetAnim("dragon_shoot", true, false);
				mouth_open = 150;

				Engine.sound.SoundPlay(128u, "shoot_fireball", 0, GamePlay.Game.save_data.sfx_volume, 0f, false);
				
			}
			}
		}	
		else
		{
			shot_fireball = false;
		}

		//check for collisions with walls
		float sprite_size_min = ((map.spritesheet_asset.sprite_width/2) - 0f);
		float sprite_size_max = ((map.spritesheet_asset.sprite_width/2) + 0f);

		TileProperties t_props = null;

		switch (dir)
		{
			case MoveDir.Left:
				// Checks the tile two columns ahead before stopping at the centre of the current
				// tile.
				map.GetTileProps(map_pos_x-2, map_pos_y, out t_props);
				
				if (t_props.block_motion == true || map_pos_x <= 1)
				{
					if (map_x_pixel_offset < sprite_size_min)
					{
						mat.x = (mat.x - (map_x_pixel_offset));
						mat.x = mat.x + (sprite_size_min);
						force_turn = true;
					}
				}
			break;
			case MoveDir.Right:
				map.GetTileProps(map_pos_x+2, map_pos_y, out t_props);
				
				if (t_props.block_motion == true || map_pos_x >= (map.tilemap_asset.map.width - 2))
				{
					if (map_x_pixel_offset > sprite_size_max)
					{
						mat.x = (mat.x - (map_x_pixel_offset));
						mat.x = mat.x + (sprite_size_max);
						force_turn = true;
					}
				}
			break;
		}

		//pick a new direction because we've hit something
		if (force_turn == true)
		{
			// A wall turn also clears the fireball latch and starts the pause from
			// dragon_pause_time.
			shot_fireball = false;
			TurnAround();
			move_delay = g.dragon_pause_time;
		}

		//----Set the animation----

		switch (dir)
		{
			case MoveDir.Left:
				image.flip_x = false;
			break;
			case MoveDir.Right:
				image.flip_x = true;
			break;
			// The dragon moves only horizontally, so a vertical dir is turned into Left or Right
			// for the next frame.
			case MoveDir.Down:
				dir = MoveDir.Left;
			break;
			case MoveDir.Up:
				dir = MoveDir.Right;
			break;
		}

		// The shoot animation holds for 150 units from the shot, then the walk animation is set
		// and the counter rests at 0.
		mouth_open -= (int) time_delta;
		if (mouth_open < 0)
		{
			SetAnim("dragon_walk", true, false);
			mouth_open = 0;
		}
	}//.Dragon
}//.DragonObject

public class BlueDragonObject : MonsterObject
{
	private int shoot_delay;
	private int shoot_anim_hold;

	public BlueDragonObject() : base()
	{
		shoot_delay = 0;
		shoot_anim_hold = 0;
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
		{
			return;
		}	

		BlueDragon(time_delta);

		UpdateObjMatrix();
		colbox.UpdateRect();
	}

	//.............................................................
	//main logic for monster
	public void BlueDragon(uint time_delta)
	{
		if (placed == false)
		{	
			return;
		}	
	
		if (map == null)
		{
			return;
		}

		GamePlay.PlayerRecord p = GamePlay.Game.GetPlayerRecord(0);

		//initial setup
		if (updates == 1)
		{
			shoot_delay = p.bluedragon_fire_rate;
			image.flip_x = true;
		}

		shoot_delay -= (int) time_delta;
		shoot_anim_hold -= (int) time_delta;

		if (shoot_anim_hold < 0)
		{
			SetAnim("bluedragon_idle", true, true);
		}

		if (shoot_delay <= 0)
		{
			GameObject obj;
			WandererObject iball = null;
			Scene.CreateSceneActor("iceball", out obj);
			iball = obj as WandererObject;

			iball.placed = true;
			iball.mat.Trans(center);
			iball.mat.x += 15f;
			iball.AddLight(false);
			iball.speed = p.bluedragon_iceball_speed;
			iball.dir = MoveDir.Right;

			// Adding the rate instead of resetting keeps the cadence: an overshoot of 10 units
			// makes the next shot come 10 units sooner.
			shoot_delay += p.bluedragon_fire_rate;
			// Holds the shoot animation for 300 units before idle is set again.
			shoot_anim_hold = 300;
			SetAnim("bluedragon_shoot", true, false);

			Engine.sound.SoundPlay(128u, "shoot_iceball", 0, GamePlay.Game.save_data.sfx_volume, 0f, false);
		}	
	}//.BlueDragon
}//.BlueDragonObject

}
