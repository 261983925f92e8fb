/*
 * Carries six memory-area sizes (RAM, ROM, retain, persistent, log, NFC), built either from a
 * target's runtime segments or from a 24-byte record, and written back by GetBytes in the same
 * order. GreaterThan compares two such records property by property and reports which areas of
 * this one exceed the other's.
 */
using ObvaVex.Targeting.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace ObvaVex.Targeting
{
    public class ApplicationSizesInfo
    {
        /// <summary>
        /// Equals the record length: six 4-byte fields, as laid out by the byte constructor and
        /// GetBytes.
        /// </summary>
        private const uint BLOCK_SIZE = 24;

        /// <summary>
        /// Marks the properties GreaterThan compares; a new size property is checked only if it
        /// carries this attribute.
        /// </summary>
        [AttributeUsage(AttributeTargets.Property)]
        class CompareAttribute : Attribute
        {
        }

        [Compare]
        public uint Ram { get; set; }

        [Compare]
        public uint Rom { get; set; }

        [Compare]
        public uint Retain { get; set; }

        [Compare]
        public uint Persistent { get; set; }

        [Compare]
        public uint Log { get; set; }

        [Compare]
        public uint Nfc { get; set; }

        public ApplicationSizesInfo()
        {
        }

        public ApplicationSizesInfo(TargetInfo tdef)
        {
            var rom = tdef.Runtime.GetSegment(MemorySegment.Rom);
            Ram = tdef.Runtime.GetSegment(MemorySegment.Ram).MaxSize;
            // ROM capacity is the segment's maximum plus its reserved size, while every other area
            // takes the maximum alone.
            Rom = rom.MaxSize + rom.ReservedSize;
            Retain = tdef.Runtime.GetSegment(MemorySegment.Retain).MaxSize;
            Persistent = tdef.Runtime.GetSegment(MemorySegment.Persistent).MaxSize;
            Log = tdef.Runtime.GetSegment(MemorySegment.Log).MaxSize;
            Nfc = tdef.Runtime.GetSegment(MemorySegment.Nfc).MaxSize;
        }

        /// <summary>
        /// Reads six unsigned 32-bit values at offsets 0, 4, 8, 12, 16 and 20 in BitConverter's
        /// byte order, so data must hold at least 24 bytes.
        /// </summary>
        public ApplicationSizesInfo(byte[] data)
        {
            int pos = 0;
            Ram = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Rom = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Retain = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Persistent = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Log = BitConverter.ToUInt32(data, pos);
            pos += 4;
            Nfc = BitConverter.ToUInt32(data, pos);
        }

        public byte[] GetBytes()
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(Ram));
            data.AddRange(BitConverter.GetBytes(Rom));
            data.AddRange(BitConverter.GetBytes(Retain));
            data.AddRange(BitConverter.GetBytes(Persistent));
            data.AddRange(BitConverter.GetBytes(Log));
            data.AddRange(BitConverter.GetBytes(Nfc));
            return data.ToArray();
        }

        /// <summary>
        /// Returns true when any marked property of this record is larger than the same property of
        /// other, and names those properties in errorMessage through a resource format string;
        /// otherwise errorMessage stays empty. Example: Ram 5000 against 4096, with all other areas
        /// within bounds, gives true and "Ram" in the message.
        /// </summary>
        public bool GreaterThan(ApplicationSizesInfo other, out string errorMessage)
        {
            errorMessage = "";
            var globalValidation = false;
            var comparableProperties = GetType().GetMembers().OfType<PropertyInfo>()
                .Where(x => x.GetCustomAttributes(typeof(CompareAttribute), false).Length > 0);

            foreach (var property in comparableProperties)
            {
                var value = (uint)GetType().GetProperty(property.Name).GetValue(this);
                var otherValue = (uint)other.GetType().GetProperty(property.Name).GetValue(other);
                if (value > otherValue)
                {
                    errorMessage += property.Name + ", ";
                    globalValidation = true;
                }
            }

            if (!string.IsNullOrEmpty(errorMessage))
            {
                // Drops the ", " separator left after the last name.
                errorMessage = errorMessage.TrimEnd(new char[] { ',', ' ' });

                errorMessage = String.Format(TargetingStrings.MemorySectionOverCame, errorMessage);
            }
            return globalValidation;
        }
    }
}
