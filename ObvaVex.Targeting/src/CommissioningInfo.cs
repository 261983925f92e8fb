/*
 * Holds an application's commissioning data (application and device info, parameters, layouts,
 * alarms and logs), read from and written to XML with short element names through XmlUtils.
 * Validate checks each parameter's default, minimum and maximum texts: each must parse for the
 * parameter's data kind unless it names another parameter. When both bounds are present, Min must
 * not exceed Max and the default must lie between them.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Targeting
{
    [XmlRoot("CI")]
    public class CommissioningInfo
    {
        public const string NfcLayoutName = "NFC";

        public const string ParametersLayoutName = "Parameters";

        /// <summary>
        /// Parsed bounds for one parameter. The Present flags separate real numbers from absent or
        /// parameter-named values, whose number is left as NaN.
        /// </summary>
        private struct ParValidateInfo
        {
            public double Default;
            public double Min;
            public double Max;
            public bool DefaultPresent;
            public bool MinPresent;
            public bool MaxPresent;
        }

        [XmlAttribute("V")]
        public string Version { get; set; } = "1.0";

        [XmlElement("I")]
        public ApplicationInfo Info { get; set; }

        [XmlElement("DI")]
        public DeviceInfo DeviceInfo { get; set; } = new DeviceInfo();

        /// <summary>
        /// Under XmlSerializer's Specified convention, DeviceInfo is written only when this
        /// property is true, so a device info equal to DeviceInfo.Default is left out.
        /// </summary>
        [XmlIgnore]
        public bool DeviceInfoSpecified => !this.DeviceInfo.Equals(DeviceInfo.Default);

        [XmlArray("PS"), XmlArrayItem("P")]
        public ParameterInfo[] Parameters { get; set; } = new ParameterInfo[] { };

        [XmlArray("LS"), XmlArrayItem("L")]
        public CommissioningLayoutInfo[] Layouts { get; set; } = new CommissioningLayoutInfo[] { };

        [XmlArray("AS"), XmlArrayItem("A")]
        public ParametersAlarmInfo[] Alarms { get; set; } = new ParametersAlarmInfo[] { };

        [XmlArray("AOS"), XmlArrayItem("A")]
        public ParametersAlarmInfo[] AlarmsOS { get; set; } = new ParametersAlarmInfo[] { };

        [XmlArray("ACS"), XmlArrayItem("A")]
        public ParametersAlarmActiveInfo[] AlarmsActive { get; set; } = new ParametersAlarmActiveInfo[] { };

        [XmlArray("LG"), XmlArrayItem("L")]
        public ParametersLogInfo[] Logs { get; set; } = new ParametersLogInfo[] { };

        /// <summary>
        /// Returns the first parameter with exactly this name, or null.
        /// </summary>
        public ParameterInfo GetParameter(string name)
        {
            return Parameters.FirstOrDefault(item => item.Name == name);
        }

        public CommissioningLayoutInfo GetLayout(string name)
        {
            return Layouts.FirstOrDefault(item => item.Name == name);
        }
        /// <summary>
        /// Returns every layout of the given type, possibly an empty list, whereas the name
        /// overload returns only the first match or null.
        /// </summary>
        public System.Collections.Generic.List<CommissioningLayoutInfo> GetLayout(CommissioningLayoutType type)
        {
            return Layouts.Where(item => item.Type == type).ToList();
        }

        public void Save(string filePath)
        {
            XmlUtils.ToXml(this, filePath, false, false, true);
        }

        /// <summary>
        ///  Min &lt;= Max and default within [Min, Max].
        /// </summary>
        /// <returns>Error.</returns>
        public string Validate()
        {
            // Stops at the first failing parameter. The result is null when there are no
            // parameters and empty when all pass; otherwise it is the message with the failing
            // parameter's name appended.
            string error = null;
            string errorPar = string.Empty;
            foreach (var par in Parameters)
            {
                errorPar = par.Name;
                error = ValidatePar(par, out var info);
                if (!string.IsNullOrEmpty(error))
                {
                    break;
                }

                // Check if all present
                if (info.MinPresent && info.MaxPresent)
                {
                    // Check Min <= Max
                    if (info.Min > info.Max)
                    {
                        // Example: Min 10 with Max 5 stops validation here, with both numbers in
                        // the message.
                        error = string.Format(TargetingStrings.MinMustBeLessThanMax_0_1, info.Min, info.Max);
                        break;
                    }
                    // Check if Default outside the [Min, Max]
                    if (info.DefaultPresent && ((info.Default < info.Min) || (info.Default > info.Max)))
                    {
                        // Reached for a default outside the range, such as default 150 with Min 0
                        // and Max 100. A default with only one bound present is never
                        // range-checked.
                        error = string.Format(TargetingStrings.DefaultMustBeBetweenMinMax_0_1_2, info.Default, info.Min, info.Max);
                        break;
                    }
                }
            }

            if (string.IsNullOrEmpty(error))
            {
                return error;
            }

            return error + " (" + TargetingStrings.Parameter + ": " + errorPar + ")";
        }

        private string ValidatePar(ParameterInfo par, out ParValidateInfo info)
        {
            // Checks each value in turn and returns at the first failure, with the offending text
            // appended. On success the returned error is the empty string from the last check.
            info = default(ParValidateInfo);

            // DefaultValue
            string error = ValidateValue(par.DefaultValue, par.DataKind, out var n, out info.DefaultPresent);
            if (!string.IsNullOrEmpty(error))
            {
                return error + " (" + TargetingStrings.DefaultValue + " = " + par.DefaultValue + ")";
            }

            info.Default = n;

            // Min
            error = ValidateValue(par.Min, par.DataKind, out n, out info.MinPresent);
            if (!string.IsNullOrEmpty(error))
            {
                return error + " (" + TargetingStrings.MinimumValue + " = " + par.Min + ")";
            }

            info.Min = n;

            // Max
            error = ValidateValue(par.Max, par.DataKind, out n, out info.MaxPresent);
            if (!string.IsNullOrEmpty(error))
            {
                return error + " (" + TargetingStrings.MaximumValue + " = " + par.Max + ")";
            }

            info.Max = n;

            return error;
        }

        private string ValidateValue(string value, DataKind kind, out double val, out bool present)
        {
            var error = string.Empty;

            present = false;
            val = double.NaN;

            if (!string.IsNullOrEmpty(value))
            {
                // A value equal to another parameter's name counts as a reference, not a number,
                // so it is neither parsed nor counted as present.
                if (GetParameter(value) == null)
                {
                    ValueUnion vu;
                    // The parse error text, empty on success, becomes the result; the parsed value
                    // is then converted to double for the range checks.
                    error = DataTypeConverter.TryParseValue(value, kind, out vu);
                    if (string.IsNullOrEmpty(error))
                    {
                        val = vu.ToValue<double>(kind);
                        present = true;
                    }
                }
            }
            return error;
        }

        /// <summary>
        /// Both loaders return whatever XmlUtils deserializes, one from a file path and the other
        /// from a byte buffer.
        /// </summary>
        public static CommissioningInfo Load(string filePath)
        {
            return XmlUtils.FromXml<CommissioningInfo>(filePath);
        }

        public static CommissioningInfo Load(byte[] buffer)
        {
            return XmlUtils.FromXml<CommissioningInfo>(buffer);
        }
    }
}
