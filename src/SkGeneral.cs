using System;

namespace GenericHid
{
    internal struct SkFwInfo
    {
        UInt16 _partNumber;
        public UInt16 PartNumber
        {
            get { return _partNumber; }
            // Setting the part number always overwrites Protocol. Anyone who needs a different
            // Protocol must assign it after PartNumber.
            set // call this method will init protocol
            {
                _partNumber = value;
                var nonShared = new System.Collections.Generic.HashSet<UInt16>
                {
                    0x5293, // SK5293
                    0x5211, // SK5211
                    0x5212  // SK5212
                };
                var hidOverI2CShared = new System.Collections.Generic.HashSet<UInt16>
                {
                    0x5294, // SK5294
                    0x5222  // SK5222
                };
                var hidOverI2C = new System.Collections.Generic.HashSet<UInt16>
                {
                    0x5290, // SK5290
                    0x5221  // SK5221
                };
                var smbusShared = new System.Collections.Generic.HashSet<UInt16>
                {
                    0x5295, // SK5295
                    0x5223  // SK5223
                };
                var smbus = new System.Collections.Generic.HashSet<UInt16>
                {
                    0x5291, // SK5291
                    0x5220  // SK5220
                };

                // Sets are checked in order. Anything in none of them falls through to the 0x51
                // high-byte test: for example, 0x5105 / 256 = 0x51 gives SK51XX. Every other
                // value, including 0, gives USB_SK52XX_BOOT.
                if (nonShared.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.USB_SK52XX_SHARED_BOOT;
                else if (hidOverI2CShared.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.HID_OVER_I2C_SHARED_UPGRADE_BOOT;
                else if (hidOverI2C.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.HID_OVER_I2C_BOOT;
                else if (smbusShared.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.SMBUS_SHARED_UPGRADE_BOOT;
                else if (smbus.Contains(_partNumber))
                    Protocol = SkCommunicationProtocol.SMBUS_BOOT;
                else if (_partNumber / 256 == 0x51)
                    Protocol = SkCommunicationProtocol.USB_SK51XX_SETTING_ONLY;
                else Protocol = SkCommunicationProtocol.USB_SK52XX_BOOT;
            }
        }
        public Int32 Version;
        public Byte Revision;
        public SkAppType AppType;
        public SkCommunicationProtocol Protocol; // communication protocol

        public void Clear()
        {
            // Must come before the Protocol assignment, because setting PartNumber to 0 selects
            // USB_SK52XX_BOOT and the next line replaces it with UNKNOWN.
            PartNumber = 0;
            Version = 0;
            Revision = 0;
            AppType = SkAppType.AppCode;
            Protocol = SkCommunicationProtocol.UNKNOWN;
        }
    }

    /// <summary>
    /// Firmware region fields. In general, a signal key code includes following parts:
    /// --> firmware area (small block)
    /// --> manufacturer area (small block)
    /// --> setting area
    /// --> USB app (optional, small block)
    /// --> firmware upgrade area (optional, big block / generic flash)
    /// But it doesn't mean all SK code has all above parts. Actually, some code may have:
    /// --> firmware area
    /// --> manufacturer area
    /// --> setting area
    /// Or
    /// --> firmware area
    /// --> manufacturer area
    /// --> setting area
    /// --> firmware upgrade area
    /// </summary>
    internal struct SkArea
    {
        public long StartAddr;
        /// <summary>
        /// Because EndAddr is inclusive, StartAddr 0x1000 with EndAddr 0x1FFF gives a Size of
        /// 0x1000. A cleared area has Size 1, not 0.
        /// </summary>
        public long EndAddr; // inclusive
        public long Size { get { return (EndAddr - StartAddr + 1); } }
        public UInt16 StoredChecksum;
        public UInt16 CalculatedChecksum;

        public bool IsValid { get { return StoredChecksum == CalculatedChecksum; } }

        public void Clear()
        {
            StartAddr = EndAddr = 0;
            StoredChecksum = 0;
            // The stored and calculated checksums differ after Clear, so a cleared area is never
            // IsValid until both are filled in.
            CalculatedChecksum = 0xFFFF;
        }
    }

    /// <summary> SK firmware information </summary>
    internal class SkCodeInfo
    {
        public int FlashPageSize;
        public SkFwInfo BootFwInfo;
        public SkFwInfo AppFwInfo;
        public SkFwInfo UpgradeFwInfo;
        public long SignatureAddr;

        /// <summary> Hold the region of SK3 data </summary>
        public SkArea HeaderArea;
        public SkArea BootArea;
        public SkArea MfrArea;
        public SkArea SettingArea;
        public SkArea AppArea;

        public SkArea UpgradeArea; // this area does not require whole page write and perfrom erase; upgrade app don't need checksum to confirm the firmware update

        /// <summary>
        /// Starts cleared, so every area reports invalid until filled.
        /// </summary>
        public  SkCodeInfo() { Clear(); }
        public bool IsSettingInApp { get { return SettingArea.StartAddr >= AppArea.StartAddr && SettingArea.EndAddr <= AppArea.EndAddr; } }
        /// <summary>
        /// Offsets are relative to the app area start. For example, setting start 0x1800 with app
        /// start 0x1000 gives index 0x800.
        /// </summary>
        public long SettingInAppStartIndex { get { return SettingArea.StartAddr - AppArea.StartAddr; } }
        public long SettingInAppEndIndex { get { return SettingArea.EndAddr - AppArea.StartAddr; } }
        public bool IsMfrInSetting { get { return MfrArea.StartAddr >= SettingArea.StartAddr && MfrArea.EndAddr <= SettingArea.EndAddr; } }
        public long MfrInSettingStartIndex { get { return MfrArea.StartAddr - SettingArea.StartAddr; } }
        public long MfrInSettingEndIndex { get { return MfrArea.EndAddr - SettingArea.StartAddr; } }

        // these indexex are typed in byte
        public long AppChecksumAddr
        {
            get
            {
                // The checksum location depends on the boot firmware part number. For example,
                // with an app start of 0x1000, part 0x5292 gives 0x100C. IsAppChecksumLastWord is
                // true for the default case.
                switch (BootFwInfo.PartNumber)
                {
                    case 0x5292:    //SK5292
                        return AppArea.StartAddr + 12;
                    case 0x5291:    //SK5291
                        return AppArea.StartAddr + 4;
                    default:
                        return AppArea.EndAddr - 2;     // last word
                }
            }
        }
        public long AppChecksumInAppIndex { get { return AppChecksumAddr - AppArea.StartAddr; } }
        public bool IsAppChecksumLastWord { get { return AppChecksumAddr == (AppArea.EndAddr - 2); } }

        public void Clear()
        {
            FlashPageSize = 0;
            SignatureAddr = 0;
            HeaderArea.Clear();
            BootArea.Clear();
            MfrArea.Clear();
            SettingArea.Clear();
            AppArea.Clear();
            BootFwInfo.Clear();
            AppFwInfo.Clear();
            UpgradeFwInfo.Clear();
            UpgradeArea.Clear();
        }
    }
}
