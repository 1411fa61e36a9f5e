/*
 * Subscribes the main window's buttons, combo boxes, radio buttons and check boxes to their
 * handlers in a single method, covering window closing, the top buttons, the configuration,
 * filter, data, log, export, settings and user controls. The handlers themselves live in other
 * parts of the partial MainWindow class.
 */
using System.Windows;

namespace TempManage
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {
        #region 界面事件
        /// <summary>
        /// Each call adds another subscription to every event, so calling this more than once makes
        /// each handler run once per call.
        /// </summary>
        private void HookLayoutEvents()
        {
            // Closing is a cancelable event, so its handler can keep the window open by setting
            // Cancel on the event arguments.
            Closing += Window_Closing;

            btnDeviceInfo.Click += btnDeviceInfo_Click;
            btnReport.Click += btnReport_Click;
            btnConfig.Click += btnConfig_Click;
            btnData.Click += btnData_Click;
            btnSystemLog.Click += btnSystemLog_Click;
            btnExportExport.Click += btnExportExport_Click;
            btnSetting.Click += btnSetting_Click;
            btnUser.Click += btnUser_Click;
            btnInfo.Click += btnInfo_Click;
            btnHelp.Click += btnHelp_Click;
            btnLogout.Click += btnLogout_Click;
            btnRunAsAdministrator.Click += btnRunAsAdministrator_Click;

            btnDisConnection.Click += btnDisConnection_Click;

            // SelectionChanged is also raised when code sets the selection, so loading values into
            // these combo boxes can run their handlers.
            cbbTimeZone.SelectionChanged += cbbTimeZone_SelectionChanged;
            cbbTimeZoneMinute.SelectionChanged += cbbTimeZoneMinute_SelectionChanged;
            // Only Checked is hooked, so within a radio group the handler of the newly selected
            // button runs and nothing runs for the button being cleared.
            rbtTemperatureUnit1.Checked += rbtTemperatureUnit1_Checked;
            rbtTemperatureUnit2.Checked += rbtTemperatureUnit2_Checked;
            rbtLCD1.Checked += rbtLCD1_Checked;
            rbtLCD2.Checked += rbtLCD2_Checked;
            cbbInterval_h.SelectionChanged += cbbInterval_h_SelectionChanged;
            cbbInterval_m.SelectionChanged += cbbInterval_m_SelectionChanged;
            cbbInterval_s.SelectionChanged += cbbInterval_s_SelectionChanged;
            rbtLog1.Checked += rbtLog1_Checked;
            cbbLogCycle.SelectionChanged += cbbLogCycle_SelectionChanged;
            rbtLog2.Checked += rbtLog2_Checked;
            cbbTimeFormat.SelectionChanged += cbbTimeFormat_SelectionChanged;
            rbtStartup1.Checked += rbtStartup1_Checked;
            rbtStartup2.Checked += rbtStartup2_Checked;
            // Both check boxes share one handler; Click runs on user checks and unchecks alike but
            // not when IsChecked is set from code.
            ccbFullCoverage.Click += ccbFullCoverage_Click;
            ccbPdfTempStop.Click += ccbFullCoverage_Click;
            btnTempAlarmSetting.Click += btnTempAlarmSetting_Click;
            btnHumidityAlarmSetting.Click += btnHumidityAlarmSetting_Click;
            btnExtTempAlarmSetting.Click += btnExtTempAlarmSetting_Click;
            // Runs every time the drop-down opens, not once.
            cbbConfig.DropDownOpened += cbbConfig_DropDownOpened;
            btnConfigTempOpen.Click += btnConfigTempOpen_Click;
            btnConfigTemp.Click += btnConfigTemp_Click;
            btnConfigTempDelete.Click += btnConfigTempDelete_Click;
            btnReadConfig.Click += btnReadConfig_Click;
            btnSaveConfig.Click += btnSaveConfig_Click;
            btnDefaultConfig.Click += btnDefaultConfig_Click;

            btnFilter.Click += btnFilter_Click;
            // Both filter buttons share one handler.
            btnFilter1.Click += btnFilter_Click;
            btnReportEndorsementAdd.Click += btnReportEndorsementAdd_Click;

            rbtnDataTime1.Checked += rbtnDataTime1_Checked;
            rbtnDataTime2.Checked += rbtnDataTime2_Checked;
            rbtnDataTime3.Checked += rbtnDataTime3_Checked;
            rbtnDataTime4.Checked += rbtnDataTime4_Checked;
            btnDataSearch.Click += btnDataSearch_Click;
            btnBackup.Click += btnBackup_Click;
            btnMultChoice.Click += btnMultChoice_Click;
            btnViewDetail.Click += btnViewDetail_Click;
            btnDelete.Click += btnDelete_Click;

            btnSystemLog_Search.Click += btnSystemLog_Search_Click;

            btnExportPDF.Click += btnExportPDF_Click;
            btnExportCSV.Click += btnExportCSV_Click;
            btnExportTXT.Click += btnExportTXT_Click;
            btnExportXML.Click += btnExportXML_Click;
            btnExportEmail.Click += btnExportEmail_Click;
            btnExportPrinter.Click += btnExportPrinter_Click;
            btnImportXML.Click += btnImportXML_Click;
            btnBackupData.Click += btnBackupData_Click;
            btnRestoreData.Click += btnRestoreData_Click;

            btnSettingLogo.Click += btnSettingLogo_Click;
            // Only Checked is hooked, so clearing this check box runs no handler.
            ccbSettingFDAStatus.Checked += ccbSettingFDAStatus_Checked;
            btnSettingSave.Click += btnSettingSave_Click;
            btnSettingDefault.Click += btnSettingDefault_Click;

            btnCheckUpdate.Click += btnCheckUpdate_Click;
            btnUserName.Click += btnUserName_Click;
            btnUserLogout.Click += btnUserLogout_Click;
        }
        #endregion
    }
}
