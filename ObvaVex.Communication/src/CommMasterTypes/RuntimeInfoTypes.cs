using System;

namespace ObvaVex.Communication.CommMasterTypes
{
	#region Enums

	/// <summary>
	/// If cold, reset the whole memory and download the application from scratch, losing all variables (using simulation I/O or not)
	/// If warm, just apply repeatable operations to application, keeping only variables in RETAIN area and using the download application (using simulation I/O or not)
	/// If download, force getting application from the IDE
	/// </summary>
	public enum AppStartMode : Int32
	{
		Cold,
		Warm,
		Download
	}

	[Flags]
	public enum RuntimeFlags : UInt32
	{
		// Bit0 - Notifies the operator system that the execution of an application has been stopped
		StopPending = 0x00000001,
		// Bit 1 - Disables automatic breakpoints in this task.
		NoBreak = 0x00000002,
		// Bit 2 - Disables the Profiler of this task.
		NoProfiler = 0x00000004,
		// Bit 3 - Disables the Code Coverage of this task.
		NoCoverage = 0x00000008,
		// Bit 4 - Sleeping default flag
		Sleep = 0x00000010,
		// Bit 5 - Online chanes default flag
		OnLineChanges = 0x00000020,
		// Bit 6 - Init default flag
		Init = 0x00000040,
		// Bit 7 - Cold (1)/Warm (0) Start
		WarmColdStart = 0x00000080,
	}

	[Flags]
	public enum ControllerFeatures : UInt16
	{
		ControllerCanGetInfo = 0x0001,
		ControllerCanGetTaskInfo = 0x0002,
		ControllerCanGetStatus = 0x0004,
		ControllerCanWatch = 0x0008,
		ControllerCanSetValues = 0x0010,
		ControllerCanDebug = 0x0020,
		ControllerCanDownload = 0x0040,
		ControllerCanUpload = 0x0080,
		ControllerCanAlterSecurity = 0x0100,
		ControllerCanProfile = 0x0200,

		ControllerIsGod = 0xFFFF,                        // Everything is available

		ControllerIsCommissioning = 0x001F,            // ConnectionInfo | Info | Status | Watch | SetValues, no room for stuff like BPs, debugging, profiling and file upload/download
		ControllerIsDebugger = 0x003F,                 // Commissioning | Debugging
		ControllerIsDownloader = 0x0041,               // ConnectionInfo | Download, but can not upload.

		SToneIDE = 0xFFFF,
		SToneMobile = ControllerIsCommissioning | ControllerCanDownload,
		Spark = ControllerIsCommissioning | ControllerCanDownload,

		ApplicaDesktop = ControllerIsCommissioning,
	}

	public enum ExtraInfos
	{
		MaxSerialSpeedSupported
	}

	public enum ExtraInfoStatus
	{
		Available,
		NotAvailable,      // Supported, but failed to get the info (not downloaded?)
		NotSupported,       // Not supported
		NotReady,          // Supported, but the info is not ready yet
		Success = Available  // The info is available
	}

	[Flags]
	public enum DevFlags : UInt32
	{
		ConnectionSecurityEnabled           = 0x00000001u,
		BinarySecurityEnabled               = 0x00000002u,
		ConnectionSecurityChangeDisabled    = 0x00000004u,
		BinarySecurityChangeDisabled        = 0x00000008u
	}

	[Flags]
	public enum SemaphoreIds : UInt32
	{
		Download = 0x00000001u,
		ApplyCfg = 0x00000004u,
	}
	[Flags]
	public enum EventIds : UInt32
	{
		Download = 0x00000001u,
		Connection = 0x00000002u,
		ApplyCfg = 0x00000004u,
	}

	public enum SemaphoreStates
	{
		Allowed,
		Wait,
		Denied
	}

	public enum PasswordType
	{
		Binary,
		Connection
	}

	public enum TaskStatus : byte
	{
		Undefined = 0xFE,
		Error = 0xFF,
		OnCreation = 0x00,
		Stopped = 0x01,
		Running = 0x02,
		RunningStep = 0x03,
		RunningStepOver = 0x04,
		RunningStepOut = 0x05,
		Break = 0x06,
		Deleted = 0x07,
		Waiting = 0x08,
		Resumed = 0x10
	}

	public enum UploadTypes : UInt16
	{
		App = 1,
		Snapshot = 2,
		AppBlock = 3
	}
	#endregion
}
