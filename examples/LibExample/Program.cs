/*
 * Command-line demo of PcapLib and TraceErrorsLib that takes a serial number and two address/mask
 * pairs, and prints a usage text and returns 1 when any argument is missing or wrong. With valid
 * input it prints the MAC derived from the serial, each address's set-package bytes as
 * hyphen-separated hex from BitConverter.ToString, and whether the first address reaches the
 * second. It then logs the same findings through TraceErrors and returns 0.
 */
using System;
using PcapLib;
using TraceErrorsLib;

namespace LibExample
{
    /// <summary>
    /// Example of the libraries: a module's MAC from its serial number, and two addresses as a
    /// module's set package would carry them, with whether they reach each other.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Both start as null because the short-circuiting test below may skip the TryParsePair
            // calls, and the compiler needs them assigned.
            IPv4Addressation first = null, second = null;
            if (args.Length != 3 || !uint.TryParse(args[0], out uint serial)
                || !TryParsePair(args[1], out first) || !TryParsePair(args[2], out second))
            {
                Console.WriteLine("usage: LibExample.exe <serial number> <address/mask> <address/mask>");
                Console.WriteLine("example: LibExample.exe 201298 192.168.1.10/255.255.255.0 192.168.1.20/255.255.255.0");
                return 1;
            }

            string mac = DependencyOperations.GetMACAddrOf(serial);
            Console.WriteLine("MAC of serial {0}: {1}", serial, mac);
            foreach (IPv4Addressation address in new[] { first, second })
                Console.WriteLine("{0} set package: {1}", address, BitConverter.ToString(address.AsArrayForSetPackage()));
            bool connectable = first.IsConnectableTo(second);
            Console.WriteLine("connectable: {0}", connectable);

            TraceErrors.LogF($"LibExample: serial {serial} has MAC {mac}; {first} connectable to {second}: {connectable}");
            return 0;
        }

        // "address/mask", both in IPv4 dotted form
        private static bool TryParsePair(string pair, out IPv4Addressation address)
        {
            address = null;
            string[] parts = pair.Split('/');
            if (parts.Length != 2 || !DependencyOperations.GetIPAddressBytes(parts[0], out byte[] ip) || ip.Length != 4
                || !DependencyOperations.GetIPAddressBytes(parts[1], out byte[] mask) || mask.Length != 4)
                return false;
            address = IPv4Addressation.FromStrings(parts[0], parts[1]);
            return true;
        }
    }
}
