/*
 * Drives the title's menus through GameHarness with pad steps, then reads the game state, scene
 * actors, triggers and files under /Documents to see that each choice took effect. Each test opens
 * its menu with MainMenu, which rebuilds the title first, so the pressing starts from the menu's
 * first row whatever the test before left on screen. The "engine" collection keeps these tests
 * from running in parallel over the one shared game and save. Several set the settings they depend
 * on before pressing, and the failed-save test puts save.dat back afterwards.
 */
using System;
using System.IO;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Scenes;
using GamePlay;
using Highscores;
using Achievements;
using Xunit;

namespace tests
{
	/// <summary>The title's menus, driven with the pad as a player drives them.</summary>
	[Collection("engine")]
	public class MenuTests
	{
		// main menu rows: new game, practice, high scores, achievements, sound, controls, video,
		// credits, back
		static void MainMenu(int row)
		{
			// a fresh title, as the program starts
			GameHarness.ToTitle();
			// ToTitle does nothing to a title already on screen, so killing the title and starting
			// it again gives menus with nothing left selected.
			GameHarness.Do(() =>
			{
				SceneObject title = null;
				Engine.objects.FindKid("title", ref title);
				title.Kill();
				Game.StartTitle();
				for (int i = 0; i < 10; i++) GameHarness.Frame();
			});
			// the top menu holds continue only when there is a game to continue
			if (Game.save_data.continue_data.valid)
				GameHarness.Press("Down");
			GameHarness.Press("Cross");
			for (int i = 0; i < row; i++)
				GameHarness.Press("Down");
			GameHarness.Press("Cross");
		}

		static bool Shown(string actor)
		{
			GameObject found = null;
			// An actor counts as shown when the scene lookup on the game thread finds it.
			GameHarness.Do(() => Scene.FindSceneActor(actor, ref found));
			return found != null;
		}

		[Fact]
		public void AModeAndACharacterStartTheGameAndALockedModeIsRefused()
		{
			GameHarness.Do(() =>
			{
				// With no Action Recipe progress and the unlock switch off, Adventure Mix is
				// locked whatever earlier tests saved.
				Game.save_data.deepest_levels[PlayMode.ActionRecipe] = 0;
				Game.conf.unlock_all_modes = false;
			});
			MainMenu(0);
			Assert.True(Shown("mode_menu"));
			// Adventure Mix opens at Action Recipe level 5
			GameHarness.Press("Right");
			GameHarness.Press("Right");
			// Cross on the locked mode leaves the mode menu up and opens no character menu.
			GameHarness.Press("Cross");
			Assert.True(Shown("mode_menu"));
			Assert.False(Shown("character_menu"));

			// One step left is the mode the game is then expected to play, Action Recipe.
			GameHarness.Press("Left");
			GameHarness.Press("Cross");
			Assert.True(Shown("character_menu"));
			GameHarness.Press("Right");
			GameHarness.Press("Cross");
			Assert.True(GameHarness.Until(() => Game.state == GameState.PlayingGame, 30));
			GameHarness.Do(() =>
			{
				PlayerRecord prec = Game.GetPlayerRecord(0);
				Assert.Equal(PlayMode.ActionRecipe, prec.play_mode);
				Assert.Equal(1, prec.lives);
				// The save holds the chosen character one above the record's value:
				// character_select 2 for character 1.
				Assert.Equal(Game.save_data.character_select - 1, prec.character);
			});
			Assert.Contains("character_select = " + Game.save_data.character_select, GameHarness.SaveText());
		}

