// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;

namespace MonoTorrent.Client.Encryption
{
    /// <summary>
    /// Kinds of peer connection encryption
    /// </summary>
    [Flags]
    public enum EncryptionTypes
    {
        None = 0,
        PlainText = 1,
        RC4Header = 2,
        RC4Full = 4,
        All = PlainText | RC4Header | RC4Full
    }
}
