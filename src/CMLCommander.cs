/*
 * Programs a device's flash over HID feature reports. FindTheHid goes through the system's HID
 * device paths and keeps the first device whose feature reports are at least 7 bytes and which
 * answers both the device-info and flash-geometry queries. Each Cmd method fills the shared 8-byte
 * MessageBuffer and calls Execute, which sends it as a feature report and polls for the reply in
 * ResponseBuffer; the Cmd method may then copy reply fields into BlockSize, DataStartAddress,
 * DataSize, WriteAddress or ReadData. Read and Write split an address range into block-sized
 * pieces and move each piece through the device's temporary buffer in small packets. FindTheHid
 * must succeed first, because it sets hidHandle, MaxDataLen and BlockSize, which every later call
 * relies on.
 */
using System;
using System.Windows.Forms;
using System.Text; //for encodings
using System.Security.Permissions;
using System.IO;
using Microsoft.Win32.SafeHandles;
using System.Runtime.InteropServices;

using System.Diagnostics;

namespace GenericHid
{
    class CMLCommander
    {
        /// <summary>
        /// Both writers are opened when an instance is constructed: the log is opened for append,
        /// so earlier runs are kept, while the report file is truncated.
        /// </summary>
        public const string conResultLogFileName = "Results_Log_File.txt";
        public const string conResultFileName = "Result_Report_File.txt";
        /// <summary>
        /// Command codes are all at or above CMD_MIN, and Execute treats a reply whose first byte
        /// is still at or above CMD_MIN as not yet answered.
        /// </summary>
        public const byte CMD_MIN                      = 0x80;
        public const byte CMD_GET_DEVICE_INFO          = 0x81;
        public const byte CMD_FLASH_BLOCK_OPERATION    = 0x82;
        public const byte CMD_SET_GET_TEMPBUF_WRITE_ADDRESS = 0x83;
        public const byte CMD_TEMPBUF_SEQUENTIAL_WRITE = 0x84;
        public const byte CMD_TEMPBUF_SEQUENTIAL_READ  = 0x85;

        /// <summary>
        /// Status values the device returns in reply byte 1; ERR_TIMEOUT and ERR_NO_FEATURE_SUPPORT
        /// are also set locally by Execute.
        /// </summary>
        public const byte ERR_OK               = 0x00;
        public const byte ERR_INVALID_ADDRESS  = 0x01;
        public const byte ERR_WRONG_PASSWORD   = 0x02;
        public const byte ERR_INVALID_PARAMETER = 0x03;
        public const byte ERR_WRITE_ERROR      = 0x04;
        public const byte ERR_READ_ERROR       = 0x05;
        public const byte ERR_UNKNOWN_COMMAND  = 0x06;
        public const byte ERR_TIMEOUT          = 0x30;
        public const byte ERR_NO_FEATURE_SUPPORT = 0x31;

        /// <summary>
        /// Size of MessageBuffer and ResponseBuffer; Execute copies at most this many bytes each
        /// way, even when the device's feature report is longer.
        /// </summary>
        const int MAX_PACKET_LENGTH = 8;
        const int MAX_RESPONSE_TIME = 2000;    // ms
        /// <summary>
        /// The device reports its block size in units of this many bytes, so a reply byte of 8
        /// gives a 64-byte block.
        /// </summary>
        const int BLOCK_SIZE_UNIT = 8;         // 8 Bytes

        bool exclusiveAccess;
        FileStream fileStreamDeviceData;
        SafeFileHandle hidHandle;
        string hidUsage;      // Usage for the hid
        public bool myDeviceDetected;
        public string myDevicePathName;

        IntPtr NotifyForm;    // needed for windows message notification
        public IntPtr deviceNotificationHandle;

        /// <summary>
        /// Set by FindTheHid to min(FeatureReportByteLength - 1, 8). A read packet carries
        /// MaxDataLen - 1 data bytes behind one status byte, and a write packet carries MaxDataLen
        /// - 2 behind the command and length bytes.
        /// </summary>
        int MaxDataLen;
        Guid HidGuid;
        
        // Message & Response buffer has 8 bytes length
        byte[] MessageBuffer;
        byte[] ResponseBuffer;
        
        byte ErrorCode;
        /// <summary>
        /// The device's write offset in its temporary buffer, echoed in reply byte 1 after a
        /// set-address or sequential-write command; Write compares it with its own running offset.
        /// </summary>
        UInt16 WriteAddress;
        byte ReadLength;
        byte BlockID;
        
