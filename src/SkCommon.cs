namespace GenericHid
{
    // SK hid command/response has prefix: 1 sync + 2 length + 1 commandID
    // SK uart/i2c/smbus response has prefix: 1 sync + 1 header-checksum + 2 length + 1 commandID

    // special events:
    // --> timeout
    // --> read data complete    (read response only)
    // --> wait previous reaction timeout (i2c/smbus)

    /// <summary> Signal Key raw code region </summary>
    internal enum SkRegion
    {
        HEADER,
        BOOT_CODE,
        MFR_DATA,
        APP_CODE,
        UPGRADE_APP
    }

    /// <summary> The protocol is used to talk with signal key </summary>
    internal enum SkProtocol
    {
        UNKNOWN,
        USB_SK51XX, // application
        USB_SK52XX_SHARED_BOOT,
        USB_SK52XX,
        I2C,
        SMBUS
    }

    /// <summary>
    /// BootCode is the default value of this enum, which is why SkFwInfo.Clear sets AppCode
    /// explicitly.
    /// </summary>
    internal enum SkAppType
    {
        BootCode,
        AppCode
    }

    /// <summary> Signal key firmware V2 communication command </summary>
    internal enum SkCommunicationType
    {
        // new version communication command
        RESET,                          // Reset MCU
        PING,                           // Ping the target to check alive
        SET_ADDRESS,                    // (for I2C/SMBUS only) Before any command, set the target slave address
        REQUEST_STATUS,
        READ_I2C,                       // (for I2C/SMBUS only) Check the response read from previous WRITE command
        WRITE_I2C,                      // (for I2C/SMBUS only) Write again the requested command write previously
        GET_INFO,
        CMD_MASS_ERASE,
        CMD_ROW_ERASE,
        CMD_PAGE_ERASE,
        CMD_WRITE_FLASH,
        CMD_VERIFY_FLASH,
        CMD_READ,
        CMD_WRITE_ROM,
        CMD_CALCULATE_CHECKSUM,
        CMD_REG_FLASH_SIZE,             // read or modify flash size
        CMD_RUN_APP_CODE,
        CMD_GET_FLASH_INFO,
        _TOTAL_
    }

    internal enum SkCommandCode
    {
        /// <summary>
        /// These are the command bytes placed on the wire, so the values must not change.
        /// </summary>
        CMD_ERASE_FLASH        = 0x50,
        CMD_ERASE_ROW          = 0x51,
        CMD_ERASE_PAGE         = 0x52,
        CMD_WRITE_FLASH        = 0x53,
        CMD_WRITE_TO_ROM       = 0x54,
        CMD_READ               = 0x55,
        CMD_CALCULATE_CHECKSUM = 0x56,
        CMD_REG_FLASH_SIZE     = 0x57,
        CMD_GO_TO_APP          = 0x58,
        CMD_GET_INFO           = 0x59,
        CMD_WRITE_GENERIC_FLASH_PAGE   = 0x5A,
        CMD_ERASE_GENERIC_FLASH_PAGE   = 0x5B,
        CMD_READ_GENERIC_FLASH_PAGE    = 0x5C
    };

    internal enum SkReportId
    {
        /// <summary>
        /// HID report IDs sent to the device; they must match the report descriptor the firmware
        /// exposes.
        /// </summary>
        INPUT_REPORT            = 1,
        OUTPUT_REPORT           = 2,
        FEATURE_COMMAND_REPORT  = 3,
        CURRENT_INPUT_REPORT    = 51,
        CURRENT_OUTPUT_REPORT   = 52,
        CURRENT_FEATURE_REPORT  = 53
    };

    /// <summary> 
    /// Each communication protocol could support different firmware upgrade mode, 
    /// and upgrading order. This structure defines all these possibilities.
    /// </summary>
    internal struct SkCommunicationProtocol
    {
        public static SkCommunicationProtocol UNKNOWN               = new SkCommunicationProtocol(SkCommunicationMedium.UNKNOWN, false);
        public static SkCommunicationProtocol USB_SK51XX_SETTING_ONLY   = new SkCommunicationProtocol(SkCommunicationMedium.USB, false);
        public static SkCommunicationProtocol USB_SK52XX_SHARED_BOOT    = new SkCommunicationProtocol(SkCommunicationMedium.USB, true);
        public static SkCommunicationProtocol USB_SK52XX_BOOT            = new SkCommunicationProtocol(SkCommunicationMedium.USB, false);
        public static SkCommunicationProtocol HID_OVER_I2C_SHARED_UPGRADE_BOOT  = new SkCommunicationProtocol(SkCommunicationMedium.HID_OVER_I2C, true);
        public static SkCommunicationProtocol HID_OVER_I2C_BOOT                 = new SkCommunicationProtocol(SkCommunicationMedium.HID_OVER_I2C, false);
        public static SkCommunicationProtocol SMBUS_SHARED_UPGRADE_BOOT         = new SkCommunicationProtocol(SkCommunicationMedium.SMBUS, true);
        public static SkCommunicationProtocol SMBUS_BOOT                        = new SkCommunicationProtocol(SkCommunicationMedium.SMBUS, false);
        /// <summary>
        /// Shared-boot variants are marked only by IsSharedBoot; the medium alone does not tell
        /// them apart.
        /// </summary>
        public SkCommunicationMedium Medium;  // communication medium
        public bool IsSharedBoot; // whether it is shared BOOT

        public SkCommunicationProtocol(SkCommunicationMedium medium, bool isSharedBoot)
        { Medium = medium; IsSharedBoot = isSharedBoot; }

        public override string ToString()
        {
            // Shared variants append " SHARING-BOOT" to the medium name; others print the medium
            // name alone.
            return Medium + (IsSharedBoot ? " SHARING-BOOT" : "");
        }
    }
}
