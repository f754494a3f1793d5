/*
 * Three menu screens built on SimpleTextMenuLayoutObject, each driven by a per-frame Loop
 * override: video options, control options, and a scrolling high-score table. Each Loop runs the
 * base loop first and does one-time setup on its first pass. It then returns early when a named
 * active_trigger is not firing. The two options menus keep working values and change them from
 * named Engine.triggers or from left/right presses on the selected item; they clear their triggers
 * at the end of the frame and rewrite value text only when something changed. The score viewer
 * builds row objects from layout templates and scrolls them with a fractional offset plus a top
 * rank, refilling the rows from the high-score manager's tables.
 */
using System;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Imaging;

using GamePlay;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.Render;

namespace aldeTor.GameObjects
{
    /// <summary>
    /// Edits a working copy of the video settings. The values reach Game.video_settings only when
    /// the applychanges trigger fires; if the window mode or size changed, that apply also flags a
    /// restart and presses quit.
    /// </summary>
    public class VideoMenuObject : SimpleTextMenuLayoutObject
    {
        /// <summary>
        /// Snapshot of Game.video_settings taken in the constructor; PushValues compares against it
        /// to decide whether a restart is needed.
        /// </summary>
        private GamePlay.VideoSetttings initial_values;
        /// <summary>
        /// Working copy that the menu edits; it is filled from Game.video_settings on the first
        /// frame and shown by UpdateValueStrings.
        /// </summary>
        private GamePlay.VideoSetttings menu_values;
        /// <summary>
        /// Index into the Display mode list for the resolution currently shown; it starts at the
        /// mode matching the engine's screen size, or 0 if the lookup fails.
        /// </summary>
        int display_mode_index;
        /// <summary>
        /// Highest valid mode index, GetNumModes() - 1; with four modes it is 3.
        /// </summary>
        int max_display_mode;

        public VideoMenuObject()
            : base()
        {
            initial_values = new GamePlay.VideoSetttings();
            menu_values = new GamePlay.VideoSetttings();

            // Looks up the mode matching the engine's current screen size; when the lookup reports
            // false, the index falls back to the first mode.
            if (Display.GetMode((int)Engine.ScreenWidth, (int)Engine.ScreenHeight, out display_mode_index) == false)
            {
                display_mode_index = 0;
            }

            max_display_mode = Display.GetNumModes() - 1;
            // The snapshot is taken only here, so after several applies the restart check still
            // compares against the settings the menu was opened with.
            initial_values.Set(Game.video_settings);
        }

        /// <summary>
        /// Copies the working values into the live settings and saves them. If fullscreen or either
        /// screen dimension differs from the snapshot, it sets restart_on_exit and simulates a
        /// press of the quit input.
        /// </summary>
        private void PushValues()
        {
            Game.video_settings.Set(menu_values);
            Game.video_settings.Save();
            if (initial_values.fullscreen != Game.video_settings.fullscreen
               || initial_values.screen_width != Game.video_settings.screen_width
               || initial_values.screen_height != Game.video_settings.screen_height)
            {
                Game.restart_on_exit = true;
                Engine.input.hw_input.quit.Press();
            }
        }

        /// <summary>
        /// Refreshes the working copy from the live settings, discarding any unapplied edits.
        /// </summary>
        private void PullValues()
        {
            menu_values.Set(Game.video_settings);
        }

        /// <summary>
        /// Writes the three value labels from the working copy; each label is looked up by name and
        /// skipped if the layout has no such child.
        /// </summary>
        private void UpdateValueStrings()
        {
            TextObject text_val = null;

            if (FindKid<TextObject>("fullscreen_val", ref text_val))
            {
                if (menu_values.fullscreen == true)
                {
                    text_val.text = "Fullscreen";
                }
                else
                {
                    text_val.text = "Window";
                }
            }

            if (FindKid<TextObject>("stretch_val", ref text_val))
            {
                if (menu_values.keep_aspect == true)
                {
                    text_val.text = "Keep Aspect";
                }
                else
                {
                    text_val.text = "Fill Screen";
                }
            }

            if (FindKid<TextObject>("resolution_val", ref text_val))
            {
                // A 0x0 size is shown as Default; any other pair prints as width x height, e.g.
                // 1280x720.
                if ((menu_values.screen_width == 0) && (menu_values.screen_height == 0))
                {
                    text_val.text = "Default";
                }
                else
                {
                    text_val.text = menu_values.screen_width.ToString() + "x" + menu_values.screen_height.ToString();
                }
            }
        }

        /// <summary>
        /// Copies the width and height of the mode at display_mode_index into the working copy. It
        /// is called after every index change, so the label and the applied values follow the
        /// index.
        /// </summary>
        private void update_resolution_values()
        {
            DisplayMode mode;
            Display.GetMode(display_mode_index, out mode);
            menu_values.screen_width = mode.width;
            menu_values.screen_height = mode.height;
        }

        /// <summary>
        /// Set whenever a working value changes during a frame, so the labels are rewritten once at
        /// the end of Loop rather than once per change.
        /// </summary>
        private bool update_required = false;

