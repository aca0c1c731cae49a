// Stand-in for the controller device (AirHeads) at the far end of the Test Command Protocol. It is not
// the device: it only answers GET_FUNC_INFO with the function mode it was started with, on 127.0.0.1,
// so that the Connector can be tried and tested here.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace Device
{
    /// <summary>
    /// Stand-in for AirHeads: reads one packet for each connection and answers GET_FUNC_INFO.
    /// </summary>
    public class DeviceStub
    {
        #region Constants

        public const int PORT_NO = 20001;
        private const uint BIPS_TRIAL_REQ_NSC_GET_FUNC_INFO = 0x9C57; // GET_FUNC_INFO
        private const uint BIPS_TRIAL_ANS_NSC_GET_FUNC_INFO = BIPS_TRIAL_REQ_NSC_GET_FUNC_INFO + 100; // GET_FUNC_INFO + 100
        private const int PC_HEADER_SIZE = 32; // eight big-endian 32-bit fields

        #endregion

        #region Fields

        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, PORT_NO);
        private readonly uint funcMode;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Starts listening on 127.0.0.1:20001.
        /// </summary>
        /// <param name="funcMode">function mode answered to GET_FUNC_INFO</param>
        public DeviceStub(uint funcMode)
        {
            this.funcMode = funcMode;
            listener.Start();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Answers one connection after another until Stop is called.
        /// </summary>
        public void Run()
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        try
                        {
                            Answer(client.GetStream());
                        }
                        catch (IOException e)
                        {
                            Console.WriteLine("connection ended: " + e.Message);
                        }
                    }
                }
            }
            catch (Exception e) when ((e is SocketException) || (e is InvalidOperationException))
            {
                // Stop ends the waiting accept, or the next one.
            }
        }

        /// <summary>
        /// Stops listening.
        /// </summary>
        public void Stop()
        {
            listener.Stop();
        }

        /// <summary>
        /// Reads one packet: the header, then size - 32 payload bytes.
        /// </summary>
        /// <param name="stream">stream to read</param>
        /// <returns>the whole packet</returns>
        public static byte[] ReadPacket(Stream stream)
        {
            byte[] header = new byte[PC_HEADER_SIZE];
            stream.ReadExactly(header);
            byte[] payload = new byte[GetField(header, 0) - PC_HEADER_SIZE];
            stream.ReadExactly(payload);
            return header.Concat(payload).ToArray();
        }

        /// <summary>
        /// Gets a header field: 0 size, 1 command, 2 id, 3 time, 4..7 arg1..arg4.
        /// </summary>
        public static uint GetField(byte[] packet, int index)
        {
            return BinaryPrimitives.ReadUInt32BigEndian(packet.AsSpan(index * sizeof(uint)));
        }

        /// <summary>
        /// A packet as the device writes it: size, command, id, time, arg1..arg4, then the payload.
        /// </summary>
        public static byte[] Packet(uint command, uint arg1, byte[] payload)
        {
            byte[] header = new byte[PC_HEADER_SIZE];
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(0), (uint)(PC_HEADER_SIZE + payload.Length));
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(4), command);
            BinaryPrimitives.WriteUInt32BigEndian(header.AsSpan(16), arg1);
            return header.Concat(payload).ToArray();
        }

        /// <summary>
        /// Prints the request and answers it when it is GET_FUNC_INFO.
        /// </summary>
        private void Answer(NetworkStream stream)
        {
            byte[] packet = ReadPacket(stream);
            uint command = GetField(packet, 1);
            Console.WriteLine("command 0x{0:X4}, args {1} {2} {3} {4}, payload {5} bytes", command,
                GetField(packet, 4), GetField(packet, 5), GetField(packet, 6), GetField(packet, 7), packet.Length - PC_HEADER_SIZE);

            if (command == BIPS_TRIAL_REQ_NSC_GET_FUNC_INFO)
            {
                stream.Write(Packet(BIPS_TRIAL_ANS_NSC_GET_FUNC_INFO, funcMode, new byte[0]));
            }
        }

        #endregion
    }
}
