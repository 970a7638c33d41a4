/*
 * Checks the frame and parameter codecs in memory, with no socket. IoTCommand.Format builds a
 * frame that GetIsValid and the IoTCommand constructor must read back. IoTParameter maps its
 * properties onto a 36-byte block in both directions. FuncSelectSwitch is checked as one flag word
 * and as the separate flags it splits into. CompareDifferent gives null when two parameters agree
 * and otherwise the names of the properties that differ.
 */
using System.Linq;
using Xunit;

namespace IoTToolkit.Tests {
    public class ProtocolTests {
        [Fact]
        public void FormattedFrameParsesBack() {
            var frame = IoTCommand.Format(CommandType.WriteParameter, 0x01020304, 7, 8, 9);

            // The second argument is true here and in the other validity test.
            Assert.True(IoTCommand.GetIsValid(frame, true));
            var command = new IoTCommand(frame);
            Assert.Equal(CommandType.WriteParameter, command.Type);
            Assert.Equal(0x01020304u, command.Index);
            Assert.Equal(new byte[] { 7, 8, 9 }, command.Content);
            // A frame built with the WriteParameter type is a request, not a reply.
            Assert.False(command.IsReply);
        }

        [Theory]
        [InlineData(0)] // head
        [InlineData(6)] // length
        [InlineData(8)] // XOR
        public void DamagedFrameIsRefused(int position) {
            var frame = IoTCommand.Format(CommandType.ReadParameter, 1, 3, 0);
            // XOR with 0xFF changes any byte value, so the head, the length or the checksum byte
            // is always wrong afterwards.
            frame[position] ^= 0xFF;

            Assert.False(IoTCommand.GetIsValid(frame, true));
        }

        [Fact]
        public void ParameterBytesRoundTrip() {
            // Bytes 1 to 36 make each offset easy to see: the byte at offset n holds n + 1.
            var bytes = Enumerable.Range(1, 36).Select(i => (byte)i).ToArray();

            var parameter = new IoTParameter(bytes);
            // Offsets 0 and 1 hold 01 02, read little-endian as 0x0201.
            Assert.Equal(0x0201, parameter.StationNo);
            Assert.Equal("3.4.5.6", parameter.VersionStr);
            // The middle speed target sits at offsets 18 and 19, which hold 0x13 and 0x14.
            Assert.Equal(0x1413, parameter.MiddleSpeedTarget);
            Assert.Equal(0x2423, parameter.DownStreamNo);
            Assert.Equal(bytes, parameter.CurrentData);

            parameter.LowSpeedFrequency = 0x0A0B;
            // The low speed frequency is written little-endian at offsets 24 and 25.
            Assert.Equal(new byte[] { 0x0B, 0x0A }, parameter.CurrentData.Skip(24).Take(2));
        }

        [Fact]
        public void FuncSelectSwitchSplitsIntoBitsAndMergesBack() {
            var parameter = new IoTParameter {
                FuncSelectSwitch = FuncSelectSwitch.AutoSpeed | FuncSelectSwitch.BlockDetection | FuncSelectSwitch.LinkageSignal_IO
            };
            Assert.True(parameter.AutoSpeed);
            // Setting LinkageSignal_IO does not turn on the Linkage switch, because the signal
            // type is kept apart from it.
            Assert.False(parameter.Linkage);
            Assert.True(parameter.BlockDetection);
            Assert.Equal(FuncSelectSwitch.LinkageSignal_IO, parameter.LinkageSignalType);

            parameter.AutoSpeed = false;
            parameter.Linkage = true;
            Assert.Equal(FuncSelectSwitch.Linkage | FuncSelectSwitch.BlockDetection | FuncSelectSwitch.LinkageSignal_IO, parameter.FuncSelectSwitch);
            // The merged flag word is stored in byte 12 of the parameter bytes.
            Assert.Equal(0x0E, parameter.CurrentData[12]);
        }

        [Fact]
        public void CompareDifferentNamesTheFieldsThatDiffer() {
            var sent = new IoTParameter { StationNo = 1, HighSpeedTarget = 100 };
            var echoed = new IoTParameter(sent.CurrentData);
            Assert.Null(sent.CompareDifferent(echoed));

            echoed.HighSpeedTarget = 200;
            echoed.UpStreamNo = 3;
            // The differing names come in no set order, so they are sorted before the comparison.
            Assert.Equal(new[] { "HighSpeedTarget", "UpStreamNo" }, sent.CompareDifferent(echoed).OrderBy(name => name));
        }
    }
}