        public StreamWriter ResultLogFile = File.AppendText(conResultLogFileName);
        public StreamWriter ResultFile = new StreamWriter(conResultFileName);

        Debugging MyDebugging = new Debugging();

        // Object for managing and communicating with the hid class.
        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        Hid MyHid = new Hid();

        /// <summary>
        /// Placed in byte 0 of every outgoing and incoming feature report.
        /// </summary>
        byte ReportID = 0;
        
        public UInt16 PartNumber;
        public byte Version;
        public byte Revision;

        /// <summary>
        /// Payload of the most recent sequential read; Read copies it into the caller's buffer
        /// before issuing the next packet.
        /// </summary>
        byte[] ReadData = new byte[MAX_PACKET_LENGTH];
        /// <summary>
        /// BlockSize, DataStartAddress and DataSize are filled from the device by a GetInfo block
        /// operation, which FindTheHid runs during detection.
        /// </summary>
        public long BlockSize;
        public long DataStartAddress;
        public long DataSize;
        /// <summary>
        /// Used as DataSize when the device reports zero data blocks.
        /// </summary>
        const long DefaultDataSize = 0x0A00;

        public CMLCommander()
        {
            // constructor of the class Commander
            MessageBuffer = new byte[MAX_PACKET_LENGTH];
            ResponseBuffer = new byte[MAX_PACKET_LENGTH];
        }


        /// <summary>
        /// Stores the window handle used for device-change notifications.
        /// </summary>
        public void Init(IntPtr notify)
        {
            NotifyForm = notify;
        }


        /// <summary>
        /// Reads length bytes starting at startAddr into buffer from position index, one block at a
        /// time: the block is loaded into the device's temporary buffer, and then slices are read
        /// from it. Example with BlockSize 64 and MaxDataLen 8: startAddr 70 is block 1, offset 6;
        /// slices of 7 bytes bring the offset to 62, and then a 2-byte slice ends the block.
        /// Addresses are handled as 16-bit values, because EndAddr is a UInt16.
        /// </summary>
        public bool Read(long startAddr, long length, byte[] buffer, long index)
        {
            UInt16 EndAddr = (UInt16)(startAddr + length);
            byte measuredBlkID;
            byte measuredAddr;
            byte measuredLength;
            while (startAddr < EndAddr)
            {
                // Block index and offset within the block come from dividing the absolute address
                // by BlockSize.
                measuredBlkID = (byte)(startAddr / BlockSize);
                if (!CmdFlashBlockOperation(measuredBlkID, FlashOperation.Read)) return false;
                measuredAddr = (byte)(startAddr % BlockSize);
                bool DataIsRemaining = false;
                while (DataIsRemaining == false)
                {
                    // A slice is limited to MaxDataLen - 1 bytes; when the rest of the block fits,
                    // it is the last slice of this block, and the flag ends the inner loop.
                    if ((BlockSize - measuredAddr) > (MaxDataLen - 1))
                    {
                        measuredLength = (byte)(MaxDataLen - 1);
                    }
                    else
                    {
                        measuredLength = (byte)(BlockSize - measuredAddr);
                        DataIsRemaining = true;
                    }
                    // Clamps the slice so it never reads past the requested end; reaching the end
                    // also ends the inner loop.
                    if ((startAddr + measuredLength) > EndAddr)
                    {
                        measuredLength = (byte)(EndAddr - startAddr);
                        DataIsRemaining = true;
                    }
                    // Reads measuredLength bytes at offset measuredAddr of the temporary buffer
                    // into ReadData.
                    if (!CmdTempBufSequentialRead(measuredAddr, measuredLength)) return false;
                    for (int i = 0; i < measuredLength; i++)
                        buffer[index + i] = ReadData[i];
                    measuredAddr += measuredLength;
                    index += measuredLength;
                    startAddr += measuredLength;
                }
            }
            ResultFile.WriteLine("Read Completed.");
            return true;
        }

