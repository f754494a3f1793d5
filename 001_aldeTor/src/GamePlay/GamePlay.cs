/*
 * Holds the state behind a run: randomised level modifiers and their score multiplier, the
 * player's record, maze art sets, video settings and tuning constants. CraftLevel pulls the first
 * player's record, picks a level number from weighted bands tied to levels cleared, then calls
 * ResetMods before enabling a shuffled subset of modifiers, so each level starts from a clean
 * slate. Light level and score multiplier are derived last, from whatever flags ended up set.
 * PlayerRecord owns one MaximaMashLevelInfo, and both read GameConf values such as
 * boss_levels_every and start_map_width.
 */
using System;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using System.Linq;

using Vec3 = aldeTor.Mathematics.Vec3;

namespace GamePlay
{
    /// <summary>
    /// Level modifier flags for one level; every flag is cleared by ResetMods and set by EnableMod,
    /// SetupCoinRushLevel or the fix-ups at the end of CraftLevel.
    /// </summary>
    public class MaximaMashLevelInfo
    {	    	
    	public int current_level;

    	public bool double_monsters;
    	/// <summary>
    	/// Set to -1 by ResetMods; CalcScoreMult only rewards values above 8, so -1 and low indexes
    	/// add nothing.
    	/// </summary>
    	public int single_monster;
    	public bool double_treasures;
    	public bool fill_with_treasures;
    	public bool double_powerups;
    	public PowerUpType single_powerup;
    	public bool powerup_switching;
    	public bool player_moonwalks;
    	public bool monsters_moonwalk;
    	public bool upsidedown_monsters;
    	public bool upsidedown_player;
    	public bool reverse_controls;
    	public bool player_2x_speed,
    				player_half_speed;
    	public bool 
					disco_lights, light_throbs, strobe_light, 
					xmas_lights, halloween_lights, america_lights,
					dim_lights, bright_lights, half_light, double_light,
					wandering_torches;
    	public bool treasures_teleport;
    	public bool powerups_teleport;
    	public bool no_shadows;
    	public bool player_character_switching;
    	public bool bag_of_holding;
    	public bool treasure_repellent;
    	public bool treasure_magnet;
    	public bool key_repellent;
    	public bool key_magnet;
    	public bool boss_level;
    	public bool no_exit;
    	/// <summary>
    	/// Both timers stay 0 except on a coin rush level; CraftLevel uses a positive start value
    	/// to spot that case when setting the light level.
    	/// </summary>
    	public int level_end_timer_start;
    	public int level_ends_timer;
    	public float light_level;
    	public float score_multiplier;

		/// <summary>
		/// Counts EnableMod calls since the last ResetMods, including calls whose mod number
		/// matched no case.
		/// </summary>
		private int mod_count;
		private int max_mods;
		private int max_boss_mods;
		/// <summary>
		/// A permutation of 0..13 that ResetMods shuffles; EnableMods takes a prefix of it, so the
		/// mods chosen for one level are always distinct.
		/// </summary>
		public int[] mods;
		/// <summary>
		/// Like mods but holds only 0..6, so boss levels never draw mods 7 to 13.
		/// </summary>
		public int[] boss_mods;

    	public MaximaMashLevelInfo()
		{
			max_mods = 14;
			// Starts as the identity order, so until ResetMods shuffles it EnableMods(3) would
			// enable mods 0, 1 and 2 in turn.
			mods =	new int[max_mods];
			for(int i=0; i < max_mods; i++)
				mods[i] = i;
			
			max_boss_mods = 7;
			boss_mods = new int[max_boss_mods];
			for(int i=0; i < max_boss_mods; i++)
				boss_mods[i] = i;
		}

