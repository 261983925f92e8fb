/*
 * Converts a supervisor variable description into a ParameterInfo the workspace can show. Name and
 * read-only access are copied. Limits and default are scaled by 0.1 for FLOAT variables, unless a
 * reference name replaces the limit. Numeric category and unit codes become fixed English labels
 * unless custom text is given, and the data kind is chosen from the variable type. A small filter
 * row type caches a trimmed parameter name derived from its node, and another type pairs two
 * Parameters.
 */
using File2CFHelper.HighLevel.CF;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Modbus;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.Services;
using ObvaVex.Commissioning.Services;
using ObvaVex.Commissioning.ViewModels;
using ObvaVex.Targeting;
using ObvaVex.Targeting.DataLogs;
using System;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Services
{
    /// <summary>
    /// Class that contains all the variables and methods related to the loaded Workspace
    /// </summary>
    public partial class MobileWorkspace : WorkspaceDesignerViewModel
    {
        /// <summary>
        /// Builds a ParameterInfo from an SVVariable, or returns null for a type other than DIGIT,
        /// BITMASK, FLOAT or INT. In that case every field is filled before the type switch
        /// discards the result, so callers must check for null.
        /// </summary>
        internal static ParameterInfo CreateParameterInfo(SVVariable variable)
        {
            ParameterInfo p = new ParameterInfo();
            p.Name = variable.Name;
            // Only RW equal to Read makes the parameter read-only; every other access value leaves
            // it writable.
            p.ReadOnly = (variable.RW == SVVarRW.Read);
            // A non-blank MaxRifName is used as the maximum text in place of the number. Otherwise
            // the number is scaled and formatted with the current culture. A FLOAT with Max 255
            // becomes 255 × 0.1f = "25.5" (with a comma in cultures that use one), and an INT with
            // Max 255 stays "255".
            p.Max = String.IsNullOrWhiteSpace(variable.MaxRifName) ? (variable.Max * ((variable.Type == SVVarType.FLOAT) ? 0.1f : 1.00f)).ToString() : variable.MaxRifName;
            // The minimum follows the same rule, with MinRifName as the alternative text.
            p.Min = String.IsNullOrWhiteSpace(variable.MinRifName) ? (variable.Min * ((variable.Type == SVVarType.FLOAT) ? 0.1f : 1.00f)).ToString() : variable.MinRifName;
            // The default has no reference-name alternative and is always the scaled number; a
            // FLOAT default of 200 becomes "20".
            p.DefaultValue = (variable.Default * ((variable.Type == SVVarType.FLOAT) ? 0.1f : 1.00f)).ToString();

            //Attributes
            p.Attributes = 1024u;
            // Bitmask variables add 16384 (bit 14) to the base value 1024, giving 17408; all
            // others keep 1024.
            if (variable.Type == SVVarType.BITMASK)
            {
                p.Attributes |= 16384u;
            }

            //Category
            if (String.IsNullOrWhiteSpace(variable.CustomCategory))
            {
                // Category codes 1 to 61 each select a fixed label. Any other code leaves
                // TagsString as the new ParameterInfo had it. A blank or whitespace-only
                // CustomCategory counts as absent, so the code is used.
                switch (variable.Category)
                {
                    case 1:
                        p.TagsString = "General";
                        break;
                    case 2:
                        p.TagsString = "Commands";
                        break;
                    case 3:
                        p.TagsString = "Alarm and digital inputs configuration";
                        break;
                    case 4:
                        p.TagsString = "Configuration parameters";
                        break;
                    case 5:
                        p.TagsString = "Fan parameters";
                        break;
                    case 6:
                        p.TagsString = "Probe parameters";
                        break;
                    case 7:
                        p.TagsString = "Compressor/solenoid parameters";
                        break;
                    case 8:
                        p.TagsString = "Alarms";
                        break;
                    case 9:
                        p.TagsString = "Outputs";
                        break;
                    case 10:
                        p.TagsString = "Inputs";
                        break;
                    case 11:
                        p.TagsString = "Time bands";
                        break;
                    case 12:
                        p.TagsString = "Analog inputs offset and set point";
                        break;
                    case 13:
                        p.TagsString = "Digital inputs status";
                        break;
                    case 14:
                        p.TagsString = "System status";
                        break;
                    case 15:
                        p.TagsString = "Main parameters";
                        break;
                    case 16:
                        p.TagsString = "Regulation parameters";
                        break;
                    case 17:
                        p.TagsString = "RTC parameters";
                        break;
                    case 18:
                        p.TagsString = "Service tools";
                        break;
                    case 19:
                        p.TagsString = "Nominal loads power";
                        break;
                    case 20:
                        p.TagsString = "Valve parameters";
                        break;
                    case 21:
                        p.TagsString = "Setpoint parameters";
                        break;
                    case 22:
                        p.TagsString = "Plant power and TA calibration";
                        break;
                    case 23:
                        p.TagsString = "Enabling loads shedding";
                        break;
                    case 24:
                        p.TagsString = "Shedding priority";
                        break;
                    case 25:
                        p.TagsString = "Enabling loads through light sensor";
                        break;
                    case 26:
                        p.TagsString = "Enabling loads at STANDARD time bands";
                        break;
                    case 27:
                        p.TagsString = "Enabling loads at SPECIAL time bands";
                        break;
                    case 28:
                        p.TagsString = "Enabling loads out of time bands (from DI n.6)";
                        break;
                    case 29:
                        p.TagsString = "Duty cycle function";
                        break;
                    case 30:
                        p.TagsString = "Minimum OFF time";
                        break;
                    case 31:
                        p.TagsString = "Maximum OFF time";
                        break;
                    case 32:
                        p.TagsString = "Minimum ON time";
                        break;
                    case 33:
                        p.TagsString = "Rate bands";
                        break;
                    case 34:
                        p.TagsString = "Counters";
                        break;
                    case 35:
                        p.TagsString = "Safety parameters";
                        break;
                    case 36:
                        p.TagsString = "Defrost parameters";
                        break;
                    case 37:
                        p.TagsString = "HACCP";
                        break;
                    case 38:
                        p.TagsString = "pLAN/tLAN parameters";
                        break;
                    case 39:
                        // Codes 38 and 39 give the same label.
                        p.TagsString = "pLAN/tLAN parameters";
                        break;
                    case 40:
                        p.TagsString = "Outside alarm";
                        break;
                    case 41:
                        p.TagsString = "HACCP alarm";
                        break;
                    case 42:
                        p.TagsString = "Hardware alarm";
                        break;
                    case 43:
                        p.TagsString = "Compressor alarm";
                        break;
                    case 44:
                        p.TagsString = "Defrost alarm";
                        break;
                    case 45:
                        p.TagsString = "Pressure alarm";
                        break;
                    case 46:
                        p.TagsString = "Temperature alarm";
                        break;
                    case 47:
                        p.TagsString = "Connection alarm";
                        break;
                    case 48:
                        p.TagsString = "Fan alarm";
                        break;
                    case 49:
                        p.TagsString = "Circuit alarm";
                        break;
                    case 50:
                        p.TagsString = "EEV alarm";
                        break;
                    case 51:
                        p.TagsString = "Maintenance alarm";
                        break;
                    case 52:
                        p.TagsString = "Humidity alarm";
                        break;
                    case 53:
                        p.TagsString = "Humidifier alarm";
                        break;
                    case 54:
                        p.TagsString = "Consumption alarm";
                        break;
                    case 55:
                        p.TagsString = "Other";
                        break;
                    case 56:
                        p.TagsString = "Log";
                        break;
                    case 57:
                        p.TagsString = "Defrost scheduling";
                        break;
                    case 58:
                        p.TagsString = "EEV-configuration";
                        break;
                    case 59:
                        p.TagsString = "EEV-setpoint";
                        break;
                    case 60:
                        p.TagsString = "EEV-alarms";
                        break;
                    case 61:
                        p.TagsString = "EEV-other";
                        break;
                }
            }
            else
            {
                // A custom category replaces the code-based label entirely.
                p.TagsString = variable.CustomCategory;
            }

            //UoM
            if (String.IsNullOrWhiteSpace(variable.CustomUnit))
            {
                // Unit codes 1 to 29 each select a fixed symbol. Any other code gives an empty
                // symbol, unlike the category switch, which leaves the value unset. A blank
                // CustomUnit counts as absent.
                switch (variable.Unit)
                {
                    case 1:
                        p.UomSymbol = "C";
                        break;

                    case 2:
                        p.UomSymbol = "C/F";
                        break;

                    case 3:
                        p.UomSymbol = "Pa";
                        break;

                    case 4:
                        p.UomSymbol = "V";
                        break;

                    case 5:
                        p.UomSymbol = "bar";
                        break;

                    case 6:
                        p.UomSymbol = "hour";
                        break;

                    case 7:
                        p.UomSymbol = "min";
                        break;

                    case 8:
                        p.UomSymbol = "sec";
                        break;

                    case 9:
                        p.UomSymbol = "ppm";
                        break;

                    case 10:
                        p.UomSymbol = "num";
                        break;

                    case 11:
                        p.UomSymbol = "day";
                        break;

                    case 12:
                        p.UomSymbol = "month";
                        break;

                    case 13:
                        p.UomSymbol = "year";
                        break;

                    case 14:
                        p.UomSymbol = "%";
                        break;

                    case 15:
                        p.UomSymbol = "Kg / h";
                        break;

                    case 16:
                        p.UomSymbol = "uS / cm";
                        break;

                    case 17:
                        p.UomSymbol = "% Rh";
                        break;

                    case 18:
                        p.UomSymbol = "% Rh - %";
                        break;

                    case 19:
                        p.UomSymbol = "bar / PSI";
                        break;

                    case 20:
                        p.UomSymbol = "ms";
                        break;

                    case 21:
                        p.UomSymbol = "% Rh – C";
                        break;

                    case 22:
                        p.UomSymbol = "% -C / F";
                        break;

                    case 23:
                        p.UomSymbol = "RPM / 30";
                        break;

                    case 24:
                        p.UomSymbol = "A";
                        break;

                    case 25:
                        p.UomSymbol = "% -C";
                        break;

                    case 26:
                        // Symbols are stored exactly as written, including degree signs and the en
                        // dash in code 21.
                        p.UomSymbol = "°C / °F / barg";
                        break;

                    case 27:
                        p.UomSymbol = "barg";
                        break;

                    case 28:
                        p.UomSymbol = "K";
                        break;

                    case 29:
                        p.UomSymbol = "steps";
                        break;

                    default:
                        p.UomSymbol = "";
                        break;
                }
            }
            else
            {
                // A custom unit replaces the code-based symbol entirely.
                p.UomSymbol = variable.CustomUnit;
            }

            //DataKind
            switch (variable.Type)
            {
                // DIGIT and BITMASK variables are both treated as booleans.
                case SVVarType.DIGIT:
                case SVVarType.BITMASK:
                    p.DataKind = DataKind.BOOL;
                    break;

                case SVVarType.FLOAT:
                    p.DataKind = DataKind.REAL;
                    break;

                case SVVarType.INT:
                    // INT maps to INT or UINT according to the Signed flag; only INT variables
                    // look at this flag.
                    if (variable.Signed)
                    {
                        p.DataKind = DataKind.INT;
                    }
                    else
                    {
                        p.DataKind = DataKind.UINT;
                    }
                    break;

                default:
                    // An unhandled type returns null instead of a partly filled parameter.
                    return null;
            }
            return p;
        }

        /// <summary>
        /// Row of a node filter: the node path, an existence value kept as text, and a name derived
        /// from the node.
        /// </summary>
        private class FilterRow
        {
            string name;
            public string Node { get; set; }
            public string Exists { get; set; }
            /// <summary>
            /// Name is computed from Node on first read and cached. Changing Node later does not
            /// refresh it. If the helper returns null, it is called again on the next read.
            /// </summary>
            public string Name => name ?? (name = AtviseUtilities.GetParameterTrimmedName(Node));
        }

        /// <summary>
        /// Pairs the Parameter holding a name with the Parameter holding a code.
        /// </summary>
        public class ParamNameCode
        {
            public Parameter ParamName { get; set; }
            public Parameter ParamCode { get; set; }
        }
    }
}
