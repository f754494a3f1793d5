/*
 * Shows a MaximaMash level countdown and ends the level when it runs out. The countdown only runs
 * after the player enters the maze, and only while neither an esp nor an hourglass timer is
 * active. When it expires, it turns off the player's freeze and collision box, takes a key, sets
 * switch_level and starts the "fade_out" trigger. In other modes, with no timer, or once fade-out
 * has begun, the object removes itself.
 */
using System;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Audio;
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Assets;
using aldeTor.Mathematics;
using mat=aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class LevelTimerTextObject:TextObject
{
    private int last_sound_tick;
    public override void Loop (uint time_delta)
    {
        PlayerRecord pr=Game.GetPlayerRecord(0);
        if (pr.play_mode != PlayMode.MaximaMash || pr.mmash_lvl_info.level_end_timer_start <= 0
                || Engine.triggers.CheckTrigger("fade_out")) {
            text = "";
            hide = true;
            Kill ();
            return;
        }
        if (pr.player_entered_maze && pr.esp_timer <= 0 && pr.hourglass_timer <= 0)
            pr.mmash_lvl_info.level_ends_timer -= (int)time_delta;
        if (pr.mmash_lvl_info.level_ends_timer < 0) {
            PlayerObject po = null;
            Scene.FindSceneActor<PlayerObject> ("player", ref po);
            if (po != null) {
                po.FreezeTimeOff ();
                po.colbox.active = false;
            }
            --pr.keys;
            Game.switch_level = true;
            Engine.triggers.ClearTrigger ("fade_done");
            Engine.sound.SoundPlay (16u, "enter_door", 0, Game.save_data.sfx_volume);
            Engine.triggers.SetTrigger ("fade_out");
            Kill ();
            return;
        }
        // The display rounds up to the next second: 4300 ms shows ":5", and 0 to 999 ms shows
        // ":1".
        int tick = pr.mmash_lvl_info.level_ends_timer / 1000;
        ++tick;
        text = ":" + tick.ToString ();
        // During the last five seconds, a warning sound plays once per displayed second and the
        // font switches to red.
        if (pr.mmash_lvl_info.level_ends_timer < 5000) {
            if (last_sound_tick != tick) {
                Engine.sound.SoundPlay (1536u, "level_end_warn", 0, Game.save_data.sfx_volume);
                last_sound_tick = tick;
            }
            if (!fontsheet.Equals ("boxy_bold_fat_red"))
                SetFontSheet ("boxy_bold_fat_red");
            // The text blinks with a 500 ms period and is hidden during the lower 250 ms of each
            // period.
            tick = pr.mmash_lvl_info.level_ends_timer % 500;
            if (tick < 250)
                hide = true;
            else
                hide = false;
        }
        else {
            // Outside the warning window, the text is shown only once the player has entered the
            // maze, and never when fill_with_treasures is set.
            if (pr.mmash_lvl_info.fill_with_treasures)
                hide = true;
            else if (pr.player_entered_maze)
                hide = false;
            else
                hide = true;
            last_sound_tick = 0;
        }
        base.Loop (time_delta);
    }
}
}
