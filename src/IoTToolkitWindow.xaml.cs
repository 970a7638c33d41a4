/*
 * Builds the view model, binds it as DataContext and gives it this window as View, the owner of
 * its message boxes; the title gets the assembly version appended.
 */
using IoTToolkit;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

using HandyControl.Controls;

namespace IoTToolkit
{
	/// <summary>
	/// IoTToolkitWindow.xaml 的交互逻辑
	/// </summary>
	public partial class IoTToolkitWindow : System.Windows.Window
	{
		public IoTToolkitVM ViewModel { get; set; }

		public IoTToolkitWindow()
		{
			InitializeComponent();

			ViewModel = new IoTToolkitVM();

			DataContext = ViewModel;

			ViewModel.View = this;

			Title += " " + Assembly.GetExecutingAssembly().GetName().Version.ToString();
		}
	}
}
