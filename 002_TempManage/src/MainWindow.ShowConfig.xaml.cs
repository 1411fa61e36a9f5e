/*
 * Copies one device configuration into the main window's settings controls so the user can see and
 * edit it. ShowConfig first fills the log-cycle list for the device type. It then sets the logging
 * interval, start delay, time zone, alarm limits, calibration, start time, LCD, buzzer and option
 * boxes. Last, it shows or hides whole layout groups by device type and firmware version. Where a
 * setting is -1, or not above AppGlobal.InvalidateNumber, the matching controls are collapsed or
 * disabled. It also stores cloned copies of the alarm lists in the window's own list fields.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using System.IO.Ports;
using System.Collections.Generic;
using System.Data.SQLite;
using TempManage.Model;
using TempManage.Utils;
using WinForms = System.Windows.Forms;

namespace TempManage
{
	/// <summary>
	/// MainWindow.xaml 的交互逻辑
	/// </summary>
	public partial class MainWindow : Window
	{
		/// <summary>
		/// 顯示設備配置
		/// </summary>
		/// <param name="config"></param>
		private void ShowConfig(TempManage.Model.DeviceConfig config)
		{
			// Any exception inside is caught and dropped, so a failure part-way leaves every
			// control after that point as it was before the call.
			try
			{
                txtID.Text = config.ID;

				if (config.TemperatureUnit == (int)Model.TemperatureUnit.Fahrenheit)
				{
					rbtTemperatureUnit2.IsChecked = true;
				}
				else
				{
					rbtTemperatureUnit1.IsChecked = true;
				}
				
				// -1 means no alarm delay has been picked yet. The temperature alarm block fills
				// it from the high limit first, then from the low limit. The alarm delay combos of
				// older TempU03 and TempU04 units show this value.
				long delayTimeValue = -1;
				List<string> list1;
				int limit1;
				List<string> list2;
				int limit2;
                // Number of day entries in the log-cycle list: 365 for TempU02A_N, 180 for
                // TempU12.
                limit1 = 365;
                limit2 = 180;
                // The list must be in place before SetLogCycleControlByLogCycle or the index
                // search further down select from it. TempU02A_N gets "1" to "365" followed by the
                // text resource l_468, 366 items in all. TempU12 gets "1" to "180" plus the same
                // entry.
                if (config.DType == Model.DeviceType.TempU02A_N)
                {
                    list1 = new List<string>();
                    for (int i = 1; i <= limit1; i++)
                    {
                        list1.Add(i.ToString());
                    }
                    list1.Add(TempManage.Properties.Resources.l_468);
                    cbbLogCycle.ItemsSource = list1.ToArray();
                    cbbLogCycle.SelectedIndex = 0;
                }
                else if (config.DType == Model.DeviceType.TempU12)
                {
                    list2 = new List<string>();
                    for (int i = 1; i <= limit2; i++)
                    {
                        list2.Add(i.ToString());
                    }
                    list2.Add(TempManage.Properties.Resources.l_468);
                    cbbLogCycle.ItemsSource = list2.ToArray();
                    cbbLogCycle.SelectedIndex = 0;
                }
                else
                {
                    // Every other type gets eight fixed day counts. All of them are numeric, which
                    // the Convert.ToInt32 search later depends on, since only these types reach
                    // that search.
                    cbbLogCycle.ItemsSource = new string[] { "6", "15", "30", "60", "90", "120", "150", "180" }; 
                    cbbLogCycle.SelectedIndex = 0;
                }
				// Default state: log by interval, interval combos disabled, and the log span shown
				// as read-only text instead of the combo. The branches below enable what the
				// device supports, and the TempU02A_N and TempU12 blocks near the end swap the
				// combo back in.
				rbtLog1.IsChecked = true;
				rbtLog2.IsChecked = false;
				layoutInterval.IsEnabled = true;
				cbbLogCycle.IsEnabled = false;
				cbbLogCycle.Visibility = Visibility.Hidden;
				txtLogCycle.IsEnabled = false;
				txtLogCycle.Visibility = Visibility.Visible;
				cbbInterval_h.IsEnabled = false;
				cbbInterval_m.IsEnabled = false;
				cbbInterval_s.IsEnabled = false;

				// There are three groups: TempU02 and TempU05 at firmware 570 or above, plus
				// VELTEVEX801_L40; TempU02A_N and TempU12; and all other types. Only the last
				// group picks the log-by-days radio from LogDay.
				if (((config.DType == Model.DeviceType.TempU02 || config.DType == Model.DeviceType.TempU05) && config.FirmwareVersion >= 570) || config.DType == Model.DeviceType.VELTEVEX801_L40)
				{
					//最大可设间隔
					if (config.Interval > -1)
					{
						cbbInterval_h.IsEnabled = true;
						cbbInterval_m.IsEnabled = true;
						cbbInterval_s.IsEnabled = true;
						// The first three entries of GetTime's result are used directly as the
						// hour, minute and second combo indices; GetTime is called once per combo.
						cbbInterval_h.SelectedIndex = GetTime(config.Interval)[0];
						cbbInterval_m.SelectedIndex = GetTime(config.Interval)[1];
						cbbInterval_s.SelectedIndex = GetTime(config.Interval)[2];
					}
					if (config.LogDay > 0)
					{
						SetLogCycleControlByLogCycle(config.LogDay);
					}
					else
					{
						// With no day count, the span text shows resource l_156 instead.
						txtLogCycle.Text = TempManage.Properties.Resources.l_156;
					}
				}
				else if (config.DType == Model.DeviceType.TempU02A_N || config.DType == Model.DeviceType.TempU12)
				{
					//最大可设间隔
					if (config.Interval > -1)
					{
						cbbInterval_h.IsEnabled = true;
						cbbInterval_m.IsEnabled = true;
						cbbInterval_s.IsEnabled = true;
						cbbInterval_h.SelectedIndex = GetTime(config.Interval)[0];
						cbbInterval_m.SelectedIndex = GetTime(config.Interval)[1];
						cbbInterval_s.SelectedIndex = GetTime(config.Interval)[2];
					}
					if (config.LogDay > 0)
					{
						SetLogCycleControlByLogCycle(config.LogDay);
					}
					else
					{
						// With no day count, the last item is selected, which for these two types
						// is the l_468 entry appended after the day numbers.
						cbbLogCycle.SelectedIndex = cbbLogCycle.Items.Count - 1;
					}
				}
				else
				{
					//最大可设间隔
					if (config.Interval > -1)
					{
						cbbInterval_h.IsEnabled = true;
						cbbInterval_m.IsEnabled = true;
						cbbInterval_s.IsEnabled = true;
					}
					//最大记录时间段
					if (config.LogDay > 0) //按日記錄，可調整記錄間隔
					{
						// A positive LogDay selects logging by days. Both the log-cycle control
						// and the interval controls are derived from the day count. Any exception
						// from these two calls is dropped so the rest of the form still fills.
						rbtLog2.IsChecked = true;
						//记录周期
						try
						{
							SetLogCycleControlByLogCycle(config.LogDay);
							SetIntervalControlByLogCycle(config.LogDay);
						}
						catch (Exception)
						{
						}
					}
					else
					{
						rbtLog1.IsChecked = true;
						//记录间隔
						cbbInterval_h.SelectedIndex = GetTime(config.Interval)[0];
						cbbInterval_m.SelectedIndex = GetTime(config.Interval)[1];
						cbbInterval_s.SelectedIndex = GetTime(config.Interval)[2];
						//根据记录间隔计算最大时间段
						if (config.Interval > 0)
						{
							// The record count is cast to long before multiplying, so a large
							// interval cannot overflow int. For example, 16000 records at an
							// interval of 600 give 9600000 for GetTimeString2.
							txtLogCycle.Text = GetTimeString2(((long)MaxMumberOfRecords) * (long)config.Interval);
						}
						else
						{
							txtLogCycle.Text = "--";
						}

						//根据记录间隔计算记录周期
						bool p = false;
						//计算出记录天数（最小天数）
						int cn = GetLogCycleByInterval(config.Interval); 

						// Selects the first list entry not below the minimum day count. With the
						// fixed list, cn = 20 picks "30" at index 2, and cn = 3 picks "6" at index
						// 0.
						for (int i = 0; i < cbbLogCycle.Items.Count; i++)
						{
							if (Convert.ToInt32(cbbLogCycle.Items[i].ToString()) >= cn)
							{
								cbbLogCycle.SelectedIndex = i;
								p = true;
								break;
							}
						}
						//如果没找到（比180天还大），则按最后一个来。
						if (!p)
						{
							// For example, cn = 200 matches nothing, so "180" at index 7 is
							// selected.
							cbbLogCycle.SelectedIndex = cbbLogCycle.Items.Count - 1;
						}
					}

				}


				cbbDelayTime_h.IsEnabled = false;
				cbbDelayTime_m.IsEnabled = false;
				cbbDelayTime_s.IsEnabled = false;
				// A DelayTime of -1 leaves the start-delay combos disabled and their selections
				// untouched.
				if (config.DelayTime > -1)
				{
					cbbDelayTime_h.IsEnabled = true;
					cbbDelayTime_m.IsEnabled = true;
					cbbDelayTime_s.IsEnabled = true;
					
					cbbDelayTime_h.SelectedIndex = GetTime(config.DelayTime)[0];
					cbbDelayTime_m.SelectedIndex = GetTime(config.DelayTime)[1];
					cbbDelayTime_s.SelectedIndex = GetTime(config.DelayTime)[2];
				}
				// Timezone[0] goes through Model.TimeZone.GetIndex to find its combo index, while
				// Timezone[1] is used directly as the minute combo index.
				cbbTimeZone.SelectedIndex = Model.TimeZone.GetIndex((double)config.Timezone[0]);
				
				cbbTimeZoneMinute.SelectedIndex = config.Timezone[1];
				//报警设置
				layoutTempAlarmSetting.Visibility = Visibility.Collapsed;
				txtHT.IsEnabled = false;
				txtHT.Text = "";
                txtLT.IsEnabled = false;
                txtLT.Text = "";
				// Only the first entry of each alarm list fills the text boxes. A limit is shown
				// only if it is enabled and above AppGlobal.InvalidateNumber; otherwise its box
				// stays empty and disabled.
				if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
				{
					layoutTempAlarmSetting.Visibility = Visibility.Visible;
					Model.AlarmSetting item = config.TemperatureAlarmList[0];
					if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
					{
						txtHT.IsEnabled = true;
						txtHT.Text = item.H.ToString();
						//报警延时
						if ((config.DType == Model.DeviceType.TempU03 && _Device.FirmwareVersion <= 500) ||
							(config.DType == Model.DeviceType.TempU04 && _Device.FirmwareVersion <= 400) ||
                            _Device.DType == Model.DeviceType.TempU12)
						{
							// The high limit's delay is taken first.
							delayTimeValue = item.H_DelayTime;
						}
					}
					if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
					{
						txtLT.IsEnabled = true;
						txtLT.Text = item.L.ToString();
						//报警延时
						if ((config.DType == Model.DeviceType.TempU03 && _Device.FirmwareVersion <= 500) ||
							(config.DType == Model.DeviceType.TempU04 && _Device.FirmwareVersion <= 400) ||
                            _Device.DType == Model.DeviceType.TempU12)
						{
							// The low limit's delay is used only if the high limit did not supply
							// one.
							if (delayTimeValue == -1)
							{
								delayTimeValue = item.L_DelayTime;
							}
						}
					}
					// Each entry is cloned into a new list held by the window, so the window keeps
					// its own list instead of sharing config's. With no entries, the field is set
					// to null instead.
					TemperatureAlarmList = new List<Model.AlarmSetting>();
					foreach (Model.AlarmSetting sitem in config.TemperatureAlarmList)
					{
						TemperatureAlarmList.Add((Model.AlarmSetting)sitem.Clone());
					}
					// When config.IsExternalTemperature() is true, the labels get the resource
					// l_472 in brackets as a prefix, and the button gets its own text.
					if (config.IsExternalTemperature())
					{
						labLT_Control.Content = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_062;
						labHT_Control.Content = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_063;
						btnTempAlarmSetting.Content = TempManage.Properties.Resources.l_479;
					}
					else
					{
						labLT_Control.Content = TempManage.Properties.Resources.l_062;
						labHT_Control.Content = TempManage.Properties.Resources.l_063;
						btnTempAlarmSetting.Content = TempManage.Properties.Resources.l_446;
					}
				}
				else
				{
					TemperatureAlarmList = null;
				}
				layoutHumidityAlarmSetting.Visibility = Visibility.Collapsed;
				txtHH.IsEnabled = false;
				txtHH.Text = "";
				txtLH.IsEnabled = false;
				txtLH.Text = "";
				if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0)
				{
					layoutHumidityAlarmSetting.Visibility = Visibility.Visible;
					Model.AlarmSetting item = config.HumidityAlarmList[0];
					if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
					{
						txtHH.IsEnabled = true;
						txtHH.Text = item.H.ToString();
					}
					if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
					{
						txtLH.IsEnabled = true;
						txtLH.Text = item.L.ToString();
					}
					// Humidity follows the same rules as temperature: first entry shown, limits
					// gated on enable flag and InvalidateNumber, and a cloned list or null stored.
					HumidityAlarmList = new List<Model.AlarmSetting>();
					foreach (Model.AlarmSetting sitem in config.HumidityAlarmList)
					{
						HumidityAlarmList.Add((Model.AlarmSetting)sitem.Clone());
					}
					// The humidity labels use the same external-temperature test as the
					// temperature labels.
					if (config.IsExternalTemperature())
					{
						labLH_Control.Content = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_064;
						labHH_Control.Content = "[" + TempManage.Properties.Resources.l_472 + "]" + TempManage.Properties.Resources.l_065;
						btnHumidityAlarmSetting.Content = TempManage.Properties.Resources.l_480;
					}
					else
					{
						labLH_Control.Content = TempManage.Properties.Resources.l_064;
						labHH_Control.Content = TempManage.Properties.Resources.l_065;
						btnHumidityAlarmSetting.Content = TempManage.Properties.Resources.l_447;
					}
				}
				else
				{
					HumidityAlarmList = null;
				}
				layoutExtTempAlarmSetting.Visibility = Visibility.Collapsed;
				txtExtHT.IsEnabled = false;
				txtExtHT.Text = "";
                txtExtLT.IsEnabled = false;
                txtExtLT.Text = "";
				if (config.TemperatureAlarmList1 != null && config.TemperatureAlarmList1.Count > 0)
				{
					layoutExtTempAlarmSetting.Visibility = Visibility.Visible;
					Model.AlarmSetting item = config.TemperatureAlarmList1[0];
					if (item.H_Enable && item.H > AppGlobal.InvalidateNumber)
					{
						txtExtHT.IsEnabled = true;
						txtExtHT.Text = item.H.ToString();
					}
					if (item.L_Enable && item.L > AppGlobal.InvalidateNumber)
					{
						txtExtLT.IsEnabled = true;
						txtExtLT.Text = item.L.ToString();
					}
					// The second temperature list is cloned the same way; its labels use the
					// resource l_473 as the bracketed prefix.
					TemperatureAlarmList1 = new List<Model.AlarmSetting>();
					foreach (Model.AlarmSetting sitem in config.TemperatureAlarmList1)
					{
						TemperatureAlarmList1.Add((Model.AlarmSetting)sitem.Clone());
					}
					if (config.IsExternalTemperature())
					{
						labExtLT_Control.Content = "[" + TempManage.Properties.Resources.l_473 + "]" + TempManage.Properties.Resources.l_062;
						labExtHT_Control.Content = "[" + TempManage.Properties.Resources.l_473 + "]" + TempManage.Properties.Resources.l_063;
						btnExtTempAlarmSetting.Content = TempManage.Properties.Resources.l_481;
					}
					else
					{
						labExtLT_Control.Content = TempManage.Properties.Resources.l_062;
						labExtHT_Control.Content = TempManage.Properties.Resources.l_063;
						btnExtTempAlarmSetting.Content = TempManage.Properties.Resources.l_446;
					}
				}
				else
				{
					TemperatureAlarmList1 = null;
				}
				//报警延时
				layoutAlarmDelayTime.Visibility = Visibility.Collapsed;
				// The alarm delay group appears only for TempU03 up to firmware 500 and TempU04 up
				// to firmware 400, and both also hide the per-alarm setting buttons. The delay
				// shown comes from the first temperature alarm entry, or is -1 if neither limit
				// was enabled.
				if ((config.DType == Model.DeviceType.TempU03 && _Device.FirmwareVersion <= 500) ||
					(config.DType == Model.DeviceType.TempU04 && _Device.FirmwareVersion <= 400))
				{
					layoutAlarmDelayTime.Visibility = Visibility.Visible;
					btnTempAlarmSetting.Visibility = Visibility.Collapsed;
					btnHumidityAlarmSetting.Visibility = Visibility.Collapsed;
					cbbAlarmDelayTime_h.SelectedIndex = GetTime((int)delayTimeValue)[0];
					cbbAlarmDelayTime_m.SelectedIndex = GetTime((int)delayTimeValue)[1];
					cbbAlarmDelayTime_s.SelectedIndex = GetTime((int)delayTimeValue)[2];
				}
				else if (config.DType == Model.DeviceType.TempU12)
				{
					// TempU12 also hides the buttons, without showing the delay group.
					btnTempAlarmSetting.Visibility = Visibility.Collapsed;
					btnHumidityAlarmSetting.Visibility = Visibility.Collapsed;
				}
				else
				{
					btnTempAlarmSetting.Visibility = Visibility.Visible;
					btnHumidityAlarmSetting.Visibility = Visibility.Visible;
				}
				// The checkbox is the inverse of IsButtonStop: it is checked when the flag is
				// false.
				ccbButtonStop.IsChecked = true;
				if (config.IsButtonStop)
				{
					ccbButtonStop.IsChecked = false;
				}
				// A zero or negative device time leaves the text box unchanged.
				if (config.DeviceDateTime > 0)
				{
					txtDeviceDateTime.Text = TempManage.Utils.DateTimeUtil.GetDateTime(config.DeviceDateTime).ToString(TimeFormat);
				}

				// Only the en-US interface with at least two formats honours config.TimeFormat,
				// where 1 selects the second entry. Every other language selects the first entry.
				if (AppServer.AppLanguage == "en-US")
				{
					if (cbbTimeFormat.Items.Count > 1)
					{
						if (config.TimeFormat == 1)
						{
							cbbTimeFormat.SelectedIndex = 1;
						}
						else
						{
							cbbTimeFormat.SelectedIndex = 0;
						}
					}
				}
				else
				{
					if (cbbTimeFormat.Items.Count > 0)
					{
						cbbTimeFormat.SelectedIndex = 0;
					}
				}

				cbbChartSet.SelectedIndex = 0;
				if (config.ChartSet == 1)
				{
					cbbChartSet.SelectedIndex = 1;
				}

				//文件导出
				cbbFileType.SelectedIndex = config.FileType;
				//温度补偿
				txtTemperatureCalibration.IsEnabled = false;
				layoutTemperatureCalibration.Visibility = Visibility.Collapsed;
				// A calibration row is shown only when its value is above
				// AppGlobal.InvalidateNumber. Otherwise the row is collapsed and its text left as
				// it was.
				if (config.TemperatureCalibration > AppGlobal.InvalidateNumber)
				{
					layoutTemperatureCalibration.Visibility = Visibility.Visible;
					txtTemperatureCalibration.IsEnabled = true;
					txtTemperatureCalibration.Text = config.TemperatureCalibration.ToString();
				}
				//湿度补偿
				txtHumidityCalibration.IsEnabled = false;
				layoutHumidityCalibration.Visibility = Visibility.Collapsed;
				if (config.HumidityCalibration > AppGlobal.InvalidateNumber)
				{
					layoutHumidityCalibration.Visibility = Visibility.Visible;
					txtHumidityCalibration.IsEnabled = true;
					txtHumidityCalibration.Text = config.HumidityCalibration.ToString();
				}
				rbtStartup1.IsChecked = true;
				cbbStartTime_y.IsEnabled = false;
				cbbStartTime_mm.IsEnabled = false;
				cbbStartTime_d.IsEnabled = false;
				cbbStartTime_h.IsEnabled = false;
				cbbStartTime_m.IsEnabled = false;
				cbbStartTime_s.IsEnabled = false;
				// A StartTime above -1 selects the second startup option and fills the date and
				// time combos from it.
				if (config.StartTime > -1)
				{
					rbtStartup2.IsChecked = true;
					cbbStartTime_y.IsEnabled = true;
					cbbStartTime_mm.IsEnabled = true;
					cbbStartTime_d.IsEnabled = true;
					cbbStartTime_h.IsEnabled = true;
					cbbStartTime_m.IsEnabled = true;
					cbbStartTime_s.IsEnabled = true;

					// The year index counts from 2018, so 2021 gives index 3 and any year up to
					// 2018 gives 0. Month and day are shifted down by one, while hour, minute and
					// second are used directly as indices.
					int year = TempManage.Utils.DateTimeUtil.GetDateTime(config.StartTime).Year;
					int month = TempManage.Utils.DateTimeUtil.GetDateTime(config.StartTime).Month;
					int day = TempManage.Utils.DateTimeUtil.GetDateTime(config.StartTime).Day;
					int hour = TempManage.Utils.DateTimeUtil.GetDateTime(config.StartTime).Hour;
					int minute = TempManage.Utils.DateTimeUtil.GetDateTime(config.StartTime).Minute;
					int second = TempManage.Utils.DateTimeUtil.GetDateTime(config.StartTime).Second;
					if (Convert.ToInt32(year) > 2018)
					{
						cbbStartTime_y.SelectedIndex = Convert.ToInt32(year) - 2018;
					}
					else
					{
						cbbStartTime_y.SelectedIndex = 0;
					}
					if (Convert.ToInt32(month) > 0)
					{
						cbbStartTime_mm.SelectedIndex = Convert.ToInt32(month) - 1;
					}
					else
					{
						cbbStartTime_mm.SelectedIndex = 0;
					}
					if (Convert.ToInt32(day) > 0)
					{
						cbbStartTime_d.SelectedIndex = Convert.ToInt32(day) - 1;
					}
					else
					{
						cbbStartTime_d.SelectedIndex = 0;
					}
					cbbStartTime_h.SelectedIndex = Convert.ToInt32(hour);
					cbbStartTime_m.SelectedIndex = Convert.ToInt32(minute);
					cbbStartTime_s.SelectedIndex = Convert.ToInt32(second);
				}
				else //如果设备开始记录时间无效，则设为 2018年1月1日 00:00:00
				{
					cbbStartTime_y.SelectedIndex = 0;
					cbbStartTime_mm.SelectedIndex = 0;
					cbbStartTime_d.SelectedIndex = 0;
					cbbStartTime_h.SelectedIndex = 0;
					cbbStartTime_m.SelectedIndex = 0;
					cbbStartTime_s.SelectedIndex = 0;
				}
				//LCD
				layoutLCD.Visibility = Visibility.Collapsed;
				rbtLCD1.IsChecked = true;
				cbbLCD_m.IsEnabled = false;
				cbbLCD_s.IsEnabled = false;
				// An LCD value of -1 collapses the group. A value of 0 keeps the first option,
				// with the combos disabled but still filled. A positive value selects the second
				// option. Only the minute and second parts of GetTime are used, here and for the
				// buzzer.
				if (config.LCD > -1)
				{
					layoutLCD.Visibility = Visibility.Visible;
					if (config.LCD > 0)
					{
						rbtLCD2.IsChecked = true;
						cbbLCD_m.IsEnabled = true;
						cbbLCD_s.IsEnabled = true;
					}
					cbbLCD_m.SelectedIndex = GetTime(config.LCD)[1];
					cbbLCD_s.SelectedIndex = GetTime(config.LCD)[2];
				}
				//Buzzer
				layoutBuzzer.Visibility = Visibility.Collapsed;
				if (config.BuzzerTime > -1)
				{
					layoutBuzzer.Visibility = Visibility.Visible;
					cbbBuzzer_m.SelectedIndex = GetTime(config.BuzzerTime)[1];
					cbbBuzzer_s.SelectedIndex = GetTime(config.BuzzerTime)[2];
				}
				layoutRepeateStart.Visibility = Visibility.Collapsed;
				// RepeateStart, FullCoverage and PdfTempStop share one pattern: -1 collapses the
				// row, 1 checks the box, and any other value clears it.
				if (config.RepeateStart > -1)
				{
					layoutRepeateStart.Visibility = Visibility.Visible;
					if (config.RepeateStart == 1)
					{
						ccbRepeateStart.IsChecked = true;
					}
					else
					{
						ccbRepeateStart.IsChecked = false;
					}
				}
				layoutFullCoverage.Visibility = Visibility.Collapsed;
				if (config.FullCoverage > -1)
				{
					layoutFullCoverage.Visibility = Visibility.Visible;
					if (config.FullCoverage == 1)
					{
						ccbFullCoverage.IsChecked = true;
					}
					else
					{
						ccbFullCoverage.IsChecked = false;
					}
				}
				layoutPdfTempStop.Visibility = Visibility.Collapsed;
				if (config.PdfTempStop > -1)
				{
					layoutPdfTempStop.Visibility = Visibility.Visible;
					if (config.PdfTempStop == 1)
					{
						ccbPdfTempStop.IsChecked = true;
					}
					else
					{
						ccbPdfTempStop.IsChecked = false;
					}
				}
				// A password of six NUL characters is replaced by an empty string in config
				// itself, so the caller's object changes too, before the password goes into the
				// box.
				if (config.PDFPassword == "\0\0\0\0\0\0")
				{
					config.PDFPassword = "";
				}
				txtPdfPassword.Password = config.PDFPassword;
				txtDescription.Text = config.Description;
				// The range label shows elements 0 and 1 of the device's temperature range for the
				// chosen unit, followed by the unit sign.
				if (config.TemperatureUnit == (int)Model.TemperatureUnit.Fahrenheit)
				{
					labHT.Content = string.Format("[{0},{1}]℉", _Device.GetTemperatureRange((int)Model.TemperatureUnit.Fahrenheit)[0], _Device.GetTemperatureRange((int)Model.TemperatureUnit.Fahrenheit)[1]);
				}
				else
				{
					labHT.Content = string.Format("[{0},{1}]℃", _Device.GetTemperatureRange((int)Model.TemperatureUnit.Celsius)[0], _Device.GetTemperatureRange((int)Model.TemperatureUnit.Celsius)[1]);
				}
				// From here on, layout visibility is set by device type, and later statements
				// override earlier ones. For example, btnTempAlarmSetting, made visible above, is
				// collapsed again for TempU02 and TempU05.
				rbtLog1.Visibility = Visibility.Collapsed;
				rbtLog2.Visibility = Visibility.Collapsed;
				layoutLogCycle.Visibility = Visibility.Collapsed;
				layoutFileType.Visibility = Visibility.Collapsed;
				layoutPdfPassword.Visibility = Visibility.Collapsed;
				// The log mode radios, log cycle, file type and PDF password rows are shown only
				// for these types and firmware versions.
				if ((config.DType == Model.DeviceType.TempU03 && _Device.FirmwareVersion > 500) ||
					(config.DType == Model.DeviceType.TempU04 && _Device.FirmwareVersion > 400) ||
					config.DType == Model.DeviceType.TempU07 ||
					config.DType == Model.DeviceType.TempU07TH ||
					config.DType == Model.DeviceType.VELTEVEX801_L40)
				{
					rbtLog1.Visibility = Visibility.Visible;
					rbtLog2.Visibility = Visibility.Visible;
					layoutLogCycle.Visibility = Visibility.Visible;
					layoutFileType.Visibility = Visibility.Visible;
					layoutPdfPassword.Visibility = Visibility.Visible;
				}
                //LogCycle
                if (config.DType == Model.DeviceType.TempU02A_N)
                {
                    // TempU02A_N and TempU12 edit the log span through the combo filled at the
                    // start, which replaces the text box. TempU02A_N also shows the file type and
                    // PDF password rows.
                    cbbLogCycle.IsEnabled = true;
                    cbbLogCycle.Visibility = Visibility.Visible;
                    txtLogCycle.IsEnabled = false;
                    txtLogCycle.Visibility = Visibility.Collapsed;
                    layoutLogCycle.Visibility = Visibility.Visible;

                    layoutFileType.Visibility = Visibility.Visible;
                    layoutPdfPassword.Visibility = Visibility.Visible;
                }
                if (config.DType == Model.DeviceType.TempU12)
                {
                    cbbLogCycle.IsEnabled = true;
                    cbbLogCycle.Visibility = Visibility.Visible;
                    txtLogCycle.IsEnabled = false;
                    txtLogCycle.Visibility = Visibility.Collapsed;
                    layoutLogCycle.Visibility = Visibility.Visible;
                }
                // Common rows are shown first and then collapsed for the types that lack them.
                layoutButtonStop.Visibility = Visibility.Visible;
                layoutTimeFormat.Visibility = Visibility.Visible;
                layoutChartSet.Visibility = Visibility.Visible;
                layoutStartup.Visibility = Visibility.Visible;
                layoutDescription.Visibility = Visibility.Visible;
                if (config.DType == Model.DeviceType.TempU02 || config.DType == Model.DeviceType.TempU05)
                {
                    // TempU02 and TempU05 below firmware 570 lose the button stop, time format,
                    // startup and description rows. Both types hide the temperature alarm button
                    // at every firmware version.
                    if (_Device.FirmwareVersion < 570)
					{
                        layoutButtonStop.Visibility = Visibility.Collapsed;
                        layoutTimeFormat.Visibility = Visibility.Collapsed;
                        layoutStartup.Visibility = Visibility.Collapsed;
                        layoutDescription.Visibility = Visibility.Collapsed;
                    }
                    btnTempAlarmSetting.Visibility = Visibility.Collapsed;
				}
				if (config.DType == Model.DeviceType.VELTEVEX801_L40)
				{
					layoutChartSet.Visibility = Visibility.Collapsed;
					layoutStartup.Visibility = Visibility.Collapsed;
				}
                // Every type listed here hides the chart setting row, as VELTEVEX801_L40 does
                // above.
                if (config.DType == Model.DeviceType.TempU02 ||
                    config.DType == Model.DeviceType.TempU02A_N ||
                    config.DType == Model.DeviceType.TempU04 ||
                    config.DType == Model.DeviceType.TempU05 ||
                    config.DType == Model.DeviceType.TempU06L60 ||
                    config.DType == Model.DeviceType.TempU06L80 ||
                    config.DType == Model.DeviceType.TempU06L100 ||
                    config.DType == Model.DeviceType.TempU06L200 ||
                    config.DType == Model.DeviceType.TempU07 ||
                    config.DType == Model.DeviceType.TempU07L100 ||
                    config.DType == Model.DeviceType.TempU08 ||
                    config.DType == Model.DeviceType.TempU09 ||
                    config.DType == Model.DeviceType.TempU12
                    )
                {
                    layoutChartSet.Visibility = Visibility.Collapsed;
				}
			}
			catch (Exception)
			{

			}
		}
	}
}
