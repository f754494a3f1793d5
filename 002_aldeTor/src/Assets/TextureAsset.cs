namespace aldeTor.Assets
{
    /// <summary>
    /// Texture sampling filter; Linear is the zero default.
    /// </summary>
    public enum dornenoTextureFilterMode
    {
        Linear = 0,
        Nearest,
        MipMap
    }

    /// <summary>
    /// Texture addressing outside 0..1; Repeat is the zero default.
    /// </summary>
    public enum dornenoTextureWrapMode
    {
        Repeat = 0,
        EdgeClamp
    }
}
