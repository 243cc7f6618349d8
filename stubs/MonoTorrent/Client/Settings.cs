// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using MonoTorrent.Client.Encryption;

namespace MonoTorrent.Client
{
    /// <summary>
    /// Settings of the ClientEngine
    /// </summary>
    public class EngineSettings
    {
        public EngineSettings(string savePath, int listenPort)
        {
            SavePath = savePath;
            ListenPort = listenPort;
            PreferEncryption = true;
            AllowedEncryption = EncryptionTypes.All;
        }

        public string SavePath { get; private set; }

        internal int ListenPort { get; private set; }

        public bool PreferEncryption { get; set; }

        public EncryptionTypes AllowedEncryption { get; set; }

        /// <summary>
        /// Bytes per second for all torrents; 0 for no limit
        /// </summary>
        public int GlobalMaxUploadSpeed { get; set; }
    }

    /// <summary>
    /// Settings of each TorrentManager
    /// </summary>
    public class TorrentSettings
    {
        /// <summary>
        /// The limits are not kept: nothing connects or transfers here.
        /// </summary>
        public TorrentSettings(int maxConnections, int uploadSlots, int maxDownloadSpeed, int maxUploadSpeed)
        {
        }

        /// <summary>
        /// Seconds after start before web seeds are used
        /// </summary>
        public int WebSeedConnectDelaySeconds { get; set; }

        /// <summary>
        /// Web seeds are used while the download is at or below this many KB/s
        /// </summary>
        public int WebSeedDownloadSpeedThresholdKB { get; set; }
    }
}
