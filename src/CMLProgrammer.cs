/*
 * Runs load, program, verify, read and save cycles of a 64 KB image against a device through one
 * CMLCommander, and writes outcomes and numeric result codes to the commander's ResultFile. Load
 * and Read fill LoadedDataBuffer; Program writes that buffer to the device's data area and then
 * calls Verify, which reads the area back into VerifyDataBuffer and compares sizes and bytes. Each
 * device operation first calls FindDevice, which re-runs the HID search, so the data address and
 * size come from the device each time. Checksums are plain byte sums used only for reporting.
 */
using System;
using System.IO;

namespace GenericHid
{
    class CMLProgrammer
    {
        /// <summary>
        /// SelectProduct accepts only the enum's single member.
        /// </summary>
        public enum SkProduct
        {
            SK5100 = 0x5100,
        }

        public Device[] DeviceList;
        /// <summary>
        /// 65536 bytes covers the 16-bit address range that the commander's Read and Write work in.
        /// </summary>
        public byte[] LoadedDataBuffer = new byte[65536];
        public byte[] VerifyDataBuffer = new byte[65536];
        public long LoadedDataSize;
        public long LoadedChecksum;
        public long VerifyDataSize;
        public long VerifyChecksum;
        /// <summary>
        /// Incremented once for each Program call that finds a device, and shown in the pass and
        /// fail lines.
        /// </summary>
        public int ProgramCounter;   // how many times are the programmer done.
        public int[] ReturnValueArray;
        /// <summary>
        /// ReturnValueArray holds these codes in declaration order, so index 1 is -1001, index 4 is
        /// -1004 and index 6 is -1006.
        /// </summary>
        public int success = 0;
        public int notFoundDevice = -1001;
        public int dataSizeNotEqual = -1002;
        public int dataContentsNotEqual = -1003;
        public int fileNotExist = -1004;
        public int fileNameMissing = -1005;
        public int saveToFileFailed = -1006;


        public CMLProgrammer.SkProduct SkProductID;
        public CMLCommander cMLCommander = new CMLCommander();


        public CMLProgrammer()
        {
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

            ReturnValueArray = new int[] { success, notFoundDevice, dataSizeNotEqual, dataContentsNotEqual,
                                            fileNotExist, fileNameMissing, saveToFileFailed };
        }

