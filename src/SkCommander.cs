/*
 * Drives a flash-programming device through abstract commands that a concrete subclass implements.
 * Shared state sits in public fields: after each command the methods here read the reply from
 * ResponseBuffer or CurResponse. GetDeviceInfo decodes the reply into CurFwInfo and files it under
 * MyCodeInfo, and Read and Write size their work from MyCodeInfo.FlashPageSize. Write does a
 * page-aligned read-modify-write: it reads the partial edge pages, merges the caller's bytes,
 * enables writing, erases, polls status until idle, then streams whole pages back. The reset
 * methods send a mode change and then poll FindTheHid until the device reappears in the wanted
 * mode.
 */
using System;

namespace GenericHid
{
    abstract class SkCommander
    {
        public const int MAX_PACKET_LENGTH = 256;
        public const int MAX_RESPONSE_TIME = 2000;

        #region Attributes
        public SkCommunicationProtocol SelectedProtocol;
        public bool myDeviceDetected;
        /// <summary>
        /// Message, response and event buffers are each allocated at MAX_PACKET_LENGTH bytes in the
        /// constructor. Write and ResetToAppCode treat a nonzero ResponseBuffer[0] after
        /// enable-write or erase as failure.
        /// </summary>
        public byte[] MessageBuffer;
        public int MessageLength;
        public byte[] ResponseBuffer;
        public int ResponseLength;
        public byte[] EventBuffer;
        public int EventLength;
        /// <summary>
        /// Write uses this as the step of its data loop, so it must be positive.
        /// </summary>
        public int WriteDataPacketSize;

        public byte ErrorCode;
        #endregion
        public abstract bool FindTheHid(bool IsInSearching = false);
        public abstract bool GetFlashOpInfo();
        public abstract bool CmdGetDeviceInfo();
        public abstract bool CmdReset(SkResetTo resetTo);
        public abstract bool CmdFwuGetStatus();
        public abstract bool CmdFwuSetReadAddress(long startAddr, long endAddr);
        public abstract bool CmdFwuReadData(ref long length, byte[] buffer, long index);
        public abstract bool CmdFwuInit();
        public abstract bool CmdFwu_EnableWrite();
        public abstract bool CmdFwuErase(long startAddr, long endAddr);
        public abstract bool CmdFwuSetWriteAddress(long startAddr, long endAddr);
        public abstract bool CmdFwuData(long length, byte[] buffer, long index);
        public abstract bool CmdFwuDone(bool isSetChecksum = false);
        public abstract bool CmdFwuCalculateChecksum(SkAreaID areaID);
        public abstract bool Execute(SkCommunicationType cmdType = SkCommunicationType.FEATURE_CMD, bool isWaitEvent = false);

        public const int Sk51xx_SettingSizeDefault = 2560;
        public Debugging MyDebugging = new Debugging();

        public SkFwInfo CurFwInfo = new SkFwInfo();
        public SkResponse CurResponse = new SkResponse();
        public SkCodeInfo MyCodeInfo = new SkCodeInfo();

        public SkCommander()
        {
            MessageBuffer = new byte[MAX_PACKET_LENGTH];
            ResponseBuffer = new byte[MAX_PACKET_LENGTH];
            EventBuffer = new byte[MAX_PACKET_LENGTH];
        }

        /// <summary>
        /// Only resets the detected flag and the cached firmware and code info. The buffers stay
        /// allocated, so the same instance can search for the device again.
        /// </summary>
        public void CloseCommunications()
        {
            myDeviceDetected = false;
            CurFwInfo.Clear();
            MyCodeInfo.Clear();
        }

        # region Read/Write/Erase
        /// <summary>
        /// The device sets how many bytes each CmdFwuReadData returns through the ref size. The end
        /// address passed to the device is inclusive: startAddr 0x100 with length 0x40 sends
        /// 0x100..0x13F. Returns false as soon as setting the range or any chunk fails, so bytes
        /// already copied into buffer may be partial.
        /// </summary>
        public bool Read(long startAddr, long length, byte[] buffer, long index)
        {
            Common.DisplayResultNextLine("Read");
            bool res = CmdFwuSetReadAddress(startAddr, startAddr + length - 1);
            if (!res)
            {
                Common.DisplayResultNextLine("Set address Failed.");
                return false;
            }

            long size = 0;
            // Each chunk lands in a page-sized scratch buffer first, so the caller's buffer needs
            // room only for length bytes from index.
            byte[] tempBuf = new byte[MyCodeInfo.FlashPageSize];
            for (long i = 0; i < length; i += size)
            {
                res = CmdFwuReadData(ref size, tempBuf, 0);
                if (!res)
                    break;
                // Clamping the last chunk keeps the copy inside the requested length. For example,
                // with length 300 and 256-byte chunks, the second chunk copies only 44 bytes.
                size = Math.Min(size, length - i);
                Array.Copy(tempBuf, 0, buffer, index, size);
                index += size;
                // Prints a progress dot when the copied chunk reached or crossed a page multiple
                // of the running index. With 64-byte chunks and 256-byte pages, index 256 gives 0
                // < 64.
                if (index % MyCodeInfo.FlashPageSize < size)
                    Common.DisplayResultSameLine(".");
            }
            if (res)
                Common.DisplayResultSameLine(". Done");
            else
                Common.DisplayResultNextLine("Read Failed.");
            return res;
        }

