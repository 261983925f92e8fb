/*
 * Derives a parameter's numeric id from its name's string hash code, so different names can share
 * an id.
 */
using ObvaVex.Commissioning.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services
{
    public static class PriberoCGIUtilities
    {
        public static int GetParameterGeneratedId(Parameter parameter) => parameter.Name.GetHashCode();
    }
}
