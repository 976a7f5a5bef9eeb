/*
 * Exercises PcapLib helpers: MAC addresses derived from a serial, IPv4 text turned into bytes and
 * 32-bit words, subnet reachability between addresses, adapter address updates, marshalling
 * structs to bytes, and a lock-holding enumerator. Most tests are pure computations; the
 * DeviceInfo test wraps a real network interface of the machine, and the SafeEnumerator test
 * probes the lock from a second thread.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Threading;
using PcapLib;
using Xunit;

namespace Tests
{
    public class PcapLibTests
    {
        [Fact]
        public void GetMACAddrOf_UsesTheBaseOfTheSerialsSide()
        {
            // Serials 1 and 201297 differ by 201296, and so do the low three bytes of their
            // addresses (0xEEE132 and 0xF1F382), so each serial adds one; the next serial, 201298,
            // switches to a different first half.
            Assert.Equal("00:BD:32:EE:E1:32", DependencyOperations.GetMACAddrOf(1));
            Assert.Equal("00:BD:32:F1:F3:82", DependencyOperations.GetMACAddrOf(201297));
            Assert.Equal("14:B1:26:00:04:50", DependencyOperations.GetMACAddrOf(201298));
        }

        [Fact]
        public void IPAddressText_ToBytesAndDwords()
        {
            Assert.True(DependencyOperations.GetIPAddressBytes("192.168.1.10", out byte[] bytes));
            Assert.Equal(new byte[] { 192, 168, 1, 10 }, bytes);
            // The dword puts the first octet in the high byte; the little-endian form reverses the
            // order, giving 0x0A01A8C0.
            Assert.Equal(0xC0A8010Au, DependencyOperations.GetIPDword(bytes));
            Assert.True(DependencyOperations.GetIPDwordLEndian("192.168.1.10", out uint littleEndian));
            Assert.Equal(0x0A01A8C0u, littleEndian);

            // a dotted text with a bad part gives its readable parts, but false
            Assert.False(DependencyOperations.GetIPAddressBytes("192.168.1.300", out bytes));
            Assert.Equal(new byte[] { 192, 168, 1, 0 }, bytes);

            // An empty text fails each parse, leaves the little-endian word at zero and yields no
            // byte array at all.
            Assert.False(DependencyOperations.GetIPAddressBytes("", out bytes));
            Assert.False(DependencyOperations.GetIPDwordLEndian("", out littleEndian));
            Assert.Equal(0u, littleEndian);
            Assert.Null(DependencyOperations.GetAddressBytes(""));
        }

        [Fact]
        public void IPv4Addressation_FromStringsAndItsForms()
        {
            IPv4Addressation address = IPv4Addressation.FromStrings("192.168.1.10", "255.255.255.0", "192.168.1.1");

            Assert.Equal("\"192.168.1.10\",\"255.255.255.0\",\"192.168.1.1\"", address.ToString());
            Assert.Equal(new byte[] { 192, 168, 1, 10, 255, 255, 255, 0, 192, 168, 1, 1 }, address.AsArrayForSetPackage());
        }

        [Fact]
        public void IPv4Addressation_IsConnectableTo_OnlyWithinTheOthersNetwork()
        {
            IPv4Addressation address = IPv4Addressation.FromStrings("192.168.1.10", "255.255.255.0");

            Assert.True(address.IsConnectableTo(IPv4Addressation.FromStrings("192.168.1.20", "255.255.255.0")));
            Assert.False(address.IsConnectableTo(IPv4Addressation.FromStrings("192.168.2.20", "255.255.255.0")));
            // both networks are 192.168.0.0 under their own masks, but this address lies outside the
            // other's narrower one
            Assert.False(IPv4Addressation.FromStrings("192.168.1.10", "255.255.0.0")
                .IsConnectableTo(IPv4Addressation.FromStrings("192.168.0.20", "255.255.255.0")));
        }

        [Fact]
        public void DeviceInfo_UpdateIPv4_KeepsAZeroBroadcastAsTheFullOne()
        {
            // Needs at least one network interface on the machine; afterwards only the stored
            // address strings are checked.
            DeviceInfo adapter = new DeviceInfo(NetworkInterface.GetAllNetworkInterfaces().First());

            adapter.UpdateIPv4("10.0.0.5", "255.0.0.0", "0.0.0.0");
            Assert.Equal("255.255.255.255", adapter.broadcastAdr);
            Assert.Equal("10.0.0.5", adapter.ipv4);
            Assert.Equal("255.0.0.0", adapter.mask);

            adapter.UpdateIPv4("10.0.0.5", "255.0.0.0", "10.255.255.255");
            Assert.Equal("10.255.255.255", adapter.broadcastAdr);
        }

        /// <summary>
        /// Pack = 1 keeps Length right after Code, giving 3 bytes; default packing would align the
        /// ushort to 2 and add a padding byte.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct Header
        {
            public byte Code;
            public ushort Length;
        }

        [Fact]
        public void GetBytesFromObject_GivesTheMarshalledStruct()
        {
            byte[] bytes = DependencyOperations.GetBytesFromObject(new Header { Code = 0x20, Length = 0x0102 });

            // Length appears low byte first, the byte order of a little-endian machine.
            Assert.Equal(new byte[] { 0x20, 0x02, 0x01 }, bytes);

            // a struct with a marshalled string converts too
            Assert.Equal(Marshal.SizeOf(typeof(Named)), DependencyOperations.GetBytesFromObject(new Named { Name = "Raptor" }).Length);
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct Named
        {
            public string Name;
        }

        private class LockedList : IEnumerable<int>
        {
            /// <summary>
            /// Handed to each SafeEnumerator so the test can probe the same monitor from outside.
            /// </summary>
            public readonly object Lock = new object();

            public IEnumerator<int> GetEnumerator()
            {
                return new SafeEnumerator<int>(new List<int> { 1, 2 }.GetEnumerator(), Lock);
            }

            IEnumerator IEnumerable.GetEnumerator()
            {
                return GetEnumerator();
            }
        }

        [Fact]
        public void SafeEnumerator_HoldsItsLockForTheWholeForeach()
        {
            LockedList list = new LockedList();
            // Monitor locks are re-entrant on the owning thread, so TryEnter has to run on another
            // thread to see whether the enumerator still holds the lock.
            bool TakenByOtherThread()
            {
                bool taken = false;
                Thread other = new Thread(() =>
                {
                    taken = Monitor.TryEnter(list.Lock);
                    if (taken)
                        Monitor.Exit(list.Lock);
                });
                other.Start();
                other.Join();
                return taken;
            }

            foreach (int item in list)
                Assert.False(TakenByOtherThread());
            // Ending the foreach disposes the enumerator, after which another thread can take the
            // lock again.
            Assert.True(TakenByOtherThread());
        }
    }
}
