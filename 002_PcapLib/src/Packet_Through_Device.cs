/*
 * Pairs a UDP packet with the network device it passed through; the constructor stores both as
 * given, with no null checks.
 */
using PcapDotNet.Packets;
using PcapDotNet.Packets.Ethernet;
using PcapDotNet.Packets.IpV4;
using PcapDotNet.Packets.Transport;
namespace PcapLib
{
    internal class Packet_Through_Device
    {
        internal NetworkDevice device;
        internal UdpPacket udpPacket;
        internal Packet_Through_Device(UdpPacket udpPacket,NetworkDevice device)
        {
            this.udpPacket = udpPacket;
            this.device = device;
        }
    }
}
