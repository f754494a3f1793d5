/*
 * Holds the tile numbers for the nine pieces of a framed area: four sides, four corners and the
 * center.
 */
namespace aldeTor.Assets {
    public class TileFrameSheetAsset : Asset {
        public int top_tile;
        public int bottom_tile;
        public int left_tile;
        public int right_tile;

        public int top_left_tile;
        public int top_right_tile;

        public int bottom_left_tile;
        public int bottom_right_tile;

        public int center_tile;
    }
}
