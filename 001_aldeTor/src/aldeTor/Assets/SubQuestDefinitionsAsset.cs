/*
 * Copies subquest definitions from a name-keyed dictionary into a list and deals them out through
 * a shuffled array of list indices. Initialize must run before PickRandDefinition, since it fills
 * the list, builds the permutation and sets the reshuffle window. Each pick returns the entry at
 * the current index, advances with wrap-around and reshuffles part of the not-yet-picked region,
 * so each definition comes up once per pass.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Helpers;
using ArrayHelpers = aldeTor.Helpers.ArrayHelpers;
using GamePlay;

/**
 *  App-level asset handling for subquest definitions.
 */
namespace aldeTor.Assets
{
    public class SubQuestDefinitionsAsset : Asset
    {
        public Dictionary<string, SubQuestDefinition> definitions_by_name;
        public List<SubQuestDefinition> definitions;

        public int[] order;
        int next_order_index;
        int order_len;
        int order_shuffle_count;

        public SubQuestDefinitionsAsset() : base()
        {
            definitions_by_name = new Dictionary<string, SubQuestDefinition>();
            definitions = new List<SubQuestDefinition>();
        }

        public override bool Initialize()
        {
            foreach (KeyValuePair<string, SubQuestDefinition> pair in definitions_by_name)
            {
                definitions.Add(pair.Value);
            }

            // order starts as the identity 0..n-1 over the definitions list, then gets three full
            // shuffles.
            order = new int[definitions.Count];
            order_len = order.GetLength(0);

            for (int i = 0; i < order_len; i++)
            {
                order[i] = i;
            }

            next_order_index = 0;
            ArrayHelpers.ShuffleSubArray<int>(order, Engine.random, next_order_index, order_len - next_order_index);
            ArrayHelpers.ShuffleSubArray<int>(order, Engine.random, next_order_index, order_len - next_order_index);
            ArrayHelpers.ShuffleSubArray<int>(order, Engine.random, next_order_index, order_len - next_order_index);
            // Window is a third of the array, at least 5, capped at its length: 30 definitions
            // give 10, 12 give 5, 3 give 3.
            order_shuffle_count = Math.Max(order_len / 3, 5);
            order_shuffle_count = Math.Min(order_shuffle_count, order_len);

            return base.Initialize();
        }

        public SubQuestDefinition PickRandDefinition()
        {
            int def_index;
            SubQuestDefinition rv = null;

            def_index = order[next_order_index];
            rv = definitions[def_index];
            // Wrapping to 0 starts a new pass over the same, partly reshuffled, permutation.
            next_order_index = (next_order_index + 1) % order_len;
            
            // Only entries from the new index onward are shuffled, so this pass's returned ones
            // stay put; with 10 entries and index 8, just 2 are shuffled.
            int sc = Math.Min(order_len- next_order_index, order_shuffle_count);
            ArrayHelpers.ShuffleSubArray<int>(order, Engine.random, next_order_index, sc);

            return rv;
        }
    }
}
