// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;

namespace MonoTorrent.Common
{
    /// <summary>
    /// Thrown for a file that is not a torrent and for a torrent registered twice
    /// </summary>
    public class TorrentException : Exception
    {
        public TorrentException(string message)
            : base(message)
        {
        }
    }
}
