using System;

namespace ObvaVex.Targeting
{
    public class TargetChannelsInfo
    {
        public ushort UCount;       // quantidade de variveis do tipo U_MEM
        public ushort UOffset;      // deslocamento inicial das variveis do tipo U_MEM
        public ushort USize;        // tamanho em bits das variveis do tipo U_MEM
        public ushort UOutCount;    // quantidade de variveis do tipo U_MEM
        public ushort UOutOffset;   // deslocamento inicial das variveis do tipo U_MEM
        public ushort UOutSize;     // tamanho em bits das variveis do tipo U_MEM
        public ushort UCfgOffset;   // deslocamento inicial das config. de variveis do tipo U_MEM
        public ushort UCfgSize;     // tamanho em bits das config. de variveis do tipo U_MEM
        public ushort UVirtOffset;  // deslocamento inicial das variveis do tipo U_VIRT

        public ushort IdCount;      // quantidade de variveis do tipo ID_MEM
        public ushort IdOffset;     // deslocamento inicial das variveis do tipo ID_MEM
        public ushort IdSize;       // tamanho em bits das variveis do tipo ID_MEM
        public ushort IdVirtOffset; // deslocamento inicial das variveis do tipo ID_VIRT

        public ushort NoCount;      // quantidade de variveis do tipo NO_MEM
        public ushort NoOffset;     // deslocamento inicial das variveis do tipo NO_MEM
        public ushort NoSize;       // tamanho em bits das variveis do tipo NO_MEM
        public ushort NoCfgOffset;  // deslocamento inicial das config. de variveis do tipo NO_MEM
        public ushort NoCfgSize;    // tamanho em bits das config. de variveis do tipo NO_MEM

        public ushort YCount;       // quantidade de variveis do tipo Y_MEM
        public ushort YOffset;      // deslocamento inicial das variveis do tipo Y_MEM
        public ushort YSize;        // tamanho em bits das variveis do tipo Y_MEM
        public ushort YCfgOffset;   // deslocamento inicial das config. de variveis do tipo Y_MEM
        public ushort YCfgSize;     // tamanho em bits das config. de variveis do tipo Y_MEM

        public static TargetChannelsInfo Load(TargetInfo targetInfo)
        {
            TargetChannelsInfo newTargetChannelsInfo = new TargetChannelsInfo();

            uint offset = 0;
            TargetChannelRange[] inChannels = targetInfo.Runtime.GetSegment(MemorySegment.Input).Channels;
            for (int i = 0; i < inChannels.Length; offset += (inChannels[i].Length * inChannels[i].Size), i++)
            {
                TargetChannelRange inChannel = inChannels[i];

                switch (inChannel.Type)
                {
                    case "U_MEM":
                        newTargetChannelsInfo.UCount = (ushort)inChannel.Length;
                        newTargetChannelsInfo.UOffset = (ushort)offset;
                        newTargetChannelsInfo.USize = (ushort)inChannel.Size;
                        break;
                    case "ID_MEM":
                        newTargetChannelsInfo.IdCount = (ushort)(inChannel.Length * 8);
                        newTargetChannelsInfo.IdOffset = (ushort)offset;
                        newTargetChannelsInfo.IdSize = (ushort)inChannel.Size;
                        break;
                }
            }

            offset = 0;
            TargetChannelRange[] outChannels = targetInfo.Runtime.GetSegment(MemorySegment.Output).Channels;
            for (int i = 0; i < outChannels.Length; offset += (outChannels[i].Length * outChannels[i].Size), i++)
            {
                TargetChannelRange outChannel = outChannels[i];

                switch (outChannel.Type)
                {
                    case "U_MEM":
                        newTargetChannelsInfo.UOutCount = (ushort)outChannel.Length;
                        newTargetChannelsInfo.UOutOffset = (ushort)offset;
                        newTargetChannelsInfo.UOutSize = (ushort)outChannel.Size;
                        break;
                    case "Y_MEM":
                        newTargetChannelsInfo.YCount = (ushort)outChannel.Length;
                        newTargetChannelsInfo.YOffset = (ushort)offset;
                        newTargetChannelsInfo.YSize = (ushort)outChannel.Size;
                        break;
                    case "NO_MEM":
                        newTargetChannelsInfo.NoCount = (ushort)(outChannel.Length * 8);
                        newTargetChannelsInfo.NoOffset = (ushort)offset;
                        newTargetChannelsInfo.NoSize = (ushort)outChannel.Size;
                        break;
                }
            }

            offset = 0;
            TargetChannelRange[] memChannels = targetInfo.Runtime.GetSegment(MemorySegment.Memory).Channels;
            for (int i = 0; i < memChannels.Length; offset += (memChannels[i].Length * memChannels[i].Size), i++)
            {
                TargetChannelRange memChannel = memChannels[i];

                switch (memChannel.Type)
                {
                    case "U_CONFIG":
                        newTargetChannelsInfo.UCount = (ushort)memChannel.Length;
                        newTargetChannelsInfo.UCfgOffset = (ushort)offset;
                        newTargetChannelsInfo.UCfgSize = (ushort)memChannel.Size;
                        break;
                    case "Y_CONFIG":
                        newTargetChannelsInfo.YCount = (ushort)memChannel.Length;
                        newTargetChannelsInfo.YCfgOffset = (ushort)offset;
                        newTargetChannelsInfo.YCfgSize = (ushort)memChannel.Size;
                        break;
                    case "NO_CONFIG":
                        newTargetChannelsInfo.NoCount = (ushort)memChannel.Length;
                        newTargetChannelsInfo.NoCfgOffset = (ushort)offset;
                        newTargetChannelsInfo.NoCfgSize = (ushort)memChannel.Size;
                        break;
                    case "U_VIRT":
                        newTargetChannelsInfo.UVirtOffset = (ushort)offset;
                        break;
                    case "ID_VIRT":
                        newTargetChannelsInfo.IdVirtOffset = (ushort)offset;
                        break;
                }
            }

            return newTargetChannelsInfo;
        }

        public byte[] GetBytes()
        {
            byte[] content = new byte[26];

            int index = 0;

            Buffer.BlockCopy(BitConverter.GetBytes(UCount), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(UOffset), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(UCfgOffset), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(UVirtOffset), 0, content, index, 2);
            index += 2;

            Buffer.BlockCopy(BitConverter.GetBytes(IdCount), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(IdOffset), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(IdVirtOffset), 0, content, index, 2);
            index += 2;

            Buffer.BlockCopy(BitConverter.GetBytes(NoCount), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(NoOffset), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(NoCfgOffset), 0, content, index, 2);
            index += 2;

            Buffer.BlockCopy(BitConverter.GetBytes(YCount), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(YOffset), 0, content, index, 2);
            index += 2;
            Buffer.BlockCopy(BitConverter.GetBytes(YCfgOffset), 0, content, index, 2);
            index += 2;

            return content;
        }
    }
}
