using System.Collections.Generic;

namespace aldeTor.Assets
{
    /// <summary>
    /// Keys numbered from 0 played one after the other; length is the whole run, the sum of the
    /// key lengths.
    /// </summary>
    public class AnimationAsset : Asset
    {
        public Dictionary<int, AnimationKey> keys;
        public Dictionary<string, AnimationChannelProperties> channel_properties;
        public int key_count;
        public uint length;

        public AnimationAsset()
        {
            keys = new Dictionary<int, AnimationKey>();
            channel_properties = new Dictionary<string, AnimationChannelProperties>();
        }

        public override bool Initialize()
        {
            key_count = keys.Count;
            length = 0;
            for (int i = 0; i < key_count; i++)
            {
                length += keys[i].length;
            }
            return key_count > 0;
        }

        /// <summary>
        /// Finds the key playing at time and how far into that key time is; past the end it is
        /// the last key.
        /// </summary>
        public void GetKeyNum(uint time, out int key, out uint key_time)
        {
            key = 0;
            key_time = time;
            while (key < key_count - 1 && key_time >= keys[key].length)
            {
                key_time -= keys[key].length;
                key++;
            }
        }
    }
}
