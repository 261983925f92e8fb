/*
 * Builds a read-only metric description from JSON and implements IRemoteMetric. The constructor
 * maps the numeric type code to DType, derives ReadOnly from an optional writeable flag, and
 * copies the unit, limits, decimals and descriptions. Max and Min stay strings, so callers parse
 * them as the type requires.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using ObvaVex.Components.Entities;
using ObvaVex.Commissioning.Contracts;
using ObvaVex.Commissioning.BusinessModels;
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Commissioning.Mobile.Services;
using ObvaVex.Targeting;
using ObvaVex.Components.Services;
using ObvaVex.Commissioning.Mobile.Services.Contracts;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class WelsaliaMetric : IRemoteMetric
    {
        #region IRemoteMetric

        public string ID { get; }

        public bool IsDeprecated { get; }

        public string UoMLabel { get; }

        public bool? IsAlarm { get; }

        public DType Type{ get; }

        public string Max { get; }

        public string Min { get; }

        public int? Decimals { get; }

        public bool ReadOnly { get; }

        public Dictionary<string, string> Descriptions { get; }

        [JsonConstructor]
        public WelsaliaMetric(string id, bool isdeprecated, string um, bool isalarm, int type, string max, string min, int? decimals, bool? iswriteable, Dictionary<string, string> descr)
        {
            ID = id;
            IsDeprecated = isdeprecated;
            UoMLabel = um;
            // The parameter is a plain bool, so IsAlarm is never null in this class.
            IsAlarm = isalarm;
            // The codes map 0 to INT, 1 to REAL, 2 to BOOL and 3 to STRING; any other code matches
            // no case and leaves Type at its default, INT, so a code of 7 reads as INT.
            switch (type)
            {
                case 0:
                    Type = DType.INT;
                    break;
                case 1:
                    Type = DType.REAL;
                    break;
                case 2:
                    Type = DType.BOOL;
                    break;
                case 3:
                    Type = DType.STRING;
                    break;
            }
            Max = max;
            Min = min;
            Decimals = decimals;
            // A missing flag counts as writeable: null gives ReadOnly false, true gives false, and
            // false gives true.
            ReadOnly = !(iswriteable ?? true);
            Descriptions = descr;
        }

        #endregion
    }
}
