/*
 * The kinds of render list node, Sprite first as 0, and the two Z sort directions.
 */
using aldeTor.Mathematics;
using aldeTor.Assets;
using aldeTor.Collision;

namespace aldeTor.Render
{
    public enum RenderListNodeType
    {
        Sprite,
        TileMap,
        Text,
        TrueTypeText
    }
    
    public enum RenderListSortOrder
    {
        GreaterZ,
        LesserZ,
    }
}
