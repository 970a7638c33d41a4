/*
 * Holds the device parameter block as bindable properties and keeps them in step with a 36-byte
 * little-endian image in CurrentData. The byte constructor reads the fields in wire order. After
 * that, each change notification that reaches OnPropertyChanged rebuilds CurrentData through
 * GenerateData, which writes the same fields in the same order. The function-switch word is
 * mirrored into separate flag and signal-type properties; the split and merge steps write backing
 * fields directly so the two sides do not call each other in a loop. CompareDifferent uses the
 * byte image as a quick equality test before naming the differing properties.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Text;
using Utilities;

namespace IoTToolkit {
    public class IoTParameter : NotifyPropertyChanged {
        private ushort stationNo;
        /// <summary>
        /// 当前站点号
        /// </summary>
        public ushort StationNo {
            get => stationNo;
            set => SetProperty(ref stationNo, value);
        }

        private uint version;
        /// <summary>
        /// 版本号
        /// </summary>
        [CompareIgnore]
        public uint Version {
            get => version;
            set {
                SetProperty(ref version, value);
                VersionStr = string.Join(".", BitConverter.GetBytes(version));
            }
        }

        private string versionStr;
        /// <summary>
        /// 版本号
        /// </summary>
        [CompareIgnore]
        public string VersionStr {
            get => versionStr;
            set => SetProperty(ref versionStr, value);
        }

        private ushort speedFactor;
        /// <summary>
        /// 速度系数
        /// </summary>
        public ushort SpeedFactor {
            get => speedFactor;
            set {
                SetProperty(ref speedFactor, value);
            }
        }

        private MotorType motorType;
        /// <summary>
        /// 电机类型
        /// </summary>
        public MotorType MotorType {
            get => motorType;
            set => SetProperty(ref motorType, value);
        }


        private ushort motorModel;
        /// <summary>
        /// 电机型号
        /// </summary>
        public ushort MotorModel {
            get => motorModel;
            set => SetProperty(ref motorModel, value);
        }

        #region 功能选择拨码（2个字节）
        private FuncSelectSwitch funcSelectSwitch;
        /// <summary>
        /// 功能选择拨码 b0：1-自动调速功能开启 0-自动调速功能关闭
        /// </summary>
        public FuncSelectSwitch FuncSelectSwitch {
            get => funcSelectSwitch;
            set {
                SetProperty(ref funcSelectSwitch, value);
                // Split assigns the flag fields directly and only raises their notifications, so
                // Merge is not called back from here.
                SplitFuncSelectSwitch();
            }
        }

        private bool autoSpeed;
        /// <summary>
        /// 功能选择拨码 b0：1-自动调速功能开启 0-自动调速功能关闭
        /// </summary>
        [CompareIgnore]
        public bool AutoSpeed {
            get => autoSpeed;
            set {
                SetProperty(ref autoSpeed, value);
                MergeFuncSelectSwitch();
            }
        }

        private bool linkage;
        /// <summary>
        /// 功能选择拨码 b1：1-1号输入口联动光电功能 0-1号输入口原有功能
        /// </summary>
        [CompareIgnore]
        public bool Linkage {
            get => linkage;
            set {
                SetProperty(ref linkage, value);
                MergeFuncSelectSwitch();
            }
        }

        private bool blockDetection;
        /// <summary>
        /// 功能选择拨码 b2：1-堵转监测功能开启 0-堵转监测功能关闭
        /// </summary>
        [CompareIgnore]
        public bool BlockDetection {
            get => blockDetection;
            set {
                SetProperty(ref blockDetection, value);
                MergeFuncSelectSwitch();
            }
        }

        private FuncSelectSwitch linkageSignalType;
        /// <summary>
        /// 功能选择拨码 b5 b4 b3：
        /// 000=IO输入信号
        /// 001=1-3发控开关信号
        /// 010=2-3发1控开关信号
        /// 011=1-6发单控开关信号
        /// 其它=IO输入信号(默认)
        /// </summary>
        [CompareIgnore]
        public FuncSelectSwitch LinkageSignalType {
            get => linkageSignalType;
            set {
                SetProperty(ref linkageSignalType, value);
                MergeFuncSelectSwitch();
            }
        }

        /// <summary>
        /// Rebuilds the word from None, so any bits outside AutoSpeed, Linkage, BlockDetection and
        /// whatever LinkageSignalType holds are cleared whenever one of those four properties is
        /// set.
        /// </summary>
        private void MergeFuncSelectSwitch() {
            FuncSelectSwitch temp = FuncSelectSwitch.None;
            if (AutoSpeed)
                temp |= FuncSelectSwitch.AutoSpeed;
            if (Linkage)
                temp |= FuncSelectSwitch.Linkage;
            if (BlockDetection)
                temp |= FuncSelectSwitch.BlockDetection;
            temp |= LinkageSignalType;
            // The field is assigned rather than the property so that SplitFuncSelectSwitch does
            // not run and overwrite the parts just merged.
            funcSelectSwitch = temp;
            RaisePropertyChanged(nameof(FuncSelectSwitch));
        }

        private void SplitFuncSelectSwitch() {
            autoSpeed = FuncSelectSwitch.HasFlag(FuncSelectSwitch.AutoSpeed);
            RaisePropertyChanged(nameof(AutoSpeed));

            linkage = FuncSelectSwitch.HasFlag(FuncSelectSwitch.Linkage);
            RaisePropertyChanged(nameof(Linkage));

            blockDetection = FuncSelectSwitch.HasFlag(FuncSelectSwitch.BlockDetection);
            RaisePropertyChanged(nameof(BlockDetection));

            // The signal type is the switch word masked with LinkageSignal_IO, so its bits stay in
            // their original positions rather than being shifted down; Merge relies on that when
            // it ORs them back.
            linkageSignalType = (FuncSelectSwitch & FuncSelectSwitch.LinkageSignal_IO);
            RaisePropertyChanged(nameof(LinkageSignalType));
        }
        #endregion

        private ushort highSpeedTarget;
        /// <summary>
        /// 高速-目标转速 r/min
        /// </summary>
        public ushort HighSpeedTarget {
            get => highSpeedTarget;
            set => SetProperty(ref highSpeedTarget, value);
        }
        
        private ushort highSpeedFrequency;
        /// <summary>
        /// 高速-变频器频率 0.1Hz
        /// </summary>
        public ushort HighSpeedFrequency {
            get => highSpeedFrequency;
            set => SetProperty(ref highSpeedFrequency, value);
        }
        
        private ushort middleSpeedTarget;
        /// <summary>
        /// 中速-目标转速 r/min
        /// </summary>
        public ushort MiddleSpeedTarget {
            get => middleSpeedTarget;
            set => SetProperty(ref middleSpeedTarget, value);
        }
        
        private ushort middleSpeedFrequency;
        /// <summary>
        /// 中速-变频器频率 0.1Hz
        /// </summary>
        public ushort MiddleSpeedFrequency {
            get => middleSpeedFrequency;
            set => SetProperty(ref middleSpeedFrequency, value);
        }
        
        private ushort lowSpeedTarget;
        /// <summary>
        /// 低速-目标转速 r/min
        /// </summary>
        public ushort LowSpeedTarget {
            get => lowSpeedTarget;
            set => SetProperty(ref lowSpeedTarget, value);
        }
        
        private ushort lowSpeedFrequency;
        /// <summary>
        /// 低速-变频器频率 0.1Hz
        /// </summary>
        public ushort LowSpeedFrequency {
            get => lowSpeedFrequency;
            set => SetProperty(ref lowSpeedFrequency, value);
        }
        
        private ushort startDelayTime;
        /// <summary>
        /// 启动延时时间 (其它站)
        /// </summary>
        public ushort StartDelayTime {
            get => startDelayTime;
            set => SetProperty(ref startDelayTime, value);
        }
        
        private ushort stopDelayTime;
        /// <summary>
        /// 停止延时时间 ms
        /// </summary>
        public ushort StopDelayTime {
            get => stopDelayTime;
            set => SetProperty(ref stopDelayTime, value);
        }
        
        private ushort blockCheckTime;
        /// <summary>
        /// 堵转检测时间 * 2ms
        /// </summary>
        public ushort BlockCheckTime {
            get => blockCheckTime;
            set => SetProperty(ref blockCheckTime, value);
        }

        private ushort upStreamNo;
        /// <summary>
        /// 上游站点号
        /// </summary>
        public ushort UpStreamNo {
            get => upStreamNo;
            set => SetProperty(ref upStreamNo, value);
        }
        
        private ushort downStreamNo;
        /// <summary>
        /// 下游站点号
        /// </summary>
        public ushort DownStreamNo {
            get => downStreamNo;
            set => SetProperty(ref downStreamNo, value);
        }

        private byte[] currentData;
        /// <summary>
        /// 当前值字节数据
        /// </summary>
        [CompareIgnore]
        public byte[] CurrentData {
            // Built lazily only when no image exists yet; both constructors normally fill it
            // before the first read.
            get {
                if (currentData == null)
                    GenerateData();
                return currentData;
            }
            set {
                SetProperty(ref currentData, value);
                // Keeps the hex text in step with each new byte image.
                CurrentDataStr = StringUtility.BytesToHexStr(CurrentData, true);
            }
        }

        private string currentDataStr;
        /// <summary>
        /// 当前值的字符串
        /// </summary>
        [CompareIgnore]
        public string CurrentDataStr {
            get => currentDataStr;
            set => SetProperty(ref currentDataStr, value);
        }

        /// <summary>
        /// 参数的原始值
        /// </summary>
        [CompareIgnore]
        public byte[] RawData { get; set; }

        // 参与比较的参数属性
        private static readonly PropertyInfo[] PropertiesToCompare = typeof(IoTParameter)
            .GetProperties()
            .Where(pi => pi.GetCustomAttribute<CompareIgnoreAttribute>() == null)
            .ToArray();

        /// <summary>
        /// Generates the image from all-default fields, giving 36 zero bytes.
        /// </summary>
        public IoTParameter() {
            GenerateData();
        }

        public IoTParameter(byte[] content) {
            // CurrentData starts as the received bytes. Each property set below that raises a
            // change notification regenerates it from the fields, so afterwards it holds the 36
            // bytes rebuilt from the parsed values, without any extra input bytes. RawData keeps
            // the input as given. Input shorter than 36 bytes makes BinaryReader throw
            // EndOfStreamException.
            CurrentData = RawData = content;

            using (var ms = new System.IO.MemoryStream(content))
            using (var reader = new System.IO.BinaryReader(ms)) {
                StationNo = reader.ReadUInt16();    //当前站点号
                Version = reader.ReadUInt32();      //版本号
                SpeedFactor = reader.ReadUInt16();  //速度系数
                MotorType = (MotorType)reader.ReadUInt16();      //电机类型
                MotorModel = reader.ReadUInt16();   //电机型号
                FuncSelectSwitch = (FuncSelectSwitch)reader.ReadUInt16();//功能选择拨码

                HighSpeedTarget = reader.ReadUInt16();      //高速-目标转速 r/min
                HighSpeedFrequency = reader.ReadUInt16();   //高速-变频器频率 0.1Hz
                MiddleSpeedTarget = reader.ReadUInt16();    //中速-目标转速 r/min
                MiddleSpeedFrequency = reader.ReadUInt16(); //中速-变频器频率 0.1Hz
                LowSpeedTarget = reader.ReadUInt16();       //低速-目标转速 r/min
                LowSpeedFrequency = reader.ReadUInt16();    //低速-变频器频率 0.1Hz

                StartDelayTime = reader.ReadUInt16();       //启动延时时间 (其它站)
                StopDelayTime = reader.ReadUInt16();        //停止延时时间 ms
                BlockCheckTime = reader.ReadUInt16();       //堵转检测时间 * 2ms
                UpStreamNo = reader.ReadUInt16();           //上游站点号
                DownStreamNo = reader.ReadUInt16();         //下游站点号
            }
        }

        /// <summary>
        /// The compared set is every public property without CompareIgnore. It includes the switch
        /// word but not its split flags, so a flag change is reported once, as FuncSelectSwitch.
        /// </summary>
        public string[] CompareDifferent(IoTParameter other) {
            // Returns null when other is null or the byte images match. Otherwise it returns the
            // names of compared properties whose values differ; this can be an empty array when
            // only the Version bytes differ, because Version is excluded.
            if (other != null && !CurrentData.SequenceEqual(other.CurrentData))
                return PropertiesToCompare
                    .Where(pi => !object.Equals(pi.GetValue(this), pi.GetValue(other)))
                    .Select(pi => pi.Name)
                    .ToArray();
            return null;
        }

        private void GenerateData() {
            // Field order and widths here must match the byte constructor exactly, or a written
            // block would be read back shifted.
            using var ms = new System.IO.MemoryStream();
            using var writer = new System.IO.BinaryWriter(ms);
            writer.Write(StationNo);
            writer.Write(Version);
            writer.Write(SpeedFactor);
            writer.Write((ushort)MotorType);
            writer.Write(MotorModel);
            writer.Write((ushort)FuncSelectSwitch);
            writer.Write(HighSpeedTarget);
            writer.Write(HighSpeedFrequency);
            writer.Write(MiddleSpeedTarget);
            writer.Write(MiddleSpeedFrequency);
            writer.Write(LowSpeedTarget);
            writer.Write(LowSpeedFrequency);
            writer.Write(StartDelayTime);
            writer.Write(StopDelayTime);
            writer.Write(BlockCheckTime);
            writer.Write(UpStreamNo);
            writer.Write(DownStreamNo);
            CurrentData = ms.ToArray();
        }

        protected override void OnPropertyChanged(string propertyName) {
            base.OnPropertyChanged(propertyName);
            // Notifications for CurrentData and CurrentDataStr are skipped because GenerateData
            // itself sets them, which would otherwise recurse without end. Any other notification,
            // including those raised by Split and Merge, rebuilds the bytes.
            if (propertyName != nameof(CurrentData) && propertyName != nameof(CurrentDataStr))
                GenerateData();
        }



        [AttributeUsage(AttributeTargets.Property)]
        public class CompareIgnoreAttribute : Attribute {
            public bool Ignore { get; set; }
        }
    }
}
