/*
 * Sound channel bit flags and value ranges for loop, volume, pan and priority. Each channel takes
 * one bit of a uint, from CH_1 at bit 0 to CH_32 at bit 31. A set of channels is their OR, for
 * example CH_1 | CH_3 = 5, and CH_ALL sets all 32.
 */
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Audio;

namespace aldeTor.Sound
{
    public enum SoundChannels : uint
    {
        CH_1  = 1      << 0,
        CH_2  = 1      << 1,
        CH_3  = 1      << 2,
        CH_4  = 1      << 3,
        CH_5  = 1      << 4,
        CH_6  = 1      << 5,
        CH_7  = 1      << 6,
        CH_8  = 1      << 7,
        CH_9  = 1      << 8,
        CH_10 = 1      << 9,
        CH_11 = 1      << 10,
        CH_12 = 1      << 11,
        CH_13 = 1      << 12,
        CH_14 = 1      << 13,
        CH_15 = 1      << 14,
        CH_16 = 1      << 15,
        CH_17 = 1      << 16,
        CH_18 = 1      << 17,
        CH_19 = 1      << 18,
        CH_20 = 1      << 19,
        CH_21 = 1      << 20,
        CH_22 = 1      << 21,
        CH_23 = 1      << 22,
        CH_24 = 1      << 23,
        CH_25 = 1      << 24,
        CH_26 = 1      << 25,
        CH_27 = 1      << 26,
        CH_28 = 1      << 27,
        CH_29 = 1      << 28,
        CH_30 = 1      << 29,
        CH_31 = 1      << 30,
        /// <summary>
        /// 1u is needed because 1 &lt;&lt; 31 as an int is negative and would not convert as a
        /// constant to the uint base type.
        /// </summary>
        CH_32 = 1u     << 31,
        CH_ALL = 0xFFFFFFFF,
        /// <summary>
        /// A count, not a flag: 32 equals CH_6 (1 &lt;&lt; 5), so a bitwise test against it matches
        /// that channel.
        /// </summary>
        NUM_CHANNEL = 32
    }
    
    public enum SoundLoop
    {
        Off = 0,
        On
    }

    public enum SoundVolume
    {
        Min = 0,
        /// <summary>
        /// Volume runs from 0 to 100.
        /// </summary>
        Max = 100
    }
    
    public enum SoundPan
    {
        /// <summary>
        /// Pan runs from -100 to 100, with 0 at centre.
        /// </summary>
        Left = -100,
        Center = 0,
        Right = 100
    }

    public enum SoundPriority
    {
        /// <summary>
        /// Priority runs from 0 to 255, with Mid at 127.
        /// </summary>
        Min = 0,
        Mid = 127, 
        Max = 255
    }
}
