/*
 * Loads a data file into a fixed 64 KB buffer, writes it to a HID device through Commander, reads
 * it back and compares it byte by byte, and saves read data to a file. Programmer keeps two buffer
 * sets: the Loaded set, filled from a file and used as the source for Program and Verify, and the
 * Verify set, filled from the device by Read and Verify and written out by Save. Program, Verify
 * and Read each try FindDevice once if Commander reports no device, then call
 * ResetToBootCodeIfNeeded before any transfer. The device range always comes from
 * Commander.DataStartAddress and Commander.DataSize. Load must run before Program or Verify, and
 * Read or Verify must run before Save.
 */
#region " Imports "

using System;
using System.IO;
using System.Runtime.CompilerServices;

using System.Reflection.Emit;

#endregion

#region " User Namespace Members "

namespace GenericHid
{
    /// <summary>
    /// Keeps the buffers, sizes and checksums as public fields, so the results of one call are read
    /// by the next.
    /// </summary>
    class Programmer
    {
        #region "  Variables and consts "

        // Used for file operations
        public string MatrixDataFileName;

        // The supported device list
        public Device[] DeviceList;

        // Flag of SK product
        public Programmer.SkProduct SkProductID;

        // Buffers of matrix data file
        public byte[] LoadedDataBuffer = new byte[0x10000];
        /// <summary>
        /// Number of valid bytes in LoadedDataBuffer, taken from the file length; zero means
        /// nothing is loaded, and Program and Verify refuse to run.
        /// </summary>
        public long LoadedDataSize;
        /// <summary>
        /// Plain sum of the loaded bytes with no truncation, so bytes 0x01 and 0xFF give 0x100.
        /// </summary>
        public long LoadedChecksum;

        // Buffers of matrix data file in ReadFlash
        public byte[] VerifyDataBuffer = new byte[0x10000];
        /// <summary>
        /// Set to Commander.DataSize after a device read; Save writes exactly this many bytes.
        /// </summary>
        public long VerifyDataSize;
        public long VerifyChecksum;

        /// <summary>
        /// Carries out every device operation: discovery, mode switching, block reads and writes.
        /// </summary>
        public Commander Commander = new Commander();

        /// <summary>
        /// Increments once per Program call that gets past the device and empty-buffer checks, even
        /// if a later step fails.
        /// </summary>
        public int ProgramCounter = 0;

        #endregion
        #region " Public Methods "

        public Programmer()
        {
            // One loop clears both buffers using LoadedDataBuffer's length, so both arrays must
            // stay the same size.
            for (int i = 0; i < LoadedDataBuffer.Length; i++)
            {
                LoadedDataBuffer[i] = 0x00;
                VerifyDataBuffer[i] = 0x00;
            }
            LoadedDataSize = 0;
            VerifyDataSize = 0;

            LoadedChecksum = 0;
            VerifyChecksum = 0;

            ProgramCounter = 0;
        }

        #region "  Product selection "

        /// <summary>
        /// Only one product value is defined; SelectProduct rejects every other value.
        /// </summary>
        public enum SkProduct
        {
            SK5100 = 0x5100
        }

        /// <summary>
        /// Returns false for an unknown product and leaves SkProductID and DeviceList unchanged;
        /// for SK5100 it builds five entries that differ only in product ID.
        /// </summary>
        public bool SelectProduct(SkProduct skProductID)
        {
            switch (skProductID)
            {
                case SkProduct.SK5100:
                    {
                        SkProductID = skProductID;
                        // A new array replaces any earlier list on each successful call. With 2560
                        // bytes from 0x3600, each entry covers 0x3600 to 0x3FFF.
                        DeviceList = new Device[5];
                        DeviceList[0].VendorID = 0x1C40;
                        DeviceList[0].ProductID = 0x04D0;
                        DeviceList[0].DefaultBlockSize = 64;
                        DeviceList[0].DefaultDataSize = 2560;
                        DeviceList[0].DefaultDataStartAddress = 0x3600;

                        DeviceList[1].VendorID = 0x1C40;
                        DeviceList[1].ProductID = 0x04D1;
                        DeviceList[1].DefaultBlockSize = 64;
                        DeviceList[1].DefaultDataSize = 2560;
                        DeviceList[1].DefaultDataStartAddress = 0x3600;

                        DeviceList[2].VendorID = 0x1C40;
                        DeviceList[2].ProductID = 0x04D2;
                        DeviceList[2].DefaultBlockSize = 64;
                        DeviceList[2].DefaultDataSize = 2560;
                        DeviceList[2].DefaultDataStartAddress = 0x3600;

                        DeviceList[3].VendorID = 0x1C40;
                        DeviceList[3].ProductID = 0x04D6;
                        DeviceList[3].DefaultBlockSize = 64;
                        DeviceList[3].DefaultDataSize = 2560;
                        DeviceList[3].DefaultDataStartAddress = 0x3600;

                        DeviceList[4].VendorID = 0x1C40;
                        DeviceList[4].ProductID = 0x04D4;
                        DeviceList[4].DefaultBlockSize = 64;
                        DeviceList[4].DefaultDataSize = 2560;
                        DeviceList[4].DefaultDataStartAddress = 0x3600;
                        break;
                    }
                default:
                    return false;
           }

           return true;
       }

