// Stand-in for the PSM runtime: replaces the data of scoreboard requests that JsonHelper turns
// into JSON.

namespace Sce.PlayStation.HighLevel.JsonHelper
{
    public enum NetworkServiceType
    {
        Scoreboard,
    }

    public enum NetworkScoreboardType
    {
        Completion,
    }

    /// <summary>Asks for the entries of scoreboards.</summary>
    public class NetworkGetRequestData
    {
        public NetworkServiceType serviceType;
        public string[] scoreboardTokens;
        public NetworkScoreboardType[] scoreboardTypes;
        public int limit;
    }

    /// <summary>Sends a score to a scoreboard.</summary>
    public class NetworkSetRequestData
    {
        public string scoreboardToken;
        public string score;
    }
}
