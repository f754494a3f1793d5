/*
 * Maps tile numbers to shared property objects and slopes. Loaded data supplies named property
 * sets and a table from tile number to type name. Initialize resolves each type name into
 * properties_by_tile and skips names that have no property set. The lookups fall back to the
 * "default" properties or to a default slope, and return false when they do.
 */
using System.Collections.Generic;

namespace aldeTor.Assets {
    public class TilePropertiesSheetAsset : Asset {
        public Dictionary<string, TileProperties> properties_by_type;
        public Dictionary<int, string> tile_types;
        public Dictionary<int, TileSlope> tile_slopes;

        public Dictionary<int, TileProperties> properties_by_tile;
        TileSlope default_slope;

        public TilePropertiesSheetAsset() {
            properties_by_type = new Dictionary<string, TileProperties>();
            properties_by_tile = new Dictionary<int, TileProperties>();
            tile_types = new Dictionary<int, string>();
            tile_slopes = new Dictionary<int, TileSlope>();
            default_slope = new TileSlope();

            // Tiles that Initialize could not resolve receive this entry, so GetTileProperties
            // depends on it being present.
            properties_by_type["default"] = new TileProperties();
        }

        public override bool Initialize() {
            TileProperties properties = null;

            foreach (KeyValuePair<int, string> item in tile_types) {
                // A tile whose type name has no entry stays out of properties_by_tile and later
                // gets the default.
                if (properties_by_type.TryGetValue(item.Value, out properties)) {
                    properties_by_tile[item.Key] = properties;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns false when the default is handed back, although properties is still set.
        /// </summary>
        public bool GetTileProperties(int tile, out TileProperties properties) {
            if (properties_by_tile.TryGetValue(tile, out properties)) {
                return true;
            }

            properties = properties_by_type["default"];
            return false;
        }

        /// <summary>
        /// tile_slopes is read directly; it is not filled by Initialize.
        /// </summary>
        public bool GetTileSlope(int tile, out TileSlope slope) {
            if (tile_slopes.TryGetValue(tile, out slope)) {
                return true;
            }

            slope = default_slope;
            return false;
        }
    }
}
