/*
 * Moves keyboard controller firmware and data between files and device flash through a
 * SerialCommander that SetSettings picks by protocol. Load fills the Loaded* buffers from a
 * password-protected code image and optional manufacturer and matrix files. Program writes those
 * buffers to flash, Read fills the Read* buffers back from flash, and Verify compares the two
 * sets. Save writes the Read* buffers out to files. Flash addresses and sizes come from the
 * commander's Sk52BootCodeInfo and Sk52AppCodeInfo, doubled into byte offsets. SetSettings must
 * run before any device call so that Commander is set, and SetFiles before Load.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;

namespace GenericHid
{
    class SerialUpdater
    {
        /// <summary>
        /// Port name and slave address are saved here. Only the slave address is passed on to the
        /// commander, by SetSettings.
        /// </summary>
        public string ComPortName;
        public byte I2cSlaveAddress;
        public CommunicationProtocol Protocol;
        public string CodeFileName;
        public string CodeFilePassword;
        public string MatrixDataFileName;
        public string MfrDataFileName;
        /// <summary>
        /// Size and byte-sum checksum of the decrypted code image from the last Load. A size of
        /// zero means no code was loaded.
        /// </summary>
        public long LoadedCodeSize;
        public long LoadedCodeChecksum;
        public long LoadedMfrDataSize;
        public long LoadedMfrDataChecksum;
        public long LoadedMatrixDataSize;
        public long LoadedMatrixDataChecksum;
        /// <summary>
        /// Size and checksum of the code read back from flash by the last Read. Verify compares
        /// these against the Loaded* values.
        /// </summary>
        public long ReadCodeSize;
        public long ReadCodeChecksum;
        public long ReadMfrDataSize;
        public long ReadMfrDataChecksum;
        public long ReadMatrixDataSize;
        public long ReadMatrixDataChecksum;
        public long LoadedCombinedDataSize;
        public long LoadedCombinedDataChecksum;

        /// <summary>
        /// Fixed 65536-byte work areas, so a manufacturer or matrix file must fit in 64 KiB or
        /// CopyTo throws in Load. Load replaces LoadedCodeBuffer with the array returned by
        /// Decrypt, so the code image is not bound by this size.
        /// </summary>
        public byte[] LoadedCodeBuffer = new byte[65536];
        public byte[] LoadedMfrDataBuffer = new byte[65536];
        public byte[] LoadedMatrixDataBuffer = new byte[65536];
        public byte[] ReadCodeBuffer = new byte[65536];
        public byte[] ReadMfrDataBuffer = new byte[65536];
        public byte[] ReadMatrixDataBuffer = new byte[65536];
        public byte[] LoadedCombinedDataBuffer = new byte[65536];

        /// <summary>
        /// Static, so all instances share it. Program increments it once per attempt that gets past
        /// the empty-buffer check, whether or not the write then succeeds.
        /// </summary>
        public static int ProgramCounter;

        public SmbusCommander SCommander = new SmbusCommander();
        public HidOverI2cCommander HCommander = new HidOverI2cCommander();
        /// <summary>
        /// Points at SCommander or HCommander after SetSettings. All device calls below go through
        /// this reference.
        /// </summary>
        public SerialCommander Commander;

        public SerialUpdater()
        {
            // Resets the loaded sizes and the shared ProgramCounter. Constructing any new updater
            // therefore zeroes the count seen by every instance.
            Array.Clear(LoadedCodeBuffer, 0, LoadedCodeBuffer.Length);
            Array.Clear(LoadedMfrDataBuffer, 0, LoadedMfrDataBuffer.Length);
            Array.Clear(LoadedMatrixDataBuffer, 0, LoadedMatrixDataBuffer.Length);
            LoadedCodeSize = 0;
            LoadedMfrDataSize = 0;
            LoadedMatrixDataSize = 0;
            ProgramCounter = 0;
        }

        /// <summary>
        /// Stores the connection settings and picks the commander for the protocol. The slave
        /// address is copied into the chosen commander, so it must be set here before FindDevice.
        /// </summary>
        public void SetSettings(string portName, byte i2cSlaveAddress, CommunicationProtocol protocol)
        {
            ComPortName = portName;
            I2cSlaveAddress = i2cSlaveAddress;
            Protocol = protocol;

            // Only the SMBus and HID-over-I2C keyboard protocols select a commander. With any
            // other value, Commander keeps whatever it held before.
            switch (Protocol)
            {
                case CommunicationProtocol.SMBUS_KEYBOARD:
                    this.Commander = SCommander;
                    break;
                case CommunicationProtocol.HID_OVER_I2C_KEYBOARD:
                    this.Commander = HCommander;
                    break;
            }
            this.Commander.I2cSlaveAddress = I2cSlaveAddress;

        }

        /// <summary>
        /// Echoes each name, showing N/A for blank or whitespace-only ones, and stores the names
        /// and password for the next Load. Always returns true.
        /// </summary>
        public bool SetFiles(string codeFileName, string codeFilePassword, string mfrDataFileName, string matrixDataFileName)
        {
            bool result = true;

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

            return result;
        }





        /// <summary>
        /// Asks the commander to detect the device and reports whether one was found. Program,
        /// Verify and Read call this lazily when nothing has been detected yet.
        /// </summary>
        public bool FindDevice()
        {
            this.Commander.FindTheHid(false);

            if (this.Commander.myDeviceDetected)
            {
                // A detected device whose commander reports a USB protocol is rejected. Clearing
                // myDeviceDetected makes the next call retry detection instead of using that
                // device.
                if (this.Commander.Protocol != CommunicationProtocol.SMBUS_KEYBOARD && this.Commander.Protocol != CommunicationProtocol.HID_OVER_I2C_KEYBOARD)
                {
                    Common.DisplayResultNextLine("SK" + this.Commander.PartNumber + " Device is not supportted yet!");
                    this.Commander.myDeviceDetected = false;
                }
            }
            return (this.Commander.myDeviceDetected);
        }

        /// <summary>
        /// Rebuilds all Loaded* buffers from the files named in SetFiles. It returns true when at
        /// least one of the three sizes ends up nonzero. It returns false when nothing was loaded
        /// or the code image could not be decrypted.
        /// </summary>
        public bool Load()
        {
            // Clearing first keeps data from an earlier Load from surviving when a file is now
            // unset.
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

            //read first section: Code File
            if (CodeFileName == "")
            {
                Common.DisplayResultNextLine("Code File: not set");
                LoadedCodeSize = 0;
                LoadedCodeChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Code File: " + CodeFileName);
                // Errors from opening or reading the files are not caught here and reach the
                // caller. Only decryption of the code image is guarded.
                FileStream fout1 = File.OpenRead(CodeFileName);


                BinaryReader bnReader1 = new BinaryReader(fout1);

                byte[] foutBuffer1 = new byte[fout1.Length];
                bnReader1.ReadBytes((int)(fout1.Length)).CopyTo(foutBuffer1, 0);
                fout1.Close();

                try
                {
                    // The decrypted array becomes the buffer itself, so its length is the code
                    // size and the checksum covers exactly those bytes.
                    LoadedCodeBuffer = EncDec.Decrypt(foutBuffer1, CodeFilePassword);
                    LoadedCodeSize = LoadedCodeBuffer.Length;
                    LoadedCodeChecksum = CalculateChecksum(LoadedCodeBuffer, LoadedCodeSize);
                    Common.DisplayResultNextLine("Load code file suscessfully: Size = " + LoadedCodeSize.ToString() + " Checksum = 0x" + LoadedCodeChecksum.ToString("X"));

                }
                catch
                {
                    Common.DisplayResultNextLine("Load code file failed: wrong password or wrong code file.");
                    return false;
                }
            }

            //read Mfr Data File
            if (MfrDataFileName == "")
            {
                Common.DisplayResultNextLine("Manufacturer File: not set");
                LoadedMfrDataSize = 0;
                LoadedMfrDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Manufacturer File: " + MfrDataFileName);
                FileStream fout2 = File.OpenRead(MfrDataFileName);


                BinaryReader bnReader2 = new BinaryReader(fout2);

                // The file is copied to the start of the fixed buffer, and the size is taken from
                // the file length. Bytes past that length stay zero from the clear above.
                bnReader2.ReadBytes((int)(fout2.Length)).CopyTo(LoadedMfrDataBuffer, 0);
                LoadedMfrDataSize = (int)(fout2.Length);
                fout2.Close();

                LoadedMfrDataChecksum = CalculateChecksum(LoadedMfrDataBuffer, LoadedMfrDataSize);
                Common.DisplayResultNextLine("Load Mfr data file suscessfully: Size = " + LoadedMfrDataSize.ToString() + " Checksum = 0x" + LoadedMfrDataChecksum.ToString("X"));

            }

            //read Matrix Data File
            if (MatrixDataFileName == "")
            {
                Common.DisplayResultNextLine("Matrix Data File: not set");
                LoadedMatrixDataSize = 0;
                LoadedMatrixDataChecksum = 0;
            }
            else
            {
                Common.DisplayResultNextLine("Matrix Data File: " + MatrixDataFileName);
                FileStream fout3 = File.OpenRead(MatrixDataFileName);

                BinaryReader bnReader3 = new BinaryReader(fout3);
                bnReader3.ReadBytes((int)(fout3.Length)).CopyTo(LoadedMatrixDataBuffer, 0);
                LoadedMatrixDataSize = (int)(fout3.Length);
                fout3.Close();

                LoadedMatrixDataChecksum = CalculateChecksum(LoadedMatrixDataBuffer, LoadedMatrixDataSize);
                Common.DisplayResultNextLine("Load matrix data file suscessfully: Size = " + LoadedMatrixDataSize.ToString() + " Checksum = 0x" + LoadedMatrixDataChecksum.ToString("X"));
            }

            // Equivalent to returning whether any loaded size is nonzero.
            return (!(LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0) ? true : false);
        }

        /// <summary>
        /// Returns false when no device is found.
        /// </summary>
        public bool Program(bool reload)
        {
            // Flow: reset to BootCode, write the code, then the matrix data, then the manufacturer
            // data, then verify and reset to AppCode. Each failure resets to AppCode with false
            // and returns false at once, so later sections are skipped. Passing reload=true
            // reloads the files first.
            bool result;

            if (this.Commander.myDeviceDetected == false && !FindDevice()) return false;

            if (this.Commander.myDeviceDetected)
            {
                bool result2 = false;

                if (reload)
                {
                    result2 = Load();
                    if (!result2) return false;
                }
                // This check also guards the reload=false case, where the buffers come from an
                // earlier Load.
                if (LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute program action.");
                    return false;
                }

                //program start from here
                ProgramCounter++;

                // Writes below use BootCode addresses, so the device is switched to BootCode
                // before any write.
                this.Commander.ResetToBootCode();

                //program code file
                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and programming will not be executed.");
                }
                else
                {
                    // The code image must match the device's AppCode area exactly. For example, an
                    // AppFlashSize of 0x4000 requires a 0x8000-byte image written from byte
                    // address AppFlashStartAddr*2.
                    if (LoadedCodeSize != this.Commander.Sk52BootCodeInfo.AppFlashSize * 2)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize + " vs Target Size = " + (this.Commander.Sk52BootCodeInfo.AppFlashSize * 2));
                        this.Commander.ResetToAppCode(false);
                        return false;
                    }
                    result2 = this.Commander.Write(this.Commander.Sk52BootCodeInfo.AppFlashStartAddr * 2, LoadedCodeSize, LoadedCodeBuffer);
                    if (result2) Common.DisplayResultNextLine("Code file was programmed successfully.");
                    else
                    {
                        Common.DisplayResultNextLine("Code file was programmed with failure.");
                        this.Commander.ResetToAppCode(false);
                        return false;
                    }
                }

                // The matrix and manufacturer steps below use Sk52AppCodeInfo. They run only after
                // this call, which comes after the code write.
                this.Commander.GetFlashOpInfo();

                //then program matrix data
                if (MatrixDataFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    // A matrix file must be exactly DbFlashBlockSize*2 bytes. It is written from
                    // DbFlashBlockStartAddr*2.
                    if (LoadedMatrixDataSize != this.Commander.Sk52AppCodeInfo.DbFlashBlockSize * 2)
                    {
                        Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize + " vs Target Size = " + (this.Commander.Sk52AppCodeInfo.DbFlashBlockSize * 2));
                        this.Commander.ResetToAppCode(false);
                        return false;
                    }

                    // When the manufacturer data lives inside the matrix block, it is patched into
                    // the matrix buffer so that one write stores both. The manufacturer section
                    // below then skips its own write when a matrix file is set.
                    if (this.Commander.IsMfrInMatrixData())
                    {
                        //copy mfr data to matrix data before program it
                        if (MfrDataFileName != "")
                        {
                            if (LoadedMfrDataSize != this.Commander.Sk52BootCodeInfo.MfrFlashSize * 2)
                            {
                                Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize + " vs Target Size = " + (this.Commander.Sk52BootCodeInfo.MfrFlashSize * 2));
                                this.Commander.ResetToAppCode(false);
                                return false;
                            }
                            // Overwrites LoadedMatrixDataBuffer in place at
                            // MfrInDbFlashBlockStartIndex*2. The loaded matrix image keeps the
                            // manufacturer bytes for later Program or Verify calls until the next
                            // Load.
                            Array.Copy(LoadedMfrDataBuffer, 0, LoadedMatrixDataBuffer, this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockStartIndex * 2, LoadedMfrDataSize);
                        }

                        result2 = this.Commander.Write(this.Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, LoadedMatrixDataSize, LoadedMatrixDataBuffer);
                        if (result2)
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");
                            if (MfrDataFileName != "") Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                            if (MfrDataFileName != "") Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                            this.Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                    else
                    {
                        //program matrix data
                        result2 = this.Commander.Write(this.Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, LoadedMatrixDataSize, LoadedMatrixDataBuffer);
                        if (result2) Common.DisplayResultNextLine("Matrix Data file was programmed successfully.");
                        else
                        {
                            Common.DisplayResultNextLine("Matrix Data file was programmed with failure.");
                            this.Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                }

                //then program mfr data
                if (MfrDataFileName == "")
                {
                    Common.DisplayResultNextLine("Mfr Data File: File is not set and programming will not be executed.");
                }
                else
                {
                    // This size check runs even when the manufacturer data was already written as
                    // part of the matrix block.
                    if (LoadedMfrDataSize != this.Commander.Sk52BootCodeInfo.MfrFlashSize * 2)
                    {
                        Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize + " vs Target Size = " + (this.Commander.Sk52BootCodeInfo.MfrFlashSize * 2));
                        this.Commander.ResetToAppCode(false);
                        return false;
                    }

                    // With separate manufacturer flash, the file is written directly at
                    // MfrFlashStartAddr*2.
                    if (!this.Commander.IsMfrInMatrixData())
                    {
                        //program mfr data
                        result2 = this.Commander.Write(this.Commander.Sk52BootCodeInfo.MfrFlashStartAddr * 2, LoadedMfrDataSize, LoadedMfrDataBuffer);
                        if (result2) Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                        else
                        {
                            Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                            this.Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                    else if (MatrixDataFileName == "") //if matrix data was programmed, program mfr data should be not executed
                    {
                        //copy mfr data to matrix data buffer and then program it
                        byte[] dataBuffer = new byte[this.Commander.Sk52BootCodeInfo.FlashPageWSize * 2];


                        result2 = this.Commander.Read(this.Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, this.Commander.Sk52BootCodeInfo.FlashPageWSize * 2, dataBuffer);
                        if (result2)
                        {
                            Array.Copy(LoadedMfrDataBuffer, 0, dataBuffer, this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockStartIndex * 2, LoadedMfrDataSize);
                            result2 = this.Commander.Write(this.Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, this.Commander.Sk52BootCodeInfo.FlashPageWSize * 2, dataBuffer);
                            if (result2) Common.DisplayResultNextLine("Mfr Data file was programmed successfully.");
                            else
                            {
                                Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                                this.Commander.ResetToAppCode(false);
                                return false;
                            }
                        }
                        else
                        {
                            Common.DisplayResultNextLine("Mfr Data file was programmed with failure.");
                            this.Commander.ResetToAppCode(false);
                            return false;
                        }
                    }
                }

                // Verifies against the buffers already in memory, with no reload. Passing
                // bFind=false makes Verify leave the device in BootCode, so this method alone
                // decides the final reset.
                if (Verify(false, false))
                {
                    Common.DisplayResultNextLine("Verification passed.");
                    // Passing true to ResetToAppCode is used only after a passed verification.
                    // Every failure path passes false.
                    if (!this.Commander.ResetToAppCode(true))
                    {
                        Common.DisplayResultNextLine("Reset to AppCode failed.");
                        return false;
                    }
                }
                else
                {
                    Common.DisplayResultNextLine("Verification failed.");
                    this.Commander.ResetToAppCode(false);
                    return false;
                }
            }

            result = true;
            return result;
        }

        /// <summary>
        /// Compares the Loaded* buffers with fresh Read* data for each file that is set. Each
        /// mismatch is reported and makes the result false, but the remaining sections are still
        /// checked. When bFind is true and AppType is 1, the device is reset to AppCode afterwards.
        /// </summary>
        public bool Verify(bool bFind, bool reload)
        {
            bool result = true;

            // If the device is still not found, the result is false and nothing below runs.
            if (this.Commander.myDeviceDetected == false) result = FindDevice();

            if (this.Commander.myDeviceDetected)
            {
                if (reload)
                {
                    result = Load();
                    if (!result) return false;
                }
                if (LoadedCodeSize == 0 && LoadedMfrDataSize == 0 && LoadedMatrixDataSize == 0)
                {
                    Common.DisplayResultNextLine("Loaded buffers are empty, so cannot execute verication action.");
                    return false;
                }

                this.Commander.ResetToBootCode();

                // The whole AppCode area is read only when a code image was loaded. Otherwise Read
                // fetches just the matrix block and the manufacturer data.
                if (LoadedCodeSize == 0)
                    result = Read(bFind, false);
                else
                    result = Read(bFind, true);

                if (CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Code File: File is not set and verification will not be executed.");
                }
                else
                {
                    if (LoadedCodeSize != ReadCodeSize)
                    {
                        Common.DisplayResultNextLine("Code File: Size is not matched. LoadedBufferSize = " + LoadedCodeSize + " vs TargetBufferSize = " + ReadCodeSize);
                        result = false;
                    }
                    else
                    {
                        for (long i = 0; i < LoadedCodeSize; i++)
                        {
                            // Skips the matrix block embedded in the AppCode image and the two
                            // AppChecksum bytes, since the matrix and manufacturer steps may
                            // legitimately change them. For example, with in-app start index 0x100
                            // and end index 0x17F, bytes 0x200 through 0x2FF are skipped.
                            if ((i >= this.Commander.Sk52AppCodeInfo.DbFlashBlockInAppStartIndex * 2 && i < (this.Commander.Sk52AppCodeInfo.DbFlashBlockInAppEndIndex + 1) * 2) ||
                                i == this.Commander.Sk52BootCodeInfo.AppChecksumAddr * 2 || i == this.Commander.Sk52BootCodeInfo.AppChecksumAddr * 2 + 1)
                            {
                                // Skipped offsets only go to the debug output.
                                Debug.WriteLine(i);
                            }
                            else
                            {
                                if (LoadedCodeBuffer[i] != ReadCodeBuffer[i])
                                {
                                    Common.DisplayResultNextLine("Code File: not matched at address 0x" + (i.ToString("X")) + " and LoadedBufferChecksum = 0x" + (LoadedCodeChecksum.ToString("X")) + " vs TargetBufferChecksum = 0x" + (ReadCodeChecksum.ToString("X")));
                                    result = false;
                                    // Only the first mismatch is reported.
                                    break;
                                }
                            }
                        }
                    }
                }

                // Without a matrix file, the device's matrix block is compared against the default
                // copy embedded in the loaded code image; without a code file either, it is not
                // verified.
                if (MatrixDataFileName == "" && CodeFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and verification will not be executed.");
                }
                else if (MatrixDataFileName == "")
                {
                    Common.DisplayResultNextLine("Matrix Data File: File is not set and verification will be executed on default matrix data in code file.");

                    //Verification matrix data default
                    for (long i = 0; i < this.Commander.Sk52AppCodeInfo.DbFlashBlockSize * 2; i++)
                    {
                        // Bytes from MfrInDbFlashBlockStartIndex*2 up to
                        // (MfrInDbFlashBlockEndIndex+1)*2 are excluded. The manufacturer data is
                        // checked separately below against its own file.
                        if (i >= this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockStartIndex * 2 && i < (this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockEndIndex + 1) * 2)
                        {
                            //skip verification of mfr data embeded in matrix data
                        }
                        else
                        {
                            // The default matrix image sits in the code buffer at
                            // DbFlashBlockInAppStartIndex*2, and it is compared byte by byte with
                            // the block read from the device.
                            if (LoadedCodeBuffer[this.Commander.Sk52AppCodeInfo.DbFlashBlockInAppStartIndex * 2 + i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + (i.ToString("X")) + " and LoadedBufferChecksum = 0x" + (LoadedMatrixDataChecksum.ToString("X")) + " vs TargetBufferChecksum = 0x" + (ReadMatrixDataChecksum.ToString("X")));
                                result = false;
                                break;
                            }
                        }
                    }
                }
                else if (LoadedMatrixDataSize != ReadMatrixDataSize)
                {
                    Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedMatrixDataSize + " vs TargetBufferSize = " + ReadMatrixDataSize);
                    result = false;
                }
                else
                {
                    //Verification matrix data
                    for (long i = 0; i < LoadedMatrixDataSize; i++)
                    {
                        if (i >= this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockStartIndex * 2 && i < (this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockEndIndex + 1) * 2)
                        {
                            //skip verification of mfr data embeded in matrix data
                        }
                        else
                        {
                            if (LoadedMatrixDataBuffer[i] != ReadMatrixDataBuffer[i])
                            {
                                Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + (i.ToString("X")) + " and LoadedBufferChecksum = 0x" + (LoadedMatrixDataChecksum.ToString("X")) + " vs TargetBufferChecksum = 0x" + (ReadMatrixDataChecksum.ToString("X")));
                                result = false;
                                break;
                            }
                        }
                    }
                }

                // ReadMfrDataBuffer already holds the manufacturer bytes. Read takes them from the
                // matrix block or from separate flash, depending on the device.
                if (MfrDataFileName == "")
                {
                    Common.DisplayResultNextLine("Mfr Data File: File is not set and verification will not be executed.");
                }
                else if (LoadedMfrDataSize != ReadMfrDataSize)
                {
                    Common.DisplayResultNextLine("Mfr Data File: Size is not matched. LoadedBufferSize = " + LoadedMfrDataSize + " vs TargetBufferSize = " + ReadMfrDataSize);
                    result = false;
                }
                else
                {
                    for (long i = 0; i < LoadedMfrDataSize; i++)
                    {
                        if (LoadedMfrDataBuffer[i] != ReadMfrDataBuffer[i])
                        {
                            Common.DisplayResultNextLine("Mfr Data File: not matched at address 0x" + (i.ToString("X")) + " and LoadedBufferChecksum = 0x" + (LoadedMfrDataChecksum.ToString("X")) + " vs TargetBufferChecksum = 0x" + (ReadMfrDataChecksum.ToString("X")));
                            result = false;
                            break;
                        }
                    }
                }

                if (bFind)
                {
                    if (this.Commander.AppType == 1) this.Commander.ResetToAppCode(false);
                }
            }
            return (result);
        }

        /// <summary>
        /// Reads the device into the Read* buffers and computes their checksums. readCode=true
        /// reads the whole AppCode area and takes the matrix block from it. readCode=false reads
        /// only the matrix block. Returns false if detection, the BootCode reset or any flash read
        /// fails.
        /// </summary>
        public bool Read(bool bFind, bool readCode)
        {
            // Clearing first means a failed or partial read leaves no data from an earlier Read
            // behind.
            Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
            Array.Clear(ReadMfrDataBuffer, 0, ReadMfrDataBuffer.Length);
            Array.Clear(ReadMatrixDataBuffer, 0, ReadMatrixDataBuffer.Length);
            ReadCodeSize = 0;
            ReadCodeChecksum = 0;
            ReadMfrDataSize = 0;
            ReadMfrDataChecksum = 0;
            ReadMatrixDataSize = 0;
            ReadMatrixDataChecksum = 0;

            if (this.Commander.myDeviceDetected == false && !FindDevice()) return false;

            if (this.Commander.myDeviceDetected)
            {
                //return to boot mode
                bool result = this.Commander.ResetToBootCode();
                if (!result)
                {
                    return result;
                }

                //read code file
                if (readCode)
                {
                    // The AppCode area is doubled into a byte count. For example, an AppFlashSize
                    // of 0x4000 reads 0x8000 bytes from byte address AppFlashStartAddr*2.
                    ReadCodeSize = this.Commander.Sk52BootCodeInfo.AppFlashSize * 2;
                    result = this.Commander.Read(this.Commander.Sk52BootCodeInfo.AppFlashStartAddr * 2, ReadCodeSize, ReadCodeBuffer);
                    if (!result)
                    {
                        return result;
                    }
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"));
                }
                else
                {
                    ReadCodeSize = 0;
                    ReadCodeChecksum = 0;
                    Array.Clear(ReadCodeBuffer, 0, ReadCodeBuffer.Length);
                }

                //read matrix data
                if (readCode)
                {
                    ReadMatrixDataSize = this.Commander.Sk52AppCodeInfo.DbFlashBlockSize * 2;
                    // Copying from the code image saves a second device read. The matrix block
                    // occupies DbFlashBlockSize*2 bytes starting at DbFlashBlockInAppStartIndex*2
                    // within it.
                    Array.Copy(ReadCodeBuffer, this.Commander.Sk52AppCodeInfo.DbFlashBlockInAppStartIndex * 2, ReadMatrixDataBuffer, 0, ReadMatrixDataSize);
                }
                else
                {
                    ReadMatrixDataSize = this.Commander.Sk52AppCodeInfo.DbFlashBlockSize * 2;
                    result = this.Commander.Read(this.Commander.Sk52AppCodeInfo.DbFlashBlockStartAddr * 2, ReadMatrixDataSize, ReadMatrixDataBuffer);
                    if (!result)
                    {
                        return result;
                    }
                    // On this path ReadCodeSize is 0, so the checksum computed and displayed here
                    // is 0.
                    ReadCodeChecksum = CalculateChecksum(ReadCodeBuffer, ReadCodeSize);
                    Common.DisplayResultNextLine("Read code file: Size = " + ReadCodeSize + ", Checksum = 0x" + ReadCodeChecksum.ToString("X"));
                }
                ReadMatrixDataChecksum = CalculateChecksum(ReadMatrixDataBuffer, ReadMatrixDataSize);
                Common.DisplayResultNextLine("Read matrix data file: Size = " + ReadMatrixDataSize + ", Checksum = 0x" + ReadMatrixDataChecksum.ToString("X"));

                //read mfr data
                ReadMfrDataSize = this.Commander.Sk52BootCodeInfo.MfrFlashSize * 2;
                if (this.Commander.IsMfrInMatrixData())
                {
                    // The manufacturer data is taken from the matrix copy already in memory, so no
                    // device read is needed.
                    Array.Copy(ReadMatrixDataBuffer, this.Commander.Sk52AppCodeInfo.MfrInDbFlashBlockStartIndex * 2, ReadMfrDataBuffer, 0, ReadMfrDataSize);

                    ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                    Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"));

                }
                else
                {
                    result = this.Commander.Read(this.Commander.Sk52BootCodeInfo.MfrFlashStartAddr * 2, ReadMfrDataSize, ReadMfrDataBuffer);
                    if (!result)
                    {
                        return result;
                    }
                    ReadMfrDataChecksum = CalculateChecksum(ReadMfrDataBuffer, ReadMfrDataSize);
                    Common.DisplayResultNextLine("Read mfr data file: Size = " + ReadMfrDataSize + ", Checksum = 0x" + ReadMfrDataChecksum.ToString("X"));
                }

                // As in Verify, the device returns to AppCode only when bFind is set and AppType
                // is 1. Otherwise it stays in BootCode.
                if (bFind)
                {
                    if (this.Commander.AppType == 1)
                    {
                        this.Commander.ResetToAppCode(false);
                    }
                }
            }

            return (true);
        }

        /// <summary>
        /// Writes the data from the last Read to files. The code image is encrypted with the given
        /// password and written only when its name is non-empty. The manufacturer and matrix files
        /// are always created and can be empty when their Read sizes are zero.
        /// </summary>
        public bool Save(string codeFileName, string password, string mfrDataFileName, string matrixDataFileName)
        {
            if (!string.IsNullOrEmpty(codeFileName))
            {
                FileStream fout1 = File.Create(codeFileName);

                BinaryWriter bnWriter1 = new BinaryWriter(fout1);

                // Trims the 64 KiB read buffer to ReadCodeSize before encrypting, so the file
                // holds only the bytes read from the device.
                byte[] foutBuffer1 = new byte[ReadCodeSize];

                Buffer.BlockCopy(ReadCodeBuffer, 0, foutBuffer1, 0, (int)ReadCodeSize);

                foutBuffer1 = EncDec.Encrypt(foutBuffer1, password);
                bnWriter1.Write(foutBuffer1);
                fout1.Close();
                Common.DisplayResultNextLine("Save code to file: " + codeFileName);
            }


            FileStream fout2 = File.Create(mfrDataFileName);
            BinaryWriter bnWriter2 = new BinaryWriter(fout2);

            bnWriter2.Write(ReadMfrDataBuffer, 0, (int)ReadMfrDataSize);
            fout2.Close();
            Common.DisplayResultNextLine("Save mfr data to file: " + mfrDataFileName);

            FileStream fout3 = File.Create(matrixDataFileName);
            BinaryWriter bnWriter3 = new BinaryWriter(fout3);

            bnWriter3.Write(ReadMatrixDataBuffer, 0, (int)ReadMatrixDataSize);
            fout3.Close();
            Common.DisplayResultNextLine("Save matrix data to file: " + matrixDataFileName);

            return (true);
        }




        /// <summary>
        /// Unsigned byte sum widened to long, so it does not wrap for these buffer sizes. For
        /// example, bytes 0x01, 0xFF and 0x10 give 0x110. A dataSize of 0 gives 0.
        /// </summary>
        public long CalculateChecksum(byte[] dataBuffer, long dataSize)
        {

            long result = 0;
            for (long i = 0; i < dataSize; i++)
            {
                result += dataBuffer[i];
            }

            return (result);
        }

        /// <summary>
        /// True when the last Load produced at least one nonzero size. It is false before any Load.
        /// </summary>
        public bool AreFilesSelected()
        {
            bool result = false;

            if (LoadedCodeSize != 0 || LoadedMfrDataSize != 0 || LoadedMatrixDataSize != 0) result = true;

            return (result);
        }
    }
}