    	/// <summary>
    	/// Starts at 1.0 and adds 0.25 per mild flag, 0.5 per lighting or harder flag, 1.0 for
    	/// double speed and 2.0 for reversed controls. Example: player_moonwalks, disco_lights and
    	/// reverse_controls give 1 + 0.25 + 0.5 + 2.0 = 3.75. Flags such as double_treasures or
    	/// bag_of_holding add nothing.
    	/// </summary>
    	public float CalcScoreMult()
    	{
    		float score_mult_inc = 0.25f;

    		float mult = 1.0f;
			if(player_character_switching) 	mult += score_mult_inc;
			if(player_moonwalks) 			mult += score_mult_inc;
			if(monsters_moonwalk) 			mult += score_mult_inc;

			if(double_monsters) 			mult += score_mult_inc;
			if(powerup_switching)			mult += score_mult_inc;
			if(single_powerup != PowerUpType.None)	mult += score_mult_inc;
			// The two thresholds stack: single_monster 9 or 10 adds 0.25, and 11 or above adds
			// 0.5.
			if(single_monster > 8)			mult += score_mult_inc;
			if(single_monster > 10)			mult += score_mult_inc;
			if(bright_lights) 				mult += score_mult_inc;
			if(key_repellent) 				mult += score_mult_inc;
			if(upsidedown_monsters) 		mult += score_mult_inc;
			if(upsidedown_player) 			mult += score_mult_inc;
			if(powerups_teleport) 			mult += score_mult_inc;

			// The step doubles after each group, so later flags are worth 0.5, then 1.0, then 2.0.
			score_mult_inc *= 2.0f;
			if(player_half_speed) 			mult += score_mult_inc;
			if(wandering_torches) 			mult += score_mult_inc;
			if(disco_lights) 				mult += score_mult_inc;
			if(strobe_light) 				mult += score_mult_inc;
			if(light_throbs) 				mult += score_mult_inc;
			if(half_light) 					mult += score_mult_inc;
			if(xmas_lights) 				mult += score_mult_inc;
			if(halloween_lights) 			mult += score_mult_inc;
			if(america_lights) 				mult += score_mult_inc;
			if(dim_lights) 					mult += score_mult_inc;
			if(treasures_teleport) 			mult += score_mult_inc;
			if(treasure_repellent) 			mult += score_mult_inc;
			
			score_mult_inc *= 2.0f;
			if(player_2x_speed) 			mult += score_mult_inc;

			score_mult_inc *= 2.0f;
			if(reverse_controls) 			mult += score_mult_inc;

			return(mult);
    	}

