/*
 * Stores the power-up progression as a dictionary keyed by position. On initialization, it counts
 * how many consecutive positions starting at 0 are filled.
 */
using System.Collections.Generic;
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Helpers;

using GamePlay;

/**
 *  App-level asset handling for the power-up progression order.
 */
namespace aldeTor.Assets
{
    public class GamePowerUpProgressionAsset : Asset
    {
        public int count;
        public Dictionary<int, PowerUpType> order;

        public GamePowerUpProgressionAsset() : base()
        {
            order = new Dictionary<int, PowerUpType>();
        }

        public override bool Initialize()
        {
            bool rv = base.Initialize();

            count = 0;

            PowerUpType pu_type;

            // Counting stops at the first gap: with keys 0, 1, 2 and 4, count ends at 3 and key 4
            // is never counted.
            while (order.TryGetValue(count, out pu_type))
            {
                count++;
            }

            return rv;
        }
    }
}
