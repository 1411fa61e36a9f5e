using System;
using System.Management;
using TempManage.Utils;

namespace TempManage.Services
{
    /// <summary>
    /// Watches WMI for USB devices being plugged in (__InstanceCreationEvent) or pulled out
    /// (__InstanceDeletionEvent) of a USB controller (Win32_USBControllerDevice).
    /// Where WMI is missing the watcher stays off and the caller's polling has to do.
    /// </summary>
    public class USBWatcherService
    {
        private ManagementEventWatcher _InsertWatcher;

        private ManagementEventWatcher _RemoveWatcher;

        /// <summary>
        /// Starts the watchers; within is how often WMI polls for the events. False if WMI is not there.
        /// </summary>
        public bool AddUSBEventWatcher(EventArrivedEventHandler usbInsertHandler, EventArrivedEventHandler usbRemoveHandler, TimeSpan within)
        {
            try
            {
                ManagementScope scope = new ManagementScope("root\\CIMV2");
                scope.Options.EnablePrivileges = true;

                if (usbInsertHandler != null)
                {
                    WqlEventQuery insertQuery = new WqlEventQuery("__InstanceCreationEvent", within, "TargetInstance ISA 'Win32_USBControllerDevice'");
                    _InsertWatcher = new ManagementEventWatcher(scope, insertQuery);
                    _InsertWatcher.EventArrived += usbInsertHandler;
                    _InsertWatcher.Start();
                }

                if (usbRemoveHandler != null)
                {
                    WqlEventQuery removeQuery = new WqlEventQuery("__InstanceDeletionEvent", within, "TargetInstance ISA 'Win32_USBControllerDevice'");
                    _RemoveWatcher = new ManagementEventWatcher(scope, removeQuery);
                    _RemoveWatcher.EventArrived += usbRemoveHandler;
                    _RemoveWatcher.Start();
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " AddUSBEventWatcher => " + ex.Message);
                RemoveUSBEventWatcher();
                return false;
            }
        }

        /// <summary>
        /// Stops and releases the watchers.
        /// </summary>
        public void RemoveUSBEventWatcher()
        {
            _InsertWatcher = Stop(_InsertWatcher);
            _RemoveWatcher = Stop(_RemoveWatcher);
        }

        private static ManagementEventWatcher Stop(ManagementEventWatcher watcher)
        {
            if (watcher != null)
            {
                try
                {
                    watcher.Stop();
                    watcher.Dispose();
                }
                catch (Exception)
                {
                }
            }
            return null;
        }
    }
}