		/// <summary>
		/// Maps a mod number to one or more flags, some picked at random, and only sets flags,
		/// never clears them; several calls can therefore combine effects.
		/// </summary>
		public void EnableMod(int mod)
		{
			// Folds any non-negative number into 0..13; a negative input keeps a negative
			// remainder that matches no case, yet mod_count still increases.
			mod = mod % max_mods;
			
			switch(mod)
			{
				case 0:
					double_treasures = true;
					break;
				case 1:
					player_moonwalks = true;
					break;
				case 2:
					// Splits one draw into three speed or control effects: above 9 reverses
					// controls, 5 to 9 doubles speed, the rest halves speed.
					int v2 = Engine.random.RandSmall(0,12);
					if(v2 > 9) 	reverse_controls = true;
					else if(v2 > 4) player_2x_speed = true;
					else 		player_half_speed = true;
					break;
				case 3:
					player_character_switching = true;
					break;
				case 4:
					upsidedown_player = true;
					break;
				case 5:
					// Picks a single lighting style; the coloured and animated styles may also
					// turn on bright_lights through a weighted coin flip.
					int v4 = Engine.random.RandSmall(0, 12);
					switch(v4)
					{
						case 0:
							strobe_light = true;
		    				bright_lights = Engine.random.CoinFlipWeighted(10000, 3300);
							break;
						case 1:
							light_throbs = true;
		    				bright_lights = Engine.random.CoinFlipWeighted(10000, 3300);
							break;
						case 2:
							disco_lights = true;
		    				bright_lights = Engine.random.CoinFlipWeighted(10000, 3300);
							break;
						case 3:
							half_light = true;
							break;
						case 4:
							double_light = true;
							break;
						case 5:
							no_shadows = true;
							break;
						case 6:
							bright_lights = true;
							break;
						case 7:
							dim_lights = true;
							break;
						case 8:
							xmas_lights = true;
		    				bright_lights = Engine.random.CoinFlipWeighted(10000, 3300);
							break;
						case 9:
							halloween_lights = true;
		    				bright_lights = Engine.random.CoinFlipWeighted(10000, 3300);
							break;
						case 10:
							america_lights = true;
		    				bright_lights = Engine.random.CoinFlipWeighted(10000, 3300);
							break;
						case 11:
							wandering_torches = true;
							break;
					}
					break;
				case 6:
					// Picks one treasure or key effect; each draw sets exactly one of the five
					// flags.
					int v = Engine.random.RandSmall(0, 5);
					switch(v)
					{
						case 0:
							treasure_repellent = true;
							break;
						case 1:
							treasure_magnet = true;
							break;
						case 2:
							treasures_teleport = true;
							break;
						case 3:
							key_magnet = true;
							break;
						case 4:
							key_repellent = true;
							break;
					}
					break;
				case 7:
					powerups_teleport = true;
					break;
				case 8:
					double_monsters = true;
					break;
				case 9:
					double_powerups = true;
					break;
				case 10:
					// Bag of holding comes first on its weighted flip, then an even flip chooses
					// powerup switching, otherwise one fixed powerup type is forced.
					if(Engine.random.CoinFlipWeighted(1000, 333))
					{
						bag_of_holding = true;
					}
					else if(Engine.random.CoinFlip())
					{
						powerup_switching = true;
					}
					else
					{
						switch(Engine.random.RandSmall(0,8))
						{
							case 0:
								single_powerup = PowerUpType.Knife;
								break;
							case 1:
								single_powerup = PowerUpType.Axe;
								break;
							case 2:
								single_powerup = PowerUpType.FreezeTimeSpell;
								break;
							case 3:
								single_powerup = PowerUpType.Sheild;
								break;
							case 4:
								single_powerup = PowerUpType.MagicSheild;
								break;
							case 5:
								single_powerup = PowerUpType.Torch;
								break;
							case 6:
								single_powerup = PowerUpType.IceBlast;
								break;
							case 7:
								single_powerup = PowerUpType.Fireball;
								break;
						}
					}
					break;
				case 11:
					monsters_moonwalk = true;
					break;
				case 12:
					upsidedown_monsters = true;
					break;
				case 13:
					single_monster = Engine.random.RandSmall(0,13);
					break;
			}

			mod_count += 1;
		}

		/// <summary>
		/// Applies the first count entries of the shuffled mods; count must not exceed 14 or the
		/// index runs past the array.
		/// </summary>
		public void EnableMods(int count)
		{
			for(int i=0; i < count; i++)
			{
				EnableMod(mods[i]);
			}
		}

		/// <summary>
		/// Same as EnableMods but over boss_mods, so count must stay at 7 or below.
		/// </summary>
		public void EnableBossMods(int count)
		{
			for(int i=0; i < count; i++)
			{
				EnableMod(boss_mods[i]);
			}
		}

		/// <summary>
		/// Turns the level into a timed treasure run with no exit. The level number is 5 times one
		/// draw plus a second draw, for example 5 * 3 + 2 = 17, which falls in the under-30 band
		/// and gives a start timer of 15000. Must run after ResetMods, which would otherwise zero
		/// the timers and no_exit.
		/// </summary>
		public void SetupCoinRushLevel()
		{
			current_level = 5 * Engine.random.RandSmall(1, 4);
			current_level += Engine.random.RandSmall(2, 4);
			if(current_level < 10)
			{
				level_end_timer_start = 10000;
			}
			else if(current_level < 30)
			{
				level_end_timer_start = 15000;
			}
			else if(current_level < 45)
			{
				level_end_timer_start = 20000;
			}
			else
			{
				level_end_timer_start = 30000;
			}
			// The running timer starts equal to its start value, so callers can count down from
			// it.
			level_ends_timer = level_end_timer_start;
			
			no_exit = true;
			fill_with_treasures = true;
			double_monsters = Engine.random.CoinFlipWeighted(10000, 5000);
			// Cleared here because CraftLevel computed boss_level from the earlier level number,
			// before this method replaced it.
			boss_level = false;
		}

