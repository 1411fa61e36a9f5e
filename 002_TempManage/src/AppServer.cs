/*
 * Stores two settings objects in per-user files and runs the link to one USB data logger, doing
 * each device read or write on a background task and reporting the result through an event.
 * AppConfigUtil writes Setting and FDASetting as JSON, encoded as UTF-8 Base64 text and then
 * AES-encrypted by CryptoHelper, under AppDataPath. AppServer.Start hooks device arrival and
 * removal events and a 3-second timer; both lead to IsFindDevice, which opens the device and
 * raises OnConnected, while removal goes through RemoveDevice and raises OnDisconnected. The five
 * device requests share one IsReadWrite flag, and a request made while the flag is set returns at
 * once without raising its event. Static members hold the logged-in user and cover permission
 * checks, system-log writes and the text formatting of temperatures, humidity, dates and
 * durations.
 */
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Management;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TempManage.Database;
using TempManage.Model;
using TempManage.Services;
using TempManage.Utils;
using Timer = System.Timers.Timer;

namespace TempManage
{
    /// <summary>
    /// Each file name is AppDataPath plus the settings type name, so Setting maps to
    /// ...\TM\Setting.config and, as a read fallback, ...\TM\Setting.xml.
    /// </summary>
    public static class AppConfigUtil
    {
        /// <summary>
        /// 将程序配置写入到配置文件
        /// </summary>
        public static void SetAppSettingConfigFile(Setting setting)
        {
            // File.WriteAllBytes needs the TM folder to exist already, or it throws
            // DirectoryNotFoundException.
            var ConfigFileName = AppServer.AppDataPath + typeof(Setting).Name + ".config";
            try
            {
                string JsonString = Newtonsoft.Json.JsonConvert.SerializeObject(setting);
                // Encoding order is JSON, then UTF-8 bytes, then Base64 text, then AES bytes;
                // GetAppSettingConfigFile undoes these steps in reverse, so both methods must
                // change together.
                byte[] Base64Bytes = CryptoHelper.ToAesEncrypt(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonString)));
                File.WriteAllBytes(ConfigFileName, Base64Bytes);
            }
            catch (Exception)
            {
                // Write errors reach the caller, unlike the read methods, which swallow theirs and
                // return null.
                throw;
            }
        }

        /// <summary>
        /// 从配置文件读取到程序配置
        /// </summary>
        public static Setting GetAppSettingConfigFile()
        {
            var ConfigFileName = AppServer.AppDataPath + typeof(Setting).Name + ".config";

            // A missing .config file returns null at once, so the XML fallback below is only tried
            // when the .config file exists but can't be read.
            if (!File.Exists(ConfigFileName))
            {
                return null;
            }

            Setting setting = null;
            try
            {
                // Decrypts, Base64-decodes, then parses the UTF-8 JSON; a wrong key, damaged file
                // or bad JSON leaves setting null and falls through to the XML attempt.
                var Base64String = Convert.FromBase64String(CryptoHelper.ToAesDecrypt(File.ReadAllBytes(ConfigFileName)));
                setting = Newtonsoft.Json.JsonConvert.DeserializeObject<Setting>(System.Text.Encoding.UTF8.GetString(Base64String));
            }
            catch (Exception)
            {

            }

            if (setting == null)
            {
                //兼容之前版本.
                try
                {
                    // Same base name with .xml, read by XmlSerializer; a missing file or bad XML
                    // is swallowed and null is returned.
                    ConfigFileName = AppServer.AppDataPath + typeof(Setting).Name + ".xml";
                    using (StreamReader reader = new StreamReader(ConfigFileName))
                    {
                        setting = new XmlSerializer(typeof(Setting)).Deserialize(reader) as Setting;
                        reader.Close();
                    }
                }
                catch (Exception)
                {

                }
            }
            return setting;
        }



        /// <summary>
        /// 将FDA配置写入到配置文件
        /// </summary>
        public static void SetFDASettingConfigFile(FDASetting setting)
        {
            // Same scheme as SetAppSettingConfigFile, written to FDASetting.config.
            var ConfigFileName = AppServer.AppDataPath + typeof(FDASetting).Name + ".config";
            try
            {
                string JsonString = Newtonsoft.Json.JsonConvert.SerializeObject(setting);
                byte[] Base64Bytes = CryptoHelper.ToAesEncrypt(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(JsonString)));
                File.WriteAllBytes(ConfigFileName, Base64Bytes);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// 从配置文件读取到程序配置
        /// </summary>
        public static FDASetting GetFDASettingConfigFile()
        {
            // Mirrors GetAppSettingConfigFile for FDASetting, with FDASetting.xml as the fallback.
            var ConfigFileName = AppServer.AppDataPath + typeof(FDASetting).Name + ".config";

            if (!File.Exists(ConfigFileName))
            {
                return null;
            }

            FDASetting setting = null;
            try
            {
                var Base64String = Convert.FromBase64String(CryptoHelper.ToAesDecrypt(File.ReadAllBytes(ConfigFileName)));
                setting = Newtonsoft.Json.JsonConvert.DeserializeObject<FDASetting>(System.Text.Encoding.UTF8.GetString(Base64String));
            }
            catch (Exception)
            {

            }

            if (setting == null)
            {
                //兼容之前版本.
                try
                {
                    ConfigFileName = AppServer.AppDataPath + typeof(FDASetting).Name + ".xml";
                    using (StreamReader reader = new StreamReader(ConfigFileName))
                    {
                        setting = new XmlSerializer(typeof(FDASetting)).Deserialize(reader) as FDASetting;
                        reader.Close();
                    }
                }
                catch (Exception)
                {

                }
            }
            return setting;
        }
    }

    /// <summary>
    /// 应用程序中的单例服务
    /// </summary>
    public class AppServer
    {
        /// <summary>
        /// Polls every 3000 ms for a device while none is connected; it is created in Start and
        /// only stopped in Dispose.
        /// </summary>
        private Timer _Timer;

        protected USBWatcherService _UsbWatcher;

        public static readonly bool IsNeutralVersion = true;

        public event Action OnConnected;

        public event Action OnDisconnected;

        public event Action<Device> OnDeviceInfo;

        public event Action<DeviceConfig> OnGetDeviceConfig;

        public event Action<bool> OnSetDeviceConfig;

        /// <summary>
        /// Arguments are the success flag, then the start mode and stop mode from
        /// DeviceService.GetDeviceStatus.
        /// </summary>
        public event Action<bool, int, int> OnGetDeviceStatus;

        public event Action<Report> OnGetReport;

        public bool IsRunning { get; private set; }

        /// <summary>
        /// Set on a task by IsFindDevice and cleared by RemoveDevice; the timer and the device
        /// requests read it without a lock.
        /// </summary>
        public bool IsConnected { get; private set; }

        /// <summary>
        /// Busy flag shared by GetDeviceInfo, GetDeviceConfig, SetDeviceConfig, GetDeviceStatus and
        /// GetReport.
        /// </summary>
        public bool IsReadWrite { get; private set; }

        /// <summary>
        /// True after a manual disconnect; while it is set the timer does not try to reconnect.
        /// </summary>
        public bool IsUseRemoveDevice { get; private set; }

        /// <summary>
        /// GetDateTimeFormat compares this with exactly "en-US"; any other value picks the
        /// year-first format.
        /// </summary>
        public static string AppLanguage = "en-US";

        /// <summary>
        /// Ends in a backslash, so AppConfigUtil appends file names directly.
        /// </summary>
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\TM\\";

        private DeviceService _DeviceService = new DeviceService();

        /// <summary>
        /// 0 means no logged-in user: AllowPermissions then allows everything and InSystemLog
        /// writes nothing.
        /// </summary>
        public static int LoginUserID = 0;

        public static string LoginUserName = "";

        /// <summary>
        /// Indexed by UserPermissions value, with 1 meaning granted; index 0 set to 1 grants every
        /// permission.
        /// </summary>
        public static int[] LoginUserPermissions = new int[6];

        public static int[] LoginUserEndorsements = null;

        public static User LoginUser = null;

        /// <summary>
        /// 获取设备唯一号
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// Set to null when GetReport starts and to the read result when it ends, so it reads null
        /// while a read is in progress.
        /// </summary>
        public Report _Report { get; private set; }

        public Setting AppSetting { get; set; }

        public FDASetting FDASetting { get; set; }

        /// <summary>
        /// Static, so every AppServer and windows such as FirstPasswordWindow share these
        /// instances; Start initializes both.
        /// </summary>
        public static ReportDbService _ReportDbService = new ReportDbService();

        public static FdaDbService _FdaDbService = new FdaDbService();

        public AppServer()
        {
            IsRunning = false;
            IsConnected = false;
            IsReadWrite = false;
            IsUseRemoveDevice = false;
        }

        public void Start()
        {
            // A second Start while running does nothing; Dispose clears IsRunning again.
            if (IsRunning)
            {
                return;
            }
            IsRunning = true;

            _UsbWatcher = new USBWatcherService();
            // One handler serves both arrival and removal and tells them apart by event class
            // name; the last argument is a 3-second interval for the watcher.
            _UsbWatcher.AddUSBEventWatcher(USBEventHandler, USBEventHandler, new TimeSpan(0, 0, 3));

            _ReportDbService.initialize();
            _FdaDbService.initialize();

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so everything
            // Timer_Elapsed starts runs off the UI thread.
            _Timer = new Timer(3000);
            _Timer.Enabled = true;
            _Timer.Elapsed += Timer_Elapsed;
            _Timer.Start();
        }

        private void Timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // A tick only searches when nothing is connected and the user has not disconnected
                // by hand; exceptions are dropped so later ticks still run.
                if (IsConnected)
                {
                    return;
                }
                if (IsUseRemoveDevice)
                {
                    return;
                }

                IsFindDevice();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Stops polling, closes the device and unhooks the watcher; the static database services
        /// stay as they are.
        /// </summary>
        public void Dispose()
        {
            IsRunning = false;
            if (_Timer != null)
            {
                _Timer.Stop();
            }
            _DeviceService.Dispose();

            if (_UsbWatcher != null)
            {
                _UsbWatcher.RemoveUSBEventWatcher();
            }
            _UsbWatcher = null;
        }

        /// <summary>
        /// Starts 3 s in the past so the first arrival event is handled at once.
        /// </summary>
        DateTime LastIn = DateTime.Now.AddSeconds(-3);
        private void USBEventHandler(object sender, EventArrivedEventArgs e)
        {
            try
            {
                if (e.NewEvent.ClassPath.ClassName == "__InstanceCreationEvent")
                {
                    // Arrival events less than 3 s after the last handled one are dropped: handled
                    // at t=0 s, one at t=2 s is ignored, one at t=3 s goes through.
                    if ((DateTime.Now - LastIn).TotalSeconds < 3)
                    {
                        return;
                    }
                    LastIn = DateTime.Now;

                    // This path ignores IsUseRemoveDevice, so plugging a device in reconnects even
                    // after a manual disconnect.
                    IsFindDevice();
                }
                else if (e.NewEvent.ClassPath.ClassName == "__InstanceDeletionEvent")
                {
                    // Passing true clears IsUseRemoveDevice, so the timer may reconnect later.
                    RemoveDevice(true);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " USBEventHandler => " + ex.Message.ToString());
            }
        }


        private bool IsFinding = false;
        /// <summary>
        /// The lock makes checking and setting IsFinding one step, so the timer and a USB event
        /// cannot both start a search.
        /// </summary>
        private readonly object _FindLock = new object();
        private void IsFindDevice()
        {
            if (IsConnected)
            {
                return;
            }
            lock (_FindLock)
            {
                if (IsFinding)
                {
                    return;
                }
                IsFinding = true;
            }

            // OpenDevice runs on a new task and OnConnected is raised on that task's thread, so
            // WPF handlers need their Dispatcher to touch controls.
            new Task(() =>
            {
                try
                {
                    if (_DeviceService.OpenDevice())
                    {
                        IsConnected = true;
                        if (OnConnected != null)
                        {
                            OnConnected();
                        }
                    }
                }
                catch (Exception)
                {

                }
                // Cleared after success or failure, so the next tick or arrival event can try
                // again.
                IsFinding = false;
            }).Start();
        }

        private bool IsRemoveing = false;
        /// <summary>
        /// isUsbEvent false marks a manual disconnect, which keeps the timer from reconnecting
        /// until a removal event or the device check below clears the flag.
        /// </summary>
        public void RemoveDevice(bool isUsbEvent)
        {
            if (isUsbEvent)
            {
                IsUseRemoveDevice = false;
            }
            else
            {
                IsUseRemoveDevice = true;
            }
            // The flag is set before this check, so a manual call while already disconnected still
            // stops polling.
            if (!IsConnected)
            {
                return;
            }
            if (IsRemoveing)
            {
                return;
            }
            IsRemoveing = true;

            new Task(() =>
            {
                try
                {
                    // On a manual disconnect, if the device handle can no longer be opened the
                    // device is gone, so the flag is cleared and polling resumes for the next
                    // plug-in.
                    if (IsUseRemoveDevice)
                    {
                        SafeFileHandle mDeviceHandle = _DeviceService.FindDevice();
                        if (mDeviceHandle == null || mDeviceHandle.IsInvalid)
                        {
                            IsUseRemoveDevice = false;
                        }
                    }

                    _DeviceService.Dispose();
                    IsConnected = false;
                    if (OnDisconnected != null)
                    {
                        OnDisconnected();
                    }
                }
                catch (Exception)
                {
                    // On an error the link is marked down but OnDisconnected is not raised.
                    IsConnected = false;
                }
                IsRemoveing = false;
            }).Start();
        }

        /// <summary>
        /// OnDeviceInfo receives the device on success, or null when not connected, when the read
        /// fails or on any exception.
        /// </summary>
        public void GetDeviceInfo()
        {
            if (IsReadWrite)
            {
                return;
            }
            IsReadWrite = true;

            new Task(() =>
            {
                try
                {
                    // Each request waits 500 ms on its task before talking to the device.
                    Thread.Sleep(500);
                    if (IsConnected && _DeviceService.GetDeviceInfo())
                    {
                        // Records the device ID in DeviceID before handlers see the device.
                        IsNewDevice(this._DeviceService._Device);

                        // IsReadWrite is cleared before the event is raised, so a handler can
                        // start the next request straight away; the other requests keep the same
                        // order.
                        IsReadWrite = false;
                        if (OnDeviceInfo != null)
                        {
                            OnDeviceInfo(_DeviceService._Device);
                        }
                    }
                    else
                    {
                        IsReadWrite = false;
                        if (OnDeviceInfo != null)
                        {
                            OnDeviceInfo(null);
                        }
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (OnDeviceInfo != null)
                    {
                        OnDeviceInfo(null);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// A null config in OnGetDeviceConfig means not connected, a failed read or an exception.
        /// </summary>
        public void GetDeviceConfig()
        {
            if (IsReadWrite)
            {
                return;
            }
            IsReadWrite = true;

            new Task(() =>
            {
                try
                {
                    Thread.Sleep(500);

                    DeviceConfig config = null;
                    if (IsConnected)
                    {
                        config = _DeviceService.GetDeviceConfig();
                    }
                    IsReadWrite = false;
                    if (OnGetDeviceConfig != null)
                    {
                        OnGetDeviceConfig(config);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (OnGetDeviceConfig != null)
                    {
                        OnGetDeviceConfig(null);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// OnSetDeviceConfig gets false when not connected or on an exception, otherwise the result
        /// of DeviceService.SetDeviceConfig.
        /// </summary>
        public void SetDeviceConfig(DeviceConfig config)
        {
            if (IsReadWrite)
            {
                return;
            }
            IsReadWrite = true;

            new Task(() =>
            {
                try
                {
                    Thread.Sleep(500);
                    bool ret = false;
                    if (IsConnected)
                    {
                        ret = _DeviceService.SetDeviceConfig(config);
                    }

                    IsReadWrite = false;
                    if (OnSetDeviceConfig != null)
                    {
                        OnSetDeviceConfig(ret);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (OnSetDeviceConfig != null)
                    {
                        OnSetDeviceConfig(false);
                    }
                }
            }).Start();
        }

        public void GetDeviceStatus()
        {
            if (IsReadWrite)
            {
                return;
            }
            IsReadWrite = true;

            // Captured by the task; when not connected both stay 0 in the event.
            int startMode = 0;
            int stopMode = 0;

            new Task(() =>
            {
                try
                {
                    Thread.Sleep(500);
                    bool ret = false;
                    if (IsConnected)
                    {
                        ret = _DeviceService.GetDeviceStatus(out startMode, out stopMode);
                    }

                    IsReadWrite = false;
                    if (OnGetDeviceStatus != null)
                    {
                        OnGetDeviceStatus(ret, startMode, stopMode);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (OnGetDeviceStatus != null)
                    {
                        OnGetDeviceStatus(false, startMode, stopMode);
                    }
                }
            }).Start();
        }

        public void GetReport()
        {
            if (IsReadWrite)
            {
                return;
            }

            IsReadWrite = true;

            _Report = null;

            new Task(() =>
            {
                try
                {
                    Thread.Sleep(500);

                    Report report = null;
                    if (IsConnected)
                    {
                        report = _DeviceService.GetReport();
                    }
                    // Deduplicates by BeginTime against the latest stored report of the same
                    // DeviceID: with a stored BeginTime of 100, a read with 200 is saved as new,
                    // while a read with 100 is not saved and takes the stored row's ID and
                    // SerialID.
                    if (report != null)
                    {
                        //判断是否是新的报告
                        var ReportSaveDevice = _ReportDbService.GetLastReport(report.DeviceID);
                        if (ReportSaveDevice == null || report.BeginTime > ReportSaveDevice.BeginTime)
                        {
                            //将新的报告写入到本地数据库
                            _ReportDbService.Create(report);

                            // Reads the row back so the report carries the ID and SerialID of the
                            // row just stored.
                            ReportSaveDevice = _ReportDbService.GetLastReport(report.DeviceID);
                            if (ReportSaveDevice != null)
                            {
                                report.ID = ReportSaveDevice.ID;
                                report.SerialID = ReportSaveDevice.SerialID;
                            }
                        }
                        else
                        {
                            report.ID = ReportSaveDevice.ID;
                            report.SerialID = ReportSaveDevice.SerialID;
                        }
                    }
                    // Set before IsReadWrite is cleared and before OnGetReport, so handlers can
                    // also read _Report.
                    _Report = report;

                    IsReadWrite = false;
                    if (OnGetReport != null)
                    {
                        OnGetReport(report);
                    }
                }
                catch (Exception)
                {
                    IsReadWrite = false;
                    if (OnGetReport != null)
                    {
                        OnGetReport(null);
                    }
                }
            }).Start();
        }

        /// <summary>
        /// 是否是新设备
        /// </summary>
        public void IsNewDevice(Device device)
        {
            // DeviceID changes only when the new ID differs; a null device throws and the
            // exception is ignored.
            try
            {
                if (!string.IsNullOrEmpty(DeviceID) && device.ID == DeviceID)
                {
                    return;
                }
                else
                {
                    DeviceID = device.ID;
                }
            }
            catch (Exception)
            {

            }
        }

        public Report GetReport(int id)
        {
            return _ReportDbService.GetReport(id);
        }

        public List<Report> GetReports(int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            return _ReportDbService.GetReports(pageIndex, pageSize, beginTime, endTime, tsql_where, out totalCount);
        }

        public int DelReports(int[] ids)
        {
            return _ReportDbService.DelReports(ids);
        }

        public static bool InSystemLog(LogType systemLogType, OP operate, string msg)
        {
            // Logs against the current user with report ID 0.
            return InSystemLog(systemLogType, operate, LoginUserID, 0, msg);
        }

        public static bool InSystemLog(LogType systemLogType, OP operate, int userid, int reportid, string msg)
        {
            // With no user ID nothing is stored and false is returned.
            if (userid == 0) { return false; }
            var m = new SystemLog
            {
                UserID = userid,
                ReportID = reportid,
                SystemLogType = systemLogType,
                Operate = operate,
                Details = msg,
            };
            return _FdaDbService.SystemLogAdd(m);
        }

        /// <summary>
        /// 权限控制
        /// </summary>
        public static bool AllowPermissions(UserPermissions permissions)
        {
            //管理员不进行控制
            if (LoginUserID == 0)
            {
                return true;
            }
            // After the no-user case, a missing or empty permission array denies everything.
            if (LoginUserPermissions == null || LoginUserPermissions.Length == 0)
            {
                return false;
            }

            //Administrator
            if (LoginUser != null)
            {
                if (LoginUser.UserType == UserType.Administrator || LoginUserPermissions[0] == 1)      //管理员拥有所有权限
                {
                    return true;
                }
            }

            //判断是否拥有该权限
            for (int i = 1; i < LoginUserPermissions.Length; i++)
            {
                // Index 0 is the all-rights slot handled above, so the search starts at 1; e.g.
                // permissions value 3 with {0,0,0,1,0,0} matches at index 3, and a value outside 1
                // to Length-1 never matches.
                if (i == (int)permissions && LoginUserPermissions[i] == 1)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// 用户被锁 邮件告警
        /// </summary>
        public static void UserLockedPushMessage(User m)
        {
            try
            {
                // Reads FDASetting from disk, since a static method cannot reach the instance
                // property; with no file, or on any send error, no mail goes out and nothing is
                // reported.
                var FDASetting = AppConfigUtil.GetFDASettingConfigFile();
                if (FDASetting != null)
                {
                    string Message1 = "";
                    EmailHelper.ToSendEmail(Properties.Resources.l_429, string.Format(Properties.Resources.l_430, m.UserName), null, FDASetting.MailName, FDASetting.MailPassword, FDASetting.MailSMTP, FDASetting.MailPort, FDASetting.MailSSL, FDASetting.ToMailName, out Message1);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Report e-mail: the report's PDF and/or CSV as ticked, to receiveEmail over the program's mail server; returns the error text
        /// </summary>
        public string SendMail(string subject, string contents, Report report, string chartPngPath, string chartPngPath1, string receiveEmail, bool pdf, bool csv)
        {
            try
            {
                List<string> filesUrl = new List<string>();
                // VELTEVEX801_L40 reports use the veltevex801 builders, which take both chart
                // images; every other device type uses the other builders with the first image
                // only.
                bool veltevex801 = report.DType == DeviceType.VELTEVEX801_L40;
                if (pdf)
                {
                    filesUrl.Add(veltevex801 ? new Builder.veltevex801.PdfBuilder(new Builder.BuilderOptions()).GeneratePDF(this, report, new string[] { chartPngPath, chartPngPath1 }) : new Builder.other.PdfBuilder(new Builder.BuilderOptions()).GeneratePDF(this, report, chartPngPath));
                }
                if (csv)
                {
                    filesUrl.Add(veltevex801 ? new Builder.veltevex801.CsvBuilder(new Builder.BuilderOptions()).GenerateCSV(this, report, false) : new Builder.other.CsvBuilder(new Builder.BuilderOptions()).GenerateCSV(this, report, false));
                }
                string errMsg;
                // The attachments are the file paths the builders return; the mail account comes
                // from AppSetting, and if it is null the NullReferenceException is caught and its
                // message returned.
                EmailHelper.ToSendEmail(subject, contents, filesUrl, AppSetting.MailName, AppSetting.MailPassword, AppSetting.MailSMTP, AppSetting.MailPort, AppSetting.MailSSL, receiveEmail, out errMsg);
                return errMsg;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        /// <summary>
        /// Only en-US honours AppSetting.DateTimeFormat, where 1 gives day-first and any other
        /// value month-first; every other language gets year-first.
        /// </summary>
        public string GetDateTimeFormat()
        {
            try
            {
                if (this.AppSetting == null)
                {
                    if (AppServer.AppLanguage == "en-US")
                    {
                        return "MM/dd/yyyy HH:mm:ss";
                    }
                    return "yyyy/MM/dd HH:mm:ss";
                }

                string format = "";

                if (AppServer.AppLanguage == "en-US")
                {                       
                    if (this.AppSetting.DateTimeFormat == 1) //欧洲格式
                    {
                        format += "dd/MM/yyyy HH:mm:ss";
                    }
                    else
                    {
                        format += "MM/dd/yyyy HH:mm:ss";
                    }
                    return format;
                }

                return "yyyy/MM/dd HH:mm:ss";
            }
            catch (Exception)
            {
                if (AppServer.AppLanguage == "en-US")
                {
                    return "MM/dd/yyyy HH:mm:ss";
                }
                return "yyyy/MM/dd HH:mm:ss";
            }
        }

        public string GetDateTime(long dt)
        {
            try
            {
                DateTime time = DateTimeUtil.GetDateTime(dt);
                // In .NET format strings '/' stands for the culture's date separator, so a culture
                // using '-' would print it; the Replace turns it back into '/'.
                return time.ToString(this.GetDateTimeFormat()).Replace("-", "/");
            }
            catch (Exception)
            {
                // An unconvertible timestamp yields an empty string, not an exception.
                return "";
            }
        }

        public string GetTimeSpan(TimeSpan timeSpan)
        {
            try
            {
                // The day part appears only from one day up: 1 day 2 h 3 min 4 s gives "1d 2h 3m
                // 4s ", trailing space included, while 2 h 3 min gives "2h 3m 0s ".
                if (timeSpan.Days > 0)
                {
                    return timeSpan.Days.ToString() + "d " + timeSpan.Hours.ToString() + "h " + timeSpan.Minutes.ToString() + "m " + timeSpan.Seconds.ToString() + "s ";
                }
                else
                {
                    return timeSpan.Hours.ToString() + "h " + timeSpan.Minutes.ToString() + "m " + timeSpan.Seconds.ToString() + "s ";
                }
            }
            catch (Exception)
            {
                return timeSpan.ToString();
            }
        }

        public static string GetTemperatureUnit(int unitTypeId)
        {
            // 1 means Fahrenheit; any other value gives Celsius, as in GetShowStringTemperature.
            if (unitTypeId == 1)
            {
                return "℉";
            }
            else
            {
                return "℃";
            }
        }

        public static double GetTemperature(double temperature)
        {
            // Truncates toward zero to one decimal: 23.47 gives 23.4 and -5.68 gives -5.6.
            return Math.Truncate(temperature * 10) / 10;
        }

        public static string GetStringTemperature(double temperature)
        {
            // NaN shows "--"; values above AppGlobal.InvalidateNumber are readings, and values at
            // or below it are error codes passed to GetShowStringError.
            if (double.IsNaN(temperature))
            {
                return "--";
            }
            else if (temperature > AppGlobal.InvalidateNumber)
            {
                return GetTemperature(temperature).ToString("f1");
            }
            else
            {
                return GetShowStringError(temperature);
            }
        }

        public static string GetShowStringTemperature(double temperature, int unitTypeId)
        {
            var timeStr = GetStringTemperature(temperature);
            if (unitTypeId == 1)
            {
                return timeStr + "℉";
            }
            else
            {
                return timeStr + "℃";
            }
        }

        public static string GetStringHumidity(double humidity)
        {
            if (double.IsNaN(humidity))
            {
                return "--";
            }
            else if (humidity > AppGlobal.InvalidateNumber)
            {
                // Humidity is rounded by the "f1" format, not truncated like temperature: 45.67
                // gives "45.7".
                return humidity.ToString("f1");
            }
            else
            {
                return GetShowStringError(humidity);
            }
        }

        public static string GetShowStringHumidity(double humidity)
        {
            return GetStringHumidity(humidity) + "%";
        }

        /// <summary>
        /// VELTEVEX801_L40 shows channel 0, optional humidity, then channel 1, each tagged with a
        /// resource label; the listed TempU models show channel 0 only; all others add humidity
        /// when it is not NaN, e.g. 25.0, 50.0, unit 0 gives "25.0℃/50.0%".
        /// </summary>
        public static string GetShowStringTemperatureHumidity(DeviceType deviceType, double temperature_ch0, double temperature_ch1, int unitTypeId, double humidity, string separator = "/")
        {
            if (deviceType == DeviceType.VELTEVEX801_L40)
            {
                var ret = GetShowStringTemperature(temperature_ch0, unitTypeId) + "[" + Properties.Resources.l_472 + "]";
                if (!double.IsNaN(humidity))
                {
                    ret += separator + GetShowStringHumidity(humidity) + "[" + Properties.Resources.l_472 + "]";
                }
                ret += separator + GetShowStringTemperature(temperature_ch1, unitTypeId) + "[" + Properties.Resources.l_473 + "]";
                return ret;
            }
            else if (deviceType == DeviceType.TempU02 || deviceType == DeviceType.TempU02A_N || deviceType == DeviceType.TempU04 || deviceType == DeviceType.TempU05 || deviceType == DeviceType.TempU06L60 || deviceType == DeviceType.TempU06L80 || deviceType == DeviceType.TempU06L100 || deviceType == DeviceType.TempU06L200 || deviceType == DeviceType.TempU07 || deviceType == DeviceType.TempU07L100 || deviceType == DeviceType.TempU08 || deviceType == DeviceType.TempU09 || deviceType == DeviceType.TempU12)
            {
                return GetShowStringTemperature(temperature_ch0, unitTypeId);
            }
            else
            {
                var ret = GetShowStringTemperature(temperature_ch0, unitTypeId);
                if (!double.IsNaN(humidity))
                {
                    ret += separator + GetShowStringHumidity(humidity);
                }

                return ret;
            }
        }

        private static string GetShowStringError(double d)
        {
            if (d == -1001)
            {
                return "LO";

            }
            else if (d == -1002)
            {
                return "HI";

            }

            return "--";
        }


        /// <summary>
        /// 是否具有管理员权限
        /// </summary>
        public static bool CheckAdministrator()
        {
            try
            {
                // Checks the current Windows identity against the built-in Administrators role;
                // any failure counts as not elevated.
                var WinIdentity = System.Security.Principal.WindowsIdentity.GetCurrent();
                var WinPrincipal = new System.Security.Principal.WindowsPrincipal(WinIdentity);
                return WinPrincipal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            }
            catch (Exception)
            {

            }
            return false;
        }

        /// <summary>
        /// 以管理员启动程序
        /// </summary>
        public static bool RunAdministrator(string runFileName)
        {
            // Returns false without starting anything when already elevated.
            if (AppServer.CheckAdministrator())
            {
                return false;
            }

            var info = new System.Diagnostics.ProcessStartInfo(runFileName);
            info.UseShellExecute = true;
            // The "runas" verb with shell execute asks Windows to start runFileName elevated; true
            // is returned even if the start fails or is declined.
            info.Verb = "runas";
            try
            {
                System.Diagnostics.Process.Start(info);
            }
            catch (Exception)
            {

            }
            return true;
        }

        public static string GetAppVersion()
        {
            try
            {
                // Formats the executing assembly's version with three fields, major.minor.build,
                // falling back to "0.0.0" if it cannot be read.
                return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception)
            {
                return "0.0.0";
            }
        }
    }
}
