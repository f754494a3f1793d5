/*
 * Animates an endless scrolling maze behind the title screen using two dungeon maps. On the first
 * update it creates two "map" actors and makes 23×15 assets "title_map1" and "title_map2", or
 * reuses them if they already exist. It also opens gaps in map2's top and bottom rows. The
 * object's own VelocityObject child drifts upward. When it passes the top edge, it jumps back two
 * map heights and map1 is regenerated, followed by map2 with new gaps. Each frame both maps copy
 * that child's translation, with map2 offset one map height from it.
 */
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Audio;
using aldeTor;
using aldeTor.Input;
using aldeTor.Assets;
using aldeTor.Scenes;
using aldeTor.Scripting;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using GamePlay;

namespace aldeTor.GameObjects
{
public class TitleDungeonMapManagerObject:GameObject
{
    private MazeMaker2 maze_maker;
    private VelocityObject velobj;
    private DungeonMapObject map1;
    private DungeonMapObject map2;
    private VelocityObject map1_vel;
    private VelocityObject map2_vel;
    /// <summary>
    /// Set when map1 wraps and cleared after map2 is rebuilt, so map2 is rebuilt once per wrap.
    /// </summary>
    private bool ok_to_rebuild_map2;

    public TitleDungeonMapManagerObject()
    {
        maze_maker = new MazeMaker2 ();
        maze_maker.SetFloorAndWall(16, 32);
        map1_vel = null;
        map2_vel = null;
    }

    /// <summary>
    /// Every odd column of map2's first and last rows gets a weighted coin flip for tile 16, the
    /// same value passed first to SetFloorAndWall. After that, one random odd column in each of
    /// those rows is always set, so each edge gets at least one opening. With width 23, w is 11 and
    /// the columns are 1, 3 and so on up to 21.
    /// </summary>
    void bridge_mazes()
    {
        int w = map2.tilemap_asset.map.width/2;
        for(int i=0;i<w;i++) {
            if (Engine.random.CoinFlipWeighted (1000, 400))
                map2.tilemap_asset.map.SetTile (i * 2 + 1, 0, 16);
            if (Engine.random.CoinFlipWeighted (1000, 400))
                map2.tilemap_asset.map.SetTile (i * 2 + 1, map2.tilemap_asset.map.height - 1, 16);
        }
        map2.tilemap_asset.map.SetTile (Engine.random.Rand (0, w) * 2 + 1, 0, 16);
        map2.tilemap_asset.map.SetTile (Engine.random.Rand (0, w) * 2 + 1, map2.tilemap_asset.map.height - 1, 16);
    }

    public override void Loop(uint time_delta)
    {
        // create maps and mazes
        const int W = 23;
        const int H = 15;
        if (updates == 0) {
            GameObject sa;
            Scene.CreateSceneActor ("map", out sa);
            map1 = (DungeonMapObject)sa;
            map1.FindKid<VelocityObject> (0, ref map1_vel);
            Scene.CreateSceneActor ("map", out sa);
            map2 = (DungeonMapObject)sa;
            map2.FindKid<VelocityObject> (0, ref map2_vel);
            string[] names={ "title_map1", "title_map2" };
            TileMapAsset tma;
            foreach (string n in names) {
                tma = null;
                // An existing asset is reused without regenerating its maze.
                if (!Engine.assets.Find<TileMapAsset> (n, ref tma)) {
                    tma = new TileMapAsset ();
                    tma.name = n;
                    tma.map = new TileMap(W, H);
                    Engine.assets.Add (tma);
                    maze_maker.MakeMaze2 (tma.map, 0, 0, tma.map.width, tma.map.height, true);
                }
            }
            map1.tilemap = "title_map1";
            map2.tilemap = "title_map2";
            // Both maps run once with zero delta before bridge_mazes edits map2's tiles.
            map1.Loop (0);
            map2.Loop (0);
            bridge_mazes ();
        }

        base.Loop (time_delta);
        if (velobj == null)
            FindKid<VelocityObject> (0, ref velobj);
        if (velobj == null)
            return;
        if (map1 == null || map2 == null || map1_vel == null || map2_vel == null)
            return;
        // Scrolling waits until both maps have their tile map, sprite sheet and lookup sheet
        // assets.
        if (map1.tilemap_asset == null || map1.spritesheet_asset == null || map1.tilelookup_sheet_asset == null)
            return;
        if (map2.tilemap_asset == null || map2.spritesheet_asset == null || map2.tilelookup_sheet_asset == null)
            return;

        // The height uses height-1 rows, so stacked maps share one row. For example, 15 rows of
        // 16-pixel sprites give 224.
        float map1_px_height = (map1.tilemap_asset.map.height - 1) * map1.spritesheet_asset.sprite_height;
        float map1_px_width = map1.tilemap_asset.map.width * map1.spritesheet_asset.sprite_width;

        if (updates == 1) {
            // On the second update the scroll starts with map1's top at y 68, centered
            // horizontally, drifting upward at 0.025 per time unit.
            velobj.trans.val.y = 68.0f - map1_px_height;
            velobj.trans.vel.y = 0.025f;
            velobj.trans.val.z = -200.0f;
            velobj.trans.val.x = -(map1_px_width/2.0f);
        }

        {
            float edge_y1=68.0f;
            float edge_y2=-68.0f;

            // perpetually translate vertically to give the illusion of an infinite level
            if (velobj.trans.val.y > edge_y1) {
                // Jumping down two map heights puts map1 back below map2, and map1 gets a fresh
                // maze.
                velobj.trans.val.y -= 2.0f * map1_px_height;
                maze_maker.MakeMaze2 (map1.tilemap_asset.map, true, 0, 0);
                ok_to_rebuild_map2 = true;
            }
            if ((velobj.trans.val.y > edge_y1-map1_px_height) && ok_to_rebuild_map2) {
                maze_maker.MakeMaze2 (map2.tilemap_asset.map,  true, 0, 0);
                bridge_mazes ();
                ok_to_rebuild_map2 = false;
            }

            map1_vel.trans.val.Set (velobj.trans.val);
            map2_vel.trans.val.Set (velobj.trans.val);
            // Map2 is drawn one height below the shared position once that position rises above
            // -80, and one height above it before then. Its z is pushed 20 units further.
            if (velobj.trans.val.y > (edge_y2 - 12.0f)) {
                map2_vel.trans.val.y -= map1_px_height;
            } else {
                map2_vel.trans.val.y += map1_px_height;
            }
            map2_vel.trans.val.z+=20.0f;
        }
    }
}
}
