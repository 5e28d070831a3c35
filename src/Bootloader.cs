/*
 * Moves firmware images between files and a HID keyboard controller: it loads, flashes, reads
 * back, verifies and saves three regions, which are the application code, manufacturer data and
 * key matrix data. Two structs describe the flash layout in word addresses, and Bootloader doubles
 * those to byte offsets for Commander's Read and Write. Call SetFiles first, then Load, which
 * Program and Verify can also trigger. Program writes code, then mfr data, then matrix data, and
 * then runs Verify. Read fills the Read* buffers that Verify and Save consume. Commander holds the
 * connection state and the layout info that all these steps share.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace GenericHid
{
    /// <summary>
    /// Ps2 has no explicit value, so it takes 0x22, one past VenUsb. FindDevice treats a device
    /// that reports APC (0x51) as one it cannot upgrade.
    /// </summary>
    enum ProtocolType { HidUsb = 1, StdUsb = 0x11, VenUsb = 0x21, Ps2, APC = 0x51 };

    /// <summary>
    /// Describes the boot-code view of flash in word addresses. The derived properties compute end
    /// addresses and sizes from the start addresses and FwPartNo, and Bootloader multiplies them by
    /// 2 to get byte counts and byte addresses.
    /// </summary>
    struct Sk52BootCodeInfo
    {
        public ushort FwPartNo;
        public ushort FwVersion;
        public byte FwRevision;
        public byte FwAppType;
        public ushort MfrFlashStartAddr;
        public ushort AppFlashStartAddr;
        public ushort FlashPageWSize;

        /// <summary>
        /// After Clear, every field is zero, so AppFlashSize becomes 0x1FFF - 0 + 1 = 8192 and
        /// MfrFlashEndAddr falls to the AppFlashStartAddr - 1 branch.
        /// </summary>
        public void Clear()
        {
            FwPartNo = 0;
            FwVersion = 0;
            FwRevision = 0;
            FwAppType = 0;
            AppFlashStartAddr = 0;
            FlashPageWSize = 0;
            MfrFlashStartAddr = 0;
        }

        /// <summary>
        /// Fills in one fixed layout and leaves FwAppType as it was. With these values AppFlashSize
        /// is 0x1FFF - 896 + 1 = 7296 words, or 14592 bytes, and the mfr region runs from 2048 to
        /// 2063, which is 16 words.
        /// </summary>
        public void Sk5291_V100_Settings()
        {
            FwPartNo = 21137;
            FwVersion = 0;
            FwRevision = 0;
            MfrFlashStartAddr = 2048;
            AppFlashStartAddr = 896;
            FlashPageWSize = 32;
        }

        
        /// <summary>
        /// Word index inside the application image. Verify skips its two bytes when comparing code:
        /// 2 skips bytes 4 and 5, and 6 skips bytes 12 and 13.
        /// </summary>
        public int AppChecksumAddr
        {
            get
            {
                if (FwPartNo == 21137) //21137 is SK5291;32658 is 7FB2 SK6252
                    return (0x0002);
                else
                    return (0x0006);
            }
        }
        /// <summary>
        /// The end address is the same for every part number. The sizes below count it inclusively.
        /// </summary>
        public int AppFlashEndAddr
        {
            get
            {
                return 0x1FFF;
            }
        }
        /// <summary>
        /// Inclusive count, hence the +1. Program requires a code file of exactly twice this many
        /// bytes.
        /// </summary>
        public int AppFlashSize 
        {
            get
            {
                return (AppFlashEndAddr - AppFlashStartAddr + 1);
            }
        }

        /// <summary>
        /// For the matching part number the region is 16 words from MfrFlashStartAddr, so 2048 +
        /// 0x10 - 1 = 2063. For any other part it ends one word below the application area.
        /// </summary>
        public int MfrFlashEndAddr
        {
            get
            {
                if (FwPartNo == 21137)  //21137 is SK5291;32658 is 7FB2 SK6252
                {
                    return MfrFlashStartAddr + 0x10 - 1;
                }
                else
                    return (AppFlashStartAddr - 1);
            }
        }
        /// <summary>
        /// With the matching settings this is 2063 - 2048 + 1 = 16 words, so Program expects a
        /// 32-byte mfr file and Read reads 32 bytes.
        /// </summary>
        public int MfrFlashSize
        {
            get
            {
                return (MfrFlashEndAddr - MfrFlashStartAddr + 1);
            }
        }
    }

    /// <summary>
    /// Describes the application-code view of flash, including the db block inside application
    /// flash that holds matrix data. The *Index properties give word offsets relative to the
    /// application start or the db block start, and Bootloader doubles them to index into byte
    /// buffers.
    /// </summary>
    struct Sk52AppCodeInfo
    {
        public ushort FwPartNo;
        public ushort FwVersion;
        public byte FwRevision;
        public byte FwAppType;
        public ushort AppFlashChecksum;
        public ushort AppSignatureWord;
        public ushort MfrFlashStartAddr;
        public ushort AppFlashStartAddr;
        public ushort FlashPageWSize;
        public ushort DbFlashBlockStartAddr;
        public ushort DbFlashBlockEndAddr;

        /// <summary>
        /// AppFlashChecksum and AppSignatureWord are left unchanged by Clear.
        /// </summary>
        public void Clear()
        {
            FwPartNo = 0;
            FwVersion = 0;
            FwRevision = 0;
            FwAppType = 0;
            AppFlashStartAddr = 0;
            FlashPageWSize = 0;
            DbFlashBlockStartAddr = 0;
            DbFlashBlockEndAddr = 0;
            MfrFlashStartAddr = 0;
        }

        /// <summary>
        /// Places the db block at words 0x800 to 3327 and sets the mfr region to start at the db
        /// block start. For the matching part number, the 16 mfr words therefore sit on the first
        /// 16 words of the db block.
        /// </summary>
        public void Sk5220_V103_Settings()
        {
            FwPartNo = 21024;   //21024 is SK5220 0x5220;27794 is 0x6C92 SK5221
            FwVersion = 0;
            FwRevision = 0;
            FwAppType = 0;
            AppFlashStartAddr = 896;
            FlashPageWSize = 32;
            DbFlashBlockStartAddr = 0x800;
            // The sum is computed as int and cast back. 2048 + 1280 - 1 = 3327 fits in a ushort.
            DbFlashBlockEndAddr = (ushort)(DbFlashBlockStartAddr + 1280 - 1); //SK5220 has a maximum matrix program size of 1280 program words. 
            MfrFlashStartAddr = DbFlashBlockStartAddr;
        }

        public int AppFlashEndAddr
        {
            get
            {
                return 0x1FFF;
            }
        }
        public int AppFlashSize
        {
            get
            {
                return (AppFlashEndAddr - AppFlashStartAddr + 1);
            }
        }

        /// <summary>
        /// Uses the same rule as the boot-code struct: 2048 + 0x10 - 1 = 2063 for the matching part
        /// number.
        /// </summary>
        public int MfrFlashEndAddr
        {
            get
            {
                if (FwPartNo == 21024)  //21024 a is SK5220 0x5220;27794 is 0x6C92 SK5221
                {
                    return MfrFlashStartAddr + 0x10 - 1;
                }
                else
                    return (AppFlashStartAddr - 1);
            }
        }
        /// <summary>
        /// Word offset of the mfr region inside the db block. It is 0 with the settings above
        /// because both start at 0x800.
        /// </summary>
        public int MfrInDbFlashBlockStartIndex
        {
            get
            {
                return (MfrFlashStartAddr - DbFlashBlockStartAddr);
            }
        }
        /// <summary>
        /// 2063 - 2048 = 15, the last mfr word inside the db block.
        /// </summary>
        public int MfrInDbFlashBlockEndIndex
        {
            get
            {
                return (MfrFlashEndAddr - DbFlashBlockStartAddr);
            }
        }
        public int MfrFlashSize
        {
            get
            {
                return (MfrFlashEndAddr - MfrFlashStartAddr + 1);
            }
        }

        /// <summary>
        /// 2048 - 896 = 1152 words. Read and Verify double it to byte offset 2304 in the code
        /// image, where the matrix block begins.
        /// </summary>
        public int DbFlashBlockInAppStartIndex
        {
            get
            {
                return (DbFlashBlockStartAddr - AppFlashStartAddr);
            }
        }
        /// <summary>
        /// 3327 - 896 = 2431. Verify turns it into the exclusive byte bound (2431 + 1) * 2 = 4864.
        /// </summary>
        public int DbFlashBlockInAppEndIndex
        {
            get
            {
                return (DbFlashBlockEndAddr - AppFlashStartAddr);
            }
        }
        /// <summary>
        /// 3327 - 2048 + 1 = 1280 words, so Program requires a matrix file of exactly 2560 bytes.
        /// </summary>
        public int DbFlashBlockSize // db in flash for storing key matrix information; size specified in words
        {
            get
            {
                return (DbFlashBlockEndAddr - DbFlashBlockStartAddr + 1);
            }
        }
    }

    /// <summary>
    /// Loaded* fields hold file contents and Read* fields hold device contents. Each *Size is a
    /// byte count, and each *Checksum comes from CalculateChecksum over that many bytes.
    /// </summary>
    class Bootloader
    {
        public string CodeFileName;
        public string CodeFilePassword;
        public string MatrixDataFileName;
        public string MfrDataFileName;
        /// <summary>
        /// Load replaces this array with the decrypted image, so afterwards its length equals
        /// LoadedCodeSize rather than 64 KiB.
        /// </summary>
        public byte[] LoadedCodeBuffer = new byte[64 * 1024]; // HC2 data memory 64K
        /// <summary>
        /// The mfr and matrix buffers keep their 64 KiB size, so in Load a file longer than 65536
        /// bytes makes CopyTo throw.
        /// </summary>
        public byte[] LoadedMfrDataBuffer = new byte[64 * 1024]; // HC2 data memory 64K
        public byte[] LoadedMatrixDataBuffer = new byte[64 * 1024]; // HC2 data memory 64K
        public long LoadedCodeSize;
        public long LoadedCodeChecksum;
        public long LoadedMfrDataSize;
        public long LoadedMfrDataChecksum;
        public long LoadedMatrixDataSize;
        public long LoadedMatrixDataChecksum;
        /// <summary>
        /// Only Read fills these buffers. Verify and Save read them, so Read must run before Save.
        /// </summary>
        public byte[] ReadCodeBuffer = new byte[64 * 1024]; // HC2 data memory 64K
        public byte[] ReadMfrDataBuffer = new byte[64 * 1024]; // HC2 data memory 64K
        public byte[] ReadMatrixDataBuffer = new byte[64 * 1024]; // HC2 data memory 64K
        public long ReadCodeSize;
        public long ReadCodeChecksum;
        public long ReadMfrDataSize;
        public long ReadMfrDataChecksum;
        public long ReadMatrixDataSize;
        public long ReadMatrixDataChecksum;

        public byte[] LoadedCombinedDataBuffer= new byte[64 * 1024]; // HC2 data memory 64K
        public long LoadedCombinedDataSize;
        public long LoadedCombinedDataChecksum;

        /// <summary>
        /// Counts Program calls that passed the empty-buffer check, counted before any device
        /// write. Only the constructor resets it.
        /// </summary>
        public int ProgramCounter;

        /// <summary>
        /// The one Commander instance is used for discovery, boot and app mode switches, and flash
        /// access. Its Sk52BootCodeInfo and Sk52AppCodeInfo supply every address and size used
        /// here.
        /// </summary>
        public Commander Commander = new Commander();

        public Bootloader()
        {
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);
            LoadedCodeSize = 0;
            LoadedMfrDataSize = 0;
            LoadedMatrixDataSize = 0;
            ProgramCounter = 0;
        }

        /// <summary>
        /// Only records and prints the names; no file is opened until Load. Trim is called on three
        /// names, so those must not be null. It always returns true.
        /// </summary>
        public bool SetFiles(string codeFileName, string codeFilePassword,  string mfrDataFileName, string matrixDataFileName)
        {
            bool bCheck=true;
            if (codeFileName.Trim() == "")
                Common.DisplayResultNextLine("Set Code File: N/A");
            else
                Common.DisplayResultNextLine("Set Code File: " + codeFileName);
            if (mfrDataFileName.Trim() == "")
                Common.DisplayResultNextLine("Set Manufacturer Data File: N/A");
            else
                Common.DisplayResultNextLine("Set Manufacturer Data File: " + mfrDataFileName);
            if (matrixDataFileName.Trim() == "")
                Common.DisplayResultNextLine("Set Matrix Data File: N/A");
            else
                Common.DisplayResultNextLine("Set Matrix Data File: " + matrixDataFileName);

            CodeFileName = codeFileName;
            CodeFilePassword = codeFilePassword;
            MfrDataFileName = mfrDataFileName;
            MatrixDataFileName = matrixDataFileName;
            return bCheck;
        }

        /// <summary>
        /// Runs discovery. If a device is found but reports the APC protocol, myDeviceDetected is
        /// cleared, so every later operation treats the device as missing.
        /// </summary>
        public bool FindDevice()
        {
            Commander.FindTheHid(false); 
            if (Commander.myDeviceDetected && Commander.Protocol == (int)ProtocolType.APC)
            {
                Common.DisplayResultNextLine("SK51xx Device doesn't support code upgrade!");
                Commander.myDeviceDetected = false;
            }

            return (Commander.myDeviceDetected);
        }

        /// <summary>
        /// Resets all loaded state, then loads each file whose name is not empty. If decryption
        /// fails it returns false at once, and the mfr and matrix buffers stay cleared.
        /// </summary>
        public bool Load()
        {
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);
            LoadedCodeSize = 0;
            LoadedCodeChecksum = 0;
            LoadedMfrDataSize = 0;
            LoadedMfrDataChecksum = 0;
            LoadedMatrixDataSize = 0;
            LoadedMatrixDataChecksum = 0;

            Common.DisplayResultNextLine("Load Files: ");
            if (CodeFileName == "")
            {
                Common.DisplayResultNextLine("Code File: not set");
                LoadedCodeSize = 0;
                LoadedCodeChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Code File: " + CodeFileName);
                // The whole file is read with one ReadBytes call. Its length is cast to int.
                FileStream fs = File.OpenRead(CodeFileName);
                BinaryReader br = new BinaryReader(fs);
                byte[] codedata = new byte[fs.Length];
                br.ReadBytes((int)fs.Length).CopyTo(codedata, 0);
                fs.Close();
                try
                {
                    // Any exception from decryption is reported as a wrong password or wrong file
                    // and ends Load with false.
                    LoadedCodeBuffer = EncDec.Decrypt(codedata, CodeFilePassword);
                    LoadedCodeSize = LoadedCodeBuffer.Length;
                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    Common.DisplayResultNextLine("Load code file suscessfully: Size = " + LoadedCodeSize.ToString() + " Checksum = 0x" + LoadedCodeChecksum.ToString("X"));
                }
                catch { Common.DisplayResultNextLine("Load code file failed: wrong password or wrong code file."); return false; }
            }
            if (MfrDataFileName == "")
            {
                Common.DisplayResultNextLine("Manufacturer File: not set");
                LoadedMfrDataSize = 0;
                LoadedMfrDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Manufacturer File: " + MfrDataFileName);
                FileStream fs = File.OpenRead(MfrDataFileName);
                BinaryReader br = new BinaryReader(fs);
                // Bytes past the file length stay zero because of the clearing above. Only the
                // first LoadedMfrDataSize bytes are used later.
                br.ReadBytes((int)fs.Length).CopyTo(LoadedMfrDataBuffer, 0);
                LoadedMfrDataSize = (int)fs.Length;
                fs.Close();
                LoadedMfrDataChecksum = CalculateChecksum(LoadedMfrDataBuffer, LoadedMfrDataSize);
                Common.DisplayResultNextLine("Load Mfr data file suscessfully: Size = " + LoadedMfrDataSize.ToString() + " Checksum = 0x" + LoadedMfrDataChecksum.ToString("X"));
            }

            if (MatrixDataFileName == "")
            {
                Common.DisplayResultNextLine("Matrix Data File: not set");
                LoadedMatrixDataSize = 0;
                LoadedMatrixDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Matrix Data File: " + MatrixDataFileName);
                FileStream fs = File.OpenRead(MatrixDataFileName);
                BinaryReader br = new BinaryReader(fs);
                br.ReadBytes((int)fs.Length).CopyTo(LoadedMatrixDataBuffer, 0);
                LoadedMatrixDataSize = (int)fs.Length;
                fs.Close();
                LoadedMatrixDataChecksum = CalculateChecksum(LoadedMatrixDataBuffer, LoadedMatrixDataSize);
                Common.DisplayResultNextLine("Load matrix data file suscessfully: Size = " + LoadedMatrixDataSize.ToString() + " Checksum = 0x" + LoadedMatrixDataChecksum.ToString("X"));
            }

            bool bCheck = false;
            // True if any region has bytes. A zero-length file counts as not loaded.
            if ((LoadedCodeSize != 0)|| LoadedMfrDataSize != 0||(LoadedMatrixDataSize != 0))
                bCheck = true;
            return bCheck;
        }

        /// <summary>
        /// Writes code, then mfr data, then matrix data, with each step skipped if its file name is
        /// empty. It then verifies and restarts the application only when verification passes.
        /// </summary>
        public bool Program(bool reload)
        {
            // This call connects only if no device is known yet. If it returns false, the device
            // is still missing.
            if(!Commander.myDeviceDetected && !FindDevice())
                return false;

            if (Commander.myDeviceDetected)
            {
                bool bCheck;
                // Without reload, the buffers from an earlier Load are written as they are.
                if (reload)
                {
                    bCheck = Load();
                    if (!bCheck) return false;
                }

                if(LoadedCodeSize == 0 &&LoadedMfrDataSize ==0 && LoadedMatrixDataSize==0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute program action.");
                    return false;
                }
                ProgramCounter++;

                // The device is switched to boot code before any size check or write.
                Commander.ResetToBootCodeIfNeeded();

                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and programming will not be executed.");
                }
                else
                {
                    // The size must match exactly: 7296 words * 2 = 14592 bytes for the SK5291
                    // settings. A mismatch sends the device back to app code and stops.
                    if (LoadedCodeSize != (Commander.Sk52BootCodeInfo.AppFlashSize) * 2)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize.ToString() + " vs Target Size = " + ((Commander.Sk52BootCodeInfo.AppFlashSize) * 2).ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }

                    // Word address to byte address: 896 * 2 = 1792 with those settings.
                    bCheck = Commander.Write(Commander.Sk52BootCodeInfo.AppFlashStartAddr * 2, LoadedCodeSize, LoadedCodeBuffer, 0);
                    if (bCheck)
                        Common.DisplayResultNextLine("Code file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Code file was programmed with failure.");
                        return false;
                    }
                }

                if (MfrDataFileName == "")
                {
                    Common.DisplayResultNextLine("Mfr Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    // With the SK5291 settings this must be 16 * 2 = 32 bytes, written at byte
                    // address 2048 * 2 = 4096.
                    if (LoadedMfrDataSize != (Commander.Sk52BootCodeInfo.MfrFlashSize) * 2)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs Target Size = " + ((Commander.Sk52BootCodeInfo.MfrFlashSize) * 2).ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    bCheck = Commander.Write(Commander.Sk52BootCodeInfo.MfrFlashStartAddr * 2, LoadedMfrDataSize, LoadedMfrDataBuffer, 0);
                    if (bCheck)
                        Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                }

                // The Sk52AppCodeInfo values used below, DbFlashBlockSize and
                // DbFlashBlockStartAddr, are read only after this call. Verify, called below, also
                // uses them.
                Commander.Sk52GetFlashOpInfo();  // get info for matrix programming

                if (MatrixDataFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    // With the SK5220 settings this is 1280 * 2 = 2560 bytes, written at byte
                    // address 0x800 * 2 = 4096.
                    if (LoadedMatrixDataSize != (Commander.Sk52AppCodeInfo.DbFlashBlockSize) * 2)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize.ToString() + " vs Target Size = " + ((Commander.Sk52AppCodeInfo.DbFlashBlockSize) * 2).ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    bCheck = Commander.Write(Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, LoadedMatrixDataSize, LoadedMatrixDataBuffer, 0);
                    if (bCheck)
                        Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                }
                // Passing bFind false keeps Verify from resetting the device. Only a pass leads to
                // ResetToAppCode(true), whose failure also makes Program return false.
                if (Verify(false,false))
                {
                    Common.DisplayResultNextLine("Verification passed.");
                    if (!Commander.ResetToAppCode(true))
                    {
                        Common.DisplayResultNextLine("Reset to AppCode failed.");
                        return false;
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Verification failed");
                    Commander.ResetToAppCode(false);
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads the device back and compares each region that has a file set against the loaded
        /// buffers. It keeps going after a mismatch so every region is reported, and returns false
        /// if any check failed.
        /// </summary>
        public bool Verify(bool bFind, bool reload)
        {
            bool bCheck = true;
            // If no device is found, bCheck keeps FindDevice's false, the block below is skipped,
            // and false is returned.
            if (!Commander.myDeviceDetected)
                bCheck = FindDevice();

            if (Commander.myDeviceDetected)
            {
                if (reload)
                {
                    bCheck = Load();
                    if (!bCheck) return false;
                }

                if (LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute verication action.");
                    return false;
                }
                Commander.ResetToBootCodeIfNeeded();
                // With code loaded, Read takes the whole application image and cuts the matrix
                // block out of it. Otherwise only the matrix block and mfr region are read. A
                // false from Read stays in bCheck, because the checks below can only set it to
                // false.
                if (LoadedCodeSize == 0)//No code files selected
                    bCheck = Read(bFind, false);
                else
                    bCheck = Read(bFind, true);
                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and verification will not be executed.");
                }
                else
                {
                    if (LoadedCodeSize != ReadCodeSize)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize.ToString() + " vs TargetBufferSize = " + ReadCodeSize.ToString());
                        bCheck = false;
                    }
                    else
                    {
                        // Compares byte by byte. Db block bytes are skipped here because the
                        // matrix section below compares them: that is [2304, 4864) with the layout
                        // above. The two application checksum bytes are skipped as well. The
                        // message gives the byte offset of the first mismatch and checksums of the
                        // whole buffers.
                        for (long i = 0; i < LoadedCodeSize; i++)
                        {
                            if ((i >= (Commander.Sk52AppCodeInfo.DbFlashBlockInAppStartIndex) * 2) && ((i < (Commander.Sk52AppCodeInfo.DbFlashBlockInAppEndIndex + 1) * 2)) //Check data
                                || (i == (Commander.Sk52BootCodeInfo.AppChecksumAddr) * 2 || i == ((Commander.Sk52BootCodeInfo.AppChecksumAddr) * 2 + 1))) //Check AppChecksum
                                continue;
                            else if (LoadedCodeBuffer[i] != ReadCodeBuffer[i])
                            {
                                Common.DisplayResultNextLine("Code File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedCodeChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadCodeChecksum.ToString("X"));
                                bCheck = false;
                                break;
                            }
                        }
                    }
                }

                // With no matrix file, the block read back is compared with the matrix region
                // embedded in the loaded code image, starting 2304 bytes in for the layout above;
                // with no code file either, it is not verified.
                if (MatrixDataFileName == "" && CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and verification will not be executed.");
                }
                else if (MatrixDataFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and verification will be executed on default matrix data in code file.");
                    // When code was loaded, Read copied ReadMatrixDataBuffer out of ReadCodeBuffer
                    // at the same offset, so this compares two views of the same 2560 bytes.
                    for (long i = 0; i < (Commander.Sk52AppCodeInfo.DbFlashBlockSize) * 2; i++)
                        if (LoadedCodeBuffer[Commander.Sk52AppCodeInfo.DbFlashBlockInAppStartIndex*2 + i] != ReadMatrixDataBuffer[i])
                        {
                            Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMatrixDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMatrixDataChecksum.ToString("X"));
                            bCheck = false;
                            break;
                        }
                }
                else
                {
                    // Read always sets ReadMatrixDataSize to DbFlashBlockSize * 2. A matrix file
                    // of any other length fails here.
                    if (LoadedMatrixDataSize != ReadMatrixDataSize)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize.ToString() + " vs TargetBufferSize = " + ReadMatrixDataSize.ToString());
                        bCheck = false;
                    }
                    else
                    {
                        for (long i = 0; i < LoadedMatrixDataSize; i++)
                        {
                            if (LoadedMatrixDataBuffer[i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMatrixDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMatrixDataChecksum.ToString("X"));
                                bCheck = false;
                                break;
                            }
                        }
                    }
                }

                if (MfrDataFileName == "")
                {
                    Common.DisplayResultNextLine("Mfr Data File: File is not set and verification will not be executed.");
                }
                else
                {
                    // Read always reads the mfr region, 32 bytes with the SK5291 settings,
                    // whatever readCode is.
                    if (LoadedMfrDataSize != ReadMfrDataSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs TargetBufferSize = " + ReadMfrDataSize.ToString());
                        bCheck = false;
                    }
                    else
                    {
                        for (long i = 0; i < LoadedMfrDataSize; i++)
                        {
                            if (LoadedMfrDataBuffer[i] != ReadMfrDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Mfr Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMfrDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMfrDataChecksum.ToString("X"));
                                bCheck = false;
                                break;
                            }
                        }
                    }
                }

                // The device goes back to app code only when bFind is set and Commander.AppType is
                // 1. Otherwise it stays in whatever mode the reads left it in.
                if (bFind)
                {
                    if(Commander.AppType ==1)
                    Commander.ResetToAppCode(false);
                }
            }
            return bCheck;
        }

        /// <summary>
        /// Reads the device regions into the Read* buffers and reports each size and checksum. It
        /// returns false if a device read fails, leaving later regions at zero.
        /// </summary>
        public bool Read(bool bFind, bool readCode)//if readCode is false, than only matrix data is rad; 
        {
            // Clearing first means that after an early return every region not yet read has size 0
            // and a zeroed buffer.
            Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
            Array.Clear(ReadMfrDataBuffer, 0, ReadMfrDataBuffer.Length);
            Array.Clear(ReadMatrixDataBuffer, 0, ReadMatrixDataBuffer.Length);
            ReadCodeSize = 0;
            ReadCodeChecksum = 0;
            ReadMfrDataSize = 0;
            ReadMfrDataChecksum = 0;
            ReadMatrixDataSize = 0;
            ReadMatrixDataChecksum = 0;

            if (!Commander.myDeviceDetected && !FindDevice())
                return false;

            if (Commander.myDeviceDetected)
            {
                Commander.ResetToBootCodeIfNeeded();
                if (readCode)
                {
                    //Read full code Program To Temp Buffer
                    ReadCodeSize = (Commander.Sk52BootCodeInfo.AppFlashSize) * 2;
                    // Reads 14592 bytes from byte address 1792 with the SK5291 settings.
                    bool bCheck = Commander.Read(Commander.Sk52BootCodeInfo.AppFlashStartAddr * 2, ReadCodeSize, ReadCodeBuffer, 0);
                    if (!bCheck) { return (bCheck); }
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize.ToString() + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"));
                }
                else
                {
                    ReadCodeSize = 0;
                    ReadCodeChecksum = 0;
                    Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
                }

                if (readCode)
                {
                    //Read matrx data from Code Buffer
                    ReadMatrixDataSize = (Commander.Sk52AppCodeInfo.DbFlashBlockSize) * 2;
                    // Copies 2560 bytes from offset 2304 of the image just read, so the matrix
                    // block needs no second device read.
                    Array.Copy(ReadCodeBuffer, (Commander.Sk52AppCodeInfo.DbFlashBlockInAppStartIndex) * 2, ReadMatrixDataBuffer, 0, ReadMatrixDataSize);
                }
                else
                {
                    ReadMatrixDataSize = (Commander.Sk52AppCodeInfo.DbFlashBlockSize) * 2;
                    // Reads the db block directly from byte address 0x800 * 2 = 4096.
                    bool bCheck = Commander.Read(Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, ReadMatrixDataSize, ReadMatrixDataBuffer, 0);
                    if (!bCheck) { return (bCheck); }
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize.ToString() + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"));

                }
                
                ReadMatrixDataChecksum = CalculateChecksum(ReadMatrixDataBuffer, ReadMatrixDataSize);
                Common.DisplayResultNextLine("Read matrix data file: Size = " + ReadMatrixDataSize.ToString() + ", Checksum = 0x" + ReadMatrixDataChecksum.ToString("X"));

                //Read Mfr Data To Temp Buffer
                ReadMfrDataSize = (Commander.Sk52BootCodeInfo.MfrFlashSize) * 2;
                // The mfr region is read in both cases.
                bool bBCheck = Commander.Read(Commander.Sk52BootCodeInfo.MfrFlashStartAddr * 2, ReadMfrDataSize, ReadMfrDataBuffer, 0);
                if (!bBCheck) { return (bBCheck); }
                ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize.ToString() + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"));


                // Uses the same conditional return to app code as Verify.
                if (bFind)
                {
                    if (Commander.AppType == 1)
                    {
                        Commander.ResetToAppCode(false);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Writes the Read* buffers to files, so Read must have run. The code file is written only
        /// when a name is given and is encrypted with the password first. Always returns true.
        /// </summary>
        public bool Save(String codeFileName, String password, String mfrDataFileName, String matrixDataFileName)
        {
            FileStream fs;
            BinaryWriter bw;
            if (!String.IsNullOrEmpty(codeFileName))
            {
                fs = File.Create(codeFileName);
                bw = new BinaryWriter(fs);
                // With ReadCodeSize 0 this is an empty array that is passed to Encrypt.
                byte[] data1 = new byte[ReadCodeSize];
                Buffer.BlockCopy(ReadCodeBuffer, 0, data1, 0, (int)ReadCodeSize);
                data1 = EncDec.Encrypt(data1, password);
                bw.Write(data1);
                fs.Close();
                Common.DisplayResultNextLine("Save code to file: " + codeFileName);
            }

            // The mfr and matrix files are always created, and any existing file is overwritten.
            // File.Create throws on a null or empty name.
            fs = File.Create(mfrDataFileName);
            bw = new BinaryWriter(fs);
            bw.Write(ReadMfrDataBuffer, 0, (int)ReadMfrDataSize);
            fs.Close();
            Common.DisplayResultNextLine("Save mfr data to file: " + mfrDataFileName);

            fs = File.Create(matrixDataFileName);
            bw = new BinaryWriter(fs);
            bw.Write(ReadMatrixDataBuffer, 0, (int)ReadMatrixDataSize);
            fs.Close();
            Common.DisplayResultNextLine("Save matrix data to file: " + matrixDataFileName);

            return true;
        }

        /// <summary>
        /// Plain sum of unsigned bytes into a long, with no wrap: {0xFF, 0x01} gives 0x100, and
        /// 14592 bytes of 0xFF give 3,720,960. dataSize must not exceed the buffer length, or
        /// indexing throws.
        /// </summary>
        public long CalculateChecksum(byte[] dataBuffer, long dataSize)
        {
            long sum = 0;
            for (int i = 0; i < dataSize; i++)
            {
                sum = sum + dataBuffer[i];
            }
            return sum;
        }

        /// <summary>
        /// Uses the same test as the end of Load. It reflects the last Load, not the names given to
        /// SetFiles.
        /// </summary>
        public bool AreFilesSelected()
        {
            bool bCheck = false;
            if ((LoadedCodeSize != 0) || LoadedMfrDataSize != 0 || (LoadedMatrixDataSize != 0))
                bCheck = true;
            return bCheck;           
        }

    }
}