        /// <summary>
        /// Flash is erased in whole pages, so the written span is widened to page boundaries and
        /// the untouched bytes of the edge pages are first read back. With 256-byte pages,
        /// startAddr 0x110 and length 0x20 widen to 0x100..0x1FF: one 256-byte image is read,
        /// patched at offset 0x10, erased and rewritten.
        /// </summary>
        public bool Write(long startAddr, long length, byte[] buffer, long index)
        {
            if (length <= 0)
                return false;

            Common.DisplayResultNextLine("Write");
            bool res;

            long endAddr = startAddr + length - 1;

            long eraseStartAddr = (long)(startAddr / MyCodeInfo.FlashPageSize) * MyCodeInfo.FlashPageSize;
            long eraseEndAddr = eraseStartAddr + MyCodeInfo.FlashPageSize - 1;

            // endAddr1 is the start of the page holding the last byte and endAddr2 is that page's
            // last address. For start 0x1F0, length 0x20 (end 0x20F) they are 0x200 and 0x2FF,
            // giving tempLength 0x200.
            long endAddr1 = (long)(endAddr / MyCodeInfo.FlashPageSize) * MyCodeInfo.FlashPageSize;
            long endAddr2 = endAddr1 + MyCodeInfo.FlashPageSize - 1;

            long tempLength = endAddr2 - eraseStartAddr + 1;
            byte[] tempBuffer = new byte[tempLength];

            // The first page is read back only when the write starts mid-page or ends before that
            // page's end. HideDisplay keeps the nested Read from printing its own progress.
            if (eraseStartAddr != startAddr || eraseEndAddr > endAddr)
            {
                Common.HideDisplay = true;
                res = Read(eraseStartAddr, MyCodeInfo.FlashPageSize, tempBuffer, 0);
                Common.HideDisplay = false;
                if (!res)
                    return false;
            }

            // The last page is read back only when the write ends mid-page and that page differs
            // from the first one; otherwise the read above already covered it. Middle pages are
            // fully overwritten, so they are never read.
            if (endAddr2 != endAddr && endAddr1 != eraseStartAddr)
            {
                Common.HideDisplay = true;
                res = Read(endAddr1, MyCodeInfo.FlashPageSize, tempBuffer, endAddr1 - eraseStartAddr);
                Common.HideDisplay = false;
                if (!res)
                    return false;
            }

            // The caller's bytes go at their offset within the widened image, such as 0x10 for
            // start 0x110 over page 0x100.
            Array.Copy(buffer, index, tempBuffer, startAddr - eraseStartAddr, length);

            res = CmdFwu_EnableWrite();
            if (!res || ResponseBuffer[0] != 0)
            {
                Common.DisplayResultNextLine("Enable write Failed.");
                return false;
            }
            // Erase covers the whole widened range, so the merged image in tempBuffer is what
            // survives on the edge pages.
            res = CmdFwuErase(eraseStartAddr, endAddr2);
            if (!res || ResponseBuffer[0] != 0)
            {
                Common.DisplayResultNextLine("Erase Page Failed.");
                return false;
            }
            // This waits in 100 ms steps until the status reports OpCode 0. Writing starts only
            // after that; a failed status call ends the write.
            do
            {
                System.Threading.Thread.Sleep(100);
                res = CmdFwuGetStatus();
            } while (res && CurResponse.OpCode != 0);
            if (!res)
            {
                Common.DisplayResultNextLine("Erase Page Failed.");
                return false;
            }

            res = CmdFwuSetWriteAddress(eraseStartAddr, endAddr2);
            if (!res)
            {
                Common.DisplayResultNextLine("Set address Failed.");
                return false;
            }

            // tempLength is a whole number of pages, so every packet carries WriteDataPacketSize
            // bytes taken from offset i of the merged image.
            for (long i = 0; i < tempLength; i += WriteDataPacketSize)
            {
                res = CmdFwuData(WriteDataPacketSize, tempBuffer, i);
                if (!res)
                    break;
                if (i % MyCodeInfo.FlashPageSize < WriteDataPacketSize)
                    Common.DisplayResultSameLine(".");
            }
            if (res)
                Common.DisplayResultSameLine(". Done");
            else
                Common.DisplayResultNextLine("Write Failed.");
            return res;
        }
        #endregion

