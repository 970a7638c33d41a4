/*
 * Builds and parses the frames of a binary protocol. A frame is a two-byte 0xAA head, a 4-byte
 * serial index, a 2-byte total length, a 1-byte XOR check, a 2-byte command type and then the
 * content, with multi-byte fields little-endian. Outgoing commands are built from a type, index
 * and content, and carry a reset event that the communicator sets when a reply with the same index
 * arrives. Incoming commands are parsed from a received frame, which should pass GetIsValid first
 * because the parsing constructor checks nothing.
 */
using System;
using System.Linq;
using System.Threading;

namespace IoTToolkit {
    public class IoTCommand {
        public static readonly int MinProtocolLength = 11;
        public static readonly ushort Head = 0xAAAA;

        /// <summary>
        /// 流水号，唯一码
        /// </summary>
        public uint Index { get; set; }
        
        /// <summary>
        /// 长度 = 数据长度 + 11
        /// </summary>
        public ushort Length { get; set; }
        
        /// <summary>
        /// 指令类型及指令内容的异或值
        /// </summary>
        public byte Check { get; set; }

        /// <summary>
        /// 指令类型
        /// </summary>
        public CommandType Type { get; set; }

        /// <summary>
        /// 指令内容
        /// </summary>
        public byte[] Content { get; set; }

        /// <summary>
        /// 整个帧的数据
        /// </summary>
        public byte[] FrameData { get; private set; }

        /// <summary>
        /// 是否是回复命令
        /// </summary>
        public bool IsReply { get; private set; }

        /// <summary>
        /// 对方回复的命令
        /// </summary>
        public IoTCommand Response { get; internal set; }

        #region Inner
        public DateTime CreateTime { get; set; }

        internal AutoResetEvent WaitReplyHandle { get; private set; }
        #endregion

        /// <summary>
        /// Parses a received frame, leaving CreateTime and WaitReplyHandle unset, so such an
        /// instance cannot be waited on. Content is everything after the 11-byte header.
        /// </summary>
        public IoTCommand(byte[] frameData) {
            Type = (CommandType)BitConverter.ToUInt16(frameData, 9);
            Index = BitConverter.ToUInt32(frameData, 2);
            Length = GetFrameLength(frameData);
            IsReply = GetIsReply(Type);
            FrameData = frameData;
            Content = frameData.Skip(MinProtocolLength).Take(frameData.Length - MinProtocolLength).ToArray();
        }

        /// <summary>
        /// Creates an outgoing command. It stamps CreateTime for the expiry purge of the waiting
        /// dictionary and creates a non-signalled handle for the reply wait.
        /// </summary>
        public IoTCommand(CommandType cmd, uint index, params byte[] content) {
            Type = cmd;
            Index = index;
            IsReply = GetIsReply(Type);

            CreateTime = DateTime.Now;
            WaitReplyHandle = new AutoResetEvent(false);

            Content = content;
            FrameData = Format(cmd, Index, Content);
        }

        public static byte[] Format(CommandType cmd, uint index, params byte[] data) {
            // Null data gives a bare 11-byte frame.
            var buff = new byte[MinProtocolLength + (data?.Length ?? 0)];
            // 包头
            buff[0] = 0xAA;
            buff[1] = 0xAA;
            // 序列号
            buff[2] = (byte)(index % 256);
            buff[3] = (byte)(index >> 8);
            buff[4] = (byte)(index >> 16);
            buff[5] = (byte)(index >> 24);
            // 总长度
            buff[6] = (byte)(buff.Length % 256);
            buff[7] = (byte)(buff.Length / 256);
            // 指令类型
            buff[9] = (byte)((ushort)cmd % 256);
            buff[10] = (byte)((ushort)cmd / 256);
            // 包数据
            if (data != null) {
                for (int i = 0; i < data.Length; i++)
                    buff[MinProtocolLength + i] = data[i];
            }
            // 异或检验
            buff[8] = XOR(buff);
            return buff;
        }

        public static bool GetIsValid(byte[] frameData, bool checkXOR = false) {
            // The length test comes first so the later reads of bytes 0, 1, 6 and 7 cannot run
            // past the array. With checkXOR false the check byte is not compared.
            if (frameData.Length < MinProtocolLength)
                return false;
            if (frameData[0] != 0xAA || frameData[1] != 0xAA)
                return false;
            if (GetFrameLength(frameData) != frameData.Length)
                return false;
            if (checkXOR && frameData[8] != XOR(frameData))
                return false;
            return true;
        }

        #region Static
        private static bool GetIsReply(CommandType cmd) {
            return cmd == CommandType.ReadParameterRe || CommandType.WriteParameterRe == cmd;
        }
        public static ushort GetFrameLength(byte[] data) {
            return (ushort)(data[6] + data[7] * 256);
        }

        /// <summary>
        /// 检验异或
        /// </summary>
        public static byte XOR(byte[] frameData) {
            return XOR(frameData, 9, frameData.Length - 9);
        }

        /// <summary>
        /// 检验异或
        /// </summary>
        public static byte XOR(byte[] byteArray, int begin, int len) {
            // The result is seeded with the first byte, so len must be at least 1; for bytes 01 00
            // 05 the result is 04.
            var result = byteArray[begin];
            for (int i = begin + 1; i < begin + len; ++i)
                result = (byte)(result ^ byteArray[i]);
            return result;
        }
        #endregion
    }
}
