/*
 * Plays each mode through GameHarness and checks the rules that set it apart, reading player 0's
 * record, the scene actors, triggers and save.dat. Helpers look actors up on the game thread, jump
 * levels with Game.NextLevel, clear monsters so walking is possible, drop pickups or a monster
 * onto the player, and steer with WalkTo to a cell, door or friend. Level jumps go through
 * Game.NextLevel directly, so the tests reach deep levels, boss rounds and a coin rush without
 * playing through them. The "engine" collection keeps them from running in parallel with the menu
 * tests over the one game. Practice options and unlock state are set before use and practice
 * options restored after.
 */
using System;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace tests
{
	/// <summary>Each play mode's own rule, the quests, the rescue, and what the modes unlock and save.</summary>
	[Collection("engine")]
	public class ModesTests
	{
		static PlayerRecord Prec => Game.GetPlayerRecord(0);

		// a living actor of the playing scenes, or null
		static T Find<T>(string name) where T : GameObject
		{
			T found = null;
			GameHarness.Do(() => Scene.FindSceneActor(name, ref found));
			return found;
		}

		/// <summary>
		/// Not wrapped in Do, so it is called only from inside Do blocks.
		/// </summary>
		static SceneObject Dungeon()
		{
			SceneObject dungeon = null;
			Engine.objects.FindKid("dungeon", ref dungeon);
			return dungeon;
		}

		static DungeonMapObject Map() => Find<DungeonMapObject>("map");

		/// <summary>
		/// The level of the scene's ambient light; the dark modes expect 0.
		/// </summary>
		static float Ambient() => Find<AmbientLightObject>("ambient").ambient.intensity;

		static int Monsters()
		{
			int count = 0;
			// Asks for monster kid 0, 1, 2 and on until one is missing, so count ends as the
			// number found.
			GameHarness.Do(() => { MonsterObject monster = null; while (Dungeon().FindKid(count, ref monster)) count++; });
			return count;
		}

		// the caption of the level now playing (the newest one)
		static string Caption()
		{
			string text = "";
			// Each caption found overwrites text, so the last one is returned, and "" when there
			// is none.
			GameHarness.Do(() => { LevelTextObject caption = null; for (int i = 0; Dungeon().FindKid(i, ref caption); i++) text = caption.text; });
			return text;
		}

		// the next level, as a door or the timer starts it, once its door and key are in place
		static void NextLevel()
		{
			GameHarness.Do(() => Game.NextLevel());
			// Then up to 30 frames for the door to be placed, and the key as well only when the
			// level has one.
			GameHarness.ClearMonsters();
			Assert.True(GameHarness.Until(() =>
			{
				DoorObject door = null;
				KeySpriteObject key = null;
				return Scene.FindSceneActor("door", ref door) && door.placed && (!Scene.FindSceneActor("key", ref key) || key.placed);
			}, 30));
		}

		// walks towards the cell until the condition holds (e.g. the door is entered), and no further
		static bool WalkUntil(int x, int y, Func<bool> done, int max_frames = 3000)
		{
			// Each pass first tests done without running a frame, since Until with 0 frames only
			// evaluates it, then moves one frame; WalkTo returns true when already on the centre,
			// and an idle frame then lets an entered door act.
			for (int i = 0; i < max_frames; i++)
			{
				if (GameHarness.Until(done, 0))
					return true;
				if (GameHarness.WalkTo(x, y, 1))
					GameHarness.Frames(1);
			}
			return false;
		}

		static void AssertSaved(params string[] lines)
		{
			string save = GameHarness.SaveText();
			// Each line must end with a newline, so deepest_levels[ActionRecipe] = 4 doesn't match
			// a save holding 40.
			foreach (string line in lines)
				Assert.True(save.Contains(line + "\n"), line + " is not in save.dat:\n" + save);
		}

		// an actor made and set down where the player stands, as if the player walked onto it
		static void DropOnPlayer(string actor)
		{
			GameHarness.Do(() =>
			{
				PlayerObject player = null;
				Scene.FindSceneActor("player", ref player);
				GameObject made;
				Assert.True(Scene.CreateSceneActor(actor, out made), actor);
				((GameSpriteObject)made).placed = true;
				((GameSpriteObject)made).mat.Trans(player.center);
			});
			// Three frames let the game notice what was put under the player.
			GameHarness.Frames(3);
		}

		/// <summary>
		/// Boss rush goes from the dragon on 5 to the snake on 10; the dark modes start on 31 and
		/// go on to 32.
		/// </summary>
		[Theory]
		[InlineData("bossrush", 5, LevelType.Dragon, 10, LevelType.Snake)]
		[InlineData("darkroast", 31, LevelType.Dungeon, 32, LevelType.Dungeon)]
		[InlineData("soulsuccor", 31, LevelType.Dungeon, 32, LevelType.Dungeon)]
		public void EachModeStartsAtItsLevelAndGoesOnFromThere(string mode, int first, LevelType first_type, int next, LevelType next_type)
		{
			GameHarness.StartGame(mode);
			GameHarness.Do(() =>
			{
				Assert.Equal(first, Prec.current_level);
				Assert.Equal(first_type, Prec.level_type);
				Game.NextLevel();
				Assert.Equal(next, Prec.current_level);
				Assert.Equal(next_type, Prec.level_type);
			});
		}

		[Theory]
		[InlineData("weaksauce", 3, true)]
		[InlineData("arcade", 1, false)]
		public void LivesAtTheStartAndAnExtraLifeOnABossLevel(string mode, int lives, bool extra_life)
		{
			GameHarness.StartGame(mode);
			Assert.Equal(lives, Prec.lives);
			Assert.Null(Find<GameSpriteObject>("extra_life"));
			// From level 4 NextLevel lands on 5, the dragon level, whose extra life only weaksauce
			// gets.
			GameHarness.Do(() => { Prec.current_level = 4; Game.NextLevel(); });
			GameHarness.ClearMonsters();
			Assert.Equal(LevelType.Dragon, Prec.level_type);
			GameSpriteObject life = Find<GameSpriteObject>("extra_life");
			Assert.Equal(extra_life, life != null);
			if (life == null)
				return;
			// Moving the life onto the player is enough to collect it: one more life and the
			// sprite dead.
			GameHarness.Do(() => life.mat.Trans(Find<PlayerObject>("player").center));
			GameHarness.Frames(3);
			Assert.Equal(lives + 1, Prec.lives);
			Assert.True(life.dead);
		}

		[Theory]
		[InlineData("darkroast", true)]
		[InlineData("soulsuccor", false)]
		public void TheDarkModesHaveNoLightAndSoulSuccorLeavesItsItemsUnlit(string mode, bool items_lit)
		{
			GameHarness.StartGame(mode);
			GameHarness.ClearMonsters();
			// Waits until key, door and small coin are all placed before their lights are checked.
			Assert.True(GameHarness.Until(() =>
			{
				GameSpriteObject sprite = null;
				foreach (string item in new[] { "key", "door", "small_coin" })
					if (!Scene.FindSceneActor(item, ref sprite) || !sprite.placed)
						return false;
				return true;
			}, 30));
			Assert.Equal(0f, Ambient());
			foreach (string item in new[] { "key", "door", "small_coin" })
				Assert.True(items_lit == (Find<GameSpriteObject>(item).light_id != 0), item);
		}

		[Theory]
		[InlineData("mquest", "quest_viewer", "new_quest")]
		[InlineData("rescuerelish", "rescue_viewer", "new_rescue")]
		public void TheModesCardRefusesPauseUntilItIsClosed(string mode, string card, string card_trigger)
		{
			GameHarness.StartGame(mode);
			Assert.NotNull(Find<GameObject>(card));
			Assert.True(GameHarness.Trigger(card_trigger));
			// While the card is up, Start doesn't pause; after Cross closes it, Start pauses and a
			// further Cross unpauses.
			GameHarness.Press("Start");
			Assert.False(GameHarness.Trigger("paused"));

			GameHarness.Press("Cross");
			Assert.Null(Find<GameObject>(card));
			Assert.False(GameHarness.Trigger(card_trigger));
			GameHarness.Press("Start");
			Assert.True(GameHarness.Trigger("paused"));
			GameHarness.Press("Cross");
			Assert.False(GameHarness.Trigger("paused"));
		}

		[Fact]
		public void AdventureMixCountsQuestPointsCompletesTheQuestAndGivesTheNext()
		{
			GameHarness.StartGame("mquest");
			Assert.True(GameHarness.Trigger("quest_intro"));
			// Adventure Mix starts on level 3 with the quest introduction up.
			Assert.Equal(3, Prec.current_level);
			GameHarness.Press("Cross");
			// the quest of this game: two rubies
			GameHarness.Do(() =>
			{
				SubQuestDefinitionsAsset definitions = null;
				Engine.assets.Find("subquests", ref definitions);
				// Replacing the first subquest with two rubies fixes the quest whichever one was
				// drawn.
				Prec.quest.subquests[0] = new SubQuest(definitions.definitions_by_name["collect_rubies"]);
				Prec.quest.subquests[0].count = 2;
			});

			DropOnPlayer("ruby");
			Assert.Equal(1, Prec.quest_points);
			Assert.Contains("RUBY:1/2", Find<TextObject>("score_text").text);
			Assert.False(GameHarness.Trigger("quest_complete"));
			// A large coin adds no quest points to a ruby quest.
			DropOnPlayer("large_coin");
			Assert.Equal(1, Prec.quest_points);

			DropOnPlayer("ruby");
			Assert.Equal(2, Prec.quest_points);
			Assert.True(GameHarness.Trigger("quest_complete"));
			Assert.Equal(1, Prec.quests_completed);
			Assert.Equal("QUEST COMPLETE!", Find<TextObject>("quest_complete_text").text);

			// the next level brings the next quest, one longer, and no boss on level 5
			GameHarness.Do(() => Game.NextLevel());
			GameHarness.Frames(2);
			Assert.True(GameHarness.Trigger("new_quest"));
			Assert.False(GameHarness.Trigger("quest_intro"));
			Assert.NotNull(Find<GameObject>("quest_viewer"));
			Assert.False(Prec.quest.completed);
			// The next quest asks for 3, one more than 2, and play goes from level 3 straight to a
			// dungeon on 6.
			Assert.Equal(3, Prec.quest.subquests[0].count);
			Assert.Equal(6, Prec.current_level);
			Assert.Equal(LevelType.Dungeon, Prec.level_type);
			// The continue point records the completed quest, with the deepest Adventure Mix level
			// as 1.
			AssertSaved("continue_data.valid = True", "continue_data.quests_completed = 1", "deepest_levels[AdventureMix] = 1");
			GameHarness.Press("Cross");
		}

		[Fact]
		public void AdventureMixScoresItsQuestPointsAtGameOver()
		{
			GameHarness.StartGame("mquest");
			GameHarness.Press("Cross");
			GameHarness.Do(() =>
			{
				// With no personal best stored, the 7 quest points become the best whatever
				// earlier games saved.
				Game.save_data.pbests.Remove(PlayMode.AdventureMix);
				Prec.quest_points = 7;
				Prec.score = 1234;
			});
			// a monster steps onto the player, who has one life
			DropOnPlayer("skeleton");
			Assert.True(GameHarness.Until(() => Game.state == GameState.GameOver, 30));
			// Game over passes within 400 frames and a new game begins; the save holds the quest
			// points, not the 1234 score, as this mode's result.
			Assert.True(GameHarness.Until(() => Game.state != GameState.GameOver, 400));
			Assert.Equal(GameState.PlayingGame, Game.state);
			AssertSaved("pbests[AdventureMix] = 7", "continue_data.score = 7", "continue_data.valid = False");
			GameHarness.Press("Cross");
		}

		[Fact]
		public void MaximaMashCaptionsItsCraftedLevelsAndACoinRushEndsWhenTheTimeIsUp()
		{
			GameHarness.StartGame("maximamash");
			Assert.Equal(Prec.mmash_lvl_info.current_level, Prec.current_level);
			Assert.StartsWith("ROUND 1", Caption());

			// about one level in ten is a coin rush: timed, full of treasure and with no way out
			GameHarness.Do(() =>
			{
				// Up to 300 levels, a frame each, until one sets a timer start, which marks a coin
				// rush.
				for (int i = 0; i < 300 && Prec.mmash_lvl_info.level_end_timer_start <= 0; i++)
				{
					Game.NextLevel();
					GameHarness.Frame();
				}
			});
			GameHarness.ClearMonsters();
			int start = Prec.mmash_lvl_info.level_end_timer_start;
			Assert.True(start > 0);
			Assert.True(GameHarness.Until(() => Caption().Contains("NO EXIT"), 300), Caption());
			Assert.StartsWith("ROUND " + Prec.levels_cleared, Caption());
			// The start is in milliseconds: 30000 gives 30 SECOND LEVEL.
			Assert.Contains(start / 1000 + " SECOND LEVEL", Caption());
			Assert.Equal(0.4f, Ambient());
			Assert.Null(Find<GameObject>("key"));
			Assert.Null(Find<GameObject>("door"));
			// the count waits for the player to step in
			Assert.Equal(start, Prec.mmash_lvl_info.level_ends_timer);
			// The timer shows a colon and digits only.
			Assert.Matches("^:[0-9]+$", Find<LevelTimerTextObject>("level_timer_text").text);

			int x = Prec.entry_map_pos.x, y = Prec.entry_map_pos.y;
			MoveDir dir = Prec.entry_dir;
			// The cell one step from the way in, in the entry direction, with Up raising y by 1;
			// stepping onto it starts the count.
			x += dir == MoveDir.Right ? 1 : dir == MoveDir.Left ? -1 : 0;
			y += dir == MoveDir.Up ? 1 : dir == MoveDir.Down ? -1 : 0;
			Assert.True(GameHarness.WalkTo(x, y, 300), GameHarness.last_walk);
			Assert.True(Prec.mmash_lvl_info.level_ends_timer < start);
			int cleared = Prec.levels_cleared;
			// 500 left makes the fade come within 60 frames and switch the level.
			GameHarness.Do(() => Prec.mmash_lvl_info.level_ends_timer = 500);
			Assert.True(GameHarness.Until(() => GameHarness.Trigger("fade_out"), 60));
			Assert.True(Game.switch_level);
			Assert.True(GameHarness.Until(() => Prec.levels_cleared == cleared + 1, 200));
		}

		[Fact]
		public void RescueRelishGoesOutToTheBossAndBringsTheFriendBack()
		{
			GameHarness.StartGame("rescuerelish");
			GameHarness.Press("Cross");
			// out: four dungeons with a key each
			int entry4x = 0, entry4y = 0, door4x = 0, door4y = 0;
			// The way in and the door of round 4 are kept to check the way back, which swaps them.
			for (int round = 1; round <= 4; round++)
			{
				Assert.Equal(round, Prec.rescue_relish_round);
				Assert.Equal(round, Prec.current_level);
				Assert.Equal(LevelType.Dungeon, Prec.level_type);
				Assert.NotNull(Find<KeySpriteObject>("key"));
				entry4x = Prec.entry_map_pos.x; entry4y = Prec.entry_map_pos.y;
				DoorObject door4 = Find<DoorObject>("door");
				door4x = door4.map_pos.x; door4y = door4.map_pos.y;
				NextLevel();
			}

			// the boss round: no key; the door, at the way in, stays shut and hidden until the rescue
			Assert.Equal(5, Prec.current_level);
			Assert.NotEqual(LevelType.Dungeon, Prec.level_type);
			Assert.Null(Find<KeySpriteObject>("key"));
			DoorObject door = Find<DoorObject>("door");
			// The boss level's door stands on the way in, hidden and without an active collision
			// box.
			Assert.True(door.map_pos.x == Prec.entry_map_pos.x && door.map_pos.y == Prec.entry_map_pos.y);
			Assert.True(door.hide);
			Assert.False(door.colbox.active);
			int fx = 0, fy = 0;
			GameHarness.Do(() => Map().GetMapCoords(Find<GameSpriteObject>("rescue_character").center, out fx, out fy));
			// Walking stops as soon as the rescue is done, which may be before the player reaches
			// the friend's cell.
			Assert.True(WalkUntil(fx, fy, () => Prec.rescue_relish_rescue_done), GameHarness.last_walk);
			GameHarness.Frames(3);
			Assert.Null(Find<GameSpriteObject>("rescue_character"));
			Assert.NotNull(Find<GameSpriteObject>("player_follower"));
			Assert.False(door.hide);
			Assert.True(door.colbox.active);
			Assert.Equal(1, Prec.keys);
			Assert.True(WalkUntil(door.map_pos.x, door.map_pos.y, () => Game.switch_level), GameHarness.last_walk);
			// Round 6 is the first of the way back.
			Assert.True(GameHarness.Until(() => Prec.rescue_relish_round == 6, 200));
			GameHarness.ClearMonsters();

			// the way back: the outbound mazes in reverse, from their doors to their ways in, open
			GameHarness.Frames(3);
			Assert.True(Prec.rescue_relish_return_phase);
			Assert.Equal(4, Prec.current_level);
			Assert.Equal(1, Prec.keys);
			Assert.Null(Find<KeySpriteObject>("key"));
			// Level 4 is now entered at its old door, and its door stands at its old way in.
			Assert.True(Prec.entry_map_pos.x == door4x && Prec.entry_map_pos.y == door4y);
			door = Find<DoorObject>("door");
			Assert.True(door.map_pos.x == entry4x && door.map_pos.y == entry4y);
			Assert.NotNull(Find<GameSpriteObject>("player_follower"));
			// Rounds 7 to 9 go through levels 3, 2 and 1.
			for (int round = 7; round <= 9; round++)
				NextLevel();
			Assert.Equal(1, Prec.current_level);

			// home: the last door completes the rescue and pays its bonus
			GameHarness.Do(() =>
			{
				GameSpriteObject sprite = null;
				// Kills every dungeon sprite worth points, moving the index on only past a sprite
				// left alive, so the score changes by the bonus alone.
				for (int i = 0; Dungeon().FindKid(i, ref sprite); )
					if (sprite.value > 0) sprite.Kill(); else i++;
			});
			int score = Prec.score;
			door = Find<DoorObject>("door");
			Assert.True(WalkUntil(door.map_pos.x, door.map_pos.y, () => GameHarness.Trigger("rescue_complete")), GameHarness.last_walk);
			Assert.True(GameHarness.Trigger("fade_out_rescue"));
			GameHarness.Frames(3);
			// The first rescue pays 150; the next is set to pay 300, double.
			Assert.Equal(score + 150, Prec.score);
			Assert.Contains("150", Find<TextObject>("rescue_bonus_text").text);

			// and the next rescue begins, for a bigger bonus
			Assert.True(GameHarness.Until(() => Prec.rescue_relish_level == 1, 300));
			Assert.Equal(1, Prec.rescue_relish_round);
			Assert.Equal(6, Prec.current_level);
			Assert.Equal(300, Prec.rescue_relish_rescue_bonus);
			Assert.True(GameHarness.Trigger("new_rescue"));
			GameHarness.Press("Cross");
		}

		/// <summary>
		/// Each size up adds 5 to the level and 4 to both map sides, from Tiny's level 3 at 15 by
		/// 9; None gives no monsters, and Off, Dark, Dim and Bright set the ambient to 0, 0.25, 0.5
		/// and 0.85.
		/// </summary>
		[Theory]
		[InlineData(PracticeSizes.Tiny, PracticeMonsters.Normal, PracticeLights.Dim, 3, 15, 9, 2, 0.5f)]
		[InlineData(PracticeSizes.Small, PracticeMonsters.Few, PracticeLights.Dark, 8, 19, 13, 2, 0.25f)]
		[InlineData(PracticeSizes.Medium, PracticeMonsters.None, PracticeLights.Off, 13, 23, 17, 0, 0f)]
		[InlineData(PracticeSizes.Large, PracticeMonsters.More, PracticeLights.Bright, 18, 27, 21, 15, 0.85f)]
		public void PracticeOptionsGiveTheLevel(PracticeSizes size, PracticeMonsters monsters, PracticeLights lights,
			int level, int width, int height, int monster_count, float ambient)
		{
			GameHarness.Do(() =>
			{
				Prec.practice_info.size = size;
				Prec.practice_info.monsters = monsters;
				Prec.practice_info.lights = lights;
			});
			try
			{
				GameHarness.StartGame("practice");
				Assert.Equal(PlayMode.Practice, Prec.play_mode);
				Assert.Equal(level, Prec.current_level);
				Assert.Equal(width, Map().tilemap_asset.map.width);
				Assert.Equal(height, Map().tilemap_asset.map.height);
				Assert.Equal(monster_count, Monsters());
				Assert.Equal(ambient, Ambient());
			}
			finally
			{
				// Default practice options are put back even when an assert fails.
				GameHarness.Do(() => Prec.practice_info = new PracticeGameInfo());
			}
		}

		[Fact]
		public void ReachingTheCriterionLevelUnlocksAModeAndTheDeepestLevelIsSaved()
		{
			GameHarness.StartGame("arcade");
			GameHarness.Do(() =>
			{
				// Every unlock is locked again so reaching the level can unlock Adventure Mix
				// afresh.
				foreach (UnlockCriteria criterion in Game.conf.unlock_criteria.Values)
					criterion.unlocked = false;
				Game.save_data.deepest_levels[PlayMode.ActionRecipe] = 0;
				// Adventure Mix opens on reaching Action Recipe's fifth level
				Prec.levels_cleared = Prec.current_level = 3;
				Game.NextLevel();
			});
			// Level 4 unlocks nothing but is saved as the deepest level reached.
			Assert.False(GameHarness.Trigger("you_unlocked"));
			AssertSaved("deepest_levels[ActionRecipe] = 4");
			GameHarness.Do(() => Game.NextLevel());
			// One frame lets the unlock message appear.
			GameHarness.Frames(1);
			Assert.True(GameHarness.Trigger("you_unlocked"));
			Assert.Equal(PlayMode.AdventureMix, Prec.last_mode_unlocked);
			Assert.Equal("Adventure Mix Unlocked!", Find<TextObject>("unlock_text").text);
			AssertSaved("deepest_levels[ActionRecipe] = 5");
		}
	}
}
