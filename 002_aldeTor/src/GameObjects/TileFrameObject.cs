/*
 * Draws a frame of any size from a tile frame sheet's border, corner and center tiles. Loop waits
 * until the frame sheet asset is found. It then calls Resize once with the current width and
 * height, which builds or reuses a tilemap laid out for that size. After that it runs the normal
 * TileMapObject loop.
 */
using aldeTor.Helpers;
using aldeTor.Triggers;
using aldeTor.Scenes;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class TileFrameObject : TileMapObject
    {
        public string tileframesheet;
        public Assets.TileFrameSheetAsset tileframesheet_asset;

        public int width;
        public int height;

        /// <summary>
        /// Set after the first Resize; changing width or height afterwards takes effect only
        /// through a direct call to Resize.
        /// </summary>
        public bool setup;

        /// <summary>
        /// Requires tileframesheet_asset to be loaded, since the tiles come from it.
        /// </summary>
        public bool Resize(int w, int h)
        {
            width = w;
            height = h;

            // The name joins the sprite sheet, frame sheet and size, such as "ui.frame.5x3", so
            // frames with the same look and size share one tilemap asset.
            string tilemap_name = spritesheet + "." + tileframesheet + "." + width + "x" + height;
            tilemap = tilemap_name;
            Assets.TileMapAsset found_tilemap_asset = null;
            // The map is built only when no asset of this name is registered yet.
            if (!Engine.assets.Find<Assets.TileMapAsset>(tilemap_name, ref found_tilemap_asset))
            {
                found_tilemap_asset = new Assets.TileMapAsset();
                found_tilemap_asset.map = new TileMaps.TileMap(width, height, TileMaps.eEdgeMode.TileZero);
                found_tilemap_asset.map.render_tile_zero = true;
                found_tilemap_asset.name = tilemap_name;
                Engine.assets.Add(found_tilemap_asset);

                // The left and right columns take priority over the bottom and top rows. For a 5x3
                // map, x=0 and x=4 get side tiles; for x=1..3, y=0 is bottom, y=2 is top and y=1
                // is center.
                for (int x = 0; x < found_tilemap_asset.map.width; x++)
                {
                    for (int y = 0; y < found_tilemap_asset.map.height; y++)
                    {
                        if (x == 0)
                        {
                            found_tilemap_asset.map.SetTile(x, y, tileframesheet_asset.left_tile);
                        }
                        else if (x == found_tilemap_asset.map.width - 1)
                        {
                            found_tilemap_asset.map.SetTile(x, y, tileframesheet_asset.right_tile);
                        }
                        else if (y == 0)
                        {
                            found_tilemap_asset.map.SetTile(x, y, tileframesheet_asset.bottom_tile);
                        }
                        else if (y == found_tilemap_asset.map.height - 1)
                        {
                            found_tilemap_asset.map.SetTile(x, y, tileframesheet_asset.top_tile);
                        }
                        else
                        {
                            found_tilemap_asset.map.SetTile(x, y, tileframesheet_asset.center_tile);
                        }
                    }
                }

                // The corners are set after the fill because the loop gave each corner cell a side
                // tile.
                found_tilemap_asset.map.SetTile(0, 0, tileframesheet_asset.bottom_left_tile);
                found_tilemap_asset.map.SetTile(found_tilemap_asset.map.width - 1, 0, tileframesheet_asset.bottom_right_tile);
                found_tilemap_asset.map.SetTile(0, found_tilemap_asset.map.height - 1, tileframesheet_asset.top_left_tile);
                found_tilemap_asset.map.SetTile(found_tilemap_asset.map.width - 1, found_tilemap_asset.map.height - 1, tileframesheet_asset.top_right_tile);
            }
            // tilemap_asset is taken from the registry whether the map was just built or already
            // existed.
            Engine.assets.Find<Assets.TileMapAsset>(tilemap_name, ref tilemap_asset);

            return true;
        }

        public override void Loop(uint time_delta)
        {
            if (tileframesheet_asset == null)
            {
                if (!Engine.assets.Find<Assets.TileFrameSheetAsset>(tileframesheet, ref tileframesheet_asset))
                {
                    return;
                }
            }
            if (!setup)
            {
                Resize(width, height);
                force_redraw = true;
                setup = true;
            }
            if (setup)
            {
                base.Loop(time_delta);
            }
        }
    }
}
