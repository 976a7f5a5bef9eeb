// A Raptor module is a device and is not rebuilt here: this is a plain stand-in that answers
// Modbus TCP on port 502 and sends its motor info on port 23, for tests and trying the program.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RaptorStandIn
{
    /// <summary>
    /// Holding registers served as Modbus TCP functions 3, 6 and 16, and the motor info text.
    /// </summary>
    public class RaptorModule
    {
        private readonly IPAddress address;
        private readonly string motorInfo;
        private TcpListener modbusListener;
        private TcpListener telnetListener;

        /// <summary>
        /// motorInfo null means no actuator is attached.
        /// </summary>
        public RaptorModule(IPAddress address, string motorInfo)
        {
            this.address = address;
            this.motorInfo = motorInfo;
            UpdateStatus();
        }

        public ushort[] Registers { get; } = new ushort[65536];

        public void Start()
        {
            modbusListener = Listen(502, ServeModbus);
            telnetListener = Listen(23, ServeTelnet);
        }

        public void Stop()
        {
            modbusListener.Stop();
            telnetListener.Stop();
        }

        private TcpListener Listen(int port, Action<TcpClient> serve)
        {
            var listener = new TcpListener(address, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        TcpClient client = listener.AcceptTcpClient();
                        // a client that goes away ends only its own thread
                        new Thread(() => { try { serve(client); } catch (IOException) { } }) { IsBackground = true }.Start();
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
            return listener;
        }

        private void ServeTelnet(TcpClient client)
        {
            using (client)
            {
                byte[] text = Encoding.ASCII.GetBytes(motorInfo ?? "No actuator attached");
                client.GetStream().Write(text, 0, text.Length);
            }
        }

        private void ServeModbus(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var header = new byte[7];
                while (ReadAll(stream, header))
                {
                    var pdu = new byte[((header[4] << 8) | header[5]) - 1];
                    if (!ReadAll(stream, pdu))
                        return;
                    byte[] reply = Answer(pdu);
                    // same transaction id, protocol id and unit id; the new length
                    var frame = new byte[7 + reply.Length];
                    Array.Copy(header, frame, 7);
                    frame[4] = (byte)((reply.Length + 1) >> 8);
                    frame[5] = (byte)(reply.Length + 1);
                    Array.Copy(reply, 0, frame, 7, reply.Length);
                    stream.Write(frame, 0, frame.Length);
                }
            }
        }

        private static bool ReadAll(NetworkStream stream, byte[] bytes)
        {
            int done = 0;
            while (done < bytes.Length)
            {
                int read = stream.Read(bytes, done, bytes.Length - done);
                if (read == 0)
                    return false;
                done += read;
            }
            return true;
        }

        private byte[] Answer(byte[] pdu)
        {
            byte function = pdu[0];
            int start = (pdu[1] << 8) | pdu[2];
            int countOrValue = (pdu[3] << 8) | pdu[4];
            lock (Registers)
            {
                switch (function)
                {
                    case 3:
                        // A quantity outside 1 to 125 answers exception code 2 here, whereas the
                        // Modbus specification answers 3 for a bad quantity and keeps 2 for a
                        // start plus quantity past the last address.
                        if (countOrValue < 1 || countOrValue > 125 || start + countOrValue > 65536)
                            return new byte[] { 0x83, 2 };
                        var reply = new byte[2 + 2 * countOrValue];
                        reply[0] = 3;
                        reply[1] = (byte)(2 * countOrValue);
                        for (int i = 0; i < countOrValue; i++)
                        {
                            reply[2 + 2 * i] = (byte)(Registers[start + i] >> 8);
                            reply[3 + 2 * i] = (byte)Registers[start + i];
                        }
                        return reply;
                    case 6:
                        Write(start, (ushort)countOrValue);
                        return pdu;
                    case 16:
                        // As with function 3, a bad quantity gives code 2 rather than the
                        // specification's 3. The byte count at pdu[5] is never compared with twice
                        // the quantity, a check the Modbus specification makes before writing.
                        if (countOrValue < 1 || countOrValue > 123 || start + countOrValue > 65536)
                            return new byte[] { 0x90, 2 };
                        for (int i = 0; i < countOrValue; i++)
                            Write(start + i, (ushort)((pdu[6 + 2 * i] << 8) | pdu[7 + 2 * i]));
                        return new byte[] { 16, pdu[1], pdu[2], pdu[3], pdu[4] };
                    default:
                        return new byte[] { (byte)(function | 0x80), 1 };
                }
            }
        }

        private void Write(int register, ushort value)
        {
            Registers[register] = value;
            // 106's distance unit (bits 4-6) and speed unit (bits 7-9) show in 161
            if (register == 106)
                Registers[161] = (ushort)((Registers[161] & ~0x3F0) | (value & 0x3F0));
            UpdateStatus();
        }

        /// <summary>
        /// Bit 9 of register 160 is set while no actuator is attached.
        /// </summary>
        private void UpdateStatus()
        {
            Registers[160] = (ushort)(motorInfo == null ? Registers[160] | 0x200 : Registers[160] & ~0x200);
        }

        public static void Main(string[] args)
        {
            if (args.Length < 1 || !IPAddress.TryParse(args[0], out IPAddress address) || !IPAddress.IsLoopback(address))
            {
                Console.WriteLine("usage: mono RaptorModule.exe <loopback address> [\"Gear:10.0 diameter:50.0 rateRPM:4000 peakCur:7.5\"]");
                return;
            }
            string motorInfo = args.Length > 1 ? args[1] : null;
            var module = new RaptorModule(address, motorInfo);
            module.Start();
            Console.WriteLine($"Listening on {address}:502 (Modbus TCP) and {address}:23 (telnet), motor info: {motorInfo ?? "none"}; Enter stops");
            // with stdin closed, run until killed
            if (Console.ReadLine() == null)
                Thread.Sleep(Timeout.Infinite);
            module.Stop();
        }
    }
}