        /// <summary>
        /// Writes length bytes from buffer, starting at index, to the device at startAddr. For each
        /// block it loads the block into the temporary buffer, sets the write offset, streams
        /// slices of at most MaxDataLen - 2 bytes, and then commits the block to flash. With
        /// MaxDataLen 8, a full 64-byte block takes ten 6-byte packets and one 4-byte packet.
        /// </summary>
        public bool Write(long startAddr, long length, byte[] buffer, long index)
        {

            UInt16 EndAddr = (UInt16)(startAddr + length);
            byte measuredBlkID;
            byte measuredAddr;
            byte measuredLength;
            while (startAddr < EndAddr)
            {
                measuredBlkID = (byte)(startAddr / BlockSize);
                // The block is read into the temporary buffer before any bytes are overwritten,
                // and it is committed by the Write operation after the inner loop.
                if (!CmdFlashBlockOperation(measuredBlkID, FlashOperation.Read)) return false;
                measuredAddr = (byte)(startAddr % BlockSize);
                if (!CmdSetTempBufWriteAddr(measuredAddr)) return false;
                bool DataIsRemaining = false;
                while (DataIsRemaining == false)
                {
                    if ((BlockSize - measuredAddr) > (MaxDataLen - 2))
                    {
                        measuredLength = (byte)(MaxDataLen - 2);
                    }
                    else
                    {
                        measuredLength = (byte)(BlockSize - measuredAddr);
                        DataIsRemaining = true;
                    }
                    if ((startAddr + measuredLength) > EndAddr)
                    {
                        measuredLength = (byte)(EndAddr - startAddr);
                        DataIsRemaining = true;
                    }
                    if (!CmdTempBufSequentialWrite(measuredLength, buffer, index)) return false;
                    measuredAddr += measuredLength;
                    // The device's echoed offset must match the locally advanced offset after
                    // every packet; on a mismatch the method returns before the block is
                    // committed.
                    if (WriteAddress != measuredAddr) return false;
                    index += measuredLength;
                    startAddr += measuredLength;
                }
                // Commits the temporary buffer to the block that was loaded at the top of this
                // iteration.
                if (!CmdFlashBlockOperation(measuredBlkID, FlashOperation.Write)) return false;
            }
            ResultFile.WriteLine("Write Completed.");
            return true;
        }




        /// <summary>
        /// The reply carries the part number little-endian in bytes 1 and 2, so bytes 0x00 and 0x51
        /// give 0x5100; byte 3 is the version and byte 4 the revision.
        /// </summary>
        public bool CmdGetDeviceInfo()
        {
            MessageBuffer[0] = CMD_GET_DEVICE_INFO;
            bool Success = Execute();
            if (Success)
            {
                Version = ResponseBuffer[3];
                Revision = ResponseBuffer[4];
                PartNumber = (UInt16)(ResponseBuffer[2] * 256 + ResponseBuffer[1]);
            }
            return Success;
        }

        /// <summary>
        /// Message layout: command in byte 0, the same fixed pair in bytes 1 and 2 on every call,
        /// the block ID in byte 3 (forced to 0 for GetInfo), 0 in byte 4, and the operation in byte
        /// 5. A GetInfo reply gives the block size in 8-byte units in byte 1, the start block
        /// little-endian in bytes 2 and 3, and the data block count in byte 4.
        /// </summary>
        public bool CmdFlashBlockOperation(byte blockID, FlashOperation operation)
        {
            MessageBuffer[0] = CMD_FLASH_BLOCK_OPERATION;
            MessageBuffer[1] = 0x53;
            MessageBuffer[2] = 0x6B;
            if (operation == FlashOperation.GetInfo) MessageBuffer[3] = 0x00;
            else MessageBuffer[3] = blockID;
            MessageBuffer[4] = 0x00;
            MessageBuffer[5] = (byte)operation;
            bool Success = Execute();
            if (Success && (operation == FlashOperation.GetInfo))
            {
                BlockSize = ResponseBuffer[1] * BLOCK_SIZE_UNIT;
                // The address and size are updated only when bytes 2 and 3 differ from this exact
                // pair; otherwise DataStartAddress and DataSize keep their previous values, which
                // start at 0. For example, bytes 0xD8, 0x00 with a 64-byte block give 216 × 64 =
                // 0x3600, and a byte 4 of 40 gives 40 × 64 = 0x0A00.
                if ((ResponseBuffer[2] != 0x6B) || (ResponseBuffer[3] != 0))
                {
                    DataStartAddress = (ResponseBuffer[3] * 256 + ResponseBuffer[2]) * BlockSize;
                    if (ResponseBuffer[4] != 0) DataSize = ResponseBuffer[4] * BlockSize;
                    else DataSize = DefaultDataSize;
                }
            }
            return Success;
        }

