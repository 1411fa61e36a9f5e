/*
 * Exports, imports, settings and database maintenance for the main window, all working on the
 * shared _Report, _AppServer.AppSetting and the _loading overlay. Each export first checks that a
 * report is loaded and, where a file is produced, asks for a target path on the UI thread. The
 * slow work (building files, charts, PDFs or mail) then runs in a started Task whose culture is
 * set from AppServer.AppLanguage, and the result is posted back with Dispatcher.BeginInvoke to
 * hide the overlay, copy the temporary file over the chosen path, set the status text and write a
 * system log entry. Settings are read into controls by ShowSetting and written back through
 * AppConfigUtil.SetAppSettingConfigFile. A language change, enabling FDA mode or restoring a
 * database ends in Application.Restart followed by Shutdown, after the window's IsRestart flag is
 * set.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Xml.Serialization;
using System.Globalization;
using System.Threading;
using TempManage.Model;
using TempManage.Utils;
using System.Diagnostics;
using TempManage.Builder.veltevex801;
using TempManage.Builder;
using System.Threading.Tasks;
using TempManage.Builder.other;
using static TempManage.AppServer;
using System.Windows.Threading;
using System.Windows.Media.Imaging;
using TempManage.WpfControls;
using Microsoft.Win32;
using OxyPlot;
using OxyPlot.Series;
using OxyPlot.Legends;
using OxyPlot.Wpf;
using System.Windows.Forms;
using System.Windows.Media.Animation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TempManage.FDA;
using TZONE.USBLibrary;
using DataGrid = System.Windows.Controls.DataGrid;
using DataTable = System.Data.DataTable;
using DataColumn = System.Data.DataColumn;
using Button = System.Windows.Controls.Button;
using ComboBox = System.Windows.Controls.ComboBox;
using TextBox = System.Windows.Controls.TextBox;
using PasswordBox = System.Windows.Controls.PasswordBox;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;
using UserControl = System.Windows.Controls.UserControl;
using Binding = System.Windows.Data.Binding;
using Point = System.Windows.Point;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using System.Runtime.CompilerServices;


namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Common failure path for exports: it hides the loading overlay and shows an error box, so
        /// every failed export leaves the window usable. It touches _loading, so it must run on the
        /// UI thread, which is why the background tasks reach it only through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private void ShowExportError(string message)
        {
            _loading.Visibility = Visibility.Hidden;
            System.Windows.MessageBox.Show(message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
        }

        /// <summary>
        /// Text export: the file the user picks gets a .txt name, but its content comes from the
        /// device-specific CsvBuilder.GenerateCSV. That builder writes its own file and returns the
        /// path, and this method then copies that file over the chosen path. Three catch layers
        /// cover setup, the builder on the worker thread and the copy on the UI thread.
        /// </summary>
        private void btnExportTXT_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without a loaded report there is nothing to export, so only a warning is shown
                // and no dialog opens.
                if (_Report == null)
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    return;
                }
                string saveFilePath = string.Empty;
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                sfd.Filter = "Notepad(*.txt)|*.txt";
                if (sfd.ShowDialog() == true)
                {
                    saveFilePath = sfd.FileName;
                }
                else
                {
                    // A cancelled dialog returns before the overlay is shown, so a cancel can
                    // never leave the overlay stuck on screen.
                    return;
                }

                // The overlay is shown before the task starts. Every path through the task hides
                // it again, either in the success callback or through ShowExportError.
                _loading.Visibility = Visibility.Visible;
                Task task = new Task(() =>
                {
                    // Setting both cultures on the worker thread makes the builder's resource
                    // strings and its number and date formatting follow the application's language
                    // setting.
                    Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    try
                    {

                    string strFilePath;
                    // Only VELTEVEX801_L40 reports use the veltevex801 builder, and every other
                    // device type falls to the builder in the other namespace. The two builders
                    // share the same GenerateCSV call shape.
                    if (_Report.DType == DeviceType.VELTEVEX801_L40)
                    {
                        TempManage.Builder.veltevex801.CsvBuilder _csvBuilder = new TempManage.Builder.veltevex801.CsvBuilder(new BuilderOptions());
                        strFilePath = _csvBuilder.GenerateCSV(_AppServer, _Report, true);
                    }
                    else
                    {
                        TempManage.Builder.other.CsvBuilder _csvBuilder = new TempManage.Builder.other.CsvBuilder(new BuilderOptions());
                        strFilePath = _csvBuilder.GenerateCSV(_AppServer, _Report, true);
                    }
                    // The file copy, the message box, SetStatus and InSystemLog all touch the UI
                    // or run in sequence after the build, so they are posted to the dispatcher
                    // rather than run on the worker.
                    Dispatcher.BeginInvoke((Action)(() =>
                    {
                        try
                        {
                        _loading.Visibility = Visibility.Hidden;

                        // saveFilePath is non-empty here because a cancelled dialog returned
                        // earlier. The check only skips the copy and the prompt if it were ever
                        // empty.
                        if (!string.IsNullOrEmpty(saveFilePath))
                        {

                            // File.Copy without the overwrite flag throws if the target exists, so
                            // an existing file at the chosen path is deleted first.
                            if (File.Exists(saveFilePath))
                            {
                                File.Delete(saveFilePath);
                            }
                            File.Copy(strFilePath, saveFilePath);
                            // This inner try swallows any failure of the "open now?" prompt or of
                            // launching the file. The export has already succeeded at that point,
                            // so the status and log lines below still run.
                            try
                            {
                            if (System.Windows.MessageBox.Show(string.Format(Properties.Resources.l_247, saveFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                            {
                                Process.Start(saveFilePath);//Process.Start();表示启动某文件
                            }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        SetStatus(Properties.Resources.l_190);//报告txt生成并导出成功
                        // The log records the report ID, or 0 if _Report has been cleared in the
                        // meantime.
                        InSystemLog(LogType.System, OP.DataExport, LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_407);//导出txt成功
                        }
                        catch (Exception)
                        {
                            // Reached if the delete or the copy fails, for example when the target
                            // file is locked. The user sees the generic export failure text.
                            ShowExportError(Properties.Resources.l_192);
                        }
                    }));
                    }
                    catch (Exception)
                    {
                        // Builder failures happen on the worker thread, so the error display is
                        // marshalled back to the UI thread.
                        Dispatcher.BeginInvoke((Action)(() => ShowExportError(Properties.Resources.l_192)));
                    }
                });
                task.Start();
            }
            catch (Exception)
            {
                // This only catches failures in the synchronous part, meaning the dialog and the
                // task creation. Exceptions inside the task are handled by the task's own catch
                // blocks.
                System.Windows.MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Data export: the current report is serialized with PrivateXmlConvert into a .dat file,
        /// the same format that btnImportXML_Click reads back. Endorsements and system logs are
        /// loaded onto the report first so that the exported file carries them along.
        /// </summary>
        private void btnExportXML_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                return;
            }
            string saveFilePath = string.Empty;
            Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
            sfd.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            sfd.Filter = "DAT(*.dat)|*.dat";
            if (sfd.ShowDialog() == true)
            {
                saveFilePath = sfd.FileName;
            }
            else
            {
                return;
            }
            try
            {
                int totalCount = 0;
                // Page 1 with page size 1000, so at most the first 1000 endorsements are attached,
                // and the returned totalCount is not used afterwards. This runs synchronously on
                // the UI thread before the overlay appears.
                _Report.Endorsements = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out totalCount);
                // Logs are filtered by a raw condition string on ReportID, over a time window from
                // 0 up to the current timestamp, again limited to the first 1000 entries.
                _Report.SystemLogs = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + (_Report.ID).ToString(), out totalCount);
                _loading.Visibility = Visibility.Visible;
                Task task = new Task(() =>
                    {
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                        Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                        try
                        {

                        // The file name is DeviceID-SerialID-GUID, with the GUID in "N" format (32
                        // hex digits, no hyphens). For example, device "A1" with serial "S7" gives
                        // "A1-S7-" followed by 32 hex digits, so repeated exports of one report
                        // never overwrite each other.
                        string strFileName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");

                        // AppDataPath is concatenated directly, so it must already end with a
                        // separator. The OutPut folder must exist, because StreamWriter does not
                        // create missing directories and would throw here.
                        string strFilePath = AppServer.AppDataPath + @"OutPut\" + strFileName + ".dat";

                        // append is false, so any existing file with the same name would be
                        // overwritten rather than extended.
                        using (StreamWriter writer = new StreamWriter(strFilePath, false))
                        {
                            PrivateXmlConvert.Serialize(writer, _Report);
                            writer.Close();
                        }
                        Dispatcher.BeginInvoke((Action)(() =>
                        {
                            try
                            {
                            _loading.Visibility = Visibility.Hidden;

                            // As in the text export, the temporary file is copied over the chosen
                            // path after an existing file there has been deleted, because
                            // File.Copy is called without overwrite.
                            if (!string.IsNullOrEmpty(saveFilePath))
                            {

                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }
                                File.Copy(strFilePath, saveFilePath);
                            }

                            SetStatus(Properties.Resources.l_191);//报告XML生成并导出成功
                            // The success box includes the target path, formatted into resource
                            // l_193.
                            System.Windows.MessageBox.Show(string.Format(Properties.Resources.l_193, saveFilePath), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);//提示
                            InSystemLog(LogType.System, OP.DataExport, LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_408);//导出xml
                            }
                            catch (Exception)
                            {
                                ShowExportError(Properties.Resources.l_192);
                            }
                        }));
                        }
                        catch (Exception)
                        {
                            Dispatcher.BeginInvoke((Action)(() => ShowExportError(Properties.Resources.l_192)));
                        }
                    });
                task.Start();
            }
            catch (Exception)
            {
                // Reached when loading endorsements or logs fails, since that runs before the task
                // starts. The status bar and a message box both show the failure text.
                SetStatus(Properties.Resources.l_192);//报告XML生成并导出失败
                System.Windows.MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Email export: the user fills in subject, body, recipient and attachment choices in a
        /// modal SendMailWindow. Cancelling that dialog does nothing. The chart images are
        /// generated on the UI thread before the task starts, and only the SendMail call runs in
        /// the background.
        /// </summary>
        private void btnExportEmail_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_185);
                return;
            }
            try
            {
                // Default subject, replaced by whatever the dialog returns when it is accepted.
                string subject = Properties.Resources.l_195;
                string contents = "";
                List<string> filesUrl = new List<string>();
                string receiveEmail = "";
                SendMailWindow sendMailWindow = new SendMailWindow();
                if (sendMailWindow.ShowDialog() == true)
                {
                    subject = sendMailWindow.Subject;
                    contents = sendMailWindow.MsgContent;
                    receiveEmail = sendMailWindow.ReceiveEmail;
                    SetStatus(Properties.Resources.l_194);
                    _loading.Visibility = Visibility.Visible;

                    string chartPngPath = null;
                    string chartPngPath1 = null;
                    // VELTEVEX801_L40 reports get two charts (GeneratePngChart and
                    // GeneratePngChart1). For other devices chartPngPath1 stays null and is passed
                    // to SendMail as null.
                    if (_Report.DType == DeviceType.VELTEVEX801_L40)
                    {
                        TempManage.Builder.veltevex801.PngChartUtil _pngChartUtil = new TempManage.Builder.veltevex801.PngChartUtil(new BuilderOptions());
                        chartPngPath = _pngChartUtil.GeneratePngChart(_AppServer, _Report);

                        TempManage.Builder.veltevex801.PngChartUtil _pngChartUtil1 = new TempManage.Builder.veltevex801.PngChartUtil(new BuilderOptions());
                        chartPngPath1 = _pngChartUtil1.GeneratePngChart1(_AppServer, _Report);
                    }
                    else
                    {
                        TempManage.Builder.other.PngChartUtil _pngChartUtil = new TempManage.Builder.other.PngChartUtil(new BuilderOptions());
                        chartPngPath = _pngChartUtil.GeneratePngChart(_AppServer, _Report);
                    }


                    Task task = new Task(() =>
                   {
                       Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                       Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);

                       // The PDF and CSV values are read from the closed dialog and passed
                       // straight to SendMail together with the chart paths.
                       _AppServer.SendMail(subject, contents, _Report, chartPngPath, chartPngPath1, receiveEmail, sendMailWindow.PDF, sendMailWindow.CSV);
                       // The overlay is hidden, the status updated and the mail logged only after
                       // SendMail has returned on the worker thread.
                       Dispatcher.BeginInvoke(new Action(() =>
                        {
                            SetStatus(Properties.Resources.l_196);//邮件已发送
                            _loading.Visibility = Visibility.Hidden;
                            InSystemLog(LogType.System, OP.MailSend, LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_418);
                        }));
                   });
                    task.Start();
                }
            }
            catch (Exception ex)
            {
                // Covers failures in the mail dialog and in chart generation. ex.Message is shown
                // as the error text.
                ShowExportError(ex.Message);
            }
        }

        /// <summary>
        /// Print: builds charts on the UI thread, then builds the PDF and prints it in a background
        /// task. The device type picks both the chart utility and the PDF builder, mirroring the
        /// email export.
        /// </summary>
        private void btnExportPrinter_Click(object sender, RoutedEventArgs e)
        {
            if (_Report == null)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_185);
                return;
            }
            SetStatus(Properties.Resources.l_200);//生成PDF至本地

            string chartPngPath = null;
            string chartPngPath1 = null;
            if (_Report.DType == DeviceType.VELTEVEX801_L40)
            {
                TempManage.Builder.veltevex801.PngChartUtil _pngChartUtil = new TempManage.Builder.veltevex801.PngChartUtil(new BuilderOptions());
                chartPngPath = _pngChartUtil.GeneratePngChart(_AppServer, _Report);

                TempManage.Builder.veltevex801.PngChartUtil _pngChartUtil1 = new TempManage.Builder.veltevex801.PngChartUtil(new BuilderOptions());
                chartPngPath1 = _pngChartUtil1.GeneratePngChart1(_AppServer, _Report);
            }
            else
            {
                TempManage.Builder.other.PngChartUtil _pngChartUtil = new TempManage.Builder.other.PngChartUtil(new BuilderOptions());
                chartPngPath = _pngChartUtil.GeneratePngChart(_AppServer, _Report);
            }

            _loading.Visibility = Visibility.Visible;
            Task task = new Task(() =>
            {

                Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                try
                {

                if (_Report.DType == DeviceType.VELTEVEX801_L40)
                {
                    TempManage.Builder.veltevex801.PdfBuilder _pdfBuilder = new TempManage.Builder.veltevex801.PdfBuilder(new BuilderOptions());
                    // The veltevex801 builder takes both chart paths as an array, while the other
                    // builder below takes the single chart path.
                    _pdfBuilder.GeneratePDF(_AppServer, _Report, new string[] { chartPngPath, chartPngPath1 });
                    // Printer is called on the same builder instance right after GeneratePDF, so
                    // the PDF is built before printing starts.
                    _pdfBuilder.Printer();
                }
                else
                {
                    TempManage.Builder.other.PdfBuilder _pdfBuilder = new TempManage.Builder.other.PdfBuilder(new BuilderOptions());
                    _pdfBuilder.GeneratePDF(_AppServer, _Report, chartPngPath);
                    _pdfBuilder.Printer();
                }

                Dispatcher.BeginInvoke((Action)(() =>
                {
                    _loading.Visibility = Visibility.Hidden;
                    SetStatus(Properties.Resources.l_201);
                    InSystemLog(LogType.System, OP.DataExport, LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_410);//导出pdf
                }));
                }
                catch (Exception ex)
                {
                    // The exception is captured by the lambda so that its message can be shown on
                    // the UI thread.
                    Dispatcher.BeginInvoke((Action)(() => ShowExportError(ex.Message)));
                }
            });
            task.Start();
        }

        /// <summary>
        /// Import: reads a .dat file produced by the data export and inserts it as a new report. It
        /// rejects files without DeviceID or SerialID, and files whose DeviceID plus SerialID pair
        /// already exists. After inserting, it re-links the carried endorsements and logs to the
        /// new database ID.
        /// </summary>
        private void btnImportXML_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Without an AppServer there is nothing to check duplicates against or insert
                // into, so the click is ignored silently.
                if (_AppServer == null)
                {
                    return;
                }

                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "DAT|*.dat";
                if (ofd.ShowDialog() == true)
                {
                    string filePath = ofd.FileName;

                    int totalCount = 0;
                    // The upper time bound is tomorrow, so reports stamped today are included. If
                    // more reports exist than the 1000 on the first page, the list is fetched
                    // again with page size totalCount to get everything in one page. For example,
                    // 2500 reports means the first call returns 1000 with totalCount 2500, and the
                    // second call asks for one page of 2500.
                    List<Report> reports = _AppServer.GetReports(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1)), "", out totalCount);
                    if (reports != null && totalCount > reports.Count)
                    {
                        reports = _AppServer.GetReports(1, totalCount, 0, DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1)), "", out totalCount);
                    }

                    using (StreamReader reader = new StreamReader(filePath))
                    {
                        // A file that is not a serialized Report fails either in Deserialize or in
                        // the cast. The outer catch then shows l_203, the same message used for
                        // missing keys.
                        Report r = (Report)PrivateXmlConvert.Deserialize(reader);
                        reader.Close();
                        // Both keys are needed because they drive the duplicate check and the
                        // GetReport lookup that finds the new ID.
                        if (string.IsNullOrEmpty(r.DeviceID) || string.IsNullOrEmpty(r.SerialID))
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                            return;
                        }
                        // A match on the DeviceID and SerialID pair counts as the same report,
                        // even if other fields differ.
                        if (reports != null && reports.Count(a => a.DeviceID == r.DeviceID && a.SerialID == r.SerialID) > 0)
                        {
                            System.Windows.MessageBox.Show(Properties.Resources.l_255, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                            return;
                        }

                        // Create does not hand back the new ID here, so the report is read back by
                        // DeviceID and SerialID to learn the ID the database assigned.
                        AppServer._ReportDbService.Create(r);
                        Report _r = AppServer._ReportDbService.GetReport(r.DeviceID, r.SerialID);
                        if (r.Endorsements != null && r.Endorsements.Count > 0)
                        {
                            foreach (ReportEndorsement endorsement in r.Endorsements)
                            {
                                // Each child keeps the ReportID from the exporting database, so it
                                // is overwritten with the new _r.ID before insertion.
                                endorsement.ReportID = _r.ID;
                                AppServer._FdaDbService.ReportEndorsementAdd(endorsement);
                            }
                        }
                        if (r.SystemLogs != null && r.SystemLogs.Count > 0)
                        {
                            foreach (SystemLog log in r.SystemLogs)
                            {
                                log.ReportID = _r.ID;
                                AppServer._FdaDbService.SystemLogAdd(log);
                            }
                        }
                        System.Windows.MessageBox.Show(Properties.Resources.l_202, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                        ShowReport(r);

                        InSystemLog(LogType.System, OP.DataImport, LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_432);//导入报告
                    }
                }
            }
            catch (Exception)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_203, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
        }


        /// <summary>
        /// Loads the saved configuration into _AppServer.AppSetting and the settings controls, and
        /// derives the TimeFormat used elsewhere in the window. A missing config falls back to a
        /// fresh Setting. Any exception is swallowed, leaving the controls as they were.
        /// btnSettingDefault_Click also calls this after a reset.
        /// </summary>
        public void ShowSetting()
        {
            try
            {
                Setting setting = AppConfigUtil.GetAppSettingConfigFile();
                if (setting == null)
                {
                    setting = new Setting();
                }
                _AppServer.AppSetting = setting;

                // Chinese always uses format 0 with year first. For other languages, 1 gives day
                // first and any other value gives month first. For example, en-US with
                // DateTimeFormat 2 yields "MM/dd/yyyy HH:mm:ss".
                if (_AppServer.AppSetting.SysLanguage == "zh-CN")
                {
                    if (_AppServer.AppSetting.DateTimeFormat > 0)
                    {
                        _AppServer.AppSetting.DateTimeFormat = 0;
                    }
                    TimeFormat = "yyyy/MM/dd HH:mm:ss";
                }
                else
                {
                    if (_AppServer.AppSetting.DateTimeFormat == 1)
                    {
                        TimeFormat = "dd/MM/yyyy HH:mm:ss";
                    }
                    else
                    {
                        TimeFormat = "MM/dd/yyyy HH:mm:ss";
                    }

                }
                // The combo box index is the stored number itself, so the order of its items must
                // match the DateTimeFormat values.
                cbbSettingDateTimeFormat.SelectedIndex = _AppServer.AppSetting.DateTimeFormat;
                txtSettingEmailName.Text = _AppServer.AppSetting.MailName;
                txtSettingEmailPassword.Password = _AppServer.AppSetting.MailPassword;
                txtSettingEmailSMTP.Text = _AppServer.AppSetting.MailSMTP;
                if (_AppServer.AppSetting.MailSSL == true)
                {
                    ccbSettingSSL.IsChecked = true;
                }
                else
                {
                    ccbSettingSSL.IsChecked = false;
                }
                txtSettingEmailPort.Text = _AppServer.AppSetting.MailPort.ToString();
                // The custom logo is looked up under Resources in the current working directory,
                // which is also where btnSettingLogo_Click copies it. The fallback order is the
                // custom file if it exists, then the neutral build's file, then the embedded pack
                // resource.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists((Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo)))
                {
                    imgSettingLogo.Source = new BitmapImage(new Uri((Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo), UriKind.Absolute));
                }
                else if (AppServer.IsNeutralVersion)
                {
                    imgSettingLogo.Source = new BitmapImage(new Uri((Directory.GetCurrentDirectory() + "\\Resources\\logo_NotCopyright.png"), UriKind.Absolute));
                }
                //logo图片来源
                else
                {
                    imgSettingLogo.Source = new BitmapImage(new Uri("pack://application:,,,/Resources/Images/logo.png"));
                }
                // Only "zh-CN" maps to index 0. Any other stored language shows index 1, which is
                // saved back as "en-US".
                cbbSettingLanguage.SelectedIndex = (_AppServer.AppSetting.SysLanguage == "zh-CN") ? 0 : 1;

                //当系统是非中性版本，且未保存用户自定义的url，默认显示为官网url,若为中性版本则默认为空
                if (string.IsNullOrEmpty(_AppServer.AppSetting.WebUrl) && !AppServer.IsNeutralVersion)
                {
                    // This default is set only in memory. It reaches the config file only when the
                    // settings are saved.
                    _AppServer.AppSetting.WebUrl = "http://www.vendor.example";
                }

                txtSettingUrl.Text = _AppServer.AppSetting.WebUrl;

                // Setting IsChecked to true here also raises ccbSettingFDAStatus_Checked. That
                // handler does nothing when FDA is already true, so no prompt appears on load.
                if (_AppServer.AppSetting.FDA == false)
                {
                    ccbSettingFDAStatus.IsChecked = false;
                }
                else
                {
                    ccbSettingFDAStatus.IsChecked = true;
                    ccbSettingFDAStatus.IsEnabled = false;//FDA功能开启后不允许关闭
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Saves the settings controls into AppSetting and writes them to the config file, after a
        /// ReadWrite permission check. A non-numeric port makes Convert.ToInt32 throw. That is
        /// caught below, and nothing is written to the file, although the fields assigned before
        /// the port line have already changed in memory.
        /// </summary>
        private void btnSettingSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AppServer.AllowPermissions(UserPermissions.ReadWrite))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    return;
                }

                _AppServer.AppSetting.DateTimeFormat = cbbSettingDateTimeFormat.SelectedIndex;
                _AppServer.AppSetting.MailName = txtSettingEmailName.Text;
                _AppServer.AppSetting.MailPassword = txtSettingEmailPassword.Password;
                _AppServer.AppSetting.MailSMTP = txtSettingEmailSMTP.Text;
                if (ccbSettingSSL.IsChecked == true)
                {
                    _AppServer.AppSetting.MailSSL = true;
                }
                else
                {
                    _AppServer.AppSetting.MailSSL = false;
                }
                _AppServer.AppSetting.MailPort = Convert.ToInt32(txtSettingEmailPort.Text);
                // This local shadows the window's IsRestart field. It only records whether the
                // language changed, and this.IsRestart is set further down when the restart
                // actually happens.
                bool IsRestart = false;

                string lang = cbbSettingLanguage.SelectedIndex == 0 ? "zh-CN" : "en-US";
                // The old language is compared before it is overwritten on the next line.
                // Otherwise a change could never be detected.
                if (_AppServer.AppSetting.SysLanguage != lang)
                {
                    IsRestart = true;
                }

                _AppServer.AppSetting.SysLanguage = lang;


                _AppServer.AppSetting.WebUrl = txtSettingUrl.Text;
                // Same rule as ShowSetting: Chinese only supports date format 0, so any other
                // choice is reset.
                if (_AppServer.AppSetting.SysLanguage == "zh-CN" && _AppServer.AppSetting.DateTimeFormat > 0)
                {
                    _AppServer.AppSetting.DateTimeFormat = 0;
                }

                //FDA配置
                if (_AppServer.AppSetting.FDA || ccbSettingFDAStatus.IsChecked.Value)
                {
                    _AppServer.AppSetting.FDA = true;
                }
                else
                {
                    _AppServer.AppSetting.FDA = false;
                }

                // The file is written before the restart prompt, so the restarted process starts
                // with the new language.
                AppConfigUtil.SetAppSettingConfigFile(_AppServer.AppSetting);

                // A restart is offered only when the language changed. Choosing it returns early,
                // skipping the success box, the log entry and the refresh. Declining keeps the
                // saved language for the next start.
                if (IsRestart && System.Windows.MessageBox.Show(Properties.Resources.l_273, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    try
                    {
                        this.IsRestart = true;
                        System.Windows.Forms.Application.Restart();
                        System.Windows.Application.Current.Shutdown();
                    }
                    catch (Exception awe)
                    { }
                    return;
                }

                System.Windows.MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);

                InSystemLog(LogType.System, OP.SystemSettingUpdate, Properties.Resources.l_411);//系统设置更新

                // The statistics and the report view are redrawn so they pick up the updated
                // AppSetting.
                if (_LastDevcieInfo != null) ShowStatistical(_LastDevcieInfo);
                ShowReport(_Report);
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Resets every setting to a new Setting but carries over the FDA checkbox state, so a
        /// reset cannot switch FDA mode off. After saving, ShowSetting reloads the file, which also
        /// refreshes the controls and TimeFormat.
        /// </summary>
        private void btnSettingDefault_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                _AppServer.AppSetting = new Setting();
                _AppServer.AppSetting.FDA = ccbSettingFDAStatus.IsChecked.Value ? true : false;//默认恢复后FDA开启状态读取原状态
                AppConfigUtil.SetAppSettingConfigFile(_AppServer.AppSetting);

                System.Windows.MessageBox.Show(Properties.Resources.l_204, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                InSystemLog(LogType.System, OP.SystemSettingUpdate, Properties.Resources.l_411);//系统设置更新

                ShowSetting();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Replaces the logo and requires both administrator rights and ReadWrite permission. The
        /// chosen image is copied into the Resources folder under a new GUID name, and
        /// AppSetting.Logo is set only in memory. It is written to the config file by the next
        /// settings save.
        /// </summary>
        private void btnSettingLogo_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!AppServer.CheckAdministrator())
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_463, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    return;
                }

                if (!AppServer.AllowPermissions(UserPermissions.ReadWrite))
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    return;
                }

                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Image|*.png;*.jpg";
                if (ofd.ShowDialog() == true)
                {
                    string filePath = ofd.FileName;
                    // The new name keeps only the text from the last dot of the original name
                    // onward. For example, "my.logo.png" becomes 32 hex digits followed by ".png".
                    string fileName = Guid.NewGuid().ToString("N") + ofd.SafeFileName.Substring(ofd.SafeFileName.LastIndexOf('.'));
                    string dPath = Directory.GetCurrentDirectory() + "\\Resources\\" + fileName;
                    if (!Directory.Exists((Directory.GetCurrentDirectory() + "\\Resources")))
                    {
                        Directory.CreateDirectory((Directory.GetCurrentDirectory() + "\\Resources"));
                    }
                    // A file with the same GUID name is practically never present. If it is, it is
                    // deleted so that File.Copy without overwrite does not throw.
                    if (File.Exists(dPath))
                    {
                        File.Delete(dPath);
                    }
                    File.Copy(filePath, dPath);
                    _AppServer.AppSetting.Logo = fileName;
                }


                // Runs even if the dialog was cancelled, in which case it simply reloads the
                // current logo into the preview.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists((Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo)))
                {
                    imgSettingLogo.Source = new BitmapImage(new Uri((Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo), UriKind.Absolute));
                }

                InSystemLog(LogType.System, OP.SystemSettingUpdate, Properties.Resources.l_411);//系统设置更新

                if (_LastDevcieInfo != null) ShowStatistical(_LastDevcieInfo);
                ShowReport(_Report);
            }
            catch (Exception ex)
            {
                // The full exception text, including the stack, is appended to the message shown.
                System.Windows.MessageBox.Show(Properties.Resources.l_205 + ex.ToString(), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Enabling FDA asks for confirmation, then saves the setting and restarts at once. When
        /// FDA is already on (for example when ShowSetting checks the box), nothing happens.
        /// </summary>
        private void ccbSettingFDAStatus_Checked(object sender, RoutedEventArgs e)
        {
            if (!_AppServer.AppSetting.FDA == true)
            {
                if (System.Windows.MessageBox.Show(Properties.Resources.l_285, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    // The checkbox is disabled before saving, so FDA cannot be unchecked again in
                    // this session.
                    ccbSettingFDAStatus.IsEnabled = false;
                    _AppServer.AppSetting.FDA = true;

                    try
                    {
                        AppConfigUtil.SetAppSettingConfigFile(_AppServer.AppSetting);
                        InSystemLog(LogType.System, OP.SystemSettingUpdate, Properties.Resources.l_411);//系统设置更新
                        this.IsRestart = true;
                        System.Windows.Forms.Application.Restart();
                        System.Windows.Application.Current.Shutdown();
                    }
                    catch (Exception awe)
                    {
                        System.Windows.MessageBox.Show(awe.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    }
                }
                else
                {
                    // Declining the prompt unchecks the box. That raises the Unchecked event, not
                    // this handler, so the prompt does not repeat.
                    ccbSettingFDAStatus.IsChecked = false;
                }
            }
        }

        /// <summary>
        /// Any previous FdaManage window is closed first, so at most one instance is held in the
        /// field when the new modal window opens.
        /// </summary>
        private void btnSettingFDASet_Click(object sender, RoutedEventArgs e)
        {
            if (FdaManage != null)
            {
                FdaManage.Close();
            }
            FdaManage = new ManageWindow();
            FdaManage.ShowDialog();
        }

        /// <summary>
        /// Backup: copies the application database at AppDataPath DB\TM.db to a path the user
        /// chooses. The button is disabled while this runs, and the finally block turns it back on
        /// on every path, including cancel and failure.
        /// </summary>
        private void btnBackupData_Click(object sender, RoutedEventArgs e)
        {
            btnBackupData.IsEnabled = false;
            try
            {
                Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                sfd.Filter = "Database|*.db";
                sfd.FilterIndex = 0;
                sfd.RestoreDirectory = true;
                // CreatePrompt asks the user to confirm when the chosen file does not exist yet.
                sfd.CreatePrompt = true;
                sfd.Title = Properties.Resources.l_206;
                if (sfd.ShowDialog() == true)
                {
                    string sFilePath = AppServer.AppDataPath + @"DB\TM.db";
                    string dFilePath = sfd.FileName.ToString();
                    // The target is deleted first because File.Copy here does not overwrite.
                    if (File.Exists(dFilePath))
                    {
                        File.Delete(dFilePath);
                    }
                    File.Copy(sFilePath, dFilePath);
                    System.Windows.MessageBox.Show(Properties.Resources.l_207, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                    InSystemLog(LogType.System, OP.DataExport, LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_412);//数据备份
                    btnBackupData.IsEnabled = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_208, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnBackupData.IsEnabled = true;
            }
        }

        /// <summary>
        /// Restore: after a confirmation, copies the chosen .db file to DB\TM.Temp, creating the DB
        /// folder if needed, and then restarts the application. TM.db itself is not overwritten
        /// here.
        /// </summary>
        private void btnRestoreData_Click(object sender, RoutedEventArgs e)
        {
            btnRestoreData.IsEnabled = false;
            try
            {
                if (System.Windows.MessageBox.Show(Properties.Resources.l_209, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    // The early return still passes through finally, so the button is re-enabled.
                    return;
                }
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Filter = "Database|*.db";

                if (ofd.ShowDialog() == true)
                {
                    string sFilePath = ofd.FileName;
                    string dFilePath = AppServer.AppDataPath + @"DB\TM.Temp";
                    if (!Directory.Exists(AppServer.AppDataPath + @"DB"))
                    {
                        Directory.CreateDirectory(AppServer.AppDataPath + @"DB");
                    }
                    try
                    {
                        if (File.Exists(dFilePath))
                        {
                            File.Delete(dFilePath);
                        }
                        File.Copy(sFilePath, dFilePath);
                    }
                    catch (Exception awe)
                    {
                        // A failed copy gets its own message and returns without offering the
                        // restart.
                        System.Windows.MessageBox.Show(Properties.Resources.l_211, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
                        return;
                    }
                    // The box has only an OK button, so the restart runs whenever it returns OK.
                    if (System.Windows.MessageBox.Show(Properties.Resources.l_210, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Question) == MessageBoxResult.OK)
                    {
                        try
                        {
                            this.IsRestart = true;
                            System.Windows.Forms.Application.Restart();
                            System.Windows.Application.Current.Shutdown();
                        }
                        catch (Exception awe)
                        { }
                    }
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(Properties.Resources.l_211, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, System.Windows.MessageBoxOptions.ServiceNotification);
            }
            finally
            {
                btnRestoreData.IsEnabled = true;
            }
        }
    }
}
