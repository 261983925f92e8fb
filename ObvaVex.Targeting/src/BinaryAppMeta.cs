using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace ObvaVex.Targeting
{
    public class BinaryAppMeta
    {
        public const int StringMaxLength = 20;

        public byte VersionMajor;

        public byte VersionMinor;

        public byte VersionBuild;

        public byte VersionType;

        public DateTime BuildDate;

        public string Name = string.Empty;

        public string Author = string.Empty;

        public string Vendor = string.Empty;

        public string EditorVersion = string.Empty;

        public AppMetaFlags Flags;

        public BinaryAppMeta()
        {
            BuildDate = DateTime.Now;
        }

        public BinaryAppMeta(byte[] data)
        {
            int pos = 0;
            VersionMajor = data[pos];
            ++pos;
            VersionMinor = data[pos];
            ++pos;
            VersionBuild = data[pos];
            ++pos;
            VersionType = data[pos];
            ++pos;
            Flags = (AppMetaFlags)data[pos];
            ++pos;
            byte hour = data[pos];
            ++pos;
            byte min = data[pos];
            ++pos;
            byte sec = data[pos];
            ++pos;
            byte day = data[pos];
            ++pos;
            byte mon = data[pos];
            ++pos;
            UInt16 year = BitConverter.ToUInt16(data, pos);
            pos += 2;

            BuildDate = new DateTime(year, mon, day, hour, min, sec);

            Name = Encoding.ASCII.GetString(data, pos, StringMaxLength).TrimEnd('\0');
            pos += StringMaxLength;

            Author = Encoding.ASCII.GetString(data, pos, StringMaxLength).TrimEnd('\0');
            pos += StringMaxLength;

            Vendor = Encoding.ASCII.GetString(data, pos, StringMaxLength).TrimEnd('\0');
            pos += StringMaxLength;
        }

        public byte[] GetBytes()
        {
            var data = new List<byte>();
            var buffer = new byte[StringMaxLength];

            data.Add(VersionMajor);
            data.Add(VersionMinor);
            data.Add(VersionBuild);
            data.Add(VersionType);
            data.Add((byte)Flags);

            // The hour component of the date expressed as an integral number between 0 and 23.
            data.Add((byte)BuildDate.Hour);
            // The minute component of the date expressed as an integral number between 0 and 59.
            data.Add((byte)BuildDate.Minute);
            // The second component of the date expressed as an integral number between 0 and 59.
            data.Add((byte)BuildDate.Second);
            // The day of the month expressed as an integral number between 1 and 31.
            data.Add((byte)BuildDate.Day);
            // The month component of the date represented as an integral number between 1 and 12.
            data.Add((byte)BuildDate.Month);
            // The year component of the date represented as an integral number between 1 and 9999.
            data.AddRange(BitConverter.GetBytes((ushort)BuildDate.Year));

            Array.Copy(Encoding.ASCII.GetBytes(Name), buffer, Math.Min(19, Name.Length));
            data.AddRange(buffer);
            Array.Clear(buffer, 0, buffer.Length);
            Array.Copy(Encoding.ASCII.GetBytes(Author), buffer, Math.Min(19, Author.Length));
            data.AddRange(buffer);
            Array.Clear(buffer, 0, buffer.Length);
            Array.Copy(Encoding.ASCII.GetBytes(Vendor), buffer, Math.Min(19, Vendor.Length));
            data.AddRange(buffer);

            return data.ToArray();
        }

        public string GetFormattedVersion()
        {
            return GetFormattedVersion(this.VersionMajor, this.VersionMinor, this.VersionBuild, this.VersionType);
        }
        public static string GetFormattedVersion(byte major, byte minor, byte build, byte type)
        {
            var versionType = Char.IsLetterOrDigit((char)type) ? ((char)type).ToString() : string.Empty;
            return string.Format("{0}.{1}.{2}.{3}", major, minor, build, versionType).TrimEnd('.');
        }
    }
}
