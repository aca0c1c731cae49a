using System;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Device;

namespace Tests
{
    /// <summary>
    /// A TCP peer on 127.0.0.1 for one connection: reads one packet, writes its reply and closes.
    /// </summary>
    internal sealed class Peer
    {
        private readonly TcpListener listener;
        private readonly Task<byte[]> received;

        /// <param name="portNo">port to listen on, 0 for any free port</param>
        /// <param name="reply">bytes written after the packet is read; empty to close without answering</param>
        public Peer(int portNo, byte[] reply)
        {
            listener = new TcpListener(IPAddress.Loopback, portNo);
            listener.Start();
            received = Task.Run(() =>
            {
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        byte[] packet = DeviceStub.ReadPacket(client.GetStream());
                        client.GetStream().Write(reply);
                        return packet;
                    }
                }
                finally
                {
                    listener.Stop();
                }
            });
        }

        public int PortNo => ((IPEndPoint)listener.LocalEndpoint).Port;

        /// <summary>
        /// The packet that was read.
        /// </summary>
        public byte[] Received => received.WaitAsync(TimeSpan.FromSeconds(30)).Result;
    }
}
