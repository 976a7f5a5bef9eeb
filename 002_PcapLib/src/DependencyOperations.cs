/*
 * Static helpers that convert IPv4 and MAC addresses between strings, byte arrays and 32-bit
 * integers, reverse byte order, and copy marshalled structures to and from byte arrays. They also
 * build a PcapModule from a received buffer and derive a module's MAC string from its serial
 * number. GetMACAddrOf combines SwapEndian, MergeString and the two prefix arrays at the end of
 * the class.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;

namespace PcapLib
{
    public static class DependencyOperations
    {
        /// <summary>
        /// Masks and shifts each of the four bytes into the mirrored position, so 0x11223344
        /// becomes 0x44332211 whatever the host byte order.
        /// </summary>
        public static uint SwapEndianness(this uint value)
        {
            return ((value >> 24) & 0x000000FF) | ((value >> 8) & 0x0000FF00) | ((value << 8) & 0x00FF0000) | ((value << 24) & 0xFF000000);
        }

        public static uint ToBigEndian(this uint value)
        {
            // On a big-endian host the value is already in network order and is returned
            // unchanged.
            if (BitConverter.IsLittleEndian)
            {
                return SwapEndianness(value);
            }
            return value;
        }

        /// <summary>
        /// arrIP[0] becomes the least significant byte, so {192,168,1,2} gives 0x0201A8C0. Any
        /// length other than four gives false and 0.
        /// </summary>
        public static bool GetIPDwordLEndian(byte[] arrIP, out uint addressDword)
        {
            if (arrIP == null || arrIP.Length != 4)
            {
                addressDword = 0;
                return false;
            }
            addressDword = ((uint)arrIP[3] << 24) + ((uint)arrIP[2] << 16) + ((uint)arrIP[1] << 8) + arrIP[0];
            return true;
        }

        public static bool GetIPDwordLEndian(string address, out uint addressDword)
        {
            // The length check rejects IPv6 results of 16 bytes. A string that only parses through
            // the dotted fallback is also rejected, because that path returns false.
            if (!GetIPAddressBytes(address, out var addrBytes) || addrBytes.Length != 4)
            {
                addressDword = 0;
                return false;
            }
            addressDword = ((uint)addrBytes[3] << 24) | ((uint)addrBytes[2] << 16) | ((uint)addrBytes[1] << 8) | addrBytes[0];
            return true;
        }

        public static bool GetIPAddressBytes(string address, out byte[] addrBytes)
        {
            // Null or blank input yields four zero bytes and false, so the caller always receives
            // an array.
            if (string.IsNullOrWhiteSpace(address))
            {
                addrBytes = new byte[4];
                return false;
            }
            try
            {
                addrBytes = IPAddress.Parse(address).GetAddressBytes();
                return true;
            }
            catch (FormatException)
            {
                // The fallback gives a best-effort array. Each dotted part that is not a byte
                // becomes 0 and is logged, so "10.x.0.1" yields {10,0,0,1} with one log entry. The
                // method returns false even though bytes were produced.
                string[] strAddress = address.Split('.');
                if (strAddress.Length != 4)
                {
                    addrBytes = new byte[4];
                    return false;
                }
                if (!byte.TryParse(strAddress[0], out var addr))
                {
                    addr = 0;
                    TraceErrorsLib.TraceErrors.LogE("ConvertIPAddrToBytes error argument: " + address);
                }
                if (!byte.TryParse(strAddress[1], out var addr2))
                {
                    addr2 = 0;
                    TraceErrorsLib.TraceErrors.LogE("ConvertIPAddrToBytes error argument: " + address);
                }
                if (!byte.TryParse(strAddress[2], out var addr3))
                {
                    addr3 = 0;
                    TraceErrorsLib.TraceErrors.LogE("ConvertIPAddrToBytes error argument: " + address);
                }
                if (!byte.TryParse(strAddress[3], out var addr4))
                {
                    addr4 = 0;
                    TraceErrorsLib.TraceErrors.LogE("ConvertIPAddrToBytes error argument: " + address);
                }
                addrBytes = new byte[4] { addr, addr2, addr3, addr4 };
                return false;
            }
        }

        public static void SwapEndian(ref byte[] byteArr, byte start, byte bLen)
        {
            // bLen is turned into the exclusive end index, so start plus length must fit in a
            // byte. With start 2 and length 4, the loop swaps 2↔5 and then 3↔4, stopping when i
            // reaches the decremented end.
            bLen += start;
            byte value;
            int i = start;
            while (i < bLen--)
            {
                value = byteArr[i];
                byteArr[i] = byteArr[bLen];
                byteArr[bLen] = value;
                i++;
            }
        }

        public static uint SwapEndian(uint us)
        {
            // BitConverter gives the host-order bytes, and these are always reversed, so the
            // result matches SwapEndianness.
            byte[] array = BitConverter.GetBytes(us);
            SwapEndian(ref array, 0, (byte)array.Length);
            return BitConverter.ToUInt32(array, 0);
        }

        public static ushort SwapEndian(ushort us)
        {
            // Reverses the two bytes, so 0x1234 becomes 0x3412.
            byte[] array = BitConverter.GetBytes(us);
            SwapEndian(ref array, 0, (byte)array.Length);
            return BitConverter.ToUInt16(array, 0);
        }

        // return a byte[] created from an object
        public static byte[] GetBytesFromObject(object o)
        {
            // The size is the unmanaged layout size, so o must be a structure or a class with a
            // marshalling layout. The bytes pass through a temporary unmanaged block that is freed
            // in the finally block.
            int size = Marshal.SizeOf(o);
            byte[] bytes = new byte[size];
            IntPtr memory = Marshal.AllocHGlobal(size);
            try
            {
                // The memory is fresh, so there is no old structure in it to destroy.
                Marshal.StructureToPtr(o, memory, fDeleteOld: false);
                Marshal.Copy(memory, bytes, 0, size);
            }
            finally
            {
                Marshal.FreeHGlobal(memory);
            }
            return bytes;
        }

        /// <summary>
        /// Returns null for a null or empty buffer or a zero-size type. It throws if the buffer is
        /// shorter than the marshalled size, and it ignores bytes past that size.
        /// </summary>
        internal static object GetObjectFromBytes(byte[] buffer, Type objType)
        {
            object result = null;
            if (buffer != null && buffer.Length != 0)
            {
                IntPtr memory = IntPtr.Zero;
                try
                {
                    int size = Marshal.SizeOf(objType);
                    if (size > 0)
                    {
                        if (buffer.Length < size)
                        {
                            throw new Exception($"Buffer smaller than needed for creation of object of type {objType}");
                        }
                        memory = Marshal.AllocHGlobal(size);
                        if (memory == IntPtr.Zero)
                        {
                            throw new Exception($"Couldn't allocate memory to create object of type {objType}");
                        }
                        Marshal.Copy(buffer, 0, memory, size);
                        result = Marshal.PtrToStructure(memory, objType);
                    }
                }
                finally
                {
                    if (memory != IntPtr.Zero)
                    {
                        Marshal.FreeHGlobal(memory);
                    }
                }
            }
            return result;
        }

        public static byte[] GetAddressBytes(string address)
        {
            try
            {
                // An empty string or an unparsable address gives null. There is no dotted fallback
                // here, and an IPv6 string returns 16 bytes.
                if (address == string.Empty)
                { return null; }
                else
                { return IPAddress.Parse(address).GetAddressBytes(); }

            }
            catch (FormatException)
            {
                return null;
            }
        }

        public static uint GetIPDword(byte[] arrIP)
        {
            // arrIP[0] is the most significant byte, so {192,168,1,2} gives 0xC0A80102. A wrong
            // length returns 0, the same value as 0.0.0.0.
            if (arrIP == null || arrIP.Length != 4)
            {
                return 0;
            }
            return ((uint)arrIP[0] << 24) + ((uint)arrIP[1] << 16) + ((uint)arrIP[2] << 8) + arrIP[3];
        }

        /// <summary>
        /// A call with one argument binds to the overload above, because C# prefers the candidate
        /// that needs no default argument. This overload reads four bytes starting at idx.
        /// </summary>
        public static uint GetIPDword(byte[] arrIP, int idx = 0)
        {
            if (arrIP == null || arrIP.Length < idx + 4)
            {
                return 0;
            }
            return ((uint)arrIP[idx + 0] << 24) + ((uint)arrIP[idx + 1] << 16) + ((uint)arrIP[idx + 2] << 8) + arrIP[idx + 3];
        }

        public static string MergeString(byte[] Data, string separator, int iStart = 0, int iLenght = -1)
        {
            // iLenght is turned into an exclusive end index. A range that runs past Data returns
            // an empty string.
            if (iLenght == -1)
                iLenght = iStart + Data.Length;
            else
                iLenght = iLenght + iStart;
            if ((iStart > Data.Length) || ((iLenght) > Data.Length))
                return "";
            string Ret = "";
            for (int i = iStart; i < iLenght; i++)
            {
                // ":" writes two-digit uppercase hex and "." writes decimal. Any other separator
                // writes only the separators between positions, so {0x14,0xB1} with ":" gives
                // "14:B1".
                if (separator == ":")
                    Ret = Ret + $"{Data[i]:X2}";
                if (separator == ".")
                    Ret = Ret + $"{Data[i]}";
                if (i < iLenght - 1)
                    Ret = Ret + separator;
            }
            return Ret;
        }

        internal static byte[] GetMacAddressBytes(string macAddress)
        {
            // Colons become hyphens for PhysicalAddress.Parse. An empty or malformed string gives
            // null.
            macAddress = macAddress.Replace(':', '-');
            try
            {
                if (macAddress == string.Empty)
                { return null; }
                else
                { return PhysicalAddress.Parse(macAddress).GetAddressBytes(); }

            }
            catch (FormatException)
            {
                return null;
            }
        }

        internal static PcapModule CreateModule(byte[] inputBuffer, int iPayLoadLenInput)
        {
            if (inputBuffer == null) { return null; };
            // The payload starts at offset 8 and is copied into a fixed 20-byte array. Any shorter
            // payload leaves the rest of the array zero.
            byte[] module = new byte[20];
            // The given length is trusted only when the buffer is exactly 8 bytes longer than it.
            // Otherwise the last byte is left out: a 12-byte buffer with input 10 gives 3. A
            // buffer of 30 bytes with input 22 gives 22, clamped to 20.
            int iPayLoadLen = (inputBuffer.Length == iPayLoadLenInput + 8) ? iPayLoadLenInput : inputBuffer.Length - 9;
            iPayLoadLen = (iPayLoadLen < 0) ? 0 : iPayLoadLen;
            iPayLoadLen = ((module.Length < iPayLoadLen) ? module.Length : iPayLoadLen);
            Array.Copy(inputBuffer, 8, module, 0, iPayLoadLen);
            return new PcapModule(module, inputBuffer[2]);
        }

        /// <summary>
        /// Перевод серийного номера (наклейки модуля) в сгенерированный по формуле MAC
        /// </summary>
        /// <param name="NodeSerialNumber"> Серийный номер модуля</param>
        /// <returns> MAC: для sn до 201297 включительно — от исходного 00:BD:32:EE:E1:31 + SN,
        /// 
        /// после 201297 — от 14:B1:25:FC:F1:FE + SN
        /// </returns> 
        public static string GetMACAddrOf(uint NodeSerialNumber)
        {
            if (NodeSerialNumber > 201297u)
            {
                // The addition is unchecked, so a sum past 0xFFFFFFFF wraps within the last four
                // bytes and never carries into the two prefix bytes. Example: serial 201298 gives
                // 0x25FCF1FE + 0x31252 = 0x26000450, so the MAC is "14:B1:26:00:04:50".
                byte[] result = BitConverter.GetBytes(0x25FCF1FEu + NodeSerialNumber);
                // On a little-endian host BitConverter puts the low byte first, so this reversal
                // makes the MAC read most significant byte first.
                SwapEndian(ref result, 0, 4);
                byte[] arr = new byte[6];
                // Only the two prefix bytes are copied, because the added constant already equals
                // the last four bytes of the base address.
                Array.Copy(torviTor_NodesMAC_after_SN_201298, 0, arr, 0, 2);
                Array.Copy(result, 0, arr, 2, 4);
                return MergeString(arr, ":", 0, 6);
            }
            else
            {
                // Serials up to 201297 build on 00:BD. Serial 1 gives 0x32EEE132, which is
                // "00:BD:32:EE:E1:32".
                byte[] result = BitConverter.GetBytes(0x32EEE131u + NodeSerialNumber);
                SwapEndian(ref result, 0, 4);
                byte[] arr = new byte[6];
                Array.Copy(torviTor_NodesMAC_before_SN_201298, 0, arr, 0, 2);
                Array.Copy(result, 0, arr, 2, 4);
                return MergeString(arr, ":", 0, 6);
            }
        }

        //пояснение к GetMACAddrOf:
        public static readonly byte[] torviTor_NodesMAC_after_SN_201298 = new byte[] { 0x14, 0xb1, 0x25, 0xfc, 0xf1, 0xfe };
        /// <summary>
        /// Bytes 2 to 5 of each array equal the constant that GetMACAddrOf adds in the matching
        /// branch. Only bytes 0 and 1 are read from the arrays.
        /// </summary>
        public static readonly byte[] torviTor_NodesMAC_before_SN_201298 = new byte[] { 0x00, 0xBD, 0x32, 0xee, 0xe1, 0x31 };
    }
}
