/*
 * Drives a keyboard controller's firmware-update commands over HID-over-I2C through a serial
 * adapter. Each command method clears MessageBuffer, puts an opcode and its arguments in the first
 * bytes, and calls Execute. Execute wraps the 8-byte message in a fixed frame, writes it to
 * comport, and fills ResponseBuffer and EventBuffer from the replies. Read and Write split byte
 * ranges into 256-byte chunks that are addressed in words (byte address / 2). Write must set the
 * password, erase, then poll status until idle before it sends pages as 64-byte output reports.
 * GetFlashOpInfo uses PartNumber, Version, Revision and AppType, which CmdGetDeviceInfo sets
 * earlier.
 */
using System;
using System.Linq;
using System.IO.Ports;
using System.Reflection;
using System.Threading;

namespace GenericHid
{
    /// <summary>
    /// All results land in inherited buffers and fields that each Execute clears first, so a
    /// command's results are only valid until the next command is sent.
    /// </summary>
    class HidOverI2cCommander : SerialCommander
    {
        #region Constructor
        public HidOverI2cCommander()
        {
            SelectedProtocol = CommunicationProtocol.HID_OVER_I2C_KEYBOARD;
        }
        #endregion

        /// <summary>
        /// Reads length bytes starting at byte address startAddr into buffer from index on; when
        /// buffer is null the data is read and discarded. Each pass asks for at most 256 bytes with
        /// one read-page command. It then collects event reports, each carrying EventLength - 3
        /// data bytes after the report ID and a two-byte result, until the chunk is covered.
        /// Example: startAddr 0x780 and length 64 give one chunk with word range 0x3C0 to 0x3E0.
        /// Returns false as soon as a read-page command fails.
        /// </summary>
        public override bool Read(long startAddr, long length, byte[] buffer, long index)
        {
            long i;
            long startWAddr, endWAddr;
            bool bReturn;

            Common.DisplayResultNextLine("Read");
            endWAddr = startAddr + length;

            startWAddr = startAddr;
            while (startWAddr < endWAddr)
            {
                // Chunk end in bytes: 256 bytes past the current address, clamped to the overall
                // end.
                i = System.Math.Min(endWAddr, startWAddr + 256);

                // The device takes word addresses, so both byte bounds of the chunk are halved
                // before they are sent.
                bReturn = CmdFwuReadPage(startWAddr / 2, i / 2);

                if (bReturn)
                {
                    while (startWAddr < i)
                    {
                        // The data for each step is taken from EventBuffer and EventLength after
                        // GetEventReport returns.
                        GetEventReport();

                        if (buffer != null)
                        {
                            for (int r = 0; r < EventLength - (1 + 2); r++)  // minus (ReportId + HIDIoPayloadResultSize)
                                buffer[index + r] = EventBuffer[1 + 2 + r];
                        }
                        // The destination index and the device address both advance by this
                        // report's data bytes, so one chunk may take several reports.
                        index += EventLength - (1 + 2);
                        startWAddr += EventLength - (1 + 2);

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
        /// Programs length bytes from buffer, starting at index, to byte address startAddr. The
        /// order is fixed: the password command comes before the erase, and the erase must finish
        /// before any write-page command. The erase counts as finished when the status poll reports
        /// opcode 0. Each write-page command announces a chunk of up to 256 bytes, which is then
        /// sent as 64-byte output reports. Any failing step prints a message and returns false,
        /// which can leave the range erased but not written.
        /// </summary>
        public override bool Write(long startAddr, long length, byte[] buffer, long index)
        {
            long i;
            long startWAddr, endWAddr;
            bool bReturn;

            Common.DisplayResultNextLine("Write");
            endWAddr = startAddr + length;

            // Besides transport success, ResponseBuffer[0] must be zero; a nonzero first response
            // byte is treated as a failure.
            bReturn = CmdFwuSetPassword();
            if (!bReturn || (ResponseBuffer[0] != 0))
            {
                Common.DisplayResultNextLine("Set Password Failed.");
                return false;
            }

            // Erases the whole target range at once as word addresses; startAddr 0x780 with length
            // 0x100 erases words 0x3C0 to 0x440.
            bReturn = CmdFwuErasePage(startAddr / 2, endWAddr / 2);
            if (!bReturn || (ResponseBuffer[0] != 0))
            {
                Common.DisplayResultNextLine("Erase Page Failed.");
                return false;
            }
            // OpCode is set to a non-zero value before polling, so the loop runs at least once.
            // Polling happens every 100 ms until the device reports idle (0x00); a failed status
            // request stops it and the write.
            Sk52Response.OpCode = 0xFF;
            do
            {
                Thread.Sleep(100);
                bReturn = CmdFwuGetStatus();
            }
            while (bReturn && (Sk52Response.OpCode != 0x00)); // wait until idle
            if (!bReturn)
            {
                Common.DisplayResultNextLine("Erase Page Failed.");
                return false;
            }
            
            // Once the erase is idle, the same byte range is written chunk by chunk.
            startWAddr = startAddr;
            while (startWAddr < endWAddr)
            {
                // Same 256-byte chunking as Read.
                i = System.Math.Min(endWAddr, startWAddr + 256);

                bReturn = CmdFwuWritePage(startWAddr / 2, i / 2);
                if (bReturn)
                {
                    while (startWAddr < i) // A page is 64 bytes long
                    {
                        // Each report takes the next 64 bytes of buffer, so buffer must hold 64
                        // bytes past every index used; otherwise the copy inside throws and the
                        // report returns false.
                        if (!SendOutputReport(buffer, index))
                        {
                            Common.DisplayResultNextLine("Write Failed.");
                            return false;
                        }

                        index += 64;
                        startWAddr += 64;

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
        /// Fills the boot-code description from the values CmdGetDeviceInfo left in PartNumber,
        /// Version, Revision and AppType, plus fixed flash addresses given in words. It then reads
        /// the start of the application area to fill the application-code description. Word 0x3C0
        /// doubles to byte address 0x780, and 0x80/2 is 64 bytes, so only the first half of tmpbuf
        /// receives data. Returns the read result; on failure the application description is left
        /// unchanged.
        /// </summary>
        public override bool GetFlashOpInfo()
        {
            bool bReturn;
            byte[] tmpbuf = new byte[128];

            Sk52BootCodeInfo.FwPartNo = PartNumber;
            Sk52BootCodeInfo.FwVersion = (ushort)Version;
            Sk52BootCodeInfo.FwRevision = Revision;
            Sk52BootCodeInfo.FwAppType = AppType;
            Sk52BootCodeInfo.MfrFlashStartAddr = 0x380;
            Sk52BootCodeInfo.AppFlashStartAddr = 0x3C0;
            Sk52BootCodeInfo.FlashPageWSize = 0x20;


            bReturn = Read(Sk52BootCodeInfo.AppFlashStartAddr * 2, 0x80/2, tmpbuf, 0);
            if (bReturn)
            {
                // Multi-byte fields are little-endian, with the low byte at the lower offset;
                // bytes 0x20 then 0x52 give 0x5220.
                Sk52AppCodeInfo.FwPartNo = (ushort)(tmpbuf[3] * 256 + tmpbuf[2]);
                // The version word is passed through BcdToInt, as in CmdGetDeviceInfo.
                Sk52AppCodeInfo.FwVersion = (ushort)BcdToInt((ushort)(tmpbuf[5] * 256 + tmpbuf[4]));
                Sk52AppCodeInfo.FwRevision = tmpbuf[6];
                Sk52AppCodeInfo.FwAppType = tmpbuf[7];
                Sk52AppCodeInfo.AppFlashChecksum = (ushort)(tmpbuf[13] * 256 + tmpbuf[12]);
                Sk52AppCodeInfo.AppSignatureWord = (ushort)(tmpbuf[15] * 256 + tmpbuf[14]);

                Sk52AppCodeInfo.MfrFlashStartAddr = (ushort)(tmpbuf[35] * 256 + tmpbuf[34]);
                Sk52AppCodeInfo.AppFlashStartAddr = (ushort)(tmpbuf[37] * 256 + tmpbuf[36]);
                Sk52AppCodeInfo.FlashPageWSize = (ushort)(tmpbuf[39] * 256 + tmpbuf[38]);
                Sk52AppCodeInfo.DbFlashBlockStartAddr = (ushort)(tmpbuf[43] * 256 + tmpbuf[42]);
                // The stored end is one less than the word read, so it names the last address
                // inside the block rather than the one past it.
                Sk52AppCodeInfo.DbFlashBlockEndAddr = (ushort)(tmpbuf[45] * 256 + tmpbuf[44] - 1);
            }

            return bReturn;
        }

        /// <summary>
        /// Sends command 0x81 and decodes the reply fields, which start after ResponseBuffer[0].
        /// PartNumber, Version, Revision, AppType and Protocol change only on success; a failed
        /// call keeps the previous values.
        /// </summary>
        public override bool CmdGetDeviceInfo()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x81;    // Code number of the get device info command

            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);
            if (bReturn)
            {
                PartNumber = (ushort)(ResponseBuffer[1 + 1] * 256 + ResponseBuffer[1 + 0]);
                Version = BcdToInt((ushort)(ResponseBuffer[1 + 3] * 256 + ResponseBuffer[1 + 2]));
                Revision = ResponseBuffer[1 + 4];
                AppType = ResponseBuffer[1 + 5];

                Protocol = CommunicationProtocol.HID_OVER_I2C_KEYBOARD;
            }
            
            return bReturn;
        }

        /// <summary>
        /// Sends command 0x80 with sub-byte 0x00 and waits for an event; the reset counts as done
        /// only if the first two event bytes are both zero.
        /// </summary>
        public override bool CmdReset()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x80;    // Reset command
            MessageBuffer[1] = 0x00;
            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD, isWaitEvent:true);
            if (bReturn)
            {
                if(EventBuffer[0] != 0x00 || EventBuffer[1] != 0x00)
                    bReturn = false;
            }
            return bReturn;
        }

        /// <summary>
        /// Starts a firmware update. The password command must succeed first; then command 0x80
        /// with sub-byte 0x01 is sent and its event is checked as in CmdReset. Here the password
        /// result is checked only for transport success, whereas Write also checks
        /// ResponseBuffer[0].
        /// </summary>
        public override bool CmdFwuInit()
        {
            bool bReturn;

            bReturn = CmdFwuSetPassword();
            if (bReturn)
            {
                Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
                MessageBuffer[0] = 0x80;    // Command to initialize firmware update
                MessageBuffer[1] = 0x01;
                bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD, isWaitEvent:true);
                if (bReturn)
                {
                    if(EventBuffer[0] != 0x00 || EventBuffer[1] != 0x00)
                        bReturn = false;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Finishes an update after the password command. With IsSetChecksum the device computes
        /// the application checksum, and that value is sent back as the signature checksum. Without
        /// it, the signature command is sent with the flag byte cleared and no checksum.
        /// </summary>
        public override bool CmdFwuDone(bool IsSetChecksum)
        {
            bool bReturn;

            bReturn = CmdFwuSetPassword();
            if (bReturn)
            {
                if (IsSetChecksum)
                {
                    bReturn = CmdFwuGetAppCodeChecksum();
                    if (bReturn)
                    {
                        bReturn = CmdFwuSetSignatureChecksum(true, Sk52Response.Checksum);
                    }
                }
                else
                {
                    bReturn = CmdFwuSetSignatureChecksum(false, 0);
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Command 0x88 returns a verification status and a little-endian checksum in the bytes
        /// after ResponseBuffer[0]; both are stored in Sk52Response only on success.
        /// </summary>
        public override bool CmdFwuGetAppCodeChecksum()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x88;    // Command to Checksum of the flash
            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);
            if (bReturn)
            {
                Sk52Response.VerificationStatus = ResponseBuffer[1 + 0];
                Sk52Response.Checksum = (ushort)(ResponseBuffer[1 + 2] * 256 + ResponseBuffer[1 + 1]);
            }
            return bReturn;

        }

        /// <summary>
        /// Sends command 0x83 with two fixed argument bytes; Write, CmdFwuInit and CmdFwuDone call
        /// it before their flash-changing commands.
        /// </summary>
        public bool CmdFwuSetPassword()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x83;    // command to set Password 
            MessageBuffer[1] = 13;
            MessageBuffer[2] = 195;
            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);
            return bReturn;
        }

        /// <summary>
        /// Message bytes are opcode 0x87, flag 0x01, then the checksum's low and high byte; only
        /// bits 0 to 15 of Checksum are sent. When IsSetChecksum is false, bytes 1 to 3 stay zero
        /// from the clear.
        /// </summary>
        public bool CmdFwuSetSignatureChecksum(bool IsSetChecksum, long Checksum)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x87;    // command to Signuature Checksum
            if (IsSetChecksum)
            {
                MessageBuffer[1] = 0x01;
                MessageBuffer[2] = (byte)(Checksum & 0xFF);
                MessageBuffer[3] = (byte)((Checksum & 0xFF00) >> 8);
            }
            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);
            return bReturn;
        }

        /// <summary>
        /// Command 0x82 reports the current flash operation; OpCode 0 is the idle value Write polls
        /// for, and the start and end addresses are little-endian words.
        /// </summary>
        public bool CmdFwuGetStatus()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x82;    // firmware update status

            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);
            if (bReturn)
            {
                Sk52Response.OpCode = ResponseBuffer[1 + 0];
                Sk52Response.CpuType = ResponseBuffer[1 + 1];
                Sk52Response.CurFlashOpStartAddr = (ushort)(ResponseBuffer[1 + 3] * 256 + ResponseBuffer[1 + 2]);
                Sk52Response.CurFlashOpEndAddr = (ushort)(ResponseBuffer[1 + 5] * 256 + ResponseBuffer[1 + 4]);
            }
            return bReturn;
        }

        /// <summary>
        /// Each page command sends the start and end word addresses low byte first. Only the lower
        /// 16 bits are kept, so word 0x12345 goes out as 0x2345.
        /// </summary>
        public bool CmdFwuReadPage(long StartWAddr, long EndWAddr)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x86;    // Read page-wise
            MessageBuffer[1] = (byte)(StartWAddr & 0xFF);
            MessageBuffer[2] = (byte)((StartWAddr & 0xFF00)>>8);
            MessageBuffer[3] = (byte)(EndWAddr & 0xFF);
            MessageBuffer[4] = (byte)((EndWAddr & 0xFF00) >> 8);

            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);
            
