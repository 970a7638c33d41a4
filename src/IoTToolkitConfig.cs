/*
 * Holds the toolkit's settings in an XML file: a socket sub-config under its own section, a reply
 * timeout and a state-clearing flag. The static constructor fixes the section path before any
 * instance exists. The instance constructor registers the socket sub-config before loading so it
 * gets filled too.
 */
using Utilities.Configs;

namespace IoTToolkit
{
	public class IoTToolkitConfig : ConfigBase2
	{
		static IoTToolkitConfig()
		{
			SectionPath = RootPath + "/IoTToolkitConfig";
			AutoCreateXmlFileIfNotExist = true;
		}
		public static readonly string SectionPath;
		

		public SocketConfig SocketConfig { get; set; }

		public IoTToolkitConfig(string configFile, bool loadXML = true) : base(configFile,false)
		{
			SocketConfig  = (SocketConfig)AddSubConfig(new SocketConfig(configFile, SectionPath, false));
			if (loadXML) Load();

			// Defaults apply after Load, so file values win; empty addresses and zero ports are
			// replaced.
			if (string.IsNullOrEmpty(SocketConfig.LocalIP))  SocketConfig.LocalIP  = "127.0.0.1";
			if (string.IsNullOrEmpty(SocketConfig.RemoteIP)) SocketConfig.RemoteIP = "127.0.0.1";
			if (SocketConfig.LocalPort  == 0)            SocketConfig.LocalPort  = 10000;
			if (SocketConfig.RemotePort == 0)            SocketConfig.RemotePort = 9999;
		}
		
		[ConfigItem(2000, "等待回复消息的默认超时时间")]
		public int DefaultTimeout
		{
			get => (int) GetValue();
			set => SetValue(value);
		}
		
		
		[ConfigItem(false,"收到新的状态反馈时，是否清空之前的状态")]
		public bool ClearPreviousState
		{
			get => (bool) GetValue();
			set => SetValue(value);
		}
	}
}