        /// <summary>
        /// Fills DeviceList with five entries that share one vendor ID, a 64-byte block, a
        /// 0x0A00-byte data area and a start of 0x3600; any other value returns false and leaves
        /// DeviceList as it was.
        /// </summary>
        public bool SelectProduct(SkProduct skProductID)
        {
            switch (skProductID)
            {
                case SkProduct.SK5100:
                    SkProductID = skProductID;
                    DeviceList = new Device[5];
                    // SK5100 PEP-KP Keyboard
                    DeviceList[0].VendorID = 0x1C40;
                    DeviceList[0].ProductID = 0x04D0;  // SK5100 PEP-KP Keyboard
                    DeviceList[0].DefaultBlockSize = 64;
                    DeviceList[0].DefaultDataSize = 0x0A00;
                    DeviceList[0].DefaultDataStartAddress = 0x3600;
                    // SK5020 (SK5100 PEP-KP Keyboard)
                    DeviceList[1].VendorID = 0x1C40;
                    DeviceList[1].ProductID = 0x04D1;  //:SK5020 PEP-KP Keyboard
                    DeviceList[1].DefaultBlockSize = 64;
                    DeviceList[1].DefaultDataSize = 0x0A00;
                    DeviceList[1].DefaultDataStartAddress = 0x3600;
                    // SK5010 (SK5100 PEP-KP Keyboard)
                    DeviceList[2].VendorID = 0x1C40;
                    DeviceList[2].ProductID = 0x04D2;  // SK5010 PEP-KP Keyboard
                    DeviceList[2].DefaultBlockSize = 64;
                    DeviceList[2].DefaultDataSize = 0x0A00;
                    DeviceList[2].DefaultDataStartAddress = 0x3600;
                    // SK7000 USB Touchpad
                    DeviceList[3].VendorID = 0x1C40;
                    DeviceList[3].ProductID = 0x04D6;  // SK7000 PEP-KP Touch Pad
                    DeviceList[3].DefaultBlockSize = 64;
                    DeviceList[3].DefaultDataSize = 0x0A00;
                    DeviceList[3].DefaultDataStartAddress = 0x3600;
                    // SK7020 Trackball
                    DeviceList[4].VendorID = 0x1C40;
                    DeviceList[4].ProductID = 0x04D4;  // SK7020 PEP-KP Trackball
                    DeviceList[4].DefaultBlockSize = 64;
                    DeviceList[4].DefaultDataSize = 0x0A00;
                    DeviceList[4].DefaultDataStartAddress = 0x3600;
                    break;
                default:
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Any exception while opening or loading, including an image larger than the 65536-byte
        /// buffer, is reported with code index 4.
        /// </summary>
        public bool Load(string fileName)
        {
            // read the binary file
            this.cMLCommander.ResultFile.WriteLine("FileName: " + fileName);
            try
            {
                FileStream fsIn = File.OpenRead(fileName);
                this.Load(fsIn);    // call the overload function
                this.LoadedChecksum = this.CalculateChecksum(this.LoadedDataBuffer, this.LoadedDataSize);
                fsIn.Close();
                return true;
            }
            catch (Exception)
            {
                this.cMLCommander.ResultFile.WriteLine("There no such file name!");
                this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[4] + " (File doesn't exist)");
                return false;
            }
        }


        /// <summary>
        /// Reads the whole stream by its Length, so the stream must support Length; buffer bytes
        /// past the new size keep their old contents.
        /// </summary>
        public bool Load(Stream dataStream)
        {
            BinaryReader Reader = new BinaryReader(dataStream);
            Reader.ReadBytes((int)dataStream.Length).CopyTo(this.LoadedDataBuffer, 0);
            this.LoadedDataSize = (int)dataStream.Length;
            return true;
        }


        public bool FindDevice()
        {
            bool myDeviceFound = false;
            myDeviceFound = this.cMLCommander.FindTheHid(this.DeviceList);
            return myDeviceFound;
        }


        /// <summary>
        /// Programming requires the image size to equal the device's DataSize exactly, for example
        /// a 0x0A00-byte image for a 0x0A00-byte area. It then writes from DataStartAddress and
        /// verifies by reading back through a fresh detection.
        /// </summary>
        public bool Program()
        {
            FindDevice();
            if (this.cMLCommander.myDeviceDetected)
            {
                this.ProgramCounter++;
                if (this.cMLCommander.DataSize != this.LoadedDataSize)
                {
                    this.cMLCommander.ResultFile.WriteLine("Device is found.");
                    this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[2] + " (ProgramData block size is not matched)");
                    this.cMLCommander.ResultFile.WriteLine("LoadedBufferSize = " + this.LoadedDataSize.ToString() + " vs TargetBufferSize = " + this.cMLCommander.DataSize.ToString());
                    this.cMLCommander.ResultFile.WriteLine("Validation --- FAILED (" + this.ProgramCounter + ")");
                    return false;
                }
                else
                {
                    this.cMLCommander.ResultFile.WriteLine("Device is found. ");
                    this.cMLCommander.DeviceInfoToString();
                    this.cMLCommander.Write(this.cMLCommander.DataStartAddress, this.LoadedDataSize, this.LoadedDataBuffer, 0);
                    // calculate checksum
                    this.LoadedChecksum = CalculateChecksum(this.LoadedDataBuffer, this.LoadedDataSize);
                    // do verification
                    if (Verify() == true)
                    {
                        this.cMLCommander.ResultFile.WriteLine("Verification --- PASSED (" + this.ProgramCounter + ")");
                       
                        return true;
                    }
                    else
                    {
                        this.cMLCommander.ResultFile.WriteLine("Verification --- FAILED (" + this.ProgramCounter + ")");
                        return false;
                    }
                }
            }
            else
            {
                // The image checksum is still logged when no device is found.
                this.LoadedChecksum = CalculateChecksum(this.LoadedDataBuffer, this.LoadedDataSize);
                this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[1] + " (Device is not found)");
                this.cMLCommander.ResultFile.WriteLine("LoadedBufferChecksum: 0x" + this.LoadedChecksum.ToString("X"));
                return false;
            }
        }


