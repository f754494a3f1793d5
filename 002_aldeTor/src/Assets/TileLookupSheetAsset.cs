/*
 * Turns tile numbers stored in a map into sprite images, grouping tiles by material so that edges
 * and trims can be picked from neighbouring cells. Initialize must run after loading: it numbers
 * each tile from its key, resolves its properties and slope, and files every material tile into a
 * TileMaterialSet. That set indexes tiles by border type and neighbour mask and records
 * interchangeable alternates. At draw time GetSpriteImages builds neighbour masks with the build_*
 * helpers and asks the material sets for matching edge, interior-trim and exterior-trim tiles.
 * EdgeCorrect and Randomize use the same indexes to rewrite map cells, and TileAnimation maps a
 * tile number to a frame by time and cell position.
 */
using System;
using System.Collections.Generic;
using aldeTor.GameObjects;
using aldeTor.Mathematics;
using aldeTor.TileMaps;

namespace aldeTor.Assets {
    /// <summary>
    /// One tile definition. number is overwritten from the sheet's dictionary key in Initialize,
    /// which also resolves properties and slope.
    /// </summary>
    public class Tile {
        public int number;
        public string material;
        public SpriteImage image;
        public bool hide_from_editor;
        public TileBorderType border_type;
        public TileBorderMask border_mask;
        public string properties_type;
        public TileProperties properties;
        public TileSlope slope;

        /// <summary>
        /// A new tile is a plain center tile: border type None and mask Center.
        /// </summary>
        public Tile() {
            border_type = TileBorderType.None;
            border_mask = TileBorderMask.Center;
        }

        /// <summary>
        /// True only when this tile has a non-empty material and b's material is the same string,
        /// compared ordinally. The test is one-sided: an empty material on this tile gives false
        /// even when b's material is also empty.
        /// </summary>
        public bool CompareMaterial(Tile b) {
            if (b == null) { return false; }
            if (String.IsNullOrEmpty(this.material)) { return false; }
            if (this.material.Equals(b.material)) { return true; }

            return false;
        }

        /// <summary>
        /// Same rule against a material set's name, so a tile with no material never matches any
        /// set.
        /// </summary>
        public bool CompareMaterial(TileMaterialSet material) {
            if (material == null) { return false; }
            if (String.IsNullOrEmpty(this.material)) { return false; }
            if (this.material.Equals(material.material)) { return true; }

            return false;
        }
    }


    /// <summary>
    /// Tiles that share one material. layer orders materials for trim, with higher layers laying
    /// trim over lower ones. The flags choose which tile kinds GetSpriteImages adds for cells of
    /// this material.
    /// </summary>
    public class TileMaterialSet {
        public string material;
        public int layer;
        public Dictionary<int, Tile> tiles;
        /// <summary>
        /// Border type, then mask key, then the tiles registered under that key.
        /// </summary>
        public Dictionary<TileBorderType, Dictionary<TileBorderMask, List<Tile>>> tiles_by_mask;
        /// <summary>
        /// Tile number mapped to every tile with the same border type and mask, the tile itself
        /// included. AddTile fills it and Randomize reads it.
        /// </summary>
        public Dictionary<int, List<Tile>> alternates;
        public bool auto_add_trim_combinations;
        public bool use_external_trim;
        public bool use_internal_trim;
        public bool force_edge_tiles;

        public TileMaterialSet() {
            tiles = new Dictionary<int, Tile>();
            tiles_by_mask = new Dictionary<TileBorderType, Dictionary<TileBorderMask, List<Tile>>>();
            alternates = new Dictionary<int, List<Tile>>();
            // Only this flag defaults to on; the other three start false. AddTile reads it at the
            // moment a tile is added, so it has to be set before Initialize files the tiles.
            auto_add_trim_combinations = true;
        }

