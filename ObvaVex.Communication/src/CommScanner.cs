using ObvaVex.Communication.CommMasterTypes;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace ObvaVex.Communication
{
    /// <summary>
    /// Finds the devices on a Modbus line through a <see cref="CommMaster"/>, addressing each node in turn
    /// </summary>
    public class CommScanner
    {
        /// <summary>
        /// A device that answered the scan
        /// </summary>
        public class ScanDeviceInfo
        {
            /// <summary>
            /// Modbus node of the device
            /// </summary>
            public int Node { get; set; }

            /// <summary>
            /// Time the device took to answer the compatibility request, in milliseconds
            /// </summary>
            public long ResponseTimeMs { get; set; }

            /// <summary>
            /// Device identity, filled by <see cref="FillDevicesInfo"/>
            /// </summary>
            public DevID DeviceID { get; set; }

            /// <summary>
            /// Device versions, filled by <see cref="FillDevicesInfo"/>
            /// </summary>
            public DevVer DeviceVer { get; set; }

            /// <summary>
            /// Device information, filled by <see cref="FillDevicesInfo"/>
            /// </summary>
            public DevInfo DeviceInfo { get; set; }
        }

        readonly CommMaster master;

        /// <summary>
        /// Devices found by the last <see cref="ScanModbus"/>
        /// </summary>
        public List<ScanDeviceInfo> Devices { get; } = new List<ScanDeviceInfo>();

        public CommScanner(CommMaster master)
        {
            this.master = master;
        }

        /// <summary>
        /// Sends a compatibility request to each node from <paramref name="startNode"/> to <paramref name="endNode"/> and keeps those that answer.
        /// If the master is not connected, the link is opened through the first node that answers, and closed again at the end.
        /// </summary>
        /// <param name="onProgress">Called after each node with the device found (null if none); returning true stops the scan</param>
        /// <returns>Null, or the error description if no link could be opened</returns>
        public string ScanModbus(Func<ScanDeviceInfo, bool> onProgress, int startNode, int endNode)
        {
            Devices.Clear();

            bool wasConnected = master.IsConnected();
            string linkErr = null;

            try
            {
                for (int node = startNode; node <= endNode; node++)
                {
                    master.OverrideAddress(node);

                    if (!master.IsConnected())
                        linkErr = master.Connect(out _, master.PasswordConnection);

                    ScanDeviceInfo device = null;

                    if (master.IsConnected())
                    {
                        var watch = Stopwatch.StartNew();
                        var err = master.GetCompatibilityInfo(out _);
                        watch.Stop();

                        if (string.IsNullOrEmpty(err))
                        {
                            device = new ScanDeviceInfo { Node = node, ResponseTimeMs = watch.ElapsedMilliseconds };
                            Devices.Add(device);
                        }
                    }

                    if (onProgress?.Invoke(device) ?? false)
                        break;
                }
            }
            finally
            {
                master.OverrideAddress(-1);

                if (!wasConnected && master.IsConnected())
                    master.Disconnect();
            }

            return (Devices.Count == 0) ? linkErr : null;
        }

        /// <summary>
        /// Connects to each device found in turn and reads its identity, versions and information
        /// </summary>
        /// <param name="onProgress">Called after each device; returning true stops</param>
        /// <param name="password">Connection password of the devices</param>
        /// <returns>Null, or the error description of the first device that could not be read</returns>
        public string FillDevicesInfo(Func<ScanDeviceInfo, bool> onProgress, string password)
        {
            bool wasConnected = master.IsConnected();
            string wasPassword = master.PasswordConnection;
            string firstErr = null;

            try
            {
                foreach (var device in Devices)
                {
                    if (master.IsConnected())
                        master.Disconnect();

                    master.OverrideAddress(device.Node);

                    var err = master.Connect(out _, password);

                    if (string.IsNullOrEmpty(err))
                    {
                        device.DeviceID = master.DeviceID;
                        device.DeviceVer = master.DeviceVer;
                        device.DeviceInfo = master.DeviceInfo;
                    }
                    else if (firstErr == null)
                    {
                        firstErr = err;
                    }

                    if (onProgress?.Invoke(device) ?? false)
                        break;
                }
            }
            finally
            {
                if (master.IsConnected())
                    master.Disconnect();

                master.OverrideAddress(-1);

                if (wasConnected)
                    master.Connect(out _, wasPassword);
            }

            return firstErr;
        }
    }
}
