/*
 * Script commands for on-screen text. text_set_ui rebuilds the parent TextObject's text from the
 * first argument: the score line with lives, the best local score, the version line or the rescue
 * bonus. award_rescue_bonus adds the rescue bonus to the player's score and plays a sound.
 * text_debug shows debug counters or a tick value only while a debug button is held. Every command
 * returns NextInstruction, so none of them stalls the script.
 */
using System;

using aldeTor.Scripting;
using aldeTor.GameObjects;
using aldeTor;
using aldeTor.Helpers;

using Input = Sce.PlayStation.Core.Input;

using GamePlay;

using Highscores;

namespace aldeTor.Scripting
{
    public class UIScriptEngine : GameScriptEngine 
    {
        /// <summary>
        /// Does nothing when there are no arguments or the parent object is not a TextObject.
        /// Otherwise it reads player record 0.
        /// </summary>
        public eScriptReturnCode text_set_ui(	ScriptInstructionState instruction_state, 
													ref uint elapsed_time, 
													string[] args )
        {
            TextObject obj_ptr = null;

            if (args.GetLength(0) < 1)
                return eScriptReturnCode.NextInstruction;

            if (this.parent_object == null || (!(this.parent_object is TextObject)))
                return eScriptReturnCode.NextInstruction;

            obj_ptr = (TextObject)this.parent_object;

            PlayerRecord this_player = Game.GetPlayerRecord(0);

            // Cleared first, so each call rebuilds the text rather than appending to the previous
            // frame's.
            obj_ptr.text = "";

            if (args[0].Equals("score"))
            {
                obj_ptr.text += PowerUpObject.GetIconString( this_player.current_powerup );

                // Every mode except AdventureMix, including any mode not listed, shows the money
                // score; AdventureMix shows quest progress instead.
                switch (this_player.play_mode)
                {
                    default:
                    case PlayMode.WeakSauce:
                    case PlayMode.ActionRecipe:
                    case PlayMode.RescueRelish:
                    case PlayMode.DarkRoast:
                    case PlayMode.SoulSuccor:
                    case PlayMode.BossBlend:
                    case PlayMode.MaximaMash:
                    case PlayMode.Practice:
                        obj_ptr.text += "$" + this_player.score.ToString();
                        break;

                    case PlayMode.AdventureMix:
                        obj_ptr.text += "QUEST: ";
                        string quest_progress;
                        this_player.quest.MakeProgressString( "  ", out quest_progress );
                        obj_ptr.text += quest_progress;
                        break;
                }

                if (this_player.keys > 0)
                    obj_ptr.text += "*";

                obj_ptr.text += "\n ";
                // One glyph is drawn per life beyond the current one, so 3 lives draws 2 and 1
                // life draws none.
                if (this_player.lives > 0)
                {
                    for (uint i = 0; i < this_player.lives-1; i++)
                    {
                        // The glyph depends on the character index: 10 gives '_', 9 gives '@', 0–3
                        // give '[' plus the index (2 gives ']'), and any other index gives '{'
                        // plus (index - 4), so 5 gives '|'.
                        if (this_player.character == 10)
                        {
                            obj_ptr.text += "_";
                        }
                        else if (this_player.character == 9)
                        {
                            obj_ptr.text += "@";
                        }
                        else if (this_player.character < 4)
                        {
                            obj_ptr.text += (char)('[' + this_player.character);
                        }
                        else
                        {
                            obj_ptr.text += (char)('{' + (this_player.character - 4));
                        }
                    }
                }
            }

            if (args[0].Equals("high_score"))
            {
                int local_highscore;
                string local_name;
                HighscoreTable the_table = null;

                // The player's own score is labelled HIGH when the table is empty or the score
                // beats rank 0; otherwise the top name (upper-cased) and score are shown.
                if (Game.highscore_mgr.GetHighscoreTable(this_player.play_mode, false, out the_table))
                {
                    if (!the_table.GetScoreByRank(0, out local_highscore, out local_name) ||
                         this_player.score > local_highscore)
                    {
                        obj_ptr.text += "HIGH $" + this_player.score.ToString() + "\n";
                    }
                    else
                    {
                        obj_ptr.text += local_name.ToUpper() + " $" + local_highscore.ToString() + "\n";
                    }

                }

                // Assigns instead of appending, so in AdventureMix the quest points replace the
                // high score line.
                if (this_player.play_mode == PlayMode.AdventureMix)
                {
                    obj_ptr.text = "QP " + this_player.quest_points.ToString();
                }
            }

            if (args[0].Equals("version"))
            {
                obj_ptr.text += "Instant Dungeon! " + Game.version + " Copyright(\u00A9) 2014-2015 Pat Sample ";
            }

            // Also assigns, discarding any text built by earlier branches.
            if (args[0].Equals("rescue_bonus"))
            {
                obj_ptr.text = "RESCUE BONUS: $" + this_player.rescue_relish_rescue_bonus.ToString();
            }

            return eScriptReturnCode.NextInstruction;
        }

        /// <summary>
        /// Adds the bonus without clearing it, so each call adds the full bonus again.
        /// </summary>
        public eScriptReturnCode award_rescue_bonus(ScriptInstructionState instruction_state,
                                                    ref uint elapsed_time,
                                                    string[] args )
        {
            PlayerRecord this_player = Game.GetPlayerRecord(0);

            this_player.score += this_player.rescue_relish_rescue_bonus;

            Engine.sound.SoundPlay(2u, "pickup_treasure", (int)0, Game.save_data.sfx_volume, 0, false);

            return eScriptReturnCode.NextInstruction;
        }


        /// <summary>
        /// Blanks the text unless joystick 0 button 4 or the keyboard Right key is held.
        /// </summary>
        public eScriptReturnCode text_debug(	ScriptInstructionState instruction_state, 
													ref uint elapsed_time, 
													string[] args )
        {
            TextObject obj_ptr = null;

            if (args.GetLength(0) < 1)
                return eScriptReturnCode.NextInstruction;

            if (this.parent_object == null || (!(this.parent_object is TextObject)))
                return eScriptReturnCode.NextInstruction;

            obj_ptr = (TextObject)this.parent_object;

            if (!(Engine.input.hw_input.joysticks[0].buttons[4].held > 0 ||
                Engine.input.hw_input.keyboard.keys[(uint)Input.KeyCode.Right].held > 0 ))
            {
                obj_ptr.text = "";
                return eScriptReturnCode.NextInstruction;
            }

            if(args[0].Equals("loop_delta"))
            {
                obj_ptr.text = "";
                Engine.GetDebugCounters( ref obj_ptr.text );
            }

            if (args[0].Equals("fps"))
            {
                // Integer division of the elapsed ticks by ticks_per_update; the fraction is
                // dropped.
                obj_ptr.text = (elapsed_time / Constants.ticks_per_update).ToString();
            }

            return eScriptReturnCode.NextInstruction;
        }
    }
}
