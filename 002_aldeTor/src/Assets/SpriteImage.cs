using System.Collections.Generic;

namespace aldeTor.Assets
{
    /// <summary>
    /// One cell of a sprite sheet, by column and row, with its mirroring.
    /// </summary>
    public class SpriteImage
    {
        public int colomn;
        public int row;
        public bool flip_x;
        public bool flip_y;

        // same order as QuadBatch.AddSprite: column, row, then the flips
        public void Set(int colomn, int row, bool flip_x, bool flip_y)
        {
            this.colomn = colomn;
            this.row = row;
            this.flip_x = flip_x;
            this.flip_y = flip_y;
        }

        public void Set(SpriteImage src)
        {
            Set(src.colomn, src.row, src.flip_x, src.flip_y);
        }

        // the image a table holds for key; false, and unchanged, when it holds none
        public bool Set<T>(Dictionary<T, SpriteImage> images, T key)
        {
            SpriteImage src;
            if (!images.TryGetValue(key, out src))
                return false;
            Set(src);
            return true;
        }
    }
}