		/// <summary>
		/// Shuffles both mod orders twice, then returns every flag and timer to its neutral value
		/// so nothing leaks from the previous level. boss_level, current_level, light_level and
		/// score_multiplier are left for CraftLevel to set.
		/// </summary>
		public void ResetMods()
		{
			mod_count = 0;
			ArrayHelpers.ShuffleArray<int>(mods);
			ArrayHelpers.ShuffleArray<int>(mods);
			ArrayHelpers.ShuffleArray<int>(boss_mods);
			ArrayHelpers.ShuffleArray<int>(boss_mods);

			single_powerup = PowerUpType.None;
			powerup_switching = false;
			double_treasures = false;
			fill_with_treasures = false;
			treasures_teleport = false;
			double_monsters = false;
			double_powerups = false;
			single_monster = -1;
			monsters_moonwalk = false;
			player_2x_speed = false;
			player_half_speed = false;
			reverse_controls = false;
			player_moonwalks = false;
			player_character_switching = false;
			disco_lights = false;
			strobe_light = false;
			light_throbs = false;
			half_light = false;
			double_light = false;
			no_shadows = false;
			wandering_torches = false;
			powerups_teleport = false;
			bag_of_holding = false;
			treasure_magnet = false;
			treasure_repellent = false;
			key_repellent = false;
			key_magnet = false;
			upsidedown_monsters = false;
			upsidedown_player = false;
			xmas_lights = false;
			halloween_lights = false;
			america_lights = false;
			dim_lights = false;
			bright_lights = false;
			no_exit = false;
			level_end_timer_start = 0;
			level_ends_timer = 0;
		}

		/// <summary>
		/// Chance thresholds fall as levels_cleared rises, each with a floor. With 30 levels
		/// cleared: low = 100 - 10 = 90, med = 98 - 15 = 83, high = 90 - 30 = 60, extreme = 50 - 60
		/// clamped to 5. A roll of 85 then lands above med but not above low, giving a level from
		/// the 61 to 91 band.
		/// </summary>
		public void CraftLevel()
		{
			PlayerRecord player = Game.GetPlayerRecord(0);
			
			// Integer division, so low_chance only drops by one for every three levels cleared.
			int low_chance = 100 - (player.levels_cleared/3);
			low_chance = Math.Max(low_chance, 50);
			int med_chance = 98 - (player.levels_cleared/2);
			med_chance = Math.Max(med_chance, 20);
			int high_chance = 90 - (player.levels_cleared);
			high_chance = Math.Max(high_chance, 10);
			int extreme_chance = 50 - (2*player.levels_cleared);
			extreme_chance = Math.Max(extreme_chance, 5);

			int rand = Engine.random.RandSmall(0, 100);
			if (rand > low_chance)
				current_level = Engine.random.RandSmall(91, 121);
			else if (rand > med_chance)
				current_level = Engine.random.RandSmall(61, 91);
			else if (rand > high_chance)
				current_level = Engine.random.RandSmall(31, 61);
			else if (rand > extreme_chance)
				current_level = Engine.random.RandSmall(16, 31);
			else
				current_level = Engine.random.RandSmall(3, 16);

			boss_level = false;	
			// With boss_levels_every at 5, levels such as 15 or 90 become boss levels.
			if(current_level % Game.conf.boss_levels_every == 0)
				boss_level = true;
					
			// Must come before any mod is enabled, because it clears flags and reshuffles the
			// order that EnableMods reads.
			ResetMods();
			if(Engine.random.CoinFlipWeighted(10000, 1000))
			{
				SetupCoinRushLevel();
			}
			else if(boss_level)
			{
				// A player with no levels cleared gets no boss mods; after two clears they get
				// two.
				int use = Math.Min(player.levels_cleared, 2);
				EnableBossMods(use);
			}
			else
			{
				// One mod on the first level, rising by one per level cleared to a cap of four.
				int use = Math.Min(player.levels_cleared + 1, 4);
				EnableMods(use);
				// These two mods are not kept together: double_powerups is dropped and the next
				// unused entry of the shuffled order, mods[use], replaces it. With use at most 4,
				// that index stays inside the 14-entry array.
				if(bag_of_holding && double_powerups)
				{
					double_powerups = false;
					EnableMod(mods[use]);
					use++;
				}
				if(fill_with_treasures)
				{
					double_treasures = false;
				}
				if(fill_with_treasures)
				{
					treasures_teleport = false;
				}
			}
			
			// Half speed swaps the repelling effects for helpful ones: a key repellent becomes a
			// key magnet, and a treasure repellent becomes treasure teleporting.
			if(player_half_speed)
			{
				if(key_repellent)
				{
					key_repellent = false;
					key_magnet = true;
				}
				if(treasure_repellent) 
				{
					treasure_repellent = false;
					treasures_teleport = true;
				}
			}

			//*** Adjust lighting level
			light_level	= Engine.random.Rand(0.0f, 0.75f);
			// Squaring pulls values toward zero and caps the result at 0.5625; a draw of 0.5
			// becomes 0.25.
			light_level *= light_level;
			// The checks run in order and the last match wins, so a coin rush level always ends at
			// 0.4 whatever lighting mods were set.
			if(strobe_light || disco_lights || light_throbs || xmas_lights || halloween_lights || 
							america_lights || dim_lights || bright_lights)
			{
				light_level	= Engine.random.Rand(0.0f, 0.20f);
			}
			if(half_light || double_light || no_shadows)
			{
				light_level = 0.0f;
			}
			if(wandering_torches)
			{
				light_level = 0.0f;
			}
			if(level_end_timer_start > 0)
			{
				light_level = 0.4f;
			}
			// Computed after all fix-ups so the multiplier reflects the final flags, including
			// ones swapped in for half speed.
			score_multiplier = CalcScoreMult();
		}
    }

