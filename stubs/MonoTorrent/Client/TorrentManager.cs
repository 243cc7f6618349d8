// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using MonoTorrent.Common;

namespace MonoTorrent.Client
{
    /// <summary>
    /// One torrent and its files under the save path. Start checks the files against the piece
    /// hashes; nothing is downloaded or uploaded.
    /// </summary>
    public class TorrentManager
    {
        const int kHashLength = 20;
        const int kReadBufferSize = 64 * 1024;
        static readonly byte[] kEmpty = new byte[0];

        string m_savePath;
        List<Peer> m_peers = new List<Peer>();

        public TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
        {
            if (torrent == null)
            {
                throw new ArgumentNullException("torrent");
            }
            if (savePath == null)
            {
                throw new ArgumentNullException("savePath");
            }
            if (settings == null)
            {
                throw new ArgumentNullException("settings");
            }
            Torrent = torrent;
            Settings = settings;
            m_savePath = savePath;
            Monitor = new ConnectionMonitor();
            State = TorrentState.Stopped;
        }

        /// <summary>
        /// Raised at each change of State, on the thread that made it
        /// </summary>
        public event EventHandler<TorrentStateChangedEventArgs> TorrentStateChanged;

        public Torrent Torrent { get; private set; }

        public TorrentState State { get; private set; }

        /// <summary>
        /// Percent of the pieces found good by the last check, 0 to 100
        /// </summary>
        public double Progress { get; private set; }

        /// <summary>
        /// When Start was last called
        /// </summary>
        public DateTime StartTime { get; private set; }

        public ConnectionMonitor Monitor { get; private set; }

        internal TorrentSettings Settings { get; private set; }

        /// <summary>
        /// Bytes per second; nothing transfers here
        /// </summary>
        internal int DownloadSpeed
        {
            get { return 0; }
        }

        /// <summary>
        /// Bytes per second; nothing transfers here
        /// </summary>
        internal int UploadSpeed
        {
            get { return 0; }
        }

        /// <summary>
        /// Keeps the peer; no connection is made
        /// </summary>
        public void AddPeers(Peer peer)
        {
            if (peer == null)
            {
                throw new ArgumentNullException("peer");
            }
            m_peers.Add(peer);
        }

        /// <summary>
        /// Checks the files (Hashing), then Seeding when every piece is good, else Downloading.
        /// Does nothing unless Stopped or Error.
        /// </summary>
        public void Start()
        {
            if (State != TorrentState.Stopped && State != TorrentState.Error)
            {
                return;
            }
            StartTime = DateTime.Now;
            ChangeState(TorrentState.Hashing);
            bool[] goodPieces;
            try
            {
                goodPieces = CheckPieces();
            }
            catch (Exception e)
            {
                Console.WriteLine("Checking {0} failed: {1}", Torrent.Name, e.Message);
                Progress = 0;
                ChangeState(TorrentState.Error);
                return;
            }
            int good = 0;
            foreach (bool piece in goodPieces)
            {
                if (piece)
                {
                    good++;
                }
            }
            Progress = goodPieces.Length == 0 ? 100.0 : good * 100.0 / goodPieces.Length;
            ChangeState(good == goodPieces.Length ? TorrentState.Seeding : TorrentState.Downloading);
        }

        /// <summary>
        /// Goes through Stopping to Stopped; does nothing when already Stopped
        /// </summary>
        public void Stop()
        {
            if (State == TorrentState.Stopped)
            {
                return;
            }
            ChangeState(TorrentState.Stopping);
            ChangeState(TorrentState.Stopped);
        }

        void ChangeState(TorrentState newState)
        {
            TorrentState oldState = State;
            State = newState;
            EventHandler<TorrentStateChangedEventArgs> handler = TorrentStateChanged;
            if (handler != null)
            {
                handler(this, new TorrentStateChangedEventArgs(oldState, newState));
            }
        }