        public override void Loop(uint time_delta)
        {
            // Cleared before the base loop so only this frame's changes count.
            update_required = false;
            base.Loop(time_delta);

            // On the frame where the base counter updates is 1, the working copy is loaded and the
            // labels drawn; later frames keep the user's unapplied edits.
            if (updates == 1)
            {
                PullValues();
                UpdateValueStrings();
            }

            // When an active_trigger is named and CheckTrigger reports it not firing, the rest of
            // the frame is skipped and no input is handled.
            if ((string.IsNullOrEmpty(active_trigger) == false)
            && (Engine.triggers.CheckTrigger(active_trigger) == false))
            {
                return;
            }

            // These trigger-driven toggles run before the arrow-key handling below. The arrow
            // handlers set the same triggers, which are cleared at the end of this frame, so a
            // value changed by an arrow key is never flipped a second time here.
            if (Engine.triggers.CheckTrigger("fullscreen") == true)
            {
                menu_values.fullscreen = !menu_values.fullscreen;
                update_required = true;
            }

            if (Engine.triggers.CheckTrigger("stretch") == true)
            {
                menu_values.keep_aspect = !menu_values.keep_aspect;
                update_required = true;
            }

            if (Engine.triggers.CheckTrigger("resolution") == true)
            {
                // Steps to the next mode and wraps: with four modes (max 3), index 3 becomes (3 +
                // 1) % 4 = 0.
                display_mode_index = (display_mode_index + 1) % (max_display_mode + 1);
                update_resolution_values();
                update_required = true;
            }

            if (Engine.triggers.CheckTrigger("restoredefaults") == true)
            {
                menu_values.Default();
                update_required = true;
            }

            // Left and right presses act on the selected row: row 0 is window mode, 1 is stretch
            // and 2 is resolution.
            var game_input = Engine.input.game_input;
            var player_input = game_input.player_input[0];
            switch (selected_item)
            {
                case 0:
                    // Left forces Window and right forces Fullscreen; a press that would not
                    // change the value does nothing and sets no trigger.
                    if (player_input.left.pressed > 0)
                    {
                        if (menu_values.fullscreen == true)
                        {
                            update_required = true;
                            menu_values.fullscreen = false;
                            Engine.triggers.SetTrigger("fullscreen");
                        }
                    }
                    if (player_input.right.pressed > 0)
                    {
                        if (menu_values.fullscreen == false)
                        {
                            update_required = true;
                            menu_values.fullscreen = true;
                            Engine.triggers.SetTrigger("fullscreen");
                        }
                    }
                    break;
                case 1:
                    // Left selects Fill Screen (keep_aspect false) and right selects Keep Aspect;
                    // as above, only an actual change sets the trigger.
                    if (player_input.left.pressed > 0)
                    {
                        if (menu_values.keep_aspect == true)
                        {
                            update_required = true;
                            menu_values.keep_aspect = false;
                            Engine.triggers.SetTrigger("stretch");
                        }
                    }
                    if (player_input.right.pressed > 0)
                    {
                        if (menu_values.keep_aspect == false)
                        {
                            update_required = true;
                            menu_values.keep_aspect = true;
                            Engine.triggers.SetTrigger("stretch");
                        }
                    }
                    break;
                case 2:
                    if (player_input.left.pressed > 0)
                    {
                        // Moves one mode down or up through StepThruRange, passing 0 and
                        // max_display_mode as the range, then reloads the working size from that
                        // mode.
                        display_mode_index = MathHelpers.StepThruRange(display_mode_index, (-1), 0, max_display_mode);
                        update_required = true;
                        update_resolution_values();
                        Engine.triggers.SetTrigger("resolution");
                    }
                    if (player_input.right.pressed > 0)
                    {
                        display_mode_index = MathHelpers.StepThruRange(display_mode_index, (+1), 0, max_display_mode);
                        update_required = true;
                        update_resolution_values();
                        Engine.triggers.SetTrigger("resolution");
                    }
                    break;
                default:
                    break;
            }

            // Only the applychanges trigger writes the working values to the live settings and to
            // disk.
            if (Engine.triggers.CheckTrigger("applychanges"))
            {
                PushValues();
            }

            Engine.triggers.CheckTrigger("back");

            // The triggers this menu toggles on, and applychanges, are cleared at the end of every
            // frame, so none of them carries into the next frame.
            Engine.triggers.ClearTrigger("brightness");
            Engine.triggers.ClearTrigger("stretch");
            Engine.triggers.ClearTrigger("resolution");
            Engine.triggers.ClearTrigger("fullscreen");
            Engine.triggers.ClearTrigger("restoredefaults");
            Engine.triggers.ClearTrigger("applychanges");

            // Labels are rewritten only when some value changed this frame.
            if (update_required == true)
            {
                UpdateValueStrings();
            }
        }
    }

    /// <summary>
    /// Edits the on-screen border padding and the joystick deadzone. Unlike the video menu, each
    /// change is pushed to save_data and applied at once; the data is written to storage when the
    /// back trigger fires.
    /// </summary>
    public class ControlsMenuObject : SimpleTextMenuLayoutObject
    {
        /// <summary>
        /// Border padding level from 0 to max_border_pad; UpdateValueStrings labels levels 0 to 3
        /// as Disabled, Small, Medium and Large.
        /// </summary>
        private int border_pad = 0;
        private int max_border_pad = 3;

