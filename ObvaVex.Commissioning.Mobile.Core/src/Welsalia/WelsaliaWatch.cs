/*
 * Watches one parameter over HTTP for the Welsalia manager. Its section name is the parameter name
 * prefixed with "@", and that is also the Name WelsaliaManager sends as the metric code. TryParse
 * turns a raw response value into an HttpValueUnion according to the base DataKind. Write only
 * queues a section on the manager and returns straight away.
 */
using ObvaVex.Commissioning.Mobile.Http;
using ObvaVex.Targeting;
using System;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    public class WelsaliaWatch : BaseHttpWatch
    {
        public WelsaliaWatch(BaseHttpManager baseHttpManager, ParameterInfo parameterInfo) : base(baseHttpManager, parameterInfo)
        {
            // The same "@"+name scheme is used in Write, so read and write target the same code;
            // the handler is attached to this instance only.
            HttpSection = new HttpSection("@" + parameterInfo.Name);
            HttpSection.PropertyChanged += HttpSection_PropertyChanged;
        }

        public override bool TryParse(object val, out ValueUnion? result)
        {
            result = null;

            // A null value is a successful parse with a null result, not a failure.
            if (val == null)
            {
                return true;
            }

            HttpValueUnion aux = new HttpValueUnion();

            try
            {
                switch (DataKind)
                {
                    case DataKind.BOOL:
                        // The text must be "True" or "False" in any case; "1" or "0" fails.
                        if (!bool.TryParse(val?.ToString(), out aux.BOOL))
                        {
                            return false;
                        }

                        break;

                    case DataKind.LINT:
                        if (!Int64.TryParse(val?.ToString(), out aux.LINT))
                        {
                            return false;
                        }

                        break;

                    case DataKind.LREAL:
                        // Double.TryParse without a culture uses the current culture, so the
                        // decimal separator accepted depends on the device settings.
                        if (!Double.TryParse(val?.ToString(), out aux.LREAL))
                        {
                            return false;
                        }

                        break;

                    case DataKind.STRING:
                        // A value that is not a string throws InvalidCastException, and the catch
                        // below turns that into false.
                        aux.STRING = (string)val;
                        break;

                    // Any other kind returns true with an empty HttpValueUnion.
                    default:
                        break;
                }
            }
            catch (Exception)
            {
                return false;
            }

            result = aux;

            return true;
        }

        public override bool Write(object val)
        {
            // It returns true once the section is queued, whether or not the later request
            // succeeds.
            baseHttpManager.AddWriteSection(new HttpSection("@" + parameterInfo.Name) { Value = val });
            return true;
        }
    }
}
