/*
 * Forwards game log messages to a remote logging server over a UDP PhotonPeer, and receives
 * news-of-the-day and radio URL data back. Messages from LogEvent and from Unity's exception log
 * callback are queued in a locked linked list. Update pumps the peer, reconnects when it is
 * disconnected, and drains the queue while connected. A connection error sets a timestamp that
 * pauses reconnecting and makes LogEvent clear the queue until a delay has passed. After a
 * successful connect response the client either follows a redirect or requests news and radio
 * URLs, which land in ServerMessages and InternetRadioURLs.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using Quavolia.SotA.LoggingServer;
using ExitGames.Client.Photon;
using Quavolia.Photon;


/// <summary>
/// Handles realtime network messaging using Photon (Exit Games).
/// </summary>
class NetworkLogging : MonoBehaviour, LoggingClientInterface_client.IEvent, LoggingClientInterface_client.IOperationResponse, IPhotonPeerListener
{
    public const string kDefaultAddress = "203.0.113.54";

    /// <summary>
    /// One logger shared by all instances, created through LogManager by a static field
    /// initializer.
    /// </summary>
    private static ExitGames.Logging.ILogger _log = ExitGames.Logging.LogManager.GetCurrentClassLogger();

    /// <summary>
    /// If we receive a connection error, wait this long and then try to reconnect
    /// </summary>
    private const float kReconnectTimeSec = 300f;

    /// <summary>
    /// The "host:port" string passed to Connect. It is set in Awake and replaced in ConnectResponse
    /// by a redirect to a different address.
    /// </summary>
    private string _serverAddress;
    private PhotonPeer _peer;
    private LoggingClientInterface_client _loggingClientInterface;
    /// <summary>
    /// True only while SendLogMessage is inside Request_Log, so exceptions logged during a send are
    /// neither queued nor sent again recursively.
    /// </summary>
    private bool _recursionGuard;
    /// <summary>
    /// level time time that we received a connection-fail message from the server/peer
    /// </summary>
    private float _receivedConnectionErrorTime;

    /// <summary>
    /// Previous received error message; used to filter out identical errors.
    /// </summary>
    string _prevCondition;

    /// <summary>
    /// Previous DebugLog message to filter out identical messages
    /// </summary>
    string _prevDebugReturnMessage;

    /// <summary>
    /// Stores event that are waiting to be sent to a peer.
    /// </summary>
    LinkedList<LogMessage> _messageBacklog = new LinkedList<LogMessage>();

    /// <summary>
    /// Locker object for accessing _messageBacklog thread-safely.
    /// </summary>
    object _messageBacklogLocker = new object();

    /// <summary>
    /// One queued entry: the text, already joined and truncated by the callers, and its Unity log
    /// type.
    /// </summary>
    struct LogMessage
    {
        public string Condition;
        public LogType Type;

    }

    //-----------------------------------------------------------------------------
    #region IPhotonPeerListener Members

    // the IPhotonPeerListener interface methods DebugReturn, OnEvent, OnOperationResponse, and OnStatusChanged are called from the Service() function.

    void IPhotonPeerListener.DebugReturn(DebugLevel level, string message)
    {
        // Only the immediately previous message is remembered, so the sequence A, A, B, A is
        // logged as A, B, A.
        if (message != _prevDebugReturnMessage)
        {
            _prevDebugReturnMessage = message;
            _log.Debug("NetworkLogging: " + message);
        }
    }


    void IPhotonPeerListener.OnEvent(EventData eventData)
    {
        PortMessage message = new PortMessage (eventData);
        // RcvEvent returns false when it does not handle an event; such events are only logged at
        // debug level.
        if (!_loggingClientInterface.RcvEvent(this, message))
        {
            _log.DebugFormat( "Unhandled event: {0}, Parameters: {1}", message.OpCode, message.Parameters );
        }
    }


    void IPhotonPeerListener.OnOperationResponse(OperationResponse operationResponse)
    {
        PortMessage portresponse = new PortMessage( operationResponse );
        // A non-zero return code is logged as a warning, and the response is not passed on to the
        // interface.
        if (operationResponse.ReturnCode != 0)
        {
            string text = string.Format( "Received error response \"{0}\" for message={1}", operationResponse.DebugMessage, portresponse );
            _log.Warn( text );
        }
        else
        {
            if (operationResponse.DebugMessage != null)
            {
                _log.Debug( "DEBUG Message: "+operationResponse.DebugMessage );
            }
            if (!_loggingClientInterface.RcvOperationResponse( this, portresponse ))
            {
                string text = "OnOperationResponse: UNKNOWN OpCode: " + portresponse.OpCode;
                _log.Warn( text );
            }
        }

    }

    void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode)
    {
        switch (statusCode)
        {
            case StatusCode.Connect:
                // The handshake sends the build label and build number; ConnectResponse handles
                // the reply.
                _loggingClientInterface.Request_Connect(_peer, BuildLabelUI.LabelText, GameVersion.Build);
                break;
            case StatusCode.ExceptionOnConnect:
            case StatusCode.InternalReceiveException:
            case StatusCode.DisconnectByServerUserLimit:
            case StatusCode.DisconnectByServer:
            case StatusCode.DisconnectByServerLogic:
            case StatusCode.Exception:
                _log.Debug("NetworkLogging: OnStatusChanged:" + statusCode);
                // Any non-zero value marks the error state. Subtracting a random 0 to 60 seconds
                // shortens the wait: with kReconnectTimeSec of 300, reconnecting resumes 240 to
                // 300 seconds later.
                _receivedConnectionErrorTime = Time.timeSinceLevelLoad - UnityEngine.Random.Range(0f, 60f);
                break;
        }

    }

    void LoggingClientInterface_client.IOperationResponse.NewsOfTheDayResponse(Quavolia.Common.Network.JSONPropertyBag Data)
    {
        // News arrives both as a requested response and as a pushed event, and both take the same
        // merge path.
        HandleServerMessagesChanged( Data );
    }

    void LoggingClientInterface_client.IOperationResponse.InternetRadioURLsResponse(Quavolia.Common.Network.JSONPropertyBag Data)
    {
        // Radio URL data replaces the whole bag, unlike news data, which is merged key by key.
        this.InternetRadioURLs = Data;
    }

    void LoggingClientInterface_client.IOperationResponse.ConnectResponse(Quavolia.SotA.Operations.ErrorCode Result, string RedirectAddress)
    {
        if (Result != Quavolia.SotA.Operations.ErrorCode.OK)
        {
            _log.Debug("NetworkLogging: ConnectResponse: "+Result);
        }
        else
        {
            if (RedirectAddress != null)
            {
                string redirectHostPort = ResolveHostWithPort( RedirectAddress );
                // A redirect that resolves to the address already in use is ignored, and the
                // normal requests follow.
                if (_serverAddress != redirectHostPort)
                {
                    _serverAddress = redirectHostPort;
                    // Disconnecting is enough here: Update sees the Disconnected state and
                    // connects to the new _serverAddress.
                    Peer.Disconnect();
                    return;
                }
            }
            // Both requests are sent only after a successful connect that needs no redirect.
            _loggingClientInterface.Request_NewsOfTheDay(_peer);
            _loggingClientInterface.Request_InternetRadioURLs(_peer);
        }
    }

    void LoggingClientInterface_client.IEvent.NewsOfTheDayChanged(Quavolia.Common.Network.JSONPropertyBag Data)
    {
        HandleServerMessagesChanged( Data );
    }

    /// <summary>
    /// Set to an empty bag in Awake and merged into by HandleNewMessageData. SendQueuedMessages
    /// sends nothing while it is null.
    /// </summary>
    public Quavolia.Common.Network.JSONPropertyBag ServerMessages
    {
        get;
        protected set;
    }

    public Quavolia.Common.Network.JSONPropertyBag InternetRadioURLs
    {
        get;
        protected set;
    }

    #endregion


    public PhotonPeer Peer
    {
        get { return _peer; }
    }

    /// <summary>
    /// When game object instantiated...
    /// </summary>
    public void Awake()
    {
        // The default host is resolved to IPv4 where possible, on port 5057. A non-empty
        // LOGGING_SERVER value replaces it and takes port 5057 when it names no port.
        _serverAddress = ResolveHost(kDefaultAddress) + ":5057";
        // The setting LOGGING_SERVER ("host[:port]") names another server.
        string loggingServer = Environment.GetEnvironmentVariable("LOGGING_SERVER");
        if (!string.IsNullOrEmpty(loggingServer))
        {
            _serverAddress = ResolveHostWithPort(loggingServer);
        }
        _peer = new PhotonPeer(this, ConnectionProtocol.Udp);
        // DisconnectTimeout is in milliseconds, so 30000 means 30 seconds.
        _peer.DisconnectTimeout = 30000;
        _peer.SentCountAllowance = 15;

        _loggingClientInterface = new LoggingClientInterface_client(_log);

        ServerMessages = new Quavolia.Common.Network.JSONPropertyBag();
        InternetRadioURLs = new Quavolia.Common.Network.JSONPropertyBag();
        // Unity's log callback is subscribed here and unsubscribed in OnDestroy;
        // GameLoggingManager holds this instance until then.
        Application.logMessageReceived += LogCallbackThreaded;
        GameLoggingManager.NetworkLogging = this;

        // These messages are only queued; they are sent once Update finds the peer connected.
        LogSystemInfo();
        string initialMsg = string.Format("{0}, LocalTime={1}, Patch={2}", BuildLabelUI.LabelText, System.DateTime.Now, "quiltopolis.4");
        Debug.Log(initialMsg);
        LogEvent(initialMsg, LogType.Log);
    }

    void LogCallbackThreaded(string condition, string stackTrace, LogType type)
    {
        // Only exceptions are forwarded, and none while a send is in progress.
        if (type != LogType.Exception) return;
        if (_recursionGuard) return;

        // While the error state is set, exception messages are dropped instead of being queued.
        if (_receivedConnectionErrorTime == 0)
        {
            if (condition.StartsWith("Skipped rendering"))
            {
                return;
            }
            if ((stackTrace != null) && (type == LogType.Exception))
            {
                // The stack trace is appended after a space, so the duplicate check compares the
                // message and the trace together.
                condition = condition + " " + stackTrace;
            }
            // Line breaks (CRLF or LF) become tabs, so a message plus stack trace stays on one
            // line. Duplicate checking happens after this, on the joined text.
            condition = condition.Replace("\r\n", "\t").Replace('\n', '\t');
            // Only a repeat of the immediately previous exception text is dropped.
            if (condition == _prevCondition)
            {
                return;
            }
            _prevCondition = condition;
            LogEvent(condition, type);
        }
    }

    public void LogEvent(string message, LogType type)
    {
        // Zero means no connection error is pending, and messages are queued only in that case.
        if (_receivedConnectionErrorTime == 0)
        {
            if (string.IsNullOrEmpty(message))
            {
                return;
            }
            // Longer messages are cut to 900 characters plus " ...", so a 1000-character message
            // becomes 904 characters.
            if (message.Length > 900) // issue #103260 logger server internal issue with Message string not exceed ~1023
            {
                message = message.Substring(0, 900) + " ...";
            }

            // The lock guards the backlog, which LogEvent appends to and SendQueuedMessages
            // drains.
            lock (_messageBacklogLocker)
            {
                _messageBacklog.AddLast(new LinkedListNode<LogMessage>(new LogMessage() { Condition = message, Type = type }));
            }
        }
        else // Clear message log upon server error to prevent excessive memory usage.
        {
            // In the error state the new message is dropped and the whole backlog is emptied.
            lock (_messageBacklogLocker)
            {
                _messageBacklog.Clear();
            }
        }
    }

    void Update()
    {
        // Pumping the peer first lets a status change in this frame set the error time before the
        // reconnect check below runs.
        _peer.Service();

        // wait at least 5 min from last error-connection-failure
        if (_receivedConnectionErrorTime != 0)
        {
            // timeSinceLevelLoad restarts when a level loads, so a current time earlier than the
            // stored time also ends the wait.
            float timeNow = Time.timeSinceLevelLoad;
            // if overflow, or time to try reconnecting, then clear _receivedConnectionErrorTime
            if (timeNow < _receivedConnectionErrorTime || (_receivedConnectionErrorTime + kReconnectTimeSec) < timeNow)
            {
                _receivedConnectionErrorTime = 0;
            }
        }

        if (_receivedConnectionErrorTime == 0)
        {
            switch (_peer.PeerState)
            {
                case PeerStateValue.Disconnected:
                    // A connect is attempted on every frame in which the peer is Disconnected and
                    // no error wait is active.
                    _peer.Connect(_serverAddress, "Logging");
                    break;
            }
        }

        // Attempt to send any queued messages
        SendQueuedMessages();
    }

    protected void OnDestroy()
    {
        // The GameLoggingManager reference is cleared only if it still points to this instance, so
        // a newer instance stays registered.
        Application.logMessageReceived -= LogCallbackThreaded;
        if (GameLoggingManager.NetworkLogging == this)
        {
            GameLoggingManager.NetworkLogging = null;
        }
        if ((_peer != null) && (_peer.PeerState != PeerStateValue.Disconnected))
        {
            _peer.StopThread();
        }
    }

    //------------------------------------------------------------------------------------------------
    void SendLogMessage(string condition, LogType type)
    {
        if (_recursionGuard) return;

        try
        {
            _recursionGuard = true;
            // The log type is sent by name, for example "Exception" or "Log".
            this._loggingClientInterface.Request_Log(this._peer, type.ToString(), condition);
        }
        finally
        {
            _recursionGuard = false;
        }
    }

    void SendQueuedMessages()
    {
        // Drains the backlog one message per pass while connected. The lock is held only to take
        // the first node, so LogEvent can append during a send.
        while (_peer.PeerState == PeerStateValue.Connected && ServerMessages != null)
        {
            LinkedListNode<LogMessage> messageNode;

            lock (_messageBacklogLocker)
            {
                if ((messageNode = _messageBacklog.First) == null)
                {
                    break;
                }

                _messageBacklog.Remove(messageNode);
            }

            SendLogMessage(messageNode.Value.Condition, messageNode.Value.Type);
        }
    }

    static string ResolveHostWithPort(string hostString)
    {
        // Splits on the first colon only. "name:6000" resolves the name and keeps ":6000", "name"
        // gets ":5057", and in "name:1:2" the port part is "1:2".
        string[] hostPortPair = hostString.Split( new char[] {':'}, 2 );
        hostString = ResolveHost( hostPortPair[0] );
        if (hostPortPair.Length > 1)
        {
            hostString = hostString + ":" + hostPortPair[1];
        }
        else
        {
            hostString += ":5057"; // default module port

        }
        return hostString;
    }

    /// <summary>
    /// Returns the first IPv4 address from DNS. If there is none, or the lookup throws, the input
    /// string is returned unchanged and the exception is logged.
    /// </summary>
    static string ResolveHost(string hostString)
    {
        try
        {
            foreach (System.Net.IPAddress ip in System.Net.Dns.GetHostAddresses( hostString ))
            {
                if (ip != null && ip.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                {
                    return ip.ToString();
                }
            }
        }
        catch (Exception e)
        {
            PortDebug.Log( "Exception caught! " + e.Source + " Message: " + e.Message );
        }
        return hostString;
    }

    public void LogSystemInfo()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder( 256 );
        const string kStringFormat_int = "{0}{1}={2}";
        const string kStringFormat_string = "{0}{1}=\"{2}\"";
        const string kSeparatorString = ", ";

        builder.Append( "SystemInfo: " );
        // The first field uses an empty separator and later ones use ", ". Strings are quoted and
        // numbers are not, which gives SystemInfo: graphicsDeviceName="…", graphicsMemorySize=…
        // and so on.
        builder.AppendFormat( kStringFormat_string, string.Empty, "graphicsDeviceName", SystemInfo.graphicsDeviceName );
        builder.AppendFormat( kStringFormat_int, kSeparatorString, "graphicsMemorySize", SystemInfo.graphicsMemorySize );
        builder.AppendFormat( kStringFormat_string, kSeparatorString, "operatingSystem", SystemInfo.operatingSystem );
        builder.AppendFormat( kStringFormat_int, kSeparatorString, "processorCount", SystemInfo.processorCount );
        builder.AppendFormat( kStringFormat_string, kSeparatorString, "processorType", SystemInfo.processorType );
        builder.AppendFormat( kStringFormat_int, kSeparatorString, "renderTargetCount", SystemInfo.supportedRenderTargetCount );
        builder.AppendFormat( kStringFormat_int, kSeparatorString, "systemMemorySize", SystemInfo.systemMemorySize );

        string deviceInfoString = builder.ToString();
        Debug.Log( deviceInfoString ); // log for debugging when tailing the logs
        this.LogEvent( deviceInfoString, LogType.Log );
    }

    private void HandleNewMessageData(Quavolia.Common.Network.JSONPropertyBag Data)
    {
        // prev is the same object as ServerMessages, not a copy, so both event arguments are the
        // already-updated bag.
        Quavolia.Common.Network.JSONPropertyBag prev = this.ServerMessages;
        string[] newKeys = new string[Data.Count];
        Data.Keys.CopyTo( newKeys, 0 );
        for (int i = 0; i < newKeys.Length; i++)
        {
            string key = newKeys[i];

            // The event fires once for each key that is new or whose value differs, so one update
            // can raise it several times.
            if (this.ServerMessages.ContainsKey( key ))
            {
                if (this.ServerMessages[key] != Data[key])
                {
                    this.ServerMessages[key] = Data.GetValueAsJSONPropertyBag( key );
                    if (this.NewsOfTheDayChanged != null)
                    {
                        NewsOfTheDayChanged(prev, this.ServerMessages);
                    }
                }
            }
            else
            {
                this.ServerMessages[key] = Data.GetValueAsJSONPropertyBag( key );
                if (this.NewsOfTheDayChanged != null)
                {
                    NewsOfTheDayChanged(prev, this.ServerMessages);
                }
            }
        }
    }

    public event System.Action<Quavolia.Common.Network.JSONPropertyBag, Quavolia.Common.Network.JSONPropertyBag> NewsOfTheDayChanged;
    /// <summary>
    /// Keys that are not valid are stripped from the incoming bag before merging.
    /// </summary>
    private void HandleServerMessagesChanged(Quavolia.Common.Network.JSONPropertyBag Data)
    {
        Data = this.EnsureValidMessageData( Data );
        this.HandleNewMessageData( Data );
    }

    private Quavolia.Common.Network.JSONPropertyBag EnsureValidMessageData(Quavolia.Common.Network.JSONPropertyBag messageData)
    {
        // Keys are copied to an array first because the bag is changed inside the loop.
        string[] keys = new string[messageData.Count];
        messageData.Keys.CopyTo( keys, 0 );
        for (int i = 0; i < keys.Length; i++)
        {
            // Keeps "m" and keys that parse as Int32, so "3" and "-1" stay while "title" is
            // removed. The bag is changed in place and then returned.
            if (keys[i] == "m")
            {
                continue;
            }

            int index = -1;
            if (!Int32.TryParse( keys[i], out index ))
            {
                messageData.Remove( keys[i] );
            }
        }
        return messageData;
    }
}
