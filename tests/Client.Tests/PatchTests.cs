/*
 * Drives MonoTorrentManager and the Player's PatchClient mode against torrents built on disk, each
 * test in its own temp folder. MakeTorrent writes a minimal bencoded single-file torrent with SHA1
 * piece hashes, and it can also write the data so that the manager finds the download already
 * complete. Tests start a manager with a dht.nodes path and the folder, then check seeding, the
 * web-seed fallback, refusal of bad torrents, saving of DHT nodes and UPnP port mapping. Some
 * asserts read private fields m_torrents and m_uPnPTimer, or set TorrentManager.StartTime, through
 * reflection. Dispose restores the static Application.platform and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Mono.Nat;
using MonoTorrent.Common;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    public class PatchTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own Guid-named folder
        /// for torrents, data and dht.nodes.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        /// <summary>
        /// Random.Next excludes its upper bound, so the port is between 20000 and 59999.
        /// </summary>
        readonly PatchClientPreferences preferences = new PatchClientPreferences { P2PListenPort = new System.Random().Next(20000, 60000) };

        public PatchTests()
        {
            Directory.CreateDirectory(this.folder);
        }

        public void Dispose()
        {
            // Application.platform is static and one test switches it to LinuxPlayer, so it is
            // reset here before the next test runs.
            Application.platform = RuntimePlatform.LinuxEditor;
            Directory.Delete(this.folder, true);
        }

        /// <summary>
        /// Writes a single-file .torrent of 16 KB pieces over the data, and the data itself when
        /// writeData is set; returns the .torrent's path.
        /// </summary>
        string MakeTorrent(string name, int size, bool writeData)
        {
            // Byte i is i*7 cut to a byte; for example, byte 40 is 280 mod 256 = 24. The pattern
            // is fixed, so the hashes are the same on every run.
            byte[] data = Enumerable.Range(0, size).Select(i => (byte)(i * 7)).ToArray();
            MemoryStream pieces = new MemoryStream();
            using (SHA1 sha1 = SHA1.Create())
            {
                // For 40000 bytes, pieces start at 0, 16384 and 32768; the last piece is 40000 -
                // 32768 = 7232 bytes, which gives three 20-byte hashes and 60 bytes in all.
                for (int offset = 0; offset < size; offset += 16384)
                {
                    pieces.Write(sha1.ComputeHash(data, offset, Math.Min(16384, size - offset)), 0, 20);
                }
            }
            MemoryStream torrent = new MemoryStream();
            // The write uses text.Length as the byte count, which matches the ASCII byte count.
            Action<string> write = text => torrent.Write(Encoding.ASCII.GetBytes(text), 0, text.Length);
            // This opens the outer dictionary and the info dictionary with length, name, piece
            // length and the "pieces" key; the count before the colon is the length of the raw
            // hash bytes appended next.
            write(string.Format("d4:infod6:lengthi{0}e4:name{1}:{2}12:piece lengthi16384e6:pieces{3}:", size, name.Length, name, pieces.Length));
            pieces.WriteTo(torrent);
            // The two "e"s close the info dictionary and then the outer dictionary.
            write("ee");
            // The .torrent drops the data name's extension, so patch.bin becomes patch.torrent in
            // the same folder.
            string path = Path.Combine(this.folder, Path.GetFileNameWithoutExtension(name) + ".torrent");
            File.WriteAllBytes(path, torrent.ToArray());
            if (writeData)
            {
                // The data is placed under the torrent's name in the folder that StartManager
                // passes to Start as its second argument.
                File.WriteAllBytes(Path.Combine(this.folder, name), data);
            }
            return path;
        }

        MonoTorrentManager StartManager()
        {
            MonoTorrentManager manager = new MonoTorrentManager(this.preferences);
            manager.Start(Path.Combine(this.folder, "dht.nodes"), this.folder);
            return manager;
        }

        /// <summary>
        /// Runs the player with PatchClient and the .torrent for a second; returns what it printed.
        /// </summary>
        static string RunPlayer(string torrent)
        {
            // Player.exe is expected next to the test assembly; CodeBase is a URI, so LocalPath
            // turns it into a file path.
            string bin = Path.GetDirectoryName(new Uri(typeof(PatchTests).Assembly.CodeBase).LocalPath);
            ProcessStartInfo start = new ProcessStartInfo("mono", string.Format("\"{0}\" PatchClient \"{1}\" -seconds 1", Path.Combine(bin, "Player.exe"), torrent));
            start.UseShellExecute = false;
            start.RedirectStandardOutput = true;
            // This sets LOGGING_SERVER only in the child's environment; the test process's own
            // environment is not changed.
            start.EnvironmentVariables["LOGGING_SERVER"] = "127.0.0.1:1";
            using (Process player = Process.Start(start))
            {
                // Reading stdout to the end before WaitForExit keeps the child from blocking on a
                // full pipe buffer.
                string output = player.StandardOutput.ReadToEnd();
                player.WaitForExit();
                Assert.Equal(0, player.ExitCode);
                return output;
            }
        }

        [Fact]
        public void PlayerRunsPatchClientToSeedingAndSavesTheDhtNodes()
        {
            // The data is written with the torrent, so the player should report the full size and
            // 100 %.
            string output = RunPlayer(MakeTorrent("patch.bin", 40000, true));
            Assert.Contains("Patch download size: 40000 bytes", output);
            Assert.Contains("Patch download done: 100 %", output);
            Assert.True(File.Exists(Path.Combine(this.folder, "dht.nodes")));

            // This reuses the same run to check a malformed torrent: it is refused and nothing
            // reports as done.
            File.WriteAllText(Path.Combine(this.folder, "bad.torrent"), "not bencode");
            output = RunPlayer(Path.Combine(this.folder, "bad.torrent"));
            Assert.Contains("Patch torrent could not be added", output);
            Assert.DoesNotContain("done", output);
        }

        [Fact]
        public void CompleteDataIsWatchedAndSeededOnce()
        {
            string patch = MakeTorrent("patch.bin", 40000, true);
            MakeTorrent("old.bin", 100, true);
            MonoTorrentManager manager = StartManager();
            // This picks up old.torrent, so once the patch is added the manager holds two
            // torrents.
            manager.SeedOldTorrents();

            Assert.Equal(40000, manager.GetDownloadSizeForTorrent(patch));
            Assert.True(manager.AddTorrent(patch));
            Assert.Equal(TorrentState.Seeding, manager.WatchedTorrent.State);
            Assert.Equal(100.0, manager.ActiveDownloadProgressPercent);
            // A seeding watched torrent needs no more polling, so the call returns false.
            Assert.False(manager.PollWatchedTorrent());
            // A count of two (old plus patch) shows that adding the already-complete patch did not
            // create a second entry for it.
            Assert.Equal(2, ((System.Collections.ICollection)typeof(MonoTorrentManager).GetField("m_torrents", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager)).Count);
            Assert.Equal(0, manager.TotalBytesUploaded);
            manager.Shutdown();
        }

        [Fact]
        public void MissingDataAddsTheWebSeedOnceAfter120SecondsOffTheLinuxPlayer()
        {
            string patch = MakeTorrent("patch.bin", 40000, false);
            MonoTorrentManager manager = StartManager();
            Assert.True(manager.AddTorrent(patch));
            Assert.Equal(TorrentState.Downloading, manager.WatchedTorrent.State);
            Assert.True(manager.PollWatchedTorrent());
            // This keeps a reference to the live list, so the later asserts see whatever polling
            // adds to it.
            List<string> seeds = manager.WatchedTorrent.Torrent.GetRightHttpSeeds;
            Assert.Empty(seeds);

            PropertyInfo startTime = typeof(MonoTorrent.Client.TorrentManager).GetProperty("StartTime");
            // Backdating StartTime by 121 seconds puts the download past the 120-second threshold
            // without waiting.
            startTime.SetValue(manager.WatchedTorrent, DateTime.Now.AddSeconds(-121));
            Application.platform = RuntimePlatform.LinuxPlayer;
            // On LinuxPlayer, polling past the threshold still adds no web seed.
            Assert.True(manager.PollWatchedTorrent());
            Assert.Empty(seeds);

            Application.platform = RuntimePlatform.LinuxEditor;
            // After switching back, two polls must leave exactly one entry, so a repeat poll adds
            // no duplicate seed.
            Assert.True(manager.PollWatchedTorrent());
            Assert.True(manager.PollWatchedTorrent());
            Assert.Equal(new[] { "http://patchserver.example/live/patchfiles/patch.bin" }, seeds);
            manager.Shutdown();
        }

        [Fact]
        public void BadTorrentsAreRefused()
        {
            File.WriteAllText(Path.Combine(this.folder, "bad.torrent"), "not bencode");
            MonoTorrentManager manager = StartManager();

            // An unparsable torrent gives -1 for its size instead of throwing.
            Assert.Equal(-1, manager.GetDownloadSizeForTorrent(Path.Combine(this.folder, "bad.torrent")));
            Assert.False(manager.AddTorrent(Path.Combine(this.folder, "bad.torrent")));
            // A missing file is refused the same way.
            Assert.False(manager.AddTorrent(Path.Combine(this.folder, "missing.torrent")));
            // With nothing added there is no watched torrent, so polling returns false.
            Assert.False(manager.PollWatchedTorrent());
        }

        [Fact]
        public void ShutdownSavesTheDhtNodesThatStartRead()
        {
            // Start must read these bytes and Shutdown must write the same bytes back unchanged.
            File.WriteAllBytes(Path.Combine(this.folder, "dht.nodes"), new byte[] { 1, 2, 3 });
            StartManager().Shutdown();
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(this.folder, "dht.nodes")));
        }

        [Fact]
        public void ListenPortIsMappedForUdpAndTcpOnTheRouterFound()
        {
            INatDevice router = null;
            // This captures the device found while Start runs; DeviceFound is a static event, so
            // the handler is removed right after.
            EventHandler<DeviceEventArgs> found = (sender, args) => router = args.Device;
            NatUtility.DeviceFound += found;
            MonoTorrentManager manager = StartManager();
            NatUtility.DeviceFound -= found;

            int port = this.preferences.P2PListenPort;
            // Both UDP and TCP mappings must exist on the router, each pointing at the listen
            // port.
            Assert.Equal(port, router.GetSpecificMapping(Protocol.Udp, port).PrivatePort);
            Assert.Equal(port, router.GetSpecificMapping(Protocol.Tcp, port).PrivatePort);
            System.Timers.Timer rediscovery = (System.Timers.Timer)typeof(MonoTorrentManager).GetField("m_uPnPTimer", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(manager);
            // The timer repeats every 15 minutes (900000 ms) to find the router again.
            Assert.Equal(TimeSpan.FromMinutes(15).TotalMilliseconds, rediscovery.Interval);
            Assert.True(rediscovery.AutoReset);
            manager.Shutdown();
        }
    }
}
