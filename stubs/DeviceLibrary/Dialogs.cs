// Stands in for the outside library's dialogs: the firmware file chooser and the list of devices
// reached by host name or IP address.
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace RALMEDEX.Slice.Controls
{
    /// <summary>
    /// Asks for a firmware file, and for a bootloader file unless FirmwareOnly. OK sets
    /// CloseResult to OK and FirmwareFile; Cancel or closing the window leaves CloseResult as the
    /// caller set it.
    /// </summary>
    public class SelectBLAndFW : Form
    {
        public enum Filters
        {
            ALL,
            SLICE2,
            SLICE6,
            SLICE6AIR,
            SLICE6BR,
            SLICE6DB,
            SLICE6TC,
            SLICE15,
            SLICEPRODB,
            TSRAIR
        }

        private readonly TextBox _firmwareFile = new TextBox { Location = new Point(110, 12), Width = 300 };
        private readonly Control[] _bootloaderRow =
        {
            new Label { Text = "Bootloader file", Location = new Point(12, 45), AutoSize = true },
            new TextBox { Location = new Point(110, 42), Width = 300 }
        };
        private bool _firmwareOnly;

        public SelectBLAndFW()
        {
            Button browse = new Button { Text = "Browse...", Location = new Point(420, 10) };
            browse.Click += (sender, e) => Browse();
            Button ok = DialogLayout.Build(this, "Select firmware", new Size(510, 110));
            ok.Click += (sender, e) =>
            {
                CloseResult = DialogResult.OK;
                FirmwareFile = _firmwareFile.Text;
            };
            Controls.Add(new Label { Text = "Firmware file", Location = new Point(12, 15), AutoSize = true });
            Controls.AddRange(new Control[] { _firmwareFile, browse });
            Controls.AddRange(_bootloaderRow);
        }

        public Filters PreferredFilter { get; set; }

        public bool FirmwareOnly
        {
            get { return _firmwareOnly; }
            set
            {
                _firmwareOnly = value;
                foreach (Control control in _bootloaderRow)
                    control.Visible = !value;
            }
        }

        public DialogResult CloseResult { get; set; }

        public string FirmwareFile { get; private set; }

        private void Browse()
        {
            string filter = string.Join("|", ((Filters[])Enum.GetValues(typeof(Filters))).Select(f => f == Filters.ALL
                ? "All files (*.*)|*.*"
                : $"{f} firmware (*.{f.ToString().ToLower()}.bin)|*.{f.ToString().ToLower()}.bin"));
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = filter, FilterIndex = (int)PreferredFilter + 1 })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    _firmwareFile.Text = dialog.FileName;
            }
        }
    }

    /// <summary>
    /// Edits the devices to connect by host name or IP address, one a line, each optionally
    /// followed by ":port".
    /// </summary>
    public class EthernetDevices : Form
    {
        private readonly TextBox _devices = new TextBox
        {
            Multiline = true,
            AcceptsReturn = true,
            ScrollBars = ScrollBars.Vertical,
            Location = new Point(12, 30),
            Size = new Size(476, 150)
        };

        public EthernetDevices()
        {
            DialogLayout.Build(this, "Ethernet devices", new Size(500, 225));
            Controls.Add(new Label { Text = "One host name or IP address a line, optionally with :port", Location = new Point(12, 10), AutoSize = true });
            Controls.Add(_devices);
        }

        /// <summary>The trimmed lines that are not empty.</summary>
        public string[] SliceDevices
        {
            get { return _devices.Lines.Select(line => line.Trim()).Where(line => line.Length > 0).ToArray(); }
            set { _devices.Lines = value; }
        }
    }

    internal static class DialogLayout
    {
        /// <summary>
        /// Makes the form a fixed dialog with OK and Cancel in its lower right corner; returns OK.
        /// </summary>
        internal static Button Build(Form form, string title, Size size)
        {
            form.Text = title;
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = form.MinimizeBox = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.ClientSize = size;
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(size.Width - 170, size.Height - 35) };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(size.Width - 90, size.Height - 35) };
            form.Controls.AddRange(new Control[] { ok, cancel });
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            return ok;
        }
    }
}
