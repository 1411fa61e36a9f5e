/*
 * Backs the device-configuration panel of the main window. Configuration templates are saved under
 * ConfigTempFilePath as "DType-FirmwareVersion-name.config", listed into cbbConfig for the
 * connected _Device, loaded back into the controls and deleted. Other handlers tie the time-zone
 * hour and minute combos to a live clock text, and the temperature-unit buttons rewrite the
 * threshold boxes and both temperature alarm lists between Celsius and Fahrenheit. In either log
 * mode, the record interval (h/m/s combos) and the log cycle in days are kept in step through
 * MaxMumberOfRecords. State shared across handlers: _Device, TemperatureUnit, _TimeZone,
 * _TimeZone_Min and the three alarm lists. Most handlers catch and ignore exceptions, so a failed
 * step leaves controls as they were.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TempManage.Utils;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.NetworkInformation;
using TempManage.Model;

namespace TempManage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Fills cbbConfig with the templates that match the connected device, or clears it when
        /// none match. Does nothing when no device is set. If the folder is missing, GetFiles
        /// throws and the catch leaves the combo unchanged.
        /// </summary>
        private void ShowConfigTemp()
        {
            try
            {
                if (_Device == null)
                {
                    return;
                }
                string[] files = Directory.GetFiles(ConfigTempFilePath);
                List<string> configList = new List<string>();
                for (int i = 0; i < files.Length; i++)
                {
                    // Strips the folder, assuming a backslash separator. For a path ending in
                    // "\A-B-Cold.config" the name becomes "A-B-Cold.config", and the next line
                    // cuts it to "A-B-Cold". A file name with no dot makes Substring throw, which
                    // ends the whole listing through the outer catch.
                    string name = files[i].Substring(files[i].LastIndexOf("\\") + 1);
                    name = name.Substring(0, name.LastIndexOf("."));
                    // Matches the "DType-FirmwareVersion-" text anywhere in the name, not only at
                    // its start. This is the same prefix btnConfigTemp_Click writes, so saved
                    // templates reappear for the same device type and firmware.
                    if (name.IndexOf(_Device.DType.ToString() + "-" + _Device.FirmwareVersion.ToString() + "-") != -1)
                    {
                        configList.Add(name);
                    }
                }
                if (configList.Count > 0)
                {
                    cbbConfig.ItemsSource = configList.ToArray();
                    // Preselects the last matching name, in the order GetFiles returned the files.
                    cbbConfig.SelectedIndex = configList.Count - 1;
                }
                else
                {
                    cbbConfig.ItemsSource = null;
                }
            }

            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Parses the hour offset from an item such as "UTC", "+8" or "-5". "UTC" becomes "0" and a
        /// plus sign is removed before conversion. The minute offset is then given the sign of the
        /// hour offset. For example, "-5" with 30 minutes gives _TimeZone -5 and _TimeZone_Min -30,
        /// so the shown time is UTC minus 5 h 30 min.
        /// </summary>
        private void cbbTimeZone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                string timeZoneStr = cbbTimeZone.SelectedValue.ToString();
                if (timeZoneStr == "UTC")
                {
                    timeZoneStr = "0";
                }
                timeZoneStr = timeZoneStr.Replace("+", "");
                _TimeZone = Convert.ToDouble(timeZoneStr);

                // Keeps the minutes on the same side of UTC as the hours. Without this, switching
                // from a positive to a negative zone would add the minutes instead of subtracting
                // them.
                if (_TimeZone >= 0)
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min);
                }
                else
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                }

                txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);


            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Reads the minute offset and signs it like the current hour offset. For example,
        /// _TimeZone +5 with 45 gives +45 minutes, and _TimeZone -3 with 30 gives -30 minutes. It
        /// then refreshes the clock text with UTC plus both offsets.
        /// </summary>
        private void cbbTimeZoneMinute_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                _TimeZone_Min = Convert.ToInt32(cbbTimeZoneMinute.SelectedValue.ToString());
                if (_TimeZone >= 0)
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min);
                }
                else
                {
                    _TimeZone_Min = Math.Abs(_TimeZone_Min) * -1;
                }
                txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Switches the displayed thresholds to Celsius and sets TemperatureUnit to 0. Humidity
        /// values are not touched.
        /// </summary>
        private void rbtTemperatureUnit1_Checked(object sender, RoutedEventArgs e)
        {
            // Returns when already in Celsius, so the values are not converted a second time.
            if (TemperatureUnit == 0) return;
            try
            {
                // Each box is converted in its own try, so a non-numeric or empty box keeps its
                // text while the others still convert. Example: 98.6 becomes (98.6 - 32) / 1.8 =
                // 37, shown as "37".
                try
                {
                    var valueLT = Convert.ToDouble(txtLT.Text);
                    txtLT.Text = (Convert.ToDouble((Math.Round((valueLT - 32) / 1.8, 1)))).ToString();
                }
                catch (Exception)
                {


                }

                try
                {
                    var valueHT = Convert.ToDouble(txtHT.Text);
                    txtHT.Text = (Convert.ToDouble((Math.Round((valueHT - 32) / 1.8, 1)))).ToString();
                }
                catch (Exception)
                {


                }

                labTemperatureCalibration.Content = "[-5,5]℃";
                try
                {
                    var valueLT = Convert.ToDouble(txtExtLT.Text);
                    txtExtLT.Text = (Convert.ToDouble((Math.Round((valueLT - 32) / 1.8, 1)))).ToString();
                }
                catch (Exception)
                {


                }

                try
                {
                    var valueHT = Convert.ToDouble(txtExtHT.Text);
                    txtExtHT.Text = (Convert.ToDouble((Math.Round((valueHT - 32) / 1.8, 1)))).ToString();
                }
                catch (Exception)
                {


                }

                // The range labels come from the device in unit 0. The same range is shown for the
                // internal and the external sensor.
                if (_Device != null)
                {
                    labHT.Content = string.Format("[{0},{1}]℃", _Device.GetTemperatureRange(0)[0], _Device.GetTemperatureRange(0)[1]);
                    labExtHT.Content = string.Format("[{0},{1}]℃", _Device.GetTemperatureRange(0)[0], _Device.GetTemperatureRange(0)[1]);

                }

                // Converts both temperature alarm lists in place, rounded to one decimal, so they
                // stay in the unit the boxes now show.
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    foreach (AlarmSetting a in TemperatureAlarmList)
                    {
                        a.H = Convert.ToDouble((Math.Round((a.H - 32) / 1.8, 1)));
                        a.L = Convert.ToDouble((Math.Round((a.L - 32) / 1.8, 1)));
                    }
                }
                if (TemperatureAlarmList1 != null && TemperatureAlarmList1.Count > 0)
                {
                    foreach (AlarmSetting a in TemperatureAlarmList1)
                    {
                        a.H = Convert.ToDouble((Math.Round((a.H - 32) / 1.8, 1)));
                        a.L = Convert.ToDouble((Math.Round((a.L - 32) / 1.8, 1)));
                    }
                }
            }
            catch (Exception)
            {


            }
            // Set after the try, so the unit flag changes even if a conversion above threw.
            TemperatureUnit = 0;
        }

        /// <summary>
        /// Mirror of the Celsius handler: converts the boxes and both temperature alarm lists to
        /// Fahrenheit, shows the ±9 calibration range and sets TemperatureUnit to 1. Example: 37
        /// becomes 37 × 1.8 + 32 = 98.6.
        /// </summary>
        private void rbtTemperatureUnit2_Checked(object sender, RoutedEventArgs e)
        {
            // Guard against a second conversion when Fahrenheit is already active.
            if (TemperatureUnit == 1) return;
            try
            {
                try
                {
                    var valueLT = Convert.ToDouble(txtLT.Text);
                    txtLT.Text = (Convert.ToDouble((Math.Round(valueLT * 1.8 + 32, 1)))).ToString();

                }
                catch (Exception)
                {


                }
                try
                {
                    var valueHT = Convert.ToDouble(txtHT.Text);
                    txtHT.Text = (Convert.ToDouble((Math.Round(valueHT * 1.8 + 32, 1)))).ToString();

                }
                catch (Exception)
                {


                }

                labTemperatureCalibration.Content = "[-9,9]℉";
                try
                {
                    var valueLT = Convert.ToDouble(txtExtLT.Text);
                    txtExtLT.Text = (Convert.ToDouble((Math.Round(valueLT * 1.8 + 32, 1)))).ToString();

                }
                catch (Exception)
                {


                }

                try
                {
                    var valueHT = Convert.ToDouble(txtExtHT.Text);
                    txtExtHT.Text = (Convert.ToDouble((Math.Round(valueHT * 1.8 + 32, 1)))).ToString();
                }
                catch (Exception)
                {


                }

                if (_Device != null)
                {
                    labHT.Content = string.Format("[{0},{1}]℉", _Device.GetTemperatureRange(1)[0], _Device.GetTemperatureRange(1)[1]);
                    labExtHT.Content = string.Format("[{0},{1}]℉", _Device.GetTemperatureRange(1)[0], _Device.GetTemperatureRange(1)[1]);
                }

                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    foreach (AlarmSetting a in TemperatureAlarmList)
                    {
                        a.H = Convert.ToDouble((Math.Round(a.H * 1.8 + 32, 1)));
                        a.L = Convert.ToDouble((Math.Round(a.L * 1.8 + 32, 1)));
                    }
                }
                if (TemperatureAlarmList1 != null && TemperatureAlarmList1.Count > 0)
                {
                    foreach (AlarmSetting a in TemperatureAlarmList1)
                    {
                        a.H = Convert.ToDouble((Math.Round(a.H * 1.8 + 32, 1)));
                        a.L = Convert.ToDouble((Math.Round(a.L * 1.8 + 32, 1)));
                    }
                }
            }
            catch (Exception)
            {


            }
            TemperatureUnit = 1;
        }


        /// <summary>
        /// Does nothing when the selection changes.
        /// </summary>
        private void cbbTimeFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Greys out the minute and second combos; the second LCD option below enables them again.
        /// </summary>
        private void rbtLCD1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbLCD_m.IsEnabled = false;
                cbbLCD_s.IsEnabled = false;
            }
            catch (Exception)
            {


            }
        }

        private void rbtLCD2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbLCD_m.IsEnabled = true;
                cbbLCD_s.IsEnabled = true;
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Acts only in interval mode (rbtLog1 visible and checked). The log-cycle combo is updated
        /// at once. ShowLogCycle is queued on the dispatcher, so it runs after this event returns
        /// and reads the combo Text values as they are then.
        /// </summary>
        private void cbbInterval_h_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbtLog1.Visibility != Visibility.Visible) return;
            if (rbtLog1.IsChecked.GetValueOrDefault())
            {
                SetLogCycleControlByInterval();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowLogCycle();
                }));
            }
        }
        private void cbbInterval_m_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbtLog1.Visibility != Visibility.Visible) return;
            if (rbtLog1.IsChecked.GetValueOrDefault())
            {
                SetLogCycleControlByInterval();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowLogCycle();
                }));
            }
        }

        private void cbbInterval_s_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbtLog1.Visibility != Visibility.Visible) return;
            if (rbtLog1.IsChecked.GetValueOrDefault())
            {
                SetLogCycleControlByInterval();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowLogCycle();
                }));
            }
        }

        /// <summary>
        /// Acts only in log-cycle mode (rbtLog2 visible and checked). It rewrites the interval
        /// combos from the chosen number of days.
        /// </summary>
        private void cbbLogCycle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (rbtLog2.Visibility != Visibility.Visible) return;
            if (rbtLog2.IsChecked.GetValueOrDefault())
            {
                SetIntervalControlByLogCycle();
            }
        }

        /// <summary>
        /// Enters interval mode. The interval combos become editable, and the cycle combo is
        /// swapped for the read-only txtLogCycle. The interval is first set from the current cycle
        /// selection, then the resulting total duration is shown once the dispatcher gets to it.
        /// </summary>
        private void rbtLog1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbtLog1.Visibility != Visibility.Visible) return;
                layoutInterval.IsEnabled = true;

                cbbLogCycle.IsEnabled = false;
                cbbLogCycle.Visibility = Visibility.Collapsed;

                txtLogCycle.IsEnabled = false;
                txtLogCycle.Visibility = Visibility.Visible;
                SetIntervalControlByLogCycle();
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowLogCycle();
                }));
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Enters log-cycle mode. The cycle combo is snapped to a listed value from the current
        /// interval. The interval is then recomputed from that listed value, so both controls agree
        /// with an item that exists in the combo.
        /// </summary>
        private void rbtLog2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (rbtLog2.Visibility != Visibility.Visible) return;
                layoutInterval.IsEnabled = false;

                cbbLogCycle.IsEnabled = true;
                cbbLogCycle.Visibility = Visibility.Visible;

                txtLogCycle.IsEnabled = false;
                txtLogCycle.Visibility = Visibility.Collapsed;

                SetLogCycleControlByInterval();
                SetIntervalControlByLogCycle();
            }
            catch (Exception)
            {


            }
        }

        #region 日志计算
        /// <summary>
        /// Converts a log cycle in days into a record interval in seconds, rounded up to whole
        /// minutes. Example with MaxMumberOfRecords of 32000 and 30 days: 32000/30 ≈ 1066.7 records
        /// per day, and 1440/1066.7 ≈ 1.35 minutes, rounded up to 2. The method returns 120. A day
        /// of 0 divides by zero in float, giving 1440/∞ = 0, so it returns 0.
        /// </summary>
        private int GetIntervalByLogCycle(int day)
        {
            try
            {
                // 150 days is fixed at 8 minutes (480 seconds) instead of being derived from the
                // record count.
                if (day == 150)
                {
                    return 8 * 60;
                }
                var every_day = (24 * 60 / (((float)MaxMumberOfRecords / ((float)(day)))));
                int GetMinute;
                // Rounds up any fractional minute, so MaxMumberOfRecords samples always span at
                // least the requested number of days.
                if ((float)Math.Floor(every_day) != every_day)
                {
                    GetMinute = (Int32)every_day + 1;
                }
                else
                {
                    GetMinute = (Int32)every_day;
                }
                return GetMinute * 60;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Converts an interval in seconds into whole days of logging capacity, truncated. Example:
        /// 32000 × 120 s = 3,840,000 s, which is 1066 hours, and 1066/24 = 44 days. When the total
        /// is 24 hours or less, or on an exception, it returns 6.
        /// </summary>
        private int GetLogCycleByInterval(long interval)
        {
            try
            {
                // The interval is cast to long so the product of the record count and the interval
                // is formed in 64 bits.
                long spannum = MaxMumberOfRecords * (long)interval;
                int hour = (Int32)(spannum / 60 / 60);
                int second = (Int32)((spannum - hour * 60 * 60) / 60);
                if (hour > 24)
                {
                    return hour / 24;
                }
            }
            catch (Exception)
            {
            }

            return 6;
        }

        /// <summary>
        /// Total interval in seconds from the hour, minute and second combo texts. For example, 1,
        /// 30 and 15 give 5415. It returns 0 when any text is not a whole number.
        /// </summary>
        private int GetIntervalControl()
        {
            try
            {
                return Convert.ToInt32(cbbInterval_h.Text) * 60 * 60 + Convert.ToInt32(cbbInterval_m.Text) * 60 + Convert.ToInt32(cbbInterval_s.Text);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// A day of 0 means "read it from the cycle combo". The h/m/s parts from GetTime are used
        /// directly as SelectedIndex, so each interval combo's item at index n must stand for the
        /// value n.
        /// </summary>
        private void SetIntervalControlByLogCycle(int day = 0)
        {
            try
            {
                if (day == 0)
                {
                    day = GetLogCycleControl();
                }
                int interval = GetIntervalByLogCycle(day);
                cbbInterval_h.SelectedIndex = GetTime(interval)[0];
                cbbInterval_m.SelectedIndex = GetTime(interval)[1];
                cbbInterval_s.SelectedIndex = GetTime(interval)[2];
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Convert.ToInt32 of a null SelectedValue yields 0, which callers treat as "use the
        /// default". Non-numeric values throw and also map to 0.
        /// </summary>
        private int GetLogCycleControl()
        {
            try
            {
                return Convert.ToInt32(cbbLogCycle.SelectedValue);
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>
        /// Chooses the first cycle item at or above the computed days, which assumes the items are
        /// in ascending order. If no item is large enough, it falls back to the last item. An
        /// interval of 0 is read from the combos. If that is also 0, GetLogCycleByInterval returns
        /// 6 and the first item of 6 days or more is chosen.
        /// </summary>
        private void SetLogCycleControlByInterval(long interval = 0)
        {
            try
            {
                if (interval == 0)
                {
                    interval = GetIntervalControl();
                }
                int day = GetLogCycleByInterval(interval);
                bool enable = false;
                for (int i = 0; i < cbbLogCycle.Items.Count; i++)
                {
                    if (Convert.ToInt32(cbbLogCycle.Items[i].ToString()) >= day)
                    {
                        cbbLogCycle.SelectedIndex = i;
                        enable = true;
                        break;
                    }
                }
                if (!enable)
                {
                    cbbLogCycle.SelectedIndex = cbbLogCycle.Items.Count - 1;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Same selection rule as SetLogCycleControlByInterval, but for a number of days given by
        /// the caller. For example, with items 7, 15 and 30, a day of 20 selects 30, and 40 selects
        /// 30 as the last item.
        /// </summary>
        private void SetLogCycleControlByLogCycle(int day)
        {
            try
            {
                bool enable = false;
                for (int i = 0; i < cbbLogCycle.Items.Count; i++)
                {
                    if (Convert.ToInt32(cbbLogCycle.Items[i].ToString()) >= day)
                    {
                        cbbLogCycle.SelectedIndex = i;
                        enable = true;
                        break;
                    }
                }
                if (!enable)
                {
                    cbbLogCycle.SelectedIndex = cbbLogCycle.Items.Count - 1;
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Shows the time MaxMumberOfRecords samples take at the given or current interval,
        /// formatted by GetTimeString2. It shows "--" when the combos give no positive interval.
        /// </summary>
        private void ShowLogCycle(long interval = 0)
        {
            try
            {
                if (interval == 0)
                {
                    interval = GetIntervalControl();
                }
                if (interval > 0)
                {
                    txtLogCycle.Text = GetTimeString2(MaxMumberOfRecords * interval);
                }
                else
                {
                    txtLogCycle.Text = "--";
                }
            }
            catch (Exception)
            {
                return;
            }
        }
        #endregion


        /// <summary>
        /// Delayed-start mode: the absolute start-time combos are disabled and the delay combos
        /// enabled.
        /// </summary>
        private void rbtStartup1_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = false;
                cbbStartTime_mm.IsEnabled = false;
                cbbStartTime_d.IsEnabled = false;
                cbbStartTime_h.IsEnabled = false;
                cbbStartTime_m.IsEnabled = false;
                cbbStartTime_s.IsEnabled = false;

                cbbDelayTime_h.IsEnabled = true;
                cbbDelayTime_m.IsEnabled = true;
                cbbDelayTime_s.IsEnabled = true;
            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// Timed-start mode: the delay is reset to zero and disabled. The start-time combos are
        /// enabled and preset to the local current time.
        /// </summary>
        private void rbtStartup2_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                cbbStartTime_y.IsEnabled = true;
                cbbStartTime_mm.IsEnabled = true;
                cbbStartTime_d.IsEnabled = true;
                cbbStartTime_h.IsEnabled = true;
                cbbStartTime_m.IsEnabled = true;
                cbbStartTime_s.IsEnabled = true;

                cbbDelayTime_h.IsEnabled = false;
                cbbDelayTime_m.IsEnabled = false;
                cbbDelayTime_s.IsEnabled = false;

                cbbDelayTime_h.SelectedIndex = 0;
                cbbDelayTime_m.SelectedIndex = 0;
                cbbDelayTime_s.SelectedIndex = 0;

                // The year index is the year minus 2018, so the year combo must start at 2018 in
                // one-year steps. Month and day are one-based, hence the minus 1. Hour, minute and
                // second map directly to their indexes.
                cbbStartTime_y.SelectedIndex = DateTime.Now.Year - 2018;
                cbbStartTime_mm.SelectedIndex = DateTime.Now.Month - 1;
                cbbStartTime_d.SelectedIndex = DateTime.Now.Day - 1;
                cbbStartTime_h.SelectedIndex = DateTime.Now.Hour;
                cbbStartTime_m.SelectedIndex = DateTime.Now.Minute;
                cbbStartTime_s.SelectedIndex = DateTime.Now.Second;

            }
            catch (Exception)
            {


            }
        }

        /// <summary>
        /// When checked and confirmed, every enabled low or high limit in the temperature and
        /// humidity lists gets alarm type 0 and delay 0. TemperatureAlarmList1 is not changed.
        /// Declining unchecks the box. Unchecking leaves the lists as they are.
        /// </summary>
        private void ccbFullCoverage_Click(object sender, RoutedEventArgs e)
        {
            if (ccbFullCoverage.IsChecked.GetValueOrDefault())
            {
                if (MessageBox.Show(Properties.Resources.l_439, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    if (TemperatureAlarmList != null)
                    {
                        TemperatureAlarmList.ForEach(T =>
                        {
                            if (T.L_Enable)
                            {
                                T.L_AlarmType = 0;
                                T.L_DelayTime = 0;
                            }
                            if (T.H_Enable)
                            {
                                T.H_AlarmType = 0;
                                T.H_DelayTime = 0;
                            }
                        });

                    }
                    if (HumidityAlarmList != null)
                    {
                        HumidityAlarmList.ForEach(T =>
                        {
                            if (T.L_Enable)
                            {
                                T.L_AlarmType = 0;
                                T.L_DelayTime = 0;
                            }
                            if (T.H_Enable)
                            {
                                T.H_AlarmType = 0;
                                T.H_DelayTime = 0;
                            }
                        });

                    }
                }
                else
                {
                    ccbFullCoverage.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// The button stays disabled while the modal dialog is open. The dialog gets the device
        /// type, the unit flag (1 when Fahrenheit is checked) and the current list. Only an OK
        /// result replaces TemperatureAlarmList.
        /// </summary>
        private void btnTempAlarmSetting_Click(object sender, RoutedEventArgs e)
        {
            btnTempAlarmSetting.IsEnabled = false;
            AlarmSettingWindow window = new AlarmSettingWindow(_Device != null ? (DeviceType)_Device.DType : DeviceType.Unknown, "Temperature", rbtTemperatureUnit2.IsChecked.GetValueOrDefault() ? 1 : 0, TemperatureAlarmList);
            if (window.ShowDialog().GetValueOrDefault())
            {
                TemperatureAlarmList = window._AlarmSettingList;
                if (TemperatureAlarmList != null && TemperatureAlarmList.Count > 0)
                {
                    // Only the first alarm entry feeds the summary boxes. A limit that is
                    // disabled, or not above AppGlobal.InvalidateNumber, clears and disables its
                    // box.
                    if (TemperatureAlarmList[0].L_Enable && TemperatureAlarmList[0].L > AppGlobal.InvalidateNumber)
                    {
                        txtLT.Text = TemperatureAlarmList[0].L.ToString();
                        txtLT.IsEnabled = true;
                    }
                    else
                    {
                        txtLT.Text = "";
                        txtLT.IsEnabled = false;
                    }
                    if (TemperatureAlarmList[0].H_Enable && TemperatureAlarmList[0].H > AppGlobal.InvalidateNumber)
                    {
                        txtHT.Text = TemperatureAlarmList[0].H.ToString();
                        txtHT.IsEnabled = true;
                    }
                    else
                    {
                        txtHT.Text = "";
                        txtHT.IsEnabled = false;
                    }
                }
                // Entries edited in the dialog may carry their own type and delay again. If full
                // coverage is on, the user is asked again and the reset is reapplied; declining
                // unchecks the option.
                if (ccbFullCoverage.IsChecked.GetValueOrDefault())
                {
                    if (MessageBox.Show(Properties.Resources.l_437 + ":" + Properties.Resources.l_439, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        if (TemperatureAlarmList != null)
                        {
                            TemperatureAlarmList.ForEach(T =>
                             {
                                 if (T.L_Enable)
                                 {
                                     T.L_AlarmType = 0;
                                     T.L_DelayTime = 0;
                                 }
                                 if (T.H_Enable)
                                 {
                                     T.H_AlarmType = 0;
                                     T.H_DelayTime = 0;
                                 }
                             });

                        }
                        if (HumidityAlarmList != null)
                        {
                            HumidityAlarmList.ForEach(T =>
                            {
                                if (T.L_Enable)
                                {
                                    T.L_AlarmType = 0;
                                    T.L_DelayTime = 0;
                                }
                                if (T.H_Enable)
                                {
                                    T.H_AlarmType = 0;
                                    T.H_DelayTime = 0;
                                }
                            });

                        }
                    }
                    else
                    {
                        ccbFullCoverage.IsChecked = false;
                    }
                }
            }
            btnTempAlarmSetting.IsEnabled = true;
        }

        /// <summary>
        /// Same flow for humidity. The unit argument is always 0, and there is no full-coverage
        /// recheck afterwards.
        /// </summary>
        private void btnHumidityAlarmSetting_Click(object sender, RoutedEventArgs e)
        {
            btnHumidityAlarmSetting.IsEnabled = false;
            AlarmSettingWindow window = new AlarmSettingWindow(_Device != null ? (DeviceType)_Device.DType : DeviceType.Unknown, "Humidity", 0, HumidityAlarmList);
            if (window.ShowDialog().GetValueOrDefault())
            {
                HumidityAlarmList = window._AlarmSettingList;
                if (HumidityAlarmList != null && HumidityAlarmList.Count > 0)
                {
                    if (HumidityAlarmList[0].L_Enable && HumidityAlarmList[0].L > AppGlobal.InvalidateNumber)
                    {
                        txtLH.Text = HumidityAlarmList[0].L.ToString();
                        txtLH.IsEnabled = true;
                    }
                    else
                    {
                        txtLH.Text = "";
                        txtLH.IsEnabled = false;
                    }
                    if (HumidityAlarmList[0].H_Enable && HumidityAlarmList[0].H > AppGlobal.InvalidateNumber)
                    {
                        txtHH.Text = HumidityAlarmList[0].H.ToString();
                        txtHH.IsEnabled = true;
                    }
                    else
                    {
                        txtHH.Text = "";
                        txtHH.IsEnabled = false;
                    }
                }
            }
            btnHumidityAlarmSetting.IsEnabled = true;
        }

        /// <summary>
        /// Same flow for the external sensor. It edits TemperatureAlarmList1 and the Ext boxes,
        /// uses the current temperature unit and has no full-coverage recheck.
        /// </summary>
        private void btnExtTempAlarmSetting_Click(object sender, RoutedEventArgs e)
        {
            btnExtTempAlarmSetting.IsEnabled = false;
            AlarmSettingWindow window = new AlarmSettingWindow(_Device != null ? (DeviceType)_Device.DType : DeviceType.Unknown, "Temperature", rbtTemperatureUnit2.IsChecked.GetValueOrDefault() ? 1 : 0, TemperatureAlarmList1);
            if (window.ShowDialog().GetValueOrDefault())
            {
                TemperatureAlarmList1 = window._AlarmSettingList;
                if (TemperatureAlarmList1 != null && TemperatureAlarmList1.Count > 0)
                {

                    if (TemperatureAlarmList1[0].L_Enable && TemperatureAlarmList1[0].L > AppGlobal.InvalidateNumber)
                    {
                        txtExtLT.Text = TemperatureAlarmList1[0].L.ToString();
                        txtExtLT.IsEnabled = true;
                    }
                    else
                    {
                        txtExtLT.Text = "";
                        txtExtLT.IsEnabled = false;
                    }
                    if (TemperatureAlarmList1[0].H_Enable && TemperatureAlarmList1[0].H > AppGlobal.InvalidateNumber)
                    {
                        txtExtHT.Text = TemperatureAlarmList1[0].H.ToString();
                        txtExtHT.IsEnabled = true;
                    }
                    else
                    {
                        txtExtHT.Text = "";
                        txtExtHT.IsEnabled = false;
                    }

                }
            }
            btnExtTempAlarmSetting.IsEnabled = true;
        }


        /// <summary>
        /// Loads the template named in cbbConfig into the controls. An empty name or a missing file
        /// returns silently, and any read or display error shows the failure message.
        /// </summary>
        private void btnConfigTempOpen_Click(object sender, RoutedEventArgs e)
        {
            btnConfigTempOpen.IsEnabled = false;
            try
            {
                string fileName = cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(fileName))
                {
                    btnConfigTempOpen.IsEnabled = true;
                    return;
                }
                // Plain concatenation, so ConfigTempFilePath must already end with a folder
                // separator.
                string configFilePath = ConfigTempFilePath + fileName + ".config";
                if (!File.Exists(configFilePath))
                {
                    btnConfigTempOpen.IsEnabled = true;
                    return;
                }
                using (StreamReader reader = new StreamReader(configFilePath))
                {
                    DeviceConfig config = (DeviceConfig)ConfigTempXmlConvert.Deserialize(reader);
                    reader.Close();

                    // The template's ID and device clock are replaced by the ID in txtID and the
                    // current local time. Loading a template therefore keeps the ID typed in txtID
                    // and the current clock, not the values stored when it was saved.
                    string id = txtID.Text;
                    config.ID = id;
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                    ShowConfig(config);
                    MessageBox.Show(Properties.Resources.l_170, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception)
            {

                MessageBox.Show(Properties.Resources.l_171, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempOpen.IsEnabled = true;
            }

        }

        /// <summary>
        /// Needs ReadWrite permission. It builds a DeviceConfig from the controls and asks for a
        /// name. It then writes the template for the current device type and firmware, replacing
        /// any file with the same name, and refreshes the list.
        /// </summary>
        private void btnConfigTemp_Click(object sender, RoutedEventArgs e)
        {
            if (!AppServer.AllowPermissions(UserPermissions.ReadWrite))
            {
                MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            btnConfigTemp.IsEnabled = false;
            try
            {
                DeviceConfig config = GetConfig();
                // Needs both a connected device, for the file-name prefix, and a config built from
                // the controls.
                if (_Device == null || config == null)
                {
                    btnConfigTemp.IsEnabled = true;
                    return;
                }
                InputNameWindow window = new InputNameWindow();
                window.Title = Properties.Resources.l_252;
                if (!window.ShowDialog().GetValueOrDefault())
                {
                    btnConfigTemp.IsEnabled = true;
                    return;
                }
                // Names are limited to 1–10 ASCII letters or digits. No separators or dots can
                // enter the path, and ShowConfigTemp's cut at the last dot removes only ".config".
                if (string.IsNullOrEmpty(window.OutputName) || !Regex.IsMatch(window.OutputName, "^[0-9a-zA-Z]{1,10}$"))
                {
                    MessageBox.Show(Properties.Resources.l_253, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnConfigTemp.IsEnabled = true;
                    return;
                }
                if (!Directory.Exists(ConfigTempFilePath))
                {
                    Directory.CreateDirectory(ConfigTempFilePath);
                }
                // Example: name "Cold" gives "<DType>-<FirmwareVersion>-Cold.config". The false
                // argument overwrites an existing file rather than appending.
                using (StreamWriter writer = new StreamWriter(ConfigTempFilePath + _Device.DType.ToString() + "-" + _Device.FirmwareVersion.ToString() + "-" + window.OutputName + ".config", false))
                {
                    ConfigTempXmlConvert.Serialize(writer, config);
                    writer.Close();
                }
                ShowConfigTemp();
                MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_173, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTemp.IsEnabled = true;
            }
        }

        /// <summary>
        /// Needs Delete permission and a Yes to the confirmation that shows the template name. It
        /// deletes the file if it exists and refreshes the list. A file that is already gone still
        /// reports success.
        /// </summary>
        private void btnConfigTempDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!AppServer.AllowPermissions(UserPermissions.Delete))
            {
                MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            btnConfigTempDelete.IsEnabled = false;
            try
            {
                string fileName = cbbConfig.Text.Trim();
                if (string.IsNullOrEmpty(fileName))
                {
                    btnConfigTempDelete.IsEnabled = true;
                    return;
                }
                if (MessageBox.Show(string.Format(Properties.Resources.l_260, fileName), Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    btnConfigTempDelete.IsEnabled = true;
                    return;
                }
                if (string.IsNullOrEmpty(fileName))
                {
                    btnConfigTempDelete.IsEnabled = true;
                    return;
                }
                string configFilePath = ConfigTempFilePath + fileName + ".config";
                if (File.Exists(configFilePath))
                {
                    File.Delete(configFilePath);
                }
                ShowConfigTemp();
                MessageBox.Show(Properties.Resources.l_261, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_262, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnConfigTempDelete.IsEnabled = true;
            }
        }
    }
}
