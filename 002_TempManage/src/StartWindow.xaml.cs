/*
 * Runs the startup work behind a splash window, then opens the first working window. The
 * constructor loads Setting synchronously and starts a background task. The task restores the
 * database from a pending temp file, migrates reports out of legacy tables, and then picks the
 * next window. With the FDA setting on, it opens a UserWindow when no users come back and a
 * LoginWindow otherwise; with it off, it opens MainWindow. Label changes and window switches are
 * posted through the Dispatcher because the work runs off the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.IO;
using TempManage.Database;
using System.Xml.Serialization;
using TempManage.WpfControls;
using System.Threading;
using TempManage.Database.Upgrade;
using TempManage.FDA;
using TempManage.Properties;
using TempManage.Model;
using Newtonsoft.Json;
using TempManage.Utils;
using static TempManage.AppServer;

namespace TempManage
{    
    public partial class StartWindow : Window
    {
        public Setting _Setting;

        public FdaDbService _FdaService = AppServer._FdaDbService;
        public StartWindow()
        {
            InitializeComponent();

            labTip.Content = TempManage.Properties.Resources.l_454;
            #region 软件初始化
            // Must complete before the task starts, because IsOpenFDA inside the task reads
            // _Setting.
            Initialize();
            #endregion

            // Restore, upgrade and window choice run in this fixed order on a thread-pool thread;
            // the sleeps only pause between the steps.
            Task.Run(() => {
                Thread.Sleep(1000);
                DataRestore();
                Thread.Sleep(500);
                DataUpgrade();
                Thread.Sleep(500);
                if (IsOpenFDA())
                {
                    int total = 0;
                    List<User> users = _FdaService.GetUsers(1, 1000, "", out total);
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (users == null || users.Count == 0)
                        {
                            // With no users returned (null or empty list), UserWindow is opened
                            // with null and true instead of the login window.
                            UserWindow window = new UserWindow(null,true);
                            window.Show();
                        }
                        else
                        {
                            LoginWindow window = new LoginWindow();
                            window.Show();
                        }                       
                        // The next window is shown before this one closes, so a window stays open
                        // throughout.
                        this.Close();
                    }));
                }
                else
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        MainWindow window = new MainWindow();
                        window.Show();
                        this.Close();
                    }));
                }
            });
        }
        #region 初始化软件
        /// <summary>
        /// 初始化软件
        /// </summary>
        public void Initialize()
        {
            // A missing config file gives a default Setting, so _Setting is non-null after this
            // call.
            Setting appSetting = AppConfigUtil.GetAppSettingConfigFile();
            if (appSetting == null)
            {
                appSetting = new Setting();
            }
            _Setting = appSetting;
        }
        #endregion

        /// <summary>
        /// 数据还原
        /// </summary>
        public void DataRestore()
        {
            try
            {
                string filePath = AppServer.AppDataPath + "DB\\TM.db";
                string filePathTemp = AppServer.AppDataPath + "DB\\TM.Temp";
                // A TM.Temp file marks a pending restore; without it nothing happens. The current
                // TM.db is copied to a name made of TM.db_backup_ and the yyMMddHHmmss time, then
                // deleted. The temp file is copied into its place.
                if (File.Exists(filePathTemp))
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        labTip.Content = TempManage.Properties.Resources.l_456;
                    }));
                    ShowProgress(String.Format("1%"));
                    if (File.Exists(filePath))
                    {
                        File.Copy(filePath, filePath+"_backup_"+DateTime.Now.ToString("yyMMddHHmmss"));
                        Thread.Sleep(200);
                        ShowProgress(String.Format("10%"));
                        File.Delete(filePath);
                        Thread.Sleep(200);
                        ShowProgress(String.Format("30%"));
                    }
                    File.Copy(filePathTemp, filePath);
                    Thread.Sleep(200);
                    ShowProgress(String.Format("50%"));
                    // The temp file is deleted only after the copy succeeds, so an exception
                    // earlier leaves it in place and the restore runs again on the next start.
                    File.Delete(filePathTemp);
                    Thread.Sleep(200);
                    ShowProgress(String.Format("100%"));
                }
            }
            catch (Exception ex)
            {
                // Invoke is synchronous, so the background task waits here until the message box
                // is dismissed before moving on to the upgrade.
                this.Dispatcher.Invoke(new Action(() =>
                {
                    MessageBox.Show(this, ex.Message);
                }));
            }
        }

        #region 判断是否需要启动登录界面
        /// <summary>
        /// 判断是否需要启动登录界面
        /// </summary>
        /// <returns></returns>
        public bool IsOpenFDA()
        {
            if (!_Setting.FDA)
            {
                return false;
            }
            return true;
        }
        #endregion

        #region 数据升级
        /// <summary>
        /// 数据升级
        /// </summary>
        public void DataUpgrade()
        {
            try
            {
                ReportDbService_V1_3_28 _ReportService_V1_3_28 = new ReportDbService_V1_3_28();
                ReportDbService_V2_1 _ReportService_V2_1 = new ReportDbService_V2_1();
                bool isV1_3_28 = _ReportService_V1_3_28.IsExistTable(), isV2_1 = _ReportService_V2_1.IsExistTable();
                // Migration runs only when at least one legacy report table exists.
                if (isV1_3_28 || isV2_1)
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        labTip.Content = TempManage.Properties.Resources.l_455;
                    }));
                    ShowProgress("");

                    ReportDbService _ReportService = new ReportDbService();
                    _ReportService.initialize();
                    List<Report> reports = new List<Report>();
                    if (isV1_3_28) reports.AddRange(_ReportService_V1_3_28.GetAllReports());
                    if (isV2_1) reports.AddRange(_ReportService_V2_1.GetAllReports());
                    // Progress counts copied reports; for example, 3 reports from V1_3_28 and 2
                    // from V2_1 show 0/5, then 1/5 through 5/5.
                    ShowProgress(String.Format("0/{0}", reports.Count));
                    int count = 1;
                    foreach (Report report in reports)
                    {
                        ShowProgress(String.Format("{0}/{1}", count, reports.Count));
                        _ReportService.Copy(report);
                        Thread.Sleep(10);
                        count += 1;
                    }
                    // Legacy tables are deleted only after every report is copied. An exception
                    // during copying is swallowed and skips these deletes, so the tables remain
                    // and the migration starts again next time.
                    if (isV1_3_28) _ReportService_V1_3_28.Delete();
                    if (isV2_1) _ReportService_V2_1.Delete();
                }
            }
            catch (Exception ex)
            {

            }
        }
        #endregion

        #region 显示进度
        /// <summary>
        /// 显示进度
        /// </summary>
        public void ShowProgress(string strProgress)
        {
            // BeginInvoke posts the label update to the UI thread and returns without waiting,
            // which lets the background task call this freely.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                labProgress.Content = strProgress;
            }));
        }
        #endregion

    }
}
