/*
 * Starts the game. Main reads the command line and hands GameMain to Engine.Go. GameMain runs
 * startup and then the frame loop until quit is pressed. Engine.Final closes GameMain, and
 * Game.Final closes Main after Engine.Go returns.
 */
using Sce.PlayStation.Core;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using System;
using System.Globalization;
using System.Threading;


using GamePlay;

namespace instantdungeon
{
	public class AppMain
	{
		/// <summary>
		/// Everything GameMain does before its loop: settings, engine, asset banks, game; false when
		/// the engine fails to start.
		/// </summary>
		public static bool StartUp()
		{
			// CurrentCulture is per thread, so it is set again on whichever thread runs StartUp.
			// With en-US, numbers such as the saved volumes are written with '.' as the decimal
			// point.
			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

			Engine.debug = false;

			// Video settings load first because fullscreen and screen size feed the engine setup
			// calls below.
			Game.video_settings.Load();

			Engine.Setup_SetGameName("Instant Dungeon!");
			Engine.Setup_SetFullscreen(Game.video_settings.fullscreen);
			Engine.Setup_SetScreenSize(Game.video_settings.screen_width, Game.video_settings.screen_height);
			Engine.render.Setup_SetRenderPipeline("deferred2d_sans_normals");
			Engine.render.Setup_SetDfltTextureFilterMode(dornenoTextureFilterMode.Nearest);

			Engine.Setup();

			Game.LoadConf();

			Game.HighScoreInit(); //be sure to do this after conf is loaded

			Engine.SetLoadingProgressCB(null);
			// A negative result means the engine failed to start, and GameMain skips its loop.
			if (Engine.Initialize() < 0)
			{
				return false;
			}

		

			Engine.ConsoleWriteLine("Loading 'loading'...");
			// The 'loading' bank is loaded while the progress callback is null. The callback is
			// then set to draw with this bank's texture while 'perm' loads.
			Engine.assets.LoadAssetBank("loading");

			Engine.SetLoadingProgressCB(Engine.render.BaseLoadingProgressCB);
			Engine.render.SetBaseLoadingProgressCBTextureAsset("loading");
			Engine.render.SetBaseLoadingProgressColors(
				new Vec3(0, 0.42f, 0.75f),
				new Vec3(0.55f, 0.788f, 0.9725f), 
				new Vec3(0, 0.42f, 0.75f), 
				new Vec3(0.55f, 0.788f, 0.9725f));

			Engine.ConsoleWriteLine("Loading 'perm'...");
			Engine.assets.LoadAssetBank("perm");



			Game.Initialize();

			Game.Start();

			return true;
		}

		public static void GameMain(string[] args)
		{
			try
			{
				if (!StartUp())
				{
					return;
				}

				// Each frame runs the engine loop before the game loop, and the game receives the
				// 'main' clock's delta.
				while (Engine.input.game_input.quit.pressed == 0)
				{
					Engine.Loop();

					Game.Loop(Engine.clocks.GetLoopDelta("main"));
				}
			}
			catch (System.Exception e)
			{
				Engine.ConsoleWriteException(e);
			}

			// Runs after a normal quit, a failed startup or a caught exception.
			Engine.Final();
		}

		public static void Main(string[] args)
		{

			bool newthread;

			newthread = true;

            Game.unpack_data = true;
            // Only the first argument is checked. "skip_unpack" turns off Game.unpack_data, and
            // any other value leaves it on.
            if (args.GetLength(0) > 0)
            {
                if (args[0].Equals("skip_unpack"))
                {
                    Game.unpack_data = false;
                }
            }

			System.Threading.Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");

            Game.PreInit();

			try
			{
				Engine.Go(GameMain, args, newthread);
			}
			catch (Exception e)
			{
				Engine.ConsoleWriteLine("Main: Caught Exception: " + e.ToString());
			}

			Game.Final();
		}
	}
}
