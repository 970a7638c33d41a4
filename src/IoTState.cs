/*
 * Parses a state feedback payload: a 2-byte item count followed by that many fixed-size station
 * records.
 */
using System;
using System.Linq;

namespace IoTToolkit {
    public class IoTState {
        public ushort MsgCnt { get; private set; }

        public IoTStateItem[] Items { get; private set; }

        public IoTState(byte[] content) {
            MsgCnt = BitConverter.ToUInt16(content, 0);
            int itemLen = IoTStateItem.Length;
            // With 3 items of 7 bytes the content needs at least 23 bytes; extra trailing bytes
            // are ignored.
            if (content.Length < 2 + MsgCnt * itemLen)
                throw new ArgumentException("State content length does not match item count", nameof(content));
            Items = new IoTStateItem[MsgCnt];
            for (int i = 0; i < MsgCnt; i++)
                Items[i] = new IoTStateItem(content.Skip(2 + i * itemLen).Take(itemLen).ToArray());
        }
    }
}
