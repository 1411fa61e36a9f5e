/*
 * Handles the main window's device-configuration buttons and its report view, along with small
 * helpers that format times and fill combo boxes. Saving and reading a configuration both disable
 * the two config buttons and pass the request to the _AppServer instance. The buttons are restored
 * here only when the request is cancelled, rejected or throws. ShowReport is the entry point for a
 * report: it stores a generated clone in _Report. The chart, table, info and endorsement methods
 * then read that shared field and pick headers, columns and charts by the report's device type,
 * with IsAlarm supplying each table row's alarm flag.
 */
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Series;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using TempManage.Model;
using TempManage.Properties;
using TempManage.WpfControls.Chart;
using AlarmSetting = TempManage.Model.AlarmSetting;
using CheckBox = System.Windows.Controls.CheckBox;
using DataGrid = System.Windows.Controls.DataGrid;
using Image = System.Windows.Controls.Image;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Sends the configuration shown in the form to the device. Without read-write permission
        /// it shows an error and returns before any button is touched. Both buttons are disabled
        /// while the request runs. They are restored here only on cancel, on a null config or on an
        /// exception; on the success path they stay disabled.
        /// </summary>
        private void btnSaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (!AppServer.AllowPermissions(UserPermissions.ReadWrite))
            {
                MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            // Disabling both buttons first stops a second save, or a read, from being started
            // while this one is in progress.
            btnSaveConfig.IsEnabled = false;
            btnReadConfig.IsEnabled = false;


            try
            {
                // When a report is loaded whose start mode is not 3 and whose stop mode is 6, the
                // user must confirm before the save goes ahead. Answering No restores the buttons
                // and returns.
                if (_Report != null && _Report.StartMode != 3 && _Report.StopMode == 6)
                {
                    if (MessageBox.Show(Properties.Resources.l_460, Properties.Resources.l_146, MessageBoxButton.YesNo,
                            MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        // The save button comes back only when DisableSaveConfig is false, while
                        // the read button always comes back. Every restore path below repeats this
                        // rule.
                        if (!DisableSaveConfig)
                        {
                            btnSaveConfig.IsEnabled = true;
                        }

                        btnReadConfig.IsEnabled = true;

                        return;
                    }
                }

                // A null result from GetConfig means the form values were not accepted; in that
                // case nothing is logged or sent.
                var dc = GetConfig();
                if (dc == null)
                {
                    if (!DisableSaveConfig)
                    {
                        btnSaveConfig.IsEnabled = true;
                    }

                    btnReadConfig.IsEnabled = true;

                    return;
                }

                // The log entry is written before the send, so it records the attempt even if
                // SetDeviceConfig then throws.
                AppServer.InSystemLog(LogType.System, OP.DeviceConfig, string.Format(Properties.Resources.l_401, _Device.ID));

                _AppServer.SetDeviceConfig(dc);
            }
            catch (Exception)
            {
                // Any exception from GetConfig, from logging or from the send ends up here, shows
                // a generic error and restores the buttons.
                MessageBox.Show(Properties.Resources.l_174, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                if (!DisableSaveConfig)
                {
                    btnSaveConfig.IsEnabled = true;
                }

                btnReadConfig.IsEnabled = true;
            }
        }

        /// <summary>
        /// Starts a read of the device configuration. IsOnlyReadConfig is set before
        /// GetDeviceConfig is called, so it is already true while the request runs. It is cleared
        /// again only if the call throws, and the buttons are then restored under the same
        /// DisableSaveConfig rule used when saving.
        /// </summary>
        private void btnReadConfig_Click(object sender, RoutedEventArgs e)
        {
            btnReadConfig.IsEnabled = false;
            btnSaveConfig.IsEnabled = false;


            try
            {
                IsOnlyReadConfig = true;
                SetStatus(Properties.Resources.l_143);
                _AppServer.GetDeviceConfig();
            }
            catch (Exception)
            {
                IsOnlyReadConfig = false;
                MessageBox.Show(Properties.Resources.l_250, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                btnReadConfig.IsEnabled = true;
                if (!DisableSaveConfig)
                {
                    btnSaveConfig.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// After a Yes answer, fills the form with default settings for the current device type.
        /// Nothing is sent to the device: the result only goes to ShowConfig, and the user still
        /// has to save.
        /// </summary>
        private void btnDefaultConfig_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show(Properties.Resources.l_175, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) ==
                MessageBoxResult.No) return;
            var id = txtID.Text; //临时保存现有的ID号
            // The config starts from _Device, and its ID is then replaced with the txtID text so
            // that an ID typed by the user survives the reset.
            var dc = new DeviceConfig(_Device);
            dc.ID = id;
            // Every type starts with one temperature alarm entry. The branches below that assign
            // TemperatureAlarmList[0] depend on that entry existing, and they replace it rather
            // than add a second one.
            dc.TemperatureAlarmList = new List<AlarmSetting>();
            dc.TemperatureAlarmList.Add(new AlarmSetting(true, 2, true, 8, 0, 600, 0, 600));
            if (_Device.DType == DeviceType.TempU03 || //USB温湿度记录器
                _Device.DType == DeviceType.TempU08B || //3线USB壁挂记录器
                _Device.DType == DeviceType.TempU07B || //USB壁挂记录器
                _Device.DType == DeviceType.TempU07TH) //授时无线温湿度记录器
            {
                // These four types also get a single humidity alarm entry. Of the other branches,
                // only the two-probe type assigns HumidityAlarmList.
                dc.HumidityAlarmList = new List<AlarmSetting>();
                dc.HumidityAlarmList.Add(new AlarmSetting(true, 40, true, 80, 0, 600, 0, 600));
                dc.Description = Properties.Resources.l_254;
            }
            else if (_Device.DType == DeviceType.TempU04 || //USB温度探头
                     _Device.DType == DeviceType.TempU08 || //半导体冷链专用记录器
                     _Device.DType == DeviceType.TempU09 || //二线USB记录器
                     _Device.DType == DeviceType.TempU07) //USB外置探头记录器
            {
                dc.Description = Properties.Resources.l_448;
            }
            else if (_Device.DType == DeviceType.TempU02 || //常温USB记录器
                     _Device.DType == DeviceType.TempU05) //常温USB带显示记录器
            {
                // Keeps the same thresholds 2 and 8, but the sixth and eighth constructor
                // arguments become -1000 instead of 600. LCD is set to -1 and both calibrations to
                // AppGlobal.InvalidateNumber. TempU12 below repeats this and also sets LogDay to
                // 60.
                dc.TemperatureAlarmList[0] = new AlarmSetting(true, 2, true, 8, 0, -1000, 0, -1000);
                dc.LCD = -1;
                dc.TemperatureCalibration = AppGlobal.InvalidateNumber;
                dc.HumidityCalibration = AppGlobal.InvalidateNumber;
                dc.Description = Properties.Resources.l_448;
            }
            else if (_Device.DType == DeviceType.TempU02A_N)
            {
                // Same as the branch above, except the sixth and eighth arguments are 0 and LogDay
                // is 365.
                dc.TemperatureAlarmList[0] = new AlarmSetting(true, 2, true, 8, 0, 0, 0, 0);
                dc.LogDay = 365;
                dc.LCD = -1;
                dc.TemperatureCalibration = AppGlobal.InvalidateNumber;
                dc.HumidityCalibration = AppGlobal.InvalidateNumber;
                dc.Description = Properties.Resources.l_448;
            }
            else if (_Device.DType == DeviceType.VELTEVEX801_L40)
            {
                // The two-probe type fills three alarm lists: TemperatureAlarmList,
                // TemperatureAlarmList1 and HumidityAlarmList. All three are built with false for
                // the first and third constructor arguments.
                dc.TemperatureAlarmList[0] = new AlarmSetting(false, 2, false, 8, 0, 0, 0, 0);
                dc.TemperatureAlarmList1 = new List<AlarmSetting>();
                dc.TemperatureAlarmList1.Add(new AlarmSetting(false, 2, false, 8, 0, 600, 0, 600));
                dc.HumidityAlarmList = new List<AlarmSetting>();
                dc.HumidityAlarmList.Add(new AlarmSetting(false, 40, false, 80, 0, 600, 0, 600));
                dc.Description = Properties.Resources.l_254;
            }
            else if (_Device.DType == DeviceType.TempU12)
            {
                dc.TemperatureAlarmList[0] = new AlarmSetting(true, 2, true, 8, 0, -1000, 0, -1000);
                dc.LogDay = 60;
                dc.LCD = -1;
                dc.TemperatureCalibration = AppGlobal.InvalidateNumber;
                dc.HumidityCalibration = AppGlobal.InvalidateNumber;
                dc.Description = Properties.Resources.l_448;
            }
            else
            {
                // Any type not named above keeps the base temperature alarm entry and only sets
                // RepeateStart to 1.
                dc.RepeateStart = 1;
                dc.Description = Properties.Resources.l_448;
            }

            ShowConfig(dc);
            MessageBox.Show(Properties.Resources.l_176, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information,
                MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
        }

        private void cbbConfig_DropDownOpened(object sender, EventArgs e)
        {
            // ShowConfigTemp runs every time the drop-down is opened.
            ShowConfigTemp();
        }

        /// <summary>
        /// Fills a combo box with every year from begin to end inclusive, padded to four digits,
        /// and selects the first item. For example, begin 2020 and end 2022 give "2020", "2021",
        /// "2022". An end equal to begin gives a single item.
        /// </summary>
        private void SetComboBoxYear(ComboBox cbb, int begin, int end)
        {
            var array = new string[end - begin + 1];
            for (var i = 0; i <= end - begin; i++)
            {
                array[i] = (begin + i).ToString().PadLeft(4, '0');
            }

            cbb.ItemsSource = array;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// Lists the months as "01" to "12" and selects the first.
        /// </summary>
        private void SetComboBoxMonth(ComboBox cbb)
        {
            var array = new string[12];
            for (var i = 0; i < 12; i++)
            {
                array[i] = (i + 1).ToString().PadLeft(2, '0');
            }

            cbb.ItemsSource = array;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// Always offers "01" to "31" whatever the month, so this list alone does not rule out day
        /// 31 in a 30-day month.
        /// </summary>
        private void SetComboBoxDay(ComboBox cbb)
        {
            var array = new string[31];
            for (var i = 0; i < 31; i++)
            {
                array[i] = (i + 1).ToString().PadLeft(2, '0');
            }

            cbb.ItemsSource = array;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// Items run from "00" up to max inclusive, so max 59 gives 60 entries. Numbers of three
        /// digits are not cut, so max 100 ends with "100".
        /// </summary>
        private void SetComboBox(ComboBox cbb, int max)
        {
            var array = new string[max + 1];
            for (var i = 0; i <= max; i++)
            {
                array[i] = i.ToString().PadLeft(2, '0');
            }

            cbb.ItemsSource = array;
            cbb.SelectedIndex = 0;
        }

        /// <summary>
        /// Splits a count of seconds into hours, minutes and seconds using integer division. For
        /// example, 3725 gives {1, 2, 5}. Hours are not reduced modulo 24, and a negative input
        /// such as -61 gives {0, -1, -1}.
        /// </summary>
        public int[] GetTime(int t)
        {
            var times = new int[3];
            times[0] = t / 60 / 60;
            times[1] = (t - times[0] * 60 * 60) / 60;
            times[2] = t - times[0] * 60 * 60 - times[1] * 60;
            return times;
        }

        /// <summary>
        /// Formats the result of GetTime as hh:mm:ss: 3725 becomes "01:02:05" and 90000 becomes
        /// "25:00:00". PadLeft only adds digits and never removes them.
        /// </summary>
        public string GetTimeString(int t)
        {
            var times = GetTime(t);
            return times[0].ToString().PadLeft(2, '0') + ":" + times[1].ToString().PadLeft(2, '0') + ":" +
                   times[2].ToString().PadLeft(2, '0');
        }

        /// <summary>
        /// Takes a long count of seconds, splits off whole days and labels each part with a unit
        /// letter. For 90061 the steps give hour 25, minute 1, second 1, then day 1 and hour 1, so
        /// the result is "1D 01H 01M 01S". Under one day the day part is left out, so 3725 gives
        /// "01H 02M 05S".
        /// </summary>
        public string GetTimeString2(long t)
        {
            long hour = (int)(t / 60 / 60);
            var min = (int)((t - hour * 60 * 60) / 60);
            var sec = (int)(t - hour * 60 * 60) - min * 60;
            var day = 0;
            if (hour >= 24)
            {
                day = (int)(hour / 24);
                hour -= (int)(day * 24);
            }

            if (day > 0)
            {
                return day + "D " + hour.ToString().PadLeft(2, '0') + "H " + min.ToString().PadLeft(2, '0') + "M " +
                       sec.ToString().PadLeft(2, '0') + "S";
            }

            return hour.ToString().PadLeft(2, '0') + "H " + min.ToString().PadLeft(2, '0') + "M " +
                   sec.ToString().PadLeft(2, '0') + "S";
        }

        /// <summary>
        /// Entry point for showing a report. A null report disables the report button and clears
        /// _Report, and the charts and grids already on screen are left as they are.
        /// </summary>
        public void ShowReport(Report report)
        {
            try
            {
                if (report == null)
                {
                    btnReport.IsEnabled = false;
                    _Report = null;
                    return;
                }

                btnReport.IsEnabled = true;
                // Works on a clone, so Generate and later changes do not touch the object the
                // caller passed in. Generate runs before the four display methods, which all read
                // _Report.
                _Report = (Report)report.Clone();
                _Report.Generate();
                // Each display method has its own try/catch, so if one fails it shows its own
                // message and the others still run. This outer catch receives errors raised
                // directly here, for example from Clone or Generate.
                ShowReportChart();
                ShowReportTable();
                ShowReportInfo();
                ShowReportEndorsement();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        public void ShowReportChart()
        {
            // Each call puts a new TempRH chart into gdChart after clearing its children, so
            // charts never pile up. The two-probe type also gets a second chart in gdChart1, drawn
            // by CreateChart1, and shows the second tab. Every other type hides gReportItem1 and
            // gdChart1.
            try
            {
                if (_Report == null) return;
                if (_Report.DType == DeviceType.VELTEVEX801_L40)
                {
                    gReportItem.Header = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_073;
                    gReportItem1.Header = "[" + Properties.Resources.l_473 + "]" + Properties.Resources.l_476;
                    gReportItem1.Visibility = Visibility.Visible;
                    var tR1 = new TempRH();
                    tR1.FontStyle = FontStyles.Normal;
                    gdChart.Children.Clear();
                    gdChart.Children.Add(tR1);
                    tR1.CreateChart(_AppServer, _Report);
                    gdChart1.Visibility = Visibility.Visible;
                    var tR2 = new TempRH();
                    tR2.FontStyle = FontStyles.Normal;
                    gdChart1.Children.Clear();
                    gdChart1.Children.Add(tR2);
                    tR2.CreateChart1(_AppServer, _Report);
                }
                else if ((_Report.DType == DeviceType.TempU02 || //常温USB记录器
                          _Report.DType == DeviceType.TempU02A_N ||
                          _Report.DType == DeviceType.TempU04 || //USB温度探头
                          _Report.DType == DeviceType.TempU05 || //常温USB带显示记录器
                          _Report.DType == DeviceType.TempU06L60 || //L60-14
                          _Report.DType == DeviceType.TempU06L80 || //L80-14
                          _Report.DType == DeviceType.TempU06L100 || //L100-14
                          _Report.DType == DeviceType.TempU06L200 || //L200-14
                          _Report.DType == DeviceType.TempU07 || //USB外置探头记录器
                          _Report.DType == DeviceType.TempU07L100 || //L100改
                          _Report.DType == DeviceType.TempU08 || //半导体冷链专用记录器
                          _Report.DType == DeviceType.TempU09 || //二线USB记录器
                          _Report.DType == DeviceType.TempU12)) //归零校准USB记录器
                {
                    // The listed single-temperature types use the l_476 header, which the
                    // two-probe type also uses on its second tab. Any type not listed falls
                    // through to the l_073 header below.
                    gReportItem.Header = Properties.Resources.l_476 ?? "";
                    gReportItem1.Visibility = Visibility.Hidden;
                    var tR1 = new TempRH();
                    tR1.FontStyle = FontStyles.Normal;
                    gdChart.Children.Clear();
                    gdChart.Children.Add(tR1);
                    tR1.CreateChart(_AppServer, _Report);
                    gdChart1.Visibility = Visibility.Hidden;
                }
                else
                {
                    gReportItem.Header = Properties.Resources.l_073 ?? "";
                    gReportItem1.Visibility = Visibility.Hidden;
                    var tR1 = new TempRH();
                    tR1.FontStyle = FontStyles.Normal;
                    gdChart.Children.Clear();
                    gdChart.Children.Add(tR1);
                    tR1.CreateChart(_AppServer, _Report);
                    gdChart1.Visibility = Visibility.Hidden;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        public void ShowReportTable()
        {
            // Fills dgReportData from _Report.Datas and sets column headers and visibility by
            // device type. The humidity and second-temperature columns are hidden first, so each
            // branch only has to show the columns its type uses. The two-probe type shows both,
            // the listed single-temperature types show neither, and all other types show humidity
            // only.
            try
            {
                if (_AppServer == null || _Report == null) return;
                dgReportData_Humidity.Visibility = Visibility.Hidden;
                dgReportData_Temperature1.Visibility = Visibility.Hidden;

                if (_Report.DType == DeviceType.VELTEVEX801_L40)
                {
                    dgReportData_Temperature.Header = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_075;
                    dgReportData_Humidity.Visibility = Visibility.Visible;
                    dgReportData_Humidity.Header = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_076;
                    dgReportData_Temperature1.Visibility = Visibility.Visible;
                    dgReportData_Temperature1.Header = "[" + Properties.Resources.l_473 + "]" + Properties.Resources.l_075;
                }
                else if ((_Report.DType == DeviceType.TempU02 || //常温USB记录器
                          _Report.DType == DeviceType.TempU02A_N ||
                          _Report.DType == DeviceType.TempU04 || //USB温度探头
                          _Report.DType == DeviceType.TempU05 || //常温USB带显示记录器
                          _Report.DType == DeviceType.TempU06L60 || //L60-14
                          _Report.DType == DeviceType.TempU06L80 || //L80-14
                          _Report.DType == DeviceType.TempU06L100 || //L100-14
                          _Report.DType == DeviceType.TempU06L200 || //L200-14
                          _Report.DType == DeviceType.TempU07 || //USB外置探头记录器
                          _Report.DType == DeviceType.TempU07L100 || //L100温探头改
                          _Report.DType == DeviceType.TempU08 || //半导体冷链专用记录器
                          _Report.DType == DeviceType.TempU09 || //二线USB记录器
                          _Report.DType == DeviceType.TempU12)) //归零校准USB记录器
                {
                    dgReportData_Temperature.Header = Properties.Resources.l_075;
                }
                else
                {
                    dgReportData_Temperature.Header = Properties.Resources.l_075;
                    dgReportData_Humidity.Header = Properties.Resources.l_076;
                    dgReportData_Humidity.Visibility = Visibility.Visible;
                }

                var tds = _Report.Datas;
                // The Select is lazy, so the formatting and IsAlarm calls run when the grid
                // enumerates the rows, and again whenever it enumerates them, such as on the
                // Refresh below. Temperature1 is computed even when its column is hidden. The
                // DataType and Alarm columns share the l_177 and l_178 strings. l_177 is used for
                // Mark or MarkAlarm rows and for rows that IsAlarm flags.
                dgReportData.ItemsSource = tds.Select(a =>
                    new {
                        a.ID,
                        Temperature =
                            AppServer.GetShowStringTemperature(a.Temperature, _Report.TemperatureUnit),
                        Humidity = AppServer.GetStringHumidity(a.Humidity),
                        Temperature1 =
                            AppServer.GetShowStringTemperature(a.Temperature1, _Report.TemperatureUnit),
                        CreateTime = _AppServer.GetDateTime(a.CreateTime),
                        DataType = a.DataTypeID == DataType.Mark || a.DataTypeID == DataType.MarkAlarm
                            ? Properties.Resources.l_177
                            : Properties.Resources.l_178,
                        Alarm = IsAlarm(_Report, a) ? Properties.Resources.l_177 : Properties.Resources.l_178
                    });

                dgReportData.Items.Refresh();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        public void ShowReportInfo()
        {
            // Fills the report summary labels and the three blocks of alarm information from
            // _Report. Any exception, including one from a null Datas, is shown by the catch at
            // the end.
            try
            {
                if (_Report == null) return;
                if (AppServer.IsNeutralVersion)
                {
                    labReportDeviceType.Content = _Report.GetDeviceTypeName() ?? "";
                }
                else
                {
                    labReportDeviceType.Content = _Report.GetDeviceTypeName() ?? "";
                }

                labReportDeviceID.Content = _Report.DeviceID;

                try
                {
                    // Splits the version number's text after its first digit, so 123 shows as
                    // "1.23" and a single digit 5 shows as "5.". If the split throws, the plain
                    // text is shown instead.
                    labReportFirmwareVersion.Content = _Report.FirmwareVersion.ToString().Substring(0, 1) + "." +
                                                       _Report.FirmwareVersion.ToString().Substring(1);
                }
                catch (Exception)
                {
                    labReportFirmwareVersion.Content = _Report.FirmwareVersion.ToString();
                }

                // StartDelay is stored in seconds and shown in minutes, so 90 shows as "1.5".
                // LogInterval goes from seconds to a TimeSpan and back again, so the stored
                // seconds are shown unchanged.
                labReportStartDelay.Content =
                    TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes + " " + Properties.Resources.l_041;
                labReportLogInterval.Content =
                    TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " " + Properties.Resources.l_042;
                // Start modes 1, 2 and 3 each have their own text. Any other value, including 0,
                // shows l_151.
                var startmode = Properties.Resources.l_151;
                if (_Report.StartMode == 1)
                {
                    startmode = Properties.Resources.l_152;
                }
                else if (_Report.StartMode == 2)
                {
                    startmode = Properties.Resources.l_433;
                }
                else if (_Report.StartMode == 3)
                {
                    startmode = Properties.Resources.l_471;
                }

                labReportStartMode.Content = startmode;
                // Stop modes 1, 2, 4, 5, 6, 7, 10 and 11 each have their own text. Any other
                // value, such as 3 or 8, shows l_153.
                var stopmode = Properties.Resources.l_153;
                if (_Report.StopMode == 1)
                {
                    stopmode = Properties.Resources.l_154;
                }
                else if (_Report.StopMode == 2)
                {
                    stopmode = Properties.Resources.l_155;
                }
                else if (_Report.StopMode == 4)
                {
                    stopmode = Properties.Resources.l_156;
                }
                else if (_Report.StopMode == 5)
                {
                    stopmode = Properties.Resources.l_434;
                }
                else if (_Report.StopMode == 6)
                {
                    stopmode = Properties.Resources.l_457;
                }
                else if (_Report.StopMode == 7)
                {
                    stopmode = Properties.Resources.l_458;
                }
                else if (_Report.StopMode == 10)
                {
                    stopmode = Properties.Resources.l_435;
                }
                else if (_Report.StopMode == 11)
                {
                    stopmode = Properties.Resources.l_459;
                }

                labReportStopMode.Content = stopmode;
                labReportDescription.Text = _Report.Description;
                // If no record has a temperature above AppGlobal.InvalidateNumber, every time and
                // statistic label shows "--" and the count shows "0". Otherwise the values come
                // from _Report's summary fields.
                if (_Report.Datas.Where(a => a.Temperature > AppGlobal.InvalidateNumber).ToList().Count == 0)
                {
                    labReportBeginTime.Content = "--";
                    labReportEndTime.Content = "--";
                    labReportTotalData.Content = "0";
                    labReportTotalTime.Content = "--";
                    labReportMAX.Content = "--";
                    labReportMIN.Content = "--";
                    labReportAVG.Content = "--";
                    labReportMKT.Content = "--";
                }
                else
                {
                    labReportBeginTime.Content = _AppServer.GetDateTime(_Report.BeginTime);
                    labReportEndTime.Content = _AppServer.GetDateTime(_Report.EndTime);
                    labReportTotalData.Content = _Report.DataCount;
                    // TotalTime is treated as milliseconds.
                    labReportTotalTime.Content =
                        _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)).ToString();
                    labReportMAX.Content = AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Max,
                        _Report.T1_Max, _Report.TemperatureUnit,
                        _Report.H_Max, "/");
                    labReportMIN.Content = AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Min,
                        _Report.T1_Min, _Report.TemperatureUnit,
                        _Report.H_Min, "/");
                    labReportAVG.Content = AppServer.GetShowStringTemperatureHumidity(_Report.DType,
                        _Report.T_Average, _Report.T1_Average, _Report.TemperatureUnit,
                        _Report.H_Average, "/");
                    // MKT has no humidity part, so NaN is passed in the humidity position.
                    labReportMKT.Content = AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.MKT,
                        _Report.MKT1, _Report.TemperatureUnit,
                        double.NaN, "/");
                }

                // All three alarm-info blocks are hidden first, and only the two-probe type makes
                // them visible again.
                layoutReportTempAlarmInt.Visibility = Visibility.Hidden;
                layoutReportRhAlarmInt.Visibility = Visibility.Hidden;
                layoutReportTempAlarmExt.Visibility = Visibility.Hidden;
                if (_Report.DType == DeviceType.VELTEVEX801_L40)
                {
                    layoutReportTempAlarmInt.Visibility = Visibility.Visible;
                    layoutReportRhAlarmInt.Visibility = Visibility.Visible;
                    layoutReportTempAlarmExt.Visibility = Visibility.Visible;
                    labReportTempAlarmInt.Content = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_075;
                    labReportRhAlarmInt.Content = "[" + Properties.Resources.l_472 + "]" + Properties.Resources.l_076;
                    labReportTempAlarmExt.Content = "[" + Properties.Resources.l_473 + "]" + Properties.Resources.l_075;
                }
                else
                {
                    labReportTempAlarmInt.Content = Properties.Resources.l_075 ?? "";
                    labReportRhAlarmInt.Content = Properties.Resources.l_076 ?? "";
                }

                // There are four temperature alarm rows. Label names are built by string
                // concatenation from left to right, so "labReportAlarm" + 0 + 1 gives
                // "labReportAlarm01", and rows 0 to 3 use names 01 to 33. Each label is cleared
                // before it is filled, so a report with fewer entries leaves no text from the
                // previous report. A label that is not found is skipped.
                for (var i = 0; i < 4; i++)
                {
                    var labType = this.GetControlObject<Label>("labReportAlarm" + i + 1);
                    if (labType != null)
                    {
                        labType.Content = "";
                    }

                    var labMin = this.GetControlObject<Label>("labReportAlarm" + i + 2);
                    if (labMin != null)
                    {
                        labMin.Content = "";
                    }

                    var labMax = this.GetControlObject<Label>("labReportAlarm" + i + 3);
                    if (labMax != null)
                    {
                        labMax.Content = "";
                    }

                    // An entry is shown only if it exists and has at least 8 items, even though
                    // only items 0, 1 and 2 are displayed. The min label gets item 2 and the max
                    // label gets item 1.
                    if (_Report.TempAlarmInfo == null || _Report.TempAlarmInfo.Length <= i) continue;
                    var tai = _Report.TempAlarmInfo[i];
                    if (tai == null || tai.Length < 8) continue;
                    if (labType != null)
                    {
                        labType.Content = tai[0];
                    }

                    if (labMin != null)
                    {
                        labMin.Content = tai[2];
                    }

                    if (labMax != null)
                    {
                        labMax.Content = tai[1];
                    }
                }

                for (var i = 0; i < 4; i++)
                {
                    // Humidity rows use ids 4 to 7, which gives label names 41 to 73, and are
                    // filled from RhAlarmInfo under the same rules.
                    var id = i + 4;
                    var labType = this.GetControlObject<Label>("labReportAlarm" + id + 1);
                    if (labType != null)
                    {
                        labType.Content = "";
                    }

                    var labMin = this.GetControlObject<Label>("labReportAlarm" + id + 2);
                    if (labMin != null)
                    {
                        labMin.Content = "";
                    }

                    var labMax = this.GetControlObject<Label>("labReportAlarm" + id + 3);
                    if (labMax != null)
                    {
                        labMax.Content = "";
                    }

                    if (_Report.RhAlarmInfo == null || _Report.RhAlarmInfo.Length <= i) continue;
                    var tai = _Report.RhAlarmInfo[i];
                    if (tai == null || tai.Length < 8) continue;
                    if (labType != null)
                    {
                        labType.Content = tai[0];
                    }

                    if (labMin != null)
                    {
                        labMin.Content = tai[2];
                    }

                    if (labMax != null)
                    {
                        labMax.Content = tai[1];
                    }
                }

                for (var i = 0; i < 4; i++)
                {
                    // Second-temperature rows use ids 8 to 11, so the names run from 81 to 113 (id
                    // 10 gives "labReportAlarm101"). They are filled from Temp1AlarmInfo.
                    var id = i + 8;
                    var labType = this.GetControlObject<Label>("labReportAlarm" + id + 1);
                    if (labType != null)
                    {
                        labType.Content = "";
                    }

                    var labMin = this.GetControlObject<Label>("labReportAlarm" + id + 2);
                    if (labMin != null)
                    {
                        labMin.Content = "";
                    }

                    var labMax = this.GetControlObject<Label>("labReportAlarm" + id + 3);
                    if (labMax != null)
                    {
                        labMax.Content = "";
                    }

                    if (_Report.Temp1AlarmInfo == null || _Report.Temp1AlarmInfo.Length <= i) continue;
                    var tai = _Report.Temp1AlarmInfo[i];
                    if (tai == null || tai.Length < 8) continue;
                    if (labType != null)
                    {
                        labType.Content = tai[0];
                    }

                    if (labMin != null)
                    {
                        labMin.Content = tai[2];
                    }

                    if (labMax != null)
                    {
                        labMax.Content = tai[1];
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error,
                    MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        public void ShowReportEndorsement()
        {
            try
            {
                // Lists the current report's endorsements in dgReportEndorsement, asking for page
                // 1 with up to 1000 rows and an empty string as the filter argument. Any exception
                // is swallowed and the grid is left as it was.
                if (_Report == null) return;

                var totalCount = 0;
                var reportEndorsements = AppServer._FdaDbService.GetReportEndorsements(1, 1000,
                    _Report.ID, "", out totalCount);

                // The projection is lazy, and each name column calls GetUser separately, so the
                // lookup can run up to four times per row. A user that GetUser does not return
                // gets empty names.
                var shows = reportEndorsements.Select(a => new
                {
                    a.ID,
                    a.EndorsementName,
                    UserName = GetUser(a.UserID) != null ? GetUser(a.UserID).UserName : "",
                    FullName = GetUser(a.UserID) != null ? GetUser(a.UserID).FullName : "",
                    CreateTime = _AppServer.GetDateTime(a.CreateTime)
                });

                dgReportEndorsement.ItemsSource = shows;
                dgReportEndorsement.Items.Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reports whether a data row falls outside the report's limits; a null report or row gives
        /// false. A reading is checked only if it is above AppGlobal.InvalidateNumber, so invalid
        /// readings never count as alarms. The comparisons are strict: with HT at 8, a temperature
        /// of 8.0 is not an alarm but 8.1 is. Only Temperature and Humidity are compared.
        /// </summary>
        public bool IsAlarm(Report report, TerminalData data)
        {
            if (report == null || data == null) return false;
            if (data.Temperature > AppGlobal.InvalidateNumber)
            {
                if (data.Temperature > report.HT) return true;
                if (data.Temperature < report.LT) return true;
            }

            if (data.Humidity > AppGlobal.InvalidateNumber)
            {
                if (data.Humidity > report.HH) return true;
                if (data.Humidity < report.LH) return true;
            }

            return false;
        }
    }
}
