/*
 * Ties one parameter to an HTTP manager for RED. The constructor creates an HttpSection named
 * after the parameter and subscribes to its changes. TryParse turns raw values from RED into a
 * ValueUnion according to DataKind. Write only queues a section on the manager instead of sending
 * it right away.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Targeting;
using System;

namespace ObvaVex.Commissioning.Mobile.Red
{
    public class RedWatch : BaseHttpWatch
    {
        public RedWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo) : base(baseHttpManager, parameterInfo)
        {
            // The section name must equal the parameter name because the manager routes read
            // values to sections by matching names.
            HttpSection = new HttpSection(parameterInfo.Name);
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        public override bool TryParse(object val, out ValueUnion? result)
        {
            result = null;

            // A missing value counts as success with a null result, not as a parse failure.
            if (val == null)
                return true;

            var rs = new HttpValueUnion();
            try
            {
                switch (DataKind)
                {
                    case DataKind.BOOL:
                        // bool.TryParse accepts only "true" or "false" text, ignoring case;
                        // otherwise the numeric fallback gives "1" as true and "0" or "-1" as
                        // false, since only values above 0 count as true.
                        if (!bool.TryParse(val?.ToString(), out rs.BOOL))
                        {
                            //Pueden devolver un "1" como valor para un TRUE.
                            if (double.TryParse(val?.ToString(), out var v))
                                rs.BOOL = v > 0;
                            else
                                return false;
                        }
                        break;
                    case DataKind.LREAL:
                        // double.TryParse uses the current culture, so the accepted decimal
                        // separator follows the device locale.
                        if (!double.TryParse(val?.ToString(), out rs.LREAL)) return false;
                        break;
                    case DataKind.LINT:
                        if (!long.TryParse(val?.ToString(), out rs.LINT)) return false;
                        break;
                    case DataKind.STRING:
                        // A non-string value throws InvalidCastException here, which the catch
                        // turns into false. DataKinds without a case leave rs at its default and
                        // still return true.
                        rs.STRING = (string)val;
                        break;
                }
            }
            catch (Exception) { return false; }
            result = rs;
            return true;
        }

        public override bool Write(object val)
        {
            // Each call queues a new section. The true result means only that the write was
            // queued, not that RED accepted it.
            baseHttpManager.AddWriteSection(new HttpSection(parameterInfo.Name) { Value = val });
            return true;
        }
    }
}
