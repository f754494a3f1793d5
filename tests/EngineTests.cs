/*
 * Checks engine parts without the full game: camera matrices against a worked view, tile reads off
 * a map's edge in each edge mode, an asset bank built from a temporary folder tree, an analog
 * stick mapped onto a button, and a script that sets, waits for and clears triggers. The class
 * shares the "engine" collection with the play tests, so xUnit runs them one after another and no
 * two tests touch the engine's shared objects and triggers at once.
 */
using System;
using System.IO;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Scripting;
using aldeTor.TileMaps;
using Xunit;

namespace tests
{
	[Collection("engine")]
	public class EngineTests
	{
		[Fact]
		public void CameraMatricesMapTheViewOntoTheScreen()
		{
			OrthoCameraObject camera = new OrthoCameraObject();
			// The view spans 240 by 136 units around the camera's place, which is its kid
			// VelocityObject set to 200, 100.
			camera.left = -120; camera.right = 120; camera.top = 68; camera.bottom = -68;
			camera.near = -1000; camera.far = 1000;
			VelocityObject place = null;
			camera.CreateKid(ref place);
			place.trans.val.Set(200, 100, 0);
			place.Loop(0);
			camera.Loop(16);

			// the camera's position lands in the middle of the screen, the view's corner on its corner
			Vec3 clip = null;
			camera.projview_matrix.Mult(new Vec3(200, 100, 0), ref clip);
			Assert.Equal(0f, clip.x, 4);
			Assert.Equal(0f, clip.y, 4);
			// 320, 32 lies 120 right of and 68 below the camera, on the view's right and bottom
			// bounds, so it maps to clip 1, -1.
			camera.projview_matrix.Mult(new Vec3(320, 32, 0), ref clip);
			Assert.Equal(1f, clip.x, 4);
			Assert.Equal(-1f, clip.y, 4);

			// and the inverses take it back
			Vec3 world = null;
			// Back again: clip -1, 1 is the left-top corner, 200 - 120 = 80 and 100 + 68 = 168.
			camera.iprojview_matrix.Mult(new Vec3(-1, 1, 0), ref world);
			Assert.Equal(80f, world.x, 3);
			Assert.Equal(168f, world.y, 3);
			camera.view_matrix.Mult(new Vec3(200, 100, 0), ref world);
			Assert.Equal(0f, world.x, 4);
		}

		[Fact]
		public void TileMapReadsOffTheMapAsItsEdgeModeSays()
		{
			// A 3 by 2 map; SetTile at 3, 0 is off the map, and the Repeat read of 3, 2 still
			// expects 5, so that write must not land on cell 0, 0.
			TileMap map = new TileMap(3, 2, eEdgeMode.Repeat);
			map.SetTile(0, 0, 5);
			map.SetTile(2, 1, 7);
			map.SetTile(3, 0, 9);
			// Repeat wraps -1, -1 to 2, 1 and 3, 2 to 0, 0.
			Assert.Equal(7, map.GetTile(-1, -1));
			Assert.Equal(5, map.GetTile(3, 2));
			map.edge_mode = eEdgeMode.Clamp;
			// Clamp takes 8, 8 to the last cell, 2, 1.
			Assert.Equal(7, map.GetTile(8, 8));
			map.edge_mode = eEdgeMode.Mirror;
			// Mirror reflects -1, 0 onto 0, 0 and 3, 2 onto 2, 1; TileZero reads 0 off the map
			// while cells on it read as set.
			Assert.Equal(5, map.GetTile(-1, 0));
			Assert.Equal(7, map.GetTile(3, 2));
			map.edge_mode = eEdgeMode.TileZero;
			Assert.Equal(0, map.GetTile(-1, 0));
			Assert.Equal(5, map.GetTile(0, 0));
		}

