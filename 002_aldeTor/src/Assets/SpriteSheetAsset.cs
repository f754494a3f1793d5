using System;

namespace aldeTor.Assets
{
    /// <summary>
    /// A texture cut into a grid of equal sprites, numbered row by row from the top left cell.
    /// texture names the TextureAsset; the grid size follows from its size and the sprite size.
    /// </summary>
    public class SpriteSheetAsset : Asset
    {
        public string texture;
        public TextureAsset texture_asset;

        public int sprite_width;
        public int sprite_height;
        public float half_sprite_width;
        public float half_sprite_height;
        public int sprite_cols_per_row;
        public int total_sprites;
        public float uv_spacing_x;
        public float uv_spacing_y;
        // radius of a circle around a sprite's center that holds the whole sprite
        public float cull_radius;
        public uint pallete_id;

        public override bool Initialize()
        {
            if (!Engine.assets.Find(texture, ref texture_asset))
            {
                return false;
            }

            half_sprite_width = sprite_width / 2.0f;
            half_sprite_height = sprite_height / 2.0f;
            cull_radius = (float)Math.Sqrt(half_sprite_width * half_sprite_width + half_sprite_height * half_sprite_height);

            sprite_cols_per_row = Math.Max(1, texture_asset.width / sprite_width);
            total_sprites = sprite_cols_per_row * Math.Max(1, texture_asset.height / sprite_height);
            uv_spacing_x = (float)sprite_width / texture_asset.width;
            uv_spacing_y = (float)sprite_height / texture_asset.height;
            return true;
        }

        /// <summary>
        /// Writes the corners of a sprite centered on x, y into verts, stride floats apart from
        /// offset, in the order the quad indices expect: bottom left, top left, bottom right, top
        /// right.
        /// </summary>
        public void GetSpriteVerts(float x, float y, float z, float[] verts, int offset, int stride)
        {
            float left = x - half_sprite_width, right = x + half_sprite_width;
            float bottom = y - half_sprite_height, top = y + half_sprite_height;
            SetCorner(verts, offset, left, bottom, z);
            SetCorner(verts, offset + stride, left, top, z);
            SetCorner(verts, offset + stride * 2, right, bottom, z);
            SetCorner(verts, offset + stride * 3, right, top, z);
        }

        /// <summary>
        /// Writes the texture coordinates of cell col, row for the same corners. Rows count down
        /// from the top of the texture, where v is 0; a flip swaps the two sides.
        /// </summary>
        public void GetSpriteUVs(int col, int row, bool flip_x, bool flip_y, float[] uvs, int offset, int stride)
        {
            float u_left = col * uv_spacing_x, u_right = u_left + uv_spacing_x;
            float v_top = row * uv_spacing_y, v_bottom = v_top + uv_spacing_y;
            if (flip_x)
            {
                float t = u_left; u_left = u_right; u_right = t;
            }
            if (flip_y)
            {
                float t = v_top; v_top = v_bottom; v_bottom = t;
            }
            uvs[offset] = u_left; uvs[offset + 1] = v_bottom;
            uvs[offset + stride] = u_left; uvs[offset + stride + 1] = v_top;
            uvs[offset + stride * 2] = u_right; uvs[offset + stride * 2 + 1] = v_bottom;
            uvs[offset + stride * 3] = u_right; uvs[offset + stride * 3 + 1] = v_top;
        }

        static void SetCorner(float[] verts, int offset, float x, float y, float z)
        {
            verts[offset] = x;
            verts[offset + 1] = y;
            verts[offset + 2] = z;
        }
    }
}
