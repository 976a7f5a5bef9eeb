/*
 * Stores an IPv4 address, mask and gateway as dwords passed through ToBigEndian, and exposes them
 * as swapped-back dwords, byte arrays, dotted strings and an IPAddress. Construction from raw
 * dwords, adapter address info, strings or another instance all goes through the three-dword
 * constructor; the other members only read the stored values.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using TraceErrorsLib;

namespace PcapLib
{
    /// <summary>
    /// ATTENTION: here is full Lettle Endian data procesing!
    /// </summary>
    public class IPv4Addressation
    {
        public uint IPAddrDword { get; set; } = 0;
        public uint MaskDword { get; set; } = 0;
        public uint GatewayDword { get; set; } = 0;
        public uint IPAddrDwordLEndian { get { return IPAddrDword.SwapEndianness(); } }
        public uint MaskDwordLEndian { get { return MaskDword.SwapEndianness(); } }
        public uint GatewayDwordLEndian { get { return GatewayDword.SwapEndianness(); } }
        public uint SubnetDwordLEndian { get { return SubnetDword.SwapEndianness(); } }
        public string StrIP { get { return string.Join(".", ArrIP); } }
        public byte[] ArrIP { get { return BitConverter.GetBytes(IPAddrDwordLEndian); } }
        public string StrMask { get { return string.Join(".", ArrMask); } }
        public byte[] ArrMask { get { return BitConverter.GetBytes(MaskDwordLEndian); } }
        public string StrGateway { get { return string.Join(".", ArrGateway); } }
        public byte[] ArrGateway { get { return BitConverter.GetBytes(GatewayDwordLEndian); } }
        /// <summary>
        /// Clears the low byte of the stored dword whatever MaskDword holds.
        /// </summary>
        public uint SubnetDword { get { return IPAddrDword & 0xFFFFFF00U; } }
        public string StrSubnet { get { return string.Join(".", ArrIP.Take(3)); } }
        public IPAddress IPAddr { get { return new IPAddress(IPAddrDwordLEndian); } }

        public IPv4Addressation(uint ipv4dword, uint maskdword, uint gatewayDword)
        {
            IPAddrDword = ipv4dword.ToBigEndian();
            MaskDword = maskdword.ToBigEndian();
            GatewayDword = gatewayDword.ToBigEndian();
        }
        public IPv4Addressation(uint ipv4dword) : this(ipv4dword, 0, 0) { }
        public IPv4Addressation(UnicastIPAddressInformation ipInformation)
            : this(BitConverter.ToUInt32(ipInformation.Address.GetAddressBytes(), 0), BitConverter.ToUInt32(ipInformation.IPv4Mask.GetAddressBytes(), 0))
        { }
        public IPv4Addressation(uint ipv4dword, uint maskdword) : this(ipv4dword, maskdword, ipv4dword | ~maskdword) { }
        /// <summary>
        /// Passes the swapped-back views so they go through ToBigEndian again, unlike CopyFrom,
        /// which copies the stored dwords directly.
        /// </summary>
        public IPv4Addressation(IPv4Addressation other) : this(other.IPAddrDwordLEndian, other.MaskDwordLEndian, other.GatewayDwordLEndian) { }

        public void CopyFrom(IPv4Addressation other)
        {
            IPAddrDword = other.IPAddrDword;
            MaskDword = other.MaskDword;
            GatewayDword = other.GatewayDword;
        }

        public bool IsConnectableTo(IPv4Addressation other)
        {
            return ((IPAddrDword & MaskDword) == (other.IPAddrDword & other.MaskDword))
                && ((IPAddrDword & other.MaskDword) == (other.IPAddrDword & other.MaskDword))
            ;
        }
        /// <summary>
        /// Builds twelve bytes: the address at offset 0, the mask at 4 and the gateway at 8, each
        /// the same bytes ArrIP, ArrMask and ArrGateway return.
        /// </summary>
        public byte[] AsArrayForSetPackage()
        {
            byte[] result = new byte[3 * 4];
            Array.Copy(BitConverter.GetBytes(IPAddrDwordLEndian), 0, result, 0, 4);
            Array.Copy(BitConverter.GetBytes(MaskDwordLEndian), 0, result, 4, 4);
            Array.Copy(BitConverter.GetBytes(GatewayDwordLEndian), 0, result, 2*4, 4);
            return result;
        }
        /// <summary>
        /// ip/mask/gateway are Strings in IP v4 format
        /// </summary>
        /// <param name="ip"></param>
        /// <param name="mask"></param>
        /// <param name="gateway"></param>
        /// <returns></returns>
        public static IPv4Addressation FromStrings(string ip, string mask = "", string gateway = "")
        {
            // An unparsable or blank field becomes 0 instead of throwing.
            if (!DependencyOperations.GetIPDwordLEndian(ip, out uint dwIP))
                dwIP = 0;
            if (string.IsNullOrWhiteSpace(mask) || !DependencyOperations.GetIPDwordLEndian(mask, out uint dwMask))
                dwMask = 0;
            if (string.IsNullOrWhiteSpace(gateway) || !DependencyOperations.GetIPDwordLEndian(gateway, out uint dwGateway))
                dwGateway = 0;
            return new IPv4Addressation(dwIP, dwMask, dwGateway);
        }
        public IPv4Addressation Copy()
        {
            return new IPv4Addressation(this);
        }
        public override string ToString()
        {
            return $"\"{StrIP}\",\"{StrMask}\",\"{StrGateway}\"";
        }
        /// <summary>
        /// Applies the same swap as the LEndian getters, so a dword in IPAddrDword form gives what
        /// StrSubnet gives.
        /// </summary>
        public static string StrSubnetOf(uint ipdword)
        {
            return string.Join(".", BitConverter.GetBytes(ipdword.SwapEndianness()).Take(3));
        }
    }
}
