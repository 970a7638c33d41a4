/*
 * Drives the toolkit window: it owns the config, a communicator built from its socket settings,
 * the parameter being edited and a list of per-station states. Connect discards any previous
 * communicator, builds a new one, subscribes to its error and state events, copies the timeout and
 * then connects. Disconnect reverses this, and it also runs when the window closes, before the
 * config is saved. Every command except Connect is enabled only while Connected is true. Changes
 * to the bound state collection go through the Dispatcher because they come from the
 * communicator's event.
 */
using HandyControl.Controls;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Utilities;

using Utilities.Configs;
using Utilities.Windows;

namespace IoTToolkit
{
	public class IoTToolkitVM : CommonViewModel
	{
		private IoTParameter currentParam;
		private bool connected;

		public IoTParameter CurrentParam
		{
			get => currentParam; set => SetProperty(ref currentParam, value);
		}

		public bool Connected
		{
			get => connected;
			set => SetProperty(ref connected, value);
		}

		public IoTToolkitConfig Config { get; set; }
		public IoTCommunicator Communicator { get; set; }
		public ObservableCollection<IoTStateItem> StateItems { get; } = new ObservableCollection<IoTStateItem>();

		public IoTToolkitVM()
		{
			Config         = new IoTToolkitConfig("./IoTToolkitConfig.xml");
			CurrentParam   = new IoTParameter();
		}

		protected override void OnWindowClosed()
		{
			base.OnWindowClosed();
			DisconnectCmdEx();
			Config.Save();
		}

		private void Communicator_ErrorOccurred(object sender, ErrorOccurredEventArgs e)
		{
			LogHelper.Exception("Communicator_ErrorOccurred", e.Exception);
			// Raised on the receive thread; the message box belongs to the window's thread
			Dispatcher.Invoke(() => HandyControl.Controls.MessageBox.Show((System.Windows.Window) View,
				$"接收数据时发生错误：{e.Message}：{e.Exception}", "注意", System.Windows.MessageBoxButton.OK,
				System.Windows.MessageBoxImage.Warning));
		}

		private void Communicator_StateReceived(object sender, StateReceivedEventArgs e)
		{
			// With the flag set, the whole list is replaced by the newest feedback; otherwise
			// feedback is merged by station number.
			if (Config.ClearPreviousState)
			{
				Dispatcher.Invoke(() =>
				{
					StateItems.Clear();
					foreach (var stateItem in e.State.Items) 
						StateItems.Add(stateItem);
				});
			}
			else
			{
				foreach (var item in e.State.Items)
				{
					// Matching on StationNo keeps one row per station: feedback for station 3
					// updates the existing station-3 row in place, and only unseen stations are
					// appended.
					var existing = StateItems.FirstOrDefault(x => x.StationNo == item.StationNo);
					if (existing!=null)
						existing.Update(item);
					else
						Dispatcher.Invoke(() => StateItems.Add(item));
				}
			}
		}
		
		public virtual SimpleCommand ConnectCmd
		{
			get
			{
				if (_ConnectCmd == null)
				{
					// The getter creates the command lazily on first access; its predicate
					// disables Connect while a connection is open.
					_ConnectCmd = new SimpleCommand(ConnectCmdEx, () => !Connected, "连接IOT");
				}
				return _ConnectCmd;
			}
		}

		SimpleCommand _ConnectCmd;

		public virtual void ConnectCmdEx()
		{
			// Disconnecting first means a repeated connect never leaves an earlier communicator
			// subscribed to these handlers.
			DisconnectCmdEx();
			Communicator               = new IoTCommunicator(Config.SocketConfig);
			Communicator.ErrorOccurred += Communicator_ErrorOccurred;
			Communicator.StateReceived += Communicator_StateReceived;
			Communicator.DefaultTimeout = Config.DefaultTimeout;
			Communicator.Connect();
			Connected = true;
		}

		public virtual SimpleCommand DisconnectCmd
		{
			get
			{
				if (_DisconnectCmd == null)
				{
					_DisconnectCmd = new SimpleCommand(DisconnectCmdEx, () => Connected, "断开连接");
				}
				return _DisconnectCmd;
			}
		}

		SimpleCommand _DisconnectCmd;

