// Stand-in for the conveyor station device. It keeps each station's 36-byte parameters, echoes writes,
// and runs or stops every station it holds, reporting their state.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace ConveyorStation {
    public class Station : IDisposable {
        private const ushort ReadParameter = 0x1603, ReadParameterRe = 0x9603;
        private const ushort WriteParameter = 0x1604, WriteParameterRe = 0x9604;
        private const ushort StartStop = 0x1610, StateFeedback = 0x1601;
        private const int ParameterLength = 36;

        private readonly UdpClient socket;
        private readonly Dictionary<ushort, byte[]> parameters = new Dictionary<ushort, byte[]>();

        public IPEndPoint EndPoint => (IPEndPoint)socket.Client.LocalEndPoint;

        public Station(int port) {
            socket = new UdpClient(new IPEndPoint(IPAddress.Loopback, port));
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public void Dispose() {
            socket.Close();
        }

        private void Listen() {
            var sender = new IPEndPoint(IPAddress.Any, 0);
            while (true) {
                byte[] frame;
                try {
                    frame = socket.Receive(ref sender);
                }
                catch (SocketException e) when (e.SocketErrorCode == SocketError.ConnectionReset) {
                    continue; // Windows: an earlier answer found no listener
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException) {
                    return; // closed
                }
                // Frame: AA AA, index (u32), length (u16), XOR of type and content, type (u16), content
                if (frame.Length < 11 || frame[0] != 0xAA || frame[1] != 0xAA || BitConverter.ToUInt16(frame, 6) != frame.Length)
                    continue;
                var index = BitConverter.ToUInt32(frame, 2);
                var type = BitConverter.ToUInt16(frame, 9);
                var content = frame.Skip(11).ToArray();
                switch (type) {
                    case ReadParameter:
                        Send(ReadParameterRe, index, GetParameter(BitConverter.ToUInt16(content, 0)), sender);
                        break;
                    case WriteParameter:
                        var parameter = content.Take(ParameterLength).ToArray();
                        parameters[BitConverter.ToUInt16(parameter, 0)] = parameter;
                        Send(WriteParameterRe, index, parameter, sender);
                        break;
                    case StartStop:
                        Send(StateFeedback, index, RunOrStop(content[0] == 1, content[1]), sender);
                        break;
                    default:
                        continue;
                }
                Console.WriteLine($"{DateTime.Now:HH:mm:ss.fff} {sender}: answered {type:X4} #{index}, content {BitConverter.ToString(content)}");
            }
        }

        /// <summary>
        /// The parameters held for a station; before any write, its number and the rest zero
        /// </summary>
        private byte[] GetParameter(ushort stationNo) {
            if (parameters.TryGetValue(stationNo, out var parameter))
                return parameter;
            parameter = new byte[ParameterLength];
            BitConverter.GetBytes(stationNo).CopyTo(parameter, 0);
            return parameter;
        }

        /// <summary>
        /// Runs every station at the target and frequency stored for the speed (0 low, 1 middle, 2 high), or stops them;
        /// gives the state: the count, then station no., status, alarm, speed (u16) and frequency (u16) a station
        /// </summary>
        private byte[] RunOrStop(bool start, byte speedType) {
            var targetOffset = 22 - 4 * speedType; // low speed target at 22, middle at 18, high at 14
            using var stream = new MemoryStream();
            using var writer = new BinaryWriter(stream);
            writer.Write((ushort)parameters.Count);
            foreach (var (stationNo, parameter) in parameters) {
                writer.Write((byte)stationNo);
                writer.Write((byte)(start ? 1 : 0));
                writer.Write((byte)0);
                writer.Write(start ? BitConverter.ToUInt16(parameter, targetOffset) : (ushort)0);
                writer.Write(start ? BitConverter.ToUInt16(parameter, targetOffset + 2) : (ushort)0);
            }
            return stream.ToArray();
        }

        private void Send(ushort type, uint index, byte[] content, IPEndPoint receiver) {
            var frame = new byte[11 + content.Length];
            frame[0] = frame[1] = 0xAA;
            BitConverter.GetBytes(index).CopyTo(frame, 2);
            BitConverter.GetBytes((ushort)frame.Length).CopyTo(frame, 6);
            BitConverter.GetBytes(type).CopyTo(frame, 9);
            content.CopyTo(frame, 11);
            frame[8] = frame.Skip(9).Aggregate((xor, b) => (byte)(xor ^ b));
            socket.Send(frame, frame.Length, receiver);
        }
    }
}
