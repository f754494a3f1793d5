/*
 * Tests the game's combat by driving a running game through GameHarness: each test starts a mode,
 * reads and changes game state inside Do blocks, steps frames, presses pad buttons and waits with
 * Until for a condition within a bound given as its second argument. The static helpers find
 * actors by name, move sprites, spawn skeletons and pick a clear lane for the player, working on
 * state that all tests share through Game, Scene and Engine. The "engine" collection keeps these
 * tests from running in parallel with other tests of that collection, since they all use the same
 * game.
 */
using System;
using System.Collections.Generic;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace tests
{
	/// <summary>Monsters, power-ups and weapons, and the boss levels, in play.</summary>
	[Collection("engine")]
	public class CombatTests
	{
		/// <summary>
		/// Looked up again on every access, so it follows the record after a new game or a game
		/// over.
		/// </summary>
		static PlayerRecord Prec => Game.GetPlayerRecord(0);
		/// <summary>
		/// Null when no scene actor is named "player".
		/// </summary>
		static PlayerObject Player => Actor<PlayerObject>("player");

		static T Actor<T>(string name) where T : GameObject
		{
			T actor = null;
			// FindSceneActor fills actor only on success; a failed lookup gives null.
			return Scene.FindSceneActor(name, ref actor) ? actor : null;
		}

		// the dungeon's living sprites whose names begin with prefix
		static List<GameSpriteObject> Actors(string prefix)
		{
			// Walks the dungeon's kids by index until FindKid fails; sprites with no name are
			// skipped, and an empty prefix matches every named sprite.
			List<GameSpriteObject> found = new List<GameSpriteObject>();
			SceneObject dungeon = null;
			Engine.objects.FindKid("dungeon", ref dungeon);
			GameSpriteObject sprite = null;
			for (int i = 0; dungeon.FindKid(i, ref sprite); i++)
				if (sprite.name != null && sprite.name.StartsWith(prefix))
					found.Add(sprite);
			return found;
		}

		/// <summary>
		/// Tests count coins before and after a kill to see that the monster dropped treasure.
		/// </summary>
		static int Coins() => Actors("small_coin").Count + Actors("large_coin").Count;

		static void Put(GameSpriteObject sprite, float x, float y)
		{
			sprite.mat.x = x;
			sprite.mat.y = y;
			// The matrix is rebuilt and the collision box is fetched from the first kid when
			// unset, then its rect is updated so that collisions see the new place.
			sprite.UpdateObjMatrix();
			if (sprite.colbox == null)
				sprite.FindKid(0, ref sprite.colbox);
			sprite.colbox.UpdateRect();
		}

		// a new wandering monster, placed at x, y
		static WandererObject Skeleton(float x, float y)
		{
			GameObject actor;
			// Skeletons are created from the "skeleton" scene actor; the cast to WandererObject
			// relies on that actor's type.
			Assert.True(Scene.CreateSceneActor("skeleton", out actor));
			((WandererObject)actor).placed = true;
			Put((WandererObject)actor, x, y);
			return (WandererObject)actor;
		}

		/// <summary>
		/// Indexed by MoveDir value: d = 0 steps (-1, 0), d = 2 (Up) steps y + 1, d = 3 (Down)
		/// steps y - 1.
		/// </summary>
		static readonly int[] step_x = { -1, 1, 0, 0 }, step_y = { 0, 0, 1, -1 };	// Left Right Up Down

		// Stands the player on the first floor cell of the maze with two open cells ahead (none on
		// the outer ring, nothing lying on them), facing them; gives the centre of the cell
		// `ahead` cells on.
		static (float x, float y, MoveDir dir) StandInALane(int ahead)
		{
			(float, float, MoveDir)? spot = null;
			GameHarness.Do(() =>
			{
				DungeonMapObject map = Actor<DungeonMapObject>("map");
				// Cells are 16 units square; free rejects the outer ring, so x must lie in 1..w-2
				// and y in 1..h-2.
				int w = map.tilemap_asset.map.width, h = map.tilemap_asset.map.height;
				// cells with something on them that the player would pick up
				HashSet<(int, int)> taken = new HashSet<(int, int)>();
				int ix, iy;
				// Every sprite but the player marks its cell as taken, so the lane holds nothing
				// that would be picked up.
				foreach (GameSpriteObject item in Actors(""))
					if (!(item is PlayerObject) && map.GetMapCoords(item.center, out ix, out iy))
						taken.Add((ix, iy));
				Func<int, int, bool> free = (x, y) =>
				{
					TileProperties props;
					if (x < 1 || y < 1 || x > w - 2 || y > h - 2 || taken.Contains((x, y)))
						return false;
					map.GetTileProps(x, y, out props);
					return !props.block_motion;
				};
				// Scans rows, then columns, then directions; the spot == null checks end all three
				// loops at the first match.
				for (int y = 1; y < h - 1 && spot == null; y++)
					for (int x = 1; x < w - 1 && spot == null; x++)
						for (int d = 0; d < 4 && spot == null; d++)
							if (free(x, y) && free(x + step_x[d], y + step_y[d]) && free(x + 2 * step_x[d], y + 2 * step_y[d]))
							{
								// The player goes to the cell's centre: cell (3, 2) gives (56,
								// 40).
								Put(Player, (x + 0.5f) * 16, (y + 0.5f) * 16);
								Player.face_dir = (MoveDir)d;
								// With ahead = 2, cell (3, 2) and d = 1 (Right) the point is ((3 +
								// 2 + 0.5) * 16, 40) = (88, 40); ahead = 0 gives the player's own
								// cell.
								spot = ((x + step_x[d] * ahead + 0.5f) * 16, (y + step_y[d] * ahead + 0.5f) * 16, (MoveDir)d);
							}
			});
			// Fails the test when no cell in the maze has two free cells ahead.
			Assert.NotNull(spot);
			return spot.Value;
		}

		// ---------------------------------------------------------------- monsters

		[Fact]
		public void AMonsterTakesAWeakSauceLifeAndThePlayerComesBackAfterTheFade()
		{
			GameHarness.StartGame("weaksauce");
			int lives = 0;
			GameHarness.Do(() =>
			{
				lives = Prec.lives;
				// Placed on the player's centre, the monster touches at once, so one frame is
				// enough for the hit.
				WandererObject monster = Skeleton(Player.center.x, Player.center.y);
				GameHarness.Frame();
				Assert.Equal(lives - 1, Prec.lives);
				Assert.Equal(PlayerState.Dying, Prec.state);
				Assert.True(Player.hide);
				Assert.True(Engine.triggers.CheckTrigger("you_died"));
				Assert.NotNull(Actor<SpriteObject>("player_corpse"));
				// it may not wait at the entrance for the player's return
				monster.Kill();
			});
			// The player comes back only after the death fade, so the wait allows up to 300.
			Assert.True(GameHarness.Until(() => Prec.state == PlayerState.Walking, 300));
			GameHarness.Do(() =>
			{
				Assert.Equal(GameState.PlayingGame, Game.state);
				Assert.Equal(lives - 1, Prec.lives);
				Assert.False(Player.hide);
				Assert.True(Player.colbox.active);
				// The player returns to the level's entry position.
				Assert.Equal(Prec.entry_pos.x, Player.mat.x);
				Assert.Equal(Prec.entry_pos.y, Player.mat.y);
			});
		}

		[Fact]
		public void TheLastLifeEndsTheGameAndGameOverLeadsToANewGame()
		{
			GameHarness.StartGame("arcade");
			GameHarness.Do(() =>
			{
				// Arcade starts with a single life, so one hit ends the game.
				Assert.Equal(1, Prec.lives);
				// no score, so no high score entry: game over starts the mode anew
				Prec.score = 0;
				// Level 3 makes the restart at level 1 below show that the mode began anew.
				Prec.current_level = 3;
				Skeleton(Player.center.x, Player.center.y);
				GameHarness.Frame();
				Assert.Equal(GameState.GameOver, Game.state);
				Assert.Equal(PlayerState.Dead, Prec.state);
				Assert.Equal(0, Prec.lives);
				// The gameover trigger is only checked after one more frame.
				GameHarness.Frame();
				Assert.True(Engine.triggers.CheckTrigger("gameover"));
			});
			// the game over caption sets gameover_done
			Assert.True(GameHarness.Until(() => Game.state != GameState.GameOver, 600));
			GameHarness.Do(() =>
			{
				Assert.Equal(GameState.PlayingGame, Game.state);
				Assert.Equal(PlayMode.ActionRecipe, Prec.play_mode);
				Assert.Equal(1, Prec.current_level);
				Assert.Equal(1, Prec.lives);
				Assert.Equal(PlayerState.Walking, Prec.state);
			});
		}

		[Fact]
		public void AFrozenMonsterIsPushedAndBreaksOnAWall()
		{
			GameHarness.StartGame("weaksauce");
			(float x, float y, MoveDir dir) lane = StandInALane(1);
			int lives = 0, coins = 0;
			GameHarness.Do(() =>
			{
				lives = Prec.lives;
				coins = Coins();
				// touching the player, a little way ahead
				WandererObject monster = Skeleton((Player.center.x * 3 + lane.x) / 4, (Player.center.y * 3 + lane.y) / 4);
				monster.frozen = true;
				GameHarness.Frame();
				Assert.True(monster.dead);
				// The frozen monster leaves a frozen_monster sprite that travels the way the
				// player faces.
				Assert.Equal(lane.dir, ((FrozenMonsterObject)Assert.Single(Actors("frozen_monster"))).dir);
			});
			// Its count drops back to zero when it breaks on the wall at the lane's end.
			Assert.True(GameHarness.Until(() => Actors("frozen_monster").Count == 0, 200));
			GameHarness.Do(() =>
			{
				Assert.Equal(lives, Prec.lives);
				Assert.Equal(PlayerState.Walking, Prec.state);
				Assert.NotNull(Actor<SpriteObject>("monster_corpse"));
				Assert.Equal(coins + 1, Coins());
			});
		}

		// ---------------------------------------------------------------- power-ups and weapons

		[Fact]
		public void APowerUpIsSwappedForTheOneHeld()
		{
			GameHarness.StartGame("weaksauce");
			PowerUpObject floor = null;
			GameHarness.Do(() => floor = Actor<PowerUpObject>("powerup"));
			// The floor power-up is ready only once it is placed and given a type.
			Assert.True(GameHarness.Until(() => floor.placed && floor.type != PowerUpType.None, 30));
			GameHarness.Do(() =>
			{
				// The held item always differs from the one offered: a Knife on the floor gives an
				// Axe held, anything else a Knife.
				PowerUpType offered = floor.type, held = offered == PowerUpType.Knife ? PowerUpType.Axe : PowerUpType.Knife;
				Prec.current_powerup = held;
				Put(floor, Player.center.x, Player.center.y);
				// what is left behind is not taken back while the player stands on it
				for (int i = 0; i < 5; i++)
					GameHarness.Frame();
				Assert.Equal(offered, Prec.current_powerup);
				Assert.Equal(held, floor.type);
				Assert.False(floor.dead);
			});
		}

		[Fact]
		public void AThrownKnifeKillsAMonsterThatLeavesACorpseAndTreasure()
		{
			GameHarness.StartGame("weaksauce");
			(float x, float y, MoveDir dir) lane = StandInALane(2);
			WandererObject monster = null;
			int coins = 0;
			GameHarness.Do(() =>
			{
				coins = Coins();
				monster = Skeleton(lane.x, lane.y);
				// Speed 0 keeps the monster two cells ahead in the lane, where the knife flies.
				monster.speed = 0;
				Prec.current_powerup = PowerUpType.Knife;
			});
			GameHarness.Press("Cross", 3);
			GameHarness.Do(() => Assert.NotEmpty(Actors("knife_")));
			Assert.True(GameHarness.Until(() => monster.is_dead, 60));
			GameHarness.Do(() =>
			{
				Assert.Equal(PowerUpType.None, Prec.current_powerup);
				// The dead monster shows its die_image cell.
				Assert.Equal(monster.die_image.colomn, monster.image.colomn);
				Assert.Equal(monster.die_image.row, monster.image.row);
				Assert.False(monster.colbox.active);
				Assert.Equal(coins + 1, Coins());
			});
		}

		[Fact]
		public void LightningStrikesAllRoundAndSparesThePlayer()
		{
			GameHarness.StartGame("weaksauce");
			(float x, float y, MoveDir dir) lane = StandInALane(2);
			WandererObject monster = null;
			int lives = 0;
			GameHarness.Do(() =>
			{
				lives = Prec.lives;
				monster = Skeleton(lane.x, lane.y);
				monster.speed = 0;
				// the monster is behind the player
				Player.face_dir = Game.FlipDir(lane.dir);
				Prec.current_powerup = PowerUpType.Lightning;
			});
			GameHarness.Press("Cross", 3);
			Assert.True(GameHarness.Until(() => monster.is_dead, 60));
			GameHarness.Do(() =>
			{
				Assert.Equal(lives, Prec.lives);
				Assert.Equal(PlayerState.Walking, Prec.state);
			});
		}

		[Theory]
		[InlineData(PowerUpType.Armour, "broken_armour")]
		[InlineData(PowerUpType.Sheild, "broken_sheild")]
		public void ADefensiveItemTakesOneHitInsteadOfALife(PowerUpType item, string broken)
		{
			GameHarness.StartGame("weaksauce");
			GameHarness.Do(() => Prec.current_powerup = item);
			// armour is put on; the shield is up while the button is held
			GameHarness.Press("Cross 20", 4);
			GameHarness.Do(() =>
			{
				// Armour counts once worn; the shield counts while the state is Sheilding.
				Assert.True(item == PowerUpType.Armour ? Prec.wearing_armour : Prec.state == PlayerState.Sheilding);
				int lives = Prec.lives;
				WandererObject monster = Skeleton(Player.center.x, Player.center.y);
				for (int i = 0; i < 3; i++)
					GameHarness.Frame();
				Assert.Equal(lives, Prec.lives);
				Assert.Equal(PlayerState.Walking, Prec.state);
				Assert.False(Prec.wearing_armour);
				Assert.Equal(PowerUpType.None, Prec.current_powerup);
				Assert.NotNull(Actor<SpriteObject>(broken));
				monster.Kill();
			});
			// the rest of the hold
			GameHarness.Frames(16);
		}

		[Fact]
		public void FreezeTimeStopsTheMonstersUntilItRunsOut()
		{
			GameHarness.StartGame("weaksauce");
			WandererObject monster = null;
			GameHarness.Do(() =>
			{
				// in the maze's far corner from the entrance
				DungeonMapObject map = Actor<DungeonMapObject>("map");
				// (width - 1.5) * 16 is the centre of cell width - 2, the last inside the ring:
				// width 20 gives 296.
				monster = Skeleton((map.tilemap_asset.map.width - 1.5f) * 16, (map.tilemap_asset.map.height - 1.5f) * 16);
				Prec.current_powerup = PowerUpType.FreezeTimeSpell;
			});
			GameHarness.Press("Cross");
			float x = 0, y = 0;
			GameHarness.Do(() =>
			{
				// The spell stops only the "monster" clock; the player's clock keeps running at
				// speed 1.
				Assert.Equal(0f, Engine.clocks.GetSpeed("monster"));
				Assert.Equal(1f, Engine.clocks.GetSpeed("player"));
				x = monster.center.x;
				y = monster.center.y;
				for (int i = 0; i < 30; i++)
					GameHarness.Frame();
				Assert.Equal(x, monster.center.x);
				Assert.Equal(y, monster.center.y);
				// the spell's time runs out
				Prec.hourglass_timer = 1;
				GameHarness.Frame();
				Assert.Equal(1f, Engine.clocks.GetSpeed("monster"));
			});
			// Once the clock runs again the monster must move within 60.
			Assert.True(GameHarness.Until(() => monster.center.x != x || monster.center.y != y, 60));
		}

		[Fact]
		public void ALitTorchCarriesItsLightAndTheSuperLightFollowsThePlayer()
		{
			GameHarness.StartGame("weaksauce");
			GameHarness.Do(() => Prec.current_powerup = PowerUpType.Torch);
			GameHarness.Press("Cross");
			GameHarness.Do(() =>
			{
				GameSpriteObject torch = Actor<GameSpriteObject>("lit_torch");
				GamePointLightObject light = null;
				// The torch's light is found through its light_id and must sit on the torch.
				Assert.True(GameObject.FindObject(torch.light_id, ref light));
				Assert.False(light.off);
				Assert.Equal(torch.mat.x, light.position.x);
				Assert.Equal(torch.mat.y, light.position.y);
				Prec.current_powerup = PowerUpType.SuperLight;
			});
			GameHarness.Press("Cross");
			// away from the entrance where it was cast
			StandInALane(0);
			GameHarness.Frames(3);
			GameHarness.Do(() =>
			{
				PointLightObject light = Actor<PointLightObject>("player_superlight");
				Assert.False(light.off);
				Assert.Equal(Player.mat.x, light.position.x);
				Assert.Equal(Player.mat.y, light.position.y);
			});
		}

		// ---------------------------------------------------------------- boss levels

		[Theory]
		[InlineData(1, LevelType.Dragon, "dragon", "dragon_fireball")]
		[InlineData(2, LevelType.Snake, "snake", "snake_part")]
		[InlineData(3, LevelType.PumpkinHead, "pumpkinhead", "pbomb_")]
		[InlineData(4, LevelType.BlueDragon, "bluedragon", "iceball")]
		[InlineData(5, LevelType.StoneGiant, "stonegiant_left", "stone_")]
		[InlineData(6, LevelType.Wizard, "wizard", "lightning")]
		public void EveryBossLevelHasItsBossThatActsAndWhoseHazardKills(int boss, LevelType type, string actor, string hazard)
		{
			GameHarness.StartGame("weaksauce");
			MonsterObject monster = null;
			GameHarness.Do(() =>
			{
				// The level is set to one below boss × boss_levels_every before NextLevel: with
				// boss_levels_every 5 and boss 2 that is 9.
				Prec.current_level = boss * Game.conf.boss_levels_every - 1;
				Game.NextLevel();
				GameHarness.Frame();
				Assert.Equal(type, Prec.level_type);
				monster = Actor<MonsterObject>(actor);
				Assert.NotNull(monster);
			});
			Assert.True(GameHarness.Until(() => monster.placed, 30));
			float x = 0, y = 0;
			// Hazards already present are recorded by id, so only new ones count as thrown.
			HashSet<uint> seen = new HashSet<uint>();
			GameHarness.Do(() =>
			{
				x = monster.center.x;
				y = monster.center.y;
				foreach (GameSpriteObject sprite in Actors(hazard))
					seen.Add(sprite.id);
			});
			// it walks, or throws something
			Assert.True(GameHarness.Until(() => Math.Abs(monster.center.x - x) + Math.Abs(monster.center.y - y) > 4
				|| Actors(hazard).Exists(sprite => !seen.Contains(sprite.id)), 600));
			if (type == LevelType.PumpkinHead)
				GameHarness.Do(() => Assert.Equal((Actor<DungeonMapObject>("map").tilemap_asset.map.width / 2 + 0.5f) * 16, monster.center.x));

			GameSpriteObject danger = null;
			// danger is set inside the condition, to the first placed, visible hazard with an
			// active collision box.
			Assert.True(GameHarness.Until(() => Prec.state == PlayerState.Walking
				&& (danger = Actors(hazard).Find(sprite => sprite.placed && !sprite.hide && sprite.colbox != null && sprite.colbox.active)) != null, 600));
			GameHarness.Do(() =>
			{
				// With 3 lives, one touch must leave exactly 2.
				Prec.lives = 3;
				// the hazard moves and the player keeps to its lane, so it is put onto the
				// hazard again until the touch is seen, for a few frames at most
				for (int i = 0; i < 10 && Prec.lives == 3 && !danger.dead; i++)
				{
					Put(Player, danger.center.x, danger.center.y);
					GameHarness.Frame();
				}
				Assert.Equal(2, Prec.lives);
			});
		}

		[Fact]
		public void TheWizardStillTeleportsWhenThePlayerHidesInTheFarCorner()
		{
			GameHarness.StartGame("weaksauce");
			WizardObject wizard = null;
			GameHarness.Do(() =>
			{
				Prec.current_level = 6 * Game.conf.boss_levels_every - 1;
				Game.NextLevel();
				GameHarness.Frame();
				wizard = Actor<WizardObject>("wizard");
			});
			Assert.True(GameHarness.Until(() => wizard.placed, 30));
			bool teleported = false;
			GameHarness.Do(() =>
			{
				// the top right corner's block holds one spot only, the one the wizard last took
				var map = Actor<DungeonMapObject>("map").tilemap_asset.map;
				// Player and wizard's last spot are both put at cell (width - 2, height - 2).
				Prec.player_map_pos.Set(map.width - 2, map.height - 2);
				wizard.last_map_pos.Set(map.width - 2, map.height - 2);
				// Teleport runs on its own background thread, so a Teleport that never returns
				// fails the test after 5000 ms instead of hanging it.
				var teleport = new System.Threading.Thread(wizard.Teleport) { IsBackground = true };
				teleport.Start();
				teleported = teleport.Join(5000);
			});
			Assert.True(teleported);
		}
	}
}
