/*
 * Gives the app one method per Modbus function it uses, each building a request message and
 * passing it to Transport.UnicastMessage, which frames, sends, reads and checks the exchange,
 * retrying on a timeout or a broken answer. Reads return the decoded values of the typed response.
 * Writes discard the echoed response, since a normal return from UnicastMessage already means the
 * slave acknowledged the write. Register reads and bit reads each share a private helper that
 * checks the count before anything is sent. Disposing the master disposes its transport and,
 * through it, the link.
 */
using System;
using System.Linq;
using ObvaVex.Modbus.Message;

namespace ObvaVex.Modbus.Device
{
    /// <summary>A Modbus master: the requests the app sends, over a <see cref="ModbusTransport"/>.</summary>
    public abstract class ModbusMaster : IDisposable
    {
        /// <summary>
        /// Only subclasses create a master. The transport is required, so a null one fails here and
        /// not on the first request.
        /// </summary>
        protected ModbusMaster(ModbusTransport transport)
        {
            Transport = transport ?? throw new ArgumentNullException(nameof(transport));
        }

        /// <summary>The transport the requests go through.</summary>
        public ModbusTransport Transport { get; }

        /// <summary>Reads <paramref name="numberOfPoints"/> holding registers (function 3).</summary>
        public ushort[] ReadHoldingRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            => ReadRegisters(ModbusFunctionCodes.ReadHoldingRegisters, slaveAddress, startAddress, numberOfPoints);

        /// <summary>Reads <paramref name="numberOfPoints"/> input registers (function 4).</summary>
        public ushort[] ReadInputRegisters(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            => ReadRegisters(ModbusFunctionCodes.ReadInputRegisters, slaveAddress, startAddress, numberOfPoints);

        /// <summary>Reads <paramref name="numberOfPoints"/> coils (function 1).</summary>
        public bool[] ReadCoils(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            => ReadBits(ModbusFunctionCodes.ReadCoils, slaveAddress, startAddress, numberOfPoints);

        /// <summary>Reads <paramref name="numberOfPoints"/> discrete inputs (function 2).</summary>
        public bool[] ReadInputs(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
            => ReadBits(ModbusFunctionCodes.ReadInputs, slaveAddress, startAddress, numberOfPoints);

        /// <summary>Writes one coil (function 5).</summary>
        public void WriteSingleCoil(byte slaveAddress, ushort coilAddress, bool value)
            => Transport.UnicastMessage<WriteSingleCoilRequestResponse>(new WriteSingleCoilRequestResponse(slaveAddress, coilAddress, value));

        /// <summary>Writes consecutive coils (function 15).</summary>
        public void WriteMultipleCoils(byte slaveAddress, ushort startAddress, bool[] data)
            => Transport.UnicastMessage<WriteMultipleRegistersResponse>(new WriteMultipleCoilsRequest(slaveAddress, startAddress, data));

        /// <summary>Writes one holding register (function 6).</summary>
        public void WriteSingleRegister(byte slaveAddress, ushort registerAddress, ushort value)
            => Transport.UnicastMessage<WriteSingleRegisterRequestResponse>(new WriteSingleRegisterRequestResponse(slaveAddress, registerAddress, value));

        /// <summary>Writes consecutive holding registers (function 16).</summary>
        public void WriteMultipleRegisters(byte slaveAddress, ushort startAddress, ushort[] data)
            => Transport.UnicastMessage<WriteMultipleRegistersResponse>(new WriteMultipleRegistersRequest(slaveAddress, startAddress, data));

        /// <summary>Sends a request of any function and reads the answer as <typeparamref name="TResponse"/>.</summary>
        public TResponse ExecuteCustomMessage<TResponse>(IModbusMessage request) where TResponse : IModbusMessage, new()
            => Transport.UnicastMessage<TResponse>(request);

        private ushort[] ReadRegisters(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // Zero is refused before anything is sent. At the upper bound of 125, the answer
            // carries 250 data bytes, all counted in its single byte-count field.
            if (numberOfPoints == 0 || numberOfPoints > 125)
                throw new ArgumentOutOfRangeException(nameof(numberOfPoints), "1 to 125 registers can be read at once");

            // Input registers (function 4) reuse the holding-register request and response, which
            // differ only in the function code. The request's ValidateResponse then checks that
            // the answer holds exactly numberOfPoints registers.
            return Transport.UnicastMessage<ReadHoldingRegistersResponse>(new ReadHoldingRegistersRequest(functionCode, slaveAddress, startAddress, numberOfPoints)).Registers;
        }

        /// <summary>
        /// Coils and discrete inputs share this path, which differs from the register path in its
        /// limit and in how it trims the answer.
        /// </summary>
        private bool[] ReadBits(byte functionCode, byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            // 2000 bits pack into 250 bytes, the same data size as the largest register answer.
            if (numberOfPoints == 0 || numberOfPoints > 2000)
                throw new ArgumentOutOfRangeException(nameof(numberOfPoints), "1 to 2000 bits can be read at once");

            // The request's ValidateResponse checks the answer's byte count against the number of
            // points asked, rounded up to whole bytes.
            bool[] bits = Transport.UnicastMessage<ReadCoilsInputsResponse>(new ReadCoilsInputsRequest(functionCode, slaveAddress, startAddress, numberOfPoints)).Bits;
            // Bits arrive in whole bytes, so the padding past the count is cut off. For example,
            // 10 coils arrive as 2 bytes, which is 16 bits, and only the first 10 are returned.
            return bits.Take(numberOfPoints).ToArray();
        }

        /// <summary>
        /// Disposes the transport, which in turn disposes the stream resource the master was
        /// created over.
        /// </summary>
        public void Dispose()
        {
            Transport.Dispose();
        }
    }
}
