/*
 * Opens MainWindow outside Ui.Run and checks its title and the lines its log file gets on start
 * and on close.
 */
using System.IO;
using Xunit;

namespace SLICE_FirmwareUpdater.Tests
{
    public class StartTests
    {
        private static string ReadLog(string path)
        {
            // The sharing flags let the file be read while the program still holds it open for
            // writing.
            using (StreamReader reader = new StreamReader(new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)))
                return reader.ReadToEnd();
        }

        [Fact]
        public void Start_OpensWithVersionedTitle_LogsStartAndExit()
        {
            string log = Path.Combine("Logs", "SLICE_FirmwareUpdater.log");
            // The old log is removed so the assertions see only lines from this run.
            if (File.Exists(log))
                File.Delete(log);
            MainWindow window = new MainWindow();
            window.Show();
            Assert.Equal("Firmware Updater [ 1.00.0000 ]", window.Text);
            Assert.StartsWith("Application: SLICE_FirmwareUpdater [1.00.0000]", ReadLog(log));
            Assert.Contains("Program started", ReadLog(log));
            Assert.DoesNotContain("Program exiting", ReadLog(log));
            window.Close();
            Assert.Contains("Program exiting", ReadLog(log));
        }
    }
}