        /// <summary>
        /// Sets the temporary-buffer offset for the next sequential writes and records the device's
        /// echoed offset.
        /// </summary>
        public bool CmdSetTempBufWriteAddr(byte writeAddress)
        {
            MessageBuffer[0] = CMD_SET_GET_TEMPBUF_WRITE_ADDRESS;
            MessageBuffer[1] = writeAddress;
            MessageBuffer[2] = 0x00;
            bool Success = Execute();
            if (Success)
            {
                WriteAddress = ResponseBuffer[1];
            }
            return Success;
        }

        /// <summary>
        /// Byte 1 holds the count and bytes 2 onward the data, so an 8-byte message fits at most 6
        /// data bytes, which matches Write's MaxDataLen - 2 limit.
        /// </summary>
        public bool CmdTempBufSequentialWrite(byte length, byte[] buffer, long index)
        {
            MessageBuffer[0] = CMD_TEMPBUF_SEQUENTIAL_WRITE;
            MessageBuffer[1] = length;
            for (int i = 0; i < length; i++)
            {
                MessageBuffer[2 + i] = buffer[index + i];
            }
            bool Success = Execute();
            if (Success)
            {
                WriteAddress = ResponseBuffer[1];
            }
            return Success;
        }

        /// <summary>
        /// Byte 1 is the count and byte 2 the offset; the reply's data starts at byte 1, so at most
        /// 7 bytes fit in the 8-byte ResponseBuffer.
        /// </summary>
        public bool CmdTempBufSequentialRead(byte readAddress, byte length)
        {
            MessageBuffer[0] = CMD_TEMPBUF_SEQUENTIAL_READ;
            MessageBuffer[1] = length;
            MessageBuffer[2] = readAddress;
            bool Success = Execute();
            if (Success)
            {
                for (int i = 0; i < length; i++)
                    ReadData[i] = ResponseBuffer[1 + i];
            }
            return Success;
        }

