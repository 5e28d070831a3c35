/*
 * Talks to a PS/2-attached microcontroller through a USB bridge, either a serial port or a HID
 * device whose feature reports carry the PS/2 bytes. OpenComPort picks the transport and records
 * it in myComPortDevicePID. Each Cmd method fills the shared MessageBuffer and sets MessageLength
 * and ResponseLength, then calls Execute, which dispatches on that PID and leaves reply bytes in
 * ResponseBuffer; the Cmd method then copies them into the Response_ fields. FindTheHid,
 * GetDeviceInfo, Read, Write and the boot-mode switches chain these commands and poll the upgrade
 * status through WaitForDone between steps. OpenComPort must succeed before any command, and
 * because every command shares one message buffer and one response buffer, overlapping calls would
 * overwrite each other's data.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using Microsoft.Win32.SafeHandles;
using System.Threading;
using System.Runtime.InteropServices;
using System.IO;
using System.IO.Ports;

namespace GenericHid {
    /// <summary>
    /// Holds one open transport, either the serial port or the HID handle, plus the decoded results
    /// of the most recent commands. All public state is mutable and is read directly by callers.
    /// </summary>
    class Ps2Commander {
        /// <summary>
        /// Execute sends commands over the serial port only when the detected bridge has this
        /// product ID; every other detected bridge goes through HID feature reports.
        /// </summary>
        public const ushort SK6102_PID = 0x6102;
        /// <summary>
        /// On the serial path, each message byte must get a one-byte reply. This value lets
        /// ExecuteViaComport move on to the next byte.
        /// </summary>
        public const byte PS2_ACK = 0xFA;
        /// <summary>
        /// On the serial path, this reply and any unrecognised reply make ExecuteViaComport send
        /// the same message byte again.
        /// </summary>
        public const byte PS2_RESEND = 0xFE;
        /// <summary>
        /// On the serial path, this reply causes a 50 ms pause, after which the next message byte
        /// is sent as if the byte had been acknowledged.
        /// </summary>
        public const byte PS2_ERROR = 0xfc;

        public const ushort SK5210_PID = 0x5210;
        /// <summary>
        /// Goes into byte 1 of the HID feature report when the detected product ID equals
        /// SK5210_PID.
        /// </summary>
        public const byte SK5210_CMD_PS2_RELAY = 0x8b;

        public const ushort SK5126_PID = 0x5210;
        /// <summary>
        /// Goes into byte 1 of the HID feature report for any HID bridge whose product ID is not
        /// SK5210_PID.
        /// </summary>
        public const byte SK5126_CMD_PS2_RELAY = 0x86;

        /// <summary>
        /// Written into byte 1 of the input buffer before each get-feature poll. A reply whose byte
        /// 1 is still at or above this value counts as not ready yet, and polling continues.
        /// </summary>
        public const byte ADAPTER_CMD_MIN               = 0x80;
        /// <summary>
        /// Sent as byte 4 of every outgoing feature report.
        /// </summary>
        public const byte ADAPTER_PS2_WAITING_TIME      = 0x20;

        //SK6102 MCU PS2 command set
        public const byte CMD_DISABLE = 0xf5;
        public const byte CMD_ENABLE = 0xf4;
        /// <summary>
        /// The device answers with two bytes, low byte first, which CmdGetDeviceId decodes into
        /// Response_DeviceId.
        /// </summary>
        public const byte CMD_GET_DEVICE_ID = 0xe1;
        /// <summary>
        /// Prefix byte followed by a second command byte, as CmdReset does with EXTCMD_RESET.
        /// </summary>
        public const byte CMD_EXTENDED = 0xe2;
        /// <summary>
        /// Answered with three bytes: the status byte, then a checksum low byte and high byte that
        /// are only decoded for some operation codes.
        /// </summary>
        public const byte CMD_UPGRADE_STATUS = 0xdf;
        public const byte CMD_UPGRADE_ENTER_EXIT_BOOT = 0xde;
        /// <summary>
        /// Takes the flash page number as its one parameter byte. Write follows it with WaitForDone
        /// so that the status, and with it the checksum, is refreshed.
        /// </summary>
        public const byte CMD_UPGRADE_WRITE_TEMP_TO_FLASH = 0xdd;
        /// <summary>
        /// Sends area and block bytes and expects no direct reply bytes. The result is picked up
        /// later from the status reply.
        /// </summary>
        public const byte CMD_UPGRADE_CHECKSUM = 0xdc;
        /// <summary>
        /// Write sets this to 0 before streaming each page, on every attempt.
        /// </summary>
        public const byte CMD_UPGRADE_SET_TEMP_INDEX = 0xdb;
        /// <summary>
        /// Carries exactly three data bytes per command. A page is streamed as a series of these.
        /// </summary>
        public const byte CMD_UPGRADE_WRITE_DATA = 0xda;
        public const byte CMD_UPGRADE_READ_FLASH_TO_TEMP = 0xd9;
        /// <summary>
        /// Takes a 16-bit address, low byte first. Higher address bits are dropped by
        /// CmdSetReadDataStartAddress.
        /// </summary>
        public const byte CMD_UPGRADE_SET_READ_START_ADDR = 0xd8;
        /// <summary>
        /// Returns three bytes per call. Read issues it repeatedly after a single start-address
        /// command and counts 3 addresses per call, so it relies on the device advancing its read
        /// position.
        /// </summary>
        public const byte CMD_UPGRADE_READ_DATA = 0xd7;
        //with CMD_EXTENDED
        public const byte EXTCMD_RESET = 0x7f;
        //upgrade key
        public const byte CMD_UPGRADE_KEY = 0x3a;


        //upgrade status
        public const byte UPGRADE_STATUS_UPGRADE_IN_OP = 0x80;
        public const byte UPGRADE_STATUS_GOT_ERR = 0x40;
        public const byte UPGRADE_STATUS_CHECKSUM_VERIFIED_FAILED = 0x20;
        /// <summary>
        /// Decides CurAppType (1 when set) and whether ResetToBootCodeIfNeeded or ResetToAppCode
        /// sends a boot-mode change.
        /// </summary>
        public const byte UPGRADE_STATUS_IN_BOOT_MODE = 0x10;
        /// <summary>
        /// The low nibble is an operation code. Only codes 12 and 13 make CmdGetUpgradeStatus
        /// decode a checksum.
        /// </summary>
        public const byte UPGRADE_STATUS_OP_MASK = 0x0f;
        //upgrade cmd error code
        public const byte ERR_OK = 0;
        public const byte ERR_INVALID_ADDRESS		= 1;
        public const byte ERR_WRONG_PASSWORD		= 2;
        public const byte ERR_INVALID_PARAMETER		= 3;
        public const byte ERR_WRITE_ERROR			= 4;
        public const byte ERR_READ_ERROR			= 5;
        public const byte ERR_UNKNOWN_COMMAND		= 6;
        public const byte ERR_PS2_COMM				= 7;
        public const byte ERR_FLASH_IN_OPERATION	= 8;
        public const byte ERR_PS2_BUSY				= 9;
        public const byte ERR_TASK_IN_PROCESS		= 10;
        /// <summary>
        /// These two codes are set by the Execute methods themselves: ERR_TIMEOUT when a reply is
        /// missing or not ready, ERR_NO_FEATURE_SUPPORT when the HID has no feature report.
        /// </summary>
        public const byte ERR_TIMEOUT               = 48;
        public const byte ERR_NO_FEATURE_SUPPORT = 49;
        /// <summary>
        /// Sizes MessageBuffer and ResponseBuffer. The longest message built here is 4 bytes and
        /// the longest expected response is 3.
        /// </summary>
        const int MAX_PACKET_LENGTH = 8;

        /// <summary>
        /// Used in milliseconds as three separate limits: the wait for serial reply bytes, the HID
        /// get-feature polling window, and the pause after CmdGetChecksum.
        /// </summary>
        const int MAX_RESPONSE_TIME = 100;

        const int BLOCK_SIZE_UNIT = 8;

        FileStream fileStreamDeviceData;

        /// <summary>
        /// Opened with zero access rights in OpenComPort and used only for feature reports and
        /// queue flushing. CloseCommunications closes it.
        /// </summary>
        SafeFileHandle hidHandle;
        string hidUsage;

        /// <summary>
        /// The same SerialPort object is reused across opens. OpenComPort sets its line parameters
        /// each time before opening.
        /// </summary>
        public SerialPort comport = new SerialPort();

        /// <summary>
        /// Set when either a serial or a HID bridge has been found. CloseCommunications clears it,
        /// and the OpenComPort search loop stops as soon as it is set.
        /// </summary>
        public bool myComPortDeviceDetected;
        public string myComPortDevicePathName;
        /// <summary>
        /// Drives Execute's choice of transport and the relay command byte in HID reports, so it
        /// must match the open transport.
        /// </summary>
        public ushort myComPortDevicePID;
        /// <summary>
        /// Set by FindTheHid only when the target device behind the bridge answers with the
        /// expected ID and its info reads succeed.
        /// </summary>
        public bool myDeviceDetected;
        private IntPtr NotifyForm;
        public IntPtr deviceNotificationHandle;

        private Debugging MyDebugging = new Debugging();
        public DeviceManagement MyDeviceManagement = new DeviceManagement();
        private Hid MyHid = new Hid();

        /// <summary>
        /// Byte 0 of every feature report sent and requested.
        /// </summary>
        private byte ReportID = 0x00;
        /// <summary>
        /// Feature report length minus the report ID byte. For example, a 65-byte report gives 64.
        /// </summary>
        private int MaxDataLen;

        /// <summary>
        /// Outgoing PS/2 command bytes. Only the first MessageLength bytes are sent.
        /// </summary>
        public byte[] MessageBuffer;
        public int MessageLength;
        /// <summary>
        /// Incoming reply bytes. Each Cmd method sets ResponseLength to the count it expects. A
        /// successful HID exchange replaces it with the count the bridge reports, and it is set to
        /// 0 after all retries fail.
        /// </summary>
        public byte[] ResponseBuffer;
        public int ResponseLength;
        private byte ErrorCode;

        public byte[] EventBuffer;
        public int EventLength;

        /// <summary>
        /// Used by the input- and output-report methods. ExecuteViaHid declares locals with the
        /// same names, so it does not touch these fields.
        /// </summary>
        private byte[] inputReportBuffer;
        private int bytesReadFromInputReport;
        private byte[] outputReportBuffer;

        /// <summary>
        /// Decoded copies of the last successful replies. A failed command leaves the previous
        /// values in place.
        /// </summary>
        public ushort Response_DeviceId;
        /// <summary>
        /// Only updated by a status reply whose operation code is 12 or 13, so it can hold an older
        /// checksum.
        /// </summary>
        public ushort Response_Checksum;
        public bool Response_ChecksumVerifiedFailed;
        public byte Response_UpgradeStatus;
        public byte[] Response_ReadData = new byte[3];

        /// <summary>
        /// Copies of either the app or the boot firmware info, chosen by CurAppType during the last
        /// GetDeviceInfo.
        /// </summary>
        public ushort CurFwPartNo;
        public byte CurFwVersion;
        public byte CurFwRevision;
        /// <summary>
        /// 0 when the last status reply had the boot-mode bit clear, 1 when it was set. Each
        /// successful status query rewrites it.
        /// </summary>
        public byte CurAppType;
        /// <summary>
        /// Filled by GetDeviceInfo. Its FlashPageSize drives all paging in Write, so GetDeviceInfo
        /// must have run before Write.
        /// </summary>
        public Sk7106Info AppInfo = new Sk7106Info();
        public ushort Protocol = 0;

        /// <summary>
        /// Only allocates the message and response buffers. No transport is opened until
        /// OpenComPort is called.
        /// </summary>
        public Ps2Commander() {
            MessageBuffer = new byte[MAX_PACKET_LENGTH];
            ResponseBuffer = new byte[MAX_PACKET_LENGTH];
        }

        /// <summary>
        /// Tries the serial bridge first and returns at once if its port opens. Otherwise it walks
        /// the HID device list for a bridge with an accepted vendor/product pair and feature report
        /// size. It returns myComPortDeviceDetected, and rethrows unexpected exceptions after
        /// reporting them.
        /// </summary>
        public bool OpenComPort() {
            // Releases any earlier port or handle and clears both detection flags before the
            // search starts.
            CloseComPort();
            bool success = false;
            // Filled by FindDeviceFromGuid. The search loop stops at the first match or after
            // examining all 128 entries.
            string[] devicePaths = new string[128];
            string MyFunction = "";
            Guid hidGuid = Guid.Empty;
            int memberIndex;
            bool Result = false;
            try {
                //look for 6102 Bridge
                List<string> comportNameList = Common.ComPortNames("3166", "6102");
                if(comportNameList.Count > 0) {
                    try {
                        // Opens at 9600 baud, 8 data bits, no parity, one stop bit, with 1500 ms
                        // read and write timeouts.
                        comport.BaudRate = 9600;
                        comport.DataBits = 8;
                        comport.StopBits = StopBits.One;
                        comport.Parity = Parity.None;
                        comport.PortName = comportNameList[0];
                        comport.WriteTimeout = 1500;
                        comport.ReadTimeout = 1500;
                        comport.Open();
                        myComPortDeviceDetected = true;
                        myComPortDevicePathName = comportNameList[0];
                        myComPortDevicePID = SK6102_PID;
                        // Returning here skips the HID search entirely, so Execute will use the
                        // serial path.
                        return true;
                    } catch {
                    }
                }

                // Reached when no port matched, or when opening the first match threw; that
                // exception is swallowed by the empty catch.
                myComPortDeviceDetected = false;
                // Also closes the serial port that may have failed to open, and clears the flags
                // again before the HID search.
                CloseCommunications();
                //Step 1: Retrieve the device's interface GUID from the HID DLL.
                //Store it in a GUID type variable for use when retrieving a list of 
                //the device paths for attached HID-class devices.
                Hid.HidD_GetHidGuid(ref hidGuid);

                MyFunction = "GetHidGuid";
                Debug.WriteLine(MyDebugging.ResultOfAPICall(MyFunction));
                Debug.WriteLine("  GUID for system HIDs: " + Convert.ToString(hidGuid));


                //Step 2: Retrieve the device's pathname. (Enables the application to obtain a
                //device's pathname from a device interface GUID.)
                success = MyDeviceManagement.FindDeviceFromGuid(hidGuid, ref devicePaths);

                memberIndex = 0;
                if(success) {
                    do {
                        if(devicePaths[memberIndex] != null) {
                            //Open a handle to the device.
                            //To enable retrieving information about a system mouse or keyboard,
                            //don't request Read or Write access for this handle.

                            string devPath = devicePaths[memberIndex];
                            // Access 0 allows opening keyboards and mice that the system holds
                            // exclusively, which is enough for attributes and feature reports.
                            hidHandle = FileIO.CreateFile(devPath, 0, FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE, IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                            if(hidHandle.IsInvalid) {
                                // When the open fails and the path contains "\kbd" after its first
                                // character, the open is retried with the path cut just before it.
                                // For example, "A\kbd" is retried as "A".
                                int kbdIndex = devicePaths[memberIndex].IndexOf("\\kbd");
                                if(kbdIndex > 0) {
                                    devPath = devicePaths[memberIndex].Substring(0, kbdIndex);
                                    hidHandle = FileIO.CreateFile(devPath, 0,
                                        FileIO.FILE_SHARE_READ | FileIO.FILE_SHARE_WRITE,
                                        IntPtr.Zero, FileIO.OPEN_EXISTING, 0, 0);
                                }
                            }

                            MyFunction = "CreateFile";
                            Debug.WriteLine(MyDebugging.ResultOfAPICall(MyFunction));
                            Debug.WriteLine("  Returned handle: " + Convert.ToString(hidHandle));

                            if(!hidHandle.IsInvalid) {
                                // The Size member must be set before HidD_GetAttributes fills the
                                // structure.
                                MyHid.DeviceAttributes.Size = Marshal.SizeOf(MyHid.DeviceAttributes);

                                //Retrieve the Vendor ID, Product ID, and Version Number
                                //(Enables confirming that the device is the one of interest.)
                                Result = Hid.HidD_GetAttributes(hidHandle, ref MyHid.DeviceAttributes);

                                if(Result) {
                                    Debug.WriteLine("  HIDD_ATTRIBUTES structure filled without error.");
                                    Debug.WriteLine("  Structure size: " + MyHid.DeviceAttributes.Size);
                                    Debug.WriteLine("  Vendor ID: " + Convert.ToString(MyHid.DeviceAttributes.VendorID, 16));
                                    Debug.WriteLine("  Product ID: " + Convert.ToString(MyHid.DeviceAttributes.ProductID, 16));
                                    Debug.WriteLine("  Version Number: " + Convert.ToString(MyHid.DeviceAttributes.VersionNumber, 16));

                                    //Find out if the device is a system mouse or keyboard.
                                    MyHid.Capabilities = MyHid.GetDeviceCapabilities(hidHandle);
                                    hidUsage = MyHid.GetHidUsage(MyHid.Capabilities);

                                    // Accepts only feature reports from 7 to 65 bytes long, and
                                    // only two vendor/product pairs. With a 65-byte report,
                                    // MaxDataLen becomes 64.
                                    if(MyHid.Capabilities.FeatureReportByteLength >= 0x0007 && MyHid.Capabilities.FeatureReportByteLength <= 0x0041 &&
                                        ((MyHid.DeviceAttributes.VendorID == 0x3166 && MyHid.DeviceAttributes.ProductID == SK5210_PID) ||
                                        (MyHid.DeviceAttributes.VendorID == 0x1C40 && MyHid.DeviceAttributes.ProductID == 0x04D4))) {
                                        MaxDataLen = MyHid.Capabilities.FeatureReportByteLength - 1;
                                        myComPortDeviceDetected = true;
                                        myComPortDevicePathName = devPath;
                                        myComPortDevicePID = MyHid.DeviceAttributes.ProductID;
                                    }

                                    // Closing a non-matching handle before the loop reuses
                                    // hidHandle for the next path.
                                    if(!myComPortDeviceDetected) {
                                        //There's no match. Close the handle.
                                        hidHandle.Close();
                                    }
                                } else {
                                    Debug.WriteLine("  Error in filling HIDD_ATTRIBUTES structure.");
                                    myComPortDeviceDetected = false;
                                    hidHandle.Close();
                                }
                            }
                        }

                        //Keep looking until we find the device or there are no devices left to examine.
                        memberIndex = memberIndex + 1;
                    }
                    while (!(myComPortDeviceDetected) && (memberIndex != devicePaths.Length));
                }

                // Clears any queued reports so the first command's reply is not mixed with old
                // data.
                if(myComPortDeviceDetected) {
                    //The device was detected.
                    MyHid.FlushQueue(hidHandle);
                    return myComPortDeviceDetected;
                }
                Common.DisplayResultNextLine("Comport Device is not found.");
                return myComPortDeviceDetected;
            }
            catch(Exception ex) {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);

                // The exception is reported through HandleException first, then passed on to the
                // caller.
                throw;  // Re-throw the exception.
            }
        }

        public void CloseComPort() {
            CloseCommunications();
        }

        /// <summary>
        /// Probes the device behind the bridge: disable, read the ID, and only for ID 0xe01 read
        /// the firmware info. HideDisplay suppresses output during the probe and is restored on
        /// every exit path, including exceptions. The IsInSearching parameter does not change
        /// behaviour.
        /// </summary>
        public bool FindTheHid(bool IsInSearching = false) {
            bool success = false;
            myDeviceDetected = false;
            try {
                Common.HideDisplay = true;
                success = CmdDisable();
                if(success) {
                    success = CmdGetDeviceId();
                    if(success) {
                        // Any other ID leaves myDeviceDetected false and ends in "Device is not
                        // found."
                        if(Response_DeviceId == 0xe01) {
                            success = GetDeviceInfo();
                            if(success) {
                                Common.HideDisplay = false;
                                // HideDisplay is cleared first so that the info line is shown even
                                // though the probe output was hidden.
                                Common.DisplayResultNextLine(DeviceInfoToString());
                                myDeviceDetected = true;
                            }
                        }
                    }
                }
                Common.HideDisplay = false;
                if(!myDeviceDetected) {
                    Common.DisplayResultNextLine("Device is not found.");
                }
                return myDeviceDetected;
            }
            catch(Exception ex) {
                Common.HideDisplay = false;
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);

                throw;  // Re-throw the exception.
            }
        }

        public void Init(IntPtr notify) {
            NotifyForm = notify;
        }

        /// <summary>
        /// Reads 9 bytes at 0x24 into the boot fields and 9 bytes at 2112 into the app fields, then
        /// refreshes the status so CurAppType is current before choosing the Cur values. Part
        /// numbers are little-endian: data[0]=0x34 and data[1]=0x12 give 0x1234.
        /// </summary>
        public bool GetDeviceInfo() {
            bool ret = true;
            byte[] data = new byte[9];
            ret = Read(0x24,9,data,0);
            if(!ret) {
                Common.DisplayResultNextLine("Get device boot info failed");
                return false;
            }

            AppInfo.BootFwPartNo = (ushort)(data[1] * 256 + data[0]);
            AppInfo.BootFwVersion = data[2];
            AppInfo.BootFwRevision = data[3];
            AppInfo.FlashPageSize = data[4];
            AppInfo.AppBlockStart = data[5];
            AppInfo.SettingBlock = data[6];
            AppInfo.SettingLength = data[7];

            // A fresh buffer is used so the app info is not mixed with leftover boot bytes.
            data = new byte[9];

            ret = Read(2112, 9, data, 0);
            if(!ret) {
                Common.DisplayResultNextLine("Get device app info failed");
                return false;
            }

            AppInfo.AppFwPartNo = (ushort)(data[1] * 256 + data[0]);
            AppInfo.AppFwVersion = data[2];
            AppInfo.AppFwRevision = data[3];

            // CurAppType is only set by a status query, so this call is what makes the following
            // branch reflect the device's current mode.
            ret = WaitForDone(500);
            if(!ret) {
                Common.DisplayResultNextLine("Get device status failed");
                return false;
            }

            if(CurAppType == 0) {
                CurFwPartNo = AppInfo.AppFwPartNo;
                CurFwVersion = AppInfo.AppFwVersion;
                CurFwRevision = AppInfo.AppFwRevision;
            } else {
                CurFwPartNo = AppInfo.BootFwPartNo;
                CurFwVersion = AppInfo.BootFwVersion;
                CurFwRevision = AppInfo.BootFwRevision;
            }
            return ret;
        }

        /// <summary>
        /// Sends the enter-boot command only when the status shows the boot-mode bit clear. If the
        /// device is already in boot mode, it returns true without sending anything.
        /// </summary>
        public bool ResetToBootCodeIfNeeded() {
            bool ret = WaitForDone(500);
            if(!ret) {
                Common.DisplayResultNextLine("Communication failed.");
                return false;
            }
            if((Response_UpgradeStatus & UPGRADE_STATUS_IN_BOOT_MODE) == 0) {
                ret = CmdSetBootMode(true);
                if(!ret) {
                    Common.DisplayResultNextLine("Enter boot mode failed.");
                    return false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Mirror of ResetToBootCodeIfNeeded: exits boot mode only when the boot-mode bit is set.
        /// IsSetChecksum has no effect on what it does.
        /// </summary>
        public bool ResetToAppCode(bool IsSetChecksum = false) {
            bool ret = WaitForDone(500);
            if(!ret) {
                Common.DisplayResultNextLine("Communication failed.");
                return false;
            }
            if((Response_UpgradeStatus & UPGRADE_STATUS_IN_BOOT_MODE) != 0) {
                ret = CmdSetBootMode(false);
                if(!ret) {
                    Common.DisplayResultNextLine("Exit boot mode failed.");
                    return false;
                }
            }
            return ret;
        }

        /// <summary>
        /// Sets the start address once, then reads 3 bytes per CmdReadData until at least length
        /// addresses are covered, so the count is rounded up to a multiple of 3. Bytes past the end
        /// of buffer are dropped. For example, length 8 at address 0 makes 3 reads of 9 bytes, and
        /// a 9-byte buffer keeps all nine.
        /// </summary>
        public bool Read(long startAddr, long length, byte[] buffer, long index) {
            Common.DisplayResultNextLine("Read");
            bool ret;
            long EndAddr = startAddr + length;
            ret = CmdSetReadDataStartAddress(startAddr);
            if(!ret) {
                Common.DisplayResultNextLine("Read start failed");
                return false;
            }

            while(startAddr < EndAddr) {
                Common.DisplayResultSameLine(".");
                ret = CmdReadData();
                if(ret) {
                    if(index < buffer.Length) buffer[index++] = Response_ReadData[0];
                    if(index < buffer.Length) buffer[index++] = Response_ReadData[1];
                    if(index < buffer.Length) buffer[index++] = Response_ReadData[2];
                    startAddr += 3;
                }
                else {
                    Common.DisplayResultNextLine("Read data failed.");
                    return false;
                }
            }
            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Writes buffer[index..] to flash one page at a time. Partial pages are read first and
        /// merged, and each page gets up to 5 attempts, each verified by checksum. It returns false
        /// on the first page that fails all attempts. AppInfo.FlashPageSize must be nonzero, as
        /// GetDeviceInfo sets it.
        /// </summary>
        public bool Write(long startAddr, long length, byte[] buffer, long index) {
            Common.DisplayResultNextLine("Write");
            long EndAddr = startAddr + length;
            bool ret;

            while(startAddr < EndAddr) {
                // With a page size of 64, start 100 and end 300: page 1, pageStartAddr 64,
                // pageOffset 36, pageEndAddr 128. The page is partial, so bytes 64..127 are read
                // and 28 new bytes are copied in at offset 36.
                long page = startAddr / AppInfo.FlashPageSize;
                long pageStartAddr = page * AppInfo.FlashPageSize;
                long pageOffset = startAddr % AppInfo.FlashPageSize;
                long pageEndAddr = page * AppInfo.FlashPageSize + AppInfo.FlashPageSize;
                if(pageEndAddr > EndAddr) pageEndAddr = EndAddr;
                byte[] pageBuffer = new byte[AppInfo.FlashPageSize];;
                // A page is partial when the write starts in the middle of it or the data ends
                // before its last byte. The device bytes outside the range are preserved by
                // reading them first.
                if(pageEndAddr - startAddr < AppInfo.FlashPageSize) {
                    // Hides Read's own progress output so only the write progress marks appear.
                    Common.HideDisplay = true;
                    ret = Read(pageStartAddr, AppInfo.FlashPageSize, pageBuffer, 0);
                    Common.HideDisplay = false;
                    if(!ret) { Common.DisplayResultNextLine("Read partial page data failed."); return false; }
                    Array.Copy(buffer, index, pageBuffer, pageOffset, pageEndAddr - startAddr);
                }
                else {
                    Array.Copy(buffer, index, pageBuffer, 0, AppInfo.FlashPageSize);
                }

                int i;
                // Remembers which step failed in the previous attempt, shown as a progress digit:
                // 4 for set index, 1 for data write, 2 for flash write, 3 for checksum mismatch.
                // "*" marks an attempt with no prior failure.
                int errorCode = 0;
                for(i=0; i<5; i++) {
                    Debug.WriteLine("Write flash page " + page.ToString());

                    if(errorCode == 0) Common.DisplayResultSameLine("*");
                    else { Common.DisplayResultSameLine(errorCode.ToString()); }

                    errorCode = 0;
                    // Each attempt restarts the temp index at 0 and then streams the whole page
                    // again.
                    ret = CmdSetTempIndex(0);
                    if(!ret) {
                        errorCode = 4;
                        Debug.WriteLine("Set write index failed.");
                        continue;
                    }

                    //send flash data in block by 3 bytes
                    long j = 0;
                    byte[] data = new byte[3];
                    // Sends the page in 3-byte groups, zero-padding the last group. With a page
                    // size of 64 that is 22 writes, the last carrying one page byte and two zeros.
                    while(j < AppInfo.FlashPageSize) {
                        Array.Clear(data, 0, data.Length);
                        if(j < AppInfo.FlashPageSize) data[0] = pageBuffer[j];
                        j++;
                        if(j < AppInfo.FlashPageSize) data[1] = pageBuffer[j];
                        j++;
                        if(j < AppInfo.FlashPageSize) data[2] = pageBuffer[j];
                        j++;
                        ret = CmdWriteData(data);
                        if(!ret) {
                            errorCode = 1;
                            break;
                        }
                    }
                    if(errorCode != 0) {
                        Debug.WriteLine("Write data failed.");
                        continue;
                    }

                    //write to flash
                    ret = CmdWriteTempToFlash((byte)page);
                    if(!ret) {
                        errorCode = 2;
                        Debug.WriteLine("Write flash page failed.");
                        continue;
                    }

                    // A 16-bit sum of the page bytes that wraps modulo 65536. For example, 64
                    // bytes of 0xFF sum to 0x3FC0. It is compared with the checksum refreshed by
                    // the WaitForDone inside CmdWriteTempToFlash.
                    ushort checksum = 0;
                    j = 0;
                    while(j < AppInfo.FlashPageSize) {
                        checksum += pageBuffer[j];
                        j++;
                    }
                    if(Response_Checksum != checksum) {
                        errorCode = 3;
                        Debug.WriteLine("Write flash page checksum failed. calculated checksum = " + checksum.ToString("X") + " response checksum = " + Response_Checksum.ToString("X"));
                        continue;
                    }
                    else {
                        break;
                    }
                }
                // i reaches 5 only if no attempt ended in the break after a matching checksum.
                if(i >= 5) {
                    Common.DisplayResultSameLine(". Failed");
                    return false;
                }

                // Advances both the source index and the device address by the bytes covered in
                // this page (28 in the earlier example), so the next page starts aligned.
                index += pageEndAddr - startAddr;
                startAddr = pageEndAddr;
            }
            Common.DisplayResultSameLine(". Done");
            return true;
        }

        /// <summary>
        /// Polls the upgrade status every 50 ms until the in-operation bit clears, or returns false
        /// when timeoutInMs passes first. The status is always queried at least once.
        /// </summary>
        public bool WaitForDone(int timeoutInMs) {
            bool ret;
            DateTime start = DateTime.Now;
            Debug.WriteLine("Start:" + (start).ToString("ss.fff"));
            do {
                ret = CmdGetUpgradeStatus();
                if(ret) {
                    // A failed status query does not end the loop. It is simply retried after 50
                    // ms until the timeout passes, so 500 ms allows about 10 polls.
                    if((Response_UpgradeStatus & UPGRADE_STATUS_UPGRADE_IN_OP) == 0) {
                        Debug.WriteLine("End OK:" + DateTime.Now.ToString("ss.fff"));
                        return true;
                    }
                }
                Thread.Sleep(50);
            } while(((DateTime.Now - start).TotalMilliseconds < timeoutInMs));
            Debug.WriteLine("Timeout End:" + DateTime.Now.ToString("ss.fff"));
            return false;
        }

        /// <summary>
        /// Like every Cmd method, this clears the whole MessageBuffer so unused bytes are zero,
        /// sets the send and reply lengths, and relies on Execute for retries.
        /// </summary>
        public bool CmdDisable() {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_DISABLE;
            MessageLength = 1;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdEnable() {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_ENABLE;
            MessageLength = 1;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdGetDeviceId() {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_GET_DEVICE_ID;
            MessageLength = 1;
            ResponseLength = 2;
            bool ret = Execute();
            if(ret)
                Response_DeviceId = (ushort)(ResponseBuffer[1] * 256 + ResponseBuffer[0]);
            return ret;
        }

        public bool CmdReset() {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_EXTENDED;
            MessageBuffer[1] = EXTCMD_RESET;
            MessageLength = 2;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdGetUpgradeStatus() {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_STATUS;
            MessageLength = 1;
            ResponseLength = 3;
            bool ret = Execute();
            if(ret) {
                // Status byte is reply byte 0. CurAppType is reset to 0 and then set to 1 only if
                // the boot-mode bit is present.
                Response_UpgradeStatus = ResponseBuffer[0];
                CurAppType = 0;
                if((Response_UpgradeStatus & UPGRADE_STATUS_IN_BOOT_MODE) != 0) CurAppType = 1;
                if(((Response_UpgradeStatus & UPGRADE_STATUS_OP_MASK) == 12) || ((Response_UpgradeStatus & UPGRADE_STATUS_OP_MASK) == 13)) {
                    // Checksum bytes follow the status byte, low first. The verify-failed flag is
                    // also only updated for operation codes 12 and 13.
                    Response_Checksum = (ushort)(ResponseBuffer[2] * 256 + ResponseBuffer[1]);
                    Response_ChecksumVerifiedFailed = ((Response_UpgradeStatus & UPGRADE_STATUS_CHECKSUM_VERIFIED_FAILED) != 0);
                }
            }
            return ret;
        }

        public bool CmdSetBootMode(bool enter) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_ENTER_EXIT_BOOT;
            MessageBuffer[1] = (enter) ? (byte)1:(byte)0;
            MessageLength = 2;
            ResponseLength = 0;
            bool ret = Execute();
            if(ret) {
                // Pauses before polling: 200 ms when entering boot mode, 500 ms when leaving. Then
                // it waits up to 1500 ms for the in-operation bit to clear.
                if(enter) Thread.Sleep(200);
                else Thread.Sleep(500);
                ret = WaitForDone(1500);
            }
            return ret;
        }

        public bool CmdWriteTempToFlash(int block_id) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_WRITE_TEMP_TO_FLASH;
            MessageBuffer[1] = (byte)block_id;
            MessageLength = 2;
            ResponseLength = 0;
            bool ret = Execute();
            if(ret) {
                // Pauses 200 ms and then waits for the flash write to finish. The status read
                // during that wait is what supplies Response_Checksum to Write.
                Thread.Sleep(200);
                ret = WaitForDone(500);
            }
            return ret;
        }

        public bool CmdGetChecksum(byte area, byte block_id) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_CHECKSUM;
            MessageBuffer[1] = area;
            MessageBuffer[2] = block_id;
            MessageLength = 3;
            ResponseLength = 0;
            bool ret = Execute();
            if(ret) {
                // The checksum is not in a direct reply. It arrives through the status query made
                // by WaitForDone.
                Thread.Sleep(MAX_RESPONSE_TIME);
                ret = WaitForDone(500);
            }
            return ret;
        }

        public bool CmdSetTempIndex(int index) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_SET_TEMP_INDEX;
            MessageBuffer[1] = (byte)index;
            MessageLength = 2;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdWriteData(byte[] dataBuffer) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_WRITE_DATA;
            MessageBuffer[1] = dataBuffer[0];
            MessageBuffer[2] = dataBuffer[1];
            MessageBuffer[3] = dataBuffer[2];
            MessageLength = 4;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdReadFlashToTemp(int block_id) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_READ_FLASH_TO_TEMP;
            MessageBuffer[1] = (byte)block_id;
            MessageLength = 2;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdSetReadDataStartAddress(long addr) {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_SET_READ_START_ADDR;
            // Sends the address low byte then high byte. For example, 2112 (0x0840) is sent as
            // 0x40, 0x08.
            MessageBuffer[1] = (byte)(addr & 0xff);
            MessageBuffer[2] = (byte)((addr & 0xff00) >> 8);
            MessageLength = 3;
            ResponseLength = 0;
            bool ret = Execute();
            return ret;
        }

        public bool CmdReadData() {
            Array.Clear(MessageBuffer, 0, MessageBuffer.Length);
            MessageBuffer[0] = CMD_UPGRADE_READ_DATA;
            MessageLength = 1;
            ResponseLength = 3;
            bool ret = Execute();
            if(ret) {
                Response_ReadData[0] = ResponseBuffer[0];
                Response_ReadData[1] = ResponseBuffer[1];
                Response_ReadData[2] = ResponseBuffer[2];
            }
            return ret;
        }

        public bool Execute() {
            // Dispatches on the product ID recorded by OpenComPort, so the detected bridge type
            // picks the transport.
            if(myComPortDevicePID == SK6102_PID) return ExecuteViaComport();
            else return ExecuteViaHid();
        }

        /// <summary>
        /// Polls BytesToRead every 1 ms. It returns true once the count is reached, or false when
        /// the timeout passes first. A count of 0 returns true at once.
        /// </summary>
        public bool WaitForBytes(int numberOfBytes, int timeoutInMs) {
            DateTime start = DateTime.Now;
            while(((DateTime.Now - start).TotalMilliseconds < timeoutInMs) && (comport.BytesToRead < numberOfBytes)) {
                Thread.Sleep(1);
            }
            return(comport.BytesToRead >= numberOfBytes);
        }

        /// <summary>
        /// Up to 5 attempts. Each attempt sends the message one byte at a time, waits up to 50 ms
        /// for each byte's one-byte reply, then waits up to MAX_RESPONSE_TIME for ResponseLength
        /// bytes. An exception ends the call with false and no further retries.
        /// </summary>
        public bool ExecuteViaComport() {
            bool success = false;
            for(int retryCounter = 0; retryCounter < 5; retryCounter++) {
                try {
                    ErrorCode = 0;
                    // Discarding stale bytes keeps each one-byte reply paired with the byte just
                    // sent.
                    comport.DiscardInBuffer();
                    comport.DiscardOutBuffer();
                    Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);

                    for(int msgByteIndex = 0; msgByteIndex < MessageLength; msgByteIndex++) {
                        comport.Write(MessageBuffer, msgByteIndex, 1);
                        success = WaitForBytes(1, 50);
                        if(!success) {
                            ErrorCode = ERR_TIMEOUT;
                            Thread.Sleep(50);
                            break;
                        }

                        switch(comport.ReadByte()) {
                            case PS2_ACK: break;
                            case PS2_ERROR: Thread.Sleep(50); break;
                            case PS2_RESEND:
                            default: {
                                // Decrementing before continue makes the loop's increment land on
                                // the same index, so the same byte is sent again.
                                msgByteIndex--;
                                continue;
                            }
                        }
                    }
                    // A message byte left without a reply retries the full command.
                    if(!success) continue;
                    success = WaitForBytes(ResponseLength, MAX_RESPONSE_TIME);
                    if(!success) {
                        ErrorCode = ERR_TIMEOUT;
                        Thread.Sleep(50);
                        continue;
                    }
                    // Reads exactly ResponseLength bytes. Any extra bytes stay in the input buffer
                    // until the next attempt or command discards them.
                    comport.Read(ResponseBuffer, 0, ResponseLength);
                    return true;
                }

                catch(Exception ex) {
                    Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                    return false;
                }
            }
            // After five failed attempts the expected reply count is cleared.
            ResponseLength = 0;
            return false;
        }

        /// <summary>
        /// Builds a feature report of [ReportID, relay command, send count, reply count, wait time,
        /// message bytes] and sends it, with one immediate resend if the first send fails. After 15
        /// ms it polls get-feature until byte 1 drops below ADAPTER_CMD_MIN or 100 ms pass. Byte 1
        /// is then the bridge error code; on 0, byte 2 is the reply count and the data starts at
        /// byte 3.
        /// </summary>
        public bool ExecuteViaHid() {
            byte[] inputReportBuffer = null;
            byte[] outputReportBuffer = null;
            bool success = false;
            for(int retryCounter = 0; retryCounter < 5; retryCounter++) {
                try {
                    ErrorCode = 0;
                    Array.Clear(ResponseBuffer, 0, ResponseBuffer.Length);
                    // With no feature report the bridge cannot be used, so the transport is closed
                    // and the call fails without retrying.
                    if(MyHid.Capabilities.FeatureReportByteLength <= 0) {
                        CloseCommunications();
                        ErrorCode = ERR_NO_FEATURE_SUPPORT;
                        return false;
                    }
                    outputReportBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];
                    inputReportBuffer = new byte[MyHid.Capabilities.FeatureReportByteLength];

                    for(int i = 0; i < outputReportBuffer.Length; i++) {
                        outputReportBuffer[i] = 0;
                        inputReportBuffer[i] = 0;
                    }

                    outputReportBuffer[0] = ReportID;           // a special report ID for extend SK_Hid function
                    if(myComPortDevicePID == SK5210_PID) outputReportBuffer[1] = SK5210_CMD_PS2_RELAY;
                    else outputReportBuffer[1] = SK5126_CMD_PS2_RELAY;                   // set PS2 relay command
                    outputReportBuffer[2] = (byte)MessageLength;                   // set outgoing byte count
                    outputReportBuffer[3] = (byte)ResponseLength;                  // set incoming byte count
                    outputReportBuffer[4] = ADAPTER_PS2_WAITING_TIME;              // maximum waiting time for PS2 device
                    // For example, CmdWriteData produces 00, relay, 04, 00, 20, DA and then the
                    // three data bytes.
                    for(int i = 0; i < MessageLength; i++) outputReportBuffer[i + 5] = MessageBuffer[i];

                    MyHid.FlushQueue(hidHandle);

                    // host to device, we use set report
                    success = MyHid.SendFeatureReport(hidHandle, outputReportBuffer);
                    if(!success) {
                        success = MyHid.SendFeatureReport(hidHandle, outputReportBuffer);
                        if(!success) {
                            ErrorCode = ERR_TIMEOUT;
                            continue;
                        }
                    }
                    Thread.Sleep(15);

                    // device to host, we use get report
                    DateTime start = System.DateTime.Now;
                    while((System.DateTime.Now - start).TotalMilliseconds < MAX_RESPONSE_TIME) {
                        // Presetting byte 1 to ADAPTER_CMD_MIN means a buffer the bridge left
                        // unchanged reads as not ready.
                        inputReportBuffer[0] = ReportID;                    // a special report ID for extend SK_Hid function
                        inputReportBuffer[1] = ADAPTER_CMD_MIN;             // set minimum error code
                        success = MyHid.GetFeatureReport(hidHandle, ref inputReportBuffer);
                        if(!success) {
                            ErrorCode = ERR_TIMEOUT;
                            Thread.Sleep(15);
                            continue;
                        }
                        if(inputReportBuffer[1] >= ADAPTER_CMD_MIN) {
                            ErrorCode = ERR_TIMEOUT;
                            Thread.Sleep(15);
                            continue;
                        }
                        else {
                            ErrorCode = inputReportBuffer[1];
                            if(ErrorCode == 0) {
                                // The bridge's own count replaces the expected ResponseLength, and
                                // that many bytes are copied from offset 3.
                                ResponseLength = inputReportBuffer[2];           // get incoming byte count
                                for(int i = 0; i < inputReportBuffer[2]; i++) {
                                    ResponseBuffer[i] = inputReportBuffer[i + 3];
                                }
                            }
                            break;
                        }
                    }

                    // Dumps both reports to debug output whenever an attempt failed or is a retry.
                    if((ErrorCode != ERR_OK) || (retryCounter > 0)) {
                        Debug.WriteLine("try counter: " + retryCounter.ToString() + "ErrorCode: " + ErrorCode.ToString("X"));
                        Debug.WriteLine(Common.ByteArrayToString(outputReportBuffer));
                        Debug.WriteLine(Common.ByteArrayToString(inputReportBuffer));
                    }

                    // Status queries are not retried here; they return false at once so
                    // WaitForDone's polling does the retrying. Other commands pause 50 ms and try
                    // again.
                    if(ErrorCode == ERR_OK) return true;
                    else if(MessageBuffer[0] == CMD_UPGRADE_STATUS) return (ErrorCode == ERR_OK);
                    else Thread.Sleep(50);
                }
                catch(Exception ex) {
                    Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);
                    return false;
                }
            }
            ResponseLength = 0;
            return false;
        }

        /// <summary>
        /// Closes the serial port, disposing it if Close throws, then the file stream and the HID
        /// handle if they are open. It clears both detection flags, so OpenComPort and FindTheHid
        /// must be run again afterwards.
        /// </summary>
        public void CloseCommunications() {
            try {
                comport.Close();
            }
            catch {
                comport.Dispose();
            }

            if(fileStreamDeviceData != null) { fileStreamDeviceData.Close(); }

            //The device might be a mouse or keyboard.
            //If CreateFile didn't get a handle to a device, there's nothing to close.
            if(hidHandle != null) {
                if(!hidHandle.IsInvalid) { hidHandle.Close(); }
            }

            myComPortDeviceDetected = false;
            myDeviceDetected = false;
        }

        /// <summary>
        /// Part number and version are shown in hex and revision in decimal. For example, part
        /// 0x1234, version 0x10, revision 5 gives "PartNo = 1234, Version = 10, Revision = 5".
        /// </summary>
        public string DeviceInfoToString() {
            string s;
            s = "PartNo = " + CurFwPartNo.ToString("X") + ", Version = " + CurFwVersion.ToString("X") + ", Revision = " + CurFwRevision.ToString("D");
            if(CurAppType == 1) {
                s += ", AppType = BootCode";
            }
            else {
                s += ", AppType = AppCode";
            }
            return s;
        }


        /// <summary>
        /// Uses the app fields from AppInfo regardless of CurAppType, so it shows the app firmware
        /// even while the device runs boot code.
        /// </summary>
        public string DeviceAppCodeInfoToString() {
            string s;
            s = "PartNo = " + AppInfo.AppFwPartNo.ToString("X") + ", Version = " + AppInfo.AppFwVersion.ToString("X") + ", Revision = " + AppInfo.AppFwRevision.ToString("D");
            s += ", AppType = AppCode";
            return s;
        }


        /// <summary>
        /// Treats each nibble as one decimal digit: 0x1234 gives 1234. Nibbles above 9 are not
        /// rejected, so 0x00A0 gives 100.
        /// </summary>
        public static int BcdToInt(ushort bcd) {
            return ((bcd & 0xF000) >> 12) * 1000 + ((bcd & 0x0F00) >> 8) * 100 + ((bcd & 0xF0) >> 4) * 10 + (bcd & 0x0F);
        }

        /// <summary>
        /// Makes sure the device is detected, running FindTheHid if needed, then reads one input
        /// report from fileStreamDeviceData into inputReportBuffer. Any failure closes
        /// communications and shows a message; exceptions are reported and rethrown.
        /// </summary>
        public void RequestToGetInputReport() {
            try {
                bool success = false;

                if(!myDeviceDetected) {
                    myDeviceDetected = FindTheHid(false);
                }

                if(myDeviceDetected) {
                    if(hidHandle.IsInvalid == false) {
                        if(MyHid.Capabilities.InputReportByteLength > 0)	//'Is there an input report?
                        {
                            bytesReadFromInputReport = 0;
                            bytesReadFromInputReport = fileStreamDeviceData.Read(inputReportBuffer, 0, inputReportBuffer.Length);

                            if(bytesReadFromInputReport > 0) {
                                success = true;
                                Debug.Print("bytes read (includes report ID) = " + Convert.ToString(bytesReadFromInputReport));
                            }
                        }
                        else {
                            Common.DisplayResultNextLine("The attempt to read an Input report has failed. - The HID doesn't have an Input report.");
                        }
                    }
                    else {
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - Invalid handle.");
                    }

                    if(success) {
                        Debug.Print(inputReportBuffer.ToString());
                    }
                    else {
                        // Closing here clears myDeviceDetected, so the next call runs FindTheHid
                        // again.
                        CloseCommunications();
                        Common.DisplayResultNextLine("The attempt to read an Input report has failed. - no data to be read");
                    }
                }
            }
            catch(Exception ex) {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);

                throw;  // Re-throw the exception.
            }

        }

        /// <summary>
        /// Runs FindTheHid if the device is not yet detected, then writes the whole
        /// outputReportBuffer with report ID 0 when the HID has an output report. Exceptions are
        /// reported and rethrown.
        /// </summary>
        private void RequestToSendOutputReport() {
            try {
                if(!myDeviceDetected) {
                    myDeviceDetected = FindTheHid(false);
                }

                if(hidHandle.IsInvalid == false) {
                    if(MyHid.Capabilities.OutputReportByteLength > 0) {
                        //Set the first byte (Report ID) of the array to 0.
                        outputReportBuffer[0] = 0x0;

                        Debug.Print("interrupt");

                        //Write a report to the device.

                        fileStreamDeviceData.Write(outputReportBuffer, 0, outputReportBuffer.Length);
                    }
                }
                else {
                    Common.DisplayResultNextLine("The HID doesn't have an Output report.");
                }
            }
            catch(Exception ex) {
                Common.HandleException("Commander:" + System.Reflection.MethodBase.GetCurrentMethod(), ex);

                throw;  // Re-throw the exception.
            }
        }
    }
}