        /// <summary>
        /// Where a file of the torrent lies on disk
        /// </summary>
        string GetFullPath(TorrentFile file)
        {
            string path = Path.Combine(m_savePath, Torrent.Name);
            if (Torrent.IsMultiFile)
            {
                foreach (string part in file.Path.Split('/'))
                {
                    path = Path.Combine(path, part);
                }
            }
            return path;
        }

        /// <summary>
        /// Hashes the files in order, pieces running across file boundaries. A piece that touches
        /// a missing, short or unreadable file is bad.
        /// </summary>
        bool[] CheckPieces()
        {
            bool[] good = new bool[Torrent.PieceCount];
            byte[] buffer = new byte[kReadBufferSize];
            long pieceLength = Torrent.PieceLength;
            int piece = 0;
            long pieceFilled = 0;
            bool pieceBad = false;
            using (SHA1 sha1 = SHA1.Create())
            {
                foreach (TorrentFile file in Torrent.Files)
                {
                    FileStream stream = OpenComplete(GetFullPath(file), file.Length);
                    try
                    {
                        long remaining = file.Length;
                        while (remaining > 0)
                        {
                            int count = (int)Math.Min(buffer.Length, Math.Min(remaining, pieceLength - pieceFilled));
                            if (stream != null && !ReadFully(stream, buffer, count))
                            {
                                // A file that fails part way is bad from there on
                                stream.Dispose();
                                stream = null;
                            }
                            if (stream != null)
                            {
                                sha1.TransformBlock(buffer, 0, count, null, 0);
                            }
                            else
                            {
                                pieceBad = true;
                            }
                            pieceFilled += count;
                            remaining -= count;
                            if (pieceFilled == pieceLength)
                            {
                                good[piece] = FinishPiece(sha1, piece, pieceBad);
                                piece++;
                                pieceFilled = 0;
                                pieceBad = false;
                            }
                        }
                    }
                    finally
                    {
                        if (stream != null)
                        {
                            stream.Dispose();
                        }
                    }
                }
                if (pieceFilled > 0)
                {
                    good[piece] = FinishPiece(sha1, piece, pieceBad);
                }
            }
            return good;
        }

        bool FinishPiece(SHA1 sha1, int piece, bool pieceBad)
        {
            sha1.TransformFinalBlock(kEmpty, 0, 0);
            byte[] hash = sha1.Hash;
            sha1.Initialize();
            if (pieceBad)
            {
                return false;
            }
            for (int i = 0; i < kHashLength; i++)
            {
                if (hash[i] != Torrent.PieceHashes[piece * kHashLength + i])
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The file opened for reading, or null when it is missing, shorter than the torrent says or unreadable
        /// </summary>
        static FileStream OpenComplete(string path, long length)
        {
            try
            {
                FileInfo info = new FileInfo(path);
                if (!info.Exists || info.Length < length)
                {
                    return null;
                }
                return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            }
            catch (IOException)
            {
                return null;
            }
            catch (UnauthorizedAccessException)
            {
                return null;
            }
        }

        /// <summary>
        /// False when the file ends early or cannot be read
        /// </summary>
        static bool ReadFully(FileStream stream, byte[] buffer, int count)
        {
            try
            {
                int done = 0;
                while (done < count)
                {
                    int read = stream.Read(buffer, done, count - done);
                    if (read <= 0)
                    {
                        return false;
                    }
                    done += read;
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
        }
    }

    /// <summary>
    /// Arguments of TorrentManager.TorrentStateChanged
    /// </summary>
    public class TorrentStateChangedEventArgs : EventArgs
    {
        public TorrentStateChangedEventArgs(TorrentState oldState, TorrentState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public TorrentState OldState { get; private set; }

        public TorrentState NewState { get; private set; }
    }

    /// <summary>
    /// Transfer counters of a torrent; nothing transfers here
    /// </summary>
    public class ConnectionMonitor
    {
        public long DataBytesUploaded
        {
            get { return 0; }
        }
    }
}
