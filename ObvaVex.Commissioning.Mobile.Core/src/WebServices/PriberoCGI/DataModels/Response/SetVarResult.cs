using ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.Services;
using ObvaVex.Commissioning.BusinessModels;

namespace ObvaVex.Commissioning.Mobile.WebServices.PriberoCGI.DataModels.Response
{
    public class SetVarResult
    {
        /// <summary>
        /// Parameter name
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// Parameter id: corresponding to the hashcode of the parameter name
        /// </summary>
        public int id { get; set; }

        /// <summary>
        /// Parameter description markup
        /// </summary>
        public string desc { get; set; }

        /// <summary>
        /// Parameter type
        /// </summary>
        public string type { get; set; }

        /// <summary>
        /// Parameter access: read only (“R”) or read/write (“RW”)
        /// </summary>
        public string access { get; set; }

        /// <summary>
        /// Parameter current value
        /// </summary>
        public string val { get; set; }

        /// <summary>
        /// Attempt status to write the Parameter (OK or Error)
        /// </summary>
        public string status { get; set; }


        public SetVarResult(Parameter parameter)
        {
            name = parameter.Name;
            id = PriberoCGIUtilities.GetParameterGeneratedId(parameter);
            desc = parameter.Description;
            type = parameter.DataKind.ToString();
            access = parameter.ReadOnly ? "R" : "RW";
            val = parameter.Value;
            status = parameter.ReadOnly ? "ReadOnly" : "OK";
        }
    }
}
