// Stand-in of the game's logging server for this project: the command line.
using System;
using System.Threading;

internal static class Program
{
    private const string Usage = "usage: LoggingServer [--port 5057] [--news FILE] [--radio FILE] [--redirect HOST:PORT]";

    /// <summary>
    /// Runs the server until Ctrl+C.
    /// </summary>
    private static int Main(string[] args)
    {
        int port = 5057;
        string news = null;
        string radio = null;
        string redirect = null;
        for (int i = 0; i < args.Length; i += 2)
        {
            if (i + 1 >= args.Length)
            {
                Console.Error.WriteLine(Usage);
                return 2;
            }
            switch (args[i])
            {
                case "--port":
                    if (!int.TryParse(args[i + 1], out port))
                    {
                        Console.Error.WriteLine(Usage);
                        return 2;
                    }
                    break;
                case "--news":
                    news = args[i + 1];
                    break;
                case "--radio":
                    radio = args[i + 1];
                    break;
                case "--redirect":
                    redirect = args[i + 1];
                    break;
                default:
                    Console.Error.WriteLine(Usage);
                    return 2;
            }
        }

        LoggingServer server = new LoggingServer(port, news, radio, redirect);
        server.Start();
        ManualResetEvent cancelled = new ManualResetEvent(false);
        Console.CancelKeyPress += delegate(object sender, ConsoleCancelEventArgs e)
        {
            e.Cancel = true;
            cancelled.Set();
        };
        cancelled.WaitOne();
        server.Stop();
        return 0;
    }
}
