// Stands in for the controller device: the upload of its application blocks (commissioning info, profiles, languages ...) over the command layer.
using System;
using System.Collections.Generic;
using System.IO;

namespace Controller
{
    /// <summary>
    /// The commands of an application block upload: app block info ([code u16][sub-code u16], answers [offset u32][size u32]
    /// of the block in the application, both 0 when it has no such block), upload begin ([type u16, 3 app block][segment u32]
    /// [offset u32][size u32], answers [error i32][size i32][the first segment of the range]), transfer ([type u16]
    /// [offset u32][size u32], answers [error i32][the bytes]) and end (answers [error i32]). The application holds the
    /// blocks given by --block CODE.SUB=path one after the other; a range outside them, or another upload type, answers
    /// the error code 0x31 (invalid parameter).
    /// </summary>
    public partial class ControllerDevice
    {
        const byte FullUploadBegin = 0x2E, FullUploadTransfer = 0x2F, FullUploadEnd = 0x30, GetAppBlockInfo = 0xB4;
        const ushort AppBlockUpload = 3;
        const uint InvalidParam = 0x31;

        readonly Dictionary<(ushort, ushort), (int Offset, int Size)> blocks = new Dictionary<(ushort, ushort), (int, int)>();
        byte[] application = new byte[0];
        (int Start, int End)? upload;

        void LoadBlocks()
        {
            var image = new List<byte>();
            foreach (var block in Settings.Blocks)
            {
                byte[] data = File.ReadAllBytes(block.Value);
                blocks[block.Key] = (image.Count, data.Length);
                image.AddRange(data);
            }
            application = image.ToArray();
        }

        Status Upload(byte command, byte[] data, out byte[] result)
        {
            result = new byte[4];
            switch (command)
            {
                case GetAppBlockInfo:
                    result = new byte[8];
                    if (blocks.TryGetValue((Get16(data, 0), Get16(data, 2)), out var block))
                    {
                        Put32(result, 0, (uint)block.Offset);
                        Put32(result, 4, (uint)block.Size);
                    }
                    return Status.Ok;
                case FullUploadBegin:
                {
                    long offset = Get32(data, 6), size = Get32(data, 10);
                    upload = null;
                    if (Get16(data, 0) != AppBlockUpload || size == 0 || offset + size > application.Length)
                    {
                        Put32(result, 0, InvalidParam);
                        return Status.Ok;
                    }
                    upload = ((int)offset, (int)(offset + size));
                    int first = (int)Math.Min(Get32(data, 2), size);
                    result = new byte[8 + first];
                    Put32(result, 4, (uint)size);
                    Buffer.BlockCopy(application, (int)offset, result, 8, first);
                    return Status.Ok;
                }
                case FullUploadTransfer when upload != null:
                {
                    long offset = Get32(data, 2), size = Get32(data, 6);
                    if (Get16(data, 0) != AppBlockUpload || offset < upload.Value.Start || offset + size > upload.Value.End)
                    {
                        Put32(result, 0, InvalidParam);
                        return Status.Ok;
                    }
                    result = new byte[4 + size];
                    Buffer.BlockCopy(application, (int)offset, result, 4, (int)size);
                    return Status.Ok;
                }
                case FullUploadEnd when upload != null:
                    upload = null;
                    return Status.Ok;
                case FullUploadTransfer:
                case FullUploadEnd:
                    return Status.ExecError;
                default:
                    result = new byte[0];
                    return Status.UnknownCommand;
            }
        }
    }
}
