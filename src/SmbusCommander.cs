/*
 * Carries out the same keyboard-controller tasks as the HID-over-I2C commander, but as SMBus
 * transactions framed for a serial adapter. Command methods load an opcode and arguments into
 * MessageBuffer and call Execute with a transaction type. Execute picks the frame layout, writes
 * the frame, and reads back a response and, when asked, an event. The event type is at
 * EventBuffer[1] and its status at EventBuffer[2]. Flash access sets a device-side address once
 * with CmdFwuSetAddress, then issues page-sized block reads or writes. The page size comes from
 * Sk52AppCodeInfo, which GetFlashOpInfo fills from the part number found by CmdGetDeviceInfo.
 */
using System;
using System.Linq;
using System.IO.Ports;

namespace GenericHid
{
    /// <summary>
    /// The constants below are the opcodes, event types and firmware-update status values compared
    /// against MessageBuffer[0], EventBuffer[1] and EventBuffer[2].
    /// </summary>
    class SmbusCommander : SerialCommander
    {
        #region SMBUS Keyboard Controller Commands, KBC->HOST Events, and FWU Results
        // KBC Commands
        public const byte SMBUS_KBC_CMD_READ_EVENTS           = 0x82;
        public const byte SMBUS_KBC_CMD_RESET                 = 0xC0;
        public const byte SMBUS_KBC_CMD_GET_DEV_INFO          = 0xC1;
        public const byte SMBUS_KBC_CMD_FWU_INIT              = 0x90;
        public const byte SMBUS_KBC_CMD_SET_LEDS              = 0x83;
        public const byte SMBUS_KBC_CMD_BACKLIT_RESET_TIMER   = 0x8C;
        public const byte SMBUS_KBC_CMD_BACKLIT_SET_TIMEOUT   = 0x94;
        public const byte SMBUS_KBC_CMD_BACKLIT_TOGGLE_AUTO_ON= 0x95;
        /// <summary>
        /// Same value as SMBUS_KBC_CMD_FWU_CALC_CHECKSUM; CmdFwuGetAppCodeChecksum sends this one.
        /// </summary>
        public const byte SMBUS_KBC_CMD_CALC_CHECKSUM         = 0xC2;
        public const byte SMBUS_KBC_CMD_BACKLIT_SET_PERIOD_DUTY= 0xC5;
        public const byte SMBUS_KBC_CMD_PS2_RELAY             = 0xC6;

        // Byte or 2-byte commands
        public const byte SMBUS_KBC_CMD_FWU_UPDATE            = 0x91; // Byte
        public const byte SMBUS_KBC_CMD_FWU_DONE              = 0x92; // Byte
        public const byte SMBUS_KBC_CMD_FWU_CALC_CHECKSUM     = 0xC2; // Byte and extra byte result
        public const byte SMBUS_KBC_CMD_FWU_SET_ADDR          = 0xC3; // 2-bytes
        public const byte SMBUS_KBC_CMD_FWU_READ_DATA         = 0xC4; // 2-bytes and result

        // KBC Events
        public const byte SMBUS_KBC_EVENT_KEY_STROKE          = 0x00;
        public const byte SMBUS_KBC_EVENT_PS2_TOUCHPAD        = 0x01;
        public const byte SMBUS_KBC_EVENT_POWER               = 0x02;
        public const byte SMBUS_KBC_EVENT_GPI                 = 0x03;
        public const byte SMBUS_KBC_EVENT_RESET_COMPLETE      = 0x04;
        public const byte SMBUS_KBC_EVENT_I2C_RELAY_COMPLETE  = 0x05;
        public const byte SMBUS_KBC_EVENT_FWU_STATUS          = 0x06;
        public const byte SMBUS_KBC_EVENT_BACKLIT_OFF         = 0x07;
        public const byte SMBUS_KBC_EVENT_PROD_INFO_STATUS    = 0x08;
        public const byte SMBUS_KBC_EVENT_PS2_STD_MOUSE       = 0x12;
        public const byte SMBUS_KBC_EVENT_PS2_WHEEL_MOUSE     = 0x13;
        public const byte SMBUS_KBC_EVENT_PS2_5BTN_MOUSE      = 0x14;
        public const byte SMBUS_KBC_EVENT_CHECKSUM            = 0x15;
        public const byte SMBUS_KBC_EVENT_PS2_RELAY_COMPLETE  = 0x16; 
        public const byte SMBUS_KBC_EVENT_BUFFER_EMPTY        = 0xFF;