        #endregion

        #region "  Load, file, save "

        //--------------------------------------------------
        // Load matrix data file into Buffer
        //--------------------------------------------------
        public bool Load(string fileName)
        {
            // Clearing first means bytes past a shorter new file read as zero rather than
            // leftovers from an earlier load.
            Array.Clear(LoadedDataBuffer, 0, LoadedDataBuffer.Length);

            LoadedDataSize = 0;
            LoadedChecksum = 0;

            GenericHid.Common.DisplayResultNextLine("Load File: ");
            GenericHid.Common.DisplayResultSameLine(fileName);

            // Errors opening the file propagate to the caller as exceptions.
            FileStream fs = File.OpenRead(fileName);
            BinaryReader br = new BinaryReader(fs);
            // A file longer than 0x10000 bytes makes CopyTo throw, because the destination array
            // is too short.
            br.ReadBytes((int)fs.Length).CopyTo(LoadedDataBuffer, 0);

            LoadedDataSize = (int)fs.Length;

            LoadedChecksum = CalculateChecksum(LoadedDataBuffer, LoadedDataSize);

            // An empty file clears MatrixDataFileName, but Load still returns true, so callers
            // must check LoadedDataSize.
            if (LoadedDataSize == 0)
            {
                MatrixDataFileName = "";
                GenericHid.Common.DisplayResultNextLine("Load matrix data file failed: empty file");
            }
            else
            {
                MatrixDataFileName = fileName;
                GenericHid.Common.DisplayResultNextLine("Load matrix data file suscessfully: Size = " + LoadedDataSize + " Checksum = 0x" + LoadedChecksum.ToString("X"));
            }
            fs.Close();

            return true;
        }

        //--------------------------------------------------
        // Search the specific target devices
        //--------------------------------------------------
        public bool FindDevice()
        {
            // Detection state is read afterwards through Commander.myDeviceDetected rather than
            // from this return value.
            bool result = Commander.FindTheHid(false);
            return result;
        }

        #endregion

        #region "  Program/Read/Verify "

        //--------------------------------------------------
        // Program 
        // Find the device and program all buffers to device
        //--------------------------------------------------
        public bool Program()
        {
            // Discovery is tried once; the second check aborts if the device is still not
            // detected.
            if (!Commander.myDeviceDetected) FindDevice();
            if (!Commander.myDeviceDetected) return false;


            if (LoadedDataSize == 0)
            {
                GenericHid.Common.DisplayResultNextLine("Loaded buffer is empty, so cannot proceed program action.");
                return false;
            }
            ProgramCounter++;


            // The device is switched before the size check, so every failure path below calls
            // ResetToAppCode(false) to switch it back.
            Commander.ResetToBootCodeIfNeeded();


            // Sizes must match exactly. A 2048-byte file against a DataSize of 2560 is rejected
            // before anything is written.
            if (Commander.DataSize != LoadedDataSize)
            {
                GenericHid.Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedDataSize + " vs TargetBufferSize = " + Commander.DataSize);
                Commander.ResetToAppCode(false);
                return false;
            }


            Commander.Write(Commander.DataStartAddress, LoadedDataSize, LoadedDataBuffer, 0);

            // Passing false keeps the device in boot code after the read-back, so this method can
            // call ResetToAppCode(true) itself once the data matches.
            if (Verify(false))
            {
                GenericHid.Common.DisplayResultNextLine("Verification passed.");

                if (!Commander.ResetToAppCode(true))
                {
                    GenericHid.Common.DisplayResultNextLine("Reset to AppCode failed.");
                    return false;
                }
            }
            else
            {
                GenericHid.Common.DisplayResultNextLine("Verification failed.");
                Commander.ResetToAppCode(false);
                return false;
            }
            return true;
        }

