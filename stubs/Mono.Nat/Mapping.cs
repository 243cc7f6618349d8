// Stand-in of the NAT router that Mono.Nat talks to: a plain stand-in, own code written from the
// callers in src/ (MonoTorrentManager.cs). Discovery finds one router object kept in the process;
// nothing is sent on the network.

namespace Mono.Nat
{
    public enum Protocol
    {
        Tcp,
        Udp
    }

    /// <summary>
    /// A public port of the router forwarded to a private port of this machine
    /// </summary>
    public class Mapping
    {
        public Mapping(Protocol protocol, int publicPort, int privatePort)
        {
            Protocol = protocol;
            PublicPort = publicPort;
            PrivatePort = privatePort;
        }

        public Protocol Protocol { get; private set; }

        public int PublicPort { get; private set; }

        public int PrivatePort { get; private set; }
    }
}
