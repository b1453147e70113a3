using System.Collections.Generic;
using System.Threading.Tasks;
using System.Net.NetworkInformation;
using System.Threading;
using System.Net;
using System;
using System.Net.Sockets;
using RALMEDEX.DASLib.Command.SLICE;
using RALMEDEX.DASLib.DASFactory;
using RALMEDEX.Utilities;
using RALMEDEX.Utilities.Logging;
using System.Linq;
using static RALMEDEX.DASLib.Command.SLICE.MulticastCommands;

namespace SLICE_FirmwareUpdater
{
    /// <summary>
    /// Runs multicast discovery scans on a background task and keeps the list of devices found,
    /// shared under _multicastLock.
    /// </summary>
    internal class AutoDiscovery
    {
        private readonly DASFactory _dasFactory;
        private Task _scanTask = null;
        public void StartMulticastAutoDiscovery()
        {
            lock (_multicastLock)
            {
                // Only one scan task may run at a time; a second start while one is running does
                // nothing.
                if (_scanTask == null || _scanTask.IsCompleted)
                {
                    // A source that was cancelled cannot be reset, so it is replaced before a new
                    // scan, or the new task would see cancellation at once and exit.
                    if (tokenSource.IsCancellationRequested)
                    {
                        tokenSource.Dispose();
                        tokenSource = new CancellationTokenSource();
                    }
                    _scanTask = Task.Run(() => DiscoveryWork(null, tokenSource.Token, discoverParents: false));
                }

            }
        }
        public void StopMulticastAutoDiscovery()
        {
            Task scanTask;
            lock (_multicastLock)
            {
                if (_scanTask == null || _scanTask.IsCompleted)
                    return;
                if (tokenSource.Token.CanBeCanceled)
                    tokenSource.Cancel();
                scanTask = _scanTask;
            }

            // The wait happens outside the lock, because the scan task takes _multicastLock in
            // UpdateDevices and would deadlock if Stop still held it.
            scanTask.Wait();

            // Cleared only if no Start has put a new task there meanwhile.
            lock (_multicastLock)
            {
                if (_scanTask == scanTask)
                    _scanTask = null;
            }
        }
        //this cancelation token is for the background Multicast scanning task.
        CancellationTokenSource tokenSource = new CancellationTokenSource();
        private readonly List<DiscoveredSlice> _discoveredDevices = new List<DiscoveredSlice>();
        private const bool AllowInternalNICIPs = false;
        public AutoDiscovery(DASFactory dasFactory)
        {
            _dasFactory = dasFactory;
        }
        //good old fasion lock object. Used to keep track of the list of known Multicast Devices.
        private static readonly object _multicastLock = new object();

