/*
 * Static event handlers that the updater wires to the device factory, the logger and services.
 * ServiceAllFinished is a shared flag: a device arriving clears it, and a finished refresh or an
 * available service sets it. Logger and service errors are shown to the user in message boxes.
 */
using System;
using System.Windows.Forms;
using RALMEDEX.DASLib.DASFactory;
using RALMEDEX.DASLib.Service;

namespace SLICE_FirmwareUpdater
{
    public static class CallBacks
    {
        /// <summary>
        /// A plain static field that several handlers write without locking.
        /// </summary>
        public static bool ServiceAllFinished = false;

        public static void Factory_DeviceFailed(object sender, DASFactoryEventArgs e)
        {
        }
        public static void Factory_DeviceRemoved(object sender, DASFactoryEventArgs e)
        {
        }
        public static void Factory_DeviceArrived(object sender, DASFactoryEventArgs e)
        {
            ServiceAllFinished = false;
        }
       public static void Factory_RefreshComplete()
       {
            ServiceAllFinished = true;
        }

        public static void LoggerCallback(Exception ex)
        {
            MessageBox.Show("TextLogger object had a problem and invoked its callback:" + Environment.NewLine + ex.Message + Environment.NewLine + ex.StackTrace);
        }
        /// <summary>
        /// A null sender throws, but a sender that is not a ServiceBase is silently ignored, so
        /// only errors from services are shown.
        /// </summary>
        public static void GlobalServiceCallbackError(object sender, string errMsg, Exception ex)
        {
            if (sender == null)
            {
                throw new ArgumentNullException(nameof(sender));
            }
            if (!(sender is ServiceBase service))
            {
                return;
            }
            string message = $"Error in {service.ServiceName()} callback method:{Environment.NewLine}{errMsg}:{Environment.NewLine}{ex.Message}: {ex.StackTrace}";
            string caption = "Service Error in " + service.ServiceName() + "!";
            MessageBox.Show(message, caption);
        }
        public static void GlobalServiceAvailableHandler(object sender, ServiceBase.CallbackData data)
        {
            ServiceAllFinished = true;
        }

    }
}
