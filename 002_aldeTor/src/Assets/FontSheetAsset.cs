using System;
using System.Collections.Generic;
using aldeTor.GameObjects;

namespace aldeTor.Assets
{
    /// <summary>
    /// A sprite sheet whose cells are characters: characters lists them in cell order from cell
    /// 0, and every character is default_char_width wide. Lines are char_height apart, downward.
    /// </summary>
    public class FontSheetAsset : SpriteSheetAsset
    {
        public string characters;
        public float default_char_width;
        public float char_height;
        public float space_width;

        Dictionary<char, FontChar> chars;

        public FontSheetAsset()
        {
            chars = new Dictionary<char, FontChar>();
        }

        public override bool Initialize()
        {
            bool ret = base.Initialize();
            if (default_char_width <= 0) default_char_width = sprite_width;
            if (char_height <= 0) char_height = sprite_height;
            if (space_width <= 0) space_width = default_char_width;

            chars.Clear();
            if (characters != null && sprite_cols_per_row > 0)
            {
                for (int i = 0; i < characters.Length; i++)
                {
                    FontChar fc = new FontChar();
                    fc.colomn = i % sprite_cols_per_row;
                    fc.row = i / sprite_cols_per_row;
                    fc.width = default_char_width;
                    chars[characters[i]] = fc;
                }
            }
            return ret;
        }

        // null when the sheet has no such character
        public FontChar GetSprite(char c)
        {
            FontChar fc;
            chars.TryGetValue(c, out fc);
            return fc;
        }

        float GetCharWidth(char c)
        {
            if (c == ' ')
                return space_width;
            FontChar fc = GetSprite(c);
            return (fc == null) ? default_char_width : fc.width;
        }

        // width of the line that starts at start
        public float GetTextLineWidth(char[] chars, int count, int start)
        {
            float width = 0;
            for (int i = start; i < count && chars[i] != '\n'; i++)
                width += GetCharWidth(chars[i]);
            return width;
        }

        // width of the widest line
        public float GetTextWidth(string text)
        {
            if (text == null)
                return 0;
            char[] c = text.ToCharArray();
            float width = 0;
            for (int start = 0; start <= c.Length; start++)
            {
                if (start == 0 || c[start - 1] == '\n')
                    width = Math.Max(width, GetTextLineWidth(c, c.Length, start));
            }
            return width;
        }

        /// <summary>
        /// How far the line starting at start moves along x: 0 left justified, back by its width
        /// right justified, back by half its width centered.
        /// </summary>
        public float GetTextLineJustificationOffset(char[] chars, int count, int start, eTextHorzJustify justify)
        {
            switch (justify)
            {
                case eTextHorzJustify.Right:
                    return -GetTextLineWidth(chars, count, start);
                case eTextHorzJustify.Center:
                    return -GetTextLineWidth(chars, count, start) / 2.0f;
            }
            return 0;
        }

        /// <summary>
        /// How far the first line moves along y so that the block of lines from start sits as
        /// justify says around the given y.
        /// </summary>
        public float GetTextLineJustificationOffset(char[] chars, int count, int start, eTextVertJustify justify)
        {
            int lines = 1;
            for (int i = start; i < count; i++)
            {
                if (chars[i] == '\n')
                    lines++;
            }
            switch (justify)
            {
                case eTextVertJustify.Top:
                    return -char_height / 2.0f;
                case eTextVertJustify.Bottom:
                    return (lines - 1) * char_height + char_height / 2.0f;
                case eTextVertJustify.Center:
                    return (lines - 1) * char_height / 2.0f;
            }
            return 0;
        }
    }
}
