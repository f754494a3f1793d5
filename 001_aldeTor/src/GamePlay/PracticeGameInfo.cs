/*
 * Holds the three practice-game options, size, monsters and lights, defaulting to Tiny, Normal and
 * Dim.
 */
namespace GamePlay
{
    public class PracticeGameInfo
    {
        public PracticeSizes size;
        public PracticeMonsters monsters;
        public PracticeLights lights;

        public PracticeGameInfo()
        {
            size = PracticeSizes.Tiny;
            monsters = PracticeMonsters.Normal;
            lights = PracticeLights.Dim;
        }
    }
}
