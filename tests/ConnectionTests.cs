/*
 * Drives MainWindow's connect and disconnect handlers and its grid, then checks the row Status
 * cells, the list from Ui.Connected and the host names in Ui.Factory. ConnectFromMenu is the
 * shared setup: it passes the Online rows of the given serials to OnConnectClick and returns those
 * serials looked up again as Connected, so later steps such as disconnecting or menu checks start
 * from connected rows.
 */
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RALMEDEX.DASLib.Command.SLICE;
using RALMEDEX.DASLib.DASFactory;
using Xunit;

namespace SLICE_FirmwareUpdater.Tests
{
    public class ConnectionTests
    {
        /// <summary>
        /// Ui.Rows is called with "Online" before the click and with "Connected" after it, and only
        /// the second result goes back to the caller.
        /// </summary>
        private static DiscoveredSlice[] ConnectFromMenu(MainWindow window, params string[] serials)
        {
            Ui.Click(window, "OnConnectClick", Ui.Rows(window, "Online", serials));
            return Ui.Rows(window, "Connected", serials);
        }

        [Fact]
        public void Connect_FromMenu_BothRowsConnected()
        {
            Ui.Run(window =>
            {
                ConnectFromMenu(window, "S6-0001", "S6A-0002");
                Assert.Equal(new[] { "S6-0001", "S6A-0002" }, Ui.Connected());
                // PRO-0003 is not part of the connect, so its Status must still read Online.
                Assert.Equal("Online", Ui.Cell(window, "PRO-0003", "Status"));
            });
        }

        [Fact]
        public void Connect_ByDoubleClickingRow_NotHeader()
        {
            Ui.Run(window =>
            {
                Ui.Rows(window, "Online", "S6A-0002");
                DataGridView grid = Ui.Grid(window);
                // A column header's double click, as Windows' grid raises it (Mono's raises none).
                typeof(MainWindow).GetMethod("dg_DAS_List_CellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(window, new object[] { grid, new DataGridViewCellEventArgs(0, -1) });
                // After the header double click no host name may have been added; only the row
                // double click below is expected to connect.
                Assert.Empty(Ui.Factory.SliceDBHostNames);
                // DataGridView.OnCellDoubleClick is protected, so reflection raises
                // CellDoubleClick for a real row index, letting the form's own handler react as it
                // would to a user's double click.
                typeof(DataGridView).GetMethod("OnCellDoubleClick", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(grid, new object[] { new DataGridViewCellEventArgs(0, Ui.Row(window, "S6A-0002").Index) });
                Ui.Rows(window, "Connected", "S6A-0002");
                Assert.Equal(new[] { "S6A-0002" }, Ui.Connected());
            });
        }

        [Fact]
        public void Disconnect_RowsBackOnline()
        {
            Ui.Run(window =>
            {
                DiscoveredSlice[] rows = ConnectFromMenu(window, "S6-0001", "PRO-0003");
                Ui.Click(window, "OnDisconnectClick", rows);
                Ui.Rows(window, "Online", "S6-0001", "PRO-0003");
                // The connected list is polled through Ui.Until, while the host names are checked
                // once afterwards.
                Assert.True(Ui.Until(() => Ui.Connected().Length == 0));
                Assert.Empty(Ui.Factory.SliceDBHostNames);
            });
        }

        [Fact]
        public void ContextMenu_OffersItemsByConnection()
        {
            Ui.Run(window =>
            {
                DiscoveredSlice[] rows = Ui.Rows(window, "Online", "S6-0001", "S6A-0002");
                Assert.Equal(new[] { "Connect", "Connect - Update FW" }, Ui.Menu(window, rows).Select(m => m.Text));
                ConnectFromMenu(window, "S6-0001");
                // With S6-0001 connected but S6A-0002 not, the pair still gets the connect items;
                // only the connected row on its own gets Disconnect and Update firmware.
                Assert.Equal(new[] { "Connect", "Connect - Update FW" }, Ui.Menu(window, rows).Select(m => m.Text));
                Assert.Equal(new[] { "Disconnect", "Update firmware" }, Ui.Menu(window, rows.Take(1).ToArray()).Select(m => m.Text));
            });
        }

        [Fact]
        public void Closing_DetachesEveryDevice()
        {
            // The factory is copied out of the lambda so it can still be inspected after Ui.Run
            // returns.
            DASFactory factory = null;
            Ui.Run(window =>
            {
                ConnectFromMenu(window, "S6-0001");
                factory = Ui.Factory;
                Assert.Single(factory.GetDASList());
            });
            // These checks run after Ui.Run, where the single device counted inside must be gone
            // and no host names may remain.
            Assert.Empty(factory.GetDASList());
            Assert.Empty(factory.SliceDBHostNames);
        }
    }
}
