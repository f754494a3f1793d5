/*
 * Makes a lightning bolt as a chain of one-tile segments that extend in a fixed direction. Each
 * segment is a scene actor named "lightning". Grow places the next segment one tile along dir,
 * gives it one less generation, and links the two through lightning_parent_id and
 * lightning_kid_id. Loop handles one segment per frame: it validates the tile on the first update,
 * keeps the depth fixed, flickers the sprite by flipping it across the bolt's axis, grows once
 * after growth_rate while generation is above zero, and kills the segment after lifetime.
 */
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Scenes;

using Sce.PlayStation.Core;

namespace aldeTor.GameObjects
{
	public class LightningObject : MonsterObject
	{
		bool grown;

		public uint growth_rate;
		public uint lifetime;
		/// <summary>
		/// Growth needs a value above zero. With 2, the bolt adds a segment of generation 1 and
		/// then one of 0, which stops, so two tiles are added.
		/// </summary>
		public int generation;
		public int flip_timer;
		
		public uint lightning_parent_id;
		public uint lightning_kid_id;
		
		public bool player_spawned;

		public int kill_count;
		public uint weapon_group_id;

		#region constructor / destructor / super class functions

		public override void Dispose()
		{
			base.Dispose();
		}

		public LightningObject()
		{
			lifetime = 5000;
			growth_rate = 250;
			grown = false;
		}

		#endregion

		/// <summary>
		/// The parent becomes a stopped segment, every later segment reachable through
		/// lightning_kid_id is killed (each next id is read before the kill), and then this segment
		/// is killed.
		/// </summary>
		public void BreakStream()
		{
			LightningObject monster = null;
			LightningObject kid = null;
			
			if (FindObject(lightning_parent_id, ref monster))
			{
				monster.grown = false;
				monster.generation = -1;
				
				monster.SetImage();
			}

			uint id = lightning_kid_id;
			while (FindObject(id, ref kid))
			{
				id = kid.lightning_kid_id;
				kid.Kill();
			}

			Kill();
		}

		/// <summary>
		/// Player-spawned segments step from their exact position, while any other segment steps
		/// from its tile center. A step onto the outer ring of the map or onto a blocking tile sets
		/// generation to -1 and adds nothing.
		/// </summary>
		public void Grow()
		{
			TileProperties p;

			int x, y;
			map.GetMapCoords(center, out x, out y);

			float grow_to_x;
			float grow_to_y;

			if (player_spawned)
			{
				grow_to_x = mat.x;
				grow_to_y = mat.y;
			}
			else
			{
				grow_to_x = (x + 0.5f) * spritesheet_asset.sprite_width;
				grow_to_y = (y + 0.5f) * spritesheet_asset.sprite_height;
			}

			switch (dir)
			{
				case MoveDir.Left:

					grow_to_x -= spritesheet_asset.sprite_width;
					x -= 1;

					break;

				case MoveDir.Right:

					grow_to_x += spritesheet_asset.sprite_width;
					x += 1;

					break;

				case MoveDir.Up:

					grow_to_y += spritesheet_asset.sprite_height;
					y += 1;

					break;

				case MoveDir.Down:

					grow_to_y -= spritesheet_asset.sprite_height;
					y -= 1;

					break;
			}

			if (x >= map.tilemap_asset.map.width - 1 || x <= 0
				|| y >= map.tilemap_asset.map.height - 1 || y <= 0)
			{
				generation = -1;
				return;
			}

			if (map.GetTileProps(x, y, out p) && p.block_motion)
			{
				generation = -1;
				return;
			}

			GameObject go = null;
			LightningObject z = null;

			// The new segment comes from the scene's actor definition named "lightning" and is
			// used as a LightningObject.
			Scene.CreateSceneActor("lightning", out go);
			
			z = (LightningObject)go;
			z.placed = true;

			z.mat.x = grow_to_x;
			z.mat.y = grow_to_y;
			// The child takes this segment's current depth; Loop then resets it to 15 or 30.
			z.mat.z = mat.z;
			
			z.dir = dir;
			z.generation = generation - 1;

			grown = true;

			// Called after grown is set so that this segment switches from the tip frame to the
			// body frame.
			SetImage();

			lightning_kid_id = z.id;
			z.lightning_parent_id = id;
			z.growth_rate = growth_rate;
			z.lifetime = lifetime;
			z.player_spawned = player_spawned;
			z.clock = string.Copy(clock);
			z.weapon_group_id = weapon_group_id;

			if (player_spawned)
			{
				CollisionBoxObject colbox = null;
				if (z.FindKid<CollisionBoxObject>(0, ref colbox))
				{
					colbox.SetFromAsset("player_lightning_colbox");
				}
			}
			
		}

