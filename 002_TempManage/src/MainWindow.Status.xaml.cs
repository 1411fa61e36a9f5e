/*
 * Handles the disconnect button, the status-bar message and the device statistics panel of the
 * main window, all working through the shared _AppServer. A disconnect asks for confirmation only
 * while the server reports read/write activity, then stops and restarts the server, keeping the
 * button disabled until that is done. SetStatus may be called from any thread because it marshals
 * the label update onto the UI dispatcher. ShowStatistical fills every statistics control from a
 * Report, or resets them all to placeholders when given null, and remembers the shown report in
 * _LastDevcieInfo.
 */
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using System;
using System.Data.SQLite;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using TempManage.Model;
using TZONE.USBLibrary;

namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 断开事件 private void btnDisConnection_Click(object sender, RoutedEventArgs e)
        /// <summary>
        /// 断开连接
        /// </summary>
        private void btnDisConnection_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first so a second click cannot start another disconnect while this one is
            // running; the finally block turns it back on whatever the outcome.
            btnDisConnection.IsEnabled = false;
            try
            {
                // 询问是否确定断开连接
                if (_AppServer.IsReadWrite)
                {
                    // Confirmation is asked only when the server is in the middle of a read or
                    // write; otherwise the disconnect goes ahead without a prompt.
                    MessageBoxResult result = MessageBox.Show(TempManage.Properties.Resources.l_266, TempManage.Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                    if (result == MessageBoxResult.No)
                    {
                        // Answering No leaves the connection as it is; the return still passes
                        // through finally, which enables the button again.
                        btnDisConnection.IsEnabled = true;
                        return;
                    }
                }
                // The device is removed, the server disposed and then started again, in this
                // order, so the same _AppServer instance is reused after a disconnect.
                _AppServer.RemoveDevice(false);
                _AppServer.Dispose();
                _AppServer.Start();
            }
            catch (Exception)
            {
                // Any exception from the three calls above ends in an error box with the
                // ServiceNotification option instead of being raised to WPF.
                MessageBox.Show(TempManage.Properties.Resources.l_267, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnDisConnection.IsEnabled = true;
            }
        }

        #endregion

        /// <summary>
        /// 设置状态提示语
        /// </summary>
        /// <param name="statusMsg"></param>
        public void SetStatus(string statusMsg)
        {
            // A null or empty message is ignored, so the previous text and LastStatusTime stay as
            // they were.
            if (string.IsNullOrEmpty(statusMsg))
                return;
            // BeginInvoke queues the update on the UI thread and returns at once, so the label can
            // change after SetStatus has already returned.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                labStatus.Content = statusMsg;
                // Set together with the label on the UI thread, so it records when the message was
                // actually shown.
                LastStatusTime = DateTime.Now;
            }));
        }

        /// <summary>
        /// With a report every label is filled from its fields; with null every label is reset. Any
        /// exception is shown in a message box rather than thrown.
        /// </summary>
        public void ShowStatistical(Report report)
        {
            try
            {
                if (report != null)
                {
                    labDeviceBeginTime.Content = _AppServer.GetDateTime(report.BeginTime);
                    labDeviceEndTime.Content = _AppServer.GetDateTime(report.EndTime);
                    labDeviceTotalData.Content = report.DataCount;
                    // TotalTime is in milliseconds, while StartDelay and LogInterval below are in
                    // seconds, hence FromMilliseconds here and FromSeconds there.
                    labDeviceTotalTime.Content = _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(report.TotalTime)).ToString();
                    // Max, min and average pass the temperature, second-temperature and humidity
                    // values with "/" as separator; for MKT the humidity is Double.NaN, since the
                    // report has no humidity MKT.
                    labDeviceMAX.Content = AppServer.GetShowStringTemperatureHumidity(report.DType, report.T_Max, report.T1_Max, report.TemperatureUnit, report.H_Max, "/");
                    labDeviceMIN.Content = AppServer.GetShowStringTemperatureHumidity(report.DType, report.T_Min, report.T1_Min, report.TemperatureUnit, report.H_Min, "/");
                    labDeviceAVGT.Content = AppServer.GetShowStringTemperatureHumidity(report.DType, report.T_Average, report.T1_Average, report.TemperatureUnit, report.H_Average, "/");
                    labDeviceMKT.Content = AppServer.GetShowStringTemperatureHumidity(report.DType, report.MKT, report.MKT1, report.TemperatureUnit, Double.NaN, "/");
                    labDeviceStartDelay.Content = _AppServer.GetTimeSpan(TimeSpan.FromSeconds(report.StartDelay)).ToString();
                    labDeviceLogInterval.Content = _AppServer.GetTimeSpan(TimeSpan.FromSeconds(report.LogInterval)).ToString();
                    // This default text stays for any StartMode other than 1, 2 or 3, including 0.
                    string startModeStr = TempManage.Properties.Resources.l_151;

                    if (report.StartMode == 1)
                    {
                        startModeStr = TempManage.Properties.Resources.l_152;
                    }
                    else if (report.StartMode == 2)
                    {
                        startModeStr = TempManage.Properties.Resources.l_433;
                    } else if (report.StartMode == 3)
                    {
                        startModeStr = TempManage.Properties.Resources.l_471;
                    }
                    labDeviceStartMode.Text = startModeStr;
                    // This default text stays for any StopMode not listed below, e.g. 0, 3, 8, 9
                    // or anything above 11.
                    string stopModeStr = TempManage.Properties.Resources.l_153;
                    if (report.StopMode == 1)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_154;
                    }
                    else if (report.StopMode == 2)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_155;
                    }
                    else if (report.StopMode == 4)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_156;
                    }
                    else if (report.StopMode == 5)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_434;
                    }
                    else if (report.StopMode == 6)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_457;
                    }
                    else if (report.StopMode == 7)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_458;
                    }
                    else if (report.StopMode == 10)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_435;
                    } else if (report.StopMode == 11)
                    {
                        stopModeStr = TempManage.Properties.Resources.l_459;
                    }
                    labDeviceStopMode.Text = stopModeStr;
                    labDeviceDescription.Text = report.Description;
                    // The report that is shown is kept so other code can tell which device data
                    // the panel currently displays; it is cleared to null with the placeholders.
                    _LastDevcieInfo = report;
                }
                else
                {
                    labDeviceBeginTime.Content = "--";
                    labDeviceEndTime.Content = "--";
                    // The data count is reset to the number 0, while the other labels get "--" and
                    // the description an empty string.
                    labDeviceTotalData.Content = 0;
                    labDeviceTotalTime.Content = "--";
                    labDeviceMAX.Content = "--";
                    labDeviceMIN.Content = "--";
                    labDeviceAVGT.Content = "--";
                    labDeviceMKT.Content = "--";
                    labDeviceStartDelay.Content = "--";
                    labDeviceLogInterval.Content = "--";
                    labDeviceStartMode.Text = "--";
                    labDeviceStopMode.Text = "--";
                    labDeviceDescription.Text = "";
                    _LastDevcieInfo = null;
                }
                
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
    }
}
