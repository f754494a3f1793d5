// Stand-in for the PSM runtime: replaces the device's system event poll. There are no system
// events here, so a poll just returns.

namespace Sce.PlayStation.Core.Environment
{
    public static class SystemEvents
    {
        public static void CheckEvents()
        {
        }
    }
}