        // KBC FWU Results
        public const byte SMBUS_KBC_FWU_READY_FOR_UPDATE      = 0x01;
        public const byte SMBUS_KBC_FWU_PROGRESS_OK           = 0x02;
        public const byte SMBUS_KBC_FWU_PROGRAM_ERROR         = 0x03;
        public const byte SMBUS_KBC_FWU_INTERNAL_ERROR        = 0x04;

        public const byte SMBUS_KBC_FWU_PROGRAM_DONE          = 0x05;
        public const byte SMBUS_KBC_FWU_COMPLETE              = 0x06;
        public const byte SMBUS_KBC_FWU_CHECKSUM              = 0x07;

        public const byte SMBUS_KBC_FWU_BUFFER_EMPTY          = 0xFF;
        #endregion
        
        #region Constructor
        public SmbusCommander()
        {
            SelectedProtocol = CommunicationProtocol.SMBUS_KEYBOARD;
        }
        #endregion

        /// <summary>
        /// Reads length bytes from byte address startAddr into buffer at index. The word address is
        /// sent once; each loop step then issues one block read whose byte count comes from the
        /// device, and index advances by that count. The loop counter, however, advances by a full
        /// page of FlashPageWSize * 2 bytes. Example: FlashPageWSize 0x20 and length 128 give two
        /// block reads. Stops at the first failed read and returns false.
        /// </summary>
        public override bool Read(long startAddr, long length, byte[] buffer, long index)
        {
            long r;
            long iPage;
            bool bReturn;

            Common.DisplayResultNextLine("Read");

            bReturn = CmdFwuSetAddress(startAddr / 2);
            if (!bReturn)
            {
                Common.DisplayResultNextLine("Set address Failed.");
                return false;
            }

            for (iPage = 0; iPage < length; iPage += Sk52AppCodeInfo.FlashPageWSize * 2)
            {
                r = 0;
                bReturn = CmdFwuReadData(ref r, buffer, index);
                if (!bReturn)
                {
                    break;
                }

                index += r;
                Common.DisplayResultSameLine(".");
            }

            if (bReturn) Common.DisplayResultSameLine(". Done");
            else Common.DisplayResultNextLine("Read Failed.");
            return bReturn;
        }

        /// <summary>
        /// Writes length bytes from buffer in whole pages of FlashPageWSize * 2 bytes after setting
        /// the start word address once. A partial last page still sends a full page: with
        /// FlashPageWSize 0x20 and length 100, two 64-byte blocks are sent and 128 bytes of buffer
        /// are read from index.
        /// </summary>
        public override bool Write(long startAddr, long length, byte[] buffer, long index)
        {
            long iPage;
            bool bReturn;

            Common.DisplayResultNextLine("Write");
            bReturn = CmdFwuSetAddress(startAddr / 2);
            if (!bReturn)
            {
                Common.DisplayResultNextLine("Set address Failed.");
                return false;
            }

            for (iPage = 0; iPage < length; iPage += Sk52AppCodeInfo.FlashPageWSize * 2)
            {
                bReturn = CmdFwuData(Sk52AppCodeInfo.FlashPageWSize * 2, buffer, index);
                if (!bReturn)
                {
                    break;
                }

                index += Sk52AppCodeInfo.FlashPageWSize * 2;
                Common.DisplayResultSameLine(".");
            }

            if (bReturn) Common.DisplayResultSameLine(". Done");
            else Common.DisplayResultNextLine("Write Failed.");
            return bReturn;
        }

