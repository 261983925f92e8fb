/*
 * Describes the hardware an application binary targets: family, device and board-size IDs, plus
 * lists of compatible family and device IDs. It converts to and from a variable-length byte record
 * in which both list counts come before the list entries.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Targeting
{
    public class BinaryDeviceInfo
    {
        public ushort FamilyID;

        public ushort DeviceID;

        public ushort BoardSizeID;

        public List<ushort> CompatibleFamilyIds = new List<ushort>();

        public List<ushort> CompatibleDevIds = new List<ushort>();

        public BinaryDeviceInfo(ushort familyId, ushort deviceId, ushort devBoardSizeId)
        {
            FamilyID = familyId;
            DeviceID = deviceId;
            BoardSizeID = devBoardSizeId;
        }

        /// <summary>
        /// Takes the IDs from a target identity. A missing family or model, or an absent or empty
        /// board-size array, leaves that ID at 0, and only the first board size is used. Both
        /// compatibility lists are replaced with fixed one-entry lists.
        /// </summary>
        public BinaryDeviceInfo(TargetIdentity identity)
        {
            if (identity.Family != null)
            {
                FamilyID = identity.Family.Id;
            }

            if (identity.Model != null)
            {
                DeviceID = identity.Model.Id;
            }

            if (identity.BoardSizes != null && identity.BoardSizes.Length > 0)
            {
                BoardSizeID = identity.BoardSizes[0].Id;
            }

            CompatibleFamilyIds = new List<ushort>() { ushort.MinValue }; // 0
            CompatibleDevIds = new List<ushort>() { 1 };
        }

        /// <summary>
        /// Reads three IDs, then the two list counts, then the family entries, then the device
        /// entries, each an unsigned 16-bit value; data must hold 10 bytes plus 2 bytes for each
        /// counted entry.
        /// </summary>
        public BinaryDeviceInfo(byte[] data)
        {
            int pos = 0;
            FamilyID = BitConverter.ToUInt16(data, pos);
            pos += 2;
            DeviceID = BitConverter.ToUInt16(data, pos);
            pos += 2;
            BoardSizeID = BitConverter.ToUInt16(data, pos);
            pos += 2;

            ushort nCompatibleFamilyIds = BitConverter.ToUInt16(data, pos);
            pos += 2;
            ushort nDeviceIds = BitConverter.ToUInt16(data, pos);
            pos += 2;

            for (int i = 0; i < nCompatibleFamilyIds; i++)
            {
                CompatibleFamilyIds.Add(BitConverter.ToUInt16(data, pos));
                pos += 2;
            }
            for (int i = 0; i < nDeviceIds; i++)
            {
                CompatibleDevIds.Add(BitConverter.ToUInt16(data, pos));
                pos += 2;
            }
        }

        public byte[] GetBytes()
        {
            var data = new List<byte>();
            data.AddRange(BitConverter.GetBytes(FamilyID));
            data.AddRange(BitConverter.GetBytes(DeviceID));
            data.AddRange(BitConverter.GetBytes(BoardSizeID));
            // The counts are written as 16-bit values, which is what the byte constructor reads
            // back. Example: one family entry and one device entry give 10 + 4 = 14 bytes.
            data.AddRange(BitConverter.GetBytes((ushort)CompatibleFamilyIds.Count));
            data.AddRange(BitConverter.GetBytes((ushort)CompatibleDevIds.Count));
            foreach (var item in CompatibleFamilyIds)
            {
                data.AddRange(BitConverter.GetBytes(item));
            }
            foreach (var item in CompatibleDevIds)
            {
                data.AddRange(BitConverter.GetBytes(item));
            }

            return data.ToArray();
        }
    }
}
