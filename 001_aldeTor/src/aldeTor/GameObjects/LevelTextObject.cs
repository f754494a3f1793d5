/*
 * Builds the banner shown at the start of a level: "LEVEL n" or "ROUND n" for most modes, and for
 * MaximaMash one line per active level modifier. SetText rebuilds the whole text from the player
 * record on each call. AddLine only keeps lines whose index falls inside the
 * skip_lines_start/skip_lines_end window. Loop animates the MaximaMash list by moving that window
 * and calling SetText again, so lines appear one by one and then scroll off the top. A tick sound
 * plays whenever the window's end grows.
 */
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Graphics;
using aldeTor;
using aldeTor.Scenes;
using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Helpers;
using mat=aldeTor.Mathematics;
using GamePlay;

namespace aldeTor.GameObjects
{
public class LevelTextObject:TextObject
{
    /// <summary>
    /// Counts every line added since the last reset, including hidden ones; Loop uses it to size
    /// the timeline.
    /// </summary>
    int lines;
    /// <summary>
    /// Visible line indexes form the half-open range [skip_lines_start, skip_lines_end). An end of
    /// 1000 shows everything.
    /// </summary>
    int skip_lines_start;
    int skip_lines_end;

    public LevelTextObject()
    {
        lines = 0;
        skip_lines_start = 0;
        skip_lines_end = 1000;
    }

    void ResetText()
    {
        text = "";
        lines = 0;
    }

    void AddLine(string line)
    {
        if (lines > 0)
            text += "\n";
        if (lines >= skip_lines_start && lines < skip_lines_end)
            text += line;
        ++lines;
    }
    public void SetText()
    {
        PlayerRecord pr=Game.GetPlayerRecord(0);
        ResetText ();
        switch (pr.play_mode) {
        case PlayMode.BossBlend:
        case PlayMode.Practice:
            AddLine("ROUND " + pr.levels_cleared.ToString());
            break;
        case PlayMode.RescueRelish:
            // RescueRelish shows no banner at all.
            Kill ();
            break;
        case PlayMode.MaximaMash:
            justification.vert = eTextVertJustify.Bottom;
            AddLine("ROUND " + pr.levels_cleared.ToString());
            if (pr.mmash_lvl_info.disco_lights)
                AddLine ("DISCO LIGHTS");
            if (pr.mmash_lvl_info.strobe_light)
                AddLine ("FITFUL LIGHTS");
            if (pr.mmash_lvl_info.light_throbs)
                AddLine ("THROBBING LIGHTS");
            if (pr.mmash_lvl_info.half_light)
                AddLine ("WEAK LIGHT");
            if (pr.mmash_lvl_info.double_light)
                AddLine ("STRONG LIGHT");
            if (pr.mmash_lvl_info.no_shadows)
                AddLine ("PIERCING LIGHT");
            if (pr.mmash_lvl_info.dim_lights)
                AddLine ("DIM LIGHTS");
            if (pr.mmash_lvl_info.bright_lights)
                AddLine ("BRIGHT LIGHTS");
            if (pr.mmash_lvl_info.xmas_lights)
                AddLine ("CHRISTMAS LIGHTS");
            if (pr.mmash_lvl_info.halloween_lights)
                AddLine ("HALLOWEEN LIGHTS");
            if (pr.mmash_lvl_info.america_lights)
                AddLine ("GO AMERICA LIGHTS");
            if (pr.mmash_lvl_info.wandering_torches) {
                AddLine ("LIGHTS OFF");
                AddLine ("WANDERING TORCHES");
            }
            if (pr.mmash_lvl_info.level_end_timer_start > 0) {
                // The timer is in milliseconds and shown in whole seconds, so 45000 becomes "45
                // SECOND LEVEL".
                int sec = pr.mmash_lvl_info.level_end_timer_start / 1000;
                AddLine (sec.ToString() + " SECOND LEVEL");
            }
            if (pr.mmash_lvl_info.no_exit)
                AddLine ("NO EXIT");
            if (pr.mmash_lvl_info.double_monsters)
                AddLine ("DOUBLE MONSTERS");
            if (pr.mmash_lvl_info.double_treasures)
                AddLine ("DOUBLE TREASURES");
            if (pr.mmash_lvl_info.fill_with_treasures)
                AddLine ("TRIPLE TREASURES");
            if (pr.mmash_lvl_info.double_powerups)
                AddLine ("DOUBLE POWERUPS");
            if (pr.mmash_lvl_info.key_magnet)
                AddLine ("KEY MAGNET");
            if (pr.mmash_lvl_info.key_repellent)
                AddLine ("KEY REPELLENT");
            if (pr.mmash_lvl_info.treasure_magnet)
                AddLine ("TREASURE MAGNET");
            if (pr.mmash_lvl_info.treasure_repellent)
                AddLine ("TREASURE REPELLENT");
            if (pr.mmash_lvl_info.treasures_teleport)
                AddLine ("TELEPORTING TREASURES");
            if (pr.mmash_lvl_info.powerups_teleport)
                AddLine ("TELEPORTING POWERUPS");
            if (pr.mmash_lvl_info.powerup_switching)
                AddLine ("POWERUP SWITCHING");
            if (pr.mmash_lvl_info.bag_of_holding)
                AddLine ("BAG OF HOLDING");
            if (pr.mmash_lvl_info.player_2x_speed)
                AddLine ("2X SPEED MOVEMENT");
            if (pr.mmash_lvl_info.player_half_speed)
                AddLine ("HALF SPEED MOVEMENT");
            if (pr.mmash_lvl_info.reverse_controls)
                AddLine ("REVERSE CONTROLS");
            if (pr.mmash_lvl_info.player_character_switching)
                AddLine ("CHARACTER SWITCHING");
            if (pr.mmash_lvl_info.player_moonwalks)
                AddLine ("PLAYER MOONWALKING");
            if (pr.mmash_lvl_info.monsters_moonwalk)
                AddLine ("MONSTER MOONWALKING");
            if (pr.mmash_lvl_info.upsidedown_player)
                AddLine ("UPSIDEDOWN PLAYER");
            if (pr.mmash_lvl_info.upsidedown_monsters)
                AddLine ("UPSIDEDOWN MONSTERS");
            // A negative single_monster means no restriction. Values outside 0 to 12 add no line.
            if (pr.mmash_lvl_info.single_monster >= 0) {
                switch (pr.mmash_lvl_info.single_monster) {
                case 0:
                    AddLine ("ALL SKELETONS");
                    break;
                case 1:
                    AddLine ("ALL ZOMBIES");
                    break;
                case 2:
                    AddLine ("ALL KOBOLDS");
                    break;
                case 3:
                    AddLine ("ALL GOBLINS");
                    break;
                case 4:
                    AddLine ("ALL LIZARDMEN");
                    break;
                case 5:
                    AddLine ("ALL PUMPKIN DEMONS");
                    break;
                case 6:
                    AddLine ("ALL WERETIGERS");
                    break;
                case 7:
                    AddLine ("ALL CYCLOPS");
                    break;
                case 8:
                    AddLine ("ALL WEREWOLVES");
                    break;
                case 9:
                    AddLine ("ALL STONEMEN");
                    break;
                case 10:
                    AddLine ("ALL VAMPIRES");
                    break;
                case 11:
                    AddLine ("ALL WERECOBRAS");
                    break;
                case 12:
                    AddLine ("ALL WRAITHS");
                    break;
                }
            }
            // Power-up types not listed here add no line.
            if (pr.mmash_lvl_info.single_powerup != PowerUpType.None) {
                switch (pr.mmash_lvl_info.single_powerup) {
                case PowerUpType.Torch:
                    AddLine ("TORCHES ONLY");
                    break;
                case PowerUpType.Knife:
                    AddLine ("KNIVES ONLY");
                    break;
                case PowerUpType.Axe:
                    AddLine ("AXES ONLY");
                    break;
                case PowerUpType.Fireball:
                    AddLine ("FIREBALLS ONLY");
                    break;
                case PowerUpType.FreezeTimeSpell:
                    AddLine ("HOURGLASSES ONLY");
                    break;
                case PowerUpType.IceBlast:
                    AddLine ("ICE BLASTS ONLY");
                    break;
                case PowerUpType.MagicSheild:
                    AddLine ("MAGIC SHEILDS ONLY");
                    break;
                }
            }
            // A multiplier of exactly 1 adds no line; a multiplier of 2 adds "2X SCORE
            // MULTIPLIER".
            if (pr.mmash_lvl_info.score_multiplier != 1.0f)
                AddLine (pr.mmash_lvl_info.score_multiplier.ToString() + "X SCORE MULTIPLIER");
            break;
        default:
            AddLine("LEVEL " + pr.levels_cleared.ToString());
            break;
        }
    }

