/*
 * Bit flags for the sides and corners of a tile border, a border type, and corner masks built from
 * side pairs. Side flags occupy bits 0 to 3 and corner flags bits 4 to 7, so any combination fits
 * in the low byte and can be tested with bitwise AND. The long named members are only ORs of those
 * eight bits.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using aldeTor.Assets;
using aldeTor.Render;
using aldeTor.Time;

namespace aldeTor.Assets
{
    public enum TileBorderMask : uint
    {
        /// <summary>
        /// No bits set, which is also the value of an unset mask field.
        /// </summary>
        Center                                              = 0,
        Left                                                = 1 << 0,
        Right                                               = 1 << 1,
        Top                                                 = 1 << 2,
        Bottom                                              = 1 << 3,
        Left_Right                                          = Left | Right,
        Left_Bottom                                         = Left | Bottom,
        Right_Bottom                                        = Right | Bottom,
        Left_Right_Bottom                                   = Left | Right | Bottom,
        Left_Top                                            = Left | Top,
        Right_Top                                           = Right | Top,
        Left_Right_Top                                      = Left | Right | Top,
        Bottom_Top                                          = Bottom | Top,
        Left_Bottom_Top                                     = Left | Bottom | Top,
        Right_Bottom_Top                                    = Right | Bottom | Top,
        Left_Right_Bottom_Top                               = Left | Right | Bottom | Top,
        /// <summary>
        /// An alias for all four side bits: 1 | 2 | 4 | 8 = 15.
        /// </summary>
        Sides                                               = Left_Right_Bottom_Top,

        /// <summary>
        /// Corner bits start above the sides at 16, 32, 64 and 128, so Corners is 240.
        /// </summary>
        Left_Bottom_Corner                                  = 1 << 4,
        Right_Bottom_Corner                                 = 1 << 5,
        Left_Top_Corner                                     = 1 << 6,
        Right_Top_Corner                                    = 1 << 7,
        Corners                                             = Left_Bottom_Corner | Right_Bottom_Corner | Left_Top_Corner | Right_Top_Corner,

        /// <summary>
        /// Value 16 | 2 = 18: one corner bit plus one side bit.
        /// </summary>
        Left_Bottom_Corner_Right                            = Left_Bottom_Corner | Right,
        Left_Bottom_Corner_Top                              = Left_Bottom_Corner | Top,
        /// <summary>
        /// Right_Top already contains Top, so ORing Top again changes nothing: the value is 16 | 2
        /// | 4 = 22.
        /// </summary>
        Left_Bottom_Corner_Right_Top                        = Left_Bottom_Corner | Right_Top | Top,
        Right_Bottom_Corner_Left                            = Right_Bottom_Corner | Left,
        Right_Bottom_Corner_Top                             = Right_Bottom_Corner | Top,
        Right_Bottom_Corner_Left_Top                        = Right_Bottom_Corner | Left_Top | Top,
        Left_Bottom_Corner_Right_Bottom_Corner              = Left_Bottom_Corner | Right_Bottom_Corner,
        Left_Bottom_Corner_Right_Bottom_Corner_Top          = Left_Bottom_Corner | Right_Bottom_Corner | Top,
        Left_Top_Corner_Right                               = Left_Top_Corner | Right,
        Left_Top_Corner_Bottom                              = Left_Top_Corner | Bottom,
        /// <summary>
        /// Likewise Right_Bottom already holds Bottom, giving 64 | 2 | 8 = 74.
        /// </summary>
        Left_Top_Corner_Right_Bottom                        = Left_Top_Corner | Right_Bottom | Bottom,
        Left_Bottom_Corner_Left_Top_Corner                  = Left_Bottom_Corner | Left_Top_Corner,
        Left_Bottom_Corner_Left_Top_Corner_Right            = Left_Bottom_Corner | Left_Top_Corner | Right,
        Right_Bottom_Corner_Left_Top_Corner                 = Right_Bottom_Corner | Left_Top_Corner,
        Left_Bottom_Corner_Right_Bottom_Corner_Left_Top_Corner = Left_Bottom_Corner | Right_Bottom_Corner | Left_Top_Corner,
        Right_Top_Corner_Left                               = Right_Top_Corner | Left,
        Right_Top_Corner_Bottom                             = Right_Top_Corner | Bottom,
        Right_Top_Corner_Left_Bottom                        = Right_Top_Corner | Left_Bottom | Bottom,
        Left_Top_Corner_Right_Top_Corner                    = Left_Top_Corner | Right_Top_Corner,
        Left_Top_Corner_Right_Top_Corner_Bottom             = Left_Top_Corner | Right_Top_Corner | Bottom,
        Left_Bottom_Corner_Right_Top_Corner                 = Left_Bottom_Corner | Right_Top_Corner,
        Right_Bottom_Corner_Right_Top_Corner                = Right_Bottom_Corner | Right_Top_Corner,
        Right_Bottom_Corner_Right_Top_Corner_Left           = Right_Bottom_Corner | Right_Top_Corner | Left,
        Left_Bottom_Corner_Right_Bottom_Corner_Right_Top_Corner = Left_Bottom_Corner | Right_Bottom_Corner | Right_Top_Corner,
        Left_Bottom_Corner_Left_Top_Corner_Right_Top_Corner = Left_Bottom_Corner | Left_Top_Corner | Right_Top_Corner,
        /// <summary>
        /// A second name for Corners, 240; because the two values are equal, a switch statement
        /// cannot list both.
        /// </summary>
        Left_Bottom_Corner_Right_Bottom_Corner_Left_Top_Corner_Right_Top_Corner = Corners
    }

    /// <summary>
    /// None is 0, so a default-initialised field has no border type.
    /// </summary>
    public enum TileBorderType
    {
        None = 0,
        Edge,
        ExternalTrim,
        InternalTrim
    }
    
    /// <summary>
    /// Each value is the two side bits that meet at the named corner, not the corner bit. For
    /// example, Left_Bottom_Corner here is 1 | 8 = 9, while TileBorderMask.Left_Bottom_Corner is
    /// 16.
    /// </summary>
    public enum TileBorderTrimCornerSkipMasks : uint
    { 
        Left_Bottom_Corner = (uint)TileBorderMask.Left_Bottom,
        Right_Bottom_Corner = (uint)TileBorderMask.Right_Bottom,
        Left_Top_Corner = (uint)TileBorderMask.Left_Top,
        Right_Top_Corner = (uint)TileBorderMask.Right_Top,
    }
}
