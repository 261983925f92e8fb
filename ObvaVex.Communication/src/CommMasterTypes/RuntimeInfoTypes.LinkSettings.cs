/*
 * Link-level settings: encapsulation kind, serial baud rate, data bits and transport type.
 * Baudrates and Bits hold each number both as the enum value and as a Description string, and they
 * are converted through DescriptionEnumConverter. CommMasterTypesExtensions.GetValue turns a Bits
 * value back into 7 or 8.
 */
using System.ComponentModel;

namespace ObvaVex.Communication.CommMasterTypes
{
	#region Enums
	/// <summary>
	/// Explicit values 0 to 3 fix each kind's number, whatever the member order.
	/// </summary>
	public enum CommEncapsulationTypes
	{
		Frames = 0,
		Modbus = 1,
		ModbusTcp = 2,
		None = 3
	}

	[TypeConverter(typeof(DescriptionEnumConverter))]
	public enum Baudrates
	{
		[Description("375000")]
		Baud_375000 = 375000,
		[Description("115200")]
		Baud_115200 = 115200,
		[Description("57600")]
		Baud_57600 = 57600,
		[Description("38400")]
		Baud_38400 = 38400,
		[Description("19200")]
		Baud_19200 = 19200,
		[Description("9600")]
		Baud_9600 = 9600,
		[Description("4800")]
		Baud_4800 = 4800,
		[Description("2400")]
		Baud_2400 = 2400,
		[Description("1200")]
		Baud_1200 = 1200,
	}
	
	[TypeConverter(typeof(DescriptionEnumConverter))]
	public enum Bits
	{
		[Description("7")]
		Bits_7 = 7,
		[Description("8")]
		Bits_8 = 8
	}
	
	public enum CommTypes
	{
		TcpIp,
		Serial,
		Bluetooth,
		Snapshot,
		GatewayModbus
	}
	#endregion
}
