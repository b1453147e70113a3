/*
 * Keeps a grid of devices and lets the user connect to them and push firmware to them. A
 * background task polls multicast auto-discovery every 500 ms and feeds the results into the grid
 * through BeginInvoke, while factory arrive and remove events force rows to Connected or back to
 * Online. Each row's Status cell holds a StatusTypes name, and a transition table decides which
 * changes an unforced update may make. Connecting and disconnecting work by rewriting the
 * factory's SliceDBHostNames list. Firmware updates run on pool tasks and hold each device in
 * _lockedDAS until they finish, so the context menu reports those devices as busy.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RALMEDEX.DASLib.Command.SLICE;
using RALMEDEX.DASLib.Communication;
using RALMEDEX.DASLib.DASFactory;
using RALMEDEX.DASLib.Service;
using RALMEDEX.Slice.Controls;
using RALMEDEX.Utilities.Logging;
using SLICE_FirmwareUpdater.Properties;
using DeviceClasses = RALMEDEX.DASLib.Command.SLICE.MulticastCommands.DeviceClasses;

namespace SLICE_FirmwareUpdater
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Static file logger, created by InitializeLoggers; LogStuff writes through it.
        /// </summary>
        private static TextLogger _logger;
        /// <summary>
        /// Static so the static helpers (AllConnected, GetICommunication, WaitForDevicesToConnect)
        /// can query the live connection list without an instance.
        /// </summary>
        private static DASFactory _factory;
        /// <summary>
        /// Multicast discovery source; started in the constructor and stopped in OnFormClosing.
        /// </summary>
        private readonly AutoDiscovery _autoDiscovery;
        /// <summary>
        /// Task running BackgroundThread; OnFormClosing only cancels it if it has not already
        /// completed.
        /// </summary>
        private readonly Task _backgroundThread;

        /// <summary>
        /// Format for the LastSeenOnline cell. ShouldMarkAsOffline parses the same string back with
        /// the invariant culture, so a change here must be made in both places at once.
        /// </summary>
        private const string DATE_TIME_FORMAT = "yyyy:MM:dd HH:mm:ss";

        /// <summary>
        /// InitializeDG makes one grid column per member, named and headed by its ToString text,
        /// and every cell access goes through these names. The columns have no data property, so
        /// their values are written by code rather than taken from the binding.
        /// </summary>
        private enum ColumnNames
        {
            Serial,
            Class,
            Ip,
            Subnet,
            Gateway,
            Version,
            Status,
            LastSeenOnline,
            Operation,
            Progress,
            ConnectString
        };

        /// <summary>
        /// Stored in the Status cell as its ToString text and parsed back by ShouldSkipUpdate.
        /// </summary>
        private enum StatusTypes
        {
            Online,
            Connected,
            Connecting,
            Offline
        };

        /// <summary>
        /// Token and source are both created inside BackgroundThread, not in the constructor, so
        /// they stay null until that task has started.
        /// </summary>
        private CancellationToken _cancelToken;
        private CancellationTokenSource _cancelSource;
        /// <summary>
        /// Rows of the grid; devices are added on the UI thread and never removed.
        /// </summary>
        private readonly BindingList<DiscoveredSlice> _bindingList;
        /// <summary>
        /// Maps a current status to the statuses an unforced update may move it to; built by
        /// UpdateWhenToUpdate.
        /// </summary>
        private Dictionary<StatusTypes, List<StatusTypes>> _whenToUpdateList;
        /// <summary>
        /// Shared menu for the grid, emptied and refilled on every right click.
        /// </summary>
        private ContextMenu _contextMenu;
        /// <summary>
        /// Serials already placed in the grid. AddDevice uses it to keep one row per serial, and
        /// OfflineAnyMissingDevices uses it to find rows that discovery no longer reports. Only
        /// touched on the UI thread.
        /// </summary>
        private readonly HashSet<string> _foundDevices = new HashSet<string>();

        /// <summary>
        /// Header text that is handed to the file logger as its start message.
        /// </summary>
        private static string GetLogStartMessage()
        {
            return $"Application: SLICE_FirmwareUpdater {Resources.MainWindow_BuildVersionPreamble}{GetVersionString()}{Resources.MainWindow_BuildVersionPostamble}" + Environment.NewLine +
                   $"OS:          {Environment.OSVersion}" + Environment.NewLine +
                   $"MachineName: {Environment.MachineName}" + Environment.NewLine +
                   $"Environment: {Environment.Version}" + Environment.NewLine +
                   "==================================================================" + Environment.NewLine;
        }

        /// <summary>
        /// Passed to TextLogger as its error callback; if a message box cannot be shown either, the
        /// message goes to Trace instead.
        /// </summary>
        public static void OnLoggerException(Exception ex)
        {
            try
            {
                MessageBox.Show(ex.Message);
            }
            catch (Exception)
            {
                Trace.TraceError(ex.Message);
            }
        }

        /// <summary>
        /// Worker tasks report failures through here; the call is reposted to the UI thread so the
        /// message box is always shown from the form's thread.
        /// </summary>
        private void ShowError(string message)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { ShowError(message); }));
                return;
            }

            MessageBox.Show(message);
        }

        /// <summary>
        /// Creates the Logs folder relative to the current working directory. A failure is shown to
        /// the user, but the logger is still created afterwards.
        /// </summary>
        private void InitLoggers()
        {
            try
            {
                if (!Directory.Exists("Logs"))
                    Directory.CreateDirectory("Logs");
            }
            catch (Exception ex)
            {
                ShowError(ex.Message);
            }
            InitializeLoggers();
        }

        private static void InitializeLoggers()
        {
            // Log path is relative, so it lands in the Logs folder created by InitLoggers; the
            // last argument is 4 MiB, or 4,194,304 bytes.
            _logger = new TextLogger(@"Logs\SLICE_FirmwareUpdater.log", OnLoggerException, 4 * 1024 * 1024);
            _logger.LogStartMessage = GetLogStartMessage();
            // Hands LogStuff to APILogger as its writer.
            APILogger.Writer = LogStuff;
        }

        /// <summary>
        /// Any exception from the file logger is caught here and sent to Trace, so a logging
        /// failure never reaches the caller.
        /// </summary>
        private static void LogStuff(string message)
        {
            try
            {
                _logger.LogMessage(message);
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Failed to log [{message}] - {ex}");
            }
        }

        /// <summary>
        /// The constructor argument turns serial port use off, so the factory is set up for
        /// Ethernet devices only.
        /// </summary>
        private static void InitializeFactory()
        {
            _factory = new DASFactory(/*UseSerialPort:*/false);
        }

        /// <summary>
        /// Backing store for the Version property, keyed by the full type name plus ".Version"; its
        /// last value is not saved.
        /// </summary>
        private readonly RALMEDEX.Utilities.DotNetProgrammingConstructs.Property<string> _Version = new RALMEDEX.Utilities.DotNetProgrammingConstructs.Property<string>(typeof(MainWindow).FullName + ".Version", null, /*saveLastValue:*/false);

        /// <summary>
        /// One at a time for firmware update.
        /// </summary>
        private readonly HashSet<DiscoveredSlice> _lockedDAS = new HashSet<DiscoveredSlice>();

        /// <summary>
        /// One dialog instance, reused for every update; its FirmwareFile is read later by
        /// UpdateFirmware on the worker task.
        /// </summary>
        private readonly SelectBLAndFW _selectBLAndFW = new SelectBLAndFW();

        /// <summary>
        /// Order matters: the transition table must exist before any status update, and the logger
        /// and factory before discovery. The grid columns must be added before the binding list is
        /// attached, and the factory events are hooked up last.
        /// </summary>
        public MainWindow()
        {
            UpdateWhenToUpdate();
            InitLoggers();
            InitializeFactory();
            _autoDiscovery = new AutoDiscovery(_factory);
            // Kick it off
            _autoDiscovery.StartMulticastAutoDiscovery();
            InitializeComponent();
            InitializeDG();
            _bindingList = new BindingList<DiscoveredSlice>();
            dg_DAS_List.DataSource = _bindingList;
            // Starts the discovery polling loop on the thread pool.
            _backgroundThread = Task.Run(BackgroundThread);
            _factory.DeviceArrived += Factory_DeviceArrived;
            _factory.DeviceRemoved += Factory_DeviceRemoved;
            _factory.DeviceFailed += Factory_DeviceFailed;
        }

        private void Factory_DeviceFailed(object sender, DASFactoryEventArgs e)
        {
        }

        /// <summary>
        /// Checks every grid row against the factory's current connection list. Rows that no longer
        /// have a connection are forced back to Online, which the force flag allows even from
        /// Connected.
        /// </summary>
        private void Factory_DeviceRemoved(object sender, DASFactoryEventArgs e)
        {
            List<IDASCommunication> das = _factory.GetDASList();
            foreach (DataGridViewRow row in dg_DAS_List.Rows)
            {
                DiscoveredSlice disc = row.DataBoundItem as DiscoveredSlice;
                if (disc == null)
                {
                    continue;
                }

                // A device reached through a distributor is matched by its full connect string;
                // any other device is matched by the host part of the connection's connect string.
                bool bDistributorDevice = IsDistributorConnected(disc);

                if (bDistributorDevice)
                {
                    if (das.Exists(x => ((ICommunication)x).ConnectString == disc.Ip))
                        continue;
                }
                else
                {
                    // Find the das
                    if (das.Exists(x => GetIP(x) == disc.Ip))
                        continue;
                }

                // this is devices being removed
                UpdateStatus(disc, StatusTypes.Online, true);
            }
        }

        /// <summary>
        /// Forces every connection the factory lists to Connected, not only the one that arrived;
        /// the UpdateStatus overload that takes a connection also adds a row when none matches.
        /// </summary>
        private void Factory_DeviceArrived(object sender, DASFactoryEventArgs e)
        {
            // devices that we know about
            List<IDASCommunication> das = _factory.GetDASList();
            foreach (IDASCommunication item in das)
            {
                UpdateStatus(item, StatusTypes.Connected, true);
            }
        }

        /// <summary>
        /// Column order follows ColumnNames. Each column sizes to all of its cells, and the
        /// ConnectString column is hidden.
        /// </summary>
        private void InitializeDG()
        {
            dg_DAS_List.AutoGenerateColumns = false;
            foreach (ColumnNames columnName in Enum.GetValues(typeof(ColumnNames)))
            {
                dg_DAS_List.Columns.Add(columnName.ToString(), columnName.ToString());
                dg_DAS_List.Columns[columnName.ToString()].AutoSizeMode = DataGridViewAutoSizeColumnMode.AllCells;
            }
            dg_DAS_List.Columns[ColumnNames.ConnectString.ToString()].Visible = false;
        }

        /// <summary>
        /// Every 500 ms, hands each discovered device to AddDevice and then marks rows offline that
        /// are absent from that same snapshot. Both calls are posted to the UI thread, and the
        /// source is disposed once cancellation ends the loop.
        /// </summary>
        private void BackgroundThread()
        {
            using (_cancelSource = new CancellationTokenSource())
            {
                _cancelToken = _cancelSource.Token;
                while (!_cancelToken.IsCancellationRequested)
                {
                    Thread.Sleep(500);
                    DiscoveredSlice[] discoveredSlices = _autoDiscovery.GetDiscoveredDevices();
                    foreach (DiscoveredSlice slice in discoveredSlices)
                    {
                        AddDevice(slice);
                    }
                    OfflineAnyMissingDevices(discoveredSlices);
                }
            }
        }

        /// <summary>
        /// Sets the Operation cell of the row bound to this exact object; firmware update callbacks
        /// reach here from worker tasks.
        /// </summary>
        private void UpdateOperation(DiscoveredSlice device, string operation)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { UpdateOperation(device, operation); }));
                return;
            }
            foreach (DataGridViewRow row in dg_DAS_List.Rows)
            {
                DiscoveredSlice bindingItem = row.DataBoundItem as DiscoveredSlice;
                if (bindingItem != null && device == bindingItem)
                {
                    row.Cells[ColumnNames.Operation.ToString()].Value = operation;
                }
            }
        }

        /// <summary>
        /// Any negative percent clears the cell; UpdateFirmware passes -1 when it finishes.
        /// </summary>
        private void UpdateProgress(DiscoveredSlice device, int percent)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { UpdateProgress(device, percent); }));
                return;
            }
            foreach (DataGridViewRow row in dg_DAS_List.Rows)
            {
                DiscoveredSlice bindingItem = row.DataBoundItem as DiscoveredSlice;
                if (bindingItem != null && device == bindingItem)
                {
                    // Pads to two digits: 7 becomes "07%", while 100 stays "100%".
                    row.Cells[ColumnNames.Progress.ToString()].Value = percent >= 0 ? $"{percent:00}%" : string.Empty;
                }
            }
        }

        /// <summary>
        /// Runs on the UI thread so that _foundDevices and the grid are only read there.
        /// </summary>
        private void OfflineAnyMissingDevices(DiscoveredSlice[] devices)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { OfflineAnyMissingDevices(devices); }));
                return;
            }
            // Known serials that the latest discovery snapshot does not contain. Each one is then
            // checked against the grid row, distributor use and the last-seen age before it is
            // marked Offline.
            foreach (string serial in _foundDevices.Where(serial => !devices.Any(d => d.Serial == serial)))
            {
                DiscoveredSlice matchingInList = _bindingList.FirstOrDefault(x => x.Serial == serial);
                if (matchingInList == null)
                    continue;
                if (IsDistributorConnected(matchingInList))
                    continue;
                if (!ShouldMarkAsOffline(matchingInList))
                    continue;
                UpdateStatus(matchingInList, StatusTypes.Offline);
            }
        }

        private bool ShouldMarkAsOffline(DiscoveredSlice match)
        {
            /* Only mark as Offline if it's been a while since we've seen it
             * 
             * If we cut over to a distributor then there will be a period of time
             * that there is no multicast for it.  As soon as the distributor has shown up
             * and no new multicasts still happen we do not want to show that it's offline
             */
            DataGridViewRow row = dg_DAS_List.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.DataBoundItem == match);
            // No row for this device means no last-seen time to judge, so it is left as it is.
            if (row == null)
                return false;

            string lastSeen = row.Cells[ColumnNames.LastSeenOnline.ToString()].Value?.ToString();
            // An empty or unparsable LastSeenOnline cell also returns false, so a device never
            // seen Online is never marked Offline here.
            if (DateTime.TryParseExact(lastSeen, DATE_TIME_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime val))
            {
                // Threshold is five seconds: last seen at 12:00:00 and checked at 12:00:06 gives 6
                // > 5, so the row goes Offline; checked at 12:00:04, it stays.
                return ((DateTime.Now - val).TotalSeconds > 5);
            }

            return false;
        }

        /// <summary>
        /// The only test is whether the Ip holds a colon, meaning it is a host:port connect string
        /// rather than a bare address.
        /// </summary>
        private static bool IsDistributorConnected(DiscoveredSlice slice)
        {
            if (slice == null)
                return false;

            if (slice.Ip.Contains(':'))
                return true;
            return false;
        }

        /// <summary>
        /// When we connect to a device (Add it to our Engine) then add to our list so we can display it
        /// </summary>
        /// <param name="device"></param>
        /// <param name="status"></param>
        private void AddDevice(IDASCommunication device, StatusTypes status)
        {
            // The new row is built from the connection itself: Ip holds the full connect string,
            // and the class is always set to SLICE_2.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { AddDevice(device, status); }));
                return;
            }

            DiscoveredSlice discSlice = new DiscoveredSlice
            {
                Connected = false,
                Ip = ((ICommunication)device).ConnectString,
                Version = device.FirmwareVersion,
                DevClass = DeviceClasses.SLICE_2,
                Serial = device.SerialNumber
            };

            // Already on the UI thread here, so this runs at once. If the serial is known, the
            // existing row is refreshed instead of a second row being added.
            AddDevice(discSlice);
            UpdateStatus(discSlice, status);
        }

        /// <summary>
        /// Keeps one row per serial. A repeat sighting only refreshes the existing row as Online,
        /// which also copies the new object's version into the Version cell.
        /// </summary>
        private void AddDevice(DiscoveredSlice device)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { AddDevice(device); }));
                return;
            }

            // There can be only one!
            if (_foundDevices.Contains(device.Serial))
            {
                UpdateStatus(device, StatusTypes.Online);
                return;
            }

            // track that we know.
            _foundDevices.Add(device.Serial);
            // Adding to the binding list creates the row, and UpdateStatus then fills its cells.
            _bindingList.Add(device);

            UpdateStatus(device, StatusTypes.Online);
        }

        /// <summary>
        /// Rules for unforced changes: Connected may only go Offline; Offline may go Online,
        /// Connecting or Connected; Connecting may go Connected or Offline; Online may go
        /// Connected, Connecting or Offline. For example, discovery reporting Online for a
        /// Connected device is ignored.
        /// </summary>
        private void UpdateWhenToUpdate()
        {
            _whenToUpdateList = new Dictionary<StatusTypes, List<StatusTypes>>();
            _whenToUpdateList[StatusTypes.Connected] = new List<StatusTypes>(new StatusTypes[] { StatusTypes.Offline });
            _whenToUpdateList[StatusTypes.Offline] = new List<StatusTypes>(new StatusTypes[] { StatusTypes.Online, StatusTypes.Connecting, StatusTypes.Connected });
            _whenToUpdateList[StatusTypes.Connecting] = new List<StatusTypes>(new StatusTypes[] { StatusTypes.Connected, StatusTypes.Offline });
            _whenToUpdateList[StatusTypes.Online] = new List<StatusTypes>(new StatusTypes[] { StatusTypes.Connected, StatusTypes.Connecting, StatusTypes.Offline });
        }

        /// <summary>
        /// Unknown current statuses and an unbuilt table both refuse the change.
        /// </summary>
        private bool ShouldChangeStatus(StatusTypes oldStatus, StatusTypes newStatus)
        {
            if (_whenToUpdateList == null)
                return false;
            if (!_whenToUpdateList.ContainsKey(oldStatus))
                return false;
            return _whenToUpdateList[oldStatus].Contains(newStatus);
        }

        /// <summary>
        /// Host part of the connection's connect string.
        /// </summary>
        private static string GetIP(IDASCommunication das)
        {
            ICommunication com = (ICommunication)das;
            if (com == null)
                return string.Empty;

            return GetIP(com.ConnectString);
        }

        private static string GetIP(string ipAndPort)
        {
            if (string.IsNullOrEmpty(ipAndPort))
                return ipAndPort;
            string[] pieces = ipAndPort.Split(new[] { ':' });
            // Anything other than two is just a single IP address or something we don't expect to be fiddling with.
            if (pieces.Length == 2)
                return pieces[0];
            return ipAndPort;
        }

        /// <summary>
        /// Finds the rows matching a live connection. An exact connect string match also copies the
        /// firmware version and serial into the bound object and stops the search. A match on host
        /// alone updates that row and keeps looking.
        /// </summary>
        private void UpdateStatus(IDASCommunication das, StatusTypes status, bool bForce = false)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { UpdateStatus(das, status, bForce); }));
                return;
            }
            if (das == null)
                return;
            ICommunication com = (ICommunication)das;
            if (com == null)
                return;

            // Reaching the end of the loop includes the case where only host matches were found;
            // AddDevice then relies on the serial check to avoid a second row.
            string ipAndPort = com.ConnectString;
            foreach (DataGridViewRow row in dg_DAS_List.Rows)
            {
                DiscoveredSlice device = row.DataBoundItem as DiscoveredSlice;
                if (device == null)
                    continue;

                if (device.Ip == ipAndPort)
                {
                    device.Version = das.FirmwareVersion;
                    device.Serial = das.SerialNumber;
                    UpdateStatus(device, status, bForce);
                    return;
                }
                if (GetIP(das) == device.Ip)
                {
                    UpdateStatus(device, status, bForce);
                }
            }
            // couldn't match, might as well add it
            AddDevice(das, status);
        }

        /// <summary>
        /// Rows are found by serial, not by object, so a freshly discovered object can refresh an
        /// existing row.
        /// </summary>
        private void UpdateStatus(DiscoveredSlice device, StatusTypes status, bool force = false)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { UpdateStatus(device, status, force); }));
                return;
            }
            DataGridViewRow row = dg_DAS_List.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => ((DiscoveredSlice)r.DataBoundItem).Serial == device.Serial);
            if (row == null)
                return;
            // Last-seen and version are written before the skip check, so an Online report
            // refreshes the timestamp even when the status itself stays, for example, Connected.
            UpdateLastSeen(row, status);

            UpdateFirmwareVersion(row, device.Version);

            if (ShouldSkipUpdate(row, status, force))
                return;

            ApplyRowUpdates(row, device, status);
        }

        /// <summary>
        /// The same status is always skipped, even when forced. Without force, a status the table
        /// does not allow is skipped too, as is an existing value that does not parse as a
        /// StatusTypes. An empty cell accepts anything.
        /// </summary>
        private bool ShouldSkipUpdate(DataGridViewRow row, StatusTypes newStatus, bool force)
        {
            string currentStatus = row.Cells[ColumnNames.Status.ToString()].Value?.ToString();

            if (currentStatus == newStatus.ToString())
                return true;

            if (!force && !string.IsNullOrWhiteSpace(currentStatus))
            {
                if (!Enum.TryParse(currentStatus, out StatusTypes oldEnum))
                    return true;

                if (!ShouldChangeStatus(oldEnum, newStatus))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Writes the identity cells and the status; only reached when the status actually changes.
        /// </summary>
        private static void ApplyRowUpdates(DataGridViewRow row, DiscoveredSlice device, StatusTypes status)
        {
            DataGridViewCellCollection cells = row.Cells;

            cells[ColumnNames.Serial.ToString()].Value = device.Serial;
            cells[ColumnNames.Class.ToString()].Value = device.DevClass.ToString();
            cells[ColumnNames.Gateway.ToString()].Value = device.Gateway;
            cells[ColumnNames.Ip.ToString()].Value = device.Ip;
            cells[ColumnNames.Status.ToString()].Value = status.ToString();
            cells[ColumnNames.Subnet.ToString()].Value = device.Subnet;
        }

        /// <summary>
        /// When the reported version differs, the cell is replaced. If the row was showing
        /// "Rebooting" (set by RebootIfNeeded), that text is cleared, because the new version shows
        /// the device is back.
        /// </summary>
        private static void UpdateFirmwareVersion(DataGridViewRow row, string firmwareVersion)
        {
            string currentVersion = row.Cells[ColumnNames.Version.ToString()].Value?.ToString() ?? string.Empty;
            if (currentVersion != firmwareVersion)
            {
                row.Cells[ColumnNames.Version.ToString()].Value = firmwareVersion;
                string operation = row.Cells[ColumnNames.Operation.ToString()].Value?.ToString() ?? string.Empty;
                if (operation == "Rebooting")
                {
                    row.Cells[ColumnNames.Operation.ToString()].Value = string.Empty;
                }
            }
        }

        /// <summary>
        /// Only Online reports count as a sighting; Connected or Offline updates leave the
        /// timestamp alone.
        /// </summary>
        private static void UpdateLastSeen(DataGridViewRow row, StatusTypes status)
        {
            if (status != StatusTypes.Online)
                return;
            row.Cells[ColumnNames.LastSeenOnline.ToString()].Value = DateTime.Now.ToString(DATE_TIME_FORMAT, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Detaches devices and empties the host list, then cancels the polling loop and stops
        /// discovery. base.OnFormClosing comes last, and it raises FormClosing, so the exit log
        /// entry is written after this cleanup.
        /// </summary>
        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            _factory.DetachAllDevices();
            _factory.SliceDBHostNames = Array.Empty<string>();
            if (_backgroundThread != null)
            {
                if (_backgroundThread.IsCompleted == false)
                {
                    // The null check covers a close that happens before the background task has
                    // created its source.
                    _cancelSource?.Cancel();
                }
            }
            _autoDiscovery.StopMulticastAutoDiscovery();
            base.OnFormClosing(e);
        }

        /// <summary>
        /// Sets the window title and the Version property to the same text, then writes the start
        /// banner and attaches the context menu.
        /// </summary>
        private void MainWindow_Load(object sender, EventArgs e)
        {
            Text = Version = Resources.MainWindow_MainFormTitle + " " + Resources.MainWindow_BuildVersionPreamble + " " + GetVersionString() + " " + Resources.MainWindow_BuildVersionPostamble;
            APILogger.Log("*********************************************************" + Environment.NewLine +
                          "******************** Program started ********************" + Environment.NewLine +
                          "*********************************************************" + Environment.NewLine +
                          Environment.NewLine +
                          "Log generated by " + Version + Environment.NewLine);
            AddContextMenus();
        }

        /// <summary>
        /// Only attaches an empty menu; its items are built per right click by the overload below.
        /// </summary>
        private void AddContextMenus()
        {
            _contextMenu = new ContextMenu();
            dg_DAS_List.ContextMenu = _contextMenu;
        }

        /// <summary>
        /// Busy devices block every action. Otherwise the menu is chosen by whether every selected
        /// device has a live connection.
        /// </summary>
        private void AddContextMenus(DiscoveredSlice[] dasEntries)
        {
            if (AnyLocked(dasEntries))
            {
                _contextMenu.MenuItems.Add(new MenuItem("One or more items busy") { Enabled = false });
                return;
            }

            if (AllConnected(dasEntries))
            {
                _contextMenu.MenuItems.Add(new MenuItem("Disconnect", OnDisconnectClick) { Tag = dasEntries });
                // "Update BL" is always hidden because SupportsUpdatingBL returns false. "Update
                // bridges" is hidden whenever any selected device fails SupportsUpdatingBridge.
                _contextMenu.MenuItems.Add(new MenuItem("Update firmware", OnUpdateFirmware) { Tag = dasEntries, Visible = SupportsUpdatingFirmware(dasEntries) });
                _contextMenu.MenuItems.Add(new MenuItem("Update BL", OnUpdateBL) { Tag = dasEntries, Visible = SupportsUpdatingBL(dasEntries) });
                _contextMenu.MenuItems.Add(new MenuItem("Update bridges", OnUpdateBridges) { Tag = dasEntries, Visible = SupportsUpdatingBridge(dasEntries) });
            }
            else
            {
                // With any device unconnected, only connect options are offered; the combined BL
                // option is hidden by SupportsUpdatingBL.
                _contextMenu.MenuItems.Add(new MenuItem("Connect", OnConnectClick) { Tag = dasEntries });
                _contextMenu.MenuItems.Add(new MenuItem("Connect - Update FW", OnConnectAndUpdate) { Tag = dasEntries });
                _contextMenu.MenuItems.Add(new MenuItem("Connect - Update BL - Update FW", OnConnectAndUpdateBoth) { Tag = dasEntries, Visible = SupportsUpdatingBL(dasEntries) });
            }
        }

        private void MainWindow_FormClosing(object sender, FormClosingEventArgs e)
        {
            APILogger.Log("---------------------------------------------------------" + Environment.NewLine +
                          "-------------------- Program exiting --------------------" + Environment.NewLine +
                          "---------------------------------------------------------" + Environment.NewLine);
        }

        public string Version
        {
            get { return _Version.Value; }
            private set { _Version.Value = value; }
        }

        /// <summary>
        /// Formats as major, two-digit minor and four-digit build: version 1.2.34 becomes
        /// "1.02.0034". Any failure yields "N/A".
        /// </summary>
        public static string GetVersionString()
        {
            try
            {
                System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
                return string.Format("{0}.{1:00}.{2:0000}", ver.Major, ver.Minor, ver.Build);
            }
            catch (Exception)
            {
                return "N/A";
            }
        }

        /// <summary>
        /// Edits the saved list of host names or addresses. On OK the settings are replaced and
        /// saved, and the factory gets the same list; on any other result nothing changes.
        /// </summary>
        private void addEthernetIPToolStripMenuItem_Click(object sender, EventArgs e)
        {
            EthernetDevices ed = new EthernetDevices();

            // Copy over the setting values
            string[] strings = new string[Settings.Default.SliceDBHostNameOrIPAddress.Count];
            // The dialog works on a copied array, so a cancelled edit leaves the saved settings
            // untouched.
            Settings.Default.SliceDBHostNameOrIPAddress.CopyTo(strings, 0);
            ed.SliceDevices = strings;

            // track that we did something
            APILogger.Log("User pressed EthernetDevices");

            DialogResult result = ed.ShowDialog(this);
            // Process the results
            if (DialogResult.OK == result)
            {
                // Update the Settings
                Settings.Default.SliceDBHostNameOrIPAddress.Clear();
                Settings.Default.SliceDBHostNameOrIPAddress.AddRange(ed.SliceDevices);
                Settings.Default.Save();

                _factory.SliceDBHostNames = ed.SliceDevices;
            }
        }

        /// <summary>
        /// Double-click adds the row's Ip to the factory host list if it is not already there;
        /// unlike the Connect menu, it does not set the row to Connecting.
        /// </summary>
        private void dg_DAS_List_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
        {
            // A double click on a column header comes with row index -1.
            if (e.RowIndex < 0)
                return;
            DiscoveredSlice device = dg_DAS_List.Rows[e.RowIndex].DataBoundItem as DiscoveredSlice;
            if (device == null)
                return;

            // shortcut
            List<string> discoveredIps = _factory.SliceDBHostNames.ToList();
            if (discoveredIps.Contains(device.Ip))
                return;

            discoveredIps.Add(device.Ip);
            _factory.SliceDBHostNames = discoveredIps.ToArray();
        }

        /// <summary>
        /// Collects the bound objects of all selected rows, skipping rows without one.
        /// </summary>
        private DiscoveredSlice[] GetSelectedDASEntries()
        {
            List<DiscoveredSlice> dasEntries = new List<DiscoveredSlice>();
            for (int i = 0; i < dg_DAS_List.SelectedRows.Count; i++)
            {
                DataGridViewRow row = dg_DAS_List.SelectedRows[i];
                DiscoveredSlice slice = row.DataBoundItem as DiscoveredSlice;
                if (slice != null)
                    dasEntries.Add(slice);
            }

            return dasEntries.ToArray();
        }

        /// <summary>
        /// Only right clicks act. The menu is emptied first, so a click outside the data rows
        /// leaves it empty and shows nothing.
        /// </summary>
        private void dg_DAS_List_CellClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.Button == MouseButtons.Right)
            {
                _contextMenu.MenuItems.Clear();
                // On cells without values (new line, empty row, right click, there is no data and clicking will cause a crash)
                if (e.RowIndex < 0 || e.RowIndex >= dg_DAS_List.Rows.Count)
                    return;
                // The menu acts on the whole selection, not only the row under the cursor.
                DiscoveredSlice[] dasEntries = GetSelectedDASEntries();
                AddContextMenus(dasEntries);
                _contextMenu.Show(dg_DAS_List, new Point(e.X, e.Y));
            }
        }

        /// <summary>
        /// Locked under _lockedDAS itself, because worker tasks remove entries in UpdateFirmware's
        /// finally block.
        /// </summary>
        private bool AnyLocked(DiscoveredSlice[] das)
        {
            lock (_lockedDAS)
                return Array.Exists(das, x => _lockedDAS.Contains(x));
        }

        /// <summary>
        /// True only if every entry has a matching connection; an empty array returns true.
        /// </summary>
        private static bool AllConnected(DiscoveredSlice[] das)
        {
            // Need to find out if the das is in our connection list
            List<IDASCommunication> connected = _factory.GetDASList();
            foreach (DiscoveredSlice slice in das)
            {
                if (IsConnected(slice, connected.ToArray()))
                    continue; // This device is connected, support

                // Not connected support
                return false;
            }

            // All connected
            return true;
        }

        /// <summary>
        /// Uses the same matching as elsewhere: full connect string when the Ip holds a colon, host
        /// part otherwise.
        /// </summary>
        private static bool IsConnected(DiscoveredSlice device, IDASCommunication[] connectedDas)
        {
            if (device == null)
                return false;
            if (connectedDas == null || connectedDas.Length == 0)
                return false;

            if (device.Ip.Contains(':'))
            {
                return Array.Exists(connectedDas, x => ((ICommunication)x).ConnectString == device.Ip);
            }
            else
            {
                return Array.Exists(connectedDas, x => GetIP(x) == device.Ip);
            }
        }

        private static bool SupportsUpdatingFirmware(DiscoveredSlice[] das)
        {
            // All slice types can be operated on at once, so this is on as long as they are all connected
            return true;
        }

        /// <summary>
        /// Its false result hides both BL menu items.
        /// </summary>
        private static bool SupportsUpdatingBL(DiscoveredSlice[] das)
        {
            // separate the FW from the BL, as it messes people up
            return false;
        }

        /// <summary>
        /// For an empty array, TrueForAll returns true; otherwise the per-device check below
        /// returns false, so the item is hidden.
        /// </summary>
        private bool SupportsUpdatingBridge(DiscoveredSlice[] das)
        {
            if (Array.TrueForAll(das, d => SupportsUpdatingBridge(d)))
                return true;
            return false;
        }

        private static bool SupportsUpdatingBridge(DiscoveredSlice device)
        {
            return false;
        }

        private void OnUpdateBL(object sender, EventArgs e)
        {
        }

        private void OnUpdateBridges(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Removes each selected Ip that appears exactly in the host list, pushes the list only if
        /// it changed, and forces every selected row back to Online.
        /// </summary>
        private void OnDisconnectClick(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;
            DiscoveredSlice[] dasEntryArray = menuItem.Tag as DiscoveredSlice[];
            if (dasEntryArray == null)
                return;

            List<string> connectedIPs = _factory.SliceDBHostNames.ToList();
            bool bModified = false;

            foreach (string ip in dasEntryArray.Select(x => x.Ip))
            {
                if (connectedIPs.Contains(ip))
                {
                    connectedIPs.Remove(ip);
                    bModified = true;
                }
            }
            if (bModified)
                _factory.SliceDBHostNames = connectedIPs.ToArray();
            foreach (DiscoveredSlice slice in dasEntryArray)
            {
                UpdateStatus(slice, StatusTypes.Online, true);
            }
        }

        /// <summary>
        /// Adds each missing Ip to the host list as it stands, port included, and marks those rows
        /// Connecting. The factory list is only reassigned when something was added.
        /// </summary>
        private void OnConnectClick(object sender, EventArgs e)
        {
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return;
            DiscoveredSlice[] dasEntryArray = menuItem.Tag as DiscoveredSlice[];
            if (dasEntryArray == null)
                return;

            List<string> connectedIPs = _factory.SliceDBHostNames.ToList();
            bool bModified = false;

            foreach (DiscoveredSlice slice in dasEntryArray)
            {
                if (!connectedIPs.Contains(slice.Ip))
                {
                    connectedIPs.Add(slice.Ip);
                    UpdateStatus(slice, StatusTypes.Connecting);
                    bModified = true;
                }
            }

            if (bModified)
                _factory.SliceDBHostNames = connectedIPs.ToArray();
        }

        /// <summary>
        /// Unlike OnConnectClick, this locks every device, including ones already connected, and
        /// adds only the host part of the Ip. It returns whether the host list changed, which
        /// callers use to decide whether to wait for connections.
        /// </summary>
        private bool ConnectAnyDevicesThatNeedToConnect(DiscoveredSlice[] dasEntryArray)
        {
            List<string> connectedIPs = _factory.SliceDBHostNames.ToList();

            bool bModified = false;

            foreach (DiscoveredSlice slice in dasEntryArray)
            {
                // track this, we're gonna update it
                lock (_lockedDAS)
                    _lockedDAS.Add(slice);

                string ip = slice.Ip;
                if (ip.Contains(':'))
                    ip = ip.Substring(0, ip.IndexOf(':'));
                if (!connectedIPs.Contains(ip))
                {
                    connectedIPs.Add(ip);
                    UpdateStatus(slice, StatusTypes.Connecting);
                    bModified = true;
                }
            }

            if (bModified)
                _factory.SliceDBHostNames = connectedIPs.ToArray();
            return bModified;
        }

        /// <summary>
        /// The dialog runs on the UI thread first. Connecting and locking also happen there, and
        /// the waiting and updating run on a pool task, one device after another.
        /// </summary>
        private void OnConnectAndUpdate(object sender, EventArgs e)
        {
            // A false result returns before any device is locked.
            if (!GetFileAndDevices(sender, out DiscoveredSlice[] dasEntryArray))
                return;

            // Connect and Update are technically redundant
            bool listModified = ConnectAnyDevicesThatNeedToConnect(dasEntryArray);
            Task.Run(() =>
            {
                if (listModified)
                {
                    // Up to 7 seconds, polled every 500 ms.
                    WaitForDevicesToConnect(dasEntryArray, 7000);
                }
                foreach (DiscoveredSlice dasEntry in dasEntryArray)
                {
                    UpdateFirmware(dasEntry);
                }
            });
        }

        /// <summary>
        /// Runs on a worker task for one device. It moves the device into bootloader mode, fetches
        /// its connection again, and writes the image while passing messages and progress to the
        /// grid. It then reboots it if needed and waits up to 10 seconds for it to return. Every
        /// exit path releases the lock.
        /// </summary>
        private void UpdateFirmware(DiscoveredSlice dasEntry)
        {
            try
            {
                // Need to find out if the das is in our connection list
                ICommunication com = GetICommunication(dasEntry);
                // No live connection for this device: the error is shown, and the finally block
                // still releases the lock.
                if (com == null)
                {
                    ShowError("not updating [" + dasEntry.Serial + "] - connection not available");
                    return;
                }

                // For each of the connections, need to check that they're in bootloader.
                PutDeviceInBootLoaderMode(com, dasEntry);
                // Get the ICom again, since when we get into bootloader we destroy the old Communication
                com = GetICommunication(dasEntry);

                APILogger.Log("Starting Connect-UpdateBL-UpdateFW - " + dasEntry.Serial + " [" + dasEntry.Ip + "]");
                // Update the text
                UpdateOperation(dasEntry, "Updating firmware");

                // Do the firmware update
                FirmwareUtilities.SLICE.FirmwareImageReaderWriter.FirmwareUpdate.UpdateFirmware(com, _selectBLAndFW.FirmwareFile, (message) => { UpdateOperation(dasEntry, message); }, (progress) => { UpdateProgress(dasEntry, progress); });
                APILogger.Log("Finished Connect-UpdateBL-UpdateFW - " + dasEntry.Serial + " [" + dasEntry.Ip + "]");
                RebootIfNeeded(com, dasEntry);
                WaitForDevicesToConnect(new[] { dasEntry }, 10000);
                // -1 clears the Progress cell before the final "Done".
                UpdateProgress(dasEntry, -1);
                UpdateOperation(dasEntry, "Done");
            }
            catch (Exception ex)
            {
                string message = "Failed to update [" + dasEntry.Serial + "] - " + ex.Message;
                // Any failure in the steps above ends the update for this device only; the
                // caller's loop goes on to the next one.
                LogAndShowError(message);
            }
            finally
            {
                // Always runs, so a failed or skipped update does not leave the device shown as
                // busy.
                lock (_lockedDAS)
                    _lockedDAS.Remove(dasEntry);
            }
        }

        private void LogAndShowError(string msg)
        {
            APILogger.Log(msg);
            ShowError(msg);
        }

        /// <summary>
        /// Does nothing if the device already reports update mode. Otherwise it requests the switch
        /// and reboots if the type needs it. It then drops the host from the factory list for 3
        /// seconds, re-adds it, and waits up to 7 seconds for a connection.
        /// </summary>
        private void PutDeviceInBootLoaderMode(ICommunication com, DiscoveredSlice discoveredSlice)
        {
            QueryInFirmwareUpdateMode inUpdateMode = new QueryInFirmwareUpdateMode(com);
            inUpdateMode.SyncExecute();
            if (inUpdateMode.InUpdateMode == false)
            {
                UpdateOperation(discoveredSlice, "Switching to bootloader");
                SwitchToFirmwareUpdateMode switchToFirmwareUpdateMode = new SwitchToFirmwareUpdateMode(com);
                try
                {
                    // A failure of the switch command is only logged; the reboot and reconnect
                    // steps still run.
                    switchToFirmwareUpdateMode.SyncExecute();
                }
                catch (Exception ex)
                {
                    // Not patient enough, throws ApplicationException
                    APILogger.Log(ex);
                }
                // also reboot the slice at this point
                RebootIfNeeded(com, discoveredSlice);
                // Requires jump in way we connect to it - remove
                List<string> connectedStrings = _factory.SliceDBHostNames.ToList();
                // The host part alone, as ConnectAnyDevicesThatNeedToConnect added it.
                string ip = GetIP(discoveredSlice.Ip);
                // List.Remove drops only the first occurrence of this host.
                connectedStrings.Remove(ip);
                _factory.SliceDBHostNames = connectedStrings.ToArray();
                Thread.Sleep(3000); // Bootloading timeout goes here.
                connectedStrings.Add(ip);
                _factory.SliceDBHostNames = connectedStrings.ToArray();
                // After this, the its COM will be invalid and we'll need a new one.
                WaitForDevicesToConnect(new[] { discoveredSlice }, 7000);
            }
        }

        /// <summary>
        /// Only the listed Ethernet connection types are rebooted; any other type is left alone and
        /// no Operation text is set.
        /// </summary>
        private void RebootIfNeeded(ICommunication com, DiscoveredSlice discoveredSlice)
        {
            if (com is EthernetSlice6
                || com is EthernetSlice6Air
                || com is EthernetSlice6DB
                || com is EthernetSlice6DB3
                || com is EthernetSlice6ABR
                || com is EthernetSliceTC
            )
            {
                try
                {
                    // This text stays until UpdateFirmwareVersion sees a different version or a
                    // later operation overwrites it.
                    UpdateOperation(discoveredSlice, "Rebooting");
                    // Reboot the device at the end
                    Reboot reboot = new Reboot(com);
                    reboot.SyncExecute();
                }
                catch (Exception ex)
                {
                    // Not patient enough, throws ApplicationException
                    APILogger.Log(ex);
                }
            }
        }

        /// <summary>
        /// Polls every 500 ms until all devices have a connection or the budget runs out. 7000 ms
        /// allows at most 14 sleeps, and a timeout returns silently with no error.
        /// </summary>
        private static void WaitForDevicesToConnect(DiscoveredSlice[] devices, int maxWaitTimeMS)
        {
            int sleepTime = 0;
            while (sleepTime < maxWaitTimeMS)
            {
                if (Array.Exists(devices, x => GetICommunication(x) == null))
                {
                    Thread.Sleep(500);
                    sleepTime += 500;
                }
                else
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Matches by exact connect string; null or empty inputs give null.
        /// </summary>
        private static ICommunication GetICommunicationWithDistributor(DiscoveredSlice slice, IDASCommunication[] das)
        {
            if (slice == null || das == null || das.Length == 0)
                return null;

            return Array.Find(das, x => ((ICommunication)x).ConnectString == slice.Ip) as ICommunication;
        }

        /// <summary>
        /// Looks the device up in the factory's current list each time, so it sees connections made
        /// after a reconnect.
        /// </summary>
        private static ICommunication GetICommunication(DiscoveredSlice slice)
        {
            List<IDASCommunication> connected = _factory.GetDASList();
            if (IsDistributorConnected(slice))
            {
                return GetICommunicationWithDistributor(slice, connected.ToArray());
            }
            // For directly reached devices, the connection's host part must equal the row's Ip.
            IDASCommunication das = connected.FirstOrDefault(x => GetIP(x) == slice.Ip);
            if (das == null)
                return null;

            return (ICommunication)das;
        }

        private void OnConnectAndUpdateBoth(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Chooses the file filter the firmware dialog starts with.
        /// </summary>
        private static SelectBLAndFW.Filters GetPreferredFilter(DiscoveredSlice slice)
        {
            // A device reached through a distributor gets the SLICE2 filter whatever its class;
            // other devices go by class, with ALL for unlisted classes.
            if (IsDistributorConnected(slice))
                return SelectBLAndFW.Filters.SLICE2;

            switch (slice.DevClass)
            {
                case DeviceClasses.SLICE_6BR:
                    return SelectBLAndFW.Filters.SLICE6BR;

                case DeviceClasses.SLICE_6DB:
                    return SelectBLAndFW.Filters.SLICE6DB;

                case DeviceClasses.SLICE_15:
                    return SelectBLAndFW.Filters.SLICE15;

                case DeviceClasses.SLICE_PRO_DB:
                    return SelectBLAndFW.Filters.SLICEPRODB;

                case DeviceClasses.SLICE_2:
                    return SelectBLAndFW.Filters.SLICEPRODB;

                case DeviceClasses.SLICE_6:
                    return SelectBLAndFW.Filters.SLICE6;

                case DeviceClasses.SLICE_6_AIR:
                    return SelectBLAndFW.Filters.SLICE6AIR;

                case DeviceClasses.SLICE_TC:
                    return SelectBLAndFW.Filters.SLICE6TC;

                case DeviceClasses.TSR_AIR:
                    return SelectBLAndFW.Filters.TSRAIR;

                default:
                    return SelectBLAndFW.Filters.ALL;
            }
        }

        /// <summary>
        /// Reads the selection from the clicked menu item and insists that all selected devices
        /// share one class. An empty selection has zero distinct classes, so it also gets the
        /// "Multiple types" message. It then shows the firmware dialog and requires the chosen file
        /// to exist.
        /// </summary>
        private bool GetFileAndDevices(object sender, out DiscoveredSlice[] dasEntryArray)
        {
            dasEntryArray = Array.Empty<DiscoveredSlice>();
            MenuItem menuItem = sender as MenuItem;
            if (menuItem == null) return false;
            DiscoveredSlice[] allSelectedDASEntryArray = menuItem.Tag as DiscoveredSlice[];
            if (allSelectedDASEntryArray == null) return false;
            dasEntryArray = allSelectedDASEntryArray;

            if (dasEntryArray.Select(x => x.DevClass).Distinct().Count() != 1)
            {
                MessageBox.Show("Multiple types of devices selected");
                return false;
            }

            // Need to know the target
            _selectBLAndFW.PreferredFilter = GetPreferredFilter(dasEntryArray[0]);
            // The filter is taken from the first device only, which the one-class check makes
            // valid for all of them.
            _selectBLAndFW.FirmwareOnly = true;

            // Preset to Cancel, so closing the dialog without it setting another result counts as
            // a cancel.
            _selectBLAndFW.CloseResult = DialogResult.Cancel;
            _selectBLAndFW.ShowDialog(this);

            if (_selectBLAndFW.CloseResult == DialogResult.Cancel)
                return false;

            // A missing file is caught here, on the UI thread, before any device is locked or put
            // into bootloader mode.
            if (!File.Exists(_selectBLAndFW.FirmwareFile))
            {
                MessageBox.Show("Firmware update file not found");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Same flow as OnConnectAndUpdate, plus a further wait of up to 7 seconds per device just
        /// before its update, because earlier updates can take long enough for the others' state to
        /// change.
        /// </summary>
        private void OnUpdateFirmware(object sender, EventArgs e)
        {
            if (!GetFileAndDevices(sender, out DiscoveredSlice[] dasEntryArray))
                return;

            // Connect and Update are technically redundant
            bool listModified = ConnectAnyDevicesThatNeedToConnect(dasEntryArray);
            Task.Run(() =>
            {
                if (listModified)
                {
                    WaitForDevicesToConnect(dasEntryArray, 7000);
                }
                foreach (DiscoveredSlice dasEntry in dasEntryArray)
                {
                    // ensure that it's connected before we try to update it
                    WaitForDevicesToConnect(new[] { dasEntry }, 7000);
                    UpdateFirmware(dasEntry);
                }
            });
        }

        /// <summary>
        /// Posts itself to the UI thread when needed, so any thread may call it to enable or
        /// disable the grid.
        /// </summary>
        private void Enable(bool bEnable)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => { Enable(bEnable); }));
                return;
            }
            dg_DAS_List.Enabled = bEnable;
        }
    }
}
