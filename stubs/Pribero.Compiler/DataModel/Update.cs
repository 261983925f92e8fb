// Stand-in for the vendor library Pribero.Compiler (not on NuGet), written from its callers.
using System.Xml.Serialization;

namespace Pribero.Compiler.DataModel
{
    /// <summary>
    /// A firmware update notice of a content package (update.xml): the firmware pack file, the profiles it is meant
    /// for (none: every profile) and its release notes per language.
    /// </summary>
    [XmlRoot("Update")]
    public class Update
    {
        /// <summary>The file name of the firmware pack.</summary>
        [XmlAttribute] public string File { get; set; }

        /// <summary>The names of the profiles the update is shown to; empty for every profile.</summary>
        [XmlArray("Profiles"), XmlArrayItem("Profile")] public string[] Profiles { get; set; }

        /// <summary>The release notes, one per language.</summary>
        [XmlArray("ReleaseNotes"), XmlArrayItem("ReleaseNote")] public UpdateReleaseNote[] ReleaseNotes { get; set; }
    }

    /// <summary>The release note of an <see cref="Update"/> in one language.</summary>
    public class UpdateReleaseNote
    {
        /// <summary>The culture name (for example en-US).</summary>
        [XmlAttribute] public string Language { get; set; }

        /// <summary>The text.</summary>
        [XmlText] public string Note { get; set; }
    }
}
