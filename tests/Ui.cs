/*
 * Helpers that open a MainWindow, pump its messages while polling for a condition, and reach its
 * private members by reflection: the grid found by name, the context menu field, handler methods
 * and the static _factory field. A test runs inside Run, waits with Until or Rows for devices to
 * show a status, and then calls menu handlers through Click. Before that call it queues Answer
 * actions, so that the modal dialogs those handlers open get answered from a timer. WhileStopped
 * suspends a device process with kill -STOP and resumes it with kill -CONT. Tests run one at a
 * time because they share one static factory and those processes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RALMEDEX.DASLib.Command.SLICE;
using RALMEDEX.DASLib.DASFactory;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SLICE_FirmwareUpdater.Tests
{
    /// <summary>
    /// Drives MainWindow as Program creates it, beside the stand-in devices of stubs/run.sh.
    /// </summary>
    internal static class Ui
    {
        public static void Run(Action<MainWindow> job)
        {
            MainWindow window = new MainWindow();
            window.Show();
            try
            {
                job(window);
            }
            finally
            {
                // This runs in finally, so a failing assertion in the job still closes the window.
                window.Close();
            }
        }

        /// <summary>Pumps the window's messages until the condition holds; false after the time-out.</summary>
        public static bool Until(Func<bool> condition, int timeoutMs = 20000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is checked before the clock, so a condition that already holds returns
            // true at once. With the default 20000 ms and 20 ms sleeps, it is checked about 1000
            // times at most.
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > timeoutMs)
                    return false;
                // DoEvents lets the window handle its events and timers, including Answer's timer,
                // while this thread waits.
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        public static DataGridView Grid(MainWindow window)
        {
            // The search covers all nested controls. Single throws unless exactly one control is
            // named dg_DAS_List.
            return (DataGridView)window.Controls.Find("dg_DAS_List", true).Single();
        }

        public static DataGridViewRow Row(MainWindow window, string serial)
        {
            return Grid(window).Rows.Cast<DataGridViewRow>().FirstOrDefault(r => (string)r.Cells["Serial"].Value == serial);
        }

        public static string Cell(MainWindow window, string serial, string column)
        {
            // The ?. operators give null while the row is missing or the cell is empty, so Rows
            // keeps waiting instead of throwing.
            return Row(window, serial)?.Cells[column].Value?.ToString();
        }

        /// <summary>Waits until every serial is listed with the status, and returns their rows' items.</summary>
        public static DiscoveredSlice[] Rows(MainWindow window, string status, params string[] serials)
        {
            Assert.True(Until(() => serials.All(s => Cell(window, s, "Status") == status)), string.Join(", ", serials) + " not " + status);
            return serials.Select(s => (DiscoveredSlice)Row(window, s).DataBoundItem).ToArray();
        }

        /// <summary>Calls a private handler of the window as its context menu does.</summary>
        public static void Click(MainWindow window, string handler, DiscoveredSlice[] rows)
        {
            // If no private instance method has that name, GetMethod returns null and Invoke
            // throws a NullReferenceException.
            typeof(MainWindow).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(window, new object[] { new MenuItem { Tag = rows }, EventArgs.Empty });
        }

        /// <summary>The visible items of the context menu built for the rows.</summary>
        public static MenuItem[] Menu(MainWindow window, DiscoveredSlice[] rows)
        {
            ContextMenu menu = (ContextMenu)typeof(MainWindow).GetField("_contextMenu", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(window);
            // The menu is cleared first, so items from an earlier call are not counted with the
            // new ones.
            menu.MenuItems.Clear();
            // The overload taking DiscoveredSlice[] is chosen by its parameter types.
            typeof(MainWindow).GetMethod("AddContextMenus", BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(DiscoveredSlice[]) }, null)
                .Invoke(window, new object[] { rows });
            return menu.MenuItems.Cast<MenuItem>().Where(item => item.Visible).ToArray();
        }

        /// <summary>Runs the action while the stand-in device at that place in DEVICE_PIDS is stopped.</summary>
        public static void WhileStopped(int device, Action action)
        {
            // DEVICE_PIDS is split on spaces and indexed from zero: "101 102" with device 1 gives
            // 102.
            string pid = Environment.GetEnvironmentVariable("DEVICE_PIDS").Split(' ')[device];
            // A stopped process keeps its sockets open but does not answer them. The resume in
            // finally runs even if the action throws.
            Process.Start("kill", "-STOP " + pid).WaitForExit();
            try
            {
                action();
            }
            finally
            {
                Process.Start("kill", "-CONT " + pid).WaitForExit();
            }
        }

        public static DASFactory Factory
        {
            // The field is static, so it is read with a null target.
            get { return (DASFactory)typeof(MainWindow).GetField("_factory", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null); }
        }

        public static string[] Connected()
        {
            // The serials are sorted, so tests can compare them with a fixed array.
            return Factory.GetDASList().Select(d => d.SerialNumber).OrderBy(s => s).ToArray();
        }

        /// <summary>
        /// Answers the modal dialogs and message boxes that open next, one action each, in order,
        /// from a timer.
        /// </summary>
        public static void Answer(params Action<Form>[] answers)
        {
            Queue<Action<Form>> queue = new Queue<Action<Form>>(answers);
            HashSet<Form> answered = new HashSet<Form>();
            // A Windows Forms timer ticks on the UI thread only while messages are pumped, for
            // example inside a dialog's modal loop or inside Until.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                // The answered set stops a dialog that is still open after its answer from being
                // given the next action.
                Form dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Modal && f.Visible && !answered.Contains(f));
                if (dialog == null)
                    return;
                answered.Add(dialog);
                queue.Dequeue()(dialog);
                // The timer is disposed once every answer is used. If fewer dialogs open than
                // answers were given, it keeps ticking.
                if (queue.Count == 0)
                    timer.Dispose();
            };
            timer.Start();
        }

        public static void Press(Form dialog, string button)
        {
            // Only direct child buttons are searched, and Single throws unless exactly one has
            // that text.
            dialog.Controls.OfType<Button>().Single(b => b.Text == button).PerformClick();
        }

        /// <summary>Closes a message box and keeps its text.</summary>
        public static Action<Form> Note(List<string> texts)
        {
            return box =>
            {
                // GetFields with NonPublic returns private fields of the runtime type itself, not
                // of its base classes. Every such string value is kept, whatever its name, nulls
                // included.
                texts.AddRange(box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(string)).Select(f => (string)f.GetValue(box)));
                box.Close();
            };
        }
    }
}
