/*
 * Binds one target parameter to the CPCO HTTP managers. It keeps an HttpSection named after the
 * parameter, whose value changes reach HttpSection_PropertyChanged. Raw values are converted
 * through DataTypeConverter, and each write becomes a new section queued on the manager.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Targeting;
using System;

namespace ObvaVex.Commissioning.Mobile.CpcoWeb
{
    public class CpcoWebWatch : BaseHttpWatch
    {
        public CpcoWebWatch(BaseHttpManager baseHttpManager, Targeting.ParameterInfo parameterInfo)
            : base(baseHttpManager, parameterInfo)
        {
            // The section carries the parameter name, because both managers match reply data to
            // sections by name.
            HttpSection = new HttpSection(parameterInfo.Name);
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        public override bool TryParse(object val, out ValueUnion? result)
        {
            result = null;
            try
            {
                ValueUnion valParsed;
                // The value becomes invariant-culture text first, so 1.5 reads as "1.5" in any
                // locale. The converter's return value is ignored, and only an exception makes
                // TryParse return false.
                DataTypeConverter.TryParseValue(Convert.ToString(val, System.Globalization.CultureInfo.InvariantCulture), DataKind, out valParsed);
                result = valParsed;
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public override bool Write(ValueUnion val)
        {
            // Picks the ValueUnion member that matches DataKind. BYTE reads the USINT member, and
            // kinds not listed return false without writing.
            switch (DataKind)
            {
                case DataKind.SINT: return Write(val.SINT);
                case DataKind.INT: return Write(val.INT);
                case DataKind.DINT: return Write(val.DINT);
                case DataKind.LINT: return Write(val.LINT);
                case DataKind.USINT: return Write(val.USINT);
                case DataKind.BYTE: return Write(val.USINT);
                case DataKind.UINT: return Write(val.UINT);
                case DataKind.UDINT: return Write(val.UDINT);
                case DataKind.ULINT: return Write(val.ULINT);
                case DataKind.REAL: return Write(val.REAL);
                case DataKind.LREAL: return Write(val.LREAL);
                case DataKind.STRING: return Write(val.STRING);
                case DataKind.TIME: return Write(val.TIME);
                case DataKind.DATE: return Write(val.DATE);
            }
            return false;
        }

        public override bool Write(object val)
        {
            // Queues a fresh section for each write. The true result means the section was handed
            // to AddWriteSection, not that the device accepted it.
            baseHttpManager.AddWriteSection(new HttpSection(parameterInfo.Name) { Value = val });
            return true;
        }
    }
}
