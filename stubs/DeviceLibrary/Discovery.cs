// Stands in for the outside library's multicast discovery of devices (protocol: DESIGN.md).
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RALMEDEX.Utilities.Logging;

namespace RALMEDEX.DASLib.Command.SLICE
{
    public static class MulticastCommands
    {
        internal const string Group = "239.255.77.1";
        internal const int DiscoveryPort = 50500;

        public enum DeviceClasses
        {
            SLICE_2,
            SLICE_6,
            SLICE_6_AIR,
            SLICE_6BR,
            SLICE_6DB,
            SLICE_15,
            SLICE_PRO_DB,
            SLICE_TC,
            TSR_AIR
        }
    }

    /// <summary>
    /// One device as it answered a discovery request.
    /// </summary>
    public class DiscoveredSlice
    {
        public string Serial { get; set; }
        public MulticastCommands.DeviceClasses DevClass { get; set; }
        public string Ip { get; set; }
        public string Subnet { get; set; }
        public string Gateway { get; set; }
        public string Mac { get; set; }
        public string Version { get; set; }
        public bool Connected { get; set; }
    }

    /// <summary>
    /// One IPv4 address of a local adapter, to scan from.
    /// </summary>
    public class HostInfo
    {
        public string HostIpAddress { get; set; }
        public string HostNetworkId { get; set; }
        public string HostMacAddress { get; set; }
        public string StartAddress { get; set; }
        public string EndAddress { get; set; }
    }

    /// <summary>
    /// Sends DISCOVER to the multicast group from each host address and adds every good answer
    /// received within one second to BindingList.
    /// </summary>
    public class MulticastAutoDiscover
    {
        private readonly HostInfo[] _hosts;

        public MulticastAutoDiscover(HostInfo[] hosts)
        {
            _hosts = hosts;
        }

        public BindingList<DiscoveredSlice> BindingList { get; set; }

        /// <summary>
        /// Scans from all hosts at once; when waitForReplies is false it returns at once and the
        /// answers are added to BindingList as they come.
        /// </summary>
        public void MulticastExecute(CancellationToken cancelToken, bool waitForReplies)
        {
            Task[] scans = _hosts.Select(host => Task.Run(() => Scan(host, cancelToken))).ToArray();
            if (waitForReplies)
                Task.WaitAll(scans);
        }

        private void Scan(HostInfo host, CancellationToken cancelToken)
        {
            try
            {
                IPAddress local = IPAddress.Parse(host.HostIpAddress);
                using (UdpClient udp = new UdpClient(new IPEndPoint(local, 0)))
                {
                    udp.Client.SetSocketOption(SocketOptionLevel.IP, SocketOptionName.MulticastInterface, local.GetAddressBytes());
                    byte[] request = Encoding.ASCII.GetBytes("DISCOVER");
                    udp.Send(request, request.Length, new IPEndPoint(IPAddress.Parse(MulticastCommands.Group), MulticastCommands.DiscoveryPort));
                    DateTime end = DateTime.UtcNow.AddSeconds(1);
                    while (!cancelToken.IsCancellationRequested && DateTime.UtcNow < end)
                    {
                        if (!udp.Client.Poll(50000, SelectMode.SelectRead))
                            continue;
                        IPEndPoint sender = null;
                        string reply = Encoding.ASCII.GetString(udp.Receive(ref sender));
                        DiscoveredSlice slice = Parse(reply);
                        if (slice == null)
                        {
                            APILogger.Log("Skipping malformed discovery reply from " + sender + ": " + reply);
                            continue;
                        }
                        lock (BindingList)
                            BindingList.Add(slice);
                    }
                }
            }
            catch (SocketException ex)
            {
                APILogger.Log(ex);
            }
        }

        // serial;class;ip;subnet;gateway;mac;version
        private static DiscoveredSlice Parse(string reply)
        {
            string[] fields = reply.Trim().Split(';');
            if (fields.Length != 7 || fields[0].Length == 0 || !IPAddress.TryParse(fields[2], out _) ||
                !Enum.TryParse(fields[1], out MulticastCommands.DeviceClasses devClass))
                return null;
            return new DiscoveredSlice
            {
                Serial = fields[0],
                DevClass = devClass,
                Ip = fields[2],
                Subnet = fields[3],
                Gateway = fields[4],
                Mac = fields[5],
                Version = fields[6]
            };
        }
    }
}
