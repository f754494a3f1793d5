/*
 * Builds a stack of tile map layers and scrolls each one at its own rate as the camera moves. Each
 * LayeredTileMapLayer holds one layer's settings, and LayeredTileMapObject keeps them in a
 * dictionary keyed by layer name. On each Loop the object finds its sprite sheet and refreshes the
 * camera size and default scroll lengths. Once a camera id is known, it either creates one
 * TileMapObject kid per layer or, on later frames, moves the existing kids. A layer's
 * tilemapobj_id links it to its kid; FindLayer uses that id, and zero means the layer has no kid.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using aldeTor.Helpers;
using aldeTor.Triggers;
using aldeTor.Scenes;
using aldeTor.Scripting;


namespace aldeTor.GameObjects
{
    /// <summary>
    /// Settings for one layer, read by CreateLayer and UpdateLayers. An empty sheet or tilemap name
    /// falls back to the map-wide value, and a zero width or height is worked out in CreateLayer.
    /// The scroll lengths and loop sizes are overwritten by CreateLayer and UpdateCameraInfo.
    /// </summary>
    public class LayeredTileMapLayer
    {
        /// <summary>
        /// Added to the parent's pos.z in UpdateLayers to order the layers in depth.
        /// </summary>
        public float z_offset;

        public string spritesheet;
        public string tileproperties_sheet;
        public string tilelookup_sheet;
        public bool force_redraw;
        public bool use_tile_animations;
        public bool draw_tile_borders;

        public string ObjectType;
        public string tilemap;

        public int width;
        public int height;
        /// <summary>
        /// Multiplier on dflt_layer_width or dflt_layer_height, used only when width or height is
        /// zero; zero means it is not used.
        /// </summary>
        public float width_mult;
        public float height_mult;
        /// <summary>
        /// Share of the camera scroll this layer follows in looping mode; CreateLayer also uses it
        /// to size a layer when width and width_mult are both zero.
        /// </summary>
        public float horz_scroll_mult;
        public float vert_scroll_mult;
        public bool looping_scroll_horz;
        public bool looping_scroll_vert;
        /// <summary>
        /// Half of the layer's pixel width or height; calc_loop wraps the scaled camera position by
        /// this period.
        /// </summary>
        public float looping_scroll_horz_size;
        public float looping_scroll_vert_size;
        /// <summary>
        /// Pixels this layer can scroll: layer size in pixels minus the camera size, never below
        /// zero.
        /// </summary>
        public float horz_scroll_len;
        public float vert_scroll_len;

        /// <summary>
        /// Id of this layer's TileMapObject kid; zero means no kid exists yet or its creation
        /// failed.
        /// </summary>
        public UInt32 tilemapobj_id;
    }

    public class LayeredTileMapObject : GameObject
    {
        public string render_layer;

        public string spritesheet;
        public Assets.SpriteSheetAsset spritesheet_asset;

        public string tileproperties_sheet;
        public string tilelookup_sheet;

        public bool force_redraw;
        public bool use_tile_animations;
        public bool draw_tile_borders;

        public string map_objecttype;

        /// <summary>
        /// When positive, UpdateCameraInfo converts this once into dflt_layer_width in tiles and
        /// then sets it to -1 so the conversion is not repeated.
        /// </summary>
        public float dflt_layer_width_in_camera_screens;
        public float dflt_layer_height_in_camera_screens;
        public int dflt_layer_width;
        public int dflt_layer_height;

        public Mathematics.Vec3 pos;

        public string camera;
        /// <summary>
        /// Cached camera id; while it is zero, GetCamera searches for the camera by its name.
        /// </summary>
        public UInt32 camera_id;

        public float camera_width;
        public float camera_height;

        /// <summary>
        /// Pixels a default-sized layer can scroll; UpdateLayers divides the camera position by
        /// this to get the 0..1 scroll fraction.
        /// </summary>
        public float camera_dflt_horz_scroll_len;
        public float camera_dflt_vert_scroll_len;

        public Dictionary<string,LayeredTileMapLayer> layers;

        /// <summary>
        /// Set after one pass of CreateLayers, even if some layers failed; from then on Loop only
        /// calls UpdateLayers.
        /// </summary>
        bool created;

        public LayeredTileMapObject()
        {
            layers = new Dictionary<string, LayeredTileMapLayer>();

            pos = new Mathematics.Vec3();
        }

        /// <summary>
        /// Creates the TileMapObject kid for one layer and sizes its tilemap. Returns false for an
        /// unknown layer name, a missing sprite sheet or a missing tilemap. Returns true at once if
        /// the layer already has a kid. On a failure after the kid exists, the kid is killed and
        /// tilemapobj_id is set back to zero, so the layer again reads as having no kid.
        /// </summary>
        public bool CreateLayer(string layer_name)
        {
            Type ObjType = null;
            Object NewObj = null;
            TileMapObject kid = null;

            LayeredTileMapLayer layer;
            if (!layers.TryGetValue(layer_name, out layer))
            {
                return false;
            }

            if (layer.tilemapobj_id != 0)
            {
                return true;
            }

            // The layer's ObjectType takes priority over map_objecttype; either name is turned
            // into the type aldeTor.GameObjects.<name>Object.
            if (!String.IsNullOrEmpty(layer.ObjectType))
            {
                ObjType = ObjHelpers.GetType("aldeTor.GameObjects." + layer.ObjectType + "Object");
            }
            else if (!String.IsNullOrEmpty(map_objecttype))
            {
                ObjType = ObjHelpers.GetType("aldeTor.GameObjects." + map_objecttype + "Object");
            }
            if (ObjType != null)
            {
                NewObj = Activator.CreateInstance(ObjType);
            }
            // If no type was found, or the created object is not a TileMapObject, a plain
            // TileMapObject kid is made instead.
            if (NewObj != null && NewObj is TileMapObject)
            {
                kid = (TileMapObject)NewObj;
                AddKid(kid);
            }
            else
            {
                CreateKid<TileMapObject>(ref kid);
            }
            if (kid == null)
            {
                return false;
            }

            // The id is stored before the checks below so each failure path can clear it.
            layer.tilemapobj_id = kid.id;

            kid.render_layer = render_layer;
            if (!String.IsNullOrEmpty(layer.spritesheet))
            {
                kid.spritesheet = layer.spritesheet;
            }
            else
            {
                kid.spritesheet = spritesheet;
            }
            if (!String.IsNullOrEmpty(layer.tileproperties_sheet))
            {
                kid.tileproperties_sheet = layer.tileproperties_sheet;
            }
            else
            {
                kid.tileproperties_sheet = tileproperties_sheet;
            }
            if (!String.IsNullOrEmpty(layer.tilelookup_sheet))
            {
                kid.tilelookup_sheet = layer.tilelookup_sheet;
            }
            else
            {
                kid.tilelookup_sheet = tilelookup_sheet;
            }
            kid.force_redraw = force_redraw;
            kid.draw_tile_borders = draw_tile_borders;
            kid.use_tile_animations = use_tile_animations;

            kid.name = layer_name;

            // The sprite sheet must load, because every size below divides by its sprite
            // dimensions.
            kid.SetSpriteSheet(kid.spritesheet);

            if (kid.spritesheet_asset == null)
            {
                kid.Kill();
                layer.tilemapobj_id = 0;
                return false;
            }

            if (!String.IsNullOrEmpty(layer.tilemap))
            {
                kid.tilemap = layer.tilemap;
            }
            else
            {
                // The default name is the same name a dynamic map is registered under below, so a
                // later call finds that map again.
                kid.tilemap = name + "_" + layer_name;
            }

            // Tiles needed to cover the camera, rounded up. For example, a 320 px camera with 16
            // px sprites needs 20 tiles, and a 330 px camera needs 21.
            int screen_width = (int)Math.Ceiling(camera_width / kid.spritesheet_asset.sprite_width);
            int screen_height = (int)Math.Ceiling(camera_height / kid.spritesheet_asset.sprite_height);

            Engine.assets.Find<Assets.TileMapAsset>(kid.tilemap, ref kid.tilemap_asset);

            // create a dynamic tilemap
            if (kid.tilemap_asset == null)
            {
                // When width is unset: width_mult scales the default width; otherwise
                // horz_scroll_mult sizes the layer to the camera plus its share of the default
                // scroll, rounded down; otherwise the default width is used. Example: default
                // scroll 640, mult 0.5, camera 320, 16 px sprites gives (320 + 320) / 16 = 40
                // tiles.
                if (layer.width == 0)
                {
                    if (layer.width_mult != 0)
                    {
                        layer.width = (int)(dflt_layer_width * layer.width_mult);
                    }
                    else if (layer.horz_scroll_mult != 0)
                    {
                        float camera_scroll_len = camera_dflt_horz_scroll_len * layer.horz_scroll_mult;
                        float horz_dflt_px = camera_scroll_len + camera_width;
                        layer.width = (int)Math.Floor(horz_dflt_px / kid.spritesheet_asset.sprite_width);
                    }
                    else
                    {
                        layer.width = dflt_layer_width;
                    }
                    // The layer is never narrower than one screen, so it always spans the camera.
                    if (layer.width < screen_width)
                    {
                        layer.width = screen_width;
                    }
                }
                if (layer.height == 0)
                {
                    if (layer.height_mult != 0)
                    {
                        layer.height = (int)(dflt_layer_height * layer.height_mult);
                    }
                    else if (layer.vert_scroll_mult != 0)
                    {
                        float camera_scroll_len = camera_dflt_vert_scroll_len * layer.vert_scroll_mult;
                        float vert_dflt_px = camera_scroll_len + camera_height;
                        layer.height = (int)Math.Floor(vert_dflt_px / kid.spritesheet_asset.sprite_height);
                    }
                    else
                    {
                        layer.height = dflt_layer_height;
                    }
                    if (layer.height < screen_height)
                    {
                        layer.height = screen_height;
                    }
                }
                Assets.TileMapAsset map = new Assets.TileMapAsset();
                map.map = new TileMaps.TileMap(layer.width, layer.height, TileMaps.eEdgeMode.Repeat);
                map.name = name + "_" + layer_name;
                Engine.assets.Add(map);
                kid.tilemap = map.name;
            }

            // The lookup is repeated because kid.tilemap may now name the newly added dynamic map.
            Engine.assets.Find<Assets.TileMapAsset>(kid.tilemap, ref kid.tilemap_asset);
            if (kid.tilemap_asset == null)
            {
                kid.Kill();
                layer.tilemapobj_id = 0;
                return false;
            }

            // Example: 40 tiles of 16 px is 640 px; with a 320 px camera that leaves 320 px of
            // scroll.
            layer.horz_scroll_len = kid.tilemap_asset.map.width * kid.spritesheet_asset.sprite_width - camera_width;
            if (layer.horz_scroll_len < 0) layer.horz_scroll_len = 0;
            layer.vert_scroll_len = kid.tilemap_asset.map.height * kid.spritesheet_asset.sprite_height - camera_height;
            if (layer.vert_scroll_len < 0) layer.vert_scroll_len = 0;

            // Example: a 640 px wide layer loops every 320 px.
            layer.looping_scroll_horz_size = (kid.tilemap_asset.map.width * kid.spritesheet_asset.sprite_width) / 2f;
            layer.looping_scroll_vert_size = (kid.tilemap_asset.map.height * kid.spritesheet_asset.sprite_height) / 2f;

            return true;
        }

        /// <summary>
        /// Resolves the camera named by camera. The first lookup goes by name among Engine.objects'
        /// kids and rejects a camera whose updates count is zero or less. A found camera's id is
        /// then cached, and later calls look it up by id. Returns false with camobj null when no
        /// camera is found; a cached id is kept even if the lookup by id fails.
        /// </summary>
        public bool GetCamera(ref OrthoCameraObject camobj)
        {
            camobj = null;

            if (camera_id == 0)
            {
                Engine.objects.FindKid(camera, ref camobj);
                if (camobj != null && camobj.updates <= 0)
                {
                    camobj = null;
                }
                if (camobj != null)
                {
                    camera_id = camobj.id;
                }
            }

            if (camera_id == 0)
            {
                return false;
            }

            FindObject<OrthoCameraObject>(camera_id, ref camobj);
            if (camobj == null)
            {
                return false;
            }

            return true;
        }

        public void CreateLayers()
        {
            foreach (var entry in layers)
            {
                CreateLayer(entry.Key);
            }

            created = true;
        }

        /// <summary>
        /// Returns false when the name is unknown or no object is found under the layer's stored
        /// kid id.
        /// </summary>
        public bool FindLayer(string layer_name, out TileMapObject map)
        {
            map = null;

            LayeredTileMapLayer layer;
            if (!layers.TryGetValue(layer_name, out layer))
            {
                return false;
            }
            if (!FindObject(layer.tilemapobj_id, ref map))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Refreshes the camera size and default scroll lengths, then the scroll lengths of every
        /// layer that has a kid. It needs spritesheet_asset to be loaded, which Loop checks before
        /// calling. Example: a 320 px wide camera, 2 screens wide, with 16 px sprites gives
        /// dflt_layer_width 40 and a default horizontal scroll of 40 * 16 - 320 = 320.
        /// </summary>
        public void UpdateCameraInfo()
        {
            OrthoCameraObject cam = null;
            GetCamera(ref cam);
            if (cam != null)
            {
                camera_width = cam.right - cam.left;
                camera_height = cam.top - cam.bottom;

                if (dflt_layer_height_in_camera_screens > 0)
                {
                    dflt_layer_height = (int)(camera_height * dflt_layer_height_in_camera_screens / spritesheet_asset.sprite_height);
                    dflt_layer_height_in_camera_screens = -1;
                }
                if (dflt_layer_width_in_camera_screens > 0)
                {
                    dflt_layer_width = (int)(camera_width * dflt_layer_width_in_camera_screens / spritesheet_asset.sprite_width);
                    dflt_layer_width_in_camera_screens = -1;
                }

                // This is negative when the default layer is smaller than the camera; UpdateLayers
                // then leaves that axis unscrolled, because it checks for a value above zero.
                camera_dflt_horz_scroll_len = dflt_layer_width * spritesheet_asset.sprite_width - camera_width;
                camera_dflt_vert_scroll_len = dflt_layer_height * spritesheet_asset.sprite_height - camera_height;
            }


            // This runs even when no camera was found, using the last known camera size.
            TileMapObject map;
            LayeredTileMapLayer layer;
            foreach (var entry in layers)
            {
                layer = entry.Value;
                map = null;
                FindLayer(entry.Key, out map);
                if (map != null)
                {
                    layer.horz_scroll_len = map.tilemap_asset.map.width * map.spritesheet_asset.sprite_width - camera_width;
                    if (layer.horz_scroll_len < 0) layer.horz_scroll_len = 0;
                    layer.vert_scroll_len = map.tilemap_asset.map.height * map.spritesheet_asset.sprite_height - camera_height;
                    if (layer.vert_scroll_len < 0) layer.vert_scroll_len = 0;
                }
            }

        }

        public override void Loop(UInt32 time_delta)
        {
            base.Loop(time_delta);

            // The sprite sheet lookup is retried every frame until it succeeds; nothing else runs
            // before that.
            if (spritesheet_asset == null)
            {
                Engine.assets.Find<Assets.SpriteSheetAsset>(spritesheet, ref spritesheet_asset);
            }
            if (spritesheet_asset == null)
            {
                return;
            }

            UpdateCameraInfo();

            // Layers are created only once a camera is known, because their sizes depend on the
            // camera size.
            if (camera_id != 0)
            {
                if (!created)
                {
                    CreateLayers();
                }
                else
                {
                    UpdateLayers();
                }
            }
        }

        /// <summary>
        /// Wraps val into the range [0, loop_size); loop_size must be positive. Example with size
        /// 320: -50 becomes 270, and 700 becomes 60.
        /// </summary>
        private float calc_loop(float val, float loop_size)
        {
            while (val < 0)
            {
                val = val + loop_size;
            }
            while (val >= loop_size)
            {
                val = val - loop_size;
            }

            return val;
        }

        /// <summary>
        /// Places each layer's kid from the camera position. The camera's horizontal offset is
        /// clamped to [0, camera_dflt_horz_scroll_len], and camera_horz_mult is its fraction of
        /// that range. An axis with no default scroll stays at 0.
        /// </summary>
        public void UpdateLayers()
        {
            OrthoCameraObject cam = null;

            if (!GetCamera(ref cam))
            {
                return;
            }

            float camera_horz = 0;
            float camera_horz_mult = 0;
            if (camera_dflt_horz_scroll_len > 0)
            {
                camera_horz = cam.iview_matrix.x + cam.left;
                camera_horz = Math.Max(0, camera_horz);
                camera_horz = Math.Min(camera_horz, camera_dflt_horz_scroll_len);
                camera_horz_mult = camera_horz / camera_dflt_horz_scroll_len;
            }

            float camera_vert = 0;
            float camera_vert_mult = 0;
            if (camera_dflt_vert_scroll_len > 0)
            {
                camera_vert = cam.iview_matrix.y + cam.bottom;
                camera_vert = Math.Max(0, camera_vert);
                camera_vert = Math.Min(camera_vert, camera_dflt_vert_scroll_len);
                camera_vert_mult = camera_vert / camera_dflt_vert_scroll_len;
            }

            TileMapObject map;
            LayeredTileMapLayer layer;

            foreach (var entry in layers)
            {
                layer = entry.Value;
                if (!FindLayer(entry.Key, out map) || map == null)
                {
                    continue;
                }

                map.static_position = true;
                if (layer.looping_scroll_horz)
                {
                    // A looping layer moves with the camera, minus its scaled position wrapped by
                    // the loop size. Example: camera_horz 400, mult 0.5, loop size 320 gives 400 -
                    // 200 = 200.
                    map.mat.x = camera_horz - calc_loop(camera_horz * layer.horz_scroll_mult, layer.looping_scroll_horz_size);
                }
                else
                {
                    // A non-looping layer covers its own scroll length over the camera's default
                    // range, rounded to whole pixels. Example: camera at 160 of 320 (mult 0.5)
                    // with a layer scroll length of 640 gives pos.x + 160 - 320.
                    map.mat.x = (float)Math.Round(pos.x + camera_horz - (layer.horz_scroll_len * camera_horz_mult));
                }
                if (layer.looping_scroll_vert)
                {
                    map.mat.y = camera_vert - calc_loop(camera_vert * layer.vert_scroll_mult, layer.looping_scroll_vert_size);
                }
                else
                {
                    map.mat.y = (float)Math.Round(pos.y + camera_vert - (layer.vert_scroll_len * camera_vert_mult));
                }
                map.mat.z = pos.z + layer.z_offset;

                // After the kid's matrix is changed directly, the base box, object matrix and
                // placed bounding box are rebuilt.
                map.BuildBaseBoundingBox();
                map.UpdateObjMatrix();
                map.UpdateBoundingBox();
            }
        }
    }
}
