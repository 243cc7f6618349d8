using System;
using System.IO;
using System.Collections.Generic;
using System.Net;
using MonoTorrent.Client;
using MonoTorrent.Common;
using MonoTorrent.Client.Encryption;
using MonoTorrent.Dht;
using MonoTorrent.Dht.Listeners;
using System.Diagnostics;
using System.Threading;
using MonoTorrent;
using Mono.Nat;
using System.Timers;

internal class MonoTorrentManager
{
	/// <summary>
	/// The same 120 seconds and 5 KB/s are also passed to the per-torrent defaults.
	/// PollWatchedTorrent checks them as well, so the two limits should change together.
	/// </summary>
	const int kNumSecondsToWaitForBackupWebSeed = 120;
	const int kMaxDownloadSpeedToUseBackupWebSeedKbps = 5;
	const int kByteConversionFactor = 1024;
	static string kBackupWebSeedBaseURL = "http://patchserver.example/live/patchfiles/";
	#pragma warning disable 414
	static string[] kDirectPeers = new string[0];
	#pragma warning restore 414

	ClientEngine m_torrentEngine = null;
	List<TorrentManager> m_torrents = null;
	TorrentSettings m_torrentDefaults = null;
	String m_dhtNodeFile;
	String m_torrentsPath;
	bool m_torrentsEnabled = false;

	TimeSpan m_uPnPTimeBetweenDiscoveries = TimeSpan.FromMinutes(15);
	System.Timers.Timer m_uPnPTimer;

	TorrentManager m_watchedTorrent;

	/// <summary>
	/// Set watched torrent and clears flags
	/// </summary>
	public TorrentManager WatchedTorrent
	{
		get{ return m_watchedTorrent; }
		// The flag is cleared only when another manager is assigned, so the web seed is added once.
		set{ if(value != m_watchedTorrent) m_watchedTorrentWebseedAdded = false; m_watchedTorrent = value; }
	}

	/// <summary>
	/// True once the backup web seed has been added to the watched torrent
	/// </summary>
	bool m_watchedTorrentWebseedAdded = false;

	/// <summary>
	/// Gets global download speed in bytes
	/// </summary>
	public int GlobalDownloadSpeed
	{
		get 
		{
			if(Enabled)
			{
				return m_torrentEngine.TotalDownloadSpeed;
			}
			return 0;
		}
	}

	/// <summary>
	/// Gets global upload speed in bytes
	/// </summary>
	public int GlobalUploadSpeed
	{
		get 
		{
			if(Enabled)
			{
				return m_torrentEngine.TotalUploadSpeed;
			}
			return 0;
		}
	}

	/// <summary>
	/// Gets the current download progress percentage of patch torrent
	/// </summary>
	public double ActiveDownloadProgressPercent
	{
		get
		{
			return WatchedTorrent != null ? WatchedTorrent.Progress : 0.0;
		}
	}

	/// <summary>
	/// Gets total number of bytes uploaded on bittorrent
	/// </summary>
	public long TotalBytesUploaded
	{
		get 
		{
			if(m_torrentsEnabled)
			{
				long bytes = 0;
				foreach (var t in this.m_torrents) 
				{
					bytes += t.Monitor.DataBytesUploaded;
				}
				return bytes;
			}
			else
			{
				return 0;
			}
		}
	}

	/// <summary>
	/// Gets the enabled status  of the torrent engine
	/// </summary>
	public bool Enabled
	{
		get{ return m_torrentsEnabled; }
	}

	PatchClientPreferences m_patchClientPreferences;

	public MonoTorrentManager( PatchClientPreferences patchClientPreferences)
	{
		m_patchClientPreferences = patchClientPreferences;
	}

