/*
 * Declares enumerations for movement directions and axes, and for wizard and worm states.
 */
#region Using Statements
#endregion

namespace aldeTor.GameObjects
{
    public enum MoveDir
    {
        Left = 0,
        Right,
        Up,
        Down,
        /// <summary>
        /// Follows the four directions, so its value is 4, the number of directions.
        /// </summary>
        Dir_Count
    }

    public enum MovementAxis
    {
        Horz = 0,
        Vert,
    }

    public enum WizardState
    {
        Appearing = 0,
        Attacking,
        Disappearing,
    }

    public enum WormState
    {
        AboveGround,
        Tunneling,
        Underground,
        Emerging
    }
}
