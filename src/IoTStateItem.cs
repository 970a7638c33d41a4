/*
 * Holds one station's live status as bindable properties, parsed from a 7-byte record. The record
 * is the station, status and alarm bytes, then current speed and inverter frequency as
 * little-endian 16-bit values.
 */
using System.IO;
using Utilities;

namespace IoTToolkit {
    public class IoTStateItem : NotifyPropertyChanged {
        public static readonly int Length = 7;

        private byte stationNo;
        public byte StationNo {
            get => stationNo;
            set => SetProperty(ref stationNo, value);
        }

        private byte status;
        public byte Status {
            get => status;
            set => SetProperty(ref status, value);
        }

        private IoTAlarm alarm;
        public IoTAlarm Alarm {
            get => alarm;
            set => SetProperty(ref alarm, value);
        }

        private ushort curSpeed;
        public ushort CurSpeed {
            get => curSpeed;
            set => SetProperty(ref curSpeed, value);
        }

        private ushort inverterHz;
        public ushort InverterHz {
            get => inverterHz;
            set => SetProperty(ref inverterHz, value);
        }

        public IoTStateItem() {

        }

        /// <summary>
        /// A record shorter than 7 bytes makes BinaryReader throw EndOfStreamException.
        /// </summary>
        public IoTStateItem(byte[] content) {
            using var ms = new MemoryStream(content);
            using var reader = new BinaryReader(ms);
            StationNo = reader.ReadByte();
            Status = reader.ReadByte();
            Alarm = (IoTAlarm)reader.ReadByte();
            CurSpeed = reader.ReadUInt16();
            InverterHz = reader.ReadUInt16();
        }

        /// <summary>
        /// Copies every value except StationNo, so an existing item for the same station is
        /// refreshed in place and raises change notifications.
        /// </summary>
        public void Update(IoTStateItem item) {
            Status = item.Status;
            Alarm = item.Alarm;
            CurSpeed = item.CurSpeed;
            InverterHz = item.InverterHz;
        }
    }
}
