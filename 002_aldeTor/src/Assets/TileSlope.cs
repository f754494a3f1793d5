namespace aldeTor.Assets
{
    /// <summary>
    /// A sloped tile's surface as a line across the tile: its height is y_intercept tile heights
    /// plus slope times the x offset, and the solid part reaches thickness tile heights below it.
    /// The default is flat.
    /// </summary>
    public class TileSlope
    {
        public float slope;
        public float y_intercept;
        public float thickness;
    }
}
