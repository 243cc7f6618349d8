// Replacement of the Photon client library for this project (own code written from its callers
// in src/): a peer that talks to one server over UDP, one datagram a command (see Codec).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;

namespace ExitGames.Client.Photon
{
    /// <summary>
    /// Connection of a client to one server. All calls, and all listener calls made from Service(),
    /// happen on the caller's thread.
    /// </summary>
    public class PhotonPeer
    {
        private readonly IPhotonPeerListener listener;
        private readonly byte[] receiveBuffer = new byte[65536];
        /// <summary>
        /// Failures found outside Service() (or while receiving), handed to the listener by the
        /// next Service() call.
        /// </summary>
        private readonly Queue<KeyValuePair<StatusCode, string>> failures = new Queue<KeyValuePair<StatusCode, string>>();
        private Socket socket;
        private string serverAddress;
        private Stopwatch connectClock;

        public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
        {
            this.listener = listener;
            this.DisconnectTimeout = 10000;
            this.SentCountAllowance = 5;
            this.PeerState = PeerStateValue.Disconnected;
        }

        /// <summary>
        /// Milliseconds a connect may wait for the server's answer.
        /// </summary>
        public int DisconnectTimeout { get; set; }

        /// <summary>
        /// Kept for the callers; nothing is resent here.
        /// </summary>
        public int SentCountAllowance { get; set; }

        public PeerStateValue PeerState { get; private set; }

        /// <summary>
        /// Always false: there is no key exchange.
        /// </summary>
        public bool IsEncryptionAvailable
        {
            get { return false; }
        }