	/// <summary>
	/// Start Torrent Client Engine
	/// </summary>
	public void Start(string dhtnodefile, string torrentspath)
	{
		m_torrents = new List<TorrentManager>();
		m_dhtNodeFile = dhtnodefile;
		
		m_torrentsPath = torrentspath;
		
		EngineSettings engineSettings = new EngineSettings(m_torrentsPath, m_patchClientPreferences.P2PListenPort);
		engineSettings.PreferEncryption = false;
		engineSettings.AllowedEncryption = EncryptionTypes.All;

		int maxConnections = 10;
		if(m_patchClientPreferences.UseBitTorrent)
		{
			engineSettings.GlobalMaxUploadSpeed = m_patchClientPreferences.MaxUploadSpeed;
		}
		else
		{
			engineSettings.GlobalMaxUploadSpeed = 10;
			maxConnections = 1;
		}
		// With BitTorrent disabled, each torrent gets 1 connection and upload is capped at 10, so
		// it downloads but barely seeds.
		m_torrentDefaults = new TorrentSettings(maxConnections, 50, 0, 0);
		m_torrentDefaults.WebSeedConnectDelaySeconds = kNumSecondsToWaitForBackupWebSeed;
		m_torrentDefaults.WebSeedDownloadSpeedThresholdKB = kMaxDownloadSpeedToUseBackupWebSeedKbps;
		
		m_torrentEngine = new ClientEngine(engineSettings);
		// TCP listens on the same port the DHT uses for UDP. The NAT mappings forward both
		// protocols on this one port.
		m_torrentEngine.ChangeListenEndpoint(new IPEndPoint(IPAddress.Any, m_patchClientPreferences.P2PListenPort));
		
		byte[] nodes = null;
		try
		{
			// If there is no node file or it cannot be read, nodes stays null and the DHT starts
			// without saved nodes.
			nodes = File.ReadAllBytes(m_dhtNodeFile);
		}
		catch 
		{
			Console.WriteLine("No existing dht nodes could be loaded");
		}
		
		DhtListener dhtListner = new DhtListener(new IPEndPoint(IPAddress.Any, m_patchClientPreferences.P2PListenPort));
		DhtEngine dht = new DhtEngine(dhtListner);
		m_torrentEngine.RegisterDht(dht);
		dhtListner.Start();
		m_torrentEngine.DhtEngine.Start(nodes);
		
		if (!Directory.Exists(m_torrentEngine.Settings.SavePath))
		{
			Directory.CreateDirectory(m_torrentEngine.Settings.SavePath);
		}
		if (!Directory.Exists(m_torrentsPath))
		{
			Directory.CreateDirectory(m_torrentsPath);
		}
		
		// This is set only after the engine, DHT and folders are ready. Enabled, the speed getters
		// and Shutdown depend on it, so an exception earlier in Start leaves the manager disabled.
		m_torrentsEnabled = true;

		NatUtility.DeviceFound += NatUtility_DeviceFound;
        NatUtility.DeviceLost  += NatUtility_DeviceLost;
        NatUtility.StartDiscovery();

		// Discovery is restarted every 15 minutes so that routers which restart or appear later
		// still get the port mappings.
		m_uPnPTimer = new System.Timers.Timer(m_uPnPTimeBetweenDiscoveries.TotalMilliseconds);
		m_uPnPTimer.Elapsed += M_uPnPTimer_Elapsed;;
		m_uPnPTimer.AutoReset = true;
		m_uPnPTimer.Enabled = true;
	}

	void M_uPnPTimer_Elapsed(object sender, ElapsedEventArgs e)
	{
		NatUtility.StopDiscovery();
        NatUtility.StartDiscovery();
	}

	void NatUtility_DeviceFound(object sender, DeviceEventArgs args)
	{	
		INatDevice device = args.Device;
		UnityEngine.Debug.Log ("NAT Device found, Type: " + device.GetType());

		try
		{
			// Both mappings use the listen port for the public and private sides. If a call throws,
			// the catch swallows it, so a mapping that already exists is not an error; a UDP
			// mapping left from an earlier run does not keep the TCP mapping from being made.
			try { device.CreatePortMap(new Mapping (Protocol.Udp, m_patchClientPreferences.P2PListenPort, m_patchClientPreferences.P2PListenPort)); }
			catch (MappingException) { }
			device.CreatePortMap(new Mapping (Protocol.Tcp, m_patchClientPreferences.P2PListenPort, m_patchClientPreferences.P2PListenPort));
			UnityEngine.Debug.Log(string.Format ("Create Port Mapping: public={0}, private={1}", m_patchClientPreferences.P2PListenPort, m_patchClientPreferences.P2PListenPort));
			
			// TEST specific mapping
			Mapping specificMapping = device.GetSpecificMapping (Protocol.Udp, m_patchClientPreferences.P2PListenPort);
			UnityEngine.Debug.Log (string.Format("Specific Mapping: protocol={0}, public={1}, private={2}",
				specificMapping.Protocol, specificMapping.PublicPort, specificMapping.PrivatePort));
		}
		catch (Exception )
		{
			UnityEngine.Debug.Log("Couldnt get specific mapping or mapping already created");
		}
	}

