using HandyControl.Controls;
using System;
using System.Windows;
using System.Windows.Threading;
using Utilities;
using Utilities.Converters;
using Utilities.Model;
using Utilities.Windows;

namespace IoTToolkit {
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application {
        public App() {
#if !DEBUG
            SimpleCommand.CommandUnhandledException += SimpleCommand_CommandUnhandledException;
            DispatcherUnhandledException += App_DispatcherUnhandledException;
#endif
            // 添加符合.NET规范的资源文件
            (EnumStringConverter.Default.ResourceManager as CascadingResourceManager)
                .Add(IoTToolkit.Properties.Resources.ResourceManager);
        }

        /// <summary>
        /// WPF用户界面线程中未处理的异常处理程序
        /// </summary>
        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e) {
            LogHelper.Exception(nameof(App_DispatcherUnhandledException), e.Exception);
            HandyControl.Controls.MessageBox.Show(MainWindow, string.Format("发生意外错误，程序即将退出：{0}", e.Exception), caption: "警告", icon: MessageBoxImage.Error);
        }

        /// <summary>
        /// 所有SimpleCommand命令的未处理异常处理程序
        /// </summary>
        private void SimpleCommand_CommandUnhandledException(object sender, UnhandledExceptionEventArgs e) {
            LogHelper.Exception(((SimpleCommand)sender).Name, (Exception)e.ExceptionObject);
            HandyControl.Controls.MessageBox.Show(MainWindow, ((SimpleCommand)sender).Name + "失败：" + ((Exception)e.ExceptionObject).Message, caption: "注意", icon: MessageBoxImage.Warning);
        }
    }
}
