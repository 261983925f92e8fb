/*
 * Watches one variable read through a PGDX display. The monitored section is named after the
 * parameter and is hooked to HttpSection_PropertyChanged.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Targeting;
using System;
using System.Globalization;

namespace ObvaVex.Commissioning.Mobile.Pgdx
{
    /// <summary>
    /// Watch of a variable read through a PGDX display (<see cref="PgdxManager"/>).
    /// </summary>
    public class PgdxWatch : BaseHttpWatch
    {
        public PgdxWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo)
            : base(baseHttpManager, parameterInfo)
        {
            HttpSection = new HttpSection(parameterInfo.Name);
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        public override bool TryParse(object val, out ValueUnion? result)
        {
            result = null;
            // A missing value counts as parsed, with a null result.
            if (val == null)
                return true;
            try
            {
                // Any other value is parsed from its invariant-culture text, so a parse error or a
                // thrown exception gives false.
                if (!string.IsNullOrEmpty(Convert.ToString(val, CultureInfo.InvariantCulture).TryParseValue(DataKind, out ValueUnion parsed)))
                    return false;
                result = parsed;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public override bool Write(object val)
        {
            // Queues a separate section holding the value and leaves the monitored one unchanged;
            // val is not validated, so the result is true.
            baseHttpManager.AddWriteSection(new HttpSection(parameterInfo.Name) { Value = val });
            return true;
        }
    }
}
