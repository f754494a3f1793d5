/*
 * Runs a sprite that lives on a dungeon tile map. Loop looks up its collision box child and the
 * scene's "map" actor when they are missing, applies Maxima Mash level modifiers on the first
 * update, and keeps retrying Place until the map accepts the object. Place attaches a point light
 * through AddLight. The wall checks, snaps and Move* helpers probe tile properties at the
 * collision box's corners and clamp the sprite to tile edges. MoveTowardPos and MoveAwayFromPos
 * steer one tile at a time and share the dir, available_dirs and last_turn_map_pos state between
 * frames.
 */
using System;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Scenes;

namespace aldeTor.GameObjects
{
	public class GameSpriteObject : SpriteObject
	{
		/// <summary>
		/// Filled in by Loop from the first CollisionBoxObject child, and Loop does nothing until
		/// it exists. Most helpers below dereference it without a null check, so they assume Loop
		/// has already run.
		/// </summary>
		public CollisionBoxObject colbox;
		/// <summary>
		/// Looked up by Loop from the scene actor named "map". Place, TeleportLoop and the two
		/// steering methods return early when it is null, but the wall checks, snaps and Move*
		/// helpers use it directly.
		/// </summary>
		public DungeonMapObject map;
		/// <summary>
		/// Name of the scene actor that AddLight creates as this sprite's light; null or empty
		/// means no light is made.
		/// </summary>
		public string light_actor;
		/// <summary>
		/// Id of the light made by AddLight, with 0 meaning none. AddLight reuses the light with
		/// this id before creating a new one, and the steering methods move that light to the
		/// sprite's center.
		/// </summary>
		public uint light_id;
		/// <summary>
		/// Copied into the light's attach_to_game_sprite each time AddLight runs.
		/// </summary>
		public bool attach_light;
		public string col_trigger;
		/// <summary>
		/// Scratch point that every probe overwrites; its value means nothing between calls.
		/// </summary>
		public Vec3 test;
		/// <summary>
		/// Second scratch point, holding the destination probe inside the Move* helpers.
		/// </summary>
		public Vec3 test2;
		public Vec3 delta;
		public Vec3 prev_pos;
		/// <summary>
		/// Set to true only when map.PlaceObject accepts the object. While it is false, Loop hides
		/// the sprite, disables its collision box and calls Place again on every update.
		/// </summary>
		public bool placed;
		/// <summary>
		/// Tile coordinates of the center at the moment placement succeeded.
		/// </summary>
		public iVec2 placed_map_pos;
		/// <summary>
		/// A value above zero marks the sprite as treasure for the Maxima Mash modifiers and the
		/// SoulSuccor light rule.
		/// </summary>
		public int value;
		/// <summary>
		/// Loop turns active back on at the first update in which collided is still false, then
		/// clears collided. Something must therefore set collided again before each Loop to keep
		/// active off.
		/// </summary>
		public bool collided;
		public bool active;
		public bool frozen;
		/// <summary>
		/// True when one of the Maxima Mash movement modifiers applies, so that Loop calls
		/// MMashLoop.
		/// </summary>
		public bool do_mmash_loop;
		/// <summary>
		/// Current heading of the steering methods. Dir_Count means no heading, so the next call
		/// picks one from the target's position.
		/// </summary>
		MoveDir dir;
		/// <summary>
		/// Open neighbour tiles gathered at a tile center, stored in the order Left, Right, Down,
		/// Up. Only the first available_dirs_count entries are valid.
		/// </summary>
		public MoveDir[] available_dirs;
		public int available_dirs_count;
		/// <summary>
		/// Tile where the last turn decision was made. The center snap is skipped while the sprite
		/// is still inside this tile, so it does not keep re-snapping as it leaves.
		/// </summary>
		public iVec2 last_turn_map_pos;
		bool mmash_teleport;
		/// <summary>
		/// Countdown in time_delta units. The constructor does not set it, so it starts at 0 and
		/// the first TeleportLoop call relocates the sprite at once.
		/// </summary>
		int teleport_time;
		bool mmash_magnet;
		bool mmash_repell;


		/// <summary>
		/// Allocates the shared vectors up front so the probes reuse them instead of allocating
		/// each frame. dir starts at Dir_Count, so the first steering call chooses a heading.
		/// </summary>
		public GameSpriteObject()
		{
			placed_map_pos = new iVec2();
			test = new Vec3();
			test2 = new Vec3();
			delta = new Vec3();
			prev_pos = new Vec3();
			value = 0;
			active = true;
			collided = false;
			available_dirs = new MoveDir[ 4 ];
			available_dirs_count = 0;
			last_turn_map_pos = new iVec2();

			dir = MoveDir.Dir_Count;
			do_mmash_loop = false;
		}

