/*
 * A two-state status for a read result, with Good as the zero default.
 */
using System.Net.Http;
using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels
{
    public enum ReadStatus { Good, Bad }
}
