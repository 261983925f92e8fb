using Newtonsoft.Json;

namespace ObvaVex.Commissioning.Mobile.Red
{
    /// <summary>
    /// A device model that a Red gateway can drive (as the cloud's model list gives it, or as the user scanned or typed
    /// it): how the gateway reaches the unit (port, protocol, baud rate, address, IP address).
    /// </summary>
    public class RedModel
    {
        /// <summary>The model code.</summary>
        public string Code { get; }

        /// <summary>The model description shown to the user.</summary>
        public string Description { get; }

        /// <summary>The gateway port the unit is wired to.</summary>
        public string Port { get; }

        /// <summary>The field protocol (e.g. Modbus RTU, Modbus TCP).</summary>
        public string Protocol { get; }

        /// <summary>The serial baud rate (serial protocols).</summary>
        public string Baudrate { get; }

        /// <summary>The unit's field address.</summary>
        public string Address { get; }

        /// <summary>The unit's IP address (TCP protocols).</summary>
        public string IPAddress { get; }

        [JsonConstructor]
        public RedModel(string code, string description, string port, string protocol, string baudrate, string address, string ipAddress)
        {
            Code = code;
            Description = description;
            Port = port;
            Protocol = protocol;
            Baudrate = baudrate;
            Address = address;
            IPAddress = ipAddress;
        }

        public override string ToString() => Description ?? Code;
    }
}