		/// <summary>
		/// Each update follows this order: resolve colbox and map, decide Maxima Mash modifiers
		/// once, retry placement, run the base loop, refresh the collision flags, then run any
		/// modifier movement.
		/// </summary>
		public override void Loop(uint time_delta )
		{
			if ( colbox == null )
			{
				FindKid<CollisionBoxObject>( 0, ref colbox );
			}

			// Without a collision box, none of the work below runs, not even base.Loop.
			if ( colbox == null )
				return;

			if ( map == null )
			{
				Scene.FindSceneActor( "map", ref map );
			}

			// Modifiers are decided only while updates is zero, and the flags then hold for the
			// rest of the object's life.
			if ( updates == 0 )
			{
				GamePlay.PlayerRecord pr = GamePlay.Game.GetPlayerRecord( 0 );
				if ( pr.play_mode == GamePlay.PlayMode.MaximaMash )
				{
					mmash_repell = false;
					mmash_teleport = false;
					mmash_magnet = false;

					// The else-if chain grants at most one movement modifier, in priority order:
					// treasure teleport, power-up teleport, treasure repellent, treasure magnet,
					// key magnet, key repellent. For example, a treasure on a level with both
					// treasures_teleport and treasure_magnet only teleports.
					do_mmash_loop = true;
					if ( value > 0 && pr.mmash_lvl_info.treasures_teleport == true )
					{
						mmash_teleport = true;
					}
					else if ( pr.mmash_lvl_info.powerups_teleport == true && this is PowerUpObject )
					{
						mmash_teleport = true;
					}
					else if ( value > 0 && pr.mmash_lvl_info.treasure_repellent == true )
					{
						mmash_repell = true;
					}
					else if ( value > 0 && pr.mmash_lvl_info.treasure_magnet == true )
					{
						mmash_magnet = true;
					}
					else if ( this is KeySpriteObject && pr.mmash_lvl_info.key_magnet == true )
					{
						mmash_magnet = true;
					}
					else if ( this is KeySpriteObject && pr.mmash_lvl_info.key_repellent == true )
					{
						mmash_repell = true;
					}
					else
					{
						do_mmash_loop = false;
					}

					// The monster flip is checked separately from the chain, so it can combine
					// with a movement modifier.
					if ( pr.mmash_lvl_info.upsidedown_monsters == true && this is WandererObject )
					{
						image.flip_y = true;
					}

					// With no_exit set, keys and doors are killed before they are ever placed, and
					// the return skips the rest of the update.
					if ( this is KeySpriteObject && pr.mmash_lvl_info.no_exit == true )
					{
						Kill();
						return;
					}

					if ( this is DoorObject && pr.mmash_lvl_info.no_exit == true )
					{
						Kill();
						return;
					}
				}
			}

			// The sprite stays hidden and without collision until Place succeeds, which may take
			// several updates.
			if ( placed == false )
			{
				colbox.active = false;
				hide = true;
				Place();
			}

			base.Loop( time_delta );

			if ( active == false && collided == false )
			{
				active = true;
			}
			collided = false;
			// The depth is forced to 10 after the base loop on every update.
			mat.z = 10.0f;

			if ( do_mmash_loop == true )
			{
				MMashLoop( time_delta );
			}
		}

		/// <summary>
		/// When the countdown runs out, the object is removed from its map slot and placed again
		/// through Place, then the timer is re-rolled. Keys wait 5000 to 10000 time units and
		/// everything else 1000 to 5000. Place also calls AddLight, which finds the existing light
		/// by light_id.
		/// </summary>
		public void TeleportLoop( uint time_delta )
		{
			if ( map == null )
				return;

			teleport_time -= (int)time_delta;
			if ( teleport_time <= 0 )
			{
				map.UnPlaceObject( this );
				Place();
				if ( this is KeySpriteObject )
				{
					teleport_time = Engine.random.Rand( 5000, 10000 );
				}
				else
				{
					teleport_time = Engine.random.Rand( 1000, 5000 );
				}
			}
		}
		/// <summary>
		/// Speed falls off with the square of closeness to player 0. A magnet reacts within 100
		/// units at speed 0.07, and a repellent within 150 units at speed 0.0825. For example, a
		/// magnet 50 units away gives factor 1 - 0.5 = 0.5, squared 0.25, so its speed is 0.0175
		/// per time unit. Anything out of range does not move.
		/// </summary>
		public void MagnetOrRepellLoop( uint time_delta )
		{
			float speed = 0.07f;
			GamePlay.PlayerRecord pr = GamePlay.Game.GetPlayerRecord(0);
			float start_attract_dist = 100.0f;
			float max_attract_dist_squared = 10000.0f;
			if ( mmash_repell == true )
			{
				start_attract_dist = 150.0f;
				max_attract_dist_squared = start_attract_dist * start_attract_dist;
				speed = 0.0825f;
			}

			float dx = mat.x - pr.player_pos.x;
			float dy = mat.y - pr.player_pos.y;
			float sqrd_dist = ( dx * dx ) + ( dy * dy );
			// Comparing squared distances skips the square root for objects that are out of range.
			if ( sqrd_dist > max_attract_dist_squared )
				return;

			float dist = (float)System.Math.Sqrt( sqrd_dist );
			float factor = dist / start_attract_dist;
			// 0.0f when default dist, 1.0f when at player pos
			factor = System.Math.Min( factor, 1.0f );
			factor = 1.0f - factor;
			factor *= factor;
			speed *= factor;

			if ( mmash_magnet == true )
			{
				MoveTowardPos( pr.player_pos, speed, time_delta );
			}

			if ( mmash_repell == true )
			{
				MoveAwayFromPos( pr.player_pos, speed, time_delta );
			}
		}

		/// <summary>
		/// Dispatches to the movement chosen once in Loop; the magnet and repellent flags share
		/// MagnetOrRepellLoop.
		/// </summary>
		public void MMashLoop( uint time_delta )
		{
			if ( mmash_teleport == true )
			{
				TeleportLoop( time_delta );
			}
			if ( mmash_magnet == true || mmash_repell == true )
			{
				MagnetOrRepellLoop( time_delta );
			}

		}

