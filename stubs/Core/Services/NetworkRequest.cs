// Stand-in for the PSM runtime: replaces a request to the online service and its response. The
// server is never reached: a request completes at once with an empty response and leaves the
// network in the Error state.

using System;
using System.IO;
using System.Threading.Tasks;

namespace Sce.PlayStation.Core.Services
{
    public class NetworkRequest : IDisposable
    {
        /// <summary>The request body (JSON) that would have been sent.</summary>
        public string Content { get; private set; }

        internal NetworkRequest(string content)
        {
            Content = content;
        }

        /// <summary>Runs callback on another thread; its IAsyncResult.AsyncState is this request.</summary>
        public IAsyncResult BeginGetResponse(AsyncCallback callback)
        {
            Task sent = Task.Factory.StartNew(state => { Network.State = NetworkState.Error; }, this);
            if (callback != null)
                sent.ContinueWith(task => callback(task));
            return sent;
        }

        public NetworkResponse EndGetResponse(IAsyncResult result)
        {
            ((Task)result).Wait();
            return new NetworkResponse();
        }

        public void Dispose()
        {
        }
    }

    /// <summary>A response with no body: nothing came back.</summary>
    public class NetworkResponse : IDisposable
    {
        internal NetworkResponse()
        {
        }

        public StreamReader GetStreamReader()
        {
            return new StreamReader(new MemoryStream(new byte[0]));
        }

        public void Dispose()
        {
        }
    }
}
