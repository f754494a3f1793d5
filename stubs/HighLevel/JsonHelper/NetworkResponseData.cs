// Stand-in for the PSM runtime: replaces the data of a scoreboard reply that JsonHelper.Parse
// reads from JSON.

using System.Collections.Generic;

namespace Sce.PlayStation.HighLevel.JsonHelper
{
    public class NetworkResponseData
    {
        /// <summary>One entry of a scoreboard.</summary>
        public class ScoreData
        {
            public string user;
            public string score;
        }

        public string error;
        public string username;
        /// <summary>Scoreboard token, then scoreboard type, then the entries.</summary>
        public Dictionary<string, Dictionary<string, List<ScoreData>>> scoreboard;
    }
}
