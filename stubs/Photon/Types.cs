// Replacement of the Photon client library for this project (own code written from its callers
// in src/): the request, reply, event and status types.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Transport used by a peer. Only UDP exists here.
    /// </summary>
    public enum ConnectionProtocol
    {
        Udp = 0
    }

    /// <summary>
    /// Connection state of a peer.
    /// </summary>
    public enum PeerStateValue
    {
        Disconnected = 0,
        Connecting = 1,
        Connected = 2
    }

    /// <summary>
    /// Severity of a text handed to IPhotonPeerListener.DebugReturn.
    /// </summary>
    public enum DebugLevel
    {
        Off = 0,
        Error = 1,
        Warning = 2,
        Info = 3,
        All = 4
    }

    /// <summary>
    /// Changes of a peer's connection, handed to IPhotonPeerListener.OnStatusChanged.
    /// </summary>
    public enum StatusCode
    {
        /// <summary>The server accepted the peer; it is connected.</summary>
        Connect = 1,
        /// <summary>The connect failed or got no answer in time.</summary>
        ExceptionOnConnect = 2,
        /// <summary>Receiving failed while connected.</summary>
        InternalReceiveException = 3,
        /// <summary>The server ended the connection.</summary>
        DisconnectByServer = 4,
        /// <summary>The server ended the connection because it is full.</summary>
        DisconnectByServerUserLimit = 5,
        /// <summary>The server ended the connection by its own logic.</summary>
        DisconnectByServerLogic = 6,
        /// <summary>Any other failure.</summary>
        Exception = 7
    }

    /// <summary>
    /// Receives what a PhotonPeer hands on from its Service() call.
    /// </summary>
    public interface IPhotonPeerListener
    {
        void DebugReturn(DebugLevel level, string message);

        void OnOperationResponse(OperationResponse operationResponse);

        void OnStatusChanged(StatusCode statusCode);

        void OnEvent(EventData eventData);
    }

    /// <summary>
    /// A request sent by the client to the server.
    /// </summary>
    public class OperationRequest
    {
        public byte OperationCode { get; set; }

        public Dictionary<byte, object> Parameters { get; set; }
    }

    /// <summary>
    /// The server's reply to a request.
    /// </summary>
    public class OperationResponse
    {
        public byte OperationCode { get; set; }

        public short ReturnCode { get; set; }

        public string DebugMessage { get; set; }

        public Dictionary<byte, object> Parameters { get; set; }
    }

    /// <summary>
    /// A message the server sends on its own.
    /// </summary>
    public class EventData
    {
        public byte Code { get; set; }

        public Dictionary<byte, object> Parameters { get; set; }
    }
}