        // Verify the data loaded from the keyboard with the data in the loadedBuffer
        public bool Verify()
        {
            // Re-detects the device, reads DataSize bytes from DataStartAddress into
            // VerifyDataBuffer, checks the size and then compares byte by byte; the first
            // differing byte logs both checksums and returns false.
            FindDevice();
            if (this.cMLCommander.myDeviceDetected)
            {
                this.cMLCommander.Read(this.cMLCommander.DataStartAddress, this.cMLCommander.DataSize, this.VerifyDataBuffer, 0);
                this.VerifyDataSize = this.cMLCommander.DataSize;
                this.VerifyChecksum = CalculateChecksum(this.VerifyDataBuffer, this.VerifyDataSize);
                // verify the size of dataSize of both sides
                if (this.VerifyDataSize != this.LoadedDataSize)
                {
                    this.cMLCommander.ResultFile.WriteLine("Device is found.");
                    this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[2] + " (VerifyData block size is not matched)");
                    this.cMLCommander.ResultFile.WriteLine("LoadedBufferSize = " + this.LoadedDataSize.ToString() + " vs TargetBufferSize = " + this.VerifyDataSize.ToString());
                    return false;
                }
                else
                {
                    for (long i = 0; i < this.VerifyDataSize; i++)
                    {
                        if (this.VerifyDataBuffer[i] != this.LoadedDataBuffer[i])
                        {
                            this.cMLCommander.ResultFile.WriteLine("Device is found.");
                            this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[3] + " (VerifyData contents are not matched)");
                            this.cMLCommander.ResultFile.WriteLine("LoadedBufferChecksum = 0x" + this.LoadedChecksum.ToString("X") + " vs TargetBufferChecksum = 0x" + this.VerifyChecksum.ToString("X"));
                            return false;
                        }
                    }
                    return true;
                }
            }
            else
            {
                this.LoadedChecksum = CalculateChecksum(this.LoadedDataBuffer, this.LoadedDataSize);
                this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[1] + " (Device is not found)");
                this.cMLCommander.ResultFile.WriteLine("LoadedBufferChecksum: 0x" + this.LoadedChecksum.ToString("X"));
                return false;
            }
        }


        /// <summary>
        /// Reads the device's data area into LoadedDataBuffer, so that Save or Program can use it
        /// afterwards.
        /// </summary>
        public bool Read()
        {
            FindDevice();
            if (this.cMLCommander.myDeviceDetected)
            {
                this.cMLCommander.Read(this.cMLCommander.DataStartAddress, this.cMLCommander.DataSize, this.LoadedDataBuffer, 0);
                this.LoadedDataSize = this.cMLCommander.DataSize;
                this.LoadedChecksum = this.CalculateChecksum(this.LoadedDataBuffer, this.LoadedDataSize);
                return true;
            }
            else
            {
                this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[1] + " (Device is not found)");
                this.cMLCommander.ResultFile.WriteLine("ReadBufferChecksum: 0x0000");
                return false;
            }
        }


        /// <summary>
        /// File.Create replaces any existing file; a failure to create or write it is reported with
        /// code index 6.
        /// </summary>
        public bool Save(string fileName)
        {
            try
            {
                bool ret;
                FileStream fsOut = File.Create(fileName);
                ret = this.Save(fsOut);
                fsOut.Close();
                this.cMLCommander.ResultFile.WriteLine("Save Completed.");
                return ret;
            }
            catch (Exception)
            {
                this.cMLCommander.ResultFile.WriteLine("ReturnValue: " + this.ReturnValueArray[6] + " (Save to file failed)");
                return false;
            }
        }

        /// <summary>
        /// Writes only the first LoadedDataSize bytes of LoadedDataBuffer.
        /// </summary>
        public bool Save(Stream dataStream)
        {
            BinaryWriter writer = new BinaryWriter(dataStream);
            writer.Write(this.LoadedDataBuffer, 0, (int)this.LoadedDataSize);
            return true;
        }


        /// <summary>
        /// Adds the bytes as unsigned values into a long without wrapping, so the bytes 0xFF and
        /// 0x01 sum to 0x100.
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
    }
}