		[Fact]
		public void AHighScoreIsEnteredSavedAndShownOnTheTitle()
		{
			GameHarness.StartGame("arcade");
			GameHarness.Do(() =>
			{
				PlayerRecord prec = Game.GetPlayerRecord(0);
				// With 9000 points and the one life of arcade, the skeleton placed on the player
				// ends the game and the score reaches the table.
				prec.score = 9000;
				// a monster steps onto the player, who has one life
				PlayerObject player = null;
				Scene.FindSceneActor("player", ref player);
				GameObject monster;
				Assert.True(Scene.CreateSceneActor("skeleton", out monster));
				((GameSpriteObject)monster).placed = true;
				((GameSpriteObject)monster).mat.Trans(player.center);
			});
			// The game-over state comes first, then up to 400 frames pass until name entry begins.
			Assert.True(GameHarness.Until(() => Game.state == GameState.GameOver, 30));
			Assert.True(GameHarness.Until(() => Game.state == GameState.HighScoreEntry, 400));
			GameHarness.Frames(10);

			// no letters: the name is ??? ; the done item is below the letters
			for (int i = 0; i < 4; i++)
				GameHarness.Press("Down 1");
			// Twenty frames after the Cross let the entry close and the table appear.
			GameHarness.Press("Cross", 20);
			Assert.True(GameHarness.Until(() => Shown("hscore_table"), 30));
			GameHarness.Frames(10);
			GameHarness.Do(() =>
			{
				// The arcade game's scores are stored in ActionRecipe.scr, framed by the same CRC
				// as save.dat; the row holds name, score and a flag.
				byte[] data = File.ReadAllBytes("/Documents/ActionRecipe.scr");
				string text;
				Assert.True(aldeTor.Helpers.DataHelpers.unprepend_crc(ref data, out text));
				Assert.Contains("???,9000,True", text);
			});
			GameHarness.Press("Cross");
			// After the table a new game starts, so play resumes instead of the title returning.
			Assert.True(GameHarness.Until(() => Game.state == GameState.PlayingGame, 60));
			Assert.False(Shown("hscore_table"));

			// read back at the next start, and shown from the title's high scores
			GameHarness.Do(() => { Game.highscore_mgr = new HighscoreManager(); Game.HighScoreInit(); });
			MainMenu(2);
			Assert.True(GameHarness.Until(() => Shown("scores_table"), 10));
			GameHarness.Frames(20);
			GameHarness.Do(() =>
			{
				HighscoreTableViewerObject viewer = null;
				Scene.FindSceneActor("scores_table", ref viewer);
				bool found = false;
				TextObject row = null;
				// Rows are kids named score_0, score_1 and on, read until one is missing; one row
				// holding 9000 is enough.
				for (int i = 0; viewer.FindKid("score_" + i, ref row); i++)
					found |= row.text.Contains("9000");
				Assert.True(found);
				TextObject label = null;
				GameObject scores_label = null;
				Scene.FindSceneActor("scores_label", ref scores_label);
				Assert.True(scores_label.FindKid(0, ref label));
				Assert.Contains("ACTION RECIPE", label.text);
			});
			// right shows the next mode's table
			GameHarness.Press("Right");
			// The viewed mode moves from Action Recipe to Adventure Mix.
			GameHarness.Do(() => Assert.Equal(PlayMode.AdventureMix, Game.GetPlayerRecord(0).hscore_view_mode));
		}

		[Fact]
		public void SoundControlsAndVideoAreKept()
		{
			MainMenu(4);
			// Left on the first row and Right on the second change the volumes; they are read back
			// afterwards, so the check doesn't depend on where they started.
			GameHarness.Press("Left");
			GameHarness.Press("Down");
			GameHarness.Press("Right");
			float sfx = 0, music = 0;
			GameHarness.Do(() => { sfx = Game.save_data.sfx_volume; music = Game.save_data.music_volume; });
			GameHarness.Press("Down");
			GameHarness.Press("Down");
			GameHarness.Press("Cross");
			// Two Downs reach back; Cross there leaves the menu and writes save.dat, which must
			// hold the volumes now in memory.
			string save = GameHarness.SaveText();
			Assert.Contains("sfx_volume = " + sfx, save);
			Assert.Contains("music_volume = " + music, save);
			Assert.True(Shown("main_menu"));

			// the controls menu starts on its last item, back
			MainMenu(5);
			// Up from back reaches the deadzone item and Left changes it; its new value is read
			// back below.
			GameHarness.Press("Up");
			GameHarness.Press("Left");
			float deadzone = 0;
			GameHarness.Do(() => deadzone = Game.save_data.deadzone);
			GameHarness.Press("Down");
			GameHarness.Press("Cross");
			Assert.Contains("deadzone = " + deadzone, GameHarness.SaveText());

			// Read before the video menu opens; after the Cross on its second row and the Cross on
			// back, video.txt must hold the opposite value.
			bool keep_aspect = Game.video_settings.keep_aspect;
			MainMenu(6);
			GameHarness.Press("Down");
			GameHarness.Press("Cross");
			for (int i = 0; i < 3; i++)
				GameHarness.Press("Down");
			GameHarness.Press("Cross");
			Assert.Contains("keep_aspect = " + !keep_aspect, File.ReadAllText("/Documents/video.txt"));
			// None of these Crosses landed on an item that quits the program.
			Assert.False(GameHarness.quit);
		}

