/*
 * Holds one network adapter's addressing as strings and logs each change through TraceErrors. The
 * constructor binds the adapter. UpdateMAC and UpdateIPv4 then overwrite the stored values,
 * logging a warning when they change.
 */
using TraceErrorsLib;
using System.Net.NetworkInformation;

namespace PcapLib
{
    public class DeviceInfo
    {
        public const int MIN_MAC_ADDR_LENGTH = 12;

        public NetworkInterface networkInterface { get; private set; }
        public string sourceMAC              { get; internal set; }
        public string ipv4                   { get; internal set; }
        public string mask                   { get; internal set; }
        public string broadcastAdr           { get; internal set; }
        public string name                   { get; internal set; }
        /// <summary>
        /// The setter call comes last, so name ends up as the adapter's Name and the empty default
        /// is overwritten; a null adapter throws there. mask is not assigned here and stays null
        /// until UpdateIPv4.
        /// </summary>
        public DeviceInfo(NetworkInterface networkInterface)
        {
            sourceMAC = string.Empty;
            ipv4 = string.Empty;
            broadcastAdr = string.Empty;
            name = string.Empty;
            NetworkInterface = networkInterface;
        }
        /// <summary>
        /// This write-only companion of networkInterface is the only public way to replace the
        /// adapter, and it keeps name in step with it.
        /// </summary>
        public NetworkInterface NetworkInterface
        {
            set
            {
                networkInterface = value;
                name = value.Name;
            }
        }

        /// <summary>
        /// Logs every time, even when the new MAC equals the stored one.
        /// </summary>
        public void UpdateMAC(string adapterNewMAC)
        {
            TraceErrors.Log($"WARN. Adapter {networkInterface.Name} has just got a new MAC adress = {adapterNewMAC}, old MAC was = {sourceMAC}!");
            sourceMAC = adapterNewMAC;
        }
        public void UpdateIPv4(string newIpv4, string newMask, string newBroadcast)
        {
            if (newBroadcast != broadcastAdr)
            {
                if (newBroadcast == "0.0.0.0")
                {
                    TraceErrors.Log($"WARN. UpdateIPv4({newIpv4}) for Adapter {networkInterface.Name} with ZERO BroadCast addr.");
                    broadcastAdr = "255.255.255.255";
                }
                else
                {
                    broadcastAdr = newBroadcast;
                }
            }
            if (ipv4 != newIpv4)
            {
                TraceErrors.Log($"WARN. Adapter {networkInterface.Name} has just got a new IP address = {newIpv4}, old one was = {ipv4}!");
                ipv4 = newIpv4;
            }
            if (mask != newMask)
            {
                TraceErrors.Log($"WARN. Adapter {networkInterface.Name} has just got a new Subnet mask address = {newMask}, old one was = {mask}!");
                mask = newMask;
            }
        }
    }
}
