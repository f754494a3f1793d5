/*
 * Wraps a dictionary of int-keyed strings, created empty by the constructor.
 */
using System.Collections.Generic;

namespace GamePlay
{
    public class unicode_test_strings
    {
        public Dictionary<int, string> strings;

        public unicode_test_strings()
        {
            strings = new Dictionary<int, string>();
        }
    }
}
