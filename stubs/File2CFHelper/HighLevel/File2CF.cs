// Stand-in for the vendor library File2CFHelper (not on NuGet), written from its callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using File2CFHelper.HighLevel.CF;

namespace File2CFHelper.HighLevel
{
    /// <summary>
    /// A platform file (.2cf): the device it is for and its supervisor ports, each a memory layout of variables.
    /// The stand-in reads this XML rendering:
    /// <code>
    /// &lt;File2CF&gt;
    ///   &lt;Device HWType="..."/&gt;
    ///   &lt;SVPort Id="12" Crc="A1B2C3D4"&gt;
    ///     &lt;Variable Name="SetPoint" Index="10" Type="FLOAT" Dimension="16" RW="ReadWrite" Min="-500" Max="500"
    ///               Default="200" Signed="true" Category="4" Unit="1"/&gt;
    ///   &lt;/SVPort&gt;
    /// &lt;/File2CF&gt;
    /// </code>
    /// Variable attributes: Name, Index, Type (<see cref="SVVarType"/>), BitPosition, Dimension (bits), RW
    /// (<see cref="SVVarRW"/>), Min, Max, Default, Signed, Category, Unit, CustomCategory, CustomUnit, MinRifName,
    /// MaxRifName.
    /// </summary>
    public class File2CF
    {
        /// <summary>The device the file is for.</summary>
        public CFDevice Device { get; private set; } = new CFDevice();

        /// <summary>The supervisor ports, by layout id.</summary>
        public Dictionary<int, SupervisorPort> SVPorts { get; } = new Dictionary<int, SupervisorPort>();

        /// <summary>
        /// Loads a file.
        /// </summary>
        /// <param name="path">Path of the file.</param>
        /// <exception cref="InvalidDataException">The file is not a platform file.</exception>
        public void Load(string path)
        {
            XElement root = XDocument.Load(path).Root;
            if (root == null || root.Name.LocalName != "File2CF")
                throw new InvalidDataException($"{path} is not a 2CF file");

            Device = new CFDevice { HWType = XmlRead.Text(root.Element("Device") ?? new XElement("Device"), "HWType") };
            SVPorts.Clear();
            foreach (XElement portElement in root.Elements("SVPort"))
            {
                var port = new SupervisorPort
                {
                    Id = XmlRead.Int(portElement, "Id"),
                    Crc = XmlRead.Text(portElement, "Crc") ?? string.Empty,
                };
                foreach (XElement v in portElement.Elements("Variable"))
                {
                    var variable = new SVVariable
                    {
                        Name = XmlRead.Text(v, "Name"),
                        Index = XmlRead.Int(v, "Index"),
                        Type = XmlRead.Enum(v, "Type", SVVarType.INT),
                        BitPosition = XmlRead.Int(v, "BitPosition"),
                        Dimension = XmlRead.Int(v, "Dimension", 16),
                        RW = XmlRead.Enum(v, "RW", SVVarRW.ReadWrite),
                        Min = XmlRead.Int(v, "Min"),
                        Max = XmlRead.Int(v, "Max"),
                        Default = XmlRead.Int(v, "Default"),
                        Signed = XmlRead.Bool(v, "Signed"),
                        Category = XmlRead.Int(v, "Category"),
                        Unit = XmlRead.Int(v, "Unit"),
                        CustomCategory = XmlRead.Text(v, "CustomCategory"),
                        CustomUnit = XmlRead.Text(v, "CustomUnit"),
                        MinRifName = XmlRead.Text(v, "MinRifName"),
                        MaxRifName = XmlRead.Text(v, "MaxRifName"),
                    };
                    port.Variables[variable.Name] = variable;
                }
                SVPorts[port.Id] = port;
            }
        }
    }
}
