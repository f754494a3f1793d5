namespace aldeTor.Assets
{
    /// <summary>
    /// How one animated field moves between keys: a discrete channel jumps from key to key, any
    /// other blends linearly.
    /// </summary>
    public class AnimationChannelProperties
    {
        public bool discrete;
    }
}
