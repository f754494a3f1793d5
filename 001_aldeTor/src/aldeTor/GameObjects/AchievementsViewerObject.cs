/*
 * Lists every achievement definition as a scrolling column of name, description and progress rows,
 * and lets the player change the achievement notification style. On its first Loop it collects and
 * sorts the definition keys, builds scores_per_page + 1 rows of text objects from layout
 * templates, and fills them. Each later Loop moves y_offset by held up or down input, or by an
 * automatic back-and-forth scroll. Whole row steps of y_offset are folded into current_rank and
 * clamped at both ends, and the rows are refilled only when the rank or offset changed. The style
 * changes in save data, and the "back" trigger saves only when the style differs from the one seen
 * at construction.
 */
using System;
using System.Collections.Generic;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class AchievementsViewerObject : SimpleTextMenuLayoutObject
    {
        private bool setup;

        /// <summary>
        /// Cleared at the start of each Loop and set when the offset or rank moved, so rows are
        /// rebuilt only on frames that scrolled.
        /// </summary>
        private bool update_required;

        /// <summary>
        /// Set to 3 in setup; one extra row is built so a partly visible row can show while
        /// scrolling.
        /// </summary>
        private int scores_per_page;

        /// <summary>
        /// Negative, so later rows sit lower; its magnitude of 20 is also the distance that counts
        /// as one whole row of scrolling.
        /// </summary>
        public float y_spacing = -20f;

        public float y_start = -8f;

        /// <summary>
        /// Scroll within the current row, kept strictly between -20 and 20 by the folding loops in
        /// Loop; positive values move toward later ranks.
        /// </summary>
        public float y_offset;

        public float scroll_speed = 0.075f;

        public float auto_scroll_speed = 0.025f;

        private MoveDir scroll_dir;

        /// <summary>
        /// Milliseconds left before the automatic scroll moves again.
        /// </summary>
        private int scroll_pause;

        /// <summary>
        /// Index into the sorted key list of the first row shown.
        /// </summary>
        private int current_rank;

        /// <summary>
        /// Rank at the end of the previous Loop, used to detect a rank change.
        /// </summary>
        private int prev_rank;

        /// <summary>
        /// Highest allowed rank, Count - scores_per_page; for example, 10 achievements give 7, so
        /// the last page shows entries 7 to 9.
        /// </summary>
        private int last_rank;

        public bool auto_scroll;

        public MoveDir auto_scroll_dir;

        public int scroll_pause_timer;

        /// <summary>
        /// Definition keys in ascending order; a rank is a position in this list, not a key.
        /// </summary>
        private List<int> acheivements;

        /// <summary>
        /// Style captured at construction, compared on "back" to decide whether saving is needed.
        /// </summary>
        public Achievements.AchievementNotificationStyle start_notification_style;

        public AchievementsViewerObject()
        {
            // Up only scrolls while selected_item is 0, and down only while it is 1.
            base.selected_item = 1;
            this.start_notification_style = GamePlay.Game.save_data.achievement_notification_style;
        }

        private void PlaceItem(int num, TextObject item, bool descr)
        {
            // Row y is row number times spacing, plus start, plus scroll, with descriptions 8
            // lower; for example, the row 1 name at offset 5 is -20 - 8 + 5 = -23.
            float num2 = (float)num * this.y_spacing + this.y_start + this.y_offset;
            if (descr)
            {
                num2 -= 8f;
            }
            // With a negative offset the rows are filled from current_rank - 1, so every row moves
            // down one spacing to keep the current rank in the same place.
            if (this.y_offset < 0f)
            {
                num2 -= this.y_spacing;
            }
            TransformObject transformObject = null;
            item.FindKid(1, ref transformObject);
            // The computed y goes into element 13 of the text's transform matrix, and the object
            // matrix is rebuilt from it.
            transformObject.mat.matrix[13] = num2;
            item.UpdateObjMatrix();
            item.hide = false;
            // Rows placed above y 4 or below -68 are hidden, which clips rows that are scrolling
            // in or out.
            if (num2 > 4f)
            {
                item.hide = true;
            }
            if (num2 < -68f)
            {
                item.hide = true;
            }
        }

        /// <summary>
        /// Fills row num from one definition and repositions and unhides each text it finds through
        /// PlaceItem.
        /// </summary>
        private void UpdateValueString(int num, Achievements.AchievementDefinition adef, Achievements.AchievementProgressData aprogress)
        {
            string kid_name = "name_" + num;
            TextObject textObject = null;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.text = adef.fullname;
                this.PlaceItem(num, textObject, false);
            }
            kid_name = "descr_" + num;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.text = adef.description;
                this.PlaceItem(num, textObject, true);
            }
            kid_name = "progress_" + num;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                // aprogress can be null when save data holds no record for this achievement; an
                // achieved one shows a marker character.
                if (aprogress != null && aprogress.achieved)
                {
                    textObject.text = '\u0001' + " ";
                }
                else if (adef.update_event != Achievements.AchievementUpdateEvent.EndLevel && adef.target_count > 1)
                {
                    if (aprogress != null)
                    {
                        textObject.text = aprogress.count + "/" + adef.target_count;
                    }
                    else
                    {
                        textObject.text = "0/" + adef.target_count;
                    }
                }
                else
                {
                    textObject.text = '\u0002' + " ";
                }
                this.PlaceItem(num, textObject, false);
            }
        }

        /// <summary>
        /// Hides the name, description and progress texts of row num.
        /// </summary>
        private void HideString(int num)
        {
            string kid_name = "name_" + num;
            TextObject textObject = null;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.hide = true;
            }
            kid_name = "descr_" + num;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.hide = true;
            }
            kid_name = "progress_" + num;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.hide = true;
            }
        }

        private void UpdateValueStrings()
        {
            int num;
            int num2;
            // Filling starts one rank earlier while scrolled backward, so the row above the first
            // has content to scroll into view.
            if (this.y_offset >= 0f)
            {
                num2 = this.current_rank;
            }
            else
            {
                num2 = this.current_rank - 1;
            }
            num = 0;
            int num3 = 0;
            for (int i = 0; i < this.acheivements.Count; i++)
            {
                if (i >= num2)
                {
                    // At most scores_per_page + 1 rows are filled, starting from num2.
                    if (num < this.scores_per_page + 1)
                    {
                        num3 = this.acheivements[i];
                        Achievements.AchievementDefinition adef = GamePlay.Game.achievements.definitions[num3];
                        Achievements.AchievementProgressData aprogress;
                        GamePlay.Game.save_data.ap.RetrieveData(adef.name, out aprogress);
                        this.UpdateValueString(num, adef, aprogress);
                        num++;
                    }
                }
            }
            // At last_rank only scores_per_page entries remain from num2, so the extra row would
            // keep stale text; it is hidden instead.
            if (num2 == this.last_rank)
            {
                this.HideString(this.scores_per_page);
            }
        }

        /// <summary>
        /// Creates scores_per_page + 1 rows, each cloned from the three layout templates and named
        /// with its row index so UpdateValueString and HideString can find them. A description is
        /// only made when the name template exists, and a progress text only when the description
        /// template exists.
        /// </summary>
        private void SetupStrings()
        {
            Vec3 vec = new Vec3();
            GameObject gameObject = null;
            TextObject textObject = null;
            LayoutItem item = null;
            string name = "achievements_name_template";
            string name2 = "achievements_descr_template";
            string name3 = "achievements_progress_template";
            if (base.layout_asset == null)
            {
                return;
            }
            for (int i = 0; i < this.scores_per_page + 1; i++)
            {
                if (base.layout_asset.items.TryGetValue(name, out item))
                {
                    if (base.CreateLayoutItem(this, item, out gameObject))
                    {
                        textObject = (TextObject)gameObject;
                        gameObject.name = "name_" + i;
                        vec.Set(item.trans);
                        vec.y = (float)i * this.y_spacing + this.y_start;
                        base.AddKids(this, textObject, vec, item.script);
                    }
                    if (base.layout_asset.items.TryGetValue(name2, out item))
                    {
                        if (base.CreateLayoutItem(this, item, out gameObject))
                        {
                            textObject = (TextObject)gameObject;
                            gameObject.name = "descr_" + i;
                            // Placeholder text showing the row index until UpdateValueStrings
                            // fills the row.
                            textObject.text = i.ToString();
                            vec.Set(item.trans);
                            vec.y = (float)i * this.y_spacing + this.y_start;
                            base.AddKids(this, textObject, vec, item.script);
                        }
                        if (base.layout_asset.items.TryGetValue(name3, out item) && base.CreateLayoutItem(this, item, out gameObject))
                        {
                            textObject = (TextObject)gameObject;
                            gameObject.name = "progress_" + i;
                            textObject.text = i.ToString();
                            vec.Set(item.trans);
                            vec.y = (float)i * this.y_spacing + this.y_start;
                            base.AddKids(this, textObject, vec, item.script);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows the current style's enum name in the "popup_val" text, if that child exists.
        /// </summary>
        public void UpdateSettingsStrings()
        {
            TextObject textObject = null;
            if (base.FindKid("popup_val", ref textObject, 0))
            {
                textObject.text = GamePlay.Game.save_data.achievement_notification_style.ToString();
            }
        }

        public override void Loop(uint time_delta)
        {
            // Cleared before base.Loop so a change from the previous frame doesn't trigger a
            // rebuild again.
            this.update_required = false;
            base.Loop(time_delta);
            if (!this.setup)
            {
                this.acheivements = new List<int>();
                foreach (KeyValuePair<int, Achievements.AchievementDefinition> current in GamePlay.Game.achievements.definitions)
                {
                    this.acheivements.Add(current.Key);
                }
                this.acheivements.Sort();
                this.scores_per_page = 3;
                // Setup also leaves auto scroll on with direction Up and a 2000 ms pause. At rank
                // 0 the first auto step reverses to Down with a further 1000 ms pause, and the
                // rank 0 clamp undoes that step's negative offset, so scrolling really starts
                // downward after about 3 s.
                this.last_rank = this.acheivements.Count - this.scores_per_page;
                this.SetupStrings();
                this.UpdateValueStrings();
                this.UpdateSettingsStrings();
                this.scroll_dir = MoveDir.Up;
                this.auto_scroll = true;
                this.scroll_pause = 2000;
                this.y_offset = 0f;
                this.setup = true;
            }
            // Scrolling and the style controls only respond while the active trigger is set, if
            // one is named.
            if (!string.IsNullOrEmpty(this.active_trigger) && !Engine.triggers.CheckTrigger(this.active_trigger))
            {
                return;
            }
            PlayerInputRecord playerInputRecord = Engine.input.game_input.player_input[0];
            float num = this.scroll_speed;
            // Offset before this frame's movement, compared later to detect a change.
            float num2 = this.y_offset;
            if (playerInputRecord.up.held > 0u && base.selected_item == 0)
            {
                // Any manual scroll turns auto scroll off, and nothing here turns it back on; for
                // example, 16 ms at speed 0.075 moves 1.2 units.
                this.y_offset -= time_delta * num;
                this.auto_scroll = false;
            }
            if (playerInputRecord.down.held > 0u && base.selected_item == 1)
            {
                this.y_offset += time_delta * num;
                this.auto_scroll = false;
            }
            if (this.auto_scroll)
            {
                // At 0.025 per ms a full row of 20 units takes 800 ms.
                num = this.auto_scroll_speed;
                if (this.scroll_pause > 0)
                {
                    this.scroll_pause -= (int)time_delta;
                }
                else
                {
                    if (this.scroll_dir == MoveDir.Up)
                    {
                        this.y_offset -= time_delta * num;
                    }
                    if (this.scroll_dir == MoveDir.Down)
                    {
                        this.y_offset += time_delta * num;
                    }
                    // Once the offset passes a whole row, the excess is removed so it lands
                    // exactly on ±20 and pauses for 500 ms; for example, 21 becomes 20, and the
                    // fold below then turns that into the next rank with offset 0.
                    float num3 = Math.Abs(this.y_offset) + this.y_spacing;
                    if (num3 > 0f)
                    {
                        this.scroll_pause = 500;
                        if (this.y_offset < 0f)
                        {
                            this.y_offset += num3;
                        }
                        else
                        {
                            this.y_offset -= num3;
                        }
                    }
                    // Reaching either end while heading toward it reverses the direction, with a
                    // longer 1000 ms pause.
                    if (this.current_rank == 0 && this.scroll_dir == MoveDir.Up)
                    {
                        this.scroll_dir = MoveDir.Down;
                        this.scroll_pause = 1000;
                    }
                    if (this.current_rank == this.last_rank && this.scroll_dir == MoveDir.Down)
                    {
                        this.scroll_dir = MoveDir.Up;
                        this.scroll_pause = 1000;
                    }
                }
            }
            // Folds whole rows into the rank; for example, an offset of 23 becomes rank + 1 with
            // offset 3, and -24 becomes rank - 1 with offset -4.
            while (this.y_offset >= -1f * this.y_spacing)
            {
                this.current_rank++;
                this.y_offset += this.y_spacing;
            }
            while (this.y_offset <= this.y_spacing)
            {
                this.current_rank--;
                this.y_offset -= this.y_spacing;
            }
            // Stops scrolling before the first entry and past the last page by zeroing the offset
            // at those ranks.
            if (this.current_rank == 0 && this.y_offset < 0f)
            {
                this.y_offset = 0f;
            }
            if (this.current_rank == this.last_rank && this.y_offset > 0f)
            {
                this.y_offset = 0f;
            }
            if (num2 != this.y_offset)
            {
                this.update_required = true;
            }
            if (this.prev_rank != this.current_rank)
            {
                this.update_required = true;
            }
            num2 = this.y_offset;
            this.prev_rank = this.current_rank;
            if (this.update_required)
            {
                this.UpdateValueStrings();
            }
            bool flag = false;
            bool flag2 = false;
            // An externally set "popup" trigger acts like a right press.
            if (aldeTor.Engine.triggers.CheckTrigger("popup"))
            {
                flag = true;
            }
            // Left and right only change the style while the first item is selected.
            switch (base.selected_item)
            {
                case 0:
                    if (playerInputRecord.right.pressed > 0u)
                    {
                        flag = true;
                    }
                    if (playerInputRecord.left.pressed > 0u)
                    {
                        flag2 = true;
                    }
                    break;
            }
            // Right cycles Off to Chime to PopUp and stays at PopUp; left goes the other way and
            // stays at Off.
            if (flag)
            {
                switch (GamePlay.Game.save_data.achievement_notification_style)
                {
                    case Achievements.AchievementNotificationStyle.Off:
                        GamePlay.Game.save_data.achievement_notification_style = Achievements.AchievementNotificationStyle.Chime;
                        break;
                    case Achievements.AchievementNotificationStyle.Chime:
                        GamePlay.Game.save_data.achievement_notification_style = Achievements.AchievementNotificationStyle.PopUp;
                        break;
                }
                // "popup" is set here and cleared at the end of every Loop, so an external set
                // takes effect once.
                aldeTor.Engine.triggers.SetTrigger("popup");
                this.UpdateSettingsStrings();
            }
            if (flag2)
            {
                switch (GamePlay.Game.save_data.achievement_notification_style)
                {
                    case Achievements.AchievementNotificationStyle.Chime:
                        GamePlay.Game.save_data.achievement_notification_style = Achievements.AchievementNotificationStyle.Off;
                        break;
                    case Achievements.AchievementNotificationStyle.PopUp:
                        GamePlay.Game.save_data.achievement_notification_style = Achievements.AchievementNotificationStyle.Chime;
                        break;
                }
                aldeTor.Engine.triggers.SetTrigger("popup");
                this.UpdateSettingsStrings();
            }
            // Save runs only when leaving with a changed style, because of short-circuit
            // evaluation; a failed save raises "save_error_on".
            if (aldeTor.Engine.triggers.CheckTrigger("back") && this.start_notification_style != GamePlay.Game.save_data.achievement_notification_style && !GamePlay.Game.save_data.Save())
            {
                aldeTor.Engine.triggers.SetTrigger("save_error_on");
            }
            aldeTor.Engine.triggers.ClearTrigger("popup");
        }
    }
}
