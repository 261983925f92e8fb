/*
 * Immutable pair of error and success strings; Newtonsoft.Json fills it by matching JSON property
 * names to the parameters of the JsonConstructor-marked constructor.
 */
using Newtonsoft.Json;

using ObvaVex.Components;

namespace ObvaVex.CloudServices
{
    public class ExtraUploadResponse
    {
        public string Error { get; }
        public string Success { get; }

        [JsonConstructor]
        public ExtraUploadResponse(string error, string success)
        {
            Error = error;
            Success = success;
        }
    }
}