        /// <summary>
        /// The deadzone is stepped between min_deadzone and max_deadzone; the initial 0 is replaced
        /// from save_data on the first frame.
        /// </summary>
        private int min_deadzone = 1;
        private int max_deadzone = 9;
        private int deadzone = 0;

        private bool update_required = false;

        /// <summary>
        /// Writes both values to save_data and calls UpdateJoystickDeadzone so the new deadzone
        /// takes effect immediately; nothing is saved to storage here.
        /// </summary>
        private void PushValues()
        {
            GamePlay.Game.save_data.border_pad = border_pad;
            GamePlay.Game.save_data.deadzone = deadzone;
            GamePlay.Game.UpdateJoystickDeadzone();
        }

        /// <summary>
        /// Loads both values from save_data and sets update_required, so the same frame ends by
        /// pushing them back and drawing the labels.
        /// </summary>
        private void PullValues()
        {
            border_pad = (int)GamePlay.Game.save_data.border_pad;
            deadzone = (int)GamePlay.Game.save_data.deadzone;
            update_required = true;
        }

        /// <summary>
        /// A border_pad outside 0 to 3 leaves the oscadjust label unchanged; the deadzone label is
        /// the plain number.
        /// </summary>
        private void UpdateValueStrings()
        {
            TextObject text_val = null;

            if (FindKid<TextObject>("oscadjust_val", ref text_val))
            {
                switch (border_pad)
                {
                    case 0:
                        text_val.text = "Disabled";
                        break;
                    case 1:
                        text_val.text = "Small";
                        break;
                    case 2:
                        text_val.text = "Medium";
                        break;
                    case 3:
                        text_val.text = "Large";
                        break;
                    default:
                        break;
                }
            }

            if (FindKid<TextObject>("deadzone_val", ref text_val))
            {
                text_val.text = deadzone.ToString();
            }
        }

        public override void Loop(uint time_delta)
        {
            // Reset before base.Loop. PullValues sets it again on the first frame, and it must run
            // after this reset for the first-frame push and label update to happen.
            update_required = false;
            base.Loop(time_delta);

            if (updates == 1)
            {
                PullValues();
                UpdateValueStrings();
                // Opening the menu selects the last item.
                selected_item = item_count - 1;
            }

            if ((string.IsNullOrEmpty(active_trigger) == false)
            && (Engine.triggers.CheckTrigger(active_trigger) == false))
            {
                return;
            }

            // Trigger-driven presses advance a value by one through StepThruRange, passing an
            // extra true argument that the arrow-key calls below do not pass.
            if (Engine.triggers.CheckTrigger("oscadjust") == true)
            {
                border_pad = MathHelpers.StepThruRange(border_pad, (+1), 0, max_border_pad, true);
                update_required = true;
            }

            if (Engine.triggers.CheckTrigger("deadzone") == true)
            {
                deadzone = MathHelpers.StepThruRange(deadzone, (+1), min_deadzone, max_deadzone, true);
                update_required = true;
            }

            var game_input = Engine.input.game_input;
            var player_input = game_input.player_input[0];

            // Arrow keys act on the selected entry matched by its item name rather than its index,
            // so reordering the layout does not change which value they edit.
            if (menu_items[selected_item].item.Equals("oscadjust"))
            {
                if (player_input.left.pressed > 0)
                {
                    border_pad = MathHelpers.StepThruRange(border_pad, (-1), 0, max_border_pad);
                    update_required = true;
                    // The trigger is set after the trigger checks above and cleared at the end of
                    // the frame, so the value is not stepped a second time.
                    Engine.triggers.SetTrigger("oscadjust");
                }

                if (player_input.right.pressed > 0)
                {
                    border_pad = MathHelpers.StepThruRange(border_pad, (+1), 0, max_border_pad);
                    update_required = true;
                    Engine.triggers.SetTrigger("oscadjust");
                }
            }
            else if (menu_items[selected_item].item.Equals("deadzone"))
            {
                if (player_input.left.pressed > 0)
                {
                    deadzone = MathHelpers.StepThruRange(deadzone, (-1), min_deadzone, max_deadzone);
                    update_required = true;
                    Engine.triggers.SetTrigger("deadzone");
                }

                if (player_input.right.pressed > 0)
                {
                    deadzone = MathHelpers.StepThruRange(deadzone, (+1), min_deadzone, max_deadzone);
                    update_required = true;
                    Engine.triggers.SetTrigger("deadzone");
                }
            }

            // Leaving the menu saves save_data; a failed save sets the save_error_on trigger.
            if (Engine.triggers.CheckTrigger("back") == true)
            {
                if (GamePlay.Game.save_data.Save() == false)
                {
                    Engine.triggers.SetTrigger("save_error_on");
                }
            }

            Engine.triggers.ClearTrigger("oscadjust");
            Engine.triggers.ClearTrigger("deadzone");

            // Any change this frame, including the first-frame load, is pushed to save_data and
            // the labels are rewritten.
            if (update_required == true)
            {
                PushValues();
                UpdateValueStrings();
            }
        }
    }