            return bReturn;
        }

        /// <summary>
        /// Same argument layout as CmdFwuReadPage, with opcode 0x84; Write tracks the erase itself
        /// by polling CmdFwuGetStatus.
        /// </summary>
        public bool CmdFwuErasePage(long StartWAddr, long EndWAddr)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x84;    // Erase page-wise
            MessageBuffer[1] = (byte)(StartWAddr & 0xFF);
            MessageBuffer[2] = (byte)((StartWAddr & 0xFF00) >> 8);
            MessageBuffer[3] = (byte)(EndWAddr & 0xFF);
            MessageBuffer[4] = (byte)((EndWAddr & 0xFF00) >> 8);

            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return bReturn;
        }

        /// <summary>
        /// Opcode 0x85 announces the range; the data follows separately through SendOutputReport.
        /// </summary>
        public bool CmdFwuWritePage(long StartWAddr, long EndWAddr)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = 0x85;    // Write page-wise
            MessageBuffer[1] = (byte)(StartWAddr & 0xFF);
            MessageBuffer[2] = (byte)((StartWAddr & 0xFF00) >> 8);
            MessageBuffer[3] = (byte)(EndWAddr & 0xFF);
            MessageBuffer[4] = (byte)((EndWAddr & 0xFF00) >> 8);

            bool bReturn = Execute(CommunicationType.HID_OVER_I2C_FEATURE_CMD);

            return bReturn;
        }

        /// <summary>
        /// Sends 64 bytes of firmware data as one output report and reads the adapter's reply the
        /// same way Execute does, but without waiting for an event. Returns false on timeout
        /// (ErrorCode 3), on a nonzero error byte in a header-only reply, or on any exception,
        /// which is passed to Common.HandleException.
        /// </summary>
        public bool SendOutputReport(byte[] outputDataBuffer, long outputDataIndex)
        {
            try
            {
                ErrorCode = 0;
                comport.DiscardInBuffer();
                comport.DiscardOutBuffer();

                // Clear response buffer
                Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                Array.Clear(EventBuffer, 0, EventBuffer.Length);

                byte[] outBuffer = new byte[128]; // NOTE: Try to make this array size as large as possible. The OS driver takes care of making the data sizes multiple of 64 or 8
                outBuffer[0] = 0xAA;
                // Byte 1 is the frame length and also the write count below: 8 header bytes plus
                // 64 data bytes make 72, so the rest of the 128-byte array is never sent.
                outBuffer[1] = 72;
                outBuffer[2] = I2cSlaveAddress; 
                outBuffer[3] = 4;
                outBuffer[4] = 0;
                outBuffer[5] = 67;          // the length includes DataLength, ReportId, Data
                outBuffer[6] = 0;
                outBuffer[7] = 8;
                Array.Copy(outputDataBuffer, outputDataIndex, outBuffer, 8, 64);
                comport.Write(outBuffer, 0, outBuffer[1]);

                // Get response
                bool b = WaitForBytes(3, 500);
                if (!b)
                {
                    ErrorCode = 3; // Timeout error
                    return false;
                }

                // The 3-byte header decides what follows. 0xAF marks an event. Otherwise byte 1 is
                // the total reply length including the header, and in a header-only reply byte 2
                // is an error code.
                byte[] inBuffer = new byte[3];
                comport.Read(inBuffer, 0, 3);

                if (inBuffer[0] != 0xAF) // there is a response
                {
                    int rLen;
                    if (inBuffer[1] > 3)
                    {
                        // The payload length excludes the header; a length byte of 10 leaves 7
                        // bytes to read into ResponseBuffer.
                        rLen = inBuffer[1] - 3;

                        b = WaitForBytes(rLen);
                        if (!b)
                        {
                            ErrorCode = 3; // timeout error
                            return false;
                        }

                        comport.Read(ResponseBuffer, 0, rLen);
                        ResponseLength = rLen;
                    }
                    // Error Code
                    else
                    {
                        if (inBuffer[2] != 0)
                        {
                            ErrorCode = inBuffer[2];
                            return false;
                        }
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }

        }

        /// <summary>
        /// Frames MessageBuffer[0..7] into a 20-byte feature-command packet, writes it, and reads a
        /// reply. For every opcode except 0x80 (reset and init) and 0x86 (read page), a second
        /// 10-byte request starting with 0xAC fetches the command's result. If isWaitEvent is set
        /// and no event header has arrived yet, one more 3-byte header is awaited. The payload
        /// after an 0xAF header goes to EventBuffer. Outcomes are reported through the return
        /// value, ErrorCode, ResponseLength and EventLength.
        /// </summary>
        public override bool Execute(CommunicationType cmdType, bool isWaitEvent = false)
        {
            try
            {
                ErrorCode = 0;
                comport.DiscardInBuffer();
                comport.DiscardOutBuffer();

                // Clear response buffer
                Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                Array.Clear(EventBuffer, 0, EventBuffer.Length);

                byte[] outBuffer = new byte[20];//[Event ID, I2C Opcode, Slave Address, <Data> ]
                outBuffer[0] = 0xAA;
                // Byte 1 is both the frame length and the write count: 12 header bytes plus the 8
                // message bytes copied at offset 12.
                outBuffer[1] = 20;
                outBuffer[2] = I2cSlaveAddress;
                outBuffer[3] = 5;
                outBuffer[4] = 0;
                outBuffer[5] = 56;         // the length includes DataLength, ReportId, Data
                outBuffer[6] = 3;
                outBuffer[7] = 6;
                outBuffer[8] = 0;
                outBuffer[9] = 11;
                outBuffer[10] = 0;
                outBuffer[11] = 8;
                Array.Copy(MessageBuffer, 0, outBuffer, 12, 8);
                comport.Write(outBuffer, 0, outBuffer[1]);

                // Get response
                bool b = WaitForBytes(3, 500);
                if (!b)
                {
                    ErrorCode = 3; // Timeout error
                    return false;
                }

                byte[] inBuffer = new byte[3];
                comport.Read(inBuffer, 0, 3);

                // Reset here so ResponseLength stays 0 when no payload arrives.
                ResponseLength = 0;
                if (inBuffer[0] != 0xAF) // there is a response
                {
                    int rLen;
                    if (inBuffer[1] > 3)
                    {
                        rLen = inBuffer[1] - 3;

                        b = WaitForBytes(rLen);
                        if (!b)
                        {
                            ErrorCode = 3; // timeout error
                            return false;
                        }

                        comport.Read(ResponseBuffer, 0, rLen);
                        ResponseLength = rLen;
                    }
                    // Error Code
                    else
                    {
                        if (inBuffer[2] != 0)
                        {
                            ErrorCode = inBuffer[2];
                            return false;
                        }
                    }
                }
                
                // Reset-type and read-page commands skip the result request; Read collects the
                // page data afterwards through GetEventReport.
                if (MessageBuffer[0] != 0x80 && MessageBuffer[0] != 0x86) // neither reset nor read page
                {
                    // The result request carries no message bytes; its length byte 10 covers the
                    // whole frame.
                    outBuffer = new byte[10];
                    outBuffer[0] = 0xAC;
                    outBuffer[1] = 10;
                    outBuffer[2] = I2cSlaveAddress;
                    outBuffer[3] = 11;
                    outBuffer[4] = 5;
                    outBuffer[5] = 0;
                    outBuffer[6] = 56;
                    outBuffer[7] = 2;
                    outBuffer[8] = 6;
                    outBuffer[9] = 0;
                    comport.Write(outBuffer, 0, outBuffer[1]);

                    // Get response
                    b = WaitForBytes(3, 500);
                    if (!b)
                    {
                        ErrorCode = 3; // Timeout error
                        return false;
                    }

                    inBuffer = new byte[3];
                    comport.Read(inBuffer, 0, 3);

                    ResponseLength = 0;
                    if (inBuffer[0] != 0xAF) // there is a response
                    {
                        int rLen;
                        if (inBuffer[1] > 3)
                        {
                            rLen = inBuffer[1] - 3;

                            b = WaitForBytes(rLen);
                            if (!b)
                            {
                                ErrorCode = 3; // timeout error
                                return false;
                            }

                            // The first three payload bytes are read and then overwritten by the
                            // second read at offset 0. ResponseBuffer therefore starts with the
                            // fourth payload byte, and ResponseLength counts rLen - 3.
                            comport.Read(ResponseBuffer, 0, 3);
                            comport.Read(ResponseBuffer, 0, (rLen - 3));
                            ResponseLength = rLen - 3;
                        }
                        // Error Code
                        else
                        {
                            if (inBuffer[2] != 0)
                            {
                                ErrorCode = inBuffer[2];
                                return false;
                            }
                        }
                    }
                }

                // inBuffer now holds the header of the last reply read. Another header is read
                // only if that header was not already an event and the caller asked for one;
                // WaitForBytes is then called without an explicit limit.
                if (inBuffer[0] != 0xAF)
                {
                    if (isWaitEvent)
                    {
                        b = WaitForBytes(3);
                        if (!b)
                        {
                            ErrorCode = 3; // Timeout error
                            return false;
                        }

                        comport.Read(inBuffer, 0, 3);
                    }
                }

                // EventLength stays 0 when no event arrives or the event has no payload, so
                // callers then see the cleared EventBuffer.
                EventLength = 0;
                // With Event
                if (inBuffer[0] == 0xAF)
                {
                    int eLen = inBuffer[1] - 3;

                    if (eLen > 0)
                    {
                        b = WaitForBytes(eLen);
                        if (!b)
                        {
                            ErrorCode = 3; // Timeout error
                            return false;
                        }

                        comport.Read(EventBuffer, 0, eLen);
                        EventLength = eLen;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                return false;
            }

            

        }
    }
}
