/*
 * Finds devices on the local networks by multicast and keeps a shared list of what it has found.
 * GetAvailableHosts filters the machine's network interfaces and turns each usable IPv4 address
 * into a HostInfo with its subnet range. AutoDiscoverMulticast sends the multicast probe from
 * those hosts and removes repeated IPs from the replies. StartMulticastAutoDiscovery runs
 * DiscoveryWork on a background task, which repeats that scan about once a second until
 * StopMulticastAutoDiscovery cancels it. All reads and writes of the device list go through one
 * lock, so the UI can call GetDiscoveredDevices while a scan is running.
 */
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
    internal class AutoDiscovery
    {
        private readonly DASFactory _dasFactory;
        /// <summary>
        /// Holds the running background scan, or null when none has been started or the last one
        /// was stopped; guarded by _multicastLock.
        /// </summary>
        private Task _scanTask = null;
        public void StartMulticastAutoDiscovery()
        {
            lock (_multicastLock)
            {
                // A second Start while a scan is still running does nothing, so there is at most
                // one scan loop per instance.
                if (_scanTask == null || _scanTask.IsCompleted)
                {
                    // A source that has been cancelled stays cancelled, so it is swapped for a new
                    // one; otherwise the new task would see cancellation at once and exit without
                    // scanning.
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
            // The token is cancelled under the lock so a concurrent Start cannot swap tokenSource
            // between the check and the Cancel.
            lock (_multicastLock)
            {
                if (_scanTask == null || _scanTask.IsCompleted)
                    return;
                if (tokenSource.Token.CanBeCanceled)
                    tokenSource.Cancel();
                scanTask = _scanTask;
            }

            // The wait happens outside the lock because the scan task itself takes _multicastLock
            // to update the list; waiting while holding it would deadlock.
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
        /// <summary>
        /// Devices found by the current scan loop; DiscoveryWork empties it once at start-up, and
        /// each scan rebuilds it.
        /// </summary>
        private readonly List<DiscoveredSlice> _discoveredDevices = new List<DiscoveredSlice>();
        private const bool AllowInternalNICIPs = false;
        public AutoDiscovery(DASFactory dasFactory)
        {
            _dasFactory = dasFactory;
        }
        //good old-fashioned lock object. Used to keep track of the list of known Multicast Devices.
        private static readonly object _multicastLock = new object();

        /// <summary>
        /// Returns null when the OS reports no network at all, and callers treat that as an empty
        /// result. Otherwise it keeps interfaces of at least minimumSpeed bits per second that are
        /// not loopback, tunnel, virtual or Bluetooth adapters, matched case-insensitively on name
        /// or description.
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
        /// True when the interface is not up or cannot send multicast; GetAvailableHosts uses it to
        /// skip such interfaces when only multicast-capable hosts are wanted.
        /// </summary>
        private static bool InvalidNIC(NetworkInterface ni)
        {
            return OperationalStatus.Up != ni.OperationalStatus || !ni.SupportsMulticast;
        }

        public static List<HostInfo> GetAvailableHosts(bool supportMulticastOnly = false)
        {
            List<NetworkInterface> availableNetworkInterfaces = GetAvailableNetworkInterfaces();
            if (availableNetworkInterfaces == null)
                return new List<HostInfo>();
            List<HostInfo> hosts = new List<HostInfo>();
            foreach (NetworkInterface networkInterface in availableNetworkInterfaces)
            {
                if (supportMulticastOnly && InvalidNIC(networkInterface))
                    continue;
                if (networkInterface.Description.Contains("Npcap"))
                    continue;
                foreach (UnicastIPAddressInformation unicastAddress in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    byte[] addressBytes = unicastAddress.Address.GetAddressBytes();
                    // Link-local 169.254.x.x addresses mean the adapter got no assigned address,
                    // so they are logged and skipped. The length check limits this test to IPv4.
                    if (4 == addressBytes.Length && addressBytes[0] == 169 && addressBytes[1] == 254)
                    {
                        APILogger.Log("skipping " + networkInterface.Name + "\\" + networkInterface.Description + " as it has a 169.254 address");
                        continue;
                    }

                    // Only IPv4 addresses become hosts; IPv6 unicast addresses on the same
                    // interface are ignored.
                    if (unicastAddress.Address.AddressFamily == AddressFamily.InterNetwork)
                    {
                        string startAddress;
                        string endAddress;
                        GetStartAndEndAddress(unicastAddress.Address, unicastAddress.IPv4Mask, out startAddress, out endAddress);
                        hosts.Add(new HostInfo
                        {
                            HostIpAddress = unicastAddress.Address.ToString(),
                            HostNetworkId = networkInterface.Id,
                            HostMacAddress = GetMACAddress(networkInterface.Id),
                            StartAddress = startAddress,
                            EndAddress = endAddress
                        });
                    }
                }
            }
            return hosts;
        }
        /// <summary>
        /// Looks the interface up again by Id and formats its physical address as colon-separated
        /// hex, for example 00-1A-2B-3C-4D-5E becomes 00:1A:2B:3C:4D:5E. If the address has no
        /// bytes, the formatted string is empty and the search goes on; if nothing matches, it
        /// returns an empty string.
        /// </summary>
        private static string GetMACAddress(string id)
        {
            string macAddress = string.Empty;
            List<NetworkInterface> availableNetworkInterfaces = GetAvailableNetworkInterfaces();
            if (availableNetworkInterfaces == null)
                return macAddress;
            foreach (NetworkInterface networkInterface in availableNetworkInterfaces)
            {
                if (networkInterface.Id == id)
                {
                    string physicalAddress = BitConverter.ToString(networkInterface.GetPhysicalAddress().GetAddressBytes());
                    physicalAddress = physicalAddress.Replace("-", ":");
                    if (!string.IsNullOrEmpty(physicalAddress))
                    {
                        macAddress = physicalAddress;
                        break;
                    }
                }
            }
            return macAddress;
        }

        private static void GetStartAndEndAddress(IPAddress ip, IPAddress mask, out string startAddress, out string endAddress)
        {
            try
            {
                byte[] addressBytes = ip.GetAddressBytes();
                byte[] maskBytes = mask.GetAddressBytes();
                byte[] startBytes = new byte[addressBytes.Length];
                byte[] endBytes = new byte[addressBytes.Length];
                for (int i = 0; i < addressBytes.Length; i++)
                {
                    startBytes[i] = (byte)(addressBytes[i] & maskBytes[i]);
                    endBytes[i] = (byte)(addressBytes[i] | ~maskBytes[i]);
                }
                startAddress = new IPAddress(startBytes).ToString();
                endAddress = new IPAddress(endBytes).ToString();
            }
            catch (Exception ex)
            {
                // Any failure, such as a null mask, yields empty start and end strings rather than
                // an exception, so the host is still added.
                startAddress = string.Empty;
                endAddress = string.Empty;
                APILogger.Log(ex);
            }
        }
        public DiscoveredSlice[] AutoDiscoverMulticast(CancellationToken cancelToken, bool discoverParents = true )
        {
            var uniqueDevices = new List<DiscoveredSlice>();
            // Only hosts on multicast-capable interfaces take part in the probe, and results are
            // gathered into a fresh binding list for each call.
            var multicastDiscover = new MulticastAutoDiscover(GetAvailableHosts(true).ToArray()) { BindingList = new SortableBindingList<DiscoveredSlice>() };
            multicastDiscover.MulticastExecute(cancelToken, true);
            var dictParents = new Dictionary<string, DiscoveredSlice>();
            foreach (var device in multicastDiscover.BindingList)
            {
                // Replies with an IP already seen are dropped, so each IP keeps only its first
                // reply.
                if (uniqueDevices.Any(p => p.Ip == device.Ip))
                    continue;
                uniqueDevices.Add(device);
                if (discoverParents)
                    dictParents[device.Mac.Replace('-', ':').ToUpper()] = device;

            }
            // Cleared and refilled under _multicastLock, as GetDiscoveredDevices reads the list
            // from another thread.
            lock (_multicastLock)
            {
                _discoveredDevices.Clear();
                foreach (var device in uniqueDevices)
                    _discoveredDevices.Add(device);
                // Returns a copy, so callers can enumerate it while the background loop changes
                // the list.
                return _discoveredDevices.ToArray();
            }
        }
        private void DiscoveryWork(MulticastCommands.DeviceClasses[] deviceFilter, CancellationToken ct, bool discoverParents = true)
        {
            //this function essentially does Multicast discovery over and over until cancelled.
            bool keepScanning = !ct.IsCancellationRequested;
            ClearDiscoveredDevices();
            while (keepScanning)
            {
                var discovered = AutoDiscoverMulticast(ct, discoverParents);
                // A null or empty filter keeps every device; otherwise only devices whose DevClass
                // is in the filter are kept.
                var filtered = deviceFilter?.Count() > 0 ? discovered.Where(x => deviceFilter.Contains(x.DevClass)).ToArray() : discovered;
                UpdateDevices(filtered);
                // Sleeps up to one second between scans but wakes at once when the token is
                // cancelled, so Stop does not wait out the full delay.
                ct.WaitHandle.WaitOne(1000);
                keepScanning = !ct.IsCancellationRequested;
            }
        }
        private void UpdateDevices(DiscoveredSlice[] devices)
        {
            lock (_multicastLock)
            {
                foreach (DiscoveredSlice device in devices)
                {
                    // Devices are matched by Serial here, while AutoDiscoverMulticast matches them
                    // by Ip; a device already in the list with the same serial is not added again.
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
