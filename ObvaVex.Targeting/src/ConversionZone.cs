using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    /// <summary>A unit-of-measure zone (NO, SI, Imperial ...): the unit that a value in each listed unit is shown in.</summary>
    public class ConversionZone
    {
        /// <summary>The zone's name, as stored in the settings ("NO", "SI", "Imperial").</summary>
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>The units this zone shows in another unit.</summary>
        [XmlElement("Show")]
        public List<ConversionZoneUnit> Units { get; set; } = new List<ConversionZoneUnit>();

        /// <summary>The id of the unit that a value in <paramref name="unitId"/> is shown in, or null when the zone keeps it.</summary>
        public string GetShownUnitId(string unitId)
        {
            return Units.FirstOrDefault(u => u.Id == unitId)?.As;
        }

        /// <inheritdoc/>
        public override string ToString() => Id;
    }

    /// <summary>One unit of a <see cref="ConversionZone"/> and the unit it is shown in.</summary>
    public class ConversionZoneUnit
    {
        /// <summary>The unit as written (with its prefix, as MILLIMETER) or the unit without prefix (METER).</summary>
        [XmlAttribute]
        public string Id { get; set; }

        /// <summary>The unit shown instead.</summary>
        [XmlAttribute]
        public string As { get; set; }
    }
}