		/// <summary>
		/// In SoulSuccor mode, unless force is set, doors, power-ups, keys and treasures get no
		/// light and light_id is reset to 0. Otherwise the existing light is found by id or a new
		/// one is created from light_actor. Either way it is cast to GamePointLightObject and
		/// pinned to the sprite's current position and clock.
		/// </summary>
		public virtual void AddLight( bool force )
		{
			GamePlay.PlayerRecord pr = GamePlay.Game.GetPlayerRecord(0);
			if ( force == false && pr.play_mode == GamePlay.PlayMode.SoulSuccor )
			{
				if ( this is DoorObject || this is PowerUpObject || this is KeySpriteObject || value > 0 )
				{
					light_id = 0;
					return;
				}
			}

			if ( String.IsNullOrEmpty( light_actor ) == false )
			{
				GameObject light_obj = null;
				if ( light_id > 0 )
				{
					GameObject.FindObject( light_id, ref light_obj );
				}
				if ( light_obj == null )
				{
					Scene.CreateSceneActor( light_actor, out light_obj );
				}

				if ( light_obj != null )
				{
					GamePointLightObject gl = (GamePointLightObject)light_obj;
					gl.game_sprite_id = id;
					gl.position.x = mat.x;
					gl.position.y = mat.y;
					gl.position.z = mat.z;
					gl.static_position = true;
					gl.attach_to_game_sprite = attach_light;
					gl.clock = String.Copy( clock );
					light_id = gl.id;
				}
			}
		}

		/// <summary>
		/// Does nothing until map exists. On success the sprite is shown and its collision enabled,
		/// and the matrix and collision rect are refreshed before center is read for
		/// placed_map_pos. The light is added last, so it takes the placed position.
		/// </summary>
		public void Place()
		{
			if ( map == null )
				return;
			if ( map.PlaceObject( this ) == true )
			{
				placed = true;
				hide = false;
				colbox.active = true;
				UpdateObjMatrix();
				colbox.UpdateRect();
				map.GetMapCoords( center, out placed_map_pos.vals[ 0 ], out placed_map_pos.vals[ 1 ] );

				AddLight( false );
			}
		}

