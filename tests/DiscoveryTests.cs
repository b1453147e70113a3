/*
 * Checks the rows that discovery puts in MainWindow's grid against the serial, class and address
 * triples in StandIns, along with subnet, version format and last-seen time. It also checks that
 * stopping one device turns only that row Offline.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace SLICE_FirmwareUpdater.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Each entry's order matches the Serial, Class and Ip columns compared in the first test,
        /// and its first element is the serial used to find the row.
        /// </summary>
        private static readonly string[][] StandIns =
        {
            new[] { "S6-0001", "SLICE_6", "10.123.0.11" },
            new[] { "S6A-0002", "SLICE_6_AIR", "10.123.0.12" },
            new[] { "PRO-0003", "SLICE_PRO_DB", "10.123.0.13" }
        };

        [Fact]
        public void Discovery_ListsEachStandInOnline()
        {
            Ui.Run(window =>
            {
                Ui.Rows(window, "Online", StandIns.Select(s => s[0]).ToArray());
                foreach (string[] device in StandIns)
                {
                    Assert.Equal(device, new[] { "Serial", "Class", "Ip" }.Select(c => Ui.Cell(window, device[0], c)));
                    Assert.Equal("255.255.255.0", Ui.Cell(window, device[0], "Subnet"));
                    Assert.Matches(@"^\d+\.\d+\.\d+$", Ui.Cell(window, device[0], "Version"));
                    // ParseExact fails the test unless the cell has exactly this colon-separated
                    // layout; the range check then rejects times more than 10 seconds old or in
                    // the future.
                    DateTime seen = DateTime.ParseExact(Ui.Cell(window, device[0], "LastSeenOnline"), "yyyy:MM:dd HH:mm:ss", CultureInfo.InvariantCulture);
                    Assert.InRange((DateTime.Now - seen).TotalSeconds, 0, 10);
                }
                // A row count equal to StandIns.Length means the grid holds no rows beyond the
                // listed devices.
                Assert.Equal(StandIns.Length, Ui.Grid(window).Rows.Count);
            });
        }

        [Fact]
        public void Discovery_StoppedStandInGoesOffline()
        {
            Ui.Run(window =>
            {
                Ui.Rows(window, "Online", "S6-0001", "S6A-0002", "PRO-0003");
                Ui.WhileStopped(2, () =>
                {
                    // Inside the WhileStopped block only PRO-0003 is expected to turn Offline; the
                    // other two must stay Online.
                    Assert.True(Ui.Until(() => Ui.Cell(window, "PRO-0003", "Status") == "Offline"));
                    Assert.Equal("Online", Ui.Cell(window, "S6-0001", "Status"));
                    Assert.Equal("Online", Ui.Cell(window, "S6A-0002", "Status"));
                });
            });
        }
    }
}
