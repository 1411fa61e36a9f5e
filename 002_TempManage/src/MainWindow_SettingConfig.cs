/*
 * Reads the device-settings form of the main window and checks each visible and enabled field
 * against limits. The limits depend on the connected logger's DeviceType, the selected temperature
 * unit and, for some types, the firmware version. GetConfig works in two phases: first it runs the
 * checks, and each failed check shows a warning, usually moves focus to the field at fault and
 * returns null; only after every check passes does it build a DeviceConfig from _Device and the
 * form. Along the way it writes the entered alarm limits and alarm delay into the window's
 * TemperatureAlarmList, HumidityAlarmList and TemperatureAlarmList1, before they are added to the
 * config. Any exception from parsing ends in one generic error box and a null result, so callers
 * only need to test for null.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using TempManage.Model;
using TempManage.Properties;
using TempManage.Utils;
using System.Text.RegularExpressions;

namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Returns a filled DeviceConfig, or null when a value is out of range or the user declines
        /// a start time in the past. Durations are typed into separate hour, minute and second
        /// boxes and combined into seconds. Fields whose panel is hidden or whose box is disabled
        /// are skipped by the checks and later stored as sentinels, -1 or
        /// AppGlobal.InvalidateNumber. _Device must be set before the call, since the interval,
        /// delay, temperature and description limits all depend on its DType and, for TempU03 and
        /// TempU04, on its FirmwareVersion.
        /// </summary>
        private DeviceConfig GetConfig()
        {
            try
            {
                // Logging interval in seconds, from hours × 3600 + minutes × 60 + seconds.
                // Example: 1 h, 30 min, 15 s gives 3600 + 1800 + 15 = 5415 s. No box is limited to
                // 0–59 here, so 0 h 90 min 0 s also yields 5400 s and is judged only by the total.
                int interval = Convert.ToInt32(cbbInterval_h.Text) * 60 * 60 + Convert.ToInt32(cbbInterval_m.Text) * 60 + Convert.ToInt32(cbbInterval_s.Text);
                // Delay before logging in seconds, built the same way. Every branch below accepts
                // 0 as the lower bound; only the upper bound changes with the device type.
                int delayTime = Convert.ToInt32(cbbDelayTime_h.Text) * 60 * 60 + Convert.ToInt32(cbbDelayTime_m.Text) * 60 + Convert.ToInt32(cbbDelayTime_s.Text);

                // Interval and delay bounds are chosen in an if/else-if chain on the device type,
                // so only the first matching branch applies. TempU03 and TempU04 with firmware at
                // or below their thresholds (500 and 400) match none of the typed branches and
                // fall into the final else, with its tighter 18-hour interval limit.
                if (_Device.DType == DeviceType.TempU07B)
                {
                    // Interval range 10 s to 356400 s; 356400 = 99 × 3600, so the upper bound is
                    // 99:00:00.
                    if (interval < 10 || interval > 356400)
                    {
                        // The allowed range is built into the message with GetTimeString, so the
                        // user sees the bounds as time spans rather than raw seconds. Every range
                        // warning in this method follows the same pattern.
                        MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        // Focus goes to the hour box of the rejected duration, where the user is
                        // most likely to start retyping.
                        cbbInterval_h.Focus();
                        return null;
                    }
                    // Delay up to 259200 s, which is 72 × 3600, i.e. three days.
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU07L100)
                {
                    // TempU07L100 caps the interval at 259200 s (72:00:00), lower than the 356400
                    // s used by most other typed branches.
                    if (interval < 10 || interval > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(259200) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbInterval_h.Focus();
                        return null;
                    }
                    // Delay limit for this type is 65535 s, which GetTimeString shows as 18:12:15
                    // (18 × 3600 + 12 × 60 + 15).
                    if (delayTime < 0 || delayTime > 65535)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(65535) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion > 500)
                {
                    if (rbtLog1.IsChecked == true)
                    {
                        if (interval < 10 || interval > 356400)
                        {
                            MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                    }
                    // The delay is checked whatever logging mode is selected, since it is stored
                    // unchanged in both modes.
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion > 400)
                {
                    if (rbtLog1.IsChecked == true)
                    {
                        if (interval < 10 || interval > 356400)
                        {
                            MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                    }
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU07)
                {
                    if (rbtLog1.IsChecked == true)
                    {
                        if (interval < 10 || interval > 356400)
                        {
                            MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                    }
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU07TH)
                {
                    if (rbtLog1.IsChecked == true)
                    {
                        if (interval < 10 || interval > 356400)
                        {
                            MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                    }
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU02A_N)
                {
                    if (interval < 10 || interval > 356400)
                    {
                        MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbInterval_h.Focus();
                        return null;
                    }
                    // GetLogCycleControl supplies the selected log cycle as a count that is
                    // multiplied by 86400 s, one day per unit. A result of 0 or less skips both
                    // cycle checks.
                    int logCycleControl = GetLogCycleControl();
                    if (logCycleControl > 0)
                    {
                        // The cycle length in seconds must be an exact multiple of the interval.
                        // Example: a 2-day cycle is 172800 s; a 600 s interval divides it and
                        // passes, while 7000 s leaves a remainder of 4800 and is rejected with
                        // l_469. The interval is at least 10 here, so the modulo never divides by
                        // zero.
                        if (logCycleControl * 86400 % interval != 0)
                        {
                            MessageBox.Show(Properties.Resources.l_469, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                        else if (logCycleControl * (86400 / interval) > MaxMumberOfRecords)
                        {
                            MessageBox.Show(Properties.Resources.l_470, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                    }

                    // The delay is checked only after the interval and cycle checks, with the same
                    // 72-hour bound as the other newer types.
                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else if (_Device.DType == DeviceType.TempU12)
                {
                    if (interval < 10 || interval > 356400)
                    {
                        MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(356400) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbInterval_h.Focus();
                        return null;
                    }
                    int logCycleControl = GetLogCycleControl();
                    if (logCycleControl > 0)
                    {
                        if (logCycleControl * 86400 % interval != 0)
                        {
                            MessageBox.Show(Properties.Resources.l_469, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                        else if (logCycleControl * (86400 / interval) > MaxMumberOfRecords)
                        {
                            MessageBox.Show(Properties.Resources.l_470, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            cbbInterval_h.Focus();
                            return null;
                        }
                    }

                    if (delayTime < 0 || delayTime > 259200)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(259200) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }
                else
                {
                    // Every other type, including older-firmware TempU03 and TempU04, uses 10 s to
                    // 64800 s, which is 18:00:00.
                    if (interval < 10 || interval > 64800)
                    {
                        MessageBox.Show(Properties.Resources.l_160 + " [00:00:10 - " + GetTimeString(64800) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbInterval_h.Focus();
                        return null;
                    }
                    // Delay limit 15240 s, which is 4 × 3600 + 14 × 60, shown as 04:14:00.
                    if (delayTime < 0 || delayTime > 15240)
                    {
                        MessageBox.Show(Properties.Resources.l_161 + " [00:00:00 - " + GetTimeString(15240) + "] " + Properties.Resources.l_162, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbDelayTime_h.Focus();
                        return null;
                    }
                }

                //启动时间
                string startTimeString = cbbStartTime_y.Text.Trim() + "/" + cbbStartTime_mm.Text.Trim() + "/" + cbbStartTime_d.Text.Trim() + " " + cbbStartTime_h.Text.Trim() + ":" + cbbStartTime_m.Text.Trim() + ":" + cbbStartTime_s.Text.Trim();
                // The start time string is built as year/month/day hour:minute:second from six
                // trimmed boxes. It is parsed only when rbtStartup2 is checked; otherwise it is
                // never parsed, and StartTime becomes -1 further down.
                if (rbtStartup2.IsChecked == true)
                {
                    // A nested try gives a specific message (l_164) and focus on the year box for
                    // a date that cannot be parsed, instead of the generic message from the outer
                    // catch.
                    try
                    {
                        // Convert.ToDateTime parses with the current culture; subtracting the
                        // local clock tells whether the chosen start already lies in the past.
                        TimeSpan span = Convert.ToDateTime(startTimeString) - DateTime.Now;
                        // A start time in the past is not rejected outright. The user is asked a
                        // yes/no question; only a No answer returns null, and Yes continues with
                        // the past time.
                        if (span.TotalSeconds < 0 && MessageBox.Show(Properties.Resources.l_163, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                        {
                            return null;
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(Properties.Resources.l_164, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbStartTime_y.Focus();
                        return null;
                    }
                }

                //LCD显示延时设置
                int lcdTime = Convert.ToInt32(cbbLCD_m.Text) * 60 + Convert.ToInt32(cbbLCD_s.Text);
                // LCD time in seconds from minutes and seconds, e.g. 2 min 5 s = 125 s. It is
                // checked only when rbtLCD2 is selected, with an allowed range of 10 to 240 s
                // (00:04:00); with the other option, any value passes because LCD is stored as 0.
                if (rbtLCD2.IsChecked == true)
                {
                    if (lcdTime < 10 || lcdTime > 240)
                    {
                        MessageBox.Show(Properties.Resources.l_165 + " [00:00:10 - " + GetTimeString(240) + "] !", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }

                //蜂鸣器设置
                int buzzerTime = Convert.ToInt32(cbbBuzzer_m.Text) * 60 + Convert.ToInt32(cbbBuzzer_s.Text);
                // A buzzer time of 0 skips the check entirely. Any other value must lie between 10
                // s and 1800 s (00:30:00), so 5 s is rejected while 0 s passes.
                if (buzzerTime > 0)
                {
                    if (buzzerTime < 10 || buzzerTime > 1800)
                    {
                        MessageBox.Show(Properties.Resources.l_475 + " [00:00:10 - " + GetTimeString(1800) + "] !", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }

                //报警温度上下限
                if (layoutTempAlarmSetting.Visibility == Visibility.Visible && txtLT.IsEnabled && txtHT.IsEnabled)
                {
                    // Temperature limits are checked only when the alarm panel is visible and both
                    // boxes are enabled. An empty box shows no message; it only receives focus and
                    // the method returns null.
                    if (txtLT.Text == "")
                    {
                        txtLT.Focus();
                        return null;
                    }
                    if (txtHT.Text == "")
                    {
                        txtHT.Focus();
                        return null;
                    }
                    // Types in this list get model-specific ranges, and then the check against the
                    // second alarm entry below. Any type not listed falls to the generic range in
                    // the else branch.
                    if (_Device.DType == DeviceType.TempU06L60
                        || _Device.DType == DeviceType.TempU06L80
                        || _Device.DType == DeviceType.TempU06L100
                        || _Device.DType == DeviceType.TempU06L200
                        || _Device.DType == DeviceType.TempU08
                        || _Device.DType == DeviceType.TempU08B
                        || _Device.DType == DeviceType.TempU07B
                        || _Device.DType == DeviceType.TempU07L100
                        || _Device.DType == DeviceType.TempU09
                        || _Device.DType == DeviceType.TempU03
                        || _Device.DType == DeviceType.TempU04
                        || _Device.DType == DeviceType.TempU07
                        || _Device.DType == DeviceType.TempU07TH
                        || _Device.DType == DeviceType.TempU02A_N
                        || _Device.DType == DeviceType.TempU02
                        || _Device.DType == DeviceType.TempU05
                        || _Device.DType == DeviceType.VELTEVEX801_L40
                        || _Device.DType == DeviceType.TempU12)
                    {
                        // rbtTemperatureUnit1 selects the Celsius ranges. Any other state,
                        // including neither button checked, uses the Fahrenheit block, whose
                        // bounds are the same limits converted by F = C × 9/5 + 32.
                        if (rbtTemperatureUnit1.IsChecked == true)
                        {
                            if (_Device.DType == DeviceType.TempU06L60)
                            {
                                // Each range test requires both limits to lie inside the model's
                                // range and the low limit to be strictly below the high one, so
                                // equal limits such as 20 and 20 are rejected. TempU06L60 allows
                                // -60 to 160 ℃.
                                if (!(Convert.ToDouble(txtLT.Text) >= -60 && Convert.ToDouble(txtLT.Text) <= 160 && Convert.ToDouble(txtHT.Text) >= -60 && Convert.ToDouble(txtHT.Text) <= 160 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-60-160]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // TempU06L80 allows -80 to 80 ℃.
                            if (_Device.DType == DeviceType.TempU06L80)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -80 && Convert.ToDouble(txtLT.Text) <= 80 && Convert.ToDouble(txtHT.Text) >= -80 && Convert.ToDouble(txtHT.Text) <= 80 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-80-80]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // TempU06L100 allows -100 to 80 ℃.
                            if (_Device.DType == DeviceType.TempU06L100)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -100 && Convert.ToDouble(txtLT.Text) <= 80 && Convert.ToDouble(txtHT.Text) >= -100 && Convert.ToDouble(txtHT.Text) <= 80 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-100-80]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // TempU06L200 allows -200 to 80 ℃.
                            if (_Device.DType == DeviceType.TempU06L200)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -200 && Convert.ToDouble(txtLT.Text) <= 80 && Convert.ToDouble(txtHT.Text) >= -200 && Convert.ToDouble(txtHT.Text) <= 80 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-200-80]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // TempU08 and TempU08B share the -30 to 70 ℃ range, which most of the
                            // remaining models also use.
                            if (_Device.DType == DeviceType.TempU08 || _Device.DType == DeviceType.TempU08B)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // TempU07B allows -40 to 85 ℃.
                            if (_Device.DType == DeviceType.TempU07B)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -40 && Convert.ToDouble(txtLT.Text) <= 85 && Convert.ToDouble(txtHT.Text) >= -40 && Convert.ToDouble(txtHT.Text) <= 85 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-40-85]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // TempU07L100 allows -100 to 100 ℃.
                            if (_Device.DType == DeviceType.TempU07L100)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -100 && Convert.ToDouble(txtLT.Text) <= 100 && Convert.ToDouble(txtHT.Text) >= -100 && Convert.ToDouble(txtHT.Text) <= 100 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-100-100]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU02 || _Device.DType == DeviceType.TempU05)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // These four types are matched here without any firmware condition,
                            // unlike the interval branches above, so old and new firmware share
                            // the -30 to 70 ℃ range.
                            if (_Device.DType == DeviceType.TempU03 || _Device.DType == DeviceType.TempU04 || _Device.DType == DeviceType.TempU07 || _Device.DType == DeviceType.TempU07TH)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU09)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU02A_N)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.VELTEVEX801_L40)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU12)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }
                        }
                        else
                        {
                            // Fahrenheit bounds for TempU06L60: -60 ℃ × 9/5 + 32 = -76 ℉ and 160 ℃
                            // × 9/5 + 32 = 320 ℉.
                            if (_Device.DType == DeviceType.TempU06L60)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -76 && Convert.ToDouble(txtLT.Text) <= 320 && Convert.ToDouble(txtHT.Text) >= -76 && Convert.ToDouble(txtHT.Text) <= 320 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-76-320]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // -80 ℃ converts to -112 ℉ and 80 ℃ to 176 ℉.
                            if (_Device.DType == DeviceType.TempU06L80)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -112 && Convert.ToDouble(txtLT.Text) <= 176 && Convert.ToDouble(txtHT.Text) >= -112 && Convert.ToDouble(txtHT.Text) <= 176 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-112-176]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // -100 ℃ converts to -148 ℉; the upper bound stays 176 ℉ (80 ℃).
                            if (_Device.DType == DeviceType.TempU06L100)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -148 && Convert.ToDouble(txtLT.Text) <= 176 && Convert.ToDouble(txtHT.Text) >= -148 && Convert.ToDouble(txtHT.Text) <= 176 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-148-176]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // -200 ℃ converts to -328 ℉ (-360 + 32).
                            if (_Device.DType == DeviceType.TempU06L200)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -328 && Convert.ToDouble(txtLT.Text) <= 176 && Convert.ToDouble(txtHT.Text) >= -328 && Convert.ToDouble(txtHT.Text) <= 176 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-328-176]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // -30 ℃ converts to -22 ℉ and 70 ℃ to 158 ℉; this pair repeats for
                            // every model that uses -30 to 70 ℃.
                            if (_Device.DType == DeviceType.TempU08 || _Device.DType == DeviceType.TempU08B)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // -40 is the same value in both scales; 85 ℃ converts to 185 ℉.
                            if (_Device.DType == DeviceType.TempU07B)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -40 && Convert.ToDouble(txtLT.Text) <= 185 && Convert.ToDouble(txtHT.Text) >= -40 && Convert.ToDouble(txtHT.Text) <= 185 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-40-185]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            // -100 ℃ converts to -148 ℉ and 100 ℃ to 212 ℉.
                            if (_Device.DType == DeviceType.TempU07L100)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -148 && Convert.ToDouble(txtLT.Text) <= 212 && Convert.ToDouble(txtHT.Text) >= -148 && Convert.ToDouble(txtHT.Text) <= 212 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-148-212]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU02 || _Device.DType == DeviceType.TempU05)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU03 || _Device.DType == DeviceType.TempU04 || _Device.DType == DeviceType.TempU07 || _Device.DType == DeviceType.TempU07TH)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU09)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU02A_N)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.VELTEVEX801_L40)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }

                            if (_Device.DType == DeviceType.TempU12)
                            {
                                if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                                {
                                    MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    txtLT.Focus();
                                    return null;
                                }
                            }
                        }

                        // When the window holds a second temperature alarm entry, the entered
                        // limits must lie inside that entry's enabled limits with at least 0.5
                        // degree to spare. Only index 1 is compared; further entries are not
                        // checked here.
                        if (this.TemperatureAlarmList != null && this.TemperatureAlarmList.Count > 1)
                        {
                            AlarmSetting alarmSetting = this.TemperatureAlarmList[1];
                            if (alarmSetting.L_Enable)
                            {
                                // The low limit must be above the second entry's L by 0.5 or more.
                                // Example: with L = -10, an entry of -9.6 is rejected (gap 0.4),
                                // while -9.5 passes because a gap of exactly 0.5 is not below 0.5.
                                if (Convert.ToDouble(txtLT.Text) <= Convert.ToDouble(alarmSetting.L) || Math.Abs(Convert.ToDouble(txtLT.Text) - alarmSetting.L) < 0.5)
                                {
                                    MessageBox.Show(Properties.Resources.l_444, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return null;
                                }
                            }

                            // The high limit must be below the second entry's H by 0.5 or more.
                            // Example: with H = 8, 7.6 is rejected and 7.5 passes.
                            if (alarmSetting.H_Enable)
                            {
                                if (Convert.ToDouble(txtHT.Text) >= Convert.ToDouble(alarmSetting.H) || Math.Abs(Convert.ToDouble(txtHT.Text) - alarmSetting.H) < 0.5)
                                {
                                    MessageBox.Show(Properties.Resources.l_445, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    return null;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Types outside the list share one range regardless of model: -30 to 60 ℃,
                        // or in Fahrenheit -22 to 140 ℉ (60 ℃ × 9/5 + 32 = 140).
                        if (rbtTemperatureUnit1.IsChecked == true)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 60 && Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 60 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-30-60]℃！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                txtLT.Focus();
                                return null;
                            }
                        }
                        else
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 140 && Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 140 && Convert.ToDouble(txtLT.Text) < Convert.ToDouble(txtHT.Text)))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-22-140]℉！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                txtLT.Focus();
                                return null;
                            }
                        }
                    }
                }

                //报警湿度上下限
                if (layoutHumidityAlarmSetting.Visibility == Visibility.Visible && txtLH.IsEnabled && txtHH.IsEnabled)
                {
                    // Humidity limits follow the same visible-and-enabled rule as the temperature
                    // limits, and an empty box again only receives focus without a message.
                    if (txtLH.Text == "")
                    {
                        txtLH.Focus();
                        return null;
                    }
                    if (txtHH.Text == "")
                    {
                        txtHH.Focus();
                        return null;
                    }
                    // Both humidity limits must lie in 0–100 % with the low limit strictly below
                    // the high one, so 40 and 40 fail.
                    if (!(Convert.ToDouble(txtLH.Text) >= 0 && Convert.ToDouble(txtLH.Text) <= 100 && Convert.ToDouble(txtHH.Text) >= 0 && Convert.ToDouble(txtHH.Text) <= 100 && Convert.ToDouble(txtLH.Text) < Convert.ToDouble(txtHH.Text)))
                    {
                        MessageBox.Show(Properties.Resources.l_158 + " [0-100]%！", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        txtLH.Focus();
                        return null;
                    }
                }

                //报警延时
                int alarmDelayTime = -1;
                // alarmDelayTime stays -1 when the delay panel is hidden; further down, -1 means
                // the alarm lists keep their own delay values.
                if (layoutAlarmDelayTime.Visibility == Visibility.Visible)
                {
                    alarmDelayTime = Convert.ToInt32(cbbAlarmDelayTime_h.Text) * 60 * 60 + Convert.ToInt32(cbbAlarmDelayTime_m.Text) * 60 + Convert.ToInt32(cbbAlarmDelayTime_s.Text);
                    // Range 0 to 57600 s, which is 16 × 3600, i.e. up to 16:00:00.
                    if (alarmDelayTime < 0 || alarmDelayTime > 57600)
                    {
                        MessageBox.Show(Properties.Resources.l_159 + " [00:00:00 - " + GetTimeString(57600) + "] " + Properties.Resources.l_042, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        cbbAlarmDelayTime_h.Focus();
                        return null;
                    }
                }

                //温度校准值
                double temperatureCal = AppGlobal.InvalidateNumber;
                // A calibration offset is read only when its box is enabled; otherwise
                // AppGlobal.InvalidateNumber is what reaches the DeviceConfig.
                if (txtTemperatureCalibration.IsEnabled)
                {
                    temperatureCal = Convert.ToDouble(txtTemperatureCalibration.Text);
                    if (rbtTemperatureUnit1.IsChecked == true)
                    {
                        // ±5 ℃ in Celsius. The Fahrenheit bound of ±9 ℉ is the same span, because
                        // an offset scales by 9/5 without the +32 (5 × 9/5 = 9).
                        if (temperatureCal < -5 || temperatureCal > 5)
                        {
                            MessageBox.Show(Properties.Resources.l_166 + " [-5-5]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                    }
                    else
                    {
                        if (temperatureCal < -9 || temperatureCal > 9)
                        {
                            MessageBox.Show(Properties.Resources.l_166 + " [-9-9]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                    }
                }

                //湿度校准值
                double humidityCal = AppGlobal.InvalidateNumber;
                if (txtHumidityCalibration.IsEnabled)
                {
                    humidityCal = Convert.ToDouble(txtHumidityCalibration.Text);
                    // The humidity offset is limited to ±20, in the same % unit as the humidity
                    // limits.
                    if (humidityCal < -20 || humidityCal > 20)
                    {
                        MessageBox.Show(Properties.Resources.l_167 + " [-20-20]%!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return null;
                    }
                }

                //PDF报告密码
                if (layoutPdfPassword.Visibility == Visibility.Visible)
                {
                    // A blank password is allowed. Otherwise the trimmed text must be exactly six
                    // characters matching \d, which in .NET regex also matches non-ASCII decimal
                    // digits.
                    string pdfPassword = txtPdfPassword.Password.Trim();
                    if (!string.IsNullOrWhiteSpace(pdfPassword))
                    {
                        if (!Regex.IsMatch(pdfPassword, @"^\d{6}$"))
                        {
                            MessageBox.Show(Properties.Resources.l_467, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            return null;
                        }
                    }
                }

                //描述
                int descriptionMax = 0;
                // The description limit depends on the UI language and a device group. zh-CN
                // allows 55, 60 or 27 characters for the three groups below; other languages allow
                // 110, 120 or 55 for the same groups.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    // First group: the TempU06 variants, TempU08, TempU08B, TempU07B and TempU09.
                    if(_Device.DType == DeviceType.TempU06L60 || _Device.DType == DeviceType.TempU06L80 || _Device.DType == DeviceType.TempU06L100 || _Device.DType == DeviceType.TempU06L200 || _Device.DType == DeviceType.TempU08 || _Device.DType == DeviceType.TempU08B || _Device.DType == DeviceType.TempU07B || _Device.DType == DeviceType.TempU09)
                    {
                        descriptionMax = 55;
                    }
                    else if(_Device.DType == DeviceType.TempU07L100 || _Device.DType == DeviceType.TempU07 || _Device.DType == DeviceType.TempU07TH
                        || (_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion > 500)
                        || (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion > 400)
                        || _Device.DType == DeviceType.TempU02A_N
                        || _Device.DType == DeviceType.VELTEVEX801_L40)
                    {
                        descriptionMax = 60;
                    }
                    else
                    {
                        descriptionMax = 27;
                    }
                }
                else
                {
                    if (_Device.DType == DeviceType.TempU06L60 || _Device.DType == DeviceType.TempU06L80 || _Device.DType == DeviceType.TempU06L100 || _Device.DType == DeviceType.TempU06L200 || _Device.DType == DeviceType.TempU08 || _Device.DType == DeviceType.TempU08B || _Device.DType == DeviceType.TempU07B || _Device.DType == DeviceType.TempU09)
                    {
                        descriptionMax = 110;
                    }
                    else if (_Device.DType == DeviceType.TempU07L100 || _Device.DType == DeviceType.TempU07 || _Device.DType == DeviceType.TempU07TH
                        || (_Device.DType == DeviceType.TempU03 && _Device.FirmwareVersion > 500)
                        || (_Device.DType == DeviceType.TempU04 && _Device.FirmwareVersion > 400)
                        || _Device.DType == DeviceType.TempU02A_N
                        || _Device.DType == DeviceType.VELTEVEX801_L40)
                    {
                        descriptionMax = 120;
                    }
                    else
                    {
                        descriptionMax = 55;
                    }
                }
                // Length is counted in .NET chars (UTF-16 code units) on the trimmed text, so
                // leading and trailing spaces do not count. The limit is passed to l_168 as its
                // format argument.
                if (txtDescription.Text.Trim().Length > descriptionMax)
                {
                    MessageBox.Show(string.Format(Properties.Resources.l_168, descriptionMax), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                    return null;
                }

                // The checks are complete; from here the method builds the DeviceConfig, starting
                // from _Device, and fills it from the form. An exception in this part still ends
                // in the outer catch and a null result.
                DeviceConfig deviceConfig = new DeviceConfig(_Device);

                // The unit is stored as 1 when rbtTemperatureUnit2 is checked and 0 otherwise.
                deviceConfig.TemperatureUnit = rbtTemperatureUnit2.IsChecked == true ? 1 : 0;

                double temperatureAlarmH = AppGlobal.InvalidateNumber, temperatureAlarmL = AppGlobal.InvalidateNumber;
                // When the panel is hidden, the config's TemperatureAlarmList stays as the
                // DeviceConfig constructor left it. When it is visible, a disabled limit box is
                // stored as AppGlobal.InvalidateNumber instead of being read.
                if (layoutTempAlarmSetting.Visibility == Visibility.Visible)
                {
                    temperatureAlarmH = txtHT.IsEnabled ? Convert.ToDouble(txtHT.Text) : AppGlobal.InvalidateNumber;
                    temperatureAlarmL = txtLT.IsEnabled ? Convert.ToDouble(txtLT.Text) : AppGlobal.InvalidateNumber;
                    // Entry 0 of the window's own list receives the entered limits, so the
                    // window's list also holds them after the call returns.
                    if(this.TemperatureAlarmList.Count > 0)
                    {
                        this.TemperatureAlarmList[0].H = temperatureAlarmH;
                        this.TemperatureAlarmList[0].L = temperatureAlarmL;
                    }
                    // A visible delay panel sets the same delay on both the high and low alarm of
                    // entry 0; with -1, entry 0 keeps its previous delays.
                    if(alarmDelayTime > -1)
                    {
                        this.TemperatureAlarmList[0].H_DelayTime = alarmDelayTime;
                        this.TemperatureAlarmList[0].L_DelayTime = alarmDelayTime;
                    }
                    // The config gets a new list, and each entry of the window's list is added
                    // through Clone.
                    deviceConfig.TemperatureAlarmList = new List<AlarmSetting>();
                    foreach (AlarmSetting a in this.TemperatureAlarmList)
                    {
                        deviceConfig.TemperatureAlarmList.Add((AlarmSetting)a.Clone());
                    }
                }

                double humidityAlarmH = AppGlobal.InvalidateNumber, humidityAlarmL = AppGlobal.InvalidateNumber;
                if (layoutHumidityAlarmSetting.Visibility == Visibility.Visible)
                {
                    // Humidity limits go through the same steps: disabled boxes become
                    // AppGlobal.InvalidateNumber, entry 0 of HumidityAlarmList takes the limits
                    // and, if set, the alarm delay.
                    humidityAlarmH = txtHH.IsEnabled ? Convert.ToDouble(txtHH.Text) : AppGlobal.InvalidateNumber;
                    humidityAlarmL = txtLH.IsEnabled ? Convert.ToDouble(txtLH.Text) : AppGlobal.InvalidateNumber;
                    if(this.HumidityAlarmList.Count > 0)
                    {
                        this.HumidityAlarmList[0].H = humidityAlarmH;
                        this.HumidityAlarmList[0].L = humidityAlarmL;
                    }
                    if (alarmDelayTime > -1)
                    {
                        this.HumidityAlarmList[0].H_DelayTime = alarmDelayTime;
                        this.HumidityAlarmList[0].L_DelayTime = alarmDelayTime;
                    }
                    deviceConfig.HumidityAlarmList = new List<AlarmSetting>();
                    foreach (AlarmSetting a in this.HumidityAlarmList)
                    {
                        deviceConfig.HumidityAlarmList.Add(a);
                    }
                }

                double extTempAlarmH = AppGlobal.InvalidateNumber, extTempAlarmL = AppGlobal.InvalidateNumber;
                // The second temperature channel follows the same pattern with
                // layoutExtTempAlarmSetting, txtExtHT, txtExtLT and TemperatureAlarmList1, cloning
                // each entry into the config's TemperatureAlarmList1.
                if (layoutExtTempAlarmSetting.Visibility == Visibility.Visible)
                {
                    extTempAlarmH = txtExtHT.IsEnabled ? Convert.ToDouble(txtExtHT.Text) : AppGlobal.InvalidateNumber;
                    extTempAlarmL = txtExtLT.IsEnabled ? Convert.ToDouble(txtExtLT.Text) : AppGlobal.InvalidateNumber;
                    if(this.TemperatureAlarmList1.Count > 0)
                    {
                        this.TemperatureAlarmList1[0].H = extTempAlarmH;
                        this.TemperatureAlarmList1[0].L = extTempAlarmL;
                    }
                    if (alarmDelayTime > -1)
                    {
                        this.TemperatureAlarmList1[0].H_DelayTime = alarmDelayTime;
                        this.TemperatureAlarmList1[0].L_DelayTime = alarmDelayTime;
                    }
                    deviceConfig.TemperatureAlarmList1 = new List<AlarmSetting>();
                    foreach (AlarmSetting a in this.TemperatureAlarmList1)
                    {
                        deviceConfig.TemperatureAlarmList1.Add((AlarmSetting)a.Clone());
                    }
                }

                // Interval and LogDay start as the entered interval and 0; the log-cycle selection
                // below may change either of them.
                deviceConfig.Interval = interval;
                deviceConfig.LogDay = 0;
                if (_Device.DType == DeviceType.TempU02A_N || _Device.DType == DeviceType.TempU12)
                {
                    // For TempU02A_N and TempU12 the last item of cbbLogCycle leaves LogDay at 0.
                    // Any other item stores its SelectedValue, while the entered interval is kept.
                    if (cbbLogCycle.SelectedIndex != cbbLogCycle.Items.Count - 1)
                    {
                        deviceConfig.LogDay = Convert.ToInt32(this.cbbLogCycle.SelectedValue);                        
                    }
                }
                else
                {
                    // Other types switch to cycle mode with rbtLog2. LogDay comes from the combo
                    // box, and GetIntervalByLogCycle computes the interval from it, replacing the
                    // value typed by the user.
                    if (rbtLog2.IsChecked == true)
                    {
                        deviceConfig.LogDay = Convert.ToInt32(cbbLogCycle.SelectedValue);
                        deviceConfig.Interval = GetIntervalByLogCycle(deviceConfig.LogDay);
                    }
                }
                
                deviceConfig.DelayTime = delayTime;
                // Timezone[0] holds the hour offset: "UTC" gives 0, "+8" gives 8 once the plus
                // sign is removed, and "-5" gives -5. Timezone[1] is filled a few lines below with
                // the minutes from cbbTimeZoneMinute.
                deviceConfig.Timezone = new int[2];
                if (cbbTimeZone.Text == "UTC") deviceConfig.Timezone[0] = 0;
                else deviceConfig.Timezone[0] = Convert.ToInt32(cbbTimeZone.Text.Replace("+", ""));

                // DST is always written as 0.
                deviceConfig.DST = 0;
                // IsButtonStop is set to true only when the check box is explicitly unchecked; a
                // checked or indeterminate box leaves the value set by the constructor.
                if (ccbButtonStop.IsChecked == false) deviceConfig.IsButtonStop = true;//记录中止、启动键                
                // The PDF language comes from the application's SysLanguage setting. The password
                // is stored trimmed even when its panel is hidden.
                deviceConfig.PDFLanguage = _AppServer.AppSetting.SysLanguage;
                deviceConfig.PDFPassword = txtPdfPassword.Password.Trim();

                // The device clock is taken from UtcNow shifted by the window's _TimeZone hours
                // and _TimeZone_Min minutes, not from the time zone boxes read above, and is
                // converted by DateTimeUtil.GetTimestamp.
                deviceConfig.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min));
                deviceConfig.Timezone[1] = Convert.ToInt32(cbbTimeZoneMinute.SelectedValue);
                // A zh-CN UI always uses time format 2. Other languages map cbbTimeFormat index 1
                // to 1 and every other index to 0.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    deviceConfig.TimeFormat = 2;
                }
                else
                {
                    deviceConfig.TimeFormat = cbbTimeFormat.SelectedIndex == 1 ? 1 : 0;
                }

                // ChartSet is only ever set to 1 here; any other selection leaves the
                // constructor's value.
                if (cbbChartSet.SelectedIndex == 1)
                {
                    deviceConfig.ChartSet = 1;
                }
                // FileType stores the combo box index as it is.
                deviceConfig.FileType = cbbFileType.SelectedIndex;
                deviceConfig.TemperatureCalibration = temperatureCal;
                deviceConfig.HumidityCalibration = humidityCal;
                // The start string is parsed again here. Its earlier parse succeeded, since the
                // method would already have returned otherwise. When rbtStartup2 is not checked,
                // StartTime is -1.
                if (rbtStartup2.IsChecked == true)
                {
                    deviceConfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(startTimeString));
                }
                else
                {
                    deviceConfig.StartTime = -1;
                }
                // LCD is -1 when its panel is hidden, 0 when the panel is shown but rbtLCD2 is
                // unchecked, and otherwise the checked 10–240 s value.
                deviceConfig.LCD = -1;
                if (layoutLCD.Visibility == Visibility.Visible)
                {
                    if (rbtLCD2.IsChecked == true)
                    {
                        deviceConfig.LCD = lcdTime;
                    }
                    else
                    {
                        deviceConfig.LCD = 0;
                    }
                }
                // BuzzerTime is -1 when its panel is hidden; otherwise it is the seconds from the
                // form, which may be 0.
                deviceConfig.BuzzerTime = -1;
                if (layoutBuzzer.Visibility == Visibility.Visible)
                {
                    deviceConfig.BuzzerTime = buzzerTime;
                }
                // RepeateStart, FullCoverage and PdfTempStop are written as 1 or 0 only when their
                // panel is visible; otherwise they keep the constructor's values.
                if (layoutRepeateStart.Visibility == Visibility.Visible)
                {
                    if (ccbRepeateStart.IsChecked == true)
                    {
                        deviceConfig.RepeateStart = 1;
                    }
                    else
                    {
                        deviceConfig.RepeateStart = 0;
                    }
                }
                if (layoutFullCoverage.Visibility == Visibility.Visible)
                {
                    if (ccbFullCoverage.IsChecked == true)
                    {
                        deviceConfig.FullCoverage = 1;
                    }
                    else
                    {
                        deviceConfig.FullCoverage = 0;
                    }
                }
                if (layoutPdfTempStop.Visibility == Visibility.Visible)
                {
                    if (ccbPdfTempStop.IsChecked == true)
                    {
                        deviceConfig.PdfTempStop = 1;
                    }
                    else
                    {
                        deviceConfig.PdfTempStop = 0;
                    }
                }

                // The description is stored trimmed, matching the text whose length was checked
                // above.
                deviceConfig.Description = this.txtDescription.Text.Trim();
                return deviceConfig;
            }
            catch (Exception)
            {
                // One generic error (l_169) covers any exception, most often a FormatException
                // from an empty or non-numeric box. The null result is the same one a failed check
                // returns.
                MessageBox.Show(Properties.Resources.l_169, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return null;
            }
        }
    }
}