    /// <summary>
    /// One player's state for a whole run; Reset prepares it for a new game, and the kill counters
    /// are keyed by IDs that this record hands out.
    /// </summary>
    public class PlayerRecord
    {
    	public PlayerRecord()
    	{
    		practice_info = new PracticeGameInfo();
    		state = PlayerState.Walking;
    		current_powerup = PowerUpType.None;
    		player_pos = new Vec3();
    		player_map_pos = new iVec2();
    		quest = new Quest();
    		last_rank = -1;
			door_pos = new Vec3();
			door_map_pos = new iVec2();
			entry_pos = new Vec3();
			entry_map_pos = new iVec2();

			speed_max = 0.085f;
			speed_max_with_sheild = 0.05f;
			speed_acc = 0.001f;
			new_network_score = false;
			hscore_view_mode = PlayMode.ActionRecipe;
			resets = 0;
    		
    		// Must be set before rescue_relish_characters is sized below.
    		num_characters = 11;

    		level_seeds = new System.Collections.Generic.List<int>();
			level_doors = new System.Collections.Generic.List<iVec2>();
			level_door_dirs = new System.Collections.Generic.List<MoveDir>();
			level_entrance = new System.Collections.Generic.List<iVec2>();
			level_entrance_dirs = new System.Collections.Generic.List<MoveDir>();
			// One slot per character except the one being played, filled by
			// SetupRescueRelishCharacters.
			rescue_relish_characters = new int[num_characters-1];

			esp_timer = 0;
			wearing_armour = false;
			mmash_lvl_info = new MaximaMashLevelInfo();
			teleporting = false;

			weapon_group_kills = new System.Collections.Generic.Dictionary<uint, int>();
    	}

    	public PlayerState state;
    	public string player_name;
        public int lives;
        public int character;
        public int num_characters;

        public PlayMode play_mode;
        public PlayMode hscore_view_mode;
        public PracticeGameInfo practice_info;
        public int practice_round;

        public int levels_cleared;
		public int current_level;
		public int dungeon_level;
		public int total_levels_played_since_title;
        public int boss_level;
        public int boss_tier;
        public LevelType level_type;

        public MazeMaterial maze_material;

        public PowerUpType current_powerup;

        public float dragon_speed;
        public float fireball_speed;
        public int dragon_pause_time;

        public float snake_speed;
        public int snake_parts;

        public int wizard_appear_time;
        public int wizard_attack_time;
        public int wizard_lightning_length;

