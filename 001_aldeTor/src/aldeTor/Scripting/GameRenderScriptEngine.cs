using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using PSM_Texture = Sce.PlayStation.Core.Graphics.Texture2D;
using MTX_Vec2 = aldeTor.Mathematics.Vec2;

namespace aldeTor.Scripting
{
    /// <summary>
    /// Render script for the 2D deferred frame: scene, lights, screen effects, interface, then
    /// debug.
    /// </summary>
    public class GameRenderScriptEngine : RenderScriptEngine
    {
        string[] final = new string[] { "final" };
        string[] rndrtgtsa = new string[] { "diffuse", "diffuse", "lightbuffer", "lights" };
        string[] rndrtgtsb = new string[] { "final", "final"};

        public GameRenderScriptEngine() : base()
        {
        }

        /// <summary>
        /// Returns completed_returning even after an exception, which is logged and triggers a quit
        /// press.
        /// </summary>
        public eScriptReturnCode deferred2d_sans_normals_loop(ScriptInstructionState instruction_state, //
                                       ref uint elapsed_time, //
                                       string[] args)
        {
            try
            {
                //
                // The big difference between 2D and 3D here is that we don't
                // need a normal output buffer in 2D.
                //
                Engine.render.SetRenderTarget("diffuse", diff);
                // Depth test with writes on so overlapping sprites sort correctly in the diffuse
                // pass.
                Engine.render.SetDepthMode(aldeTor.Render.DepthTestMode.GreaterThan, true);
                Engine.render.ClearColorBuffer(0.0f, 0.0f, 0.0f, 0.0f);
                Engine.render.SetShader("model0");
                Engine.render.SetBlendMode(aldeTor.Render.BlendMode.None);
                // Dropping near-transparent texels keeps them from writing depth and hiding
                // sprites behind them.
                Engine.render.SetAlphaTestMode(aldeTor.Render.AlphaTestMode.GreaterThan, 0.01f);
                Engine.render.SetRenderLayer("main");
                Engine.render.DrawRenderList("main");

                //
                // Light render sequence is always clearing the lightbuffer
                // first and then alpha-blend-adding the lights together so
                // the blendmode is always "blend".
                //
                Engine.render.SetAlphaTestMode(aldeTor.Render.AlphaTestMode.Off, 0.0f);
                // Lights are screen-space quads, so depth neither tests nor writes here.
                Engine.render.SetDepthMode(aldeTor.Render.DepthTestMode.None, false);
                Engine.render.SetRenderTarget("lightbuffer", (string[])null);
                Engine.render.ClearColorBuffer(0.0f, 0.0f, 0.0f, 0.0f);
                Engine.render.DrawLightGroup("default");

                //
                // Screen-space postfx pass: take the Deferred diffuse output,
                // apply screen-space postfx (like lighting), and come up with
                // the correct framebuffer color output.
                //
                Engine.render.SetRenderTarget("final", final);
                Engine.render.SetBlendMode(aldeTor.Render.BlendMode.None);
                Engine.render.SetShader("post0");
                // Arguments come in pairs, as in the final pass below: diffuse and lightbuffer are
                // combined by post0 into final.
                Engine.render.DrawRenderTargets(rndrtgtsa);

                //
                // 2D UI rendering.
                //
                Engine.render.SetAlphaTestMode(aldeTor.Render.AlphaTestMode.GreaterThan, 0.01f);
                Engine.render.SetShader("model0");
                // The UI goes into final after lighting so the interface is never lit or darkened.
                Engine.render.SetRenderLayer("ui");
                Engine.render.DrawRenderList("main");
                Engine.render.SetAlphaTestMode(aldeTor.Render.AlphaTestMode.Off, 0.0f);

                //
                // post pass: combine the 3D result with the 2D results (final)
                //
                Engine.render.SetRenderTarget("framebuffer", (string[])null);
                // post1 copies final to the screen, which is where the aspect uniform takes
                // effect.
                Engine.render.SetShader("post1");
                Engine.render.DrawRenderTargets(rndrtgtsb);

                //
                // debug pass: display collision solids, etc
                //
                if (Engine.debug)
                {
                    // Debug solids draw straight onto the framebuffer, after the aspect pass.
                    Engine.render.SetShader("model0");
                    Engine.render.SetRenderLayer("debug");
                    Engine.render.DrawRenderList("main");
                }
            }
            catch (Exception e)
            {
                Engine.ConsoleWriteException(e);
                Engine.input.hw_input.quit.Press();
            }

            return eScriptReturnCode.Wait;
        }
    }
}
