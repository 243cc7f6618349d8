// Stand-in of the game's logging server for this project: answers the requests of
// LoggingClientInterface_client (Connect, NewsOfTheDay, InternetRadioURLs, Log) over the Photon
// replacement in stubs/Photon, on 127.0.0.1 only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;

/// <summary>
/// Listens on 127.0.0.1, answers requests, prints Connect and Log requests, and pushes
/// NewsOfTheDayChanged to the connected peers when the news file changes.
/// </summary>
public class LoggingServer
{
    private const uint ConnectOpCode = 139912610;
    private const uint ConnectResponseOpCode = 2823585702;
    private const uint NewsOfTheDayOpCode = 1711380758;
    private const uint NewsOfTheDayForBuildOpCode = 1665547469;
    private const uint NewsOfTheDayResponseOpCode = 1932915598;
    private const uint NewsOfTheDayChangedOpCode = 80586569;
    private const uint InternetRadioURLsOpCode = 2492042787;
    private const uint InternetRadioURLsResponseOpCode = 2189251067;
    private const uint LogOpCode = 1713904001;

    /// <summary>
    /// PortMessage's keys: the opcode text, the JSON text of a reply, the padded JSON of a
    /// request, binary parameters.
    /// </summary>
    private const byte OpCodeKey = 0;
    private const byte ParametersKey = 1;
    private const byte PaddedParametersKey = 2;
    private const byte BinaryParametersKey = 3;

    /// <summary>
    /// PortMessage marks the last padding byte before the JSON and the first one after it with
    /// this byte.
    /// </summary>
    private const byte SignalByte = (byte)'7';

    private const int NewsPollMilliseconds = 250;

    private readonly string newsFile;
    private readonly string radioFile;
    private readonly string redirect;
    private readonly List<string> lines = new List<string>();
    private readonly HashSet<IPEndPoint> peers = new HashSet<IPEndPoint>();
    private Socket socket;
    private Thread thread;
    private volatile bool running;
    private string newsText;
    private JSONPropertyBag news;

    /// <summary>
    /// Port 0 takes a free port (see Port after Start). newsFile, radioFile and redirect
    /// ("host:port", sent to clients in ConnectResponse) may be null.
    /// </summary>
    public LoggingServer(int port, string newsFile, string radioFile, string redirect)
    {
        this.Port = port;
        this.newsFile = newsFile;
        this.radioFile = radioFile;
        this.redirect = redirect;
    }

    /// <summary>
    /// The port listened on; the real one once started.
    /// </summary>
    public int Port { get; private set; }

    /// <summary>
    /// A copy of the lines printed so far.
    /// </summary>
    public string[] Lines
    {
        get
        {
            lock (this.lines)
            {
                return this.lines.ToArray();
            }
        }
    }

    /// <summary>
    /// Binds 127.0.0.1:Port, reads the news file and starts serving on a background thread.
    /// </summary>
    public void Start()
    {
        this.socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
        this.socket.Bind(new IPEndPoint(IPAddress.Loopback, this.Port));
        this.Port = ((IPEndPoint)this.socket.LocalEndPoint).Port;
        this.CheckNews(false);

        this.running = true;
        this.thread = new Thread(this.Run);
        this.thread.IsBackground = true;
        this.thread.Start();
        this.Print(string.Format("Logging server listening on 127.0.0.1:{0}", this.Port));
    }

    /// <summary>
    /// Tells the connected peers they are disconnected and closes the socket.
    /// </summary>
    public void Stop()
    {
        if (this.thread == null)
        {
            return;
        }
        this.running = false;
        this.thread.Join();
        this.thread = null;

        foreach (IPEndPoint peer in this.peers)
        {
            this.Send(peer, Codec.EncodeDisconnect());
        }
        this.peers.Clear();
        this.socket.Close();
        this.Print("Logging server stopped");
    }

    private void Run()
    {
        byte[] buffer = new byte[65536];
        DateTime nextNewsCheck = DateTime.UtcNow.AddMilliseconds(NewsPollMilliseconds);
        while (this.running)
        {
            if (this.socket.Poll(NewsPollMilliseconds * 1000 / 5, SelectMode.SelectRead))
            {
                EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                try
                {
                    int length = this.socket.ReceiveFrom(buffer, ref from);
                    this.Handle((IPEndPoint)from, Codec.Decode(buffer, length));
                }
                catch (SocketException e)
                {
                    this.Print(string.Format("Receiving failed: {0}", e.Message));
                }
                catch (InvalidDataException e)
                {
                    this.Print(string.Format("Unreadable datagram from {0}: {1}", from, e.Message));
                }
            }

            if (DateTime.UtcNow >= nextNewsCheck)
            {
                nextNewsCheck = DateTime.UtcNow.AddMilliseconds(NewsPollMilliseconds);
                this.CheckNews(true);
            }
        }
    }

    private void Handle(IPEndPoint from, Datagram datagram)
    {
        switch (datagram.Command)
        {
            case Command.Connect:
                this.peers.Add(from);
                this.Print(string.Format("Peer {0} connected ({1})", from, datagram.AppName));
                this.Send(from, Codec.EncodeAccept());
                break;
            case Command.Disconnect:
                if (this.peers.Remove(from))
                {
                    this.Print(string.Format("Peer {0} disconnected", from));
                }
                break;
            case Command.Request:
                if (this.peers.Contains(from))
                {
                    this.HandleRequest(from, datagram.Request);
                }
                else
                {
                    // A peer from before a restart: make it connect again.
                    this.Send(from, Codec.EncodeDisconnect());
                }
                break;
        }
    }