        public int bluedragon_fire_rate;
        public float bluedragon_iceball_speed;

        public float worm_speed;
        public int worm_parts;

        public float tosser_speed;
        public float tosser_throw_speed;
        public int tosser_throw_time;

		public float speed_max;
		public float speed_acc;
		public float speed_max_with_sheild;

        public int keys;
        public int score;
        public int last_rank;

        public MoveDir entry_dir;
        public Vec3 entry_pos;
        public iVec2 entry_map_pos;
        public MoveDir door_dir;
        public Vec3 door_pos;
        public iVec2 door_map_pos;
        public Vec3 player_pos;
        public iVec2 player_map_pos;
        public bool player_entered_maze;

        public bool rescue_relish_rescue_done;
        public int rescue_relish_round;
        public int rescue_relish_level;
        public bool rescue_relish_return_phase;
        public int[] rescue_relish_characters;
        public int rescue_relish_current_character;
        public System.Collections.Generic.List<int> level_seeds;
        public System.Collections.Generic.List<iVec2> level_doors;
        public System.Collections.Generic.List<MoveDir> level_door_dirs;
        public System.Collections.Generic.List<iVec2> level_entrance;
        public System.Collections.Generic.List<MoveDir> level_entrance_dirs;
        public int rescue_relish_rescue_bonus;

        public bool teleporting;

        public int esp_timer;
        public int hourglass_timer;
        public int hourglass_ping_sound_timer;
        public int hourglass_off_sound_timer;
        public int hourglass_pings;

        public Quest quest;
        public int quest_points;
        public int quests_completed;
        public bool quest_mode_extra_life_awarded;
        public bool wearing_armour;
        public int magicsheild_on_count;

        public int resets;

        public bool new_network_score;

        public MaximaMashLevelInfo mmash_lvl_info;

        /// <summary>
        /// Last ID handed out; 0 after a reset, so the first ID issued is 1 and 0 can mean no
        /// group.
        /// </summary>
        private uint next_weapon_group;
        private System.Collections.Generic.Dictionary<uint, int> weapon_group_kills;
        public PlayMode last_mode_unlocked;

		/// <summary>
		/// Looks up the subquest definitions asset, then resets the quest to a single fresh
		/// subquest picked at random, overwriting slot 0.
		/// </summary>
		public void NextQuest()
		{
			SubQuestDefinitionsAsset definitions_asset=null;
    		Engine.assets.Find("subquests", ref definitions_asset);
    		
    		quest.completed = false;
    		quest.subquest_count = 1;
    		SubQuestDefinition quest0_def = definitions_asset.PickRandDefinition();
    		quest.subquests[0] = new SubQuest(quest0_def);
		}

		public int RecordMonsterKill(string monster)
		{
			return(0);
		}

		public int RecordTreasureGrab(string treasure)
		{
			return(0);
		}

    	/// <summary>
    	/// Counts the reset, clears score, level progress, quest, rescue and weapon group state for
    	/// a new game. WeakSauce mode gets 3 lives and every other mode 1.
    	/// </summary>
    	public void Reset()
		{
			resets += 1;
			state = PlayerState.Walking;
			score = 0;
			current_level = 0;
			levels_cleared = 0;
			switch(play_mode)
			{
			    case PlayMode.WeakSauce:
                    lives = 3;
			        break;
			    default:
                    lives = 1;
			        break;
			}
			if(Game.conf.start_level > 0)
			{
				// Set one below the configured start level; a start_level of 0 keeps the level at
				// 0.
				current_level = Game.conf.start_level - 1;
			}
			if(Game.conf.start_seed != 0)
			{
				// A non-zero configured seed makes the random sequence repeatable from this point,
				// including the character pick in SelectCharacter.
				Engine.random.SetSeed(Game.conf.start_seed);
			}
			boss_level = 0;
			dungeon_level = 0;
			practice_round = 0;
			keys = 0;
			current_powerup = PowerUpType.None;
			quest_points = 0;
			quests_completed = 0;
			quest.subquest_count = 0;
			quest.completed = false;
			// Also rebuilds the rescue list, so it has to run after character-independent fields
			// are reset but needs level_seeds and others only afterwards.
			SelectCharacter();
			rescue_relish_return_phase = false;
			rescue_relish_rescue_done = false;
			rescue_relish_level = 0;
			rescue_relish_round = 0;
			level_seeds.Clear();
			level_doors.Clear();
			level_door_dirs.Clear();
			level_entrance.Clear();
			level_entrance_dirs.Clear();

			door_dir = MoveDir.Up;
			// Puts the first door at the middle of the top row; with the default width of 13 that
			// is column 6.
			door_map_pos.Set(Game.conf.start_map_width / 2, 0);
			esp_timer = 0;
			wearing_armour = false;
			player_entered_maze = false;
			teleporting = false;
			magicsheild_on_count = 0;
			last_mode_unlocked = PlayMode.ActionRecipe;

			ResetWeaponGroups();
		}

