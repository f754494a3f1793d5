/*
 * Camera script command that moves the camera's velocity child so the player stays within a small
 * dead zone and the view stays inside the map bounds. It returns NextInstruction only when the
 * camera has no velocity child, and Wait otherwise. All positions are floored so the camera moves
 * in whole units.
 */
using System;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;

namespace aldeTor.Scripting
{
    public class CameraScriptEngine : GameScriptEngine
    {
        /// <summary>
        /// Cached between calls so later frames skip the lookups.
        /// </summary>
        private OrthoCameraObject camera;

        private SpriteObject player;

        private TileMapObject map;

        private VelocityObject velobj;

        private PlayerInputRecord ir;

        /// <summary>
        /// When set, the camera is also kept below the map top; otherwise only the bottom is
        /// clamped.
        /// </summary>
        private bool lock_top;

        /// <summary>
        /// Keeps the camera near the player and inside the map. Setup happens on the first loop
        /// and again on each loop until the player is found, and a missing map or player just
        /// retries.
        /// </summary>
        public eScriptReturnCode follow_player(ScriptInstructionState instruction_state, ref uint elapsed_time, string[] args)
        {
            if (this.parent_object == null)
            {
                return eScriptReturnCode.Wait;
            }
            if (instruction_state.loops == 0u || this.player == null)
            {
                this.ir = Engine.input.game_input.player_input[0];
                this.camera = (OrthoCameraObject)this.parent_object;
                this.parent_object.FindKid(0, ref this.velobj);
                if (this.velobj == null)
                {
                    return eScriptReturnCode.NextInstruction;
                }
                this.map = null;
                this.player = null;
                Scene.FindSceneActor("player", ref this.player);
                Scene.FindSceneActor("map", ref this.map);
                if (this.map == null)
                {
                    return eScriptReturnCode.Wait;
                }
                if (this.player == null)
                {
                    return eScriptReturnCode.Wait;
                }
                // With no arguments, lock_top keeps its previous value.
                if (args.GetLength(0) > 0)
                {
                    if (args[0].Equals("lock_top"))
                    {
                        this.lock_top = true;
                    }
                    else
                    {
                        this.lock_top = false;
                    }
                }
            }
            // The map is looked up again on every call, while the player stays cached once found.
            Scene.FindSceneActor("map", ref this.map);
            if (this.map == null)
            {
                return eScriptReturnCode.Wait;
            }
            float num = (float)Math.Floor((double)this.player.center.x);
            float num2 = (float)Math.Floor((double)this.player.center.y);
            this.velobj.trans.val.x = (float)Math.Floor((double)this.velobj.trans.val.x);
            // The dead zone is a twentieth of the view width, floored; for example, a width of 320
            // lets the camera x drift up to 16 from the player before being dragged along.
            float num3 = (this.camera.right - this.camera.left) / 20f;
            num3 = (float)Math.Floor((double)num3);
            this.velobj.trans.val.x = Math.Min(num + num3, this.velobj.trans.val.x);
            this.velobj.trans.val.x = Math.Max(num - num3, this.velobj.trans.val.x);
            this.velobj.trans.val.y = (float)Math.Floor((double)this.velobj.trans.val.y);
            float num4 = (this.camera.top - this.camera.bottom) / 20f;
            num4 = (float)Math.Floor((double)num4);
            this.velobj.trans.val.y = Math.Min(num2 + num4, this.velobj.trans.val.y);
            this.velobj.trans.val.y = Math.Max(num2 - num4, this.velobj.trans.val.y);
            float num5 = this.camera.left;
            float num6 = this.camera.right;
            // Each border_pad unit trims 16 from both sides of the view before clamping; for
            // example, pad 1 with edges -160 and 160 gives -144 and 144, a width of 288.
            num5 += GamePlay.Game.save_data.border_pad * 16f;
            num6 -= GamePlay.Game.save_data.border_pad * 16f;
            float num7 = num6 - num5;
            float num8 = this.map.bounding_box.right - this.map.bounding_box.left;
            // If the padded view fits inside the map, its edges are kept within the map; otherwise
            // the camera is set to the map's horizontal centre.
            if (num7 <= num8)
            {
                this.velobj.trans.val.x = Math.Max(this.velobj.trans.val.x, this.map.bounding_box.left - num5);
                this.velobj.trans.val.x = Math.Min(this.velobj.trans.val.x, this.map.bounding_box.right - num6);
            }
            else
            {
                this.velobj.trans.val.x = this.map.bounding_box.left + num8 / 2f;
            }
            float num9 = this.camera.top - this.camera.bottom;
            float num10 = this.map.bounding_box.top - this.map.bounding_box.bottom;
            float num11 = 0f;
            // The bottom is always clamped and the top only with lock_top, and a view taller than
            // the map is centred vertically; num11 is a margin of zero.
            if (num9 <= num10)
            {
                this.velobj.trans.val.y = Math.Max(this.velobj.trans.val.y, this.map.bounding_box.bottom - this.camera.bottom + num11);
                if (this.lock_top)
                {
                    this.velobj.trans.val.y = Math.Min(this.velobj.trans.val.y, this.map.bounding_box.top - this.camera.top - num11);
                }
            }
            else
            {
                this.velobj.trans.val.y = this.map.bounding_box.bottom + num10 / 2f;
            }
            // Debug-only zoom: holding key index 93 grows all four view extents by 1% per frame,
            // and key index 91 shrinks them.
            if (Engine.debug && Engine.input.hw_input.keyboard.keys[93].held > 0u)
            {
                this.camera.left *= 1.01f;
                this.camera.right *= 1.01f;
                this.camera.top *= 1.01f;
                this.camera.bottom *= 1.01f;
            }
            if (Engine.debug && Engine.input.hw_input.keyboard.keys[91].held > 0u)
            {
                this.camera.left *= 0.99f;
                this.camera.right *= 0.99f;
                this.camera.top *= 0.99f;
                this.camera.bottom *= 0.99f;
            }
            return eScriptReturnCode.Wait;
        }
    }
}
