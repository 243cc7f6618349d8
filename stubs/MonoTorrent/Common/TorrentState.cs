// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
namespace MonoTorrent.Common
{
    /// <summary>
    /// States of a TorrentManager
    /// </summary>
    public enum TorrentState
    {
        Stopped,
        Stopping,
        Hashing,
        Downloading,
        Seeding,
        Error
    }
}