    private void HandleRequest(IPEndPoint from, OperationRequest request)
    {
        object value;
        uint opCode;
        if (request.Parameters == null || !request.Parameters.TryGetValue(OpCodeKey, out value) || !uint.TryParse(value as string, out opCode))
        {
            this.Print(string.Format("Request without opcode from {0}", from));
            return;
        }

        JSONPropertyBag parameters = ReadParameters(request.Parameters);
        JSONPropertyBag answer = new JSONPropertyBag();
        switch (opCode)
        {
            case ConnectOpCode:
                this.Print(string.Format("Connect from {0}: build label \"{1}\", build number {2}", from, parameters.GetValueAsString("0"), parameters.GetValueAsInt32("1")));
                answer["0"] = 0;
                answer["1"] = this.redirect;
                this.Respond(from, ConnectResponseOpCode, answer);
                break;
            case NewsOfTheDayOpCode:
            case NewsOfTheDayForBuildOpCode:
                this.Print(string.Format("NewsOfTheDay from {0}", from));
                answer["0"] = this.news ?? new JSONPropertyBag();
                this.Respond(from, NewsOfTheDayResponseOpCode, answer);
                break;
            case InternetRadioURLsOpCode:
                this.Print(string.Format("InternetRadioURLs from {0}", from));
                answer["0"] = ReadJSONFile(this.radioFile) ?? new JSONPropertyBag();
                this.Respond(from, InternetRadioURLsResponseOpCode, answer);
                break;
            case LogOpCode:
                this.Print(string.Format("{0}: {1}", parameters.GetValueAsString("0"), parameters.GetValueAsString("1")));
                break;
            default:
                this.Print(string.Format("Unknown opcode {0} from {1}", opCode, from));
                break;
        }
    }

    /// <summary>
    /// Reads the news file when its text changed; when it parses and push is set, sends
    /// NewsOfTheDayChanged to every connected peer.
    /// </summary>
    private void CheckNews(bool push)
    {
        if (this.newsFile == null)
        {
            return;
        }

        string text;
        try
        {
            text = File.Exists(this.newsFile) ? File.ReadAllText(this.newsFile) : null;
        }
        catch (IOException)
        {
            // Being written; read it on the next poll.
            return;
        }
        if (text == this.newsText)
        {
            return;
        }
        this.newsText = text;
        this.news = ParseObject(text);
        if (this.news == null || !push)
        {
            return;
        }

        JSONPropertyBag data = new JSONPropertyBag();
        data["0"] = this.news;
        EventData eventData = new EventData();
        eventData.Code = 0;
        eventData.Parameters = new Dictionary<byte, object>();
        eventData.Parameters[OpCodeKey] = NewsOfTheDayChangedOpCode.ToString();
        eventData.Parameters[ParametersKey] = data.ToString();
        byte[] datagram = Codec.EncodeEvent(eventData);
        foreach (IPEndPoint peer in this.peers)
        {
            this.Send(peer, datagram);
        }
        this.Print(string.Format("News changed, sent to {0} peer(s)", this.peers.Count));
    }

    private void Respond(IPEndPoint to, uint opCode, JSONPropertyBag data)
    {
        OperationResponse response = new OperationResponse();
        response.OperationCode = 0;
        response.ReturnCode = 0;
        response.Parameters = new Dictionary<byte, object>();
        response.Parameters[OpCodeKey] = opCode.ToString();
        response.Parameters[ParametersKey] = data.ToString();
        this.Send(to, Codec.EncodeResponse(response));
    }

    private void Send(IPEndPoint to, byte[] datagram)
    {
        try
        {
            this.socket.SendTo(datagram, to);
        }
        catch (SocketException e)
        {
            this.Print(string.Format("Sending to {0} failed: {1}", to, e.Message));
        }
    }

    private void Print(string line)
    {
        lock (this.lines)
        {
            this.lines.Add(line);
        }
        Console.WriteLine(line);
    }

    /// <summary>
    /// The request's JSON parameters (the bytes between the first and the last signal byte of the
    /// padded array; the offset key is all zeros) or its binary ones, keyed "0", "1", ...
    /// </summary>
    private static JSONPropertyBag ReadParameters(Dictionary<byte, object> requestParameters)
    {
        object value;
        if (requestParameters.TryGetValue(BinaryParametersKey, out value) && value is Dictionary<byte, object>)
        {
            JSONPropertyBag bag = new JSONPropertyBag();
            foreach (KeyValuePair<byte, object> pair in (Dictionary<byte, object>)value)
            {
                bag[pair.Key.ToString()] = pair.Value;
            }
            return bag;
        }

        byte[] bytes = null;
        if (requestParameters.TryGetValue(PaddedParametersKey, out value))
        {
            bytes = value as byte[];
        }
        if (bytes != null)
        {
            int first = Array.IndexOf(bytes, SignalByte);
            int last = Array.LastIndexOf(bytes, SignalByte);
            if (first >= 0 && last > first)
            {
                JSONPropertyBag bag = ParseObject(Encoding.UTF8.GetString(bytes, first + 1, last - first - 1));
                if (bag != null)
                {
                    return bag;
                }
            }
        }
        return new JSONPropertyBag();
    }

    /// <summary>
    /// The file's JSON object, or null when there is no file or it holds no JSON object.
    /// </summary>
    private static JSONPropertyBag ReadJSONFile(string path)
    {
        if (path == null || !File.Exists(path))
        {
            return null;
        }
        return ParseObject(File.ReadAllText(path));
    }

    private static JSONPropertyBag ParseObject(string json)
    {
        if (json == null)
        {
            return null;
        }
        return MiniJSON.jsonDecode(json) as JSONPropertyBag;
    }
}
