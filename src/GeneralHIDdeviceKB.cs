using System;

#pragma warning disable 1591

namespace GenericHid
{
    enum CommunicationType
    {
        ADAPTER_DIRECT = 0,

        SMBUS_READ_WORD_DATA,
        SMBUS_WRITE_WORD_DATA,
        SMBUS_BLOCK_WRITE,
        SMBUS_BLOCK_READ,

        HID_OVER_I2C_FEATURE_CMD,
        HID_OVER_I2C_OUTPUT_REPORT
    };

    /// <summary>
    /// Only SMBUS_KEYBOARD and HID_OVER_I2C_KEYBOARD are accepted by SerialUpdater.SetSettings and
    /// FindDevice.
    /// </summary>
    enum CommunicationProtocol
    {
        SMBUS_KEYBOARD = 0, //smbus keyboard that MCU is slave device and support smbus command as protocol

        HID_OVER_I2C_KEYBOARD, //HID protocol over I2C keyboard that MCU is slave device and support HID protocol as communication protocol 

        USB_SK51XX_KEYBOARD, //HID protocol over USB keyboard that MCU is usb device and support HID protocol as communication protocol 

        USB_SK52XX_KEYBOARD, //HID protocol over USB keyboard that MCU is usb device and support HID protocol as communication protocol 

        /// <summary>
        /// Set to 0xFF so it stays outside the sequential range that starts at 0.
        /// </summary>
        UNKNOWN = 0xFF
    };




    /// <summary>
    /// Command codes are even numbers from 0x81 upward, except CMD_CORRUPTED_COMMAND_REPORT (0x81)
    /// and CMD_I2C_INTERRUPT_REPORT (0xAF), which are odd.
    /// </summary>
    enum emSK6100CmdCode
    {
        CMD_CORRUPTED_COMMAND_REPORT = 0x81,
        CMD_RESET = 0x82,
        CMD_GET_DEVICE_INFO = 0x84,
        CMD_SET_CONTROL_PARAMETER = 0x86,
        CMD_READ_CONTROL_PARAMETER = 0x88,
        CMD_SMBUS_QUICK = 0x90,
        CMD_SMBUS_READ_BYTE = 0x92,
        CMD_SMBUS_WRITE_BYTE = 0x94,
        CMD_SMBUS_READ_BYTE_DATA = 0x96,
        CMD_SMBUS_READ_WORD_DATA = 0x98,
        CMD_SMBUS_WRITE_BYTE_DATA = 0x9A,
        CMD_SMBUS_WRITE_WORD_DATA = 0x9C,     
        CMD_SMBUS_PROCESS_CALL = 0x9E,
        CMD_SMBUS_READ_BLOCK_DATA = 0xA0,
        CMD_SMBUS_WRITE_BLOCK_DATA = 0xA2,
        CMD_SMBUS_BLOCK_WRITE_BLOCK_READ = 0xA4,
        CMD_I2C_BLOCK_READ = 0xA6,
        CMD_I2C_BLOCK_READ_2CMD = 0xA8,
        CMD_I2C_BLOCK_WRITE = 0xAA,
        CMD_I2C_BLOCK_WRITE_READ = 0xAC,
        CMD_I2C_INTERRUPT_REPORT = 0xAF

    };

    /// <summary>
    /// Status values reported by the device. The codes are not contiguous: 0x02, 0x04 and 0x05 are
    /// not defined here.
    /// </summary>
    enum HidOverI2cErrCode
    {
        OK = 0x00,
        INVALID_ADDRESS = 0x01,
        INVALID_PARAMETER = 0x03,
        UNKNOWN_CMD = 0x06,
        PS2_RELAY_COMM_ERR = 0x07,
        FLASHOP_IS_BUSY = 0x08
    };

    /// <summary>
    /// Members are not listed in numeric order. CMD_FLASHOP_GET_STATUS (0x82) sits among codes
    /// running from 0x80 to 0x88.
    /// </summary>
    enum HidOverI2cCmdCode
    {
        CMD_RESET = 0x80,
        CMD_GET_DEV_INFO = 0x81,
        CMD_FLASHOP_SET_PASSWORD = 0x83,
        CMD_FLASHOP_CALC_APPCODE_CHECKSUM = 0x88,
        CMD_FLASHOP_GET_STATUS = 0x82,
        CMD_FLASHOP_ERASE_PAGE = 0x84,
        CMD_FLASHOP_WRITE_PAGE = 0x85,
        CMD_FLASHOP_READ_PAGE = 0x86,
        CMD_FLASHOP_SET_SIGNATURE = 0x87
    };

    struct Device
    {
        public UInt16 VendorID;
        public UInt16 ProductID;

        public long DefaultBlockSize;
        public long DefaultDataStartAddress;
        public long DefaultDataSize;
    };

    /// <summary>
    /// The flash op start and end addresses are 16-bit, which matches the word addressing that
    /// callers double to get byte offsets.
    /// </summary>
    struct Sk52Response
    {
        public byte OpCode;
        public byte CpuType;
        public UInt16 CurFlashOpStartAddr;
        public UInt16 CurFlashOpEndAddr;
        public byte VerificationStatus;
        public UInt16 Checksum;
    };

    /// <summary>
    /// Part numbers that SerialCommander.FindTheHid tells apart.
    /// </summary>
    enum SK52PartNumber
    {
        P21024YE = 0x5220,          // SMBus keyboard, AppCode
        P21025YE = 0x5221,          // HID over I2C keyboard, AppCode
        P21136Bootcode = 0x5290,    // HID over I2C BootCode
        P21137Bootcode = 0x5291,    // SMBus BootCode
        NoPartNoInBootCode = 0xFFFF // part number read from an erased AppCode area
    };

    enum SK52FlashVerificationStatus
    {
        FAIL = 0
    };

}
