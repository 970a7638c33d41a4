/*
 * Defines the conveyor protocol's enumerations: motor types, command codes, function-switch bits,
 * speed levels and alarm flags.
 */
using System;

namespace IoTToolkit
{
	/// <summary>
	/// 输送机数据定义
	/// </summary>
	public enum MotorType
	{
		Converter = 0,      //变频器
		Servo     = 1,      //伺服
	}

	public enum CommandType : ushort
	{
		ReadParameter         = 5635,       //0x1603
		/// <summary>
		/// Each reply code is its request code with 0x8000 set, e.g. 0x1603 becomes 0x9603.
		/// </summary>
		ReadParameterRe       = 38403,      //0x9603
		WriteParameter        = 5636,       //0x1604
		WriteParameterRe      = 38404,      //0x9604
		StartStop             = 5648,       //0x1610
		StateFeedback         = 5633,       //0x1601
	}
	/// <summary>
	/// 输送机功能控制字，bit0：自动调速，bit1：联动，bit2：阻挡检测，bit3：使用输入信号作为联动信号
	/// </summary>
	[Flags]
	public enum FuncSelectSwitch : ushort
	{
		None = 0,
		AutoSpeed = 0x01,
		Linkage = 0x02,
		BlockDetection = 0x04,
		/// <summary>
		/// Equals None: bit 3 clear selects CAN linkage, while LinkageSignal_IO sets it to use the
		/// input signal.
		/// </summary>
		LinkageSignal_CAN = FuncSelectSwitch.None,
		LinkageSignal_IO = 0x08,
	}

	public enum SpeedType
	{
		Low = 0,
		Middle = 1,
		High = 2
	}

	//报警信息
	[Flags]
	public enum IoTAlarm
	{
		Normal               = 0,
		MotorFault           = 0x01,       //电机故障
		Blocked              = 0x02,       //检测到有异物阻挡
		CommunicationFailure = 0x04,
		
	}
}
