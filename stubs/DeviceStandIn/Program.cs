// Stands in for one networked data-recorder device: answers multicast discovery and the TCP
// commands of DESIGN.md until it is stopped.
// Usage: DeviceStandIn ip serial class version
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    internal static class Program
    {
        private const string Group = "239.255.77.1";
        private const int DiscoveryPort = 50500;
        private const int CommandPort = 50501;

        private static readonly object Lock = new object();
        private static readonly List<TcpClient> Clients = new List<TcpClient>();
        private static readonly List<byte> Image = new List<byte>();
        private static IPAddress _ip;
        private static string _serial;
        private static string _class;
        private static string _version;
        private static string _mode = "APP";
        private static DateTime _silentUntil;

        private static void Main(string[] args)
        {
            _ip = IPAddress.Parse(args[0]);
            _serial = args[1];
            _class = args[2];
            _version = args[3];
            new Thread(AnswerDiscovery) { IsBackground = true }.Start();
            TcpListener listener = new TcpListener(_ip, CommandPort);
            listener.Start();
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                lock (Lock)
                {
                    // After a reboot the device answers nothing for a while.
                    if (Silent)
                    {
                        client.Close();
                        continue;
                    }
                    Clients.Add(client);
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        private static bool Silent
        {
            get { return DateTime.UtcNow < _silentUntil; }
        }

        /// <summary>
        /// Answers DISCOVER with serial;class;ip;subnet;gateway;mac;version, unicast to the sender.
        /// </summary>
        private static void AnswerDiscovery()
        {
            NetworkInterface adapter = NetworkInterface.GetAllNetworkInterfaces()
                .First(n => n.GetIPProperties().UnicastAddresses.Any(a => a.Address.Equals(_ip)));
            IPInterfaceProperties properties = adapter.GetIPProperties();
            string subnet = properties.UnicastAddresses.First(a => a.Address.Equals(_ip)).IPv4Mask.ToString();
            string gateway = properties.GatewayAddresses.Select(g => g.Address)
                .FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
            string mac = BitConverter.ToString(adapter.GetPhysicalAddress().GetAddressBytes()).Replace('-', ':');

            UdpClient listener = new UdpClient();
            listener.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Client.Bind(new IPEndPoint(IPAddress.Any, DiscoveryPort));
            listener.JoinMulticastGroup(IPAddress.Parse(Group), _ip);
            UdpClient sender = new UdpClient(new IPEndPoint(_ip, 0));
            while (true)
            {
                IPEndPoint from = null;
                string request = Encoding.ASCII.GetString(listener.Receive(ref from)).Trim();
                if (request != "DISCOVER" || Silent)
                    continue;
                byte[] reply = Encoding.ASCII.GetBytes(string.Join(";", _serial, _class, _ip, subnet, gateway, mac, _version));
                sender.Send(reply, reply.Length, from);
            }
        }

        /// <summary>
        /// One request line, one reply line; WRITE is followed by its raw bytes.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                for (string line = ReadLine(stream); line != null; line = ReadLine(stream))
                {
                    string[] words = line.Trim().Split(' ');
                    byte[] data = words[0] == "WRITE" ? ReadBytes(stream, int.Parse(words[1])) : null;
                    string reply;
                    lock (Lock)
                        reply = Execute(words, data);
                    byte[] bytes = Encoding.ASCII.GetBytes(reply + "\n");
                    stream.Write(bytes, 0, bytes.Length);
                    if (words[0] == "REBOOT")
                        Reboot();
                }
            }
            catch (Exception ex) when (ex is IOException || ex is ObjectDisposedException)
            {
                // The client went away, or the device rebooted.
            }
            finally
            {
                lock (Lock)
                    Clients.Remove(client);
                client.Close();
            }
        }

        private static string Execute(string[] words, byte[] data)
        {
            switch (words[0])
            {
                case "INFO":
                    return string.Join(";", _serial, _class, _version, _mode);
                case "QUERY_UPDATE_MODE":
                    return _mode == "BOOT" ? "1" : "0";
                case "SWITCH_UPDATE_MODE":
                    _mode = "BOOT";
                    Image.Clear();
                    return "OK";
                case "REBOOT":
                    return "OK";
                case "WRITE":
                    if (_mode != "BOOT")
                        return "ERR not in update mode";
                    Image.AddRange(data);
                    return "OK " + Image.Count;
                case "COMMIT":
                    uint sum = 0;
                    foreach (byte b in Image)
                        sum += b;
                    if (words.Length < 2 || !uint.TryParse(words[1], out uint given) || given != sum)
                        return "ERR checksum";
                    // The image's first line is the version the device then reports.
                    _version = (new StreamReader(new MemoryStream(Image.ToArray())).ReadLine() ?? string.Empty).Trim();
                    _mode = "APP";
                    Image.Clear();
                    return "OK";
                default:
                    return "ERR unknown command " + words[0];
            }
        }

        /// <summary>
        /// Drops every connection and stays silent for 2 seconds.
        /// </summary>
        private static void Reboot()
        {
            lock (Lock)
            {
                _silentUntil = DateTime.UtcNow.AddSeconds(2);
                Clients.ForEach(c => c.Close());
                Clients.Clear();
            }
        }

        private static string ReadLine(Stream stream)
        {
            StringBuilder line = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    return null;
                line.Append((char)b);
            }
            return line.ToString();
        }

        private static byte[] ReadBytes(Stream stream, int count)
        {
            byte[] data = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = stream.Read(data, read, count - read);
                if (n <= 0)
                    throw new IOException("Connection closed");
                read += n;
            }
            return data;
        }
    }
}