        /// <summary>
        /// Opens a UDP socket to "host:port" and asks the server to accept the peer. False when
        /// not disconnected, or when the address is unusable (then the next Service() reports
        /// ExceptionOnConnect).
        /// </summary>
        public bool Connect(string serverAddress, string applicationName)
        {
            if (this.PeerState != PeerStateValue.Disconnected)
            {
                return false;
            }

            this.serverAddress = serverAddress;
            this.PeerState = PeerStateValue.Connecting;
            this.connectClock = Stopwatch.StartNew();
            try
            {
                IPEndPoint endPoint = ParseAddress(serverAddress);
                this.socket = new Socket(endPoint.AddressFamily, SocketType.Dgram, ProtocolType.Udp);
                this.socket.Connect(endPoint);
                this.socket.Send(Codec.EncodeConnect(applicationName));
            }
            catch (Exception e)
            {
                this.Fail(StatusCode.ExceptionOnConnect, string.Format("Connect to {0} failed: {1}", serverAddress, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Tells the server and closes the connection.
        /// </summary>
        public void Disconnect()
        {
            if (this.socket != null)
            {
                try
                {
                    this.socket.Send(Codec.EncodeDisconnect());
                }
                catch (SocketException)
                {
                    // The connection is being closed anyway.
                }
            }
            this.Close();
        }

        /// <summary>
        /// Closes the connection without telling the server.
        /// </summary>
        public void StopThread()
        {
            this.Close();
        }

        /// <summary>
        /// Sends the request. False when not connected or when the send fails; sendReliable,
        /// channelId and encrypt are not used.
        /// </summary>
        public bool OpCustom(OperationRequest operationRequest, bool sendReliable, byte channelId, bool encrypt)
        {
            if (this.PeerState != PeerStateValue.Connected)
            {
                return false;
            }

            try
            {
                this.socket.Send(Codec.EncodeRequest(operationRequest));
            }
            catch (SocketException e)
            {
                // A send reports the error of an earlier datagram (e.g. connection refused once
                // the server is gone), so it counts as a receive failure.
                this.Fail(StatusCode.InternalReceiveException, string.Format("Sending to {0} failed: {1}", this.serverAddress, e.Message));
                return false;
            }
            return true;
        }

        /// <summary>
        /// Hands the listener, in order, what arrived since the last call. Does not block.
        /// </summary>
        public void Service()
        {
            this.DeliverFailures();

            if (this.PeerState == PeerStateValue.Connecting && this.connectClock.ElapsedMilliseconds > this.DisconnectTimeout)
            {
                this.Fail(StatusCode.ExceptionOnConnect, string.Format("No answer from {0} within {1} ms", this.serverAddress, this.DisconnectTimeout));
            }

            // The listener may disconnect or connect anew from its calls, so the socket is read
            // afresh each time.
            while (this.socket != null && this.socket.Poll(0, SelectMode.SelectRead))
            {
                Datagram datagram;
                try
                {
                    int length = this.socket.Receive(this.receiveBuffer);
                    datagram = Codec.Decode(this.receiveBuffer, length);
                }
                catch (SocketException e)
                {
                    this.ReceiveFailed(e.Message);
                    break;
                }
                catch (InvalidDataException e)
                {
                    this.ReceiveFailed(e.Message);
                    break;
                }
                this.Handle(datagram);
            }

            this.DeliverFailures();
        }

        private void Handle(Datagram datagram)
        {
            switch (datagram.Command)
            {
                case Command.Accept:
                    if (this.PeerState == PeerStateValue.Connecting)
                    {
                        this.PeerState = PeerStateValue.Connected;
                        this.listener.OnStatusChanged(StatusCode.Connect);
                    }
                    break;
                case Command.Disconnect:
                    this.Fail(StatusCode.DisconnectByServer, null);
                    break;
                case Command.Response:
                    if (this.PeerState == PeerStateValue.Connected)
                    {
                        this.listener.OnOperationResponse(datagram.Response);
                    }
                    break;
                case Command.Event:
                    if (this.PeerState == PeerStateValue.Connected)
                    {
                        this.listener.OnEvent(datagram.Event);
                    }
                    break;
            }
        }

        private void ReceiveFailed(string text)
        {
            StatusCode code = (this.PeerState == PeerStateValue.Connected) ? StatusCode.InternalReceiveException : StatusCode.ExceptionOnConnect;
            this.Fail(code, string.Format("Receiving from {0} failed: {1}", this.serverAddress, text));
        }

        /// <summary>
        /// Closes the connection and queues the status (and the text, if any) for the listener.
        /// </summary>
        private void Fail(StatusCode code, string text)
        {
            this.Close();
            this.failures.Enqueue(new KeyValuePair<StatusCode, string>(code, text));
        }

        private void DeliverFailures()
        {
            while (this.failures.Count > 0)
            {
                KeyValuePair<StatusCode, string> failure = this.failures.Dequeue();
                if (failure.Value != null)
                {
                    this.listener.DebugReturn(DebugLevel.Error, failure.Value);
                }
                this.listener.OnStatusChanged(failure.Key);
            }
        }

        private void Close()
        {
            if (this.socket != null)
            {
                this.socket.Close();
                this.socket = null;
            }
            this.PeerState = PeerStateValue.Disconnected;
        }

        /// <summary>
        /// "host:port" to an address; a host name gives its first IPv4 address.
        /// </summary>
        private static IPEndPoint ParseAddress(string serverAddress)
        {
            int colon = serverAddress.LastIndexOf(':');
            if (colon < 0)
            {
                throw new FormatException(string.Format("\"{0}\" is not host:port", serverAddress));
            }
            string host = serverAddress.Substring(0, colon);
            int port = int.Parse(serverAddress.Substring(colon + 1));

            IPAddress address;
            if (!IPAddress.TryParse(host, out address))
            {
                foreach (IPAddress candidate in Dns.GetHostAddresses(host))
                {
                    if (candidate.AddressFamily == AddressFamily.InterNetwork)
                    {
                        address = candidate;
                        break;
                    }
                }
                if (address == null)
                {
                    throw new FormatException(string.Format("No IPv4 address for \"{0}\"", host));
                }
            }
            return new IPEndPoint(address, port);
        }
    }
}