    /// <summary>
    /// Shows a high-score table as scores_per_page + 1 rows of rank, name and score objects,
    /// scrolled by a fractional y_offset on top of a whole-row current_rank. Scrolling comes from
    /// held up/down input or from auto-scroll, which moves one row at a time with pauses and
    /// reverses at either end. The player's own row flashes.
    /// </summary>
    public class HighscoreTableViewerObject : SimpleTextMenuLayoutObject
    {
        /// <summary>
        /// Vertical distance between rows. It is negative, so higher row numbers sit lower, and the
        /// scroll code uses its magnitude, 12, as the row height for y_offset.
        /// </summary>
        public float y_spacing = -12.0f;
        /// <summary>
        /// The y position of row 0 when y_offset is 0.
        /// </summary>
        public float y_start = -8.0f;
        /// <summary>
        /// Scroll rates per unit of time_delta for held input and for auto-scroll; at 0.075, a
        /// delta of 16 moves 1.2 units.
        /// </summary>
        public float scroll_speed = 0.075f;
        public float auto_scroll_speed = 0.025f;
        /// <summary>
        /// False until the first Loop builds the row objects and loads a table.
        /// </summary>
        private bool setup = false;
        private bool update_required = false;
        /// <summary>
        /// Set to 5 on the first Loop. One extra row is built so that a partly scrolled row can
        /// show at the edge.
        /// </summary>
        private int scores_per_page = 0;
        /// <summary>
        /// Play mode of the table being shown, copied from the player record's hscore_view_mode in
        /// ChangeTable.
        /// </summary>
        private GamePlay.PlayMode table;
        /// <summary>
        /// Fractional scroll within one row, kept strictly between -12 and 12 by Loop. Negative
        /// values show the row above current_rank at the top.
        /// </summary>
        public float y_offset;
        private MoveDir scroll_dir = MoveDir.Up;
        public bool auto_scroll;
        public MoveDir auto_scroll_dir;
        /// <summary>
        /// Time left, in time_delta units, before auto-scroll moves again.
        /// </summary>
        private int scroll_pause;
        public int scroll_pause_timer;
        /// <summary>
        /// current_rank is the rank shown at the top row, prev_rank is last frame's value for
        /// change detection, last_rank is the highest allowed top rank, and player_rank is the
        /// player's position; the code treats a negative player_rank as having no position.
        /// </summary>
        private int current_rank;
        private int prev_rank;
        private int last_rank;
        private int player_rank;
        /// <summary>
        /// Selects the network table, the psn_-prefixed templates and the refresh status text
        /// instead of local scores.
        /// </summary>
        public bool network_scores = false;
        /// <summary>
        /// Set by FlashRefreshText while the network status is Connected.; it enables the F7
        /// refresh key in Loop.
        /// </summary>
        public bool refresh_ready;
        /// <summary>
        /// The network table's last-update time as seen in ChangeTable; Loop reloads the table when
        /// the manager reports a different time.
        /// </summary>
        public DateTime network_scores_timestamp;

        /// <summary>
        /// Sets the hide flag on every object in display row num, including the background child of
        /// a TrueType name, so on = true hides the row and false shows it.
        /// </summary>
        private void FlashEntry(int num, bool on)
        {
            string OBJ_STRING = "rank_" + num.ToString();

            TextObject text_val = null;
            TrueTypeTextObject ttftext_val = null;

            OBJ_STRING = "rank_" + num.ToString();
            FindKid<TextObject>(OBJ_STRING, ref text_val);
            if (text_val != null)
            {
                text_val.hide = on;
            }

            OBJ_STRING = "name_" + num.ToString();
            FindKid<TextObject>(OBJ_STRING, ref text_val);
            if (text_val != null)
            {
                text_val.hide = on;
            }
            FindKid<TrueTypeTextObject>(OBJ_STRING, ref ttftext_val);
            if (ttftext_val != null)
            {
                ttftext_val.hide = on;
                TrueTypeTextObject ttftext_bg_val = null;
                ttftext_val.FindKid<TrueTypeTextObject>(0, ref ttftext_bg_val);
                if (ttftext_bg_val != null)
                {
                    ttftext_bg_val.hide = on;
                }
            }

            OBJ_STRING = "score_" + num.ToString();
            FindKid<TextObject>(OBJ_STRING, ref text_val);
            if (text_val != null)
            {
                text_val.hide = on;
            }
        }

        /// <summary>
        /// Walks the visible rows from the same starting rank as UpdateValueStrings and toggles the
        /// row whose rank equals player_rank. That row is hidden while total_time % 650 is under
        /// 125, i.e. off for 125 in every 650; a time of 700 gives 50 and hides it.
        /// </summary>
        private void FlashPlayerEntry()
        {
            int k;
            int i;

            if (y_offset >= 0)
            {
                k = current_rank;
            }
            else
            {
                k = current_rank - 1;
            }

            var player_record = GamePlay.Game.GetPlayerRecord(0);
            bool state = false;

            if ((this.total_time % 650) < 125)
            {
                state = true;
            }

            for (i = 0; i < scores_per_page + 1; ++i)
            {
                if (k == player_rank)
                {
                    FlashEntry(i, state);
                }

                ++k;
            }
        }

