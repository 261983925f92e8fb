using System;
using System.Threading;

namespace ObvaVex.Communication
{
    public class CommCmd : IDisposable
    {
        public int _priority;

        /// <summary>
        /// Command ID, used to allow multiple instances in SYTERIA tool
        /// </summary>
        public Commands Id { get; set; }

        /// <summary>
        /// Data buffer to send 
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Data buffer to get response
        /// </summary>
        public byte[] Result { get; set; }

        /// <summary>
        /// Max size to store response
        /// </summary>
        public int ResultSize { get; set; }

        /// <summary>
        /// Error code
        /// </summary>
        public int Error { get; set; }

        /// <summary>
        /// Wait handle set when command is executed
        /// </summary>
        public EventWaitHandle Executed { get; set; }

        /// <summary>
        /// Flag command to perform interruption if comunnication is busy
        /// </summary>
        public bool Executing { get; set; }

        /// <summary>
        ///Flag indicating the communication is compact (open/close connections for each request)
        /// </summary>
        public bool CompactCmd { get; set; }

        /// <summary>
        /// Command timeout in milliseconds
        /// </summary>
        public int TimeoutMs { get; set; }

        public int OverrideAddress { get; set; } = -1;
        public Func<int, int, Err> WriteProgress { get; set; }
        public Func<int, int, Err> ReadProgress { get; set; }

        public CommCmdPriority Priority 
        { 
            get => (_priority < 10) ? CommCmdPriority.Lowest :
                    (_priority >= 10) && (_priority < 20) ? CommCmdPriority.BelowNormal:
                    (_priority >= 20) && (_priority < 30) ? CommCmdPriority.Normal:
                    (_priority >= 30) && (_priority < 40) ? CommCmdPriority.AboveNormal:
                    CommCmdPriority.Highest;
            set => _priority = (int)value;
        }

        public CommCmd(Commands id, byte[] data, byte[] result, int resultSize,
                        CommCmdPriority priority, bool compactCmd, int timeoutMs,
                        Func<int, int, Err> writeProgress = null, Func<int, int, Err> readProgress = null)
        {
            Id = id;
            Data = data;
            Result = result;
            ResultSize = resultSize;
            Priority = priority;
            Executed = new AutoResetEvent(false);
            Executing = false;
            CompactCmd = compactCmd;
            Error = 0;
            TimeoutMs = timeoutMs;
            WriteProgress = writeProgress;
            ReadProgress = readProgress;
        }

        public void Dispose()
        {
            if (Executed != null)
            {
                Executed.Dispose();
                Executed = null;
            }
        }
    }

    /// <summary>
    /// Communication status info from Tcp server
    /// </summary>
    public struct CommConfiguration
    {
        public int TargetVersion;
        public int TargetFrameSize;
        public int TargetMaxReceiveMessageSize;
        public int TargetMaxSendMessageSize;
        public byte[] TargetExtraData;

        public const int CommConfigurationSize = 12;

        /// <summary>
        /// Used to create communication status info from a buffer of bytes received in a Tcp connection
        /// </summary>
        /// <param name="data"></param>
        public CommConfiguration(byte[] data)
        {
            int offset = 0;
            offset++;
            offset++;
            TargetVersion = BitConverter.ToUInt16(data, offset);
            offset += 2;
            TargetFrameSize = BitConverter.ToUInt16(data, offset);
            offset += 2;
            TargetMaxReceiveMessageSize = BitConverter.ToUInt16(data, offset);
            offset += 2;
            TargetMaxSendMessageSize = BitConverter.ToUInt16(data, offset);
            offset += 2;
            ushort extraDataLen = BitConverter.ToUInt16(data, offset);
            offset += 2;
            TargetExtraData = new byte[extraDataLen];
            if ((extraDataLen > 0) && (data.Length >= (offset + extraDataLen)))
            {
                Buffer.BlockCopy(data, offset, TargetExtraData, 0, extraDataLen);
            }
        }
    }
}
