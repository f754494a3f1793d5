/*
 * Two tests of the title screen: one runs the engine in-process through GameHarness, checking that
 * the backdrop's first child moves over 30 frames and which map the title shows; the other starts
 * the game as a separate process with scripted input and checks its exit code and log.
 */
using System;
using System.Diagnostics;
using System.IO;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace tests
{
	[Collection("engine")]
	public class TitleTests
	{
		[Fact]
		public void StartShowsTheTitleOverAScrollingMaze()
		{
			GameHarness.ToTitle();
			// Declared outside the callback so the comparison runs after Do returns.
			float y0 = 0, y1 = 0;
			GameHarness.Do(() =>
			{
				TitleDungeonMapManagerObject backdrop = null;
				Scene.FindSceneActor("backdrop", ref backdrop);
				VelocityObject vel = null;
				backdrop.FindKid(0, ref vel);
				y0 = vel.trans.val.y;
				// Thirty frames give the backdrop time to move, so y1 > y0 means it scrolled
				// toward larger y.
				for (int i = 0; i < 30; i++) GameHarness.Frame();
				y1 = vel.trans.val.y;

				SceneObject title = null;
				Assert.True(Engine.objects.FindKid("title", ref title));
				DungeonMapObject map = null;
				Assert.True(title.FindKid(1, ref map));
				Assert.Equal(23, map.tilemap_asset.map.width);
				Assert.Equal(15, map.tilemap_asset.map.height);
				Assert.Equal("title_map2", map.tilemap);
			});
			Assert.True(y1 > y0);
		}

		[Fact]
		public void QuitFromTheTitleEndsTheProgram()
		{
			// A unique temp folder per run keeps the child's documents apart from earlier runs.
			string docs = Path.Combine(Path.GetTempPath(), "quit_docs_" + Guid.NewGuid().ToString("N"));
			ProcessStartInfo start = new ProcessStartInfo("bash", Path.Combine(GameHarness.Repo, "stubs", "start.sh"));
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.Environment["DOCUMENTS_DIR"] = docs;
			string log;
			using (Process program = Process.Start(start))
			{
				// the top menu holds play and quit when there is nothing to continue
				program.StandardInput.Write("wait 60\nDown\nDown\nCross\n");
				// Closing stdin ends the scripted input.
				program.StandardInput.Close();
				log = program.StandardOutput.ReadToEnd();
				// A hang fails after 120000 ms instead of blocking the suite.
				Assert.True(program.WaitForExit(120000));
				Assert.Equal(0, program.ExitCode);
			}
			// Maps the Documents root only if the harness has not done so already.
			if (!GameHarness.mapped)
				GameHarness.MapRoot("Documents", GameHarness.Documents);
			Assert.Contains("Game.Start() complete", log);
			Assert.Contains("Game.Final() Complete", log);
			Assert.DoesNotContain("Exception", log);
		}
	}
}
