/*
 * Holds a target's runtime description: data types, task parameters, memory segments and serial
 * ports, plus minimum boot and OS version strings that the constructor defaults. The AddOrSet
 * methods find an entry by name or append a new one. They then fill only the fields not yet marked
 * as specified, so values already read from the target file are kept and the defaults only fill
 * gaps. Segments work differently: a segment that is already present is left entirely untouched.
 * Lookups return the first match, or null when nothing matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    public sealed class TargetRuntime
    {
        /// <summary>
        /// Default minimum versions, stored as the text that VersionInfo produces; the constructor
        /// copies them into the public properties, which XML deserialization can then overwrite.
        /// </summary>
        private readonly string MIN_BOOT_VERSION = new VersionInfo(1, 0, 0).ToString();
        private readonly string MIN_OS_VERSION = new VersionInfo(1, 0, 183).ToString();

        [XmlArrayItem("DataType")]
        public List<TargetDataType> DataTypes
        {
            get;
            set;
        }

        [XmlArrayItem("Parameter")]
        public List<TargetParameter> Parameters
        {
            get;
            set;
        }

        [XmlArrayItem("Segment")]
        public List<TargetSegment> Segments
        {
            get;
            set;
        }

        [XmlArrayItem("Serial")]
        public List<TargetSerial> Serials
        {
            get;
            set;
        }

        public string MinOSVersion
        {
            get;
            set;
        }

        public string MinBOOTVersion
        {
            get;
            set;
        }

        public TargetRuntime()
        {
            DataTypes = new List<TargetDataType>();
            Parameters = new List<TargetParameter>();
            Segments = new List<TargetSegment>();
            Serials = new List<TargetSerial>();
            MinBOOTVersion = MIN_BOOT_VERSION;
            MinOSVersion = MIN_OS_VERSION;
        }

        public void AddOrSetDataType(DataKind name, uint alignment)
        {
            TargetDataType desc = GetOrCreateDataType(name);
            // Each field has its own Specified flag. The value is written only while that flag is
            // false, and the flag is then set, so a second call with a different value has no
            // effect.
            if (!desc.AlignmentSpecified)
            {
                desc.Alignment = alignment;
                desc.AlignmentSpecified = true;
            }
        }

        public void AddOrSetDataType(DataKind name, HeaderKind header, uint maxCapacity, uint defCapacity)
        {
            TargetDataType desc = GetOrCreateDataType(name);
            if (!desc.HeaderSpecified)
            {
                desc.Header = header;
                desc.HeaderSpecified = true;
            }
            if (!desc.MaxCapacitySpecified)
            {
                desc.MaxCapacity = maxCapacity;
                desc.MaxCapacitySpecified = true;
            }
            if (!desc.DefaultCapacitySpecified)
            {
                desc.DefaultCapacity = defCapacity;
                desc.DefaultCapacitySpecified = true;
            }
        }

        public void AddOrSetParameter(string name, int? maxNumber, string minTime = null, string maxTime = null, string resolution = null)
        {
            TargetParameter desc = GetOrCreateParameter(name);
            // A null argument leaves the field and its flag unchanged, so a later call can still
            // supply it; DELAY, for example, passes null for maxNumber and leaves it unset.
            if (!desc.MaxNumberSpecified && maxNumber != null)
            {
                desc.MaxNumber = (int)maxNumber;
                desc.MaxNumberSpecified = true;
            }
            if (!desc.MinTimeSpecified && minTime != null)
            {
                desc.MinTimeText = minTime;
                desc.MinTimeSpecified = true;
            }
            if (!desc.MaxTimeSpecified && maxTime != null)
            {
                desc.MaxTimeText = maxTime;
                desc.MaxTimeSpecified = true;
            }
            if (!desc.ResolutionSpecified && resolution != null)
            {
                desc.ResolutionText = resolution;
                desc.ResolutionSpecified = true;
            }
        }

        public void AddOrSetParameter(string name, int minValue, int maxValue)
        {
            TargetParameter desc = GetOrCreateParameter(name);
            if (!desc.MinValueSpecified)
            {
                desc.MinValue = minValue;
                desc.MinValueSpecified = true;
            }
            if (!desc.MaxValueSpecified)
            {
                desc.MaxValue = maxValue;
                desc.MaxValueSpecified = true;
            }
        }

        public void AddOrSetSegment(MemorySegment name, bool? supported = null, uint? alignment = null)
        {
            // Unlike data types and parameters, supported and alignment are applied only when the
            // segment is created; for a segment already present they are ignored, and null
            // arguments are not assigned at all.
            TargetSegment seg = GetSegment(name);
            if (seg == null)
            {
                seg = new TargetSegment()
                {
                    Name = name.ToText()
                };

                if (supported.HasValue)
                {
                    seg.Supported = supported.Value;
                }
                if (alignment.HasValue)
                {
                    seg.Alignment = alignment.Value;
                }

                Segments.Add(seg);
            }
        }

        public TargetDataType GetDataType(DataKind name)
        {
            return DataTypes.FirstOrDefault(item => item.Name == name);
        }

        public TargetParameter GetParameter(string name)
        {
            return Parameters.FirstOrDefault(item => item.Name == name);
        }

        public TargetSegment GetSegment(MemorySegment name)
        {
            // Segments are matched by the text form of the enum value, the same string written to
            // Name on creation, so a segment declared in the file must use exactly that text to be
            // found.
            return Segments.FirstOrDefault(item => item.Name == name.ToText());
        }

        /// <summary>
        /// A new entry is appended with only Name set, so the caller's unset checks then fill in
        /// the remaining fields.
        /// </summary>
        private TargetDataType GetOrCreateDataType(DataKind name)
        {
            TargetDataType desc = GetDataType(name);
            if (desc == null)
            {
                desc = new TargetDataType()
                {
                    Name = name
                };
                DataTypes.Add(desc);
            }
            return desc;
        }

        private TargetParameter GetOrCreateParameter(string name)
        {
            TargetParameter desc = GetParameter(name);
            if (desc == null)
            {
                desc = new TargetParameter()
                {
                    Name = name
                };
                Parameters.Add(desc);
            }
            return desc;
        }
    }
}
