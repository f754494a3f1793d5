/*
 * A monster that loops through three timed states. While Disappearing it fades out, then
 * teleports. While Appearing it fades in with its collision box off. While Attacking it is solid
 * and fires lightning in four directions once, then leaves for Disappearing. state_timer counts
 * down in every state, and Flash uses the halfway point of appear_time to choose visibility.
 * Teleport jumps to a random tile on a 4-tile grid inside the player's 4x4 block, avoiding the
 * last spot when it can, and leaves smoke clouds and a sound. Timing and lightning length come
 * from the player record on the first update.
 */
using System;

namespace aldeTor.GameObjects
{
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

	public class WizardObject : MonsterObject
	{

		/// <summary>
		/// Current phase, and the milliseconds left in it; each phase decrements state_timer and
		/// switches phase once it goes below zero.
		/// </summary>
		WizardState state;
		int state_timer;

		public int appear_time;
		public int attack_time;
		
		bool shot_lightning;
		
		public iVec2 last_map_pos;
		
		public int lightning_length;
		
		/// <summary>
		/// Becomes true once the player is above row 1 and is never cleared here; until then, row 1
		/// is swapped for row 5.
		/// </summary>
		bool teleport_to_bottom_row;
		int teleport_count;
				
		public WizardObject() : base() 
		{ 
			shot_lightning = false;
			state = WizardState.Disappearing;
			state_timer = 1000;
			appear_time = 5000;
			attack_time = 2000;
			last_map_pos = new iVec2();
			lightning_length = 8;
			teleport_to_bottom_row = false;
			teleport_count = 0;
		}
		
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			
			// Tuning from the player record is loaded once. The first Disappearing phase lasts
			// half of attack_time, not appear_time.
			if (updates == 1)
			{
				PlayerRecord player = Game.GetPlayerRecord(0);
			
				appear_time = player.wizard_appear_time;
				attack_time = player.wizard_attack_time;
				lightning_length = player.wizard_lightning_length;
				
				state_timer = attack_time/2;
			}
			
			SetAnim("wizard_chant", true, false);
			
			if (is_dead)
			{
				colbox.active = false;
				return;
			}			
			
			if (Engine.triggers.CheckTrigger("paused"))
				return;		
			
			Wizard(time_delta);
			
			UpdateObjMatrix();
			colbox.UpdateRect();
		}
		
		public void Wizard(uint time_delta)
		{	
			if (!placed || map == null)
			{
				// set on start, so we can position based on which actors are on during start
				return;
			}	
			
			switch (state)
			{	
			case WizardState.Appearing:
				Appear(time_delta);
				break;
			case WizardState.Attacking:
				Attack(time_delta);
				break;
			case WizardState.Disappearing:
				Disappear(time_delta);
				break;
			// Any unrecognised state starts a teleport, which sets Appearing.
			default:
				state = WizardState.Appearing;
				Teleport();
				break;
			}
		}
		
		/// <summary>
		/// Stacks three clouds at y-4, y and y+4, 5 units in front, with a random x jitter and
		/// flip. It stops early if a cloud can't be created.
		/// </summary>
		public void SpawnTeleportCloud()
		{
			GameObject cloud = null;
			
			SpriteObject respawn;
			
			int i;
			for (i = 0; i < 3; i++)
			{
				if (!Scene.CreateSceneActor("teleport_cloud", out cloud))
					return;

				respawn = (SpriteObject)cloud;

				respawn.mat.Trans(mat.x, mat.y, mat.z+5f);
				respawn.mat.y = mat.y - 4 + i*4f;
				respawn.mat.x += Engine.random.Rand(-2f,2f);
				respawn.image.flip_x = Engine.random.CoinFlip();				
			}
		}