        /// <summary>
        /// Registers tile under (tile.border_type, border_mask). The key can differ from the tile's
        /// own mask when called for trim combinations, but the overlap test always compares each
        /// tile's own border_mask.
        /// </summary>
        public void AddTileToMaskLookup(Tile tile, TileBorderMask border_mask) {
            uint common_bits;
            Boolean found_widest;
            Dictionary<TileBorderMask, List<Tile>> mask_lookup;

            if (!tiles_by_mask.TryGetValue(tile.border_type, out mask_lookup)) {
                mask_lookup = new Dictionary<TileBorderMask, List<Tile>>();
                tiles_by_mask[tile.border_type] = mask_lookup;
            }

            List<Tile> tile_list;
            if (!mask_lookup.TryGetValue(border_mask, out tile_list)) {
                tile_list = new List<Tile>();
                mask_lookup[border_mask] = tile_list;
            }

            /*
            Detect if tile is more specific form of existing mask tile.
            Scan over existing tiles, looking for ones whose mask bits
            overlap. If they do, compare each other, and make sure the
            newcomer is more specific version.  Only add the newcomer
            if there are no other tiles that more specific. If a more
            specific version is found, cull the less specific version.
            */

            found_widest = false;
            List<Tile> culls = new List<Tile>();
            foreach (Tile t in tile_list) {
                // A nonzero result means both tiles claim some of the same neighbour bits.
                common_bits = (uint)t.border_mask & (uint)tile.border_mask;

                if ((common_bits != 0)) {
                    // Numeric order stands for specificity: a mask holding every bit of another is
                    // at least as large, so a superset displaces its subset. Equal masks go to the
                    // else branch, so a second tile with an identical mask is never added and the
                    // first one is kept.
                    if (((uint)t.border_mask < (uint)tile.border_mask)) {
                        culls.Add(t);
                    }
                    else {
                        // An existing tile at least as wide blocks the newcomer and stops the
                        // scan, but tiles already marked for culling are still removed below.
                        found_widest = true;
                        break;
                    }
                }
            }
            if (!found_widest) {
                tile_list.Add(tile);
            }

            // Removal waits until after the scan because the list cannot change while it is being
            // enumerated.
            foreach (Tile cull in culls) {
                tile_list.Remove(cull);
            }
            culls.Clear();
        }

        public void AddTileToTrimCombinations(Tile tile) {
            // Only applies to tiles with border types ...
            if (tile.border_type == TileBorderType.None) { return; }

            // Files the tile under each enum value x that contains all of the tile's mask bits and
            // shares at least one of them. Example: a Left tile is filed under Left itself, which
            // does nothing because AddTile already filed it there and equal masks are not added
            // twice, and under every other declared value whose bits include Left.
            foreach (TileBorderMask x in Enum.GetValues(typeof(TileBorderMask))) {
                // if x bit also in mask, but a bit other than x is NOT in mask ...
                if ((tile.border_mask & x) != 0 && ((int)tile.border_mask & ~(int)x) == 0) {
                    // .... OK, add a mask-lookup entry for the singular bits we found that were in the tiles mask.
                    AddTileToMaskLookup(tile, x);
                }
            }
        }


        /// <summary>
        /// Adds a tile once per number; a repeated number is ignored, so the first definition wins.
        /// </summary>
        public void AddTile(Tile tile) {
            Tile t;

            if (tiles.TryGetValue(tile.number, out t)) { return; }

            AddTileToMaskLookup(tile, tile.border_mask);

            if (auto_add_trim_combinations) {
                AddTileToTrimCombinations(tile);
            }

            // The tile is stored before the scan so that it finds itself and lands in its own
            // alternates list.
            tiles[tile.number] = tile;
            alternates[tile.number] = new List<Tile>();
            // Alternates are kept symmetric. Example: tiles 5 and 9 are both Edge with mask Left.
            // Adding 9 sets alternates[9] to 5 and 9 in dictionary order, and appends 9 to
            // alternates[5].
            foreach (KeyValuePair<int, Tile> item in tiles) {
                t = item.Value;
                if (t.border_type == tile.border_type &&
                    t.border_mask == tile.border_mask) {
                    alternates[tile.number].Add(t);

                    // Keeps the new tile from being appended to its own list a second time.
                    if (t.number != tile.number) {
                        alternates[t.number].Add(tile);
                    }
                }
            }
        }



        /// <summary>
        /// Appends matches to the caller's list without clearing it. Returns false only when no
        /// tile of border_type was ever registered. A known type with no matching mask still
        /// returns true with nothing added, apart from the Edge fallback below.
        /// </summary>
        public bool GetTiles(TileBorderType border_type, TileBorderMask border_mask, List<Tile> tiles) {
            Dictionary<TileBorderMask, List<Tile>> mask_lookup;
            List<Tile> tile_list;

            if (!tiles_by_mask.TryGetValue(border_type, out mask_lookup)) { return false; }


            if (mask_lookup.TryGetValue(border_mask, out tile_list)) {
                foreach (Tile t in tile_list) {
                    tiles.Add(t);
                }
            }

            else if (border_type == TileBorderType.Edge &&
                mask_lookup.TryGetValue(TileBorderMask.Center, out tile_list)) {
                // ok, we fallback Edge tiles to their center tile.  We need this because 
                // forced edge tiles still try to do their trim tests, which means we may
                // not always get the base center tile chosen in the mask tests.  So,
                // we need to fallback to center if we didn't find it in the base type.
                foreach (Tile t in tile_list) {
                    tiles.Add(t);
                }
            }

            return true;
        }