        /// <summary>
        /// Chooses flash layout defaults by PartNumber: 0x5220 is treated as application code and
        /// 0x5291 as boot code. The current Version and Revision go into the matching description.
        /// The other description gets its defaults only while its FwPartNo is still 0, so earlier
        /// values are kept. Any other part number returns false and changes nothing.
        /// </summary>
        public override bool GetFlashOpInfo()
        {
            bool bReturn = false;

            if (PartNumber == 0x5220) // If Application Code
            {
                Sk52AppCodeInfo.Sk5220_V103_Settings();
                Sk52AppCodeInfo.FwVersion = (ushort)Version;
                Sk52AppCodeInfo.FwRevision = Revision;

                // If 5291 Boot code
                if (Sk52BootCodeInfo.FwPartNo == 0)
                    Sk52BootCodeInfo.Sk5291_V100_Settings();

                bReturn = true;
            }
            else if (PartNumber == 0x5291) // If 5291 Boot code
            {
                Sk52BootCodeInfo.Sk5291_V100_Settings();
                Sk52BootCodeInfo.FwVersion = (ushort)Version;
                Sk52BootCodeInfo.FwRevision = Revision;

                // If no Application code info yet
                if (Sk52AppCodeInfo.FwPartNo == 0)
                    Sk52AppCodeInfo.Sk5220_V103_Settings();

                bReturn = true;
            }
            return bReturn;
        }

        /// <summary>
        /// Block-reads the device-info command. The fields after ResponseBuffer[0] are decoded as
        /// in the HID-over-I2C commander, and state changes only on success.
        /// </summary>
        public override bool CmdGetDeviceInfo()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_GET_DEV_INFO;    // Code number of the command

            bool bReturn = Execute(CommunicationType.SMBUS_BLOCK_READ);
            if (bReturn)
            {
                PartNumber = (ushort)(ResponseBuffer[1 + 1] * 256 + ResponseBuffer[1 + 0]);
                Version = BcdToInt((ushort)(ResponseBuffer[1 + 3] * 256 + ResponseBuffer[1 + 2]));
                Revision = ResponseBuffer[1 + 4];
                AppType = ResponseBuffer[1 + 5];

                Protocol = CommunicationProtocol.SMBUS_KEYBOARD;
            }

            return bReturn;
        }

        /// <summary>
        /// Accepts either a reset-complete event or a firmware-update status event reporting ready
        /// for update; any other event type or status makes the reset fail.
        /// </summary>
        public override bool CmdReset()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_RESET;    // Code number of the command

            bool bReturn = Execute(CommunicationType.SMBUS_WRITE_WORD_DATA, isWaitEvent:true);
            if (bReturn)
            {
                if (EventBuffer[1] != SMBUS_KBC_EVENT_RESET_COMPLETE &&
                    (EventBuffer[1] != SMBUS_KBC_EVENT_FWU_STATUS || EventBuffer[2] != SMBUS_KBC_FWU_READY_FOR_UPDATE))
                    bReturn = false;
            }

