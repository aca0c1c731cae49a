/*
 * Runs one request-reply exchange per call over a fresh TCP connection: Connect opens an IPv4
 * socket with up to three attempts, Send writes a 32-byte big-endian header of eight 32-bit fields
 * followed by an optional payload, Receive reads until the length in the reply header is
 * satisfied, and Close shuts the socket down while keeping the first error seen. Each step runs
 * only if the previous one returned Success, and failures are mapped to a CommunicationResult
 * instead of escaping as exceptions. The nested PcHeader and PcPacket classes decode the received
 * bytes back into fields and payload.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Connector.Private
{
    /// <summary>
    /// Communication API
    /// Communicator will give you an idea of how to use this class.
    /// </summary>
    public class SocketHandler : ICommunicate
    {
        #region Constants

        /// <summary>
        /// Maximum number of connection retry.
        /// </summary>
        private const int CONNECT_RETRY_NUM = 3;

        /// <summary>
        /// Pause between failed connect attempts; with three attempts the worst case sleeps twice,
        /// about two seconds, plus the time each Connect takes to fail.
        /// </summary>
        private const int RETRY_INTERVAL_MS = 1000;


        #endregion

        #region Methods

        /// <summary>
        /// Communicate.This overloaded method is designed to communicate with AirHeads.(without receiving data)
        /// This only sends message to other.
        /// </summary>
        /// <param name="property">property to communicate</param>
        /// <param name="sendData">data to send</param>
        public CommunicationResult Communicate(CommunicationProperty property, CommunicationData sendData)
        {

            // Create endpoint to connect to.
            Socket socket;
            // Close runs even when Connect fails, so the socket created there is always closed.
            CommunicationResult result = Connect(property, out socket);

            // Connect to other.
            if (result == CommunicationResult.Success)
            {
                result = Send(sendData, socket);
            }

            return Close(result, socket);
        }

        /// <summary>
        /// Communicate.This overloaded method is designed to communicate with AirHeads.(with receiving data)
        /// </summary>
        /// <param name="property">property to communicate</param>
        /// <param name="sendData">data to send</param>
        /// <param name="recvData">receive data</param>
        public CommunicationResult Communicate(CommunicationProperty property, CommunicationData sendData, out CommunicationData recvData)
        {

            // Create endpoint to connect to.
            Socket socket;
            CommunicationResult result = Connect(property, out socket);
            // recvData is always assigned, so callers get an all-zero object when the exchange
            // stops before anything is received.
            recvData = new CommunicationData();

            // Connect to other.
            if (result == CommunicationResult.Success)
            {
                result = Send(sendData, socket);

                if (result == CommunicationResult.Success)
                {
                    result = Receive(ref recvData, socket);
                }
            }

            // Close may turn a Success into CannnotCloseConnection, but never hides an earlier
            // failure.
            return Close(result, socket);
        }

        /// <summary>
        /// Close connection.
        /// </summary>
        /// <param name="socket">Scocket for connection.</param>
        /// <returns>Result of connection.</returns>
        private CommunicationResult Close(CommunicationResult currentResult, Socket socket)
        {
            CommunicationResult result = currentResult;

            // Close connection.
            try
            {
                // Shutdown can throw, for example on a socket that never connected; that exception
                // is absorbed here.
                socket.Shutdown(SocketShutdown.Both);
            }
            catch
            {
                // If there is not failure in this time, set failure as a result.
                if (currentResult == CommunicationResult.Success)
                {
                    result = CommunicationResult.CannnotCloseConnection;
                }
            }
            finally
            {
                // The socket is released even when Shutdown throws.
                socket.Close();
            }

            return result;
        }

        /// <summary>
        /// Connect to end point(other host which communicates with this application)
        /// </summary>
        /// <param name="property">property of socket to communicate with end point</param>
        /// <param name="socket">Scocket for connection.</param>
        /// <returns>result of expected processing.</returns>
        private CommunicationResult Connect(CommunicationProperty property, out Socket socket)
        {
            CommunicationResult result = CommunicationResult.Success;
            socket = new Socket(AddressFamily.InterNetwork,
                    SocketType.Stream,
                    ProtocolType.Tcp);

            // Set timeout.
            socket.ReceiveTimeout = 2000 * 5;
            // Both timeouts are 10 seconds (2000 * 5 ms); a Send or Receive that runs past them
            // throws and is mapped to SendTimeout or ReceiveTimeout.
            socket.SendTimeout = 2000 * 5;

            // Three attempts in total: sleeps follow the first two failures, only the third
            // failure sets CannotOpenConnection, and a success on any attempt leaves result at
            // Success through the break.
            for (int i = 0; i < CONNECT_RETRY_NUM; i++)
            {
                try
                {
                    socket.Connect(property.IpAddress, property.PortNo);
                }
                catch
                {
                    if (i < CONNECT_RETRY_NUM - 1)
                    {
                        Thread.Sleep(RETRY_INTERVAL_MS);
                    }
                    else
                    {
                        result = CommunicationResult.CannotOpenConnection;
                    }
                    continue;
                }

                break;
            }

            return result;
        }

        /// <summary>
        /// Send data.
        /// </summary>
        /// <param name="sendData">Data to be sent.</param>
        /// <param name="socket">Socket to connect.</param>
        /// <returns>Result of sending.</returns>
        private CommunicationResult Send(CommunicationData sendData, Socket socket)
        {
            CommunicationResult result = CommunicationResult.Success;
            // Seconds since 1970 in UTC, truncated to 32 bits for the header time field.
            uint time = (uint)TimeUtil.GetCurrentTime();
            // The size field counts the whole message including the 32-byte header; for example 10
            // payload bytes give 42.
            uint size = PcHeader.PC_HEADER_SIZE;
            if (sendData.Data != null)
            {
                size += (uint)sendData.Data.Length;
            }

            using (MemoryStream outStream = new MemoryStream())
            {
                // Each field is converted to big-endian before writing, so a Command of 5 goes on
                // the wire as 00 00 00 05; the order size, command, id, time, then Arg1 to Arg4
                // must match PcHeader.Parse.
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)(size))), 0, sizeof(int));
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)sendData.Command)), 0, sizeof(int));
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)sendData.Id)), 0, sizeof(int));
                // sendData.Time is not sent; the header carries the current time computed above.
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)time)), 0, sizeof(int));

                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)sendData.Arg1)), 0, sizeof(int));
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)sendData.Arg2)), 0, sizeof(int));
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)sendData.Arg3)), 0, sizeof(int));
                outStream.Write(BitConverter.GetBytes(IPAddress.HostToNetworkOrder((int)sendData.Arg4)), 0, sizeof(int));

                if (sendData.Data != null)
                {
                    outStream.Write(sendData.Data, 0, sendData.Data.Length);
                }

                byte[] outData = outStream.ToArray();
                try
                {
                    // Any exception from Send, not only a timeout, is reported as SendTimeout.
                    socket.Send(outData, 0, outData.Length, SocketFlags.None);
                }
                catch
                {
                    result = CommunicationResult.SendTimeout;
                }
            }

            return result;
        }

        /// <summary>
        /// Receive data
        /// </summary>
        /// <param name="recvData">Buffer to receive data.</param>
        /// <param name="socket">Socket to connect.</param>
        /// <returns>Result of receive.</returns>
        private CommunicationResult Receive(ref CommunicationData recvData, Socket socket)
        {
            CommunicationResult result = CommunicationResult.Success;
            using (MemoryStream inStream = new MemoryStream())
            {
                const int bufSize = 1024;
                byte[] buf = new byte[bufSize];
                int readSize = 0;
                int recvSize = 0;
                int totalRecvSize = 0;
                bool headerIsReceived = false;
                var header = new PcHeader();

                // Receive from the remote device.
                do
                {
                    readSize = 0;
                    try
                    {
                        // Reads up to 1024 bytes; a call can return fewer, so the loop gathers
                        // chunks in inStream.
                        readSize = socket.Receive(buf, 0, buf.Length, SocketFlags.None);
                    }
                    catch
                    {
                        // Any exception here, not only a timeout, becomes ReceiveTimeout, and the
                        // loop stops with whatever bytes already arrived.
                        result = CommunicationResult.ReceiveTimeout;
                        break;
                    }

                    // Receive failure.
                    if (readSize <= 0)
                    {
                        // Receive returns 0 when the peer closes the connection gracefully.
                        result = CommunicationResult.ConnectionClosed;
                        break;
                    }

                    inStream.Write(buf, 0, readSize);
                    recvSize += readSize;

                    // Try to parse received header, if we have not gotten whole header info.
                    if (!headerIsReceived && header.Parse(inStream.ToArray()))
                    {
                        // header.Size is the full message length including the header. Example: a
                        // 40-byte reply arriving as 20 + 20 bytes fails to parse after the first
                        // chunk, parses after the second, sets totalRecvSize to 40, and the loop
                        // ends because recvSize is 40.
                        totalRecvSize = (int)header.Size;
                        headerIsReceived = true;
                    }
                }
                while (!headerIsReceived || (recvSize < totalRecvSize));

                var packet = new PcPacket();
                // Parsing runs even after a receive error; a parse failure overrides only Success,
                // so an earlier error code wins.
                if (!packet.Parse(inStream.ToArray()) && (result == CommunicationResult.Success))
                {
                    result = CommunicationResult.EncountedUnknownProblem;
                }

                // If the header could not be parsed, packet.Header is a fresh PcHeader and all
                // fields come back as zero; Data stays null when the message has no payload.
                recvData = new CommunicationData()
                {
                    Command = packet.Header.Com,
                    Id = packet.Header.Id,
                    Time = packet.Header.Time,
                    Arg1 = packet.Header.Arg1,
                    Arg2 = packet.Header.Arg2,
                    Arg3 = packet.Header.Arg3,
                    Arg4 = packet.Header.Arg4,
                    Data = packet.Data
                };
            }

            return result;
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Fixed 32-byte header of eight big-endian 32-bit unsigned fields, in the same order Send
        /// writes them.
        /// </summary>
        private class PcHeader
        {
            public const uint PC_HEADER_SIZE = 32; // headerSize
            public uint Size { get; private set; } // size
            public uint Com { get; private set; } // com
            public uint Id { get; private set; } // id
            public uint Time { get; private set; } // time
            public uint Arg1 { get; private set; } // arg1
            public uint Arg2 { get; private set; } // arg2
            public uint Arg3 { get; private set; } // arg3
            public uint Arg4 { get; private set; } // arg4

            public bool Parse(byte[] data)
            {
                // Fewer than 32 bytes means the header is incomplete, and Receive keeps reading in
                // that case.
                if (data.Length < PC_HEADER_SIZE)
                {
                    return false;
                }

                int index = 0;

                // HostToNetworkOrder reverses bytes on a little-endian host, which also turns
                // big-endian wire data back into host order.
                Size = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Com = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Id = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Time = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Arg1 = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Arg2 = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Arg3 = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                Arg4 = (uint)IPAddress.HostToNetworkOrder(BitConverter.ToInt32(data, index));
                index += sizeof(int);

                return true;
            }
        }

        private class PcPacket
        {
            public PcHeader Header { get; private set; }

            public byte[] Data { get; private set; } // data
            public bool Parse(byte[] data)
            {
                Header = new PcHeader();
                if (!Header.Parse(data))
                {
                    return false;
                }

                // A Size of 32 or less means no payload, and Data stays null.
                if (Header.Size > PcHeader.PC_HEADER_SIZE)
                {
                    // A declared size larger than the bytes received makes the packet invalid.
                    if (Header.Size > data.Length)
                    {
                        return false;
                    }

                    // Only the Size - 32 bytes after the header are copied; any extra bytes
                    // received past Size are ignored.
                    uint dataSize = Header.Size - PcHeader.PC_HEADER_SIZE;
                    Data = new byte[dataSize];
                    uint startPos = PcHeader.PC_HEADER_SIZE;

                    for (uint i = 0; i < dataSize; i++)
                    {
                        Data[i] = data[startPos + i];
                    }
                }

                return true;
            }
        }
        #endregion
    }
}