        /// <summary>
        /// Comparison used by List.Sort to order material sets by ascending layer. Equal layers
        /// compare as 0, and because List.Sort is unstable their relative order after sorting is
        /// not fixed.
        /// </summary>
        public static int TileMaterialSetCompareByLayer(object a, object b) {
            TileMaterialSet aa, bb;

            aa = (TileMaterialSet)a;
            bb = (TileMaterialSet)b;

            if (aa.layer > bb.layer) { return 1; }
            if (aa.layer < bb.layer) { return -1; }

            return 0;
        }
    }


    /// <summary>
    /// Cycles a tile number through frames over time. A cell's position can shift the phase through
    /// x_mult and y_mult.
    /// </summary>
    public class TileAnimation {
        public uint frame_len;
        public uint frame_count;
        /// <summary>
        /// Frame index mapped to the tile number shown in that frame.
        /// </summary>
        public Dictionary<int, int> frames;
        public uint time_offset;
        public int x_mult;  // time offset modified by this value * x pos
        public int y_mult;  // time offset modified by this value * y pos

        public TileAnimation() {
            frames = new Dictionary<int, int>();
            // Until Initialize runs, a single frame of length one is assumed.
            frame_len = 1;
            frame_count = 1;
        }

        public void Initialize() {
            // frame_count follows the number of entries, so frames is read as keyed 0 to Count -
            // 1.
            frame_count = (uint)frames.Count;
        }

        /// <summary>
        /// Example: frame_len 10, four frame entries, time 57, x 2, x_mult 3, y_mult 0, time_offset
        /// 0. time becomes 63, 63 / 10 = 6, and 6 % 4 = 2, so frames[2] is returned. A frame index
        /// with no entry returns 0.
        /// </summary>
        public int GetTile(uint time, int x, int y) {
            int tile = 0;

            time += (uint)(x * x_mult);
            time += (uint)(y * y_mult);
            time += time_offset;
            time = (uint)(time / frame_len % frame_count);

            frames.TryGetValue((int)time, out tile);

            return tile;
        }
    }


    public class TileLookupSheetAsset : Asset {
        /// <summary>
        /// Tile number mapped to its definition as loaded; the keys become Tile.number in
        /// Initialize.
        /// </summary>
        public Dictionary<int, Tile> tiles;
        /// <summary>
        /// When set, neighbours outside the map count as joined, so map borders add no bits to the
        /// edge and interior-trim masks.
        /// </summary>
        public bool treat_offmap_as_same;
        public Dictionary<String, TileMaterialSet> materials;
        /// <summary>
        /// Filled by Initialize with the material sets that have use_external_trim, sorted by
        /// ascending layer.
        /// </summary>
        public List<TileMaterialSet> external_trim_materials;
        /// <summary>
        /// Tile number mapped to an animation. A cell holding that number shows the animation's
        /// current frame in the timed lookups.
        /// </summary>
        public Dictionary<int, TileAnimation> animations;
        public Dictionary<String, TileProperties> properties_by_type;
        /// <summary>
        /// One shared slope, given to every tile that has none and returned for unknown tile
        /// numbers.
        /// </summary>
        TileSlope default_slope;

        public TileLookupSheetAsset() {
            tiles = new Dictionary<int, Tile>();
            materials = new Dictionary<string, TileMaterialSet>();
            external_trim_materials = new List<TileMaterialSet>();
            animations = new Dictionary<int, TileAnimation>();
            properties_by_type = new Dictionary<string, TileProperties>();

            default_slope = new TileSlope();
            // Initialize and GetTileProperties both fall back to this "default" entry.
            properties_by_type["default"] = new TileProperties();
        }

