// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using System.Collections.Generic;
using System.Net;
using MonoTorrent.Common;
using MonoTorrent.Dht;

namespace MonoTorrent.Client
{
    /// <summary>
    /// Holds the registered torrents and the DHT engine; opens no socket
    /// </summary>
    public class ClientEngine : IDisposable
    {
        List<TorrentManager> m_torrents = new List<TorrentManager>();
        bool m_disposed;

        public ClientEngine(EngineSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            Settings = settings;
            ListenEndPoint = new IPEndPoint(IPAddress.Any, settings.ListenPort);
        }

        public EngineSettings Settings { get; private set; }

        public DhtEngine DhtEngine { get; private set; }

        /// <summary>
        /// The endpoint peers would connect to; nothing listens on it here
        /// </summary>
        internal IPEndPoint ListenEndPoint { get; private set; }

        /// <summary>
        /// Sum of the registered torrents' download speeds in bytes per second
        /// </summary>
        public int TotalDownloadSpeed
        {
            get
            {
                int total = 0;
                foreach (TorrentManager manager in m_torrents)
                {
                    total += manager.DownloadSpeed;
                }
                return total;
            }
        }

        /// <summary>
        /// Sum of the registered torrents' upload speeds in bytes per second
        /// </summary>
        public int TotalUploadSpeed
        {
            get
            {
                int total = 0;
                foreach (TorrentManager manager in m_torrents)
                {
                    total += manager.UploadSpeed;
                }
                return total;
            }
        }

        public void ChangeListenEndpoint(IPEndPoint endPoint)
        {
            if (endPoint == null)
            {
                throw new ArgumentNullException("endPoint");
            }
            ListenEndPoint = endPoint;
        }

        /// <summary>
        /// Adds a torrent; throws TorrentException when one with the same info hash is registered
        /// </summary>
        public void Register(TorrentManager manager)
        {
            if (manager == null)
            {
                throw new ArgumentNullException("manager");
            }
            if (m_disposed)
            {
                throw new ObjectDisposedException(GetType().Name);
            }
            string infoHash = manager.Torrent.InfoHash.ToString();
            foreach (TorrentManager registered in m_torrents)
            {
                if (registered.Torrent.InfoHash.ToString() == infoHash)
                {
                    throw new TorrentException(string.Format("A torrent with info hash {0} is already registered", infoHash));
                }
            }
            m_torrents.Add(manager);
        }

        public void RegisterDht(DhtEngine engine)
        {
            if (engine == null)
            {
                throw new ArgumentNullException("engine");
            }
            DhtEngine = engine;
        }

        /// <summary>
        /// Stops the registered torrents. DhtEngine stays readable.
        /// </summary>
        public void Dispose()
        {
            if (m_disposed)
            {
                return;
            }
            m_disposed = true;
            foreach (TorrentManager manager in m_torrents)
            {
                manager.Stop();
            }
        }
    }
}
