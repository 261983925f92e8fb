using System;
using System.Collections.Generic;
using ObvaVex.Components.Services;
using ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Communication
{

	#region Enums

	public enum CommCmdPriority
	{
		Lowest = 0,     // RT operations
		BelowNormal = 10, // RT operations from GUI (watch window)
		Normal = 20,    // NETX connection
		AboveNormal = 30, // monitoring
		Highest = 40,   // breakpoints and steppings
	}

	public enum Err
	{
		Ok,
		UnknownError,

		//Ser485
		Ser485_NotConnected,
		Ser485_ConnectIO,
		Ser485_ConnectInvalidArgs,
		Ser485_ConnectAuthorization,
		Ser485_ConnectNotSupported,
		Ser485_ConnectInvalidOp,
		Ser485_Send,
		Ser485_ReceivedNoBytes,
		Ser485_Receive,
		Ser485_ReceiveTimeout,
		Ser485_SendTimeout,
		Ser485_AlreadyOpened,

		//Tcp
		Tcp_NotConnected,
		Tcp_Connect,
		Tcp_ConnectTimeout,
		Tcp_Send,
		Tcp_SentNoBytes,
		Tcp_Receive,
		Tcp_ReceiveTimeout,
		Tcp_SendTimeout,
		Tcp_DropByHost,

		// Bluetooth
		Bluetooth_Auth,
		Bluetooth_Connect,
		Bluetooth_Disconnect,
		Bluetooth_NotConnected,
		Bluetooth_Send,
		Bluetooth_Receive,
		Bluetooth_DeviceNotFound,
		Bluetooth_ServiceNotFound,
		Bluetooth_CharacteristicsNotFound,
		Bluetooth_NotPaired,

		//GeneriCIO
		GeneriCIO_NotConnected,
		GeneriCIO_NoDelegates,
		GeneriCIO_InitFail,
		GeneriCIO_OpenFail,
		GeneriCIO_Send,
		GeneriCIO_Receive,

		// Layer Modbus
		LayerModbus_CrcNotMatch,
		LayerModbus_NodeNotMatch,
		LayerModbus_FuncIdNotMatch,

		// Layer 2ndLevel
		Layer2ndLevel_AbortReceived,
		Layer2ndLevel_InvalidAckType,
		Layer2ndLevel_InvalidResponse,
		Layer2ndLevel_InvalidMsgLen,
		Layer2ndLevel_UnknownResponseType,
		Layer2ndLevel_ReceiveBufferTooSmall,
		Layer2ndLevel_SequenceIdNotMatch,
		Layer2ndLevel_TargetVersionNotMatch,

		//Protocol
		/// <summary>
		/// Returned when a command is sent to a library that doesn't recognize it
		/// </summary>
		Protocol_VersionError,
		/// <summary>
		/// General timeout when executing a command (timeout is usually more than 60 seconds)
		/// </summary>
		Protocol_ExeCmdTimeout,
		/// <summary>
		/// General error when executing a command
		/// </summary>
		Protocol_ExeCmdError,
		/// <summary>
		/// Exceeded the max number of bytes that this library can support when building a NETX request
		/// </summary>
		Protocol_ExceededSendingMaxDataLength,
		/// <summary>
		/// Exceeded the max number of bytes that this library can support when parsing a NETX anwser
		/// </summary>
		Protocol_ExceededReceivingMaxDataLength,
		/// <summary>
		/// This library recognized the received anwser as a NETX response but the RT engine is not running
		/// </summary>
		Protocol_EngineNotRunning,

		//Master
		/// <summary>
		/// Trying to use communicationMaster but it's not connected to the target (getting DevInfo for example)
		/// </summary>
		Master_NotConnected,
		Master_NotAvailable,
		Master_NoDataAvailable,
		Master_ProfilingOutOfMemory,
		Master_StartProfilingError,
		Master_StopProfilingError,
		Master_ExeCmdError,
		Master_ExeCmdTimeout,
		Master_UnmatchedTaskCount,
		Master_PouEntryPointInvalid,
		Master_ProfilingError,
		Master_UserAbort,
		Master_SemaphoreNotFound,
		Master_SnapshotSignatureNotValid,
		Master_SnapshotVersionNotValid,
		/// <summary>
		/// Trying to send a password but in GetDevInfo the Target returned 0 as Password.Length. 
		/// Either send a password of size 0, or complete the packet with a 0
		/// </summary>
		Master_PasswordLengthMismatch,
		Master_OldPasswordWrong,
		Master_ConnectionPasswordWrong,
		Master_IncompatibilityMajor,
		Master_IncompatibilityMinor,
		Master_IncompatibilityCpu64Bit,
		Master_SetRTOptionExceedDeviceMessageBuffer,
		Master_GetRTOptionExceedDeviceMessageBuffer,
		Master_ExtraInfoNotAvailable,
		Master_AppBlockNotFound,
		Master_TransportOrEncapsulationNotSupported,
		Master_MemoryInfoIsInvalid,
		Master_UnableInitMemAreas,
		Master_MemAreasExceedCapability,
		Master_UnableSetMemoryAreas,
		Master_UnableSetMemoryAreasMismatch,
		Master_GenericError,

		// Memory
		Memory_CannotRemove,
		Memory_CannotAdd,
		Memory_CannotStopEngine,
		Memory_SectionNotFound,
		Memory_UnableSetMemoryAreasNotEnoughMemory,

		// Target
		Target_FileNotFound,
		Target_CantReadFile,
		Target_OutOfMemory,
		Target_InvalidFileFormat,
		Target_UnknownContainerBlock,
		Target_BeginBlockError,
		Target_UnknownVersion,
		Target_ClearBlockError,
		Target_ConfigBlockError,
		Target_CodeBlockError,
		Target_IllegalInstruction,
		Target_UnsupportedType,
		Target_IndexOutOfBounds,
		Target_ErrorDeletingTasks,
		Target_ErrorWritingFlash,
		Target_OnlineChangesInvalidCmd,
		Target_OnlineChangesCantStopTasks,
		Target_InvalidStringLen,
		Target_DivByZero,
		Target_NegativeSquareRoot,
		Target_ZeroNegativeLogarithm,
		Target_UnableToWriteFile,
		Target_DownloadIncompleted,
		Target_UnbalancedRetStack,
		Target_UnbalancedEvStack,
		Target_CorruptedEvStack,
		Target_CorruptedRetStack,
		Target_InvalidSysCall,
		Target_UnbalancedLocalStack,
		Target_StringInvalidPos,
		Target_TaskExceedDeadline,
		Target_AssertFail,
		Target_AppForceColdStart,
		Target_BlockNotFound,
		Target_SystemOverloadedError,
		Target_NeverEndingLoop,
		Target_UnknownVMOption,
		Target_InvalidVMOption,
		Target_NullReference,
		Target_InitTaskFailed,
		Target_ProfilingInclusive,
		Target_NullPointer,
		Target_WrongPassword,
		Target_PasswordLengthWrong,
		Target_ChangePasswordDenied,
		Target_NeedBinarySecurity,
		Target_NeedConnectSecurity,
		Target_Syscall_Error,
		Target_Invalid_Param,
		Target_OpNotAllowed,
		Target_RetainWrittenTooOften,
		Target_SubRangeOutOfRange,
		Target_ApplicationInvalidCallSequence,
		Target_NfcSaveTooOften,
		Target_InvalidDatetimeFormat,
		Target_AppNotAuth,
		Target_ApplicationApiCalledFromWrongTask,
		Target_RetainErrorAccess,
		Target_DecompressionFailed,
		Target_InvalidIdeEvent,
		Target_InvalidApiParam,
		Target_GenericError,

		// Boot
		Boot_InvalidCommand,
		Boot_InvalidPacket,
		Boot_InvalidParam,
		Boot_NoSpace,
		Boot_NoAccess,
		Boot_CannotWrite,
		Boot_CannotRead,
		Boot_DoesNotExist,
		Boot_Unknown,
		Boot_FileSystemStringTooLong,
		Boot_FlashUnknownCommand,
		Boot_MessageToBeSentTooLong,
		Boot_ReceivedUnknowCommand,
		Boot_ReceivedInvalidMessage,
		Boot_FunctionNotSupported,
		Boot_GenericError,

		// Security
		Security_GenericError,
		Security_EmptyPassword,
		Security_PasswordTooLong,
		Security_DecodeFailed,
		Security_EncodeFailed,

		// Snapshot
		SnapShot_Invalid,
		SnapShot_FunctionNotAvailable,
		SnapShot_MemoryNotFound,
		SnapShot_TaskNumberMismatch,
		SnapShot_UnmatchedSignature,
		SnapShot_UnsupportedVersion,
		SnapShot_GenericError,

		//Special
		Special_SysErrFreezeEnabled,
	}

	public enum Commands
	{
		ClearApp = 0x01,
		LoadApp = 0x02,
		GetRTInfo = 0x03,
		StartApp = 0x04,
		GetProjectInfo = 0x05,
		GetFwVer = 0x06,
		GetCompatibilityInfo = 0x07,
		GetExtraInfo = 0x08,
		GetDevStatus = 0x09,
		GetTaskInfo = 0x0A,
		GetTasksInfo = 0x0B,
		TaskCommand = 0x0C,
		GetContextInfo = 0x0D,
		GetPouEntryPoint = 0x0E,
		GetMemory = 0x0F,
		GetMemoryInfo = 0x10,
		SetBreakpoint = 0x11,
		RemoveBreakpoint = 0x12,
		GetBreakpointHitCounter = 0x13,
		SetBreakpointHitCounter = 0x14,
		ChangeEnableBreakpoint = 0x15,
		CmdSetDataBreakpoint = 0x16,
		GetRTInfoExtended = 0x17,
		LoadAppAsync = 0x18,
		GetMemoryMulti = 0x19,
		SetMemory = 0x1A,
		SetMemoryMulti = 0x1B,
		SetMemoryBitMulti = 0x1D,
		StartProfiling = 0x1E,
		EndProfiling = 0x1F,
		GetProfiling = 0x20,
		SetLock = 0x21,

		FullDownloadBegin = 0x28,
		FullDownloadTransfer = 0x29,
		FullDownloadEnd = 0x2A,
		OnLineChangesBegin = 0x2B,
		OnLineChangesTransfer = 0x2C,
		OnLineChangesEnd = 0x2D,
		FullUploadBegin = 0x2E,
		FullUploadTransfer = 0x2F,
		FullUploadEnd = 0x30,

		GetIDESemaphore = 0x32,
		SetIDEEvent = 0x33,
		ResetIDEEvent = 0x34,
		GetDevLog = 0x3C,
		GetErrLog = 0x3D,
		GetDataLog = 0x3E,
		GetOption = 0x46,
		SetOption = 0x47,

		FileReadBegin = 0x50,
		FileReadProgress = 0x51,
		FileReadEnd = 0x52,
		FileWriteBegin = 0x53,
		FileWriteProgress = 0x54,
		FileWriteEnd = 0x55,
		WipeFolder = 0x56,

		InitMemoryAreasForPeriodic = 0x5A,
		SetMemoryAreasForPeriodic = 0x5B,
		GetMemoryStatusForPeriodic = 0x5C,
		GetMemoryForPeriodic = 0x5D,

		GetTasksStatus = 0x82,
		GetTasksMonitor = 0x83,
		InitTasksMonitor = 0x84,

		ChangePassword = 0x96,
		GetConnectValidation = 0x97,

		GetAppBlockInfo = 0xB4,

		Shutdown = 0xFA
	}

	public enum ProfilingGetProfilingStatus
	{
		VM_PROFILING_OK,
		VM_PROFILING_NOT_AVAIL,
		VM_IS_NOT_LAST_PROFILING_PACKET,
	}

	public enum ProfilingMode : Byte
	{
		Exclusive,
		Inclusive,
		FullProfiling
	}

	public enum ProfilingStartStatus
	{
		VM_PROFILING_OK,
		VM_PROFILING_NOT_AVAIL,
	}

	public enum ProfilingStopStatus
	{
		VM_PROFILING_OK,
	}
	#endregion

	#region Delegates

	public delegate String OnDisconnect();


	#endregion

	public interface ICommMaster : IDisposable
	{
		#region Properties

		DevID DeviceID { get; set; }
		DevVer DeviceVer { get; set; }
		DevInfo DeviceInfo { get; set; }
		DevFlags DeviceFlags { get; }

		UInt16 SessionID { get; }

		UInt16 CompatibilityMajorVersion { get; }
		UInt16 CompatibilityMinorVersion { get; }
		Boolean CompatibilityCpu64Bit { get; }

		ICommChannel Channel { get; }

		CommissioningCrcInfo CommissioningCrcInfo { get; }

		ContainerInfo ContainerInfo { get; }

		String PasswordConnection { get; }
		#endregion

		#region Events

		event EventHandler OnConnection;

		event EventHandler OnConnectionClose;

		event EventHandler OnConnectionLost;

		event EventHandler<Err> OnTransmission;
		#endregion

		#region Functions

		String GetCompatibilityInfo(out CompatibilityInfo info);

		/// <summary>
		/// Get the connection info (RT Version and Task number, CPU load and Flags)
		/// </summary>
		String GetRTInfo();

		String GetDevStatus(out DeviceStatus status);

		String GetProjectInfo(out ProjectInfo projectInfo);

		String GetFwVer(out FwVer ver);

		String GetDeviceLog(UInt16 bytes, out String log);

		String GetSysErrLog(out SysErrLog log);

		(string failure, byte[] content) GetDataLog(UInt32 offset, UInt32 size, LoadingOperation operation, Int64 operationOffset, Int64 operationTot);

		MemoryInfo MemoryInfo { get; }

		/// <summary>
		/// Get the available memory on the Target, will also update MemoryInfo. 
		/// The ValidSections parameter will also be populated, you can avoid reading an invalid section.
		/// </summary>
		String GetMemoryInfo();

		/// <summary>
		/// Get a memory section from the controller
		/// </summary>
		/// <param name="address"> Target address to read from</param>
		/// <param name="size">Number of byte to read</param>
		/// <param name="memory">Output, array of bytes that will contain the read sections, aligned at 32 bit</param>
		String GetMemory(UInt32 address, UInt32 size, out Byte[] memory);

		/// <summary>
		/// Get multiple memory sections from the controller
		/// </summary>
		/// <param name="sections">List of MemorySectionInfo for requesting addresses and size</param>
		/// <param name="memory">Output, array of bytes that will contain the read sections, aligned at 32 bit</param>
		String GetMemoryMulti(List<MemorySectionInfo> sections, out List<Byte[]> memory);

		/// <summary>
		/// Set a memory section on the controller
		/// </summary>
		/// <param name="address"> Target address to write to</param>
		/// <param name="size">Number of byte to write</param>
		/// <param name="memory">Array of bytes to write</param>
		String SetMemory(UInt32 address, UInt32 size, Byte[] memory);

		/// <summary>
		/// Set multiple memory sections from the controller
		/// </summary>
		/// <param name="sections">List of MemorySectionInfo for setting addresses, size and data</param>
		String SetMemoryMulti(List<MemorySectionInfo> sections);

		String SetMemoryBitMulti(List<MemorySectionInfo> sections);

		String SetLock(UInt32 address, UInt32 mask, bool doLock, out bool success);
		
		String InitMemoryAreasForPeriodic(UInt16 sectionsCount, UInt32 maxGetSize);

		String SetMemoryAreasForPeriodic(UInt16 sectionIndex, List<MemorySectionInfo> sections);

		String GetMemoryStatusForPeriodic(out UInt16 taskCounter);

		String GetMemoryForPeriodic(UInt16 sectionIndex, UInt32 memoryToReadSize, out Byte[] memory);
		
		/// <summary>
		/// Get the TaskInfo from a task with its task id (0, 1,..)
		/// </summary>
		/// <param name="nTask">Id (0, 1,...) of the task to get the info</param>
		String GetTaskInfo(Int32 nTask, out TaskInfo taskInfo);

		/// <summary>
		/// Get the TaskInfo from multiple tasks, in a sequential way (the task are sorted by the runtime relative to the task id: first task id 0, second task id 1,...)
		/// Be careful, as all things, to not exceed the openPCS capabilities: this function call tops out at 21 tasks per call. The nTasks parameter has to be 
		/// the same you got from the connection information.
		/// </summary>
		/// <param name="nTasks">Number of tasks to be retrieved by the runtime</param>
		String GetTasksInfo(Int32 nTasks, out TaskInfoEx[] tasksInfo);

		/// <summary>
		/// Get the TaskInfo from multiple tasks, in a sequential way (the task are sorted by the runtime relative to the task id: first task id 0, second task id 1,...)
		/// Be careful, as all things, to not exceed the openPCS capabilities: this function call tops out at 21 tasks per call. The nTasks parameter has to be 
		/// the same you got from the connection information.
		/// </summary>
		/// <param name="nTasks">Number of tasks to be retrieved by the runtime</param>
		String GetTasksStatus(Int32 nTasks, out TaskInfo[] tasksInfo);

		/// <summary>
		/// Get the Monitoring Info  from multiple tasks, in a sequential way (the task are sorted by the runtime relative to the task id: first task id 0, second task id 1,...)
		/// Be careful, as all things, to not exceed the openPCS capabilities: this function call tops out at 21 tasks per call. The nTasks parameter has to be 
		/// the same you got from the connection information.
		/// </summary>
		/// <param name="nTasks">Number of tasks to be retrieved by the runtime</param>
		String GetTaskMonitor(Int32 nTasks, out TaskMonitorInfo[] monitorsInfo);

		String InitTaskMonitor();

		/// <summary>
		/// Execute command on a task with the given task id (0, 1,...)
		/// </summary>
		/// <param name="nTask">Id of the task to execute the command</param>
		String TaskCommand(Int32 nTask, Int32 cmd);

		String TaskCommand(Int32 nTask, Int32 cmd, CommandBreakPoint breakPoint);
		/// <summary>
		/// Get context.
		/// </summary>
		/// <param name="taskId">[input]Id of the task</param>
		/// <param name="taskStatus">Output which contains the actual task status (running, step in, step over,...)</param>
		/// <param name="taskContexts">Output, it will contain the task contexs read from the library</param>
		String GetContext(Int32 taskId, out Int32 taskStatus, out TaskContext[] taskContexts);

		/// <summary>
		/// Get the Entry Point of the PoU (Program Organization Unit) with the key, name, 
		/// </summary>
		String GetPouEntryPoint(Int32 lowID, Int32 hiID, out UInt32[] pous);

		String ClearApp();

		String LoadApp(AppStartMode startMode);

		String StartApp(AppStartMode startMode);

		String Shutdown(UInt32 delay = 0);

		String StartIDEEvent(EventIds ev);

		String EndIDEEvent(EventIds ev);

		String GetIDESemaphore(out SemaphoreStates[] semaphores);

		String SetBreakpoint(BreakPointInfo info, out UInt16 id);

		String SetDataBreakpoint(DataBreakPointInfo dinfo, BreakPointInfo info, out UInt16 id);

		String RemoveBreakpoints(UInt16[] indexToRemove);

		String ChangeEnableBreakpoint(UInt16[] indexToEnable, UInt16[] indexToDisable);

		String GetBreakpointHitCounter(UInt16[] breakpointIndexes, out CommandBreakPoint[] breakPoints);

		String SetBreakpointHitCounter(UInt16 indexBreakpoint, UInt32 value);

		String StartProfiling(out ProfilingStartStatus statusProfiling, ProfilingMode mode);

		String StopProfiling();

		String GetProfiling(out PouProfile[] pous, out ProfilingMode mode);

		String FullDownloadProcedure(FullDownloadSettings settings);

		String FullUpload(UploadTypes uploadType, out Byte[] filecontent, Func<bool> NeedAbort, Func<Int32, Int32, Err> UploadProcess, Func<Int32, Int32, Err> DownloadProcess, Int32 code = 0, Int32 subCode = 0, Int32 subOffset = 0, Int32 subSize = 0);

		String OnLineChanges(List<OnLineChangeInfo> changes, Guid compilationId, UInt32 binaryCrc, UInt32 sourcesCrc, OnDownloadProcessDelegate DownloadProgress);

		String ChangePassword(PasswordType type, UInt16 id, String oldPassword, String newPassword);
		
		String GetRTOption(RTOptions id, out Object value);

		String SetRTOption(RTOptions id, Object value);

		/// <summary>
		/// Open the comunication and quickly get the info from the device (RT Version and Task number)
		/// </summary>
		String Connect(out String warning, String password = "");

		/// <summary>
		/// Close the communication
		/// </summary>
		String Disconnect();
		#endregion

		#region Queue region

		/// <summary>
		/// Returns the extimated time to empty all commands waiting in the queue
		/// </summary>
		Int32 ExtimatedTimeToEmptyCommQueue();

		/// <summary>
		/// Takes the max number of byte we can put into a NETX send packet and subtract the overhead for protocols, encapsulations and id
		/// </summary>
		Int32 GetMaxSendSize(Int32 subtractExtra = 0);

		/// <summary>
		/// Takes the max number of byte we can put into a NETX receive packet and subtract the overhead for protocols, encapsulations and id
		/// </summary>
		Int32 GetMaxReceiveSize(Int32 subtractExtra = 0);
		#endregion

		#region Connect/Status region

		Boolean IsConnected();

		Boolean IsAppRunning();
		#endregion

		void ExectuteSafeProtoAction(Action action);

	}

}
