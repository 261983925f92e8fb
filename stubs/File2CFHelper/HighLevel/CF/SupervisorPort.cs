// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers.
using System.Collections.Generic;

namespace File2CFHelper.HighLevel.CF
{
    /// <summary>A supervisor port of a platform file: a memory layout of variables and its CRC.</summary>
    public class SupervisorPort
    {
        /// <summary>Layout id.</summary>
        public int Id { get; set; }

        /// <summary>CRC of the layout, as hexadecimal text (the bytes the device reports, in order).</summary>
        public string Crc { get; set; }

        /// <summary>The variables, by name, in file order.</summary>
        public Dictionary<string, SVVariable> Variables { get; } = new Dictionary<string, SVVariable>();
    }
}
