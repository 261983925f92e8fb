// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System.Xml.Serialization;

namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// An ISAI project file (read by <see cref="Helpers.ISAIHelper.Load"/>): the application, its variables, the
    /// supervisor lines, the logs, the alarms, the texts and the unit-of-measure zones.
    /// </summary>
    [XmlRoot("isai")]
    public class ISAI_section_list
    {
        /// <summary>The application name.</summary>
        [XmlAttribute] public string swName { get; set; }

        /// <summary>The application version.</summary>
        [XmlAttribute] public string swVers { get; set; }

        /// <summary>The project GUID, as text.</summary>
        [XmlAttribute] public string pGUID { get; set; }

        /// <summary>The variables of the application.</summary>
        public ISAI_MainFileT isai_main { get; set; }

        /// <summary>The supervisor lines (for example Modbus slave lines) and the variables each device exposes.</summary>
        public ISAI_LineFileT isai_line { get; set; }

        /// <summary>The logs of the application.</summary>
        public ISAI_LogFileT isai_log { get; set; }

        /// <summary>The alarms of the application.</summary>
        public ISAI_AlarmFileT isai_alm { get; set; }

        /// <summary>The texts (names and descriptions) of the application.</summary>
        public ISAI_ExtFileT isai_ext { get; set; }

        /// <summary>The units of measure and their conversion zones.</summary>
        public ISAI_UoMFileT isai_uom { get; set; }
    }

    /// <summary>An ISAI boolean.</summary>
    public enum IsaiBoolT
    {
        /// <summary>False.</summary>
        [XmlEnum("0")] ISAI_FALSE = 0,

        /// <summary>True.</summary>
        [XmlEnum("1")] ISAI_TRUE = 1,
    }

    /// <summary>The elementary type of an ISAI variable.</summary>
    public enum ISAI_VarTypeT
    {
        BOOL, SINT, INT, DINT, LINT, USINT, UINT, UDINT, ULINT, BYTE, WORD, DWORD, LWORD, REAL, LREAL, TIME, DATE, TOD, DT, STRING,
    }

    /// <summary>The variables section (<c>isai_main</c>).</summary>
    public class ISAI_MainFileT
    {
        /// <summary>The variables.</summary>
        [XmlElement("v")] public ISAI_MainFileItemT[] Items { get; set; }
    }

    /// <summary>A variable of an ISAI project.</summary>
    public class ISAI_MainFileItemT
    {
        /// <summary>The variable id, unique in its category.</summary>
        [XmlAttribute] public string id { get; set; }

        /// <summary>The category id.</summary>
        [XmlAttribute] public string cat { get; set; }

        /// <summary>The category name.</summary>
        [XmlAttribute] public string catName { get; set; }

        /// <summary>The description (text key).</summary>
        [XmlAttribute] public string lcb { get; set; }

        /// <summary>The declared type name as written in the project.</summary>
        [XmlAttribute] public string dtype { get; set; }

        /// <summary>The elementary type.</summary>
        [XmlAttribute] public ISAI_VarTypeT type { get; set; }

        /// <summary>The minimum value, as text.</summary>
        [XmlAttribute] public string min { get; set; }

        /// <summary>The maximum value, as text.</summary>
        [XmlAttribute] public string max { get; set; }

        /// <summary>The name of the constant giving the minimum, if any.</summary>
        [XmlAttribute] public string minCost { get; set; }

        /// <summary>The name of the constant giving the maximum, if any.</summary>
        [XmlAttribute] public string maxCost { get; set; }

        /// <summary>The number of decimals shown.</summary>
        [XmlAttribute] public int dec { get; set; }

        /// <summary>The unit of measure text.</summary>
        [XmlAttribute] public string u { get; set; }

        /// <summary>The ISAI unit of measure number (<see cref="ISAI_VarUoMT"/>).</summary>
        [XmlAttribute("uom")] public ulong uomNumber { get; set; }

        /// <summary>The ISAI unit of measure.</summary>
        [XmlIgnore] public ISAI_VarUoMT uom { get => (ISAI_VarUoMT)uomNumber; set => uomNumber = (ulong)value; }

        /// <summary>The scale as text (empty when the variable has none).</summary>
        [XmlAttribute("scale")] public string scaleText { get; set; }

        /// <summary>The scale factor, null when the variable has none.</summary>
        [XmlIgnore]
        public double? scale => double.TryParse(scaleText, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double s) ? s : (double?)null;

        /// <summary>The attribute bits of the variable.</summary>
        [XmlAttribute] public ulong attr { get; set; }

        /// <summary>Whether the variable is an alarm.</summary>
        [XmlAttribute] public IsaiBoolT alm { get; set; }

        /// <summary>The access mask (the profiles that may read or write it).</summary>
        [XmlAttribute] public uint acc { get; set; }

        /// <summary>The elementary type name (IEC name of <see cref="type"/>).</summary>
        public string getType() => type.ToString();

        /// <summary>The type of the variable's values (as <see cref="getType"/>).</summary>
        public string getParameterType() => getType();

        /// <summary>The attribute bits.</summary>
        public ulong getAttributes() => attr;

        /// <summary>Whether the variable is an alarm.</summary>
        public bool getAlarm() => alm == IsaiBoolT.ISAI_TRUE;

        /// <summary>The access mask.</summary>
        public uint getAccessMask() => acc;
    }

    /// <summary>The lines section (<c>isai_line</c>).</summary>
    public class ISAI_LineFileT
    {
        /// <summary>The lines, of any kind.</summary>
        [XmlElement("line", typeof(ISAI_LineFileItemT))]
        [XmlElement("mbsLine", typeof(ISAI_ModbusSlaveLineFileItemT))]
        public ISAI_LineFileItemT[] Items { get; set; }
    }

    /// <summary>A supervisor line.</summary>
    public class ISAI_LineFileItemT
    {
        /// <summary>The line id.</summary>
        [XmlAttribute] public string id { get; set; }
    }

    /// <summary>A Modbus slave line: the layout CRC, whether it runs, and its devices.</summary>
    public class ISAI_ModbusSlaveLineFileItemT : ISAI_LineFileItemT
    {
        /// <summary>1 when the line is the one in use.</summary>
        [XmlAttribute] public int run { get; set; }

        /// <summary>The CRC of the line's memory layout, hexadecimal.</summary>
        [XmlAttribute] public string crc { get; set; }

        /// <summary>The devices of the line.</summary>
        [XmlElement("dev")] public ISAI_ModbusSlaveDeviceT[] dev { get; set; }
    }

    /// <summary>A device of a Modbus slave line and the variables it exposes.</summary>
    public class ISAI_ModbusSlaveDeviceT
    {
        /// <summary>The device address.</summary>
        [XmlAttribute] public int addr { get; set; }

        /// <summary>The variables exposed.</summary>
        [XmlElement("p")] public ISAI_MainFileItemT[] p { get; set; }
    }

    /// <summary>The logs section (<c>isai_log</c>).</summary>
    public class ISAI_LogFileT
    {
        /// <summary>The logs.</summary>
        [XmlElement("log")] public ISAI_LogFileItemT[] Items { get; set; }
    }

    /// <summary>A log and its variables.</summary>
    public class ISAI_LogFileItemT
    {
        /// <summary>The log name.</summary>
        [XmlAttribute] public string name { get; set; }

        /// <summary>Whether the log is a small one.</summary>
        [XmlAttribute] public IsaiBoolT isSmall { get; set; }

        /// <summary>Whether <see cref="isSmall"/> is given.</summary>
        [XmlIgnore] public bool isSmallSpecified { get; set; }

        /// <summary>The logged variables.</summary>
        [XmlElement("g")] public ISAI_LogVarT[] g { get; set; }
    }

    /// <summary>A logged variable.</summary>
    public class ISAI_LogVarT
    {
        /// <summary>The variable logged.</summary>
        [XmlElement("var")] public ISAI_MainFileItemT var { get; set; }
    }

    /// <summary>The alarms section (<c>isai_alm</c>).</summary>
    public class ISAI_AlarmFileT
    {
        /// <summary>The alarms.</summary>
        [XmlElement("a")] public ISAI_AlarmItemT[] Items { get; set; }
    }

    /// <summary>An alarm: its id and description.</summary>
    public class ISAI_AlarmItemT
    {
        /// <summary>The alarm id.</summary>
        [XmlAttribute] public string alarmID { get; set; }

        /// <summary>The description (text key).</summary>
        [XmlAttribute] public string lcb { get; set; }
    }

    /// <summary>The texts section (<c>isai_ext</c>).</summary>
    public class ISAI_ExtFileT
    {
        /// <summary>The texts.</summary>
        [XmlElement("e")] public ISAI_ExtItemT[] e { get; set; }
    }

    /// <summary>A text: its key and value.</summary>
    public class ISAI_ExtItemT
    {
        /// <summary>The key.</summary>
        [XmlAttribute] public string n { get; set; }

        /// <summary>The text.</summary>
        [XmlAttribute] public string d { get; set; }
    }

    /// <summary>The units-of-measure section (<c>isai_uom</c>): the units and the zones converting them.</summary>
    public class ISAI_UoMFileT
    {
        /// <summary>The units and their symbols.</summary>
        [XmlElement("u")] public ISAI_UoMItemT[] u { get; set; }

        /// <summary>The conversion zones.</summary>
        [XmlElement("z")] public ISAI_UoMZoneT[] z { get; set; }
    }

    /// <summary>A unit of measure and its symbol.</summary>
    public class ISAI_UoMItemT
    {
        /// <summary>The unit number (<see cref="ISAI_VarUoMT"/>).</summary>
        [XmlAttribute] public ulong id { get; set; }

        /// <summary>The symbol.</summary>
        [XmlAttribute] public string sym { get; set; }
    }

    /// <summary>A conversion zone: its index, name and conversions.</summary>
    public class ISAI_UoMZoneT
    {
        /// <summary>The zone index (<see cref="ISAI_UoMZoneIndexT"/>).</summary>
        [XmlAttribute] public int idx { get; set; }

        /// <summary>The zone name.</summary>
        [XmlAttribute] public string name { get; set; }

        /// <summary>The conversions of the zone.</summary>
        [XmlElement("c")] public ISAI_UoMConversionT[] c { get; set; }
    }

    /// <summary>A conversion: a value in <see cref="from"/> is shown in <see cref="to"/> as value * <see cref="k"/> + <see cref="o"/>.</summary>
    public class ISAI_UoMConversionT
    {
        /// <summary>The unit converted from.</summary>
        [XmlAttribute] public ulong from { get; set; }

        /// <summary>The unit shown.</summary>
        [XmlAttribute] public ulong to { get; set; }

        /// <summary>The factor.</summary>
        [XmlAttribute] public double k { get; set; } = 1;

        /// <summary>The offset.</summary>
        [XmlAttribute] public double o { get; set; }
    }
}
