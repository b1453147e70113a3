/*
 * Runs firmware updates through MainWindow's context-menu handlers and checks what each row shows.
 * Image writes a temporary file, Choose answers the file dialog with it, Steps records a row's
 * Operation texts as they change, and AssertUpdated waits for Done, an empty Progress and the new
 * Version. The tests cover updating connected rows, connecting then updating, an unreachable
 * device, and three inputs that must start nothing.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RALMEDEX.DASLib.Command.SLICE;
using Xunit;

namespace SLICE_FirmwareUpdater.Tests
{
    public class FirmwareTests
    {
        /// <summary>A firmware image whose first line is the version the device then reports.</summary>
        private static string Image(string version)
        {
            // Example: Image("2.1.0") writes firmware-2.1.0.bin in the temp folder holding
            // "2.1.0", a newline and 10000 x characters, 10006 bytes in all; a later call with the
            // same version overwrites it.
            string path = Path.Combine(Path.GetTempPath(), "firmware-" + version + ".bin");
            File.WriteAllText(path, version + "\n" + new string('x', 10000));
            return path;
        }

        private static Action<Form> Choose(string file)
        {
            return dialog =>
            {
                // Only the first TextBox gets the path; any others in the dialog keep their text.
                dialog.Controls.OfType<TextBox>().First().Text = file;
                Ui.Press(dialog, "OK");
            };
        }

        /// <summary>The Operation texts the row shows from now on.</summary>
        private static List<string> Steps(MainWindow window, string serial)
        {
            List<string> steps = new List<string>();
            DataGridView grid = Ui.Grid(window);
            DataGridViewRow row = Ui.Row(window, serial);
            // The handler is never removed, so it records for as long as the grid lives; row.Index
            // is read at each event, and null or empty values are skipped, so clearing the cell
            // adds nothing.
            grid.CellValueChanged += (sender, e) =>
            {
                string operation = row.Cells["Operation"].Value?.ToString();
                if (e.RowIndex == row.Index && grid.Columns[e.ColumnIndex].Name == "Operation" && !string.IsNullOrEmpty(operation))
                    steps.Add(operation);
            };
            return steps;
        }

        private static void AssertUpdated(MainWindow window, string version, params string[] serials)
        {
            // Done is awaited first with a longer limit, Progress must already be empty at that
            // point, and only then is Version polled for the new value.
            Assert.True(Ui.Until(() => serials.All(s => Ui.Cell(window, s, "Operation") == "Done"), 60000), "update not done");
            Assert.All(serials, s => Assert.Equal(string.Empty, Ui.Cell(window, s, "Progress")));
            Assert.True(Ui.Until(() => serials.All(s => Ui.Cell(window, s, "Version") == version)), "version not " + version);
        }

        [Fact]
        public void UpdateFirmware_TwoConnectedRowsOfOneClass_BusyWhileRunning_EndDone()
        {
            // A second SLICE_6, beside the program.
            Process extra = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DeviceStandIn.exe") + " 10.123.0.1 S6-0009 SLICE_6 1.0.0") { UseShellExecute = false });
            // The extra process is killed in finally so it does not outlive the test when an
            // assertion fails.
            try
            {
                Ui.Run(window =>
                {
                    string[] serials = { "S6-0001", "S6-0009" };
                    Ui.Click(window, "OnConnectClick", Ui.Rows(window, "Online", serials));
                    DiscoveredSlice[] rows = Ui.Rows(window, "Connected", serials);
                    // Steps is attached before OnUpdateFirmware runs, so the first step is not
                    // missed; only S6-0001's texts are recorded.
                    List<string> steps = Steps(window, "S6-0001");
                    Ui.Answer(Choose(Image("2.1.0")));
                    Ui.Click(window, "OnUpdateFirmware", rows);

                    // The menu is read right after the click, while the update is still running,
                    // and must offer one disabled item.
                    MenuItem[] menu = Ui.Menu(window, rows.Take(1).ToArray());
                    Assert.Equal(new[] { "One or more items busy" }, menu.Select(m => m.Text));
                    Assert.False(menu[0].Enabled);

                    AssertUpdated(window, "2.1.0", serials);
                    // Rebooting appears twice: once after switching to the bootloader and once
                    // after committing.
                    Assert.Equal(new[] { "Switching to bootloader", "Rebooting", "Updating firmware", "Writing firmware", "Committing firmware", "Rebooting", "Done" }, steps);
                });
            }
            finally
            {
                extra.Kill();
            }
        }

        [Fact]
        public void ConnectUpdateFW_RowNotConnected_ConnectsThenUpdates()
        {
            Ui.Run(window =>
            {
                DiscoveredSlice[] rows = Ui.Rows(window, "Online", "PRO-0003");
                Ui.Answer(Choose(Image("2.2.0")));
                Ui.Click(window, "OnConnectAndUpdate", rows);
                AssertUpdated(window, "2.2.0", "PRO-0003");
                // The row was only Online before, so Connected here shows that the handler
                // connected it as well as updating it.
                Assert.Equal("Connected", Ui.Cell(window, "PRO-0003", "Status"));
            });
        }

        [Fact]
        public void ConnectUpdateFW_DeviceUnreachable_ReportsAndFreesRow()
        {
            Ui.Run(window =>
            {
                DiscoveredSlice[] rows = Ui.Rows(window, "Online", "PRO-0003");
                Ui.WhileStopped(2, () =>
                {
                    List<string> texts = new List<string>();
                    // Two answers are passed: Choose for the file dialog, then Ui.Note to collect
                    // the text of the message that follows.
                    Ui.Answer(Choose(Image("2.3.0")), Ui.Note(texts));
                    Ui.Click(window, "OnConnectAndUpdate", rows);
                    Assert.True(Ui.Until(() => texts.Count > 0), "no error shown");
                    Assert.Contains("not updating [PRO-0003] - connection not available", texts);
                    // The menu showing the connect items again means the row is no longer held
                    // busy after the failure.
                    Assert.Equal(new[] { "Connect", "Connect - Update FW" }, Ui.Menu(window, rows).Select(m => m.Text));
                });
            });
        }

        [Fact]
        public void UpdateFirmware_MixedClassesMissingFileOrCancel_StartNothing()
        {
            Ui.Run(window =>
            {
                DiscoveredSlice[] rows = Ui.Rows(window, "Online", "S6-0001", "S6A-0002");
                DiscoveredSlice[] one = rows.Take(1).ToArray();
                List<string> texts = new List<string>();
                Ui.Answer(Ui.Note(texts));
                // S6-0001 and S6A-0002 have classes SLICE_6 and SLICE_6_AIR, so selecting both
                // must be refused.
                Ui.Click(window, "OnConnectAndUpdate", rows);
                Assert.Contains("Multiple types of devices selected", texts);

                Ui.Answer(Choose(Path.Combine(Path.GetTempPath(), "no-such-firmware.bin")), Ui.Note(texts));
                Ui.Click(window, "OnConnectAndUpdate", one);
                Assert.Contains("Firmware update file not found", texts);

                Ui.Answer(dialog => Ui.Press(dialog, "Cancel"));
                Ui.Click(window, "OnConnectAndUpdate", one);

                // After the three refused attempts no host was added, the menu is unchanged and
                // the Operation cell was never set.
                Assert.Empty(Ui.Factory.SliceDBHostNames);
                Assert.Equal(new[] { "Connect", "Connect - Update FW" }, Ui.Menu(window, rows).Select(m => m.Text));
                Assert.Null(Ui.Cell(window, "S6-0001", "Operation"));
            });
        }
    }
}
