using System;
using System.Linq;
using ObvaVex.Targeting.DataLogs.Headers;
using ObvaVex.Targeting.Resources;
using ObvaVex.Utils;

namespace ObvaVex.Targeting.DataLogs.Utils
{
    /// <summary>
    /// Parsing of the kind-specific log headers (layouts in <see cref="BaseLogHeader"/> and its subclasses).
    /// </summary>
    public static class LogUtils
    {
        #region Methods

        /// <summary>
        /// Parses a whole log header (the 12 bytes of <paramref name="headerInfo"/> included) into the header class of its
        /// kind, after checking its length and its CRC. Returns the error text, or null.
        /// </summary>
        public static string TryParseLogHeader(byte[] data, LogHeaderInfo headerInfo, out BaseLogHeader header)
        {
            header = null;
            if (data == null || headerInfo == null)
            {
                return string.Format(TargetingStrings.ReceivedNBytesInsteadOf, 0, headerInfo?.Length ?? LogHeaderInfo.Size);
            }
            if (data.Length < headerInfo.Length)
            {
                return string.Format(TargetingStrings.ReceivedNBytesInsteadOf, data.Length, headerInfo.Length);
            }

            BaseLogHeader result;
            int minLength;
            switch (headerInfo.LogKind)
            {
                case LogKind.Periodic:
                    result = new PeriodicLogHeader();
                    minLength = BaseLogHeader.MinLength;
                    break;
                case LogKind.Event:
                    result = new EventLogHeader();
                    minLength = EventLogHeader.MinLength;
                    break;
                case LogKind.Alarm:
                    result = new AlarmLogHeader();
                    minLength = BaseLogHeader.MinLength;
                    break;
                default:
                    return string.Format(TargetingStrings.LogKindNotValid, (byte)headerInfo.LogKind);
            }

            int length = (int)headerInfo.Length;
            if (length < minLength)
            {
                return string.Format(TargetingStrings.InvalidHeaderLength, length, minLength);
            }

            ushort crc = BitConverter.ToUInt16(data, length - 2);
            uint expectedCrc = new Crc16().ComputeChecksum(data.Take(length - 2).ToArray(), 0);
            if (expectedCrc != crc)
            {
                return string.Format(TargetingStrings.CRCErrorParsingLogHeader, $"0x{headerInfo.DeviceUUID:X16}/{BitConverter.ToUInt16(data, LogHeaderInfo.Size)}");
            }

            ReadBody(data, LogHeaderInfo.Size, length - LogHeaderInfo.Size, result);
            if (result is AlarmLogHeader && result.SampleLength < AlarmLogHeader.MinSampleLength)
            {
                return string.Format(TargetingStrings.MissingParserForKind, $"{headerInfo.LogKind} ({result.SampleLength} bytes)");
            }

            result.Info = headerInfo;
            header = result;
            return null;
        }

        /// <summary>
        /// Parses the part of an event log header that follows its 12-byte <see cref="LogHeaderInfo"/>
        /// (<paramref name="data"/> starts with LogID). The result's <see cref="BaseLogHeader.Info"/> is null.
        /// </summary>
        public static EventLogHeader ParseEventLogHeader(byte[] data)
        {
            if (data == null || data.Length < EventLogHeader.MinLength - LogHeaderInfo.Size)
            {
                throw new ArgumentException(string.Format(TargetingStrings.ReceivedNBytesInsteadOf, data?.Length ?? 0, EventLogHeader.MinLength - LogHeaderInfo.Size), nameof(data));
            }
            var header = new EventLogHeader();
            ReadBody(data, 0, data.Length, header);
            return header;
        }

        /// <summary>
        /// <paramref name="length"/> bytes of <paramref name="data"/> from <paramref name="offset"/> (the byte array
        /// overload of Slice that takes an unsigned length, as log header lengths are).
        /// </summary>
        public static byte[] Slice(this byte[] data, int offset, uint length)
        {
            var result = new byte[length];
            Array.Copy(data, offset, result, 0, (int)length);
            return result;
        }

        // Reads the fields after the 12-byte info: offset is where LogID lies, length runs to the end of the CRC.
        private static void ReadBody(byte[] data, int offset, int length, BaseLogHeader header)
        {
            int end = offset + length;
            header.LogID = BitConverter.ToUInt16(data, offset);
            header.SampleLength = BitConverter.ToUInt16(data, offset + 2);
            header.SamplesCount = BitConverter.ToUInt32(data, offset + 4);
            header.CurrentSamplesCount = BitConverter.ToUInt32(data, offset + 8);
            if (header is EventLogHeader eventHeader)
            {
                eventHeader.LastSampleIndex = BitConverter.ToUInt32(data, offset + 12);
            }
            header.CRC = BitConverter.ToUInt16(data, end - 2);
        }

        #endregion Methods
    }
}
