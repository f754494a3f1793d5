using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using aldeTor;
using aldeTor.Assets;
using GamePlay;
using Xunit;

namespace tests
{
	/// <summary>
	/// The program in this process: /Application and /Documents mapped as the start script maps
	/// them, the start-up of AppMain.GameMain, then frames of its main loop on demand, all on one
	/// thread of its own (the engine's renderer runs on the thread that starts it), with pad
	/// buttons pressed as the pad would press them.
	/// </summary>
	public static class GameHarness
	{
		public static readonly string Repo = FindRepo();
		// where /Documents leads: a folder of this run's, unless the caller has mapped /Application
		// and /Documents itself (HARNESS_MAPPED=1, e.g. in a mount namespace of its own)
		public static readonly bool mapped = Environment.GetEnvironmentVariable("HARNESS_MAPPED") == "1";
		public static readonly string Documents = mapped ? "/Documents" : Path.Combine(Path.GetTempPath(), "harness_documents_" + Environment.ProcessId);
		public static bool quit;

		static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
		static bool started;
		static Thread game_thread;

		static string FindRepo()
		{
			string dir = AppContext.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "aldeTor.sln")))
				dir = Path.GetDirectoryName(dir);
			return dir;
		}

		// /NAME -> target, as stubs/start.sh does
		public static void MapRoot(string name, string target)
		{
			string link = "/" + name;
			if (File.Exists(link) || Directory.Exists(link))
			{
				if (new FileInfo(link).LinkTarget == null)
					throw new InvalidOperationException(link + " is not a symbolic link");
				File.Delete(link);
			}
			File.CreateSymbolicLink(link, target);
		}

		/// <summary>Runs action on the game's thread and waits for it.</summary>
		public static void Do(Action action)
		{
			if (Thread.CurrentThread == game_thread)
			{
				action();
				return;
			}
			lock (work)
			{
				if (!started)
				{
					started = true;
					game_thread = new Thread(() => { foreach (Action a in work.GetConsumingEnumerable()) a(); });
					game_thread.IsBackground = true;
					game_thread.Start();
					Run(StartUp);
				}
			}
			Run(action);
		}

		static void Run(Action action)
		{
			Exception error = null;
			ManualResetEventSlim done = new ManualResetEventSlim();
			work.Add(() => { try { action(); } catch (Exception e) { error = e; } done.Set(); });
			done.Wait();
			if (error != null)
				throw new Exception("on the game thread", error);
		}

		// the program's start-up, AppMain.StartUp, with the renderer on this thread
		static void StartUp()
		{
			Console.SetIn(pad);
			if (!mapped)
			{
				Directory.CreateDirectory(Documents);
				MapRoot("Application", Path.Combine(Repo, "001_aldeTor", "Application"));
				MapRoot("Documents", Documents);
			}

			Assert.True(instantdungeon.AppMain.StartUp());
			// both banks loaded
			TextureAsset loading = null;
			SceneAsset title = null;
			Assert.True(Engine.assets.Find("loading", ref loading));
			Assert.True(Engine.assets.Find("title", ref title));
		}

		/// <summary>One pass of the main loop of AppMain.GameMain.</summary>
		public static void Frame()
		{
			Engine.Loop();
			Game.Loop(Engine.clocks.GetLoopDelta("main"));
			if (Engine.input.game_input.quit.pressed != 0)
				quit = true;
		}

		public static void Frames(int count)
		{
			Do(() => { for (int i = 0; i < count && !quit; i++) Frame(); });
		}

		/// <summary>Runs frames until the condition holds, at most max_frames; says whether it did.</summary>
		public static bool Until(Func<bool> condition, int max_frames)
		{
			bool met = false;
			Do(() =>
			{
				for (int i = 0; i < max_frames && !quit; i++)
				{
					if (met = condition())
						return;
					Frame();
				}
				met = condition();
			});
			return met;
		}

		// standard input as the pad reads it, fed by the tests; reads counts the lines asked for,
		// so a step is known to be queued once the reader asks for the next line
		class PadInput : TextReader
		{
			public readonly BlockingCollection<string> lines = new BlockingCollection<string>();
			public int reads;
			public override string ReadLine() { Interlocked.Increment(ref reads); return lines.Take(); }
		}
		static readonly PadInput pad = new PadInput();

		// hands the pad one line and waits until it is queued
		static void PadLine(string step)
		{
			int reads = pad.reads;
			pad.lines.Add(step);
			if (!SpinWait.SpinUntil(() => pad.reads > reads, 5000))
				throw new TimeoutException("the pad did not take " + step);
		}

		/// <summary>
		/// Gives the pad one step, as a line of standard input (e.g. "Down", "Left Cross",
		/// "Right 40"), then runs frames; a tap takes 6 frames.
		/// </summary>
		public static void Press(string step, int frames = 8)
		{
			PadLine(step);
			Frames(frames);
		}

		/// <summary>
		/// Steers the player with the d-pad along the shortest open way to the map cell x, y,
		/// a frame at a time, until it stands on that cell's centre; false if it can't.
		/// </summary>
		public static bool WalkTo(int tx, int ty, int max_frames = 3000)
		{
			for (int frame = 0; frame < max_frames && !quit; frame++)
			{
				string dir = null;
				bool walking = true;
				Do(() =>
				{
					walking = Game.state == GameState.PlayingGame && Game.GetPlayerRecord(0).state != PlayerState.Dying;
					if (walking)
						dir = NextStep(tx, ty);
				});
				if (!walking)
					break;
				if (dir == "")
					return true;
				if (dir == null)
				{
					last_walk = "no way";
					return false;
				}
				PadLine(dir + " 1");
				Do(Frame);
			}
			Do(() =>
			{
				PlayerRecord prec = Game.GetPlayerRecord(0);
				last_walk = "stuck: " + prec.state + " at " + prec.player_map_pos.x + "," + prec.player_map_pos.y + " lives " + prec.lives + " game " + Game.state;
			});
			return false;
		}
		public static string last_walk;

		// the way to hold the pad this frame: "" when there, null when there is no way
		static string NextStep(int tx, int ty)
		{
			aldeTor.GameObjects.PlayerObject player = null;
			aldeTor.GameObjects.DungeonMapObject map = null;
			aldeTor.Scenes.Scene.FindSceneActor("player", ref player);
			aldeTor.Scenes.Scene.FindSceneActor("map", ref map);
			int px, py;
			map.GetMapCoords(player.center, out px, out py);
			float cx = (px + 0.5f) * 16, cy = (py + 0.5f) * 16;
			float dx = player.center.x - cx, dy = player.center.y - cy;
			if (px == tx && py == ty && Math.Abs(dx) <= 2 && Math.Abs(dy) <= 2)
				return "";
			// the next cell on the shortest open way, by breadth first search back from the target
			int w = map.tilemap_asset.map.width, h = map.tilemap_asset.map.height;
			int[] from = new int[w * h];
			for (int i = 0; i < from.Length; i++) from[i] = -1;
			Queue<int> open = new Queue<int>();
			open.Enqueue(tx + ty * w);
			from[tx + ty * w] = tx + ty * w;
			int[] sx = { 1, -1, 0, 0 }, sy = { 0, 0, 1, -1 };
			while (open.Count > 0)
			{
				int c = open.Dequeue();
				for (int d = 0; d < 4; d++)
				{
					int nx = c % w + sx[d], ny = c / w + sy[d];
					aldeTor.Assets.TileProperties props;
					if (nx < 0 || ny < 0 || nx >= w || ny >= h || from[nx + ny * w] >= 0)
						continue;
					map.GetTileProps(nx, ny, out props);
					if (props.block_motion && !(nx == px && ny == py))
						continue;
					from[nx + ny * w] = c;
					open.Enqueue(nx + ny * w);
				}
			}
			if (from[px + py * w] < 0)
				return null;
			int next = from[px + py * w];
			int ox = next % w - px, oy = next / w - py;
			// first onto the centre line of the way out, then along it
			if (ox != 0 && Math.Abs(dy) > 2) return dy > 0 ? "Down" : "Up";
			if (oy != 0 && Math.Abs(dx) > 2) return dx > 0 ? "Left" : "Right";
			if (ox == 0 && oy == 0) return Math.Abs(dx) > 2 ? (dx > 0 ? "Left" : "Right") : (dy > 0 ? "Down" : "Up");
			return ox > 0 ? "Right" : ox < 0 ? "Left" : oy > 0 ? "Up" : "Down";
		}

		/// <summary>Back on the title: from a game by the pause menu's quit, as a player would.</summary>
		public static void ToTitle()
		{
			if (Game.state == GameState.PlayingGame && !Trigger("paused"))
			{
				Press("Start");
				Press("Down");
				Press("Cross");
				Until(() => Game.state == GameState.TitleScreen, 120);
			}
			Do(() =>
			{
				if (Game.state != GameState.TitleScreen)
					Game.StartTitle();
				for (int i = 0; i < 10; i++) Frame();
			});
		}

		/// <summary>A new game of the mode whose trigger is given, from the title.</summary>
		public static void StartGame(string mode_trigger)
		{
			ToTitle();
			Do(() =>
			{
				Engine.triggers.SetTrigger(mode_trigger);
				Engine.triggers.SetTrigger("title_done");
				for (int i = 0; i < 10; i++) Frame();
			});
			Assert.Equal(GameState.PlayingGame, Game.state);
		}

		/// <summary>
		/// Takes the level's monsters away, for tests of what a level holds besides them.
		/// </summary>
		public static void ClearMonsters()
		{
			Do(() =>
			{
				Frame();
				aldeTor.GameObjects.SceneObject dungeon = null;
				Engine.objects.FindKid("dungeon", ref dungeon);
				aldeTor.GameObjects.MonsterObject monster = null;
				while (dungeon.FindKid(0, ref monster))
					monster.Kill();
			});
		}

		public static bool Trigger(string name)
		{
			bool on = false;
			Do(() => on = Engine.triggers.CheckTrigger(name));
			return on;
		}

		/// <summary>The save data as the game wrote it: the text after the CRC.</summary>
		public static string SaveText(string file = "save.dat")
		{
			byte[] data = File.ReadAllBytes(Path.Combine(Documents, file));
			string text;
			Assert.True(aldeTor.Helpers.DataHelpers.unprepend_crc(ref data, out text));
			return text;
		}
	}
}
