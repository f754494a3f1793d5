// Stand-in for the PSM runtime: replaces the device's online service connection. No server is
// ever reached here: authentication is refused and the state ends in Error.

using System;

namespace Sce.PlayStation.Core.Services
{
    public enum NetworkState
    {
        None = 0,
        Error,
        Authenticated,
        Connected,
    }

    public static class Network
    {
        private static string serviceToken;

        public static NetworkState State { get; internal set; } = NetworkState.None;

        public static void Initialize(string token)
        {
            serviceToken = token ?? throw new ArgumentNullException(nameof(token));
        }

        /// <summary>Asks for an authentication ticket; always refused, as no server answers.</summary>
        public static NetworkState AuthGetTicket()
        {
            if (serviceToken == null)
                throw new InvalidOperationException("Network.Initialize was not called");
            State = NetworkState.Error;
            return State;
        }
    }
}
