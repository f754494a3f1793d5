using aldeTor.Mathematics;

namespace aldeTor.Shader
{
    /// <summary>
    /// Screen effect settings that a PostFxObject hands to its render layer each frame: bcgt
    /// holds brightness, contrast, gamma and tint, 1, 1, 1 and 0 by default.
    /// </summary>
    public class PostFxSettings
    {
        public Vec4 bcgt;

        public PostFxSettings()
        {
            bcgt = new Vec4(1.0f, 1.0f, 1.0f, 0.0f);
        }

        public void Set(PostFxSettings src)
        {
            bcgt.Set(src.bcgt);
        }

        // the settings hold no animation of their own, so time changes nothing
        public void Loop(uint time_delta)
        {
        }
    }
}
