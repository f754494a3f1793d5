/*
 * Pairs a play mode and level with an unlocked flag; defaults: ActionRecipe, level 100, locked.
 */
namespace GamePlay
{
    public class UnlockCriteria
    {
        public PlayMode mode;
        public int level;
        public bool unlocked;

        public UnlockCriteria()
        {
            mode = PlayMode.ActionRecipe;
            level = 100;
            unlocked = false;
        }
    }
}