		[Fact]
		public void AssetBankLoadsEachClassFolderAndScene()
		{
			// Each folder named for an asset class holds assets of that class, scripts holds
			// scripts, and each folder under scenes is a scene with actors, actor groups as
			// subfolders, and scene scripts; the whole tree is deleted at the end.
			string root = Path.Combine(Path.GetTempPath(), "bank_" + Guid.NewGuid().ToString("N"));
			string bank = Path.Combine(root, "b");
			Directory.CreateDirectory(Path.Combine(bank, "OrthoCameraAsset"));
			Directory.CreateDirectory(Path.Combine(bank, "AnimationAsset"));
			Directory.CreateDirectory(Path.Combine(bank, "scripts"));
			Directory.CreateDirectory(Path.Combine(bank, "scenes", "Hall", "actors", "guards"));
			Directory.CreateDirectory(Path.Combine(bank, "scenes", "Hall", "scripts"));
			File.WriteAllText(Path.Combine(bank, "OrthoCameraAsset", "View.txt"), "left = -4\nright = 4\n");
			File.WriteAllText(Path.Combine(bank, "AnimationAsset", "blink.txt"),
				"keys[0].length = 100\nkeys[0].values[image.row] = 1\nkeys[1].length = 50\nkeys[1].values[image.row] = 2\n");
			File.WriteAllText(Path.Combine(bank, "scripts", "global.txt"), "sloop 0\n");
			File.WriteAllText(Path.Combine(bank, "scenes", "Hall", "actors", "door.txt"), "ObjectType = Sprite\ncreate_trigger = open\n");
			File.WriteAllText(Path.Combine(bank, "scenes", "Hall", "actors", "guards", "Guard.txt"), "ObjectType = Sprite\nscript = auto\n");
			File.WriteAllText(Path.Combine(bank, "scenes", "Hall", "scripts", "guard.txt"), "set_trigger seen\n");

			// The root path is swapped only for this load and then put back; with the data root
			// restored, a bank named missing loads nothing.
			string data_root = Asset.root_path;
			Asset.SetRootPath(root);
			AssetBank assets = new AssetBank();
			Assert.True(assets.LoadAssetBank("b"));
			Asset.SetRootPath(data_root);
			Assert.False(assets.LoadAssetBank("missing"));

			OrthoCameraAsset view = null;
			// Names are found whatever their case: View.txt as view, Hall as hall.
			Assert.True(assets.Find("view", ref view));
			Assert.Equal(4f, view.right);
			AnimationAsset blink = null;
			Assert.True(assets.Find("blink", ref blink));
			// Key lengths 100 + 50 give 150; time 120 is past the first key's 100, so it falls in
			// key 1, 20 into it.
			Assert.Equal(150u, blink.length);
			int key; uint key_time;
			blink.GetKeyNum(120, out key, out key_time);
			Assert.Equal(1, key);
			Assert.Equal(20u, key_time);
			ScriptAsset script = null;
			Assert.True(assets.Find("global", ref script));
			// a name of another class finds nothing
			TextureAsset texture = null;
			Assert.False(assets.Find("view", ref texture));

			SceneAsset hall = null;
			Assert.True(assets.Find("hall", ref hall));
			// Guard.txt is found as guard, and an actor in a subfolder takes the folder's name as
			// its group; scene scripts are reached through the scene, not the bank.
			Assert.Equal("open", hall.scene.actors["door"].create_trigger);
			Assert.Equal("guards", hall.scene.actors["guard"].group);
			Assert.True(hall.GetScript("guard", out script));
			Assert.False(assets.Find("guard", ref script));
			Directory.Delete(root, true);
		}

		[Fact]
		public void AStickHeldInRangeCountsItsHoldOnceAFrame()
		{
			// as Game maps the stick onto the player's right
			Analog stick = new Analog();
			Digital right = new Digital();
			// While the stick stays within 0.51 to 1.0, three Loops of 16 give one press and 48
			// held; at 0.5 it is out of range, so the button is released and held drops to 0.
			InputMap map = new InputMap(stick, right, InputMapModeEnum.ADD, 0.51f, 1.0f);
			stick.val = 1f;
			for (int i = 0; i < 3; i++)
				map.Loop(16);
			Assert.Equal(1u, right.pressed);
			Assert.Equal(48u, right.held);
			stick.val = 0.5f;
			map.Loop(16);
			Assert.Equal(1u, right.released);
			Assert.Equal(0u, right.held);
		}

		[Fact]
		public void ScriptsSetWaitForAndClearTriggers()
		{
			string file = Path.Combine(Path.GetTempPath(), "doorman_" + Guid.NewGuid().ToString("N") + ".txt");
			// The script sets heard whenever knock is set, waits for Open, then clears open and
			// heard and sets passed.
			File.WriteAllText(file, "trigger_event knock set_trigger heard\nwait_trigger Open\nclear_trigger open,heard\nset_trigger passed\n");
			Script script = new Script();
			Assert.True(script.Load(file));
			File.Delete(file);
			// A loaded script has no engine until an object takes it.
			Assert.Null(script.ScriptEngine);

			ScriptObject runner = new ScriptObject();
			Engine.objects.AddKid(runner);
			Assert.True(runner.SetScript(script));
			Assert.IsType<GameScriptEngine>(runner.script_engine);

			// The first frame stops at the wait, so passed is still off; heard follows knock at
			// once, with no frame between.
			runner.Loop(16);
			Assert.False(Engine.triggers.CheckTrigger("passed"));
			Engine.triggers.SetTrigger("knock");
			Assert.True(Engine.triggers.CheckTrigger("heard"));
			// OPEN in capitals meets the wait for Open, and clearing open removes it, so trigger
			// names match whatever their case.
			Engine.triggers.SetTrigger("OPEN");
			runner.Loop(16);
			Assert.False(Engine.triggers.CheckTrigger("open"));
			Assert.False(Engine.triggers.CheckTrigger("heard"));
			Assert.True(Engine.triggers.CheckTrigger("passed"));
			// passed is cleared and the runner killed so neither stays behind for the next test in
			// the collection.
			Engine.triggers.ClearTrigger("passed");
			runner.Kill();
		}
	}
}