    public override void Loop (uint time_delta)
    {
        // The base Loop runs first, so updates and total_time already include this frame.
        base.Loop (time_delta);
        PlayerRecord pr=Game.GetPlayerRecord(0);
        if (pr.play_mode != PlayMode.MaximaMash) {
            // Outside MaximaMash, the text is built once on the second update with the full
            // window, and the banner is removed after 3000 ms.
            if (updates == 1) {
                skip_lines_start = 0;
                skip_lines_end = 1000;
                SetText ();
            }
            if (total_time > 3000)
                Kill ();
            return;
        }

        // While fill_with_treasures is set the banner is hidden, but its timeline keeps running.
        if (pr.mmash_lvl_info.fill_with_treasures)
            hide = true;
        else
            hide = false;

        int l;
        // Until SetText has run, lines is 0, so a length of 20 lines stands in for the first
        // frame's timing.
        if (lines <= 0)
            l = 20;
        else
            l=lines;
        // The timeline allows 300 ms per line to reveal, 250 ms per line to hold and 300 ms per
        // line to leave. For example, 4 lines reveal from 0 to 1200, hold until 2200, leave until
        // 3400, and the banner is killed after that.
        int line_time = 300 * l;
        int leave_time = line_time;
        int end_time = 250 * l + line_time + leave_time;

        float x = (float)(l);
        // This keeps the previous window end so the tick plays only when the end grows: once per
        // revealed line, and once more when the hold phase opens it to 100.
        int stale=skip_lines_end;
        if (this.total_time > end_time) {
            Kill ();
        }
        else if (this.total_time < line_time) {
            float p = (float)this.total_time / (float)line_time;
            skip_lines_start = 0;
            skip_lines_end = (int)MathHelpers.LinearInterp (1.0f, x, p);
            SetText ();
        }
        else if (this.total_time > end_time - leave_time) {
            float p = (float)(this.total_time - (end_time - leave_time)) / (float)leave_time;
            // The window start grows from 0 to l, dropping lines from the top, while an end of 100
            // keeps every later line.
            skip_lines_start = (int)MathHelpers.LinearInterp (0, x, p);
            skip_lines_end = 100;
            SetText ();
        }
        else {
            skip_lines_start = 0;
            skip_lines_end = 100;
            SetText ();
        }
        if (stale < skip_lines_end)
            Engine.sound.SoundPlay (1536u, "mmash_tick", 0, Game.save_data.sfx_volume);
    }
}
}
