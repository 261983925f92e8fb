/*
 * Holds a target's compiler settings as three XML-mapped lists of options, defines and system
 * files; the constructor starts each list empty, and GetOption looks up an option by name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    public sealed class TargetCompiler
    {
        [XmlArrayItem("Option", IsNullable = false)]
        public List<TargetOption> Options
        {
            get;
            set;
        }

        [XmlArrayItem("Define", IsNullable = false)]
        public List<TargetDefine> Defines
        {
            get;
            set;
        }

        [XmlArrayItem("SystemFile", IsNullable = false)]
        public List<TargetSystemFile> SystemFiles
        {
            get;
            set;
        }

        public TargetCompiler()
        {
            Options = new List<TargetOption>();
            Defines = new List<TargetDefine>();
            SystemFiles = new List<TargetSystemFile>();
        }

        public TargetOption GetOption(string name)
        {
            // Exact, case-sensitive name match; returns the first hit, or null when no option has
            // that name.
            return Options.FirstOrDefault(item => item.Name == name);
        }
    }
}
