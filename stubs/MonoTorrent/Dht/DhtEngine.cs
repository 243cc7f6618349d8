// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using MonoTorrent.Dht.Listeners;

namespace MonoTorrent.Dht
{
    /// <summary>
    /// The DHT engine: keeps the saved nodes it was started with; sends nothing
    /// </summary>
    public class DhtEngine
    {
        byte[] m_nodes = new byte[0];

        public DhtEngine(DhtListener listener)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            Listener = listener;
        }

        internal DhtListener Listener { get; private set; }

        /// <summary>
        /// Starts with the nodes saved by SaveNodes; null for none
        /// </summary>
        public void Start(byte[] nodes)
        {
            m_nodes = nodes == null ? new byte[0] : (byte[])nodes.Clone();
        }

        /// <summary>
        /// The known nodes, for the next Start; empty when there are none
        /// </summary>
        public byte[] SaveNodes()
        {
            return (byte[])m_nodes.Clone();
        }
    }
}
