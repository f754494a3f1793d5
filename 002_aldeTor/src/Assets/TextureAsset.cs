/*
 * Builds and owns one device texture. Initialize loads src_filename when it is set, asking for
 * mipmaps only under MipMap, and then takes width and height from the loaded image. Otherwise it
 * creates an empty width x height texture in format with options. Both paths then apply the filter
 * and wrap settings. Release disposes the texture and clears the reference.
 */
using Sce.PlayStation.Core.Graphics;

namespace aldeTor.Assets
{
    public enum dornenoTextureFilterMode
    {
        Linear = 0,
        Nearest,
        MipMap
    }

    public enum dornenoTextureWrapMode
    {
        Repeat = 0,
        EdgeClamp
    }

    /// <summary>
    /// A device texture, read from the image file src_filename, or made blank at width x height
    /// in format when there is no file, as render targets are.
    /// Initialize must run on the render thread.
    /// </summary>
    public class TextureAsset : Asset
    {
        /// <summary>
        /// The constructor copies these into each new instance, so changing them affects only
        /// textures constructed afterwards.
        /// </summary>
        static public dornenoTextureFilterMode dflt_filter_mode = dornenoTextureFilterMode.Linear;
        static public dornenoTextureWrapMode dflt_wrap_mode = dornenoTextureWrapMode.Repeat;

        public string src_filename;
        public int width;
        public int height;
        public PixelFormat format;
        public PixelBufferOption options;
        public dornenoTextureFilterMode filter_mode;
        public dornenoTextureWrapMode wrap_mode;

        public Texture2D PSM_Texture2D;

        public TextureAsset()
        {
            format = PixelFormat.Rgba;
            options = PixelBufferOption.None;
            filter_mode = dflt_filter_mode;
            wrap_mode = dflt_wrap_mode;
        }

        public override bool Initialize()
        {
            if (string.IsNullOrEmpty(src_filename))
            {
                PSM_Texture2D = new Texture2D(width, height, false, format, options);
            }
            else
            {
                // The bool asks the loader for mipmaps, so only MipMap builds them; the blank
                // texture made above never has them.
                PSM_Texture2D = new Texture2D(src_filename, filter_mode == dornenoTextureFilterMode.MipMap);
                width = PSM_Texture2D.Width;
                height = PSM_Texture2D.Height;
            }

            // Only Nearest maps to nearest sampling; Linear and MipMap both sample linearly.
            PSM_Texture2D.SetFilter(filter_mode == dornenoTextureFilterMode.Nearest ? TextureFilterMode.Nearest : TextureFilterMode.Linear);
            PSM_Texture2D.SetWrap(wrap_mode == dornenoTextureWrapMode.EdgeClamp ? TextureWrapMode.ClampToEdge : TextureWrapMode.Repeat);
            return true;
        }

        public override void Release()
        {
            if (PSM_Texture2D != null)
            {
                PSM_Texture2D.Dispose();
                // Clearing the reference makes a second Release do nothing.
                PSM_Texture2D = null;
            }
        }
    }
}
