/*
 * Builds a multi-page PDF report for one device report by filling fixed AcroForm templates with
 * iTextSharp and merging the results into one file, and can print that file with Spire.Pdf.
 * GeneratePDF is the entry point: it stores the AppServer and Report, cuts the readings,
 * endorsements and system logs into page-sized slices held in the array fields, then calls the
 * summary, data, endorsement and system-log builders in that order. Each builder stamps its
 * template into a MemoryStream and numbers its pages from the shared counts Pdf_Data,
 * Pdf_Endorsement and Pdf_SystemLog, so those counts must be set before any builder runs. The
 * streams are then copied into a file in the application's output folder, and its path is kept in
 * outFilePath for Printer.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Spire.Pdf;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using TempManage.Model;
using TempManage.Properties;
using TempManage.Utils;

namespace TempManage.Builder
{
    /// <summary>
    /// An instance holds the state of one generation run; the page counts and slice arrays are
    /// assigned only when there is matching content, so on a new instance they start at 0 and null.
    /// </summary>
    public class PdfUtil
    {
        /// <summary>
        /// Rows per column on every paginated page; the slicing of readings, endorsements and
        /// system logs and the column split inside each page all divide by this value, so changing
        /// it changes every page count.
        /// </summary>
        public static int Pdf_Row_Size = 96; //每页行数

        /// <summary>
        /// With 96 rows, one data page holds 96 × 6 = 576 readings, drawn into fields txtList1 to
        /// txtList6.
        /// </summary>
        public static int Pdf_Data_Column_Size = 6; //每页列数，温度信息每页排成6列

        /// <summary>
        /// One endorsement page therefore holds 96 × 2 = 192 entries, laid out as two blocks of 96
        /// rows.
        /// </summary>
        public static int Pdf_Endorsement_Column_Size = 2; //每页列数，审批信息每页排成2列

        /// <summary>
        /// Checked for null in the constructor; IsShowDataList decides whether reading pages are
        /// built at all.
        /// </summary>
        public BuilderOptions Options;

        /// <summary>
        /// Starts as the standard font from BaseFont.CreateFont(); GeneratePDF replaces it per
        /// language before any template is filled, and each builder registers it as the
        /// substitution font for form fields.
        /// </summary>
        private BaseFont Pdf_Font = BaseFont.CreateFont();

        public AppServer _AppServer;

        public Report _Report;

        /// <summary>
        /// Full path of the logo to stamp, or null when no logo applies; set by GeneratePDF.
        /// </summary>
        public string PdfLogo;

        /// <summary>
        /// Set only when the chart image path given to GeneratePDF exists on disk.
        /// </summary>
        public string PdfChart;

        /// <summary>
        /// Number of reading pages; together with Pdf_Endorsement and Pdf_SystemLog it fixes every
        /// page number and the total from GetPdf_PageSize.
        /// </summary>
        public int Pdf_Data;

        public int Pdf_Endorsement;

        public int Pdf_SystemLog;

        /// <summary>
        /// Reading slices, one list of up to 576 entries per data page, in page order starting at
        /// index 0.
        /// </summary>
        public List<TerminalData>[] TerminalDatas;

        /// <summary>
        /// Endorsement slices of up to 192 entries each, one per endorsement page.
        /// </summary>
        public List<ReportEndorsement>[] Endorsements;

        /// <summary>
        /// System log slices of up to 96 entries each, one per system-log page.
        /// </summary>
        public List<SystemLog>[] SystemLogs;

        /// <summary>
        /// Path of the last file GeneratePDF finished writing; Printer prints this file.
        /// </summary>
        public string outFilePath;

        /// <summary>
        /// Unit suffix appended to every temperature; replaced from the report in GeneratePDF.
        /// </summary>
        public string TemperatureUnit = "°C";

        /// <summary>
        /// Cache filled by GetUserList; while it is null, GetUser queries the database on each
        /// call.
        /// </summary>
        public List<User> _Users;

        public PdfUtil(BuilderOptions options)
        {
            // A null options object is rejected at once, so later code reads Options without
            // checks.
            if (options == null)
            {
                throw new Exception("Options is not null");
            }
            Options = options;
        }

        /// <summary>
        /// Returns the full path of the merged PDF, or null after logging when any step throws; on
        /// failure an output file that was already opened is closed and deleted.
        /// </summary>
        public string GeneratePDF(AppServer appServer, Report report, string pdfChart)
        {
            // Declared outside the try so the catch block can reach the file and remove it if
            // merging fails.
            FileStream outputStream = null;
            try
            {
                if (appServer == null)
                {
                    throw new Exception("appServer is null");
                }
                if (report == null)
                {
                    throw new Exception("report is null");
                }
                _AppServer = appServer;
                _Report = report;
                // Generate runs before DataCount, Datas and the summary values are read below.
                _Report.Generate();
                // A logo named in the settings wins when that file exists under Resources;
                // otherwise logo.png is used unless the build is neutral, in which case PdfLogo
                // keeps its current value.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                {
                    PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo;
                }
                else if (!AppServer.IsNeutralVersion)
                {
                    PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\logo.png";
                }
                // A missing chart file leaves PdfChart unset and the summary is drawn without a
                // chart.
                if (File.Exists(pdfChart))
                {
                    PdfChart = pdfChart;
                }
                // Reading pages are sliced only when there are readings and the options ask for
                // the list.
                if (report.DataCount > 0 && Options.IsShowDataList)
                {
                    // Ceiling division by 576: DataCount 1200 gives 1200 / 576 = 2 with remainder
                    // 48, so 3 pages.
                    Pdf_Data = ((report.DataCount % (Pdf_Row_Size * Pdf_Data_Column_Size) > 0) ? (report.DataCount / (Pdf_Row_Size * Pdf_Data_Column_Size) + 1) : (report.DataCount / (Pdf_Row_Size * Pdf_Data_Column_Size)));
                    TerminalDatas = new List<TerminalData>[Pdf_Data];
                    for (int i = 0; i < TerminalDatas.Length; i++)
                    {
                        // Start of the slice for page i; with 1200 readings the slices are 0–575,
                        // 576–1151 and 1152–1199, so the last one holds 48 readings.
                        int index = Pdf_Row_Size * Pdf_Data_Column_Size * i;
                        int count = (report.DataCount - index > Pdf_Row_Size * Pdf_Data_Column_Size) ? (Pdf_Row_Size * Pdf_Data_Column_Size) : (report.DataCount - index);
                        TerminalDatas[i] = _Report.Datas.GetRange(index, count);
                    }
                }
                int totalRecords = 0;
                // Endorsements for this report come from one query with arguments 1 and 1000 and
                // are cut into pages of 192 the same way; a null or empty result leaves
                // Pdf_Endorsement at its current value.
                List<ReportEndorsement> list = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out totalRecords);
                if (list != null && list.Count > 0)
                {
                    // Example: 200 endorsements give 200 / 192 = 1 with remainder 8, so two pages
                    // holding 192 and 8 entries.
                    Pdf_Endorsement = ((list.Count % (Pdf_Row_Size * Pdf_Endorsement_Column_Size) > 0) ? (list.Count / (Pdf_Row_Size * Pdf_Endorsement_Column_Size) + 1) : (list.Count / (Pdf_Row_Size * Pdf_Endorsement_Column_Size)));
                    Endorsements = new List<ReportEndorsement>[Pdf_Endorsement];
                    for (int j = 0; j < Endorsements.Length; j++)
                    {
                        int num = Pdf_Row_Size * Pdf_Endorsement_Column_Size * j;
                        int count2 = (list.Count - num > Pdf_Row_Size * Pdf_Endorsement_Column_Size) ? (Pdf_Row_Size * Pdf_Endorsement_Column_Size) : (list.Count - num);
                        Endorsements[j] = list.GetRange(num, count2);
                    }
                }
                totalRecords = 0;
                // System logs are filtered by a ReportID condition string and a time range from 0
                // to the current timestamp, then paged 96 per page; 250 logs give 3 pages of 96,
                // 96 and 58.
                List<SystemLog> list2 = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0L, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + _Report.ID, out totalRecords);
                if (list2 != null && list2.Count > 0)
                {
                    Pdf_SystemLog = ((list2.Count % Pdf_Row_Size > 0) ? (list2.Count / Pdf_Row_Size + 1) : (list2.Count / Pdf_Row_Size));
                    SystemLogs = new List<SystemLog>[Pdf_SystemLog];
                    for (int k = 0; k < SystemLogs.Length; k++)
                    {
                        int num2 = Pdf_Row_Size * k;
                        int count3 = (list2.Count - num2 > Pdf_Row_Size) ? Pdf_Row_Size : (list2.Count - num2);
                        SystemLogs[k] = list2.GetRange(num2, count3);
                    }
                }
                // The unit comes from the report first; the language branches below may rewrite
                // it.
                TemperatureUnit = _Report.GetTemperatureUnit();
                // Chinese uses the bundled simhei.ttf with Identity-H encoding so field text can
                // use that font's CJK glyphs, and keeps the report's unit characters unchanged.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    Pdf_Font = BaseFont.CreateFont(Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf", "Identity-H", false);
                }
                else if (AppServer.AppLanguage == "ja")
                {
                    // Japanese uses the same font but rewrites the single-character ℃ and ℉ signs
                    // as °C and °F.
                    Pdf_Font = BaseFont.CreateFont(Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf", "Identity-H", false);
                    TemperatureUnit = TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
                }
                else
                {
                    // Other languages fall back to the standard font, whose WinAnsi encoding has
                    // the degree sign but no ℃ or ℉ character, so the unit is rewritten the same
                    // way.
                    Pdf_Font = BaseFont.CreateFont();
                    TemperatureUnit = TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
                }
                // Builders run in page order with the summary first; each returns null on its own
                // failure, and a null summary makes the ToArray call below throw, so the whole
                // method returns null.
                MemoryStream memoryStream = GeneratePDF_Summary();
                // When the list is switched off this stays null and the merge skips reading pages.
                MemoryStream[] array = null;
                if (Options.IsShowDataList)
                {
                    array = GeneratePDF_Data();
                }
                // With no endorsements or logs these return empty arrays, which the merge loops
                // pass over.
                MemoryStream[] array2 = GeneratePDF_Endorsement();
                MemoryStream[] array3 = GeneratePDF_SystemLog();
                // The file name is DeviceID-SerialID- plus a 32-digit hex GUID, so each export
                // gets its own name; AppDataPath is concatenated directly and must end with a
                // separator.
                string text = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                string text2 = AppServer.AppDataPath + "OutPut\\" + text + ".pdf";
                outputStream = new FileStream(text2, FileMode.Create);
                Document document = new Document();
                // PdfCopy appends the pages of each reader in the order AddDocument is called, and
                // that order must match the page numbers the builders printed.
                PdfCopy pdfCopy = new PdfCopy(document, outputStream);
                document.Open();
                PdfReader pdfReader = new PdfReader(memoryStream.ToArray());
                document.NewPage();
                pdfCopy.AddDocument(pdfReader);
                if (array != null)
                {
                    for (int l = 0; l < array.Length; l++)
                    {
                        pdfReader = new PdfReader(array[l].ToArray());
                        document.NewPage();
                        pdfCopy.AddDocument(pdfReader);
                    }
                }
                if (array2 != null)
                {
                    for (int m = 0; m < array2.Length; m++)
                    {
                        pdfReader = new PdfReader(array2[m].ToArray());
                        document.NewPage();
                        pdfCopy.AddDocument(pdfReader);
                    }
                }
                if (array3 != null)
                {
                    for (int n = 0; n < array3.Length; n++)
                    {
                        pdfReader = new PdfReader(array3[n].ToArray());
                        document.NewPage();
                        pdfCopy.AddDocument(pdfReader);
                    }
                }
                // Closing the document finishes the merged file; outFilePath is set only after
                // this succeeds.
                document.Close();
                outFilePath = text2;
                return text2;
            }
            catch (Exception ex)
            {
                // Any failure is logged with stack trace and message instead of being rethrown.
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF => " + ex.StackTrace + ex.Message);
                if (outputStream != null)
                {
                    // The name is read before Dispose so the file can still be deleted afterwards.
                    string name = outputStream.Name;
                    outputStream.Dispose();
                    File.Delete(name);
                }
                return null;
            }
        }

        /// <summary>
        /// Fills the one-page summary template and returns it as an in-memory PDF, or null after
        /// logging when anything throws; it reads the font, logo, chart, unit and page counts that
        /// GeneratePDF prepared, so it must run after that setup.
        /// </summary>
        private MemoryStream GeneratePDF_Summary()
        {
            try
            {
                // The zh-CN template is used for Chinese and the default template for every other
                // language.
                string path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_summary.pdf";
                if (AppServer.AppLanguage == "zh-CN")
                {
                    path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_summary_zh_CN.pdf";
                }
                MemoryStream memoryStream = new MemoryStream();
                // PdfStamper writes the filled copy into memoryStream and leaves the template file
                // as it is.
                PdfReader reader = new PdfReader(path);
                PdfStamper pdfStamper = new PdfStamper(reader, memoryStream);
                AcroFields acroFields = pdfStamper.AcroFields;
                // Registering Pdf_Font as a substitution font lets field text use its glyphs where
                // the template's own field font lacks them.
                acroFields.AddSubstitutionFont(Pdf_Font);
                if (PdfLogo != null && File.Exists(PdfLogo))
                {
                    // The logo goes into the rectangle of the ImageLogo_af_image field on that
                    // field's page: ScaleToFit sizes it within the rectangle's width and height
                    // while keeping its aspect ratio, and it is anchored at the bottom-left corner
                    // on the over-content layer.
                    int page = acroFields.GetFieldPositions("ImageLogo_af_image")[0].page;
                    Rectangle position = acroFields.GetFieldPositions("ImageLogo_af_image")[0].position;
                    float left = position.Left;
                    float bottom = position.Bottom;
                    Image instance = Image.GetInstance(PdfLogo);
                    PdfContentByte overContent = pdfStamper.GetOverContent(page);
                    instance.ScaleToFit(position.Width, position.Height);
                    instance.SetAbsolutePosition(left, bottom);
                    overContent.AddImage(instance);
                }
                // Status 1 switches both the badge image (x.png instead of v.png) and the txtAlarm
                // text below.
                string text = Directory.GetCurrentDirectory() + "\\Resources\\v.png";
                if (_Report.Status == 1)
                {
                    text = Directory.GetCurrentDirectory() + "\\Resources\\x.png";
                }
                // If the chosen badge file is missing, nothing is drawn in that slot.
                if (text != null && File.Exists(text))
                {
                    int page2 = acroFields.GetFieldPositions("ImageAlarm_af_image")[0].page;
                    Rectangle position2 = acroFields.GetFieldPositions("ImageAlarm_af_image")[0].position;
                    float left2 = position2.Left;
                    float bottom2 = position2.Bottom;
                    Image instance2 = Image.GetInstance(text);
                    PdfContentByte overContent2 = pdfStamper.GetOverContent(page2);
                    instance2.ScaleToFit(position2.Width, position2.Height);
                    instance2.SetAbsolutePosition(left2, bottom2);
                    overContent2.AddImage(instance2);
                }
                // The chart follows the same placement steps inside the ImageChart_af_image field.
                if (PdfChart != null && File.Exists(PdfChart))
                {
                    int page3 = acroFields.GetFieldPositions("ImageChart_af_image")[0].page;
                    Rectangle position3 = acroFields.GetFieldPositions("ImageChart_af_image")[0].position;
                    float left3 = position3.Left;
                    float bottom3 = position3.Bottom;
                    Image instance3 = Image.GetInstance(PdfChart);
                    PdfContentByte overContent3 = pdfStamper.GetOverContent(page3);
                    instance3.ScaleToFit(position3.Width, position3.Height);
                    instance3.SetAbsolutePosition(left3, bottom3);
                    overContent3.AddImage(instance3);
                }
                // The device ID is written both here and to txtDeviceID2 further down.
                acroFields.SetField("txtDeviceID", _Report.DeviceID);
                acroFields.SetField("txtAlarm", (_Report.Status == 1) ? Resources.l_226 : Resources.l_179);
                acroFields.SetField("txtAppVersion", "App(Windows):v" + AppServer.GetAppVersion());
                acroFields.SetField("txtCreateTime", _AppServer.GetDateTimeRemoveseconds(_Report.CreateTime, isShortDate: false));
                // The note is a resource format string filled with the local UTC offset from the
                // zzzz custom format and the upper-cased date format that AppServer reports.
                acroFields.SetField("txtNote", string.Format(Resources.l_223, DateTime.Now.ToString("zzzz"), _AppServer.GetDateTimeFormat().ToUpper()));
                if (AppServer.IsNeutralVersion)
                {
                    acroFields.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
                }
                else
                {
                    acroFields.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
                }
                acroFields.SetField("txtDeviceID2", _Report.DeviceID);
                // StartDelay is in seconds and shown in minutes: 300 becomes 5 and 90 becomes 1.5.
                acroFields.SetField("txtStartDelay", $"{TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes} {Resources.l_041}");
                acroFields.SetField("txtDescription", "Temperature Recording/Rejestracja temperatury");
                // The firmware number gets a dot after its first digit: 123 becomes 1.23, while a
                // one-digit value 5 becomes 5. with nothing after the dot.
                acroFields.SetField("txtFirmwareVersion", _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
                // LogInterval is in seconds, and converting it to a TimeSpan and back yields the
                // same number, so 60 stays 60.
                acroFields.SetField("txtLogInterval", $"{TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds} {Resources.l_042}");
                acroFields.SetField("txtFirstPoint", _AppServer.GetDateTimeRemoveseconds(_Report.BeginTime, isShortDate: false));
                acroFields.SetField("txtStopTime", _AppServer.GetDateTimeRemoveseconds(_Report.EndTime, isShortDate: false));
                acroFields.SetField("txtNumberOfPoints", _Report.DataCount.ToString());
                // TotalTime is read as milliseconds for the trip length text.
                acroFields.SetField("txtTripLength", _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));
                // Default label for any StopMode without its own branch, such as 0, 3, 8 or 9;
                // only 1, 2, 4, 5, 6, 7, 10 and 11 get other labels.
                string text2 = Resources.l_153;
                if (_Report.StopMode == 1)
                {
                    text2 = Resources.l_154;
                }
                else if (_Report.StopMode == 2)
                {
                    text2 = Resources.l_155;
                }
                else if (_Report.StopMode == 4)
                {
                    text2 = Resources.l_156;
                }
                else if (_Report.StopMode == 5)
                {
                    text2 = Resources.l_434;
                }
                else if (_Report.StopMode == 6)
                {
                    text2 = Resources.l_457;
                }
                else if (_Report.StopMode == 7)
                {
                    text2 = Resources.l_458;
                }
                else if (_Report.StopMode == 10)
                {
                    text2 = Resources.l_435;
                }
                else if (_Report.StopMode == 11)
                {
                    text2 = Resources.l_459;
                }

                acroFields.SetField("txtStopMode", text2);
                // Max, min, average and MKT are formatted by the report and suffixed with the unit
                // chosen in GeneratePDF.
                acroFields.SetField("txtMax", _Report.GetStringTemperature(_Report.T_Max) + TemperatureUnit);
                acroFields.SetField("txtMin", _Report.GetStringTemperature(_Report.T_Min) + TemperatureUnit);
                acroFields.SetField("txtAverage", _Report.GetStringTemperature(_Report.T_Average) + TemperatureUnit);
                acroFields.SetField("txtMKT", _Report.GetStringTemperature(_Report.MKT) + TemperatureUnit);
                // StartMode values 1, 2 and 3 get their own labels; any other value keeps this
                // default.
                string text3 = Resources.l_151;
                if (_Report.StartMode == 1)
                {
                    text3 = Resources.l_152;
                }
                else if (_Report.StartMode == 2)
                {
                    text3 = Resources.l_433;
                }
                else if (_Report.StartMode == 3)
                {
                    text3 = Resources.l_471;
                }

                acroFields.SetField("txtStartMode", text3);
                // At most six marks are printed, in txtMark1 to txtMark6, each as its index, the
                // time from GetDateTimeRemoveseconds, the temperature with unit and the humidity
                // with %RH; further marks are not shown, and a null or empty list puts N/A in the
                // first field only.
                List<Mark> markList = _Report.GetMarkList();
                if (markList != null && markList.Count > 0)
                {
                    acroFields.SetField("txtMark1", "1." + _AppServer.GetDateTimeRemoveseconds(markList[0].CreateTime, isShortDate: false) + " " + _Report.GetStringTemperature(markList[0].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(markList[0].Humidity) + "%RH");
                    if (markList.Count > 1)
                    {
                        acroFields.SetField("txtMark2", "2." + _AppServer.GetDateTimeRemoveseconds(markList[1].CreateTime, isShortDate: false) + " " + _Report.GetStringTemperature(markList[1].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(markList[1].Humidity) + "%RH");
                    }
                    if (markList.Count > 2)
                    {
                        acroFields.SetField("txtMark3", "3." + _AppServer.GetDateTimeRemoveseconds(markList[2].CreateTime, isShortDate: false) + " " + _Report.GetStringTemperature(markList[2].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(markList[2].Humidity) + "%RH");
                    }
                    if (markList.Count > 3)
                    {
                        acroFields.SetField("txtMark4", "4." + _AppServer.GetDateTimeRemoveseconds(markList[3].CreateTime, isShortDate: false) + " " + _Report.GetStringTemperature(markList[3].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(markList[3].Humidity) + "%RH");
                    }
                    if (markList.Count > 4)
                    {
                        acroFields.SetField("txtMark5", "5." + _AppServer.GetDateTimeRemoveseconds(markList[4].CreateTime, isShortDate: false) + " " + _Report.GetStringTemperature(markList[4].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(markList[4].Humidity) + "%RH");
                    }
                    if (markList.Count > 5)
                    {
                        acroFields.SetField("txtMark6", "6." + _AppServer.GetDateTimeRemoveseconds(markList[5].CreateTime, isShortDate: false) + " " + _Report.GetStringTemperature(markList[5].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(markList[5].Humidity) + "%RH");
                    }
                }
                else
                {
                    acroFields.SetField("txtMark1", "N/A");
                }
                Font font = new Font(Pdf_Font, 7.3f, 0, BaseColor.BLACK);
                Font font2 = new Font(Pdf_Font, 7.3f, 0, BaseColor.RED);
                // Up to four temperature alarm rows fill slots 1 to 4; each row is a string array
                // read by position: 0 condition, 1 and 2 delay parts, 3 first-point timestamp, 4
                // time of violations, 5 number of violations, 6 a number that picks the status
                // field, 7 status text.
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length != 0)
                {
                    for (int i = 0; i < _Report.TempAlarmInfo.Length && i < 4; i++)
                    {
                        string[] array = _Report.TempAlarmInfo[i];
                        int num = i + 1;
                        // Rows that are null or have fewer than eight entries are skipped, and
                        // their slot stays as the template has it.
                        if (array != null && array.Length >= 8)
                        {
                            // Outside Chinese the condition text gets the same ℃/℉ rewrite as the
                            // unit.
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                acroFields.SetField("txtAlarmCondition" + num, array[0].Replace("℃", "°C").Replace("℉", "°F"));
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmCondition" + num, array[0]);
                            }
                            // For TempU02 and TempU05 a blank string goes to the un-numbered
                            // txtAlarmDelay field and no numbered delay field is filled.
                            if (_Report.DType == DeviceType.TempU02 || _Report.DType == DeviceType.TempU05)
                            {
                                acroFields.SetField("txtAlarmDelay", "                           ");
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmDelay" + num, array[1] + "         " + array[2]);
                            }
                            // long.Parse throws on a non-numeric value, which ends the whole
                            // summary with null; a timestamp of 0 or less prints the zero
                            // placeholder instead of a date.
                            if (long.Parse(array[3]) > 0)
                            {
                                acroFields.SetField("txtAlarmFirstPointTime" + num, _AppServer.GetDateTimeRemoveseconds(long.Parse(array[3]), isShortDate: false));
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmFirstPointTime" + num, "00/00/00 00:00:00");
                            }
                            acroFields.SetField("txtAlarmTimeOfViolations" + num, array[4]);
                            acroFields.SetField("txtAlarmNoOfViolations" + num, array[5]);
                            // When entry 6 is 0 or less the status goes to a field whose slot
                            // number is written twice, e.g. txtAlarmStatus11 for slot 1 or
                            // txtAlarmStatus33 for slot 3, instead of txtAlarmStatus1.
                            if (Convert.ToInt32(array[6]) > 0)
                            {
                                acroFields.SetField("txtAlarmStatus" + num, array[7]);
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmStatus" + num + num, array[7]);
                            }
                        }
                    }
                }
                // Humidity alarms use slots 5 to 8 (index + 5) with the same layout, except that
                // the numbered delay field is always filled; slot 6 with a zero flag writes to
                // txtAlarmStatus66.
                if (_Report.RhAlarmInfo != null && _Report.RhAlarmInfo.Length != 0)
                {
                    for (int j = 0; j < _Report.RhAlarmInfo.Length && j < 4; j++)
                    {
                        string[] array2 = _Report.RhAlarmInfo[j];
                        int num2 = j + 5;
                        if (array2 != null && array2.Length >= 8)
                        {
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                acroFields.SetField("txtAlarmCondition" + num2, array2[0].Replace("℃", "°C").Replace("℉", "°F"));
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmCondition" + num2, array2[0]);
                            }
                            acroFields.SetField("txtAlarmDelay" + num2, array2[1] + "         " + array2[2]);
                            if (long.Parse(array2[3]) > 0)
                            {
                                acroFields.SetField("txtAlarmFirstPointTime" + num2, _AppServer.GetDateTimeRemoveseconds(long.Parse(array2[3]), isShortDate: false));
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmFirstPointTime" + num2, "00/00/00 00:00:00");
                            }
                            acroFields.SetField("txtAlarmTimeOfViolations" + num2, array2[4]);
                            acroFields.SetField("txtAlarmNoOfViolations" + num2, array2[5]);
                            if (Convert.ToInt32(array2[6]) > 0)
                            {
                                acroFields.SetField("txtAlarmStatus" + num2, array2[7]);
                            }
                            else
                            {
                                acroFields.SetField("txtAlarmStatus" + num2 + num2, array2[7]);
                            }
                        }
                    }
                }
                // The web URL from the settings is stamped on every page type, each template using
                // its own field name (txtWebUrl, txtWebUrl2, txtWebUrl3, txtWebUrl4).
                acroFields.SetField("txtWebUrl", _AppServer.AppSetting.WebUrl);
                // The summary is always page 1 of the total from GetPdf_PageSize, e.g. 1/6 with 3
                // reading pages, 1 endorsement page and 1 system-log page.
                if (Options.IsShowDataList)
                {
                    acroFields.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
                }
                else
                {
                    acroFields.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
                }
                // Flattening turns the filled fields into plain page content, so the copies merged
                // later carry no editable fields.
                pdfStamper.FormFlattening = true;
                // Closing the stamper completes the PDF in memoryStream; MemoryStream.ToArray
                // still works on a closed stream, which is how GeneratePDF reads the bytes.
                pdfStamper.Close();
                return memoryStream;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Summary => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Builds one page per TerminalDatas slice from the data template and returns the streams
        /// in page order, or null after logging if any page throws, which drops every reading page
        /// from the merge.
        /// </summary>
        private MemoryStream[] GeneratePDF_Data()
        {
            try
            {
                // num is the printed page number and also picks the slice: page 2 uses
                // TerminalDatas[0], page 3 uses TerminalDatas[1].
                int num = 2;
                MemoryStream[] array = new MemoryStream[Pdf_Data];
                for (int i = 0; i < array.Length; i++)
                {
                    string path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_zh_CN.pdf";
                    }
                    array[i] = new MemoryStream();
                    PdfReader reader = new PdfReader(path);
                    PdfStamper pdfStamper = new PdfStamper(reader, array[i]);
                    AcroFields acroFields = pdfStamper.AcroFields;
                    acroFields.AddSubstitutionFont(Pdf_Font);
                    // Only null is tested here, not File.Exists as in the summary, so a logo path
                    // whose file is missing makes Image.GetInstance throw and the method return
                    // null.
                    if (PdfLogo != null)
                    {
                        int page = acroFields.GetFieldPositions("ImageLogo_af_image")[0].page;
                        Rectangle position = acroFields.GetFieldPositions("ImageLogo_af_image")[0].position;
                        float left = position.Left;
                        float bottom = position.Bottom;
                        Image instance = Image.GetInstance(PdfLogo);
                        PdfContentByte overContent = pdfStamper.GetOverContent(page);
                        instance.ScaleToFit(position.Width, position.Height);
                        instance.SetAbsolutePosition(left, bottom);
                        overContent.AddImage(instance);
                    }
                    acroFields.SetField("txtWebUrl2", _AppServer.AppSetting.WebUrl);
                    acroFields.SetField("txtPageIndex2", $"{num.ToString()}/{GetPdf_PageSize()}");
                    // The five unit fields txtT1 to txtT5 all receive the same unit preceded by
                    // two spaces.
                    acroFields.SetField("txtT1", "  " + TemperatureUnit);
                    acroFields.SetField("txtT2", "  " + TemperatureUnit);
                    acroFields.SetField("txtT3", "  " + TemperatureUnit);
                    acroFields.SetField("txtT4", "  " + TemperatureUnit);
                    acroFields.SetField("txtT5", "  " + TemperatureUnit);
                    List<TerminalData> list = TerminalDatas[num - 2];
                    // Columns needed for this slice, rounding up by 96: a full slice of 576
                    // readings fills 6 columns and the last 48-reading slice fills 1.
                    int num2 = list.Count / Pdf_Row_Size;
                    if (list.Count % Pdf_Row_Size > 0)
                    {
                        num2++;
                    }
                    for (int j = 0; j < num2; j++)
                    {
                        string key = "txtList" + (j + 1);
                        // Column j gets readings 96·j to 96·j + 95 and is drawn into field
                        // txtList(j+1), so columns are filled in field-number order.
                        DrawingTable(pdfStamper, acroFields, key, list.GetRange(Pdf_Row_Size * j, (list.Count - Pdf_Row_Size * j > Pdf_Row_Size) ? Pdf_Row_Size : (list.Count - Pdf_Row_Size * j)));
                    }
                    pdfStamper.FormFlattening = true;
                    pdfStamper.Close();
                    // The page number advances once per page built.
                    num++;
                }
                return array;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Data => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Builds endorsement pages numbered after the reading pages and returns them in page
        /// order; with Pdf_Endorsement at 0 it returns an empty array, and on any exception it logs
        /// and returns null.
        /// </summary>
        private MemoryStream[] GeneratePDF_Endorsement()
        {
            try
            {
                // The first endorsement page number is 2 + Pdf_Data, so with 3 reading pages it is
                // page 5.
                int num = 2 + Pdf_Data;
                MemoryStream[] array = new MemoryStream[Pdf_Endorsement];
                for (int i = 0; i < array.Length; i++)
                {
                    string path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_endorsement.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_endorsement_zh_CN.pdf";
                    }
                    array[i] = new MemoryStream();
                    PdfReader reader = new PdfReader(path);
                    PdfStamper pdfStamper = new PdfStamper(reader, array[i]);
                    AcroFields acroFields = pdfStamper.AcroFields;
                    acroFields.AddSubstitutionFont(Pdf_Font);
                    if (PdfLogo != null)
                    {
                        int page = acroFields.GetFieldPositions("ImageLogo_af_image")[0].page;
                        Rectangle position = acroFields.GetFieldPositions("ImageLogo_af_image")[0].position;
                        float left = position.Left;
                        float bottom = position.Bottom;
                        Image instance = Image.GetInstance(PdfLogo);
                        PdfContentByte overContent = pdfStamper.GetOverContent(page);
                        instance.ScaleToFit(position.Width, position.Height);
                        instance.SetAbsolutePosition(left, bottom);
                        overContent.AddImage(instance);
                    }
                    acroFields.SetField("txtWebUrl3", _AppServer.AppSetting.WebUrl);
                    acroFields.SetField("txtPageIndex3", $"{num.ToString()}/{GetPdf_PageSize()}");
                    // The slice index is the page number minus the first endorsement page number,
                    // so pages map to Endorsements[0], [1] and so on.
                    List<ReportEndorsement> list = Endorsements[num - (2 + Pdf_Data)];
                    // A page of up to 192 entries splits into blocks of 96: 150 entries give two
                    // blocks of 96 and 54.
                    int num2 = list.Count / Pdf_Row_Size;
                    if (list.Count % Pdf_Row_Size > 0)
                    {
                        num2++;
                    }
                    for (int j = 0; j < num2; j++)
                    {
                        // Block j is written into four fields named txtList(j+1) followed by the
                        // column number 1 to 4, e.g. txtList21 to txtList24 for the second block.
                        List<ReportEndorsement> list2 = list.GetRange(Pdf_Row_Size * j, (list.Count - Pdf_Row_Size * j > Pdf_Row_Size) ? Pdf_Row_Size : (list.Count - Pdf_Row_Size * j));
                        List<string> list3 = new List<string>();
                        List<string> list4 = new List<string>();
                        List<string> list5 = new List<string>();
                        List<string> list6 = new List<string>();
                        // For each endorsement the four lists get the user name and full name
                        // (both cut to 15 characters, empty when GetUser finds no user), the
                        // endorsement name cut to 15, and the time from GetDateTimeRemoveseconds;
                        // equal positions in the four lists describe the same endorsement.
                        foreach (ReportEndorsement item in list2)
                        {
                            list3.Add(GetString((GetUser(item.UserID) != null) ? GetUser(item.UserID).UserName : "", 15));
                            list4.Add(GetString((GetUser(item.UserID) != null) ? GetUser(item.UserID).FullName : "", 15));
                            list5.Add(GetString(item.EndorsementName, 15));
                            list6.Add(_AppServer.GetDateTimeRemoveseconds(item.CreateTime, isShortDate: false));
                        }
                        // Each of the four columns is drawn as its own table at the top of its
                        // field.
                        DrawingEndorsement(pdfStamper, acroFields, "txtList" + (j + 1) + "1", list3);
                        DrawingEndorsement(pdfStamper, acroFields, "txtList" + (j + 1) + "2", list4);
                        DrawingEndorsement(pdfStamper, acroFields, "txtList" + (j + 1) + "3", list5);
                        DrawingEndorsement(pdfStamper, acroFields, "txtList" + (j + 1) + "4", list6);
                    }
                    pdfStamper.FormFlattening = true;
                    pdfStamper.Close();
                    num++;
                }
                return array;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Endorsement => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Builds system log pages numbered after the endorsement pages; each slice of up to 96
        /// logs is drawn as four columns in txtList1 to txtList4: time, user name, operation label
        /// and details.
        /// </summary>
        private MemoryStream[] GeneratePDF_SystemLog()
        {
            try
            {
                // E.g. 3 reading pages and 1 endorsement page make the first log page number 6,
                // which reads SystemLogs[0].
                int num = 2 + Pdf_Data + Pdf_Endorsement;
                MemoryStream[] array = new MemoryStream[Pdf_SystemLog];
                for (int i = 0; i < array.Length; i++)
                {
                    string path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_systemlog.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        path = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_systemlog_zh_CN.pdf";
                    }
                    array[i] = new MemoryStream();
                    PdfReader reader = new PdfReader(path);
                    PdfStamper pdfStamper = new PdfStamper(reader, array[i]);
                    AcroFields acroFields = pdfStamper.AcroFields;
                    acroFields.AddSubstitutionFont(Pdf_Font);
                    if (PdfLogo != null)
                    {
                        int page = acroFields.GetFieldPositions("ImageLogo_af_image")[0].page;
                        Rectangle position = acroFields.GetFieldPositions("ImageLogo_af_image")[0].position;
                        float left = position.Left;
                        float bottom = position.Bottom;
                        Image instance = Image.GetInstance(PdfLogo);
                        PdfContentByte overContent = pdfStamper.GetOverContent(page);
                        instance.ScaleToFit(position.Width, position.Height);
                        instance.SetAbsolutePosition(left, bottom);
                        overContent.AddImage(instance);
                    }
                    acroFields.SetField("txtWebUrl4", _AppServer.AppSetting.WebUrl);
                    acroFields.SetField("txtPageIndex4", $"{num.ToString()}/{GetPdf_PageSize()}");
                    List<SystemLog> list = SystemLogs[num - (2 + Pdf_Data + Pdf_Endorsement)];
                    List<string> list2 = new List<string>();
                    List<string> list3 = new List<string>();
                    List<string> list4 = new List<string>();
                    List<string> list5 = new List<string>();
                    foreach (SystemLog item in list)
                    {
                        list2.Add(_AppServer.GetDateTimeRemoveseconds(item.CreateTime, isShortDate: false));
                        list3.Add(GetString((GetUser(item.UserID) != null) ? GetUser(item.UserID).UserName : "", 15));
                        // The operation label comes from resource l_424_ followed by the numeric
                        // Operate value, e.g. l_424_3; when no such resource exists GetObject
                        // returns null and the ToString call throws, which ends the method with
                        // null.
                        list4.Add(GetString(Resources.ResourceManager.GetObject("l_424_" + (int)item.Operate).ToString(), 15));
                        // Details are cut at 70 characters, the other columns at 15.
                        list5.Add(GetString(item.Details, 70));
                    }
                    DrawingSystemLog(pdfStamper, acroFields, "txtList1", list2);
                    DrawingSystemLog(pdfStamper, acroFields, "txtList2", list3);
                    DrawingSystemLog(pdfStamper, acroFields, "txtList3", list4);
                    DrawingSystemLog(pdfStamper, acroFields, "txtList4", list5);
                    pdfStamper.FormFlattening = true;
                    pdfStamper.Close();
                    num++;
                }
                return array;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_SystemLog => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Draws a list of readings as one column of time/temperature rows starting at the top-left
        /// of the named field's rectangle, on that field's page; exceptions are logged and
        /// swallowed, so a failed column leaves the rest of the page in place.
        /// </summary>
        private void DrawingTable(PdfStamper stamp, AcroFields form, string key, List<TerminalData> dataList)
        {
            try
            {
                int page = form.GetFieldPositions(key)[0].page;
                PdfContentByte overContent = stamp.GetOverContent(page);
                Rectangle position = form.GetFieldPositions(key)[0].position;
                // The outer one-column table is locked to the field width, and each of its rows
                // holds a nested two-column table.
                PdfPTable pdfPTable = new PdfPTable(1);
                float right = position.Right;
                float left = position.Left;
                pdfPTable.SetTotalWidth(new float[1]
                {
                    position.Width
                });
                pdfPTable.LockedWidth = true;
                pdfPTable.KeepTogether = true;
                pdfPTable.SplitLate = true;
                pdfPTable.SplitRows = true;
                // Reading cells use the standard font at 6 pt whatever the language, unlike the
                // endorsement and log columns, which use Pdf_Font.
                BaseFont baseFont = BaseFont.CreateFont();
                Font font = new Font(baseFont, 6f, 0, BaseColor.BLACK);
                Font font2 = new Font(baseFont, 6f, 0, BaseColor.RED);
                Font font3 = new Font(baseFont, 6f, 0, BaseColor.BLUE);
                Font font4 = new Font(baseFont, 6f, 0, new BaseColor(4, 120, 4));
                for (int i = 0; i < dataList.Count; i++)
                {
                    TerminalData terminalData = dataList[i];
                    // The inner table is fixed at 100 points wide, split 60:41 between time and
                    // temperature.
                    PdfPTable pdfPTable2 = new PdfPTable(2);
                    pdfPTable2.HorizontalAlignment = 0;
                    pdfPTable2.TotalWidth = 100f;
                    pdfPTable2.LockedWidth = true;
                    pdfPTable2.SetWidths(new float[2]
                    {
                        60f,
                        41f
                    });
                    pdfPTable2.SpacingBefore = 0f;
                    pdfPTable2.SpacingAfter = 0f;
                    PdfPCell pdfPCell = new PdfPCell(new Paragraph(_AppServer.GetDateTimeRemoveseconds(terminalData.CreateTime, isShortDate: false), font));
                    PdfPCell pdfPCell2 = new PdfPCell(new Paragraph(_Report.GetStringTemperature(terminalData.Temperature), font));
                    // Colour rules: Mark and MarkAlarm readings make both cells green; otherwise,
                    // unless the temperature is -1000.0, a value above HT turns the temperature
                    // red and one below LT turns it blue, each test skipped when its limit is
                    // -1000.0. With HT 8 and LT 2, 9.5 is red, 1.0 is blue and 5.0 stays black.
                    if (terminalData.DataTypeID == DataType.Mark || terminalData.DataTypeID == DataType.MarkAlarm)
                    {
                        pdfPCell = new PdfPCell(new Paragraph(_AppServer.GetDateTimeRemoveseconds(terminalData.CreateTime, isShortDate: false), font4));
                        pdfPCell2 = new PdfPCell(new Paragraph(_Report.GetStringTemperature(terminalData.Temperature), font4));
                    }
                    else if (terminalData.Temperature != -1000.0)
                    {
                        if (_Report.HT != -1000.0 && terminalData.Temperature > _Report.HT)
                        {
                            pdfPCell2 = new PdfPCell(new Paragraph(_Report.GetStringTemperature(terminalData.Temperature), font2));
                        }
                        if (_Report.LT != -1000.0 && terminalData.Temperature < _Report.LT)
                        {
                            pdfPCell2 = new PdfPCell(new Paragraph(_Report.GetStringTemperature(terminalData.Temperature), font3));
                        }
                    }
                    pdfPCell.BorderWidth = 0f;
                    // SetLeading(0, 0.5) makes the line height half the font size, 3 points at 6
                    // pt, which packs the rows tightly.
                    pdfPCell.SetLeading(0f, 0.5f);
                    pdfPCell2.BorderWidth = 0f;
                    pdfPCell2.SetLeading(0f, 0.5f);
                    pdfPTable2.AddCell(pdfPCell);
                    pdfPTable2.AddCell(pdfPCell2);
                    // The inner table is wrapped in a borderless, zero-padding cell so it can be
                    // added as one row of the outer table.
                    PdfPCell pdfPCell3 = new PdfPCell();
                    pdfPCell3.AddElement(pdfPTable2);
                    pdfPCell3.BorderWidth = 0f;
                    pdfPCell3.VerticalAlignment = 1;
                    pdfPCell3.HorizontalAlignment = 0;
                    pdfPCell3.SetLeading(0f, 0.5f);
                    pdfPCell3.Padding = 0f;
                    pdfPTable.AddCell(pdfPCell3);
                }
                // WriteSelectedRows(0, -1, ...) writes every row, placing the table's top-left at
                // the field's left and top edges.
                pdfPTable.WriteSelectedRows(0, -1, left, position.Top, overContent);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingTable => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Draws a list of text lines as one column at the top of the named field using Pdf_Font at
        /// 6 pt, so the language-specific font applies to endorsement text; exceptions are logged
        /// and swallowed.
        /// </summary>
        private void DrawingEndorsement(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
        {
            try
            {
                int page = form.GetFieldPositions(key)[0].page;
                PdfContentByte overContent = stamp.GetOverContent(page);
                Rectangle position = form.GetFieldPositions(key)[0].position;
                PdfPTable pdfPTable = new PdfPTable(1);
                float right = position.Right;
                float left = position.Left;
                pdfPTable.SetTotalWidth(new float[1]
                {
                    position.Width
                });
                pdfPTable.LockedWidth = true;
                pdfPTable.KeepTogether = true;
                pdfPTable.SplitLate = true;
                pdfPTable.SplitRows = true;
                Font font = new Font(Pdf_Font, 6f, 0, BaseColor.BLACK);
                for (int i = 0; i < dataList.Count; i++)
                {
                    PdfPCell pdfPCell = new PdfPCell(new Paragraph(dataList[i], font));
                    pdfPCell.BorderWidth = 0f;
                    pdfPCell.VerticalAlignment = 1;
                    pdfPCell.HorizontalAlignment = 0;
                    pdfPCell.SetLeading(0f, 0.5f);
                    pdfPTable.AddCell(pdfPCell);
                }
                pdfPTable.WriteSelectedRows(0, -1, left, position.Top, overContent);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Same drawing steps as DrawingEndorsement, used for the four system log columns; failures
        /// are logged and swallowed.
        /// </summary>
        private void DrawingSystemLog(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
        {
            try
            {
                int page = form.GetFieldPositions(key)[0].page;
                PdfContentByte overContent = stamp.GetOverContent(page);
                Rectangle position = form.GetFieldPositions(key)[0].position;
                PdfPTable pdfPTable = new PdfPTable(1);
                float right = position.Right;
                float left = position.Left;
                pdfPTable.SetTotalWidth(new float[1]
                {
                    position.Width
                });
                pdfPTable.LockedWidth = true;
                pdfPTable.KeepTogether = true;
                pdfPTable.SplitLate = true;
                pdfPTable.SplitRows = true;
                Font font = new Font(Pdf_Font, 6f, 0, BaseColor.BLACK);
                for (int i = 0; i < dataList.Count; i++)
                {
                    PdfPCell pdfPCell = new PdfPCell(new Paragraph(dataList[i], font));
                    pdfPCell.BorderWidth = 0f;
                    pdfPCell.VerticalAlignment = 1;
                    pdfPCell.HorizontalAlignment = 0;
                    pdfPCell.SetLeading(0f, 0.5f);
                    pdfPTable.AddCell(pdfPCell);
                }
                pdfPTable.WriteSelectedRows(0, -1, left, position.Top, overContent);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Writes text in a chosen font into the rectangle of a form field through ColumnText on
        /// the over-content layer; if anything throws, such as a field name that has no positions,
        /// it falls back to setting the field value.
        /// </summary>
        public void SetTextFont(PdfStamper stamp, AcroFields form, Font font, string textName, string text)
        {
            try
            {
                int page = form.GetFieldPositions(textName)[0].page;
                Rectangle position = form.GetFieldPositions(textName)[0].position;
                float left = position.Left;
                float right = position.Right;
                float top = position.Top;
                float bottom = position.Bottom;
                ColumnText columnText = new ColumnText(stamp.GetOverContent(page));
                Rectangle rect = new Rectangle(left, bottom, right, top);
                columnText.SetSimpleColumn(rect);
                Paragraph element = new Paragraph(text, font);
                columnText.AddElement(element);
                columnText.Go();
            }
            catch (Exception)
            {
                form.SetField(textName, text);
            }
        }

        /// <summary>
        /// Prints the last file generated on this instance with Spire.Pdf, disposing the document
        /// afterwards; it does nothing while outFilePath is empty, and it logs failures instead of
        /// throwing.
        /// </summary>
        public void Printer()
        {
            try
            {
                string text = outFilePath;
                if (!string.IsNullOrEmpty(text))
                {
                    using (PdfDocument pdfDocument = new PdfDocument())
                    {
                        pdfDocument.LoadFromFile(text);
                        pdfDocument.Print();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil Printer => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Total page count: one summary page plus the reading, endorsement and system-log pages,
        /// e.g. 1 + 3 + 1 + 1 = 6.
        /// </summary>
        public int GetPdf_PageSize()
        {
            return 1 + Pdf_Data + Pdf_Endorsement + Pdf_SystemLog;
        }

        /// <summary>
        /// Loads the users returned by one GetUsers call with arguments 1 and 1000 and caches them
        /// in _Users for GetUser; later calls reuse the cache, and a failure returns null with
        /// _Users still unset, so the next call tries again.
        /// </summary>
        public List<User> GetUserList()
        {
            try
            {
                if (_Users == null)
                {
                    int totalRecords = 0;
                    _Users = AppServer._FdaDbService.GetUsers(1, 1000, "", out totalRecords);
                }
                return _Users;
            }
            catch (Exception)
            {
            }
            return null;
        }

        /// <summary>
        /// With a cache, a user missing from it yields null without a database call; without a
        /// cache, every call asks the database.
        /// </summary>
        public User GetUser(int userId)
        {
            if (_Users != null)
            {
                User user = _Users.Find((User a) => a.ID == userId);
                if (user != null)
                {
                    return user;
                }
            }
            else
            {
                User user2 = AppServer._FdaDbService.GetUser(userId);
                if (user2 != null)
                {
                    return user2;
                }
            }
            return null;
        }

        /// <summary>
        /// Cuts a string longer than len to its first len characters plus an ellipsis: with len 15,
        /// AdministratorAccount (20 characters) becomes AdministratorAc..., while a 15-character
        /// string comes back unchanged; a null str throws.
        /// </summary>
        public string GetString(string str, int len)
        {
            if (str.Length > len)
            {
                return str.Substring(0, len) + "...";
            }
            return str;
        }
    }
}
