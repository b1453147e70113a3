// Stands in for the outside library's device factory: a background thread keeps one connection
// open for each wanted host (DESIGN.md).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using RALMEDEX.DASLib.Communication;
using RALMEDEX.Utilities.Logging;

namespace RALMEDEX.DASLib.DASFactory
{
    public class DASFactoryEventArgs : EventArgs
    {
    }

    public class DASFactory
    {
        private readonly object _lock = new object();
        private readonly List<EthernetSlice> _devices = new List<EthernetSlice>();
        private readonly HashSet<string> _failed = new HashSet<string>();
        private string[] _hostNames = new string[0];

        public DASFactory(bool useSerialPort)
        {
            new Thread(KeepConnections) { IsBackground = true, Name = "DASFactory" }.Start();
        }

        public event EventHandler<DASFactoryEventArgs> DeviceArrived;
        public event EventHandler<DASFactoryEventArgs> DeviceRemoved;
        public event EventHandler<DASFactoryEventArgs> DeviceFailed;

        /// <summary>
        /// The wanted devices, "host" or "host:port"; the background thread connects them.
        /// </summary>
        public string[] SliceDBHostNames
        {
            get { lock (_lock) return (string[])_hostNames.Clone(); }
            set { lock (_lock) _hostNames = (string[])value.Clone(); }
        }

        public List<IDASCommunication> GetDASList()
        {
            lock (_lock)
                return new List<IDASCommunication>(_devices);
        }

        public void DetachAllDevices()
        {
            lock (_lock)
            {
                _devices.ForEach(device => device.Close());
                _devices.Clear();
            }
        }

        /// <summary>
        /// Every 500 ms drops the connections that are no longer wanted or no longer answer, and
        /// opens the wanted ones that are missing; DeviceFailed is raised once per unreachable entry.
        /// </summary>
        private void KeepConnections()
        {
            while (true)
            {
                string[] wanted = SliceDBHostNames;
                foreach (EthernetSlice device in GetDASList())
                {
                    if (wanted.Contains(device.Entry) && device.Check())
                        continue;
                    device.Close();
                    bool removed;
                    lock (_lock)
                        removed = _devices.Remove(device);
                    if (removed)
                        Raise(DeviceRemoved);
                }
                foreach (string entry in wanted.Except(GetDASList().Select(device => ((EthernetSlice)device).Entry)))
                {
                    try
                    {
                        EthernetSlice device = EthernetSlice.Open(entry);
                        lock (_lock)
                        {
                            if (!_hostNames.Contains(entry))
                            {
                                device.Close();
                                continue;
                            }
                            _devices.Add(device);
                        }
                        _failed.Remove(entry);
                        Raise(DeviceArrived);
                    }
                    catch (Exception ex)
                    {
                        if (!_failed.Add(entry))
                            continue;
                        APILogger.Log("Could not connect to " + entry + ": " + ex.Message);
                        Raise(DeviceFailed);
                    }
                }
                _failed.IntersectWith(wanted);
                Thread.Sleep(500);
            }
        }

        private void Raise(EventHandler<DASFactoryEventArgs> handler)
        {
            try
            {
                handler?.Invoke(this, new DASFactoryEventArgs());
            }
            catch (Exception ex)
            {
                APILogger.Log(ex);
            }
        }
    }
}
