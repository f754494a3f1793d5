/*
 * Runs the game's top-level flow from one static class that holds shared state: the single player
 * record, config, save data, music, achievements and high scores. Initialize loads the starting
 * map asset, save data and input mappings, and registers collision callbacks between named
 * collision groups. Start creates the persistent scenes and then opens the title or goes straight
 * into play. Loop dispatches each frame on state, and most transitions pass through named engine
 * triggers such as fade_out and fade_done, which other code also sets and clears. Collision
 * callbacks change the player record and set switch_level or the GameOver state. PlayingGameLoop
 * then calls NextLevel, which clears the old level, derives level numbers, builds the maze, places
 * the player and requests items and monsters by setting triggers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Collision;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.TileMaps;
using Achievements;

namespace GamePlay
{
	/// <summary>
	/// Every member is static, so all gameplay code shares one copy of this state. Callbacks and
	/// loops reach the player's data through GetPlayerRecord instead of passing it along.
	/// </summary>
	public static class Game
	{
		/// <summary>
		/// Printed in the startup banner by Initialize.
		/// </summary>
		public static string version = "1.74";
		/// <summary>
		/// Initialized by PreInit, ticked at the start of every Loop and shut down in Final. Its
		/// enabled flag also lets LoadConf switch network scoreboards on for the sdl platform.
		/// </summary>
		public static Online.OnlineSystem		 online = new Online.OnlineSystem();
		/// <summary>
		/// Chooses which per-frame handler Loop runs. StartTitle, StartPlaying, the death handlers,
		/// the high score entry functions and QuitGame change it.
		/// </summary>
		public static GameState					state;
		/// <summary>
		/// Set by the door callback, and by the debug skip key, to ask for a new level.
		/// PlayingGameLoop calls NextLevel only once this is true and the fade_done trigger is also
		/// set. NextLevel and NextPracticeLevel clear it.
		/// </summary>
		public static bool						switch_level = false;
		/// <summary>
		/// Carves the mazes for ordinary dungeon levels and practice levels. SetFloorAndWall is
		/// called before each MakeMaze2 so the maze uses the current material's tiles.
		/// </summary>
		public static MazeMaker2				maze_maker = new MazeMaker2();
		/// <summary>
		/// Stays null until Initialize builds it from the game_tunes asset. The death handlers,
		/// QuitGame and UpdateVolumes call it without a null check.
		/// </summary>
		public static GameMusicPlayer			music;
		public static VideoSetttings			video_settings = new VideoSetttings();
		public static bool						restart_on_exit = false;
		/// <summary>
		/// The one player record for the game. GetPlayerRecord returns it whatever player number is
		/// passed.
		/// </summary>
		public static PlayerRecord				player_record = new PlayerRecord();
		/// <summary>
		/// Filled from conf.txt by LoadConf. Initialize reads start_map_width and start_map_height
		/// from it, so values must be loaded before Initialize runs to affect the first map.
		/// </summary>
		public static GameConf					conf = new GameConf();
		public static Highscores.HighscoreManager highscore_mgr = new Highscores.HighscoreManager();
		/// <summary>
		/// Loaded in Initialize. It holds continue data, personal bests, the deepest level reached
		/// per mode, sound volume and joystick deadzone, and is written through SaveContinueData.
		/// </summary>
		public static GameSaveData				save_data = new GameSaveData();
		public static AchievementDefinitions	achievements = new AchievementDefinitions();
		/// <summary>
		/// Every use in this class checks for null first, so gameplay works when no commentary
		/// player is set.
		/// </summary>
		public static CommentaryPlayer			commentary_player;
		public static bool						unpack_data = false;
		
		/// <summary>
		/// Cheat-code progress, used only by TitleLoop. code_stage counts correct presses from 0 to
		/// 8, and code_timer counts down between presses; when it reaches zero the stage drops back
		/// to 0.
		/// </summary>
		private static int						code_timer = 0;
		private static int						code_stage = 0;
		
		/// <summary>
		/// Returns the opposite direction, so Left gives Right and Up gives Down. Any other value,
		/// including Dir_Count itself, falls through to Dir_Count.
		/// </summary>
		public static MoveDir FlipDir(MoveDir dir)
		{
			MoveDir d = MoveDir.Dir_Count;
			switch ( dir )
			{
			case MoveDir.Left:
				d = MoveDir.Right;
				break;
			case MoveDir.Right:
				d = MoveDir.Left;
				break;
			case MoveDir.Up:
				d = MoveDir.Down;
				break;
			case MoveDir.Down:
				d = MoveDir.Up;
				break;
			}
			
			return d;
		}
		
		/// <summary>
		/// Fires when the player touches the door. Without a key nothing happens. With a key, one
		/// key is spent and the player's collision box is turned off so the door cannot fire again
		/// during the fade. Then switch_level is set.
		/// </summary>
		public static void PlayerOnDoorColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is DoorObject ) )
				return;
			
			PlayerObject player = (PlayerObject)cdata.parent_a;
			DoorObject   door = (DoorObject)cdata.parent_b;
			
			// Reads the shared record before the key check, since the key count lives there and
			// not on the player object.
			PlayerRecord prec = GetPlayerRecord(0);

			if ( prec.keys < 1 )
				return;

			// Stops any freeze-time spell still running on the player before the level changes.
			player.FreezeTimeOff();
			player.colbox.active = false;
			
			prec.keys--;
			
			switch_level = true;
			
			// fade_done is cleared before the fade starts. A fade_done left over from an earlier
			// fade would otherwise let PlayingGameLoop call NextLevel at once, since it only
			// checks switch_level and fade_done.
			Engine.triggers.ClearTrigger("fade_done");
			// Ends a rescue on the last return round. If boss_levels_every were 5, the round
			// reaching 9 or more would take this branch, and the rescue-specific fade_out_rescue
			// trigger would be set in place of fade_out.
			if (prec.play_mode == PlayMode.RescueRelish && prec.rescue_relish_round >= conf.boss_levels_every*2-1)
			{
				Engine.sound.SoundPlay(16, "rescue_complete", 0, save_data.sfx_volume );
				Engine.triggers.SetTrigger("rescue_complete");
				Engine.triggers.SetTrigger("fade_out_rescue");
				
				GameSpriteObject follower = null;
				// Turns off the follower's collision box, if it has one. Monsters touching the
				// follower during the closing fade then cannot run FollowerOnMonsterCB and end the
				// game.
				GameObject.FindObject<GameSpriteObject>( player.follower_id, ref follower );
				if (follower != null && follower.colbox != null)
				{
					follower.colbox.active = false;
				}
				
				achievements.UpdateProgress_CompleteRescue(save_data.ap, prec);
			}
			else
			{
				Engine.sound.SoundPlay(16, "enter_door", 0, save_data.sfx_volume );
				Engine.triggers.SetTrigger("fade_out");
			}
		}
		
		/// <summary>
		/// Handles reaching the character to be rescued. It marks the rescue done, removes the
		/// character and starts the player's turn history with two points: the player's position,
		/// then the character's.
		/// </summary>
		public static void PlayerOnRescueCharacterCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
				return;
			
			PlayerObject player = (PlayerObject)cdata.parent_a;
			GameSpriteObject rescue_character = (GameSpriteObject)cdata.parent_b;
			
			PlayerRecord prec = GetPlayerRecord(0);

			prec.rescue_relish_rescue_done = true;
			
			rescue_character.Kill();
			
			player.turn_history.Clear();
			player.turn_history.Add( player.center.Clone() );
			player.turn_history.Add( rescue_character.center.Clone() );
			// follower_dist is the Manhattan distance between the two centres. For a player at
			// (10,4) and a character at (13,8), it is 3+4 = 7.
			float dx = System.Math.Abs(player.center.x - rescue_character.center.x);
			float dy = System.Math.Abs(player.center.y - rescue_character.center.y);
			player.follower_dist = dx+dy;
			
			Engine.sound.SoundPlay(16, "rescue_done", 0, Game.save_data.sfx_volume );
		}

		/// <summary>
		/// Handles a hazard touching the rescued follower. Lightning and fireblasts spawned by the
		/// player are ignored, and every other hit that gets past the shield check ends the game.
		/// Unlike a player death, no weak sauce restart branch exists here.
		/// </summary>
		public static void FollowerOnMonsterCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is GameSpriteObject ) )
			return;

			if ( !( cdata.parent_b is GameSpriteObject ) )
			return;
			
			GameSpriteObject follower = (GameSpriteObject)cdata.parent_a;
			GameSpriteObject monster = (GameSpriteObject)cdata.parent_b;
			PlayerObject player = null;
			
			if ( monster is LightningObject && ((LightningObject)monster).player_spawned )
			return;
			
			if ( monster is FireblastObject && ((FireblastObject)monster).player_spawned )
			return;
			
			// collided is set before the active check, so an inactive monster still records the
			// contact even though it does no harm.
			monster.collided = true;
			
			if ( monster.active == false )
			return;

			PlayerRecord prec = GetPlayerRecord(0);

			Scene.FindSceneActor<PlayerObject>( "player", ref player );

			// handle magic shield, they have to be close to the player.
			if ( prec.state == PlayerState.Sheilding || prec.magicsheild_on_count > 0 )
			{
				if ( player != null && player.follower_dist <= 5 )
				return;
			}

			// A life is taken, but the state becomes GameOver whatever lives remain.
			prec.lives--;

			state = GameState.GameOver;

			Engine.sound.SoundStopByChannelMask( (int)GameSoundChannels.SFXChannels );
			Engine.sound.SoundPlay( 8, "gameover", 0, save_data.sfx_volume );
			music.StopMusic();
			// Turns off the follower's collision box so the same contact cannot run this handler
			// again on later frames.
			follower.colbox.active = false;

			if ( monster is WandererObject && ((WandererObject)monster).is_iceball )
			follower.SetAnim( "player_freeze", true, true );
			else
			follower.SetAnim( "player_die", true, true );
			
			// The player may not be found, which is why the player clean-up is guarded here but
			// the follower's is not.
			if ( player != null )
			{
				player.colbox.active = false;
				player.SuperLightOff();
				player.MagicSheildAllOff(false);
			}
			
			prec.state = PlayerState.Dead;

			if ( commentary_player != null )
				commentary_player.Death();
		}
		
		public static void PlayerOnKeyColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
				return;
			
			GameSpriteObject key = (GameSpriteObject)cdata.parent_b;
			
			PlayerRecord prec = GetPlayerRecord(0);

			prec.keys++;
			
			key.Kill();
			
			Engine.sound.SoundPlay( 32, "pickup_key", 0, save_data.sfx_volume );

			if ( commentary_player != null )
				commentary_player.Action( "pickup_key" );
		}
		
		/// <summary>
		/// Resolves every hazard touching the player, in this order. A frozen monster is shattered,
		/// and an inactive one just blocks. A magic shield charge absorbs the hit, then a held
		/// shield or armour absorbs it. Otherwise the player dies, with weak sauce restarting the
		/// level while lives remain.
		/// </summary>
		public static void PlayerOnMonsterColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
				return;
			
			PlayerObject player = (PlayerObject)cdata.parent_a;
			GameSpriteObject monster = (GameSpriteObject)cdata.parent_b;
			
			// Lightning and fireblasts the player spawned never hurt the player.
			if ( monster is LightningObject && ((LightningObject)monster).player_spawned )
				return;

			if ( monster is FireblastObject && ((FireblastObject)monster).player_spawned )
				return;

			PlayerRecord prec = GetPlayerRecord(0);

			// player can destroy iceballs
			if ( monster.frozen )
			{
				FrozenMonsterObject frozen_monster = null;
				GameObject fm;

				// Swaps the frozen monster for a frozen_monster actor. The new actor copies the
				// monster's transform, moves the way the player faces and passes through other
				// monsters.
				Scene.CreateSceneActor( "frozen_monster", out fm );
				frozen_monster = (FrozenMonsterObject)fm;

				monster.mat.CopyTo( frozen_monster.mat );
				frozen_monster.dir = player.face_dir;
				frozen_monster.placed = true;
				frozen_monster.pass_through_monsters = true;

				frozen_monster.FindKid<CollisionBoxObject>( 0, ref frozen_monster.colbox );
				
				frozen_monster.hide = false;
				frozen_monster.UpdateObjMatrix();

				WandererObject wanderer = (WandererObject)monster;
				// The treasure is picked now and stored as the actor's hit_wall_actor. The
				// weighted coin flip with 1000 and treasure_drop_high_odds picks the high drop;
				// otherwise the low drop is kept.
				string tdrop = wanderer.treasure_drop_low;
				if (Engine.random.CoinFlipWeighted(1000,wanderer.treasure_drop_high_odds))
				{
					tdrop = wanderer.treasure_drop_high;
				}
				frozen_monster.hit_wall_actor = tdrop;

				frozen_monster.hit_wall_sound = "ice_break";
				frozen_monster.dead_monster_image.Set( wanderer.die_image );
				// The dead image and name are copied across because the original monster is killed
				// just below.
				frozen_monster.dead_monster_name = String.Copy( wanderer.name );

				frozen_monster.Loop( 0 );

				monster.Kill();

				Engine.sound.SoundPlay( 1, "push_ice", 0, save_data.sfx_volume );
				return;
			}

			// Marks contact first, so the inactive branch and the shield branches all see the
			// monster as collided.
			monster.collided = true;
			
			// An inactive monster cannot hurt the player. It is turned away if it can turn, and
			// the player is kept off its position with SetVerbotenPos.
			if ( monster.active == false )
			{
				if ( monster is MonsterObject )
					((MonsterObject)monster).TurnAwayFrom( player.center );
				
				player.SetVerbotenPos( monster.center, 500 );
				return;
			}
			
			// While any magic shield charge is active the player never dies here, and the handler
			// returns in every case. Lightning, fireblasts, iceballs and projectiles each use up a
			// charge. A plain non-iceball monster uses none and simply passes.
			if ( prec.magicsheild_on_count > 0 )
			{
				// if the magic shield is on, then the player will not die
				if ( monster is LightningObject )
				{
					((LightningObject)monster).BreakStream();
					player.MagicSheildOff(true);
				}
				else if ( monster is FireblastObject )
				{
					((FireblastObject)monster).BreakStream();
					player.MagicSheildOff(true);
				}
				else if ( monster is MonsterObject )
				{
					if ( monster is WandererObject && ((WandererObject)monster).is_iceball )
					{
						monster.Kill();
						player.MagicSheildOff(true);
					}
				}
				else if ( monster is ProjectileObject )
				{
					((ProjectileObject)monster).MakeHitPlayerActor( monster.center );
					monster.Kill();
					player.MagicSheildOff(true);
				}
				return;
			}
			
			
			// player is wearing armour or is sheilding
			if ( prec.state == PlayerState.Sheilding || prec.wearing_armour )
			{
				if ( monster is LightningObject )
				{
					((LightningObject)monster).BreakStream();
					player.SetVerbotenPos( monster.center, 500 );
				}
				else if ( monster is FireblastObject )
				{
					((FireblastObject)monster).BreakStream();
					player.SetVerbotenPos( monster.center, 500 );
				}
				else if ( monster is MonsterObject )
				{
					if ( monster is WandererObject && ((WandererObject)monster).is_iceball )
					{
						((WandererObject)monster).MakeIceballDisappear();
						monster.Kill();
					}
					else
						((MonsterObject)monster).TurnAwayFrom( player.center );
				}
				else if ( monster is ProjectileObject )
				{
					((ProjectileObject)monster).MakeHitPlayerActor( monster.center );
					monster.Kill();
				}

				// Deactivating the monster sends any later overlap to the inactive branch above,
				// so one hit cannot break both shield and armour.
				monster.active = false;
				
				if ( prec.state == PlayerState.Sheilding )
				{
					// Breaking a held shield also clears the held powerup and leaves a
					// broken_sheild actor at the player's position.
					player.PutDownSheild();
					prec.current_powerup = PowerUpType.None;
					
					Engine.sound.SoundPlay( 1, "sheild_break", 0, save_data.sfx_volume );
					
					GameObject bs = null;
					Scene.CreateSceneActor( "broken_sheild", out bs );
					((SpriteObject)bs).mat.Trans( player.center.x, player.center.y, -29.0f );
					
					achievements.UpdateProgress_UseItem(save_data.ap,prec,PowerUpType.Sheild);
				}
				else
				{
					// Armour is consumed here, and a broken_armour actor is left behind in the
					// same way.
					prec.wearing_armour = false;
					Engine.sound.SoundPlay( 1, "armour_break", 0, save_data.sfx_volume );
					
					GameObject ba = null;
					Scene.CreateSceneActor( "broken_armour", out ba );
					((SpriteObject)ba).mat.Trans( player.center.x, player.center.y, -29.0f );

					achievements.UpdateProgress_UseItem(save_data.ap,prec,PowerUpType.Armour);
				}
			}
			else	// death
			{
				// Before the death is resolved, the timed player effects are turned off and the
				// esp timer is zeroed.
				player.FreezeTimeOff();
				player.SuperLightOff();
				player.MagicSheildAllOff(false);
				
				prec.esp_timer = 0;
				
				prec.lives--;
				
				// In weak sauce, the mode that starts with lives to spare, a death with lives left
				// restarts the level through the fade instead of ending the game. The corpse keeps
				// the player's sprite row.
				if ( prec.play_mode == PlayMode.WeakSauce && prec.lives > 0 )
				{
					// The Dying state, with no change to GameOver, keeps GameOverLoop from
					// running. The fade and the you_died trigger carry the restart instead.
					prec.state = PlayerState.Dying;
					Engine.triggers.ClearTrigger("fade_done");
					Engine.triggers.SetTrigger("fade_out");
					Engine.triggers.SetTrigger("you_died");
					
					prec.current_powerup = PowerUpType.None;

					// The player is hidden and its collision box turned off, so the corpse actor
					// stands in during the fade.
					player.colbox.active = false;
					player.hide = true;
					Engine.sound.SoundStopByChannelMask( (int)GameSoundChannels.SFXChannels );
					Engine.sound.SoundPlay( 8, "you_died", 0, save_data.sfx_volume );
					
					GameObject corpse = null;
					// The corpse is set up only if CreateSceneActor succeeds. An iceball killer
					// also changes the corpse's column and is removed from the scene.
					if ( Scene.CreateSceneActor( "player_corpse", out corpse ) )
					{
						SpriteObject corpse_sprite = (SpriteObject)corpse;
						corpse_sprite.mat.Trans( player.center );
						corpse_sprite.mat.z = -27;
						corpse_sprite.image.row = player.image.row;
						if ( monster is WandererObject && ((WandererObject)monster).is_iceball )
						{
							corpse_sprite.image.colomn = 12;
							monster.Kill();
						}
					}
					
					return;
				}
	
				// The real death: an iceball freezes the player and is removed, and any other
				// killer plays the death animation.
				if ( monster is WandererObject && ((WandererObject)monster).is_iceball )
				{
					player.SetAnim( "player_freeze", true, true );
					monster.Kill();
				}
				else
					player.SetAnim( "player_die", true, true );

				// Setting GameOver makes Loop run GameOverLoop from the next frame, which starts
				// the game-over fade.
				state = GameState.GameOver;
	
				Engine.sound.SoundStopByChannelMask( (int)GameSoundChannels.SFXChannels );
				Engine.sound.SoundPlay( 8, "gameover", 0, save_data.sfx_volume );
	
				music.StopMusic();
	
				player.colbox.active = false;
				// The Dead state comes after the animation and sound are started. Achievements
				// then record the death from the updated record.
				prec.state = PlayerState.Dead;
				
				achievements.UpdateProgress_Death(save_data.ap,prec);
				
				if ( commentary_player != null )
					commentary_player.Death();
			}
		}
		
		/// <summary>
		/// Counts a monster hide toward an adventure quest. Mode and quest type are checked before
		/// the colliders, so outside a hide-collecting quest nothing changes and the hide stays.
		/// </summary>
		public static void PlayerOnHideColCB( CollisionData cdata )
		{
			PlayerRecord prec = GetPlayerRecord(0);
			
			if ( prec.play_mode != PlayMode.AdventureMix )
				return;
			
			if ( prec.quest.subquests[0].type != QuestType.CollectMonsterHides )
				return;
			
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
				return;
			
			GameSpriteObject hide = (GameSpriteObject)cdata.parent_b;
			
			// Only hides whose name matches the quest target are counted and removed; any other
			// hide stays on the floor.
			if ( prec.quest.subquests[0].target.Equals( hide.name ) == false )
				return;

			// Any progress shows a floating +1 and adds a quest point. The small quest_point sound
			// plays only when the quest is not yet complete, so it does not sound over
			// quest_complete.
			QuestUpdateReturnCode res = prec.quest.UpdateProgress( QuestType.CollectMonsterHides, hide.name );
			
			if ( res != QuestUpdateReturnCode.NoChange )
			{
				CreateFloatingScore( 1, hide.mat.x, hide.mat.y+2 );
				prec.quest_points++;
				if ( res != QuestUpdateReturnCode.Completed )
				{
					Engine.sound.SoundPlay( 4, "quest_point", 0, save_data.sfx_volume );
				}
			}
			
			if ( res == QuestUpdateReturnCode.Completed )
			{
				// On completion the quest_complete trigger is set, the completed count goes up and
				// mode unlocks are checked against that new count.
				Engine.triggers.SetTrigger("quest_complete");
				Engine.sound.SoundPlay( 8, "quest_complete", 0, save_data.sfx_volume );
				
				prec.quests_completed++;
				
				achievements.UpdateProgress_CompleteQuest(save_data.ap, prec);
				
				CheckModeUnlock( prec.play_mode, prec.quests_completed );
			}

			hide.Kill();
		}
		
		/// <summary>
		/// Catches a returning boomerang. It ignores a boomerang that has bounced, and one whose
		/// centre is more than 4 units from the player's. The squared distance is compared with 16,
		/// so an offset of (3,3) gives 18 and is rejected.
		/// </summary>
		public static void PlayerOnBoomerangColCB( CollisionData cdata )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			if ( !( cdata.parent_a is PlayerObject ) )
			return;
			
			if ( !( cdata.parent_b is BoomerangObject ) )
			return;
			
			PlayerObject player = (PlayerObject)cdata.parent_a;
			BoomerangObject boomerang = (BoomerangObject)cdata.parent_b;
			
			if ( boomerang.bounce_count > 0 )
			return;
			
			float dx = boomerang.center.x - player.center.x;
			float dy = boomerang.center.y - player.center.y;
			float dist = dx*dx+dy*dy;
			
			if ( dist > 16.0f )
			return;

			boomerang.Kill();

			// If the player holds a powerup, a powerup_boomerang item carrying that type is
			// dropped at the player's position. It is inactive and already collided, so it is not
			// picked up again on the spot.
			if ( prec.current_powerup != PowerUpType.None )
			{
				GameObject go;
				Scene.CreateSceneActor( "powerup_boomerang", out go );
				
				if ( go != null )
				{
					PowerUpObject pobj = (PowerUpObject)go;
					pobj.placed = true;
					player.mat.CopyTo( pobj.mat );
					pobj.mat.z = 10.0f;
					pobj.UpdateObjMatrix();
					pobj.AddLight(false);
					pobj.type = prec.current_powerup;
					pobj.active = false;
					pobj.collided = true;
				}
			}

			Engine.sound.SoundPlay( 32, "pickup_powerup", 0, Game.save_data.sfx_volume );
		}
		
		/// <summary>
		/// Picks up or swaps a powerup. Nothing happens while shielding or when the item matches
		/// what is held. An empty-handed player always takes it. A player who holds something swaps
		/// only with an item that is already active.
		/// </summary>
		public static void PlayerOnPowerUpColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
			return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
			return;
			
			PlayerObject player = (PlayerObject)cdata.parent_a;
			// The group check above only proves a GameSpriteObject, but this cast assumes every
			// object in the powerup group is a PowerUpObject.
			PowerUpObject pobj = (PowerUpObject)cdata.parent_b;

			PlayerRecord prec = GetPlayerRecord(0);

			if ( prec.state == PlayerState.Sheilding )
			return;
			
			if ( pobj.type == prec.current_powerup )
			return;
			
			if ( prec.current_powerup == PowerUpType.None )
			pobj.active = true;
			
			pobj.collided = true;
			
			if ( !pobj.active )
			return;
			
			
			// The item takes on the player's old powerup. For example, holding a Torch and
			// touching a Sheild leaves the player with Sheild and the item showing Torch. If
			// nothing was held, the item becomes None.
			PowerUpType hold = prec.current_powerup;
			prec.current_powerup = pobj.type;
			pobj.type = hold;

			PowerUpObject.SetPowerUpImage( pobj, hold );

			// The item is deactivated after the swap, so standing on it does not swap back
			// straight away.
			pobj.active = false;

			Engine.sound.SoundPlay( 32, "pickup_powerup", 0, Game.save_data.sfx_volume );
			
			if ( commentary_player != null )
			commentary_player.Action("pickup_"+prec.current_powerup.ToString().ToLower());
		}
		
		/// <summary>
		/// Spawns a rising "+value" text at (x, y) with z 60. It shifts left by 2.5 units for each
		/// character after the first, so "+25" moves 5 units left.
		/// </summary>
		public static void CreateFloatingScore( int value, float x, float y )
		{
			GameObject sound = null;
			TextObject text = null;
			VelocityObject vel = null;

			Scene.CreateSceneActor( "points", out sound );
			text = (TextObject)sound;
			text.text = "+" +value.ToString();

			text.FindKid<VelocityObject>( 0, ref vel );
			vel.trans.val.Set( x, y, 60 );
			vel.trans.val.x -= (text.text.Length-1)*(5.0f/2.0f);
		}
		
		/// <summary>
		/// Same as CreateFloatingScore but shows " nUP". The leading space makes " 2UP" four
		/// characters long, so it shifts 7.5 units left.
		/// </summary>
		public static void CreateFloating1Up( int value, float x, float y )
		{
			GameObject go;
			TextObject text;
			VelocityObject vel = null;
			
			Scene.CreateSceneActor( "points", out go );
			text = (TextObject)go;
			text.text = " "+value.ToString()+"UP";

			text.FindKid<VelocityObject>( 0, ref vel );
			vel.trans.val.Set( x, y, 60 );
			vel.trans.val.x -= (text.text.Length-1)*(5.0f/2.0f);
		}
		
		/// <summary>
		/// Spawns a floating icon for a powerup type. If attach_to is given, an AttachmentObject
		/// child records its id so the icon can follow that object.
		/// </summary>
		public static void CreateFloatingPowerupIcon( PowerUpType type, float x, float y, GameObject attach_to )
		{
			GameObject go;
			TextObject text;
			VelocityObject vel = null;

			Scene.CreateSceneActor( "powerup_icon", out go );
			text = (TextObject)go;
			text.text = PowerUpObject.GetIconString(type);

			text.FindKid<VelocityObject>( 0, ref vel );
			vel.trans.val.Set( x, y, 60 );
			
			if ( attach_to != null )
			{
				AttachmentObject ao = null;
				text.CreateKid<AttachmentObject>( ref ao, 0 );
				if ( ao != null )
				{
					ao.target_id = attach_to.id;
				}
			}
		}
		
		/// <summary>
		/// Scores a treasure pickup. In maxima mash the value is multiplied and rounded down: 25 at
		/// a 1.5 multiplier gives 37.5, which becomes 37. The score rises in every mode.
		/// </summary>
		public static void PlayerOnTreasureColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
				return;
			
			GameSpriteObject treasure = (GameSpriteObject)cdata.parent_b;
			
			PlayerRecord prec = GetPlayerRecord(0);
			
			int val = treasure.value;
			if ( prec.play_mode == PlayMode.MaximaMash )
			{
				float v = treasure.value;
				v *= prec.mmash_lvl_info.score_multiplier;
				val = (int)Math.Floor(v);
			}
			
			prec.score += val;
			Engine.sound.SoundPlay( 2, "pickup_treasure", 0, save_data.sfx_volume );

			prec.RecordTreasureGrab( treasure.name );
			
			achievements.UpdateProgress_CollectTreasure(save_data.ap, prec, treasure);
			
			if ( commentary_player != null )
				commentary_player.Action( "pickup_treasure" );
			
			// Outside adventure mode the floating number shows the scored value. In adventure mode
			// it shows a quest point instead, and only when the pickup advanced the quest.
			if ( prec.play_mode != PlayMode.AdventureMix )
			{
				CreateFloatingScore( val, treasure.mat.x, treasure.mat.y+2 );
			}
			else
			{
				QuestUpdateReturnCode res = prec.quest.UpdateProgress( QuestType.CollectTreasures, treasure.name );
				
				if ( res != QuestUpdateReturnCode.NoChange )
				{
					CreateFloatingScore( 1, treasure.mat.x, treasure.mat.y+2 );
					prec.quest_points++;
					if ( res != QuestUpdateReturnCode.Completed )
					{
						Engine.sound.SoundPlay( 4, "quest_point", 0, save_data.sfx_volume );
					}
				}
				
				if ( res == QuestUpdateReturnCode.Completed )
				{
					Engine.triggers.SetTrigger("quest_complete");
					Engine.sound.SoundPlay( 8, "quest_complete", 0, save_data.sfx_volume );
					
					prec.quests_completed++;
					
					achievements.UpdateProgress_CompleteQuest(save_data.ap, prec);
					
					CheckModeUnlock( prec.play_mode, prec.quests_completed );
				}
			}

			treasure.Kill();
		}

		/// <summary>
		/// Adds the pickup's value to lives, so one item can grant more than one life, and shows a
		/// matching floating "UP" text.
		/// </summary>
		public static void PlayerOnExtraLifeColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is PlayerObject ) )
				return;
			
			if ( !( cdata.parent_b is GameSpriteObject ) )
				return;
			
			GameSpriteObject extra_life = (GameSpriteObject)cdata.parent_b;
			
			PlayerRecord prec = GetPlayerRecord(0);
			
			prec.lives += extra_life.value;
			Engine.sound.SoundPlay( 32, "pickup_extra_life", 0, save_data.sfx_volume );

			CreateFloating1Up( extra_life.value, extra_life.mat.x, extra_life.mat.y+2 );
			
			extra_life.Kill();
		}

		/// <summary>
		/// Handles knives, lightning, boomerangs and magic shields hitting monsters. Dead objects
		/// on either side are ignored. weapon stays null if the attacker is not a GameSpriteObject.
		/// </summary>
		public static void WeaponOnMonsterColCB( CollisionData cdata )
		{
			if ( cdata.parent_a != null && cdata.parent_a.dead == true )
				return;
			
			if ( cdata.parent_b != null && cdata.parent_b.dead == true )
				return;

			GameSpriteObject weapon = null;
			PlayerRecord prec = GetPlayerRecord(0);

			if ( cdata.parent_a is GameSpriteObject )
				weapon = (GameSpriteObject)cdata.parent_a;

			if ( !( cdata.parent_b is MonsterObject ) )
				return;

			MonsterObject monster = (MonsterObject)cdata.parent_b;

			// freeze monster
			if ( cdata.parent_a is ProjectileObject && ((ProjectileObject)cdata.parent_a).freeze_monsters )
			{
				if ( cdata.parent_b is WandererObject && !((WandererObject)cdata.parent_b).is_iceball )
				{
					monster.frozen = true;

					PointLightObject pl = null;
					if ( GameObject.FindObject<PointLightObject>( monster.light_id, ref pl ) )
					{
						pl.Kill();
					}
				}

				((ProjectileObject)cdata.parent_a).MakeHitMonsterActor( monster.center );
				Engine.sound.SoundPlay( 128, "monster_freeze", 0, save_data.sfx_volume );
				cdata.parent_a.Kill();
				
				achievements.UpdateProgress_KillMonster(save_data.ap, prec, monster, weapon);
				
				return;
			}
			
			// monster not frozen! then...
			if ( cdata.parent_a is MagicSheildObject )
			{
				// A magic shield does nothing to frozen monsters or while the player_pause trigger
				// is set, and the shield is not used up in those cases.
				if ( monster.frozen || Engine.triggers.CheckTrigger("player_pause") )
					return;
			}

			// Wanderers die here. Projectile and lightning kill counts feed achievements, and a
			// frozen wanderer plays ice_break in place of its own death sound.
			if ( monster is WandererObject )
			{
				bool give_treasure = true;
				GameObject to = null;
				WandererObject wanderer = (WandererObject)monster;
				GameSpriteObject treasure = null;

				// if its a projectile, increment the kill count.
				// this will be used to know if it reflected at least once
				// to gount at achievements
				if ( weapon is ProjectileObject )
				{
					((ProjectileObject)weapon).kill_count++;
					prec.IncWeaponGroupKills( ((ProjectileObject)weapon).weapon_group_id );
				}

				if ( weapon is LightningObject )
				{
					((LightningObject)weapon).kill_count++;
					prec.IncWeaponGroupKills( ((LightningObject)weapon).weapon_group_id );
				}
				
				achievements.UpdateProgress_KillMonster(save_data.ap, prec, monster, weapon);

				// sounds
				if ( wanderer.die_sound != null )
				{
					if ( wanderer.frozen )
					{
						Engine.sound.SoundPlay( 128, "ice_break", 0, save_data.sfx_volume );
					}
					else
					{
						Engine.sound.SoundPlay( 128, wanderer.die_sound, 0, save_data.sfx_volume );
					}
				}
				
				// corpse
				if ( wanderer.die_image != null )
				{
					// killed wandere has corpse
					monster.image.Set( wanderer.die_image );
					// A wanderer with a die image leaves a corpse. When the corpse is an adventure
					// quest's hide target, its collision group becomes hide so PlayerOnHideColCB
					// collects it, and it drops no treasure. Other corpses lose collision.
					monster.is_dead = true;
					
					// quest mode corpses stick around until player grabs them
					if ( prec.play_mode          == PlayMode.AdventureMix &&
						 prec.quest.subquests[0].type == QuestType.CollectMonsterHides &&
						 prec.quest.subquests[0].target.Equals( monster.name ) )
					{
						monster.colbox.collision_group = "hide";
						give_treasure = false;
					}
					else
					{
						// default, corpses remain until player walks on them
						monster.colbox.active = false;
					}
					
					// if its frozen, make the corpse disappear with a sprite object
					if ( wanderer.frozen )
					{
						// A frozen wanderer also gets a separate monster_corpse sprite at its
						// centre, as well as its own corpse image.
						Scene.CreateSceneActor( "monster_corpse", out to );
						SpriteObject corpse = (SpriteObject)to;
						corpse.image.Set( 9, 8, false, false );
						corpse.mat.Trans( wanderer.center );
						corpse.mat.z = -9;
					}
				}
				else
				{
					monster.Kill();		// no corpse
				}
				

				// give treasure
				if ( give_treasure )
				{
					// The treasure is dropped at the monster's centre with z 10. The same weighted
					// flip as the frozen path chooses between the high and low drop.
					string name = wanderer.treasure_drop_low;
					if (Engine.random.CoinFlipWeighted(1000,wanderer.treasure_drop_high_odds))
					{
						name = wanderer.treasure_drop_high;
					}
					Scene.CreateSceneActor( name, out to );
					treasure = (GameSpriteObject)to;
					treasure.mat.Trans( monster.center );
					treasure.mat.z = 10;
					treasure.placed = true;
					treasure.UpdateObjMatrix();
					treasure.AddLight(false);
				}
				
				// Records the kill on the player record, then checks adventure kill quests for the
				// monster's name.
				prec.RecordMonsterKill( monster.name );
				
				DoMonsterKillQuestPoints( monster.name, monster.center );
				
				if ( commentary_player != null )
					commentary_player.Action( "kill" );
			}
			else
			{
				// Non-wanderers, such as bosses, are not killed here. They turn away from the
				// attacker, except the wizard, which also plays no monster_die sound. A
				// projectile's pass_through_monsters is cleared so the projectile is removed
				// further down.
				if ( !( monster is WizardObject ) )		// wizard kill sound is thunder from lightning
				{
					monster.TurnAwayFrom( ((RenderObject)cdata.parent_a).center );
					Engine.sound.SoundPlay( 128, "monster_die", 0, save_data.sfx_volume );
				}
				
				if ( cdata.parent_a is ProjectileObject )
					((ProjectileObject)cdata.parent_a).pass_through_monsters = false;
				
				achievements.UpdateProgress_KillMonster(save_data.ap, prec, monster, weapon);
			}

			// kill the shield
			if ( cdata.parent_a is MagicSheildObject )
			{
				// A magic shield that hit a monster is spent. The owning player is found by id and
				// only that shield is turned off.
				MagicSheildObject sheild = (MagicSheildObject)cdata.parent_a;

				PlayerObject player = null;
				GameObject.FindObject<PlayerObject>( sheild.player_id, ref player );
				if ( player != null )
				player.MagicSheildOff(sheild.id);
			}

			// make projectiles bounce off only
			if ( cdata.parent_a is ProjectileObject )
			{
				// Projectiles show a hit effect on every monster hit, and are removed unless they
				// still pass through monsters.
				ProjectileObject projectile = (ProjectileObject)cdata.parent_a;
				projectile.MakeHitMonsterActor( monster.center );
				if ( !projectile.pass_through_monsters )
				projectile.Kill();
			}

			// break lightning streams
			if ( cdata.parent_a is LightningObject && !( cdata.parent_b is WandererObject ) )
			{
				((LightningObject)cdata.parent_a).BreakStream();
			}
			
			// break fireball streams
			if ( cdata.parent_a is FireblastObject && !( cdata.parent_b is WandererObject ) )
			{
				((FireblastObject)cdata.parent_a).BreakStream();
			}
		}

		/// <summary>
		/// Gives adventure kill-quest progress for a monster name at pos, using the same +1,
		/// quest_point and quest_complete steps as the pickup handlers. In other modes it does
		/// nothing.
		/// </summary>
		public static void DoMonsterKillQuestPoints( string monster_name, Vec3 pos )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			if ( prec.play_mode == PlayMode.AdventureMix )
			{
				QuestUpdateReturnCode res = prec.quest.UpdateProgress( QuestType.KillMonsters, monster_name );
				
				if ( res != QuestUpdateReturnCode.NoChange )
				{
					CreateFloatingScore( 1, pos.x, pos.y+2 );
					prec.quest_points++;
					if ( res != QuestUpdateReturnCode.Completed )
					{
						Engine.sound.SoundPlay( 4, "quest_point", 0, save_data.sfx_volume );
					}
				}
				
				if ( res == QuestUpdateReturnCode.Completed )
				{
					Engine.triggers.SetTrigger("quest_complete");
					Engine.sound.SoundPlay( 8, "quest_complete", 0, save_data.sfx_volume );
					
					prec.quests_completed++;
					
					achievements.UpdateProgress_CompleteQuest(save_data.ap, prec);
					
					CheckModeUnlock( prec.play_mode, prec.quests_completed );
				}
			}
		}
		
		/// <summary>
		/// Two monsters that touch both turn away from each other's centre.
		/// </summary>
		public static void MonsterOnMonsterColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is MonsterObject ) )
				return;
			
			if ( !( cdata.parent_b is MonsterObject ) )
				return;
			
			MonsterObject monster1 = (MonsterObject)cdata.parent_a;
			MonsterObject monster2 = (MonsterObject)cdata.parent_b;

			monster1.TurnAwayFrom( monster2.center );
			monster2.TurnAwayFrom( monster1.center );
		}

		/// <summary>
		/// Like MonsterOnMonsterColCB, except that when mmash_lvl_info.boss_level is set the first
		/// party keeps its course. The flag is read in every mode, not just maxima mash.
		/// </summary>
		public static void MonsterOnWtorchColCB( CollisionData cdata )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			if ( !( cdata.parent_a is MonsterObject ) )
				return;
			
			if ( !( cdata.parent_b is MonsterObject ) )
				return;

			MonsterObject monster1 = (MonsterObject)cdata.parent_a;
			MonsterObject monster2 = (MonsterObject)cdata.parent_b;

			if ( !prec.mmash_lvl_info.boss_level )
				monster1.TurnAwayFrom( monster2.center );
			monster2.TurnAwayFrom( monster1.center );
		}

		/// <summary>
		/// Two stones that collide destroy each other. Each hit effect is placed 6 units past its
		/// own centre, away from the other stone. With centres at x 40 and 30, the effects land at
		/// 46 and 24.
		/// </summary>
		public static void StoneOnStoneColCB( CollisionData cdata )
		{
			if ( !( cdata.parent_a is ProjectileObject ) )
				return;

			if ( !( cdata.parent_b is ProjectileObject ) )
				return;

			ProjectileObject p1 = (ProjectileObject)cdata.parent_a;
			ProjectileObject p2 = (ProjectileObject)cdata.parent_b;

			p1.test.Set(p1.center);
			p2.test.Set(p2.center);
			if ( p1.center.x > p2.center.x )
			{
				p1.test.x += 6;
				p2.test.x -= 6;
			}
			else
			{
				p1.test.x -= 6;
				p2.test.x += 6;
			}

			p1.MakeHitWallActor( p1.test );
			p2.MakeHitWallActor( p2.test );

			p1.Kill();
			p2.Kill();
		}

		/// <summary>
		/// Brings up the online system, before the other setup steps run.
		/// </summary>
		public static void PreInit()
		{
			online.Init();
		}
		
		/// <summary>
		/// Returns the single shared record for any player_num.
		/// </summary>
		public static PlayerRecord GetPlayerRecord( int player_num )
		{
			return player_record;
		}
		
		/// <summary>
		/// Copies the resumable parts of the record into the continue data and saves it, returning
		/// the save result. NextLevel passes true; game over and quit pass false. Practice mode is
		/// always stored as invalid.
		/// </summary>
		private static bool SaveContinueData( bool is_valid )
		{
			PlayerRecord prec = GetPlayerRecord(0);
			if ( prec.play_mode == PlayMode.Practice )
				is_valid = false;
			
			save_data.continue_data.levels_cleared = prec.levels_cleared;
			save_data.continue_data.current_level = prec.current_level;
			save_data.continue_data.current_powerup = prec.current_powerup;
			save_data.continue_data.score = prec.score;
			save_data.continue_data.mode = prec.play_mode;
			save_data.continue_data.lives = prec.lives;
			save_data.continue_data.character = prec.character;
			save_data.continue_data.quests_completed = prec.quests_completed;
			save_data.continue_data.quest_points = prec.quest_points;
			save_data.continue_data.wearing_armour = prec.wearing_armour;
			save_data.continue_data.magic_sheild_count = prec.magicsheild_on_count;
			
			// Rescue relish progress is stored only for that mode and reset for every other mode,
			// so an old rescue state is not carried into a later continue.
			if ( prec.play_mode == PlayMode.RescueRelish )
			{
				save_data.continue_data.rescue_data.SetFromPrec( prec );
			}
			else
			{
				save_data.continue_data.rescue_data.Reset();
			}
			
			save_data.continue_data.valid = is_valid;
			
			return save_data.Save();
		}
		
		/// <summary>
		/// Stores score as the mode's best when none is stored yet or it is strictly higher, and
		/// returns true in that case. An equal score returns false and leaves the stored value.
		/// </summary>
		public static bool UpdatePersonalBests( PlayMode mode, int score )
		{
			int pbest;
			if ( !save_data.pbests.TryGetValue( mode, out pbest ) || score > pbest )
			{
				save_data.pbests[mode] = score;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Reads key=value pairs from data_path/conf.txt, falling back to /Application/conf.txt,
		/// and copies them onto conf's fields. The platform rules run after this, so the file
		/// cannot override them.
		/// </summary>
		public static void LoadConf()
		{
			Dictionary<string,string> temp_conf = new Dictionary<string, string>();

			// load local conf, if any
			if ( !FileHelpers.LoadKeyValuePairs( Engine.data_path+"/conf.txt", "=", ref temp_conf ) )
			{
				// fallback to root
				FileHelpers.LoadKeyValuePairs( "/Application/conf.txt", "=", ref temp_conf );
			}
			
			ObjHelpers.KeyValuePairsToObjFields( temp_conf, conf );
			temp_conf = null;

			// PSM always turns network scoreboards off. sdl turns them on only when the online
			// system is enabled.
			if ( Engine.platform.Equals( "PSM" ) )
				conf.use_network_scoreboards = false;

			if ( Engine.platform.Equals( "sdl" ) && online.enabled == true )
				conf.use_network_scoreboards = true;
		}

		/// <summary>
		/// Init is called before Load so the manager is ready before stored tables are read.
		/// </summary>
		public static void HighScoreInit()
		{
			highscore_mgr.Init();
			highscore_mgr.Load();
		}

		/// <summary>
		/// Scales the saved deadzone setting by 0.05 for both stick axes. A setting of 4 gives a
		/// deadzone of 0.2.
		/// </summary>
		public static void UpdateJoystickDeadzone()
		{
			float dz_mult = 0.05f;
			Engine.input.hw_input.joysticks[0].axis[0].SetDeadZone( save_data.deadzone * dz_mult );
			Engine.input.hw_input.joysticks[0].axis[1].SetDeadZone( save_data.deadzone * dz_mult );
		}

		/// <summary>
		/// One-time setup. The order matters: save data must load before SetupModeUnlocks and
		/// UpdateJoystickDeadzone, since both read it, and the music player needs the game_tunes
		/// asset to exist already.
		/// </summary>
		public static void Initialize()
		{
			Engine.ConsoleWriteLine( "Instant Dungeon! v" + version );
			Engine.ConsoleWriteLine( "Game.Initialize() starting..." );
			// create basic start map
			TileMap basic_start = new TileMap( conf.start_map_width, conf.start_map_height );
			// A blank map named dungeon is registered at the configured start size. SizeDungeon
			// later replaces the map inside the asset whenever a level needs another size.
			TileMapAsset tma = new TileMapAsset();
			tma.map = basic_start;
			tma.name = "dungeon";
			Engine.assets.Add( tma );

			// gen music player
			GameMusicAsset gma = null;
			// The music player is built even if the find fails and gma stays null.
			Engine.assets.Find<GameMusicAsset >( "game_tunes", ref gma );
			music = new GameMusicPlayer( gma );
			
			// load achievements
			achievements.LoadDefinitions( Engine.data_path+"/achievements.txt" );
			
			// The game begins on the title state, although the title scene itself is created later
			// by Start.
			state = GameState.TitleScreen;

			save_data.Load();
			
			// unlock modes that have been used before
			SetupModeUnlocks();

			// setup input
			// DPAD

			// left
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].dpad[2], Engine.input.game_input.player_input[0].left ) );
			// right
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].dpad[3], Engine.input.game_input.player_input[0].right ) );
			// up
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].dpad[0], Engine.input.game_input.player_input[0].up ) );
			// down
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].dpad[1], Engine.input.game_input.player_input[0].down ) );

			// LEFT ANALOG

			// down
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].axis[1], Engine.input.game_input.player_input[0].down, InputMapModeEnum.ADD, 0.0f, 0.49f ) );
			// up
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].axis[1], Engine.input.game_input.player_input[0].up, InputMapModeEnum.ADD, 0.51f, 1.0f ) );
			// left
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].axis[0], Engine.input.game_input.player_input[0].left, InputMapModeEnum.ADD, 0.0f, 0.49f ) );
			// right
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].axis[0], Engine.input.game_input.player_input[0].right, InputMapModeEnum.ADD, 0.51f, 1.0f ) );

			// KEYBOARD

			// LEFT
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Left ], Engine.input.game_input.player_input[0].left ) );
			// RIGHT
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Right ], Engine.input.game_input.player_input[0].right ) );
			// UP
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Up ], Engine.input.game_input.player_input[0].up ) );
			// DOWN
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Down ], Engine.input.game_input.player_input[0].down ) );

			// WASD KEYBOARD
			// W_LEFT
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.a ], Engine.input.game_input.player_input[0].left ) );
			// RIGHT
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.d ], Engine.input.game_input.player_input[0].right ) );
			// UP
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.w ], Engine.input.game_input.player_input[0].up ) );
			// DOWN
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.s ], Engine.input.game_input.player_input[0].down ) );

			// NUM PAD KEYBOARD
			// W_LEFT
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.KP_4 ], Engine.input.game_input.player_input[0].left ) );
			// RIGHT
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.KP_6 ], Engine.input.game_input.player_input[0].right ) );
			// UP
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.KP_8 ], Engine.input.game_input.player_input[0].up ) );
			// DOWN
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.KP_2 ], Engine.input.game_input.player_input[0].down ) );

			// ACTION
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[0], Engine.input.game_input.player_input[0].action ) );
			// Four pad buttons, and below them several keys, all map to the same action input, so
			// any of them works. The analog mappings above use the ranges 0–0.49 and 0.51–1.0,
			// which leave a small gap around the centre value 0.5.
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[1], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[2], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[3], Engine.input.game_input.player_input[0].action ) );

			// Keyboard action keys: space, both controls, both enters, x, c and k.
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Space ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.LeftControl ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.RightControl ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.KeypadEnter ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Enter ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.x ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.c ], Engine.input.game_input.player_input[0].action ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.k ], Engine.input.game_input.player_input[0].action ) );

			// PAUSE
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.Escape ], Engine.input.game_input.player_input[0].pause ) );
			// Pause can come from escape, p, or pad buttons 6, 7 or 9.
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.p ], Engine.input.game_input.player_input[0].pause ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[6], Engine.input.game_input.player_input[0].pause ) );
			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[7], Engine.input.game_input.player_input[0].pause ) );

			Engine.input.InputMapAdd( new InputMap( Engine.input.hw_input.joysticks[0].buttons[9], Engine.input.game_input.player_input[0].pause ) );

			// Applied here because the saved deadzone was loaded a few steps earlier.
			UpdateJoystickDeadzone();

			// add collision callbacks
			Engine.collision.Add( "player", "door", PlayerOnDoorColCB );
			// Group names must match the collision_group strings on objects. For example,
			// WeaponOnMonsterColCB renames corpse groups to hide so the player–hide callback picks
			// them up.
			Engine.collision.Add( "player", "key", PlayerOnKeyColCB );
			Engine.collision.Add( "player", "treasure", PlayerOnTreasureColCB );
			Engine.collision.Add( "player", "powerup", PlayerOnPowerUpColCB );
			Engine.collision.Add( "player", "extra_lives", PlayerOnExtraLifeColCB );
			Engine.collision.Add( "player", "hide", PlayerOnHideColCB );
			Engine.collision.Add( "player", "rescue_character", PlayerOnRescueCharacterCB );
			Engine.collision.Add( "player", "boomerang", PlayerOnBoomerangColCB );

			// monster collision
			Engine.collision.Add( "monster", "monster", MonsterOnMonsterColCB );
			// Wandering torches reuse the plain monster callback with each other and a separate
			// one against monsters.
			Engine.collision.Add( "stone", "stone", StoneOnStoneColCB );
			Engine.collision.Add( "monster", "wtorch", MonsterOnWtorchColCB );
			Engine.collision.Add( "wtorch", "wtorch", MonsterOnMonsterColCB );

			// weapon collision
			Engine.collision.Add( "knife", "monster", WeaponOnMonsterColCB );
			// Every weapon group is registered against both monster and snake so snake parts take
			// weapon hits too.
			Engine.collision.Add( "knife", "snake", WeaponOnMonsterColCB );
			Engine.collision.Add( "lightning", "monster", WeaponOnMonsterColCB );
			Engine.collision.Add( "lightning", "snake", WeaponOnMonsterColCB );
			Engine.collision.Add( "boomerang", "monster", WeaponOnMonsterColCB );
			Engine.collision.Add( "boomerang", "snake", WeaponOnMonsterColCB );

			// bad guys
			Engine.collision.Add( "player", "monster", PlayerOnMonsterColCB );
			// Every hazard group that touches the player goes through PlayerOnMonsterColCB, which
			// sorts them by type.
			Engine.collision.Add( "player", "snake", PlayerOnMonsterColCB );
			Engine.collision.Add( "player", "lightning", PlayerOnMonsterColCB );
			Engine.collision.Add( "player", "dragon_fireball", PlayerOnMonsterColCB );
			Engine.collision.Add( "player", "stone", PlayerOnMonsterColCB );

			// The same hazards are registered against the follower, including snake and lightning.
			Engine.collision.Add( "follower", "monster", FollowerOnMonsterCB );
			Engine.collision.Add( "follower", "dragon_fireball", FollowerOnMonsterCB );
			Engine.collision.Add( "follower", "stone", FollowerOnMonsterCB );
			Engine.collision.Add( "follower", "snake", FollowerOnMonsterCB );
			Engine.collision.Add( "follower", "lightning", FollowerOnMonsterCB );

			Engine.ConsoleWriteLine( "Game.Initialize() complete..." );
		}

		/// <summary>
		/// Resets the record, marks the existing door and player as unplaced, then builds a fresh
		/// level through NextLevel. It is reached after game over or high score entry.
		/// </summary>
		public static void Restart()
		{
			PlayerRecord prec = GetPlayerRecord(0);

			// restart game
			prec.Reset();

			SceneObject scene = null;
			Engine.objects.FindKid<SceneObject>( "dungeon", ref scene, 0 );

			if ( scene != null )
			{
				DoorObject door = null;
				scene.FindKid<DoorObject>( "door", ref door, 0 );

				if ( door != null )
				{
					door.placed = false;
				}
			}

			PlayerObject player = null;
			Scene.FindSceneActor<PlayerObject>( "player", ref player );
			// The player lookup is not null-checked before this use, unlike the door lookup above.
			player.placed = false;

			NextLevel();
		}
		
		/// <summary>
		/// Spawns a powerup actor of the given type, or does nothing if the actor could not be
		/// created.
		/// </summary>
		public static void CreatePowerUp( PowerUpType type )
		{
			GameObject go;
			PowerUpObject pwr;
			
			Scene.CreateSceneActor( "powerup", out go );
			
			if ( go == null )
				return;

			pwr = (PowerUpObject)go;
			pwr.type = type;
		}

		/// <summary>
		/// A door is requested on every call. A key is also requested, except in rescue relish,
		/// where it is given only on dungeon levels outside the return phase.
		/// </summary>
		public static void AddKeyAndDoor()
		{
			PlayerRecord prec = GetPlayerRecord(0);

			Engine.triggers.SetTrigger("new_door");
			if (prec.play_mode == PlayMode.RescueRelish)
			{
				if (prec.rescue_relish_return_phase == false &&
					prec.level_type == LevelType.Dungeon )
				{
					Engine.triggers.SetTrigger("new_key");
				}
			}
			else
			{
				Engine.triggers.SetTrigger("new_key");
			}
		}
		
		/// <summary>
		/// Requests the level's powerups. Dungeon levels get a count that grows with depth, plus
		/// torches and super lights deeper down; boss levels get shields. Maxima mash with a bag of
		/// holding gets none.
		/// </summary>
		public static void AddPowerUps()
		{
			int i, count;

			PlayerRecord prec = GetPlayerRecord(0);
			
			if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.bag_of_holding )
				return;
			
			if ( prec.level_type == LevelType.Dungeon )
			{
				// The base count grows with dungeon depth. If boss_levels_every were 5, the
				// divisor would be (5-1)/2 = 2, so dungeon level 1 gives 1 powerup, level 3 gives
				// 2 and level 5 gives 3.
				int x = 1 + (prec.dungeon_level-1) / ((Game.conf.boss_levels_every-1)/2);

				if ( prec.play_mode == PlayMode.AdventureMix )
				{
					if ( prec.quest.subquests[0].type == QuestType.KillMonsters ||
						prec.quest.subquests[0].type == QuestType.CollectMonsterHides )
					{
						// Kill and hide quests get extra powerups: a base of 4 becomes 4+1 = 5,
						// then 6.
						x += x / 4;
						x += 1;
					}
				}
				
				GamePowerUpProgressionAsset pups = null;
				Engine.assets.Find<GamePowerUpProgressionAsset>( "powerup_order", ref pups );
				
				// force a freeze time powerup every round
				bool freeze_given = false;
				
				PowerUpType pt = PowerUpType.None;
				for ( i = 0; i < x; i++ )
				{
					// Powerup types cycle through the asset's order by index, wrapping at count.
					// If an index is missing, TryGetValue sets pt to the enum's default value.
					// Without the asset, pt keeps its previous value.
					if ( pups != null && pups.count > 0 )
					{
						int r = i % pups.count;
						pt = PowerUpType.None;
						pups.order.TryGetValue( r, out pt );
					}

					// single powerup overrides progression (mmash)
					if (prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.single_powerup != PowerUpType.None )
					{
						pt = prec.mmash_lvl_info.single_powerup;
					}
					
					// insure that we always put out a freeze time spell
					if (prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.level_end_timer_start > 0 && pt == PowerUpType.MagicBall )
						pt = PowerUpType.FreezeTimeSpell;
						
					CreatePowerUp( pt );
					
					if ( pt == PowerUpType.FreezeTimeSpell )
						freeze_given = true;
				}
				
				// special case for mmash freeze time...
				if (prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.level_end_timer_start > 0 && freeze_given == false )
				{
					CreatePowerUp( PowerUpType.FreezeTimeSpell );
				}
				
				// Torches start at dungeon level 10. The count is (level-10)/4 + 1, so level 10
				// gives 1 and level 14 gives 2. In soul succor, 2 becomes 2+1 = 3 and then 4.
				if ( prec.dungeon_level-1 >= 9 )
				{
					x = (prec.dungeon_level-1 - 9) / 4;
					x += 1;

					if ( prec.play_mode == PlayMode.SoulSuccor )
					{
						x += x/2;
						x++;
					}

					pt = PowerUpType.Torch;
					// single powerup override for mmash
					if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.single_powerup != PowerUpType.None )
						pt = prec.mmash_lvl_info.single_powerup;
					
					for ( i = 0; i < x; i++ )
					{
						CreatePowerUp( pt );
					}
				}
				
				// Super lights follow the same scheme from dungeon level 12: level 12 gives 1 and
				// level 16 gives 2.
				if ( prec.dungeon_level-1 >= 11 )
				{
					x = (prec.dungeon_level-1 - 11) / 4;
					x += 1;

					if ( prec.play_mode == PlayMode.SoulSuccor )
					{
						x += x/2;
						x++;
					}
					
					pt = PowerUpType.SuperLight;
					// single powerup override for mmash
					if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.single_powerup != PowerUpType.None )
						pt = prec.mmash_lvl_info.single_powerup;

					for ( i = 0; i < x; i++ )
					{
						CreatePowerUp( pt );
					}
				}
			}
			else
			{
				// Boss levels get boss_level/boss_levels_every + 1 shields. If boss_levels_every
				// were 5, boss levels 0 to 4 would give 1 shield and boss level 5 would give 2.
				count = prec.boss_level/conf.boss_levels_every + 1;
				for ( i = 0; i < count; i++ )
				{
					CreatePowerUp( PowerUpType.Sheild );
				}
			}
		}

		/// <summary>
		/// Spawns the character to be rescued, but only in rescue relish on a non-dungeon level.
		/// Its sprite row is set to the current rescue character.
		/// </summary>
		public static void AddRescueCharacter()
		{
			PlayerRecord prec;
			
			prec = GetPlayerRecord(0);
			if ( prec.play_mode != PlayMode.RescueRelish )
				return;

			if ( prec.level_type == LevelType.Dungeon )
				return;

			GameObject rescue_char_go;
			if ( Scene.CreateSceneActor( "rescue_character", out rescue_char_go ) )
			{
				GameSpriteObject rescue_char = (GameSpriteObject)rescue_char_go;
				rescue_char.image.row = prec.rescue_relish_current_character;
			}
		}
		
		/// <summary>
		/// Requests the level's treasure through spawn triggers, one trigger per item. Weak sauce
		/// also gets an extra life on every non-dungeon level, drawn in the player's own sprite
		/// row.
		/// </summary>
		public static void AddTreasure()
		{ 
			int i, count;

			PlayerRecord prec = GetPlayerRecord(0);

			bool give_extra_life = false;
			switch ( prec.play_mode )
			{
				case PlayMode.WeakSauce:
					if ( prec.level_type != LevelType.Dungeon )
						give_extra_life = true;
					break;
			}
			
			if ( give_extra_life )
			{
				GameObject go = null;
				
				Scene.CreateSceneActor( "extra_life", out go );
				
				if ( go != null )
				{
					((SpriteObject)go).image.row = prec.character;
				}
			}
			
			// dungeon treasure
			if ( prec.level_type == LevelType.Dungeon )
			{
				// Dungeon counts come from integer division of the dungeon level. Level 8 gives 5
				// small coins, 2 large coins, 2 rubies and 1 ring; emeralds start at level 16 and
				// citrines at 24.
				count = prec.dungeon_level/2 + 1;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_small_coin");
				}
				
				count = prec.dungeon_level/3;
				// In a treasure-collecting quest, each large coin has an even chance of being
				// swapped for the quest's target treasure.
				for ( i = 0; i < count; i++ )
				{
					// create random quest treasure
					if ( prec.play_mode == PlayMode.AdventureMix &&
					    prec.quest.subquests[0].type == QuestType.CollectTreasures &&
						Engine.random.CoinFlip()
					)
					{
						Engine.triggers.SetTrigger("new_"+prec.quest.subquests[0].target);
					}
					else
					{
						Engine.triggers.SetTrigger("new_large_coin");
					}
				}

				count = prec.dungeon_level/4;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_ruby");
				}

				count = prec.dungeon_level/8;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_ring");
				}

				count = prec.dungeon_level/16;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_emerald");
				}

				count = prec.dungeon_level/24;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_citrine");
				}
			}
			// boss level treasure
			else
			{
				// Boss levels get 10 small coins and counts tied to boss_level. Boss level 3 gives
				// 8 large coins, 4 rubies, 3 rings, 2 emeralds and 1 citrine. A count below one,
				// such as citrines at boss level 0, spawns nothing.
				count = 10;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_small_coin");
				}
					
				count = 5 + prec.boss_level;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_large_coin");
				}
				
				count = prec.boss_level+1;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_ruby");
				}

				count = prec.boss_level;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_ring");
				}

				count = prec.boss_level-1;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_emerald");
				}

				count = prec.boss_level-2;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_citrine");
				}
				
				// Diamonds are 2*(boss_level+1)/boss_count + 1. With a boss_count of 6, boss level
				// 3 gives 8/6 + 1 = 2.
				count = 2*(prec.boss_level+1) / conf.boss_count + 1;
				for ( i = 0; i < count; i++ )
				{
					Engine.triggers.SetTrigger("new_diamond");
				}
			}
			
			// A treasure quest always gets one more target treasure, so at least one appears on
			// every level.
			if ( prec.play_mode == PlayMode.AdventureMix &&
			    prec.quest.subquests[0].type == QuestType.CollectTreasures )
			{
				Engine.triggers.SetTrigger("new_"+prec.quest.subquests[0].target);
			}
		}
		
		/// <summary>
		/// Sets the ambient light for the level. On dungeon levels it decays by 0.85 per level, so
		/// level 5 gives about 0.52. Dark roast and soul succor force darkness, and maxima mash
		/// uses its level's own value.
		/// </summary>
		public static void AdjustLighting()
		{
			float light = 1.0f;
			
			PlayerRecord prec = GetPlayerRecord(0);
			
			if ( prec.level_type == LevelType.Dungeon )
			{
				light = (float)Math.Pow(0.85, prec.dungeon_level-1);
			}
			else
			{
				// The boss-level progress t is boss_level/(boss_count*2), capped at 1. It is eased
				// as 1-(1-t)^3 and then fed to LinearInterp with 0.6 and 0.0 as its ends. With
				// boss level 3 and a boss_count of 6, t is 0.25 and the eased value about 0.58.
				light = Math.Min( 1.0f, (float)prec.boss_level / (float)(conf.boss_count*2) );
				light = 1.0f - light;
				light = light*light*light;	// cube easer
				light = 1.0f - light;
				light = MathHelpers.LinearInterp( 0.6f, 0.0f, light );
			}

			if ( prec.play_mode == PlayMode.DarkRoast || prec.play_mode == PlayMode.SoulSuccor )
				light = 0.0f;
			
			if ( prec.play_mode == PlayMode.MaximaMash )
				light = prec.mmash_lvl_info.light_level;

			AmbientLightObject amblight = null;
			Scene.FindSceneActor<AmbientLightObject>( "ambient", ref amblight );
			// The light is set only if an ambient actor exists in the scene.
			if ( amblight != null )
				amblight.ambient.intensity = light;
		}

		/// <summary>
		/// Requests the monsters for a dungeon level. Level 1 gets none. Above that, one skeleton
		/// comes first, then (level-1)/2 more that cycle through 13 kinds in a fixed order.
		/// </summary>
		public static void AddDungeonMonsters()
		{
			string name;	
			int i, count;
			
			PlayerRecord prec = GetPlayerRecord(0);
			
			if ( prec.dungeon_level < 2 )
				return;
			
			// Dungeon level 7 gives 3 extra monsters. In practice mode, More doubles the count to
			// 6, Few halves it to 1, and None gives 0.
			count = (prec.dungeon_level-1)/2;

			if ( prec.play_mode == PlayMode.Practice )
			{
				if ( prec.practice_info.monsters == PracticeMonsters.More )
					count *= 2;

				if ( prec.practice_info.monsters == PracticeMonsters.None )
					count = 0;
					
				if ( prec.practice_info.monsters == PracticeMonsters.Few )
					count /= 2;
			}
			
			int type, type_override = -1;
			
			// override for mmash
			if ( prec.play_mode == PlayMode.MaximaMash )
			{
				// A maxima mash level with a single monster type adds one more of that type in
				// place of the opening skeleton.
				type_override = prec.mmash_lvl_info.single_monster;
				if ( type_override >= 0 )
					count++;
				else
					Engine.triggers.SetTrigger("new_skeleton");		// always at least one skeleton
			}
			// always at least one skeleton
			else if ( prec.play_mode != PlayMode.Practice || prec.practice_info.monsters != PracticeMonsters.None )
			{
				Engine.triggers.SetTrigger("new_skeleton");
			}
			
			// Kinds rotate by index, so a count of 3 gives skeleton, zombie and kobold, and index
			// 13 starts over at skeleton.
			for ( i = 0; i < count; i++ )
			{
				// equal amounts of monster per level
				type = i % 13;
				
				if ( type_override >= 0 )
					type = type_override;

				switch ( type )
				{
                    case 0:
                    default:
                        name = "new_skeleton";
                        break;
                    case 1:
                        name = "new_zombie";
                        break;
                    case 2:
                        name = "new_kobold";
                        break;
                    case 3:
                        name = "new_goblin";
                        break;
                    case 4:
                        name = "new_lizardman";
                        break;
                    case 5:
                        name = "new_pumpkindemon";
                        break;
                    case 6:
                        name = "new_weretiger";
                        break;
                    case 7:
                        name = "new_cyclops";
                        break;
                    case 8:
                        name = "new_werewolf";
                        break;
                    case 9:
                        name = "new_stoneman";
                        break;
                    case 10:
                        name = "new_vampire";
                        break;
                    case 11:
                        name = "new_werecobra";
                        break;
                    case 12:
                        name = "new_wraith";
                        break;
				}
				
				// In kill or hide quests, each monster has an even chance of being replaced by the
				// quest target.
				if ( prec.play_mode == PlayMode.AdventureMix )
				{
					if ( prec.quest.subquests[0].type == QuestType.KillMonsters ||
						prec.quest.subquests[0].type == QuestType.CollectMonsterHides )
					{
						if ( Engine.random.CoinFlip() )
						{
							name = "new_"+prec.quest.subquests[0].target;
						}
					}
				}
				
				Engine.triggers.SetTrigger( name );
			}
			
			// make sure atleast one of the target monsters appears on the map
			if ( prec.play_mode == PlayMode.AdventureMix )
			{
				// One more target monster is always added, so the quest can progress on every
				// level.
				if ( prec.quest.subquests[0].type == QuestType.KillMonsters ||
					prec.quest.subquests[0].type == QuestType.CollectMonsterHides )
				{
					name = "new_"+prec.quest.subquests[0].target;
					Engine.triggers.SetTrigger( name );
				}
			}
		}

		/// <summary>
		/// Works out the map size for the level type and replaces the tile map only when the size
		/// differs from the current one. player_pos is passed by reference and may be moved onto
		/// the new edge.
		/// </summary>
		public static void SizeDungeon( DungeonMapObject map, iVec2 player_pos )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			int dw = 0;
			int dh = 0;
			int m_width = Game.conf.start_map_width;
			int m_height = Game.conf.start_map_height;

			switch ( prec.level_type )
			{
				default:
					// maze grows larger every two levels, with an even width and odd height
					dw = prec.dungeon_level/2*2;
					dh = ((prec.dungeon_level-1)/2)*2;

					// Dungeon level 5 gives dw 4 and dh 4. Level 6 gives dw 6 and dh 4, so width
					// grows on even levels and height on odd ones.
					m_width += dw;
					m_height += dh;
					break;
				case LevelType.Dragon:
					m_width = Game.conf.start_map_width + prec.boss_tier*4 + 2;
					m_height = Game.conf.start_map_height + prec.boss_tier*4 + 2;
					break;
				case LevelType.Snake:
					m_width = Game.conf.start_map_width + prec.boss_tier*2 + 2;
					m_height = Game.conf.start_map_height + prec.boss_tier*6 + 2 + 2;
					break;
				case LevelType.Wizard:
					// Wizard rooms grow with tier: tier 0 gives tmp 2, a width of 3+16+4 = 23 and
					// a height of 3+8+4 = 15.
					int tmp = prec.boss_tier+2;
					m_width = 3 + 8*(tmp);
					m_height = 3 + 8*(tmp-1);

					m_width += 4;
					m_height += 4;
					break;
				case LevelType.PumpkinHead:
					m_width = 19 + 8*prec.boss_tier;	// 27,35
					m_height = 17 + 8*prec.boss_tier;

					m_width = 21 + 4*prec.boss_tier;
					m_width = m_height;
					break;
				case LevelType.StoneGiant:
					m_width = 21 + 8*prec.boss_tier + 4;	// odd number of doors
					m_height = 15 + prec.boss_tier*2 + 2;
					break;
				case LevelType.BlueDragon:
					m_width = 19 + 4*prec.boss_tier + 4;
					m_height = 13 + 4*prec.boss_tier + 4;
					break;
			}

			// only build the map the first time this each player starts the game
			if ( m_width != map.tilemap_asset.map.width || m_height != map.tilemap_asset.map.height )
			{
				// correct the player starting position if its off the map
				if ( player_pos.x >= map.tilemap_asset.map.width-1 )
					player_pos.x = m_width-1;

				// A start on the old right or bottom edge moves to the new edge, so a door
				// position taken from the previous map stays on the border. For example, x 20 on
				// an old width of 21 becomes 24 on a new width of 25.
				if ( player_pos.y >= map.tilemap_asset.map.height-1 )
					player_pos.y = m_height-1;

				// create the board size
				map.tilemap_asset.map = new TileMap( m_width, m_height );
				// The bounding box is rebuilt after the new map is set, so it matches the new
				// size.
				map.BuildBaseBoundingBox();
			}
		}

		/// <summary>
		/// Puts the player on the centre of tile player_pos facing face_dir, writes the entrance
		/// tile, reserves the nearby cells and records the entry point on the record. With 16-pixel
		/// sprites, tile x 3 lands at 3.5*16 = 56.
		/// </summary>
		public static void PlacePlayer( SceneObject scene, DungeonMapObject map, iVec2 player_pos, MazeMaterial maze_material, MoveDir face_dir )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			// place the player agent
			PlayerObject po = null;
			scene.FindKid<PlayerObject>( "player", ref po, 0 );
			if ( po != null )
			{
				po.mat.x = (player_pos.x+0.5f) * map.spritesheet_asset.sprite_width;
				po.mat.y = (player_pos.y+0.5f) * map.spritesheet_asset.sprite_height;
				po.placed = true;
				
				po.UpdateObjMatrix();

				if ( po.colbox != null )
					po.colbox.active = true;

				po.face_dir = face_dir;
				po.SetAnim( po.walk_animations[face_dir], true, true );

				po.turn_history.Clear();
				// In rescue relish, the turn history starts with the entry point so the follower
				// has a path to trace.
				if ( prec.play_mode == PlayMode.RescueRelish )
				{
					po.turn_history.Add( po.center.Clone() );
				}
				
				prec.player_entered_maze = false;
				
				// Any magic shields still running are checked again after the player has moved.
				po.MagicSheildCheckUp();
			}

			// place the entrance
			map.tilemap_asset.map.SetTile( player_pos.x, player_pos.y, maze_material.entrance );
			// The entrance cell and the cells up to two steps away in each axis are marked used.
			// Later placement can use these marks to keep the entrance clear.
			map.MarkSpaceUsed( player_pos );
			map.MarkSpaceUsed( player_pos.Clone(-1,0) );
			map.MarkSpaceUsed( player_pos.Clone(1,0) );
			map.MarkSpaceUsed( player_pos.Clone(0,-1) );
			map.MarkSpaceUsed( player_pos.Clone(0,1) );
			map.MarkSpaceUsed( player_pos.Clone(-2,0) );
			map.MarkSpaceUsed( player_pos.Clone(2,0) );
			map.MarkSpaceUsed( player_pos.Clone(0,-2) );
			map.MarkSpaceUsed( player_pos.Clone(0,2) );

			GameObject go;
			Scene.CreateSceneActor( "entrance", out go );

			SpriteObject entrance = (SpriteObject)go;
			entrance.SetSpriteSheet( maze_material.door_spritesheet );
			entrance.mat.x = (player_pos.x+0.5f) * map.spritesheet_asset.sprite_width;
			entrance.mat.y = (player_pos.y+0.5f) * map.spritesheet_asset.sprite_height;
			entrance.mat.z = 50;
			entrance.image.Set( maze_material.open_doors[face_dir] );

			// The entry position is stored in map and world coordinates along with the facing, for
			// other code to read.
			prec.entry_map_pos.Set( player_pos.x, player_pos.y );
			prec.entry_pos.Set( entrance.mat.x, entrance.mat.y, entrance.mat.z );
			prec.entry_dir = face_dir;
		}
		
		/// <summary>
		/// Unlocks at most one mode per call: the first locked criterion whose mode matches and
		/// whose level is at or below current_level. Adventure mode passes the completed quest
		/// count as the level.
		/// </summary>
		public static void CheckModeUnlock( PlayMode current_mode, int current_level )
		{
			foreach ( KeyValuePair<PlayMode,UnlockCriteria> pair in conf.unlock_criteria )
			{
				UnlockCriteria uc = pair.Value;
				
				if ( uc.unlocked )
					continue;
				
				if ( uc.mode == current_mode && uc.level <= current_level )
				{
					Engine.triggers.SetTrigger("you_unlocked");
					PlayerRecord prec = GetPlayerRecord(0);
					prec.last_mode_unlocked = pair.Key;
					uc.unlocked = true;
					break;
				}
			}
		}
		
		// sets the conf unlock_criteria unlocked flags based on previous play this session
		public static void SetupModeUnlocks()
		{
			// A mode counts as unlocked once the saved deepest level for its criterion's mode
			// reaches the criterion level. Modes with no saved entry stay as they are.
			foreach ( KeyValuePair<PlayMode,UnlockCriteria> pair in conf.unlock_criteria )
			{
				UnlockCriteria uc = pair.Value;
				int deepest_level = 0;
				if ( save_data.deepest_levels.TryGetValue( uc.mode, out deepest_level ) )
				{
					if ( deepest_level >= uc.level )
					{
						uc.unlocked = true;
					}
				}
			}
		}
		
		/// <summary>
		/// Builds the next level. It saves progress, clears the old level's actors, advances
		/// current_level by the play mode's rules, and derives boss and dungeon numbers and the
		/// level type. Then it sizes and carves the maze, places the player, requests spawns
		/// through triggers, and sets lighting, fade and music.
		/// </summary>
		public static void NextLevel()
		{
			SceneObject scene = null;
			PlayerRecord prec = GetPlayerRecord(0);
			DungeonMapObject map_obj = null;
			int child_index = 0;
			iVec2 player_pos = new iVec2();

			if ( commentary_player != null )
				commentary_player.LevelStart();

			// other platforms can exit without the chance to call Final()
			// that means the continue data will be invalid...
			if ( prec.play_mode != PlayMode.AdventureMix && prec.current_level > 0 )
			{
				// This runs before levels_cleared goes up, so +1 counts the level just finished.
				// The save is marked valid, so a continue can resume here.
				CheckModeUnlock( prec.play_mode, prec.levels_cleared+1 );
				save_data.deepest_levels[prec.play_mode] = Math.Max( prec.levels_cleared+1, save_data.deepest_levels[prec.play_mode] );
				
				if ( !SaveContinueData( true ) )
				{
					Engine.triggers.SetTrigger("save_error_on");
				}
			}
			
			// Weapon group kill counts start fresh on each level.
			prec.ResetWeaponGroups();
			
			prec.levels_cleared++;
			prec.total_levels_played_since_title++;
			
			// End-of-level achievements see the updated cleared count, then pending online data is
			// uploaded.
			achievements.UpdateProgress_EndLevel( save_data.ap, prec );
			save_data.ap.UploadOnlineData();

			// dark roast / soul succor start at a deeper level
			if ( prec.play_mode == PlayMode.DarkRoast && prec.current_level == 0 )
				prec.current_level = conf.darkroast_start_level;
			// These start-level jumps happen before the general increment below. A fresh dark
			// roast run therefore plays darkroast_start_level+1 first: a start level of 20 gives
			// level 21.
			if ( (prec.play_mode == PlayMode.SoulSuccor) && prec.current_level == 0 )
				prec.current_level = conf.soulsuccor_start_level;

			// The map actor is looked up without a check; the code assumes it exists before it is
			// used.
			Scene.FindSceneActor<DungeonMapObject>( "map", ref map_obj );
			map_obj.Loop(0);

			Engine.sound.SoundStopByChannelMask( 384 );
			Engine.objects.FindKid<SceneObject>( "dungeon", ref scene, 0 );

			// The new level starts where the previous level's door was, facing the door's
			// direction. Some modes override this below.
			player_pos.Set(prec.door_map_pos);
			MoveDir face_dir = prec.door_dir;
			SpriteObject sprite = null;
			// child_index only moves past the player and magic shields, which are kept. Every
			// other sprite found at the current index is killed, and the same index is searched
			// again.
			while ( ((SceneObject)scene).FindKid<SpriteObject>( child_index, ref sprite ) )
			{
				if ( sprite is PlayerObject )
				{
					child_index++;
					((PlayerObject)sprite).FreezeTimeOff();
				}
				else if ( sprite is MagicSheildObject )
				{
					child_index++;
				}
				else
				{
					sprite.Kill();
				}
			}

			TextObject to = null;
			// Removes every floating points text still on screen from the last level.
			while ( ((SceneObject)scene).FindKid<TextObject>( "points", ref to, 0 ) )
			{
				to.Kill();
			}

			// Keys never carry over between levels.
			prec.keys = 0;
			
			// practice level...
			if ( prec.play_mode == PlayMode.Practice )
			{
				// Practice takes its own path and returns here, skipping the mode rules, boss
				// levels, extra spawns and music selection below.
				NextPracticeLevel( (SceneObject)scene, map_obj, "green_bricks", face_dir, player_pos );
				return;
			}
			else if ( prec.play_mode == PlayMode.ActionRecipe )
			{
				prec.current_level++;
			}
			else if ( prec.play_mode == PlayMode.RescueRelish )
			{
				// With boss_levels_every as E, rounds 1 to E go forward and rounds E+1 to 2E-1
				// come back, then round 2E starts the next rescue at round 1. With E of 5, rounds
				// 1–4 are dungeons, round 5 is the boss level holding the character, and rounds
				// 6–9 replay rounds 4–1.
				prec.rescue_relish_round++;

				// reset for new level
				if ( prec.rescue_relish_round >= conf.boss_levels_every*2 )
				{
					prec.rescue_relish_level++;
					prec.rescue_relish_round = 1;
					prec.rescue_relish_rescue_done = false;
					prec.level_seeds.Clear();
					prec.level_door_dirs.Clear();
					prec.level_doors.Clear();
					prec.level_entrance.Clear();
					prec.level_entrance_dirs.Clear();
				}
				
				if ( prec.rescue_relish_round > conf.boss_levels_every )
				{
					prec.rescue_relish_return_phase = true;
					prec.rescue_relish_rescue_done = true;
				}
				else
				{
					prec.rescue_relish_return_phase = false;
					prec.rescue_relish_rescue_done = false;
				}
				
				if ( !prec.rescue_relish_return_phase )
				{
					// Forward rounds get a fresh random seed, which is stored so the return trip
					// can rebuild the same maze.
					prec.current_level = prec.rescue_relish_level * conf.boss_levels_every + prec.rescue_relish_round;
					int level_seed;
					level_seed = Engine.random.Rand();
					prec.level_seeds.Add( level_seed );
					Engine.random.SetSeed( level_seed );
				}
				else
				{
					int round = prec.rescue_relish_round - conf.boss_levels_every;
					// Return round r reuses the seed stored at index E-r-1. With E of 5, round 6
					// gives r = 1, index 3 and the seed from round 4, and current_level steps back
					// to match.
					Engine.random.SetSeed( prec.level_seeds[ conf.boss_levels_every-round-1] );
					prec.current_level = (prec.rescue_relish_level+1) * conf.boss_levels_every - round;
				}
				
				// The rescue character rotates with the rescue level, wrapping around the list of
				// characters.
				prec.rescue_relish_current_character = prec.rescue_relish_characters[prec.rescue_relish_level%prec.rescue_relish_characters.GetLength(0)];
				
				if (prec.rescue_relish_round == 1)
				{
					Engine.triggers.SetTrigger("new_rescue");
					Engine.sound.SoundPlay( 8, "new_rescue", 0, save_data.sfx_volume );
				}
				
				// The rescue bonus grows by 150 per rescue level: rescue level 0 gives 150 and
				// level 2 gives 450.
				prec.rescue_relish_rescue_bonus = (prec.rescue_relish_level+1)*150;
			}
			else if ( prec.play_mode == PlayMode.MaximaMash )
			{
				// Maxima mash builds its level description first, then takes its level number from
				// it.
				prec.mmash_lvl_info.CraftLevel();
				prec.current_level = prec.mmash_lvl_info.current_level;
			}
			else if ( prec.play_mode == PlayMode.BossBlend )
			{
				// Boss blend advances a whole section at a time, so with an E of 5 it goes from 5
				// to 10 to 15, always onto a boss level.
				prec.current_level += conf.boss_levels_every;
			}
			else
			{
				prec.current_level++;
			}
			
			if ( prec.play_mode == PlayMode.AdventureMix )
			{
				prec.quest_mode_extra_life_awarded = false;

				// slow... (cumulative)
				prec.current_level = prec.quests_completed*2 + 3;
				
				// no bosses
				if ( prec.current_level % 5 == 0 )
				{
					// Adventure mode sets current_level from quests completed, replacing any
					// increment above: quests*2+3. One completed quest gives 5, which this step
					// moves up to 6.
					prec.current_level++;
				}
				
				if ( prec.quest.completed || prec.quest.subquest_count == 0 )
				{
					// A new quest starts when the last one is complete or none exists. Its target
					// count is quests_completed+2, and the player starts at the top middle facing
					// up.
					prec.NextQuest();

					// difficulty
					prec.quest.subquests[0].count = prec.quests_completed+2;
					
					player_pos.y = 0;
					player_pos.Set( conf.start_map_width/2, 0 );
					face_dir = MoveDir.Up;

					// The first quest of a fresh run shows the intro; later quests, or a run after
					// more than one reset, show new_quest.
					if ( prec.quests_completed > 0 || prec.resets > 1 )
						Engine.triggers.SetTrigger("new_quest");
					else
						Engine.triggers.SetTrigger("quest_intro");

					Engine.sound.SoundPlay( 8, "new_quest", 0, save_data.sfx_volume );
					
					// S to S+1000
					if ( prec.quests_completed > 0 && prec.quests_completed % 5 == 0 )
						prec.quest_mode_extra_life_awarded = true;

					// save continue after completing 5 quests (so we don't trivialize the conquest mode)
					if ( prec.quests_completed > 0 )
					{
						// For adventure mode the deepest level stored is the number of quests
						// completed, which is also the level SetupModeUnlocks compares.
						save_data.deepest_levels[prec.play_mode] = Math.Max( prec.quests_completed, save_data.deepest_levels[prec.play_mode] );
						
						if ( !SaveContinueData( true ) )
						{
							Engine.triggers.SetTrigger("save_error_on");
						}
					}
				}
			}

			// With an E of 5, level 10 gives boss_level 1 and dungeon_level 9, and is a boss level
			// since 10%5 is 0. Level 11 also gives dungeon_level 9 and is a dungeon.
			prec.boss_level 		= (prec.current_level-1) / Game.conf.boss_levels_every;
			prec.boss_tier			= prec.boss_level / Game.conf.boss_count;
			prec.dungeon_level 		= prec.current_level - prec.boss_level;
			
			// is boss battle level
			if ( prec.current_level % Game.conf.boss_levels_every == 0 )
			{
				// Bosses repeat in order every boss_count boss levels. Numbers with no case fall
				// back to the dragon.
				int boss_num = prec.boss_level % Game.conf.boss_count;

				switch ( boss_num )
				{
					case 0:
					default:
						prec.level_type = LevelType.Dragon;
						break;
					case 1:
						prec.level_type = LevelType.Snake;
						break;
					case 2:
						prec.level_type = LevelType.PumpkinHead;
						break;
					case 3:
						prec.level_type = LevelType.BlueDragon;
						break;
					case 4:
						prec.level_type = LevelType.StoneGiant;
						break;
					case 5:
						prec.level_type = LevelType.Wizard;
						break;
				}
			}
			else
			{
				prec.level_type = LevelType.Dungeon;
			}
			
			// dungeon levels cap
			prec.dungeon_level 		= Math.Min( prec.dungeon_level, Game.conf.max_dungeon_level );

			// The caps apply after the level type is chosen, so they limit difficulty but not
			// which boss appears.
			prec.boss_level 		= Math.Min( prec.boss_level, Game.conf.max_boss_level );
			
			prec.boss_tier = Math.Min( prec.boss_tier, Game.conf.boss_tiers-1 );

			// switch to a darker maze pallet every 3 dungeon sections
			int pallet_ind = (prec.current_level-1)/(Game.conf.boss_levels_every*3) % 3;
			string maze_mat_name;
			// The maze colours change every three sections of E levels. With an E of 5, levels
			// 1–15 use stone, 16–30 light blue, 31–45 purple, and level 46 goes back to stone.
			switch ( pallet_ind )
			{
				default:
					maze_mat_name = "stone_bricks";
					break;
				case 1:
					maze_mat_name = "lightblue_bricks";
					break;
				case 2:
					maze_mat_name = "purple_bricks";
					break;
			}
			
			if ( prec.level_type == LevelType.BlueDragon )
			{
				maze_mat_name = "ice_bricks";
			}
			
			MazeMaterial maze_material = Game.conf.maze_materials[maze_mat_name];
			prec.maze_material = maze_material;
			
			map_obj.SetSpriteSheet(maze_material.spritesheet);
			
			// Used-space marks are cleared before sizing and placement, so spawns on the new level
			// are not blocked by the old level's marks.
			map_obj.ClearUsedSpaces();
			
			SizeDungeon( map_obj, player_pos );
			
			// level specific maze and placement
			if ( prec.play_mode == PlayMode.RescueRelish && prec.rescue_relish_return_phase == true )
			{
				// On the return trip the player starts at the door stored for the replayed level,
				// using the same index as the seed.
				int round = prec.rescue_relish_round - conf.boss_levels_every;
				player_pos.Set( prec.level_doors[conf.boss_levels_every-round-1] );
				face_dir = prec.level_door_dirs[conf.boss_levels_every-round-1];
			}
			else if ( prec.play_mode == PlayMode.MaximaMash )
			{
				// Maxima mash starts from a random direction. The player is put on the opposite
				// border, at a randomly chosen row or column.
				MoveDir new_dir = (MoveDir)Engine.random.RandSmall(0,4);
				face_dir = new_dir;
				switch ( new_dir )
				{
					case MoveDir.Right:
						player_pos.x = 0;
						// The row is 3 plus twice a random number, so it is always odd. A random
						// value of 2 gives row 7.
						player_pos.y = 3 + (Engine.random.RandSmall(0, map_obj.tilemap_asset.map.height/2 - 2))*2;
						break;
					case MoveDir.Left:
						player_pos.x = map_obj.tilemap_asset.map.width-1;
						player_pos.y = 3 + (Engine.random.RandSmall(0, map_obj.tilemap_asset.map.height/2 - 2))*2;
						if ( player_pos.y % 2 == 0 )
							player_pos.y -= 1;
						break;
					case MoveDir.Up:
						player_pos.x = 3 + (Engine.random.RandSmall(0, map_obj.tilemap_asset.map.width/2 - 2))*2;
						player_pos.y = 0;
						break;
					case MoveDir.Down:
						player_pos.x = 3 + (Engine.random.RandSmall(0, map_obj.tilemap_asset.map.width/2 - 2))*2;
						player_pos.y = map_obj.tilemap_asset.map.height-1;
						if ( player_pos.x % 2 == 0 )
							player_pos.x -= 1;
						break;
				}
			}
			// tier is boss_tier/(boss_tiers-1): tier 1 of 4 gives about 0.33. level is then
			// replaced by this fraction, so the boss settings below scale with tier.
			float tier = (float)prec.boss_tier/(float)(Game.conf.boss_tiers-1);
			float level = (float)prec.boss_level/Game.conf.max_boss_level; level = tier;

			switch ( prec.level_type )
			{
				case LevelType.Dungeon:
					// Dungeon levels use the maze maker; boss levels call the map's own layout
					// builders and set the boss's tuning from the tier fraction.
					maze_maker.SetFloorAndWall( maze_material.floor, maze_material.wall );
					maze_maker.MakeMaze2(map_obj.tilemap_asset.map, true, 0, Game.conf.max_closed_path_len );
					break;
				case LevelType.Dragon:
					player_pos.y = 0;
					player_pos.x = map_obj.tilemap_asset.map.width/2;
				
					face_dir = MoveDir.Up;

					prec.dragon_speed = MathHelpers.LinearInterp(0.05f,0.15f,level);
					prec.fireball_speed = MathHelpers.LinearInterp(0.06f,0.125f,level);
					prec.dragon_pause_time = (int)MathHelpers.LinearInterp(1000.0f,500,level);
					
					map_obj.MakeDragonMaze( maze_material.floor, maze_material.wall );
					break;
				case LevelType.Snake:
					player_pos.y = 0;
					player_pos.x = map_obj.tilemap_asset.map.width/2;
				
					face_dir = MoveDir.Up;
					
					prec.snake_speed = MathHelpers.LinearInterp(0.08f,0.19f,level);
					// Snakes get two more parts per tier, from 8 up to at most 27.
					prec.snake_parts = Math.Min( 2*prec.boss_tier+8, 27 );
					
					map_obj.MakeSnakeMaze( maze_material.floor, maze_material.wall );
					break;
				case LevelType.Wizard:
					player_pos.y = 0;
					player_pos.x = map_obj.tilemap_asset.map.width/2;
				
					face_dir = MoveDir.Up;
					
					prec.wizard_appear_time = (int)MathHelpers.LinearInterp(600.0f,450.0f,level);
					prec.wizard_attack_time = (int)MathHelpers.LinearInterp(2000.0f,1250.0f,level);
					
					// The wizard's lightning grows by 2 per tier, from 3 up to 12.
					prec.wizard_lightning_length = Math.Min( 3+2*prec.boss_tier, 12 );
					
					map_obj.MakeWizardMaze( maze_material.floor, maze_material.wall );
					break;
				case LevelType.PumpkinHead:
					player_pos.y = 0;
					player_pos.x = map_obj.tilemap_asset.map.width/2;
				
					face_dir = MoveDir.Up;
					
					prec.tosser_throw_speed = MathHelpers.LinearInterp(0.1f,0.125f,level);
					prec.tosser_speed = MathHelpers.LinearInterp(0.055f,0.125f,level);
					
					prec.tosser_throw_time = (int)MathHelpers.LinearInterp(800.0f,200.0f,level);
					
					map_obj.MakeCrossShuteMaze( maze_material.floor, maze_material.wall );
					break;
				case LevelType.StoneGiant:
					player_pos.y = 0;
					player_pos.x = map_obj.tilemap_asset.map.width/2;
				
					face_dir = MoveDir.Up;
					
					prec.tosser_throw_speed = MathHelpers.LinearInterp(0.04f,0.08f,level);
					prec.tosser_speed = MathHelpers.LinearInterp(0.065f,0.135f,level);
					
					prec.tosser_throw_time = (int)MathHelpers.LinearInterp(400.0f,150.0f,level);
					
					map_obj.MakeStoneGiantMaze( maze_material.floor, maze_material.wall );
					break;
				case LevelType.BlueDragon:
					player_pos.y = 0;
					// The blue dragon level starts a quarter of the way across instead of in the
					// middle.
					player_pos.x = map_obj.tilemap_asset.map.width/4;
				
					face_dir = MoveDir.Up;
					
					prec.bluedragon_fire_rate = (int)MathHelpers.LinearInterp(2000.0f,1000.0f,level);
					prec.bluedragon_iceball_speed = MathHelpers.LinearInterp(0.055f,0.086f,level);
					
					map_obj.MakeSwirlMaze( maze_material.floor, maze_material.wall );
					break;
			}

			// cut out player maze entance if is on top boarder
			if ( player_pos.x % 2 == 0 && player_pos.y == 0 )
			{
				// When the entrance is on an even column of the top edge, the tile below it is
				// carved to floor so the entrance joins the maze.
				map_obj.tilemap_asset.map.SetTile( player_pos.x, player_pos.y+1, maze_material.floor );
			}

			// if rescue relish, cut out nother 1 push from entrance pos, if its on the boarder
			// do it for the original entrance on the boss rounds
			// race relish needs an extra spot for the follower to enter the map on the return phase...
			if ( prec.play_mode == PlayMode.RescueRelish )
			{
				if ( prec.rescue_relish_return_phase == false )
				{
					// Forward rounds record their entrance so later rounds can find it.
					prec.level_entrance.Add( player_pos.Clone() );
					prec.level_entrance_dirs.Add( face_dir );
				}
				
				if (prec.rescue_relish_round == Game.conf.boss_levels_every*2-1)
				{
					// On the last return round (round 9 with an E of 5), the tile below round 1's
					// entrance is opened as well.
					iVec2 pp1 = prec.level_entrance[0];
					map_obj.tilemap_asset.map.SetTile( pp1.x, pp1.y+1, maze_material.floor );
				}
			}
			
			// Wall tiles are edge-corrected against their neighbours before being randomized, once
			// the layout is final.
			map_obj.tilelookup_sheet_asset.EdgeCorrect( map_obj.tilemap_asset.map );
			map_obj.tilelookup_sheet_asset.Randomize( map_obj.tilemap_asset.map, "wall" );

			// The player is placed after the maze is final, because placing writes the entrance
			// tile into the map.
			PlacePlayer( (SceneObject)scene, map_obj, player_pos, maze_material, face_dir );

			// Spawns are requested in this order: rescue character, key and door, then powerups.
			AddRescueCharacter();
			AddKeyAndDoor();
			AddPowerUps();
			
			// extra set of powerups for mmash
			if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.double_powerups )
			{
				AddPowerUps();
			}
			
			// add wandering torches
			if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.wandering_torches )
			{
				int r;
				
				// Wandering torches number (dungeon_level-1)/4, with at least 1. Level 9 gives 2
				// and level 3 gives 1.
				r = (prec.dungeon_level - 1)/ 4;
				r = Math.Max( r, 1 );
				
				for ( int i = 0; i < r; i++ )
					Engine.triggers.SetTrigger("new_wtorch");
			}
			
			switch ( prec.level_type )
			{
				// Dungeon levels get regular monsters, twice over on maxima mash levels marked
				// double_monsters. Boss levels get their boss trigger.
				case LevelType.Dungeon:
					// dungeon monsters
					AddDungeonMonsters();
					
					// we want more monsters in mmash
					// actually, would be better to use a special max and the same number placed as 
					// normal, but that requires more refactoring than we want for this one thing...
					if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.double_monsters )
					{
						AddDungeonMonsters();
					}
					break;
					
				case LevelType.Dragon:
					// dragon boss
					Engine.triggers.SetTrigger("new_dragon");
					break;
					
				case LevelType.Snake:
					// snake boss
					Engine.triggers.SetTrigger("new_snake");
					break;
					
				case LevelType.Wizard:
					// wizard boss
					Engine.triggers.SetTrigger("new_wizard");
					break;
					
				case LevelType.PumpkinHead:
					Engine.triggers.SetTrigger("new_pumpkinhead");
					break;
					
				case LevelType.StoneGiant:
					Engine.triggers.SetTrigger("new_stonegiant_left");
					Engine.triggers.SetTrigger("new_stonegiant_right");
					break;

				case LevelType.BlueDragon:
					// The blue dragon level places its ice balls on the map as well as spawning
					// the dragon.
					map_obj.MakeIceBalls();
					Engine.triggers.SetTrigger("new_bluedragon");
					break;
			}
			
			// TREASURE
			AddTreasure();
			
			// extra set of treasure for mmash... for fast play
			if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.double_treasures )
			{
				// Treasure is requested after the monsters, and twice when the maxima mash level
				// asks for double treasure.
				AddTreasure();
			}
			
			// not conquest mode
			if ( prec.play_mode != PlayMode.AdventureMix )
				Engine.triggers.SetTrigger("new_level");

			// The level fades in. Clearing fade_done here stops a stale value from triggering
			// another level switch.
			Engine.triggers.ClearTrigger("fade_done");
			Engine.triggers.ClearTrigger("fade_out");
			Engine.triggers.SetTrigger("fade_in");
			
			// Lighting is set last, once mode and level type are final.
			AdjustLighting();

			// The level change is finished, so the door can request another one.
			switch_level = false;

			Engine.GarbageCollect();

			if ( prec.level_type == LevelType.Dungeon )
			{
				// Dungeon and boss levels pick their music from the current level number.
				music.PlayDungeonMusic(prec.current_level);
			}
			else
			{
				music.PlayBossMusic(prec.current_level);
			}
		}

		/// <summary>
		/// Maps the practice lights setting to ambient intensity: Bright 0.85, Dim 0.5, Dark 0.25,
		/// Off 0. Any other setting leaves 1.0.
		/// </summary>
		public static void AdjustPracticeLighting()
		{
			float light = 1.0f;
			PlayerRecord prec = GetPlayerRecord(0);

			switch ( prec.practice_info.lights )
			{
				case PracticeLights.Bright:
					light = 0.85f;
					break;
				case PracticeLights.Dim:
					light = 0.5f;
					break;
				case PracticeLights.Dark:
					light = 0.25f;
					break;
				case PracticeLights.Off:
					light = 0.0f;
					break;
			}

			AmbientLightObject amblight = null;
			Scene.FindSceneActor<AmbientLightObject>( "ambient", ref amblight );
			if ( amblight != null )
				amblight.ambient.intensity = light;
		}

		/// <summary>
		/// Builds a practice level from the practice settings. The chosen size sets a fixed
		/// current_level, and the dungeon and boss numbers are derived from it.
		/// </summary>
		public static void NextPracticeLevel( SceneObject scene, DungeonMapObject map, string maze_material_name, MoveDir player_dir, iVec2 player_pos )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			MazeMaterial maze_material = Game.conf.maze_materials[maze_material_name];
			prec.maze_material = maze_material;
			map.SetSpriteSheet(maze_material.spritesheet);

			// dungeon max
			switch ( prec.practice_info.size )
			{
				case PracticeSizes.Tiny:
					prec.current_level = 3;
					break;

				case PracticeSizes.Small:
					prec.current_level = 8;
					break;

				case PracticeSizes.Medium:
					prec.current_level = 13;
					break;

				case PracticeSizes.Large:
					prec.current_level = 18;
					break;

				case PracticeSizes.Giant:
					prec.current_level = 28;
					break;

				case PracticeSizes.Enormous:
					prec.current_level = 43;
					break;
			}

			// Here the boss number is current_level/E. With an E of 5, Medium's level 13 gives
			// boss_level 2 and dungeon_level 11.
			prec.dungeon_level  = prec.current_level - prec.current_level/Game.conf.boss_levels_every;
			prec.boss_level		= prec.current_level/Game.conf.boss_levels_every;
			prec.practice_round++;
			prec.level_type 	= LevelType.Dungeon;
			
			map.ClearUsedSpaces();
			
			SizeDungeon( map, player_pos );
			
			maze_maker.SetFloorAndWall( maze_material.floor, maze_material.wall );
			maze_maker.MakeMaze2(map.tilemap_asset.map, true, 0, Game.conf.max_closed_path_len );

			// On the first practice round the tile below the start is carved to floor.
			if ( prec.practice_round == 1 )
			{
				map.tilemap_asset.map.SetTile( player_pos.x, player_pos.y+1, maze_material.floor );
			}

			map.tilelookup_sheet_asset.EdgeCorrect( map.tilemap_asset.map );
			// The randomize pass here uses the material name rather than wall.
			map.tilelookup_sheet_asset.Randomize( map.tilemap_asset.map, maze_material_name );

			music.PlayDungeonMusic(prec.current_level);

			PlacePlayer( scene, map, player_pos, maze_material, player_dir );
			
			// Practice requests the same spawns as a normal dungeon level, with the rescue
			// character call doing nothing outside rescue relish.
			AddKeyAndDoor();
			AddPowerUps();
			AddRescueCharacter();
			AddTreasure();
			AddDungeonMonsters();

			Engine.triggers.SetTrigger("new_level");
			Engine.triggers.ClearTrigger("fade_done");
			Engine.triggers.ClearTrigger("fade_out");
			Engine.triggers.SetTrigger("fade_in");

			AdjustPracticeLighting();

			switch_level = false;
		}

		/// <summary>
		/// Creates the scenes that stay for the whole session: post-processing, save error,
		/// achievements, and the debugging scene in debug builds. Then it opens the title, or with
		/// a positive start_level goes straight into play.
		/// </summary>
		public static void Start()
		{
			Engine.ConsoleWriteLine( "Game.Start() starting..." );

			// post processing scene
			SceneObject scene = null;
			Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
			scene.SetScene( "postfx" );
			scene.Play();

			// save error scene
			Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
			scene.SetScene( "save_error" );
			scene.Play();
			
			// achievements scene
			Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
			scene.SetScene( "achievements" );
			scene.Play();

			// debugging scene
			if ( Engine.debug == true )
			{
				Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
				scene.SetScene( "debugging" );
				scene.Play();
			}
			
			// auto start level from command line
			if ( Game.conf.start_level <= 0 )
				StartTitle();
			else
				StartPlaying();

			Engine.ConsoleWriteLine( "Game.Start() complete..." );
		}
		
		/// <summary>
		/// Shutdown: uploads achievement data, then closes the high score manager and the online
		/// system.
		/// </summary>
		public static void Final()
		{
			Engine.ConsoleWriteLine( "Game.Final() Starting..." );
			
			save_data.ap.UploadOnlineData();

			highscore_mgr.Final();
			online.Final();
			
			Engine.ConsoleWriteLine( "Game.Final() Complete." );
		}

		/// <summary>
		/// Returns to the title. It clears all triggers, stops all sound, removes the dungeon and
		/// pause scenes, and collects garbage before creating the title scene.
		/// </summary>
		public static void StartTitle()
		{
			// title
			SceneObject scene = null;
			
			Engine.triggers.ClearAllTriggers();
			Engine.sound.SoundStopByChannelMask( UInt32.MaxValue );
			
			if ( Engine.objects.FindKid<SceneObject>( "dungeon", ref scene, 0 ) )
			{
				scene.Kill();
			}

			// remove pause scene
			if ( Engine.objects.FindKid<SceneObject>( "pause", ref scene, 0 ) )
			{
				scene.Kill();
			}
			
			Engine.GarbageCollect();

			Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
			scene.SetScene( "title" );
			scene.Play();

			state = GameState.TitleScreen;
			
			if ( conf.use_network_scoreboards )
			{
				Engine.triggers.SetTrigger("network_scoreboards");
			}

			PlayerRecord prec = GetPlayerRecord(0);
			// The play mode goes back to ActionRecipe, which StartPlaying uses unless a mode
			// trigger picks another.
			prec.play_mode = PlayMode.ActionRecipe;
			prec.last_rank = -1;
		}

		/// <summary>
		/// Begins a run. The last matching mode trigger wins, and a positive start_level forces
		/// maxima mash. A continue then restores the saved snapshot over the freshly reset record.
		/// </summary>
		public static void StartPlaying()
		{
			// remove the title scene
			SceneObject scene = null;
			if ( Engine.objects.FindKid<SceneObject>( "title", ref scene, 0 ) )
			{
				scene.Kill();
			}

			Engine.sound.SoundStopByChannelMask( UInt32.MaxValue );

			PlayerRecord prec = GetPlayerRecord(0);

			// figure out the game mode
			if ( Engine.triggers.CheckTrigger("arcade") )
				prec.play_mode = PlayMode.ActionRecipe;
			if ( Engine.triggers.CheckTrigger("mquest") )
				prec.play_mode = PlayMode.AdventureMix;
			if ( Engine.triggers.CheckTrigger("bossrush") )
				prec.play_mode = PlayMode.BossBlend;
			if ( Engine.triggers.CheckTrigger("darkroast") )
				prec.play_mode = PlayMode.DarkRoast;
			if ( Engine.triggers.CheckTrigger("soulsuccor") )
				prec.play_mode = PlayMode.SoulSuccor;
			if ( Engine.triggers.CheckTrigger("practice") )
				prec.play_mode = PlayMode.Practice;
			if ( Engine.triggers.CheckTrigger("weaksauce") )
				prec.play_mode = PlayMode.WeakSauce;
			if ( Engine.triggers.CheckTrigger("maximamash") )
				prec.play_mode = PlayMode.MaximaMash;
			if ( Engine.triggers.CheckTrigger("rescuerelish") )
				prec.play_mode = PlayMode.RescueRelish;

			if ( Game.conf.start_level > 0 )
				prec.play_mode = PlayMode.MaximaMash;

			prec.resets = 0;
			
			prec.total_levels_played_since_title = 0;
			
			// Reset runs before the continue restore, so restored fields overwrite the reset
			// values.
			prec.Reset();
			
			if ( Engine.triggers.CheckTrigger("continue") )
			{
				prec.play_mode = save_data.continue_data.mode;
				prec.lives = save_data.continue_data.lives;
				prec.character = save_data.continue_data.character;
				prec.levels_cleared = save_data.continue_data.levels_cleared;
				prec.current_level = save_data.continue_data.current_level;
				prec.current_powerup = save_data.continue_data.current_powerup;
				prec.score = save_data.continue_data.score;
				prec.quests_completed = save_data.continue_data.quests_completed;
				prec.quest_points = save_data.continue_data.quest_points;
				prec.wearing_armour = save_data.continue_data.wearing_armour;
				prec.magicsheild_on_count = save_data.continue_data.magic_sheild_count;
				
				if ( prec.play_mode == PlayMode.RescueRelish )
				{
					save_data.continue_data.rescue_data.CopyToPrec( prec );
				}
			}
			
			// Triggers are cleared only after the mode and continue triggers above have been read.
			Engine.triggers.ClearAllTriggers();

			// add scenes back in
			Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
			scene.SetScene( "dungeon" );
			scene.Play();

			Engine.objects.CreateKid<SceneObject>( ref scene, 0 );
			scene.SetScene( "pause" );
			scene.Play();

			// NextLevel runs before the state becomes PlayingGame, so the first level is built
			// before the play loop starts.
			NextLevel();

			state = GameState.PlayingGame;
		}

		/// <summary>
		/// Handles the title: title_done starts play, and quit_game presses the quit input.
		/// </summary>
		private static void TitleLoop( uint time_delta )
		{
			if ( Engine.triggers.CheckTrigger("title_done") )
			{
				StartPlaying();
			}

			if ( Engine.triggers.CheckTrigger("quit_game") )
			{
				Engine.input.hw_input.quit.Press();
			}

			if ( Engine.triggers.CheckTrigger("credits") )
			{
				// up up down down left right left right
				bool pressed = false;
				
				// While the credits trigger is set, each correct press in the up, up, down, down,
				// left, right, left, right sequence advances code_stage. Wrong presses are not
				// counted, and only a timeout resets the sequence.
				switch ( code_stage )
				{
					case 0:
						if ( Engine.input.game_input.player_input[0].up.pressed > 0 )
							pressed = true;
						break;
					case 1:
						if ( Engine.input.game_input.player_input[0].up.pressed > 0 )
							pressed = true;
						break;
					case 2:
						if ( Engine.input.game_input.player_input[0].down.pressed > 0 )
							pressed = true;
						break;
					case 3:
						if ( Engine.input.game_input.player_input[0].down.pressed > 0 )
							pressed = true;
						break;
					case 4:
						if ( Engine.input.game_input.player_input[0].left.pressed > 0 )
							pressed = true;
						break;
					case 5:
						if ( Engine.input.game_input.player_input[0].right.pressed > 0 )
							pressed = true;
						break;
					case 6:
						if ( Engine.input.game_input.player_input[0].left.pressed > 0 )
							pressed = true;
						break;
					case 7:
						if ( Engine.input.game_input.player_input[0].right.pressed > 0 )
							pressed = true;
						break;
				}
				
				if ( pressed == true )
				{
					// Each correct press allows 500 units of time_delta for the next one. Reaching
					// stage 8 unlocks all modes. Since no case matches stage 8, the timer then
					// runs out and the stage drops back to 0, while the unlock stays.
					code_timer = 500;
					code_stage++;
					
					if ( code_stage >= 8 )
					{
						conf.unlock_all_modes = true;
						Engine.sound.SoundPlay( 8, "quest_complete", 0, save_data.sfx_volume );
					}
				}
				else
				{
					code_timer -= (int)time_delta;
					if ( code_timer <= 0 )
					{
						code_timer = 0;
						code_stage = 0;
					}
				}
			}
			else
			{
				// Leaving the credits resets any partial sequence.
				code_stage = 0;
				code_timer = 0;
			}
		}

		/// <summary>
		/// Opens the initials entry scene and clears any pending save request left from before.
		/// </summary>
		private static void HighScoreEntryStart()
		{
			SceneObject hs_scene = null;
			Engine.objects.CreateKid<SceneObject >( ref hs_scene, 0 );
			hs_scene.SetScene( "hscore_entry" );
			hs_scene.Play();

			state = GameState.HighScoreEntry;
			
			if ( conf.use_network_scoreboards )
			{
				Engine.triggers.SetTrigger("network_scoreboards");
			}
			
			Engine.triggers.ClearTrigger("saving_do_save");
		}

		/// <summary>
		/// Closes the entry scene, stops menu sounds and starts a new run through Restart.
		/// </summary>
		private static void HighScoreEntryExit()
		{
			SceneObject scene = null;

			// kill the high score entry scene
			if ( Engine.objects.FindKid<SceneObject>( "hscore_entry", ref scene, 0 ) )
			{
				scene.Kill();
			}

			Engine.sound.SoundStopByChannelMask( (int)GameSoundChannels.MenuSFX );

			Restart();
			state = GameState.PlayingGame;
		}
		
		/// <summary>
		/// Reacts to triggers from the entry scene. Entered initials add the score and show the
		/// table, saving_do_save writes the mode's table, and hscore_entry_done returns to play.
		/// </summary>
		private static void HighScoreEntryLoop( uint time_delta )
		{
			if ( Engine.triggers.CheckTrigger("initials_done") )
			{
				Engine.triggers.ClearTrigger("initials_done");
				Engine.triggers.SetTrigger("scores_on");
				
				PlayerRecord prec = GetPlayerRecord(0);
				highscore_mgr.AddScore( prec.play_mode, prec.player_name, prec.score );
			}
			
			if ( Engine.triggers.CheckTrigger("saving_do_save") )
			{
				PlayerRecord prec = GetPlayerRecord(0);
				highscore_mgr.SaveHighscoreTable( prec.play_mode );
				prec.new_network_score = false;
				
				Engine.triggers.ClearTrigger("saving_do_save");
			}

			if ( Engine.triggers.CheckTrigger("hscore_entry_done") )
			{
				Engine.triggers.ClearTrigger("hscore_entry_done");
				HighScoreEntryExit();
			}
		}

		/// <summary>
		/// Runs in two phases. On the first frame it starts the gameover sequence and fade. When
		/// gameover_done arrives, it settles scores and saves, then goes to initials entry or
		/// restarts.
		/// </summary>
		private static void GameOverLoop( uint time_delta )
		{
			if ( Engine.triggers.CheckTrigger("gameover") == false )
			{
				Engine.triggers.ClearTrigger("gameover_done");
				Engine.triggers.ClearTrigger("fade_done");
				Engine.triggers.SetTrigger("gameover");
				Engine.triggers.SetTrigger("fade_out");
			}

			if ( Engine.triggers.CheckTrigger("gameover") == true && Engine.triggers.CheckTrigger("gameover_done") == true )
			{
				Engine.triggers.ClearTrigger("gameover");
				Engine.triggers.ClearTrigger("gameover_done");

				PlayerRecord prec = GetPlayerRecord(0);

				// Quest mode can only go as high as the quest level,
				// so use quest points as the score. This also helps
				// make sure the player doesn't die at the target to get
				// unearned scores...
				if ( prec.play_mode == PlayMode.AdventureMix )
				{
					// In adventure mode the recorded score is replaced by the quest points.
					prec.score = prec.quest_points;
				}
				
				// personal bests
				UpdatePersonalBests( prec.play_mode, prec.score );
				
				// save last continue
				if ( !SaveContinueData( false ) )
				{
					Engine.triggers.SetTrigger("save_error_on");
				}
				
				prec.last_rank = -1;
				
				// record high scores
				if ( prec.play_mode != PlayMode.Practice )
				{
					if ( conf.use_network_scoreboards )
					{
						prec.new_network_score = highscore_mgr.SubmitNetworkScore( prec.play_mode, prec.score );
					}

					prec.hscore_view_mode = prec.play_mode;
					prec.last_rank = highscore_mgr.CheckLocalRank( prec.play_mode, prec.score );
				}

				if ( prec.last_rank >= 0 )
				{
					HighScoreEntryStart();
				}
				else
				{
					Restart();
					state = GameState.PlayingGame;
				}
			}
		}
		
		/// <summary>
		/// Fades out, saves the continue as invalid and waits in QuitingGame until the fade ends.
		/// </summary>
		private static void QuitGame()
		{
			music.StopMusic();
			Engine.triggers.ClearTrigger("fade_done");
			Engine.triggers.SetTrigger("fade_out");
			
			// save last continue
			if ( !SaveContinueData( false ) )
			{
				Engine.triggers.SetTrigger("save_error_on");
			}
			
			state = GameState.QuitingGame;
		}
		
		private static void QuitingGameLoop( uint time_delta )
		{
			// Returns to the title once the quit fade is done.
			if ( Engine.triggers.CheckTrigger("fade_done") )
			{
				StartTitle();
			}
		}
		
		/// <summary>
		/// Scales the saved effects volume and the music by mult.
		/// </summary>
		public static void UpdateVolumes( float mult )
		{
			Engine.sound.SoundSetVolByChannelMask( (int)GameSoundChannels.SFXChannels, save_data.sfx_volume*mult, 0 );
			music.UpdateVolume(mult);
		}
		
		/// <summary>
		/// Handles the in-game frame: debug level skip, pausing, the delayed maxima mash treasure
		/// fill, and NextLevel once a requested switch has faded out.
		/// </summary>
		private static void PlayingGameLoop( uint time_delta )
		{
			PlayerRecord prec = GetPlayerRecord(0);

			if ( Engine.debug == true )
			{
				if ( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.F1 ].pressed > 0 ||
					Engine.input.hw_input.joysticks[0].buttons[5].pressed > 0
				)
				{
					// The debug skip also marks the quest complete, so adventure mode moves on to
					// a new quest.
					Engine.triggers.ClearTrigger("fade_done");
					Engine.triggers.SetTrigger("fade_out");
					prec.quest.completed = true;
					switch_level = true;
				}
			}

			// pause game with pause key
			if ( Engine.triggers.CheckTrigger("paused") )
			{
				// While paused, all three clocks are held at zero every frame. Pressing pause asks
				// the pause scene to resume, and pause_done restores the clocks.
				Engine.clocks.SetSpeed( "default", 0.0f );
				Engine.clocks.SetSpeed( "monster", 0.0f );
				Engine.clocks.SetSpeed( "player", 0.0f );

				// unpause by pressing the pause button
				if ( Engine.input.game_input.player_input[0].pause.pressed > 0 )
				{
					Engine.triggers.SetTrigger("resume");
				}

				if ( Engine.triggers.CheckTrigger("pause_done") )
				{
					Engine.clocks.SetSpeed( "default", 1.0f );
					Engine.clocks.SetSpeed( "monster", 1.0f );
					Engine.clocks.SetSpeed( "player", 1.0f );
					Engine.triggers.ClearTrigger("pause_done");
					Engine.triggers.ClearTrigger("pause_start");
					Engine.triggers.ClearTrigger("paused");
					
					// A quit chosen from the pause menu takes effect only after the pause closes.
					if ( Engine.triggers.CheckTrigger("quit") )
					{
						QuitGame();
					}
				}
			}

			// start pause sequence
			else if ( !Engine.triggers.CheckTrigger("new_quest") && !Engine.triggers.CheckTrigger("new_rescue") && Engine.input.game_input.player_input[0].pause.pressed > 0 )
			{
				// Pausing is blocked while the new quest or new rescue intro triggers are set. The
				// first frame stops only the default clock; the paused branch stops the rest on
				// the next frame.
				Engine.clocks.SetSpeed( "default", 0.0f );
				Engine.triggers.SetTrigger("pause_start");
				Engine.triggers.SetTrigger("paused");
			}
			
			// fill maxima mash dungeon after lighting effects have settled to avoid problems on both pc and psp
			if ( prec.play_mode == PlayMode.MaximaMash && prec.mmash_lvl_info.fill_with_treasures )
			{
				// Fills the map with treasure once, when the level asks for it, then clears the
				// flag so it does not run again.
				GameObject map = null;
				Scene.FindSceneActor<GameObject>( "map", ref map );
				if ( map != null )
				{
					((DungeonMapObject)map).FillWithTreasures();
					prec.mmash_lvl_info.fill_with_treasures = false;
				}
			}

			// The level switch waits for both the request and the finished fade.
			if ( switch_level == true && Engine.triggers.CheckTrigger("fade_done") == true )
			{
				NextLevel();
			}
		}
		
		/// <summary>
		/// Per-frame entry point. Online and high score systems tick in every state, then the
		/// handler for the current state runs. States without a case, such as GameOver before it
		/// has a handler call, are covered by the cases shown.
		/// </summary>
		public static void Loop( uint time_delta )
		{
			online.Loop(time_delta);
			highscore_mgr.Loop(time_delta);
			
			switch ( state )
			{
				case GameState.TitleScreen:
					TitleLoop(time_delta);
					break;
				case GameState.GameOver:
					GameOverLoop(time_delta);
					break;
				case GameState.QuitingGame:
					QuitingGameLoop(time_delta);
					break;
				case GameState.PlayingGame:
					PlayingGameLoop(time_delta);
					break;
				case GameState.HighScoreEntry:
					HighScoreEntryLoop(time_delta);
					break;
			}

			if ( commentary_player != null )
				commentary_player.Loop( time_delta );

			if ( Engine.debug == true )
			{
				// start movie recording
				if ( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.F5 ].pressed > 0 )
				{
					// Builds a folder name from the current time with slashes, spaces and colons
					// replaced, under /tmp/frames.
					string dir_str = DateTime.Now.ToString();
					dir_str = dir_str.Replace( '/', '-' );
					dir_str = dir_str.Replace( ' ', '_' );
					dir_str = dir_str.Replace( ':', '-' );
					dir_str = "/tmp/frames/"+dir_str;
					
					// Errors creating the folders are caught and ignored, and frame recording is
					// enabled either way.
					try
					{
						Directory.CreateDirectory( "/tmp/frames" );
						Directory.CreateDirectory( dir_str );
					}
					catch
					{
					}

					Engine.render.EnableFrameRecording( dir_str, "frame", "final", "final" );
					Engine.Setup_SetMinCpuLoopDelta(32);
				}

				// stop movie recording
				if ( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.F6 ].pressed > 0 )
				{
					Engine.render.DisableFrameRecording();
					Engine.Setup_SetMinCpuLoopDelta(8);
				}

				// step debugging
				if ( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.F10 ].pressed > 0 )
				{
					// going back into non-step mode
					if ( Engine.input.hw_input.keyboard.keys[ (int)KeyCode.LeftShift ].held > 0 )
					{
						// Shift with F10 leaves step mode. F10 alone turns step mode on and
						// advances one frame.
						Engine.step_mode_on = false;
					}
					// step forward one frame
					else
					{
						Engine.step_mode_on = true;
						Engine.step_frame = true;
					}
				}
			}
		}
	}
}
