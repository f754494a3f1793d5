/*
 * Index enumerations for players, joysticks, joystick axes, d-pad directions, mouse buttons and
 * mouse axes, plus two input-mapping modes. Each NUM_ member comes after the last real index, so
 * it can size an array. The axis enums offer several aliases for one index.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;


namespace aldeTor.Input
{
    public enum PlayerInputEnum
    {
        Player_0 = 0,
        Player_1,
        Player_2,
        Player_3,
        /// <summary>
        /// Implicitly 4, the player count.
        /// </summary>
        NUM_PLAYER_INPUT
    }
    
    public enum JoyEnum
    {
        Joy_0 = 0,
        Joy_1,
        Joy_2,
        Joy_3,
        NUM_JOY
    }
    
    public enum JoyAxisEnum
    {
        Axis_X      = 0,
        Axis_Y      = 1,
        Axis_Z      = 2,
        Axis_R      = 3,
        
        /// <summary>
        /// The aliases repeat existing values, so X, x, Axis_x and Axis_0 are all 0, and converting
        /// 0 to a name may give any of them.
        /// </summary>
        Axis_x      = Axis_X,
        Axis_y      = Axis_Y,
        Axis_z      = Axis_Z,
        Axis_r      = Axis_R,
        
        x           = Axis_X,
        y           = Axis_Y,
        z           = Axis_Z,
        r           = Axis_R,
        
        X           = Axis_X,
        Y           = Axis_Y,
        Z           = Axis_Z,
        R           = Axis_R,
        
        Axis_0      = Axis_X,
        Axis_1      = Axis_Y,
        Axis_2      = Axis_Z,
        Axis_3      = Axis_R,
        
        /// <summary>
        /// Set explicitly to 4, one past Axis_3; the aliases add no indices.
        /// </summary>
        NUM_AXIS    = Axis_3 + 1,
    }
    
    public enum JoyDpadEnum
    {
        Up      = 0,
        Down    = 1, 
        Left    = 2, 
        Right   = 3,
        /// <summary>
        /// Implicitly 4, following Right = 3.
        /// </summary>
        NUM_BUTTON
    }
    
    public enum MouseButtonEnum
    {
        Button_0    = 0,
        Button_1    = 1,
        Button_2    = 2,
        Button_3    = 3,
        NUM_BUTTON
    }
    
    public enum MouseAxisEnum
    {
        Axis_X    = 0,
        Axis_Y    = 1,
        X         = Axis_X,
        Y         = Axis_Y,
        x         = Axis_X,
        y         = Axis_Y,
        Axis_x    = Axis_X,
        Axis_y    = Axis_Y,
        Axis_0    = Axis_X,
        Axis_1    = Axis_Y,
        /// <summary>
        /// 2, the mouse axis count.
        /// </summary>
        NUM_AXIS  = Axis_1 + 1
    }
    
    public enum InputMapModeEnum
    {
        REPLACE = 0,
        ADD     = 1
    }
    
    public enum InputMapDigitalToAnalogModeEnum
    {
        RELEASED_MIN_PRESSED_MAX    = 0,
        RELEASED_CENTER_PRESSED_MAX = 1,
        RELEASED_CENTER_PRESSED_MIN = 2
    }
}
