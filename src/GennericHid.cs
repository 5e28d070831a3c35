using System;
using System.Linq;
using System.Windows.Forms;

namespace GenericHid
{
    /// <summary>
    /// Event types of SMBus communication.
    /// </summary>
    enum SkSmbusEvent
    {
        /// <summary>
        /// Response of command read events sent by host while there is no key stroke received.
        /// </summary>
        SMBUS_KBC_EVENT_KEY_STROKE = 0x00,

        /// <summary>
        /// Response of command read events sent by host while there is no multi-touch gesture received.
        /// </summary>
        SMBUS_KBC_EVENT_PS2_TOUCHPAD = 0x01,

        /// <summary>
        /// Response of command read events sent by host while there is no power key pressed.
        /// </summary>
        SMBUS_KBC_EVENT_POWER = 0x02,

        /// <summary>
        /// Response of command read events sent by host while there is no GP input received.
        /// </summary>
        SMBUS_KBC_EVENT_GPI = 0x03,

        /// <summary>
        /// Response of command read events sent by host while there is no reset complete status.
        /// </summary>
        SMBUS_KBC_EVENT_RESET_COMPLETE = 0x04,

        /// <summary>
        /// Response of command read events sent by host while there is no SMBus relay ACK.
        /// </summary>

        SMBUS_KBC_EVENT_I2C_RELAY_COMPLETE = 0x05,

        /// <summary>
        /// Response of command read events sent by host while there is no FWU status change.
        /// </summary>
        SMBUS_KBC_EVENT_FWU_STATUS = 0x06,

        /// <summary>
        /// Response of command read events sent by host while there is no backlit event.
        /// </summary>
        SMBUS_KBC_EVENT_BACKLIT_OFF = 0x07,

        /// <summary>
        /// Response of command read events sent by host while there is no production info.
        /// </summary>
        SMBUS_KBC_EVENT_PROD_INFO_STATUS = 0x08,

        /// <summary>
        /// Response of command read events sent by host while there is a standard 3-button mouse packet received from PS/2 pass-through (PS2_MODE=0).
        /// </summary>
        SMBUS_KBC_EVENT_PS2_STD_MOUSE = 0x12,

        /// <summary>
        /// Response of command read events sent by host while there is a scroll wheel mouse packet received from PS/2 pass-through (PS2_MODE=3).
        /// </summary>
        SMBUS_KBC_EVENT_PS2_WHEEL_MOUSE = 0x13,

        /// <summary>
        /// Response of command read events sent by host while there is a 5-button mouse packet received from PS/2 pass-through (PS2_MODE=4).
        /// </summary>
        SMBUS_KBC_EVENT_PS2_5BTN_MOUSE = 0x14,

        /// <summary>
        /// Response of command read events sent by host while there is no checksum response from command calculate checksum.
        /// </summary>
        SMBUS_KBC_EVENT_CHECKSUM = 0x15,

        /// <summary>
        /// Response of command read events sent by host while there is no relay completion response.
        /// </summary>
        SMBUS_KBC_EVENT_PS2_RELAY_COMPLETE = 0x16,

        /// <summary>
        /// 0xFF marks an empty event buffer and lies outside the 0x00-0x16 event range, so it
        /// cannot be taken for a real event code.
        /// </summary>
        SMBUS_KBC_EVENT_BUFFER_EMPTY = 0xFF,
    }

    /// <summary>
    /// Firmware upgrade handling status.
    /// </summary>
    enum SkSmbusFwuStatusCode
    {
        /// <summary>
        /// The host is ready for the firmware update.
        /// </summary>
        SMBUS_KBC_FWU_READY_FOR_UPDATE = 0x01,

        /// <summary>
        /// The firmware update operation is in progress.
        /// </summary>
        SMBUS_KBC_FWU_PROGRESS_OK = 0x02,

        /// <summary>
        /// Failure due to programming error at address specified in the FWU_SET_ADDA command.
        /// </summary>
        SMBUS_KBC_FWU_PROGRAM_ERROR = 0x03,

        /// <summary>
        /// Failure due to Address is out of range of expected programming AP address.
        /// </summary>
        SMBUS_KBC_FWU_INTERNAL_ERROR = 0x04,

        /// <summary>
        /// Firmware update complete.
        /// </summary>
        SMBUS_KBC_FWU_PROGRAM_DONE = 0x05,

        /// <summary>
        /// FW upgrade download complete and the MCU reset to begin the main code firmware.
        /// </summary>
        SMBUS_KBC_FWU_COMPLETE = 0x06,

        /// <summary>
        /// The response of command calculate FWU checksum.
        /// </summary>
        SMBUS_KBC_FWU_CHECKSUM = 0x07,

        /// <summary>
        /// Default, host buffer is empty.
        /// </summary>
        SMBUS_KBC_FWU_BUFFER_EMPTY = 0xFF,
    }