        /// <summary>
        /// Shows the network status text, and hides it when network_scores is off. When the status
        /// is Connected., it computes whole minutes since the table's last update (450 seconds
        /// gives 7) and requests a refresh at 5 or more. It then replaces the text with the age and
        /// the F7 prompt. refresh_ready records whether the status was Connected.
        /// </summary>
        private void FlashRefreshText()
        {
            var player_record = GamePlay.Game.GetPlayerRecord(0);
            int i = (int)((this.total_time) % 400) / 100;
            string text;
            TextObject text_val = null;

            FindKid<TextObject>("psn_scores_refresh_text", ref text_val);
            if (text_val == null)
            {
                return;
            }

            if (network_scores == false)
            {
                text_val.hide = true;
                return;
            }

            text = GamePlay.Game.highscore_mgr.GetNetworkHighscoreStatus(player_record.hscore_view_mode);

            if (text.Equals("Connected."))
            {
                DateTime dt_now;
                DateTime last_dt;
                int last_minutes;

                dt_now = DateTime.Now;
                last_dt = GamePlay.Game.highscore_mgr.GetNewtworkHighscoreLastUpdateTime(player_record.hscore_view_mode);

                TimeSpan ts = TimeSpan.FromTicks(dt_now.Ticks - last_dt.Ticks);
                int last_secs = (int)Math.Floor(ts.TotalSeconds);

                last_minutes = (int)(last_secs / 60);

                if (last_minutes >= 5)
                {
                    GamePlay.Game.highscore_mgr.RefeshNetworkHighscoreTable(player_record.hscore_view_mode);
                }

                text = "Last Refreshed " + last_minutes.ToString() + " Mins Ago - Press F7 to Refresh.";

                refresh_ready = true;
            }
            else
            {
                refresh_ready = false;
            }

            text_val.text = text;
            text_val.hide = false;
        }

        /// <summary>
        /// Positions one row object at y = num * y_spacing + y_start + y_offset; a negative offset
        /// raises the row by one row height to match the rank shift in UpdateValueStrings. Rows
        /// above 4 or below -67 are hidden. With offset 0, row 0 sits at -8 and row 5 at -68, so
        /// the extra row stays hidden; with offset -3, row 0 moves to 1 and row 5 to -59, so both
        /// show.
        /// </summary>
        private void PlaceItem(int num, RenderObject item)
        {
            int item_motion_limit_up = -67;
            int item_motion_limit_down = 4;

            float y = (num * y_spacing) + y_start + y_offset;

            if (y_offset < 0)
            {
                y -= y_spacing;
            }

            TransformObject trans = null;
            // Child 1 of each row object holds its transform; element 13 of its matrix receives
            // the y position, and UpdateObjMatrix applies the change.
            item.FindKid<TransformObject>(1, ref trans);
            trans.mat.matrix[13] = y;
            item.UpdateObjMatrix();

            item.hide = false;

            if (y > item_motion_limit_down)
            {
                item.hide = true;
            }

            if (y < item_motion_limit_up)
            {
                item.hide = true;
            }
        }

        /// <summary>
        /// Fills display row num with a rank, name and score and places each piece. Names over 22
        /// characters are cut to 19 plus "...", which keeps them at 22. The rank is shown one-based
        /// and padded to width 2, so rank 0 prints " 1.".
        /// </summary>
        private void UpdateValueString(int num, int rank, string name, int score)
        {
            string OBJ_STRING;

            TextObject text_val = null;
            TrueTypeTextObject ttftext_val = null;
            int TEXT_LIMIT = 22;

            if (name.Length > TEXT_LIMIT)
            {
                name = name.Substring(0, TEXT_LIMIT - 3) + "...";
            }

            OBJ_STRING = "rank_" + num.ToString();
            FindKid<TextObject>(OBJ_STRING, ref text_val);
            if (text_val != null)
            {
                text_val.text = (rank + 1).ToString().PadLeft(2) + ".";
                PlaceItem(num, text_val);
            }

            OBJ_STRING = "name_" + num.ToString();
            FindKid<TextObject>(OBJ_STRING, ref text_val);
            if (text_val != null)
            {
                text_val.text = name;
                PlaceItem(num, text_val);
            }

            // For a TrueType name, the text and hide state are copied to its first child, and
            // Loop(0) is run on that child's first attachment.
            FindKid<TrueTypeTextObject>(OBJ_STRING, ref ttftext_val);
            TrueTypeTextObject ttftext_bg_val;
            AttachmentObject att;

            if (ttftext_val != null)
            {
                ttftext_val.text = name;
                PlaceItem(num, ttftext_val);

                ttftext_bg_val = null;
                ttftext_val.FindKid<TrueTypeTextObject>(0, ref ttftext_bg_val);
                if (ttftext_bg_val != null)
                {
                    ttftext_bg_val.text = ttftext_val.text;

                    att = null;
                    ttftext_bg_val.FindKid<AttachmentObject>(0, ref att);
                    if (att != null)
                    {
                        att.Loop(0);
                    }

                    ttftext_bg_val.hide = ttftext_val.hide;
                    ttftext_bg_val.UpdateObjMatrix();
                }
            }

            OBJ_STRING = "score_" + num.ToString();
            FindKid<TextObject>(OBJ_STRING, ref text_val);
            if (text_val != null)
            {
                // Scores are prefixed with "QP " in the AdventureMix view and with "$" otherwise.
                GamePlay.PlayerRecord pr = Game.GetPlayerRecord(0);

                if (pr.hscore_view_mode == GamePlay.PlayMode.AdventureMix)
                {
                    text_val.text = "QP ";
                }
                else
                {
                    text_val.text = "$";
                }

                text_val.text += score.ToString();

                PlaceItem(num, text_val);
            }
        }

