/*
 * Plays the game as a player would through GameHarness: engine reads run inside GameHarness.Do on
 * the game's own thread, while the tests steer with pad lines and frame counts. The game persists
 * from test to test, so each one begins with StartGame or ToTitle, which go back to the title
 * first. Most tests use the weaksauce mode with the monsters cleared, then check the key and door
 * leading to the next level, treasure on the score, the follow camera, the pause menu, continuing
 * a saved game, and music by area and boss.
 */
using System;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Scenes;
using aldeTor.Scripting;
using aldeTor.TileMaps;
using GamePlay;
using Xunit;

namespace tests
{
	[Collection("engine")]
	public class PlayTests
	{
		/// <summary>
		/// Must run on the game thread, inside Do, as it reads the current scene.
		/// </summary>
		static DungeonMapObject Map()
		{
			DungeonMapObject map = null;
			Scene.FindSceneActor("map", ref map);
			return map;
		}

		/// <summary>
		/// A door gives its own map_pos, any other sprite the map cell under its centre; the assert
		/// names an actor that is not found.
		/// </summary>
		static void Cell(string actor, out int x, out int y)
		{
			int cx = 0, cy = 0;
			GameHarness.Do(() =>
			{
				GameSpriteObject sprite = null;
				Assert.True(Scene.FindSceneActor(actor, ref sprite), actor);
				if (sprite is DoorObject)
				{
					cx = ((DoorObject)sprite).map_pos.x;
					cy = ((DoorObject)sprite).map_pos.y;
				}
				else
					Map().GetMapCoords(sprite.center, out cx, out cy);
			});
			x = cx;
			y = cy;
		}

		[Fact]
		public void TheKeyOpensTheDoorToTheNextLevel()
		{
			GameHarness.StartGame("weaksauce");
			GameHarness.ClearMonsters();
			int width = 0;
			GameHarness.Do(() =>
			{
				TileMap map = Map().tilemap_asset.map;
				// Odd/odd cells must be floor tile 16 and even/even cells wall tile 32, except the
				// top row's middle cell; the other cells are not checked.
				width = map.width;
				// the level's maze: a wall ring, floor on every odd/odd cell, wall on even/even
				for (int x = 0; x < map.width; x++)
					for (int y = 0; y < map.height; y++)
						if (x % 2 == 1 && y % 2 == 1)
							Assert.Equal(16, map.GetTile(x, y));
						else if (x % 2 == 0 && y % 2 == 0 && !(y == 0 && x == map.width / 2))
							Assert.Equal(32, map.GetTile(x, y));
				Assert.Equal(1, Game.GetPlayerRecord(0).current_level);
			});

			int kx, ky, dx, dy;
			Cell("door", out dx, out dy);
			// the door is shut until the key is taken
			Assert.False(GameHarness.WalkTo(dx, dy, 200));
			Cell("key", out kx, out ky);
			// last_walk says why WalkTo gave up and where the player stood.
			Assert.True(GameHarness.WalkTo(kx, ky), GameHarness.last_walk);
			GameHarness.Do(() => Assert.Equal(1, Game.GetPlayerRecord(0).keys));
			Assert.True(GameHarness.WalkTo(dx, dy), GameHarness.last_walk);
			// Reaching the door changes level within 200 frames; the key is used up, and the new
			// map is at least as wide as the first.
			Assert.True(GameHarness.Until(() => Game.GetPlayerRecord(0).current_level == 2, 200));
			GameHarness.Do(() =>
			{
				Assert.Equal(0, Game.GetPlayerRecord(0).keys);
				Assert.True(Map().tilemap_asset.map.width >= width);
				LevelTextObject caption = null;
				Assert.True(Scene.FindSceneActor("level_text", ref caption));
			});
			// The new level shows its caption and sets fade_in within 10 frames.
			Assert.True(GameHarness.Until(() => GameHarness.Trigger("fade_in"), 10));
		}

		[Fact]
		public void TreasureAddsToTheScoreShownOnTheHud()
		{
			GameHarness.StartGame("weaksauce");
			GameHarness.ClearMonsters();
			int cx, cy;
			Cell("small_coin", out cx, out cy);
			Assert.True(GameHarness.WalkTo(cx, cy), GameHarness.last_walk);
			// After three more frames the coin counts 10: the score, $10 on the hud, and +10 on
			// the points actor.
			GameHarness.Frames(3);
			GameHarness.Do(() =>
			{
				Assert.Equal(10, Game.GetPlayerRecord(0).score);
				TextObject hud = null, points = null;
				Assert.True(Scene.FindSceneActor("score_text", ref hud));
				Assert.Contains("$10", hud.text);
				Assert.True(Scene.FindSceneActor("points", ref points));
				Assert.Equal("+10", points.text);
			});
		}

