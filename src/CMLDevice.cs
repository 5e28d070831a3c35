using System;

namespace GenericHid
{
    /// <summary>
    /// Vendor and product IDs plus default block size, data start address and data size.
    /// </summary>
    internal struct CMLDevice
    {
        public UInt16 VendorID;  // vendor ID
        public UInt16 ProductID; // product ID
        public Int64 DefaultBlockSize; // each block size
        public Int64 DefaultDataStartAddress; // this data stored address
        public Int64 DefaultDataSize;  // this data size
    }
}
