namespace aldeTor.Assets
{
    /// <summary>
    /// What a tile does to things on the map; all off by default, so an unlisted tile is open
    /// floor.
    /// </summary>
    public class TileProperties
    {
        public bool block_motion;
        public bool block_light;
        public bool is_platform;
    }
}
