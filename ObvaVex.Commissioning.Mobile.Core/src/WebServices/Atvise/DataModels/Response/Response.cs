/*
 * Result enums for replies; the members carry no XmlEnum attributes, so their exact names,
 * including lowercase, become the serialized text.
 */
using System.Xml.Serialization;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels.Response
{
    public enum CurrentStatusResult
    {
        processed,
        notProcessed
    }

    /// <summary>
    /// Separates a parameter that is missing from a parameter whose requested info is missing.
    /// </summary>
    public enum ParameterInfoResponseResult
    {
        found,
        notFoundParam,
        notFoundInfo
    }

    public enum EditParameterResponseResult
    {
        found,
        notFoundParam
    }

    public enum EditMultistateParameterResponseResult
    {
        found,
        notFoundParam
    }

    public enum OpenDocumentResponseResult
    {
        found,
        notFoundPath
    }

    public enum NavigateToResponseResult
    {
        shown,
        notShown
    }

    public enum InvokeCommandResponseResult
    {
        executed,
        notExcecuted
    }
}
