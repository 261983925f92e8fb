using System.Collections.Generic;
using System.Xml.Serialization;

namespace ObvaVex.Components.Services
{
	/// <summary>
	/// The content of a registry as XML-serializable data: every key with its value written as text. Backups carry it.
	/// </summary>
	[XmlRoot("Registry")]
	public class RegistryData
	{
		/// <summary>
		/// The stored values.
		/// </summary>
		[XmlElement("Entry")]
		public List<RegistryEntry> Entries { get; set; } = new List<RegistryEntry>();
	}

	/// <summary>
	/// One key of a <see cref="RegistryData"/> with its value as text.
	/// </summary>
	public class RegistryEntry
	{
		/// <summary>
		/// The key.
		/// </summary>
		[XmlAttribute("Key")]
		public string Key { get; set; }

		/// <summary>
		/// The value written as text (invariant culture; JSON for composite values).
		/// </summary>
		[XmlText]
		public string Value { get; set; }
	}
}