		public void Teleport()
		{
			int map_x, map_y;
			
			int startx = 1;
			int starty = 1;

			int height = map.tilemap_asset.map.height;
			int width = map.tilemap_asset.map.width;
			
			int endx = startx + width - 1;
			int endy = starty + height - 1;
			
			int box_x, box_y;
			
			PlayerRecord player = Game.GetPlayerRecord(0);
			
			// Finds the player's 4-tile block; for example, a player at x=7 gives box_x=(7-1)/4=1,
			// so startx=5, and the candidates are 5 plus multiples of 4, clamped to width-2.
			box_x = (int)((player.player_map_pos.x - startx)/4);
			box_y = (int)((player.player_map_pos.y - starty)/4);
			
			startx += box_x*4;
			starty += box_y*4;
			
			if (player.player_map_pos.y > 1)
			{
				teleport_to_bottom_row = true;				
			}
			
			int low_y = (!teleport_to_bottom_row && starty == 1) ? 5 : starty;
			
			// Retries while the pick equals the last position, but only while startx or low_y
			// leaves room below the map edge, so a cramped corner can accept a repeat.
			do {
				map_x = Engine.random.RandSmall(0,2) * 4 + startx;
				map_y = Engine.random.RandSmall(0,2) * 4 + starty;
				if (!teleport_to_bottom_row && map_y == 1)
				{
					map_y = 5;	// hack teleport
				}
				map_x = System.Math.Min(map_x, map.tilemap_asset.map.width - 2);
				map_y = System.Math.Min(map_y, map.tilemap_asset.map.height - 2);
			}
			while (map_x == last_map_pos.x && map_y == last_map_pos.y && (startx < width - 2 || low_y < height - 2));
				
			// Set to the center of the tile
			mat.x = (float)map_x*map.spritesheet_asset.sprite_width+map.spritesheet_asset.half_sprite_width;
			mat.y = (float)map_y*map.spritesheet_asset.sprite_height+map.spritesheet_asset.half_sprite_height;		
			
			
			state = WizardState.Appearing;
			
			SpawnTeleportCloud();
			
			float sfx_volume = Game.save_data.sfx_volume;				
			Engine.sound.SoundPlay(128, "wizard_appear", 0, sfx_volume, 0f, false);
			
			state_timer = appear_time;
			
			last_map_pos.x = map_x;
			last_map_pos.y = map_y;			
			
			teleport_count++;
		}
		
		/// <summary>
		/// Above half of appear_time, hide equals on, and below it the reverse. Appearing therefore
		/// starts hidden and becomes visible, and Disappearing starts visible and becomes hidden.
		/// </summary>
		public void Flash(bool on, uint time_delta)
		{
			if (state_timer > appear_time/2)
			{
				this.hide = on;
			}
			else
			{
				this.hide = !on;
			}
		}
		
		/// <summary>
		/// The collision box stays off until the countdown ends, then Attacking begins for
		/// attack_time.
		/// </summary>
		public void Appear(uint time_delta)
		{
			colbox.active = false;
			state_timer -= (int)time_delta;
			
			if (state_timer < 0)
			{
				state = WizardState.Attacking;
				hide = false;
				colbox.active = true;
				state_timer = attack_time;
			}
			else
			{
				Flash(true, time_delta);
			}
		}
		
		public void Disappear(uint time_delta)
		{
			colbox.active = false;
			state_timer -= (int)time_delta;
			
			// Teleport already sets Appearing and the timer; hide is forced true so the new spot
			// starts unseen.
			if (state_timer < 0)
			{
				Teleport();
				state = WizardState.Appearing;
				hide = true;
				colbox.active = false;
				state_timer = appear_time;
			}		
			else
			{
				Flash(false, time_delta);
			}
		}		
		
		public void Attack(uint time_delta)
		{
			hide = false;
			colbox.active = true;
			state_timer -= (int)time_delta;
			
			// shot_lightning limits the volley to once per Attacking phase and is reset when the
			// phase ends.
			if (!shot_lightning)
			{
				FireLightning(MoveDir.Left);
				FireLightning(MoveDir.Right);
				FireLightning(MoveDir.Up);
				FireLightning(MoveDir.Down);
				
				shot_lightning = true;
				
				float sfx_volume = Game.save_data.sfx_volume;					
				Engine.sound.SoundPlay(128, "wizard_shoot_electricity", 0, sfx_volume, 0f, false);				
			}
						
			if (state_timer < 0)
			{
				state = WizardState.Disappearing;
				
				state_timer = appear_time;
				
				shot_lightning = false;
				
				SpawnTeleportCloud();
				
				float sfx_volume = Game.save_data.sfx_volume;					
				Engine.sound.SoundPlay(128, "wizard_disappear", 0, sfx_volume, 0f, false);				
			}
		}		
		
		/// <summary>
		/// The bolt starts in the neighbouring tile in ldir, using the wizard's own sprite size; Up
		/// is +y, matching the other movers.
		/// </summary>
		public void FireLightning(MoveDir ldir)
		{
			int map_x, map_y;
			map.GetMapCoords(center, out map_x, out map_y);
			
			switch (ldir)
			{
			case MoveDir.Left:
				map_x -= 1;
				break;
			case MoveDir.Right:
				map_x += 1;
				break;
			case MoveDir.Up:
				map_y += 1;
				break;
			case MoveDir.Down:
				map_y -= 1;
				break;			
			}
 			GameObject l = null;
			LightningObject lightning = null;
			Scene.CreateSceneActor("lightning", out l);
			
			lightning = (LightningObject)l;
			
			lightning.placed = true;			
			
			lightning.mat.x = ((float)map_x + 0.5f)*spritesheet_asset.sprite_width;
			lightning.mat.y = ((float)map_y + 0.5f)*spritesheet_asset.sprite_height;
			lightning.mat.z = this.mat.z;
			
			lightning.dir = ldir;
			lightning.generation = this.lightning_length;
			lightning.lifetime = 2000;
			lightning.growth_rate = 50;
		}		
	}
}