		/// <summary>
		/// Grown segments show the body frames (10 for horizontal, 12 for vertical), while the tip
		/// shows 11 or 13. The flip across the bolt's axis is chosen at random.
		/// </summary>
		public void SetImage()
		{
			if (grown)
			{
				switch (dir)
				{
					case MoveDir.Left:

						image.Set(10,1,true,false);
						image.flip_y = Engine.random.CoinFlip();
						break;

					case MoveDir.Right:

						image.Set(10,1,false,false);
						image.flip_y = Engine.random.CoinFlip();
						break;	
					
					case MoveDir.Up:

						image.Set(12,1,false,true);
						image.flip_x = Engine.random.CoinFlip();
						break;
					
					case MoveDir.Down:

						image.Set(12,1,false,false);
						image.flip_x = Engine.random.CoinFlip();
						break;
				
				}
			}
			else
			{
				switch (dir)
				{
					case MoveDir.Left:

						image.Set(11,1,true,false);
						image.flip_y = Engine.random.CoinFlip();
						break;

					case MoveDir.Right:

						image.Set(11,1,false,false);
						image.flip_y = Engine.random.CoinFlip();
						break;	
					
					case MoveDir.Up:

						image.Set(13,1,false,true);
						image.flip_x = Engine.random.CoinFlip();
						break;
					
					case MoveDir.Down:

						image.Set(13,1,false,false);
						image.flip_x = Engine.random.CoinFlip();
						break;
				}
			}

		}

		#region game loop

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			if (Engine.triggers.CheckTrigger("paused"))
			{
				return;
			}
			
			if (updates == 1)
			{
				TileProperties p;
				
				int x, y;
				map.GetMapCoords(center, out x, out y);

				if (x >= map.tilemap_asset.map.width - 1 || x <= 0
					|| y >= map.tilemap_asset.map.height - 1 || y <= 0)
				{
					Kill();
					return;
				}

				// Unlike the fire blast, a tile with no properties does not kill the segment here;
				// only a blocking tile does.
				if (map.GetTileProps(x, y, out p) && p.block_motion)
				{
					Kill();
					return;
				}

				AddLight(false);
				
				SetImage();
			}

			// Player-spawned bolts sit at depth 15 and others at 30, every frame.
			if (player_spawned)
			{
				mat.z = 15;
			}
			else
			{
				mat.z = 30;
			}
			
			flip_timer -= (int)time_delta;
			if (flip_timer < 0)
			{
				switch (dir)
				{
					case MoveDir.Left:
					case MoveDir.Right:

						image.flip_y = !image.flip_y;
						break;
					
					case MoveDir.Up:
					case MoveDir.Down:

						image.flip_x = !image.flip_x;
						break;
				}

				// The flicker interval is 85 plus 15 times a small random step; for example, a
				// step of 3 gives 130.
				flip_timer = 85 + 15 * Engine.random.RandSmall(0,7);
				
			}
			
			if (generation > 0 && total_time > growth_rate && !grown)
			{
				Grow();
			}
			
			if (total_time > lifetime)
			{
				Kill();				
			}

		}

		#endregion
	}
}
