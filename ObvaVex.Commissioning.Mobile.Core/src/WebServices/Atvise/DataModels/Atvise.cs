/*
 * Enumerations for variable data; the XmlEnum attributes fix the text XmlSerializer writes for
 * each category, while the simple-type members would serialize under their own names.
 */
using System.Xml.Serialization;

namespace ObvaVex.Commissioning.Mobile.WebServices.Atvise.DataModels
{
    public enum VariableCategory
    {
        [XmlEnum(Name = "Digitals")]
        Digitals,
        [XmlEnum(Name = "Analogs")]
        Analogs,
        [XmlEnum(Name = "Integers")]
        Integers,
        [XmlEnum(Name = "Alarms")]
        Alarms
    }

    public enum VariableSimpleType
    {
        BOOLEAN,
        NUMBER,
        STRING
    }
}
