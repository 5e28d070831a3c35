/*
 * Drives flash access and firmware update on a USB HID device in two command dialects, picked by
 * CurFwInfo.Protocol: a block-and-temporary-buffer scheme for USB_SK51XX_SETTING_ONLY, and page
 * commands carrying 16-bit word addresses for the other protocols. FindTheHid opens the device,
 * and OpenStreamHandleAndGetFlashOpInfo fills the flash layout in MyCodeInfo, which the CmdFwu*
 * methods then use for block sizes and area addresses. Command requests go through Execute, which
 * wraps the shared MessageBuffer in a feature report and polls the reply into ResponseBuffer. In
 * the page dialect, bulk read and write data moves instead as input and output reports over a
 * FileStream on the HID handle.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace GenericHid
{
    class UsbCommander : SkCommander
    {
        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        private Hid MyHid = new Hid();

        /// <summary>
        /// Set only once a device passes every check in FindTheHid;
        /// OpenStreamHandleAndGetFlashOpInfo reopens the device by this path with read/write
        /// access.
        /// </summary>
        public string myDevicePathName;
        /// <summary>
        /// FindTheHid first opens this handle with zero access for feature reports. If the device
        /// has input and output reports, it is reopened with read/write access, and
        /// fileStreamDeviceData wraps it.
        /// </summary>
        SafeFileHandle hidHandle;
        private string hidUsage;
        private FileStream fileStreamDeviceData;
        /// <summary>
        /// Set in FindTheHid to 7 or 8, because only feature reports of 8 or 9 bytes are accepted.
        /// The SK51 read and write loops size their chunks from it.
        /// </summary>
        private int FeaturePacketDataLen;  //MyHid.Capabilities.FeatureReportByteLength - 1
        /// <summary>
        /// Allocated in OpenStreamHandleAndGetFlashOpInfo to the input report length. It holds the
        /// report ID at index 0 followed by the data.
        /// </summary>
        private byte[] inputReportBuffer;
        /// <summary>
        /// RequestToGetInputReport writes this count, which includes the report ID byte.
        /// CmdFwuReadData polls until it is positive.
        /// </summary>
        private int bytesReadFromInputReport;
        private byte[] outputReportBuffer;
        /// <summary>
        /// Byte addresses with inclusive ends, stored by CmdFwuSetReadAddress and
        /// CmdFwuSetWriteAddress. In the SK51 dialect the data loops advance the start address as
        /// chunks move, so the next call continues where the last one stopped.
        /// </summary>
        private long FlashOpReadStartAddr;
        private long FlashOpReadEndAddr;
        private long FlashOpWriteStartAddr;
        private long FlashOpWriteEndAddr;

        /// <summary>
        /// Execute treats any reply whose first byte is CMD_MIN or higher as not yet answered, and
        /// keeps polling.
        /// </summary>
        public const byte CMD_MIN = 0x80;
        public const byte CMD_RESET = 0x80;
        public const byte CMD_GET_DEVICE_INFO = 0x81;
        /// <summary>
        /// SK51 and SK52 command codes overlap from 0x82 to 0x85. The byte means different things
        /// depending on CurFwInfo.Protocol, and Execute checks the protocol before applying its
        /// per-command delays.
        /// </summary>
        public const byte SK51CMD_FLASH_BLOCK_OPERATION = 0x82;
        public const byte SK51CMD_SET_GET_TEMPBUF_WRITE_ADDRESS = 0x83;
        public const byte SK51CMD_TEMPBUF_SEQUENTIAL_WRITE = 0x84;
        public const byte SK51CMD_TEMPBUF_SEQUENTIAL_READ = 0x85;
        public const byte SK52CMD_FLASHOP_SET_PASSWORD = 0x83;
        public const byte SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM = 0x88;
        public const byte SK52CMD_FLASHOP_GET_STATUS = 0x82;
        public const byte SK52CMD_FLASHOP_ERASE_PAGE = 0x84;
        public const byte SK52CMD_FLASHOP_WRITE_PAGE = 0x85;
        public const byte SK52CMD_FLASHOP_READ_PAGE = 0x86;
        public const byte SK52CMD_FLASHOP_SET_SIGNATURE = 0x87;

        /// <summary>
        /// Close file stream handle.
        /// </summary>
        public void CloseCommunicaiton()
        {
            // Dropping the buffers and path forces a fresh FindTheHid before any further stream
            // I/O. The stream is closed before the handle it wraps.
            inputReportBuffer = null;
            outputReportBuffer = null;
            myDevicePathName = null;

            if (fileStreamDeviceData != null) { fileStreamDeviceData.Close(); }
            if ((hidHandle != null) && (!hidHandle.IsInvalid)) { hidHandle.Close(); }

            CloseCommunications();
        }

        /// <summary>
        /// Fills MyCodeInfo with page size and area bounds, read from flash or from the device.
        /// Flash values are little-endian 16-bit word counts, so ×2 gives a byte start address and
        /// ×2+1 gives the inclusive byte end.
        /// </summary>
        public override bool GetFlashOpInfo()
        {
            bool isOK = true;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                // For the SK51 dialect the layout comes from the block-operation reply.
                // Sk51CmdFlashBlockOperation sets FlashPageSize and SettingArea as a side effect.
                isOK = Sk51CmdFlashBlockOperation(0, Sk51FlashOperation.GetInfo);
            }
            else
            {
                // 512 bytes must hold any HeaderArea.Size read below.
                byte[] flashBlockInfo = new byte[512];
                switch (CurFwInfo.PartNumber)
                {
                    case 0x5211:
                    case 0x5212:
                    case 0x5293:
                        // A provisional page size, in place before the first Read call. The header
                        // itself overwrites it later.
                        MyCodeInfo.FlashPageSize = 64;
                        MyCodeInfo.HeaderArea.StartAddr = 0x50;
                        // The first four header bytes give the header length. Bytes 2–3 are its
                        // last word index, for example 0x1F, 0x00 gives (31)×2+1 = 63 as
                        // HeaderArea.EndAddr. The full header is then read once its size is known.
                        isOK = Read(MyCodeInfo.HeaderArea.StartAddr, 4, flashBlockInfo, 0);
                        MyCodeInfo.HeaderArea.EndAddr = (flashBlockInfo[3] * 256 + flashBlockInfo[2]) * 2 + 1;

                        isOK = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.HeaderArea.Size, flashBlockInfo, 0);
                        if(isOK)
                        {
                            // The last two header bytes hold a little-endian checksum. The
                            // calculated one covers every byte before them, and the area offsets
                            // below are trusted only when the two agree.
                            MyCodeInfo.HeaderArea.StoredChecksum = (UInt16)(flashBlockInfo[MyCodeInfo.HeaderArea.Size-1] * 256 + flashBlockInfo[MyCodeInfo.HeaderArea.Size - 2]);
                            MyCodeInfo.HeaderArea.CalculatedChecksum = Common.CalculateChecksum(flashBlockInfo, MyCodeInfo.HeaderArea.Size-2, true);
                            if (MyCodeInfo.HeaderArea.IsValid)
                            {
                                // Each pair is a little-endian word address. For example, bytes
                                // 4–5 = 0x00, 0x01 give boot start (1×256+0)×2 = 512.
                                MyCodeInfo.BootArea.StartAddr  = (flashBlockInfo[5] * 256 + flashBlockInfo[4]) * 2;
                                MyCodeInfo.BootArea.EndAddr    = (flashBlockInfo[7] * 256 + flashBlockInfo[6]) * 2 + 1;
                                MyCodeInfo.SettingArea.StartAddr  = (flashBlockInfo[9] * 256 + flashBlockInfo[8]) * 2;
                                MyCodeInfo.SettingArea.EndAddr    = (flashBlockInfo[11] * 256 + flashBlockInfo[10]) * 2 + 1;
                                MyCodeInfo.AppArea.StartAddr   = (flashBlockInfo[13] * 256 + flashBlockInfo[12]) * 2;
                                MyCodeInfo.AppArea.EndAddr     = (flashBlockInfo[15] * 256 + flashBlockInfo[14]) * 2 + 1;
                                MyCodeInfo.MfrArea.StartAddr   = (flashBlockInfo[17] * 256 + flashBlockInfo[16]) * 2;
                                MyCodeInfo.MfrArea.EndAddr     = (flashBlockInfo[19] * 256 + flashBlockInfo[18]) * 2 + 1;
                                MyCodeInfo.SignatureAddr    = (flashBlockInfo[25] * 256 + flashBlockInfo[24]) * 2;
                                // Byte 26 is the page size in words, so 32 gives 64 bytes.
                                MyCodeInfo.FlashPageSize    = flashBlockInfo[26] * 2;

                                //bootinfo
                                MyCodeInfo.BootFwInfo.PartNumber = (UInt16)(flashBlockInfo[29] * 256 + flashBlockInfo[28]);
                                // The version is stored in BCD and converted to an integer. The
                                // app header repeats the same layout at offsets 28–32.
                                MyCodeInfo.BootFwInfo.Version = (UInt16)BcdToInt((UInt16)(flashBlockInfo[31] * 256 + flashBlockInfo[30]));
                                MyCodeInfo.BootFwInfo.Revision = flashBlockInfo[32];
                                MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;

                                //appinfo
                                isOK = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, flashBlockInfo, 0);
                                if (isOK)
                                {
                                    MyCodeInfo.AppFwInfo.PartNumber = (UInt16)(flashBlockInfo[29] * 256 + flashBlockInfo[28]);
                                    MyCodeInfo.AppFwInfo.Version    = (UInt16)(BcdToInt((UInt16)(flashBlockInfo[31] * 256 + flashBlockInfo[30])));
                                    MyCodeInfo.AppFwInfo.Revision   = flashBlockInfo[32];
                                    MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;
                                }
                            }
                        }
                        break;
                    
                    // This part has no length-prefixed header. The first 64 bytes are read as the
                    // header, and area ends are derived from the start of the next area.
                    case 0x5292:
                        MyCodeInfo.FlashPageSize = 64;
                        MyCodeInfo.HeaderArea.StartAddr = 0x00;
                        // EndAddr is 63 here, because FlashPageSize was just set to 64.
                        MyCodeInfo.HeaderArea.EndAddr = MyCodeInfo.FlashPageSize - 1;

                        isOK = Read(MyCodeInfo.HeaderArea.StartAddr, MyCodeInfo.HeaderArea.Size, flashBlockInfo, 0);
                        if (isOK)
                        {
                            //bootinfo
                            MyCodeInfo.BootFwInfo.PartNumber = (UInt16)(flashBlockInfo[3] * 256 + flashBlockInfo[2]);
                            MyCodeInfo.BootFwInfo.Version = (UInt16)BcdToInt((UInt16)(flashBlockInfo[5] * 256 + flashBlockInfo[4]));
                            MyCodeInfo.BootFwInfo.Revision = flashBlockInfo[6];
                            MyCodeInfo.BootFwInfo.AppType = SkAppType.BootCode;

                            MyCodeInfo.BootArea.StartAddr = 0x00;
                            MyCodeInfo.MfrArea.StartAddr = (flashBlockInfo[35] * 256 + flashBlockInfo[34]) * 2;
                            MyCodeInfo.AppArea.StartAddr = (flashBlockInfo[37] * 256 + flashBlockInfo[36]) * 2;

                            // The boot area ends right before the manufacturer area, and that area
                            // ends right before the app area. This assumes the order boot, mfr,
                            // app in flash.
                            MyCodeInfo.BootArea.EndAddr = MyCodeInfo.MfrArea.StartAddr - 1;
                            MyCodeInfo.MfrArea.EndAddr = MyCodeInfo.AppArea.StartAddr - 1;

                            // The app area is fixed to end at byte 0x3FFF, the last byte of a 16
                            // KB space.
                            MyCodeInfo.AppArea.EndAddr = 0x3FFF;
                            // The real page size is in words at bytes 38–39. It replaces the
                            // provisional 64 for later callers, but the header was already read
                            // with the old value.
                            MyCodeInfo.FlashPageSize = (flashBlockInfo[39] * 256 + flashBlockInfo[38]) * 2;

                            //appinfo
                            isOK = Read(MyCodeInfo.AppArea.StartAddr, MyCodeInfo.HeaderArea.Size, flashBlockInfo, 0);
                            if (isOK)
                            {
                                MyCodeInfo.AppFwInfo.PartNumber = (UInt16)(flashBlockInfo[3] * 256 + flashBlockInfo[2]);
                                MyCodeInfo.AppFwInfo.Version = (UInt16)(BcdToInt((UInt16)(flashBlockInfo[5] * 256 + flashBlockInfo[4])));
                                MyCodeInfo.AppFwInfo.Revision = flashBlockInfo[6];
                                MyCodeInfo.AppFwInfo.AppType = SkAppType.AppCode;
                                // The stored app checksum sits in the app header at bytes 12–13.
                                // HeaderArea has no stored checksum in this branch.
                                MyCodeInfo.AppArea.StoredChecksum = (UInt16)(flashBlockInfo[13] * 256 + flashBlockInfo[12]);

                                //setting info
                                MyCodeInfo.SettingArea.StartAddr = (flashBlockInfo[43] * 256 + flashBlockInfo[42]) * 2;
                                // The setting end word is exclusive, so ×2−1 gives the last byte.
                                // For example, word 0x0200 gives 1023.
                                MyCodeInfo.SettingArea.EndAddr = ((flashBlockInfo[45] * 256 + flashBlockInfo[44]) * 2) - 1;
                            }
                        }

                        // Page sizes that are not a multiple of 32 bytes are rejected, even after
                        // successful reads. Part numbers not listed in this switch fall through
                        // with isOK still true.
                        if ((MyCodeInfo.FlashPageSize % 32) != 0) isOK = false;
                        break;
                }
            }

            return isOK;
        }

        /// <summary>
        /// Get Device Information
        /// </summary>
        public override bool CmdGetDeviceInfo()
        {
            //09 82 130 1 0 0 63 0 38 1 8 2 1 2 69 97 0 10 0 83 75 53 49 48 65 0 0 0 0 0 0 0 //SK5120A
            //09 82 130 1 0 0 63 0 38 1 6 1 9 1 1 0 69 65 0 28 0 70 83 66 79 79 84 32 118 49 46 55 54 0 0 0 //SK5211A
            System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            // The response stays in ResponseBuffer for the caller to parse.
            MessageBuffer[0] = CMD_GET_DEVICE_INFO;
            MessageBuffer[1] = 0x00;

            bool isOK = Execute();
            return isOK;
        }

        /// <summary>
        /// Reset
        /// </summary>
        public override bool CmdReset(SkResetTo resetTo)
        {
            System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_RESET;
            // Execute does not wait for a reply to CMD_RESET. It closes communications and returns
            // true once the request is sent, or even after a failed send.
            MessageBuffer[1] = (byte)resetTo;

            bool isOK = Execute();
            return isOK;
        }

        public override bool CmdFwuGetStatus()
        {
            bool isOK;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                // The SK51 dialect has no status command, so an OpCode of 0 is reported without
                // talking to the device.
                CurResponse.OpCode = 0x00;
                isOK = true;
            }
            else
            {
                System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_GET_STATUS;

                isOK = Execute();
                if (isOK)
                {
                    CurResponse.OpCode = ResponseBuffer[1];
                    CurResponse.CpuType = ResponseBuffer[2];
                    // Addresses come back as word indexes. For example, start bytes 0x00, 0x02
                    // give 0x200×2 = 1024, and end bytes 0xFF, 0x03 give 0x3FF×2+1 = 2047.
                    CurResponse.CurFlashOpStartAddr = (ResponseBuffer[4] * 256 + ResponseBuffer[3]) * 2;
                    CurResponse.CurFlashOpEndAddr   = (ResponseBuffer[6] * 256 + ResponseBuffer[5]) * 2 + 1;
                }
            }

            return isOK;
        }

        public override bool CmdFwuSetReadAddress(long startAddr, long endAddr)
        {
            // Stored for both dialects. The SK51 path uses them only later, in CmdFwuReadData.
            FlashOpReadStartAddr = startAddr;
            FlashOpReadEndAddr   = endAddr;

            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                return true; //do nothing
            }
            else
            {
                System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_READ_PAGE;
                // Byte addresses are halved to word addresses and sent little-endian. For example,
                // 0x1234 becomes word 0x091A, sent as 0x1A then 0x09. Only the low 16 bits of the
                // word address survive, so byte addresses above 0x1FFFF wrap.
                MessageBuffer[1] = (byte)(( startAddr / 2) & 0xFF);
                MessageBuffer[2] = (byte)(((startAddr / 2) & 0xFF00) >> 8);
                MessageBuffer[3] = (byte)((  endAddr / 2) & 0xFF);
                MessageBuffer[4] = (byte)((( endAddr / 2) & 0xFF00) >> 8);

                bool isOK = Execute();
                return (isOK);
            }
        }

        /// <param name="length"></param> [NOTE] variable length will be filled
        /// <param name="buffer"></param> [NOTE] this buffer should have enough space to be fulfilled. buffer overflow problem.
        /// <param name="index"></param>
        /// <returns></returns>
        public override bool CmdFwuReadData(ref long length, byte[] buffer, long index)
        {
            // Reset first, so a failed SK51 exchange reports how many bytes actually arrived.
            length = 0;

            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                bool isOK;
                // One call reads from a single block only. The block is loaded into the device
                // temp buffer, then drained chunk by chunk until the page end or
                // FlashOpReadEndAddr.
                byte blockID = (byte)(FlashOpReadStartAddr / MyCodeInfo.FlashPageSize);
                isOK = Sk51CmdFlashBlockOperation(blockID, Sk51FlashOperation.Read);
                if (isOK)
                {
                    byte readAddress = (byte)(FlashOpReadStartAddr % MyCodeInfo.FlashPageSize);
                    byte readLength;
                    bool isExit = false;
                    while (!isExit)
                    {
                        // Each chunk is at most FeaturePacketDataLen−1 bytes. With 8 and a 64-byte
                        // page starting at offset 0, nine 7-byte chunks reach offset 63, and a
                        // final 1-byte chunk ends the loop.
                        if ((MyCodeInfo.FlashPageSize - readAddress) > (FeaturePacketDataLen - 1))
                        {
                            readLength = (byte)(FeaturePacketDataLen - 1);
                        }
                        else
                        {
                            readLength = (byte)(MyCodeInfo.FlashPageSize - readAddress);
                            isExit = true;
                        }
                        // Clips the final chunk to the inclusive end address. For example, start
                        // 100 and end 103 give 4 bytes.
                        if ((FlashOpReadStartAddr + readLength) > FlashOpReadEndAddr)
                        {
                            readLength = (byte)(FlashOpReadEndAddr - FlashOpReadStartAddr + 1);
                            isExit = true;
                        }

                        isOK = Sk51CmdTempBufSequentialRead(readAddress, readLength);
                        if (!isOK) break;

                        // Reply data begins after the status byte at ResponseBuffer[0]. The
                        // caller's buffer must have room at index for every chunk.
                        Buffer.BlockCopy(ResponseBuffer, 1, buffer, (int)index, readLength);
                        readAddress += readLength;
                        index += readLength;
                        // Advancing the stored start address lets the next call compute the
                        // following block ID.
                        FlashOpReadStartAddr += readLength;
                        length += readLength;
                    }
                }

                return isOK;
            }
            else
            {
                // Blocks until an input report with data arrives. RequestToGetInputReport closes
                // communications when a read returns nothing, and this loop retries anyway.
                do
                {
                    RequestToGetInputReport();
                }
                while (bytesReadFromInputReport <= 0);

                if (buffer != null)
                {
                    // The report ID byte is dropped. A null buffer still reports the data length,
                    // without copying anything.
                    Buffer.BlockCopy(inputReportBuffer, 1, buffer, (int)index, (bytesReadFromInputReport - 1));
                }

                length = (bytesReadFromInputReport - 1);

                return true;
            }
        }

        public override bool CmdFwuInit()
        {
            bool isOK = true;

            //reset to boot for SK52XX, SK53xx: "0x85 0x13" Protocol over reset.
            if ((CurFwInfo.AppType != SkAppType.BootCode) && ((CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT) || (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT)))
            {
                isOK = CmdFwu_EnableWrite();
                if (!isOK)
                {
                    Common.DisplayResultNextLine("Enable Write failed.");
                    return false;
                }
                // After a reset Execute closes communications, so the device has to be found again
                // before the next command.
                isOK = CmdReset(SkResetTo.ResetToBoot);
            }

            return isOK;
        }

        /// <summary>
        /// CMD_FWU_EnableWrite
        /// </summary>
        public override bool CmdFwu_EnableWrite()
        {
            bool isOK;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                isOK = true;
            }
            else
            {
                System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_SET_PASSWORD;
                // The fixed bytes after the command are sent as given. An SK51 device needs no
                // unlock, so success is returned without I/O.
                MessageBuffer[1] = 0x0D; //length
                MessageBuffer[2] = 0xC3;

                isOK = Execute();
            }

            return isOK;
        }

        public override bool CmdFwuErase(long startAddr, long endAddr)
        {
            bool isOK;

            // SK51 blocks are overwritten whole by the block Write operation, so no separate erase
            // is sent.
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                isOK = true; //do nothing
            }
            else
            {
                System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_ERASE_PAGE;
                MessageBuffer[1] = (byte)(( startAddr / 2) & 0xFF);
                MessageBuffer[2] = (byte)(((startAddr / 2) & 0xFF00) >> 8);
                MessageBuffer[3] = (byte)((  endAddr / 2) & 0xFF);
                MessageBuffer[4] = (byte)((( endAddr / 2) & 0xFF00) >> 8);

                // Execute busy-waits 500 ms after an SK52 erase request before polling for its
                // reply.
                isOK = Execute();
            }
            return isOK;
        }

        public override bool CmdFwuSetWriteAddress(long startAddr, long endAddr)
        {
            bool isOK;
            FlashOpWriteStartAddr = startAddr;
            FlashOpWriteEndAddr   = endAddr;

            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                //Blocks cannot be written in arbitrary sizes, data writing must be written in the same address range with the given BlockID in read mode.
                //Finding if there is a BlockId given current flash operation address range, set write mode, and set temporary write address
                byte blockID = (byte)(startAddr / MyCodeInfo.FlashPageSize);
                isOK = Sk51CmdFlashBlockOperation(blockID, Sk51FlashOperation.Read);
                if (isOK)
                {
                    byte writeAddress = (byte)(startAddr % MyCodeInfo.FlashPageSize);

                    isOK = Sk51CmdSetTempBufWriteAddr(writeAddress);
                }
            }
            else
            {
                System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_WRITE_PAGE;
                MessageBuffer[1] = (byte)(( startAddr / 2) & 0xFF);
                MessageBuffer[2] = (byte)(((startAddr / 2) & 0xFF00) >> 8);
                MessageBuffer[3] = (byte)((  endAddr / 2) & 0xFF);
                MessageBuffer[4] = (byte)((( endAddr / 2) & 0xFF00) >> 8);

                isOK = Execute();
            }

            return isOK;
        }

        /// <summary>
        /// In the SK51 dialect, one call fills the device temp buffer for a single block from
        /// buffer at index, then commits it. The amount comes from the stored write addresses, not
        /// from length.
        /// </summary>
        public override bool CmdFwuData(long length, byte[] buffer, long index)
        {
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
            {
                bool isOK;
                byte blockID = (byte)(FlashOpWriteStartAddr / MyCodeInfo.FlashPageSize);
                byte writeLength;
                // Counts from the write offset in the block that CmdFwuSetWriteAddress set.
                int bytesWritten = (int)(FlashOpWriteStartAddr % MyCodeInfo.FlashPageSize);
                bool isExit = false;
                while (!isExit)
                {
                    // Payload per packet is FeaturePacketDataLen−2, because MessageBuffer[1]
                    // carries the length. With 8 and a 64-byte page from offset 0, ten 6-byte
                    // packets reach 60, and a final 4-byte packet ends the loop.
                    if ((MyCodeInfo.FlashPageSize - bytesWritten) > (FeaturePacketDataLen - 2))
                    {
                        writeLength = (byte)(FeaturePacketDataLen - 2); //1 byte ReportID + 1 byte OpReportID
                    }
                    else
                    {
                        writeLength = (byte)(MyCodeInfo.FlashPageSize - bytesWritten);
                        isExit = true;
                    }
                    if ((FlashOpWriteStartAddr + writeLength) > FlashOpWriteEndAddr)
                    {
                        writeLength = (byte)(FlashOpWriteEndAddr - FlashOpWriteStartAddr + 1);
                        isExit = true;
                    }

                    isOK = Sk51CmdTempBufSequentialWrite(writeLength, buffer, index);
                    if (!isOK) return isOK;
                    bytesWritten += writeLength;
                    // After each packet the device reports its temp buffer write address. Any
                    // value other than the offset reached so far aborts before the block Write
                    // operation.
                    if(CurResponse.BlockWriteAddr != bytesWritten) return false;

                    index += writeLength;
                    FlashOpWriteStartAddr += writeLength;
                }

                // Commits the filled temp buffer to the block computed from the start address
                // before the loop.
                isOK = Sk51CmdFlashBlockOperation(blockID, Sk51FlashOperation.Write);
                return isOK;
            }
            else
            {
                //side effect: if exception is thrown. unregistered exception is thrown. So, CheckSKError should be surrounded by 'try'
                return RequestToSendOutputReport(length, buffer, index) > 0;
            }
        }

        public override bool CmdFwuCalculateChecksum(SkAreaID areaID)
        {
            // The buffer is cleared for both paths, even when no request is sent.
            System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);

            bool isOK;
            // The SK52 boot protocol can checksum only the app area. For other areas it reports
            // status 1 and checksum 0 without asking the device.
            if ((CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT) && (areaID != SkAreaID.APP_AREA_ID))
            {
                CurResponse.VerificationStatus = 1;
                CurResponse.Checksum = 0;
                isOK = true;
            }
            else
            {
                MessageBuffer[0] = SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM;
                MessageBuffer[1] = (byte)areaID;
                isOK = Execute();

                if (isOK)
                {
                    CurResponse.VerificationStatus = ResponseBuffer[1];
                    CurResponse.Checksum = (UInt16)(ResponseBuffer[3] * 256 + ResponseBuffer[2]);
                }
            }
            // Copies the result into the matching area so that CmdFwuDone and the area checks can
            // use it. An area ID not listed here stores nothing.
            switch (areaID)
            {
                case SkAreaID.APP_AREA_ID:     MyCodeInfo.AppArea.CalculatedChecksum = CurResponse.Checksum; break;
                case SkAreaID.SETTING_AREA_ID: MyCodeInfo.SettingArea.CalculatedChecksum = CurResponse.Checksum; break;
                case SkAreaID.HEADER_AREA_ID:  MyCodeInfo.HeaderArea.CalculatedChecksum = CurResponse.Checksum; break;
                case SkAreaID.BOOT_AREA_ID:    MyCodeInfo.BootArea.CalculatedChecksum = CurResponse.Checksum; break;
                case SkAreaID.MFR_AREA_ID:     MyCodeInfo.MfrArea.CalculatedChecksum = CurResponse.Checksum; break;
            }

            return isOK;
        }

        public override bool CmdFwuDone(bool isSetChecksum = false)
        {
            bool isOK;
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_BOOT)
            {
                System.Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = SK52CMD_FLASHOP_SET_SIGNATURE;
                // The app checksum is sent little-endian and must already be set, by
                // CmdFwuCalculateChecksum for APP_AREA_ID.
                MessageBuffer[1] = (byte)(isSetChecksum ? 1 : 0);
                MessageBuffer[2] = (byte)(MyCodeInfo.AppArea.CalculatedChecksum & 0xFF);
                MessageBuffer[3] = (byte)((MyCodeInfo.AppArea.CalculatedChecksum & 0xFF00) >> 8);

                isOK = Execute();
            }
            else
            {
                // Other protocols mark completion by writing the two signature bytes at
                // MyCodeInfo.SignatureAddr through the base Write path.
                byte[] signatureBuffer = new byte[2];
                signatureBuffer[0] = 0x5A;
                signatureBuffer[1] = 0x00;
                isOK = Write(MyCodeInfo.SignatureAddr, 2, signatureBuffer, 0);
            }

            return isOK;
        }

        /// <summary>
        /// this function can be called in main thread only because of possibility of calling MessageBox
        /// </summary>
        /// <returns></returns>
        public override bool Execute(SkCommunicationType cmdType = SkCommunicationType.FEATURE_CMD, bool isWaitEvent = false)
        {
            byte[] requestBuffer = null;
            byte[] responseBuffer = null;
            bool result = false;

            try
            {
                ErrorCode = 0;

                // Feature reports of 6 bytes or fewer are too short for these commands, so the
                // session is closed and error 49 set.
                if (MyHid.Capabilities.FeatureReportByteLength <= 6)
                {
                    CloseCommunications();
                    ErrorCode = 49;
                    return false;
                }

                responseBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
                requestBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
                System.Array.Clear(requestBuffer, 0, requestBuffer.Length);
                System.Array.Clear(responseBuffer, 0, responseBuffer.Length);

                requestBuffer[0] = MyHid.ReportID;
                // Byte 0 is the report ID and MessageBuffer fills the rest. It is truncated when
                // longer than the report, and zero-padded when shorter.
                Array.Copy(MessageBuffer, 0, requestBuffer, 1, Math.Min(requestBuffer.Length - 1, MessageBuffer.Length)); //Array.Copy(@Source, @SourceIndex, @Dest, @DestIndex, @Length) --> new behavior of data packet

                MyHid.FlushQueue(hidHandle);

                result = MyHid.SendFeatureReport(hidHandle, requestBuffer);
                if (!result)
                {
                    // A failed send is retried once. Reset requests are not retried, and fall
                    // through to the reset handling below.
                    if (MessageBuffer[0] != CMD_RESET)
                    {
                        result = MyHid.SendFeatureReport(hidHandle, requestBuffer);
                        if (!result)
                        {
                            CloseCommunications();
                            ErrorCode = 48;
                            return false;
                        }
                    }
                }

                DateTime start;
                // Busy-waits so the device can finish slow flash work before the first poll: 10 ms
                // for an SK51 block operation whose operation byte is 1, and 500 ms for an SK52
                // page erase.
                if ((CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
                    && (MessageBuffer[0] == SK51CMD_FLASH_BLOCK_OPERATION)
                    && (MessageBuffer[5] == 1))
                {
                    start = DateTime.Now;
                    while ((DateTime.Now - start).TotalMilliseconds < 10);
                }
                else if ((CurFwInfo.Protocol != SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY)
                       && (MessageBuffer[0] == SK52CMD_FLASHOP_ERASE_PAGE))
                {
                    start = DateTime.Now;
                    while ((DateTime.Now - start).TotalMilliseconds < 500);
                }

                if (MessageBuffer[0] == CMD_RESET)
                {
                    CloseCommunications();
                    return true;
                }

                start = DateTime.Now;
                // Seeds the first byte at 0x80 so the loop runs at least once. Polling stops at
                // the first reply whose first byte is below CMD_MIN, or after 2 seconds.
                ResponseBuffer[0] = CMD_RESET; // just anything which is greater_equal than CMD_MIN
                while ((ResponseBuffer[0] >= CMD_MIN) && ((DateTime.Now - start).TotalMilliseconds < 2000))
                {
                    responseBuffer[0] = MyHid.ReportID;
                    result = MyHid.GetFeatureReport(hidHandle, ref responseBuffer);
                    if (result)
                    {
                        // The report ID is stripped, so ResponseBuffer[0] is the status byte.
                        // ErrorCode takes byte 1 of the latest successful read, even when the
                        // command succeeds.
                        Array.Copy(responseBuffer, 1, ResponseBuffer, 0, responseBuffer.Length - 1);
                        ErrorCode = ResponseBuffer[1];
                    }
                }

                //regardless of GetFeatureReport result
                if (ResponseBuffer[0] >= CMD_MIN)
                {
                    CloseCommunications();
                    ErrorCode = 48;
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions here are reported and turned into a false result, not rethrown.
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                return false;
            }
        }

        /// <summary>
        /// Looks for a series of HIDs on the system until it finds one that matches your vendor ID and product 
        /// ID values. When the HID is found, obtains the Preparsed Data buffer, the top-level 
        /// collection's link collection node and child link collection nodes, and the button and value 
        /// capability structures. Reports if the HID is a FlexMatrix HID.
        /// </summary>
        /// <returns></returns>
        public override bool FindTheHid(bool IsInSearching = false)
        {
            bool deviceFound = false;
            // At most 128 device paths are scanned. The loop below skips null entries.
            string[] devicePathName = new string[128];
            string functionName = "";
            Guid deviceId = Guid.Empty;

            int memberIndex = 0;
            bool isOK = false;

            try
            {
                myDeviceDetected = false;
                // Clears any earlier session before scanning, so a failed search leaves nothing
                // open.
                CloseCommunications();

                //  Get the device's GUID from the HID DLL.
                Hid.HidD_GetHidGuid(ref deviceId);

                functionName = "GetHidGuid";
                Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                Debug.WriteLine("  GUID for system HIDs: " + deviceId.ToString());

                //  Fill an array with the device path names of all attached HIDs.
                deviceFound = MyDeviceManagement.FindDeviceFromGuid(deviceId, ref devicePathName);

                
                //  If there is at least one HID, attempt to read the Vendor ID and Product ID
                //  of each device until there is a match or all devices have been examined.
                if (deviceFound == true)
                {
                    memberIndex = 0;
                    do
                    {
                        //  Get a handle to the device.
                        if (devicePathName[memberIndex] != null)
                        {
                            string tmpMyDevicePathName = devicePathName[memberIndex];
                            // Access 0 opens the device without read or write rights. That is
                            // enough for attributes and feature reports, and works even when
                            // another process holds the device open.
                            hidHandle = FileIO.CreateFile(tmpMyDevicePathName, 0, FileIO.FILE_SHARE_WRITE | FileIO.FILE_SHARE_READ, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);

                            if (hidHandle.IsInvalid)
                            {
                                // If the full path cannot be opened, it is retried with the
                                // trailing "\kbd" part cut off, when that marker appears after the
                                // first character.
                                int pos = devicePathName[memberIndex].IndexOf("\\kbd");
                                if (pos > 0)
                                {
                                    tmpMyDevicePathName = devicePathName[memberIndex].Substring(0, pos);
                                    hidHandle = FileIO.CreateFile(tmpMyDevicePathName, 0, FileIO.FILE_SHARE_WRITE | FileIO.FILE_SHARE_READ, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                                }
                            }

                            functionName = "CreateFile";
                            Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                            Debug.WriteLine("  Returned handle: " + hidHandle.ToString());

                            if (!hidHandle.IsInvalid)
                            {
                                //  The returned handle is valid, 
                                //  so find out if this is the device we're looking for.

                                //  Set the Size property of DeviceAttributes to the number of bytes in the structure.
                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);

                                //  Get the Device Attributes for the current device.
                                isOK = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);

                                //  If the attributes could be retrieved, show the attributes.
                                if (isOK == true)
                                {
                                    Debug.WriteLine("  HIDD_ATTRIBUTES structure filled without error.");
                                    Debug.WriteLine("  Structure size: " + MyHid.DeviceAttributes.Size);
                                    Debug.WriteLine("  Vendor ID: " + Convert.ToString(MyHid.DeviceAttributes.VendorID,16));
                                    Debug.WriteLine("  Product ID: " + Convert.ToString(MyHid.DeviceAttributes.ProductID,16));
                                    Debug.WriteLine("  Version Number: " + Convert.ToString(MyHid.DeviceAttributes.VersionNumber,16));

                                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                                    hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);
                                    //FW which is programmed SetFeature report only shows 6byte featureReportByteLength. So, it shows SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY protocol
                                    //FW which is programmed SetFeature report or setoutputreport shows protocol dependent length
                                    if (MyHid.Capabilities.FeatureReportByteLength >= 8 && MyHid.Capabilities.FeatureReportByteLength <= 9)
                                    {
                                        FeaturePacketDataLen = (int)(MyHid.Capabilities.FeatureReportByteLength - 1);

                                        // The device-info command and the flash layout reads must
                                        // both succeed before the path is kept and the device
                                        // counted as detected.
                                        isOK = GetDeviceInfo();
                                        if (isOK) 
                                        {
                                            myDevicePathName = tmpMyDevicePathName;

                                            // Suppresses Common output while the layout is read
                                            // during the search, so routine reads show no
                                            // messages.
                                            Common.HideDisplay = true;
                                            isOK = OpenStreamHandleAndGetFlashOpInfo();
                                            Common.HideDisplay = false;
                                            if (isOK)
                                            {
                                                myDeviceDetected = true;
                                            }
                                        }
                                    }

                                    if (myDeviceDetected == false) hidHandle.Close();
                                }
                                else
                                {
                                    //  There was a problem in retrieving the information.
                                    Debug.WriteLine("  Error in filling HIDD_ATTRIBUTES structure.");
                                    myDeviceDetected = false;
                                    CloseCommunicaiton();
                                }
                            }
                        }

                        //  If the device hasn't been found, prepare to try the next one.
                        memberIndex = memberIndex + 1;
                    }  //  Do until device found or no more devices.
                    while (!((myDeviceDetected == true) || (memberIndex == devicePathName.Length)));
                }

                if (myDeviceDetected)
                {
                    MyHid.FlushQueue(hidHandle);
                    Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
                }
                else
                {
                    if (!IsInSearching) Common.DisplayResultNextLine("Device is not found.");
                }

                return myDeviceDetected;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                // The exception is reported, then rethrown to the caller.
                throw;
            }
        }

        /// <summary>
        /// Chooses between feature-only operation and stream I/O, based on whether both input and
        /// output reports hold at least 7 bytes. Either way it sets WriteDataPacketSize, and
        /// returns whether the device can be used.
        /// </summary>
        private bool OpenStreamHandleAndGetFlashOpInfo()
        {
            if ((MyHid.Capabilities.OutputReportByteLength < 7) || (MyHid.Capabilities.InputReportByteLength < 7))
            {
                switch (CurFwInfo.Protocol)
                {
                    case SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY:
                        bool isOK = GetFlashOpInfo();
                        // An SK51 device writes one whole flash page per data step.
                        WriteDataPacketSize = MyCodeInfo.FlashPageSize;
                        return isOK;

                    case SkCommunicationProtocol.USB_SK52XX_BOOT:
                        WriteDataPacketSize = MyHid.Capabilities.OutputReportByteLength - 1;
                        // On the SK52 boot protocol without stream I/O, only app code is accepted,
                        // because it can still reset to boot through feature reports.
                        if (CurFwInfo.AppType == SkAppType.AppCode) return true;
                        return false;

                    case SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT:
                        WriteDataPacketSize = MyHid.Capabilities.OutputReportByteLength - 1;
                        return true;

                    default:
                        return false;
                }
            }
            else
            {
                hidHandle.Close();
                // Reopened with read/write access, which report streaming needs. If this fails,
                // the system holds exclusive access to the device, as the messages below explain.
                hidHandle = FileIO.CreateFile(myDevicePathName, FileIO.GENERIC_READ | FileIO.GENERIC_WRITE, FileIO.FILE_SHARE_WRITE | FileIO.FILE_SHARE_READ, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                if (hidHandle.IsInvalid)
                {
                    Common.DisplayResultNextLine("The device is a system " + hidUsage + ".");
                    Common.DisplayResultNextLine("Windows 2000 and later obtain exclusive access to Input and Output reports for this devices.");
                    Common.DisplayResultNextLine("Windows 8 also obtains exclusive access to Feature reports.");

                    return false;
                }

                // Capabilities are queried again on the new handle before the report buffers are
                // sized from them.
                MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                if (MyHid.Capabilities.InputReportByteLength > 0)
                    inputReportBuffer = new byte[MyHid.Capabilities.InputReportByteLength];
                if (MyHid.Capabilities.OutputReportByteLength > 0)
                    outputReportBuffer = new byte[MyHid.Capabilities.OutputReportByteLength];
                // One output report carries its length minus the report ID byte, for example 64
                // data bytes for a 65-byte report.
                WriteDataPacketSize = MyHid.Capabilities.OutputReportByteLength - 1;

                // The stream uses the input report length as its buffer size, and synchronous I/O,
                // so Read returns one report per call.
                fileStreamDeviceData = new FileStream(hidHandle, FileAccess.ReadWrite, inputReportBuffer.Length, false);

                return GetFlashOpInfo();
            }
        }

        /// <summary>
        /// Attempts to read an input report from the device.
        /// </summary>
        public void RequestToGetInputReport()
        {
            try
            {
                bool success = false;

                if (!hidHandle.IsInvalid)
                {
                    // Read an Input report.
                    if (MyHid.Capabilities.InputReportByteLength > 0)
                    {
                        // Set the size of the Input report buffer (InputReportByteLength).
                        bytesReadFromInputReport = 0;

                        // Read a report from the device.
                        bytesReadFromInputReport = fileStreamDeviceData.Read(inputReportBuffer, 0, inputReportBuffer.Length);

                        if (bytesReadFromInputReport > 0)
                        {
                            success = true;
                            Debug.Print("bytes read (includes report ID) = " + Convert.ToString(bytesReadFromInputReport));
                        }
                    }
                    else
                    {
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - The HID doesn't have an Input report.");
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("The attempt to read an Input report has failed. - Invalid handle.");
                }

                if (success)
                {
                    Debug.Print(inputReportBuffer.ToString());
                }
                else
                {
                    // Any failed read closes the whole session, not just this request.
                    CloseCommunications();
                    Common.DisplayResultNextLine("The attempt to read an Input report has failed. - no data to be read");
                }
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        /// <summary>
        /// Attempts to send an output report to the device.
        /// </summary>
        private long RequestToSendOutputReport(long length, byte[] buffer, long index)
        {
            try
            {
                int bytesWritten = 0;

                // Reconnects by a full search when no device is marked as detected.
                if (myDeviceDetected == false)
                {
                    //only no hid handle
                    myDeviceDetected = FindTheHid();
                }

                if (!hidHandle.IsInvalid)
                {
                    // Write an Output report.
                    if (MyHid.Capabilities.OutputReportByteLength > 0)
                    {
                        System.Array.Clear(outputReportBuffer, 0, outputReportBuffer.Length);

                        outputReportBuffer[0] = MyHid.ReportID;

                        // Clamps the requested length to what buffer holds after index, then to
                        // one report's payload. For example, buffer 100, index 90, length 64 and a
                        // 65-byte report give 10 bytes.
                        length = Math.Min((long)buffer.Length, index + length) - index;
                        bytesWritten = (int)Math.Min((MyHid.Capabilities.OutputReportByteLength - 1), length);
                        Array.Copy(buffer, index, outputReportBuffer, 1, bytesWritten);

                        Debug.Print("interrupt");
                        // The full report length is always written, with zero padding after the
                        // data.
                        fileStreamDeviceData.Write(outputReportBuffer, 0, (int)MyHid.Capabilities.OutputReportByteLength);
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("The HID doesn't have an Output report.");
                }

                // Returns the number of data bytes copied, which stays 0 when the handle is
                // invalid.
                return bytesWritten;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        }

        public bool Sk51CmdFlashBlockOperation(byte blockID, Sk51FlashOperation operation)
        {
            // The request carries the signature bytes 'S' 'k', a block ID (forced to 0 for
            // GetInfo), and the operation code in byte 5. Execute checks byte 5 to choose its
            // delay.
            MessageBuffer[0] = (byte)SK51CMD_FLASH_BLOCK_OPERATION;
            MessageBuffer[1] = (byte)'S';
            MessageBuffer[2] = (byte)'k';
            if (operation == Sk51FlashOperation.GetInfo) MessageBuffer[3] = 0x00;
            else                                         MessageBuffer[3] = (byte)blockID;
            MessageBuffer[4] = 0x00;
            MessageBuffer[5] = (byte)operation;

            bool isOK = Execute();
            if(isOK)
            {
                // Every block operation refreshes the layout: reply byte 1 is the page size in
                // 8-byte units, so 8 gives 64.
                MyCodeInfo.FlashPageSize = ResponseBuffer[1] * 8;
                // A reply with 'k' in byte 2 and 0 in byte 3 counts as failure. Otherwise bytes
                // 2–3 give the first setting block, little-endian.
                if ((ResponseBuffer[2] != 'k') || (ResponseBuffer[3] != 0))
                {
                    MyCodeInfo.SettingArea.StartAddr = (ResponseBuffer[3] * 256 + ResponseBuffer[2]) * MyCodeInfo.FlashPageSize;
                    // Byte 4 is the block count. For example, page 64, first block 16 and count 2
                    // give start 1024 and end 1151. A count of 0 falls back to a fixed span of
                    // 2560 bytes.
                    if (ResponseBuffer[4] != 0)  MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + ((ResponseBuffer[4]) * MyCodeInfo.FlashPageSize) - 1;
                    else                         MyCodeInfo.SettingArea.EndAddr = MyCodeInfo.SettingArea.StartAddr + (5 * 2 * 256) - 1; //hard coded max value: (5 * 2 * 256)
                }
                else
                {
                    isOK = false;
                }
            }

            return isOK;
        }

        /// <summary>
        /// IN:  two byte report Id(0x82), start address bytes
        /// OUT: report id and 1 byte start address (as acknowledgement)
        /// </summary>
        /// <param name="writeAddress"></param>
        /// <returns></returns>
        public bool Sk51CmdSetTempBufWriteAddr(byte writeAddress)
        {
            MessageBuffer[0] = (byte)SK51CMD_SET_GET_TEMPBUF_WRITE_ADDRESS;
            MessageBuffer[1] = (byte)(writeAddress);
            MessageBuffer[2] = 0x00;

            bool isOK = Execute();
            if(isOK)
            {
                // The acknowledged offset is kept in BlockWriteAddr. CmdFwuData compares it with
                // its own running offset after every packet.
                CurResponse.BlockWriteAddr = ResponseBuffer[1];
            }

            return isOK;
        }

        public bool Sk51CmdTempBufSequentialWrite(byte length, byte[] buffer, long index)
        {
            MessageBuffer[0] = (byte)SK51CMD_TEMPBUF_SEQUENTIAL_WRITE;
            MessageBuffer[1] = (byte)length;

            // The payload goes into MessageBuffer from byte 2 on. Length must stay within the
            // feature report minus the three header bytes, or Execute truncates the payload.
            for (int i = 0; i < length; i++)
            {
                MessageBuffer[2 + i] = buffer[index + i];
            }

            bool isOK = Execute();
            if (isOK)
            {
                // The device returns its advanced temp-buffer write address, which CmdFwuData
                // checks against the expected offset.
                CurResponse.BlockWriteAddr = ResponseBuffer[1];
            }

            return isOK;
        }

        public bool Sk51CmdTempBufSequentialRead(byte readAddress, byte length)
        {
            MessageBuffer[0] = (byte)SK51CMD_TEMPBUF_SEQUENTIAL_READ;
            MessageBuffer[1] = (byte)length;
            // The requested bytes come back in ResponseBuffer from index 1, where CmdFwuReadData
            // copies them.
            MessageBuffer[2] = (byte)readAddress;

            bool isOK = Execute();

            return isOK;
        }
    }
}