        /// <summary>
        /// Must run after data is loaded and before any lookup, because lookups through materials,
        /// alternates or animation frame counts depend on it. Material sets already present in
        /// materials keep their settings. Missing sets are created with defaults: layer 0 and only
        /// auto_add_trim_combinations on.
        /// </summary>
        public override bool Initialize() {
            TileMaterialSet tile_material_set;
            Tile tile;
            TileProperties properties;

            foreach (KeyValuePair<int, Tile> item in tiles) {
                tile = item.Value;

                tile.number = item.Key;

                // An empty or unknown properties_type falls back to the shared default entry.
                if (!String.IsNullOrEmpty(tile.properties_type) &&
                    properties_by_type.TryGetValue(tile.properties_type, out properties)) {
                    tile.properties = properties_by_type[tile.properties_type];
                } else {
                    tile.properties = properties_by_type["default"];
                }

                if (tile.slope == null) {
                    tile.slope = default_slope;
                }

                // Tiles without a material stay out of every material set, so they never get
                // edges, trim or alternates.
                if (!String.IsNullOrEmpty(tile.material)) {
                    if (!materials.TryGetValue(tile.material, out tile_material_set)) {
                        tile_material_set = new TileMaterialSet();
                        tile_material_set.material = tile.material;
                        materials[tile.material] = tile_material_set;
                    }
                    tile_material_set.AddTile(tile);
                }
            }

            // Each set's name is taken from its dictionary key, so it matches the key that tiles
            // use to find the set.
            foreach (KeyValuePair<String, TileMaterialSet> item in materials) {
                item.Value.material = item.Key;
                if (item.Value.use_external_trim) {
                    external_trim_materials.Add(item.Value);
                }
            }
            // Because of this ascending order, GetSpriteImages appends external trim from lower
            // layers to higher ones.
            external_trim_materials.Sort(TileMaterialSet.TileMaterialSetCompareByLayer);

            foreach (KeyValuePair<int, TileAnimation> item in animations) {
                item.Value.Initialize();
            }
            return true;
        }

        /// <summary>
        /// Plain lookup with no animation.
        /// </summary>
        public bool GetTile(int tile_number, out Tile tile) {
            return tiles.TryGetValue(tile_number, out tile);
        }

        /// <summary>
        /// Looks up the number stored in the map cell.
        /// </summary>
        public bool GetTile(TileMap map, int x, int y, out Tile tile) {
            return GetTile(map.GetTile(x, y), out tile);
        }



        /// <summary>
        /// An animated number is swapped for its current frame. Position (0, 0) is passed, so no
        /// position shift applies.
        /// </summary>
        public bool GetTile(int tile_number, uint time, out Tile tile) {
            TileAnimation anim;
            if (animations.TryGetValue(tile_number, out anim)) {
                tile_number = anim.GetTile(time, 0, 0);
            }

            return tiles.TryGetValue(tile_number, out tile);
        }

        /// <summary>
        /// Same as the overload above, except that the cell position shifts the animation phase.
        /// </summary>
        public bool GetTile(TileMap map, int x, int y, uint time, out Tile tile) {
            TileAnimation anim;
            int tile_number = map.GetTile(x, y);

            if (animations.TryGetValue(tile_number, out anim)) {
                tile_number = anim.GetTile(time, x, y);
            }

            return tiles.TryGetValue(tile_number, out tile);
        }

        /// <summary>
        /// Always returns true. properties falls back to the "default" entry when the tile is
        /// unknown or has no resolved properties.
        /// </summary>
        public bool GetTileProperties(int tile_number, out TileProperties properties) {
            properties = null;
            Tile tile;

            if (tiles.TryGetValue(tile_number, out tile)) {
                if (tile.properties == null) {
                    properties_by_type.TryGetValue(tile.properties_type, out tile.properties);
                }
                properties = tile.properties;
            }

            if (properties == null) {
                properties = properties_by_type["default"];
            }

            return true;
        }

        public bool GetTileProperties(aldeTor.TileMaps.TileMap map, int x, int y, out TileProperties properties) {
            return GetTileProperties(map.GetTile(x, y), out properties);
        }

        /// <summary>
        /// Always returns true, with the shared default slope for unknown numbers.
        /// </summary>
        public bool GetTileSlope(int tile_number, out TileSlope slope) {
            Tile tile;
            if (tiles.TryGetValue(tile_number, out tile)) {
                slope = tile.slope;
            } else {
                slope = default_slope;
            }

            return true;
        }

        public bool GetTileSlope(aldeTor.TileMaps.TileMap map, int x, int y, out TileSlope slope) {
            return GetTileSlope(map.GetTile(x, y), out slope);
        }

        /// <summary>
        /// Appends tiles from the named material set. Returns false when the material is not
        /// registered or has no tiles of that border type.
        /// </summary>
        public bool GetTiles(string material, TileBorderType border_type, TileBorderMask border_mask, List<Tile> tiles) {
            TileMaterialSet material_tiles = null;

            if (!materials.TryGetValue(material, out material_tiles)) { return false; }

            return material_tiles.GetTiles(border_type, border_mask, tiles);
        }

        /// <summary>
        /// False when the cell's number is not a known tile; otherwise test_tile must have a
        /// non-empty material equal to the cell's.
        /// </summary>
        public bool CompareTileMaterial(TileMap map, int x, int y, Tile test_tile) {
            Tile tile = null;

            if (!GetTile(map, x, y, out tile)) { return false; }

            return test_tile.CompareMaterial(tile);
        }

