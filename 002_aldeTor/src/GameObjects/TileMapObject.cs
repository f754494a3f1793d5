/*
 * Renders a tilemap with a sprite sheet and answers tile queries in world space. Assets are
 * referred to by name and loaded lazily by FindAssets at the start of each Loop, so the object can
 * exist before its assets are registered. The map's lower-left corner is at center, and each tile
 * spans one sprite's width and height. GetMapCoords turns world points into tile indices for
 * PointTest and the platform tests. Tile properties and slopes come from the properties sheet when
 * one is loaded, otherwise from the lookup sheet.
 */
using System;

using aldeTor.Helpers;
using aldeTor.Triggers;
using aldeTor.Scenes;
using aldeTor.Scripting;

namespace aldeTor.GameObjects
{
    public class TileMapObject : RenderObject
    {
        public string tilemap;
        public Assets.TileMapAsset tilemap_asset;

        public string spritesheet;
        public Assets.SpriteSheetAsset spritesheet_asset;

        public string tileproperties_sheet;
        public Assets.TilePropertiesSheetAsset tileproperties_sheet_asset;

        public string tilelookup_sheet;
        public Assets.TileLookupSheetAsset tilelookup_sheet_asset;

        /// <summary>
        /// The base box is the map's extent from the origin; bounding_box is that box placed by
        /// UpdateBoundingBox.
        /// </summary>
        public Collision.CollisionRect base_bounding_box;
        public Collision.CollisionRect bounding_box;

        public bool force_redraw;

        public bool use_tile_animations;

        public bool draw_tile_borders;

        public TileMapObject()
        {
            spritesheet = "";
            tileproperties_sheet = "";
            tilemap = "";

            bounding_box = new Collision.CollisionRect();
            base_bounding_box = new Collision.CollisionRect();
        }

        public override void Dispose()
        {
            base.Dispose();

            tilemap_asset = null;
            tileproperties_sheet = null;
            spritesheet_asset = null;
        }

        /// <summary>
        /// Needs both the sprite sheet and the tilemap. Example: a 40x20 map of 16 px sprites gives
        /// a 640 by 320 box.
        /// </summary>
        public void BuildBaseBoundingBox()
        {
            base_bounding_box.left = 0;
            base_bounding_box.bottom = 0;
            base_bounding_box.right = spritesheet_asset.sprite_width * tilemap_asset.map.width;
            base_bounding_box.top = spritesheet_asset.sprite_height * tilemap_asset.map.height;
        }
        