        /// <summary>
        /// Rewrites every row from the current table, starting at current_rank, or one rank earlier
        /// when y_offset is negative so the partly visible row above is filled. It returns without
        /// changes if the manager has no such table. It then sets the table label. On the title
        /// screen, it shows the left and right arrows except at WeakSauce and MaximaMash
        /// respectively; elsewhere both are hidden.
        /// </summary>
        private void UpdateValueStrings()
        {
            string name;
            int score;
            Highscores.HighscoreTable table = null;
            if (GamePlay.Game.highscore_mgr.GetHighscoreTable(this.table, network_scores, out table) == false)
            {
                return;
            }

            int k;
            if (y_offset >= 0)
            {
                k = current_rank;
            }
            else
            {
                k = current_rank - 1;
            }

            for (int i = 0; i < scores_per_page + 1; ++i)
            {
                table.GetScoreByRank(k, out score, out name);
                UpdateValueString(i, k, name, score);
                ++k;
            }

            LayoutObject layout = null;
            TextObject text_val = null;

            if (network_scores)
            {
                Scene.FindSceneActor<LayoutObject>("net_scores_label", ref layout);
            }
            else
            {
                Scene.FindSceneActor<LayoutObject>("scores_label", ref layout);
            }

            if (layout != null)
            {
                if (layout.FindKid<TextObject>(0, ref text_val))
                {
                    text_val.text = table.label;
                }
            }

            SpriteObject sprite = null;

            if (Game.state == GamePlay.GameState.TitleScreen)
            {
                var pr = Game.GetPlayerRecord(0);

                if (FindKid<SpriteObject>("scores_left", ref sprite))
                {
                    if (pr.hscore_view_mode == PlayMode.WeakSauce)
                    {
                        sprite.hide = true;
                    }
                    else
                    {
                        sprite.hide = false;
                    }
                }

                if (FindKid<SpriteObject>("scores_right", ref sprite))
                {
                    if (pr.hscore_view_mode == PlayMode.MaximaMash)
                    {
                        sprite.hide = true;
                    }
                    else
                    {
                        sprite.hide = false;
                    }
                }
            }
            else
            {
                if (FindKid<SpriteObject>("scores_left", ref sprite))
                {
                    sprite.hide = true;
                }

                if (FindKid<SpriteObject>("scores_right", ref sprite))
                {
                    sprite.hide = true;
                }
            }
        }

