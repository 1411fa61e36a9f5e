/*
 * Sets up the main window's startup and its link to the device service held in _AppServer. The
 * constructor allows only one running process, then subscribes to service events that form a
 * chain: connecting asks for device info, valid info asks for the configuration, the configuration
 * asks for the status, and the status asks for the report, which is then displayed. Each handler
 * sets the calling thread's culture to AppServer.AppLanguage and queues its control updates
 * through Dispatcher.BeginInvoke. A one-second timer refreshes the clock and status line and
 * checks idle time for login protection. The Loaded handler starts the service, loads settings and
 * fills the selection lists, and ShowMenu switches which panel grid is visible.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Record capacity for the connected device; OnDeviceInfo resets it to 32000 and raises or
        /// lowers it per device type.
        /// </summary>
        public int MaxMumberOfRecords = 32000;
        public string TimeFormat = "yyyy/MM/dd HH:mm:ss";
        public XmlSerializer ConfigTempXmlConvert = new XmlSerializer(typeof(DeviceConfig));
        /// <summary>
        /// Configuration folder under the application data path; the trailing backslash lets a file
        /// name be appended directly.
        /// </summary>
        public readonly string ConfigTempFilePath = AppServer.AppDataPath + "Config\\";
        public int PageIndex = 1;
        public int PageSize = 20;
        /// <summary>
        /// The query range runs from the start of 2019 to one day after the window was created;
        /// EndTime is fixed at construction and does not move forward while the program runs.
        /// </summary>
        public long BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime("2019/01/01 00:00:00"));
        public long EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));

        //系统日志
        public int SystemLog_PageIndex = 1;
        /// <summary>
        /// The system log pages and range are kept separate from the report query fields above, so
        /// each view keeps its own page position.
        /// </summary>
        public int SystemLog_PageSize = 23;
        public long SystemLog_BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime("2019/01/01 00:00:00"));
        public long SystemLog_EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1));

        /// <summary>
        /// The XmlSerializer instances are created once per window and then reused.
        /// </summary>
        public XmlSerializer PrivateXmlConvert = new XmlSerializer(typeof(Report));
        public XmlSerializer SettingXmlConvert = new XmlSerializer(typeof(Setting));
        public XmlSerializer FDASettingXmlConvert = new XmlSerializer(typeof(FDASetting));
        /// <summary>
        /// The timer compares this with the current time and refreshes the status line once more
        /// than five seconds have passed.
        /// </summary>
        public DateTime LastStatusTime = DateTime.Now;

        public MainWindow()
        {
            InitializeComponent();

            // If another process with the same name is already running, this instance shuts down.
            // The return is needed because Shutdown does not stop the rest of the constructor,
            // which would otherwise create the service and start the timer.
            if (System.Diagnostics.Process.GetProcessesByName(System.Diagnostics.Process.GetCurrentProcess().ProcessName).Length > 1)
            {
                System.Windows.Application.Current.Shutdown();
                return;
            }

            // Both sides are upper-cased, so any casing of "en-US" switches the window font to
            // Arial.
            if (AppServer.AppLanguage.ToUpper() == "en-US".ToUpper())
            {
                FontFamily = new FontFamily("Arial");
            }

            _AppServer = new AppServer();

            // First step of the chain. It clears the read-only and save-disabled flags so the new
            // connection goes through the full sequence, enables the device buttons, shows the
            // loading indicator, and requests device info after a one-second pause on the thread
            // that raised the event.
            _AppServer.OnConnected += () =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                // Control updates are queued on the UI dispatcher; the flag resets and status
                // calls below can run before they are applied.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    labConnectStatus.Content = Properties.Resources.l_136;
                    btnConfig.IsEnabled = true;
                    btnReadConfig.IsEnabled = true;
                    btnSaveConfig.IsEnabled = true;
                    btnConfigTemp.IsEnabled = true;
                    btnConfigTempOpen.IsEnabled = true;
                    btnDisConnection.Visibility = Visibility.Visible;
                    _loading.Visibility = Visibility.Visible;
                }));

                IsOnlyReadConfig = false;
                DisableSaveConfig = false;
                SetStatus(Properties.Resources.l_137);
                Thread.Sleep(1000);
                SetStatus(Properties.Resources.l_138);
                _AppServer.GetDeviceInfo();
            };

            // On disconnect the device panel is reset to placeholders, the statistics are cleared
            // with a null report, and the device buttons are disabled. If the report or
            // configuration panel is open, the view returns to the device panel.
            _AppServer.OnDisconnected += () =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/NotConnected.png"));

                    labDeviceType.Content = "";
                    labID.Content = "--";
                    labFirmwareVersion.Content = "--";
                    ShowStatistical(null);

                    labConnectStatus.Content = Properties.Resources.l_139;

                    btnConfig.IsEnabled = false;
                    btnReadConfig.IsEnabled = false;
                    btnSaveConfig.IsEnabled = false;
                    btnConfigTemp.IsEnabled = false;
                    btnConfigTempOpen.IsEnabled = false;

                    btnDisConnection.Visibility = Visibility.Hidden;
                    _loading.Visibility = Visibility.Collapsed;

                    // The report and configuration panels rely on a connected device, so they are
                    // replaced by panel 0 (the device panel).
                    if (gReport.Visibility == Visibility.Visible || gConfig.Visibility == Visibility.Visible)
                    {
                        ShowMenu(0);
                    }
                }));

                // _Device is cleared right away, outside the queued UI block, so later status
                // handlers find no device.
                _Device = null;
                SetStatus(Properties.Resources.l_140);

                Thread.Sleep(1000);
                // The extra status message is shown only when IsUseRemoveDevice is false.
                if (!_AppServer.IsUseRemoveDevice)
                {
                    SetStatus(Properties.Resources.l_264);
                }
            };

            // Checks the reported device. A null device or an Unknown type stops the chain with a
            // toast. A known type whose firmware is below the minimum for its model also stops the
            // chain. Otherwise the capacity, image, labels and _Device are set and the
            // configuration is requested.
            _AppServer.OnDeviceInfo += (device) =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (device == null || device.DType == DeviceType.Unknown)
                    {
                        SetStatus(Properties.Resources.l_141);
                        labDeviceType.Content = Properties.Resources.l_141;
                        labID.Content = "--";
                        labFirmwareVersion.Content = "--";

                        WpfControls.ToastWin.Show(Properties.Resources.l_257);

                        _loading.Visibility = Visibility.Collapsed;
                    }
                    else
                    {
                        // Minimum firmware versions per model: TempU03 needs 321, TempU04 needs
                        // 104 and TempU02 needs 508. Older firmware never reaches GetDeviceConfig,
                        // so the loading indicator is hidden here.
                        if ((device.DType == DeviceType.TempU03 && device.FirmwareVersion < 321)
                         || (device.DType == DeviceType.TempU04 && device.FirmwareVersion < 104)
                         || (device.DType == DeviceType.TempU02 && device.FirmwareVersion < 508))
                        {
                            SetStatus(Properties.Resources.l_142);

                            WpfControls.ToastWin.Show(Properties.Resources.l_256);

                            _loading.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            // The default is restored first so a previous device's capacity does
                            // not carry over. The later checks override it; for example TempU12
                            // gets 25920 and TempU02A_N gets 68000.
                            MaxMumberOfRecords = 32000;
                            if (device.DType == DeviceType.TempU07 || device.DType == DeviceType.TempU07TH)
                            {
                                MaxMumberOfRecords = 34560;
                            }
                            if (device.DType == DeviceType.TempU02A_N)
                            {
                                MaxMumberOfRecords = 68000;
                            }
                            if (device.DType == DeviceType.VELTEVEX801_L40)
                            {
                                MaxMumberOfRecords = 34560;
                            }
                            if (device.DType == DeviceType.TempU12)
                            {
                                MaxMumberOfRecords = 25920;
                            }

                            // The neutral version shows a generic connected image. The other
                            // version loads a per-type image named after the DeviceType value and
                            // falls back to NoDevice.png if creating the image throws.
                            if (AppServer.IsNeutralVersion)
                            {
                                imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Connected.png"));
                                labDeviceType.Content = Device.GetDeviceTypeName(device.DType);
                            }
                            else
                            {
                                try
                                {
                                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/" + device.DType.ToString() + ".png"));
                                }
                                catch (Exception)
                                {
                                    imgDeviceType.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Device/NoDevice.png"));
                                }

                                labDeviceType.Content = Device.GetDeviceTypeName(device.DType) ?? "";
                            }
                            labID.Content = device.ID;

                            try
                            {
                                // A dot is inserted after the first digit, so 508 becomes "5.08"
                                // and 104 becomes "1.04". If that throws, the catch shows the
                                // number without a dot.
                                labFirmwareVersion.Content = device.FirmwareVersion.ToString().Substring(0, 1) + "." + device.FirmwareVersion.ToString().Substring(1);
                            }
                            catch (Exception)
                            {
                                labFirmwareVersion.Content = device.FirmwareVersion.ToString();
                            }

                            // _Device holds a clone rather than the event's object itself, and the
                            // status handler later reads it.
                            _Device = (Device)device.Clone();

                            SetStatus(Properties.Resources.l_143);
                            _AppServer.GetDeviceConfig();
                        }
                    }
                }));
            };
            // A null configuration ends the chain and hides the loader. Otherwise the
            // configuration and the temp list are shown. In read-only mode the chain stops here
            // and the buttons are re-enabled; in normal mode the device status is requested next.
            _AppServer.OnGetDeviceConfig += (config) =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (config == null)
                    {
                        _loading.Visibility = Visibility.Collapsed;

                        return;
                    }

                    ShowConfig(config);

                    ShowConfigTemp();

                    // IsOnlyReadConfig is cleared before returning, so the next configuration
                    // event without a new read-only request continues to the status step.
                    if (IsOnlyReadConfig)
                    {
                        IsOnlyReadConfig = false;

                        SetStatus(Properties.Resources.l_251);
                        WpfControls.ToastWin.Show(Properties.Resources.l_251);

                        btnReadConfig.IsEnabled = true;
                        // The save button is re-enabled only if the status handler has not locked
                        // saving for this device.
                        if (!DisableSaveConfig)
                        {
                            btnSaveConfig.IsEnabled = true;
                        }

                        return;
                    }
                    SetStatus(Properties.Resources.l_143);
                    _AppServer.GetDeviceStatus();
                }));
            };
            // Result of writing the configuration. Either outcome shows a message and a toast,
            // then re-enables the read button, and the save button too unless saving is locked.
            _AppServer.OnSetDeviceConfig += (status) =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (status)
                    {
                        SetStatus(Properties.Resources.l_145);
                        WpfControls.ToastWin.Show(Properties.Resources.l_145);
                    }
                    else
                    {
                        SetStatus(Properties.Resources.l_147);
                        WpfControls.ToastWin.Show(Properties.Resources.l_147);
                    }
                    if (!DisableSaveConfig)
                    {
                        btnSaveConfig.IsEnabled = true;
                    }
                    btnReadConfig.IsEnabled = true;
                }));
            };
            // Decides whether saving the configuration is locked, using the device type, startMode
            // and stopMode, then requests the report. Nothing here sets DisableSaveConfig back to
            // false; only OnConnected does, so a lock lasts until the next connection.
            _AppServer.OnGetDeviceStatus += (status, startMode, stopMode) =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (_Device != null)
                    {
                        // TempU02 and TempU05 are always locked.
                        if (_Device.DType == DeviceType.TempU02 || _Device.DType == DeviceType.TempU05)
                        {
                            DisableSaveConfig = true;
                        }
                        // These four types are locked whenever stopMode is above 0.
                        if (_Device.DType == DeviceType.TempU08 || _Device.DType == DeviceType.TempU08B || _Device.DType == DeviceType.TempU09 || _Device.DType == DeviceType.TempU12)
                        {
                            if (stopMode > 0)
                            {
                                DisableSaveConfig = true;
                            }
                        }
                        // TempU02A_N is locked only if startMode is not 3 and stopMode is above 0.
                        // For example, startMode 3 with stopMode 1 leaves saving enabled, while
                        // startMode 1 with stopMode 1 locks it.
                        if (_Device.DType == DeviceType.TempU02A_N)
                        {
                            if (startMode != 3 && stopMode > 0)
                            {
                                DisableSaveConfig = true;
                            }
                        }
                        if (DisableSaveConfig)
                        {
                            btnSaveConfig.IsEnabled = false;
                        }
                    }

                    SetStatus(Properties.Resources.l_144);
                    _AppServer.GetReport();
                }));
            };
            // Last step of the chain. The read is written to the system log; a null report logs ID
            // 0 and an empty device ID. The loader is then hidden and the statistics and report
            // are shown, both also accepting null.
            _AppServer.OnGetReport += (report) =>
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                AppServer.InSystemLog(LogType.System, OP.DeviceData, AppServer.LoginUserID, report?.ID ?? 0, String.Format(Properties.Resources.l_400, report?.DeviceID ?? ""));

                SetStatus(Properties.Resources.l_148);

                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    _loading.Visibility = Visibility.Collapsed;

                    ShowStatistical(report);
                    ShowReport(report);
                }));
            };

            Loaded += MainWindow_Loaded;

            bool isloginProtection = false;//只能触发一次

            // Timer ticks come from System.Timers.Timer on pool threads, so control updates go
            // through the dispatcher. The whole tick body is inside a try with an empty catch, so
            // an exception skips the rest of that tick and the timer keeps running.
            _Timer = new System.Timers.Timer(1000);//实例化Timer类，设置间隔时间为1000毫秒(1秒)
            _Timer.Enabled = true;
            _Timer.Elapsed += new System.Timers.ElapsedEventHandler((object sender, System.Timers.ElapsedEventArgs e) =>
            {
                //自动刷新时间
                try
                {
                    // While the service is reading or writing, the tick does nothing, so the clock
                    // and status line pause during device I/O.
                    if (_AppServer.IsReadWrite)
                    {
                        return;
                    }

                    //每秒刷新一次时间
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        // The clock is computed from UTC plus the hour and minute offsets set in
                        // MainWindow_Loaded. For +5 and 30 it shows UTC plus 5 hours 30 minutes in
                        // TimeFormat.
                        txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
                    }));

                    // Refreshes the status line. When connected with a known report type, it shows
                    // the type name followed by resource l_136. When disconnected, it shows l_264,
                    // but only if IsUseRemoveDevice is false.
                    if ((DateTime.Now - LastStatusTime).TotalSeconds > 5)
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                        if (_AppServer.IsConnected)
                        {
                            if (_AppServer._Report != null && _AppServer._Report.DType != DeviceType.Unknown)
                            {
                                SetStatus(_AppServer._Report.GetDeviceTypeName() + " " + Properties.Resources.l_136);
                            }
                        }
                        else
                        {
                            if (!_AppServer.IsUseRemoveDevice)
                            {
                                SetStatus(Properties.Resources.l_264);
                            }
                        }
                    }

                    // The flag is set before the check and put back when the idle limit is not
                    // reached. Once the limit is reached it stays set, so only one logout dialog
                    // and restart is ever queued.
                    if (!isloginProtection)//只能触发一次
                    {
                        isloginProtection = true;
                        // GetIdleTick is divided by 1000 and compared with LoginProtectionTime
                        // times 60. For a limit of 10 this means 600 seconds, so an idle tick
                        // above 600000 triggers the logout. A limit of 0 turns the check off.
                        if (_AppServer.FDASetting.LoginProtectionTime > 0 && GetIdleTick() / 1000 > _AppServer.FDASetting.LoginProtectionTime * 60)
                        {
                            this.Dispatcher.BeginInvoke((Action)(() =>
                            {
                                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                                // ServiceNotification displays the message box on the active
                                // desktop even though it is not owned by this window.
                                MessageBox.Show(Properties.Resources.l_426, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation,
                                  MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                AppServer.InSystemLog(LogType.System, OP.Logout, Properties.Resources.l_415);

                                IsRestart = true;
                                // Restart launches a new process and Shutdown closes this one.
                                // IsRestart is set first so other code can tell this shutdown is a
                                // restart.
                                System.Windows.Forms.Application.Restart();
                                System.Windows.Application.Current.Shutdown();
                            }));
                        }
                        else
                        {
                            isloginProtection = false;//只能触发一次
                        }

                    }
                }
                catch (Exception)
                {

                }
            });//到达时间的时候执行事件
            _Timer.Start();//启动定时器
        }
        /// <summary>
        /// Runs once the window has loaded. It starts the device service, shows the device panel,
        /// loads the app and FDA settings (using defaults when a file gives null), starts a
        /// background check for password expiry, applies FDA visibility rules, and fills the time
        /// zone, time, configuration and system log lists before showing the settings and checking
        /// for updates.
        /// </summary>
        protected void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // If the process already runs as administrator, the run-as-administrator button is
            // disabled.
            if (AppServer.CheckAdministrator())
            {
                btnRunAsAdministrator.IsEnabled = false;
            }

            // The service starts only here, after all event handlers were attached in the
            // constructor, so its first events reach them.
            _AppServer.Start();

            ShowMenu(0);

            if (AppServer.IsNeutralVersion)
            {
                labCopyright1.Visibility = Visibility.Hidden;
            }

            Setting setting = AppConfigUtil.GetAppSettingConfigFile();
            if (setting == null)
            {
                setting = new Setting();
            }
            // AppSetting and FDASetting are never null after this point; the timer's login check
            // and the FDA branch below read them.
            _AppServer.AppSetting = setting;

            FDASetting fdasetting = AppConfigUtil.GetFDASettingConfigFile();
            if (fdasetting == null)
            {
                fdasetting = new FDASetting();
            }
            _AppServer.FDASetting = fdasetting;

            Task.Factory.StartNew(() =>
            {
                if (AppServer.LoginUser != null && _AppServer.FDASetting != null)
                {
                    // The comparison treats timestamps as milliseconds: PasswordExpireTime in days
                    // times 24 times 3600 times 1000. For 90 days that is 7,776,000,000, which is
                    // beyond the int range; the 24L keeps the arithmetic in long. A yes answer
                    // opens UserInfoWindow, and a true dialog result restarts the program.
                    if (DateTimeUtil.GetTimestamp(DateTime.Now) - AppServer.LoginUser.LastUpdatePassword > _AppServer.FDASetting.PasswordExpireTime * 24L * 3600 * 1000)
                    {
                        this.Dispatcher.BeginInvoke((Action)(() =>
                        {
                            if (MessageBox.Show(String.Format(Properties.Resources.l_425, _AppServer.FDASetting.PasswordExpireTime), Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                var win = new UserInfoWindow(_AppServer);
                                if (win.ShowDialog() == true)
                                {
                                    IsRestart = true;
                                    System.Windows.Forms.Application.Restart();
                                    System.Windows.Application.Current.Shutdown();
                                }
                            }
                        }));
                    }
                }
            });

            // With FDA mode off, the system log, user and login controls and the fourth report
            // item are hidden. With it on, they are shown, the user-management button is shown
            // only to an Administrator, and the name button shows the logged-in name when
            // LoginUserID is above 0.
            if (!_AppServer.AppSetting.FDA)
            {
                btnSystemLog.Visibility = Visibility.Collapsed;
                btnUser.Visibility = Visibility.Collapsed;
                btnUserName.Visibility = Visibility.Collapsed;
                btnUserLogout.Visibility = Visibility.Collapsed;

                gReport_item4.Visibility = Visibility.Collapsed;
            }
            else
            {
                btnSystemLog.Visibility = Visibility.Visible;
                btnUserName.Visibility = Visibility.Visible;
                btnUserLogout.Visibility = Visibility.Visible;

                gReport_item4.Visibility = Visibility.Visible;

                if (AppServer.LoginUserID > 0)
                {
                    btnUserName.Content = string.IsNullOrEmpty(AppServer.LoginUserName) ? "" : AppServer.LoginUserName;
                }
                if (AppServer.LoginUser != null && AppServer.LoginUser.UserType == UserType.Administrator)
                {
                    btnUser.Visibility = Visibility.Visible;
                }
                else
                {
                    btnUser.Visibility = Visibility.Collapsed;
                }
            }

            txtID.IsEnabled = false;

            TimeZoneList = Model.TimeZone.GetTimeZoneList();

            // The time zone combo box lists only the names, in the same order as TimeZoneList.
            string[] timeZoneNames = new string[TimeZoneList.Count];
            for (int i = 0; i < TimeZoneList.Count; i++)
            {
                timeZoneNames[i] = TimeZoneList[i].TimeZoneName;
            }
            cbbTimeZone.ItemsSource = timeZoneNames;

            // The minute choices "00" to "59" are zero-padded so they match the padded string set
            // as SelectedValue below.
            string[] minutes = new string[60];
            for (int i = 0; i < 60; i++)
            {
                minutes[i] = i.ToString().PadLeft(2, '0');
            }
            cbbTimeZoneMinute.ItemsSource = minutes;

            try
            {
                // The local UTC offset in hours is formatted with the invariant culture and split
                // at the dot. For example 5.5 gives "5" and "5", and "5" padded to "50" times 0.6
                // gives 30 minutes; 5.75 gives 45 minutes. The minute sign follows the hour text,
                // so -3.5 gives -3 and -30, and -0.5 gives 0 and -30.
                string[] _temp = System.TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).TotalHours.ToString(CultureInfo.InvariantCulture).Split('.');
                if (_temp.Length > 1)
                {
                    _TimeZone = Convert.ToInt32(_temp[0]);
                    _TimeZone_Min = (_temp[0].StartsWith("-") ? -1 : 1) * Convert.ToInt32(Convert.ToInt32(_temp[1].PadRight(2, '0')) * 0.6d);
                }
                else
                {
                    _TimeZone = Convert.ToInt32(_temp[0]);
                }

                // The selected value is matched as text: "+5" for positive offsets, "UTC" for zero
                // and "-3" for negative ones. If parsing throws, the catch selects UTC.
                cbbTimeZone.SelectedValue = _TimeZone > 0 ? "+" + _TimeZone.ToString() : _TimeZone == 0 ? "UTC" : _TimeZone.ToString();
                cbbTimeZoneMinute.SelectedValue = Math.Abs(_TimeZone_Min).ToString().PadLeft(2, '0');
            }
            catch (Exception)
            {
                cbbTimeZone.SelectedValue = "UTC";
            }

            // en-US offers month-first and day-first formats; any other language offers only the
            // year-first format.
            if (AppServer.AppLanguage == "en-US")
            {
                cbbTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS" };
            }
            else
            {
                cbbTimeFormat.ItemsSource = new string[] { "YY/MM/DD HH:MM:SS" };
            }
            cbbTimeFormat.SelectedIndex = 0;

            cbbChartSet.ItemsSource = new string[] { Properties.Resources.l_149, Properties.Resources.l_150 };
            cbbChartSet.SelectedIndex = 0;

            txtDeviceDateTime.IsEnabled = false;
            // The clock is filled in once right away, so it shows a value before the first timer
            // tick.
            txtDateTime.Text = DateTime.UtcNow.AddHours(_TimeZone).AddMinutes(_TimeZone_Min).ToString(TimeFormat);
            txtDateTime.IsEnabled = false;

            // The start time selectors begin disabled.
            cbbStartTime_y.IsEnabled = false;
            cbbStartTime_mm.IsEnabled = false;
            cbbStartTime_d.IsEnabled = false;
            cbbStartTime_h.IsEnabled = false;
            cbbStartTime_m.IsEnabled = false;
            cbbStartTime_s.IsEnabled = false;

            //时间
            SetComboBox(cbbLCD_m, 4);
            SetComboBox(cbbLCD_s, 59);

            SetComboBox(cbbBuzzer_m, 30);
            SetComboBox(cbbBuzzer_s, 59);

            SetComboBox(cbbInterval_h, 99);
            SetComboBox(cbbInterval_m, 59);
            SetComboBox(cbbInterval_s, 59);
            cbbLogCycle.ItemsSource = new string[] { "6", "15", "30", "60", "90", "120", "150", "180" };
            cbbLogCycle.SelectedIndex = 0;

            cbbFileType.ItemsSource = new string[] { "PDF+CSV", "PDF", "CSV" };
            cbbFileType.SelectedIndex = 0;

            SetComboBox(cbbDelayTime_h, 72);
            SetComboBox(cbbDelayTime_m, 59);
            SetComboBox(cbbDelayTime_s, 0);

            SetComboBox(cbbAlarmDelayTime_h, 16);
            SetComboBox(cbbAlarmDelayTime_m, 59);
            SetComboBox(cbbAlarmDelayTime_s, 59);

            SetComboBoxYear(cbbStartTime_y, 2018, 2030);
            SetComboBoxMonth(cbbStartTime_mm);
            SetComboBoxDay(cbbStartTime_d);
            SetComboBox(cbbStartTime_h, 23);
            SetComboBox(cbbStartTime_m, 59);
            SetComboBox(cbbStartTime_s, 59);

            // These indexes pick default values in lists filled by SetComboBox, whose second
            // argument differs per field.
            cbbInterval_m.SelectedIndex = 10;
            cbbDelayTime_m.SelectedIndex = 30;
            cbbLCD_s.SelectedIndex = 15;
            cbbAlarmDelayTime_m.SelectedIndex = 10;

            // The year index is the current year minus 2018, the first year given to
            // SetComboBoxYear. Month and day subtract 1, which assumes those lists start at 1, and
            // hour, minute and second use the value itself.
            cbbStartTime_y.SelectedIndex = System.DateTime.Now.Year - 2018;
            cbbStartTime_mm.SelectedIndex = System.DateTime.Now.Month - 1;
            cbbStartTime_d.SelectedIndex = System.DateTime.Now.Day - 1;
            cbbStartTime_h.SelectedIndex = System.DateTime.Now.Hour;
            cbbStartTime_m.SelectedIndex = System.DateTime.Now.Minute;
            cbbStartTime_s.SelectedIndex = System.DateTime.Now.Second;

            // The first entry is resource l_422. The loop skips the enum's first value and, for
            // each other value, looks up a resource named "l_424_" plus its number; a value of 3
            // looks up "l_424_3".
            cbbSystemLog_Operate.Items.Clear();
            cbbSystemLog_Operate.Items.Add(Properties.Resources.l_422);
            for (int i = 1; i < Enum.GetValues(typeof(OP)).Length; i++)
            {
                cbbSystemLog_Operate.Items.Add(Properties.Resources.ResourceManager.GetObject("l_424_" + ((int)Enum.GetValues(typeof(OP)).GetValue(i))));
            }
            if (cbbSystemLog_Operate.Items.Count > 0)
            {
                cbbSystemLog_Operate.SelectedIndex = 0;
            }

            // The first entry is resource l_423, followed by each user name from GetUserList; a
            // null list adds nothing.
            cbbSystemLog_UserName.Items.Clear();
            cbbSystemLog_UserName.Items.Add(Properties.Resources.l_423);
            var userlist = GetUserList();
            if (userlist != null)
            {
                foreach (var model in userlist)
                {
                    cbbSystemLog_UserName.Items.Add(model.UserName);
                }
            }
            if (cbbSystemLog_UserName.Items.Count > 0)
            {
                cbbSystemLog_UserName.SelectedIndex = 0;
            }

            if (AppServer.AppLanguage == "en-US")
            {
                cbbSettingDateTimeFormat.ItemsSource = new string[] { "MM/DD/YY HH:MM:SS", "DD/MM/YY HH:MM:SS" };
            }
            else
            {
                cbbSettingDateTimeFormat.ItemsSource = new string[] { "YY/MM/DD HH:MM:SS" };
            }

            cbbSettingLanguage.ItemsSource = new string[] { "中文", "English" };
            cbbSettingLanguage.SelectedIndex = 0;

            // The FDA explanation is chosen by exact comparison with "en-US"; every other language
            // gets the Chinese text.
            if (AppServer.AppLanguage == "en-US")
            {
                txtSettingFDA.Text = "What is FDA 21 CFR Part 11 Compliance?\n\nThe United States Food and Drug Administration(FDA) issued regulations Title 21 Code of Federal Regulations Part 11 in 1997 and enacted relevant industry guidelines in 2003 to refine the rules. It provides criteria for acceptance of electronic records, signatures, and handwritten signatures executed to electronic records as equivalent to paper records and handwritten signatures executed on paper.Part 11 applies to any record governed by an existing FDA predicate rule that is created, modified, maintained, archived, retrieved, or transmitted using computers and / or saved on durable storage media.\n\n21 CFR Part 11 is widely accepted and implemented by biomedical companies, hospitals, research institutes and laboratories in the United States.Since issued, it has spread around the world.Although not mandatory, it is generally accepted and used in Europe and Asia.Any pharmaceuticals, biomedical related equipment, or information systems exported to the United States should comply with 21 CFR Part 11 regulations, which if violated, can deprive the exporter by the FDA of its right to sell goods to the United States.";
            }
            else
            {
                txtSettingFDA.Text = "      什么是 FDA 21 CFR Part 11 合规？\n\n      美国食品药品管理局（FDA）于 1997 年颁布了《联邦规章典集》第 21 章第 11 部分（21 CFR Part 11），并于 2003 年颁布相关行业指南来细化有关规则。在 21 CFR Part 11 规定中，电子记录被认为具有与书面记录和手写签名同等的效力，适用于任何由现有的 FDA 规则管理的、使用计算机创建、修改、维护、存档、检索、传输的或保存于持久存储介质中的记录。\n\n      21 CFR Part 11 被美国的生物医药企业、医院、研究所和实验室广泛接受和遵照执行。自颁布以来已被推广至全球，虽然没有强制性，但被欧洲、亚洲等地国家普遍接受和使用。出口到美国的药物、生物医药相关设备或者信息系统，都应该符合 21 CFR Part 11 的规定。如若违反，FDA 将根据规定剥夺出口到美国的权利。";
            }

            ShowSetting();

            labVersion.Content = GetVersion();

            AppCheckUpdate(false);
        }

        /// <summary>
        /// Shows one panel by index: 0 is device, 1 report, 2 configuration, 3 data, 4 import and
        /// export, 5 backup, 6 settings, 7 info and 8 system log. Each panel is hidden in turn and
        /// the matching one is shown.
        /// </summary>
        public void ShowMenu(int i)
        {
            gDevice.Visibility = Visibility.Hidden;
            if (i == 0)
            {
                gDevice.Visibility = Visibility.Visible;
            }

            gReport.Visibility = Visibility.Hidden;
            if (i == 1)
            {
                // With the report button disabled the method returns here, after hiding only
                // gDevice and gReport; the later panels keep their current visibility.
                if (!btnReport.IsEnabled)
                {
                    return;
                }

                // The report is redrawn from _Report each time this panel is opened.
                ShowReport(_Report);

                gReport.Visibility = Visibility.Visible;
            }

            gConfig.Visibility = Visibility.Hidden;
            if (i == 2)
            {
                // Likewise, a disabled configuration button returns after hiding gConfig and
                // leaves the later panels as they were.
                if (!btnConfig.IsEnabled)
                {
                    return;
                }

                gConfig.Visibility = Visibility.Visible;
            }

            gData.Visibility = Visibility.Hidden;
            if (i == 3)
            {
                gData.Visibility = Visibility.Visible;
            }

            gImportExport.Visibility = Visibility.Hidden;
            if (i == 4)
            {
                gImportExport.Visibility = Visibility.Visible;
            }

            gBackup.Visibility = Visibility.Hidden;
            if (i == 5)
            {
                gBackup.Visibility = Visibility.Visible;
            }

            gSetting.Visibility = Visibility.Hidden;
            if (i == 6)
            {
                gSetting.Visibility = Visibility.Visible;
            }

            gInfo.Visibility = Visibility.Hidden;
            if (i == 7)
            {
                gInfo.Visibility = Visibility.Visible;
            }

            gSystemLog.Visibility = Visibility.Hidden;
            if (i == 8)
            {
                gSystemLog.Visibility = Visibility.Visible;
            }
        }
    }
}
