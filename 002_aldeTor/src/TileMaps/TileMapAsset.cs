using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Graphics;
using aldeTor.Collision;
using aldeTor.Mathematics;
using aldeTor.Render;
using aldeTor.TileMaps;
using aldeTor.Assets;
using aldeTor.Time;

namespace aldeTor.TileMaps
{
    /// <summary>
    /// Values equal the bits per stored tile index, so they can be used as a bit width.
    /// </summary>
    public enum eTileStorageFormat
    {
        Byte = 8,
        Uns16 = 16,
    }

    /// <summary>
    /// What a tile map lookup returns for coordinates outside the map.
    /// </summary>
    public enum eEdgeMode
    {
        TileZero,
        Repeat,
        Clamp,
        Mirror
    }
}

namespace aldeTor.Assets
{
    /// <summary>
    /// A tile map under a name, so that map objects can share it; its holders see a replaced map.
    /// </summary>
    public class TileMapAsset : Asset
    {
        public TileMap map;
    }
}
