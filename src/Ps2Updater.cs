/*
 * Moves firmware images between files on disk and a device reached through one shared
 * Ps2Commander. Load fills the Loaded* buffers from the code and manufacturer files named by
 * SetFiles. Program writes those buffers to the flash regions the device reports in
 * Commander.AppInfo and then calls Verify. Read and Save copy the device's regions into the Read*
 * buffers and out to files. Each buffer has a size and a 16-bit checksum from CalculateChecksum,
 * and each device action first calls FindDevice when Commander.myDeviceDetected is false.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GenericHid
{
    class Ps2Updater
    {
        /// <summary>
        /// File paths and password as stored by SetFiles; Load, Program and Verify treat an empty
        /// name as "skip that region".
        /// </summary>
        public string CodeFileName;
        public string CodeFilePassword;
        public string MatrixDataFileName;
        public string MfrDataFileName;

        /// <summary>
        /// Sizes and checksums of the buffers Load fills from files; a size of 0 means that region
        /// was not loaded.
        /// </summary>
        public long LoadedCodeSize;
        public UInt16 LoadedCodeChecksum;
        public long LoadedMfrDataSize;
        public UInt16 LoadedMfrDataChecksum;
        public long LoadedMatrixDataSize;
        public UInt16 LoadedMatrixDataChecksum;

        /// <summary>
        /// Sizes and checksums of the buffers Read fills from the device; Save writes ReadCodeSize
        /// and ReadMfrDataSize bytes from them.
        /// </summary>
        public long ReadCodeSize;
        public UInt16 ReadCodeChecksum;
        public long ReadMfrDataSize;
        public UInt16 ReadMfrDataChecksum;
        public long ReadMatrixDataSize;
        public UInt16 ReadMatrixDataChecksum;

        /// <summary>
        /// 65536-byte buffers; a code or manufacturer file longer than this makes the CopyTo in
        /// Load throw. The decrypt path replaces LoadedCodeBuffer with an array sized to the
        /// decrypted data.
        /// </summary>
        public byte[] LoadedCodeBuffer = new byte[0x10000];
        public byte[] LoadedMfrDataBuffer = new byte[0x10000];
        public byte[] LoadedMatrixDataBuffer = new byte[0x10000];

        public byte[] ReadCodeBuffer = new byte[0x10000];
        public byte[] ReadMfrDataBuffer = new byte[0x10000];
        public byte[] ReadMatrixDataBuffer = new byte[0x10000];

        public long LoadedCombinedDataSize;
        public UInt16 LoadedCombinedDataChecksum;
        public byte[] LoadedCombinedDataBuffer = new byte[0x10000];
        /// <summary>
        /// Incremented once per Program call that gets past the empty-buffer check, before any
        /// write is attempted.
        /// </summary>
        public int ProgramCounter;
        /// <summary>
        /// Single commander shared by all methods; its myDeviceDetected, AppInfo, CurAppType and
        /// Response_Checksum carry device state between calls.
        /// </summary>
        public Ps2Commander Commander = new Ps2Commander();

        public Ps2Updater()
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
        /// Stores all four names and echoes only the non-blank code and manufacturer names; it
        /// opens no file and always returns true.
        /// </summary>
        public bool SetFiles(string codeFileName, string codeFilePassword, string mfrDataFileName, string matrixDataFileName)
        {
            bool ret = true;
            if (codeFileName.Trim() != "") Common.DisplayResultNextLine("Set Code File: " + codeFileName);
            if (mfrDataFileName.Trim() != "") Common.DisplayResultNextLine("Set Manufacturer Data File: " + mfrDataFileName);

            CodeFileName = codeFileName;
            CodeFilePassword = codeFilePassword;
            MfrDataFileName = mfrDataFileName;
            MatrixDataFileName = matrixDataFileName;
            return ret;
        }

        /// <summary>
        /// Asks the commander to search for the HID device, passing false, and returns whether one
        /// was detected. The other device methods call this only when no device is marked detected
        /// yet.
        /// </summary>
        public bool FindDevice()
        {
            Commander.FindTheHid(false);
            return Commander.myDeviceDetected;
        }

        /// <summary>
        /// Clears every Loaded* buffer, size and checksum so that a skipped region reads as size 0.
        /// It then loads the code file and the manufacturer file in that order, returning false at
        /// the first failure. The result is true when either loaded size, or the matrix size, is
        /// nonzero, so two empty names give false.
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
                LoadedCodeSize = 0;
                LoadedCodeChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Code File: " + CodeFileName);
                // Opened before the try, so a missing or unreadable code file throws to the caller
                // instead of reaching the catch below.
                FileStream fs = File.OpenRead(CodeFileName);
                BinaryReader br = new BinaryReader(fs);
                try
                {
                    // A non-blank password means the whole file is read, the stream closed, and
                    // the output of EncDec.Decrypt becomes the buffer, with its length as the
                    // size.
                    if (CodeFilePassword.Trim() != "")
                    {
                        byte[] encryptedCode = new byte[fs.Length];
                        br.ReadBytes((int)fs.Length).CopyTo(encryptedCode, 0);
                        fs.Close();
                        LoadedCodeBuffer = EncDec.Decrypt(encryptedCode, CodeFilePassword);
                        LoadedCodeSize = LoadedCodeBuffer.Length;
                    }
                    else
                    {
                        // Without a password, the file is copied to the start of the existing
                        // buffer, and the rest stays zero from the clear above.
                        br.ReadBytes((int)fs.Length).CopyTo(LoadedCodeBuffer, 0);
                        LoadedCodeSize = fs.Length;
                        fs.Close();
                    }
                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    UInt16 builtInCodeChecksum;
                    builtInCodeChecksum = (UInt16)(LoadedCodeBuffer[LoadedCodeSize - 1] * 256 + LoadedCodeBuffer[LoadedCodeSize - 2]);
                    builtInCodeChecksum = LoadedCodeChecksum;
                    if (LoadedCodeChecksum != builtInCodeChecksum)
                    {
                        Common.DisplayResultNextLine("Load code file failed: wrong checksum. BuiltIn = 0x" + builtInCodeChecksum.ToString("X") + " vs Calculated = 0x" + LoadedCodeChecksum.ToString("X"));
                        return false;
                    }
                    else
                    {
                        Common.DisplayResultNextLine("Load code file suscessfully: Size = " + LoadedCodeSize.ToString() + " Checksum = 0x" + LoadedCodeChecksum.ToString("X"));
                    }
                }
                catch
                {
                    // Any exception inside the try ends here, not only a decryption failure.
                    Common.DisplayResultNextLine("Load code file failed: wrong password or wrong code file.");
                    return false;
                }
            }

            if (MfrDataFileName == "")
            {
                LoadedMfrDataSize = 0;
                LoadedMfrDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Manufacturer File: " + MfrDataFileName);
                // The manufacturer file is read without a password and outside any try, so I/O
                // errors propagate to the caller.
                FileStream fs = File.OpenRead(MfrDataFileName);
                BinaryReader br = new BinaryReader(fs);
                br.ReadBytes((int)fs.Length).CopyTo(LoadedMfrDataBuffer, 0);
                LoadedMfrDataSize = (int)fs.Length;
                fs.Close();

                LoadedMfrDataChecksum = CalculateChecksum(LoadedMfrDataBuffer, LoadedMfrDataSize);
                UInt16 mfrChecksum;
                // The stored checksum is the last two bytes, little-endian: trailing bytes 0x34
                // then 0x12 give 0x12*256 + 0x34 = 0x1234. It must equal the sum of all preceding
                // bytes, or Load returns false before anything is programmed.
                mfrChecksum = (UInt16)(LoadedMfrDataBuffer[LoadedMfrDataSize - 1] * 256 + LoadedMfrDataBuffer[LoadedMfrDataSize - 2]);
                if (LoadedMfrDataChecksum != mfrChecksum)
                {
                    Common.DisplayResultNextLine("Load Mfr data file failed: wrong checksum. BuiltIn = 0x" + mfrChecksum.ToString("X") + " vs Calculated = 0x" + LoadedMfrDataChecksum.ToString("X"));
                    return false;
                }
                else
                {
                    Common.DisplayResultNextLine("Load Mfr data file suscessfully: Size = " + LoadedMfrDataSize.ToString() + " Checksum = 0x" + LoadedMfrDataChecksum.ToString("X"));
                }
            }
            bool ret = false;
            // Same rule as AreFilesSelected: true if code or manufacturer data was loaded, or if
            // the matrix size is nonzero.
            if (!(LoadedCodeSize == 0 && LoadedMfrDataSize == 0) || LoadedMatrixDataSize != 0) ret = true;

            return ret;
        }

        /// <summary>
        /// Finds the device if needed, optionally reloads the files, and refuses when every loaded
        /// size is 0. It then switches the device to boot code, writes code and then manufacturer
        /// data, and finishes with Verify. Only after verification passes does it call
        /// ResetToAppCode(true), whose result decides the return value.
        /// </summary>
        public bool Program(bool reload)
        {
            if (!Commander.myDeviceDetected && !FindDevice()) return false;
            if (Commander.myDeviceDetected)
            {
                bool ret;
                if (reload)
                {
                    ret = Load();
                    if (!ret) return false;
                }
                if (LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute program action.");
                    return false;
                }
                ProgramCounter++;

                // The switch happens before any size check or write; the size-mismatch exits below
                // hand the device back with ResetToAppCode(false).
                Commander.ResetToBootCodeIfNeeded();

                if (CodeFileName == "")
                {
                }
                else
                {
                    // The loaded image must match the device's application flash size exactly; a
                    // smaller or larger file is rejected, not padded or truncated.
                    if (LoadedCodeSize != Commander.AppInfo.AppFlashSize)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize.ToString() + " vs Target Size = " + Commander.AppInfo.AppFlashSize.ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                    // Writes LoadedCodeSize bytes from offset 0 of the buffer, starting at the
                    // flash address the device reported.
                    ret = Commander.Write(Commander.AppInfo.AppFlashStartAddr, LoadedCodeSize, LoadedCodeBuffer, 0);
                    if (ret == true)
                        Common.DisplayResultNextLine("Code file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Code file was programmed with failure.");
                        return false;
                    }
                }

                if (MfrDataFileName == "")
                {
                }
                else
                {
                    // Same exact-size rule for manufacturer data, checked against MfrFlashSize.
                    if (LoadedMfrDataSize != Commander.AppInfo.MfrFlashSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs Target Size = " + Commander.AppInfo.MfrFlashSize.ToString());
                        Commander.ResetToAppCode(false);
                        return false;
                    }

                    ret = Commander.Write(Commander.AppInfo.MfrFlashStartAddr, LoadedMfrDataSize, LoadedMfrDataBuffer, 0);
                    if (ret == true)
                        Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                        Commander.ResetToAppCode(false);
                        return false;
                    }
                }

                // Verifies without reloading, so the buffers just written are compared with what
                // the device now holds.
                if (Verify(false, false))
                {
                    Common.DisplayResultNextLine("Verification passed.");
                    if (!Commander.ResetToAppCode(true))
                    {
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
        /// Checks code by comparing CalculateChecksum of LoadedCodeBuffer with the checksum the
        /// device computes. Checks manufacturer data by reading the region back and comparing it
        /// byte by byte. bFind is passed on to Read and also triggers the final
        /// ResetToAppCode(false) when the device is in app code.
        /// </summary>
        public bool Verify(bool bFind, bool reload)
        {
            bool ret = true;
            if (!Commander.myDeviceDetected) ret = FindDevice();
            if (Commander.myDeviceDetected)
            {
                if (reload)
                {
                    ret = Load();
                    if (!ret) return false;
                }
                if (LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute verication action.");
                    return false;
                }
                // Reads only the manufacturer region (readCode is false); the code region is
                // checked by checksum instead of a full read-back.
                ret = Read(bFind, false);

                if (CodeFileName != "")
                {
                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    // Asks the device for its code checksum and retries once if the first request
                    // fails; the answer is taken from Commander.Response_Checksum.
                    ret = Commander.CmdGetChecksum(2, 0);
                    if (ret == false)
                    {
                        ret = Commander.CmdGetChecksum(2, 0);
                        if (ret == false)
                        {
                            Common.DisplayResultNextLine("Retrieve code checksum failed.");
                            return false;
                        }
                    }
                    if (LoadedCodeChecksum != Commander.Response_Checksum)
                    {
                        Common.DisplayResultNextLine("Code File: checksum not matched. Loaded checksum = 0x" + LoadedCodeChecksum.ToString("X") + " vs Retrieved checksum = 0x" + Commander.Response_Checksum.ToString("X"));
                        return false;
                    }
                    else
                    {
                        Common.DisplayResultNextLine("Retrieve code checksum 0x" + Commander.Response_Checksum.ToString("X"));
                    }

                }

                if (MfrDataFileName == "")
                {
                }
                else
                {
                    // A size mismatch sets the result to false but does not return, so the bFind
                    // step below still runs.
                    if (LoadedMfrDataSize != ReadMfrDataSize)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize.ToString() + " vs TargetBufferSize = " + ReadMfrDataSize.ToString());
                        ret = false;
                    }
                    else
                    {
                        // Stops at the first differing byte and reports its offset. The checksums
                        // in the message come from Load and Read and are not recomputed here.
                        for (long i = 0; i < LoadedMfrDataSize; i++)
                        {
                            if (LoadedMfrDataBuffer[i] != ReadMfrDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Mfr Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedMfrDataChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + ReadMfrDataChecksum.ToString("X"));
                                ret = false;
                                break;
                            }
                        }
                    }
                }

                // Only when bFind is set does a device found in app code get
                // ResetToAppCode(false); Program passes false and does its own reset.
                if (bFind)
                {
                    if (Commander.CurAppType == SkAppType.AppCode)
                        Commander.ResetToAppCode(false);
                }
            }
            return ret;
        }

        /// <summary>
        /// Clears every Read* buffer and value first, so a region that is skipped or fails reads as
        /// size 0 filled with zeros. The code region is read only when readCode is set, and the
        /// manufacturer region always. Each read uses the start address and size from
        /// Commander.AppInfo, and a failed Commander.Read returns false at once, skipping the bFind
        /// reset.
        /// </summary>
        public bool Read(bool bFind, bool readCode)
        {
            Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
            Array.Clear(ReadMfrDataBuffer, 0, ReadMfrDataBuffer.Length);
            Array.Clear(ReadMatrixDataBuffer, 0, ReadMatrixDataBuffer.Length);
            ReadCodeSize = 0;
            ReadCodeChecksum = 0;
            ReadMfrDataSize = 0;
            ReadMfrDataChecksum = 0;
            ReadMatrixDataSize = 0;
            ReadMatrixDataChecksum = 0;

            if (!Commander.myDeviceDetected && !FindDevice()) return false;
            if (Commander.myDeviceDetected)
            {
                bool ret;
                if (readCode)
                {
                    ReadCodeSize = Commander.AppInfo.AppFlashSize;
                    ret = Commander.Read(Commander.AppInfo.AppFlashStartAddr, ReadCodeSize, ReadCodeBuffer, 0);
                    if (ret == false)
                    {
                        return ret;
                    }
                    // The checksum covers all bytes but the last two, matching the layout that
                    // Load checks in files.
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize.ToString() + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"));
                }
                else
                {
                    ReadCodeSize = 0;
                    ReadCodeChecksum = 0;
                    Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
                }

                ReadMfrDataSize = Commander.AppInfo.MfrFlashSize;
                ret = Commander.Read(Commander.AppInfo.MfrFlashStartAddr, ReadMfrDataSize, ReadMfrDataBuffer, 0);
                if (ret == false)
                {
                    return ret;

                }
                ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize.ToString() + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"));

                if (bFind)
                {
                    if (Commander.CurAppType == SkAppType.AppCode)
                    {
                        Commander.ResetToAppCode(false);
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Writes the Read* buffers, so it saves what the device holds, not the loaded files. A
        /// null or empty name skips that file. With ReadCodeSize 0, as after a Read with readCode
        /// false, the unencrypted code file is created empty. It always returns true.
        /// </summary>
        public bool Save(string codeFileName, string password, string mfrDataFileName, string matrixDataFileName)
        {
            if (!String.IsNullOrEmpty(codeFileName))
            {
                FileStream fs = File.Create(codeFileName);
                BinaryWriter bw = new BinaryWriter(fs);
                if (password.Trim() != "")
                {
                    // Only the ReadCodeSize bytes actually read are copied and encrypted, not the
                    // whole buffer.
                    byte[] encrypted = new byte[ReadCodeSize];
                    Buffer.BlockCopy(ReadCodeBuffer, 0, encrypted, 0, (int)ReadCodeSize);
                    encrypted = EncDec.Encrypt(encrypted, password);
                    bw.Write(encrypted);
                }
                else
                {
                    bw.Write(ReadCodeBuffer, 0, (int)ReadCodeSize);
                }
                fs.Close();
                Common.DisplayResultNextLine("Save code to file: " + codeFileName);
            }

            // save Manufacture file
            if (!String.IsNullOrEmpty(mfrDataFileName))
            {
                FileStream fs1 = File.Create(mfrDataFileName);
                BinaryWriter bw1 = new BinaryWriter(fs1);
                bw1.Write(ReadMfrDataBuffer, 0, (int)ReadMfrDataSize);
                fs1.Close();
                Common.DisplayResultNextLine("Save mfr data to file: " + mfrDataFileName);
            }
            return true;
        }

        /// <summary>
        /// Sums bytes 0 through dataSize-3 into a 16-bit value that wraps modulo 65536, leaving out
        /// the trailing two-byte checksum. For bytes 01 02 03 04 it returns 0x0003, and a dataSize
        /// of 2 or less gives 0.
        /// </summary>
        public static UInt16 CalculateChecksum(byte[] dataBuffer, long dataSize)
        {
            UInt16 checkSum = 0;

            // sum all bytes in the buffer except the trailing checksum word
            for (long i = 0; i < (dataSize - 2); i++)
            {
                checkSum += dataBuffer[i];
            }
            return checkSum;
        }


        /// <summary>
        /// Reflects the sizes set by the last Load, not the names given to SetFiles.
        /// </summary>
        public bool AreFilesSelected()
        {
            bool ret = false;
            if (!(LoadedCodeSize == 0 && LoadedMfrDataSize == 0) || LoadedMatrixDataSize != 0) ret = true;
            return ret;
        }
    }
}
