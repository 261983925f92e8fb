/*
 * Decides whether a firmware pack on disk should be offered to the connected device, and runs the
 * prompt that starts the update. Alongside this sit date-drift, unit-zone and mail helpers and
 * legacy log reads. GetVersions reads bootloader, firmware A and firmware B versions from a pack
 * against the active target's signatures. CompareVersions orders two version sets by bootloader,
 * then firmware A, then firmware B, and CheckUpdatedPackVersion compares a pack with the device's
 * current versions. NotifyFirmwareUpdate and NotifySetDate each keep a remind-me flag in the
 * registry, keyed by serial number and application version, that decides whether they prompt
 * again.
 */
using Pribero.Compiler.DataModel;

using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Legacy;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services.Contracts;
using ObvaVex.Commissioning.Mobile.UI;
using ObvaVex.Commissioning.Mobile.UI.ViewModels;
using ObvaVex.Commissioning.Mobile.Utils;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Communication;
using ObvaVex.Components;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Threading.Tasks;
using TargetingBusinessModels = ObvaVex.Targeting.BusinessModels;
using CommissioningResources = ObvaVex.Commissioning.Resources;
using CommMasterTypes = ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Commissioning.Mobile.Services
{
	public partial class MobileWorkspace : WorkspaceDesignerViewModel
	{
		#region Firmware Updates

		/// <summary>
		/// Gets the bootloader and firmware A version ids or <b>null</b> if there isn't bootloader/firmware A.
		/// Gets the error text <b>null</b> if no errors ware found.
		/// </summary>
		public (uint? bootVersion, uint? firmwareAVersion, string firmwareBVersion, string error) GetVersions(SmartPacket packInfo)
		{
			try
			{
				uint? bootVersion = null;
				uint? firmwareAVersion = null;
				string firmwareBVersion = null;

                // A missing or non-runtime active target throws on the next line, and the catch
                // then returns the generic error.
                TargetingBusinessModels.RuntimeTarget target = TargetsManager?.ActiveTarget as TargetingBusinessModels.RuntimeTarget;
                ushort deviceModel = target.Master.DeviceID.DevModelID;
                // The core version picks which signature the target info returns for the boot and
                // OS binaries.
                byte? coreVersion = target.Master.DeviceVer.Core;

                TargetInfo targetInfo = IoC.Instance.Resolve<TargetsInfoManager>().GetTargetInfo(target.Master.DeviceID.DevFamilyID, deviceModel);

				// Without target info or a pack no versions can be read, so all three come back
				// null with the generic error.
				if (targetInfo is null || packInfo is null)
				{
					return (null, null, null, ApplicaStrings.Error);

				}

				#region Bootloader Part
				if (packInfo.ContainsBoot)
				{
                    Signature bootSignature = targetInfo.GetSignature(BinaryType.Boot, coreVersion);
                    SmartPacketBinaryStatus bootStatus = packInfo.TryGetBinaryInfo(SmartPacketBinary.Boot, bootSignature.ToBinarySignatureInfo(), out BinaryFileInfo bootInfo);

					// Only an Ok status yields a version; any other status that is not
					// incompatible leaves it null, so that part counts as absent in comparisons.
					if (bootStatus == SmartPacketBinaryStatus.Ok)
					{
						bootVersion = (uint)bootInfo.Version;
					}

					// An incompatible bootloader aborts the whole read with its own message, even
					// if the firmware part would match.
					if (bootStatus == SmartPacketBinaryStatus.Incompatible)
					{
						return (null, null, null, TargetingStrings.FullDownloadSmartBootIncompatible);
					}
				}
				#endregion

				#region Firmware Part
				if (packInfo.ContainsFirmware)
				{
                    Signature fwSignature = targetInfo.GetSignature(BinaryType.OS, coreVersion);
                    SmartPacketBinaryStatus fwStatus = packInfo.TryGetBinaryInfo(SmartPacketBinary.Firmware, fwSignature.ToBinarySignatureInfo(), out BinaryFileInfo fwInfo);

					if (fwStatus == SmartPacketBinaryStatus.Ok)
					{
						firmwareAVersion = (uint)fwInfo.Version;
					}

					if (fwStatus == SmartPacketBinaryStatus.Incompatible)
					{
						return (null, null, null, TargetingStrings.FullDownloadSmartFwIncompatible);
					}
				}
				#endregion

				#region Application Part
				if (packInfo.ContainsApplication)
				{
					// Firmware B is the commissioning info version string, not a number, so it is
					// compared as a version string later.
					firmwareBVersion = packInfo.TryGetCommissioningInfo().Info.Version;
				}
				#endregion

				return (bootVersion, firmwareAVersion, firmwareBVersion, null);
			}
			catch
			{
				return (null, null, null, ApplicaStrings.Error);
			}
		}

		/// <summary>
		/// Returns a negative value when the first set is older, a positive one when it is newer,
		/// and zero when they are equal. It checks bootloader, then firmware A, then firmware B,
		/// and a missing part ranks below a present one. For example, boots 5 and 3 return 2 and
		/// the later parts are not looked at; equal boots with firmware A null against 7 return -1.
		/// </summary>
		public long CompareVersions(uint? bootVersion1, uint? firmwareAVersion1, string firmwareBVersion1, uint? bootVersion2, uint? firmwareAVersion2, string firmwareBVersion2)
		{
			if (bootVersion1 != bootVersion2)
			{
				if (bootVersion1 is null)
					return -1;
				if (bootVersion2 is null)
					return 1;

				// Widening to long before subtracting stops the uint difference from wrapping: 3
				// minus 5 gives -2 rather than a huge unsigned value.
				return (long)bootVersion1.Value - bootVersion2.Value;
			}

			if (firmwareAVersion1 != firmwareAVersion2)
			{
				if (firmwareAVersion1 is null)
					return -1;
				if (firmwareAVersion2 is null)
					return 1;

				return (long)firmwareAVersion1.Value - firmwareAVersion2.Value;
			}

			// Reached only when both boot versions and both firmware A versions are equal or both
			// null.
			return ApplicationUtils.CompareVersion(firmwareBVersion1, firmwareBVersion2);
		}

		/// <summary>
		/// An unreadable pack gives all-null versions, which rank below any pack that has a boot or
		/// firmware A version.
		/// </summary>
		public long CompareVersions(SmartPacket packInfo1, SmartPacket packInfo2)
		{
			var version1 = GetVersions(packInfo1);
			var version2 = GetVersions(packInfo2);

			return CompareVersions(version1.bootVersion, version1.firmwareAVersion, version1.firmwareBVersion, version2.bootVersion, version2.firmwareAVersion, version2.firmwareBVersion);
		}

		/// <summary>
		/// For example, a pack holding only firmware A 258 on a device at 257 leaves boot and
		/// firmware B null on both sides. Firmware A then gives 257 - 258 = -1, so the method
		/// returns true. A pack that GetVersions cannot read always returns false.
		/// </summary>
		public bool CheckUpdatedPackVersion(SmartPacket packInfo)
		{
			var currentBootVersion = CurrentTarget?.Master.DeviceVer.Bootloader;
			var currentFiwmareAVersion = CurrentTarget?.Master.DeviceVer.Firmware;
			var currentFiwmareBVersion = ApplicationInfo?.Version;

			var version = GetVersions(packInfo);

			// Only the parts that the pack holds are compared; the pack is an update when it is newer than the device.
			return version.error == null && CompareVersions(version.bootVersion.HasValue ? currentBootVersion : null, version.firmwareAVersion.HasValue ? currentFiwmareAVersion : null,
				version.firmwareBVersion != null ? currentFiwmareBVersion : null, version.bootVersion, version.firmwareAVersion, version.firmwareBVersion) < 0;
		}

		#endregion

		#region Dates

		#region Set Date
		/// <summary>
		/// Returns whatever GetDeviceTime yields; NotifySetDate takes null to mean there is no time
		/// to check.
		/// </summary>
		public async Task<DateTime?> CanGetTimeAsync()
		{
			return await GetDeviceTime();
		}

		#endregion

		#endregion

		#region Update Notifies

		/// <summary>
		/// Returns true only when the user accepts and an upload has been started in the
		/// background; every other path returns false, including exceptions. It needs the remind
		/// flag set, a SERIAL or BLUETOOTH connection, a non-legacy target, an update descriptor
		/// and .pack files in the firmware folder.
		/// </summary>
		public async Task<bool> NotifyFirmwareUpdate()
		{
			// The flag is read under a key built from serial number and application version, and
			// defaults to true when absent.
			base.RegistryService.TryGetValue<bool>(RegistryKeys.GetProductKey("RemindMeLaterUpdateFW", DeviceInfo?.SerialNumber, ApplicationInfo?.Version), out bool val, true);

			if (!val)
				return false;

			if (new[] { ConnectionType.SERIAL, ConnectionType.BLUETOOTH }.Contains(ConnectionType) == false)
				return false;

			try
			{
				if (!LegacyTarget)
				{
					if (Directory.Exists(Paths.FirmwareFolder) && File.Exists(Paths.FirmwareUpdatePath))
					{
						var update = XmlUtils.FromXml<Pribero.Compiler.DataModel.Update>(Paths.FirmwareUpdatePath);

						string releaseNote = string.Empty;
						if (update != null)
						{
							// The update applies when it lists no profiles, lists the active
							// profile, or the active profile has the reserved name checked here;
							// otherwise there is no prompt.
							if (update.Profiles is null || update.Profiles.Length == 0 || update.Profiles.Any(p => p.Equals(ActiveProfile.Name)) || ActiveProfile.Name == "ReservedPriberoProfile")
							{
								if (update.ReleaseNotes != null && update.ReleaseNotes.Length > 0)
								{
									// The release note language falls back from the UI culture to
									// en-US and then to the first note.
									var rl = update.ReleaseNotes.FirstOrDefault(note => note.Language == CultureInfo.DefaultThreadCurrentUICulture.Name)?.Note ?? update.ReleaseNotes.FirstOrDefault(note => note.Language == "en-US")?.Note ?? update.ReleaseNotes.FirstOrDefault()?.Note;
									// Tabs are removed, and a note starting with a newline has all
									// its leading whitespace trimmed.
									releaseNote = rl.Replace("\t", "");
									if (releaseNote.StartsWith("\n"))
									{
										releaseNote = releaseNote.TrimStart();
									}
								}
							}
							else
							{
								return false;
							}
						}
						else
						{
							return false;
						}

						var files = Directory.GetFiles(Paths.FirmwareFolder, "*.pack");
						List<string> infoCurrent = new List<string>();
						List<string> infoNew = new List<string>();

						SmartPacket fileToUpdate = null;

						if (files != null && files.Length > 0)
						{
							// First looks for the pack whose file name matches the one named in
							// the descriptor.
							var file = files.Where(p => Path.GetFileName(p).Equals(update.File)).FirstOrDefault();

							// When no pack has that name, every pack is read, and among those
							// newer than the device the newest by CompareVersions is kept.
							if (string.IsNullOrWhiteSpace(file))
							{
								//If the file name is changed, it try to find the pack to update
								foreach (var f in files)
								{
									SmartPacket packInfo = new SmartPacket(File.ReadAllBytes(f));

									if (CheckUpdatedPackVersion(packInfo))
									{
										if (fileToUpdate is null || CompareVersions(fileToUpdate, packInfo) < 0)
										{
											fileToUpdate = packInfo;
										}
									}
								}
							}
							else
							{
								// The named pack is used only if it is newer than the device.
								SmartPacket packInfo = new SmartPacket(File.ReadAllBytes(file));

								if (CheckUpdatedPackVersion(packInfo))
								{
									fileToUpdate = packInfo;
								}
							}
						}
						else
						{
							return false;
						}

						if (fileToUpdate is null)
							return false;

						// These raw pack bytes are what gets uploaded; if none come back, no
						// prompt is shown.
						fileToUpdate.TryGetBytes(out byte[] data);

						if (data is null)
						{
							return false;
						}

						// Each part the pack holds adds a line to both the new and the current
						// lists, with ---- when the device value is unknown.
						var current = GetVersions(fileToUpdate);

						if (current.bootVersion.HasValue)
						{
							infoNew.Add(ApplicaStrings.Bootloader + ": " + CommMasterTypes.DevVer.Format(current.bootVersion.Value));
							infoCurrent.Add(ApplicaStrings.Bootloader + ": " + (DeviceInfo?.BootloaderVersion ?? "----"));
						}

						if (current.firmwareAVersion.HasValue)
						{
							infoNew.Add(ApplicaStrings.FirmwareA + ": " + CommMasterTypes.DevVer.Format(current.firmwareAVersion.Value));
							infoCurrent.Add(ApplicaStrings.FirmwareA + ": " + (DeviceInfo?.FirmwareVersion ?? "----"));
						}

						if (current.firmwareBVersion != null)
						{
							infoNew.Add(ApplicaStrings.FirmwareB + ": " + current.firmwareBVersion);
							infoCurrent.Add(ApplicaStrings.FirmwareB + ": " + (ApplicationInfo?.Version ?? "----"));
						}

						var result = await IoC.Instance.Resolve<IPopupService>().ShowFirmwareUpdate(new DialogFirmwareUpdateSettings(
							ApplicaStrings.UpdateFirmwareMessage,
							ApplicaStrings.UpdateFirmware,
							ApplicaStrings.AreYouSure,
							infoCurrent,
							infoNew,
							releaseNote
						));

						// No keeps the reminder on, Cancel turns it off so this version is not
						// offered again, and Yes starts the upload. Any other result falls through
						// to return false.
						switch (result)
						{
							case DialogResult.No:
								{
									base.RegistryService.TrySetValue<bool>(RegistryKeys.GetProductKey("RemindMeLaterUpdateFW", DeviceInfo?.SerialNumber, ApplicationInfo?.Version), true);
									return false;
								}
							case DialogResult.Cancel:
								{
									base.RegistryService.TrySetValue<bool>(RegistryKeys.GetProductKey("RemindMeLaterUpdateFW", DeviceInfo?.SerialNumber, ApplicationInfo?.Version), false);
									return false;
								}
							case DialogResult.Yes:
								{
									var fwVm = IoC.Instance.Resolve<UploadFirmwareViewModel>();
									fwVm.FirebaseEventTrigger = "auto";

									// The upload is not awaited, so the method returns true at
									// once; the flag is set back to true after OnUpdate finishes.
									Task.Run(async () =>
									{
										await fwVm.OnUpdate(data);

										base.RegistryService.TrySetValue<bool>(RegistryKeys.GetProductKey("RemindMeLaterUpdateFW", DeviceInfo?.SerialNumber, ApplicationInfo?.Version), true);
									});

									return true;
								}
						}
					}
				}

				return false;
			}
			catch (Exception)
			{
				return false;
			}
		}

		/// <summary>
		/// Prompts when the device clock differs from UTC now by more than 10 minutes, unless the
		/// remind flag is off or the connection is support assistance or simulation. Errors are
		/// caught and ignored.
		/// </summary>
		public async Task NotifySetDate()
		{
			base.RegistryService.TryGetValue<bool>(RegistryKeys.GetProductKey("RemindMeLaterSetDate", DeviceInfo?.SerialNumber, ApplicationInfo?.Version), out bool val, true);

			if (!val)
				return;

			if (new[] { ConnectionType.SUPPORT_ASSISTANCE, ConnectionType.SIMULATION }.Contains(ConnectionType))
				return;

			int errorRange = 10;

			bool setStatus = true;

			DateTime? timeDomain = null;
			DateTime dateNow = DateTime.UtcNow;

			try
			{
				timeDomain = await CanGetTimeAsync();
				if (timeDomain != null)
				{
					// The allowed window spans 10 minutes either side of now: at 12:00 UTC a
					// device reading 12:09 passes, while 12:11 triggers the prompt.
					if (!timeDomain.Value.ToUniversalTime().IsBetween(dateNow.AddMinutes(-errorRange), dateNow.AddMinutes(errorRange)))
					{
						switch (await IoC.Instance.Resolve<IPopupService>().ShowSetDateNotify(new DialogConfirmSettings(null, ApplicaStrings.AreYouSure, ApplicaStrings.Warning, null), CanSetTime((IParametersManager)ActiveProfile) == false))
						{
							// Cancel and No keep the reminder on and Yes turns it off; No also
							// sets the device time through SetTimeViewModel.
							case DialogResult.Cancel:
								setStatus = true;
								break;

							case DialogResult.No:
								await IoC.Instance.Resolve<SetTimeViewModel>()?.SetTime(false);
								setStatus = true;
								break;

							case DialogResult.Yes:
								setStatus = false;
								break;
						}

						// Written only after a prompt was shown; a clock inside the window leaves
						// the stored flag unchanged.
						base.RegistryService.TrySetValue(RegistryKeys.GetProductKey("RemindMeLaterSetDate", DeviceInfo?.SerialNumber, ApplicationInfo?.Version), setStatus);
					}
				}
			}
			catch (Exception)
			{
				//NOTHING
			}
		}

		/// <summary>
		/// Asks the user to pick a unit zone other than NO and stores its id under ContentUoM. It
		/// then switches the conversion zone on the UI thread and notifies the workspace. A null or
		/// empty choice changes nothing.
		/// </summary>
		public async Task NotifyUoMChange()
		{
			var conversionService = IoC.Instance.Resolve<ConversionService>();
            var values = conversionService.AvailableZones.Where(cz => cz.Id != "NO").ToArray();
            var choice = await IoC.Instance.Resolve<IPopupService>().SelectInput(new DialogInputSettings<ConversionZone>(ApplicaStrings.NotifyUoMMessage, ApplicaStrings.UoM, values: values, displayValue: z => GetLocalizedStringForZone(z.Id)));

            if (choice == null || choice.Length == 0)
				return;

			RegistryService.TrySetValue<string>("ContentUoM", choice[0].Id);

			DispatcherService.ExecuteOnUiThread(() =>
			{
				// Takes the entry from AvailableZones at the chosen zone's index, so the list's
				// own entry becomes the active zone.
				conversionService.ConversionZone = conversionService.AvailableZones[conversionService.AvailableZones.IndexOf(choice[0])];
				MobileWorkspace.Current.Workspace.OnConversionZoneChanged();
			});
		}

		#endregion

		#region UoM

		/// <summary>
		/// Maps the three known zone ids to localized names and returns any other id unchanged;
		/// GetZoneFromLocalizedString reverses this mapping for the same three.
		/// </summary>
		public string GetLocalizedStringForZone(string zone)
		{
			switch(zone)
			{
				case "NO":
					return CommissioningResources.CommissioningStrings.UOM_NO;
				case "SI":
					return CommissioningResources.CommissioningStrings.UOM_SI;
				case "Imperial":
					return CommissioningResources.CommissioningStrings.UOM_Imperial;
				default:
					return zone;
			}
		}

        public string GetZoneFromLocalizedString(string local)
        {
            if (local == CommissioningResources.CommissioningStrings.UOM_NO)
            {
                return "NO";
            }

            if (local == CommissioningResources.CommissioningStrings.UOM_SI)
            {
                return "SI";
            }

            if (local == CommissioningResources.CommissioningStrings.UOM_Imperial)
            {
                return "Imperial";
            }

            return local;
        }

        #endregion

        #region Mails

        /// <summary>
        /// Opens a mail draft only when there is at least one attachment; a null subject, body or
        /// address list becomes empty.
        /// </summary>
        public void SendAttachmentsViaMail(string subject, IEnumerable<string> attachments, string body = null, bool bodyIsHtml = false, string[] to = null, string[] cc = null, string[] bcc = null)
		{
			if (attachments != null && attachments.Count() > 0)
			{
				var emailMessenger = IoC.Instance.Resolve<IMailSender>();

				emailMessenger.ShowDraft(subject ?? string.Empty, body ?? string.Empty, bodyIsHtml, to ?? new string[] { }, cc ?? new string[] { }, bcc ?? new string[] { }, attachments);
			}
		}

		#endregion

		#region LEGACY ------------------------------------------------

		/// <summary>
		/// Reads size bytes at offset from the logs file of the current slave. A null read maps to
		/// a communication error and an exception to a log file error, both with null data.
		/// </summary>
		private (string error, byte[] data) HandleReadLegacyLogData(uint offset, uint size, LoadingOperation operation = null, long operationOffset = 0, long operationTot = 0)
		{
			try
			{
				byte slaveAddress = CurrentSlaveIdResponse.SlaveAddress;

				var data = LegacyManager.ReadLog((int)size, (int)offset, slaveAddress, LegacyManager.LOGS_FILE_NUBER, operation, operationOffset, operationTot);

                return (data == null ? ApplicaStrings.CommunicationError : null, data);
			}
			catch (Exception)
			{
				return (ApplicaStrings.LogFileError, null);
			}
		}

		/// <summary>
		/// Works like the log reader but targets the alarm history file, reporting progress through
		/// operation with the given offset and total.
		/// </summary>
		public (string error, byte[] data) HandleReadLegacyAlarmsLogData(uint offset, uint size, LoadingOperation operation, long operationOffset, long operationTot)
		{
			try
			{
				byte slaveAddress = CurrentSlaveIdResponse.SlaveAddress;

				var data = LegacyManager.ReadLog((int)size, (int)offset, slaveAddress, LegacyManager.ALARMS_HISTORY_FILE_NUBER, operation, operationOffset, operationTot);

                return (data == null ? ApplicaStrings.CommunicationError : null, data);
			}
			catch (Exception)
			{
                return (ApplicaStrings.LogFileError, null);
            }
		}

    #endregion
	}
}
