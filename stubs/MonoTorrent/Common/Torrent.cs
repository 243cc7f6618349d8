// Stand-in of the MonoTorrent BitTorrent engine: a plain stand-in, own code written from the callers
// in src/ (MonoTorrentManager.cs). No peers, no DHT traffic, no listening socket.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MonoTorrent.Common
{
    /// <summary>
    /// A .torrent file: its name, files, size, info hash and piece hashes
    /// </summary>
    public class Torrent
    {
        const int kHashLength = 20;

        List<string> m_httpSeeds = new List<string>();

        Torrent()
        {
        }

        /// <summary>
        /// The torrent's name: the file name of a single-file torrent, the folder of a multi-file one
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The files in piece order
        /// </summary>
        public TorrentFile[] Files { get; private set; }

        /// <summary>
        /// Total length of the files in bytes
        /// </summary>
        public long Size { get; private set; }

        public InfoHash InfoHash { get; private set; }

        /// <summary>
        /// Web seed URLs; empty when loaded
        /// </summary>
        public List<string> GetRightHttpSeeds
        {
            get { return m_httpSeeds; }
        }

        /// <summary>
        /// True when the files live in a folder named after the torrent
        /// </summary>
        internal bool IsMultiFile { get; private set; }

        internal long PieceLength { get; private set; }

        /// <summary>
        /// The SHA-1 hashes of the pieces, 20 bytes each
        /// </summary>
        internal byte[] PieceHashes { get; private set; }

        internal int PieceCount
        {
            get { return PieceHashes.Length / kHashLength; }
        }

        /// <summary>
        /// Loads a bencoded .torrent file; throws TorrentException when it is not a torrent
        /// </summary>
        public static Torrent Load(string path)
        {
            byte[] data = File.ReadAllBytes(path);
            BEncodedReader reader = new BEncodedReader(data);
            reader.ReadDictionaryStart();
            Dictionary<string, object> info = null;
            int infoStart = 0;
            int infoEnd = 0;
            while (!reader.TryReadEnd())
            {
                string key = reader.ReadKey();
                int start = reader.Position;
                object value = reader.ReadValue();
                if (key == "info")
                {
                    info = value as Dictionary<string, object>;
                    infoStart = start;
                    infoEnd = reader.Position;
                }
            }
            if (info == null)
            {
                throw new TorrentException(string.Format("{0} is not a torrent: it has no info dictionary", path));
            }

            Torrent torrent = new Torrent();
            torrent.ReadInfo(info);
            using (SHA1 sha1 = SHA1.Create())
            {
                torrent.InfoHash = new InfoHash(sha1.ComputeHash(data, infoStart, infoEnd - infoStart));
            }
            return torrent;
        }

        void ReadInfo(Dictionary<string, object> info)
        {
            Name = CheckPathPart(Encoding.UTF8.GetString(GetValue<byte[]>(info, "name")));
            PieceLength = GetValue<long>(info, "piece length");
            PieceHashes = GetValue<byte[]>(info, "pieces");
            if (PieceLength <= 0 || PieceLength > int.MaxValue || PieceHashes.Length % kHashLength != 0)
            {
                throw new TorrentException("Bad piece length or piece hashes");
            }

            List<TorrentFile> files = new List<TorrentFile>();
            if (info.ContainsKey("files"))
            {
                IsMultiFile = true;
                foreach (object entry in GetValue<List<object>>(info, "files"))
                {
                    Dictionary<string, object> file = entry as Dictionary<string, object>;
                    if (file == null)
                    {
                        throw new TorrentException("Bad file entry");
                    }
                    List<string> parts = new List<string>();
                    foreach (object part in GetValue<List<object>>(file, "path"))
                    {
                        byte[] bytes = part as byte[];
                        if (bytes == null)
                        {
                            throw new TorrentException("Bad file path");
                        }
                        parts.Add(CheckPathPart(Encoding.UTF8.GetString(bytes)));
                    }
                    if (parts.Count == 0)
                    {
                        throw new TorrentException("Empty file path");
                    }
                    files.Add(new TorrentFile(string.Join("/", parts.ToArray()), CheckLength(GetValue<long>(file, "length"))));
                }
            }
            else
            {
                files.Add(new TorrentFile(Name, CheckLength(GetValue<long>(info, "length"))));
            }
            Files = files.ToArray();

            long size = 0;
            foreach (TorrentFile file in Files)
            {
                size = checked(size + file.Length);
            }
            Size = size;
            if (PieceCount != (Size + PieceLength - 1) / PieceLength)
            {
                throw new TorrentException(string.Format("{0} piece hashes do not cover {1} bytes", PieceCount, Size));
            }
        }

        static T GetValue<T>(Dictionary<string, object> dictionary, string key)
        {
            object value;
            if (!dictionary.TryGetValue(key, out value) || !(value is T))
            {
                throw new TorrentException(string.Format("Missing or bad \"{0}\" in the info dictionary", key));
            }
            return (T)value;
        }

        static long CheckLength(long length)
        {
            if (length < 0)
            {
                throw new TorrentException("Negative file length");
            }
            return length;
        }

        /// <summary>
        /// A name or path part must stay inside the save folder
        /// </summary>
        static string CheckPathPart(string part)
        {
            if (part.Length == 0 || part == "." || part == ".." || part.IndexOf('/') >= 0 || part.IndexOf('\\') >= 0
                || part.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                throw new TorrentException(string.Format("Bad file name \"{0}\"", part));
            }
            return part;
        }
    }

    /// <summary>
    /// A file of a torrent
    /// </summary>
    public class TorrentFile
    {
        internal TorrentFile(string path, long length)
        {
            Path = path;
            Length = length;
        }

        /// <summary>
        /// Path inside the torrent, parts joined with '/'; the name for a single-file torrent
        /// </summary>
        public string Path { get; private set; }

        internal long Length { get; private set; }
    }
}
