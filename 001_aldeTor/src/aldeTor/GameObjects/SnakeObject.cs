using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Scenes;
using GamePlay;

namespace aldeTor.GameObjects
{
	/// <summary>
	/// Snake head that moves tile to tile and turns at tile centers. Its body segments are separate
	/// actors placed along the recorded turn points.
	/// </summary>
	public class SnakeObject : MonsterObject
	{
		/// <summary>
		/// Turn tiles, newest first. The body follows these back from the head.
		/// </summary>
		public List<iVec2> turn_history;
		public List<uint> body_parts;
		
		MoveDir horz_tgt;
		MoveDir vert_tgt = MoveDir.Up;
			
		public SnakeObject() : base()
		{ 
			turn_history = new List<iVec2>();
			body_parts = new List<uint>();
		}
		
		public override void Loop(uint time_delta)
		{
			// The looping movement sound starts only on the first update.
			if (updates == 0)
			{
				float sfx_volume = Game.save_data.sfx_volume;				
				Engine.sound.SoundPlay(128, "snake_move", 0, sfx_volume, 0f, true);
			}
			
			base.Loop(time_delta);
			
			if (is_dead)
			{
				colbox.active = false;
				return;
			}			
			
			if (Engine.triggers.CheckTrigger("paused"))
				return;		
			
			PlayerRecord player = Game.GetPlayerRecord(0);
			
			speed = player.snake_speed;
			
			Snake(time_delta);
			
			// move above everything
			mat.z = 32f;
			
			UpdateObjMatrix();
			colbox.UpdateRect();
			
			UpdateBodyParts();
		}
		