	void NatUtility_DeviceLost(object sender, DeviceEventArgs args)
	{
		INatDevice device = args.Device;
		UnityEngine.Debug.Log ("Device Lost");
		UnityEngine.Debug.Log (string.Format ("Type: {0}", device.GetType().Name));
	}

	/// <summary>
	/// Seed any older .torrent files before we start downloading the latest game patches
	/// </summary>
	public void SeedOldTorrents()
	{
		if(m_patchClientPreferences.UseBitTorrent)
		{
			string[] torrentsAlreadyInSaveDir = Directory.GetFiles(m_torrentsPath);
			foreach(string fileName in torrentsAlreadyInSaveDir)
			{
				if(fileName.EndsWith(".torrent"))
				{
					StartTorrent(fileName);
				}
			}
		}
	}
	
	Torrent LoadTorrentFile(string torrentFilePath)
	{
		Torrent torrent = null;
		try
		{
			// When any preprocessing has been completed, you create a Torrent object
			// which is used to create a TorrentManager which starts off the torrent
			torrent = Torrent.Load(torrentFilePath);
			Console.WriteLine("Torrent Loaded, infohash: " + torrent.InfoHash.ToString());
		}
		catch (Exception e)
		{
			Console.Write("Couldn't decode {0}: ", torrentFilePath);
			Console.WriteLine(e.Message);
		}
		return torrent;
	}

	public long GetDownloadSizeForTorrent(string torrentFilePath)
	{
		Torrent torrent = LoadTorrentFile(torrentFilePath);
		if(torrent != null)
		{
			return torrent.Size;
		}
		// -1 means the torrent file could not be loaded. A real size is never negative.
		return -1;
	}

	TorrentManager StartTorrent(string torrentFilePath)
	{
		Torrent torrent = LoadTorrentFile(torrentFilePath);
		if(torrent == null)
		{
			UnityEngine.Debug.Log("Failed to LoadTorrentFile");
			return null;
		}
		TorrentManager torrentManager = new TorrentManager(torrent, m_torrentsPath, m_torrentDefaults);
		// A bad direct peer URL stops the rest of the peer list from being added, but it does not
		// stop the torrent from starting.
		try
		{
			int peerIndex = 0;
			foreach(var directPeerUrl in kDirectPeers)
			{
				torrentManager.AddPeers(new Peer("PortDirect" + peerIndex++, new Uri(directPeerUrl)));
			}
		}
		catch(Exception ex)
		{
			UnityEngine.Debug.Log ("Error adding direct peers: " + ex.ToString ());
		}
		try
		{
			// When the engine rejects a duplicate registration, null is returned. The manager is
			// then neither listed nor started.
			m_torrentEngine.Register(torrentManager);
			// Store the torrent manager in our list so we can access it later
		}
		catch(TorrentException )
		{
			// torrent already registered
			return null;
		}

		m_torrents.Add (torrentManager);
		// This is an anonymous handler and is never removed. It lasts as long as the manager does.
		torrentManager.TorrentStateChanged += delegate(object o, TorrentStateChangedEventArgs e) {
			UnityEngine.Debug.Log ("OldState: " + e.OldState.ToString() + " NewState: " + e.NewState.ToString ());
		};

		UnityEngine.Debug.Log("Starting torrent manager for " + torrentManager.Torrent.Name);

		// Start the torrentManager. The file will then hash (if required) and begin downloading/seeding.
		torrentManager.Start();
		
		// A null return means the file could not be loaded or the torrent was already registered.
		return torrentManager; // true if SUCCESS
	}

