/*
 * Runs a request and reply exchange with devices over UDP. SendCommand registers an outgoing
 * command in WaitingReplyCmds under its index, sends its frame and blocks on the command's reset
 * event. The receive callback validates each frame: a reply is matched to its waiting command by
 * index, stored as its Response, and the event is set; other frames are dispatched as events such
 * as StateReceived. Connect must run before any send, and indexes come from one locked counter so
 * concurrent senders get distinct keys until it wraps.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Utilities;
using Utilities.Configs;
using Utilities.Network;

namespace IoTToolkit {
    public class IoTCommunicator {
        public SocketConfig Config { get; set; }
        private UDPClient Client;
        protected WaitingReplyCmdDic WaitingReplyCmds = new WaitingReplyCmdDic();

        /// <summary>
        /// 默认超时 ms
        /// </summary>
        public int DefaultTimeout { get; set; } = 2000;

        #region Events
        public event EventHandler OnReplyUnhandledEvent;
        public event EventHandler<ErrorOccurredEventArgs> ErrorOccurred;

        public event EventHandler<StateReceivedEventArgs> StateReceived;
        #endregion

        public IoTCommunicator(SocketConfig config) {
            Config = config;
        }

        public void Connect() {
            // Any earlier client is dropped first, so calling Connect again replaces the
            // subscription rather than adding a second one.
            Disconnect();
            Client = new UDPClient(Config);
            Client.MessageReceived += Client_MessageReceived;
            Client.Connect();
        }
        public void Disconnect() {
            if (Client != null) {
                Client.Close();
                Client.MessageReceived -= Client_MessageReceived;
                Client = null;
            }
        }

        public IoTParameter ReadParameter(ushort stationNo) {
            // The reply content is parsed as the full parameter block. With the default
            // throwTimeout, a missing reply throws ReplyTimeoutException instead of reaching here
            // as null.
            var cmd = SendCommand(CommandType.ReadParameter, stationNo.GetBytes(true));
            return new IoTParameter(cmd.Content);
        }

        public IoTParameter WriteParameter(IoTParameter parameter) {
            // Sends the serialized CurrentData; the returned object is built from the reply
            // content, not from the argument.
            var cmd = SendCommand(CommandType.WriteParameter, parameter.CurrentData);
            return new IoTParameter(cmd.Content);
        }

        public void StartStop(bool start, SpeedType speedType) {
            // Content is two bytes: 1 for start or 0 for stop, then the speed type value. No reply
            // is awaited.
            SendCommandNoReply(CommandType.StartStop, new byte[] { (byte)(start ? 1 : 0), (byte)speedType });
        }

        public void Start(SpeedType speedType) {
            StartStop(true, speedType);
        }
        public void Stop() {
            StartStop(false, SpeedType.Low);
        }
        #region Message
        private void Client_MessageReceived(object sender, SocketMessageEventArgs e) {
            OnMessageReceived(e.Data);
        }

        public void OnMessageReceived(byte[] frameData) {
            // Invalid frames are reported through ErrorOccurred rather than thrown. The checksum
            // is not tested here because checkXOR is left false.
            if (!IoTCommand.GetIsValid(frameData))
                RaiseErrorOccurred("Message not valid");
            else {
                var command = new IoTCommand(frameData);
                if (command.IsReply)
                    OnReplyReceived(command);
                else {
                    // Failures while handling a non-reply command, such as a state payload too
                    // short for its item count, are caught and reported with the command attached.
                    try {
                        OnCommandReceived(command);
                    }
                    catch (Exception ex) {
                        RaiseErrorOccurred(nameof(OnCommandReceived), ex, command);
                    }
                }
            }
        }

        protected virtual void OnReplyReceived(IoTCommand command) {
            // Under the dictionary's lock, so that a timed-out command is not disposed while it is set
            lock (WaitingReplyCmds.DicLocker) {
                // A reply whose index is not registered, for example one arriving after its sender
                // timed out and removed it, raises OnReplyUnhandledEvent with null event args.
                WaitingReplyCmds.TryGetValue(command.Index, out var wait);
                if (wait != null) {
                    wait.Response = command;
                    wait.WaitReplyHandle.Set();
                }
                else {
                    OnReplyUnhandledEvent?.Invoke(this, null);
                }
            }
        }

        protected void OnCommandReceived(IoTCommand command) {
            // Only StateFeedback is handled; other non-reply types are ignored.
            switch (command.Type) {
                case CommandType.StateFeedback: {
                        StateReceived?.Invoke(this, new StateReceivedEventArgs(new IoTState(command.Content)));
                        break;
                    }
            }
        }

        protected IoTCommand SendCommand(CommandType type, byte[] data = null, int retryTimes = 1,
            int? timeout = null, bool throwTimeout = true) {
            var cmd = new IoTCommand(type, GetNextIndex(), data);
            return SendCommand(cmd, retryTimes, timeout, throwTimeout);
        }

        protected IoTCommand SendCommand(IoTCommand command, int retryTimes = 1,
            int? timeout = null, bool throwTimeout = true) {
            // The command is registered before sending so a quick reply finds its waiter. A
            // duplicate index makes Add throw before anything is sent.
            WaitingReplyCmds.Add(command.Index, command);
            bool ret = false;
            IoTCommand result = null;
            try {
                // Each attempt resends the same frame with the same index and waits up to timeout
                // ms (DefaultTimeout, 2000, when null). A retryTimes of 0 sends nothing and ends
                // as a timeout.
                for (int i = 0; i < retryTimes; ++i) {
                    SendMessage(command.FrameData);
                    ret = command.WaitReplyHandle.WaitOne(timeout ?? DefaultTimeout);
                    if (ret) {
                        result = command.Response;
                        break;
                    }
                }
            }
            finally {
                // This runs even when sending throws, so on every path the entry is removed and
                // its handle disposed. A later reply for this index then goes to
                // OnReplyUnhandledEvent.
                WaitingReplyCmds.RemoveAndDispose(command.Index);
            }
            // The timeout exception is raised only after cleanup; with throwTimeout false the
            // caller gets null.
            if (!ret && throwTimeout)
                throw new ReplyTimeoutException();
            return result;
        }

        public IoTCommand SendCommandNoReply(CommandType cmd, byte[] data = null) {
            return SendCommandNoReply(cmd, GetNextIndex(), data);
        }

        private IoTCommand SendCommandNoReply(CommandType cmd, uint index, byte[] data) {
            var command = new IoTCommand(cmd, index, data);
            SendMessage(command.FrameData);
            return command;
        }

        protected void SendMessage(byte[] msg) {
            Client.Send(msg);
        }

        #endregion

        protected void RaiseErrorOccurred(string message, Exception exception = null, IoTCommand command = null) {
            ErrorOccurred?.Invoke(this, new ErrorOccurredEventArgs(message, exception, command));
        }

        #region Index
        private object indexLock = new object();
        private uint index = 0;
        /// <summary>
        /// The first index is 1; after uint.MaxValue the unchecked increment wraps to 0.
        /// </summary>
        protected uint GetNextIndex() {
            lock (indexLock) {
                index++;
                return index;
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing) {
            if (!disposedValue) {
                if (disposing) {
                    Disconnect();

                    // Keys are copied to a list because RemoveAndDispose changes the dictionary
                    // during the loop.
                    foreach (var index in WaitingReplyCmds.Keys.ToList())
                        WaitingReplyCmds.RemoveAndDispose(index);
                }

                disposedValue = true;
            }
        }
        private bool disposedValue = false;
        public void Dispose() {
            Dispose(true);
        }
        #endregion
    }
    /// <summary>
    /// Holds the commands awaiting replies, keyed by index, with its redeclared members guarded by
    /// DicLocker. Inherited members such as TryGetValue and Keys do not take the lock, which is why
    /// OnReplyReceived takes DicLocker itself.
    /// </summary>
    public class WaitingReplyCmdDic : Dictionary<uint, IoTCommand> {
        internal object DicLocker = new object();

        /// <summary>
        /// 最大缓存数量
        /// </summary>
        public int MaxCapacity { get; set; } = 1000;
        /// <summary>
        /// 缓存最大的生存时间
        /// </summary>
        public int MaxLifeTimeMs { get; set; } = 300000;

        public new IoTCommand this[uint key] {
            get {
                lock (DicLocker)
                    return base[key];
            }
            set {
                lock (DicLocker)
                    base[key] = value;
            }
        }

        public new void Add(uint key, IoTCommand value) {
            lock (DicLocker) {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                base.Add(key, value);

                // The purge runs only once the count reaches MaxCapacity (1000). It then removes
                // only entries older than MaxLifeTimeMs (300000 ms, five minutes), so younger
                // entries stay even above the limit.
                if (Count >= MaxCapacity)
                    TryRemoveExpiredCmd();
            }
        }

        private void TryRemoveExpiredCmd() {
            var now = DateTime.Now;
            var list = new List<uint>();
            // Keys are collected first because removing while enumerating would break the
            // enumerator. RemoveAndDispose re-enters DicLocker, which this thread already holds,
            // and Monitor locks allow that.
            foreach (var kvp in this) {
                if ((now - kvp.Value.CreateTime).TotalMilliseconds > MaxLifeTimeMs)
                    list.Add(kvp.Key);
            }
            list.ForEach(key => RemoveAndDispose(key));
        }
        public void RemoveAndDispose(uint key) {
            lock (DicLocker) {
                // Unknown keys are ignored, so removing the same index twice does nothing the
                // second time.
                if (TryGetValue(key, out var command)) {
                    base.Remove(key);
                    command.WaitReplyHandle.Dispose();
                }
            }
        }

        public new bool ContainsKey(uint key) {
            lock (DicLocker) {
                return base.ContainsKey(key);
            }
        }
    }
    public class ReplyTimeoutException : Exception {
        public ReplyTimeoutException() : base("等待回复超时") {

        }
        public ReplyTimeoutException(string message) : base(message) {

        }
    }

    public class ErrorOccurredEventArgs : EventArgs {
        public string Message { get; set; }
        public IoTCommand Command { get; set; }
        public Exception Exception { get; set; }

        public ErrorOccurredEventArgs(string message, Exception exception, IoTCommand command) {
            Message = message;
            Exception = exception;
            Command = command;
        }
    }

    public class StateReceivedEventArgs : EventArgs {
        public IoTState State { get; private set; }

        public StateReceivedEventArgs(IoTState state) {
            State = state;
        }
    }
}
