/*
 * Describes a target's identity as read from XML: names, family and model id/name pairs, hardware
 * and machine ids, board sizes and binary signatures. Assigning the Signatures array renumbers
 * cores within each binary type at once, so signatures left at core 0 get distinct cores. A
 * signature can carry a Compatibility list, and an extension method turns a signature into a
 * BinarySignatureInfo holding its type and sign.
 */
using System.Xml.Serialization;
using System.Linq;

namespace ObvaVex.Targeting
{
    public sealed class TargetIdentity
    {
        public const int SimulatorFamilyID = 0;
        public const int SimulatorDeviceID = 1;
        private Signature[] signatures;

        public string Name
        {
            get; set;
        }

        public string Description
        {
            get; set;
        }

        public string Version
        {
            get; set;
        }

        public IDNameCouple Family
        {
            get; set;
        }

        public IDNameCouple Model
        {
            get; set;
        }

        public int HardwareID
        {
            get; set;
        }

        public int MachineID
        {
            get; set;
        }

        [XmlArray("Sizes")]
        [XmlArrayItem(ElementName = "Size")]
        public IDNameCouple[] BoardSizes
        {
            get; set;
        }

        [XmlArray("Signatures")]
        [XmlArrayItem(ElementName = "Signature")]
        public Signature[] Signatures
        {
            get => signatures;
            set
            {
                signatures = value;
                // Renumbering runs only when the whole array is assigned; changing an element's
                // Core afterwards is not rechecked.
                ValidateSignatures();
            }
        }

        private void ValidateSignatures()
        {
            if (signatures == null || signatures.Length == 0)
            {
                return;
            }

            foreach( var item in Signatures.GroupBy(item => item.Type))
            {
                // Within one type, only signatures still at core 0 are renumbered, in array order:
                // the first keeps 0 and the rest get 1, 2 and so on. For example, three Boot
                // signatures all at core 0 become cores 0, 1 and 2, and the Signature objects are
                // changed in place.
                var itemSignatures = item.Where(signature => signature.Core == 0).ToArray();

                for (ushort i = 1; i < itemSignatures.Length; i++)
                {
                    itemSignatures[i].Core = i;
                }
            }
        }
    }

    public sealed class IDNameCouple
    {
        [XmlText] public string Name
        {
            get; set;
        }

        [XmlAttribute] public ushort Id
        {
            get; set;
        }
    }

    public sealed class Signature
    {
        [XmlAttribute] public BinaryType Type { get; set; }

        [XmlAttribute] public string Sign { get; set; }

        [XmlAttribute] public ushort Core { get; set; }

        [XmlElement] public Compatibility Compatibility { get; set; }
    }

    public static class SignatureExtensions
    {
        public static BinarySignatureInfo ToBinarySignatureInfo(this Signature signature)
        {
            return new BinarySignatureInfo() { Type = signature.Type, Value = signature.Sign };
        }
    }

    public sealed class Compatibility
    {
        [XmlAttribute] public bool Unknown { get; set; }

        [XmlArray("Signatures")]
        [XmlArrayItem(ElementName = "Signature")]
        public Signature[] Signatures { get; set; }
    }

}