	public bool PollWatchedTorrent()
	{
		if(!m_torrentsEnabled || WatchedTorrent == null)
		{
			return false;
		}
		
		// Returns true only while the watched torrent is still downloading. Seeding, a disabled
		// engine or no watched torrent all return false.
		if(WatchedTorrent.State == TorrentState.Seeding )
		{
			return false;
		}
		else
		{
			// use web seeding from our own server if Bittorent not working and not on the Linux player
			if(UnityEngine.Application.platform != UnityEngine.RuntimePlatform.LinuxPlayer)
			{
				// GlobalDownloadSpeed is in bytes per second, so dividing by 1024 gives kilobytes
				// per second despite the variable name; e.g. 6144 B/s becomes 6, which is above
				// the threshold of 5.
				int kbitsPerSecondDownload = GlobalDownloadSpeed / kByteConversionFactor;
				
				double secondsSinceStart = (DateTime.Now - WatchedTorrent.StartTime).TotalSeconds;
				// The fallback needs both conditions: more than 120 seconds since the torrent
				// started, and an engine-wide speed of 5 KB/s or less. The speed counts every
				// torrent, so seeding old patches can keep the fallback from triggering.
				if(secondsSinceStart > kNumSecondsToWaitForBackupWebSeed && kbitsPerSecondDownload <= kMaxDownloadSpeedToUseBackupWebSeedKbps)
				{
					AddWebSeedToWatchedTorrent();
				}
			}
			return true;
		}
	}

	void AddWebSeedToWatchedTorrent()
	{
		// The flag is set before the file check, so a torrent with no files is never tried again.
		// Only assigning another WatchedTorrent clears the flag.
		if(!m_watchedTorrentWebseedAdded)
		{
			m_watchedTorrentWebseedAdded = true;
			if(m_watchedTorrent.Torrent.Files.Length > 0)
			{
				// Only the first file's path is appended to the base URL. Any other files in the
				// torrent get no web seed.
				string backupWebSeedURL = kBackupWebSeedBaseURL + m_watchedTorrent.Torrent.Files[0].Path;
				WatchedTorrent.Torrent.GetRightHttpSeeds.Add(backupWebSeedURL);
				UnityEngine.Debug.Log("Backup web seed added!");
			}
		}
	}

	/// <summary>
	/// Add torrent to bittorrent manager and watch it; returns true if the torrent is being watched
	/// </summary>
	public bool AddTorrent(string pathToTorrentFile)
	{
		if (!File.Exists (pathToTorrentFile)) 
		{
			return false;
		}
		// Duplicates are matched by file name without extension against the torrent's internal
		// name, not by info hash. A torrent whose name differs from its file name is registered
		// again, and Register will then fail.
		foreach (var engine in m_torrents) 
		{
			if(Path.GetFileNameWithoutExtension(engine.Torrent.Name) == Path.GetFileNameWithoutExtension(pathToTorrentFile))
			{
				UnityEngine.Debug.Log("AddTorrent torrent " + engine.Torrent.Name + " already added.");
				WatchedTorrent = engine;
				return true;
			}

		}
		TorrentManager torrentManager = StartTorrent(pathToTorrentFile);
		if(torrentManager != null)
		{
			WatchedTorrent = torrentManager;
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Shutdown torrent event (required for .NET in Unity)
	/// </summary>
	public void Shutdown()
	{
		if(!m_torrentsEnabled)
		{
			return;
		}

		for(int i = 0; i < m_torrents.Count; ++i)
		{
			// Stop our torrent
			m_torrents[i].Stop();

			// Each torrent gets at most one 250 ms wait and is not checked again, so shutdown goes
			// on even if a torrent has not stopped yet.
			if (m_torrents[i].State != TorrentState.Stopped)
			{
				Console.WriteLine ("{0} is {1}", m_torrents[i].Torrent.Name, m_torrents[i].State);
				Thread.Sleep (250);
			}
		}
		
		// Stop the rediscovery timer and NAT discovery started by Start
		m_uPnPTimer.Dispose();
		NatUtility.StopDiscovery();
		NatUtility.DeviceFound -= NatUtility_DeviceFound;
		NatUtility.DeviceLost  -= NatUtility_DeviceLost;

		// Save the DHT nodes so the next start can bootstrap quicker
		if (m_torrentEngine != null && m_torrentEngine.DhtEngine != null)
		{
			// This runs before Dispose, while the DHT engine can still return its nodes.
			File.WriteAllBytes(m_dhtNodeFile, m_torrentEngine.DhtEngine.SaveNodes());
		}
		
		// Stop the engines
		// Without this line, uTorrent seems to take about 5-10 seconds to notice that you've quit, and continues to maintain the connections.
		if(m_torrentEngine != null)
		{
			m_torrentEngine.Dispose();
		}
		
		// This line will ensure that all logging is written to the debug output.
		foreach (TraceListener listener in Debug.Listeners)
		{
			listener.Flush();
			listener.Close();
		}
	}
}