		public void SelectCharacter()
		{
			// A saved selection of 0 becomes -1, which triggers a random pick; selection n
			// otherwise maps to character index n - 1.
			character = Game.save_data.character_select - 1;
			if(character < 0)
			{
				character = Engine.random.RandSmall(0, num_characters);
			}

			SetupRescueRelishCharacters();
		}

		/// <summary>
		/// Adds a random step and wraps with modulo, so the index stays below num_characters as
		/// long as it was non-negative.
		/// </summary>
		public void RotateCharacter()
		{
			character += Engine.random.RandSmall(1, num_characters);
			character %= num_characters;
		}

		/// <summary>
		/// Lists every character index except the current one, then shuffles the list. The current
		/// character must lie in 0..num_characters-1; otherwise all num_characters indexes are
		/// written into an array one slot shorter.
		/// </summary>
		public void SetupRescueRelishCharacters()
		{
			int j=0;
			// setup default list
			for (int i=0; i<num_characters; i++)
			{
				if ((i == character))
					continue;

				rescue_relish_characters[j] = i;
				j = j + 1;
			}

			// shuffle list
			ArrayHelpers.ShuffleArray<int>(rescue_relish_characters, Engine.random);
		}

		// returns a unique identifier with value greater than zero.
		public uint GetNextWeaponGroupID()
		{
			// Pre-increment guarantees 0 is never returned until the counter wraps.
			next_weapon_group += 1;
			return(next_weapon_group);
		}

		// Increments a monster kill count based off of a previously allocated weapon group id.
		public void IncWeaponGroupKills(uint group_id)
		{
			// ID 0 means no group, so kills without a group are ignored.
			if(group_id == 0)
				return;

			int kills = 0;
			if(!weapon_group_kills.TryGetValue(group_id, out kills))
				kills = 0;

			// Missing keys start from 0, so the first kill for a group stores 1.
			weapon_group_kills[group_id] = (kills + 1);
		}

		// Returns a monster kill count for a previously allocated weapon group id.
		// Group ID 0 is automatically not found and so the function returns 0 for it.
		public int GetWeaponGroupKills(uint group_id)
		{
			if(group_id == 0)
				return(0);

			int kills = 0;
			if(!weapon_group_kills.TryGetValue(group_id, out kills))
				kills = 0;

			return(kills);
		}

		// Clears out all the stored monster kill counters and resets the next group id generator.
		public void ResetWeaponGroups()
		{
			// IDs restart at 1 afterwards, so any ID kept from before the reset would collide with
			// new groups.
			weapon_group_kills.Clear();
			next_weapon_group = 0;
		}
    }

	/// <summary>
	/// Sprite sheet names and tile indexes for one maze look; door images are stored per direction.
	/// </summary>
	public class MazeMaterial
	{
		public string spritesheet;
		public string door_spritesheet;

		public int wall;
		public int floor;
		public int entrance;
		public int exit_horz;
		public int exit_vert;
		
		public System.Collections.Generic.Dictionary<MoveDir, SpriteImage> open_doors;
		public System.Collections.Generic.Dictionary<MoveDir, SpriteImage> closed_doors;

