/*
 * Exercises the Tools > Add Ethernet IP... dialog: OK must write the parsed entries to the
 * SliceDBHostNameOrIPAddress setting and to Ui.Factory.SliceDBHostNames and leave the rows
 * Connected, while Cancel must change neither. Saved reads the stored setting back for these
 * comparisons.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using SLICE_FirmwareUpdater.Properties;
using Xunit;

namespace SLICE_FirmwareUpdater.Tests
{
    public class EthernetDevicesTests
    {
        private static void AddEthernetIP(MainWindow window, Action<Form> answer)
        {
            // The answer is registered before the click, so it is in place when the dialog that
            // the click opens appears.
            Ui.Answer(answer);
            ((ToolStripMenuItem)window.MainMenuStrip.Items.Cast<ToolStripMenuItem>().Single(i => i.Text == "Tools")
                .DropDownItems.Cast<ToolStripItem>().Single(i => i.Text == "Add Ethernet IP...")).PerformClick();
        }

        private static string[] Saved()
        {
            // Reload reads the persisted values again instead of the copy held in memory.
            Settings.Default.Reload();
            return Settings.Default.SliceDBHostNameOrIPAddress.Cast<string>().ToArray();
        }

        [Fact]
        public void AddEthernetIP_OK_SavesListAndConnects()
        {
            Ui.Run(window =>
            {
                Ui.Rows(window, "Online", "S6-0001", "S6A-0002");
                try
                {
                    AddEthernetIP(window, dialog =>
                    {
                        dialog.Controls.OfType<TextBox>().Single().Text = "10.123.0.11\r\n \r\n10.123.0.12:50501\r\n";
                        Ui.Press(dialog, "OK");
                    });
                    // The empty line, the line of one space and the trailing newline yield no
                    // entries, and the :50501 suffix is kept as typed, so two entries remain.
                    string[] expected = { "10.123.0.11", "10.123.0.12:50501" };
                    Assert.Equal(expected, Saved());
                    Assert.Equal(expected, Ui.Factory.SliceDBHostNames);
                    Ui.Rows(window, "Connected", "S6-0001", "S6A-0002");
                }
                finally
                {
                    // Clearing and saving in finally leaves the stored list empty for other tests
                    // even when an assertion fails.
                    Settings.Default.SliceDBHostNameOrIPAddress.Clear();
                    Settings.Default.Save();
                }
            });
        }

        [Fact]
        public void AddEthernetIP_Cancel_LeavesSettingAndFactory()
        {
            Ui.Run(window =>
            {
                string[] saved = Saved();
                AddEthernetIP(window, dialog =>
                {
                    dialog.Controls.OfType<TextBox>().Single().Text = "10.123.0.13";
                    Ui.Press(dialog, "Cancel");
                });
                Assert.Equal(saved, Saved());
                Assert.Empty(Ui.Factory.SliceDBHostNames);
            });
        }
    }
}
