/*
 * A remote device deserialized from JSON that implements IRemoteDevice. Json.NET binds snake_case
 * JSON fields such as serial_address, oem_id and mac_code through the constructor into read-only
 * properties. The display name comes from the descriptions dictionary and falls back to the id
 * when none is present.
 */
using System.Collections.Generic;
using System.Linq;

namespace ObvaVex.Commissioning.Mobile.Welsalia
{
    using Newtonsoft.Json;
    using ObvaVex.Commissioning.Mobile.Http;
    using ObvaVex.Commissioning.Contracts;

    public class WelsaliaDevice : IRemoteDevice
    {
        public Dictionary<string, string> Descriptions { get; }

        public string SerialAddress { get; }

        public string ID { get; }

        public bool IsPco { get; }

        public bool ConnectionStatus { get; }

        public string OemId { get; }

        public string OvOemId { get; }

        public string MachineCode { get; }

        public string OvMachineCode { get; }

        public bool IsOffline { get; }

        /// <summary>
        /// With a null or empty dictionary, FirstOrDefault gives a null Value and the name falls
        /// back to ID; otherwise it is the first value the dictionary enumerates, whatever its
        /// language key.
        /// </summary>
        public string Name => Descriptions?.FirstOrDefault().Value ?? ID;

        [JsonConstructor]
        public WelsaliaDevice(string id, Dictionary<string, string> descr, string serial_address, bool connection_status,
            bool is_pco, string oem_id, string ov_oem_id, string mac_code, string ov_mac_code, bool is_offline)
        {
            ID = id;
            Descriptions = descr;
            SerialAddress = serial_address;
            ConnectionStatus = connection_status;
            IsPco = is_pco;
            OemId = oem_id;
            OvOemId = ov_oem_id;
            MachineCode = mac_code;
            OvMachineCode = ov_mac_code;
            IsOffline = is_offline;
        }
    }
}