		public MazeMaterial()
		{
			open_doors = new System.Collections.Generic.Dictionary<MoveDir, SpriteImage>();
			closed_doors = new System.Collections.Generic.Dictionary<MoveDir, SpriteImage>();
		}
	}

	public class VideoSetttings
	{
		public int screen_width;
		public int screen_height;
		public bool fullscreen;
		public bool keep_aspect;

		public VideoSetttings()
		{
			Default();
		}

		/// <summary>
		/// All four fields are set in one place so the constructor and callers share the same
		/// defaults.
		/// </summary>
		public void Default()
		{
			screen_width = 0;
			screen_height = 0;
			fullscreen = true;
			keep_aspect = true;
		}

		// kept in save data as key = value text, video.txt
		public void Load()
		{
			// Fills this object's fields from key = value lines in the file.
			FileHelpers.LoadKeyValuePairs("/Documents/video.txt", "=", this);
		}

		public void Save()
		{
			string text = null;
			// Writes every field as a key = value line using the same file that Load reads.
			ObjHelpers.ObjFieldsToKeyValuePairs(this, " = ", ref text);
			try
			{
				System.IO.File.WriteAllText("/Documents/video.txt", text);
			}
			catch (System.Exception e)
			{
				// A failed write is logged and swallowed, so callers get no error and the previous
				// file stays as it was.
				Engine.ConsoleWriteLine("Video settings not saved: " + e.Message);
			}
		}

		/// <summary>
		/// Copies each field from src, so later changes to src do not affect this object.
		/// </summary>
		public void Set(VideoSetttings src)
		{
			fullscreen = src.fullscreen;
			screen_height = src.screen_height;
			screen_width = src.screen_width;
			keep_aspect = src.keep_aspect;
		}
	}

	/// <summary>
	/// Tuning constants for the whole game, set once in the constructor.
	/// </summary>
	public class GameConf
	{
		public GameConf()
		{
			start_level = 0;
			maze_materials = new System.Collections.Generic.Dictionary<string, MazeMaterial>();

			unlock_criteria = new System.Collections.Generic.Dictionary<PlayMode, UnlockCriteria>();

			start_map_width = 13;
			start_map_height = 7;
			enemy_sound_dist_sqrd = 9126.0f;
			enemy_sound_min_delay = 1500;
			enemy_sound_max_delay = 2500;
			enemy_sound_min_vol = 0.5f;

			use_network_scoreboards = false;
			darkroast_start_level = 30;
			soulsuccor_start_level = 30;

			max_closed_path_len = 8;

			boss_count = 6;
			boss_levels_every = 5;
			boss_tiers = 4;
			// Derived values use the numbers above: 6 bosses times 4 tiers gives 24, and 24 times
			// (5 - 1) gives 96.
			max_boss_level = boss_count*boss_tiers;
			max_dungeon_level = max_boss_level * (boss_levels_every - 1);

			esp_move_time = 500;
			esp_total_time = 1500;
			hourglass_max_time = 5500;

			character_names = new System.Collections.Generic.Dictionary<int, string>();

			// Follows the engine's debug flag, so debug builds unlock every mode.
			unlock_all_modes = Engine.debug;
		}

		public int start_level;
		public int start_seed;

		public int start_map_width;  //level width
		public int start_map_height; //level height

		public System.Collections.Generic.Dictionary<string, MazeMaterial> maze_materials;

		public int darkroast_start_level;
		public int soulsuccor_start_level;

		public float enemy_sound_dist_sqrd;
		public int enemy_sound_min_delay;
		public int enemy_sound_max_delay;
		public float enemy_sound_min_vol;

		public bool use_network_scoreboards;

		public int start_player_lives;

		public int max_closed_path_len;

		public int boss_levels_every;
		public int boss_count;
		public int boss_tiers;
		public int max_boss_level;
		public int max_dungeon_level;

		public int esp_total_time;
		public int esp_move_time;
		public int hourglass_max_time;

		public bool unlock_all_modes; 

		public System.Collections.Generic.Dictionary<PlayMode, UnlockCriteria> unlock_criteria;
		public System.Collections.Generic.Dictionary<int, string> character_names;
	}
}