        //--------------------------------------------------
        // Verify 
        // Find the device and Verify matrix data from device
        //--------------------------------------------------
        public bool Verify(bool bFind)
        {
            // Tries discovery once, then compares the whole device region with the loaded buffer.
            // With bFind true, the device is returned to app code before the comparison.
            if (!Commander.myDeviceDetected)
            {
                FindDevice();
            }
            if (Commander.myDeviceDetected)
            {
                if (LoadedDataSize == 0)
                {
                    GenericHid.Common.DisplayResultNextLine("Loaded buffer is empty, so cannot proceed verify action.");
                    return false;
                }

                Commander.ResetToBootCodeIfNeeded();

                // Unlike Read, the buffer is not cleared first, but only the first DataSize bytes
                // are compared.
                Commander.Read(Commander.DataStartAddress, Commander.DataSize, VerifyDataBuffer, 0);

                VerifyDataSize = Commander.DataSize;
                VerifyChecksum = CalculateChecksum(VerifyDataBuffer, VerifyDataSize);

                if (bFind)
                {
                    // The device leaves boot code here only when AppType is 1, and this happens
                    // whether or not the comparison below passes.
                    if (Commander.AppType == 1) 
                    Commander.ResetToAppCode(false);
                }

                if (VerifyDataSize != LoadedDataSize)
                {
                    // The printed target size is Commander.DataSize, which equals VerifyDataSize
                    // at this point.
                    GenericHid.Common.DisplayResultNextLine("Matrix Data File: Size is not matched. LoadedBufferSize = " + LoadedDataSize + " vs TargetBufferSize = " + Commander.DataSize);
                    return false;
                }

                // Stops at the first differing byte. The reported value is an offset from
                // DataStartAddress, so 0x10 means device address DataStartAddress + 0x10.
                for (long i = 0; i < VerifyDataSize; i++)
                {
                    if (VerifyDataBuffer[i] != LoadedDataBuffer[i])
                    {
                        GenericHid.Common.DisplayResultNextLine("Matrix Data File: not matched at address 0x" + i.ToString("X") + " and LoadedBufferChecksum = 0x" + LoadedChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + VerifyChecksum.ToString("X"));
                        return false;
                    }
                }
            }
            else return false;
            return true;
        }

        //--------------------------------------------------
        // Read 
        // Find the device and read matrix data from device
        //--------------------------------------------------
        public bool Read()
        {
            // Read returns true even when no device is found; in that case VerifyDataSize stays
            // zero, and a later Save writes an empty file.
            Array.Clear(VerifyDataBuffer, 0, VerifyDataBuffer.Length);

            VerifyDataSize = 0;
            VerifyChecksum = 0;

            if (!Commander.myDeviceDetected) FindDevice();

            if (Commander.myDeviceDetected)
            {
                Commander.ResetToBootCodeIfNeeded();

                Commander.Read(Commander.DataStartAddress, Commander.DataSize, VerifyDataBuffer, 0);

                VerifyDataSize = Commander.DataSize;
                VerifyChecksum = CalculateChecksum(VerifyDataBuffer, VerifyDataSize);

                GenericHid.Common.DisplayResultNextLine("ReadBuffer: Size = " + VerifyDataSize + ", Checksum = 0x" + VerifyChecksum.ToString("X"));

                // Switches the device back to app code only when AppType is 1; otherwise it stays
                // in its current mode.
                if (Commander.AppType == 1)
                {
                    Commander.ResetToAppCode(false);
                }
            }
            return true;
        }

        /// <summary>
        /// File.Create overwrites an existing file. The stream is closed here after the stream
        /// overload writes to it.
        /// </summary>
        public bool Save(string fileName)
        {
            bool result;
            FileStream fileStream = File.Create(fileName);

            result = Save(fileStream);
            fileStream.Close();

            return result;
        }

        /// <summary>
        /// The caller owns the stream and this method does not close it, so callers can write into
        /// an open stream.
        /// </summary>
        public bool Save(Stream dataStream)
        {
            BinaryWriter bw = new BinaryWriter(dataStream);
            // Writes VerifyDataSize bytes from offset 0; the loaded buffer is never saved by this
            // method.
            bw.Write(VerifyDataBuffer, 0, (int)VerifyDataSize);

            return true;
        }

        #endregion

        #region "  Helper Methods "

        /// <summary>
        /// Adds each byte as an unsigned value into a long. The 64 KB buffer cannot overflow it:
        /// the maximum is 0xFF × 0x10000 = 0xFF0000. A dataSize larger than the array throws
        /// IndexOutOfRangeException.
        /// </summary>
        public long CalculateChecksum(byte[] dataBuffer, long dataSize)
        {
            long checksum = 0;
            for (long i = 0; i < dataSize; i++)
            {
                checksum += dataBuffer[i];
            }
            return checksum;

        }

        #endregion

        #endregion
    }
}
#endregion
