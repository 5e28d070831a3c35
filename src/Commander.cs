/*
 * Detects a USB HID flash device and reads its identity and memory layout, then reads and programs
 * its flash. Every command is staged in MessageBuffer and sent by Execute as a feature report,
 * which then polls feature reports until a reply lands in ResponseBuffer. For protocol 0x51, data
 * moves through a device temp buffer one flash block at a time. For protocol 0x52 in bootcode
 * mode, a command opens a word-address range and the bytes then stream as input or output reports
 * on a FileStream over the device handle. FindTheHid must succeed first, because it opens the
 * handle, sets MaxDataLen and fills the Protocol, AppType and layout fields that Read and Write
 * branch on. The two reset methods reset the device and call FindTheHid repeatedly until it comes
 * back in the wanted mode.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

namespace GenericHid
{
    class Commander
    {
        #region Constants
        /// <summary>
        /// Lowest command code. Execute seeds ResponseBuffer[0] with it and keeps polling while the
        /// first reply byte is at or above it, so a reply counts as arrived only once the device
        /// returns a byte below 0x80 there.
        /// </summary>
        public const byte CMD_MIN = 0x80;
        public const byte CMD_RESET = 0x80;                      // Command to reset the device
        public const byte CMD_GET_DEVICE_INFO = 0x81;            // Command to retrive the device information
        public const byte CMD_FLASH_BLOCK_OPERATION = 0x82;      // Command to query/operate the flash block
        public const byte CMD_SET_GET_TEMPBUF_WRITE_ADDRESS = 0x83;  // Command to set the address in the temp buffer to write data
        public const byte CMD_TEMPBUF_SEQUENTIAL_WRITE = 0x84;   // Command to write data to the temp buffer sequentially
        public const byte CMD_TEMPBUF_SEQUENTIAL_READ = 0x85;    // Command to read data from the temp buffer sequentially

        /// <summary>
        /// These flash-op codes share numbers with the commands above (0x82 to 0x85) and go into
        /// the same MessageBuffer[0] slot, so which meaning applies depends on Protocol. Execute's
        /// checks on CMD_FLASH_BLOCK_OPERATION and CMD_RESET therefore also match SK52 commands
        /// with those values.
        /// </summary>
        public const byte SK52CMD_FLASHOP_SET_PASSWORD = 0x83;            // Command to set the flash op password
        public const byte SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM = 0x88;   // Command to calculate checksum
        public const byte SK52CMD_FLASHOP_GET_STATUS = 0x82;              // Command to get flash op status
        public const byte SK52CMD_FLASHOP_ERASE_PAGE = 0x84;              // Command to initiate page erase
        public const byte SK52CMD_FLASHOP_WRITE_PAGE = 0x85;              // Command to initiate page write
        public const byte SK52CMD_FLASHOP_READ_PAGE = 0x86;               // Command to initiate a page read
        public const byte SK52CMD_FLASHOP_SET_SIGNATURE = 0x87;           // Command to calculate appcode signature

        // Error Codes
        public const byte ERR_OK = 0x00;
        /// <summary>
        /// Status values for the first reply byte. SK52 callers treat ResponseBuffer[0] equal to
        /// ERR_OK as success, and Execute also copies reply byte 1 into ErrorCode.
        /// </summary>
        public const byte ERR_INVALID_ADDRESS = 0x01;
        public const byte ERR_WRONG_PASSWORD = 0x02;
        public const byte ERR_INVALID_PARAMETER = 0x03;
        public const byte ERR_WRITE_ERROR = 0x04;
        public const byte ERR_READ_ERROR = 0x05;
        public const byte ERR_UNKNOWN_COMMAND = 0x06;

        /// <summary>
        /// Execute sets these two codes itself rather than receiving them from the device, and it
        /// closes communications on both paths.
        /// </summary>
        public const byte ERR_TIMEOUT = 0x30;             // Timeout, communication error, physical disconnection, etc.
        public const byte ERR_NO_FEATURE_SUPPORT = 0x31;  // No feature report support
        #endregion

        #region Filestream Information
        Debugging MyDebugging = new Debugging();                 // For viewing results of API calls via Debug.Write.
        /// <summary>
        /// Used by FindTheHid to list HID interface paths and to register for change notifications
        /// on the chosen path.
        /// </summary>
        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        #endregion

        #region USB-specific Information
        /// <summary>
        /// Holds Capabilities and DeviceAttributes, which FindTheHid fills. The report lengths in
        /// Capabilities size every feature, input and output transfer in this class.
        /// </summary>
        Hid MyHid = new Hid();
        /// <summary>
        /// Created only on the SK52 bootcode path of FindTheHid, and carries input and output
        /// reports for Sk52_Read, Sk52_Write and the flash-info read. CloseCommunications closes
        /// it.
        /// </summary>
        FileStream fileStreamDeviceData;
        /// <summary>
        /// Replaced for each candidate path in FindTheHid, and reopened with read/write access when
        /// an SK52 device is in bootcode mode.
        /// </summary>
        SafeFileHandle hidHandle;                   // Handle to the hid.
        /// <summary>
        /// Usage text from the capabilities, used only in the message about the device being held
        /// by the system.
        /// </summary>
        string hidUsage;
        #endregion

        #region Device Information
        /// <summary>
        /// Report ID written into byte 0 of every feature report sent or requested, and of every
        /// output report.
        /// </summary>
        byte ReportID = 0;
        /// <summary>
        /// Size of MessageBuffer, ResponseBuffer and ReadData. Execute copies at most this many
        /// bytes each way, so the remaining bytes of a longer feature report are sent as zero and
        /// ignored on receipt.
        /// </summary>
        const int MAX_PACKET_LENGTH = 8;
        /// <summary>
        /// Deadline for Execute's reply polling loop.
        /// </summary>
        const int MAX_RESPONSE_TIME = 2000;        // ms
        /// <summary>
        /// The block-size byte in a get-info reply counts 8-byte units; for example, a value of 16
        /// gives a BlockSize of 128 bytes.
        /// </summary>
        const int BLOCK_SIZE_UNIT = 8;             // bytes
        /// <summary>
        /// Used as DataSize when the get-info reply's data-size byte is 0.
        /// </summary>
        const long DefaultDataSize = 2560;         // bytes. For backward comapatible with SK51 devices

        /// <summary>
        /// Set true only by FindTheHid after a device passes its checks. CloseCommunications clears
        /// it, so any Execute failure that closes the handle also clears it, and the report methods
        /// then re-run FindTheHid.
        /// </summary>
        public bool myDeviceDetected;
        /// <summary>
        /// Path actually opened, which can be the enumerated path cut short before "\kbd".
        /// </summary>
        public string myDevicePathName;

        /// <summary>
        /// Feature report length without the report ID byte, at most MAX_PACKET_LENGTH, set in
        /// FindTheHid. SK51 reads move MaxDataLen - 1 bytes per command and writes move
        /// MaxDataLen - 2.
        /// </summary>
        int MaxDataLen;
        /// <summary>
        /// Outgoing command: byte 0 is the command code and the rest are arguments. SK52 commands
        /// and CmdGetDeviceInfo clear it first, while the other SK51 commands set only the bytes
        /// they use.
        /// </summary>
        byte[] MessageBuffer;
        /// <summary>
        /// Reply bytes without the report ID. Byte 0 is the status and must drop below CMD_MIN for
        /// Execute to accept the reply; payload starts at byte 1.
        /// </summary>
        byte[] ResponseBuffer;
        /// <summary>
        /// Filled from ResponseBuffer by CmdTempBufSequentialRead and copied into the caller's
        /// buffer by Read.
        /// </summary>
        byte[] ReadData = new byte[MAX_PACKET_LENGTH];
        /// <summary>
        /// Sized to InputReportByteLength in FindTheHid. Byte 0 is the report ID and data starts at
        /// byte 1, so Sk52GetFlashOpInfo reads flash offset n at index n + 1 of the last report.
        /// </summary>
        byte[] inputReportBuffer;
        /// <summary>
        /// Byte count of the last input report, including the report ID. RequestToGetInputReport
        /// sets it to 0 before each read.
        /// </summary>
        int bytesReadFromInputReport;
        /// <summary>
        /// Allocated in FindTheHid only when the device has an output report. Byte 0 is the report
        /// ID and data starts at byte 1.
        /// </summary>
        byte[] outputReportBuffer;

        /// <summary>
        /// Set by Init, and must be set before FindTheHid registers for notifications.
        /// </summary>
        protected IntPtr NotifyForm;            // Handle to the form to notify for Device changes
        /// <summary>
        /// Registration from the last successful FindTheHid. It is dropped before a new one is
        /// made.
        /// </summary>
        public IntPtr deviceNotificationHandle;

        /// <summary>
        /// Set by Execute: ERR_OK at the start, reply byte 1 after each received report, or a local
        /// timeout or no-feature code.
        /// </summary>
        byte ErrorCode;                         // Error code
        /// <summary>
        /// Temp-buffer write position that the device reports after a set-address or
        /// sequential-write command. Write compares it with its own offset to confirm each chunk
        /// arrived.
        /// </summary>
        ushort WriteAddress;                    // Current write address in Temp buffer

        /// <summary>
        /// Set by CmdGetDeviceInfo from reply bytes 1 and 2, low byte first.
        /// </summary>
        public ushort PartNumber;               // PartNumber
        /// <summary>
        /// SK52 devices report it as BCD and it is stored as decimal; for example, 0x0123 becomes
        /// 123, shown as 1.23.
        /// </summary>
        public int Version;                     // Version
        public byte Revision;
        /// <summary>
        /// 1 means bootcode and anything else is reported as appcode. CmdGetDeviceInfo forces 0 for
        /// SK51 devices.
        /// </summary>
        public byte AppType;                    // Bootcode or appcode
        /// <summary>
        /// 0x51 or 0x52, set by CmdGetDeviceInfo. Read, Write, FindTheHid and both reset methods
        /// branch on it.
        /// </summary>
        public byte Protocol;                   // SK51/SK52

        /// <summary>
        /// Bytes per flash block. SK51 takes it from the get-info reply and SK52 from
        /// FlashPageWSize * 2. The SK51 Read and Write divide by it, so it must be nonzero before
        /// they run.
        /// </summary>
        public long BlockSize;                  // Block size
        /// <summary>
        /// Byte address of the data area. SK51 derives it from the block number in the get-info
        /// reply; SK52 uses the word address of the data block times 2.
        /// </summary>
        public long DataStartAddress;           // Starting address of the Data block
        /// <summary>
        /// Byte length of the data area, derived in CmdFlashBlockOperation or Sk52GetFlashOpInfo.
        /// </summary>
        public long DataSize;                   // Size of the Data block

        /// <summary>
        /// Header fields of the application image, parsed by Sk52GetFlashOpInfo from flash at
        /// AppFlashStartAddr * 2.
        /// </summary>
        public Sk52AppCodeInfo Sk52AppCodeInfo = new Sk52AppCodeInfo();
        /// <summary>
        /// Header fields parsed by Sk52GetFlashOpInfo from flash address 0.
        /// </summary>
        public Sk52BootCodeInfo Sk52BootCodeInfo = new Sk52BootCodeInfo();
        /// <summary>
        /// Results of the last status and checksum commands, read by Sk52_Write and ResetToAppCode.
        /// </summary>
        public Sk52Response Sk52Response = new Sk52Response();
        #endregion

        #region Commander Functions
        //----------------------------------------------
        // Constructor
        //----------------------------------------------
        public Commander()
        {
            // Both buffers keep this fixed size, which bounds how many bytes Execute moves per
            // command.
            MessageBuffer = new byte[MAX_PACKET_LENGTH];
            ResponseBuffer = new byte[MAX_PACKET_LENGTH];
        }

        //----------------------------------------------
        // Initializer
        //----------------------------------------------
        public void Init(IntPtr notify)
        {
            // The window handle is passed on to RegisterForDeviceNotifications when a device is
            // found.
            NotifyForm = notify;
        }

        //----------------------------------------------
        // Read function
        //----------------------------------------------
        public bool Read(long startAddr, long length, byte[] buffer, long index)
        {
            // SK52 devices can only be read in bootcode mode (AppType 1). In appcode mode the
            // method returns false without sending anything, and all other protocols take the SK51
            // path below.
            if (Protocol == 0x52)
            {
                if (AppType == 0x01)
                {
                    return Sk52_Read(startAddr, length, buffer, index);
                }
                return false;
            }

            byte block, offset, len;
            // Exclusive end of the range, held in 16 bits for the SK51 path.
            ushort endAddr = (ushort)(startAddr + length);

            Common.DisplayResultNextLine("Read");
            while (startAddr < endAddr)
            {
                // The target block is first loaded from flash into the device temp buffer, then
                // read there from the offset. For example, with BlockSize 128 and startAddr 300,
                // block is 2 and offset is 44.
                block = (byte)(startAddr / BlockSize);
                if (!CmdFlashBlockOperation(block, FlashOperation.Read)) return false;
                offset = (byte)(startAddr % BlockSize);

                bool loop = false;
                while (!loop)
                {
                    // Each reply carries at most MaxDataLen - 1 data bytes after its status byte.
                    // With MaxDataLen 8 and BlockSize 128, starting at offset 44 takes twelve
                    // 7-byte chunks. The last chunk goes through the else branch, which ends the
                    // inner loop at the block boundary.
                    if (BlockSize - offset > MaxDataLen - 1)
                    {
                        len = (byte)(MaxDataLen - 1);
                    }
                    else
                    {
                        len = (byte)(BlockSize - offset);
                        loop = true;
                    }
                    // Trims the last chunk to the end of the requested range. For example,
                    // startAddr 95, len 7 and endAddr 100 give len 5, and the inner loop ends.
                    if (startAddr + len > endAddr)
                    {
                        len = (byte)(endAddr - startAddr);
                        loop = true;
                    }

                    // Nothing is copied when a chunk fails, and Read returns false at once.
                    if (!CmdTempBufSequentialRead(offset, len)) return false;
                    for (int i = 0; i < len; i++) buffer[index + i] = ReadData[i];
                    offset += len;
                    index += len;
                    startAddr += len;
                }
                // One progress dot per block read.
                Common.DisplayResultSameLine(".");
            }
            Common.DisplayResultSameLine(". Done");
            return true;
        }


        //----------------------------------------------
        // Write function
        //----------------------------------------------
        public bool Write(long startAddr, long length, byte[] buffer, long index)
        {
            // Same dispatch as Read: SK52 writes go through Sk52_Write only in bootcode mode, and
            // SK52 appcode returns false.
            if (Protocol == 0x52)
            {
                if (AppType == 0x01)
                {
                    return Sk52_Write(startAddr, length, buffer, index);
                }
                return false;
            }

            byte block, offset, len;
            ushort endAddr = (ushort)(startAddr + length);

            Common.DisplayResultNextLine("Write");
            while (startAddr < endAddr)
            {
                // Read the block data from the device flash to the device temp buffer because flash data is lost by block erase
                block = (byte)(startAddr / BlockSize);
                if (!CmdFlashBlockOperation(block, FlashOperation.Read)) return false;

                // Specify the start address in the device temp block to write data
                offset = (byte)(startAddr % BlockSize);
                // Sets where in the temp buffer the following sequential writes land. The device
                // echoes its position into WriteAddress.
                if (!CmdSetTempBufWriteAddr(offset)) return false;

                bool loop = false;
                while (!loop)
                {
                    // Each write command spends byte 0 on the code and byte 1 on the length, so at
                    // most MaxDataLen - 2 data bytes fit. With MaxDataLen 8 that is 6 bytes per
                    // command.
                    if (BlockSize - offset > MaxDataLen - 2)
                    {
                        len = (byte)(MaxDataLen - 2);
                    }
                    else
                    {
                        len = (byte)(BlockSize - offset);
                        loop = true;
                    }
                    // Same trimming to the range end as in Read.
                    if (startAddr + len > endAddr)
                    {
                        len = (byte)(endAddr - startAddr);
                        loop = true;
                    }

                    // Sends the next len bytes of the caller's buffer, starting at index.
                    if (!CmdTempBufSequentialWrite(len, buffer, index)) return false;
                    offset += len;
                    // The device's reported position must match the local offset. For example,
                    // writing 6 bytes at offset 44 must leave WriteAddress at 50. A mismatch
                    // returns before this block is written to flash.
                    if (WriteAddress != offset) return false;
                    index += len;
                    startAddr += len;
                }

                // Write the temp buffer to the device flash
                if (!CmdFlashBlockOperation(block, FlashOperation.Write)) return false;

                // One progress dot per block committed.
                Common.DisplayResultSameLine(".");
            }
            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Reads the SK52 range in windows. Each window is opened with a ReadPage command in word
        /// addresses (byte address / 2), then filled from streamed input reports. With 65-byte
        /// input reports a window is (65 - 1) * 4 = 256 bytes, received as four 64-byte reports. A
        /// null buffer still performs the read, which leaves the last report in inputReportBuffer
        /// for Sk52GetFlashOpInfo.
        /// </summary>
        public bool Sk52_Read(long startAddr, long length, byte[] buffer, long index)
        {
            Common.DisplayResultNextLine("Read");
            long endAddr = startAddr + length;

            while (startAddr < endAddr)
            {
                // Discards queued input reports so older reports are not taken as data for the new
                // window.
                MyHid.FlushQueue(hidHandle);
                bool result;

                // Window end, capped at the end of the range. For example, startAddr 0x100 and
                // endAddr 0x140 give e = 0x140.
                long e = Math.Min(endAddr, startAddr + ((MyHid.Capabilities.InputReportByteLength - 1) * 4));

                // Byte addresses are halved into word addresses, so 0x100 to 0x140 is requested as
                // 0x80 to 0xA0.
                result = Sk52Cmd_FlashOp_ReadPage(startAddr / 2, e / 2);
                if (result)
                {
                    while (startAddr < e)
                    {
                        do
                        {
                            // Repeats until a read returns bytes. A failed read inside
                            // RequestToGetInputReport closes the handle, and the next call then
                            // runs FindTheHid again.
                            RequestToGetInputReport();
                        } while (bytesReadFromInputReport <= 0);

                        if (buffer != null)
                        {
                            // Skips the report ID in byte 0 and copies no further than the window
                            // end.
                            for (int i = 0; i < Math.Min(bytesReadFromInputReport - 1, e - startAddr); i++) buffer[index + i] = inputReportBuffer[i + 1];
                        }

                        // Advances by the full payload of the report, not by the number of bytes
                        // copied.
                        index += (bytesReadFromInputReport - 1);
                        startAddr += (bytesReadFromInputReport - 1);
                        Common.DisplayResultSameLine(".");
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Read Failed.");
                    return false;
                }
            }

            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Programs an SK52 range in three stages: send the password, erase the whole range and
        /// poll until the device reports OpCode 0, then write the range in windows. Each window is
        /// opened with a WritePage command and followed by output reports. Window and step sizes
        /// are derived from the input report length.
        /// </summary>
        public bool Sk52_Write(long startAddr, long length, byte[] buffer, long index)
        {
            Common.DisplayResultNextLine("Write");

            long endAddr = startAddr + length;

            // Set password
            bool result = Sk52Cmd_FlashOp_SetPassword();
            // Both the transport result and the status byte must pass.
            if (result == false || ResponseBuffer[0] != ERR_OK)
            {
                Common.DisplayResultNextLine("Set Password Failed.");
                return false;
            }

            // The whole range is erased with a single command, in word addresses.
            result = Sk52Cmd_FlashOp_ErasePage(startAddr / 2, endAddr / 2);
            if (result == false || ResponseBuffer[0] != ERR_OK)
            {
                Common.DisplayResultNextLine("Erase Page Failed.");
                return false;
            }

            Sk52Response.OpCode = 0xFF;

            // Polls every 100 ms until the device reports OpCode 0 after the erase. A failed
            // status read ends the wait and the write.
            do
            {
                System.Threading.Thread.Sleep(100);
                result = Sk52Cmd_FlashOp_GetStatus();
            } while (result && Sk52Response.OpCode != 0x00);
            if (!result)
            {
                Common.DisplayResultNextLine("Erase Page Failed.");
                return false;
            }

            while (startAddr < endAddr)
            {
                // Window end, computed the same way as in Sk52_Read: at most
                // (InputReportByteLength - 1) * 4 bytes past startAddr, and never beyond endAddr.
                long e = Math.Min(endAddr, startAddr + ((MyHid.Capabilities.InputReportByteLength - 1) * 4));

                result = Sk52Cmd_FlashOp_WritePage(startAddr / 2, e / 2);
                if (result)
                {
                    while (startAddr < e)
                    {
                        if (buffer != null)
                        {
                            // Fills the report from byte 1 onward. RequestToSendOutputReport then
                            // puts the report ID in byte 0.
                            for (int i = 0; i < Math.Min(MyHid.Capabilities.InputReportByteLength - 1, e - startAddr); i++) outputReportBuffer[i + 1] = buffer[index + i];
                        }
                        RequestToSendOutputReport();

                        // Index and address move by one full report payload per output report
                        // sent.
                        index += (MyHid.Capabilities.InputReportByteLength - 1);
                        startAddr += (MyHid.Capabilities.InputReportByteLength - 1);
                        Common.DisplayResultSameLine(".");
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Write Failed.");
                    return false;
                }
            }

            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Acts only on SK52 devices running appcode; any other state returns true with no device
        /// traffic. After the password, it makes up to 20 rounds of reset, close and quiet search,
        /// and succeeds once a search finds the device with AppType 1. Each round sleeps 500 ms
        /// when a reset was sent and 250 ms otherwise, before the search time.
        /// </summary>
        public bool ResetToBootCodeIfNeeded()
        {
            bool result = true;

            if (Protocol != 0x52 || AppType != 0x00) return result;        // Protocol should be SK52, and AppType should be AppCode

            result = Sk52Cmd_FlashOp_SetPassword();
            if (result == false || ResponseBuffer[0] != ERR_OK)
            {
                Common.DisplayResultNextLine("Set Password Failed.");
                return false;
            }

            Common.DisplayResultNextLine("Reset the Device to BootCode Mode.");
            result = false;
            for (int i = 0; i < 20; i++)
            {
                Common.DisplayResultSameLine(".");
                // The first reset closes communications and clears this flag, so later rounds only
                // wait and search. The reset is sent again only if a search finds the device still
                // in appcode.
                if (myDeviceDetected)
                {
                    Sk52Cmd_ResetToBootCode();
                    CloseCommunications();
                    System.Threading.Thread.Sleep(250);
                }
                System.Threading.Thread.Sleep(250);
                FindTheHid(true);
                if (myDeviceDetected && AppType == 1)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// On an SK52 device in bootcode mode, this first completes the image. With IsSetChecksum
        /// it computes the appcode checksum and writes it with the signature. Otherwise it computes
        /// the checksum, requires a nonzero VerificationStatus and sets the signature alone. Any
        /// device then gets a plain reset and up to 20 search rounds that wait for AppType 0.
        /// </summary>
        public bool ResetToAppCode(bool IsSetChecksum = false)
        {
            bool result = true;

            if (Protocol == 0x52 && AppType == 0x01)     // Protocol should be SK52, and AppType should be BootCode
            {
                // Set password
                result = Sk52Cmd_FlashOp_SetPassword();
                if (result == false || ResponseBuffer[0] != ERR_OK)
                {
                    Common.DisplayResultNextLine("Set Password Failed.");
                    return false;
                }

                if (IsSetChecksum)          // Program AppCode
                {
                    result = Sk52Cmd_FlashOp_AppCodeChecksum();
                    if (result == false || ResponseBuffer[0] != ERR_OK)
                    {
                        Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
                        return false;
                    }
                    // Writes the checksum the device has just computed, taken from Sk52Response.
                    result = Sk52Cmd_FlashOp_SetSignatureChecksum(Sk52Response.Checksum);
                    if (result == false || ResponseBuffer[0] != ERR_OK)
                    {
                        Common.DisplayResultNextLine("Reset Checksum Failed.");
                        return false;
                    }
                }
                else        // Program Mfr Block
                {
                    result = Sk52Cmd_FlashOp_AppCodeChecksum();
                    if (result == false || ResponseBuffer[0] != ERR_OK)
                    {
                        Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
                        return false;
                    }
                    else if (Sk52Response.VerificationStatus == 0)        // False
                    {
                        Common.DisplayResultNextLine("Checksum verification failed.");
                        return false;
                    }

                    result = Sk52Cmd_FlashOp_SetSignatureOnly();
                    if (result == false || ResponseBuffer[0] != ERR_OK)
                    {
                        Common.DisplayResultNextLine("Set signature word failed.");
                        return false;
                    }
                }
            }

            Common.DisplayResultNextLine("Reset the Device.");
            result = false;
            for (int i = 0; i < 20; i++)
            {
                Common.DisplayResultSameLine(".");
                if (myDeviceDetected)
                {
                    CmdReset();
                    CloseCommunications();
                    System.Threading.Thread.Sleep(250);
                }
                System.Threading.Thread.Sleep(250);
                FindTheHid(true);
                // SK51 devices always have AppType 0 after CmdGetDeviceInfo, so for them the first
                // successful search ends the loop.
                if (myDeviceDetected && AppType == 0)
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        //----------------------------------------------
        // CmdReset
        //----------------------------------------------
        public bool CmdReset()
        {
            // Byte 1 set to 0 selects a plain reset; Sk52Cmd_ResetToBootCode sends 1 instead.
            // Execute does not wait for a reply to CMD_RESET and closes communications after
            // sending.
            MessageBuffer[0] = CMD_RESET;
            MessageBuffer[1] = 0;

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // CmdGetDeviceInfo
        //----------------------------------------------
        public bool CmdGetDeviceInfo()
        {
            // Cleared so that no argument bytes left over from the previous command go out with
            // this one.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_GET_DEVICE_INFO;

            // Execute command
            bool result = Execute();

            if (result)
            {
                // Part number is little-endian in bytes 1 and 2. A high byte of 0x52 selects the
                // SK52 reply layout: BCD version in bytes 3 and 4, then revision and AppType. Any
                // other value is read as the SK51 layout, with a one-byte version and AppType
                // forced to 0.
                PartNumber = (ushort)(ResponseBuffer[2] * 256 + ResponseBuffer[1]);
                if (ResponseBuffer[2] == 0x52)
                {
                    Version = BcdToInt((ushort)(ResponseBuffer[4] * 256 + ResponseBuffer[3]));
                    Revision = ResponseBuffer[5];
                    AppType = ResponseBuffer[6];
                    Protocol = 0x52;
                }
                else
                {
                    Version = ResponseBuffer[3];
                    Revision = ResponseBuffer[4];
                    AppType = 0;
                    Protocol = 0x51;
                }
            }
            return result;
        }

        //----------------------------------------------
        // CmdFlashBlockOperation
        //----------------------------------------------
        public bool CmdFlashBlockOperation(byte blockID, FlashOperation operation)
        {
            MessageBuffer[0] = CMD_FLASH_BLOCK_OPERATION;
            // Bytes 1 and 2 are the fixed characters shown, sent with every block operation.
            MessageBuffer[1] = (byte)'S';             // 'S'
            MessageBuffer[2] = (byte)'k';             // 'k'
            if (operation == FlashOperation.GetInfo)
                MessageBuffer[3] = 0;                 // When CMD is get block info
            else
                MessageBuffer[3] = blockID;           // Block ID
            MessageBuffer[4] = 0;
            // Byte 5 carries the operation. Execute busy-waits 10 ms after sending when this byte
            // is 1 (Write).
            MessageBuffer[5] = (byte)operation;

            // Execute command
            bool result = Execute();

            if (result && operation == FlashOperation.GetInfo)
            {
                // Block Info
                BlockSize = ResponseBuffer[1] * BLOCK_SIZE_UNIT;
                // When bytes 2 and 3 are exactly 0x6B and 0, DataStartAddress and DataSize keep
                // their earlier values. Otherwise bytes 2 and 3 are a little-endian block number;
                // for example, 0x10, 0x00, 0x04 with BlockSize 128 give a start of 2048 and a size
                // of 512.
                if (ResponseBuffer[2] != 0x6B || ResponseBuffer[3] != 0)
                {
                    DataStartAddress = (ResponseBuffer[3] * 256 + ResponseBuffer[2]) * BlockSize;
                    if (ResponseBuffer[4] != 0)
                        DataSize = ResponseBuffer[4] * BlockSize;
                    else
                        DataSize = DefaultDataSize;      // Default data size
                }
            }
            return result;
        }

        /// <summary>
        /// Reads 0x40 bytes at flash address 0 and then at the application start, both with a null
        /// buffer. Each read relies on inputReportBuffer still holding its last input report. With
        /// 65-byte input reports, 0x40 bytes is exactly one report, so index n + 1 holds flash byte
        /// n. Read reaches the SK52 path only when Protocol is 0x52 and AppType is 1, the state in
        /// which FindTheHid calls this method.
        /// </summary>
        public bool Sk52GetFlashOpInfo()
        {
            bool result = Read(0x00, 0x40, null, 0);

            if (result)
            {
                Sk52BootCodeInfo.FwPartNo = (ushort)(inputReportBuffer[4] * 256 + inputReportBuffer[3]);
                Sk52BootCodeInfo.FwVersion = (ushort)BcdToInt((ushort)(inputReportBuffer[6] * 256 + inputReportBuffer[5]));
                Sk52BootCodeInfo.FwRevision = inputReportBuffer[7];
                Sk52BootCodeInfo.FwAppType = inputReportBuffer[8];
                Sk52BootCodeInfo.MfrFlashStartAddr = (ushort)(inputReportBuffer[36] * 256 + inputReportBuffer[35]);
                Sk52BootCodeInfo.AppFlashStartAddr = (ushort)(inputReportBuffer[38] * 256 + inputReportBuffer[37]);
                Sk52BootCodeInfo.FlashPageWSize = (ushort)(inputReportBuffer[40] * 256 + inputReportBuffer[39]);

                // AppFlashStartAddr is a word address, so it is doubled to give the byte address
                // that Read expects.
                result = Read(Sk52BootCodeInfo.AppFlashStartAddr * 2, 0x40, null, 0);
                if (result)
                {
                    Sk52AppCodeInfo.FwPartNo = (ushort)(inputReportBuffer[4] * 256 + inputReportBuffer[3]);
                    Sk52AppCodeInfo.FwVersion = (ushort)BcdToInt((ushort)(inputReportBuffer[6] * 256 + inputReportBuffer[5]));
                    Sk52AppCodeInfo.FwRevision = inputReportBuffer[7];
                    Sk52AppCodeInfo.FwAppType = inputReportBuffer[8];
                    Sk52AppCodeInfo.AppFlashChecksum = (ushort)(inputReportBuffer[14] * 256 + inputReportBuffer[13]);
                    Sk52AppCodeInfo.AppSignatureWord = (ushort)(inputReportBuffer[16] * 256 + inputReportBuffer[15]);
                    Sk52AppCodeInfo.MfrFlashStartAddr = (ushort)(inputReportBuffer[36] * 256 + inputReportBuffer[35]);
                    Sk52AppCodeInfo.AppFlashStartAddr = (ushort)(inputReportBuffer[38] * 256 + inputReportBuffer[37]);
                    Sk52AppCodeInfo.FlashPageWSize = (ushort)(inputReportBuffer[40] * 256 + inputReportBuffer[39]);
                    Sk52AppCodeInfo.DbFlashBlockStartAddr = (ushort)(inputReportBuffer[44] * 256 + inputReportBuffer[43]);
                    // The stored end is made inclusive by subtracting 1. For example, a raw end of
                    // 0x7400 becomes 0x73FF.
                    Sk52AppCodeInfo.DbFlashBlockEndAddr = (ushort)((inputReportBuffer[46] * 256 + inputReportBuffer[45]) - 1);

                    // Converts word addresses to byte addresses. With a start of 0x7000 and an
                    // inclusive end of 0x73FF, DataStartAddress is 0xE000 and DataSize is (0x73FF
                    // - 0x7000 + 1) * 2 = 0x800.
                    DataStartAddress = Sk52AppCodeInfo.DbFlashBlockStartAddr * 2;
                    // Page size in words, doubled to bytes. Write-side callers outside the SK51
                    // path can use it to align to pages.
                    BlockSize = Sk52AppCodeInfo.FlashPageWSize * 2;
                    DataSize = (Sk52AppCodeInfo.DbFlashBlockEndAddr - Sk52AppCodeInfo.DbFlashBlockStartAddr + 1) * 2;
                }
            }
            return result;
        }

        //----------------------------------------------
        // CmdSetTempBufWriteAddr
        //----------------------------------------------
        public bool CmdSetTempBufWriteAddr(byte writeAddress)
        {
            MessageBuffer[0] = CMD_SET_GET_TEMPBUF_WRITE_ADDRESS;
            // The reply's byte 1 gives the position the device actually took, stored in
            // WriteAddress.
            MessageBuffer[1] = writeAddress;       // Write address
            MessageBuffer[2] = 0;

            // Execute command
            bool result = Execute();

            if (result)
            {
                WriteAddress = ResponseBuffer[1];
            }

            return result;
        }

        //----------------------------------------------
        // CmdTempBufSequentialWrite
        //----------------------------------------------
        public bool CmdTempBufSequentialWrite(byte length, byte[] buffer, long index)
        {
            MessageBuffer[0] = CMD_TEMPBUF_SEQUENTIAL_WRITE;
            // Data starts at byte 2, so length must be at most MaxDataLen - 2 to fit the 8-byte
            // MessageBuffer.
            MessageBuffer[1] = length;       // Length
            for (int i = 0; i < length; i++)
            {
                MessageBuffer[2 + i] = buffer[index + i];
            }

            // Execute command
            bool result = Execute();

            if (result)
            {
                // Byte 1 of the reply is the device's write position after it stores the data;
                // Write checks it.
                WriteAddress = ResponseBuffer[1];
            }
            return result;
        }

        //----------------------------------------------
        // CmdTempBufSequentialRead
        //----------------------------------------------
        public bool CmdTempBufSequentialRead(byte readAddress, byte length)
        {
            MessageBuffer[0] = CMD_TEMPBUF_SEQUENTIAL_READ;
            // Byte 1 holds the length and byte 2 the temp-buffer offset. The data comes back from
            // reply byte 1 onward.
            MessageBuffer[1] = length;       // Length
            MessageBuffer[2] = readAddress;

            // Execute command
            bool result = Execute();

            if (result)
            {
                // Only the first length bytes of ReadData are valid after this call.
                for (int i = 0; i < length; i++) ReadData[i] = ResponseBuffer[1 + i];
            }
            return result;
        }

        //----------------------------------------------
        // Execute 
        //----------------------------------------------
        public bool Execute()
        {
            // Runs one command round trip: it copies MessageBuffer behind the report ID, flushes,
            // and sends a feature report, retrying once. Then it polls feature reports for up to
            // MAX_RESPONSE_TIME until reply byte 0 drops below CMD_MIN. A send failure or timeout
            // closes communications, which clears myDeviceDetected. An exception is reported and
            // returns false without closing.
            byte[] MyFeatureReportBuffer = null;
            byte[] MyFeatureResponseBuffer = null;
            bool success = false;
            try
            {
                // Try to send data
                ErrorCode = ERR_OK;       // Clear ERROR

                // Should use non-feature report for data transfer but we use feature report here for simplicity.
                if (MyHid.Capabilities.FeatureReportByteLength <= 0)
                {
                    CloseCommunications();
                    ErrorCode = ERR_NO_FEATURE_SUPPORT;
                    return false;
                }

                // Sized to the device's full feature report length, which includes the report ID
                // byte.
                MyFeatureReportBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
                MyFeatureResponseBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];

                for (int i = 0; i < MyFeatureReportBuffer.Length; i++)
                {
                    MyFeatureReportBuffer[i] = 0x00;
                    MyFeatureResponseBuffer[i] = 0x00;
                }

                MyFeatureReportBuffer[0] = ReportID;

                // Copy to MyFeatureReportBuffer[1]...
                for (int i = 1; i < Math.Min(MyFeatureReportBuffer.Length, MessageBuffer.Length + 1); i++) MyFeatureReportBuffer[i] = MessageBuffer[i - 1];

                // Drops queued reports so that a reply left from an earlier command is not read as
                // this command's reply.
                MyHid.FlushQueue(hidHandle);

                // For SK51xx the feature report of report id 0 
                // NOTE: Feature reports may most likely be DWORD multiples in length.
                success = MyHid.SendFeatureReport(hidHandle, MyFeatureReportBuffer);

                // A failed send is retried once, except for CMD_RESET.
                if (success == false)
                {
                    // Retry
                    // Reset command does not respond.
                    if (MessageBuffer[0] != CMD_RESET)
                    {
                        success = MyHid.SendFeatureReport(hidHandle, MyFeatureReportBuffer);
                    }

                    // A reset that fails to send also ends here with ERR_TIMEOUT.
                    if (success == false)
                    {
                        CloseCommunications();
                        ErrorCode = ERR_TIMEOUT;
                        return false;
                    }
                }

                // Gives the device 10 ms after a block-write request, because the erase and write
                // run before it can answer. The SK52 status command shares code 0x82, but its
                // cleared byte 5 is 0, so it does not wait.
                if (MessageBuffer[0] == CMD_FLASH_BLOCK_OPERATION && MessageBuffer[5] == 1)
                {
                    DateTime start = DateTime.Now;

                    while ((DateTime.Now - start).TotalMilliseconds < 10)
                    {
                        // Wait for Flash Erase/Write operation
                    }
                }

                // CMD_RESET does not reply any response
                if (MessageBuffer[0] == CMD_RESET)
                {
                    // No reply is expected to a reset, so communications are closed and success is
                    // returned as soon as the send succeeds.
                    CloseCommunications();
                    return true;
                }

                // Wait for and receive the response.
                DateTime timeout = DateTime.Now;

                // Seeding byte 0 with CMD_MIN makes the loop run at least once and keeps it
                // running until a real reply overwrites this byte.
                ResponseBuffer[0] = CMD_MIN;
                // Polls with no delay between attempts. A failed GetFeatureReport leaves
                // ResponseBuffer unchanged and simply tries again until the deadline.
                while (ResponseBuffer[0] >= CMD_MIN && (DateTime.Now - timeout).TotalMilliseconds < MAX_RESPONSE_TIME)
                {
                    // The first byte of a report buffer must be set to the report ID if not using numbered report IDs 
                    MyFeatureResponseBuffer[0] = ReportID;

                    // For SK51xx,  the feature report of report id 0 
                    // Returns false when no data
                    success = MyHid.GetFeatureReport(hidHandle, ref MyFeatureResponseBuffer);

                    if (success)
                    {
                        // Copies reply bytes 1 onward into ResponseBuffer, dropping the report ID;
                        // at most MAX_PACKET_LENGTH bytes are taken.
                        for (int i = 1; i < Math.Min(MyFeatureResponseBuffer.Length, ResponseBuffer.Length + 1); i++)
                        {
                            ResponseBuffer[i - 1] = MyFeatureResponseBuffer[i];
                        }
                        ErrorCode = ResponseBuffer[1];
                    }
                }

                // Byte 0 still at or above CMD_MIN means the deadline passed without a valid
                // reply.
                if (ResponseBuffer[0] >= CMD_MIN)
                {
                    // There was no response from the device. Assume that the device has been removed.
                    CloseCommunications();
                    ErrorCode = ERR_TIMEOUT;
                    return false;
                }

                // ResponseBuffer[0] should be 0x00
                return true;
            }
            catch (Exception ex)
            {
                // The exception is reported, and the handle stays in whatever state it had
                // reached.
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }
        }

        //---------------------------------------------------------
        //  Search devices
        //---------------------------------------------------------
        public bool FindTheHid(bool IsInSearching = false)
        {
            // Closes any current device, then walks the HID interface paths and opens each with
            // zero access rights. When that fails for a path containing "\kbd", it retries with
            // the part before it. A candidate qualifies when its feature report is 7 to 65 bytes
            // long, CmdGetDeviceInfo succeeds and, for SK51, block info can be read. For an SK52
            // device in bootcode mode, the handle is then reopened for read/write and the flash
            // headers are parsed. IsInSearching suppresses the "not found" message, and exceptions
            // are rethrown.
            bool devicefound = false;
            // Up to 128 path slots, filled by FindDeviceFromGuid. Unused slots stay null and are
            // skipped.
            string[] devicePathName = new string[128];
            string functionName = "";
            Guid hidGuid = Guid.Empty;
            int memberIndex = 0;
            bool result = false;

            try
            {
                myDeviceDetected = false;
                CloseCommunications();

                //  ************************************************
                //  API function: HidD_GetHidGuid    
                //  Purpose: Retrieves the interface class GUID for the HID class.
                //  Parameters: (out) LpHidGuid, a System.Guid structure to hold the returned GUID.
                //  Notes: unmanaged code
                //  ************************************************
                Hid.HidD_GetHidGuid(ref hidGuid);

                functionName = "GetHidGuid";
                System.Diagnostics.Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                System.Diagnostics.Debug.WriteLine("  GUID for system HIDs: " + hidGuid.ToString());

                // The loop below runs only when the enumeration reports at least one device.
                devicefound = MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePathName);

                if (devicefound)
                {
                    memberIndex = 0;
                    do
                    {
                        if (devicePathName[memberIndex] != null)
                        {
                            string devicePathNameTemp = devicePathName[memberIndex];

                            // If FILE_FLAG_OVERLAPPED isn't set, the attempt to read fails.
                            // In Windows 2000 and later, the attempt to read an Input report fails
                            // because Windows 2000 and later obtain exclusive access to Inpur reports.
                            hidHandle = FileIO.CreateFile(devicePathName[memberIndex], 0, (int)FileShare.ReadWrite, IntPtr.Zero, (int)FileMode.Open, 0, 0);

                            // First try to open as non-overlapped
                            if (hidHandle.IsInvalid)
                            {
                                // Requires "\kbd" after the first character.
                                int PosKbd = devicePathName[memberIndex].IndexOf("\\kbd");
                                if (PosKbd > 0)
                                {
                                    devicePathNameTemp = devicePathName[memberIndex].Substring(0, PosKbd);
                                    hidHandle = FileIO.CreateFile(devicePathNameTemp, 0, (int)FileShare.ReadWrite, IntPtr.Zero, (int)FileMode.Open, 0, 0);
                                }
                            }

                            functionName = "CreateFile";
                            System.Diagnostics.Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                            System.Diagnostics.Debug.WriteLine("  Returned handle: " + hidHandle.ToString());

                            if (!hidHandle.IsInvalid)
                            {
                                // The structure's Size field must hold its own size before
                                // HidD_GetAttributes fills it.
                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);

                                result = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);

                                if (result)
                                {
                                    System.Diagnostics.Debug.WriteLine("  HIDD_ATTRIBUTES structure filled without error.");
                                    System.Diagnostics.Debug.WriteLine("  Structure size: " + MyHid.DeviceAttributes.Size);
                                    System.Diagnostics.Debug.WriteLine("  Vendor ID: " + Convert.ToString(MyHid.DeviceAttributes.VendorID, 16));
                                    System.Diagnostics.Debug.WriteLine("  Product ID: " + Convert.ToString(MyHid.DeviceAttributes.ProductID, 16));
                                    System.Diagnostics.Debug.WriteLine("  Version Number: " + Convert.ToString(MyHid.DeviceAttributes.VersionNumber, 16));

                                    //  Get a handle to the device's Input report buffer, and read and display it's capabilities.
                                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                                    hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                                    // My device has Feature report length of 65 bytes or less
                                    if (MyHid.Capabilities.FeatureReportByteLength >= MAX_PACKET_LENGTH - 1 && MyHid.Capabilities.FeatureReportByteLength <= 65)
                                    {
                                        // Example: a 9-byte feature report gives MaxDataLen 8; longer
                                        // reports are capped at MAX_PACKET_LENGTH, the buffers' size.
                                        MaxDataLen = Math.Min(MyHid.Capabilities.FeatureReportByteLength - 1, MAX_PACKET_LENGTH);

                                        // Check the device
                                        result = CmdGetDeviceInfo();

                                        // CmdGetDeviceInfo has set Protocol and AppType at this
                                        // point.
                                        if (result)
                                        {
                                            // Block Info
                                            if (Protocol == 0x51)
                                            {
                                                // SK51 devices are accepted only if block info can
                                                // also be read, because it supplies BlockSize and
                                                // the data area.
                                                result = CmdFlashBlockOperation(0, FlashOperation.GetInfo);

                                                if (result)
                                                {
                                                    myDeviceDetected = true;
                                                    myDevicePathName = devicePathNameTemp;
                                                    System.Diagnostics.Debug.WriteLine("  My device SK51xx detected");
                                                }
                                            }
                                            else
                                            {
                                                myDeviceDetected = true;
                                                myDevicePathName = devicePathNameTemp;
                                            }
                                        }
                                    }

                                    // The handle of a candidate that did not qualify is closed
                                    // before the next path is tried.
                                    if (!myDeviceDetected)
                                    {
                                        // Not my device, so close the device's file handle.
                                        hidHandle.Close();
                                    }
                                } // if (result)
                                else
                                {
                                    //  There was a problem in retrieving the information.
                                    System.Diagnostics.Debug.WriteLine("  Error in filling HIDD_ATTRIBUTES structure.");
                                    // The attributes query failed, so this path is skipped.
                                    myDeviceDetected = false;
                                    hidHandle.Close();
                                }
                            }
                        }
                        // Keep looking until we find the device or there are no devices left to examine.
                        memberIndex = memberIndex + 1;
                    }
                    while (!((myDeviceDetected || (memberIndex == devicePathName.Length))));
                }

                if (myDeviceDetected)
                {
                    // The device was detected.
                    // Device changes of this path are notified to NotifyForm; an earlier
                    // registration is dropped first.
                    if (deviceNotificationHandle != IntPtr.Zero) MyDeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
                    // Registers for change notifications on the path that was actually opened.
                    MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, NotifyForm, hidGuid, ref deviceNotificationHandle);
                    // Learn the capabilities of the device.
                    if (Protocol == 0x51)
                    {
                        // SK51 devices keep the zero-access handle, since all their traffic uses
                        // feature reports.
                        MyHid.FlushQueue(hidHandle);
                        Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
                        return myDeviceDetected;
                    }

                    // SK52 appcode also uses feature reports only, so the existing handle is kept.
                    if (AppType == 0x00)        // AppCode
                    {
                        // No need to open hid in overlapped mode
                        MyHid.FlushQueue(hidHandle);

                        Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
                        return myDeviceDetected;
                    }


                    // Open handle for data transfer
                    hidHandle.Close();
                    // Input and output reports need read/write access, so bootcode devices are
                    // reopened with it.
                    hidHandle = FileIO.CreateFile(myDevicePathName, 0xC0000000, (int)FileShare.ReadWrite, IntPtr.Zero, (int)FileMode.Open, 0, 0);      // GENERIC_READ | GENERIC_WRITE

                    if (hidHandle.IsInvalid)
                    {
                        // The device is not detected by Windows and most likely
                        // is being accessed by Windows.
                        Common.DisplayResultNextLine("The device is a system " + hidUsage + ".");
                        Common.DisplayResultNextLine("Windows 2000 and later obtain exclusive access to Input and Output reports for this devices.");
                        Common.DisplayResultNextLine("Windows 8 also obtains exclusive access to Feature reports.");
                        // Detection is withdrawn when the read/write open fails.
                        myDeviceDetected = false;
                    }
                    else
                    {
                        // ***
                        // API function: CreateFile
                        // Purpose: Retrieves a handle to the device
                        // Accepts:
                        //	A device path name returned by SetupDiGetDeviceInterfaceDetail
                        //	The type of access requested (read/write).
                        //	FILE_SHARE attributes to allow other processes to access the device while this handle is open.
                        //	A Security structure or IntPtr.Zero. 
                        //	A creation disposition value. Use OPEN_EXISTING for devices.
                        //	Flags and attributes for files. Not used for devices.
                        //	Handle to a template file. Not used.

                        // Returns: a handle and enables getting to the device to get its capabilities.
                        // ***

                        //  Get a handle to the device's Input report buffer, and read and display it's capabilities.
                        //  Get the Input report buffer size.

                        MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                        // Capabilities are re-read through the new handle, and the report buffers
                        // below are sized from them.
                        hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);


                        //  Set the size of the Input report buffer. 
                        if (MyHid.Capabilities.InputReportByteLength > 0)
                        {
                            // Sk52GetFlashOpInfo reads through input reports, so both the buffer
                            // and the stream must exist before it runs.
                            inputReportBuffer = new byte[MyHid.Capabilities.InputReportByteLength];
                            fileStreamDeviceData = new FileStream(hidHandle, FileAccess.ReadWrite, inputReportBuffer.Length, false);

                            // A failed header read withdraws detection.
                            result = Sk52GetFlashOpInfo();
                            if (result)
                            {
                                // A part number of 0 in the application header is taken to mean no
                                // application image is present.
                                if (Sk52AppCodeInfo.FwPartNo != 0)
                                {
                                    Common.DisplayResultNextLine("Device AppCode is found. " + DeviceAppCodeInfoToString());
                                }
                                else
                                {
                                    Common.DisplayResultNextLine("Device AppCode is not found. Please load AppCode first.");
                                }
                            }
                            else
                            {
                                myDeviceDetected = false;
                            }
                        }

                        if (MyHid.Capabilities.OutputReportByteLength > 0)
                        {
                            // Output reports can be sent only if this buffer was allocated here.
                            outputReportBuffer = new byte[MyHid.Capabilities.OutputReportByteLength];
                        }

                        MyHid.FlushQueue(hidHandle);

                        Common.DisplayResultNextLine("Device BootCode is found. " + DeviceInfoToString());
                    }
                    // Printed for every detected device that reaches this point, including the
                    // bootcode path that already printed its own line.
                    Common.DisplayResultNextLine("Device is found. " + DeviceInfoToString());
                }
                else
                {
                    // The device wasn't detected.
                    if (!IsInSearching)
                        Common.DisplayResultNextLine("Device is not found.");
                }
                // True only when a device passed every check above.
                return myDeviceDetected;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                // Rethrows after reporting, unlike Execute, which returns false.
                throw;
            }

        } // End FindTheHid()


        //  -------------------------------------------------------------------
        //   Purpose: Closes the data stream and the open handle to the device.
        //  -------------------------------------------------------------------
        public void CloseCommunications()
        {
            // ********************************************************
            fileStreamDeviceData?.Close();

            // ********************************************************
            // Close open handles to the device
            // ********************************************************
            if (hidHandle != null)
            {
                // Can be called repeatedly, because an already closed handle is left alone.
                if (!hidHandle.IsInvalid)
                {
                    hidHandle.Close();
                }
            }

            // Clearing the flag makes the report methods run FindTheHid again before their next
            // transfer.
            myDeviceDetected = false;

        } // End CloseCommunications()

        public string DeviceInfoToString()
        {
            String str;

            // Version is stored as decimal hundredths, so 123 prints as 1.23.
            str = "PartNo = " + PartNumber.ToString("X") + ", Version = " + ((float)Version / 100).ToString("F") + ", Revision = " + Revision.ToString("D");
            // Only AppType 1 is shown as BootCode; every other value prints as AppCode.
            if (AppType == 1)
            {
                str += ", AppType = BootCode";
            }
            else
            {
                str += ", AppType = AppCode";
            }

            return str;
        }

        public string DeviceAppCodeInfoToString()
        {
            String str;

            // Same format as DeviceInfoToString, using the fields parsed from the application
            // header.
            str = "PartNo = " + Sk52AppCodeInfo.FwPartNo.ToString("X") + ", Version = " + ((float)Sk52AppCodeInfo.FwVersion / 100).ToString("F") + ", Revision = " + Sk52AppCodeInfo.FwRevision.ToString("D");
            str += ", AppType = AppCode";

            return str;
        }

        public static int BcdToInt(ushort bcd)
        {
            // Reads each nibble as one decimal digit, so 0x0123 gives 123. Nibbles above 9 are not
            // rejected; for example, 0x00A0 gives 100.
            int Result = ((bcd & 0xF000) >> 12) * 1000 + ((bcd & 0xF00) >> 8) * 100 + ((bcd & 0xF0) >> 4) * 10 + (bcd & 0xF);

            return Result;
        }

        #endregion
        #region  Non Feature Report Support

        //---------------------------------------------------------
        // Purpose: The function sends a request to read an Input report.
        //---------------------------------------------------------
        public void RequestToGetInputReport()
        {
            // Performs one blocking read of an input report into inputReportBuffer through the
            // FileStream, running FindTheHid first if no device is marked detected. A read that
            // returns no bytes closes communications, so the next call searches again. Exceptions
            // are reported and rethrown.
            try
            {
                Boolean success = false;

                // Verify that a device has been detected.
                if (!myDeviceDetected)
                {
                    // Runs a full search, which can reopen the handle and rebuild the stream.
                    myDeviceDetected = FindTheHid(false);
                }

                if (myDeviceDetected)
                {

                    if (!hidHandle.IsInvalid)
                    {
                        if (MyHid.Capabilities.InputReportByteLength > 0)
                        {

                            // Reset before reading, so callers see 0 on any path that does not
                            // complete a read.
                            bytesReadFromInputReport = 0;

                            // ***
                            // API function: ReadFile through FileStream Library      
                            // Purpose: Reads an Input report from the device using interrupt transfers.
                            // Accepts: An open handle to the device, a byte array to contain the bytes received,
                            // the number of bytes requested, a Long to get the number of bytes received,
                            // and an overlapped structure that isn't used in this example. 

                            // Returns:
                            // True on success, False on failure.
                            // ***

                            bytesReadFromInputReport = fileStreamDeviceData.Read(inputReportBuffer, 0, inputReportBuffer.Length);

                            // A positive count includes the report ID byte, so the payload is one
                            // byte shorter.
                            if (bytesReadFromInputReport > 0)
                            {
                                // Read succeeded.
                                success = true;

                                // For debugging
                                System.Diagnostics.Debug.Print("bytes read (includes report ID) = " + Convert.ToString(bytesReadFromInputReport));
                            }

                        }
                        else
                        {
                            // Device doesn't support reading the Input report via interrupt transfers.
                            Common.DisplayResultNextLine("The attempt to read an Input report has failed. - The HID doesn't have an Input report.");

                        } // if (MyHid.Capabilities.InputReportByteLength > 0)

                    }
                    else
                    {
                        // The device wasn't detected.
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - Invalid handle.");

                    } // if (!hidHandle.IsInvalid)

                    if (success)
                    {
                        System.Diagnostics.Debug.Print(inputReportBuffer.ToString());
                    }
                    else
                    {
                        // The attempt to read an Input report has failed, and most likely the device has been removed.
                        CloseCommunications();
                        // The device is treated as gone, and Sk52_Read's retry loop will search
                        // for it again.
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - no data to be read");

                    }
                }
            }

            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        } // End RequestToGetInputReport()


        /// <summary>
        /// Sends outputReportBuffer whole as one output report, after putting the report ID in byte
        /// 0. FindTheHid runs first if no device is marked detected. Exceptions are reported and
        /// rethrown.
        /// </summary>
        private void RequestToSendOutputReport()
        {
            try
            {
                // Verify that a device has been detected.
                if (!myDeviceDetected)
                {
                    myDeviceDetected = FindTheHid(false);
                }

                if (!hidHandle.IsInvalid)
                {
                    if (MyHid.Capabilities.OutputReportByteLength > 0)
                    {
                        // The report ID is 0, the same value that Execute uses for feature
                        // reports.
                        outputReportBuffer[0] = 0x00;

                        System.Diagnostics.Debug.Print("interrupt");

                        // Always writes the full report length, whatever number of data bytes the
                        // caller filled.
                        fileStreamDeviceData.Write(outputReportBuffer, 0, outputReportBuffer.Length);
                    }

                } // if (!hidHandle.IsInvalid)
                else
                {
                    // The device wasn't detected.
                    Common.DisplayResultNextLine("The HID doesn't have an Output report.");

                } // if (!hidHandle.IsInvalid)

            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                throw;
            }
        } // End RequestToSendOutputReport()
        #endregion

        #region SK52 Commands

        //----------------------------------------------
        // Sk52Cmd_ResetToBootCode
        //----------------------------------------------
        public bool Sk52Cmd_ResetToBootCode()
        {
            // Cleared so that only byte 1 is set to select the bootcode reset.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_RESET;
            MessageBuffer[1] = 1;            // Reset to BootCode

            // Execute command (the device does not respond)
            bool result = Execute();

            // The device gives no reply to a reset, so true is returned whatever Execute reports.
            return true;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_GetStatus
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_GetStatus()
        {
            // Sk52_Write polls this command until OpCode reads 0 after an erase.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_GET_STATUS;

            // Execute command
            bool result = Execute();

            if (result)
            {
                // Reply layout: byte 1 opcode, byte 2 CPU type, bytes 3 to 6 the current start and
                // end word addresses, little-endian.
                Sk52Response.OpCode = ResponseBuffer[1];
                Sk52Response.CpuType = ResponseBuffer[2];
                Sk52Response.CurFlashOpStartAddr = (ushort)(ResponseBuffer[4] * 256 + ResponseBuffer[3]);
                Sk52Response.CurFlashOpEndAddr = (ushort)(ResponseBuffer[6] * 256 + ResponseBuffer[5]);
            }
            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_SetPassword
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_SetPassword()
        {
            // Sent before erase, write, signature and reset-to-bootcode sequences in this class.
            // Callers check reply byte 0 against ERR_OK.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_SET_PASSWORD;
            MessageBuffer[1] = 0x0D;         // Password
            MessageBuffer[2] = 0xC3;

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_ErasePage
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_ErasePage(long StartWAddr, long EndWAddr)
        {
            // Start and end word addresses go out as little-endian 16-bit values, and the masks
            // drop higher bits. For example, StartWAddr 0x1234 is sent as 0x34 then 0x12.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_ERASE_PAGE;
            MessageBuffer[1] = (byte)(StartWAddr & 0xFF);
            MessageBuffer[2] = (byte)((StartWAddr & 0xFF00) >> 8);
            MessageBuffer[3] = (byte)(EndWAddr & 0xFF);
            MessageBuffer[4] = (byte)((EndWAddr & 0xFF00) >> 8);

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_WritePage
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_WritePage(long StartWAddr, long EndWAddr)
        {
            // Same address layout as ErasePage; the data itself then follows as output reports
            // from Sk52_Write.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_WRITE_PAGE;
            MessageBuffer[1] = (byte)(StartWAddr & 0xFF);
            MessageBuffer[2] = (byte)((StartWAddr & 0xFF00) >> 8);
            MessageBuffer[3] = (byte)(EndWAddr & 0xFF);
            MessageBuffer[4] = (byte)((EndWAddr & 0xFF00) >> 8);

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_ReadPage
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_ReadPage(long StartWAddr, long EndWAddr)
        {
            // Same address layout as ErasePage; the data comes back as input reports read by
            // Sk52_Read.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_READ_PAGE;
            MessageBuffer[1] = (byte)(StartWAddr & 0xFF);
            MessageBuffer[2] = (byte)((StartWAddr & 0xFF00) >> 8);
            MessageBuffer[3] = (byte)(EndWAddr & 0xFF);
            MessageBuffer[4] = (byte)((EndWAddr & 0xFF00) >> 8);

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_SetSignatureOnly
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_SetSignatureOnly()
        {
            // Byte 1 stays 0 from the clear, which sets the signature alone; the checksum variant
            // sends 1 there.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_SET_SIGNATURE;

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_SetSignatureChecksum
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_SetSignatureChecksum(long Checksum)
        {
            // Byte 1 set to 1 includes the checksum, which follows in bytes 2 and 3, low byte
            // first.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_SET_SIGNATURE;
            MessageBuffer[1] = 1;            // Set checksum as well
            MessageBuffer[2] = (byte)(Checksum & 0xFF);
            MessageBuffer[3] = (byte)((Checksum & 0xFF00) >> 8);

            // Execute command
            bool result = Execute();

            return result;
        }

        //----------------------------------------------
        // Sk52Cmd_FlashOp_AppCodeChecksum
        //----------------------------------------------
        public bool Sk52Cmd_FlashOp_AppCodeChecksum()
        {
            // The reply carries the verification flag in byte 1 and the checksum in bytes 2 and 3,
            // low byte first. ResetToAppCode reads both.
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SK52CMD_FLASHOP_CALC_APPCODE_CHECKSUM;

            // Execute command
            bool result = Execute();

            if (result)
            {
                Sk52Response.VerificationStatus = ResponseBuffer[1];
                Sk52Response.Checksum = (ushort)(ResponseBuffer[3] * 256 + ResponseBuffer[2]);
            }
            return result;
        }

        #endregion

        /// <summary>
        /// Values sent in byte 5 of a block operation. Execute adds a 10 ms wait only for Write
        /// (1), and GetInfo also sends block ID 0.
        /// </summary>
        public enum FlashOperation
        {
            GetInfo = 0,
            Write = 1,
            Read = 2,
        }
    }
}
