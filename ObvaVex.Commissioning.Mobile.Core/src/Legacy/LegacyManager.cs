/*
 * Connects to a device over a communication channel, builds a Modbus master for it, and reads data
 * files from the device. Connect must run first, then Load, which creates the ModbusManager that
 * every read and query uses. GetCommissioningInfo and GetLanguageData fetch block 0 or block 1 of
 * file 11 through ReadDataBlocks, which walks the compressed blocks record by record and keeps a
 * disk cache keyed by each block's header, before decompressing the result. A lost connection
 * reported by the ModbusManager goes through Disconnect, which stops monitoring, raises
 * Disconnected, waits 200 ms and then closes the channel.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

using ObvaVex.Communication;
using ObvaVex.Components.Services;
using ObvaVex.Modbus.Device;
using ObvaVex.Modbus.Message;

using ObvaVex.Commissioning.DataModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;

using ObvaVex.Targeting;
using ObvaVex.Utils;

namespace ObvaVex.Commissioning.Mobile.Legacy
{
	public class LegacyManager
	{
		public const int DEFAULT_MODBUS_SLAVE_ADDRESS = 1;
		public const int STC_FILE_NUMBER = 11;
		public const int LOGS_FILE_NUBER = 1000;
		public const int ALARMS_HISTORY_FILE_NUBER = 3000;

		IDialogService dialogService;
		/// <summary>
		/// Resolved from the IoC container on first access and reused after that.
		/// </summary>
		public IDialogService DialogService => dialogService ?? (dialogService = ObvaVex.IoC.Instance.Resolve<IDialogService>());

		IPlatformService platformService;
		protected IPlatformService PlatformService => platformService ?? (platformService = ObvaVex.IoC.Instance.Resolve<IPlatformService>());

		public ICommChannel Channel { get; set; }
		public ModbusManager ModbusManager { get; private set; }

		public ModbusMaster ModbusMaster { get; set; }
		public ModbusReportSlaveResponse SlaveIDResponse { get; private set; }
		public bool IsInBootMode { get; private set; }
		public bool Connected => Channel?.Connected ?? false;

		public event EventHandler<(IModbusMessage request, Exception exception)?> Disconnected;

		public Err Disconnect((IModbusMessage request, Exception exception)? e)
		{
			// Monitoring stops before listeners are told, and the channel closes only after the
			// short delay; with no channel set the result is Err.Ok.
			ModbusManager?.StopMonitoring();

			if(Disconnected != null)
				Disconnected(this, e);

			TaskUtils.Delay(200);

			return Channel?.Disconnect() ?? Err.Ok;
		}

		public Err Connect(ICommChannel channel)
		{
			Channel = channel;

			Err rs = Channel.Connect();

			if(rs != Err.Ok)
				return rs;

			// TCP channels get Modbus IP framing and a 5000 ms receive timeout, and every other
			// channel type gets RTU framing.
			if(Channel is CommChannelTcp)
			{
				//Tcp
				Channel.SetReceiveTimeout(5000);

				ModbusMaster = ModbusIpMaster.CreateIp(new ModbusChannelAdapter(Channel));
			}
			else
			{
				ModbusMaster = ModbusSerialMaster.CreateRtu(new ModbusChannelAdapter(Channel));
			}

			return Err.Ok;
		}
		
		public ModbusDateTimeResponse GetDeviceDateTime(byte slaveAddress)
			=> ModbusManager.DeviceDateTime(ModbusMaster, slaveAddress);

		public ModbusReportSlaveResponse GetReportSlaveID(byte slaveAddress)
		{
			ModbusReportSlaveResponse response = ModbusManager.ReportSlaveID(ModbusMaster, slaveAddress);

			// A response shorter than BasicSize counts as no answer and leaves IsInBootMode as it
			// was.
			if(response == null || response.ByteCount < ModbusReportSlaveData.BasicSize)
				return null;

			IsInBootMode = response.Data.HWCode == BootLoaderManager.BootModeHWCode;

			return response;
		}

		public void Load(ModbusCommandsInfo info, byte slaveAddress, bool useWriteDelay)
		{
			// The largest message size is the BLE MTU on Bluetooth LE channels and the target's
			// receive limit otherwise, so Connect must have set Channel and ModbusMaster.
			ModbusManager = new ModbusManager(ModbusMaster, slaveAddress, info.ReadCoils, info.ReadHoldingRegisters, info.WriteSingleCoil, info.WriteSingleRegister, info.WriteMultipleCoils, info.WriteMultipleRegisters, 
				Channel is CommChannelBluetoothLE le ? (ushort)le.BLEConfig.Mtu : (ushort)Channel.Config.TargetMaxReceiveMessageSize, useWriteDelay);

			ModbusManager.ConnectionLost += ModbusManagerLegacy_ConnectionLost;
		}

		public byte[] ReadLog(int size, int offset, byte slaveAddress, int fileNumber, LoadingOperation operation, long operationOffset, long operationTot)
			=> ModbusManager.ReadFile(ModbusMaster, slaveAddress, fileNumber, offset, size, (o, t) => { operation?.UpdateProgress(o + operationOffset, operationTot); } , operation);

		public string GetCommissioningInfo(out CommissioningInfo commissioningInfo, byte slaveAddress, LoadingOperation operation = null)
		{
			commissioningInfo = null;

			byte[] result = null;
			string err = ReadDataBlocks(STC_FILE_NUMBER, out result, operation, 0, slaveAddress);
			// Cancellation returns null, the same as success, so callers must check IsCanceled
			// themselves.
			if(operation != null && operation.IsCanceled)
			{
				return null;
			}

			if(!string.IsNullOrWhiteSpace(err))
				return err;

			if(result != null)
			{
				// If decompression yields null, commissioningInfo stays null and no error string
				// is returned.
				byte[] file_result = CompressionHeader.Decompress(result);

				if(file_result != null)
					commissioningInfo = CommissioningInfo.Load(file_result);
			}
			else
			{
				if(operation != null && operation.IsCanceled)
				{
					return null;
				}

				return ApplicaStrings.UnableToRetrieveFileFromDevice;
			}

			return null;
		}

		public string GetLanguageData(out LanguageData[] languageData, byte slaveAddress, LoadingOperation operation = null)
		{
			languageData = null;
			string err = ReadDataBlocks(STC_FILE_NUMBER, out byte[] result, operation, 1, slaveAddress);
			if(operation != null && operation.IsCanceled)
			{
				return null;
			}

			if(!string.IsNullOrWhiteSpace(err))
				return err;

			if(result != null)
			{
				byte[] file_result = CompressionHeader.Decompress(result);
				

				if(file_result != null)
				{
					try
					{
						// The data is first read as a tar archive, taking its first entry. On any
						// exception it is read again as raw language data with no name set.
						TarFile file = new TarArchive(file_result).Files.FirstOrDefault();
						if(file != null)
						{
							LanguageData data = LanguageData.Load(file.Content);
							if(data != null)
							{
								data.Name = file.Name;
								languageData = new LanguageData[] { data };
							}
						}
					}
					catch
					{
						try
						{
							LanguageData data = LanguageData.Load(file_result);
							if(data != null)
								languageData = new LanguageData[] { data };
						}
						catch
						{
							return ApplicaStrings.UnableToRetrieveFileFromDevice;
						}
					}
				}
			}
			else
			{
				return ApplicaStrings.UnableToRetrieveFileFromDevice;
			}

			return null;
		}

		/// <summary>
		/// Reads the header of each block up to index and then the full block at index, using the
		/// cache when possible. Returns null on success or cancellation, and an error string
		/// otherwise.
		/// </summary>
		private string ReadDataBlocks(byte fileID, out byte[] result, LoadingOperation operation, int index, byte slaveAddress)
		{
			result = null;
			FileCacheManager cacheManager = new FileCacheManager(PathUtils.Combine(PlatformService.ApplicationDataDirectory, "FileCache"), 30);

			ushort recordNumber = 0;
			for(int i = 0; i <= index; i++)
			{
				// Each pass reads 20 records starting at the current block, which is enough to
				// parse that block's compression header.
				ModbusReadFileResponse response = ModbusManager.ReadFileRecord(ModbusMaster, slaveAddress, fileID, recordNumber, 20);
				if(response == null)
					return ApplicaStrings.UnableToRetrieveFileFromDevice; 

				CompressionHeader compressionHeader = CompressionHeader.Parse(response.FirstSubResponseData);
				if(compressionHeader == null)
					return ApplicaStrings.UnableToRetrieveFileFromDevice;
					
				if(i < index)
				{
					// Records are two bytes wide, so a block's byte length, header plus payload
					// padded to an even count, is halved. A compressed size of 101 gets one
					// padding byte, so the block spans (MinSize + 102) / 2 records.
					recordNumber += (ushort)((CompressionHeader.MinSize + compressionHeader.CompressedSize + compressionHeader.CompressedSize % 2) / 2);
				}
				else
				{
					CompressionHeader.FileTypes type = (CompressionHeader.FileTypes)compressionHeader.FileType;
					string ext = string.Empty;
					switch(type)
					{
						case CompressionHeader.FileTypes.Xml:
							ext = ".stc";
							break;
						case CompressionHeader.FileTypes.Tar:
							ext = ".tar";
							break;
					}

					// The key joins the GUID, the size and CRC as hex in BitConverter byte order,
					// and an extension. Unlisted file types get no extension.
					string cacheKey = string.Format("{0}#{1}#{2}{3}", compressionHeader.Guid.ToString(), BitConverter.ToString(BitConverter.GetBytes(compressionHeader.CompressedSize)).Replace("-", ""), BitConverter.ToString(BitConverter.GetBytes(compressionHeader.Crc)).Replace("-", ""), ext);
					string cachedResult = cacheManager.Retrieve(cacheKey);

					if(string.IsNullOrWhiteSpace(cachedResult))
					{
						operation?.PushState();
						try
						{
							// The byte offset is recordNumber * 2. Take trims whatever ReadFile
							// returns down to header plus payload.
							result = ModbusManager.ReadFile(ModbusMaster, slaveAddress, fileID, recordNumber * 2, (int)compressionHeader.CompressedSize + CompressionHeader.MinSize, (progress, total) => { operation?.UpdateProgress(progress, total); } , operation).Take((int)compressionHeader.CompressedSize + CompressionHeader.MinSize).ToArray();
						}
						catch
						{
							// A failed read leaves result null, so nothing is cached and the
							// method ends with an error.
							result = null;
						}
						operation?.PopState();

						if(result != null)
							cacheManager.Store(cacheKey, result);
					}
					else
					{
						// Retrieve returns the path of the cached file, and its bytes are read
						// from disk.
						result = File.ReadAllBytes(cachedResult);
					}
				}
			}

			if(operation != null && operation.IsCanceled)
				return null;

			if(result != null)
				return null;

			return ApplicaStrings.UnableToRetrieveFileFromDevice;
		}

		/// <summary>
		/// Any connection loss reported by the ModbusManager triggers a full Disconnect, which
		/// raises Disconnected.
		/// </summary>
		private void ModbusManagerLegacy_ConnectionLost(object sender, (IModbusMessage request, Exception exception)? e)
		{
			Disconnect(e);
		}
	}
}
