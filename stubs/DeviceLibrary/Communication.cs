// Stands in for the outside library's device connections: one TCP link per device, one request
// line and one reply line at a time (protocol: DESIGN.md).
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace RALMEDEX.DASLib.Communication
{
    public interface ICommunication
    {
        string ConnectString { get; }
    }

    public interface IDASCommunication
    {
        string SerialNumber { get; }
        string FirmwareVersion { get; }
    }

    public class EthernetSlice : ICommunication, IDASCommunication
    {
        internal const int CommandPort = 50501;
        private readonly object _requestLock = new object();
        private TcpClient _client;
        private NetworkStream _stream;

        internal EthernetSlice()
        {
        }

        /// <summary>host:port</summary>
        public string ConnectString { get; private set; }
        public string SerialNumber { get; private set; }
        public string FirmwareVersion { get; private set; }

        /// <summary>The host list entry this connection was opened for.</summary>
        internal string Entry { get; private set; }

        /// <summary>
        /// Connects to "host" or "host:port" within one second, asks INFO and returns the
        /// connection class that fits the device class it reports.
        /// </summary>
        internal static EthernetSlice Open(string entry)
        {
            string[] parts = entry.Split(':');
            int port = parts.Length == 2 ? int.Parse(parts[1]) : CommandPort;
            TcpClient client = new TcpClient();
            try
            {
                if (!client.ConnectAsync(parts[0], port).Wait(1000))
                    throw new TimeoutException("No answer from " + entry);
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = stream.WriteTimeout = 5000;
                string[] info = ParseInfo(Exchange(stream, "INFO", null));
                EthernetSlice slice = ForClass(info[1]);
                slice._client = client;
                slice._stream = stream;
                slice.Entry = entry;
                slice.ConnectString = parts[0] + ":" + port;
                slice.SerialNumber = info[0];
                slice.FirmwareVersion = info[2];
                return slice;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        private static EthernetSlice ForClass(string devClass)
        {
            switch (devClass)
            {
                case "SLICE_6": return new EthernetSlice6();
                case "SLICE_6_AIR": return new EthernetSlice6Air();
                case "SLICE_6DB": return new EthernetSlice6DB();
                case "SLICE_6BR": return new EthernetSlice6ABR();
                case "SLICE_TC": return new EthernetSliceTC();
                default: return new EthernetSlice();
            }
        }

        // serial;class;version;mode
        private static string[] ParseInfo(string reply)
        {
            string[] info = reply.Split(';');
            if (info.Length != 4)
                throw new FormatException("Unexpected INFO reply: " + reply);
            return info;
        }

        /// <summary>
        /// Asks INFO again and keeps the version it reports; false when the link is gone.
        /// </summary>
        internal bool Check()
        {
            try
            {
                FirmwareVersion = ParseInfo(Request("INFO"))[2];
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        internal void Close()
        {
            _client.Close();
        }

        /// <summary>
        /// Sends one request line, then data if given, and returns the reply line; an "ERR text"
        /// reply throws ApplicationException(text).
        /// </summary>
        internal string Request(string line, byte[] data = null)
        {
            lock (_requestLock)
                return Exchange(_stream, line, data);
        }

        private static string Exchange(Stream stream, string line, byte[] data)
        {
            byte[] request = Encoding.ASCII.GetBytes(line + "\n");
            stream.Write(request, 0, request.Length);
            if (data != null)
                stream.Write(data, 0, data.Length);
            StringBuilder reply = new StringBuilder();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0)
                    throw new IOException("Connection closed by the device");
                reply.Append((char)b);
            }
            string text = reply.ToString().TrimEnd('\r');
            if (text.StartsWith("ERR"))
                throw new ApplicationException(text.Substring(3).Trim());
            return text;
        }
    }

    public class EthernetSlice6 : EthernetSlice { internal EthernetSlice6() { } }

    public class EthernetSlice6Air : EthernetSlice { internal EthernetSlice6Air() { } }

    public class EthernetSlice6DB : EthernetSlice { internal EthernetSlice6DB() { } }

    public class EthernetSlice6DB3 : EthernetSlice { internal EthernetSlice6DB3() { } }

    public class EthernetSlice6ABR : EthernetSlice { internal EthernetSlice6ABR() { } }

    public class EthernetSliceTC : EthernetSlice { internal EthernetSliceTC() { } }
}
