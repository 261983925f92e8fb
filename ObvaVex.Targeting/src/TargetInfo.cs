/*
 * Loads a target description from XML and completes it with built-in runtime defaults.
 * Deserialization yields the identity, runtime and compiler sections. Load then makes sure a
 * runtime exists and calls its AddOrSet methods, which keep any value the file set and fill only
 * what it left out. A default target is built lazily from an embedded resource and cached in a
 * static field. GetSignature picks a binary signature by type and, when needed, by core.
 */
using ObvaVex.Utils;
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace ObvaVex.Targeting
{
    [XmlRoot("Target")]
    public class TargetInfo
    {
        /// <summary>
        /// Not part of the XML and set only by Load(string); a target loaded from an XDocument has
        /// no path, which leaves FileName null.
        /// </summary>
        [XmlIgnore] public string FilePath {get; set;}

        [XmlIgnore] public string FileName
        {
            get => Path.GetFileNameWithoutExtension(FilePath);
        }

        [XmlIgnore] public string ProductName
        {
            // Falls back to the file name without extension until a name is assigned; assigning
            // null brings the fallback back.
            get { return productName ?? FileName; }
            set { productName = value; }
        }

        public TargetIdentity Identity
        {
            get; set;
        }

        public TargetRuntime Runtime
        {
            get; set;
        }

        public TargetCompiler Compiler
        {
            get; set;
        }

        /// <summary>
        /// True only when a define named exactly HAS_FS_SUPPORT exists; a missing compiler or
        /// define list gives false.
        /// </summary>
        [XmlIgnore] public bool HasFilesystemSupport => Compiler?.Defines?.Any(item => item.Name.Equals("HAS_FS_SUPPORT")) ?? (false);

        private static TargetInfo @default = null;
        private string productName = null;

        public static TargetInfo Default
        {
            get
            {
                // Built on first access and then cached; if the embedded resource yields no
                // document, null is returned and the load is tried again on the next access.
                if (@default == null)
                {
                    XDocument doc = AssemblyUtils.GetEmbeddedXml(Assembly.GetExecutingAssembly(), "TargetDefault.tdef");
                    if (doc != null)
                    {
                        @default = Load(doc);
                    }
                }
                return @default;
            }
        }

        public Signature GetSignature(BinaryType binaryType, byte? core)
        {
            var items = Identity.Signatures.Where(item => item.Type == binaryType).ToArray();

            // When there is a single signature of that type, or no core is requested, the first
            // match is returned whatever its core; otherwise the core must match. Example: OS
            // signatures at cores 0 and 1 with core 1 give the second one, core 5 gives null, and
            // a lone OS signature is returned for any core.
            if (items.Length == 1 || !core.HasValue)
            {
                return items.FirstOrDefault();
            }

            return items.FirstOrDefault(item => item.Core == (int?)core);
        }

        public static TargetInfo Load(string filePath)
        {
            TargetInfo info = Load(XDocument.Load(filePath));

            info.FilePath = filePath;

            return info;
        }

        public static TargetInfo Load(XDocument document)
        {
            TargetInfo info = XmlUtils.FromXml<TargetInfo>(document.Root);

            // Adds centralized claro runtime definitions
            if (info.Runtime == null)
            {
                info.Runtime = new TargetRuntime();
            }

            // These run after deserialization, so each call only fills a width the file left
            // unspecified; a file that sets the INT alignment keeps its own value.
            info.Runtime.AddOrSetDataType(DataKind.BOOL, 1);
            info.Runtime.AddOrSetDataType(DataKind.BYTE, 8);
            info.Runtime.AddOrSetDataType(DataKind.WORD, 16);
            info.Runtime.AddOrSetDataType(DataKind.DWORD, 32);
            info.Runtime.AddOrSetDataType(DataKind.LWORD, 32);

            info.Runtime.AddOrSetDataType(DataKind.SINT, 8);
            info.Runtime.AddOrSetDataType(DataKind.INT, 16);
            info.Runtime.AddOrSetDataType(DataKind.DINT, 32);
            info.Runtime.AddOrSetDataType(DataKind.LINT, 32);

            info.Runtime.AddOrSetDataType(DataKind.USINT, 8);
            info.Runtime.AddOrSetDataType(DataKind.UINT, 16);
            info.Runtime.AddOrSetDataType(DataKind.UDINT, 32);
            info.Runtime.AddOrSetDataType(DataKind.ULINT, 32);

            info.Runtime.AddOrSetDataType(DataKind.REAL, 32);
            info.Runtime.AddOrSetDataType(DataKind.LREAL, 32);

            info.Runtime.AddOrSetDataType(DataKind.TIME, 32);
            info.Runtime.AddOrSetDataType(DataKind.LTIME, 32);
            info.Runtime.AddOrSetDataType(DataKind.DATE, 32);
            info.Runtime.AddOrSetDataType(DataKind.LDATE, 32);
            info.Runtime.AddOrSetDataType(DataKind.DT, 32);
            info.Runtime.AddOrSetDataType(DataKind.LDT, 32);
            info.Runtime.AddOrSetDataType(DataKind.TOD, 32);
            info.Runtime.AddOrSetDataType(DataKind.LTOD, 32);

            info.Runtime.AddOrSetDataType(DataKind.CHAR, 8);
            info.Runtime.AddOrSetDataType(DataKind.WCHAR, 16);

            // Strings set header kind, maximum capacity and default capacity instead of alignment;
            // STRING, for example, gets a short header, a maximum of 255 and a default of 80.
            info.Runtime.AddOrSetDataType(DataKind.STRING, HeaderKind.Short, 255, 80);
            info.Runtime.AddOrSetDataType(DataKind.WSTRING, HeaderKind.Long, 512, 80);

            info.Runtime.AddOrSetParameter("CALLBACK", 10);
            info.Runtime.AddOrSetParameter("DELAY", null, "5ms", "1h", "1ms");
            info.Runtime.AddOrSetParameter("EVENT", 10);
            info.Runtime.AddOrSetParameter("FREEWHEELING", 10, "10ms", "30s", "1ms");
            info.Runtime.AddOrSetParameter("INTERVAL", 10, "10ms", "2s", "1ms");
            info.Runtime.AddOrSetParameter("PRIORITY", 0, 10);
            info.Runtime.AddOrSetParameter("SENSITIVITY", 1, 10);
            info.Runtime.AddOrSetParameter("SINGLE", 10);
            info.Runtime.AddOrSetParameter("SYSTEM", 10);
            info.Runtime.AddOrSetParameter("WATCHDOG", null, "1ms", "1s", "1ms");

            // Missing segments are appended in this order, after those the file declared. Return
            // is created as supported with alignment 16, and Config and Memory as unsupported.
            info.Runtime.AddOrSetSegment(MemorySegment.GlobalRetain);
            info.Runtime.AddOrSetSegment(MemorySegment.GlobalPersist);
            info.Runtime.AddOrSetSegment(MemorySegment.Temp);

            info.Runtime.AddOrSetSegment(MemorySegment.Input);
            info.Runtime.AddOrSetSegment(MemorySegment.LocalInputBit);
            info.Runtime.AddOrSetSegment(MemorySegment.LocalInput);

            info.Runtime.AddOrSetSegment(MemorySegment.Output);
            info.Runtime.AddOrSetSegment(MemorySegment.Local);
            info.Runtime.AddOrSetSegment(MemorySegment.Return, true, 16);
            info.Runtime.AddOrSetSegment(MemorySegment.LocalOutputBit);
            info.Runtime.AddOrSetSegment(MemorySegment.LocalOutput);

            info.Runtime.AddOrSetSegment(MemorySegment.Config, false);
            info.Runtime.AddOrSetSegment(MemorySegment.Memory, false);

            return info;
        }
    }
}