        /// <summary>
        /// The name is stored only when the asset is found, so a failed name leaves the previous
        /// name in place.
        /// </summary>
        public bool SetSpriteSheet(string spritesheet)
        {
            Engine.assets.Find<Assets.SpriteSheetAsset>(spritesheet, ref spritesheet_asset);
            if (spritesheet_asset != null)
            {
                if (tilemap_asset != null)
                {
                    BuildBaseBoundingBox();
                }
                this.spritesheet = spritesheet;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each lookup runs only while its asset is still null. The base box is built by whichever
        /// of the tilemap or sprite sheet lookups succeeds second.
        /// </summary>
        public void FindAssets()
        {
            if (tilemap_asset == null)
            {
                Engine.assets.Find<Assets.TileMapAsset>(tilemap, ref tilemap_asset);
                if (tilemap_asset != null && spritesheet_asset != null)
                {
                    BuildBaseBoundingBox();
                }
            }
            if (tileproperties_sheet_asset == null &&
                !String.IsNullOrEmpty(tileproperties_sheet))
            {
                Engine.assets.Find<Assets.TilePropertiesSheetAsset>(tileproperties_sheet, ref tileproperties_sheet_asset);
            }
            if (tilelookup_sheet_asset == null &&
                !String.IsNullOrEmpty(tilelookup_sheet))
            {
                Engine.assets.Find<Assets.TileLookupSheetAsset>(tilelookup_sheet, ref tilelookup_sheet_asset);
            }
            if (spritesheet_asset == null)
            {
                SetSpriteSheet(spritesheet);
            }
        }

        public void UpdateBoundingBox()
        {
            bounding_box.Set(base_bounding_box, center);
        }

        public override void Loop(UInt32 time_delta)
        {
            FindAssets();
            base.Loop(time_delta);

            UpdateBoundingBox();
        }

        /// <summary>
        /// Sets tile to 0 and returns false when no map is loaded or the point is outside the map.
        /// </summary>
        public bool PointTest(Mathematics.Vec3 point, out int tile)
        {
            tile = 0;

            if (tilemap_asset == null)
            {
                return false;
            }

            int x;
            int y;
            if (!GetMapCoords(point, out x, out y))
            {
                return false;
            }

            tile = tilemap_asset.map.GetTile(x, y);

            return true;
        }

        /// <summary>
        /// The properties sheet takes priority. If it is loaded but has no entry for the tile, the
        /// lookup sheet is not tried.
        /// </summary>
        public bool GetTileProperties(int tile, out Assets.TileProperties properties)
        {
            properties = null;

            if (tileproperties_sheet_asset != null)
            {
                return tileproperties_sheet_asset.GetTileProperties(tile, out properties);
            }

            if (tilelookup_sheet_asset != null)
            {
                return tilelookup_sheet_asset.GetTileProperties(tile, out properties);
            }

            return false;
        }

        public bool GetTileSlope(int tile, out Assets.TileSlope slope)
        {
            slope = null;

            if (tileproperties_sheet_asset != null)
            {
                return tileproperties_sheet_asset.GetTileSlope(tile, out slope);
            }

            if (tilelookup_sheet_asset != null)
            {
                 return tilelookup_sheet_asset.GetTileSlope(tile, out slope);
            }

            return false;
        }

        public virtual bool PointTest(Mathematics.Vec3 point, out Assets.TileProperties tile_properties)
        {
            tile_properties = null;

            int tile;
            if (!PointTest(point, out tile))
            {
                return false;
            }

            return GetTileProperties(tile, out tile_properties);
        }

        /// <summary>
        /// Takes tile indices, not a world point, and requires tilemap_asset to be loaded.
        /// </summary>
        public virtual bool GetTileProps(int x, int y, out Assets.TileProperties tile_properties)
        {
            tile_properties = null;

            int tile = tilemap_asset.map.GetTile(x, y);

            return GetTileProperties(tile, out tile_properties);
        }
        
        public virtual bool GetTileProps(int x, int y, out int tile_number, out Assets.TileProperties tile_properties)
        {
            tile_properties = null;

            int tile = tilemap_asset.map.GetTile(x, y);
            tile_number = tile;

            return GetTileProperties(tile, out tile_properties);
        }

        /// <summary>
        /// Example: center (100, 50), 16 px sprites and a 10x5 map give right 260 and top 130. The
        /// point (133, 70) maps to tile (2, 1), while x = 90 gives x = 0 and false.
        /// </summary>
        public bool GetMapCoords(Mathematics.Vec3 point, out int x, out int y)
        {
            float left;
            float right;
            float bottom;
            float top;
            bool ret = false;

            x = 0;
            y = 0;

            if (tilemap_asset == null ||
                spritesheet_asset == null)
            {
                return false;
            }

            left = center.x;
            right = tilemap_asset.map.width * spritesheet_asset.sprite_width;
            right = right + left;

            bottom = center.y;
            top = tilemap_asset.map.height * spritesheet_asset.sprite_height;
            top = top + bottom;

            ret = true;

            // Right and top edges are exclusive, so a point exactly on the far edge is clamped to
            // the last tile and returns false.
            if (point.x < left)
            {
                x = 0;
                ret = false;
            }
            else if (point.x >= right)
            {
                x = tilemap_asset.map.width - 1;
                ret = false;
            }
            else
            {
                x = (int)((point.x - left) / (float)spritesheet_asset.sprite_width);
            }

            if (point.y < bottom)
            {
                y = 0;
                ret = false;
            }
            else if (point.y >= top)
            {
                y = tilemap_asset.map.height - 1;
                ret = false;
            }
            else
            {
                y = (int)((point.y - bottom) / (float)spritesheet_asset.sprite_height);
            }

            return ret;
        }

        /// <summary>
        /// Checks only the kind of tile under the point: it must be a platform whose slope equals
        /// slope_match exactly. Where the point lies within the tile does not matter.
        /// </summary>
        public bool PlatformTest(Mathematics.Vec3 point, float slope_match)
        {
            if (tilemap_asset == null)
            {
                return false;
            }
            if (spritesheet_asset == null)
            {
                return false;
            }

            int tile_x;
            int tile_y;
            if (!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            int tile = tilemap_asset.map.GetTile(tile_x, tile_y);
            Assets.TileProperties tile_prop;
            if (!GetTileProperties(tile, out tile_prop))
            {
                return false;
            }

            if (!tile_prop.is_platform)
            {
                return false;
            }

            Assets.TileSlope tile_slope;
            if (!GetTileSlope(tile, out tile_slope))
            {
                return false;
            }

            if (tile_slope.slope != slope_match)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Within the tile, the surface is sprite_height * y_intercept + check_x * slope. The point
        /// counts when it lies between the surface and thickness * sprite_height below it. Example:
        /// a 16 px tile with intercept 0.5, slope 0.25 and check_x 8 gives a surface at 10; with
        /// thickness 0.25 the bottom is at 6, so check_y 7 passes. On failure platform_y stays at
        /// point.y.
        /// </summary>
        public bool PlatformTest(Mathematics.Vec3 point, out float platform_y)
        {
            platform_y = point.y;

            if (tilemap_asset == null)
            {
                return false;
            }
            if (spritesheet_asset == null)
            {
                return false;
            }

            int tile_x;
            int tile_y;
            if (!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            int tile = tilemap_asset.map.GetTile(tile_x, tile_y);
            Assets.TileProperties tile_prop;
            if (!GetTileProperties(tile, out tile_prop))
            {
                return false;
            }

            if (!tile_prop.is_platform)
            {
                return false;
            }

            Assets.TileSlope tile_slope;
            if (!GetTileSlope(tile, out tile_slope))
            {
                return false;
            }

            float tile_left = center.x + tile_x * spritesheet_asset.sprite_width;
            float tile_bottom = center.y + tile_y * spritesheet_asset.sprite_height;
            float check_x = point.x - tile_left;
            float check_y = point.y - tile_bottom;

            float platform_y_int = spritesheet_asset.sprite_height * tile_slope.y_intercept;
            float platform_y_check = platform_y_int + (check_x * tile_slope.slope);

            if (check_y > platform_y_check)
            {
                return false;
            }

            float platform_bottom = platform_y_check - (tile_slope.thickness * spritesheet_asset.sprite_height);

            if (check_y < platform_bottom)
            {
                return false;
            }

            platform_y = tile_bottom + platform_y_check;

            return true;
        }

        /// <summary>
        /// Works like the surface test above, but platform_y is set to the surface before the
        /// height checks, so it holds that value even when those checks fail. A point at or below
        /// the surface whose previous point was above it counts as landing, however far below the
        /// surface it now is.
        /// </summary>
        public bool PlatformFallTest(Mathematics.Vec3 point, Mathematics.Vec3 prev_point, out float platform_y)
        {
            platform_y = point.y;

            if (tilemap_asset == null)
            {
                return false;
            }
            if (spritesheet_asset == null)
            {
                return false;
            }

            int tile_x;
            int tile_y;
            if (!GetMapCoords(point, out tile_x, out tile_y))
            {
                return false;
            }

            int tile = tilemap_asset.map.GetTile(tile_x, tile_y);
            Assets.TileProperties tile_prop;
            if (!GetTileProperties(tile, out tile_prop))
            {
                return false;
            }

            if (!tile_prop.is_platform)
            {
                return false;
            }

            Assets.TileSlope tile_slope;
            if (!GetTileSlope(tile, out tile_slope))
            {
                return false;
            }

            float tile_left = center.x + tile_x * spritesheet_asset.sprite_width;
            float tile_bottom = center.y + tile_y * spritesheet_asset.sprite_height;
            float check_x = point.x - tile_left;
            float check_y = point.y - tile_bottom;

            float platform_y_int = spritesheet_asset.sprite_height * tile_slope.y_intercept;
            float platform_y_check = platform_y_int + (check_x * tile_slope.slope);
            platform_y = tile_bottom + platform_y_check;

            if (check_y > platform_y_check)
            {
                return false;
            }

            if (prev_point.y > platform_y)
            {
                return true;
            }

            float platform_bottom = platform_y_check - (tile_slope.thickness * spritesheet_asset.sprite_height);

            if (check_y < platform_bottom)
            {
                return false;
            }

            return true;
        }
    }
}
