// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;

namespace MonoTorrent.Client
{
    /// <summary>
    /// A peer to connect to; no connection is made here
    /// </summary>
    public class Peer
    {
        public Peer(string peerId, Uri connectionUri)
        {
            if (peerId == null)
            {
                throw new ArgumentNullException("peerId");
            }
            if (connectionUri == null)
            {
                throw new ArgumentNullException("connectionUri");
            }
            PeerId = peerId;
            ConnectionUri = connectionUri;
        }

        internal string PeerId { get; private set; }

        internal Uri ConnectionUri { get; private set; }
    }
}
