using PcapLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using TraceErrorsLib;

namespace SyraVex.Model
{
    /// <summary>
    /// This PC's network adapters as the online modules need them.
    /// </summary>
    public static class SystemOnline
    {
        /// <summary>
        /// The adapter whose IPv4 address and mask reach the address; else the first adapter that
        /// is not loopback and has an IPv4 address, so that AddIP_IfNeeded can add one; null when
        /// there is none.
        /// </summary>
        public static DeviceInfo GetAdapterFor(string ipAddr)
        {
            NetworkInterface fallback = null;
            IPv4Addressation fallbackAddr = null;
            foreach (NetworkInterface ni in NetworkInterface.GetAllNetworkInterfaces())
            {
                // mono reports the loopback adapter's state as Unknown
                if (ni.OperationalStatus != OperationalStatus.Up && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    continue;
                foreach (UnicastIPAddressInformation info in ni.GetIPProperties().UnicastAddresses)
                {
                    if (info.Address.AddressFamily != AddressFamily.InterNetwork || info.IPv4Mask == null)
                        continue;
                    var local = new IPv4Addressation(info);
                    if (local.IsConnectableTo(IPv4Addressation.FromStrings(ipAddr, info.IPv4Mask.ToString())))
                        return ToDeviceInfo(ni, local);
                    if (fallback == null && ni.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                    {
                        fallback = ni;
                        fallbackAddr = local;
                    }
                }
            }
            return fallback == null ? null : ToDeviceInfo(fallback, fallbackAddr);
        }

        /// <summary>
        /// Adds to the adapter one address (mask 255.255.255.0) of each /24 subnet of the modules
        /// that it cannot reach, the highest from .254 down that no module uses. Only Windows runs
        /// the command; other systems only log the address that would be needed.
        /// </summary>
        public static void AddIP_IfNeeded(DeviceInfo adapter, IEnumerable<ModuleOnline> modules, Action<string> onAdded)
        {
            if (adapter == null)
                return;
            var adapterAddr = IPv4Addressation.FromStrings(adapter.ipv4, adapter.mask);
            var used = new HashSet<uint>(modules.Select(m => m.IPAddrDword));
            var subnets = modules
                .Where(m => !adapterAddr.IsConnectableTo(IPv4Addressation.FromStrings(m.IPAddr, adapter.mask)))
                .Select(m => m.IPAddrDword & 0xFFFFFF00U)
                .Distinct();
            foreach (uint subnet in subnets)
            {
                uint host = 254;
                while (host > 1 && used.Contains(subnet | host))
                    host--;
                string ip = IPv4Addressation.StrSubnetOf(subnet) + "." + host;
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                {
                    TraceErrors.LogW($"Adapter {adapter.name} needs the address {ip}/255.255.255.0 to reach its modules");
                    continue;
                }
                var startInfo = new ProcessStartInfo("netsh", $"interface ipv4 add address \"{adapter.name}\" {ip} 255.255.255.0")
                {
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };
                using (Process process = Process.Start(startInfo))
                {
                    process.WaitForExit();
                    TraceErrors.Log($"Adapter {adapter.name}: added the address {ip}/255.255.255.0, netsh exit code {process.ExitCode}");
                }
                onAdded?.Invoke(ip);
            }
        }

        /// <summary>
        /// The address built from an adapter's address and mask holds the broadcast address as its
        /// gateway.
        /// </summary>
        private static DeviceInfo ToDeviceInfo(NetworkInterface ni, IPv4Addressation address)
        {
            var device = new DeviceInfo(ni);
            device.UpdateIPv4(address.StrIP, address.StrMask, address.StrGateway);
            return device;
        }
    }
}
