// Stand-in for the maker's Utilities library: a UDP endpoint bound to LocalIP:LocalPort that sends to RemoteIP:RemotePort.
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Utilities.Configs;

namespace Utilities.Network {
    public class UDPClient {
        private readonly SocketConfig config;
        private UdpClient client;

        public event EventHandler<SocketMessageEventArgs> MessageReceived;

        public UDPClient(SocketConfig config) {
            this.config = config;
        }

        /// <summary>
        /// Binds the local endpoint and raises MessageReceived for each datagram, on a background thread
        /// </summary>
        public void Connect() {
            client = new UdpClient(new IPEndPoint(IPAddress.Parse(config.LocalIP), config.LocalPort));
            new Thread(Receive) { IsBackground = true }.Start();
        }

        public void Send(byte[] data) {
            client.Send(data, data.Length, new IPEndPoint(IPAddress.Parse(config.RemoteIP), config.RemotePort));
        }

        public void Close() {
            client?.Close();
        }

        private void Receive() {
            var sender = new IPEndPoint(IPAddress.Any, 0);
            while (true) {
                byte[] data;
                try {
                    data = client.Receive(ref sender);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) {
                    // Windows reports an earlier datagram that found no listener; keep receiving
                    continue;
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
                    return; // closed
                }
                MessageReceived?.Invoke(this, new SocketMessageEventArgs(data));
            }
        }
    }

    public class SocketMessageEventArgs : EventArgs {
        public byte[] Data { get; }

        public SocketMessageEventArgs(byte[] data) {
            Data = data;
        }
    }
}
