/*
 * Horizontal and vertical text justification choices; Left and Center_of_FirstLine are 0, so they
 * are the defaults.
 */
using aldeTor;
using aldeTor.Assets;
using aldeTor.Collision;
using aldeTor.Helpers;
using aldeTor.Render;

namespace aldeTor.GameObjects
{
    public enum eTextHorzJustify
    {
        Left = 0,
        Right,
        Center
    }
    
    public enum eTextVertJustify
    {
        Center_of_FirstLine = 0,
        Bottom,
        Center,
        Top
    }
}
