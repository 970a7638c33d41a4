// Stand-in for the maker's Utilities library: a socket's addresses, kept under its own section.
namespace Utilities.Configs {
    public class SocketConfig : ConfigBase2 {
        public SocketConfig(string configFile, string sectionPath, bool loadXML) : base(configFile, sectionPath, loadXML) {
        }

        [ConfigItem(null, "Local IP address")]
        public string LocalIP {
            get => (string)GetValue();
            set => SetValue(value);
        }

        [ConfigItem(0, "Local port")]
        public int LocalPort {
            get => (int)GetValue();
            set => SetValue(value);
        }

        [ConfigItem(null, "Remote IP address")]
        public string RemoteIP {
            get => (string)GetValue();
            set => SetValue(value);
        }

        [ConfigItem(0, "Remote port")]
        public int RemotePort {
            get => (int)GetValue();
            set => SetValue(value);
        }
    }
}
