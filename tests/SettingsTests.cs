/*
 * Loads settings from a file that does not exist yet and expects the default socket addresses,
 * timeout and flag. It then saves changed values and loads them into a new instance. The socket
 * section is checked too, since it is saved and loaded along with the main settings.
 */
using System;
using System.IO;
using Xunit;

namespace IoTToolkit.Tests {
    public class SettingsTests {
        [Fact]
        public void FreshFileGivesDefaultsAndSavedValuesComeBack() {
            // A new GUID name means that no earlier file can supply values, so the defaults are
            // what get checked.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            try {
                var config = new IoTToolkitConfig(file);
                Assert.Equal("127.0.0.1", config.SocketConfig.LocalIP);
                Assert.Equal("127.0.0.1", config.SocketConfig.RemoteIP);
                Assert.Equal(10000, config.SocketConfig.LocalPort);
                Assert.Equal(9999, config.SocketConfig.RemotePort);
                Assert.Equal(2000, config.DefaultTimeout);
                Assert.False(config.ClearPreviousState);

                config.DefaultTimeout = 500;
                config.ClearPreviousState = true;
                config.SocketConfig.RemotePort = 9000;
                config.Save();

                var loaded = new IoTToolkitConfig(file);
                Assert.Equal(500, loaded.DefaultTimeout);
                Assert.True(loaded.ClearPreviousState);
                Assert.Equal(9000, loaded.SocketConfig.RemotePort);
                // LocalPort was never set, yet it still reads back as its default after the save
                // and load.
                Assert.Equal(10000, loaded.SocketConfig.LocalPort);
            }
            finally {
                File.Delete(file);
            }
        }
    }
}