		[Fact]
		public void TheFollowCameraWaitsForThePlayerAndThenFollowsHim()
		{
			// The follow camera's script engine is called directly, with state.loops set by hand
			// to 0, 1 and then 2; the asserts read the camera's kid place.
			CameraScriptEngine follow = new CameraScriptEngine();
			OrthoCameraObject camera = new OrthoCameraObject();
			VelocityObject place = null;
			camera.CreateKid(ref place);
			follow.parent_object = camera;
			ScriptInstructionState state = new ScriptInstructionState();
			uint elapsed = 0;

			// the title has a map and no player yet
			GameHarness.ToTitle();
			GameHarness.Do(() =>
			{
				// On the title there is no player, so the first two calls both return Wait.
				Assert.Equal(eScriptReturnCode.Wait, follow.follow_player(state, ref elapsed, new string[0]));
				state.loops = 1;
				Assert.Equal(eScriptReturnCode.Wait, follow.follow_player(state, ref elapsed, new string[0]));
			});

			GameHarness.StartGame("weaksauce");
			GameHarness.Do(() =>
			{
				state.loops = 2;
				// With a game running, the third call still returns Wait but has moved place to
				// the player's x rounded down.
				Assert.Equal(eScriptReturnCode.Wait, follow.follow_player(state, ref elapsed, new string[0]));
				GameSpriteObject player = null;
				Assert.True(Scene.FindSceneActor("player", ref player));
				Assert.Equal((float)Math.Floor(player.center.x), place.trans.val.x);
			});
		}

		[Fact]
		public void PauseResumesOrQuitsToTheTitle()
		{
			GameHarness.StartGame("weaksauce");
			// A tap of Start is held 3 frames and released for 3, inside Press's 8; pausing sets
			// the player clock's speed to 0, and Cross resumes it at 1.
			GameHarness.Press("Start");
			Assert.True(GameHarness.Trigger("paused"));
			GameHarness.Do(() => Assert.Equal(0f, Engine.clocks.GetSpeed("player")));
			GameHarness.Press("Cross");
			Assert.False(GameHarness.Trigger("paused"));
			GameHarness.Do(() => Assert.Equal(1f, Engine.clocks.GetSpeed("player")));

			// Start, Down and Cross quit to the title, and the save then holds continue_data.valid
			// = False.
			GameHarness.Press("Start");
			GameHarness.Press("Down");
			GameHarness.Press("Cross");
			Assert.True(GameHarness.Until(() => Game.state == GameState.TitleScreen, 120));
			Assert.Contains("continue_data.valid = False", GameHarness.SaveText());
		}

		[Fact]
		public void AnInterruptedGameContinuesFromTheTitle()
		{
			GameHarness.StartGame("weaksauce");
			GameHarness.ClearMonsters();
			int kx, ky, dx, dy;
			Cell("key", out kx, out ky);
			Assert.True(GameHarness.WalkTo(kx, ky), GameHarness.last_walk);
			Cell("door", out dx, out dy);
			Assert.True(GameHarness.WalkTo(dx, dy), GameHarness.last_walk);
			Assert.True(GameHarness.Until(() => Game.GetPlayerRecord(0).current_level == 2, 200));
			int score = 0;
			GameHarness.Do(() => score = Game.GetPlayerRecord(0).score);
			// Reaching level 2 writes a save with continue_data.valid = True and the score read
			// above.
			Assert.Contains("continue_data.valid = True", GameHarness.SaveText());

			// the program ends there, and starts anew: the title offers to continue
			GameHarness.Do(() => { Game.save_data = new GameSaveData(); Game.save_data.Load(); Game.StartTitle(); });
			GameHarness.Frames(10);
			GameHarness.Press("Cross");
			Assert.True(GameHarness.Until(() => Game.state == GameState.PlayingGame, 60));
			GameHarness.Do(() =>
			{
				PlayerRecord prec = Game.GetPlayerRecord(0);
				// The continued game keeps its mode and score and is on level 2 or later.
				Assert.Equal(PlayMode.WeakSauce, prec.play_mode);
				Assert.True(prec.current_level >= 2);
				Assert.Equal(score, prec.score);
			});
		}

		[Fact]
		public void MusicFollowsTheAreaAndTheBoss()
		{
			GameHarness.StartGame("arcade");
			GameHarness.Frames(2);
			GameHarness.Do(() =>
			{
				// Either of the area's two base tracks may be playing.
				Assert.True(Engine.sound.SoundIsPlaying("area0_base_a") || Engine.sound.SoundIsPlaying("area0_base_b"));
				// the fifth level is the first boss's
				Game.GetPlayerRecord(0).current_level = 4;
				// current_level is set just before NextLevel: from 4 the Dragon level plays only
				// the boss music, and from 5 area 1's base music takes over.
				Game.NextLevel();
				GameHarness.Frame();
				Assert.Equal(LevelType.Dragon, Game.GetPlayerRecord(0).level_type);
				Assert.True(Engine.sound.SoundIsPlaying("area0_boss"));
				Assert.False(Engine.sound.SoundIsPlaying("area0_base_a") || Engine.sound.SoundIsPlaying("area0_base_b"));
				Game.GetPlayerRecord(0).current_level = 5;
				Game.NextLevel();
				GameHarness.Frame();
				Assert.True(Engine.sound.SoundIsPlaying("area1_base_a") || Engine.sound.SoundIsPlaying("area1_base_b"));
			});
		}
	}
}