		/// <summary>
		/// This can be called when no connection exists: with no communicator it only clears
		/// Connected, which is why window closing can always call it.
		/// </summary>
		public virtual void DisconnectCmdEx()
		{
			if (Communicator != null)
			{
				Communicator.Disconnect();
				// Detaching the handlers means the discarded communicator can no longer update
				// this view model or show its error box.
				Communicator.ErrorOccurred -= Communicator_ErrorOccurred;
				Communicator.StateReceived -= Communicator_StateReceived;
				Communicator               =  null;
			}
			Connected = false;
		}

		public virtual SimpleCommand WriteParameterCmd
		{
			get
			{
				if (_WriteParameterCmd == null)
				{
					_WriteParameterCmd = new SimpleCommand(WriteParameterCmdEx, () => Connected, "写入参数");
				}
				return _WriteParameterCmd;
			}
		}

		SimpleCommand _WriteParameterCmd;

		public virtual void WriteParameterCmdEx()
		{
			// The device echoes the parameter it stored; any field that differs from what was sent
			// throws, naming the fields and listing both configurations, and CurrentParam keeps
			// the edited values.
			var re = Communicator.WriteParameter(CurrentParam);
			var diff = re.CompareDifferent(CurrentParam);
			if (diff!=null && diff.Length>0)
				throw new Exception($"返回的参数与写入的不一致，参数名：{string.Join(", ", diff)}\n写入的配置：{CurrentParam.CurrentDataStr}\n返回的配置：{re.CurrentDataStr}");
			HandyControl.Controls.MessageBox.Show((System.Windows.Window)View, "写入参数成功", "提示", System.Windows.MessageBoxButton.OK,
				System.Windows.MessageBoxImage.Information);
			// Only after a matching echo is the edited object replaced by the returned one.
			CurrentParam = re;
		}

		public virtual SimpleCommand ReadParameterCmd
		{
			get
			{
				if (_ReadParameterCmd == null)
				{
					_ReadParameterCmd = new SimpleCommand(ReadParameterCmdEx, () => Connected, "读取参数");
				}
				return _ReadParameterCmd;
			}
		}

		SimpleCommand _ReadParameterCmd;

		public virtual void ReadParameterCmdEx()
		{
			// A station mismatch only warns; the returned parameter replaces CurrentParam either
			// way, so the displayed station number follows the reply.
			var re = Communicator.ReadParameter(CurrentParam.StationNo);
			if (re.StationNo!=CurrentParam.StationNo) 
				HandyControl.Controls.MessageBox.Show((System.Windows.Window) View,
					$"欲读取的站号（{CurrentParam.StationNo}）与返回的站号（{re.StationNo}）不一致", "注意",
					System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
			CurrentParam = re;
		}

		public virtual SimpleCommand StartConveyorLSCmd
		{
			get
			{
				if (_StartConveyorLSCmd == null)
				{
					_StartConveyorLSCmd = new SimpleCommand(StartConveyorLSCmdEx, () => Connected, "低速启动");
				}
				return _StartConveyorLSCmd;
			}
		}

		SimpleCommand _StartConveyorLSCmd;

		public virtual void StartConveyorLSCmdEx()
		{
			// The three start commands differ only in the SpeedType they pass.
			Communicator.Start(SpeedType.Low);
		}

		public virtual SimpleCommand StartConveyorMSCmd
		{
			get
			{
				if (_StartConveyorMSCmd == null)
				{
					_StartConveyorMSCmd = new SimpleCommand(StartConveyorMSCmdEx, () => Connected, "中速启动");
				}
				return _StartConveyorMSCmd;
			}
		}

		SimpleCommand _StartConveyorMSCmd;

		public virtual void StartConveyorMSCmdEx()
		{
			Communicator.Start(SpeedType.Middle);
		}

		public virtual SimpleCommand StartConveyorHSCmd
		{
			get
			{
				if (_StartConveyorHSCmd == null)
				{
					_StartConveyorHSCmd = new SimpleCommand(StartConveyorHSCmdEx, () => Connected, "高速启动");
				}
				return _StartConveyorHSCmd;
			}
		}

		SimpleCommand _StartConveyorHSCmd;

		public virtual void StartConveyorHSCmdEx()
		{
			Communicator.Start(SpeedType.High);
		}

		public virtual SimpleCommand StopConveyorCmd
		{
			get
			{
				if (_StopConveyorCmd == null)
				{
					_StopConveyorCmd = new SimpleCommand(StopConveyorCmdEx, () => Connected, "停止");
				}
				return _StopConveyorCmd;
			}
		}

		SimpleCommand _StopConveyorCmd;

		public virtual void StopConveyorCmdEx()
		{
			Communicator.Stop();
		}
	}
}
