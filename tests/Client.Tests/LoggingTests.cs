/*
 * End-to-end tests of NetworkLogging, the script that forwards game log lines to a logging server
 * and keeps the server's news and internet radio lists. LoggingRun gives each test its own temp
 * folder of news and radio files and a LoggingServer that reads them. It also has reflection
 * helpers that call the script's Update and OnDestroy and read or set its private fields. Tests
 * call Awake through LoggingRun, then drive Update with UpdateUntil until the server has printed
 * an expected line or the script's state has changed. Disposing the run stops the server and
 * removes the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using ExitGames.Client.Photon;
using Quavolia.Common.Network;
using UnityEngine;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// NetworkLogging created and updated as the player does, against logging servers in this
    /// process on free loopback ports.
    /// </summary>
    sealed class LoggingRun : IDisposable
    {
        /// <summary>
        /// A new folder per run keeps each run's files apart, as in the redirect test, where two
        /// runs exist at once.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        public readonly NetworkLogging Logging = new NetworkLogging();
        public LoggingServer Server;

        public LoggingRun(string news = null, string redirect = null)
        {
            Directory.CreateDirectory(this.Folder);
            // The default news has entries "m", "1" and "x". The tests expect "x" not to reach
            // ServerMessages, which leaves a count of 2.
            File.WriteAllText(this.NewsFile, news ?? "{\"m\":{\"t\":\"Welcome\"},\"1\":{\"t\":\"One\"},\"x\":{\"t\":\"dropped\"}}");
            File.WriteAllText(Path.Combine(this.Folder, "radio.json"), "{\"0\":{\"a\":\"Tavern\",\"b\":\"http://127.0.0.1/tavern\"}}");
            // Port 0 lets the server take a free port, which is read back from Server.Port.
            // redirect, when given, is the host:port the server sends the client on to.
            this.Server = new LoggingServer(0, this.NewsFile, Path.Combine(this.Folder, "radio.json"), redirect);
            this.Server.Start();
        }

        public string NewsFile
        {
            get { return Path.Combine(this.Folder, "news.json"); }
        }

        /// <summary>
        /// Points LOGGING_SERVER at the port and calls Awake.
        /// </summary>
        public void Awake(int port)
        {
            // The variable is set before Awake, so Awake finds this port.
            Environment.SetEnvironmentVariable("LOGGING_SERVER", string.Format("127.0.0.1:{0}", port));
            this.Logging.Awake();
        }

        public void Update()
        {
            Call(this.Logging, "Update");
        }

        public void UpdateUntil(Func<bool> condition)
        {
            // Calls Update every 10 ms, and fails the test once 10 s pass without the condition
            // holding.
            Stopwatch clock = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(clock.Elapsed.TotalSeconds < 10, "timed out");
                this.Update();
                Thread.Sleep(10);
            }
        }

        public bool Printed(LoggingServer server, string line)
        {
            return server.Lines.Contains(line);
        }

        /// <summary>
        /// Reads or writes a private instance field of the script by name. With a wrong name
        /// GetField returns null, and the access then throws.
        /// </summary>
        public object this[string field]
        {
            get { return typeof(NetworkLogging).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(this.Logging); }
            set { typeof(NetworkLogging).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(this.Logging, value); }
        }

        public static void Call(object script, string method)
        {
            // Looks the method up by name among public and non-public instance methods, so Update
            // and OnDestroy can be called whatever their access.
            script.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(script, null);
        }

        public void Dispose()
        {
            // OnDestroy runs while the server is still up; the folder and its files are deleted
            // last.
            Call(this.Logging, "OnDestroy");
            this.Server.Stop();
            Directory.Delete(this.Folder, true);
        }
    }

    public class LoggingTests
    {
        [Fact]
        public void ConnectCarriesTheBuildAndQueuedLinesArrive()
        {
            using (LoggingRun run = new LoggingRun())
            {
                run.Awake(run.Server.Port);
                PortDebug.Log("hello from a script");
                // Lines from PortDebug are queued and reach the server only while Update runs.
                // Each arrives as "Log: " plus the text.
                run.UpdateUntil(() => run.Printed(run.Server, "Log: hello from a script"));

                string[] lines = run.Server.Lines;
                Assert.Contains(lines, l => l.EndsWith(": build label \"Client build 1\", build number 1") && l.StartsWith("Connect from 127.0.0.1:"));
                Assert.Contains(lines, l => l.StartsWith("Log: SystemInfo: graphicsDeviceName=\"\", graphicsMemorySize=0, operatingSystem="));
                Assert.Contains(lines, l => l.StartsWith("Log: Client build 1, LocalTime="));
            }
        }

        [Fact]
        public void NewsAndRadioAreKeptAndAChangeIsMerged()
        {
            using (LoggingRun run = new LoggingRun())
            {
                JSONPropertyBag changed = null;
                // The handler keeps only the current bag. changed is reset after the first load,
                // so only the later change counts.
                run.Logging.NewsOfTheDayChanged += (previous, current) => changed = current;
                run.Awake(run.Server.Port);
                // The default files give two news entries and one radio entry.
                run.UpdateUntil(() => run.Logging.ServerMessages.Count == 2 && run.Logging.InternetRadioURLs.Count == 1);
                Assert.Equal("Welcome", run.Logging.ServerMessages.GetValueAsJSONPropertyBag("m")["t"]);
                Assert.False(run.Logging.ServerMessages.ContainsKey("x"));
                Assert.Equal("Tavern", run.Logging.InternetRadioURLs.GetValueAsJSONPropertyBag("0")["a"]);

                changed = null;
                File.WriteAllText(run.NewsFile, "{\"2\":{\"t\":\"Two\"},\"y\":{}}");
                // Rewriting the file makes the changed news reach the client through Update.
                run.UpdateUntil(() => changed != null);
                // The event hands over the same ServerMessages bag, now merged: "1" and "m" are
                // kept from before, "2" is added and "y" is left out. The keys are sorted before
                // comparing because their order is not checked.
                Assert.Same(run.Logging.ServerMessages, changed);
                Assert.Equal(new[] { "1", "2", "m" }, changed.Keys.OrderBy(k => k));
            }
        }

        [Fact]
        public void RedirectReconnectsToTheOtherServer()
        {
            // second is made first so its port can go into first's redirect; the usings dispose
            // the two runs in reverse order.
            using (LoggingRun second = new LoggingRun())
            using (LoggingRun first = new LoggingRun(null, string.Format("localhost:{0}", second.Server.Port)))
            {
                first.Awake(first.Server.Port);
                first.UpdateUntil(() => first.Logging.ServerMessages.Count == 2);

                Assert.Contains(first.Server.Lines, l => l.StartsWith("Connect from"));
                // The first server sees the connect but prints no NewsOfTheDay line. The news
                // comes from the second server instead.
                Assert.DoesNotContain(first.Server.Lines, l => l.StartsWith("NewsOfTheDay from"));
                Assert.Contains(second.Server.Lines, l => l.StartsWith("Connect from"));
                Assert.Contains(second.Server.Lines, l => l.StartsWith("NewsOfTheDay from"));
                PortDebug.Log("after the redirect");
                // Lines logged after the redirect go to the second server.
                first.UpdateUntil(() => first.Printed(second.Server, "Log: after the redirect"));
            }
        }

        [Fact]
        public void ConnectErrorStartsTheBackOffAndDropsTheBacklog()
        {
            using (LoggingRun run = new LoggingRun())
            {
                int freePort;
                // Binding a UDP socket to port 0 yields a free loopback port. The socket is closed
                // again, so nothing listens there and connecting fails.
                using (Socket socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Bind(new IPEndPoint(IPAddress.Loopback, 0));
                    freePort = ((IPEndPoint)socket.LocalEndPoint).Port;
                }
                run.Awake(freePort);
                // The failure is stored as a Time.timeSinceLevelLoad value in
                // _receivedConnectionErrorTime, where 0 means no error.
                run.UpdateUntil(() => (float)run["_receivedConnectionErrorTime"] != 0);
                float errorTime = (float)run["_receivedConnectionErrorTime"];
                Assert.InRange(errorTime, Time.timeSinceLevelLoad - 60.5f, Time.timeSinceLevelLoad);

                // While the error time is set, LogEvent queues nothing, so the backlog stays
                // empty.
                run.Logging.LogEvent("dropped", LogType.Log);
                Assert.Empty((System.Collections.IEnumerable)run["_messageBacklog"]);

                // The back-off lasts between 299 and 301 s. An error 299 s old keeps the peer
                // Disconnected, while one 301 s old clears the time to 0 and starts Connecting
                // again.
                run["_receivedConnectionErrorTime"] = Time.timeSinceLevelLoad - 299;
                run.Update();
                Assert.Equal(PeerStateValue.Disconnected, run.Logging.Peer.PeerState);

                run["_receivedConnectionErrorTime"] = Time.timeSinceLevelLoad - 301;
                run.Update();
                Assert.Equal(0f, run["_receivedConnectionErrorTime"]);
                Assert.Equal(PeerStateValue.Connecting, run.Logging.Peer.PeerState);
            }
        }

        [Fact]
        public void ExceptionsArriveOnOneLineWithoutRepeatsAndCut()
        {
            using (LoggingRun run = new LoggingRun())
            {
                run.Awake(run.Server.Port);
                run.UpdateUntil(() => run.Logging.Peer.PeerState == PeerStateValue.Connected);
                Exception boom = Thrown(new InvalidOperationException("boom"));
                UnityEngine.Debug.LogException(boom);
                // The same exception logged twice arrives only once.
                UnityEngine.Debug.LogException(boom);
                // A 1000-character message is cut: 11 characters of "Exception: ", 900 kept
                // characters and " ..." give a 915-character line that ends in x's.
                UnityEngine.Debug.LogException(Thrown(new ArgumentException(new string('x', 1000))));
                UnityEngine.Debug.LogError("an error line is not an exception");
                // "last" is a marker. Once it is printed, the lines logged before it have had
                // their chance to arrive, so the absence checks below mean something.
                PortDebug.Log("last");
                run.UpdateUntil(() => run.Printed(run.Server, "Log: last"));

                string[] exceptions = run.Server.Lines.Where(l => l.StartsWith("Exception: ")).ToArray();
                Assert.Equal(2, exceptions.Length);
                // The condition "type: message" is followed by the stack trace, joined onto the
                // same line, which names Thrown.
                Assert.StartsWith("Exception: InvalidOperationException: boom ", exceptions[0]);
                Assert.Contains("Thrown", exceptions[0]);
                Assert.DoesNotContain("\n", exceptions[0]);
                Assert.Equal("Exception: ".Length + 900 + " ...".Length, exceptions[1].Length);
                Assert.EndsWith("xxx ...", exceptions[1]);
                // An error line written with UnityEngine.Debug is not forwarded, unlike the
                // exceptions logged the same way.
                Assert.DoesNotContain(run.Server.Lines, l => l.Contains("an error line"));
            }
        }

        [Fact]
        public void LoggersQueueTheirLinesByLevel()
        {
            using (LoggingRun run = new LoggingRun())
            {
                run.Awake(run.Server.Port);
                ExitGames.Logging.ILogger logger = ExitGames.Logging.LogManager.GetCurrentClassLogger();
                // PortDebug levels arrive as "Warning: " and "Error: " with their format arguments
                // filled in. The ExitGames logger's Debug level arrives as "Log: ".
                PortDebug.LogWarning("a warning");
                PortDebug.LogErrorFormat("error {0}", 7);
                logger.DebugFormat("debug {0}", "line");
                UnityEngine.Debug.Log("console only");
                // A UnityLogger with warnings turned off sends nothing for Warn.
                ExitGames.Logging.UnityLogger quiet = new ExitGames.Logging.UnityLogger();
                quiet.IsWarnEnabled = false;
                quiet.Warn("not sent");
                // Null messages must not stop the run: "last" still has to arrive after them.
                PortDebug.Log(null);
                PortDebug.LogWarning(null);
                PortDebug.LogError(null);
                PortDebug.Log("last");
                run.UpdateUntil(() => run.Printed(run.Server, "Log: last"));

                Assert.True(run.Printed(run.Server, "Warning: a warning"));
                Assert.True(run.Printed(run.Server, "Error: error 7"));
                Assert.True(run.Printed(run.Server, "Log: debug line"));
                Assert.DoesNotContain(run.Server.Lines, l => l.Contains("console only") || l.Contains("not sent"));
            }
        }

        /// <summary>
        /// Throwing and catching gives the exception a stack trace, which an exception that was
        /// never thrown lacks. The trace names this method.
        /// </summary>
        static Exception Thrown(Exception exception)
        {
            try
            {
                throw exception;
            }
            catch (Exception e)
            {
                return e;
            }
        }
    }
}