    /// <summary>
    /// SMBus command codes.
    /// </summary>
    enum SkSmbusCmdCode
    {
        /// <summary>
        /// Codes are assigned explicitly and are not grouped by value; FWU_* commands sit in both
        /// the 0x90-0x92 and 0xC2-0xC7 ranges.
        /// </summary>
        SMBUS_KBC_CMD_READ_EVENTS = 0x82,
        SMBUS_KBC_CMD_RESET = 0xC0,
        SMBUS_KBC_CMD_GET_DEV_INFO = 0xC1,
        SMBUS_KBC_CMD_FWU_INIT = 0x90,
        SMBUS_KBC_CMD_SET_LEDS = 0x83,
        SMBUS_KBC_CMD_BACKLIT_RESET_TIMER = 0x8C,
        SMBUS_KBC_CMD_BACKLIT_SET_TIMEOUT = 0x94,
        SMBUS_KBC_CMD_BACKLIT_TOGGLE_AUTO_ON = 0x95,
        SMBUS_KBC_CMD_CALC_CHECKSUM = 0xC2,
        SMBUS_KBC_CMD_BACKLIT_SET_PERIOD_DUTY = 0xC5,
        SMBUS_KBC_CMD_PS2_RELAY = 0xC6,
        SMBUS_KBC_CMD_FWU_UPDATE = 0x91,
        SMBUS_KBC_CMD_FWU_DONE = 0x92,
        /// <summary>
        /// Same value as SMBUS_KBC_CMD_CALC_CHECKSUM (0xC2), so both names map to one enum value
        /// and ToString() or a switch cannot tell them apart; a switch with both as case labels
        /// will not compile.
        /// </summary>
        SMBUS_KBC_CMD_FWU_CALC_CHECKSUM = 0xC2,
        SMBUS_KBC_CMD_FWU_SET_ADDR = 0xC3,
        SMBUS_KBC_CMD_FWU_READ_DATA = 0xC4,
        SMBUS_KBC_CMD_FWU_SET_PASSWORD = 0xC7,
    }

    /// <summary>
    /// HID over I2C error code.
    /// </summary>
    enum SkHidOverI2cErrCode
    {
        /// <summary>
        /// Codes 0x02, 0x04 and 0x05 are not defined, so casting a raw device byte to this enum may
        /// give an unnamed value; Enum.IsDefined tells these apart.
        /// </summary>
        OK = 0x00,
        INVALID_ADDRESS = 0x01,
        INVALID_PARAMETER = 0x03,
        UNKNOWN_CMD = 0x06,
        PS2_RELAY_COMM_ERR = 0x07,
        FLASHOP_IS_BUSY = 0x08,
    }

    /// <summary>
    /// HID over I2C command codes.
    /// </summary>
    enum SkHidOverI2cCmdCode
    {
        CMD_RESET = 0x80,
        CMD_GET_DEV_INFO = 0x81,
        CMD_FLASHOP_SET_PASSWORD = 0x83,
        CMD_FLASHOP_CALC_APPCODE_CHECKSUM = 0x88,

        /// <summary>
        /// The flash-operation codes are not declared in numeric order (0x82 comes after 0x83 and
        /// 0x88); each value is set explicitly, so declaration order carries no meaning.
        /// </summary>
        CMD_FLASHOP_GET_STATUS = 0x82,
        CMD_FLASHOP_ERASE_PAGE = 0x84,
        CMD_FLASHOP_WRITE_PAGE = 0x85,
        CMD_FLASHOP_READ_PAGE = 0x86,

        CMD_FLASHOP_SET_SIGNATURE = 0x87,
    }

    /// <summary>
    /// Flash operatoin for the tool GUI box.
    /// </summary>
    public enum Sk51FlashOperation
    {
        /// <summary>
        /// No explicit values, so GetInfo=0, Write=1 and Read=2 in declaration order.
        /// </summary>
        GetInfo, Write, Read
    }

    /// <summary>
    /// Error codes shown by this GUI App.
    /// </summary>
    enum SkErrCode
    {
        /// <summary>
        /// ERR_OK through ERR_UNKNOWN_COMMAND take the values 0-6 in declaration order.
        /// </summary>
        ERR_OK,
        ERR_INVALID_ADDRESS,
        ERR_WRONG_PASSWORD,
        ERR_INVALID_PARAMETER,
        ERR_WRITE_ERROR,
        ERR_READ_ERROR,
        ERR_UNKNOWN_COMMAND,
        /// <summary>
        /// Fixed at 48 so that ERR_NO_FEATURE_SUPPORT follows as 49; codes before it run 0-6 by
        /// position, so inserting a member above ERR_TIMEOUT shifts them but leaves 48 and 49 in
        /// place.
        /// </summary>
        ERR_TIMEOUT = 48,
        ERR_NO_FEATURE_SUPPORT,
    }

