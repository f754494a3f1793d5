/*
 * Runs a maze worm monster as a state machine of AboveGround, Tunneling, Underground and Emerging.
 * Loop advances state_time, dispatches to the current state's method, and refreshes the matrix and
 * collision box. It then calls UpdateBodyParts, which spawns the body sprites and their lights
 * once and either hides them or lays them along the trail. The trail is turn_history, the tile
 * coordinates of the head's turns with the newest first: EmergeStart resets it to the emergence
 * tile, Worm inserts a tile on each turn, and PlaceBodyPartsFromHistory walks it from the head to
 * space the parts and trims entries the tail no longer reaches. Tunneling starts when the worm
 * strays far from the player and ends with the worm reappearing beside the map center.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using GamePlay;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;


namespace aldeTor.GameObjects
{
    public class WormObject : MonsterObject
    {
        /// <summary>
        /// Newest first; each entry is a tile whose center the body path bends through.
        /// </summary>
        public List<iVec2> turn_history;
        /// <summary>
        /// Object ids of the body sprites, spawned in UpdateBodyParts; index 0 is nearest the head
        /// and the last entry is drawn as the tail.
        /// </summary>
        public List<uint> body_parts;
        
        /// <summary>
        /// Thresholds compared with state_time: underground_time before emerging, and
        /// aboveground_time before a turn may start tunneling.
        /// </summary>
        public uint underground_time, aboveground_time;
        WormState state;
        /// <summary>
        /// Reset by TunnelStart, EmergeStart and the end of EmergeLoop, but not by
        /// UndergroundStart, so the underground wait counts from the start of tunneling.
        /// </summary>
        uint state_time;
        /// <summary>
        /// How far the head has gone into the hole, state_time * speed; PlaceBodyPartsFromHistory
        /// shortens the visible body by this much.
        /// </summary>
        float tunnel_dist;
        /// <summary>
        /// Trail distance between part centers, measured as |dx| + |dy| in world units.
        /// </summary>
        float body_part_spacing;

        public WormObject()
        {
            turn_history = new List<iVec2>();
            body_parts = new List<uint>();

            body_part_spacing = 10;

            underground_time = 500;
            aboveground_time = 500;

            state = WormState.AboveGround;
        }

        public override void Loop(uint time_delta)
        {
            if( updates == 0 )
            {
                // On the first update, stops sounds on the channels selected by this mask.
                Engine.sound.SoundStopByChannelMask(1015808u);
            }

            base.Loop(time_delta);

            // A dead worm only turns its collision off; the body parts keep their last placement.
            if( is_dead )
            {
                colbox.active = false;
                return;
            }

            // While paused, neither the state machine nor body placement advances.
            if (Engine.triggers.CheckTrigger("paused"))
                return;

            PlayerRecord prec = Game.GetPlayerRecord(0);
            // Speed is read from the player record every frame, so a change to worm_speed applies
            // at once.
            speed = prec.worm_speed;

            state_time += time_delta;
            switch( state )
            {
                case WormState.AboveGround:
                    Worm(time_delta);
                    break;

                case WormState.Emerging:
                    EmergeLoop(time_delta);
                    break;

                case WormState.Tunneling:
                    TunnelLoop(time_delta);
                    break;

                case WormState.Underground:
                    UndergroundLoop(time_delta);
                    break;
            }

            // Body placement comes after the state step so the parts follow this frame's head
            // position.
            UpdateObjMatrix();
            colbox.UpdateRect();

            UpdateBodyParts();
        }

        public void UndergroundStart()
        {
            state = WormState.Underground;
        }

        /// <summary>
        /// Underground, the head cannot collide; once state_time passes underground_time, the worm
        /// emerges.
        /// </summary>
        public void UndergroundLoop(uint time_delta)
        {
            hide = false;
            if( colbox != null )
                colbox.active = false;


            if( state_time > underground_time )
                EmergeStart();
        }

        /// <summary>
        /// Picks the burrowing animation for the travel direction: Up and Down share one animation
        /// with Down flipped vertically, and Left and Right share another with Right flipped
        /// horizontally. A hole is left at the head's spot.
        /// </summary>
        public void TunnelStart()
        {
            state = WormState.Tunneling;
            state_time = 0;
            tunnel_dist = 0;

            image.flip_x = false;
            image.flip_y = false;

            switch( dir )
            {
                case MoveDir.Down:
                    SetAnim("worm_emerge_down", true, true);
                    image.flip_y = true;
                    break;

                case MoveDir.Up:
                    SetAnim("worm_emerge_down", true, true);
                    break;

                case MoveDir.Left:
                    SetAnim("worm_emerge_right", true, true);
                    break;

                case MoveDir.Right:
                    SetAnim("worm_emerge_right", true, true);
                    image.flip_x = true;
                    break;
            }

            SpawnDirtHole();
        }
        public void TunnelLoop(uint time_delta)
        {
            // Example: 8 parts at spacing 10 give a body length of 80, so at speed 0.1 the worm
            // goes underground once state_time exceeds 800.
            tunnel_dist = (float)state_time * speed;

            if( tunnel_dist > body_parts.Count * body_part_spacing )
            {
                UndergroundStart();
            }
        }

        public void SpawnDirtHole()
        {
            GameObject go = null;

            // If the actor cannot be created, no hole is placed.
            if( !Scene.CreateSceneActor("dirt_hole", out go) )
                return;

            SpriteObject sprite = (SpriteObject)go;
                sprite.mat.Trans(mat.x, mat.y, 0);
        }

        /// <summary>
        /// Spawns one dirt cloud at the head, raised to z 35, nudged on x and y by Rand(-1, 1), and
        /// mirrored at random.
        /// </summary>
        public void SpawnDirtCloud()
        {
            GameObject go = null;
            int emit = 1;
            SpriteObject sprite = null;

            for( int i = 0; i < emit; i++ )
            {
                if( !Scene.CreateSceneActor("dirt_cloud", out go) )
                    return;

                sprite = (SpriteObject)go;
                sprite.mat.Trans(mat.x, mat.y, 35);

                sprite.mat.y += Engine.random.Rand(-1, 1);
                sprite.mat.x += Engine.random.Rand(-1, 1);
                sprite.image.flip_x = Engine.random.CoinFlip();
            }
        }

        /// <summary>
        /// Mirrors the tile into the quadrant nearest the origin, lowers even coordinates to the
        /// odd value below, and returns the smaller of the two. Example: on a 21 by 15 map, tile
        /// (16, 3) mirrors x to 21 - 16 = 5; both values are odd, so the result is 3.
        /// </summary>
        private int GetMazeCircle(int map_x, int map_y)
        {
            int d;
            int middle_x = map.tilemap_asset.map.width / 2;
            int middle_y = map.tilemap_asset.map.height / 2;


            // Row 0 is raised to 1 first, so the parity step yields 1 instead of -1.
            if( map_y < 1 )
                map_y = 1;

            if( map_x > middle_x )
                map_x = map.tilemap_asset.map.width - map_x;
            if( map_y > middle_y )
                map_y = map.tilemap_asset.map.height - map_y;


            // For an even value, v % 2 is 0 and 1 is subtracted; odd values are left unchanged.
            map_x -= 1 - map_x % 2;
            map_y -= 1 - map_y % 2;


            d = Math.Min(map_x, map_y);

            return d;
        }

        /// <summary>
        /// Places the head next to the map center on the side toward the player. The larger offset
        /// picks the axis, and ties go to the vertical branch. Example: on a 21 by 15 map the
        /// center is (10, 7); a player at (15, 8) has offsets 5 and 1, so the head appears at (12,
        /// 7).
        /// </summary>
        public void EmergeStart()
        {
            state = WormState.Emerging;
            state_time = 0;

            PlayerRecord prec = Game.GetPlayerRecord(0);

            int map_x = prec.player_map_pos.x;
            int map_y = prec.player_map_pos.y;
            int d = GetMazeCircle(map_x, map_y);


            map_x = d;
            map_y = d;

            int player_x = map.tilemap_asset.map.width / 2;
            int player_y = map.tilemap_asset.map.height / 2;

            int offset_x = prec.player_map_pos.x - player_x;
            int offset_y = prec.player_map_pos.y - player_y;

            if( Math.Abs(offset_x) > Math.Abs(offset_y) )
            {
                if( offset_x > 0 )
                {
                    map_x = player_x + 2;
                    map_y = player_y + 0;
                }
                else
                {
                    map_x = player_x - 2;
                    map_y = player_y + 0;
                }
            }
            else
            {
                if( offset_y > 0 )
                {
                    map_x = player_x + 0;
                    map_y = player_y + 1;
                }
                else
                {
                    map_x = player_x + 0;
                    map_y = player_y - 1;
                }
            }

            
            // Tile to world conversion: a tile's center is (tile + 0.5) times the sprite size.
            mat.x = (map_x + 0.5f) * map.spritesheet_asset.sprite_width;
            mat.y = (map_y + 0.5f) * map.spritesheet_asset.sprite_height;
            mat.z = 5;

            // The trail restarts as a single entry at the emergence tile, so earlier turns are
            // dropped and the body starts collapsed there.
            turn_history.Clear();

            last_turn_map_pos.Set(map_x, map_y);
            turn_history.Insert(0, last_turn_map_pos.Clone());

            image.flip_x = false;
            image.flip_y = false;

            SetAnim("worm_head_emerge", false, true);
            // Dir_Count makes Worm skip movement on its first frame and treat that frame as a
            // turn, which picks a real direction.
            dir = MoveDir.Dir_Count;


            SpawnDirtHole();
            SpawnDirtCloud();
        }
        /// <summary>
        /// Ends when the first child animation reports done, or after 500 state_time units if there
        /// is no such child, and then switches to AboveGround.
        /// </summary>
        private void EmergeLoop(uint time_delta)
        {
            hide = false;
            if( colbox != null )
                colbox.active = false;


            bool done = false;

            AnimationObject anim = null;
            FindKid(0, ref anim);
            if( anim != null )
                done = anim.done;
            else
            {
                if( state_time > 500 )
                    done = true;
            }


            if( !done )
                return;

            
            state = WormState.AboveGround;
            state_time = 0;
        }

        /// <summary>
        /// Moves the head along dir and snaps it to a tile center when it reaches one. At such a
        /// turn point it either starts tunneling or picks the next direction from the open
        /// neighbors, favoring moves that bring it closer to the player. Nothing happens until the
        /// worm is placed and has a map.
        /// </summary>
        public void Worm(uint time_delta)
        {
            if( !placed )
                return;

            if( map == null )
                return;



            hide = false;
            if( colbox != null )
                colbox.active = true;


            mat.z = 30;

            int tile_x;   // tile position
            int tile_y;
            // Tile coordinates are taken before this frame's move; xx and yy below are offsets
            // from that tile's corner.
            map.GetMapCoords(center, out tile_x, out tile_y);

            float xx, yy;
            bool turn = false;

            switch( dir )
            {
                case MoveDir.Left:
                    {
                        // World y grows for Up and shrinks for Down, matching the tile_y + 1 and
                        // tile_y - 1 neighbor checks below.
                        mat.x -= time_delta * speed;
                    } break;

                case MoveDir.Right:
                    {
                        mat.x += time_delta * speed;
                    } break;

                case MoveDir.Down:
                    {
                        mat.y -= time_delta * speed;
                    } break;

                case MoveDir.Up:
                    {
                        mat.y += time_delta * speed;
                    } break;
            }


            xx = mat.x - tile_x * map.spritesheet_asset.sprite_width;
            yy = mat.y - tile_y * map.spritesheet_asset.sprite_height;

            // Snapping happens only on a tile other than the last turn tile, so the worm does not
            // turn twice on one tile. The tolerance is speed * 16: at speed 0.1, the head snaps
            // once it is within 1.6 units of the center on both axes.
            if( tile_x != last_turn_map_pos.x ||
                tile_y != last_turn_map_pos.y )
            {
                float f_dist = speed * 16;
                if( Math.Abs(map.spritesheet_asset.half_sprite_width - xx) <= f_dist &&
                    Math.Abs(map.spritesheet_asset.half_sprite_height - yy) <= f_dist )
                {
                    turn = true;

                    mat.x -= xx;
                    mat.x += map.spritesheet_asset.half_sprite_width;

                    mat.y -= yy;
                    mat.y += map.spritesheet_asset.half_sprite_height;
                }
            }


            // With zero margins, all four limits are the tile center, so a blocked head stops
            // exactly at the center.
            float left  = map.spritesheet_asset.sprite_width / 2 - 0;
            float right = map.spritesheet_asset.sprite_width / 2 + 0;
            float bot   = map.spritesheet_asset.sprite_height / 2 - 0;
            float top   = map.spritesheet_asset.sprite_height / 2 + 0;

            TileProperties props = null;
            switch( dir )
            {
                // No direction yet, as after EmergeStart: force a choice.
                case MoveDir.Dir_Count:
                    turn = true;
                    break;

                case MoveDir.Left:
                    {
                        map.GetTileProps(tile_x - 1, tile_y, out props);
                        // The neighbor blocks motion or lies in the outer border ring, so once the
                        // head passes the center it is pulled back to the center and turns.
                        if( props.block_motion ||
                            tile_x <= 1 )
                        {
                            if( xx < left )
                            {
                                mat.x -= xx;
                                mat.x += left;
                                turn = true;
                            }
                        }
                    }
                    break;

                case MoveDir.Right:
                    {
                        map.GetTileProps(tile_x + 1, tile_y, out props);
                        if( props.block_motion ||
                            tile_x >= map.tilemap_asset.map.width - 2 )
                        {
                            if( xx > right )
                            {
                                mat.x -= xx;
                                mat.x += right;
                                turn = true;
                            }
                        }
                    }
                    break;

                case MoveDir.Down:
                    {
                        map.GetTileProps(tile_x, tile_y - 1, out props);
                        if( props.block_motion ||
                            tile_y <= 1 )
                        {
                            if( yy < bot )
                            {
                                mat.y -= yy;
                                mat.y += bot;
                                turn = true;
                            }
                        }

                    }
                    break;

                case MoveDir.Up:
                    {
                        map.GetTileProps(tile_x, tile_y + 1, out props);
                        if( props.block_motion ||
                            tile_y >= map.tilemap_asset.map.height - 2 )
                        {
                            if( yy > top )
                            {
                                mat.y -= yy;
                                mat.y += top;
                                turn = true;
                            }
                        }
                    }
                    break;
            }

          

            
            if( turn )
            {
                // Each turn records its tile at the front of the trail for the body to follow.
                last_turn_map_pos.Set(tile_x, tile_y);
                turn_history.Insert(0, last_turn_map_pos.Clone());


                // After aboveground_time, compares Manhattan distances. If the worm is more than 3
                // tiles farther from the player than the player is from the tile one past the
                // center, the worm tunnels away. Example: worm 12 tiles away and player 8 from
                // that tile; 12 > 11, so it tunnels.
                if( state_time > aboveground_time )
                {
                    PlayerRecord prec = Game.GetPlayerRecord(0);

                    int player_x = map.tilemap_asset.map.width / 2 + 1;
                    int player_y = map.tilemap_asset.map.height / 2 + 1;
                    int offset_worm = Math.Abs(prec.player_map_pos.x - tile_x) + Math.Abs(prec.player_map_pos.y - tile_y);
                    int player_to_goal = Math.Abs(prec.player_map_pos.x - player_x) + Math.Abs(prec.player_map_pos.y - player_y);

                    if( offset_worm > player_to_goal + 3 )
                    {
                        TunnelStart();
                        return;
                    }
                }
               

                // clear out available buffer
                available_dirs_count = 0;

                // left?
                if( dir != MoveDir.Right &&
                    tile_x > 1 )
                {
                    // Candidates exclude reversing the current dir and the border column and row,
                    // and each candidate tile must not block motion.
                    map.GetTileProps(tile_x - 1, tile_y, out props);
                    if( !props.block_motion )
                    {
                        available_dirs[available_dirs_count] = MoveDir.Left;
                        available_dirs_count++;
                    }
                }


                // right?
                if( dir != MoveDir.Left &&
                    tile_x < map.tilemap_asset.map.width - 2 )
                {
                    map.GetTileProps(tile_x + 1, tile_y, out props);
                    if( !props.block_motion )
                    {
                        available_dirs[available_dirs_count] = MoveDir.Right;
                        available_dirs_count++;
                    }
                }


                // down?
                if( dir != MoveDir.Up &&
                    tile_y > 1 )
                {
                    map.GetTileProps(tile_x, tile_y - 1, out props);
                    if( !props.block_motion )
                    {
                        available_dirs[available_dirs_count] = MoveDir.Down;
                        available_dirs_count++;
                    }
                }

                // up!
                if( dir != MoveDir.Down &&
                    tile_y < map.tilemap_asset.map.height - 2 )
                {
                    map.GetTileProps(tile_x, tile_y + 1, out props);
                    if( !props.block_motion )
                    {
                        available_dirs[available_dirs_count] = MoveDir.Up;
                        available_dirs_count++;
                    }
                }


                // Dead end: reverse. If dir is Dir_Count, none of these cases match and it stays
                // unset.
                if( available_dirs_count == 0 )
                {
                    switch( dir )
                    {
                        case MoveDir.Left:  dir = MoveDir.Right; break;
                        case MoveDir.Right: dir = MoveDir.Left; break;
                        case MoveDir.Down: dir = MoveDir.Up; break;
                        case MoveDir.Up: dir = MoveDir.Down; break;
                    }
                }
                else if( available_dirs_count == 1 )
                {
                    // One exit, so take it.
                    dir = available_dirs[0];
                }
                else
                {
                    // the closer, the better the worm will do the logic path
                    dir = MoveDir.Dir_Count;

                    // Several exits: the scan keeps the first exit that closes distance to the
                    // player on its axis. The coin flip decides whether available_dirs is scanned
                    // from the front or the back, so when two exits both approach the player,
                    // either can win. Example: with the player at (5, 9), the worm at (8, 4), and
                    // Left and Up open, both qualify and the scan order decides.
                    PlayerRecord prec = Game.GetPlayerRecord(0);

                    int map_x = prec.player_map_pos.x;
                    int map_y = prec.player_map_pos.y;

                    if (Engine.random.CoinFlip())
                    {
                        // left to right bias
                        for (int i = 0; i < available_dirs_count && dir == MoveDir.Dir_Count; i++)
                        {
                            if (available_dirs[i] == MoveDir.Down && tile_y > map_y)
                                dir = available_dirs[i];
                            if (available_dirs[i] == MoveDir.Up && tile_y < map_y)
                                dir = available_dirs[i];
                            if (available_dirs[i] == MoveDir.Left && tile_x > map_x)
                                dir = available_dirs[i];
                            if (available_dirs[i] == MoveDir.Right && tile_x < map_x)
                                dir = available_dirs[i];
                        }
                    }
                    else
                    {
                        // right to left bias
                        for (int i = available_dirs_count-1; i >= 0 && dir == MoveDir.Dir_Count; i--)
                        {
                            if (available_dirs[i] == MoveDir.Down && tile_y > map_y)
                                dir = available_dirs[i];
                            if (available_dirs[i] == MoveDir.Up && tile_y < map_y)
                                dir = available_dirs[i];
                            if (available_dirs[i] == MoveDir.Left && tile_x > map_x)
                                dir = available_dirs[i];
                            if (available_dirs[i] == MoveDir.Right && tile_x < map_x)
                                dir = available_dirs[i];
                        }
                    }


                    // No exit approaches the player, so one is picked at random.
                    if( dir == MoveDir.Dir_Count )
                    {
                        int n = Engine.random.RandSmall(0, available_dirs_count);
                        dir = available_dirs[n];
                    }
                }
            }

            // The head sprite follows dir: horizontal moves share one animation, flipped for Left,
            // and vertical moves share another, flipped for Up.
            switch( dir )
            {
                case MoveDir.Left:
                    {
                        image.flip_x = true;
                        image.flip_y = false;
                        SetAnim("worm_head_right", true, false);
                    } break;

                case MoveDir.Right:
                    {
                        image.flip_x = false;
                        image.flip_y = false;
                        SetAnim("worm_head_right", true, false);
                    } break;

                case MoveDir.Up:
                    {
                        image.flip_x = false;
                        image.flip_y = true;
                        SetAnim("worm_head_down", true, false);
                    } break;

                case MoveDir.Down:
                    {
                        image.flip_x = false;
                        image.flip_y = false;
                        SetAnim("worm_head_down", true, false);
                    } break;
            }
        }



        /// <summary>
        /// Walks dist along the trail from the floored head center through successive tile centers
        /// in |dx| + |dy| steps, and interpolates inside the step where dist runs out. If the trail
        /// ends first, the result is the last tile center, or the head if the trail is empty. Works
        /// in the fields test and test2 before copying to result.
        /// </summary>
        public void GetCoordsFromHistory(float dist, Vec3 result)
        {
            test.Set(center);
            test.Floor();

            int i;
            
            float sprite_width  = map.spritesheet_asset.sprite_width;
            float sprite_height = map.spritesheet_asset.sprite_height;

            for( i = 0; i < turn_history.Count; i++ )
            {
                iVec2 now = turn_history[i];

                   test2.x = sprite_width  * (now.x + 0.5f);
                   test2.y = sprite_height * (now.y + 0.5f);

                float xx = Math.Abs(test.x - test2.x);
                float yy = Math.Abs(test.y - test2.y);
                float total = xx+yy;

                    if( total < dist )
                {
                    dist -= total;
                    test.Set(test2);
                }
                else
                {
                    float p = dist / total;

                    test.x = MathHelpers.LinearInterp(test.x, test2.x, p);
                    test.y = MathHelpers.LinearInterp(test.y, test2.y, p);

                    break;
                }
            }


            result.Set(test);
        }

        /// <summary>
        /// Sets part i's position and frame; out-of-range indexes and missing objects are ignored.
        /// flip_x stays false, so only the Left and Up cases mirror the sprite.
        /// </summary>
        public void SetBodyPartPos(int i, float x, float y, float z, MoveDir dir, bool hide)
        {
            GameSpriteObject spriteObj = null;

            if( i < 0 || i >= body_parts.Count )
                return;

            bool flip_x = false;
            
            GameObject.FindObject(body_parts[i], ref spriteObj);
            if( spriteObj == null )
                return;

                spriteObj.mat.x = x;
                spriteObj.mat.y = y;
                spriteObj.mat.z = z;

                switch( dir )
                {
                    case MoveDir.Left:  spriteObj.image.Set(9,  3, true,  flip_x); break;
                    case MoveDir.Right: spriteObj.image.Set(9,  3, false, flip_x); break;
                    case MoveDir.Up:    spriteObj.image.Set(13, 3, flip_x, true);  break;
                    case MoveDir.Down:  spriteObj.image.Set(13, 3, flip_x, false); break;
                }

            if( i == body_parts.Count-1 )
            {
                // The last part uses the frame one colomn back, so the tail differs from the rest.
                spriteObj.image.colomn--;
            }

            if( hide )
                HideBodyPart(i);
            else
                ShowBodyPart(i);
        }

        /// <summary>
        /// Starts at the floored head center; remaining is the trail distance still to cover before
        /// the next part. Segments shorter than that are consumed whole. Otherwise the part is
        /// placed by interpolating along the segment, and remaining resets to body_part_spacing.
        /// Each part is drawn 0.1 further back in z than the one before it and faces the way it
        /// travels toward the head.
        /// </summary>
        public void PlaceBodyPartsFromHistory()
        {
            MoveDir cur_dir = dir;

            test.Set(center);
            test.Floor();

            int i;

            float part_space = body_part_spacing;
            float sprite_width  = map.spritesheet_asset.sprite_width;
            float sprite_height = map.spritesheet_asset.sprite_height;

            float xx, yy, total, pp;
            float remaining = part_space;
            int part_count = 0;

            float tunnel_remaining = part_space;
            bool is_tunneling = false;

            if( state == WormState.Tunneling )
                is_tunneling = true;
            

            // While tunneling, the first tunnel_dist of the trail is removed before parts are
            // placed, which pulls parts into the hole. Example: with spacing 10 and tunnel_dist
            // 25, the first two parts get remaining 0 and sit on the head's spot, the third gets 5
            // (10 minus the last 5 of the tunnel), and later parts are 10 apart.
            if( is_tunneling )
            {
                tunnel_remaining = tunnel_dist;

                if( remaining > tunnel_remaining )
                {
                    remaining -= tunnel_remaining;
                    tunnel_remaining = 0;
                }
                else
                {
                    tunnel_remaining -= remaining;
                    remaining = 0;
                }
            }


            for( i = 0; i < turn_history.Count; i++ )
            {
                iVec2 now = turn_history[i];

                   test2.x = sprite_width  * (now.x + 0.5f);
                   test2.y = sprite_height * (now.y + 0.5f);

                      xx = Math.Abs(test.x - test2.x);
                      yy = Math.Abs(test.y - test2.y);
                   total = xx+yy;

                // A zero-length segment, from a repeated point, is consumed whole rather than used
                // as a divisor.
                if( total < remaining || total <= 0 )
                {
                    remaining -= total;
                    test.Set(test2);
                }
               else
                {
                    pp = remaining / total;

                    test.x = MathHelpers.LinearInterp(test.x, test2.x, pp);
                    test.y = MathHelpers.LinearInterp(test.y, test2.y, pp);


                    test.z = mat.z - (part_count + 1) * 0.1f;


                    // test2 is the older point, so a part to its right is moving Right toward the
                    // head; the y checks run last and override the x result.
                    if( test.x > test2.x )
                        cur_dir = MoveDir.Right;

                    if( test.x < test2.x )
                        cur_dir = MoveDir.Left;

                    if( test.y > test2.y )
                        cur_dir = MoveDir.Up;

                    if( test.y < test2.y )
                        cur_dir = MoveDir.Down;
                    
                    bool hide = false;
                    // A part at distance 0 on one of the first two segments sits on the head or
                    // the hole and is hidden.
                    if( i <= 1 &&
                        pp == 0 )
                        hide = true;
                    
                    SetBodyPartPos(part_count, test.x, test.y, test.z, cur_dir, hide);


                    // Re-examines the same trail entry from the new point, since several parts can
                    // fall on one segment.
                    i--;
                    part_count++;
                    remaining = part_space;
                    if( is_tunneling )
                    {
                        if( remaining > tunnel_remaining )
                        {
                            remaining -= tunnel_remaining;
                            tunnel_remaining = 0;
                        }
                        else
                        {
                            tunnel_remaining -= remaining;
                            remaining = 0;
                        }
                    }

                    if( part_count >= body_parts.Count )
                        break;
                }
            }

            // If the trail runs out, the leftover parts stack on the last point; the first of them
            // stays visible and the rest are hidden.
            if( part_count < body_parts.Count )
            {
                int zero_part = part_count;

                while( part_count < body_parts.Count )
                {
                    bool hide = true;
                    if( part_count == zero_part ) hide = false;

                    test.z = mat.z - (part_count+1) * 0.1f;
                    SetBodyPartPos(part_count, test.x, test.y, test.z, cur_dir, hide);
                    part_count++;
                }
            }

            // After a break, i is one before the segment where the last part was placed, so i + 2
            // keeps that segment's endpoint and drops older entries. If the loop ran off the end
            // of the trail, i + 2 is past Count and nothing is removed.
            i+=2;
            if (0 <= i && i < turn_history.Count)
                turn_history.RemoveRange(i, turn_history.Count - i);
        }

        /// <summary>
        /// Hides part i, turns off its collision, and switches off the point light linked through
        /// light_id if that light exists.
        /// </summary>
        public void HideBodyPart(int i)
        {
            GameSpriteObject spriteObj = null;

            GameObject.FindObject(body_parts[i], ref spriteObj);
            if( spriteObj == null )
                return;

            spriteObj.hide = true;
            if( spriteObj.colbox != null )
                spriteObj.colbox.active = false;


            GamePointLightObject plight = null;
            if( GameObject.FindObject(spriteObj.light_id, ref plight) )
            {
                plight.off = true;
            }
        }

        /// <summary>
        /// Reverse of HideBodyPart: shows the part, turns its collision on, and switches its linked
        /// light back on.
        /// </summary>
        public void ShowBodyPart(int i)
        {
            GameSpriteObject spriteObj = null;

            GameObject.FindObject(body_parts[i], ref spriteObj);
              spriteObj.hide = false;
             if( spriteObj.colbox != null )
                 spriteObj.colbox.active = true;

            GamePointLightObject plight = null;
            if( GameObject.FindObject(spriteObj.light_id, ref plight) )
            {
                plight.off = false;
            }
        }
        public void HideBodyParts()
        {
            for( int i = 0; i < body_parts.Count; i++ )
            {
                HideBodyPart(i);
            }
        }

        /// <summary>
        /// On the first call with an empty list, spawns prec.worm_parts body sprites, each with a
        /// worm_light linked both ways. The light follows the sprite through game_sprite_id and
        /// attach_to_game_sprite, and the sprite keeps light_id so that hiding and showing it also
        /// switches the light. After that, parts are hidden while underground or emerging and laid
        /// along the trail otherwise.
        /// </summary>
        public void UpdateBodyParts()
        {
            if( body_parts.Count == 0 )
            {
                GameObject go;
                GameObject go_light;
                GamePointLightObject pointLight;

                PlayerRecord prec = Game.GetPlayerRecord(0);


                int num_parts = prec.worm_parts;
                for( int i = 0; i < num_parts; i++ )
                {
                    Scene.CreateSceneActor("worm_part", out go);
                    body_parts.Add(go.id);

                    Scene.CreateSceneActor("worm_light", out go_light);
                    if( go_light != null &&
                        go_light is GamePointLightObject )
                    {
                        pointLight = (GamePointLightObject)go_light;
                        pointLight.game_sprite_id = go.id;
                        pointLight.attach_to_game_sprite = true;
                        ((GameSpriteObject)go).light_id = pointLight.id;
                    }
                }
            }


            switch( state )
            {
                case WormState.Underground:
                case WormState.Emerging:
                    {
                        HideBodyParts();
                    } break;

                case WormState.AboveGround:
                case WormState.Tunneling:
                default:
                    {
                        PlaceBodyPartsFromHistory();
                    } break;
            }
        }
    }
}