        #region Rest to code

        /// <summary>
        /// Devices on these four protocols are left in their current mode and report success at
        /// once. Every other protocol goes through ResetToBootCode.
        /// </summary>
        public bool ResetToBootCodeForSettingIfNeeded()
        {
            if (CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY
                || CurFwInfo.Protocol == SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT
                || CurFwInfo.Protocol == SkCommunicationProtocol.HID_OVER_I2C_SHARED_UPGRADE_BOOT
                || CurFwInfo.Protocol == SkCommunicationProtocol.SMBUS_SHARED_UPGRADE_BOOT)
                return true;
            return ResetToBootCode();
        }

        /// <summary>
        /// Returns true right away if CurFwInfo already says BootCode. Otherwise it makes up to 20
        /// attempts of about 250 to 500 ms each. Success needs FindTheHid followed by the detected
        /// flag being set and CurFwInfo reporting BootCode.
        /// </summary>
        public bool ResetToBootCode()
        {
            bool res = true;
            if (CurFwInfo.AppType != SkAppType.BootCode)
            {
                Common.DisplayResultNextLine("Reset the Device to Boot Mode.");
                res = false;
                for (int i = 0; i < 20; i++)
                {
                    Common.DisplayResultSameLine(".");
                    if (myDeviceDetected)
                    {
                        this.CmdFwuInit();//This is used to let the device in the boot mode.
                        System.Threading.Thread.Sleep(250);
                    }
                    System.Threading.Thread.Sleep(250);
                    this.FindTheHid(true);
                    if (myDeviceDetected && CurFwInfo.AppType == SkAppType.BootCode)
                    {
                        res = true;
                        break;
                    }
                }
            }
            return res;
        }

        /// <summary>
        /// From boot code, the checksum and signature steps must finish before the reset, and any
        /// failure there returns false without resetting. The reset loop then accepts either
        /// AppCode or UpgradeCode as the result.
        /// </summary>
        public bool ResetToAppCode(bool isSetChecksum = false)
        {
            bool res = true;

            if (CurFwInfo.AppType == SkAppType.BootCode)
            {
                res = this.CmdFwu_EnableWrite();
                if (!res || ResponseBuffer[0] != 0)
                {
                    Common.DisplayResultNextLine("Enable write Failed.");
                    return false;
                }
                //Calculate checksum.
                if (isSetChecksum)
                {
                    res = this.CmdFwuCalculateChecksum(SkAreaID.SETTING_AREA_ID);
                    if (!res)
                    {
                        Common.DisplayResultNextLine("Calculate Setting Checksum Failed.");
                        return false;
                    }
                    res = this.CmdFwuCalculateChecksum(SkAreaID.APP_AREA_ID);
                    if (!res)
                    {
                        Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
                        return false;
                    }

                    //set signature
                    res = this.CmdFwuDone(true);
                }
                else
                {
                    res = this.CmdFwuCalculateChecksum(SkAreaID.SETTING_AREA_ID);
                    if (!res)
                    {
                        Common.DisplayResultNextLine("Calculate Setting Checksum Failed.");
                        return false;
                    }
                    // A VerificationStatus of 0 after a checksum call counts as a mismatch and
                    // stops the sequence before any signature is written.
                    if (CurResponse.VerificationStatus == 0)
                    {
                        Common.DisplayResultNextLine("Setting checksum verification failed.");
                        return false;
                    }
                    res = this.CmdFwuCalculateChecksum(SkAreaID.APP_AREA_ID);
                    if (!res)
                    {
                        Common.DisplayResultNextLine("Calculate AppCode Checksum Failed.");
                        return false;
                    }
                    if (CurResponse.VerificationStatus == 0)
                    {
                        Common.DisplayResultNextLine("AppCode Checksum verification failed.");
                        return false;
                    }
                    //set signature
                    res = this.CmdFwuDone(false);
                }
                if (!res)
                {
                    Common.DisplayResultNextLine("Setting signature failed.");
                    return false;
                }
            }
            Common.DisplayResultNextLine("Reset the Device.");
            res = false;
            for (int i = 0; i < 20; i++)
            {
                Common.DisplayResultSameLine(".");
                // A failed CmdReset waits 250 ms and retries without searching. If the device is
                // not detected, the loop skips the reset and only searches again.
                if (myDeviceDetected)
                {
                    res = this.CmdReset(SkResetTo.PowerOnReset);
                    if (!res)
                    {
                        System.Threading.Thread.Sleep(250);
                        continue;
                    }
                }
                System.Threading.Thread.Sleep(250);
                this.FindTheHid(true);
                if (myDeviceDetected && (CurFwInfo.AppType == SkAppType.AppCode || CurFwInfo.AppType == SkAppType.UpgradeCode))
                {
                    res = true;
                    break;
                }
            }
            return res;
        }
        #endregion