		public void Snake(uint time_delta)
		{	
			if (!placed || map == null)
			{
				// set on start, so we can position based on which actors are on during start
				return;
			}			
			
			int map_x, map_y;
			map.GetMapCoords(center, out map_x, out map_y);	

			float map_x_offset;
			float map_y_offset;
			
			bool hit = false;
			
			switch (dir)
			{
				case MoveDir.Left:
					mat.x -= (float)time_delta * speed;
				break;
				case MoveDir.Right:
					mat.x += (float)time_delta * speed;
				break;
				case MoveDir.Down:
					mat.y -= (float)time_delta * speed;
				break;
				case MoveDir.Up:
					mat.y += (float)time_delta * speed;
				break;
			}		
			
			map_x_offset = mat.x - map_x*map.spritesheet_asset.sprite_width;
			map_y_offset = mat.y - map_y*map.spritesheet_asset.sprite_height;
			
			// Snapping to the tile center only happens on a tile other than the last turn tile, so
			// one tile can't trigger two turns.
			if (map_x != last_turn_map_pos.x || map_y != last_turn_map_pos.y)
			{
				float speed_offset = speed * 16f;
				
				// Both offsets must be within about 16 frames of movement of the tile center. Then
				// the head is snapped exactly onto the center and treated as a turn point.
				if (	Math.Abs(map.spritesheet_asset.half_sprite_width - map_x_offset) <= speed_offset 
					&& 	Math.Abs(map.spritesheet_asset.half_sprite_height- map_y_offset) <= speed_offset)
				{
					// turn is close, prepare to turn
	
					hit = true;

					mat.x -= map_x_offset;
					mat.x += map.spritesheet_asset.half_sprite_width;
					mat.y -= map_y_offset;
					mat.y += map.spritesheet_asset.half_sprite_height;
				}
			}
			
			float map_x_start_threshold = map.spritesheet_asset.sprite_width / 2f - 0f;
			float map_x_end_threshold = map.spritesheet_asset.sprite_width / 2f + 0f;
			float map_y_start_threshold = map.spritesheet_asset.sprite_height / 2f - 0f;
			float map_y_end_threshold = map.spritesheet_asset.sprite_height / 2f + 0f;
	
			TileProperties props = null;

			switch (dir)
			{
				// Check for hitting a wall, only for directions we're moving
				case MoveDir.Left:	
					// check left
					map.GetTileProps(map_x-1, map_y, out props);
					if (props.block_motion || map_x <= 1)
					{
						// we hit a wall, go back to the start of the map pos
						if (map_x_offset < map_x_start_threshold)
						{
							mat.x -= map_x_offset;
							mat.x += map_x_start_threshold;
							hit = true;
						}
					}
					break;
				case MoveDir.Right:
					// check right
					map.GetTileProps(map_x+1, map_y, out props);
					if (props.block_motion || map_x >= map.tilemap_asset.map.width - 2)
					{
						// we hit a wall, go back to the end of the map pos
						if (map_x_offset > map_x_end_threshold)
						{
							mat.x -= map_x_offset;
							mat.x += map_x_end_threshold;
							hit = true;
						}
					}
					break;
				case MoveDir.Down:		
					// check down
					map.GetTileProps(map_x, map_y-1, out props);
					if (props.block_motion || map_y <= 1)
					{
						// we hit a wall, go back to the start of the map pos
						if (map_y_offset < map_y_start_threshold)
						{
							mat.y -= map_y_offset;
							mat.y += map_y_start_threshold;
							hit = true;
						}
					}
					break;
				case MoveDir.Up:
					// check up
					map.GetTileProps(map_x, map_y+1, out props);
					if (props.block_motion || map_y >= map.tilemap_asset.map.height - 2)
					{
						// we hit a wall, go back to the end of the map pos
						if (map_y_offset > map_y_end_threshold)
						{
							mat.y -= map_y_offset;
							mat.y += map_y_end_threshold;
							hit = true;
						}
					}
					break;								
			}
						
			if (hit)
			{		
				// count available dirs
				available_dirs_count = 0;
				
				bool left = false;
				bool right = false;
				bool bottom = false;
				bool top = false;
				
				// check if we blocked in a dir, and near the end
				if (map_x >= map.tilemap_asset.map.width - 2 || (map_x <= 1))
				{
						map.GetTileProps(map_x, map_y - 1, out props);
						if (!props.block_motion)
						{
							top = true;
						}
						
						map.GetTileProps(map_x, map_y + 1, out props);
						if (!props.block_motion)
						{
							bottom = true;
						}	
					
						if (map_x >= map.tilemap_asset.map.width - 2)
						{
							map.GetTileProps(map_x - 1, map_y, out props);
							if (!props.block_motion)
							{
								left = true;
							}								
						}						
						if (map_x <= 1)
						{
							map.GetTileProps(map_x + 1, map_y, out props);
							if (!props.block_motion)
							{
								right = true;
							}								
						}								
				}	
				
				// check if we blocked in a dir, and near the top or bottom of the screen
				if (map_y >= map.tilemap_asset.map.height - 2 || (map_y <= 1))
				{
					map.GetTileProps(map_x - 1, map_y, out props);
					if (!props.block_motion)
					{
						left = true;
					}
					
					map.GetTileProps(map_x + 1, map_y, out props);
					if (!props.block_motion)
					{
						right = true;
					}							
				}					
				
				PlayerRecord player = Game.GetPlayerRecord(0);
				
				// A vertical target that points toward the player's row can be overridden by the
				// map edges. The later checks win, because they are assigned last.
				if (top && player.player_map_pos.y < map_y)
				{
					vert_tgt = MoveDir.Down;				
				}
				if (bottom && player.player_map_pos.y > map_y)
				{
					vert_tgt = MoveDir.Up;
				}
				if (map_y <= 1)
				{
					vert_tgt = MoveDir.Up;
				}
				if (map_y >= map.tilemap_asset.map.height - 2)
				{
					vert_tgt = MoveDir.Down;
				}
				if (map_x <= 1)
				{
					horz_tgt = MoveDir.Right;
				}
				if (map_x >= map.tilemap_asset.map.width - 2)
				{
					horz_tgt = MoveDir.Left;
				}
				
				MoveDir lastdir = dir;
				
				// A turn always swaps axes: moving vertically can only turn horizontal, and the
				// reverse. If no open side matches the target, the direction stays the same.
				if (dir == MoveDir.Down || dir == MoveDir.Up)
				{
					if (left && horz_tgt == MoveDir.Left)
					{
						dir = MoveDir.Left;
					}
					else if (right && horz_tgt == MoveDir.Right)
					{
						dir = MoveDir.Right;
					}	
				}
				else
				{
					if (bottom && vert_tgt == MoveDir.Up)
					{
						dir = MoveDir.Up;
					}
					if (top && vert_tgt == MoveDir.Down)
					{
						dir = MoveDir.Down;
					}							
				}

				if (lastdir != dir)
				{
					if (dir == MoveDir.Up || dir == MoveDir.Down)
					{
						float sfx_volume = Game.save_data.sfx_volume;							
						Engine.sound.SoundPlay(1024, "snake_rattle", 0, sfx_volume, 0f, false);				
					}
				}		

				last_turn_map_pos.Set(map_x, map_y);

				// A copy is stored because last_turn_map_pos keeps changing. Index 0 is the most
				// recent turn.
				turn_history.Insert(0, last_turn_map_pos.Clone());							
			}
			
			// rotations	
			switch (dir)
			{
			case MoveDir.Left:
				image.flip_x = true;
				image.flip_y = false;
				SetAnim("snake_head_right", true, false);
				break;
			case MoveDir.Right:
				image.flip_x = false;
				image.flip_y = false;
				SetAnim("snake_head_right", true, false);
				break;
			case MoveDir.Up:
				image.flip_x = false;			
				image.flip_y = true;
				SetAnim("snake_head_down", true, false);
				break;
			case MoveDir.Down:
				image.flip_x = false;
				image.flip_y = false;				
				SetAnim("snake_head_down", true, false);
				break;
			}
		}
		
