/*
 * Builds a ParameterInfoRequest and provides the name normalisation that the other parameter
 * loaders call. ReadData normalises "paramName" and copies "paramInfo" as a raw string.
 */
using System;
using System.Linq;
using ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Request;
using ObvaVex.Commissioning.Mobile.WebServices.SystemWebUtility;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataAccessLayer.Request
{
    public class ParameterInfoDAL : AtviseRequestLoader<ParameterInfoRequest>
    {
        protected override ParameterInfoRequest ReadData(HttpValueCollection dataCollection)
        {
            var request = new ParameterInfoRequest();

            if (dataCollection.ContainsKey("paramName"))
            {
                request.paramName = GetParameterNameFromAtviseString(dataCollection["paramName"]);
            }

            if (dataCollection.ContainsKey("paramInfo"))
            {
                request.paramInfo = dataCollection["paramInfo"];
            }

            return request;
        }

        public static string GetParameterNameFromAtviseString(string fullPathName)
        {
            // There are three cases. If the name contains '|', the trimmed text after the last '|'
            // is returned, so "A | B | Speed" gives "Speed". If it starts with '/', it is returned
            // unchanged. Otherwise everything after the first '/' is kept, so "ns/Motor/Speed"
            // gives "Motor/Speed". With no '/' at all, IndexOf returns -1, so the whole string
            // comes back. A null input throws NullReferenceException.
            if (fullPathName.Contains("|"))
            {
                return fullPathName.Split('|').Last().Trim();
            }
            else
            {
                if (fullPathName.StartsWith("/"))
                {
                    return fullPathName;
                }
                else
                {
                    return fullPathName.Substring(fullPathName.IndexOf('/') + 1);
                }
            }
        }
    }
}