        /// <summary>
        /// Returns null, not an empty list, when no network is available; callers must check for
        /// that. Speed is in bits per second, so the default 115200 keeps out only very slow links.
        /// </summary>
        private static List<NetworkInterface> GetAvailableNetworkInterfaces(long minimumSpeed = 115200)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return null;
            List<NetworkInterface> availableNetworkInterfaces = new List<NetworkInterface>();
            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Tunnel ||
                    networkInterface.Speed < minimumSpeed ||
                    networkInterface.Description.ToLower().Contains("virtual") ||
                    networkInterface.Name.ToLower().Contains("virtual") ||
                    networkInterface.Description.ToLower().Contains("bluetooth") ||
                    networkInterface.Name.ToLower().Contains("bluetooth") ||
                    networkInterface.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }
                availableNetworkInterfaces.Add(networkInterface);
            }
            return availableNetworkInterfaces;
        }

        /// <summary>
        /// True for adapters that are down or cannot multicast, which makes them useless for
        /// scanning.
        /// </summary>
        private static bool InvalidNIC(NetworkInterface ni)
        {
            return OperationalStatus.Up != ni.OperationalStatus || !ni.SupportsMulticast;
        }

        /// <summary>
        /// Returns one entry per IPv4 address on each usable adapter, never null.
        /// </summary>
        public static List<HostInfo> GetAvailableHosts(bool supportMulticastOnly = false)
        {
            List<NetworkInterface> availableNetworkInterfaces = GetAvailableNetworkInterfaces();
            if (availableNetworkInterfaces == null)
                return new List<HostInfo>();
            List<HostInfo> hi = new List<HostInfo>();
            foreach (NetworkInterface item in availableNetworkInterfaces)
            {
                if (supportMulticastOnly && InvalidNIC(item))
                    continue;
                if (item.Description.Contains("Npcap"))
                    continue;
                foreach (UnicastIPAddressInformation item2 in item.GetIPProperties().UnicastAddresses)
                {
                    byte[] addressBytes = item2.Address.GetAddressBytes();
                    // Link-local 169.254.x.x addresses mean the adapter got no real address, so
                    // they are skipped and logged.
                    if (4 == addressBytes.Length && addressBytes[0] == 169 && addressBytes[1] == 254)
                    {
                        RALMEDEX.Utilities.Logging.APILogger.Log("skipping " + item.Name + "\\" + item.Description + " as it has a 169.254 address");
                        continue;
                    }

                    if (item2.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        string startAddress;
                        string endAddress;
                        // Called only for IPv4, so the address and the mask have the same byte
                        // length.
                        GetStartAndEndAddress(item2.Address, item2.IPv4Mask, out startAddress, out endAddress);
                        hi.Add(new HostInfo
                        {
                            HostIpAddress = item2.Address.ToString(),
                            HostNetworkId = item.Id,
                            HostMacAddress = GetMACAddress(item.Id),
                            StartAddress = startAddress,
                            EndAddress = endAddress
                        });
                    }
                }
            }
            return hi;
        }
        /// <summary>
        /// Returns an empty string when the id matches no usable adapter. Bytes are joined with
        /// colons, e.g. 00:1A:2B:3C:4D:5E.
        /// </summary>
        private static string GetMACAddress(string id)
        {
            string text = string.Empty;
            List<NetworkInterface> availableNetworkInterfaces = GetAvailableNetworkInterfaces();
            if (availableNetworkInterfaces == null)
                return text;
            foreach (NetworkInterface item in availableNetworkInterfaces)
            {
                if (item.Id == id)
                {
                    string text2 = BitConverter.ToString(item.GetPhysicalAddress().GetAddressBytes());
                    text2 = text2.Replace("-", ":");
                    if (!string.IsNullOrEmpty(text2))
                    {
                        text = text2;
                        break;
                    }
                }
            }
            return text;
        }

        private static void GetStartAndEndAddress(IPAddress ip, IPAddress mask, out string startAddress, out string endAddress)
        {
            try
            {
                byte[] addressBytes = ip.GetAddressBytes();
                byte[] addressBytes2 = mask.GetAddressBytes();
                byte[] array = new byte[addressBytes.Length];
                byte[] array2 = new byte[addressBytes.Length];
                for (int i = 0; i < addressBytes.Length; i++)
                {
                    array[i] = (byte)(addressBytes[i] & addressBytes2[i]);
                    array2[i] = (byte)(addressBytes[i] | ~addressBytes2[i]);
                }
                IPAddress iPAddress = new IPAddress(array);
                IPAddress iPAddress2 = new IPAddress(array2);
                startAddress = iPAddress.ToString();
                endAddress = iPAddress2.ToString();
            }
            catch (Exception ex)
            {
                startAddress = string.Empty;
                endAddress = string.Empty;
                APILogger.Log(ex);
            }
        }
        /// <summary>
        /// Runs one multicast scan, keeps the first device seen for each IP, and replaces the known
        /// list with the result.
        /// </summary>
        public DiscoveredSlice[] AutoDiscoverMulticast(CancellationToken cancelToken, bool discoverParents = true )
        {
            var dd = new List<DiscoveredSlice>();
            var multi = new MulticastAutoDiscover(GetAvailableHosts(true).ToArray()) { BindingList = new SortableBindingList<DiscoveredSlice>() };
            multi.MulticastExecute(cancelToken, true);
            var dictParents = new Dictionary<string, DiscoveredSlice>();
            foreach (var device in multi.BindingList)
            {
                if (dd.Any(p => p.Ip == device.Ip))
                    continue;
                dd.Add(device);
                if (discoverParents)
                    dictParents[ (device.Mac).Replace('-',':').ToUpper() ] = device;

            }
            // Cleared and refilled under _multicastLock, as GetDiscoveredDevices reads the list
            // from another thread.
            lock (_multicastLock)
            {
                _discoveredDevices.Clear();
                foreach (var device in dd)
                    _discoveredDevices.Add(device);
                return _discoveredDevices.ToArray();
            }
        }
        /// <summary>
        /// Scans repeatedly until the token is cancelled; a null or empty filter keeps every device
        /// class.
        /// </summary>
        private void DiscoveryWork(MulticastCommands.DeviceClasses[] deviceFilter, CancellationToken ct, bool discoverParents = true)
        {
            //this function essentially does Multicast discovery over and over until cancelled.
            bool cancelToken = !ct.IsCancellationRequested;
            ClearDiscoveredDevices();
            while (cancelToken)
            {
                var discovered = AutoDiscoverMulticast(ct, discoverParents).ToArray();
                var tempList = deviceFilter?.Count() > 0 ? discovered.Where(x => deviceFilter.Contains(x.DevClass)).ToArray() : discovered;
                UpdateDevices(tempList);
                // Pauses one second between scans but wakes at once when cancelled, so Stop does
                // not wait out the full delay.
                ct.WaitHandle.WaitOne(1000);
                cancelToken = !ct.IsCancellationRequested;
            }
        }
        private void UpdateDevices(DiscoveredSlice[] devices)
        {
            lock (_multicastLock)
            {
                foreach (DiscoveredSlice device in devices)
                {
                    // Devices are matched by serial, so a unit that reappears with a new IP is not
                    // added twice.
                    if (!_discoveredDevices.Exists(x => x.Serial == device.Serial))
                        _discoveredDevices.Add(device);
                }
            }
        }
        private void ClearDiscoveredDevices()
        {
            lock (_multicastLock)
            {
                _discoveredDevices.Clear();
            }
        }
        public DiscoveredSlice[] GetDiscoveredDevices()
        {
            lock (_multicastLock)
            {
                return _discoveredDevices.ToArray();
            }
        }
    }

}
