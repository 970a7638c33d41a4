using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using ConveyorStation;
using Xunit;

namespace IoTToolkit.Tests {
    /// <summary>
    /// The station jobs through IoTCommunicator, on the settings' default addresses, against the station stand-in
    /// </summary>
    public class StationTests : IDisposable {
        private readonly Station station = new Station(9999);
        private readonly IoTCommunicator communicator;
        /// <summary>
        /// These are blocking collections so that a test thread can wait for an event raised on
        /// another thread.
        /// </summary>
        private readonly BlockingCollection<IoTState> states = new BlockingCollection<IoTState>();
        private readonly BlockingCollection<ErrorOccurredEventArgs> errors = new BlockingCollection<ErrorOccurredEventArgs>();

        public StationTests() {
            // The file name is new and unused, so the communicator gets the default addresses and
            // the default 2000 ms timeout.
            var config = new IoTToolkitConfig(Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"));
            communicator = new IoTCommunicator(config.SocketConfig) { DefaultTimeout = config.DefaultTimeout };
            communicator.StateReceived += (sender, e) => states.Add(e.State);
            communicator.ErrorOccurred += (sender, e) => errors.Add(e);
            communicator.Connect();
        }

        public void Dispose() {
            communicator.Dispose();
            station.Dispose();
        }

        [Fact]
        public void WrittenParametersReadBack() {
            var parameter = new IoTParameter { StationNo = 3, SpeedFactor = 10, MotorType = MotorType.Servo, LowSpeedTarget = 60, DownStreamNo = 4 };

            // WriteParameter returns the station's echo. A null result from CompareDifferent means
            // the echo matches what was sent, field for field.
            Assert.Null(communicator.WriteParameter(parameter).CompareDifferent(parameter));
            var read = communicator.ReadParameter(3);
            Assert.Equal(3, read.StationNo);
            Assert.Null(read.CompareDifferent(parameter));
        }

        [Fact]
        public void StartAndStopReportTheState() {
            // The station here holds only station 5. HighSpeedTarget is 200, so a state of 120
            // shows that the middle speed values were chosen.
            communicator.WriteParameter(new IoTParameter { StationNo = 5, MiddleSpeedTarget = 120, MiddleSpeedFrequency = 350, HighSpeedTarget = 200 });

            communicator.Start(SpeedType.Middle);
            var running = Assert.Single(NextState().Items);
            // With middle speed, the station reads the target at offset 18 and the frequency at
            // offset 20, which gives 120 and 350.
            Assert.Equal((5, 1, 120, 350), (running.StationNo, running.Status, running.CurSpeed, running.InverterHz));

            communicator.Stop();
            var stopped = Assert.Single(NextState().Items);
            // Stopping reports status 0 with zero speed and frequency, whatever values are stored.
            Assert.Equal((5, 0, 0, 0), (stopped.StationNo, stopped.Status, stopped.CurSpeed, stopped.InverterHz));
        }

        [Fact]
        public void InvalidFrameAndShortStateRaiseErrors() {
            using var peer = new UdpClient();
            // The count field says 2, but only one 7-byte station entry follows, so the state is
            // too short for its count.
            var shortState = IoTCommand.Format(CommandType.StateFeedback, 1, 2, 0, 1, 1, 0, 0, 0, 0, 0);
            // The first message has 3 bytes, fewer than the 11-byte frame head.
            foreach (var message in new[] { new byte[] { 0xAA, 0xAA, 1 }, shortState }) {
                // The peer sends straight to the communicator's local port, bypassing the station.
                peer.Send(message, message.Length, "127.0.0.1", 10000);
                // Each message must raise its own error within 2 seconds.
                Assert.True(errors.TryTake(out _, 2000));
            }
            // Neither bad message may produce a state.
            Assert.Empty(states);
        }

        [Fact]
        public void ReadWithoutStationTimesOut() {
            // With the station closed, nothing answers on 9999, so the read waits out the default
            // timeout and then throws.
            station.Dispose();

            Assert.Throws<ReplyTimeoutException>(() => communicator.ReadParameter(1));
        }

        [Fact]
        public async Task LateReplyIsNotTakenForTheNextRequest() {
            station.Dispose();
            // The test takes the station's port itself so that it can choose which replies to send
            // and in what order.
            using var peer = new UdpClient(new IPEndPoint(IPAddress.Loopback, 9999));
            var reading = Task.Run(() => communicator.ReadParameter(2));
            var sender = new IPEndPoint(IPAddress.Any, 0);
            // The request's index is read from bytes 2 to 5 of the frame.
            var index = BitConverter.ToUInt32(peer.Receive(ref sender), 2);
            // A stale reply is sent first, carrying index minus 1 and station 1. Then the right
            // reply follows. Because the index is unsigned, an index of 0 wraps to the largest
            // value, which still differs.
            foreach (var (replyIndex, stationNo) in new[] { (index - 1, (ushort)1), (index, (ushort)2) }) {
                var reply = IoTCommand.Format(CommandType.ReadParameterRe, replyIndex, new IoTParameter { StationNo = stationNo }.CurrentData);
                peer.Send(reply, reply.Length, sender);
            }
            // Getting station 2 shows that a reply whose index does not match the waiting request
            // is not taken for it.
            Assert.Equal(2, (await reading).StationNo);
        }

        [Fact]
        public void FailedSendLeavesNoCommandWaiting() {
            communicator.Disconnect();
            // After Disconnect, the send is expected to throw NullReferenceException.
            Assert.Throws<NullReferenceException>(() => communicator.ReadParameter(1));

            var unhandled = false;
            communicator.OnReplyUnhandledEvent += (sender, e) => unhandled = true;
            communicator.OnMessageReceived(IoTCommand.Format(CommandType.ReadParameterRe, 1, new IoTParameter().CurrentData));
            // A matching reply fed straight in must go unhandled. This shows the failed read left
            // no command waiting for an answer.
            Assert.True(unhandled);
        }

        private IoTState NextState() {
            // The test fails if no state arrives within 2 seconds.
            Assert.True(states.TryTake(out var state, 2000));
            return state;
        }
    }
}
