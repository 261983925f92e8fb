using System;
using System.Collections.Generic;
using System.Linq;
using ObvaVex.Communication.CommMasterTypes;

namespace ObvaVex.Communication
{
    public class CommBroadcast
    {
        CommMaster master;

        CommScanner scanner;

        string connectionPassword;

        /// <summary>
        /// Contains the list of scanned devices
        /// </summary>
        public List<CommScanner.ScanDeviceInfo> Devices
        {
            get
            {
                if (scanner != null)
                    return scanner.Devices;

                return new List<CommScanner.ScanDeviceInfo>();
            }
        }

        /// <summary>
        /// Initialize the communication broadcast of the specified <paramref name="master"/>
        /// </summary>
        /// <param name="master"></param>
        public CommBroadcast(CommMaster master, string connectionPassword = "")
        {
            this.master = master;

            this.connectionPassword = connectionPassword;

            scanner = new CommScanner(master);
        }

        /// <summary>
        /// Scans the Modbus network for connected devices (through the Scanner)
        /// </summary>
        /// <param name="startNode"></param>
        /// <param name="endNode"></param>
        /// <param name="onProgress"></param>
        /// <returns></returns>
        public string ScanModbus(int startNode, int endNode, Func<int, bool> onProgress = null)
        {
            int progress = 0;

            return scanner.ScanModbus((info) =>
            {
                if (onProgress != null)
                    return onProgress(progress++);

                return false;

            }, startNode, endNode);
        }

        /// <summary>
        /// Fills the <see cref="Devices"/> property with the devices information
        /// </summary>
        /// <param name="onProgress"></param>
        public string RetrieveDevicesInfo(Func<int, bool> onProgress = null)
        {
            int progress = 0;

            return scanner.FillDevicesInfo((device) =>
            {
                if (onProgress != null)
                    return onProgress(progress++);

                return false;

            }, this.connectionPassword);
        }

        public CommScanner.ScanDeviceInfo GetBestRespondingDevice()
        {
            if (Devices == null)
                return null;

            //order by time and take the last one
            return Devices.OrderBy(d => d.ResponseTimeMs).LastOrDefault();
        }

        /// <summary>
        /// Download a device using the 'fast broadcast' procedure.
        /// 
        /// The master connects (if needed) and enables the broadcast reply option on the responding device,
        /// then performs the full download procedure using the broadcast node.
        /// </summary>
        public string Download(string binaryFile, int deviceId, OnDownloadProcessDelegate onProgress = null, EncryptionType encryption = EncryptionType.None, string connectionPassword = "", string downloadPassword = "")
        {
            string result = SetRespondingDevice(master, deviceId, true, connectionPassword);

            if (!string.IsNullOrEmpty(result))
                return result;

            result = BroadcastDownload(master, binaryFile, onProgress, encryption, false, downloadPassword);

            if (!string.IsNullOrEmpty(result))
                return result;

            result = SetRespondingDevice(master, deviceId, false, connectionPassword);

            return result;
        }
        
        /// <summary>
        /// Connects the master if needed and enables the broadcast reply option, see <seealso cref="CommBroadcast.Download(string, int, OnDownloadProcessDelegate, EncryptionType, string, string)"/>
        /// </summary>
        /// <returns></returns>
        string SetRespondingDevice(CommMaster master, int deviceId, bool SetReset, string connectionPassword = "")
        {
            string result;

            if (!master.IsConnected())
            {
                //connect only if this does not
                result = master.Connect(out _, connectionPassword);

                //ok, return error, non-sense continue...
                if (!string.IsNullOrEmpty(result))
                    return result;
            }

            result = master.SetRTOption(RTOptions.ReplyToBroadCast, SetReset);

            //ok, return error, non-sense continue...
            if (!string.IsNullOrEmpty(result))
                return result;

            return result;
        }

        /// <summary>
        /// <see cref="CommBroadcast.Download(string, int, OnDownloadProcessDelegate, EncryptionType, string, string)"/>
        /// </summary>
        /// <param name="master"></param>
        /// <param name="binaryFile"></param>
        /// <param name="onProgress"></param>
        /// <param name="encryption"></param>
        /// <param name="doNotLoadApp"></param>
        /// <param name="downloadPassword"></param>
        /// <returns></returns>
        string BroadcastDownload(CommMaster master, string binaryFile, OnDownloadProcessDelegate onProgress = null, EncryptionType encryption = EncryptionType.None, bool doNotLoadApp = false, string downloadPassword = "")
        {
            //set the broadcast node (zero) before downloading
            master.SetSerialModbusNode(0);

            return master.FullDownloadProcedure(new FullDownloadSettings(binaryFile) //use default params
            {
                DownloadProcess = onProgress,
                Encryption = encryption,
                DoNotLoadApp = doNotLoadApp,
                Password = downloadPassword
            });
        }
    }
}
