/*
 * Holds one custom function's description: name, type, bit length, register number, bit offset,
 * value range and customer ID. Each property has a private setter, and the shown code sets them
 * only in the constructor.
 */
using System;

namespace PcapLib
{
    public class CustomFunctionInfo
    {
        public CustomFunctionInfo(string name, ushort type, ushort bitLen, ushort regNumber, ushort bitOffset, ushort minVal, ushort maxVal, ushort customerID)
        {
            Name = name;
            Type = type;
            BitLen = bitLen;
            RegNumber = regNumber;
            BitOffset = bitOffset;
            MinVal = minVal;
            MaxVal = maxVal;
            CustomerID = customerID;
        }

        public string Name { get; private set; }

        public UInt16 Type { get; private set; }

        public UInt16 BitLen { get; private set; }

        public UInt16 RegNumber { get; private set; }

        public UInt16 BitOffset { get; private set; }

        /// <summary>
        /// MinVal and MaxVal are stored as given, and the constructor does not check that MinVal is
        /// at most MaxVal.
        /// </summary>
        public UInt16 MinVal { get; private set; }

        public UInt16 MaxVal { get; private set; }

        public UInt16 CustomerID { get; private set; }
    }
}
