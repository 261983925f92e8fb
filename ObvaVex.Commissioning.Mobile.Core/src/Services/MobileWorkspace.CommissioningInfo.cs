/*
 * Turns a device description file into the CommissioningInfo the workspace works with, and holds
 * helpers for alarm history and parameter search. An ISAI XML or 2CF file is loaded, checked
 * against the layout id and CRC in the Applica optional section, and converted into parameter
 * definitions plus layouts that list parameter names; a failed check returns null. The ISAI loader
 * also restores the saved unit-of-measure zone and fills LegacyAlarmsName, which the alarm history
 * reads for data-log alarms. GetAlarmsParameterAssociationList and FindIfExistingOnListAndUpdateIt
 * serve the alarm history builder, and ShowParameter filters parameters by search text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using File2CFHelper.HighLevel;
using File2CFHelper.HighLevel.CF;

using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.Resources;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Commissioning.Mobile.ViewModels.DataModel;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.Utils;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;

using Pribero.Compiler.DataModel;
using Pribero.Compiler.Helpers;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Workspace Designer ViewModel.
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// With an Applica section, parameters and layouts come from the running Modbus slave line
        /// and the log groups, after a CRC check. Without one, they come from the main item list,
        /// with a single layout and no check.
        /// </summary>
        private CommissioningInfo LoadCommissioningInfoFromIsaiXml(string xmlFile, ApplicaOptionalSection applicaOptionalSection)
        {
            // Build commissioning info.
            var tmpResult = ISAIHelper.Load(xmlFile);
            // The conversion service must be loaded from the parsed file before its AvailableZones
            // are read below.
            ISAIConversionService.Load(tmpResult);

            // Read saved unit of measure.
            long savedUoM;
            RegistryService.TryGetValue(RegistryKeys.GetProductKey("ISAIUoM", this.Paths.ProductId), out savedUoM, 0L);
            // A missing stored value (default 0) or an index outside the zone list selects zone 0;
            // e.g. a saved 5 with three zones falls back to 0.
            var savedUomIndex = savedUoM >= 0 && savedUoM < ISAIConversionService.AvailableZones.Count ? (int)savedUoM : 0;
            ISAIConversionService.ConversionZone = ISAIConversionService.AvailableZones.ElementAt(savedUomIndex);


            if (applicaOptionalSection != null)
            {
                // Only the first Modbus slave line whose run flag is 1 is used.
                var line = tmpResult.isai_line.Items?.FirstOrDefault(i => i is ISAI_ModbusSlaveLineFileItemT && ((ISAI_ModbusSlaveLineFileItemT)i).run == 1) as ISAI_ModbusSlaveLineFileItemT;
                if (line == null)
                {
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":Layout Id not found on ISAI lines");
                        DialogService.ShowMessage(new DialogMessageSettings("Layout Id not found on ISAI lines", CommissioningStrings.Error, DialogMessageType.Error));
                    }
                    // A dialog appears only with verbose debugging on; otherwise the caller just
                    // gets null.
                    return null;
                }

                // Check layout CRC
                if (!string.Equals(line.crc, string.Join("", applicaOptionalSection.LayoutCRC.Select(b => string.Format("{0:X2}", b))), StringComparison.InvariantCultureIgnoreCase))
                {
                    // The CRC bytes were written as two-digit hex and compared without case, e.g.
                    // bytes 0x1A, 0xF0 give "1AF0", which matches "1af0". The log line is always
                    // written; verbose mode shows a Support button that opens troubleshooting
                    // help, otherwise a plain warning appears.
                    DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + ApplicaStrings.MemoryLayoutMismatch);
                    if (this.PlatformService.IsVerboseDebugEnabled)
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MemoryLayoutMismatch, null,
                            new Action[] { null, () =>
                            {
                                DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.MemoryLayoutMismatchCause, TroubleshootingStrings.MemoryLayoutMismatchDevSuggestion));
                            } }, DialogMessageType.Error, DialogButton.OKSupport));
                    }
                    else
                    {
                        DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MemoryLayoutMismatch, DialogMessageType.Warning, DialogButton.OK));
                    }
                    return null;
                }

                // Names are category and id joined by an underscore, e.g. cat "AL" and id 3 give
                // "AL_3"; these names tie layout entries to parameters, and the default value is
                // set to the minimum.
                var commInfo = new CommissioningInfo()
                {
                    Info = new ApplicationInfo()
                    {
                        Name = tmpResult.swName,
                        Version = tmpResult.swVers,
                        Guid = new Guid(tmpResult.pGUID)
                    },
                    Layouts = new CommissioningLayoutInfo[]
                    {
                        new CommissioningLayoutInfo()
                        {
                            // If the line has no device or parameter list, the whole
                            // null-conditional chain, including the log union, yields null, and
                            // Parameters is empty, so the log variables are dropped as well.
                            Type = CommissioningLayoutType.Parameters,
                            Parameters = line
                                ?.dev?.FirstOrDefault()
                                ?.p?.Select(v => 
                                    new ParameterLayoutInfo()
                                    {
                                        Name = $"{v.cat}_{v.id}",
                                        Description = v.lcb
                                    })
                                .ToArray()
                                ?? new ParameterLayoutInfo[0],
                            Name = "Parameters"
                        }
                    },
                    Parameters = line?
                            .dev?.FirstOrDefault()
                            ?.p?.Select(v =>
                                new ParameterInfo()
                                {
                                    Name = $"{v.cat}_{v.id}",
                                    Description = v.lcb,
                                    Category = v.catName,
                                    DefaultValue = new ParameterValue() { Value = v.min, Type = v.getParameterType() },
                                    MinValue = v.min,
                                    MaxValue = v.max,
                                    TypeName = v.dtype,
                                    DataType = v.getType(),
                                    Attributes = v.getAttributes(),
                                    Scale = v.scale ?? 0,
                                    Precision = v.dec,
                                    UnitOfMeasure = v.u,
                                    Alarm = v.getAlarm(),
                                    AccessMask = v.getAccessMask(),
                                    MinConstant = v.minCost,
                                    MaxConstant = v.maxCost,
                                }
                            ).Union(tmpResult.isai_log.Items?.SelectMany(v => v.g.Select(item => item.var)).Select(v =>
                                new ParameterInfo()
                                {
                                    Name = $"{v.cat}_{v.id}",
                                    Description = v.lcb,
                                    Category = v.catName,
                                    DefaultValue = new ParameterValue() { Value = v.min, Type = v.getParameterType() },
                                    MinValue = v.min,
                                    MaxValue = v.max,
                                    TypeName = v.dtype,
                                    DataType = v.getType(),
                                    Attributes = v.getAttributes(),
                                    Scale = v.scale ?? 0,
                                    Precision = v.dec,
                                    UnitOfMeasure = v.u,
                                    AccessMask = v.getAccessMask(),
                                    MinConstant = v.minCost,
                                    MaxConstant = v.maxCost
                                }) ?? new ParameterInfo[0]).ToArray()
                        ?? new ParameterInfo[0]
                };
                // Duplicate names in the main layout keep only their first occurrence.
                commInfo.Layouts[0].Parameters = commInfo.Layouts[0].Parameters.ToArray().GroupBy(p => p.Name).Select(g => g.First()).ToArray();
                var layouts = commInfo.Layouts.ToList();
                // Each log item explicitly flagged as not small gets its own layout, named after
                // the item and listing its variables; unflagged items get no layout.
                layouts.AddRange(tmpResult.isai_log.Items?.Where(item => item.isSmallSpecified && item.isSmall == IsaiBoolT.ISAI_FALSE).Select(item =>
                    new CommissioningLayoutInfo() 
                    { 
                        Name = item.name,
                                Parameters = (from d in item.g
                                             let v = d.var
                                             select new ParameterLayoutInfo()
                                             {
                                                 Name = $"{v.cat}_{v.id}",
                                                 Description = v.lcb
                                             }).ToArray()
                            })?.ToArray() ?? new CommissioningLayoutInfo[0]) ;
                commInfo.Layouts = layouts.ToArray();
                // Union puts device-line parameters before log variables, and grouping keeps the
                // first entry per name. A name found in both therefore keeps the device-line
                // definition, the only one that carries an Alarm value.
                commInfo.Parameters = commInfo.Parameters.ToArray().GroupBy(p => p.Name).Select(g => g.First()).ToArray();

                // Maps alarm id to label text for the data-log alarm history. It is null when the
                // file has no alarm items, and ToDictionary throws on duplicate ids; the branch
                // without an Applica section leaves it unchanged.
                LegacyAlarmsName = tmpResult.isai_alm.Items?.Select(alarm => new { ID = alarm.alarmID, Name = alarm.lcb })?.ToDictionary(item => item.ID, item => item.Name);
                return commInfo;
            }
            else
            {
                // Without an Applica section there is no CRC check and no Guid.
                CommissioningInfo commInfo = new CommissioningInfo()
                {
                    Info = new ApplicationInfo()
                    {
                        Name = tmpResult.swName,
                        Version = tmpResult.swVers,
                    },
                    Parameters = tmpResult
                            .isai_main.Items?.Select(v =>
                                new ParameterInfo()
                                {
                                    Name = $"{v.cat}_{v.id}",
                                    Description = v.lcb,
                                    Category = v.catName,
                                    DefaultValue = new ParameterValue() { Value = v.min, Type = v.getParameterType() },
                                    MinValue = v.min,
                                    MaxValue = v.max,
                                    TypeName = v.dtype,
                                    DataType = v.getType(),
                                    Attributes = v.getAttributes(),
                                    Scale = v.scale ?? 0,
                                    Precision = v.dec,
                                    UnitOfMeasure = v.u,
                                    Alarm = v.getAlarm(),
                                    AccessMask = v.getAccessMask(),
                                    MinConstant = v.minCost,
                                    MaxConstant = v.maxCost
                                }
                            )?.ToArray()
                        ?? new ParameterInfo[0]
                };
                commInfo.Parameters = commInfo.Parameters.ToArray().GroupBy(p => p.Name).Select(g => g.First()).ToArray();
                // The single layout lists every parameter by name only, with no description or
                // layout type.
                commInfo.Layouts = new CommissioningLayoutInfo[]
                {
                    new CommissioningLayoutInfo()
                    {
                        Name = "Parameters",
                        Parameters = commInfo.Parameters.Select(p=> new ParameterLayoutInfo() {Name = p.Name }).ToArray()
                    }
                };
                return commInfo;
            }
        }

        /// <summary>
        /// applicaOptionalSection and pcoOptionalSection are dereferenced without null checks, so
        /// both must be supplied; unlike the ISAI loader, both failure paths call Close(true)
        /// before returning null.
        /// </summary>
        private CommissioningInfo LoadCommissioningInfoFrom2CF(string file2cf, ApplicaOptionalSection applicaOptionalSection, PcoOptionalSection pcoOptionalSection)
        {
            File2CF myPlatFormSetTest = new File2CF();

            myPlatFormSetTest.Load(file2cf);

            // The supervisor port keyed by the layout id holds the variables; a missing key ends
            // loading.
            if (!myPlatFormSetTest.SVPorts.ContainsKey(applicaOptionalSection.LayoutID))
            {
                if (this.PlatformService.IsVerboseDebugEnabled)
                {
                    DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":Layout Id not found on 2CF");
                    DialogService.ShowMessage(new DialogMessageSettings("Layout Id not found on 2CF", CommissioningStrings.Error, DialogMessageType.Error));
                }
                Close(true);
                return null;
            }

            File2CFHelper.HighLevel.CF.SupervisorPort port = myPlatFormSetTest.SVPorts[applicaOptionalSection.LayoutID];

            // Check layout CRC
            if (!string.Equals(port.Crc, string.Join("", applicaOptionalSection.LayoutCRC.Select(b => string.Format("{0:X2}", b))), StringComparison.InvariantCultureIgnoreCase))
            {
                DebugLogsUtils.WriteLine(CommissioningStrings.Error + ":" + ApplicaStrings.MemoryLayoutMismatch);
                if (this.PlatformService.IsVerboseDebugEnabled)
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MemoryLayoutMismatch, null,
                        new Action[] { null, () =>
                        {
                            DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(TroubleshootingStrings.MemoryLayoutMismatchCause, TroubleshootingStrings.MemoryLayoutMismatchDevSuggestion));
                        } }, DialogMessageType.Warning, DialogButton.OKSupport));
                }
                else
                {
                    DialogService.ShowMessage(new DialogMessageSettings(ApplicaStrings.MemoryLayoutMismatch, DialogMessageType.Warning, DialogButton.OK));
                }
                Close(true);
                return null;
            }

            // The layout and the parameter list are both built from the port's variables, with no
            // deduplication by name.
            var commInfo = new CommissioningInfo()
            {
                Info = new ApplicationInfo()
                {
                    Name = myPlatFormSetTest.Device.HWType,
                    Version = applicaOptionalSection.ProjectRelease,
                    Guid = applicaOptionalSection.ProjectID,
                },
                Layouts = new CommissioningLayoutInfo[]
                {
                    new CommissioningLayoutInfo()
                    {
                        Type = CommissioningLayoutType.Parameters,
                        Parameters = port.Variables.Select(p => FromSVVariable(p.Value, pcoOptionalSection.ProtocolKind, pcoOptionalSection.SupervisorExtension)).ToArray() ?? new ParameterLayoutInfo[0],
                        Name = "Parameters"
                    }
                },
                Parameters = port.Variables.Select(p => CreateParameterInfo(p.Value))?.ToArray() ?? new ParameterInfo[0]
            };
            return commInfo;
        }

        /// <summary>
        /// Pairs each alarm-flagged parameter that has a Watch with a code parameter: the first
        /// active alarm with the same name supplies a Code, and the parameter named by that Code
        /// becomes ParamCode. ParamCode is null when there is no such alarm or parameter.
        /// </summary>
        private List<ParamNameCode> GetAlarmsParameterAssociationList()
        {
            var parameters = Workspace.Parameters.ToList();
            return parameters?.Where(p => p.HasAttribute(ParameterAttributes.Alarm) && p.Watch != null)?.Select(p => new ParamNameCode() { ParamName = p, ParamCode = parameters.FirstOrDefault(param => param.Name == Workspace.AlarmsActive.FirstOrDefault(a => a.Name == p.Name)?.Code) }).ToList();
        }

        /// <summary>
        /// Replays one event into the history. An On always appends an entry with only a start
        /// time. An Off closes the last-added open entry with the same code that started at or
        /// before it, a null Off time matching any start; an Off with no open entry is dropped.
        /// Example: On 10:00, On 10:02, Off 10:05 leaves 10:00 open and gives 10:02–10:05. IsActive
        /// is false on every entry created here.
        /// </summary>
        private void FindIfExistingOnListAndUpdateIt(List<AlarmInfoModel> alarmList, AlarmStatus status, DateTime? timestamp, string code, string name, string description)
        {
            if(status == AlarmStatus.On)
            {
                alarmList.Add(new AlarmInfoModel()
                {
                    AlarmCode = code,
                    Description = description ?? string.Empty,
                    AlarmName = name ?? code,
                    IsActive = false,
                    DateTimeStart = timestamp
                });
            }
            else
            {
                var alarm = alarmList.LastOrDefault(ai => ai.AlarmCode == code && ai.IsActive == false && ai.DateTimeEnd == null && ai.DateTimeStart != null && ai.DateTimeStart <= (timestamp ?? DateTime.MaxValue));
                if(alarm != null)
                {
                    // The Off event supplies the description only when the On event left it empty.
                    if(string.IsNullOrEmpty(alarm.Description))
                    {
                        alarm.Description = description ?? string.Empty;
                    }
                    alarm.DateTimeEnd = timestamp;
                }
            }
        }

        /// <summary>
        /// True when SearchText appears, ignoring case, in the name, a non-blank description or any
        /// tag name; an empty SearchText matches every parameter, since IndexOf of an empty string
        /// returns 0.
        /// </summary>
        private bool ShowParameter(Parameter parameter)
        {
            if (parameter.Name.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            if (!String.IsNullOrWhiteSpace(parameter.Description) && parameter.Description.IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return true;
            }

            if (parameter.Tags.Any(tag => tag.Name().IndexOf(SearchText, StringComparison.OrdinalIgnoreCase) >= 0))
            {
                return true;
            }
            return false;
        }
    }
}
