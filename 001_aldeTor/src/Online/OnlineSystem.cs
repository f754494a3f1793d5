/*
 * Holds an online enabled flag, false after construction, plus Init, Loop and Final entry points.
 */
using aldeTor;
using GamePlay;

namespace Online
{
    public class OnlineSystem
    {
        public bool enabled;

        public OnlineSystem()
        {
            enabled = false;
        }

        public void Init()
        {
        }

        public void Loop(uint time_delta)
        {
        }

        public void Final()
        { 
        }
    }
}