        #region Common function
        public string DeviceInfoToString()
        {
            // Version holds a decimal integer shown with two implied decimals, so 123 prints as
            // 1.23. PartNumber prints in hex.
            string ret = "PartNo = " + CurFwInfo.PartNumber.ToString("X") + ", Version = " + (CurFwInfo.Version / 100f).ToString("F") + ", Revision = " + CurFwInfo.Revision.ToString("D");
            switch (CurFwInfo.AppType)
            {
                case SkAppType.BootCode:
                    ret += ", AppType = BootCode";
                    break;
                case SkAppType.AppCode:
                    ret += ", AppType = AppCode";
                    break;
                default:
                    ret += ", AppType = UpgradeCode";
                    break;
            }
            return ret;
        }

        public string DeviceAppCodeInfoToString()
        {
            string ret = "PartNo = " + MyCodeInfo.AppFwInfo.PartNumber.ToString("X") + ", Version = " + (MyCodeInfo.AppFwInfo.Version / 100f).ToString("F") + ", Revision = " + MyCodeInfo.AppFwInfo.Revision.ToString("D");
            ret += ", AppType = AppCode";
            return ret;
        }

        /// <summary>
        /// Treats each nibble as one decimal digit, so 0x0123 gives 0*1000 + 1*100 + 2*10 + 3 =
        /// 123. Nibbles above 9 are not rejected.
        /// </summary>
        public static int BcdToInt(UInt16 bcd)
        {
            return ((bcd & 0xF000) >> 12) * 1000 + ((bcd & 0x0F00) >> 8) * 100 + ((bcd & 0x00F0) >> 4) * 10 + (bcd & 0x000F);
        }

        /// <summary>
        /// The part number is little-endian in response bytes 1 and 2. Bytes 0x10 and 0x52 give
        /// 0x5210.
        /// </summary>
        public bool GetDeviceInfo()
        {
            bool res = CmdGetDeviceInfo();
            if (res)
            {
                //check device partNo valid
                CurFwInfo.PartNumber = (UInt16)(ResponseBuffer[2] * 256 + ResponseBuffer[1]);
                // Values below 0x1000 are rejected. PartNumber has already been overwritten at
                // that point, but Version, Revision and AppType keep their old values.
                if (CurFwInfo.PartNumber < 0x1000)
                {
                    return false;
                }
                // 0x52xx parts report a BCD version in bytes 3 and 4, a revision in byte 5 and the
                // mode in bits 0 and 7 of byte 6. With 0x00 the part is AppCode, with 0x01
                // BootCode, and with 0x80 or 0x81 UpgradeCode.
                if (ResponseBuffer[2] == 0x52) //PartNo=0x52xx
                {
                    CurFwInfo.Version = BcdToInt((UInt16)(ResponseBuffer[4] * 256 + ResponseBuffer[3]));
                    CurFwInfo.Revision = ResponseBuffer[5];
                    switch (ResponseBuffer[6] & 0x81)
                    {
                        case 0x00:
                            CurFwInfo.AppType = SkAppType.AppCode;
                            break;
                        case 0x01:
                            CurFwInfo.AppType = SkAppType.BootCode;
                            break;
                        default:
                            CurFwInfo.AppType = SkAppType.UpgradeCode;
                            break;
                    }
                }
                else
                {
                    // Other parts report a raw version byte and revision byte and are always taken
                    // as AppCode.
                    CurFwInfo.Version = ResponseBuffer[3];
                    CurFwInfo.Revision = ResponseBuffer[4];
                    CurFwInfo.AppType = SkAppType.AppCode;
                }

                // The decoded info is also stored under the slot for its mode.
                // DeviceAppCodeInfoToString reads the AppCode slot, not CurFwInfo.
                if (CurFwInfo.AppType == SkAppType.BootCode)
                    MyCodeInfo.BootFwInfo = CurFwInfo;
                else if (CurFwInfo.AppType == SkAppType.AppCode)
                    MyCodeInfo.AppFwInfo = CurFwInfo;
                else
                    MyCodeInfo.UpgradeFwInfo = CurFwInfo;
            }
            return res;
        }
        #endregion
    }
}