		/// <summary>
		/// Walks from the head back along the turn history by dist, measured in Manhattan distance,
		/// and writes the point it reaches into result. If the history runs out, result is the
		/// oldest turn point.
		/// </summary>
		public void GetCoordsFromHistory(float dist, Vec3 result)
		{		
			test.Set(center);
			test.Floor();
			
			int i;
			
			float spritesheet_width = map.spritesheet_asset.sprite_width;
			float spritesheet_height = map.spritesheet_asset.sprite_height;
			
			for (i = 0; i < turn_history.Count; i++)
			{
				iVec2 	ivec = turn_history[i];
				
				test2.x = spritesheet_width * (float)(ivec.x + 0.5f);
				test2.y = spritesheet_height * (float)(ivec.y + 0.5f);
				
				float deltax = Math.Abs(test.x - test2.x);
				float deltay = Math.Abs(test.y - test2.y);
				
				float dist_from_last = deltax + deltay;
				
				// check if our destination is over this distance, if so, subtract,
				// and go to the next one checking
				if (dist_from_last < dist)
				{
					// to far, go to next segment
					dist -= dist_from_last;
					// The distance left over carries into the next leg, which starts from this
					// turn point.
					test.Set(test2);
				}
				else
				{
					// otherwise, found the two points we want, interp between them and finish
					float percent = dist/dist_from_last;
					test.x = MathHelpers.LinearInterp(test.x, test2.x, percent);
					test.y = MathHelpers.LinearInterp(test.y, test2.y, percent);
					break;					
				}				
			}
			
			// coordinates are in test
			result.Set(test);
		}

		public void SetBodyPartPos(int body_part, float x, float y, float z, MoveDir dir)
		{
			GameSpriteObject part = null;
			// Indexes outside the list are ignored, so callers may pass any body index.
			if (body_part < 0 || body_part >= body_parts.Count)
				return;
			
			FindObject<GameSpriteObject>(body_parts[body_part], ref part);
			
			if (part != null)
			{
				part.mat.x = x;
				part.mat.y = y;
				part.mat.z = z;
				
				switch (dir)
				{
				case MoveDir.Left:
					part.image.Set(9, 0, true, false);			
					break;				
				case MoveDir.Right:
					part.image.Set(9, 0, false, false);
					break;								
				case MoveDir.Up:
					part.image.Set(13, 0, false, true);
					break;				
				case MoveDir.Down:
					part.image.Set(13, 0, false, false);
					break;			
				}
				
				// tail
				if (body_part == body_parts.Count - 1)
				{
					part.image.colomn -= 1;
				}	
			}
		}
		
