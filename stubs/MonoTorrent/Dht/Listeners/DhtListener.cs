// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using System.Net;

namespace MonoTorrent.Dht.Listeners
{
    /// <summary>
    /// The DHT's UDP endpoint; no socket is opened
    /// </summary>
    public class DhtListener
    {
        public DhtListener(IPEndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException("endPoint");
            }
            EndPoint = endPoint;
        }

        internal IPEndPoint EndPoint { get; private set; }

        internal bool Running { get; private set; }

        public void Start()
        {
            Running = true;
        }
    }
}
