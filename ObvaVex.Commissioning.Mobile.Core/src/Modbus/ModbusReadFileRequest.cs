/*
 * Builds a read file record request with one sub-request, rebuilds its fields from a received
 * frame, and rejects an answer whose first sub-response does not carry exactly the registers
 * asked.
 */
using ObvaVex.Modbus;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>Read file record (20) with one sub-request: reference type 6, file number, record number, record length (registers).</summary>
    public class ModbusReadFileRequest : ModbusMessage
    {
        /// <summary>The reference type of a file record sub-request.</summary>
        public const byte ReferenceType = 6;

        public ModbusReadFileRequest()
        {
        }

        public ModbusReadFileRequest(byte slaveAddress, ushort fileNumber, ushort recordNumber, ushort recordLength)
            : base(slaveAddress, ModbusFunctionCodes.ReadFileRecord)
        {
            FileNumber = fileNumber;
            RecordNumber = recordNumber;
            RecordLength = recordLength;
            // The leading 7 is the sub-request's own byte count: reference type (1) plus file,
            // record and length as big-endian pairs (2 + 2 + 2).
            Data = new byte[] { 7, ReferenceType, (byte)(fileNumber >> 8), (byte)fileNumber, (byte)(recordNumber >> 8), (byte)recordNumber, (byte)(recordLength >> 8), (byte)recordLength };
        }

        /// <summary>
        /// Slave, function, byte count, reference type and the three two-byte fields: 1 + 1 + 1 + 1
        /// + 6 = 10 bytes.
        /// </summary>
        public override int MinimumFrameSize => 10;

        public ushort FileNumber { get; private set; }

        public ushort RecordNumber { get; private set; }

        /// <summary>Number of registers (2 bytes each) asked.</summary>
        public ushort RecordLength { get; private set; }

        protected override void InitializeUnique(byte[] frame)
        {
            // The fields start at byte 4, after slave, function, byte count and reference type.
            FileNumber = ReadUInt16(frame, 4);
            RecordNumber = ReadUInt16(frame, 6);
            RecordLength = ReadUInt16(frame, 8);
        }

        public override void ValidateResponse(IModbusMessage response)
        {
            base.ValidateResponse(response);
            // For example, RecordLength 124 needs 248 bytes; a missing sub-response counts as 0
            // bytes and fails.
            if (response is ModbusReadFileResponse file && (file.FirstSubResponseData?.Length ?? 0) != RecordLength * 2)
                throw new System.IO.IOException($"File record answer with {file.FirstSubResponseData?.Length ?? 0} bytes, {RecordLength * 2} asked");
        }
    }
}