		[Fact]
		public void TheAchievementsViewerSetsTheNotificationAndAnAchievementPopsUp()
		{
			AchievementNotificationStyle style = AchievementNotificationStyle.Off;
			MainMenu(3);
			GameHarness.Do(() => style = Game.save_data.achievement_notification_style);
			// the viewer starts on back; above it is the notification style
			GameHarness.Press("Up");
			GameHarness.Press("Right");
			// Right changes the style; only a difference from before is required.
			GameHarness.Do(() => Assert.NotEqual(style, Game.save_data.achievement_notification_style));
			GameHarness.Press("Down");
			GameHarness.Press("Cross");
			Assert.Contains("achievement_notification_style = " + Game.save_data.achievement_notification_style, GameHarness.SaveText());

			GameHarness.Do(() =>
			{
				// PopUp style and a fresh progress make the level-clear achievement unearned again
				// and shown as a pop-up.
				Game.save_data.achievement_notification_style = AchievementNotificationStyle.PopUp;
				Game.save_data.ap = new AchievementsProgress(Game.online);
			});
			GameHarness.StartGame("weaksauce");
			// clearing a level is one of the achievements
			GameHarness.Do(() => Game.NextLevel());
			// Polls up to 120 frames until the pop-up's name text is filled in.
			Assert.True(GameHarness.Until(() =>
			{
				GameObject popup = null;
				TextObject name = null;
				Scene.FindSceneActor("achievement_popup", ref popup);
				return popup.FindKid("achievement_complete_name", ref name, -1) && !string.IsNullOrEmpty(name.text);
			}, 120));
			// Another level writes save.dat again, which must now hold an achieved entry.
			GameHarness.Do(() => Game.NextLevel());
			Assert.Contains(".achieved = true", GameHarness.SaveText());
		}

		[Fact]
		public void TheCreditsCodeUnlocksEveryMode()
		{
			GameHarness.Do(() => Game.conf.unlock_all_modes = false);
			MainMenu(7);
			// Row 7 opens the credits, seen through their trigger.
			Assert.True(GameHarness.Trigger("credits"));
			// This sequence typed on the credits turns unlock_all_modes on; it is switched off
			// again at the end so later tests see modes locked.
			foreach (string step in new[] { "Up", "Up", "Down", "Down", "Left", "Right", "Left", "Right" })
				GameHarness.Press(step);
			GameHarness.Do(() => Assert.True(Game.conf.unlock_all_modes));
			GameHarness.Press("Cross");
			Assert.True(GameHarness.Until(() => !GameHarness.Trigger("credits"), 10));
			GameHarness.Do(() => Game.conf.unlock_all_modes = false);
		}

		[Fact]
		public void AFailedSaveIsShownAndThenLetGo()
		{
			// A directory at the save path makes writing save.dat fail; the file's bytes are kept
			// to put back.
			string save = "/Documents/save.dat";
			byte[] kept = File.ReadAllBytes(save);
			File.Delete(save);
			Directory.CreateDirectory(save);
			try
			{
				MainMenu(4);
				// Three Downs from the sound menu's first row reach back, and Cross there tries to
				// save.
				GameHarness.Press("Down");
				GameHarness.Press("Down");
				GameHarness.Press("Down");
				GameHarness.Press("Cross");
				Assert.True(GameHarness.Trigger("save_error_on"));
				Assert.True(Shown("save_error_notice"));
				// The error trigger clears by itself within 240 frames, and two frames later the
				// notice actor is gone.
				Assert.True(GameHarness.Until(() => !GameHarness.Trigger("save_error_on"), 240));
				GameHarness.Frames(2);
				Assert.False(Shown("save_error_notice"));
			}
			finally
			{
				// Runs even when an assert fails, so later tests find save.dat as it was.
				Directory.Delete(save);
				File.WriteAllBytes(save, kept);
			}
		}
	}
}
