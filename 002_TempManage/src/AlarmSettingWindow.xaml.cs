/*
 * Runs a WPF dialog that edits two levels of low and high alarm limits, each with an alarm type
 * and a delay in seconds, for one device. Entry 0 of _AlarmSettingList feeds the first-level rows
 * (L1, H1) and entry 1 feeds the second-level rows (L2, H2). The constructor fills the combo boxes
 * and then calls ShowConfig to copy the stored settings into the controls. The check-box handlers
 * keep level 2 disabled and unchecked while level 1 is off. When OK is pressed, GetConfig checks
 * ranges, limit order and delays, writes the values back into the list entries, and only then sets
 * DialogResult.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using TempManage.Model;

namespace TempManage
{
    /// <summary>
    /// AlarmSettingWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AlarmSettingWindow : Window
    {
        /// <summary>
        /// Selects which temperature range GetConfig applies. Models not named in GetConfig get no
        /// range check on their limits.
        /// </summary>
        public DeviceType DeviceType { get; set; }
        /// <summary>
        /// GetConfig applies the Celsius ranges when this is 0 and the Fahrenheit ranges for any
        /// other value.
        /// </summary>
        public int TemperatureUnit { get; set; }
        /// <summary>
        /// Temperature 温度报警
        /// Humidity 湿度报警
        /// </summary>
        public string TempRH { get; set; }

        /// <summary>
        /// Holds entry 0 (level 1) and entry 1 (level 2), which ShowConfig reads and GetConfig
        /// writes. Only the class can replace it, but callers can read back the edited entries
        /// through it.
        /// </summary>
        public List<AlarmSetting> _AlarmSettingList { get; private set; }
        /// <summary>
        /// Order matters here: InitializeComponent must run before any named control is touched,
        /// and the combo boxes must be filled before ShowConfig sets their SelectedIndex values.
        /// </summary>
        public AlarmSettingWindow(DeviceType deviceType,string tempRH,int temperatureUnit,List<AlarmSetting> alarmList)
        {
            InitializeComponent();
            DeviceType = deviceType;
            TemperatureUnit = temperatureUnit;
            TempRH = tempRH;
            // The test is an exact string match. Any value other than "Humidity" is treated as
            // temperature, both here and in GetConfig.
            if (TempRH == "Humidity")
            {
                labTemperatureUnit.Content = Properties.Resources.l_076;
            }
            // When no list is passed, or it is empty, a one-entry list is made so that level 1
            // always has an entry to read and write. With one entry, the level-2 blocks in
            // ShowConfig and GetConfig are skipped.
            if (alarmList is null ||alarmList.Count== 0)
            {
                _AlarmSettingList = new List<AlarmSetting>();
                _AlarmSettingList.Add(new AlarmSetting());
            }
            else
            {
                // The caller's list instance is kept as it is, not copied into a new list.
                _AlarmSettingList = alarmList;
            }

            // Each alarm-type box gets the same two choices. The selected index (0 or 1) is what
            // gets stored in L_AlarmType or H_AlarmType, so the order of these two items must stay
            // the same.
            cbbAlarmTypeHT2.ItemsSource = new string[] { Properties.Resources.l_441, Properties.Resources.l_442 };
            cbbAlarmTypeHT2.SelectedIndex = 0;
            cbbAlarmTypeHT.ItemsSource = new string[] { Properties.Resources.l_441, Properties.Resources.l_442 };
            cbbAlarmTypeHT.SelectedIndex = 0;
            cbbAlarmTypeLT.ItemsSource = new string[] { Properties.Resources.l_441, Properties.Resources.l_442 };
            cbbAlarmTypeLT.SelectedIndex = 0;
            cbbAlarmTypeLT2.ItemsSource = new string[] { Properties.Resources.l_441, Properties.Resources.l_442 };
            cbbAlarmTypeLT2.SelectedIndex = 0;

            // Hours run from 00 to 99 and minutes and seconds from 00 to 59. Each item's index
            // equals its number, which is what lets ShowConfig pass GetTime parts straight into
            // SelectedIndex.
            SetComboBox(cbbHT_h, 99);
            SetComboBox(cbbHT_m, 59);
            SetComboBox(cbbHT_s, 59);
            SetComboBox(cbbHT2_h, 99);
            SetComboBox(cbbHT2_m, 59);
            SetComboBox(cbbHT2_s, 59);
            SetComboBox(cbbLT_h, 99);
            SetComboBox(cbbLT_m, 59);
            SetComboBox(cbbLT_s, 59);
            SetComboBox(cbbLT2_h, 99);
            SetComboBox(cbbLT2_m, 59);
            SetComboBox(cbbLT2_s, 59);
            // Level 2 starts disabled and unchecked. ShowConfig turns it on only if level 1 is
            // enabled in the stored settings.
            LT2(false);
            HT2(false);

            // Runs last, after every ItemsSource is set, so the SelectedIndex values it assigns
            // fall inside the filled lists.
            ShowConfig();
        }

        /// <summary>
        /// Copies the stored settings into the controls: entry 0 goes to the L1/H1 rows and entry 1
        /// goes to the L2/H2 rows. A disabled limit is shown as text "0", the first alarm type and
        /// a delay of 00:00:00, so GetConfig always finds a number that lies inside every range it
        /// checks.
        /// </summary>
        public void ShowConfig()
        {
            // Resets level 1 to unchecked and level 2 to disabled and unchecked, so that a second
            // call does not keep check states from an earlier one.
            ccbLT.IsChecked = false;
            ccbHT.IsChecked = false;
            LT2(false);
            HT2(false);
            // Always true after the constructor, because the list is never left empty.
            if (_AlarmSettingList.Count > 0)
            {
                var customCfg = _AlarmSettingList[0];
                // Each limit is enabled or disabled on its own here, but enabling either
                // first-level limit turns on both level-2 rows.
                if (customCfg.L_Enable)
                {
                    ccbLT.IsChecked = true;
                    // LT2 and HT2 also clear the level-2 check boxes. That is why entry 1 must be
                    // applied after this block: otherwise ccbLT2 and ccbHT2 would be unchecked
                    // again.
                    LT2(true);
                    HT2(true);
                    // A stored limit of -1000 is shown as "0" in the box and not as the raw value.
                    if (customCfg.L == AppGlobal.InvalidateNumber)
                    {
                        txtLT.Text = "0";
                    }
                    else
                    {
                        txtLT.Text = (customCfg.L).ToString();
                    }
                    // The stored alarm type is used as an index into the two-item list, so it is
                    // expected to be 0 or 1.
                    cbbAlarmTypeLT.SelectedIndex = customCfg.L_AlarmType;
                    // GetTime splits the delay into hours, minutes and seconds, which serve
                    // directly as indexes. For example, 3725 seconds gives hours 1, minutes 2 and
                    // seconds 5, so the boxes show 01, 02 and 05.
                    cbbLT_h.SelectedIndex = GetTime((int)customCfg.L_DelayTime)[0];
                    cbbLT_m.SelectedIndex = GetTime((int)customCfg.L_DelayTime)[1];
                    cbbLT_s.SelectedIndex = GetTime((int)customCfg.L_DelayTime)[2];
                }
                else
                {
                    // GetTime(0) returns {0,0,0}, so a disabled limit shows 00:00:00.
                    txtLT.Text = "0";
                    cbbAlarmTypeLT.SelectedIndex = 0;
                    cbbLT_h.SelectedIndex = GetTime(0)[0];
                    cbbLT_m.SelectedIndex = GetTime(0)[1];
                    cbbLT_s.SelectedIndex = GetTime(0)[2];
                }
                
                if (customCfg.H_Enable)
                {
                    ccbHT.IsChecked = true;
                    LT2(true);
                    HT2(true);
                    if (customCfg.H == AppGlobal.InvalidateNumber)
                    {
                        txtHT.Text = "0";
                    }
                    else
                    {
                        txtHT.Text = customCfg.H.ToString();
                    }
                    cbbAlarmTypeHT.SelectedIndex = customCfg.H_AlarmType;
                    cbbHT_h.SelectedIndex = GetTime((int)customCfg.H_DelayTime)[0];
                    cbbHT_m.SelectedIndex = GetTime((int)customCfg.H_DelayTime)[1];
                    cbbHT_s.SelectedIndex = GetTime((int)customCfg.H_DelayTime)[2];
                }
                else
                {
                    txtHT.Text = "0";
                    cbbAlarmTypeHT.SelectedIndex = 0;
                    cbbHT_h.SelectedIndex = GetTime(0)[0];
                    cbbHT_m.SelectedIndex = GetTime(0)[1];
                    cbbHT_s.SelectedIndex = GetTime(0)[2];
                }
            }

            // Only runs when the list has a second entry. With one entry, the level-2 text boxes
            // and combo boxes keep whatever the constructor left in them.
            if (_AlarmSettingList.Count > 1)
            {
                var customCfg = _AlarmSettingList[1];

                // Level 2 is enabled only when level 1 was enabled above, since LT2(true) and
                // HT2(true) are called only in that case. Checking ccbLT2 here does not re-enable
                // it.
                if (customCfg.L_Enable)
                {
                    // Setting IsChecked from code does not raise Click, so ccbLT2_Click's guard
                    // does not run for this assignment.
                    ccbLT2.IsChecked = true;
                    if (customCfg.L == AppGlobal.InvalidateNumber)
                    {
                        txtLT2.Text = "0";
                    }
                    else
                    {
                        txtLT2.Text = (customCfg.L).ToString();
                    }
                    cbbAlarmTypeLT2.SelectedIndex = customCfg.L_AlarmType;
                    cbbLT2_h.SelectedIndex = GetTime((int)customCfg.L_DelayTime)[0];
                    cbbLT2_m.SelectedIndex = GetTime((int)customCfg.L_DelayTime)[1];
                    cbbLT2_s.SelectedIndex = GetTime((int)customCfg.L_DelayTime)[2];
                }
                else
                {
                    txtLT2.Text = "0";
                    cbbAlarmTypeLT2.SelectedIndex = 0;
                    cbbLT2_h.SelectedIndex = GetTime(0)[0];
                    cbbLT2_m.SelectedIndex = GetTime(0)[1];
                    cbbLT2_s.SelectedIndex = GetTime(0)[2];
                }
                
                if (customCfg.H_Enable)
                {
                    ccbHT2.IsChecked = true;
                    if (customCfg.H == AppGlobal.InvalidateNumber)
                    {
                        txtHT2.Text = "0";
                    }
                    else
                    {
                        txtHT2.Text = (customCfg.H).ToString();
                    }
                    cbbAlarmTypeHT2.SelectedIndex = customCfg.H_AlarmType;
                    cbbHT2_h.SelectedIndex = GetTime((int)customCfg.H_DelayTime)[0];
                    cbbHT2_m.SelectedIndex = GetTime((int)customCfg.H_DelayTime)[1];
                    cbbHT2_s.SelectedIndex = GetTime((int)customCfg.H_DelayTime)[2];
                }
                else
                {
                    txtHT2.Text = "0";
                    cbbAlarmTypeHT2.SelectedIndex = 0;
                    cbbHT2_h.SelectedIndex = GetTime(0)[0];
                    cbbHT2_m.SelectedIndex = GetTime(0)[1];
                    cbbHT2_s.SelectedIndex = GetTime(0)[2];
                }
            }
        }

        public bool GetConfig()
        {
            try
            {
                // In humidity mode the device model makes no difference: every box must be between
                // 0 and 100 inclusive.
                if (TempRH=="Humidity")
                {
                    // All four boxes are checked whether or not their limit is enabled. Unused
                    // limits show "0", and every range in this method includes 0, so they pass.
                    if (!(Convert.ToDouble(txtLT.Text) >= 0 && Convert.ToDouble(txtLT.Text) <= 100 &&
                   Convert.ToDouble(txtHT.Text) >= 0 && Convert.ToDouble(txtHT.Text) <= 100 &&
                   Convert.ToDouble(txtLT2.Text) >= 0 && Convert.ToDouble(txtLT2.Text) <= 100 &&
                   Convert.ToDouble(txtHT2.Text) >= 0 && Convert.ToDouble(txtHT2.Text) <= 100))
                    {
                        MessageBox.Show(Properties.Resources.l_158 + " [0-100]%!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                else
                {
                    // Each Celsius range has a matching Fahrenheit range below, converted with F =
                    // C × 9 / 5 + 32. For example, -60..160 ℃ becomes -76..320 ℉, and -30..70 ℃
                    // becomes -22..158 ℉.
                    if (TemperatureUnit == 0)
                    {
                        // These are separate if statements and not else-ifs, but each model
                        // matches at most one of them. The limits are inclusive: for this model,
                        // -60 and 160 pass and 160.5 fails.
                        if (DeviceType == DeviceType.TempU06L60)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -60 && Convert.ToDouble(txtLT.Text) <= 160 &&
                           Convert.ToDouble(txtHT.Text) >= -60 && Convert.ToDouble(txtHT.Text) <= 160 &&
                           Convert.ToDouble(txtLT2.Text) >= -60 && Convert.ToDouble(txtLT2.Text) <= 160 &&
                           Convert.ToDouble(txtHT2.Text) >= -60 && Convert.ToDouble(txtHT2.Text) <= 160))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-60-160]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU06L80)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -80 && Convert.ToDouble(txtLT.Text) <= 80 &&
                           Convert.ToDouble(txtHT.Text) >= -80 && Convert.ToDouble(txtHT.Text) <= 80 &&
                           Convert.ToDouble(txtLT2.Text) >= -80 && Convert.ToDouble(txtLT2.Text) <= 80 &&
                           Convert.ToDouble(txtHT2.Text) >= -80 && Convert.ToDouble(txtHT2.Text) <= 80))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-80-80]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType==DeviceType.TempU06L100)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -100 && Convert.ToDouble(txtLT.Text) <= 80 &&
                           Convert.ToDouble(txtHT.Text) >= -100 && Convert.ToDouble(txtHT.Text) <= 80 &&
                           Convert.ToDouble(txtLT2.Text) >= -100 && Convert.ToDouble(txtLT2.Text) <= 80 &&
                           Convert.ToDouble(txtHT2.Text) >= -100 && Convert.ToDouble(txtHT2.Text) <= 80))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-100-80]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU06L200)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -200 && Convert.ToDouble(txtLT.Text) <= 80 &&
                           Convert.ToDouble(txtHT.Text) >= -200 && Convert.ToDouble(txtHT.Text) <= 80 &&
                           Convert.ToDouble(txtLT2.Text) >= -200 && Convert.ToDouble(txtLT2.Text) <= 80 &&
                           Convert.ToDouble(txtHT2.Text) >= -200 && Convert.ToDouble(txtHT2.Text) <= 80))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-200-80]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        // Several groups below share the same -30..70 ℃ range. They stay as
                        // separate checks with the same message.
                        if (DeviceType == DeviceType.TempU08 || DeviceType == DeviceType.TempU08B)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 &&
                           Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 &&
                           Convert.ToDouble(txtLT2.Text) >= -30 && Convert.ToDouble(txtLT2.Text) <= 70 &&
                           Convert.ToDouble(txtHT2.Text) >= -30 && Convert.ToDouble(txtHT2.Text) <= 70))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU07B)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -40 && Convert.ToDouble(txtLT.Text) <= 85 &&
                           Convert.ToDouble(txtHT.Text) >= -40 && Convert.ToDouble(txtHT.Text) <= 85 &&
                           Convert.ToDouble(txtLT2.Text) >= -40 && Convert.ToDouble(txtLT2.Text) <= 85 &&
                           Convert.ToDouble(txtHT2.Text) >= -40 && Convert.ToDouble(txtHT2.Text) <= 85))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-40-85]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU07L100)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -100 && Convert.ToDouble(txtLT.Text) <= 100 &&
                           Convert.ToDouble(txtHT.Text) >= -100 && Convert.ToDouble(txtHT.Text) <= 100 &&
                           Convert.ToDouble(txtLT2.Text) >= -100 && Convert.ToDouble(txtLT2.Text) <= 100 &&
                           Convert.ToDouble(txtHT2.Text) >= -100 && Convert.ToDouble(txtHT2.Text) <= 100))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-100-100]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU02 || DeviceType == DeviceType.TempU05)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 &&
                           Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 &&
                           Convert.ToDouble(txtLT2.Text) >= -30 && Convert.ToDouble(txtLT2.Text) <= 70 &&
                           Convert.ToDouble(txtHT2.Text) >= -30 && Convert.ToDouble(txtHT2.Text) <= 70))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU03 || DeviceType == DeviceType.TempU04 || DeviceType == DeviceType.TempU07 || DeviceType == DeviceType.TempU07TH || DeviceType == DeviceType.TempU02A_N)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 &&
                           Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 &&
                           Convert.ToDouble(txtLT2.Text) >= -30 && Convert.ToDouble(txtLT2.Text) <= 70 &&
                           Convert.ToDouble(txtHT2.Text) >= -30 && Convert.ToDouble(txtHT2.Text) <= 70))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU09)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -30 && Convert.ToDouble(txtLT.Text) <= 70 &&
                           Convert.ToDouble(txtHT.Text) >= -30 && Convert.ToDouble(txtHT.Text) <= 70 &&
                           Convert.ToDouble(txtLT2.Text) >= -30 && Convert.ToDouble(txtLT2.Text) <= 70 &&
                           Convert.ToDouble(txtHT2.Text) >= -30 && Convert.ToDouble(txtHT2.Text) <= 70))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-30-70]℃!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                    }
                    else
                    {
                        // The Fahrenheit branch uses the same model grouping as the Celsius
                        // branch, with bounds converted from the Celsius ones. For example, -40 ℃
                        // stays -40 ℉ and 85 ℃ becomes 185 ℉.
                        if (DeviceType == DeviceType.TempU06L60)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -76 && Convert.ToDouble(txtLT.Text) <= 320 &&
                           Convert.ToDouble(txtHT.Text) >= -76 && Convert.ToDouble(txtHT.Text) <= 320 &&
                           Convert.ToDouble(txtLT2.Text) >= -76 && Convert.ToDouble(txtLT2.Text) <= 320 &&
                           Convert.ToDouble(txtHT2.Text) >= -76 && Convert.ToDouble(txtHT2.Text) <= 320))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-76-320]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU06L80)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -112 && Convert.ToDouble(txtLT.Text) <= 176 &&
                           Convert.ToDouble(txtHT.Text) >= -112 && Convert.ToDouble(txtHT.Text) <= 176 &&
                           Convert.ToDouble(txtLT2.Text) >= -112 && Convert.ToDouble(txtLT2.Text) <= 176 &&
                           Convert.ToDouble(txtHT2.Text) >= -112 && Convert.ToDouble(txtHT2.Text) <= 176))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-112-176]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU06L100)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -148 && Convert.ToDouble(txtLT.Text) <= 176 &&
                           Convert.ToDouble(txtHT.Text) >= -148 && Convert.ToDouble(txtHT.Text) <= 176 &&
                           Convert.ToDouble(txtLT2.Text) >= -148 && Convert.ToDouble(txtLT2.Text) <= 176 &&
                           Convert.ToDouble(txtHT2.Text) >= -148 && Convert.ToDouble(txtHT2.Text) <= 176))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-148-176]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU06L200)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -328 && Convert.ToDouble(txtLT.Text) <= 176 &&
                           Convert.ToDouble(txtHT.Text) >= -328 && Convert.ToDouble(txtHT.Text) <= 176 &&
                           Convert.ToDouble(txtLT2.Text) >= -328 && Convert.ToDouble(txtLT2.Text) <= 176 &&
                           Convert.ToDouble(txtHT2.Text) >= -328 && Convert.ToDouble(txtHT2.Text) <= 176))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-328-176]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU08 || DeviceType == DeviceType.TempU08B)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 &&
                           Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 &&
                           Convert.ToDouble(txtLT2.Text) >= -22 && Convert.ToDouble(txtLT2.Text) <= 158 &&
                           Convert.ToDouble(txtHT2.Text) >= -22 && Convert.ToDouble(txtHT2.Text) <= 158))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU07B)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -40 && Convert.ToDouble(txtLT.Text) <= 185 &&
                           Convert.ToDouble(txtHT.Text) >= -40 && Convert.ToDouble(txtHT.Text) <= 185 &&
                           Convert.ToDouble(txtLT2.Text) >= -40 && Convert.ToDouble(txtLT2.Text) <= 185 &&
                           Convert.ToDouble(txtHT2.Text) >= -40 && Convert.ToDouble(txtHT2.Text) <= 185))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-40-185]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU07L100)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -148 && Convert.ToDouble(txtLT.Text) <= 212 &&
                           Convert.ToDouble(txtHT.Text) >= -148 && Convert.ToDouble(txtHT.Text) <= 212 &&
                           Convert.ToDouble(txtLT2.Text) >= -148 && Convert.ToDouble(txtLT2.Text) <= 212 &&
                           Convert.ToDouble(txtHT2.Text) >= -148 && Convert.ToDouble(txtHT2.Text) <= 212))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-148-212]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU02 || DeviceType == DeviceType.TempU05)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 &&
                           Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 &&
                           Convert.ToDouble(txtLT2.Text) >= -22 && Convert.ToDouble(txtLT2.Text) <= 158 &&
                           Convert.ToDouble(txtHT2.Text) >= -22 && Convert.ToDouble(txtHT2.Text) <= 158))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU03 || DeviceType == DeviceType.TempU04 || DeviceType == DeviceType.TempU07 || DeviceType == DeviceType.TempU07TH || DeviceType == DeviceType.TempU02A_N)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 &&
                           Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 &&
                           Convert.ToDouble(txtLT2.Text) >= -22 && Convert.ToDouble(txtLT2.Text) <= 158 &&
                           Convert.ToDouble(txtHT2.Text) >= -22 && Convert.ToDouble(txtHT2.Text) <= 158))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                        if (DeviceType == DeviceType.TempU09)
                        {
                            if (!(Convert.ToDouble(txtLT.Text) >= -22 && Convert.ToDouble(txtLT.Text) <= 158 &&
                           Convert.ToDouble(txtHT.Text) >= -22 && Convert.ToDouble(txtHT.Text) <= 158 &&
                           Convert.ToDouble(txtLT2.Text) >= -22 && Convert.ToDouble(txtLT2.Text) <= 158 &&
                           Convert.ToDouble(txtHT2.Text) >= -22 && Convert.ToDouble(txtHT2.Text) <= 158))
                            {
                                MessageBox.Show(Properties.Resources.l_157 + " [-22-158]℉!", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                                return false;
                            }
                        }
                    }

                }

                // Order checks apply only between limits that are both checked. Together they
                // require L2 < L1 < H1 < H2. For example, L2 = -10, L1 = 0, H1 = 30 and H2 = 40
                // pass, while L1 = H1 = 20 fails because the low limit must be strictly below the
                // high limit.
                if (ccbLT.IsChecked == true)
                {
                    if (ccbHT.IsChecked == true && Convert.ToDouble(txtLT.Text) >= Convert.ToDouble(txtHT.Text))
                    {
                        MessageBox.Show(Properties.Resources.l_443, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                if (ccbLT2.IsChecked == true)
                {
                    if (ccbHT2.IsChecked == true && Convert.ToDouble(txtLT2.Text) >= Convert.ToDouble(txtHT2.Text))
                    {
                        MessageBox.Show(Properties.Resources.l_443, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                // The second low limit must be strictly below the first: L1 = 5 with L2 = 5 is
                // rejected.
                if (ccbLT.IsChecked == true)
                {
                    if (ccbLT2.IsChecked == true && Convert.ToDouble(txtLT.Text) <= Convert.ToDouble(txtLT2.Text))
                    {
                        MessageBox.Show(Properties.Resources.l_444, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // The second high limit must be strictly above the first. This check sits after
                // the low-limit checks, so when several rules fail, the user sees the low-limit
                // message first.
                if (ccbHT.IsChecked == true)
                {
                    if (ccbHT2.IsChecked == true && Convert.ToDouble(txtHT.Text) >= Convert.ToDouble(txtHT2.Text))
                    {
                        MessageBox.Show(Properties.Resources.l_445, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }

                // The delay cap depends on the model. 65530 seconds appears as 18:12:10 in the
                // message, because 65530 = 18 × 3600 + 12 × 60 + 10. The larger cap of 356400
                // seconds appears as 99:00:00.
                int delayTimeMax = 65530;
                if (DeviceType == DeviceType.TempU07 ||
                    DeviceType == DeviceType.TempU07B ||
                    DeviceType == DeviceType.TempU07L100 ||
                    DeviceType == DeviceType.TempU07TH||
                    DeviceType == DeviceType.TempU03|| 
                    DeviceType == DeviceType.TempU04||
                    DeviceType == DeviceType.TempU02A_N)
                {
                   // This cap is below the largest delay the boxes allow (99:59:59 = 359999
                   // seconds), so some selectable times are still rejected.
                   delayTimeMax = 356400;
                }
                // The combo texts are the zero-padded item strings, for example "02", and they
                // parse back to whole numbers. A choice of 01:30:15 gives 1 × 3600 + 30 × 60 + 15
                // = 5415 seconds.
                int H1 = Convert.ToInt32(Convert.ToInt32(cbbHT_h.Text) * 60 * 60 + Convert.ToInt32(cbbHT_m.Text) * 60 + Convert.ToInt32(cbbHT_s.Text));
                if (ccbHT.IsChecked == true)
                {
                    // A delay of 0 is allowed, delays of 1 to 9 seconds are rejected, and anything
                    // above the cap is rejected. For example, 00:00:05 = 5 fails, while 00:00:00
                    // and 00:00:10 pass. The check runs only while the limit is checked.
                    if ((H1 > 0 && H1 < 10) || H1 > delayTimeMax)
                    {
                        MessageBox.Show("H1 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(delayTimeMax) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                int H2 = Convert.ToInt32(Convert.ToInt32(cbbHT2_h.Text) * 60 * 60 + Convert.ToInt32(cbbHT2_m.Text) * 60 + Convert.ToInt32(cbbHT2_s.Text));
                if (ccbHT2.IsChecked == true)
                {
                    if ((H2 > 0 && H2 < 10) || H2 > delayTimeMax)
                    {
                        MessageBox.Show("H2 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(delayTimeMax) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                int L1 = Convert.ToInt32(Convert.ToInt32(cbbLT_h.Text) * 60 * 60 + Convert.ToInt32(cbbLT_m.Text) * 60 + Convert.ToInt32(cbbLT_s.Text));
                if (ccbLT.IsChecked == true)
                {
                    if ((L1 > 0 && L1 < 10) || L1 > delayTimeMax)
                    {
                        MessageBox.Show("L1 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(delayTimeMax) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
                int L2 = Convert.ToInt32(Convert.ToInt32(cbbLT2_h.Text) * 60 * 60 + Convert.ToInt32(cbbLT2_m.Text) * 60 + Convert.ToInt32(cbbLT2_s.Text));
                if (ccbLT2.IsChecked == true)
                {
                    if ((L2 > 0 && L2 < 10) || L2 > delayTimeMax)
                    {
                        MessageBox.Show("L2 " + Properties.Resources.l_159 + " [" + GetTimeString(10) + "," + GetTimeString(delayTimeMax) + "]", Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
                        return false;
                    }
                }
              
                // Writing starts only after every check has passed, so a rejected dialog leaves
                // the entries as they were. Disabled limits still get their box values written,
                // with the Enable flag set to false.
                if (_AlarmSettingList.Count > 0)
                {
                    var customCfg = _AlarmSettingList[0];
                    if (ccbLT.IsChecked == true)
                        customCfg.L_Enable = true;
                    else
                        customCfg.L_Enable = false;
                    // The text is parsed again here. It cannot throw at this point, because the
                    // same text already parsed during the range checks.
                    customCfg.L = Convert.ToDouble(txtLT.Text.ToString());
                    customCfg.L_AlarmType = cbbAlarmTypeLT.SelectedIndex;
                    customCfg.L_DelayTime = L1;

                    if (ccbHT.IsChecked == true)
                        customCfg.H_Enable = true;
                    else
                        customCfg.H_Enable = false;
                    customCfg.H = Convert.ToDouble(txtHT.Text.ToString());
                    customCfg.H_AlarmType = cbbAlarmTypeHT.SelectedIndex;
                    customCfg.H_DelayTime = H1;
                }
                
                // With a one-entry list, the level-2 rows are validated above but never stored.
                if (_AlarmSettingList.Count > 1)
                {
                    var customCfg = _AlarmSettingList[1];
                    if (ccbLT2.IsChecked == true)
                        customCfg.L_Enable = true;
                    else
                        customCfg.L_Enable = false;
                    customCfg.L = Convert.ToDouble(txtLT2.Text.ToString());
                    customCfg.L_AlarmType = cbbAlarmTypeLT2.SelectedIndex;
                    customCfg.L_DelayTime = L2;

                    if (ccbHT2.IsChecked == true)
                        customCfg.H_Enable = true;
                    else
                        customCfg.H_Enable = false;
                    customCfg.H = Convert.ToDouble(txtHT2.Text.ToString());
                    customCfg.H_AlarmType = cbbAlarmTypeHT2.SelectedIndex;
                    customCfg.H_DelayTime = H2;
                 
                }
                // Returning true lets btnSubmit_Click set DialogResult, which closes the dialog.
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            // Reached only after an exception, for example when a box holds text that is not a
            // number. The exception message is shown as a warning on this path.
            return false;
        }
        /// <summary>
        /// Builds end - begin + 1 items, padded to four digits. For example, begin 998 and end 1000
        /// give "0998", "0999" and "1000". The first item is selected.
        /// </summary>
        private void SetComboBoxYear(ComboBox cbb, int begin, int end)
        {
            string[] yearList = new string[end - begin + 1];
            for (int i = 0; i <= end - begin; i++)
            {
                yearList[i] = (begin + i).ToString().PadLeft(4, '0');
            }
            cbb.ItemsSource = yearList;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Fills the box with "01" to "12" and selects the first item.
        /// </summary>
        private void SetComboBoxMonth(ComboBox cbb)
        {
            string[] monthList = new string[12];
            for (int i = 0; i < 12; i++)
            {
                monthList[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = monthList;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Always fills 31 items, "01" to "31", whatever the month, and selects the first.
        /// </summary>
        private void SetComboBoxDay(ComboBox cbb)
        {
            string[] dayList = new string[31];
            for (int i = 0; i < 31; i++)
            {
                dayList[i] = (i + 1).ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = dayList;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Builds max + 1 items from "00" up to max, padded to two digits, so item i reads as i.
        /// For example, max 59 gives 60 items, "00" to "59". Numbers of three digits or more are
        /// not padded further.
        /// </summary>
        private void SetComboBox(ComboBox cbb, int max)
        {
            string[] list = new string[max + 1];
            for (int i = 0; i <= max; i++)
            {
                list[i] = i.ToString().PadLeft(2, '0');
            }
            cbb.ItemsSource = list;
            cbb.SelectedIndex = 0;
        }
        /// <summary>
        /// Enables or disables every H2 control together and always unchecks ccbHT2, even when
        /// enabling. Every caller therefore also clears H2's check box.
        /// </summary>
        public void HT2(bool enable)
        {
            ccbHT2.IsEnabled = enable;
            // Clearing the check box even when enabling means H2 always has to be re-checked by
            // the user, or by ShowConfig's entry-1 block, after this call.
            ccbHT2.IsChecked = false;
            txtHT2.IsEnabled = enable;
            cbbAlarmTypeHT2.IsEnabled = enable;
            cbbHT2_h.IsEnabled = enable;
            cbbHT2_m.IsEnabled = enable;
            cbbHT2_s.IsEnabled = enable;
        }
        public void LT2(bool enable)
        {
            ccbLT2.IsEnabled = enable;
            ccbLT2.IsChecked = false;
            txtLT2.IsEnabled = enable;
            cbbAlarmTypeLT2.IsEnabled = enable;
            cbbLT2_h.IsEnabled = enable;
            cbbLT2_m.IsEnabled = enable;
            cbbLT2_s.IsEnabled = enable;
        }

        /// <summary>
        /// Level 1 works as a pair: checking or unchecking H1 does the same to L1, and it also
        /// enables or disables level 2.
        /// </summary>
        private void ccbHT_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked set from code does not raise ccbLT's Click, so the two handlers do not
            // call each other back and forth.
            ccbLT.IsChecked = ccbHT.IsChecked;
            if (ccbHT.IsChecked==true)
            {
                ccbHT2.IsEnabled = true;
                ccbLT2.IsEnabled = true;
                LT2(true);
                HT2(true);
            }
            else
            {
                // The explicit unchecking and disabling repeat what LT2(false) and HT2(false) do
                // next, so level 2 ends up off either way.
                ccbHT2.IsChecked = false;
                ccbHT2.IsEnabled = false;
                ccbLT2.IsChecked = false;
                ccbLT2.IsEnabled = false;
                LT2(false);
                HT2(false);
            }
            
        }

        /// <summary>
        /// Mirrors ccbHT_Click: L1 drives H1 in the same way, and level 2 follows the shared state.
        /// </summary>
        private void ccbLT_Click(object sender, RoutedEventArgs e)
        {
            ccbHT.IsChecked = ccbLT.IsChecked;
            if (ccbLT.IsChecked == true)
            {
                ccbHT2.IsEnabled = true;
                ccbLT2.IsEnabled = true;
                LT2(true);
                HT2(true);
            }
            else
            {
                ccbHT2.IsChecked = false;
                ccbHT2.IsEnabled = false;
                ccbLT2.IsChecked = false;
                ccbLT2.IsEnabled = false;
                LT2(false);
                HT2(false);
            }
        }

        /// <summary>
        /// Undoes a click that would check H2 while H1 is unchecked. This keeps level 2 from being
        /// on without level 1, even if the box is still enabled.
        /// </summary>
        private void ccbHT2_Click(object sender, RoutedEventArgs e)
        {
            if (ccbHT2.IsChecked==true && ccbHT.IsChecked==false)
            {
                ccbHT2.IsChecked = false;
            }
        }

        /// <summary>
        /// Same rule as for H2: L2 cannot stay checked while L1 is unchecked.
        /// </summary>
        private void ccbLT2_Click(object sender, RoutedEventArgs e)
        {
            if (ccbLT2.IsChecked == true && ccbLT.IsChecked == false)
            {
                ccbLT2.IsChecked = false;
            }
        }

        /// <summary>
        /// int转换为时分秒
        /// </summary>
        /// <param name="second"></param>
        /// <returns>数组0为小时；1为分;2为秒</returns>
        public int[] GetTime(int second)
        {
            // Whole days are folded into the hour part, so hours can go past 23. For example,
            // 90000 seconds is 1 day and 1 hour, which gives {25, 0, 0}.
            TimeSpan ts = TimeSpan.FromSeconds(second);
            return new int[] { ts.Hours + ts.Days * 24, ts.Minutes, ts.Seconds };
        }
        /// <summary>
        /// Formats seconds as HH:MM:SS, each part padded to two digits. For example, 10 gives
        /// "00:00:10" and 356400 gives "99:00:00". Hours of 100 or more print as three digits.
        /// </summary>
        public string GetTimeString(int second)
        {
            int[] ts = GetTime(second);
            return ts[0].ToString().PadLeft(2, '0') + ":" + ts[1].ToString().PadLeft(2, '0') + ":" + ts[2].ToString().PadLeft(2, '0');
        }
        /// <summary>
        /// The dialog stays open when validation fails, so the user can correct the values and
        /// press OK again.
        /// </summary>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is set only on success. In WPF, setting it on a window opened with
            // ShowDialog closes the window and returns that value to the caller.
            if (GetConfig()==true)
            {
                DialogResult = true;
            }
        }

        /// <summary>
        /// Closes with false without calling GetConfig. The list entries are not written on this
        /// path, though the list still holds any entries the constructor created.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