        /// <summary>
        /// Sends MessageBuffer as a feature report, then polls GetFeatureReport until the first
        /// reply byte drops below CMD_MIN or MAX_RESPONSE_TIME passes. If the device has no feature
        /// reports, the send fails or the poll times out, it closes the device handle and sets
        /// ErrorCode before returning false. An exception is passed to Common.HandleException, and
        /// the method returns false without closing the handle.
        /// </summary>
        public bool Execute()
        {
            byte[] InFeatureReportBuffer = null;
            byte[] OutFeatureReportBuffer = null;
            bool Success = false;
            try
            {
                ErrorCode = ERR_OK;
                if (MyHid.Capabilities.FeatureReportByteLength <= 0)
                {
                    CloseCommunications();
                    ErrorCode = ERR_NO_FEATURE_SUPPORT;
                    return false;
                }
                OutFeatureReportBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
                // the length of this buffer should be same as OutFeatureReportBuffer
		        InFeatureReportBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
	
		        // MessageBuffer is shifted up by one behind the report ID; for a 9-byte report,
		        // bytes 1 to 8 receive MessageBuffer[0..7].
		        OutFeatureReportBuffer [0] = ReportID;
		        // Copies at most the 8 bytes of MessageBuffer; the rest of a longer report stays 0.
		        for (int i = 1; i < Math.Min(OutFeatureReportBuffer.Length, MessageBuffer.Length + 1); i ++)
			        OutFeatureReportBuffer[i] = MessageBuffer[i-1];
		
		        Success = MyHid.SendFeatureReport (hidHandle, OutFeatureReportBuffer);
                if (!Success)
                {
                    CloseCommunications();
                    ErrorCode = ERR_TIMEOUT;
                    return false;
                }
                // After a flash-write commit the method busy-waits 10 ms before the first poll.
                if (MessageBuffer[0] == CMD_FLASH_BLOCK_OPERATION && MessageBuffer[5] == (byte)FlashOperation.Write)
                {
                    DateTime Start1 = DateTime.Now;
                    while ((DateTime.Now - Start1).TotalMilliseconds < 10)
                    { }
               }
                DateTime Start2 = DateTime.Now;
		        // Priming the reply byte at CMD_MIN makes the poll loop run at least once.
		        ResponseBuffer [0] = CMD_MIN;
                while (ResponseBuffer[0] >= CMD_MIN && (DateTime.Now - Start2).TotalMilliseconds < MAX_RESPONSE_TIME)
		        {
			        InFeatureReportBuffer[0] = ReportID;
			        // A failed get leaves ResponseBuffer unchanged, so polling continues until a
			        // reply arrives or time runs out.
			        Success = MyHid.GetFeatureReport (hidHandle, ref InFeatureReportBuffer);
			        if (Success)
			        {
				        for (int i = 1; i < Math.Min(InFeatureReportBuffer.Length, ResponseBuffer.Length + 1); i ++)
				        {
					        ResponseBuffer[i-1] = InFeatureReportBuffer[i];
				        }
                        ErrorCode = ResponseBuffer[1];
			        }

		        }
                // If the first byte is still a command-range value, no answer arrived within
                // MAX_RESPONSE_TIME.
                if (ResponseBuffer[0] >= CMD_MIN)
                {
                    CloseCommunications();
                    ErrorCode = ERR_TIMEOUT;
                    return false;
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
        /// Closes any current device, gets the HID class GUID and asks DeviceManagement for device
        /// paths. It then opens each path with zero access rights, reads its attributes and
        /// capabilities, and runs the two detection commands on it. The first device that passes
        /// stays open in hidHandle; the handle of every device checked and not accepted is closed.
        /// Vendor and product IDs are only logged.
        /// </summary>
        public bool FindTheHid(Device[] DeviceList)
        {
            bool DeviceFound = false;
            // The do-while stops when a device is detected or when all 128 slots have been
            // visited.
            String[] DevicePathName = new String[128];
            String functionName = "";
            HidGuid = Guid.Empty;
            int MemberIndex = 0;

            try
            {
                myDeviceDetected = false;
                // Drops any previous handle and clears myDeviceDetected, so a failed search leaves
                // nothing open.
                CloseCommunications();
                Hid.HidD_GetHidGuid(ref HidGuid);

                functionName = "GetHidGuid";

                Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                Debug.WriteLine("  GUID for system HIDs: " + HidGuid.ToString());

                // **** API function: 'FindDeviceFromGuid
                // Purpose: Retrieves the device pathnames (device paths) for USB devices 
                // with a specified GUID. Normally, applications should use SetupAPI functions 
                // to obtain device paths. This function obtains required information 
                // indirectly through other SetupAPI device functions. This function is provided 
                // in case an application or driver requires access to a device without requiring 
                // the full complement of SetupAPI routines. This function does not require
                // obtaining information iteratively from other SetupAPI functions. Accordingly, 
                // the capability of the function is limited to retrieving only requested
                // information. SetupAPI provides more comprehensive information about devices,
                // including additional information about devices found by this function.
                // Accepts: A GUID for the class of device with which to work and a reference to a list  
                // that contains the device paths of attached hids.
                // Returns: True on success, False on failure.

                bool Success = MyDeviceManagement.FindDeviceFromGuid(HidGuid, ref DevicePathName);
                if (Success)
                {
                    // Now that we know which devices are connected, get a handle to each and find out more about it.
                    MemberIndex = 0;
                    do
                    {
                        // **** API function:
                        // CreateFile
                        // Purpose: Retrieves a handle to a device.
                        // Accepts:
                        // A device path or file name returned by SetupDiGetDeviceInterfaceDetail.
                        //  0 for the dwDesiredAccess parameter. This enables querying device attributes without accessing the device.
                        // FILE_SHARE_READ | FILE_SHARE_WRITE for the dwShareMode parameter.
                        // Value for the lpSecurityAttributes parameter.
                        // OPEN_EXISTING for the dwCreationDisposition parameter.
                        // 0 for the dwFlagsAndAttributes parameter.
                        // Value for the hTemplateFile parameter.
                        // Returns: a handle that enables access to the device.
                        
						hidHandle = FileIO.CreateFile(DevicePathName[MemberIndex], 0,
                            FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);

                        functionName = "CreateFile";
                        Debug.WriteLine(MyDebugging.ResultOfAPICall(functionName));
                        Debug.WriteLine("  Returned handle: " + hidHandle.ToString());
                        
                        if (!hidHandle.IsInvalid)
                        {
                            // **** API function: 'HidD_GetAttributes'
                            // Purpose: Retrieves the Attributes of a specified top-level collection.
                            // Accepts:
                            // An open handle returned by CreateFile.
                            // A pointer to a HIDD_ATTRIBUTES structure that receives the Attributes.
                            // Returns: True on success, False on failure.
                            
                            MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);

                            DeviceFound = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);

                            if (DeviceFound)
                            {
                                Debug.WriteLine("  HIDD_ATTRIBUTES structure filled without error.");
                                Debug.WriteLine("  Structure size: " + MyHid.DeviceAttributes.Size);
                                Debug.WriteLine("  Vendor ID: " + Convert.ToString(MyHid.DeviceAttributes.VendorID, 16));
                                Debug.WriteLine("  Product ID: " + Convert.ToString(MyHid.DeviceAttributes.ProductID, 16));
                                Debug.WriteLine("  Version Number: " + Convert.ToString(MyHid.DeviceAttributes.VersionNumber, 16));

                                {
                                    //retrieves a structure with information about a device's capabilities.
                                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                                    // At least 7 bytes means MaxDataLen is at least 6. A 9-byte
                                    // report gives MaxDataLen 8, while a 7-byte report gives 6,
                                    // and so 5-byte reads and 4-byte writes.
                                    if (MyHid.Capabilities.FeatureReportByteLength >= 7)
                                    {
                                        MaxDataLen = Math.Min(MyHid.Capabilities.FeatureReportByteLength - 1, MessageBuffer.Length);
                                        myDevicePathName = DevicePathName[MemberIndex];
                                        
                                        // hidHandle and MaxDataLen must be set before these
                                        // commands, because Execute sends on hidHandle; GetInfo
                                        // also sets BlockSize, which Read and Write divide by.
                                        Success = CmdGetDeviceInfo();
                                        if (Success)
                                        {
                                            Success = CmdFlashBlockOperation(0, FlashOperation.GetInfo);
                                            if (Success)
                                            { 
                                                myDeviceDetected = true;
                                                Debug.WriteLine("  My device detected");
                                            }
                                        }
                                    }
                                    if (!myDeviceDetected)
                                    {
                                        hidHandle.Close();
                                    }
                                }
                            }
                            else
                            {
                                Debug.WriteLine("  Error in filling HIDD_ATTRIBUTES structure.");
                                myDeviceDetected = false;
                                hidHandle.Close();
                            }
                        }

                        // Keep looking until found, the last device has been examined, or there's an error.
                        MemberIndex = MemberIndex + 1;

                    }
                    while (!((myDeviceDetected) || (MemberIndex == DevicePathName.Length)));
                }
                return myDeviceDetected;
            }
            catch (Exception ex)
            {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                // Exceptions are logged and then rethrown to the caller.
                throw;
            }
        }


        // close all the access to the hid
        public void CloseCommunications()
        {
            if (fileStreamDeviceData != null)
            {
                fileStreamDeviceData.Close();
            }

            // Only a handle that exists and is still valid is closed.
            if ((hidHandle != null) && (!(hidHandle.IsInvalid)))
            {
                hidHandle.Close();
            }

            myDeviceDetected = false;
        }


        // register for Device Notification
        // Accepts:
        //  A reference to an array of devices that this application will detect.
        //  The handle of this application's form.
        // Returns:
        //  True on success, False on failure.
        public bool RegisterForDeviceNotifications(IntPtr formHandle, ref IntPtr deviceNotificationHandle)
        {
            bool Success = false;
            if (myDeviceDetected)
            {
                // Any earlier registration is stopped before registering for the detected device's
                // path; nothing is registered when no device is detected.
                if (deviceNotificationHandle != IntPtr.Zero)
                    MyDeviceManagement.StopReceivingDeviceNotifications(deviceNotificationHandle);
                Success = MyDeviceManagement.RegisterForDeviceNotifications(myDevicePathName, formHandle, HidGuid, ref deviceNotificationHandle);
            }
            return Success;
        }


        /// <summary>
        /// The part number is written in hex, and the version as hundredths, so 123 prints as 1.23.
        /// </summary>
        public void DeviceInfoToString()
        {
            ResultFile.WriteLine("PartNo: " + this.PartNumber.ToString("X"));
            ResultFile.WriteLine("Version: " + (Version / 100.0f).ToString("F"));
            ResultFile.WriteLine("Revision: " + Revision.ToString("D"));
        }

        /// <summary>
        /// The value is sent in byte 5 of a block-operation message.
        /// </summary>
        public enum FlashOperation
        {
             GetInfo  = 0x00,
             Write    = 0x01,
             Read     = 0x02
        }
    }

}
