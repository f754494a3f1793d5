using System.Collections.Generic;

namespace aldeTor.Assets
{
    /// <summary>
    /// One key of an animation: the values of its channels (fields of the animated object, e.g.
    /// image.colomn) and how many milliseconds it lasts before the next key.
    /// </summary>
    public class AnimationKey
    {
        public uint length;
        public Dictionary<string, float> values;
        public Dictionary<string, string> svalues;

        public AnimationKey()
        {
            values = new Dictionary<string, float>();
            svalues = new Dictionary<string, string>();
        }
    }
}