		/// <summary>
		/// Probes three points one unit past the top edge of the collision box: above the center,
		/// above the left edge and above the right edge. Any tile with block_motion counts as a
		/// hit, while null tile properties count as open.
		/// </summary>
		public bool CheckTopHitWall()
		{
			test.Set( center );
			test.y += colbox.base_rect.top + 1.0f;
			TileProperties tile_props;
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.x = center.x + ( colbox.base_rect.left / 1.0f );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.x = center.x + ( colbox.base_rect.right / 1 );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same three-point probe as CheckTopHitWall, but at the bottom edge offset by minus one.
		/// </summary>
		public bool CheckBottomHitWall()
		{
			test.Set( center );
			test.y += colbox.base_rect.bottom - 1.0f;
			TileProperties tile_props;
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.x = center.x + ( colbox.base_rect.left / 1.0f );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.x = center.x + ( colbox.base_rect.right / 1 );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// The first probe is at pos's y on the left edge. The two corner probes take their y from
		/// center rather than pos, so only the x offset follows the passed position.
		/// </summary>
		public bool CheckLeftHitWall( Vec3 pos )
		{
			test.Set( pos );
			test.x += colbox.base_rect.left;
			TileProperties tile_props;
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.y = center.y + ( colbox.base_rect.bottom / 1 );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.y = center.y + ( colbox.base_rect.top / 1 );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Same as CheckLeftHitWall but one unit past the right edge, always measured from center.
		/// </summary>
		public bool CheckRightHitWall()
		{
			test.Set( center );
			test.x += colbox.base_rect.right + 1.0f;
			TileProperties tile_props;
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}

			test.y = center.y + ( colbox.base_rect.bottom / 1 );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			test.y = center.y + ( colbox.base_rect.top / 1 );
			map.PointTest( test, out tile_props );
			if ( tile_props != null )
			{
				if ( tile_props.block_motion == true )
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Finds the tile row under the top edge and moves the sprite so that edge sits one unit
		/// below that row's boundary. With sprite_height 16, map_y 3, map.center.y 0 and top 8,
		/// mat.y becomes 48 - 8 - 1 = 39, which puts the top edge at 47.
		/// </summary>
		public void SnapToTileGrid_Top()
		{
			test.Set( center );
			test.y += colbox.base_rect.top;
			int map_x;
			int map_y;
			map.GetMapCoords( test, out map_x, out map_y );

			mat.y = map.spritesheet_asset.sprite_height * ( map_y + 0 );
			mat.y += map.center.y;
			mat.y -= colbox.base_rect.top;
			mat.y -= 1.0f;
			UpdateObjMatrix();

		}
		/// <summary>
		/// Places the bottom edge one unit above the upper boundary of its row. With height 16,
		/// map_y 3, center 0 and bottom -8, mat.y becomes 64 + 8 + 1 = 73, which puts the bottom
		/// edge at 65.
		/// </summary>
		public void SnapToTileGrid_Bottom()
		{
			test.Set( center );
			test.y += colbox.base_rect.bottom;
			int map_x;
			int map_y;
			map.GetMapCoords( test, out map_x, out map_y );

			mat.y = map.spritesheet_asset.sprite_height * ( map_y + 1 );
			mat.y += map.center.y;
			mat.y -= colbox.base_rect.bottom;
			mat.y += 1.0f;
			UpdateObjMatrix();
		}
		/// <summary>
		/// Moves the left edge one unit past the right boundary of the column it is in: mat.x =
		/// (map_x + 1) * width + center.x - left + 1.
		/// </summary>
		public void SnapToTileGrid_Left()
		{
			test.Set( center );
			test.x += colbox.base_rect.left;
			int map_x;
			int map_y;
			map.GetMapCoords( test, out map_x, out map_y );

			mat.x = map.spritesheet_asset.sprite_width * ( map_x + 1 );
			mat.x += map.center.x;
			mat.x -= colbox.base_rect.left;
			mat.x += 1.0f;
			UpdateObjMatrix();
		}
		/// <summary>
		/// Moves the right edge one unit before the left boundary of its column: mat.x = map_x *
		/// width + center.x - right - 1.
		/// </summary>
		public void SnapToTileGrid_Right()
		{
			test.Set( center );
			test.x += colbox.base_rect.right;
			int map_x;
			int map_y;
			map.GetMapCoords( test, out map_x, out map_y );

			mat.x = map.spritesheet_asset.sprite_width * ( map_x + 0 );
			mat.x += map.center.x;
			mat.x -= colbox.base_rect.right;
			mat.x -= 1.0f;
			UpdateObjMatrix();
		}

		/// <summary>
		/// The animation is set only when it differs from the current one, so calling this every
		/// frame does not restart it. An empty name or a missing AnimationObject child makes the
		/// call do nothing.
		/// </summary>
		public void SetAnim( string tgt_anim, bool loop, bool reset_clock )
		{
			if ( String.IsNullOrEmpty( tgt_anim ) )
				return;

			AnimationObject anim = null;
			FindKid<AnimationObject>( 0, ref anim );
			if ( anim == null )
				return;

			if ( String.IsNullOrEmpty( anim.animation ) == true || anim.animation.Equals( tgt_anim ) == false )
			{
				anim.SetAnimation( tgt_anim, loop, reset_clock );
			}
		}

		/// <summary>
		/// Checks the bottom-left corner and then the top-left corner. The move is blocked when the
		/// corner would cross into a different column whose tile has block_motion, or when the
		/// bottom corner would pass the map's bounding box. Returns whether the full distance was
		/// moved.
		/// </summary>
		public bool MoveLeft( float dist )
		{
			TileProperties tprops = null;
			int map_x;
			int map_y;
			int dst_map_x;
			int dst_map_y;
			float m;
			bool can_move = true;

			test.Set( center );
			test.x += colbox.base_rect.left;
			test.y += colbox.base_rect.bottom;
			map.GetMapCoords( test, out map_x, out map_y );
			test2.Set( test );
			test2.x -= dist;
			if ( test2.x < map.bounding_box.left )
			{
				can_move = false;
			}
			map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
			if ( dst_map_x != map_x )
			{
				map.GetTileProps( dst_map_x, dst_map_y, out tprops );
				if ( tprops.block_motion == true )
				{
					can_move = false;
				}
			}

			if ( can_move == true )
			{
				test.Set( center );
				test.x += colbox.base_rect.left;
				test.y += colbox.base_rect.top;
				map.GetMapCoords( test, out map_x, out map_y );
				test2.Set( test );
				test2.x -= dist;
				map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
				if ( dst_map_x != map_x )
				{
					map.GetTileProps( dst_map_x, dst_map_y, out tprops );
					if ( tprops.block_motion == true )
					{
						can_move = false;
					}
				}
			}

			// When blocked, map_x comes from the last corner that was probed, and the left edge is
			// aligned to that column's left boundary without map.center. With width 16, map_x 2
			// and left -6, mat.x becomes 32 + 6 = 38.
			if ( can_move == true )
			{
				mat.x -= dist;
			}
			else
			{
				m = mat.x - ( map_x * map.spritesheet_asset.sprite_width );
				mat.x -= m;
				mat.x -= colbox.base_rect.left;
			}
			return can_move;
		}

		/// <summary>
		/// Mirror of MoveLeft for the right edge. A block found at the top corner returns false at
		/// once and leaves mat.x untouched, so only a bottom-corner or bounding-box block snaps the
		/// sprite.
		/// </summary>
		public bool MoveRight( float dist )
		{
			TileProperties tprops = null;
			int map_x;
			int map_y;
			int dst_map_x;
			int dst_map_y;
			float m;
			bool can_move = true;

			test.Set( center );
			test.x += colbox.base_rect.right;
			test.y += colbox.base_rect.bottom;
			map.GetMapCoords( test, out map_x, out map_y );
			test2.Set( test );
			test2.x += dist;
			if ( test2.x > map.bounding_box.right )
			{
				can_move = false;
			}
			map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
			if ( dst_map_x != map_x )
			{
				map.GetTileProps( dst_map_x, dst_map_y, out tprops );
				if ( tprops.block_motion == true )
				{
					can_move = false;
				}
			}

			if ( can_move == true )
			{
				test.Set( center );
				test.x += colbox.base_rect.right;
				test.y += colbox.base_rect.top;
				map.GetMapCoords( test, out map_x, out map_y );
				test2.Set( test );
				test2.x += dist;
				map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
				if ( dst_map_x != map_x )
				{
					map.GetTileProps( dst_map_x, dst_map_y, out tprops );
					if ( tprops.block_motion == true )
					{
						return false;
					}
				}
			}

			// When blocked, the right edge lands on the last pixel of its column: with width 16,
			// map_x 2 and right 6, mat.x = 32 + 15 - 6 = 41, which puts the edge at 47.
			if ( can_move == true )
			{
				mat.x += dist;
			}
			else
			{
				m = mat.x - ( map_x * map.spritesheet_asset.sprite_width );
				mat.x -= m;
				mat.x += ( map.spritesheet_asset.sprite_width - 1 );
				mat.x -= colbox.base_rect.right;
			}
			return can_move;
		}

		/// <summary>
		/// Downward means decreasing y here. Platform tiles stop downward motion as well as
		/// blocking tiles, and there is no bounding-box check on this axis. Both bottom corners are
		/// probed.
		/// </summary>
		public bool MoveDown( float dist )
		{
			TileProperties tprops = null;
			int map_x;
			int map_y;
			int dst_map_x;
			int dst_map_y;
			bool can_move = true;
			float m;

			test.Set( center );
			test.x += colbox.base_rect.left;
			test.y += colbox.base_rect.bottom;
			map.GetMapCoords( test, out map_x, out map_y );
			test2.Set( test );
			test2.y -= dist;
			map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
			if ( dst_map_y != map_y )
			{
				map.GetTileProps( dst_map_x, dst_map_y, out tprops );
				if ( tprops.is_platform == true || tprops.block_motion == true )
				{
					can_move = false;
				}
			}

			if ( can_move == true )
			{
				test.Set( center );
				test.x += colbox.base_rect.right;
				test.y += colbox.base_rect.bottom;
				map.GetMapCoords( test, out map_x, out map_y );
				test2.Set( test );
				test2.y -= dist;
				map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
				if ( dst_map_y != map_y )
				{
					map.GetTileProps( dst_map_x, dst_map_y, out tprops );
					if ( tprops.is_platform == true || tprops.block_motion == true )
					{
						can_move = false;
					}
				}
			}


			if ( can_move == true )
			{
				mat.y -= dist;
			}
			else
			{
				m = mat.y - ( map_y * map.spritesheet_asset.sprite_height );
				mat.y -= m;
				mat.y -= colbox.base_rect.bottom;
			}
			return can_move;
		}

		/// <summary>
		/// Only block_motion tiles stop upward motion, so the sprite can rise through platforms.
		/// Both top corners are probed.
		/// </summary>
		public bool MoveUp( float dist )
		{
			TileProperties tprops = null;
			int map_x;
			int map_y;
			int dst_map_x;
			int dst_map_y;
			bool can_move = true;
			float m;

			test.Set( center );
			test.x += colbox.base_rect.left;
			test.y += colbox.base_rect.top;
			map.GetMapCoords( test, out map_x, out map_y );
			test2.Set( test );
			test2.y += dist;
			map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
			if ( dst_map_y != map_y )
			{
				map.GetTileProps( dst_map_x, dst_map_y, out tprops );
				if ( tprops.block_motion == true )
				{
					can_move = false;
				}
			}

			if ( can_move == true )
			{
				test.Set( center );
				test.x += colbox.base_rect.right;
				test.y += colbox.base_rect.top;
				map.GetMapCoords( test, out map_x, out map_y );
				test2.Set( test );
				test2.y += dist;
				map.GetMapCoords( test2, out dst_map_x, out dst_map_y );
				if ( dst_map_y != map_y )
				{
					map.GetTileProps( dst_map_x, dst_map_y, out tprops );
					if ( tprops.block_motion == true )
					{
						can_move = false;
					}
				}
			}

			if ( can_move == true )
			{
				mat.y += dist;
			}
			else
			{
				m = mat.y - ( map_y * map.spritesheet_asset.sprite_height );
				mat.y -= m;
				mat.y += ( map.spritesheet_asset.sprite_height - 1 );
				mat.y -= colbox.base_rect.top;
			}
			return can_move;
		}

		/// <summary>
		/// Steers tile by tile toward pos, and is meant to be called every frame. Without a heading
		/// it picks the axis with the larger tile gap, and ties go horizontal; for example, from
		/// tile (2,2) toward (5,3) it picks Right. In the same tile as the target no heading is
		/// found and nothing moves.
		/// </summary>
		public void MoveTowardPos( Vec3 pos, float speed, uint time_delta )
		{
			if ( placed == false || map == null )
				return;

			int map_pos_x;
			int map_pos_y;
			map.GetMapCoords( center, out map_pos_x, out map_pos_y );

			float x_rem;
			float y_rem;
			bool at_map_coord_center = false;

			int tgt_map_pos_x;
			int tgt_map_pos_y;
			map.GetMapCoords( pos, out tgt_map_pos_x, out tgt_map_pos_y );

			if ( dir == MoveDir.Dir_Count )
			{
				if ( Math.Abs( tgt_map_pos_x - map_pos_x ) < Math.Abs( tgt_map_pos_y - map_pos_y ) )
				{
					if ( tgt_map_pos_y > map_pos_y )
					{
						dir = MoveDir.Up;
					}
					else if ( tgt_map_pos_y < map_pos_y )
					{
						dir = MoveDir.Down;
					}
				}
				else
				{
					if ( tgt_map_pos_x > map_pos_x )
					{
						dir = MoveDir.Right;
					}
					else if ( tgt_map_pos_x < map_pos_x )
					{
						dir = MoveDir.Left;
					}

				}
			}

			if ( dir == MoveDir.Dir_Count )
				return;

			float threshold_before_turn_min;
			float threshold_before_turn_max;
			float threshold_before_turn_vert_min;
			float threshold_before_turn_vert_max;
			// An existing heading keeps its axis but flips sign so that it points at the target
			// again.
			switch ( dir )
			{
				case MoveDir.Left:
				case MoveDir.Right:
					if ( tgt_map_pos_x > map_pos_x )
					{
						dir = MoveDir.Right;
					}
					else if ( tgt_map_pos_x < map_pos_x )
					{
						dir = MoveDir.Left;
					}
					break;
				case MoveDir.Up:
				case MoveDir.Down:
					if ( tgt_map_pos_y > map_pos_y )
					{
						dir = MoveDir.Up;
					}
					else if ( tgt_map_pos_y < map_pos_y )
					{
						dir = MoveDir.Down;
					}
					break;
			}

			switch ( dir )
			{
				case MoveDir.Left:
					mat.x -= ( (float)time_delta * speed );
					break;
				case MoveDir.Right:
					mat.x += ( (float)time_delta * speed );
					break;
				case MoveDir.Down:
					mat.y -= ( (float)time_delta * speed );
					break;
				case MoveDir.Up:
					mat.y += ( (float)time_delta * speed );
					break;
			}

			// Offsets inside the tile are measured from the tile origin computed before this
			// frame's step.
			x_rem = mat.x - ( map_pos_x * map.spritesheet_asset.sprite_width );
			y_rem = mat.y - ( map_pos_y * map.spritesheet_asset.sprite_height );

			// Within 16 * speed of the tile center on both axes, the sprite snaps to the center
			// and makes a turn decision, unless this tile already had one. At speed 0.07 that
			// window is 1.12 units.
			if ( map_pos_x != last_turn_map_pos.x || map_pos_y != last_turn_map_pos.y )
			{
				float overshoot_dist = 16.0f * speed;
				if ( Math.Abs( map.spritesheet_asset.half_sprite_width - x_rem ) <= overshoot_dist &&
						Math.Abs( map.spritesheet_asset.half_sprite_height - y_rem ) <= overshoot_dist )
				{
					at_map_coord_center = true;
					mat.x -= x_rem;
					mat.x += map.spritesheet_asset.half_sprite_width;
					mat.y -= y_rem;
					mat.y += map.spritesheet_asset.half_sprite_height;
				}
			}

			threshold_before_turn_min = ( (float)map.spritesheet_asset.sprite_width / 2.0f ) - 0.0f;
			threshold_before_turn_max = ( (float)map.spritesheet_asset.sprite_width / 2.0f ) + 0;
			threshold_before_turn_vert_min = ( (float)map.spritesheet_asset.sprite_height / 2.0f ) - 0.0f;
			threshold_before_turn_vert_max = ( (float)map.spritesheet_asset.sprite_height / 2.0f ) + 0;

			TileProperties tile_props = null;
			// Once past the tile midpoint toward a blocking neighbour or the map border, the
			// sprite is clamped back to the midpoint and forced to re-decide its heading.
			switch ( dir )
			{
				case MoveDir.Left:
					map.GetTileProps( map_pos_x - 1, map_pos_y, out tile_props );
					if ( x_rem < threshold_before_turn_min )
					{
						if ( tile_props.block_motion == true || map_pos_x <= 0 )
						{
							mat.x -= x_rem;
							mat.x += threshold_before_turn_min;
							at_map_coord_center = true;
						}
					}
					break;
				case MoveDir.Right:
					map.GetTileProps( map_pos_x + 1, map_pos_y, out tile_props );
					if ( x_rem > threshold_before_turn_max )
					{
						if ( tile_props.block_motion == true || map_pos_x >= ( map.tilemap_asset.map.width - 1 ) )
						{
							mat.x -= x_rem;
							mat.x += threshold_before_turn_max;
							at_map_coord_center = true;
						}
					}
					break;
				case MoveDir.Down:
					if ( y_rem < threshold_before_turn_vert_min )
					{
						map.GetTileProps( map_pos_x, map_pos_y - 1, out tile_props );
						if ( tile_props.block_motion == true || map_pos_y <= 0 )
						{
							mat.y -= y_rem;
							mat.y += threshold_before_turn_vert_min;
							at_map_coord_center = true;
						}
					}
					break;
				case MoveDir.Up:
					if ( y_rem > threshold_before_turn_vert_max )
					{
						map.GetTileProps( map_pos_x, map_pos_y + 1, out tile_props );
						if ( tile_props.block_motion == true || map_pos_y >= ( map.tilemap_asset.map.height - 1 ) )
						{
							mat.y -= y_rem;
							mat.y += threshold_before_turn_vert_max;
							at_map_coord_center = true;
						}
					}
					break;
			}

			// At a decision point the open neighbours are collected, then the first one that
			// lowers the gap to the target is chosen. A larger vertical gap scans forward, so Left
			// and Right are tried before Down and Up; otherwise the scan runs backward from Up. If
			// none helps, dir stays Dir_Count and the next call picks again.
			if ( at_map_coord_center )
			{
				available_dirs_count = 0;
				if ( map_pos_x > 0 )
				{
					map.GetTileProps( map_pos_x - 1, map_pos_y, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Left;
						available_dirs_count += 1;
					}
				}
				if ( map_pos_x < ( map.tilemap_asset.map.width - 1 ) )
				{
					map.GetTileProps( map_pos_x + 1, map_pos_y, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Right;
						available_dirs_count += 1;
					}
				}
				if ( map_pos_y > 0 )
				{
					map.GetTileProps( map_pos_x, map_pos_y - 1, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Down;
						available_dirs_count += 1;
					}
				}
				if ( map_pos_y < ( map.tilemap_asset.map.height - 1 ) )
				{
					map.GetTileProps( map_pos_x, map_pos_y + 1, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Up;
						available_dirs_count += 1;
					}
				}
				if ( available_dirs_count == 0 )
				{
					dir = MoveDir.Dir_Count;
				}
				else
				{
					dir = MoveDir.Dir_Count;
					if ( Math.Abs( tgt_map_pos_x - map_pos_x ) < Math.Abs( tgt_map_pos_y - map_pos_y ) )
					{
						for ( int i = 0; i < available_dirs_count && dir == MoveDir.Dir_Count; i++ )
						{
							if ( available_dirs[ i ] == MoveDir.Down && map_pos_y > tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Up && map_pos_y < tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Left && map_pos_x > tgt_map_pos_x ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Right && map_pos_x < tgt_map_pos_x ) { dir = available_dirs[ i ]; }
						}
					}
					else
					{
						for ( int i = available_dirs_count - 1; i >= 0 && dir == MoveDir.Dir_Count; i-- )
						{
							if ( available_dirs[ i ] == MoveDir.Down && map_pos_y > tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Up && map_pos_y < tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Left && map_pos_x > tgt_map_pos_x ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Right && map_pos_x < tgt_map_pos_x ) { dir = available_dirs[ i ]; }
						}
					}
				}
				last_turn_map_pos.Set( map_pos_x, map_pos_y );
			}

			// After moving, the matrix, collision rect and light position are refreshed so they
			// follow the new location.
			UpdateObjMatrix();
			if ( colbox != null )
			{
				colbox.UpdateRect();
			}
			PointLightObject pl = null;
			if ( GameObject.FindObject( light_id, ref pl ) )
				pl.position.Set( center );
		}

		/// <summary>
		/// Mirror of MoveTowardPos that flees pos. The first heading uses &gt;= and &lt;=, so even
		/// on the target's own tile it gets one, Left on a tie. Borders are checked one tile
		/// further in (&lt;= 1 and width - 2), which keeps the sprite off the outermost ring of
		/// tiles.
		/// </summary>
		public void MoveAwayFromPos( Vec3 pos, float speed, uint time_delta )
		{
			if ( placed == false || map == null )
				return;

			int map_pos_x;
			int map_pos_y;
			map.GetMapCoords( center, out map_pos_x, out map_pos_y );

			float x_rem;
			float y_rem;
			bool at_map_coord_center = false;

			int tgt_map_pos_x;
			int tgt_map_pos_y;
			map.GetMapCoords( pos, out tgt_map_pos_x, out tgt_map_pos_y );

			if ( dir == MoveDir.Dir_Count )
			{
				if ( Math.Abs( tgt_map_pos_x - map_pos_x ) < Math.Abs( tgt_map_pos_y - map_pos_y ) )
				{
					if ( tgt_map_pos_y >= map_pos_y )
					{
						dir = MoveDir.Down;
					}
					else if ( tgt_map_pos_y <= map_pos_y )
					{
						dir = MoveDir.Up;
					}
				}
				else
				{
					if ( tgt_map_pos_x >= map_pos_x )
					{
						dir = MoveDir.Left;
					}
					else if ( tgt_map_pos_x <= map_pos_x )
					{
						dir = MoveDir.Right;
					}

				}
			}

			if ( dir == MoveDir.Dir_Count )
				return;

			float threshold_before_turn_min;
			float threshold_before_turn_max;
			float threshold_before_turn_vert_min;
			float threshold_before_turn_vert_max;
			// The axis is kept and the sign flipped to point away from the target; an equal
			// coordinate leaves the heading as it is.
			switch ( dir )
			{
				case MoveDir.Left:
				case MoveDir.Right:
					if ( tgt_map_pos_x > map_pos_x )
					{
						dir = MoveDir.Left;
					}
					else if ( tgt_map_pos_x < map_pos_x )
					{
						dir = MoveDir.Right;
					}
					break;
				case MoveDir.Up:
				case MoveDir.Down:
					if ( tgt_map_pos_y > map_pos_y )
					{
						dir = MoveDir.Down;
					}
					else if ( tgt_map_pos_y < map_pos_y )
					{
						dir = MoveDir.Up;
					}
					break;
			}

			switch ( dir )
			{
				case MoveDir.Left:
					mat.x -= ( (float)time_delta * speed );
					break;
				case MoveDir.Right:
					mat.x += ( (float)time_delta * speed );
					break;
				case MoveDir.Down:
					mat.y -= ( (float)time_delta * speed );
					break;
				case MoveDir.Up:
					mat.y += ( (float)time_delta * speed );
					break;
			}

			x_rem = mat.x - ( map_pos_x * map.spritesheet_asset.sprite_width );
			y_rem = mat.y - ( map_pos_y * map.spritesheet_asset.sprite_height );

			if ( map_pos_x != last_turn_map_pos.x || map_pos_y != last_turn_map_pos.y )
			{
				float overshoot_dist = 16.0f * speed;
				if ( Math.Abs( map.spritesheet_asset.half_sprite_width - x_rem ) <= overshoot_dist &&
						Math.Abs( map.spritesheet_asset.half_sprite_height - y_rem ) <= overshoot_dist )
				{
					at_map_coord_center = true;
					mat.x -= x_rem;
					mat.x += map.spritesheet_asset.half_sprite_width;
					mat.y -= y_rem;
					mat.y += map.spritesheet_asset.half_sprite_height;
				}
			}

			threshold_before_turn_min = ( (float)map.spritesheet_asset.sprite_width / 2.0f ) - 0.0f;
			threshold_before_turn_max = ( (float)map.spritesheet_asset.sprite_width / 2.0f ) + 0;
			threshold_before_turn_vert_min = ( (float)map.spritesheet_asset.sprite_height / 2.0f ) - 0.0f;
			threshold_before_turn_vert_max = ( (float)map.spritesheet_asset.sprite_height / 2.0f ) + 0;

			TileProperties tile_props = null;
			switch ( dir )
			{
				case MoveDir.Left:
					map.GetTileProps( map_pos_x - 1, map_pos_y, out tile_props );
					if ( x_rem < threshold_before_turn_min )
					{
						if ( tile_props.block_motion == true || map_pos_x <= 1 )
						{
							mat.x -= x_rem;
							mat.x += threshold_before_turn_min;
							at_map_coord_center = true;
						}
					}
					break;
				case MoveDir.Right:
					map.GetTileProps( map_pos_x + 1, map_pos_y, out tile_props );
					if ( x_rem > threshold_before_turn_max )
					{
						if ( tile_props.block_motion == true || map_pos_x >= ( map.tilemap_asset.map.width - 2 ) )
						{
							mat.x -= x_rem;
							mat.x += threshold_before_turn_max;
							at_map_coord_center = true;
						}
					}
					break;
				case MoveDir.Down:
					if ( y_rem < threshold_before_turn_vert_min )
					{
						map.GetTileProps( map_pos_x, map_pos_y - 1, out tile_props );
						if ( tile_props.block_motion == true || map_pos_y <= 1 )
						{
							mat.y -= y_rem;
							mat.y += threshold_before_turn_vert_min;
							at_map_coord_center = true;
						}
					}
					break;
				case MoveDir.Up:
					if ( y_rem > threshold_before_turn_vert_max )
					{
						map.GetTileProps( map_pos_x, map_pos_y + 1, out tile_props );
						if ( tile_props.block_motion == true || map_pos_y >= ( map.tilemap_asset.map.height - 2 ) )
						{
							mat.y -= y_rem;
							mat.y += threshold_before_turn_vert_max;
							at_map_coord_center = true;
						}
					}
					break;
			}

			if ( at_map_coord_center )
			{
				available_dirs_count = 0;
				if ( map_pos_x > 1 )
				{
					map.GetTileProps( map_pos_x - 1, map_pos_y, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Left;
						available_dirs_count += 1;
					}
				}
				if ( map_pos_x < ( map.tilemap_asset.map.width - 2 ) )
				{
					map.GetTileProps( map_pos_x + 1, map_pos_y, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Right;
						available_dirs_count += 1;
					}
				}
				if ( map_pos_y > 1 )
				{
					map.GetTileProps( map_pos_x, map_pos_y - 1, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Down;
						available_dirs_count += 1;
					}
				}
				if ( map_pos_y < ( map.tilemap_asset.map.height - 2 ) )
				{
					map.GetTileProps( map_pos_x, map_pos_y + 1, out tile_props );
					if ( tile_props.block_motion == false )
					{
						available_dirs[ available_dirs_count ] = MoveDir.Up;
						available_dirs_count += 1;
					}
				}
				// Away choices use <= and >=, so a neighbour on the target's own row or column
				// still counts as moving away. The scan order follows the same rule as in
				// MoveTowardPos.
				if ( available_dirs_count == 0 )
				{
					dir = MoveDir.Dir_Count;
				}
				else
				{
					dir = MoveDir.Dir_Count;
					if ( Math.Abs( tgt_map_pos_x - map_pos_x ) < Math.Abs( tgt_map_pos_y - map_pos_y ) )
					{
						for ( int i = 0; i < available_dirs_count && dir == MoveDir.Dir_Count; i++ )
						{
							if ( available_dirs[ i ] == MoveDir.Down && map_pos_y <= tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Up && map_pos_y >= tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Left && map_pos_x <= tgt_map_pos_x ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Right && map_pos_x >= tgt_map_pos_x ) { dir = available_dirs[ i ]; }
						}
					}
					else
					{
						for ( int i = available_dirs_count - 1; i >= 0 && dir == MoveDir.Dir_Count; i-- )
						{
							if ( available_dirs[ i ] == MoveDir.Down && map_pos_y <= tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Up && map_pos_y >= tgt_map_pos_y ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Left && map_pos_x <= tgt_map_pos_x ) { dir = available_dirs[ i ]; }
							if ( available_dirs[ i ] == MoveDir.Right && map_pos_x >= tgt_map_pos_x ) { dir = available_dirs[ i ]; }
						}
					}
				}
				last_turn_map_pos.Set( map_pos_x, map_pos_y );
			}

			UpdateObjMatrix();
			if ( colbox != null )
			{
				colbox.UpdateRect();
			}
			PointLightObject pl = null;
			if ( GameObject.FindObject( light_id, ref pl ) )
				pl.position.Set( center );
		}
	}
}
