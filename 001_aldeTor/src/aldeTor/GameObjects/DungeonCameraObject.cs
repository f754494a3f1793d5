/*
 * Keeps an orthographic dungeon camera on the player, clamped to the tile map's bounds. While the
 * player's esp timer runs and a "door" actor (when the player holds keys) or a "key" actor exists,
 * it pans toward that actor and pulses the actor's point light. Each Loop finds the player and map
 * by cached id, falls back to the scene actors named "player" and "map", and stops early if either
 * is missing. GetCenterOnPos computes the clamped position, and CenterOnPos writes it into the
 * first VelocityObject child. During the pan the player and monster clocks run at speed 0 under a
 * "player_pause" trigger.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core.Graphics;
using aldeTor;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using GamePlay;
using aldeTor.Helpers;
using aldeTor.Scenes;

namespace aldeTor.GameObjects
{
public class DungeonCameraObject:OrthoCameraObject
{
    private uint player_id;
    private uint map_id;
    private SpriteObject player;
    private GameSpriteObject tgt;
    private TileMapObject map;
    private PlayerInputRecord ir;
    private Vec3 tgt_pos;
    private Vec3 start_pos;
    private Vec3 tmp;

    public DungeonCameraObject()
    {
        tgt_pos = new Vec3();
        start_pos = new Vec3();
        tmp = new Vec3();
    }

    /// <summary>
    /// The target only moves the camera when it leaves a box of view size divided by margin_div
    /// around the current position. For example, a 480-wide view with margin_div 20 gives margx 24:
    /// with target x 100 and current x 140, posx becomes Min(124,140)=124, then Max(76,124)=124.
    /// The result is then clamped to the map, or centered on it if the map is smaller than the
    /// view.
    /// </summary>
    public void GetCenterOnPos(Vec3 tgt_pos, Vec3 current_pos, float margin_div, bool lock_top, Vec3 out_cpos)
    {
        float lx = (float)Math.Floor(tgt_pos.x);
        float ly = (float)Math.Floor(tgt_pos.y);
        float posx = (float)Math.Floor(current_pos.x);
        float posy;
        // Margins and positions are floored, so the camera moves in whole units.
        float margx = (right - left) / margin_div;
        margx = (float)Math.Floor(margx);
        posx = Math.Min(lx + margx, posx);
        posx = Math.Max(lx - margx, posx);
        posy = (float)Math.Floor(current_pos.y);
        float margy = (top - bottom) / margin_div;
        margy = (float)Math.Floor(margy);
        posy = Math.Min(ly + margy, posy);
        posy = Math.Max(ly - margy, posy);

        float l = left;
        float r = right;
        // Horizontal clamping uses the view narrowed by border_pad*16 on each side, so a padded
        // strip may show beyond the map edge.
        l += Game.save_data.border_pad * 16.0f;
        r -= Game.save_data.border_pad * 16.0f;
        float screen_width = r - l;
        float map_width = map.bounding_box.right - map.bounding_box.left;
        // When the padded view is wider than the map, the camera is centered on the map instead of
        // clamped.
        if (screen_width <= map_width) {
            posx = Math.Max(posx, map.bounding_box.left - l);
            posx = Math.Min(posx, map.bounding_box.right - r);
        }
        else {
            posx = map.bounding_box.left + (map_width * 0.5f);
        }

        float screen_height = top - bottom;
        float map_height = map.bounding_box.top - map.bounding_box.bottom;
        if (screen_height <= map_height) {
            // The bottom edge is always clamped, but the top edge only when lock_top is set;
            // CenterOnPos always passes true.
            posy = Math.Max(posy, map.bounding_box.bottom - bottom);
            if (lock_top)
                posy = Math.Min(posy, map.bounding_box.top - top);
        }
        else {
            posy = map.bounding_box.bottom + (map_height * 0.5f);
        }

        out_cpos.x = posx;
        out_cpos.y = posy;
        out_cpos.z = 0;
    }

    /// <summary>
    /// Does nothing when there is no VelocityObject child. It sets z to 100 and runs the child's
    /// Loop with zero delta right after moving it.
    /// </summary>
    public void CenterOnPos(Vec3 pos, float margin_div)
    {
        VelocityObject vel = null;
        FindKid<VelocityObject>(0, ref vel);
        if (vel == null)
            return;
        GetCenterOnPos(pos, vel.trans.val, margin_div, true, tmp);
        vel.trans.val.Set(tmp);
        vel.trans.val.z = 100.0f;
        vel.Loop(0);
    }

    public override void Loop(uint time_delta)
    {
        // On the very first update, the base Loop runs once with zero delta before any lookups.
        if (updates == 0) {
            base.Loop(0);
        }
        PlayerRecord pr = Game.GetPlayerRecord(0);
        player = null;
        // The cached id is tried first, and a name search over the scene actors is only the
        // fallback.
        FindObject<SpriteObject>(player_id, ref player);
        if (player == null) {
            Scene.FindSceneActor<SpriteObject>("player", ref player);
            if (player != null)
                player_id = player.id;
        }
        if (player == null)
            return;
        map = null;
        FindObject<TileMapObject>(map_id, ref map);
        if (map == null) {
            Scene.FindSceneActor<TileMapObject>("map", ref map);
            if (map != null)
                map_id = map.id;
        }
        if (map == null)
            return;
        ir = Engine.input.game_input.player_input[0];
        int total = Game.conf.esp_move_time;
        tgt = null;
        // The pan target depends on the key count: a door when the player holds at least one key,
        // otherwise a key.
        if (pr.keys > 0)
            Scene.FindSceneActor<GameSpriteObject>("door", ref tgt);
        else
            Scene.FindSceneActor<GameSpriteObject>("key", ref tgt);
        if ((pr.esp_timer > 0) && (tgt != null)) {
            // The timer still equals its full length only on the first pan frame, so the start
            // point is captured once: from the camera child, or from the player's center if there
            // is no child.
            if (pr.esp_timer == Game.conf.esp_total_time) {
                VelocityObject vobj = null;
                FindKid<VelocityObject>(0, ref vobj);
                if (vobj != null)
                    start_pos.Set(vobj.trans.val);
                else
                    start_pos.Set(player.center);
            }
            Engine.triggers.SetTrigger("player_pause");
            Engine.clocks.SetSpeed("player", 0.0f);
            Engine.clocks.SetSpeed("monster", 0.0f);
            // The timer does not count down while the "paused" trigger is set. When it reaches or
            // passes zero, the clocks and trigger are restored and it is clamped to 0.
            if (!Engine.triggers.CheckTrigger("paused"))
                pr.esp_timer -= (int)time_delta;
            if (pr.esp_timer <= 0) {
                Engine.triggers.ClearTrigger("player_pause");
                Engine.clocks.SetSpeed("player", 1.0f);
                Engine.clocks.SetSpeed("monster", 1.0f);
                pr.esp_timer = 0;
            }

            // The pan has three phases, with total T=esp_total_time and M=esp_move_time. It ramps
            // out during the first M ms, holds at the target in between, and ramps back during the
            // last M ms. For example, with T=3000 and M=500, a timer of 2800 gives delta 200, a
            // timer of 1500 gives 500, and 300 gives 300.
            float delta;
            if (pr.esp_timer > Game.conf.esp_total_time - Game.conf.esp_move_time)
                delta = Game.conf.esp_total_time - pr.esp_timer;
            else if (pr.esp_timer > Game.conf.esp_move_time)
                delta = total;
            else
                delta = pr.esp_timer;
            // Ease-out: pos = 1-(1-t)^2. For example, t=0.4 gives 1-0.36=0.64, so most of the
            // movement happens early in each ramp.
            float pos = (float)delta / (float)total;
            pos = 1.0f - pos;
            pos *= pos;
            pos = 1.0f - pos;
            tgt_pos.x = MathHelpers.LinearInterp(start_pos.x, tgt.center.x, pos);
            tgt_pos.y = MathHelpers.LinearInterp(start_pos.y, tgt.center.y, pos);
            tgt_pos.z = 0;
            CenterOnPos(tgt_pos, 20.0f);
            PointLightObject plight = null;
            // If the target has no light yet, AddLight creates one and it is looked up again.
            FindObject<PointLightObject>(tgt.light_id, ref plight);
            if (plight == null) {
                tgt.AddLight(true);
                FindObject<PointLightObject>(tgt.light_id, ref plight);
            }
            if (plight != null) {
                plight.off = false;
                // The phase runs 0 to 1 over the whole timer. Adding 4.71 (about 3π/2) makes the
                // sine start near -1, so the 0..1 pulse starts at 0 and makes two full cycles.
                // Intensity ranges from 1 to 2, or from 0.25 to 1.25 in SoulSuccor, and the radius
                // ranges from 16 to 24.
                pos = (float)pr.esp_timer / (float)Game.conf.esp_total_time;
                pos = 1.0f - pos;
                pos = (float)Math.Sin((pos * 6.28f * 2.0f) + 4.71f);
                pos *= 0.5f;
                pos += 0.5f;
                if (pr.play_mode != PlayMode.SoulSuccor)
                    plight.diffuse.intensity = 1.0f + pos;
                else
                    plight.diffuse.intensity = 0.25f + pos;
                plight.falloff_radius = 16.0f + (pos * 8.0f);
                plight.diffuse.bake();
                if (pr.play_mode == PlayMode.SoulSuccor && pr.esp_timer <= 0) {
                    plight.Kill();
                }
            }
        }
        else {
            // Without an active pan, the camera follows the player. If neither target actor
            // exists, any pending esp time is discarded.
            CenterOnPos(player.center, 20.0f);
            if (tgt == null)
                pr.esp_timer = 0;
        }
        if (Engine.debug) {
            // In debug builds, holding keyboard key 93 or 91 scales all four view bounds by 1% per
            // frame, widening or narrowing the view.
            if(Engine.input.hw_input.keyboard.keys[93].held>0) 
            {
                left *= 1.01f;
                right *= 1.01f;
                top *= 1.01f;
                bottom *= 1.01f;
            }
            if(Engine.input.hw_input.keyboard.keys[91].held>0) 
            {
                left *= 0.99f;
                right *= 0.99f;
                top *= 0.99f;
                bottom *= 0.99f;
            }
        }
        // The base Loop runs last, so it sees this frame's camera position and bounds.
        base.Loop(time_delta);
    }
}
}
