// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using System.Text;

namespace MonoTorrent
{
    /// <summary>
    /// The SHA-1 hash of a torrent's bencoded info dictionary
    /// </summary>
    public class InfoHash
    {
        string m_hex;

        internal InfoHash(byte[] hash)
        {
            StringBuilder hex = new StringBuilder(hash.Length * 2);
            foreach (byte b in hash)
            {
                hex.Append(b.ToString("x2"));
            }
            m_hex = hex.ToString();
        }

        /// <summary>
        /// The hash as 40 lowercase hex digits
        /// </summary>
        public override string ToString()
        {
            return m_hex;
        }
    }
}
