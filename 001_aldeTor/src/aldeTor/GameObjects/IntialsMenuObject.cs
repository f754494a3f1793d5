/*
 * Builds an on-screen keyboard of digits, letters, '.', '-', a DEL key and a final "done" entry,
 * and lets the player enter up to three characters as player 0's name. Setup runs on the first
 * Loop, creating one text object per key from layout templates in rows of ten and recording each
 * in menu_items. Each Loop turns directional presses into a row and column, maps them to
 * selected_item, and swaps font sheets and triggers when the selection changes. The action button
 * appends a character, deletes the last one with DEL, or stores the name on done. UpdateName
 * redraws the entry with blinking placeholders.
 */
using System;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class IntialsMenuObject : LayoutObject
    {
        /// <summary>
        /// Fixed capacity of 64; a full Setup uses 40 slots, for 38 characters, DEL and done.
        /// </summary>
        public SimpleTextMenuItem[] menu_items;

        private bool setup;

        public string selected_fontsheet;

        public string unselected_fontsheet;

        public int selected_row;

        public int selected_col;

        public int selected_item;

        public int prev_selected_item;

        public int item_count;

        private int chars_per_row;

        /// <summary>
        /// Keyboard rows plus the done row; 5 with every template present.
        /// </summary>
        private int num_rows;

        /// <summary>
        /// Column to return to when leaving the done row, since that row forces column 0.
        /// </summary>
        private int done_ret_col;

        private string value;

        /// <summary>
        /// Number of characters entered so far, which is also the next write position in value.
        /// </summary>
        private int current_index;

        private int max_chars;

        public string select_trigger;

        public string set_trigger;

        public string active_trigger;

        public IntialsMenuObject()
        {
            this.menu_items = new SimpleTextMenuItem[64];
            // Starting at -1 means the first highlight does not set the shared select_trigger, and
            // UnSelectMenuItem(-1) returns at once.
            this.prev_selected_item = -1;
            this.select_trigger = "menu_select";
            this.set_trigger = "menu_set";
        }

        /// <summary>
        /// Clears the item's select trigger, sets its unselect trigger and gives its text the
        /// unselected font sheet.
        /// </summary>
        private void UnSelectMenuItem(int index)
        {
            if (index < 0 || index > this.item_count)
            {
                return;
            }
            SimpleTextMenuItem simpleTextMenuItem = this.menu_items[index];
            Engine.triggers.ClearTrigger(simpleTextMenuItem.select_trigger);
            Engine.triggers.SetTrigger(simpleTextMenuItem.unselect_trigger);
            TextObject textObject = null;
            base.FindKid(simpleTextMenuItem.item, ref textObject, 0);
            if (textObject == null)
            {
                return;
            }
            textObject.SetFontSheet(this.unselected_fontsheet);
        }

        private void SelectMenuItem(int index)
        {
            if (index < 0 || index > this.item_count)
            {
                return;
            }
            if (this.prev_selected_item != -1)
            {
                Engine.triggers.SetTrigger(this.select_trigger);
            }
            SimpleTextMenuItem simpleTextMenuItem = this.menu_items[index];
            Engine.triggers.ClearTrigger(simpleTextMenuItem.unselect_trigger);
            Engine.triggers.SetTrigger(simpleTextMenuItem.select_trigger);
            TextObject textObject = null;
            base.FindKid(simpleTextMenuItem.item, ref textObject, 0);
            if (textObject == null)
            {
                return;
            }
            textObject.SetFontSheet(this.selected_fontsheet);
        }

        /// <summary>
        /// Sets the shared set trigger, then the item's own set_trigger if it has one, otherwise a
        /// trigger named after the item, such as "A" or "DEL".
        /// </summary>
        private void SetMenuItem(int index)
        {
            if (index < 0 || index > this.item_count)
            {
                return;
            }
            Engine.triggers.SetTrigger(this.set_trigger);
            SimpleTextMenuItem simpleTextMenuItem = this.menu_items[index];
            if (!string.IsNullOrEmpty(simpleTextMenuItem.set_trigger))
            {
                Engine.triggers.SetTrigger(simpleTextMenuItem.set_trigger);
                return;
            }
            Engine.triggers.SetTrigger(simpleTextMenuItem.item);
        }

        private void AutoAddTextItems()
        {
            TextObject textObject = null;
            // Appends child text objects by index until FindKid finds no more.
            while (base.FindKid(this.item_count, ref textObject))
            {
                this.menu_items[this.item_count] = new SimpleTextMenuItem();
                this.menu_items[this.item_count].item = textObject.name;
                this.item_count++;
            }
        }

        private void Setup()
        {
            // Key order here fixes each key's index and so its grid position.
            string text = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ.-";
            this.chars_per_row = 10;
            this.max_chars = 3;
            this.value = "";
            this.current_index = 0;
            char[] array = text.ToCharArray();
            int num = array.GetLength(0);
            Vec3 vec = new Vec3();
            GameObject gameObject = null;
            TextObject textObject = null;
            LayoutItem item = null;
            // Keys step 12 in x and -12 in y from (-58, -30); for example, index 13 ('D') sits at
            // row 1, column 3, so x = 3 * 12 - 58 = -22 and y = -12 - 30 = -42.
            float num2 = -12f;
            float num3 = 12f;
            float num4 = -30f;
            float num5 = -58f;
            if (base.layout_asset == null)
            {
                return;
            }
            int num6 = 0;
            int num7 = 0;
            // The extra pass after the characters creates the DEL key.
            for (int i = 0; i < num + 1; i++)
            {
                string name;
                if (i < num)
                {
                    name = "initials_letter";
                }
                else
                {
                    name = "initials_del";
                }
                if (base.layout_asset.items.TryGetValue(name, out item))
                {
                    if (base.CreateLayoutItem(this, item, out gameObject))
                    {
                        textObject = (TextObject)gameObject;
                        if (i < num)
                        {
                            textObject.text = text[i].ToString();
                        }
                        else
                        {
                            textObject.text = "DEL";
                        }
                        // The key's name is its own text, so both the appended character and
                        // SetMenuItem's fallback trigger use it.
                        gameObject.name = textObject.text;
                        vec.x = (float)num7 * num3 + num5;
                        vec.y = (float)num6 * num2 + num4;
                        base.AddKids(this, textObject, vec, item.script);
                        this.menu_items[this.item_count] = new SimpleTextMenuItem();
                        this.menu_items[this.item_count].item = gameObject.name;
                        this.item_count++;
                    }
                    num7++;
                    if (num7 >= this.chars_per_row)
                    {
                        num7 = 0;
                        num6++;
                    }
                }
            }
            this.setup = true;
            // done is always the last item and DEL the one before it; Loop relies on those two
            // positions.
            this.menu_items[this.item_count] = new SimpleTextMenuItem();
            this.menu_items[this.item_count].item = "done";
            this.item_count++;
            // 39 keys in rows of 10 leave num6 at 3, so num_rows is 5: rows 0 to 3 are keys and
            // row 4 is done.
            this.num_rows = num6 + 2;
        }

        /// <summary>
        /// Shows value, then one placeholder per unfilled position up to max_chars. The position at
        /// current_index blinks between '?' and a space each 250 ms of total_time, for example
        /// "AB?" or "AB ".
        /// </summary>
        private void UpdateName()
        {
            TextObject textObject = null;
            base.FindKid("initials_name", ref textObject, 0);
            if (textObject == null)
            {
                return;
            }
            textObject.text = this.value;
            for (int i = this.current_index; i < this.max_chars; i++)
            {
                if (i > this.current_index)
                {
                    textObject.text += "?";
                }
                else
                {
                    if (this.total_time % 500u < 250u)
                    {
                        textObject.text += "?";
                    }
                    else
                    {
                        textObject.text += " ";
                    }
                }
            }
        }

        public override void Loop(uint time_delta)
        {
            if (!this.setup)
            {
                // Setup runs before base.Loop so the new keys exist on the first frame.
                this.Setup();
            }
            base.Loop(time_delta);
            if (!string.IsNullOrEmpty(this.active_trigger) && !Engine.triggers.CheckTrigger(this.active_trigger))
            {
                return;
            }
            if (this.item_count <= 0)
            {
                return;
            }
            PlayerInputRecord playerInputRecord = Engine.input.game_input.player_input[0];
            if (playerInputRecord.left.pressed > 0u && this.selected_col > 0)
            {
                this.selected_col--;
            }
            if (playerInputRecord.right.pressed > 0u && this.selected_col < this.chars_per_row - 1)
            {
                this.selected_col++;
            }
            if (playerInputRecord.down.pressed > 0u && this.selected_row < this.num_rows - 1)
            {
                // Moving down into the done row remembers the column.
                this.selected_row++;
                if (this.selected_row == this.num_rows - 1)
                {
                    this.done_ret_col = this.selected_col;
                }
            }
            if (playerInputRecord.up.pressed > 0u && this.selected_row > 0)
            {
                // Leaving the done row upward restores the remembered column.
                if (this.selected_row == this.num_rows - 1)
                {
                    this.selected_col = this.done_ret_col;
                }
                this.selected_row--;
            }
            // The last key row ends at DEL in column 8, so the column is capped there: row 3,
            // column 8 is index 38.
            if (this.selected_row == this.num_rows - 2)
            {
                this.selected_col = Math.Min(this.selected_col, this.chars_per_row - 2);
            }
            if (this.selected_row == this.num_rows - 1)
            {
                this.selected_col = 0;
            }
            // For example, row 4, column 0 gives 40, which is clamped to item_count - 1 = 39, the
            // done entry.
            this.selected_item = this.chars_per_row * this.selected_row + this.selected_col;
            this.selected_item = Math.Max(0, this.selected_item);
            this.selected_item = Math.Min(this.selected_item, this.item_count - 1);
            if (this.selected_item != this.prev_selected_item)
            {
                this.UnSelectMenuItem(this.prev_selected_item);
                this.SelectMenuItem(this.selected_item);
            }
            this.prev_selected_item = this.selected_item;
            if (playerInputRecord.action.pressed > 0u)
            {
                this.SetMenuItem(this.selected_item);
                // done stores the name, DEL removes the last character, and any other key appends
                // its name.
                if (this.selected_item == this.item_count - 1)
                {
                    this.PushName();
                }
                else
                {
                    if (this.selected_item == this.item_count - 2)
                    {
                        if (this.current_index > 0)
                        {
                            // Remove(current_index - 1) drops everything from the last character
                            // onward.
                            this.value = this.value.Remove(this.current_index - 1);
                            this.current_index--;
                        }
                    }
                    else
                    {
                        if (this.current_index < this.max_chars)
                        {
                            // Trims value to current_index before appending, keeping the string
                            // length equal to the index.
                            this.value = this.value.Substring(0, this.current_index);
                            this.value += this.menu_items[this.selected_item].item;
                            this.current_index++;
                            // The third character moves the cursor to the done row and remembers
                            // the column for going back up.
                            if (this.current_index >= this.max_chars)
                            {
                                this.done_ret_col = this.selected_col;
                                this.selected_row = this.num_rows - 1;
                            }
                        }
                    }
                }
            }
            this.UpdateName();
        }

        private void PushName()
        {
            // An empty entry stores "???" instead.
            GamePlay.PlayerRecord playerRecord = GamePlay.Game.GetPlayerRecord(0);
            if (!string.IsNullOrEmpty(this.value))
            {
                playerRecord.player_name = this.value;
            }
            else
            {
                playerRecord.player_name = "???";
            }
        }
    }
}
