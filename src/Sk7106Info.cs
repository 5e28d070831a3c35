using System;

namespace GenericHid
{
    struct Sk7106Info
    {
        public UInt16 BootFwPartNo;
        public byte BootFwVersion;
        public byte BootFwRevision;

        public byte FlashPageSize;
        /// <summary>
        /// AppBlockStart and SettingBlock are page indexes; the address properties below multiply
        /// them by FlashPageSize.
        /// </summary>
        public byte AppBlockStart;
        public byte SettingBlock;
        public byte SettingLength;

        public UInt16 AppFwPartNo;
        public byte AppFwVersion;
        public byte AppFwRevision;

        public int AppFlashSize
        {
            // The app region spans the pages from AppBlockStart up to SettingBlock, e.g. (10 - 2)
            // * 64 = 512. The bytes are promoted to int, so the result is negative if SettingBlock
            // is below AppBlockStart.
            get { return (SettingBlock - AppBlockStart) * FlashPageSize; }
        }
        public int AppFlashStartAddr
        {
            get { return AppBlockStart * FlashPageSize; }
        }

        public int MfrFlashSize
        {
            // SettingLength is returned as is, not scaled by FlashPageSize.
            get { return SettingLength; }
        }
        public int MfrFlashStartAddr
        {
            // The settings region starts exactly where the app region ends.
            get { return SettingBlock * FlashPageSize; }
        }


        /// <summary>
        /// BOOT INFO
        /// </summary>
        public const ushort FLASH_BOOT_INFO_ADDR = 0x0024;
        public const ushort FLASH_BOOT_INFO_SIZE = 9;

        /// <summary>
        /// APP INFO
        /// </summary>
        public const ushort FLASH_APP_INFO_ADDR = 0x0840;
        public const ushort FLASH_APP_INFO_SIZE = 9;

        public const ushort DEVICE_ID = 0x0E01;
    }
}