    /// <summary>
    /// Communication protocols to/from devices.
    /// </summary>
    enum SkCommunicationProtocol
    {
        /// <summary>
        /// Each BOOT / SHARED_*_BOOT pair lists the plain variant first, so the shared one is
        /// always one higher (0/1, 2/3, 5/6).
        /// </summary>
        SMBUS_BOOT = 0,
        SMBUS_SHARED_UPGRADE_BOOT,

        HID_OVER_I2C_BOOT,
        HID_OVER_I2C_SHARED_UPGRADE_BOOT,

        USB_SK51XX_SETTING_ONLY,
        USB_SK52XX_BOOT,
        USB_SK52XX_SHARED_BOOT,

        /// <summary>
        /// Pinned to 0xFF so that adding protocols above it does not shift its value; the named
        /// protocols take 0-6 in declaration order, so reordering them changes their numbers.
        /// </summary>
        UNKNOWN = 0xff
    }

    /// <summary>
    /// Application code types.
    /// </summary>
    enum SkAppType
    {
        /// <summary>
        /// Numbered 0-2 by declaration order.
        /// </summary>
        AppCode,
        BootCode,
        UpgradeCode,
    }

    /// <summary>
    /// Application code areas.
    /// </summary>
    enum SkAreaID
    {
        HEADER_AREA_ID,
        BOOT_AREA_ID,
        SETTING_AREA_ID,
        APP_AREA_ID,
        MFR_AREA_ID,
        HOLTEK_BOOT_AREA_ID,
        /// <summary>
        /// As in SkCommunicationProtocol, 0xFF keeps the unknown area apart from the positional IDs
        /// 0-5; reordering the areas above renumbers them.
        /// </summary>
        UNKNOWN = 0xff
    }

    /// <summary>
    /// Communication type between this GUI and device.
    /// </summary>
    enum SkCommunicationType
    {
        /// <summary>
        /// Sending/Receiving a feature report.
        /// </summary>
        FEATURE_CMD,

        /// <summary>
        /// Direct communication adapter.
        /// </summary>
        ADAPTER_DIRECT,

        /// <summary>
        /// SMBus: Read one word (2 bytes) (passed as data).
        /// </summary>
        SMBUS_READ_WORD_DATA,

        /// <summary>
        /// SMBus: Write one word (2 bytes) (passed as data).
        /// </summary>
        SMBUS_WRITE_WORD_DATA,

        /// <summary>
        /// SMBus: block write.
        /// </summary>
        SMBUS_BLOCK_WRITE,

        /// <summary>
        /// SMBus: block read.
        /// </summary>
        SMBUS_BLOCK_READ,

        /// <summary>
        /// Send/Receive a feature report, which contains an I2C command.
        /// </summary>
        HID_OVER_I2C_FEATURE_CMD,

        /// <summary>
        /// Send/Receive an output report, which contains an I2C command.
        /// </summary>
        HID_OVER_I2C_OUTPUT_REPORT,
    }

    /// <summary>
    /// SK51 respons structure.
    /// </summary>
    struct SkResponse
    {
        public Byte OpCode;
        public Byte CpuType;
        /// <summary>
        /// Int64 leaves room for flash addresses wider than 32 bits, unlike the Byte and UInt16
        /// fields around it.
        /// </summary>
        public Int64 CurFlashOpStartAddr;
        public Int64 CurFlashOpEndAddr;

        public Byte VerificationStatus;
        public UInt16 Checksum;

        /// <summary>
        /// A single byte limits this address to 0-255.
        /// </summary>
        public Byte BlockWriteAddr;
    }

    /// <summary>
    /// SK6100 error codes.
    /// </summary>
    public enum Sk6100ErrCode
    {
        /// <summary>
        /// Values 0-3 by declaration order; ERR_TIMEOUT here is 3, not the 48 used by SkErrCode.
        /// </summary>
        ERR_OK,
        ERR_INVALID_COMMAND,
        ERR_WRONG_LENGTH,
        ERR_TIMEOUT
    }

    /// <summary>
    /// SK6100 command codes.
    /// </summary>
    public enum Sk6100CmdCode
    {
        /// <summary>
        /// Command codes step by two, except 0x81 and 0xAF, which are listed last.
        /// </summary>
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

        /// <summary>
        /// 0x81 and 0xAF are odd values outside the even command sequence.
        /// </summary>
        CMD_CORRUPTED_COMMAND_REPORT = 0x81,
        CMD_I2C_INTERRUPT_REPORT = 0xAF
    }

    /// <summary>
    /// Reset to options for the devices - resets the full device (including the EC on SK51xx).
    /// </summary>
    public enum SkResetTo
    {
        /// <summary>
        /// PowerOnReset is 0, the default value of the enum, so an unset SkResetTo field reads as a
        /// power-on reset.
        /// </summary>
        PowerOnReset,
        /// <summary>
        /// resetting the device from UpgradeCode and BootCode to BootCode.
        /// </summary>
        ResetToBoot,
        /// <summary>
        /// resetting the device from cde to Holtek BootCode.
        /// </summary>
        ResetToHoltekBoot
    }
}
