/*
 * Handles four areas of the main window: endorsing the currently shown report, the paged grid of
 * stored reports, the paged system-log grid, and PDF or CSV export of the current report. Search
 * and pager handlers only change PageIndex or SystemLog_PageIndex and then call ShowData or
 * ShowSystemLog. Those methods rebuild a where-clause string from the filter controls, then refill
 * the grid and the pager totals. Actions that work on a selection read the checked rows through
 * GetCheckIds. Exports render chart images on the UI thread, build the file on a background Task,
 * and return to the dispatcher to copy it to the chosen path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Globalization;
using System.Threading.Tasks;
using TempManage.FDA;
using TempManage.Model;
using TempManage.Utils;
using Xceed.Wpf.Toolkit;
using Microsoft.Win32;
using System.IO;
using TempManage.Builder.veltevex801;
using System.Diagnostics;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using TextBox = System.Windows.Controls.TextBox;

namespace TempManage
{
    public partial class MainWindow : Window
    {
        #region 背书
        /// <summary>
        /// Adds an endorsement to _Report in several steps. It checks that a report is loaded, that
        /// a user is logged in and that the user has the Endorsement permission. The user must then
        /// re-enter the password. Only after that does the user pick an endorsement name, and the
        /// record is written.
        /// </summary>
        private void btnReportEndorsementAdd_Click(object sender, RoutedEventArgs e)
        {
            // Returns with no message when no report is loaded, so this button does nothing until
            // a report has been shown.
            if (_Report == null)
            {
                return;
            }
            // A LoginUserID of 0 also returns silently, before any permission check or dialog.
            if (AppServer.LoginUserID == 0)
            {
                return;
            }
            if (!AppServer.AllowPermissions(UserPermissions.Endorsement))
            {
                MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            // The password check is a modal dialog, and the path taken depends only on whether it
            // returns true.
            VerifyPasswordWindow verifyPasswordWindow = new VerifyPasswordWindow(_AppServer);
            if (verifyPasswordWindow.ShowDialog() == true)
            {
                // The selection dialog is queued through BeginInvoke, so it opens after this click
                // handler has returned rather than nested inside it.
                this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    // GetUser reads the _Users cache when it is loaded and otherwise queries the
                    // database; its result is what SelectEndorsementWindow is built from.
                    SelectEndorsementWindow selectEndorsementWindow = new SelectEndorsementWindow(GetUser(AppServer.LoginUserID));
                    if (selectEndorsementWindow.ShowDialog() == true)
                    {
                        // ReportEndorsementAdd returns a bool, and both outcomes are written to
                        // the system log under OP.DataEndorsement with the report ID.
                        if (AppServer._FdaDbService.ReportEndorsementAdd(new ReportEndorsement { EndorsementName = selectEndorsementWindow.OutputName, ReportID = _Report.ID, UserID = AppServer.LoginUserID}))
                        {
                            AppServer.InSystemLog(LogType.System, OP.DataEndorsement, AppServer.LoginUserID, _Report.ID, string.Format(Properties.Resources.l_402));
                            MessageBox.Show(Properties.Resources.l_402, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                            // Reloads the endorsement display only on success, so a failed insert
                            // leaves the view as it was.
                            ShowReportEndorsement();

                        }
                        else
                        {
                            AppServer.InSystemLog(LogType.System, OP.DataEndorsement, AppServer.LoginUserID, _Report.ID, string.Format(Properties.Resources.l_403));
                            MessageBox.Show(Properties.Resources.l_403, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        }

                    }
                }));
            }
            else
            {
                // On a failed or cancelled password check, the user is read back from the database
                // to see whether that attempt locked the account.
                var dUser = AppServer._FdaDbService.GetUser(AppServer.LoginUserID);
                if (dUser != null && dUser.IsLocked == true)
                {
                    // IsRestart is set before Restart and Shutdown so that Window_Closing returns
                    // at once instead of asking for exit confirmation.
                    IsRestart = true;
                    System.Windows.Forms.Application.Restart();
                    System.Windows.Application.Current.Shutdown();
                }
            }

        

        }






        #endregion

        #region  数据管理 
        /// <summary>
        /// Reloads one page of the report grid from the filter controls and the shared PageIndex
        /// and PageSize. It writes BeginTime, EndTime and TotalCount as a side effect. Any
        /// exception, including an unparsable date in the time boxes, is shown in a message box and
        /// leaves the grid as it was.
        /// </summary>
        public void ShowData()
        {
            try
            {
                var strID = txtDataID.Text.Trim();
                var strAlarm = ccbDataAlarm.IsChecked == true;
                // The times are read back from the text boxes, not from the fields. The preset
                // radio buttons and btnData_Click therefore write the text first.
                BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataBeginTime.Text.Trim()));
                EndTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataEndTime.Text.Trim()));

                // whr is a bare condition fragment with no leading WHERE. Each later condition
                // adds " and" only when whr already holds text.
                var whr = "";
                if (!string.IsNullOrEmpty(strID))
                {
                    // Single quotes in the typed ID are doubled before it is wrapped in quotes.
                    // For example, ab'c becomes DeviceID = 'ab''c'.
                    whr += " DeviceID = '" + strID.Replace("'", "''") + "'";
                }
                if (strAlarm)
                {
                    if (string.IsNullOrEmpty(whr))
                    {
                        whr += " Status = 1";
                    }
                    else
                    {
                        whr += " and Status = 1";
                    }

                }
                // GetReports returns only the rows for PageIndex and sets TotalCount through the
                // out parameter; the pager maths below depends on that value.
                var list = _AppServer.GetReports(PageIndex, PageSize, BeginTime, EndTime, whr, out TotalCount);
                // The anonymous rows must keep ID as the second column's source, because
                // GetCheckIds reads the report ID from the text of column 1. The device column
                // joins DeviceID and SerialID with a hyphen.
                dgData.ItemsSource = list.Select(a => new
                {
                    ID = a.ID,
                    DeviceID = a.DeviceID + "-" + a.SerialID,
                    DeviceType = (AppServer.IsNeutralVersion ? "无线温湿度记录仪" : "电子记录仪") + a.GetDeviceTypeName(),
                    DataCount = a.DataCount,
                    MaxTemp = AppServer.GetShowStringTemperatureHumidity(a.DType, a.T_Max, a.T1_Max, a.TemperatureUnit, a.H_Max, "/"),
                    MinTemp = AppServer.GetShowStringTemperatureHumidity(a.DType, a.T_Min, a.T1_Min, a.TemperatureUnit, a.H_Min, "/"),
                    BeginTime = _AppServer.GetDateTime(a.BeginTime),
                    EndTime = _AppServer.GetDateTime(a.EndTime),
                    HaveAlarm = a.Status == 1 ? Properties.Resources.l_087 : Properties.Resources.l_179

                });
                dgData.Items.Refresh();

                pagerData.CurrentPage = PageIndex.ToString();
                // Rounds up to whole pages. With 45 records and a PageSize of 20, 45 % 20 = 5 > 0,
                // which gives 2 + 1 = 3 pages. Zero records give "0". The pager handlers parse
                // this string back with Convert.ToInt32.
                pagerData.TotalPage = TotalCount % PageSize > 0 ? (TotalCount / PageSize + 1).ToString() : (TotalCount / PageSize).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }



        /// <summary>
        /// Custom range: it only unlocks the two time boxes. The fields keep their values until the
        /// next ShowData parses the text.
        /// </summary>
        private void rbtnDataTime1_Checked(object sender, RoutedEventArgs e)
        {
            // Does nothing while _AppServer is still null, so a Checked event raised before the
            // server is set leaves the controls untouched.
            if (_AppServer == null)
                return;
            txtDataBeginTime.IsEnabled = true;
            txtDataEndTime.IsEnabled = true;
        }

        private void rbtnDataTime2_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer == null)
                return;
            // Preset of one month back through one day ahead. The end in the future keeps readings
            // taken today inside the range. The text is written back so that ShowData, which
            // re-parses it, sees the same range.
            BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-1));
            EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1d));
            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataBeginTime.IsEnabled = false;
            txtDataEndTime.IsEnabled = false;
        }

        private void rbtnDataTime3_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer == null)
                return;
            // Same pattern as the one-month preset, with a three-month span ending one day ahead.
            BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-3));
            EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1d));
            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataBeginTime.IsEnabled = false;
            txtDataEndTime.IsEnabled = false;
        }

        private void rbtnDataTime4_Checked(object sender, RoutedEventArgs e)
        {
            if (_AppServer == null)
                return;
            // Same pattern again with a six-month span. Each preset also locks the text boxes so
            // the range can only change through the radio buttons.
            BeginTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddMonths(-6));
            EndTime = DateTimeUtil.GetTimestamp(DateTime.Now.AddDays(1d));
            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(EndTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataBeginTime.IsEnabled = false;
            txtDataEndTime.IsEnabled = false;
        }

        private void btnDataSearch_Click(object sender, RoutedEventArgs e)
        {
            // A new search always starts from page 1, because the old PageIndex may be past the
            // end of the new result set.
            PageIndex = 1;
            ShowData();
        }

        private void pagerData_FirstPage(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 1)
            {
                PageIndex = 1;
                ShowData();
            }
        }

        private void pagerData_PreviousPage(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 1)
            {
                PageIndex--;
                ShowData();
            }
        }

        /// <summary>
        /// TotalPage is the string written by ShowData. On an empty result it is "0", so no next
        /// page is allowed. The PageIndex &gt; 0 check blocks stepping from an unset index.
        /// </summary>
        private void pagerData_NextPage(object sender, RoutedEventArgs e)
        {
            if (PageIndex > 0 && PageIndex < Convert.ToInt32(pagerData.TotalPage))
            {
                PageIndex++;
                ShowData();
            }
        }

        private void pagerData_LastPage(object sender, RoutedEventArgs e)
        {
            // On the last page, or with no pages, nothing reloads. Otherwise it jumps straight to
            // the count computed by ShowData.
            if (PageIndex < Convert.ToInt32(pagerData.TotalPage))
            {
                PageIndex = Convert.ToInt32(pagerData.TotalPage);
                ShowData();
            }
        }

        /// <summary>
        /// Copies the header check box state to the column-0 check box of each row it iterates,
        /// using the row containers the grid has generated.
        /// </summary>
        private void dgDataAllSelet_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkbox = sender as CheckBox;
            if (checkbox != null)
            {
                for (int i = 0; i < dgData.Items.Count; i++)
                {
                    DataGridRow dataGridRow = (DataGridRow)(dgData.ItemContainerGenerator.ContainerFromIndex(i));

                    CheckBox checkbox0 = dgData.Columns[0].GetCellContent(dataGridRow) as CheckBox;
                    checkbox0.IsChecked = checkbox.IsChecked;
                }
            }
        }

        /// <summary>
        /// Collects the report IDs of checked rows. This relies on the grid layout: column 0 holds
        /// a CheckBox and column 1 a TextBlock whose text is the numeric ID. It returns an empty
        /// array, never null, when nothing is checked.
        /// </summary>
        public int[] GetCheckIds()
        {
            List<int> arrCheckId = new List<int>();
            for (int i = 0; i < dgData.Items.Count; i++)
            {
                DataGridRow dataGridRow = (DataGridRow)(dgData.ItemContainerGenerator.ContainerFromIndex(i));

                CheckBox checkbox0 = dgData.Columns[0].GetCellContent(dataGridRow) as CheckBox;
                if (checkbox0.IsChecked == true)
                {
                    TextBlock textBlock1 = dgData.Columns[1].GetCellContent(dataGridRow) as TextBlock;
                    arrCheckId.Add(Convert.ToInt32(textBlock1.Text));
                }
            }

            return arrCheckId.ToArray();

        }

        /// <summary>
        /// Compares up to five checked reports. One to five must be selected, and all must share
        /// one TemperatureUnit before the multi-report window opens.
        /// </summary>
        private void btnMultChoice_Click(object sender, RoutedEventArgs e)
        {

            var arrCheckId = GetCheckIds();
            if (arrCheckId == null || arrCheckId.Count() == 0)
            {
                MessageBox.Show(Properties.Resources.l_180, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            if (arrCheckId.Count() > 5)
            {
                MessageBox.Show(Properties.Resources.l_181, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            try
            {
                List<TempManage.Model.Report> reports = new List<Model.Report>();
                // -1 marks that no report has been read yet. The first report sets the unit, and
                // any later mismatch aborts before a window is shown.
                int tUnit = -1;
                for (var i = 0; i < arrCheckId.Length; i++)
                {
                    var report = _AppServer.GetReport(arrCheckId[i]);
                    if (tUnit == -1)
                    {
                        tUnit = report.TemperatureUnit;
                    }
                    else if (tUnit != report.TemperatureUnit)
                    {
                        MessageBox.Show(Properties.Resources.l_263, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return;
                    }
                    reports.Add(report);
                }

                // The device type of the first report decides what SelectTempRHWindow offers. The
                // unit chosen there is passed to MultReport along with all the loaded reports.
                SelectTempRHWindow selectTempRH = new SelectTempRHWindow(reports[0].DType);
                selectTempRH.Title = Properties.Resources.l_284;
                if (selectTempRH.ShowDialog() == true)
                {
                    MultReport multReport = new MultReport(_AppServer, reports, selectTempRH.unit);
                    multReport.ShowDialog();
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }



        }

        /// <summary>
        /// Opens exactly one checked report. It loads the report, passes it to ShowReport and
        /// switches to menu 1, the same index btnReport_Click uses. Exceptions are swallowed, so a
        /// failed load gives no message.
        /// </summary>
        private void btnViewDetail_Click(object sender, RoutedEventArgs e)
        {
            var arrCheckId = GetCheckIds();
            if (arrCheckId == null || arrCheckId.Count() != 1)
            {
                MessageBox.Show(Properties.Resources.l_182, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            try
            {
                ShowReport(_AppServer.GetReport(arrCheckId[0]));
                ShowMenu(1);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Deletes the checked reports. It needs the Delete permission, at least one checked row
        /// and a Yes answer. It logs and reports the count only when DelReports returns a positive
        /// number.
        /// </summary>
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (!AppServer.AllowPermissions(UserPermissions.Delete))
            {
                MessageBox.Show(Properties.Resources.l_424, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            var arrCheckId = GetCheckIds();
            if (arrCheckId == null || arrCheckId.Count() == 0)
            {
                MessageBox.Show(Properties.Resources.l_183, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            if (MessageBox.Show(Properties.Resources.l_391, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (_AppServer.DelReports(arrCheckId) > 0)
                {
                    AppServer.InSystemLog(LogType.System, OP.DataDelete, string.Format(Properties.Resources.l_404, arrCheckId.Length));
                    MessageBox.Show(string.Format(Properties.Resources.l_184, arrCheckId.Count()), Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
                // The grid reloads after any confirmed delete, even when DelReports returned 0.
                ShowData();
            }
        }
        #endregion

        #region 系统日志

        /// <summary>
        /// Loads up to the first 1000 users once into _Users and then returns that cached list. On
        /// an exception it returns null and leaves the cache unset.
        /// </summary>
        public List<TempManage.Model.User> GetUserList()
        {
            try
            {
                if (_Users == null)
                {
                    int totalcount = 0;
                    _Users = AppServer._FdaDbService.GetUsers(1, 1000, "", out totalcount);
                }
                return _Users;
            }
            catch (Exception)
            {

            }
            return null;
        }
        /// <summary>
        /// With the cache loaded, it searches only the cache and returns null for an ID not in it.
        /// Without the cache, it queries the database on every call.
        /// </summary>
        public TempManage.Model.User GetUser(int userId)
        {
            if (_Users != null)
            {
                TempManage.Model.User user = _Users.Find(a => a.ID == userId);
                if (user != null)
                {
                    return user;
                }
            }
            else
            {
                var user = AppServer._FdaDbService.GetUser(userId);
                if (user != null)
                {
                    return user;
                }
            }
            return null;
        }


        /// <summary>
        /// Reloads one page of the system log. It uses the same pattern as ShowData but its own
        /// fields: SystemLog_PageIndex, SystemLog_PageSize, the two begin/end time fields and
        /// SystemLog_TotalCount.
        /// </summary>
        public void ShowSystemLog()
        {
            try
            {

                var strContent = txtSystemLog_Key.Text.Trim();
                SystemLog_BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtSystemLog_BeginTime.Text.Trim()));
                SystemLog_EndTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtSystemLog_EndTime.Text.Trim()));


                var whr = "";
                if (!string.IsNullOrEmpty(strContent))
                {
                    // A keyword becomes a substring match on Details, with single quotes doubled.
                    // For example, it's becomes Details like '%it''s%'.
                    whr += " Details like '%" + strContent.Replace("'", "''") + "%'";
                }
                // The two type check boxes work as exclusions. Clearing one adds SystemLogType <>
                // that enum value, and clearing both leaves only other log types.
                if (cbbLogType1.IsChecked == false)
                {
                    whr += (string.IsNullOrEmpty(whr) ? "" : " and") + " SystemLogType <> " + ((int)LogType.System).ToString();
                }
                if (cbbLogType2.IsChecked == false)
                {
                    whr += (string.IsNullOrEmpty(whr) ? "" : " and") + " SystemLogType <> " + ((int)LogType.FDA).ToString();
                }
                if (cbbSystemLog_Operate.SelectedIndex > 0)
                {
                    // Index 0 of the operation combo means no filter. Any other index is written
                    // straight in as the Operate value, so the combo order must match the OP enum
                    // numbering.
                    whr += (string.IsNullOrEmpty(whr) ? "" : " and") + " Operate = " + (cbbSystemLog_Operate.SelectedIndex).ToString();
                }
                if (cbbSystemLog_UserName.SelectedIndex > 0)
                {
                    // Index 0 of the user combo means all users. Index n maps to GetUserList()[n -
                    // 1], so the combo items must be in the same order as the cached user list.
                    whr += (string.IsNullOrEmpty(whr) ? "" : " and") + " UserID = " + GetUserList()[cbbSystemLog_UserName.SelectedIndex - 1].ID.ToString();
                }
                var list = AppServer._FdaDbService.GetSystemLogs(SystemLog_PageIndex, SystemLog_PageSize, SystemLog_BeginTime, SystemLog_EndTime, whr, out SystemLog_TotalCount);
                dgSystemLog.ItemsSource = list.Select(a => new
                {
                    ID = a.ID,
                    SystemLogType = a.SystemLogType.ToString(),
                    Operate = Properties.Resources.ResourceManager.GetObject("l_424_" + ((int)a.Operate).ToString()),
                    UserName = GetUser(a.UserID) != null ? GetUser(a.UserID).UserName : "",
                    Details = a.Details,
                    CreateTime = _AppServer.GetDateTime(a.CreateTime)
                });
                dgSystemLog.Items.Refresh();

                pagerSystemLog.CurrentPage = SystemLog_PageIndex.ToString();
                // Same page-count rounding as ShowData. For example, 101 logs with a page size of
                // 50 give 3 pages.
                pagerSystemLog.TotalPage = SystemLog_TotalCount % SystemLog_PageSize > 0 ? (SystemLog_TotalCount / SystemLog_PageSize + 1).ToString() : (SystemLog_TotalCount / SystemLog_PageSize).ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        private void btnSystemLog_Search_Click(object sender, RoutedEventArgs e)
        {
            // A new search goes back to page 1 of the log, like btnDataSearch_Click.
            SystemLog_PageIndex = 1;
            ShowSystemLog();
        }
        private void pagerSystemLog_FirstPage(object sender, RoutedEventArgs e)
        {
            if (SystemLog_PageIndex > 1)
            {
                SystemLog_PageIndex = 1;
                ShowSystemLog();
            }
        }

        private void pagerSystemLog_PreviousPage(object sender, RoutedEventArgs e)
        {
            if (SystemLog_PageIndex > 1)
            {
                SystemLog_PageIndex--;
                ShowSystemLog();
            }
        }

        private void pagerSystemLog_NextPage(object sender, RoutedEventArgs e)
        {
            // Uses the same bounds checks as the data pager, against the log pager's own TotalPage
            // string.
            if (SystemLog_PageIndex > 0 && SystemLog_PageIndex < Convert.ToInt32(pagerSystemLog.TotalPage))
            {
                SystemLog_PageIndex++;
                ShowSystemLog();
            }
        }

        private void pagerSystemLog_LastPage(object sender, RoutedEventArgs e)
        {
            if (SystemLog_PageIndex < Convert.ToInt32(pagerSystemLog.TotalPage))
            {
                SystemLog_PageIndex = Convert.ToInt32(pagerSystemLog.TotalPage);
                ShowSystemLog();
            }
        }
        #endregion

        #region 导出
        /// <summary>
        /// Exports _Report to a PDF at a path the user picks. Chart images are rendered first on
        /// the UI thread. The PDF is then built on a background Task into a file at the builder's
        /// own path, and that file is copied to the chosen path on the dispatcher.
        /// </summary>
        private void btnExportPDF_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                string saveFilePath = string.Empty;
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                saveFileDialog.Filter = "PDF(*.pdf)|*.pdf";

                // Cancelling the dialog returns before the loading overlay appears, so
                // saveFilePath is non-empty from here on.
                if (saveFileDialog.ShowDialog() == true)
                {
                    saveFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                this._loading.Visibility = Visibility.Visible;
                string chartPngPath = null;
                string chartPngPath1 = null;
                // VELTEVEX801_L40 reports get two chart images from the Builder PngChartUtil,
                // which go to its PdfBuilder as an array. Every other type gets one image from
                // Builder.other.
                if (_Report.DType == DeviceType.VELTEVEX801_L40)
                {
                    PngChartUtil pngChartUtil = new PngChartUtil(new Builder.BuilderOptions());
                    chartPngPath = pngChartUtil.GeneratePngChart(_AppServer, _Report);
                    chartPngPath1 = new PngChartUtil(new Builder.BuilderOptions()).GeneratePngChart1(_AppServer, _Report);

                }
                else
                {
                    Builder.other.PngChartUtil pngChartUtil = new Builder.other.PngChartUtil(new Builder.BuilderOptions());
                    chartPngPath = pngChartUtil.GeneratePngChart(_AppServer, _Report);
                }



                new Task(() =>
                {
                    // The new thread's cultures are set from AppLanguage, so resources and
                    // formatting inside the builders follow the app language.
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    string strFilePath;
                    try
                    {
                        if (_Report.DType == DeviceType.VELTEVEX801_L40)
                        {
                            PdfBuilder pdfBuilder = new PdfBuilder(new TempManage.Builder.BuilderOptions());
                            strFilePath = pdfBuilder.GeneratePDF(_AppServer, _Report, new string[] { chartPngPath, chartPngPath1 });
                        }
                        else
                        {
                            Builder.other.PdfBuilder pdfBuilder = new Builder.other.PdfBuilder(new TempManage.Builder.BuilderOptions());
                            strFilePath = pdfBuilder.GeneratePDF(_AppServer, _Report, chartPngPath);
                        }
                    }
                    catch (Exception)
                    {
                        // A builder failure is reported through the dispatcher, and the task
                        // returns before any copy or log entry.
                        this.Dispatcher.BeginInvoke((Action)(() => ShowExportError(Properties.Resources.l_192)));
                        return;
                    }
                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this._loading.Visibility = Visibility.Hidden;
                        if (saveFilePath != string.Empty)
                        {
                            try
                            {
                                // The existing target is deleted first because File.Copy without
                                // an overwrite flag throws when the destination exists.
                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }
                                File.Copy(strFilePath, saveFilePath);
                            }
                            catch (Exception)
                            {
                                ShowExportError(Properties.Resources.l_192);
                                return;
                            }
                            try
                            {
                                if (MessageBox.Show(string.Format(Properties.Resources.l_230, saveFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    // The file opens with its associated program, and any error
                                    // from that is ignored.
                                    Process.Start(saveFilePath);
                                }

                            }
                            catch (Exception)
                            {

                            }
                        }
                        SetStatus(Properties.Resources.l_186);
                        // The export log entry is written only after the copy succeeds, because a
                        // failed copy returns earlier.
                        AppServer.InSystemLog(LogType.System, OP.DataExport, AppServer.LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_405);
                    }));
                }).Start();
            }
            catch (Exception)
            {
                // This catch covers only the synchronous part (the dialog and the chart
                // rendering). Exceptions thrown inside the started Task do not reach it.
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }

        }

        /// <summary>
        /// Exports _Report to CSV. It uses the same dialog, background Task and copy steps as the
        /// PDF export, but there is no chart step. The builder namespace is chosen by device type
        /// in the same way.
        /// </summary>
        private void btnExportCSV_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_Report == null)
                {
                    MessageBox.Show(Properties.Resources.l_185, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                string saveFilePath = string.Empty;
                SaveFileDialog saveFileDialog = new SaveFileDialog();
                saveFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
                saveFileDialog.Filter = "CSV(*.csv)|*.csv";

                if (saveFileDialog.ShowDialog() == true)
                {
                    saveFilePath = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }

                this._loading.Visibility = Visibility.Visible;
                new Task(() =>
                {
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new CultureInfo(AppServer.AppLanguage);
                    System.Threading.Thread.CurrentThread.CurrentCulture = new CultureInfo(AppServer.AppLanguage);
                    string strFilePath;
                    if (_Report.DType == DeviceType.VELTEVEX801_L40)
                    {
                        CsvBuilder pdfBuilder = new CsvBuilder(new TempManage.Builder.BuilderOptions());
                        // Both CSV builders get false as the third argument of GenerateCSV.
                        strFilePath = pdfBuilder.GenerateCSV(_AppServer, _Report, false);
                    }
                    else
                    {
                        Builder.other.CsvBuilder pdfBuilder = new Builder.other.CsvBuilder(new TempManage.Builder.BuilderOptions());
                        strFilePath = pdfBuilder.GenerateCSV(_AppServer, _Report, false);
                    }

                    this.Dispatcher.BeginInvoke((Action)(() =>
                    {
                        this._loading.Visibility = Visibility.Hidden;
                        if (saveFilePath != string.Empty)
                        {
                            try
                            {
                                if (File.Exists(saveFilePath))
                                {
                                    File.Delete(saveFilePath);
                                }
                                File.Copy(strFilePath, saveFilePath);
                            }
                            catch (Exception)
                            {
                                ShowExportError(Properties.Resources.l_192);
                                return;
                            }
                            try
                            {
                                if (MessageBox.Show(string.Format(Properties.Resources.l_246, saveFilePath), Properties.Resources.l_229, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                                {
                                    Process.Start(saveFilePath);
                                }

                            }
                            catch (Exception)
                            {

                            }
                        }
                        SetStatus(Properties.Resources.l_187);
                        AppServer.InSystemLog(LogType.System, OP.DataExport, AppServer.LoginUserID, _Report != null ? _Report.ID : 0, Properties.Resources.l_406);
                    }));
                }).Start();
            }
            catch (Exception)
            {
                MessageBox.Show(Properties.Resources.l_192, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        private void btnExportXLS_Click(object sender, RoutedEventArgs e)
        {

        }



        private void btnExportWord_Click(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
