/*
 * Four render frame states, from Idle, which is 0, to Complete.
 */
namespace aldeTor.Render
{
    public enum RenderFrameState
    {
        Idle = 0,
        InProgress,
        Rendering,
        Complete
    }
}
