/*
 * Post-processing shader that, when used, scales x and y to fit the active render target to
 * target_aspect if keep_aspect is set, otherwise leaving both at 1. It uploads them, plus a
 * constant 1.0, as one three-component uniform. Without an active render target, only the base Use
 * runs and no uniform is set.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using PSM_ShaderProgram = Sce.PlayStation.Core.Graphics.ShaderProgram;
using aldeTor;
using aldeTor.Render;
using aldeTor.Mathematics;
using aldeTor.Helpers;

namespace aldeTor.Shader
{
    public class GamePostFxShaderProgram : ShaderProgram
    {
        private float x_aspect_mult;
        private float y_aspect_mult;
        private float target_aspect = 1.7647059f;
        private Vec3 uAspectAndBrightness = new Vec3();

        public GamePostFxShaderProgram()
            : base()
        {
        }

        public override void Use()
        {
            base.Use();

            if (Engine.render.active_render_target == null)
            {
                return;
            }

            RenderTarget t = Engine.render.active_render_target;

            if (GamePlay.Game.video_settings.keep_aspect)
            {
                // fix the aspect ratio to keep a widescreen look instead
                // of providing a bit of info.
                float a = (float)t.width / (float)t.height;

                if (a > target_aspect)
                {
                    // wider than target: use full height
                    y_aspect_mult = 1.0f;
                    // For 1920x1080, a is about 1.778, so x_aspect_mult becomes about 0.993 while
                    // y stays 1.
                    x_aspect_mult = target_aspect / a;
                }
                else
                {
                    // narrower target: use full width
                    x_aspect_mult = 1.0f;
                    // For 4:3, a is about 1.333, so y_aspect_mult becomes about 0.756.
                    y_aspect_mult = a / target_aspect;
                }
            }
            else
            {
                x_aspect_mult = 1.0f;
                y_aspect_mult = 1.0f;
            }

            hw_use();
        }

        private void hw_use()
        {
            uAspectAndBrightness.x = x_aspect_mult;
            uAspectAndBrightness.y = y_aspect_mult;
            uAspectAndBrightness.z = 1.0f;

            // Uniform index 1 receives x and y multipliers and the third component fixed at 1.0.
            PSM_ShaderProgram.SetUniformValue(1, uAspectAndBrightness.vals);
        }
    }
}