        /// <summary>
        /// True when the cell holds a known tile whose material is this set's.
        /// </summary>
        public bool CompareTileMaterial(TileMap map, int x, int y, TileMaterialSet material) {
            Tile tile = null;

            if (!GetTile(map, x, y, out tile)) {
                return false;
            }

            return tile.CompareMaterial(material);
        }

        /// <summary>
        /// Compares the cell's material layer with test_material. Returns 1 when the cell's layer
        /// is higher or its number is not a known tile, -1 when the layer is lower or the cell has
        /// no registered material, and 0 when the layers are equal.
        /// </summary>
        public int CompareTileLayer(TileMap map, int x, int y, TileMaterialSet test_material) {
            Tile tile = null;
            TileMaterialSet material;

            if (!GetTile(map, x, y, out tile)) {
                // An unknown tile counts as higher, so CheckTileMaterialSameOrLayerGreater treats
                // it as covering the cell and sets no mask bit for it.
                return 1;
            }

            if (String.IsNullOrEmpty(tile.material)) {
                return -1;
            }

            if (!materials.TryGetValue(tile.material, out material)) {
                return -1;
            }

            if (material.layer > test_material.layer) {
                return 1;
            }

            if (material.layer < test_material.layer) {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Decides whether the neighbour at (x, y) counts as joined to test_tile. It does when the
        /// neighbour is off-map with treat_offmap_as_same set, is on a higher layer, or is on the
        /// same layer with the same material. If test_tile's material is not registered, the result
        /// is false.
        /// </summary>
        public bool CheckTileMaterialSameOrLayerGreater(TileMap map, Int32 x, Int32 y, Tile test_tile) {
            int layer_compare;
            TileMaterialSet test_material;

            if (!materials.TryGetValue(test_tile.material, out test_material)) {
                return false;
            }

            if (treat_offmap_as_same) {
                if ((x < 0) || (y < 0) || x > (map.width - 1) || y > (map.height - 1)) {
                    return true;
                }
            }

            // Example: the test material is on layer 2. A neighbour on layer 2 of another material
            // gives 0, then false from CompareTileMaterial. A neighbour on layer 3 gives 1 and
            // true. A neighbour on layer 1 gives -1 and false.
            layer_compare = CompareTileLayer(map, x, y, test_material);

            if (layer_compare == 0) {
                return CompareTileMaterial(map, x, y, test_tile);
            }

            if (layer_compare > 0) {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sets a bit for each neighbour that holds material, which is a higher-layer set when
        /// called from GetSpriteImages. y - 1 maps to Bottom and y + 1 maps to Top.
        /// </summary>
        void build_exterior_trim_mask(TileMap map, int x, int y, TileMaterialSet material, out UInt32 mask) {
            mask = 0;
            if (CompareTileMaterial(map, x - 1, y, material)) mask |= (uint)TileBorderMask.Left;
            if (CompareTileMaterial(map, x + 1, y, material)) mask |= (uint)TileBorderMask.Right;

            if (CompareTileMaterial(map, x, y - 1, material)) mask |= (uint)TileBorderMask.Bottom;
            if (CompareTileMaterial(map, x, y + 1, material)) mask |= (uint)TileBorderMask.Top;

            // if no vertical edge is set, test for corner edges
            if (!((mask & ((uint)TileBorderMask.Left + (uint)TileBorderMask.Bottom)) != 0) &&
                CompareTileMaterial(map, x - 1, y - 1, material)) mask |= (uint)TileBorderMask.Left_Bottom_Corner;
            // Example: material only to the lower right gives Right_Bottom_Corner alone. With
            // material also directly to the right, Right is set and this corner test is skipped.
            if (!((mask & ((uint)TileBorderMask.Right + (uint)TileBorderMask.Bottom)) != 0) &&
                CompareTileMaterial(map, x + 1, y - 1, material)) mask |= (uint)TileBorderMask.Right_Bottom_Corner;

            if (!((mask & ((uint)TileBorderMask.Left + (uint)TileBorderMask.Top)) != 0) &&
                CompareTileMaterial(map, x - 1, y + 1, material)) mask |= (uint)TileBorderMask.Left_Top_Corner;
            if (!((mask & ((uint)TileBorderMask.Right + (uint)TileBorderMask.Top)) != 0) &&
                CompareTileMaterial(map, x + 1, y + 1, material)) mask |= (uint)TileBorderMask.Right_Top_Corner;
        }


        /// <summary>
        /// Sets a bit for each neighbour that does not count as joined to tile, as decided by
        /// CheckTileMaterialSameOrLayerGreater. A null tile is looked up from the cell first.
        /// </summary>
        void build_interior_trim_mask(TileMap map, int x, int y, Tile tile, out UInt32 mask) {
            mask = 0;

            if (tile == null) { GetTile(map, x, y, out tile); }

            if (!CheckTileMaterialSameOrLayerGreater(map, x - 1, y, tile)) mask |= (uint)TileBorderMask.Left;
            if (!CheckTileMaterialSameOrLayerGreater(map, x + 1, y, tile)) mask |= (uint)TileBorderMask.Right;
            if (!CheckTileMaterialSameOrLayerGreater(map, x, y - 1, tile)) mask |= (uint)TileBorderMask.Bottom;
            if (!CheckTileMaterialSameOrLayerGreater(map, x, y + 1, tile)) mask |= (uint)TileBorderMask.Top;

            // A corner is only tested when neither adjacent side bit is set, so a corner bit means
            // both sides are joined but the diagonal is not. Example: if only the lower-left
            // neighbour differs, the mask is Left_Bottom_Corner alone.
            if (!((mask & ((uint)TileBorderMask.Left + (uint)TileBorderMask.Bottom)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x - 1, y - 1, tile)) mask |= (uint)TileBorderMask.Left_Bottom_Corner;
            if (!((mask & ((uint)TileBorderMask.Right + (uint)TileBorderMask.Bottom)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x + 1, y - 1, tile)) mask |= (uint)TileBorderMask.Right_Bottom_Corner;

            if (!((mask & ((uint)TileBorderMask.Left + (uint)TileBorderMask.Top)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x - 1, y + 1, tile)) mask |= (uint)TileBorderMask.Left_Top_Corner;
            if (!((mask & ((uint)TileBorderMask.Right + (uint)TileBorderMask.Top)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x + 1, y + 1, tile)) mask |= (uint)TileBorderMask.Right_Top_Corner;
        }

        /// <summary>
        /// Same mask rule as build_interior_trim_mask with the arguments in a different order. Its
        /// result selects Edge tiles rather than InternalTrim tiles.
        /// </summary>
        void build_edge_mask(TileMap map, Tile tile, int x, int y, out UInt32 mask) {
            mask = 0;

            if (tile == null) { GetTile(map, x, y, out tile); }

            if (!CheckTileMaterialSameOrLayerGreater(map, x - 1, y, tile)) mask |= (uint)TileBorderMask.Left;
            if (!CheckTileMaterialSameOrLayerGreater(map, x + 1, y, tile)) mask |= (uint)TileBorderMask.Right;
            if (!CheckTileMaterialSameOrLayerGreater(map, x, y - 1, tile)) mask |= (uint)TileBorderMask.Bottom;
            if (!CheckTileMaterialSameOrLayerGreater(map, x, y + 1, tile)) mask |= (uint)TileBorderMask.Top;

            if (!((mask & ((uint)TileBorderMask.Left + (uint)TileBorderMask.Bottom)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x - 1, y - 1, tile)) mask |= (uint)TileBorderMask.Left_Bottom_Corner;
            if (!((mask & ((uint)TileBorderMask.Right + (uint)TileBorderMask.Bottom)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x + 1, y - 1, tile)) mask |= (uint)TileBorderMask.Right_Bottom_Corner;

            if (!((mask & ((uint)TileBorderMask.Left + (uint)TileBorderMask.Top)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x - 1, y + 1, tile)) mask |= (uint)TileBorderMask.Left_Top_Corner;
            if (!((mask & ((uint)TileBorderMask.Right + (uint)TileBorderMask.Top)) != 0) &&
                !CheckTileMaterialSameOrLayerGreater(map, x + 1, y + 1, tile)) mask |= (uint)TileBorderMask.Right_Top_Corner;
        }

        /// <summary>
        /// Fills list with the images to draw for one cell, in this order: the base or edge tile,
        /// then internal trim, then external trim from each higher-layer material. The list is
        /// cleared first and stays empty for an unknown tile number.
        /// </summary>
        public void GetSpriteImages(TileMap map, int x, int y, ref List<SpriteImage> list) {
            list.Clear();

            UInt32 edge_mask = 0;

            Tile tile;
            TileMaterialSet material;

            List<Tile> edge_list = new List<Tile>();

            if (!GetTile(map, x, y, out tile)) {
                return;
            }


            // A tile outside any registered material is drawn as it is, with no trim.
            if (String.IsNullOrEmpty(tile.material) || !materials.TryGetValue(tile.material, out material)) {


                // Tile 0 is drawn only when the map asks for it through render_tile_zero.
                if (tile.number != 0 || map.render_tile_zero) {
                    list.Add(tile.image);
                }
                return;
            }

            // Forced edge tiles replace the cell's own tile with one chosen from the neighbour
            // mask. If there is no match and no Center Edge tile, nothing is drawn for the base.
            if (material.force_edge_tiles) {
                build_edge_mask(map, tile, x, y, out edge_mask);
                material.GetTiles(TileBorderType.Edge, (TileBorderMask)edge_mask, edge_list);
            }
            else if (tile.number != 0 || map.render_tile_zero) {
                edge_list.Add(tile);
            }



            // edge_mask is reused here. A zero mask means every neighbour is joined, so no trim is
            // added.
            if (material.use_internal_trim) {
                build_interior_trim_mask(map, x, y, tile, out edge_mask);
                if (edge_mask > 0) {
                    material.GetTiles(TileBorderType.InternalTrim, (TileBorderMask)edge_mask, edge_list);
                }
            }

            // Only materials on a strictly higher layer lay trim over this cell; materials on an
            // equal or lower layer are skipped.
            foreach (TileMaterialSet external_trim_material in external_trim_materials) {
                if (!external_trim_material.use_external_trim) { continue; }
                if (external_trim_material.layer <= material.layer) { continue; }
                build_exterior_trim_mask(map, x, y, external_trim_material, out edge_mask);
                if (edge_mask > 0) {
                    external_trim_material.GetTiles(TileBorderType.ExternalTrim, (TileBorderMask)edge_mask, edge_list);
                }

            }


            // One GetTiles call can return several tiles, and all of their images are added.
            foreach (Tile edge_tile in edge_list) {
                list.Add(edge_tile.image);
            }
            edge_list.Clear();
        }

        /// <summary>
        /// Timed variant of GetSpriteImages. The cell's number goes through its animation using the
        /// cell position. Each collected tile whose number has an animation is then replaced by
        /// that animation's current frame before its image is added.
        /// </summary>
        public void GetSpriteImages(TileMap map, int x, int y, uint time, ref List<SpriteImage> list) {
            list.Clear();
            UInt32 edge_mask = 0;
            Tile tile;
            TileMaterialSet material;

            List<Tile> edge_list = new List<Tile>();

            if (!GetTile(map, x, y, time, out tile)) {
                return;
            }


            if (String.IsNullOrEmpty(tile.material) || !materials.TryGetValue(tile.material, out material)) {
                if (tile.number != 0 || map.render_tile_zero) {
                    list.Add(tile.image);
                }
                return;
            }

            if (material.force_edge_tiles) {
                build_edge_mask(map, tile, x, y, out edge_mask);
                material.GetTiles(TileBorderType.Edge, (TileBorderMask)edge_mask, edge_list);
            }
            else if (tile.number != 0 || map.render_tile_zero) {
                edge_list.Add(tile);
            }


            if (material.use_internal_trim) {
                build_interior_trim_mask(map, x, y, tile, out edge_mask);
                if (edge_mask > 0) {
                    material.GetTiles(TileBorderType.InternalTrim, (TileBorderMask)edge_mask, edge_list);
                }
            }

            foreach (TileMaterialSet external_trim_material in external_trim_materials) {
                if (!external_trim_material.use_external_trim) { continue; }
                if (external_trim_material.layer <= material.layer) { continue; }
                build_exterior_trim_mask(map, x, y, external_trim_material, out edge_mask);
                if (edge_mask > 0) {
                    external_trim_material.GetTiles(TileBorderType.ExternalTrim, (TileBorderMask)edge_mask, edge_list);
                }
            }


            {
                int anim_tile;
                TileAnimation anim;
                Tile animated_tile;

                foreach (Tile edge_tile in edge_list) {
                    // Edge and trim tiles can be animated too, and their frames use this cell's
                    // position.
                    if (animations.TryGetValue(edge_tile.number, out anim)) {
                        anim_tile = anim.GetTile(time, x, y);
                        GetTile(anim_tile, out animated_tile);
                        list.Add(animated_tile.image);
                    }
                    else {
                        list.Add(edge_tile.image);
                    }
                }
                edge_list.Clear();
            }

        }

        /// <summary>
        /// Returns only the cell's own tile image, after animation, with no edges or trim. Returns
        /// false for an unknown tile, a hidden tile 0, or a tile with no image.
        /// </summary>
        public Boolean GetSpriteImage(TileMap map, int x, int y, uint time, out SpriteImage image) {
            image = null;
            Tile tile;

            if (!GetTile(map, x, y, time, out tile)) {
                return false;
            }

            // We ignore the render_tile_zero flag from the map in this function, under the assumption
            // it is meant to be used for min/max mapping.  Given the time keyframes, we must assume 
            // that this code is recursing the map (because the animation mechanics require us to stay
            // close to sync with the time) and the min/max code doesn't matter.
            if (tile.number == 0 && !map.render_tile_zero) {
                return false;
            }

            if (tile == null || tile.image == null) {
                return false;
            }

            image = tile.image;
            return true;
        }


        /// <summary>
        /// Rewrites the 3x3 block centred on (x, y), so neighbours can be updated after one cell
        /// changes. The parameters x and y are reused as loop counters.
        /// </summary>
        public void EdgeCorrect(TileMap map, int x, int y) {
            int xs, ys, xe, ye;
            Tile tile;

            List<Tile> tile_list = new List<Tile>();

            xs = x - 1;
            ys = y - 1;
            xe = x + 1;
            ye = y + 1;

            for (x = xs; x <= xe; x++) {
                for (y = ys; y <= ye; y++) {
                    GetTile(map, x, y, out tile);
                    TileMaterialSet material;


                    // Only tiles that already have a border type and a registered material are
                    // rewritten; plain tiles are left as placed.
                    if (tile != null &&
                        tile.border_type != TileBorderType.None &&
                        !String.IsNullOrEmpty(tile.material) &&
                        materials.TryGetValue(tile.material, out material)) {
                        UInt32 edge_mask;
                        build_edge_mask(map, tile, x, y, out edge_mask);
                        tile_list.Clear();
                        // Edge tiles are requested even when the cell holds a trim-type tile. The
                        // first match, or the Center fallback, replaces the cell.
                        material.GetTiles(TileBorderType.Edge, (TileBorderMask)edge_mask, tile_list);
                        if (tile_list.Count > 0) {
                            // The replacement comes from the same material set. For tiles filed
                            // through Initialize, the cell's material and layer therefore stay the
                            // same, and scan order does not change the neighbours' masks.
                            map.SetTile(x, y, tile_list[0].number);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same edge rewrite to every cell of the map, column by column.
        /// </summary>
        public void EdgeCorrect(TileMap map) {
            int x, y, xs, ys, xe, ye;
            Tile tile;

            List<Tile> tile_list = new List<Tile>();

            xs = 0;
            ys = 0;
            xe = map.width;
            ye = map.height;

            for (x = xs; x < xe; x++) {
                for (y = ys; y < ye; y++) {
                    GetTile(map, x, y, out tile);
                    TileMaterialSet material;

                    if (tile != null &&
                        tile.border_type != TileBorderType.None &&
                        !String.IsNullOrEmpty(tile.material) &&
                        materials.TryGetValue(tile.material, out material)) {
                        UInt32 edge_mask;
                        build_edge_mask(map, tile, x, y, out edge_mask);
                        tile_list.Clear();
                        material.GetTiles(TileBorderType.Edge, (TileBorderMask)edge_mask, tile_list);
                        if (tile_list.Count > 0) {
                            map.SetTile(x, y, tile_list[0].number);
                        }
                    }
                }
            }
        }


        public void Randomize(TileMap map) {
            // An empty name means every material is randomized.
            Randomize(map, "");
        }

        /// <summary>
        /// Replaces each material tile with a random tile from its alternates. Alternates share the
        /// tile's border type and mask, so edge shapes are kept, and the current tile is itself a
        /// candidate.
        /// </summary>
        public void Randomize(TileMap map, String material_name) {
            int x, y, tile_number;
            Tile tile;
            TileMaterialSet material;
            List<Tile> alt;
            bool limited_to_material = false;

            if (!String.IsNullOrEmpty(material_name)) {
                limited_to_material = true;
            }

            for (y = 0; y < map.height; y++) {
                for (x = 0; x < map.width; x++) {
                    tile_number = map.GetTile(x, y);

                    tiles.TryGetValue(tile_number, out tile);

                    if (tile == null || String.IsNullOrEmpty(tile.material)) { continue; }

                    if (limited_to_material && !tile.material.Equals(material_name)) { continue; }

                    if (!materials.TryGetValue(tile.material, out material)) { continue; }

                    if (!material.alternates.TryGetValue(tile.number, out alt)) { continue; }

                    // The index comes from Engine.random.RandSmall with bounds 0 and alt.Count and
                    // is used directly to index alt.
                    tile_number = Engine.random.RandSmall(0, alt.Count);
                    map.SetTile(x, y, alt[tile_number].number);
                }
            }
        }


        /// <summary>
        /// Toggles the flip flags on every tile's image, so a second call with the same arguments
        /// restores them.
        /// </summary>
        public void FlipTiles(bool flip_x, bool flip_y) {
            foreach (KeyValuePair<int, Tile> item in tiles) {
                if (flip_x) { item.Value.image.flip_x = !item.Value.image.flip_x; }

                if (flip_y) { item.Value.image.flip_y = !item.Value.image.flip_y; }
            }
        }
    }
}
