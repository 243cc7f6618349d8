using System;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Downloads the patch named on the command line (a .torrent) through MonoTorrentManager, and
/// seeds it and the older patches beside it.
/// </summary>
class PatchClient : MonoBehaviour
{
    /// <summary>
    /// Progress is logged this often while downloading.
    /// </summary>
    const float kProgressLogIntervalSec = 5f;

    MonoTorrentManager _torrentManager;
    float _lastProgressLogTime;
    bool _done;

    void Awake()
    {
        string torrentFile = Environment.GetCommandLineArgs().FirstOrDefault(arg => arg.EndsWith(".torrent"));
        if (torrentFile == null)
        {
            PortDebug.LogError("PatchClient: no .torrent given. Usage: Player [-seconds N] PatchClient path/to/patch.torrent");
            return;
        }
        torrentFile = Path.GetFullPath(torrentFile);
        string torrentsPath = Path.GetDirectoryName(torrentFile);

        _torrentManager = new MonoTorrentManager(new PatchClientPreferences());
        _torrentManager.Start(Path.Combine(torrentsPath, "dht.nodes"), torrentsPath);
        _torrentManager.SeedOldTorrents();
        PortDebug.LogFormat("Patch download size: {0} bytes", _torrentManager.GetDownloadSizeForTorrent(torrentFile));
        if (!_torrentManager.AddTorrent(torrentFile))
        {
            PortDebug.LogError("Patch torrent could not be added: " + torrentFile);
            _done = true;
        }
    }

    void Update()
    {
        if (_torrentManager == null || _done)
        {
            return;
        }
        if (!_torrentManager.PollWatchedTorrent())
        {
            _done = true;
            PortDebug.LogFormat("Patch download done: {0} %", _torrentManager.ActiveDownloadProgressPercent);
        }
        else if (Time.timeSinceLevelLoad - _lastProgressLogTime >= kProgressLogIntervalSec)
        {
            _lastProgressLogTime = Time.timeSinceLevelLoad;
            PortDebug.LogFormat("Patch {0}: {1:0.0} %, down {2} B/s, up {3} B/s", _torrentManager.WatchedTorrent.State,
                _torrentManager.ActiveDownloadProgressPercent, _torrentManager.GlobalDownloadSpeed, _torrentManager.GlobalUploadSpeed);
        }
    }

    void OnDestroy()
    {
        if (_torrentManager != null)
        {
            _torrentManager.Shutdown();
        }
    }
}
