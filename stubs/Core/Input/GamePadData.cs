// Stand-in for the PSM runtime: replaces the device's pad state (buttons held and analog sticks).

using System;

namespace Sce.PlayStation.Core.Input
{
    /// <summary>Pad buttons, one bit each.</summary>
    [Flags]
    public enum GamePadButtons
    {
        Left     = 1 << 0,
        Up       = 1 << 1,
        Right    = 1 << 2,
        Down     = 1 << 3,
        Square   = 1 << 4,
        Cross    = 1 << 5,
        Circle   = 1 << 6,
        Triangle = 1 << 7,
        L        = 1 << 8,
        R        = 1 << 9,
        Start    = 1 << 10,
        Select   = 1 << 11,
        Enter    = 1 << 12,
    }

    /// <summary>One reading of a pad. The sticks of the stand-in are always centred (0).</summary>
    public struct GamePadData
    {
        public GamePadButtons Buttons;
        public float AnalogLeftX;
        public float AnalogLeftY;
        public float AnalogRightX;
        public float AnalogRightY;
    }
}