        /// <summary>
        /// Creates scores_per_page + 1 rows of rank, name and score objects from layout templates,
        /// named rank_i, name_i and score_i so the other methods can find them by name. Row i
        /// starts at y = i * y_spacing + y_start, so row 3 starts at -44. A name and score are
        /// built only when the rank template exists.
        /// </summary>
        private void SetupStrings()
        {
            string item_string;
            Vec3 p = new Vec3();
            GameObject item = null;
            TextObject text_val = null;
            TrueTypeTextObject ttftext_val = null;
            LayoutItem litem = null;

            item_string = "scores_rank_template";
            string name_item_string = "scores_name_template";
            string score_item_string = "scores_score_template";

            if (network_scores)
            {
                item_string = "psn_" + item_string;
                name_item_string = "psn_" + name_item_string;
                score_item_string = "psn_" + score_item_string;
            }

            if (layout_asset == null)
            {
                return;
            }

            for (int i = 0; i < (scores_per_page + 1); ++i)
            {
                if (layout_asset.items.TryGetValue(item_string, out litem) == true)
                {
                    if (CreateLayoutItem(this, litem, out item) == true)
                    {
                        text_val = (TextObject)item;
                        text_val.name = "rank_" + i.ToString();

                        p.Set(litem.trans);
                        p.y = (i * y_spacing) + y_start;
                        AddKids(this, text_val, p, litem.script);
                    }

                    if (layout_asset.items.TryGetValue(name_item_string, out litem) == true)
                    {
                        if (CreateLayoutItem(this, litem, out item) == true)
                        {
                            p.Set(litem.trans);
                            p.y = (i * y_spacing) + y_start;

                            // The name template may build a plain TextObject or a
                            // TrueTypeTextObject; the TrueType one also gets its sub items, and
                            // other methods treat its first child as a copy of the name.
                            if (item is TextObject)
                            {
                                text_val = (TextObject)item;
                                text_val.name = "name_" + i.ToString();
                                // Placeholder text showing the row number until UpdateValueStrings
                                // fills in real entries.
                                text_val.text = i.ToString();
                                AddKids(this, text_val, p, litem.script);
                            }
                            else
                            {
                                ttftext_val = (TrueTypeTextObject)item;
                                ttftext_val.name = "name_" + i.ToString();
                                ttftext_val.text = i.ToString();
                                AddKids(this, ttftext_val, p, litem.script);
                                CreateSubItems(ttftext_val, litem);
                            }
                        }

                        if (layout_asset.items.TryGetValue(score_item_string, out litem) == true)
                        {
                            if (CreateLayoutItem(this, litem, out item) == true)
                            {
                                text_val = (TextObject)item;
                                text_val.name = "score_" + i.ToString();
                                text_val.text = i.ToString();
                                p.Set(litem.trans);
                                p.y = (i * y_spacing) + y_start;
                                AddKids(this, text_val, p, litem.script);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Loads the table for the player's hscore_view_mode, recomputes the scroll limit and the
        /// player's rank, optionally recenters on the player, updates the button labels and
        /// redraws. last_rank = max(scores_per_page, entries - scores_per_page): 20 entries give
        /// 15, and 8 entries give 5.
        /// </summary>
        public void ChangeTable(bool force_recentering)
        {
            Highscores.HighscoreTable hs = null;
            GamePlay.PlayerRecord player_record = GamePlay.Game.GetPlayerRecord(0);

            table = player_record.hscore_view_mode;

            last_rank = scores_per_page;

            if (GamePlay.Game.highscore_mgr.GetHighscoreTable(table, network_scores, out hs) == true)
            {
                last_rank = Math.Max(scores_per_page, hs.current_entries - scores_per_page);
            }

            // A top rank beyond the new limit forces recentering so the view starts inside the
            // allowed range.
            if (current_rank > last_rank)
            {
                force_recentering = true;
            }

            // The local rank comes from the player record; for network tables it is replaced by
            // looking up the player's network_id in the table.
            player_rank = player_record.last_rank;
            int score;

            if (network_scores == true)
            {
                hs.GetScoreByName(GamePlay.Game.save_data.network_id, out player_rank, out score);

                network_scores_timestamp = GamePlay.Game.highscore_mgr.GetNewtworkHighscoreLastUpdateTime(table);
            }

            // Recentering resets the scroll state and turns on auto-scroll with an initial pause
            // of 2000. It places the player mid-page: rank 12 with 5 rows gives 12 - 2 = 10,
            // clamped to 0..last_rank, while rank 1 gives -1, which is clamped to 0.
            if (force_recentering == true)
            {
                current_rank = 0;
                prev_rank = 0;
                scroll_dir = MoveDir.Up;
                auto_scroll = true;

                scroll_pause = 2000;
                y_offset = 0;

                if (player_rank >= 0)
                {
                    current_rank = player_rank;
                    current_rank -= scores_per_page / 2;
                    current_rank = Math.Max(current_rank, 0);
                    current_rank = Math.Min(current_rank, last_rank);
                }
            }

            TextObject text_val = null;

            // When the player record has a rank, both buttons read CONTINUE; otherwise, without
            // network scoreboards, next reads BACK.
            if (player_record.last_rank >= 0)
            {
                if (FindKid<TextObject>("back", ref text_val))
                {
                    text_val.text = "CONTINUE";
                }

                if (FindKid<TextObject>("next", ref text_val))
                {
                    text_val.text = "CONTINUE";
                }
            }
            else
            {
                if (Game.conf.use_network_scoreboards == false)
                {
                    if (FindKid<TextObject>("next", ref text_val))
                    {
                        text_val.text = "BACK";
                    }
                }
            }

            // Marks setup as done so Loop does not rebuild the rows on later frames.
            setup = true;
            UpdateValueStrings();
        }

        public override void Loop(uint time_delta)
        {
            update_required = false;
            base.Loop(time_delta);

            // First frame only: fixes the page size, builds the row objects, then loads the table
            // with recentering. SetupStrings must run first because ChangeTable's redraw finds the
            // rows by name.
            if (setup == false)
            {
                scores_per_page = 5;
                SetupStrings();
                ChangeTable(true);
            }

            if ((string.IsNullOrEmpty(active_trigger) == false)
            && (Engine.triggers.CheckTrigger(active_trigger) == false))
            {
                return;
            }

            var game_input = Engine.input.game_input;
            var player_input = game_input.player_input[0];

            // On the title screen, left and right step hscore_view_mode down or up within 0 to
            // Practice - 1, so Practice itself is never shown; a step that changes nothing sets no
            // trigger and keeps the current table.
            if (Game.state == GamePlay.GameState.TitleScreen)
            {
                if (player_input.left.pressed > 0)
                {
                    var player_record = GamePlay.Game.GetPlayerRecord(0);
                    int m = (int)player_record.hscore_view_mode;

                    m--;

                    if (m < 0)
                    {
                        m = 0;
                    }

                    if (player_record.hscore_view_mode != (GamePlay.PlayMode)m)
                    {
                        Engine.triggers.SetTrigger("menu_select");
                        player_record.hscore_view_mode = (GamePlay.PlayMode)m;
                        ChangeTable(true);
                    }
                }

                if (player_input.right.pressed > 0)
                {
                    var player_record = GamePlay.Game.GetPlayerRecord(0);
                    int m = (int)player_record.hscore_view_mode;

                    m++;

                    if (m >= (int)GamePlay.PlayMode.Practice)
                    {
                        m = ((int)GamePlay.PlayMode.Practice) - 1;
                    }

                    if (player_record.hscore_view_mode != (GamePlay.PlayMode)m)
                    {
                        Engine.triggers.SetTrigger("menu_select");
                        player_record.hscore_view_mode = (GamePlay.PlayMode)m;
                        ChangeTable(true);
                    }
                }
            }

            // F7 requests a network refresh only while refresh_ready is set.
            if (refresh_ready == true)
            {
                if (Engine.input.hw_input.keyboard.keys[(int)Input.KeyCode.F7].pressed > 0)
                {
                    GamePlay.PlayerRecord player_record = GamePlay.Game.GetPlayerRecord(0);
                    GamePlay.Game.highscore_mgr.RefeshNetworkHighscoreTable(player_record.hscore_view_mode);
                    Engine.DebugConsoleWrite("F7 pressed -> Highscore table viewer requesting a refresh!\n");
                }
            }

            float speed = scroll_speed;
            float v;

            // The offset before this frame's scrolling, kept to detect a change.
            v = y_offset;

            // Held up or down moves the offset by time_delta * scroll_speed and stops auto-scroll
            // until ChangeTable turns it back on.
            if (player_input.up.held > 0)
            {
                y_offset -= time_delta * speed;
                auto_scroll = false;
            }

            if (player_input.down.held > 0)
            {
                y_offset += time_delta * speed;
                auto_scroll = false;
            }

            // Auto-scroll first waits out scroll_pause, then drifts in scroll_dir at
            // auto_scroll_speed.
            if (auto_scroll == true)
            {
                speed = auto_scroll_speed;

                if (scroll_pause > 0)
                {
                    scroll_pause -= (int)time_delta;
                }
                else
                {
                    if (scroll_dir == MoveDir.Up)
                    {
                        y_offset -= time_delta * speed;
                    }

                    if (scroll_dir == MoveDir.Down)
                    {
                        y_offset += time_delta * speed;
                    }

                    // y_diff is how far the offset has passed a full row height of 12. When it is
                    // positive, the offset is pulled back to exactly 12 or -12 and a pause of 500
                    // starts: -12.5 gives y_diff 0.5 and becomes -12, which the loops below turn
                    // into one rank step with offset 0.
                    float y_diff = Math.Abs(y_offset) + y_spacing;

                    if (y_diff > 0)
                    {
                        scroll_pause = 500;

                        if (y_offset < 0)
                        {
                            y_offset += y_diff;
                        }
                        else
                        {
                            y_offset -= y_diff;
                        }
                    }

                    // Direction flips with a pause of 1000 at the top (rank 0 while moving up) and
                    // at the bottom (last_rank while moving down).
                    if ((current_rank == 0) && (scroll_dir == MoveDir.Up))
                    {
                        scroll_dir = MoveDir.Down;
                        scroll_pause = 1000;
                    }
                    if ((current_rank == last_rank) && (scroll_dir == MoveDir.Down))
                    {
                        scroll_dir = MoveDir.Up;
                        scroll_pause = 1000;
                    }
                }
            }

            // Converts whole rows of offset into rank changes, leaving y_offset strictly between
            // -12 and 12: 13 becomes current_rank + 1 with offset 1, and -25 becomes current_rank
            // - 2 with offset -1.
            while (y_offset >= (-1 * y_spacing))
            {
                current_rank++;
                y_offset += y_spacing;
            }

            while (y_offset <= y_spacing)
            {
                current_rank--;
                y_offset -= y_spacing;
            }

            // Stops partial scrolling past either end: there is no partial row above rank 0 and
            // none beyond last_rank.
            if ((current_rank == 0) && (y_offset < 0))
            {
                y_offset = 0;
            }

            if ((current_rank == last_rank) && (y_offset > 0))
            {
                y_offset = 0;
            }

            // A redraw is needed when either the offset or the top rank moved.
            if (v != y_offset)
            {
                update_required = true;
            }

            if (prev_rank != current_rank)
            {
                update_required = true;
            }

            v = y_offset;
            prev_rank = current_rank;

            // When the manager reports a new update time, the table is reloaded. It recenters only
            // if auto-scroll is still on or the rank is out of range, so manual scrolling keeps
            // its place.
            if (network_scores == true)
            {
                DateTime  dt;

                dt = GamePlay.Game.highscore_mgr.GetNewtworkHighscoreLastUpdateTime(table);

                if (dt != network_scores_timestamp)
                {
                    ChangeTable(this.auto_scroll);
                }
            }

            if (update_required == true)
            {
                UpdateValueStrings();
            }

            // Flashing runs every frame after any redraw, because placing a row clears its hide
            // flag and the player row's flash state must be applied last.
            FlashPlayerEntry();
            FlashRefreshText();
        }
    }
}