		/// <summary>
		/// Lays the body parts half a sprite apart along the turn path from the head, then trims
		/// history that is no longer needed.
		/// </summary>
		public void PlaceBodyPartsFromHistory()
		{			
			// find coordinates for the positions of the segments of the body
			int i;
			
			MoveDir			dir = this.dir;
			
			test.Set(center);
			test.Floor();
			
			float spritesheet_width = map.spritesheet_asset.sprite_width;
			float spritesheet_height = map.spritesheet_asset.sprite_height;
			
			float part_distance = spritesheet_asset.half_sprite_width;
			
			float distance_from_last = part_distance;
			
			int body_index = 0;		
			
			for (i = 0; i < turn_history.Count; i++)
			{
				iVec2 	ivec = turn_history[i];
				
				test2.x = spritesheet_width * (float)(ivec.x + 0.5f);
				test2.y = spritesheet_height * (float)(ivec.y + 0.5f);
				
				float deltax = Math.Abs(test.x - test2.x);
				float deltay = Math.Abs(test.y - test2.y);
				
				float dist_from_last = deltax + deltay;
				
				// check if our destination is over this distance, if so, subtract,
				// and go to the next one checking
				
				if (dist_from_last < distance_from_last)
				{
					// to far, go to next segment
					distance_from_last -= dist_from_last;
					test.Set(test2);
				}
				else
				{
					// otherwise, found the two points we want, interp between them and finish
					float percent = distance_from_last/dist_from_last;
					test.x = MathHelpers.LinearInterp(test.x, test2.x, percent);
					test.y = MathHelpers.LinearInterp(test.y, test2.y, percent);			
					// Each later segment sits 0.1 lower in z, so nearer segments draw on top of
					// those behind.
					test.z = this.mat.z - (body_index + 1)*0.1f;// figure out height off base
					
	 				// calculate and set dir
					if (test.x > test2.x)
					{
						// going left
						dir = MoveDir.Right;
					}
					if (test.x < test2.x)
					{
						// going right
						dir = MoveDir.Left;
					}					
					if (test.y > test2.y)
					{
						// going down
						dir = MoveDir.Up;
					}					
					if (test.y < test2.y)
					{
						// going up
						dir = MoveDir.Down;
					}					
	
					SetBodyPartPos(body_index, test.x, test.y, test.z, dir);
					
					// Staying on the same leg lets more segments be placed before moving to the
					// next turn point.
					i--;
					body_index++;
					distance_from_last = part_distance;
					
					if (body_index >= body_parts.Count)
					{					
						break;
					}
				}				
			}
			
			if (body_index < body_parts.Count)
			{
				// we might not have full body parts yet, put the remaining body parts at the start of the snake
				for (; body_index < body_parts.Count; body_index++)
				{
					SetBodyPartPos(body_index, test.x, test.y, test.z, dir);
				}
			}
			
			// since we might be using less than the full history anymore, remove the remaining turn history
			i += 2;	// keep a couple for insurance or something
			if (i < turn_history.Count)
			{
				turn_history.RemoveRange(i, turn_history.Count - i);
			}
		}
		
		public void UpdateBodyParts()
		{
			// Segments are created once, on the first update, with the count taken from the player
			// record.
			if (body_parts.Count == 0)
			{
				// need to create our body parts
				PlayerRecord player = Game.GetPlayerRecord(0);
				
				int body_part_count = player.snake_parts;			
				
				GameObject actor;
				
				int i;
				
				for (i = 0; i < body_part_count; i++)
				{
					Scene.CreateSceneActor("snake_part", out actor);
					
					body_parts.Add(actor.id);
				}		
			}	
			
			// this is a horrible horrible solution, but torch needs to be at top
			mat.z = 30f;					
			PlaceBodyPartsFromHistory();
			mat.z = 32f;
		}	
	}
}
