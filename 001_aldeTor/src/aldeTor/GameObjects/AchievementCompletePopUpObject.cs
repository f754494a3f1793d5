/*
 * Shows a slide-in notification for the first entry in the game's list of completed achievements,
 * then removes that entry so the next one can follow. Each Loop reads the notification style from
 * save data. Off discards the whole list, Chime plays one sound and discards it, and any other
 * style animates a child velocity object's y from top_y down to show_y, holds it there, then
 * slides it back. UpdateStrings runs once at the start of each pop-up cycle; it fills in the name
 * and description and widens the tile frame background to fit the longer of the two lines.
 */
using System;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
    public class AchievementCompletePopUpObject : LayoutObject
    {
        /// <summary>
        /// Set once the sound and strings for the current head of the list are prepared; cleared
        /// when that entry is removed, so the next entry gets its own setup.
        /// </summary>
        private bool appear_started;

        /// <summary>
        /// Milliseconds since the current pop-up began, compared against the three phase lengths; a
        /// full cycle is 250 + 2000 + 250 = 2500 ms.
        /// </summary>
        private int appear_counter;

        private int appear_time = 250;

        private int show_time = 2000;

        private int disappear_time = 250;

        /// <summary>
        /// Y of the pop-up when hidden and when fully shown; the slide phases interpolate between
        /// these two values.
        /// </summary>
        private float top_y = 86f;

        private float show_y = 44f;

        public void UpdateStrings(Achievements.AchievementDefinition adef)
        {
            string kid_name = "achievement_complete_name";
            TextObject textObject = null;
            // Fallback width for the name if its text object or font sheet is missing, so the
            // Math.Max below still has a value.
            float num = 160f;
            float num2 = 160f;
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.text = adef.fullname;
                if (textObject.fontsheet_asset != null)
                {
                    num = textObject.fontsheet_asset.GetTextWidth(textObject.text);
                }
            }
            kid_name = "achievement_complete_descr";
            base.FindKid(kid_name, ref textObject, 0);
            if (textObject != null)
            {
                textObject.text = adef.description;
                if (textObject.fontsheet_asset != null)
                {
                    num2 = textObject.fontsheet_asset.GetTextWidth(textObject.text);
                    TileFrameObject tileFrameObject = null;
                    base.FindKid(0, ref tileFrameObject);
                    if (tileFrameObject != null && tileFrameObject.spritesheet_asset != null)
                    {
                        // Frame width in tiles is the widest line over the tile width plus 3,
                        // never under 8. For example, sprite_width 16 and a widest line of 200
                        // give 12 + 3 = 15 tiles, and a half width num5 of 15 * 16 / 2 = 120.
                        float num3 = Math.Max(num, num2);
                        int num4 = (int)(num3 / tileFrameObject.spritesheet_asset.sprite_width) + 3;
                        num4 = Math.Max(num4, 8);
                        float num5 = (float)num4 * tileFrameObject.spritesheet_asset.sprite_width / 2f;
                        tileFrameObject.Resize(num4, tileFrameObject.height);
                        TransformObject transformObject = null;
                        tileFrameObject.FindKid(1, ref transformObject);
                        // Moves the frame left by half its width so it sits centred on the
                        // pop-up's origin.
                        transformObject.mat.x = -1f * num5;
                        tileFrameObject.UpdateObjMatrix();
                        // textObject still holds the description at this point, so the name has to
                        // be looked up again afterwards.
                        textObject.FindKid(1, ref transformObject);
                        // The description starts 22 units in from the frame's left edge, which is
                        // 6 further in than the name.
                        transformObject.mat.x = -1f * num5 + 16f + 6f;
                        textObject.UpdateObjMatrix();
                        kid_name = "achievement_complete_name";
                        base.FindKid(kid_name, ref textObject, 0);
                        if (textObject != null)
                        {
                            textObject.FindKid(1, ref transformObject);
                            transformObject.mat.x = -1f * num5 + 16f;
                            textObject.UpdateObjMatrix();
                        }
                    }
                }
            }
        }

        public override void Loop(uint time_delta)
        {
            base.Loop(time_delta);
            VelocityObject velocityObject = null;
            base.FindKid(0, ref velocityObject);
            if (velocityObject == null)
            {
                return;
            }
            // x and z are forced on every frame; only y changes with the animation.
            velocityObject.trans.val.x = 0f;
            velocityObject.trans.val.z = -200f;
            // With notifications off, queued achievements are dropped without a sound or a pop-up.
            if (GamePlay.Game.save_data.achievement_notification_style == Achievements.AchievementNotificationStyle.Off)
            {
                GamePlay.Game.achievements.completed.Clear();
            }
            if (GamePlay.Game.achievements.completed.Count <= 0)
            {
                // Nothing is queued, so the pop-up is parked at y 200.
                velocityObject.trans.val.y = 200f;
                return;
            }
            if (GamePlay.Game.save_data.achievement_notification_style == Achievements.AchievementNotificationStyle.Chime)
            {
                Engine.sound.SoundPlay(32u, "achieved", 0, GamePlay.Game.save_data.sfx_volume, 0f, false);
                // One chime covers every queued entry, because the whole list is cleared at once.
                GamePlay.Game.achievements.completed.Clear();
                return;
            }
            if (!this.appear_started)
            {
                Engine.sound.SoundPlay(32u, "achieved", 0, GamePlay.Game.save_data.sfx_volume, 0f, false);
                this.UpdateStrings(GamePlay.Game.achievements.completed[0]);
                this.appear_started = true;
            }
            // For example, 125 ms into the slide-in gives a fraction of 0.5 passed to LinearInterp
            // between top_y and show_y.
            this.appear_counter += (int)time_delta;
            float num;
            if (this.appear_counter < this.appear_time)
            {
                num = (float)this.appear_counter / (float)this.appear_time;
                velocityObject.trans.val.y = MathHelpers.LinearInterp(this.top_y, this.show_y, num);
                return;
            }
            if (this.appear_counter < this.appear_time + this.show_time)
            {
                velocityObject.trans.val.y = this.show_y;
                return;
            }
            if (this.appear_counter < this.appear_time + this.show_time + this.disappear_time)
            {
                num = (float)(this.appear_counter - (this.appear_time + this.show_time)) / (float)this.disappear_time;
                velocityObject.trans.val.y = MathHelpers.LinearInterp(this.show_y, this.top_y, num);
                return;
            }
            // Past 2500 ms the shown entry is removed and both counters reset, so the next Loop
            // starts on the following entry.
            GamePlay.Game.achievements.completed.Remove(GamePlay.Game.achievements.completed[0]);
            this.appear_counter = 0;
            this.appear_started = false;
        }
    }
}
