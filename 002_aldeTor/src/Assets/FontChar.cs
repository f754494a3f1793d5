namespace aldeTor.Assets
{
    /// <summary>
    /// The sprite sheet cell of one character and how far the pen moves after it.
    /// </summary>
    public class FontChar
    {
        public int colomn;
        public int row;
        public float width;
    }
}