            return bReturn;
        }

        /// <summary>
        /// Splits the word address into a low and a high byte; the byte cast drops bits above
        /// 0xFFFF, so 0x12345 is sent as 45 23.
        /// </summary>
        public bool CmdFwuSetAddress(long startAddr)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_FWU_SET_ADDR;
            MessageBuffer[1] = (byte)(startAddr % 256);
            MessageBuffer[2] = (byte)(startAddr / 256);
            bool bReturn = Execute(CommunicationType.SMBUS_WRITE_WORD_DATA);

            return bReturn;
        }

        /// <summary>
        /// ResponseBuffer[0] is the block's byte count and the data follows it. That count is
        /// returned through length, and that many bytes are copied to buffer at index.
        /// </summary>
        public bool CmdFwuReadData(ref long length, byte[] buffer, long index)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_FWU_READ_DATA;
            bool bReturn = Execute(CommunicationType.SMBUS_BLOCK_READ);

            if (bReturn)
            {
                length = ResponseBuffer[0];
                for (int r = 0; r < length; r++)
                    buffer[index + r] = ResponseBuffer[1 + r];
            }

            return bReturn;
        }

        /// <summary>
        /// Sends the init command with two fixed argument bytes and waits for an event. When a
        /// firmware-update status event arrives, ErrorCode takes its status byte, and success
        /// requires that status to be ready-for-update. No event, or another event type, fails.
        /// </summary>
        public override bool CmdFwuInit()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_FWU_INIT;    // Command to initialize firmware update
            MessageBuffer[1] = 0xD;
            MessageBuffer[2] = 0xC3;
            bool bReturn = Execute(CommunicationType.SMBUS_WRITE_WORD_DATA, isWaitEvent:true);
            if (bReturn && EventBuffer[1] == SMBUS_KBC_EVENT_FWU_STATUS)
            {
                ErrorCode = EventBuffer[2];
                bReturn = (EventBuffer[2] == SMBUS_KBC_FWU_READY_FOR_UPDATE);
            }
            else
                bReturn = false;

            return bReturn;
        }

        /// <summary>
        /// Block-writes one data block. MessageBuffer holds the opcode, the byte count, then the
        /// data, and MessageLength covers all of them. With 64 data bytes, MessageLength is 66 and
        /// Execute frames 69 bytes. The size of MessageBuffer limits length.
        /// </summary>
        public bool CmdFwuData(long length, byte[] buffer, long index)
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_FWU_UPDATE;
            MessageBuffer[1] = (byte)length;
            for (int r = 0; r < length; r++)
                MessageBuffer[r + 2] = buffer[index + r];

            MessageLength = (int)(length + 2);
            bool bReturn = Execute(CommunicationType.SMBUS_BLOCK_WRITE, isWaitEvent:true);

            // A firmware-update status event must report program done; ErrorCode receives its
            // status byte either way.
            if (bReturn && (EventBuffer[1] == SMBUS_KBC_EVENT_FWU_STATUS))
            {
                ErrorCode = EventBuffer[2];
                bReturn = (EventBuffer[2] == SMBUS_KBC_FWU_PROGRAM_DONE);
            }

            return bReturn;
        }

        /// <summary>
        /// Ends the update. With IsSetChecksum, the device first computes the application checksum,
        /// and the first page at the boot description's AppFlashStartAddr is read. The checksum is
        /// stored little-endian in that copy at AppChecksumAddr, a word offset, hence * 2, and the
        /// page is written back. Any failure there returns false before the done command is sent.
        /// The done command's event gets the longer wait in Execute and must report complete.
        /// </summary>
        public override bool CmdFwuDone(bool IsSetChecksum)
        {
            bool bReturn;

            if (IsSetChecksum)
            {
                bReturn = CmdFwuGetAppCodeChecksum();
                if (!bReturn)
                    return false;

                byte[] sk52boot_fw = new byte[Sk52BootCodeInfo.FlashPageWSize * 2];
                bReturn = Read(Sk52BootCodeInfo.AppFlashStartAddr * 2, Sk52BootCodeInfo.FlashPageWSize * 2, sk52boot_fw, 0);
                if (!bReturn)
                    return false;

                sk52boot_fw[Sk52BootCodeInfo.AppChecksumAddr * 2] = (byte)(Sk52Response.Checksum & 0x00FF);
                sk52boot_fw[Sk52BootCodeInfo.AppChecksumAddr * 2 + 1] = (byte)((Sk52Response.Checksum >> 8) & 0x00FF);

                bReturn = Write(Sk52BootCodeInfo.AppFlashStartAddr * 2, Sk52BootCodeInfo.FlashPageWSize * 2, sk52boot_fw, 0);
                if (!bReturn)
                    return false;
            }

            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_FWU_DONE;
            MessageBuffer[1] = 0;
            MessageBuffer[2] = 0;
            bReturn = Execute(CommunicationType.SMBUS_WRITE_WORD_DATA, isWaitEvent:true);

            if (bReturn)
            {

                // ErrorCode takes the status byte only when the event is not the expected
                // completion.
                if ((EventBuffer[1] != SMBUS_KBC_EVENT_FWU_STATUS) || (EventBuffer[2] != SMBUS_KBC_FWU_COMPLETE))
                {
                    ErrorCode = EventBuffer[2];
                    bReturn = false;
                }
            }

            return bReturn;
        }

        /// <summary>
        /// Success needs a checksum status event; the verification status and the little-endian
        /// checksum follow in EventBuffer[3] to [5].
        /// </summary>
        public override bool CmdFwuGetAppCodeChecksum()
        {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = SMBUS_KBC_CMD_CALC_CHECKSUM;    // This is a SMBUS_KBC_CMD_FWU_CALC_CHECKSUM command
            bool bReturn = Execute(CommunicationType.SMBUS_WRITE_WORD_DATA, isWaitEvent:true);

            if (bReturn && (EventBuffer[1] == SMBUS_KBC_EVENT_FWU_STATUS) && (EventBuffer[2] == SMBUS_KBC_FWU_CHECKSUM))
            {
                Sk52Response.VerificationStatus = EventBuffer[3];

                // The KBC answers with an event, so the checksum is taken from the event buffer
                Sk52Response.Checksum = (ushort)(EventBuffer[5] * 256 + EventBuffer[4]);
            }
            else bReturn = false;

            return bReturn;
        }

        /// <summary>
        /// Builds the adapter frame for cmdType, writes it, and reads replies as the HID-over-I2C
        /// Execute does, minus the separate result request. In every built frame, byte 1 is the
        /// count of bytes written, so the default case writes nothing. ADAPTER_DIRECT sends
        /// MessageBuffer as a complete frame whose own byte 1 sets the count.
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

                // Construct output report
                byte[] outBuffer = new byte[MessageBuffer.Length + 3]; //[Event ID, I2C Opcode, Slave Address, <Data> ]
                switch (cmdType)
                {
                    case CommunicationType.ADAPTER_DIRECT:
                        for (int r = 0; r < MessageLength; r++)
                            outBuffer[r] = MessageBuffer[r];
                        break;
                    case CommunicationType.SMBUS_WRITE_WORD_DATA:
                        // A word write carries the command plus two data bytes; setting address
                        // 0x03C0 gives 9C 06, the slave address, then C3 C0 03.
                        outBuffer[0] = 0x9C;
                        outBuffer[1] = 6;
                        outBuffer[2] = I2cSlaveAddress;
                        outBuffer[3] = MessageBuffer[0];
                        outBuffer[4] = MessageBuffer[1];
                        outBuffer[5] = MessageBuffer[2];
                        break;
                    case CommunicationType.SMBUS_READ_WORD_DATA:
                        outBuffer[0] = 0x98;
                        outBuffer[1] = 4;
                        outBuffer[2] = I2cSlaveAddress;
                        outBuffer[3] = MessageBuffer[0];
                        break;
                    case CommunicationType.SMBUS_BLOCK_WRITE:
                        outBuffer[0] = 0xA2;
                        outBuffer[1] = (byte)(MessageLength + 3);
                        outBuffer[2] = I2cSlaveAddress;
                        for (int r = 0; r < MessageLength; r++)
                            outBuffer[3 + r] = MessageBuffer[r];
                        break;
                    // A block read sends only the command; the count and data come back in
                    // ResponseBuffer.
                    case CommunicationType.SMBUS_BLOCK_READ:
                        outBuffer[0] = 0xA0;
                        outBuffer[1] = 4;
                        outBuffer[2] = I2cSlaveAddress;
                        outBuffer[3] = MessageBuffer[0];
                        break;
                    default:
                        outBuffer[1] = 0;
                        break;
                }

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

                // A non-0xAF header carries the response. Byte 1 counts the whole reply including
                // the 3 header bytes, and a header-only reply uses byte 2 as an error code.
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

                // Another header is awaited only when the caller wants an event and the first
                // header was not already one.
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

                // EventLength stays 0 without an event payload, leaving EventBuffer cleared for
                // callers that read it anyway.
                EventLength = 0;
                // With Event
                if (inBuffer[0] == 0xAF)
                {
                    int eLen = inBuffer[1] - 3;

                    if (eLen > 0)
                    {
                        // Reset and done give WaitForBytes an explicit limit of 1500 for the event
                        // payload, instead of the default used for other commands.
                        if (MessageBuffer[0] == SMBUS_KBC_CMD_RESET || MessageBuffer[0] == SMBUS_KBC_CMD_FWU_DONE)
                            b = WaitForBytes(eLen, 1500);
                        else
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
