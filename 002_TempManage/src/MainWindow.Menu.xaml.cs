/*
 * Covers the main window's update check, the menu buttons that switch pages through ShowMenu,
 * logout, restart and exit, and several helpers. The update check works in two phases that share
 * the CheckUpdated field. The first press fetches the publish record on a background task. Once
 * the record has been read, the next press starts AppUpdater.exe and shuts down. Every path that
 * restarts or shuts down on purpose sets IsRestart first, so Window_Closing skips its exit
 * question. The helpers read the assembly version, parse the remote publish XML, measure input
 * idle time and fetch control fields by name.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Xml;
using System.Windows.Media.Imaging;
using TempManage.Model;
using OxyPlot;
using OxyPlot.Wpf;
using System.Timers;
using System.Windows.Controls;
using System.Diagnostics;
using System.Reflection;
using TempManage.Utils;
using TZONE.USBLibrary;
using System.Management;
using System.Runtime.InteropServices;
using TempManage.FDA;

namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region[检查更新操作]
        /// <summary>
        /// 检查更新
        /// </summary>
        /// <param name="isShowMessageBox"></param>
        private void AppCheckUpdate(bool isShowMessageBox)
        {
            // The button stays disabled while a check runs. The fetch path never reaches the
            // re-enable at the end of this method, because it returns early.
            btnCheckUpdate.IsEnabled = false;
            if (!CheckUpdated)
            {
                btnCheckUpdate.Content = TempManage.Properties.Resources.l_279;
                // GetCheckUpdate loads XML over the network, so it runs off the UI thread. All
                // control updates are sent back through the button's Dispatcher.
                Task task_1 = new Task(() =>
                {
                    //查App_Publish.xml
                    var App_Publish = GetCheckUpdate();
                    btnCheckUpdate.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // A null result means the fetch failed. CheckUpdated stays false and the
                        // button is enabled again, so the next press retries the fetch.
                        if (App_Publish == null || App_Publish.Length < 3)
                        {
                            btnCheckUpdate.Content = TempManage.Properties.Resources.l_276;
                            btnCheckUpdate.IsEnabled = true;
                            if (isShowMessageBox)
                            {
                                MessageBox.Show(TempManage.Properties.Resources.l_281, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            }
                            return;
                        }

                        //检查过App_Publish.xml
                        CheckUpdated = true;
                        // CheckUpdated is set before the comparison, so any later press takes the
                        // else branch and launches the updater. For example, a local 1.2.3 against
                        // a published 1.2.4 compares lower and offers the update.
                        if (Version.Parse(this.GetVersion()) >= Version.Parse(App_Publish[0]))
                        {
                            // When already up to date, the button is left disabled and only the
                            // info image changes.
                            btnCheckUpdate.Content = TempManage.Properties.Resources.l_277;
                            this.imagesInfo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Info.png"));
                            if (isShowMessageBox)
                            {
                                MessageBox.Show(TempManage.Properties.Resources.l_277, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            }
                        }
                        else
                        {
                            btnCheckUpdate.Content = TempManage.Properties.Resources.l_278;
                            btnCheckUpdate.IsEnabled = true;
                            this.imagesInfo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/Info_1.png"));
                            if (isShowMessageBox)
                            {
                                string message = TempManage.Properties.Resources.l_282 + ":" + App_Publish[0] + "\n";
                                message += TempManage.Properties.Resources.l_283 + ":" + App_Publish[1] + "\n";
                                // The description is split into lines at both the full-width and
                                // the ASCII semicolon.
                                message += "\n" + App_Publish[2].Replace("；", "\n").Replace(";", "\n") + "\n";
                                if (MessageBox.Show(message, TempManage.Properties.Resources.l_278, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    try
                                    {
                                        // Neutral builds pass the argument N to AppUpdater.exe;
                                        // other builds pass no argument.
                                        if (AppServer.IsNeutralVersion)
                                        {
                                            System.Diagnostics.Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe", "N");
                                        }
                                        else
                                        {
                                            System.Diagnostics.Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe");
                                        }
                                        // IsRestart is set before Shutdown so Window_Closing
                                        // returns without its Yes/No prompt.
                                        IsRestart = true;
                                        App.Current.Shutdown();
                                    }
                                    catch (Exception ex)
                                    {
                                        MessageBox.Show(TempManage.Properties.Resources.l_280, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                                    }
                                }
                            }
                        }
                    }));
                });
                task_1.Start();
                return;
            }
            else
            {
                // Reached only after an earlier press has read the publish record. It logs
                // OP.Upgrade and then starts the updater without checking again.
                try
                {
                    AppServer.InSystemLog(LogType.System, OP.Upgrade, TempManage.Properties.Resources.l_414);
                    if (AppServer.IsNeutralVersion)
                    {
                        System.Diagnostics.Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe", "N");
                    }
                    else
                    {
                        System.Diagnostics.Process.Start(Directory.GetCurrentDirectory() + "\\AppUpdater.exe");
                    }
                    IsRestart = true;
                    App.Current.Shutdown();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_280, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            // Runs only on the launch branch. The fetch branch returned above and enables the
            // button from its dispatcher callback.
            btnCheckUpdate.IsEnabled = true;
        }


        /// <summary>
        /// 按下检查更新
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCheckUpdate_Click(object sender, RoutedEventArgs e)
        {
            AppCheckUpdate(true);
        }
        #endregion

        #region[界面操作]
        /// <summary>
        /// 设备信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnDeviceInfo_Click(object sender, RoutedEventArgs e)
        {
            // Each menu button passes a fixed page index to ShowMenu, from 0 for device info to 8
            // for the system log.
            ShowMenu(0);
        }

        /// <summary>
        /// 按下报告按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnReport_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(1);
        }

        /// <summary>
        /// 按下设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // The configuration page and the settings page are both gated on the ReadOnly
            // permission.
            if (!AppServer.AllowPermissions(UserPermissions.ReadOnly))
            {
                MessageBox.Show(TempManage.Properties.Resources.l_424, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            ShowMenu(2);
        }

        /// <summary>
        /// 数据菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnData_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(3);
            // The data time boxes are filled from BeginTime and EndTime before ShowData runs,
            // because ShowData parses the boxes rather than the fields.
            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
            ShowData();
        }

        /// <summary>
        /// 按下导出数据
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnExportExport_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(4);
        }

        /// <summary>
        /// 按下备份
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnBackup_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(5);
        }

        /// <summary>
        /// 按下系统设置
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSetting_Click(object sender, RoutedEventArgs e)
        {
            if (!AppServer.AllowPermissions(UserPermissions.ReadOnly))
            {
                MessageBox.Show(TempManage.Properties.Resources.l_424, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            };
            ShowMenu(6);
        }

        /// <summary>
        /// 按下信息
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnInfo_Click(object sender, RoutedEventArgs e)
        {
            ShowMenu(7);
        }

        /// <summary>
        /// 系统日志菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSystemLog_Click(object sender, RoutedEventArgs e)
        {
            // The system log page needs the AuditTrail permission. Its time boxes are filled in
            // the same way before ShowSystemLog re-parses them.
            if (!AppServer.AllowPermissions(UserPermissions.AuditTrail))
            {
                MessageBox.Show(TempManage.Properties.Resources.l_424, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            ShowMenu(8);
            txtSystemLog_BeginTime.Text = DateTimeUtil.GetDateTime(SystemLog_BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtSystemLog_EndTime.Text = DateTimeUtil.GetDateTime(SystemLog_EndTime).ToString("yyyy-MM-dd HH:mm:ss");
            ShowSystemLog();
        }

        /// <summary>
        /// 按下用户管理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUser_Click(object sender, RoutedEventArgs e)
        {
            // Any earlier management window is closed before a new one is created and shown
            // modally.
            if (FdaManage != null)
            {
                FdaManage.Close();
            }
            FdaManage = new FDA.ManageWindow();
            FdaManage.ShowDialog();
        }

        /// <summary>
        /// 按下关于菜单
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnHelp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Picks one of four help files. Language zh-CN gets the zh-CN file and every other
                // language gets en-US, and the Neutral variant replaces both in neutral builds.
                string filePath = Directory.GetCurrentDirectory() + "\\Help_en-US.pdf";
                if (AppServer.AppLanguage == "zh-CN")
                {
                    filePath = Directory.GetCurrentDirectory() + "\\Help_zh-CN.pdf";
                }

                if (AppServer.IsNeutralVersion)
                {
                    filePath = Directory.GetCurrentDirectory() + "\\Help_Neutral_en-US.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        filePath = Directory.GetCurrentDirectory() + "\\Help_Neutral_zh-CN.pdf";
                    }
                }

                if (!System.IO.File.Exists(filePath))
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_271, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                if (MessageBox.Show(TempManage.Properties.Resources.l_270, TempManage.Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Process.Start(filePath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 按下退出按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogout_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// 按下筛选按钮
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnFilter_Click(object sender, RoutedEventArgs e)
        {
            if(_Report == null)
            {
                return;
            }
            try
            {
                SelectDateTimeSpanWindow w = new SelectDateTimeSpanWindow(_Report.BeginTime,_Report.EndTime);
                if(w.ShowDialog() == true)
                {
                    // The report is reloaded by ID instead of filtering _Report, so a second
                    // filter starts from the full data rather than from an earlier filtered view.
                    Report report = _AppServer.GetReport(_Report.ID);
                    // The filter works on a clone with a fresh Datas list. Both MKT fields are set
                    // to -1000 before Generate runs on the filtered data.
                    Report newReport = (Report)report.Clone();
                    newReport.Datas = new List<TerminalData>();
                    newReport.MKT = -1000d;
                    newReport.MKT1 = -1000d;
                    foreach (var data in report.Datas)
                    {
                        // The range includes its start and excludes its end. A reading stamped
                        // exactly at w.EndTime is dropped.
                        if(data.CreateTime >= w.BeginTime && data.CreateTime < w.EndTime)
                        {
                            newReport.Datas.Add(data);
                        }
                    }
                    newReport.Generate();
                    // Only the view changes: the filtered report is shown but not saved.
                    ShowReport(newReport);
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(TempManage.Properties.Resources.l_453, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 个人设置窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUserName_Click(object sender, RoutedEventArgs e)
        {
            UserInfoWindow w = new UserInfoWindow(_AppServer);
            // A true result from the user info dialog restarts the application, with IsRestart set
            // so the close prompt is skipped.
            if(w.ShowDialog() == true)
            {
                IsRestart = true;
                System.Windows.Forms.Application.Restart();
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// 按下在线用户退出
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnUserLogout_Click(object sender, RoutedEventArgs e)
        {
            // Logout is logged first. The application then restarts with IsRestart set, so no exit
            // prompt appears.
            AppServer.InSystemLog(LogType.System, OP.Logout, TempManage.Properties.Resources.l_415);
            IsRestart = true;
            System.Windows.Forms.Application.Restart();
            App.Current.Shutdown();
        }

        /// <summary>
        /// 按下以管理员身份运行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnRunAsAdministrator_Click(object sender, RoutedEventArgs e)
        {
            // This instance shuts down only when RunAdministrator returns true; otherwise the
            // window stays open.
            if (AppServer.RunAdministrator(System.Reflection.Assembly.GetExecutingAssembly().CodeBase))
            {
                IsRestart = true;
                App.Current.Shutdown();
            }
        }

        /// <summary>
        /// 关闭窗口检查
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_Timer != null)
            {
                _Timer.Stop();
            }

            // Intentional restarts and shutdowns return here, so the close goes ahead without a
            // prompt.
            if (IsRestart)
            {
                return;
            }

            if (_AppServer != null)
            {
                // On Yes, the logout is logged and the server disposed, and Environment.Exit ends
                // the process at once. On No, the close is cancelled.
                var result = MessageBox.Show(TempManage.Properties.Resources.l_212, TempManage.Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (result == MessageBoxResult.Yes)
                {
                    AppServer.InSystemLog(LogType.System, OP.Logout, TempManage.Properties.Resources.l_416);
                    _AppServer.Dispose();
                    e.Cancel = false;
                    System.Environment.Exit(0);
                }
                if (result == MessageBoxResult.No)
                {
                    e.Cancel = true;
                }
            };
        }
        #endregion

        #region[常用函数]
        /// <summary>
        /// 当前版本
        /// </summary>
        /// <returns></returns>
        public string GetVersion()
        {
            try
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString(3);
            }
            catch (Exception ex)
            {
                // A failure returns "0.0.0", so the comparison in AppCheckUpdate still gets a
                // parseable local version.
                return "0.0.0";
            }
        }

        /// <summary>
        /// 检查更新
        /// </summary>
        /// <returns>返回 ID，最新发行日，新版本说明，无返回&null</returns>
        public string[] GetCheckUpdate()
        {

            string id = "";
            string date = "";
            string description = "";
            try
            {
                //App_Publish.xml 文件样本
                //  #Structure
                //<Publish ID="1.0.0.249">
                //<PublishDate>2021-09-29</PublishDate>
                //<PublishDescription>
                //<zh-CN>本次更新内容：1.升级收件人配置为多个收件人    2.添加邮件开关;</zh-CN>
                //<en-US>UpdateDescriptionEN</en-US>
                //</PublishDescription>
                //</Publish>
                XmlDocument xmlDocRoot = new XmlDocument();
                // XmlDocument.Load with a URL downloads the document, so a network or parse
                // failure goes to the catch below.
                xmlDocRoot.Load("https://updates.example/f/app/TM/app_publish.xml");
                //获取根元素
                XmlElement xmlEleRoot = xmlDocRoot.DocumentElement;
                //获取属性节点及第1个属性值
                if (xmlEleRoot.HasAttribute("ID"))
                {
                    id = xmlEleRoot.Attributes["ID"].Value;
                }
                //获取子节点 并遍历所有子节点
                if (xmlEleRoot.HasChildNodes)
                {
                    foreach (XmlNode node in xmlEleRoot.ChildNodes)
                    {
                        if (node.Name == "PublishDate")
                        {
                            date = node.InnerText;
                        }
                        if (node.Name == "PublishDescription")
                        {
                            // Only the description child whose element name equals AppLanguage is
                            // used. With no match, the description stays empty.
                            foreach(XmlNode bodyNode in node)
                            {
                                if(bodyNode.Name == AppServer.AppLanguage)
                                {
                                    description = bodyNode.InnerText;
                                }
                            }
                        }
                    }
                }
                // On success the array always has three entries, so the length check in
                // AppCheckUpdate fails only when this method returns null.
                return new string[] { id, date, description };
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        /// <summary>
        /// 获取系统闲置时间
        /// </summary>
        /// <returns>闲置的tick</returns>
        public static long GetIdleTick()
        {
            LASTINPUTINFO vLastInputInfo = new LASTINPUTINFO();
            // GetLastInputInfo requires cbSize to be set to the structure size before the call.
            vLastInputInfo.cbSize = Marshal.SizeOf(vLastInputInfo);
            if (!GetLastInputInfo(ref vLastInputInfo))
            {
                // If the call fails, the idle time is reported as 0.
                return 0;
            };
            // The subtraction is done on uint so it survives the tick counter wrapping around. For
            // example, TickCount 100 minus dwTime 4294967196 gives 200.
            return (long)unchecked((uint)Environment.TickCount - (uint)vLastInputInfo.dwTime);
        }
        #endregion

        /// <summary>
        /// 通过屏幕控件名称获取对象
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="controlName"></param>
        /// <returns></returns>
        public T GetControlObject<T>(string controlName)
        {
            try
            {
                // Looks up a non-public instance field by name, ignoring case, such as the control
                // fields InitializeComponent fills from the layout. A missing field or a failed
                // cast returns default(T).
                FieldInfo field = this.GetType().GetField(controlName, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (field != null) return (T)field.GetValue(this);
                return default(T);
            }
            catch (Exception ex)
            {
                return default(T);
            }
        }
    }
}
