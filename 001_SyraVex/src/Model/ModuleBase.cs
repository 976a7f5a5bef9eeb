using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using TraceErrorsLib;

namespace SyraVex.Model
{
    /// <summary>
    /// A module's holding registers, read and written as Modbus TCP requests (port 502, unit id 1)
    /// on a new connection each, and the info text that the module sends on its telnet port.
    /// </summary>
    public class ModuleBase
    {
        private const int MODBUS_PORT = 502;
        private const int TELNET_PORT = 23;
        private const int TIMEOUT_MS = 1000;
        private const int MAX_READ_COUNT = 125;

        private readonly object requestLock = new object();
        private ushort transactionId;

        protected ModuleBase(string ipAddr)
        {
            IPAddr = ipAddr;
        }

        /// <summary>
        /// dotted IPv4 text
        /// </summary>
        public string IPAddr { get; }

        /// <summary>
        /// The module's holding registers as last read or written.
        /// </summary>
        public ushort[] RegsMap { get; } = new ushort[65536];

        public bool ReadRegisters(ushort start, int count)
        {
            return ReadRegistersArray(start, count) != null;
        }

        /// <summary>
        /// Reads in chunks of at most 125 registers and stores the values into RegsMap too; null
        /// when a chunk fails.
        /// </summary>
        public ushort[] ReadRegistersArray(int start, int count)
        {
            var values = new ushort[count];
            for (int done = 0; done < count; done += MAX_READ_COUNT)
            {
                int chunk = Math.Min(MAX_READ_COUNT, count - done);
                byte[] reply = Request(3, start + done, new byte[] { (byte)(chunk >> 8), (byte)chunk });
                if (reply == null)
                    return null;
                if (reply.Length < 2 + 2 * chunk)
                {
                    TraceErrors.LogE($"Modbus {IPAddr} function 3 register {start + done}: short reply");
                    return null;
                }
                // reply: function code, byte count, then the values
                for (int i = 0; i < chunk; i++)
                    values[done + i] = (ushort)((reply[2 + 2 * i] << 8) | reply[3 + 2 * i]);
            }
            Array.Copy(values, 0, RegsMap, start, count);
            return values;
        }

        public bool WriteRegister(int reg, ushort value)
        {
            if (Request(6, reg, new byte[] { (byte)(value >> 8), (byte)value }) == null)
                return false;
            RegsMap[reg] = value;
            return true;
        }

        /// <summary>
        /// One request, so at most 123 values.
        /// </summary>
        public bool WriteRegisters(ushort start, ushort[] values)
        {
            // register count, byte count, then the values
            var data = new byte[3 + 2 * values.Length];
            data[0] = (byte)(values.Length >> 8);
            data[1] = (byte)values.Length;
            data[2] = (byte)(2 * values.Length);
            for (int i = 0; i < values.Length; i++)
            {
                data[3 + 2 * i] = (byte)(values[i] >> 8);
                data[4 + 2 * i] = (byte)values[i];
            }
            if (Request(16, start, data) == null)
                return false;
            Array.Copy(values, 0, RegsMap, start, values.Length);
            return true;
        }

        /// <summary>
        /// The ASCII text that the module sends on port 23 until it closes the connection or stays
        /// quiet for 1000 ms; false when it cannot connect.
        /// </summary>
        public bool GetRaptorTelnetInfo(out string info)
        {
            info = string.Empty;
            var text = new StringBuilder();
            using (TcpClient client = Connect(TELNET_PORT, "telnet info"))
            {
                if (client == null)
                    return false;
                NetworkStream stream = client.GetStream();
                var buffer = new byte[1024];
                try
                {
                    int read;
                    while ((read = stream.Read(buffer, 0, buffer.Length)) > 0)
                        text.Append(Encoding.ASCII.GetString(buffer, 0, read));
                }
                catch (IOException)
                {
                    // the receive timeout: the module stays quiet
                }
            }
            info = text.ToString();
            return true;
        }

        /// <summary>
        /// Sends one request (function, register, data) and returns the reply PDU, function code
        /// first; null, logged, on failure.
        /// </summary>
        private byte[] Request(byte function, int register, byte[] data)
        {
            string what = $"function {function} register {register}";
            lock (requestLock)
            {
                transactionId++;
                // MBAP header: transaction id, protocol id 0, length of what follows, unit id
                var frame = new byte[10 + data.Length];
                frame[0] = (byte)(transactionId >> 8);
                frame[1] = (byte)transactionId;
                frame[4] = (byte)((4 + data.Length) >> 8);
                frame[5] = (byte)(4 + data.Length);
                frame[6] = 1;
                frame[7] = function;
                frame[8] = (byte)(register >> 8);
                frame[9] = (byte)register;
                Array.Copy(data, 0, frame, 10, data.Length);

                using (TcpClient client = Connect(MODBUS_PORT, what))
                {
                    if (client == null)
                        return null;
                    try
                    {
                        NetworkStream stream = client.GetStream();
                        stream.Write(frame, 0, frame.Length);
                        byte[] header = ReadAll(stream, 7);
                        byte[] pdu = header == null ? null : ReadAll(stream, ((header[4] << 8) | header[5]) - 1);
                        if (pdu == null || pdu.Length == 0)
                        {
                            TraceErrors.LogE($"Modbus {IPAddr} {what}: connection closed");
                            return null;
                        }
                        if (pdu[0] == (function | 0x80))
                        {
                            TraceErrors.LogE($"Modbus {IPAddr} {what}: exception {pdu[1]}");
                            return null;
                        }
                        return pdu;
                    }
                    catch (IOException e)
                    {
                        TraceErrors.LogE($"Modbus {IPAddr} {what}: {e.Message}");
                        return null;
                    }
                }
            }
        }

        /// <summary>
        /// The given number of bytes; null when the connection closes first.
        /// </summary>
        private static byte[] ReadAll(NetworkStream stream, int count)
        {
            var bytes = new byte[count];
            int done = 0;
            while (done < bytes.Length)
            {
                int read = stream.Read(bytes, done, bytes.Length - done);
                if (read == 0)
                    return null;
                done += read;
            }
            return bytes;
        }

        /// <summary>
        /// A client connected to the port of IPAddr with the send and receive timeouts set; null,
        /// logged, when the connection is refused or not made within the timeout.
        /// </summary>
        private TcpClient Connect(int port, string what)
        {
            var client = new TcpClient { SendTimeout = TIMEOUT_MS, ReceiveTimeout = TIMEOUT_MS };
            SocketException error = null;
            // a thread of its own, since mono completes BeginConnect on the busy thread pool
            var connecting = new Thread(() =>
            {
                try
                {
                    client.Connect(IPAddress.Parse(IPAddr), port);
                }
                catch (SocketException e)
                {
                    error = e;
                }
                catch (ObjectDisposedException)
                {
                    // closed on timeout
                }
            }) { IsBackground = true };
            connecting.Start();
            if (!connecting.Join(TIMEOUT_MS))
                TraceErrors.LogE($"{IPAddr}:{port} {what}: connection timed out");
            else if (error != null)
                TraceErrors.LogE($"{IPAddr}:{port} {what}: {error.Message}");
            else
                return client;
            client.Close();
            return null;
        }
    }
}
