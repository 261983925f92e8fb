/*
 * Builds and checks a Modbus write-file-record request for one record. The constructor lays out
 * the PDU as byte count, reference type, file number, record number, register count and data.
 * InitializeUnique recovers the file and record numbers from a received frame, and
 * ValidateResponse uses them to reject an echo for a different record.
 */
using ObvaVex.Modbus;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Commissioning.Mobile.Modbus
{
    /// <summary>
    /// Write file record (21) with one sub-request: reference type 6, file number, record number, record length
    /// (registers), the record data; the device echoes the request.
    /// </summary>
    public class ModbusWriteFileRequest : ModbusMessage
    {
        public ModbusWriteFileRequest()
        {
        }

        /// <param name="data">The record data, an even number of bytes.</param>
        public ModbusWriteFileRequest(byte slaveAddress, ushort fileNumber, ushort recordNumber, byte[] data)
            : base(slaveAddress, ModbusFunctionCodes.WriteFileRecord)
        {
            FileNumber = fileNumber;
            RecordNumber = recordNumber;
            // Length is counted in registers, so 6 data bytes give 3.
            ushort length = (ushort)(data.Length / 2);
            var pdu = new byte[8 + data.Length];
            // Counts the 7-byte sub-request header plus the data but not itself; 4 data bytes give
            // 11.
            pdu[0] = (byte)(7 + data.Length);
            pdu[1] = ModbusReadFileRequest.ReferenceType;
            GetBytes(fileNumber).CopyTo(pdu, 2);
            GetBytes(recordNumber).CopyTo(pdu, 4);
            GetBytes(length).CopyTo(pdu, 6);
            data.CopyTo(pdu, 8);
            Data = pdu;
        }

        /// <summary>
        /// Address and function code, plus the eight PDU header bytes.
        /// </summary>
        public override int MinimumFrameSize => 10;

        public ushort FileNumber { get; private set; }

        public ushort RecordNumber { get; private set; }

        protected override void InitializeUnique(byte[] frame)
        {
            // Address, function code, byte count and reference type come first, so the file number
            // starts at 4.
            FileNumber = ReadUInt16(frame, 4);
            RecordNumber = ReadUInt16(frame, 6);
        }

        public override void ValidateResponse(IModbusMessage response)
        {
            base.ValidateResponse(response);
            if (response is ModbusWriteFileRequest echo && (echo.FileNumber != FileNumber || echo.RecordNumber != RecordNumber))
                throw new System.IO.IOException($"File record write answered for file {echo.FileNumber} record {echo.RecordNumber}");
        }
    }
}
