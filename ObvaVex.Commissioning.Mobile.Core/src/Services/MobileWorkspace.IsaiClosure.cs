/*
 * Builds parameter descriptions and memory-layout records for a controller from configuration data
 * already loaded into tmpResult, and can tell the user about a layout mismatch. Modbus slave
 * points get two views: a layout (address, register kind, width, byte order) and a parameter
 * (type, access, unit, flags, limits, categories). Log variables get the same two views in a
 * reduced form. Every lookup joins on a variable id against the main items, the extension names,
 * the alarm list and the field file, so a missing entry leaves the matching property null or at
 * its default. The unit zone is read from applicaOptionalSection on every call, so changing that
 * section affects the next descriptions built.
 */
using Pribero.Compiler.DataModel;
using ObvaVex.Commissioning.Mobile.Cpco;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Resources;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Components.Services;
using ObvaVex.Targeting;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Essentials;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Defines a workspace with design time information
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        private sealed partial class ie
        {
            /// <summary>
            /// devEndianness is the device-wide byte order; it applies only to the multi-register
            /// Int and Float point types, and only when the point carries no order of its own.
            /// </summary>
            internal ParameterLayoutInfo bwm(ISAI_ModbusSlavePointT point, int devEndianness)
            {
                var layout = new ParameterLayoutInfo();
                // Null when no main item has this id; then no Factor is set below.
                ISAI_VarTypeT? varType = tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == point.varId)?.type;

                bool isSingleRegister = point.type == ISAI_PointModbusTypeT.Coil
                    || point.type == ISAI_PointModbusTypeT.DiscreteInput
                    || point.type == ISAI_PointModbusTypeT.HoldingRegister
                    || point.type == ISAI_PointModbusTypeT.InputRegister;
                // An explicit end on the point always wins; otherwise plain types get the default
                // order and Int/Float types get the device order. For example, with devEndianness
                // 1, a HoldingRegisterFloat without end gets (Endianness)1, while a Coil on the
                // same device gets default.
                layout.Endianness = point.endSpecified
                    ? (Endianness)point.end
                    : isSingleRegister ? default(Endianness) : (Endianness)devEndianness;

                // Holding types map to Kind 2 and input types to Kind 3, whether plain or
                // Int/Float; the Int/Float variants differ only by Dimension 2. A type not listed
                // here leaves Kind and Dimension at their defaults.
                switch (point.type)
                {
                    case ISAI_PointModbusTypeT.Coil:
                        layout.Kind = 0;
                        break;
                    case ISAI_PointModbusTypeT.DiscreteInput:
                        layout.Kind = 1;
                        break;
                    case ISAI_PointModbusTypeT.HoldingRegister:
                        layout.Kind = 2;
                        // Only plain registers bound to a REAL or LREAL variable get Factor 0.1;
                        // every other case keeps the default factor.
                        if (varType == ISAI_VarTypeT.REAL || varType == ISAI_VarTypeT.LREAL)
                        {
                            layout.Factor = 0.1f;
                        }
                        break;
                    case ISAI_PointModbusTypeT.InputRegister:
                        layout.Kind = 3;
                        if (varType == ISAI_VarTypeT.REAL || varType == ISAI_VarTypeT.LREAL)
                        {
                            layout.Factor = 0.1f;
                        }
                        break;
                    case ISAI_PointModbusTypeT.HoldingRegisterInt:
                        layout.Kind = 2;
                        layout.Dimension = 2;
                        break;
                    case ISAI_PointModbusTypeT.InputRegisterInt:
                        layout.Kind = 3;
                        layout.Dimension = 2;
                        break;
                    case ISAI_PointModbusTypeT.HoldingRegisterFloat:
                        layout.Kind = 2;
                        layout.Dimension = 2;
                        break;
                    case ISAI_PointModbusTypeT.InputRegisterFloat:
                        layout.Kind = 3;
                        layout.Dimension = 2;
                        break;
                }

                // uint.Parse throws on text that is not an unsigned decimal or is out of range, so
                // addr must be numeric; bwn falls back to 0 instead.
                layout.Offset = uint.Parse(point.addr);
                // Null when no extension entry has this variable id.
                layout.Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == point.varId)?.n;
                return layout;
            }

            /// <summary>
            /// Empty, missing or non-numeric offset or bit text gives 0, so such a value reads the
            /// same as a real offset or bit of 0.
            /// </summary>
            internal ParameterLayoutInfo bwn(ISAI_LogVarT logVar)
            {
                uint offset;
                uint bit;
                var layout = new ParameterLayoutInfo
                {
                    Offset = uint.TryParse(logVar.o, out offset) ? offset : 0,
                    Bit = uint.TryParse(logVar.b, out bit) ? bit : 0
                };
                layout.Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == logVar.varId)?.n;
                return layout;
            }

            /// <summary>
            /// Attributes start at 512 and ReadOnly follows the point's write mode; a missing main
            /// item makes DataKind fall back to the default var type.
            /// </summary>
            internal ParameterInfo bwo(ISAI_ModbusSlavePointT point)
            {
                ISAI_MainFileItemT mainItem = tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == point.varId);
                var parameter = new ParameterInfo
                {
                    DataKind = CpcoUtils.GetVarType(mainItem?.type ?? default(ISAI_VarTypeT)),
                    ReadOnly = point.w == ISAI_PointWriteT.Read,
                    Attributes = 512u
                };
                parameter.Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == point.varId)?.n;

                // The zone index is 0 when there is no section. If that zone's table has an entry
                // for the variable's unit, the converted unit To is stored; otherwise the
                // variable's own unit is used. A missing main item is looked up as None.
                int zone = applicaOptionalSection?.UnityOfMeasurement ?? 0;
                ISAI_VarUoMT? uom = ISAIConversionService.Zones.TryGetValue((ISAI_UoMZoneIndexT)zone, out var conversions)
                    && conversions.TryGetValue(mainItem?.uom ?? ISAI_VarUoMT.None, out var conversion)
                    ? conversion.To
                    : mainItem?.uom;
                parameter.ISAI_UoM = (int)uom.GetValueOrDefault();

                // Any alarm item whose actId equals the variable id adds 16384 to Attributes; with
                // 512 already set this gives 16896.
                if (tmpResult.isai_alm?.Items?.FirstOrDefault(a => a.actId == point.varId) != null)
                {
                    parameter.Attributes |= 16384u;
                }

                // The field-file entry supplies categories and limits; without it, Min, Max and
                // TagsString stay unset.
                CFieldVariable cfieldVar = tmpResult.cfield?.vars.v.FirstOrDefault(variable => variable.id == point.varId);
                if (cfieldVar != null)
                {
                    var categories = new List<string>();
                    // Each category reference is resolved to its name by id. An unknown id adds
                    // null, which string.Join writes as empty text, so two categories around an
                    // unknown one give "A,,B".
                    cfieldVar.cat?.ForEach(c => categories.Add(tmpResult.cfield?.cats?.cat?.FirstOrDefault(cat => cat.id == c.id)?.n));

                    // Order of precedence: the literal value first, then the name (not the value)
                    // of the variable that minId refers to, then the IEEE text passed through aih
                    // and read as a single-precision float, formatted with the current culture.
                    if (!string.IsNullOrWhiteSpace(cfieldVar.minV))
                    {
                        parameter.Min = cfieldVar.minV;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.minId))
                    {
                        parameter.Min = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.minId)?.n;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.minVIEEE))
                    {
                        parameter.Min = BitConverter.ToSingle(MobileWorkspace.aih(cfieldVar.minVIEEE), 0).ToString();
                    }

                    // Max uses the same three-step precedence as Min.
                    if (!string.IsNullOrWhiteSpace(cfieldVar.maxV))
                    {
                        parameter.Max = cfieldVar.maxV;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.maxId))
                    {
                        parameter.Max = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.maxId)?.n;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.maxVIEEE))
                    {
                        parameter.Max = BitConverter.ToSingle(MobileWorkspace.aih(cfieldVar.maxVIEEE), 0).ToString();
                    }

                    parameter.TagsString = string.Join(",", categories);
                }

                return parameter;
            }

            /// <summary>
            /// Only type, name and unit are filled in: there is no ReadOnly, Attributes, alarm
            /// flag, limits or categories for log variables.
            /// </summary>
            internal ParameterInfo bwp(ISAI_LogVarT logVar)
            {
                ISAI_MainFileItemT mainItem = tmpResult.isai_main?.Items?.FirstOrDefault(item => item.id == logVar.varId);
                var parameter = new ParameterInfo
                {
                    DataKind = CpcoUtils.GetVarType(mainItem?.type ?? default(ISAI_VarTypeT))
                };
                parameter.Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == logVar.varId)?.n;

                int zone = applicaOptionalSection?.UnityOfMeasurement ?? 0;
                ISAI_VarUoMT? uom = ISAIConversionService.Zones.TryGetValue((ISAI_UoMZoneIndexT)zone, out var conversions)
                    && conversions.TryGetValue(mainItem?.uom ?? ISAI_VarUoMT.None, out var conversion)
                    ? conversion.To
                    : mainItem?.uom;
                parameter.ISAI_UoM = (int)uom.GetValueOrDefault();
                return parameter;
            }

            /// <summary>
            /// Builds the same description as bwo, keyed on the main item itself; ReadOnly is true
            /// when w is False.
            /// </summary>
            internal ParameterInfo bwq(ISAI_MainFileItemT item)
            {
                var parameter = new ParameterInfo
                {
                    DataKind = CpcoUtils.GetVarType(item?.type ?? default(ISAI_VarTypeT)),
                    ReadOnly = item.w == IsaiBoolT.False,
                    Attributes = 512u
                };
                parameter.Name = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == item.id)?.n;

                int zone = applicaOptionalSection?.UnityOfMeasurement ?? 0;
                ISAI_VarUoMT? uom = ISAIConversionService.Zones.TryGetValue((ISAI_UoMZoneIndexT)zone, out var conversions)
                    && conversions.TryGetValue(item?.uom ?? ISAI_VarUoMT.None, out var conversion)
                    ? conversion.To
                    : item?.uom;
                parameter.ISAI_UoM = (int)uom.Value;

                if (tmpResult.isai_alm?.Items?.FirstOrDefault(a => a.actId == item.id) != null)
                {
                    parameter.Attributes |= 16384u;
                }

                // Same categories and limits resolution as bwo, keyed on item.id.
                CFieldVariable cfieldVar = tmpResult.cfield?.vars.v.FirstOrDefault(variable => variable.id == item.id);
                if (cfieldVar != null)
                {
                    var categories = new List<string>();
                    cfieldVar.cat?.ForEach(c => categories.Add(tmpResult.cfield?.cats?.cat?.FirstOrDefault(cat => cat.id == c.id)?.n));

                    if (!string.IsNullOrWhiteSpace(cfieldVar.minV))
                    {
                        parameter.Min = cfieldVar.minV;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.minId))
                    {
                        parameter.Min = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.minId)?.n;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.minVIEEE))
                    {
                        parameter.Min = BitConverter.ToSingle(MobileWorkspace.aih(cfieldVar.minVIEEE), 0).ToString();
                    }

                    if (!string.IsNullOrWhiteSpace(cfieldVar.maxV))
                    {
                        parameter.Max = cfieldVar.maxV;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.maxId))
                    {
                        parameter.Max = tmpResult.isai_ext?.e?.FirstOrDefault(e => e.varId == cfieldVar.maxId)?.n;
                    }
                    else if (!string.IsNullOrWhiteSpace(cfieldVar.maxVIEEE))
                    {
                        parameter.Max = BitConverter.ToSingle(MobileWorkspace.aih(cfieldVar.maxVIEEE), 0).ToString();
                    }

                    parameter.TagsString = string.Join(",", categories);
                }

                return parameter;
            }

            /// <summary>
            /// Predicate that matches the line item whose id equals the section's LayoutID rendered
            /// as text; applicaOptionalSection is not null-checked here.
            /// </summary>
            internal bool bwr(ISAI_LineFileItemT item)
            {
                return item.id == applicaOptionalSection.LayoutID.ToString();
            }

            /// <summary>
            /// Shows the memory-layout mismatch cause and developer suggestion through bwj's dialog
            /// service; it changes no state.
            /// </summary>
            internal void bws()
            {
                bwj.DialogService.ShowTroubleshootingMessage(new DialogTroubleshootingSettings(
                    TroubleshootingStrings.MemoryLayoutMismatchCause,
                    TroubleshootingStrings.MemoryLayoutMismatchDevSuggestion));
            }

            /// <summary>
            /// Delegates to bwo, so parameters built here are identical to bwo's.
            /// </summary>
            internal ParameterInfo bwt(ISAI_ModbusSlavePointT p)
            {
                return bwo(p);
            }

            /// <summary>
            /// Select is deferred: bwv runs for each log variable only when the result is
            /// enumerated, and again on every enumeration.
            /// </summary>
            internal IEnumerable<ParameterInfo> bwu(ISAI_LogFileItemT item)
            {
                return item.logVars.v.Select(bwv);
            }
        }
    }
}
