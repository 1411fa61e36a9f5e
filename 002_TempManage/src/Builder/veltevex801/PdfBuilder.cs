/*
 * Builds a multi-section PDF report for one device report by filling form templates and merging
 * the results into a single file on disk. GeneratePDF is the entry point. It stores the server and
 * report, picks the logo and font, and cuts the logged data, endorsement records and system logs
 * into page-sized slices. It then calls the section generators, each of which opens a template,
 * stamps fields, images and drawn tables onto it, flattens the form and returns the pages as
 * in-memory PDFs. PdfCopy appends them in the order summary, chart, data, endorsements, system
 * log, and the page counts kept in instance fields give every footer its "n/total" number.
 */
using iTextSharp.text.pdf;
using System;
using System.IO;
using System.Collections.Generic;
using iTextSharp.text;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Builder.veltevex801
{
    /// <summary>
    /// Holds the state of one build. GeneratePDF fills the report, logo, font, unit, slice and page
    /// count fields, and the private generators and drawing helpers read those fields instead of
    /// taking parameters. They therefore give meaningful output only after GeneratePDF has set
    /// them.
    /// </summary>
    public class PdfBuilder
    {
        /// <summary>
        /// 數據列數
        /// </summary>
        public readonly int Pdf_Row_Size = 96;

        /// <summary>
        /// 數據列表的行數
        /// </summary>
        public readonly int Pdf_Data_Column_Size = 5;

        /// <summary>
        /// 數據列表的行數
        /// </summary>
        public readonly int Pdf_Endorsement_Column_Size = 2;

        /// <summary>
        /// 是否匯出到data
        /// </summary>
        public BuilderOptions Options;

        /// <summary>
        /// Set by GeneratePDF from its argument. Supplies the logo name and web address from its
        /// settings, and the date, date format and duration text used on the pages.
        /// </summary>
        public AppServer _AppServer;
        /// <summary>
        /// Report being rendered. GeneratePDF assigns it and runs its Generate method before any of
        /// its counts, lists or summary values are read.
        /// </summary>
        public Report _Report;

        /// <summary>
        /// Full path of the logo image to stamp. It stays null when no custom logo file exists and
        /// the neutral version is active, and then no logo is drawn. The summary and chart pages
        /// also check that the file exists before drawing it.
        /// </summary>
        public string PdfLogo = null;

        /// <summary>
        /// Chart image paths passed to GeneratePDF. Element 0 goes into the first chart field and
        /// element 1 into the second; further elements are not drawn.
        /// </summary>
        private string[] PdfCharts = null;

        /// <summary>
        /// Font substituted into form fields and used for the endorsement and system log tables.
        /// GeneratePDF replaces it with simhei.ttf for Chinese and Japanese interfaces and with the
        /// default built-in font otherwise.
        /// </summary>
        private BaseFont Pdf_Font = BaseFont.CreateFont();

        /// <summary>
        /// 外部溫度單位
        /// </summary>
        public string TemperatureUnit = "°C";

        /// <summary>
        /// 日誌數據 二維數組
        /// </summary>
        public List<TerminalData>[] TerminalDatas;

        /// <summary>
        /// 审核记录 二維數組
        /// </summary>
        public List<ReportEndorsement>[] Endorsements;

        /// <summary>
        /// 系統日誌 二維數組
        /// </summary>
        public List<SystemLog>[] SystemLogs;

        /// <summary>
        /// 用戶列表
        /// </summary>
        public List<User> _Users;

        /// <summary>
        /// Number of data pages, each holding up to Pdf_Row_Size × Pdf_Data_Column_Size = 96 × 5 =
        /// 480 records. It is 0 on a new builder and is set only when there is data and the data
        /// list is shown.
        /// </summary>
        private int Pdf_Data_PageSize;
        /// <summary>
        /// Number of endorsement pages at 96 × 2 = 192 records each. It is set only when the report
        /// has endorsements.
        /// </summary>
        private int Pdf_Endorsement_PageSize;
        /// <summary>
        /// Number of system log pages at 96 entries each. These three counts plus the two fixed
        /// pages make the total printed in every footer.
        /// </summary>
        private int Pdf_SystemLog_PageSize;

        /// <summary>
        /// 生成文件PDF 文件地址
        /// </summary>
        public string outFilePath;

        /// <summary>
        /// 外部
        /// </summary>
        /// <param name="options"></param>
        public PdfBuilder(BuilderOptions options)
        {
            // GeneratePDF and the generators read IsShowDataList from the options, so a null
            // argument is rejected at once with an exception instead of failing later.
            if (options == null)
            {
                throw new Exception("Options is not null");
            }
            this.Options = options;
        }

        /// <summary>
        /// 生成PDF
        /// </summary>
        /// <returns></returns>
        public string GeneratePDF(AppServer appServer, Report report, string[] pdfChart)
        {
            // Every failure inside, including the null checks below, is logged and turns into a
            // null return rather than an exception. Callers must therefore check the returned path
            // for null.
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
                // The server and report go into fields first because every generator and drawing
                // helper reads them from there.
                this._AppServer = appServer;
                this._Report = report;
                // Generate runs before DataCount, Datas and the summary values are read below.
                this._Report.Generate();
                // A configured logo is used only if the named file exists in the Resources folder
                // under the current working directory. Otherwise the default logo.png is chosen,
                // except in the neutral version, where PdfLogo keeps its current value, null on a
                // new builder.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
                {
                    PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo;
                }
                else
                {
                    if (!AppServer.IsNeutralVersion)
                    {
                        PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\logo.png";
                    }
                }

                // Stored for GeneratePDF_Chart. A null array leaves both chart fields empty.
                this.PdfCharts = pdfChart;

                // Slices the data only when it will be printed. The page count is the record count
                // divided by 480 per page, rounded up; for example 1000 records give ceiling(1000
                // / 480) = 3 pages.
                if (report.DataCount > 0 && Options.IsShowDataList)
                {
                    Pdf_Data_PageSize = (int)Math.Ceiling((double)report.DataCount / (double)(Pdf_Row_Size * Pdf_Data_Column_Size));
                    TerminalDatas = new List<TerminalData>[Pdf_Data_PageSize];
                    for (int i = 0; i < TerminalDatas.Length; i++)
                    {
                        // Start of page i in the full list: 0, 480 and 960 in the example above.
                        int index = Pdf_Row_Size * Pdf_Data_Column_Size * i;
                        // Takes a full 480 or whatever remains. With 1000 records the last page
                        // gets 1000 − 960 = 40, so the last slice ends at DataCount.
                        int count = report.DataCount - index > Pdf_Row_Size * Pdf_Data_Column_Size ? Pdf_Row_Size * Pdf_Data_Column_Size : report.DataCount - index;
                        TerminalDatas[i] = this._Report.Datas.GetRange(index, count);
                    }
                }

                int total = 0;
                // Loads the endorsement records for this report's ID. The endorsement pages are
                // built from this list only.
                List<ReportEndorsement> reportEndorsements = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out total);
                // With a null or empty result no slices are made, the page count is not set and
                // GeneratePDF_Endorsement builds no pages.
                if (reportEndorsements != null && reportEndorsements.Count > 0)
                {
                    // Each endorsement page holds two column groups of 96 rows, which is 192
                    // records. For example, 200 records give ceiling(200 / 192) = 2 pages, with
                    // 192 and 8 records.
                    Pdf_Endorsement_PageSize = (int)Math.Ceiling((double)reportEndorsements.Count / (double)(Pdf_Row_Size * Pdf_Endorsement_Column_Size));
                    Endorsements = new List<ReportEndorsement>[Pdf_Endorsement_PageSize];
                    for (int i = 0; i < Endorsements.Length; i++)
                    {
                        int index = Pdf_Row_Size * Pdf_Endorsement_Column_Size * i;
                        int count = reportEndorsements.Count - index > Pdf_Row_Size * Pdf_Endorsement_Column_Size ? Pdf_Row_Size * Pdf_Endorsement_Column_Size : reportEndorsements.Count - index;
                        Endorsements[i] = reportEndorsements.GetRange(index, count);
                    }
                }

                // Resets the out variable before the next query reuses it.
                total = 0;
                // Loads system log entries from timestamp 0 up to the current time, filtered by a
                // condition text that embeds this report's ID.
                List<SystemLog> systemLogs = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + _Report.ID, out total);
                if (systemLogs != null && systemLogs.Count > 0)
                {
                    // System log pages hold a single column of 96 entries. For example, 250
                    // entries give ceiling(250 / 96) = 3 pages, holding 96, 96 and 58 entries.
                    Pdf_SystemLog_PageSize = (int)Math.Ceiling((double)systemLogs.Count / (double)Pdf_Row_Size);
                    SystemLogs = new List<SystemLog>[Pdf_SystemLog_PageSize];
                    for (int i = 0; i < SystemLogs.Length; i++)
                    {
                        int index = Pdf_Row_Size * i;
                        int count = systemLogs.Count - index > Pdf_Row_Size ? Pdf_Row_Size : systemLogs.Count - index;
                        SystemLogs[i] = systemLogs.GetRange(index, count);
                    }
                }


                // The unit text comes from the report's own unit setting and is later used in the
                // data column headers.
                TemperatureUnit = AppServer.GetTemperatureUnit(_Report.TemperatureUnit);
                // Chinese and Japanese interfaces both load the same simhei.ttf from
                // Resources\Fonts with Identity-H encoding and without embedding (last argument
                // false). The literal "Identity-H" and BaseFont.IDENTITY_H are the same value.
                // Every other language gets iTextSharp's default built-in font.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    Pdf_Font = BaseFont.CreateFont(Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf", "Identity-H", false);
                }
                else if (AppServer.AppLanguage == "ja")
                {
                    Pdf_Font = BaseFont.CreateFont(Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf", BaseFont.IDENTITY_H, false);
                }
                else
                {
                    Pdf_Font = BaseFont.CreateFont();
                }
                // Outside zh-CN, the single-character ℃ and ℉ symbols in the unit are rewritten as
                // a degree sign followed by C or F.
                TemperatureUnit = ReplaceUnit(TemperatureUnit);

                // 第一部分
                MemoryStream mstream = GeneratePDF_Summary();

                // The page counts and font must already be set at this point. Each generator
                // prints "n/total" through GetPdf_PageSize and substitutes Pdf_Font into its form
                // fields. A failed section comes back as null.
                MemoryStream chartStream = GeneratePDF_Chart();

                // 第二部分
                MemoryStream[] mstreamData = null;
                // With the data list turned off no data pages are built, which matches the slicing
                // step above being skipped.
                if (Options.IsShowDataList)
                {
                    mstreamData = GeneratePDF_Data();
                }

                // 第三部分
                MemoryStream[] mstreamEndorsement = GeneratePDF_Endorsement();

                // 第四部分
                MemoryStream[] mstreamSystemLog = GeneratePDF_SystemLog();

                // The file name joins device ID, serial ID and a new GUID in "N" format (32 hex
                // digits, no hyphens). Repeated exports of the same report therefore get distinct
                // names.
                String FileName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                // The output path is the application data path joined directly with OutPut\ and
                // the file name.
                string outFile = AppServer.AppDataPath + "OutPut\\" + FileName + ".pdf";

                //最終結果集 
                using (FileStream fs = new FileStream(outFile, FileMode.Create))
                {

                // PdfCopy appends whole pages taken from other PDFs, so each in-memory section is
                // read back with a PdfReader and copied in. The order of the blocks below fixes
                // the page order, which must match the page numbers the generators printed.
                Document doc = new Document();
                PdfCopy pdfCopy = new PdfCopy(doc, fs);

                doc.Open();

                // ToArray still works on a MemoryStream after the stamper has closed it. If the
                // summary generator returned null, this call throws and the outer catch makes
                // GeneratePDF return null.
                PdfReader reader = new PdfReader(mstream.ToArray());
                doc.NewPage();
                pdfCopy.AddDocument(reader);

                // A failed chart section is skipped here instead of ending the whole build.
                if (chartStream != null)
                {
                    reader = new PdfReader(chartStream.ToArray());
                    doc.NewPage();
                    pdfCopy.AddDocument(reader);
                }

                // The data, endorsement and system log generators each return one stream per page,
                // and the pages are copied in that order. A null array means the section failed or
                // was not requested; an empty array adds nothing.
                if (mstreamData != null)
                {
                    for (int i = 0; i < mstreamData.Length; i++)
                    {
                        reader = new PdfReader(mstreamData[i].ToArray());
                        doc.NewPage();
                        pdfCopy.AddDocument(reader);
                    }
                }

                if (mstreamEndorsement != null)
                {
                    for (int i = 0; i < mstreamEndorsement.Length; i++)
                    {
                        reader = new PdfReader(mstreamEndorsement[i].ToArray());
                        doc.NewPage();
                        pdfCopy.AddDocument(reader);
                    }
                }

                if (mstreamSystemLog != null)
                {
                    for (int i = 0; i < mstreamSystemLog.Length; i++)
                    {
                        reader = new PdfReader(mstreamSystemLog[i].ToArray());
                        doc.NewPage();
                        pdfCopy.AddDocument(reader);
                    }
                }

                // Closing the document completes the PDF that PdfCopy writes into the file stream,
                // before the using block disposes the stream.
                doc.Close();
                }

                // Stored for Printer, which prints only when this path is set.
                outFilePath = outFile;

                return outFile;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 生成PDF: 摘要 第1部分
        /// </summary>
        /// <returns></returns>
        private MemoryStream GeneratePDF_Summary()
        {
            // Fills the first page. It picks the summary template by interface language, stamps
            // the logo and status image, writes device, timing, statistics, marks and alarm tables
            // into named form fields, then flattens the form. Any exception is logged and gives
            // null.
            try
            {
                string templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\veltevex801\\template_summary.pdf";
                if (AppServer.AppLanguage == "zh-CN")
                {
                    templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\veltevex801\\template_summary_zh_CN.pdf";
                }
                // The stamper writes the filled template into this stream, which goes back to
                // GeneratePDF after Close.
                MemoryStream mstream = new MemoryStream();
                //读取pdf文件
                PdfReader reader = new PdfReader(templatePath);
                //实例化pdfstamper对象，进行pdf修改，mstream是修改后的文件流
                PdfStamper pdfStamper = new PdfStamper(reader, mstream);
                //获取pdf表单
                AcroFields form = pdfStamper.AcroFields;
                // Substitution lets form fields draw characters their own fonts lack by using
                // Pdf_Font, for example Chinese or Japanese text when simhei is loaded.
                form.AddSubstitutionFont(Pdf_Font);

                #region Logo

                // The logo is drawn on the over-content layer at the ImageLogo field. ScaleToFit
                // fits it into the field's width and height while keeping its aspect ratio.
                // SetAbsolutePosition puts its lower-left corner on the field's lower-left corner.
                if (PdfLogo != null && File.Exists(PdfLogo))
                {
                    int pageNo1 = form.GetFieldPositions("ImageLogo_af_image").Page();
                    Rectangle rect1 = form.GetFieldPositions("ImageLogo_af_image").Position();
                    float left1 = rect1.Left;
                    float bottom1 = rect1.Bottom;

                    iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(PdfLogo);
                    PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                    gif.ScaleToFit(rect1.Width, rect1.Height);
                    gif.SetAbsolutePosition(left1, bottom1);
                    over.AddImage(gif);
                }

                #endregion

                #region 警報

                // Status 1 selects x.png and any other status selects v.png. The image is placed
                // in the ImageAlarm field the same way as the logo and is skipped if the file is
                // missing.
                string AlarmImg = Directory.GetCurrentDirectory() + "\\Resources\\v.png";
                if (_Report.Status == 1)
                {
                    AlarmImg = Directory.GetCurrentDirectory() + "\\Resources\\x.png";
                }
                if (AlarmImg != null && File.Exists(AlarmImg))
                {
                    int pageNo1 = form.GetFieldPositions("ImageAlarm_af_image").Page();
                    Rectangle rect1 = form.GetFieldPositions("ImageAlarm_af_image").Position();
                    float left1 = rect1.Left;
                    float bottom1 = rect1.Bottom;

                    iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(AlarmImg);
                    PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                    gif.ScaleToFit(rect1.Width, rect1.Height);
                    gif.SetAbsolutePosition(left1, bottom1);
                    over.AddImage(gif);
                }

                #endregion

                form.SetField("txtDeviceID", _Report.DeviceID);
                // The same status test picks the alarm text resource, so the image and the text
                // agree.
                form.SetField("txtAlarm", (_Report.Status == 1) ? Properties.Resources.l_226 : Properties.Resources.l_179);
                form.SetField("txtAppVersion", "App(Windows):v"+AppServer.GetAppVersion());
                form.SetField("txtCreateTime", _AppServer.GetDateTime(_Report.CreateTime));

                // The note combines a resource format string with the local UTC offset and the
                // upper-cased date format pattern.
                form.SetField("txtNote", string.Format( Properties.Resources.l_223, DateTime.Now.ToString("zzzz"), _AppServer.GetDateTimeFormat().ToUpper()));

                if (AppServer.IsNeutralVersion)
                {
                    form.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
                }
                else
                {
                    form.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
                }

                form.SetField("txtDeviceID2", _Report.DeviceID);

                // StartDelay is stored in seconds and shown in minutes; for example 90 seconds
                // give 1.5.
                form.SetField("txtStartDelay", TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes + " " + Properties.Resources.l_041);
                form.SetField("txtDescription", _Report.Description);
                // Puts a dot after the first digit of the firmware number: 123 becomes 1.23, and a
                // single digit such as 5 becomes "5.".
                form.SetField("txtFirmwareVersion", _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
                // LogInterval is in seconds and printed as seconds; for example 60 gives 60
                // followed by the unit resource.
                form.SetField("txtLogInterval", TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " " + Properties.Resources.l_042);
                form.SetField("txtFirstPoint", _AppServer.GetDateTime(_Report.BeginTime));
                form.SetField("txtStopTime", _AppServer.GetDateTime(_Report.EndTime));
                form.SetField("txtNumberOfPoints", _Report.DataCount.ToString());
                // TotalTime is read as milliseconds, and the server's GetTimeSpan turns the span
                // into the displayed trip length text.
                form.SetField("txtTripLength", _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));

                // StopMode codes 1, 2, 4, 5, 6, 7, 10 and 11 each map to their own text resource.
                // Every other code, including 0, 3, 8 and 9, keeps the default l_153 text.
                string StopMode = Properties.Resources.l_153;
                if (_Report.StopMode == 1)
                {
                    StopMode = Properties.Resources.l_154;
                }
                else if (_Report.StopMode == 2)
                {
                    StopMode = Properties.Resources.l_155;
                }
                else if (_Report.StopMode == 4)
                {
                    StopMode = Properties.Resources.l_156;
                }
                else if (_Report.StopMode == 5)
                {
                    StopMode = Properties.Resources.l_434;
                }
                else if (_Report.StopMode == 6)
                {
                    StopMode = Properties.Resources.l_457;
                }
                else if (_Report.StopMode == 7)
                {
                    StopMode = Properties.Resources.l_458;
                }
                else if (_Report.StopMode == 10)
                {
                    StopMode = Properties.Resources.l_435;
                }
                else if (_Report.StopMode == 11)
                {
                    StopMode = Properties.Resources.l_459;
                }
                form.SetField("txtStopMode", StopMode);

                // The server helper gets the device type, both temperature values, the report unit
                // and humidity, with "/" as separator, and ReplaceUnit normalises the result. For
                // MKT, NaN is passed in the humidity position.
                form.SetField("txtMax", ReplaceUnit(AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Max, _Report.T1_Max, _Report.TemperatureUnit, _Report.H_Max, "/")));
                form.SetField("txtMin", ReplaceUnit(AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Min, _Report.T1_Min, _Report.TemperatureUnit, _Report.H_Min, "/")));
                form.SetField("txtAverage", ReplaceUnit(AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Average, _Report.T1_Average, _Report.TemperatureUnit, _Report.H_Average, "/")));
                form.SetField("txtMKT", ReplaceUnit(AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.MKT, _Report.MKT1, _Report.TemperatureUnit, double.NaN, "/")));

                // StartMode 1, 2 and 3 have their own texts; any other value keeps l_151.
                string StartMode = Properties.Resources.l_151;
                if (_Report.StartMode == 1)
                {
                    StartMode = Properties.Resources.l_152;
                }
                else if (_Report.StartMode == 2)
                {
                    StartMode = Properties.Resources.l_433;
                }
                else if (_Report.StartMode == 3)
                {
                    StartMode = Properties.Resources.l_471;
                }
                form.SetField("txtStartMode", StartMode);

                // Up to six marked points are written, each as number, time, temperature and
                // humidity. Marks after the sixth are not shown, and with no marks only the first
                // field gets N/A.
                List<TerminalData> marks = _Report.GetMarkList();
                if (marks != null && marks.Count > 0)
                {
                    form.SetField("txtMark1", "1." + _AppServer.GetDateTime(marks[0].CreateTime) + " " + AppServer.GetShowStringTemperature(marks[0].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(marks[0].Humidity));
                    if (marks.Count > 1)
                    {
                        form.SetField("txtMark2", "2." + _AppServer.GetDateTime(marks[1].CreateTime) + " " + AppServer.GetShowStringTemperature(marks[1].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(marks[1].Humidity));
                    }
                    if (marks.Count > 2)
                    {
                        form.SetField("txtMark3", "3." + _AppServer.GetDateTime(marks[2].CreateTime) + " " + AppServer.GetShowStringTemperature(marks[2].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(marks[2].Humidity));
                    }
                    if (marks.Count > 3)
                    {
                        form.SetField("txtMark4", "4." + _AppServer.GetDateTime(marks[3].CreateTime) + " " + AppServer.GetShowStringTemperature(marks[3].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(marks[3].Humidity));
                    }
                    if (marks.Count > 4)
                    {
                        form.SetField("txtMark5", "5." + _AppServer.GetDateTime(marks[4].CreateTime) + " " + AppServer.GetShowStringTemperature(marks[4].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(marks[4].Humidity));
                    }
                    if (marks.Count > 5)
                    {
                        form.SetField("txtMark6", "6." + _AppServer.GetDateTime(marks[5].CreateTime) + " " + AppServer.GetShowStringTemperature(marks[5].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(marks[5].Humidity));
                    }

                }
                else
                {
                    form.SetField("txtMark1", "N/A");
                }
                Font font1 = new Font(Pdf_Font, 7.3f, 0, BaseColor.Black);
                Font font2 = new Font(Pdf_Font, 7.3f, 0, BaseColor.Red);

                // All twelve condition fields start as N/A, labelled H2, H1, L1 and L2 for
                // positions 1 to 4. The alarm info entries below overwrite them.
                form.SetField("txtAlarmCondition1", "H2:N/A");
                form.SetField("txtAlarmCondition2", "H1:N/A");
                form.SetField("txtAlarmCondition3", "L1:N/A");
                form.SetField("txtAlarmCondition4", "L2:N/A");

                form.SetField("txtRhAlarmCondition1", "H2:N/A");
                form.SetField("txtRhAlarmCondition2", "H1:N/A");
                form.SetField("txtRhAlarmCondition3", "L1:N/A");
                form.SetField("txtRhAlarmCondition4", "L2:N/A");

                form.SetField("txtExtTempAlarmCondition1", "H2:N/A");
                form.SetField("txtExtTempAlarmCondition2", "H1:N/A");
                form.SetField("txtExtTempAlarmCondition3", "L1:N/A");
                form.SetField("txtExtTempAlarmCondition4", "L2:N/A");

                // Each alarm info entry must be a string array of at least 8 items. Item 0 goes to
                // the condition field, 1 and 2 to the delay field, 3 is a timestamp for the
                // first-point-time field, 4 and 5 fill the time and number of violations, 6 is a
                // number choosing the status field and 7 is the status text. Only the first four
                // entries are used; null or shorter entries are skipped.
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > 0)
                {
                    for (int i = 0; i < _Report.TempAlarmInfo.Length; i++)
                    {
                        if (i > 3)
                        {
                            break;
                        }
                        string[] alarmInfo = _Report.TempAlarmInfo[i];
                        int index = i + 1;
                        if (alarmInfo != null && alarmInfo.Length >= 8)
                        {
                            // Unit symbols are normalised only outside zh-CN, which is also the
                            // rule inside ReplaceUnit itself.
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                form.SetField("txtAlarmCondition" + index, ReplaceUnit(alarmInfo[0]));
                            }
                            else
                            {
                                form.SetField("txtAlarmCondition" + index, alarmInfo[0]);
                            }
                            // For TempU02 and TempU05 devices a blank string goes into an
                            // unindexed txtAlarmDelay field, and the indexed delay fields keep
                            // their template content.
                            if (_Report.DType == DeviceType.TempU02 || _Report.DType == DeviceType.TempU05)
                            {
                                form.SetField("txtAlarmDelay", "                           ");
                            }
                            else
                            {
                                form.SetField("txtAlarmDelay" + index, alarmInfo[1] + "         " + alarmInfo[2]);
                            }
                            // A positive timestamp is formatted as a date, and 0 or less prints a
                            // zeroed placeholder. long.Parse throws on non-numeric text, which
                            // makes the whole summary return null.
                            if (long.Parse(alarmInfo[3]) > 0)
                            {
                                form.SetField("txtAlarmFirstPointTime" + index, _AppServer.GetDateTime(long.Parse(alarmInfo[3])));
                            }
                            else
                            {
                                form.SetField("txtAlarmFirstPointTime" + index, "00/00/00 00:00:00");
                            }
                            form.SetField("txtAlarmTimeOfViolations" + index, alarmInfo[4]);
                            form.SetField("txtAlarmNoOfViolations" + index, alarmInfo[5]);
                            // A positive value in item 6 sends the status text to the field with
                            // suffix _1 instead of the plain status field. Convert.ToInt32 throws
                            // on non-numeric text.
                            if (Convert.ToInt32(alarmInfo[6]) > 0)
                            {
                                form.SetField("txtAlarmStatus" + index + "_1", alarmInfo[7]);
                            }
                            else
                            {
                                form.SetField("txtAlarmStatus" + index, alarmInfo[7]);
                            }
                        }
                    }
                }

                // Humidity alarms use the same layout and rules, except that the delay is always
                // written to the indexed field.
                if (_Report.RhAlarmInfo != null && _Report.RhAlarmInfo.Length > 0)
                {
                    for (int i = 0; i < _Report.RhAlarmInfo.Length; i++)
                    {
                        if (i > 3)
                        {
                            break;
                        }
                        string[] alarmInfo = _Report.RhAlarmInfo[i];
                        int index = i + 1;
                        if (alarmInfo != null && alarmInfo.Length >= 8)
                        {
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                form.SetField("txtRhAlarmCondition" + index, ReplaceUnit(alarmInfo[0]));
                            }
                            else
                            {
                                form.SetField("txtRhAlarmCondition" + index, alarmInfo[0]);
                            }
                            form.SetField("txtRhAlarmDelay" + index, alarmInfo[1] + "         " + alarmInfo[2]);
                            if (long.Parse(alarmInfo[3]) > 0)
                            {
                                form.SetField("txtRhAlarmFirstPointTime" + index, _AppServer.GetDateTime(long.Parse(alarmInfo[3])));
                            }
                            else
                            {
                                form.SetField("txtRhAlarmFirstPointTime" + index, "00/00/00 00:00:00");
                            }
                            form.SetField("txtRhAlarmTimeOfViolations" + index, alarmInfo[4]);
                            form.SetField("txtRhAlarmNoOfViolations" + index, alarmInfo[5]);
                            if (Convert.ToInt32(alarmInfo[6]) > 0)
                            {
                                form.SetField("txtRhAlarmStatus" + index + "_1", alarmInfo[7]);
                            }
                            else
                            {
                                form.SetField("txtRhAlarmStatus" + index, alarmInfo[7]);
                            }
                        }
                    }
                }

                // Entries for the second temperature fill the txtExtTemp fields with the same
                // rules as the main temperature, including the blank delay for TempU02 and
                // TempU05.
                if (_Report.Temp1AlarmInfo != null && _Report.Temp1AlarmInfo.Length > 0)
                {
                    for (int i = 0; i < _Report.Temp1AlarmInfo.Length; i++)
                    {
                        if (i > 3)
                        {
                            break;
                        }
                        string[] alarmInfo = _Report.Temp1AlarmInfo[i];
                        int index = i + 1;
                        if (alarmInfo != null && alarmInfo.Length >= 8)
                        {
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                form.SetField("txtExtTempAlarmCondition" + index, ReplaceUnit(alarmInfo[0]));
                            }
                            else
                            {
                                form.SetField("txtExtTempAlarmCondition" + index, alarmInfo[0]);
                            }
                            if (_Report.DType == DeviceType.TempU02 || _Report.DType == DeviceType.TempU05)
                            {
                                form.SetField("txtExtTempAlarmDelay", "                           ");
                            }
                            else
                            {
                                form.SetField("txtExtTempAlarmDelay" + index, alarmInfo[1] + "         " + alarmInfo[2]);
                            }
                            if (long.Parse(alarmInfo[3]) > 0)
                            {
                                form.SetField("txtExtTempAlarmFirstPointTime" + index, _AppServer.GetDateTime(long.Parse(alarmInfo[3])));
                            }
                            else
                            {
                                form.SetField("txtExtTempAlarmFirstPointTime" + index, "00/00/00 00:00:00");
                            }
                            form.SetField("txtExtTempAlarmTimeOfViolations" + index, alarmInfo[4]);
                            form.SetField("txtExtTempAlarmNoOfViolations" + index, alarmInfo[5]);
                            if (Convert.ToInt32(alarmInfo[6]) > 0)
                            {
                                form.SetField("txtExtTempAlarmStatus" + index + "_1", alarmInfo[7]);
                            }
                            else
                            {
                                form.SetField("txtExtTempAlarmStatus" + index, alarmInfo[7]);
                            }
                        }
                    }
                }

                form.SetField("txtWebUrl", _AppServer.AppSetting.WebUrl);
                if (Options.IsShowDataList)
                {
                    form.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
                }
                else
                {
                    form.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
                }
                // Flattening turns the filled fields into fixed page content, and Close writes the
                // result into mstream.
                pdfStamper.FormFlattening = true;
                pdfStamper.Close();

                return mstream;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Summary => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 生成PDF: 圖表
        /// </summary>
        /// <returns></returns>
        private MemoryStream GeneratePDF_Chart()
        {
            // Builds page 2 from the chart template: logo, up to two chart images at the
            // ImageChart and ImageChart1 fields, web address and page number. A chart path that
            // cannot be loaded throws, this method returns null, and GeneratePDF leaves the chart
            // page out.
            try
            {
                string templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\veltevex801\\template_chart.pdf";
                if (AppServer.AppLanguage == "zh-CN")
                {
                    templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\veltevex801\\template_chart_zh_CN.pdf";
                }
                MemoryStream mstream = new MemoryStream();
                //读取pdf文件
                PdfReader reader = new PdfReader(templatePath);
                //实例化pdfstamper对象，进行pdf修改，mstream是修改后的文件流
                PdfStamper pdfStamper = new PdfStamper(reader, mstream);
                //获取pdf表单
                AcroFields form = pdfStamper.AcroFields;
                form.AddSubstitutionFont(Pdf_Font);

                #region Logo

                if (PdfLogo != null && File.Exists(PdfLogo))
                {
                    int pageNo1 = form.GetFieldPositions("ImageLogo_af_image").Page();
                    Rectangle rect1 = form.GetFieldPositions("ImageLogo_af_image").Position();
                    float left1 = rect1.Left;
                    float bottom1 = rect1.Bottom;

                    iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(PdfLogo);
                    PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                    gif.ScaleToFit(rect1.Width, rect1.Height);
                    gif.SetAbsolutePosition(left1, bottom1);
                    over.AddImage(gif);
                }

                #endregion

                if (PdfCharts != null)
                {
                    if (PdfCharts.Length > 0)
                    {
                        //圖表名稱
                        string ChartImg = PdfCharts[0];

                        // The chart image is scaled to fit the field while keeping its aspect
                        // ratio and is placed at the field's lower-left corner.
                        int pageNo1 = form.GetFieldPositions("ImageChart_af_image").Page();
                        Rectangle rect1 = form.GetFieldPositions("ImageChart_af_image").Position();
                        float left1 = rect1.Left;
                        float bottom1 = rect1.Bottom;

                        iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(ChartImg);
                        PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                        gif.ScaleToFit(rect1.Width, rect1.Height);
                        gif.SetAbsolutePosition(left1, bottom1);
                        over.AddImage(gif);
                    }
                    //第二張圖表名稱
                    if (PdfCharts.Length > 1)
                    {
                        //圖表名稱
                        string ChartImg2 = PdfCharts[1];

                        int pageNo2 = form.GetFieldPositions("ImageChart1_af_image").Page();
                        Rectangle rect2 = form.GetFieldPositions("ImageChart1_af_image").Position();
                        float left2 = rect2.Left;
                        float bottom2 = rect2.Bottom;

                        iTextSharp.text.Image gif2 = iTextSharp.text.Image.GetInstance(ChartImg2);
                        PdfContentByte over2 = pdfStamper.GetOverContent(pageNo2);
                        gif2.ScaleToFit(rect2.Width, rect2.Height);
                        gif2.SetAbsolutePosition(left2, bottom2);
                        over2.AddImage(gif2);
                    }

                }

                form.SetField("txtWebUrl", _AppServer.AppSetting.WebUrl);
                // The page number is fixed at 2 because the chart always follows the one-page
                // summary.
                form.SetField("txtPageIndex", 2 + "/" + GetPdf_PageSize());
                pdfStamper.FormFlattening = true;
                pdfStamper.Close();

                return mstream;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Chart => " + ex.StackTrace + ex.Message);
            }
            return null;
        }



        /// <summary>
        /// 生成PDF: 數據 第2部分
        /// </summary>
        /// <returns></returns>
        private MemoryStream[] GeneratePDF_Data()
        {
            // Builds one stamped template per data slice and numbers pages from 3, because the
            // summary and chart come first. Any exception drops the whole data section.
            try
            {
                int currentPage = 3;
                //水平的裝訂　f 數據表格        
                //最終結果集 
                MemoryStream[] mstreamData = new MemoryStream[Pdf_Data_PageSize];
                for (int p = 0; p < mstreamData.Length; p++)
                {
                    string templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\veltevex801\\template_data.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\veltevex801\\template_data_zh_CN.pdf";
                    }
                    mstreamData[p] = new MemoryStream();

                    //读取pdf文件
                    PdfReader reader = new PdfReader(templatePath);
                    //实例化pdfstamper对象，进行pdf修改，mstream是修改后的文件流
                    PdfStamper pdfStamper = new PdfStamper(reader, mstreamData[p]);
                    //获取pdf表单
                    AcroFields form = pdfStamper.AcroFields;
                    form.AddSubstitutionFont(Pdf_Font);

                    #region Logo

                    if (PdfLogo != null)
                    {
                        int pageNo1 = form.GetFieldPositions("ImageLogo_af_image").Page();
                        Rectangle rect1 = form.GetFieldPositions("ImageLogo_af_image").Position();
                        float left1 = rect1.Left;
                        float bottom1 = rect1.Bottom;

                        iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(PdfLogo);
                        PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                        gif.ScaleToFit(rect1.Width, rect1.Height);
                        gif.SetAbsolutePosition(left1, bottom1);
                        over.AddImage(gif);
                    }

                    #endregion
                    // Data pages use their own field names with suffix 2 for the web address and
                    // page number.
                    form.SetField("txtWebUrl2", _AppServer.AppSetting.WebUrl);
                    form.SetField("txtPageIndex2", currentPage + "/" + GetPdf_PageSize());



                    //列表標題
                    string ListTitle = TemperatureUnit + "[" + Properties.Resources.l_478 + "] %[" + Properties.Resources.l_478 + "] " + TemperatureUnit + "[" + Properties.Resources.l_473 + "]";
                    // All five column headers get the same title: unit with resource l_478,
                    // percent with l_478, then unit with l_473.
                    form.SetField("txtT1", ListTitle);
                    form.SetField("txtT2", ListTitle);
                    form.SetField("txtT3", ListTitle);
                    form.SetField("txtT4", ListTitle);
                    form.SetField("txtT5", ListTitle);

                    //如果超出每一列的最大數據，則換列
                    List<TerminalData> dataList = TerminalDatas[p];

                    // Splits the page slice into columns of 96. A full slice of 480 records gives
                    // 5 columns, txtList1 to txtList5. A slice of 40 gives 0 full columns plus 1
                    // for the remainder, so only txtList1 is filled.
                    int pageSize = dataList.Count / Pdf_Row_Size;
                    if (dataList.Count % Pdf_Row_Size > 0)
                    {
                        pageSize++;
                    }
                    for (int i = 0; i < pageSize; i++)
                    {
                        string item = "txtList" + (i + 1);
                        // Each column gets at most 96 records starting at 96 × i, and the last
                        // column takes the remainder; for example 200 records give 96, 96 and 8.
                        DrawingTable(pdfStamper, form, item, dataList.GetRange(Pdf_Row_Size * i, dataList.Count - Pdf_Row_Size * i > Pdf_Row_Size ? Pdf_Row_Size : (dataList.Count - Pdf_Row_Size * i)));
                    }
                    pdfStamper.FormFlattening = true;
                    pdfStamper.Close();
                    currentPage++;
                }
                return mstreamData;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Data => " + ex.StackTrace + ex.Message);
            }
            return null;
        }


        /// <summary>
        /// 生成PDF: 審核記錄 第3部分
        /// </summary>
        /// <returns></returns>
        private MemoryStream[] GeneratePDF_Endorsement()
        {
            try
            {
                // Endorsement pages continue after the data pages; with 3 data pages the first
                // endorsement page is number 6.
                int currentPage = 3 + Pdf_Data_PageSize;
                //水平的裝訂　f 數據表格
                //最終結果集 
                MemoryStream[] mstreamData = new MemoryStream[Pdf_Endorsement_PageSize];
                for (int p = 0; p < mstreamData.Length; p++)
                {
                    // These templates come from the Resources\Pdf folder itself, not the
                    // veltevex801 subfolder used by the summary, chart and data pages.
                    string templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_endorsement.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_endorsement_zh_CN.pdf";
                    }
                    mstreamData[p] = new MemoryStream();

                    //读取pdf文件
                    PdfReader reader = new PdfReader(templatePath);
                    //实例化pdfstamper对象，进行pdf修改，mstream是修改后的文件流
                    PdfStamper pdfStamper = new PdfStamper(reader, mstreamData[p]);
                    //获取pdf表单
                    AcroFields form = pdfStamper.AcroFields;
                    form.AddSubstitutionFont(Pdf_Font);

                    #region Logo

                    if (PdfLogo != null)
                    {
                        int pageNo1 = form.GetFieldPositions("ImageLogo_af_image").Page();
                        Rectangle rect1 = form.GetFieldPositions("ImageLogo_af_image").Position();
                        float left1 = rect1.Left;
                        float bottom1 = rect1.Bottom;

                        iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(PdfLogo);
                        PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                        gif.ScaleToFit(rect1.Width, rect1.Height);
                        gif.SetAbsolutePosition(left1, bottom1);
                        over.AddImage(gif);
                    }

                    #endregion

                    // Suffix 3 marks the endorsement page's footer fields.
                    form.SetField("txtWebUrl3", _AppServer.AppSetting.WebUrl);
                    form.SetField("txtPageIndex3", currentPage + "/" + GetPdf_PageSize());


                    //如果超出每一列的最大數據，則換列
                    List<ReportEndorsement> dataList = Endorsements[p];

                    // A page slice of up to 192 records splits into at most two column groups of
                    // 96.
                    int pageSize = dataList.Count / Pdf_Row_Size;
                    if (dataList.Count % Pdf_Row_Size > 0)
                    {
                        pageSize++;
                    }
                    for (int i = 0; i < pageSize; i++)
                    {
                        List<ReportEndorsement> reportEndorsements = dataList.GetRange(Pdf_Row_Size * i, dataList.Count - Pdf_Row_Size * i > Pdf_Row_Size ? Pdf_Row_Size : (dataList.Count - Pdf_Row_Size * i));

                        // Each group has four parallel text lists, one per table column, filled in
                        // the same row order so the rows line up.
                        List<String> colList1 = new List<string>();
                        List<String> colList2 = new List<string>();
                        List<String> colList3 = new List<string>();
                        List<String> colList4 = new List<string>();

                        foreach (var item in reportEndorsements)
                        {
                            // User name and full name come from GetUser, which queries the
                            // database on every call unless GetUserList has loaded _Users. A
                            // missing user gives empty text. Names and endorsement names longer
                            // than 15 characters are cut to 15 plus "...".
                            colList1.Add(GetString(GetUser(item.UserID) != null ? GetUser(item.UserID).UserName : "", 15));
                            colList2.Add(GetString(GetUser(item.UserID) != null ? GetUser(item.UserID).FullName : "", 15));
                            colList3.Add(GetString(item.EndorsementName, 15));
                            colList4.Add(_AppServer.GetDateTime(item.CreateTime));
                        }

                        // Field names join the group number and column number: the first group
                        // fills txtList11 to txtList14, the second txtList21 to txtList24.
                        DrawingEndorsement(pdfStamper, form, "txtList" + (i + 1) + "1", colList1);
                        DrawingEndorsement(pdfStamper, form, "txtList" + (i + 1) + "2", colList2);
                        DrawingEndorsement(pdfStamper, form, "txtList" + (i + 1) + "3", colList3);
                        DrawingEndorsement(pdfStamper, form, "txtList" + (i + 1) + "4", colList4);
                    }
                    pdfStamper.FormFlattening = true;
                    pdfStamper.Close();
                    currentPage++;
                }
                return mstreamData;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Endorsement => " + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// 生成PDF: 系统日志 第4部分
        /// </summary>
        /// <returns></returns>
        private MemoryStream[] GeneratePDF_SystemLog()
        {
            try
            {
                // System log pages come last, after the summary, chart, data and endorsement
                // pages.
                int currentPage = 3 + Pdf_Data_PageSize + Pdf_Endorsement_PageSize;
                //水平的裝訂　f 數據表格
                //最終結果集 
                MemoryStream[] mstreamData = new MemoryStream[Pdf_SystemLog_PageSize];
                for (int p = 0; p < mstreamData.Length; p++)
                {
                    string templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_systemlog.pdf";
                    if (AppServer.AppLanguage == "zh-CN")
                    {
                        templatePath = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_systemlog_zh_CN.pdf";
                    }
                    mstreamData[p] = new MemoryStream();

                    //读取pdf文件
                    PdfReader reader = new PdfReader(templatePath);
                    //实例化pdfstamper对象，进行pdf修改，mstream是修改后的文件流
                    PdfStamper pdfStamper = new PdfStamper(reader, mstreamData[p]);
                    //获取pdf表单
                    AcroFields form = pdfStamper.AcroFields;
                    form.AddSubstitutionFont(Pdf_Font);

                    #region Logo

                    if (PdfLogo != null)
                    {
                        int pageNo1 = form.GetFieldPositions("ImageLogo_af_image").Page();
                        Rectangle rect1 = form.GetFieldPositions("ImageLogo_af_image").Position();
                        float left1 = rect1.Left;
                        float bottom1 = rect1.Bottom;

                        iTextSharp.text.Image gif = iTextSharp.text.Image.GetInstance(PdfLogo);
                        PdfContentByte over = pdfStamper.GetOverContent(pageNo1);
                        gif.ScaleToFit(rect1.Width, rect1.Height);
                        gif.SetAbsolutePosition(left1, bottom1);
                        over.AddImage(gif);
                    }

                    #endregion

                    // Suffix 4 marks the system log page's footer fields.
                    form.SetField("txtWebUrl4", _AppServer.AppSetting.WebUrl);
                    form.SetField("txtPageIndex4", currentPage + "/" + GetPdf_PageSize());

                    List<SystemLog> dataList = SystemLogs[p];

                    List<String> colList1 = new List<string>();
                    List<String> colList2 = new List<string>();
                    List<String> colList3 = new List<string>();
                    List<String> colList4 = new List<string>();
                    // Each page has one group of four columns: time, user name, operation text,
                    // and details cut to 70 characters.
                    foreach (var item in dataList)
                    {
                        colList1.Add(_AppServer.GetDateTime(item.CreateTime));
                        colList2.Add(GetString(GetUser(item.UserID) != null ? GetUser(item.UserID).UserName : "", 15));
                        // The operation text is read from resource l_424_ followed by the numeric
                        // value of Operate. A missing resource gives null and ToString throws, so
                        // the whole system log section comes back null and is left out of the
                        // file.
                        colList3.Add(GetString(Properties.Resources.ResourceManager.GetObject("l_424_" + ((int)item.Operate).ToString()).ToString(), 15));
                        colList4.Add(GetString(item.Details, 70));
                    }

                    DrawingSystemLog(pdfStamper, form, "txtList1", colList1);
                    DrawingSystemLog(pdfStamper, form, "txtList2", colList2);
                    DrawingSystemLog(pdfStamper, form, "txtList3", colList3);
                    DrawingSystemLog(pdfStamper, form, "txtList4", colList4);

                    pdfStamper.FormFlattening = true;
                    pdfStamper.Close();
                    currentPage++;
                }
                return mstreamData;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_SystemLog => " + ex.StackTrace + ex.Message);
            }
            return null;
        }



        /// <summary>
        /// 绘制表格数据
        /// </summary>
        private void DrawingTable(PdfStamper stamp, AcroFields form, string key, List<TerminalData> dataList)
        {
            // Draws one column of data records over the page at the named field's position. It
            // uses a one-column outer table whose cells each hold a four-column row table.
            // Failures are logged, and then nothing is drawn for that field.
            try
            {
                int tablePageNo = form.GetFieldPositions(key).Page();
                PdfContentByte canvasTable = stamp.GetOverContent(tablePageNo);

                Rectangle rect2 = form.GetFieldPositions(key).Position();
                // The outer table is locked to the field's width so that its rows line up with the
                // template.
                PdfPTable dataTablePdf = new PdfPTable(1);

                float colWidth5 = rect2.Right;
                float colWidth6 = rect2.Left;
                dataTablePdf.SetTotalWidth(new[]
                {
                    rect2.Width
                });
                dataTablePdf.LockedWidth = true;
                dataTablePdf.KeepTogether = true; //是否容许分页
                dataTablePdf.SplitLate = true;
                dataTablePdf.SplitRows = true;

                // Data cells use the default built-in font at 6 points whatever the interface
                // language, not Pdf_Font.
                BaseFont baseFont = BaseFont.CreateFont();
                Font font = new Font(baseFont, 6f, 0, BaseColor.Black);
                Font font1 = new Font(baseFont, 6f, 0, BaseColor.Red);
                Font font2 = new Font(baseFont, 6f, 0, BaseColor.Blue);
                // fontc uses RGB 4, 120, 4 for marked records; font1 (red) and font2 (blue) are
                // used for values above the high limit and below the low limit.
                Font fontc = new Font(baseFont, 6, 0, new BaseColor(4, 120, 4));

                for (int i = 0; i < dataList.Count; i++)
                {
                    TerminalData terminalData = dataList[i];

                    // Each record's row table is 125 points wide, split 60:19:19:19 between time,
                    // temperature, humidity and second temperature. The time column therefore gets
                    // 125 × 60 / 117 ≈ 64.1 points and each value column about 20.3.
                    PdfPTable tmpTable = new PdfPTable(4);
                    tmpTable.HorizontalAlignment = Element.ALIGN_LEFT;
                    tmpTable.TotalWidth = 125.0f;//125
                    tmpTable.LockedWidth = true;
                    tmpTable.SetWidths(new[] { 60f, 19f, 19f, 19f });
                    tmpTable.SpacingBefore = 0f;
                    tmpTable.SpacingAfter = 0f;//每個表格之間的間距為0f

                    PdfPCell cellValue1 = new PdfPCell(new Paragraph(_AppServer.GetDateTime(terminalData.CreateTime), font));
                    // These black cells are the default and are replaced below when a record is a
                    // mark or breaks a limit.
                    PdfPCell cellValue2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature), font));
                    PdfPCell cellValue3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(terminalData.Humidity), font));
                    PdfPCell cellValue4 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature1), font));

                    // Marked records are coloured as a whole and skip the limit checks.
                    if (terminalData.DataTypeID == DataType.Mark || terminalData.DataTypeID == DataType.MarkAlarm)
                    {
                        cellValue1 = new PdfPCell(new Paragraph(_AppServer.GetDateTime(terminalData.CreateTime), fontc));
                        cellValue2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature), fontc));
                        cellValue3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(terminalData.Humidity), fontc));
                        cellValue4 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature1), fontc));
                    }
                    else
                    {
                        // Values and limits at or below -1000 count as absent and are never
                        // coloured. A value above its high limit turns red and one below its low
                        // limit turns blue; if both tests pass, blue wins because it is assigned
                        // last.
                        if (terminalData.Temperature > -1000d)
                        {
                            if (_Report.HT > -1000d && terminalData.Temperature > _Report.HT)
                            {
                                cellValue2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature), font1));
                            }
                            if (_Report.LT > -1000d && terminalData.Temperature < _Report.LT)
                            {
                                cellValue2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature), font2));
                            }
                        }
                        if (terminalData.Humidity > -1000d)
                        {
                            if (_Report.HH > -1000d && terminalData.Humidity > _Report.HH)
                            {
                                cellValue3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(terminalData.Humidity), font1));
                            }
                            if (_Report.LH > -1000d && terminalData.Humidity < _Report.LH)
                            {
                                cellValue3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(terminalData.Humidity), font2));
                            }
                        }
                        if (terminalData.Temperature1 > -1000d)
                        {
                            if (_Report.HT1 > -1000d && terminalData.Temperature1 > _Report.HT1)
                            {
                                cellValue4 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature1), font1));
                            }
                            if (_Report.LT1 > -1000d && terminalData.Temperature1 < _Report.LT1)
                            {
                                cellValue4 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(terminalData.Temperature1), font2));
                            }
                        }

                    }

                    //无边框
                    cellValue1.BorderWidth = 0f;
                    // SetLeading(0, 0.5) makes the line spacing half the font size, which is 3
                    // points for these 6-point fonts, so the rows stay compact.
                    cellValue1.SetLeading(0f, 0.5f);
                    cellValue2.BorderWidth = 0f;
                    cellValue2.SetLeading(0f, 0.5f);
                    cellValue3.BorderWidth = 0f;
                    cellValue3.SetLeading(0f, 0.5f);
                    cellValue4.BorderWidth = 0f;
                    cellValue4.SetLeading(0f, 0.5f);

                    tmpTable.AddCell(cellValue1);
                    tmpTable.AddCell(cellValue2);
                    tmpTable.AddCell(cellValue3);
                    tmpTable.AddCell(cellValue4);

                    // The row table is wrapped in a borderless cell with no padding, so
                    // consecutive records stack without gaps.
                    PdfPCell cell = new PdfPCell();
                    cell.AddElement(tmpTable);
                    cell.BorderWidth = 0f;
                    cell.VerticalAlignment = Element.ALIGN_CENTER;
                    cell.HorizontalAlignment = Element.ALIGN_LEFT;
                    cell.SetLeading(0f, 0.5f);
                    cell.Padding = 0f;//清除上下左右邊框所空出來的距離.
                    dataTablePdf.AddCell(cell);
                }
                // WriteSelectedRows(0, -1, …) writes all rows, with the table's top-left corner on
                // the field's top-left corner of the over-content layer.
                dataTablePdf.WriteSelectedRows(0, -1, rect2.Left, rect2.Top, canvasTable);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingTable => " + ex.StackTrace + ex.Message);
            }
        }



        /// <summary>
        /// 绘制表格数据
        /// </summary>
        private void DrawingEndorsement(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
        {
            // Draws a list of strings as one borderless column at the named field's position, one
            // 6-point Pdf_Font cell per string. Chinese and Japanese names therefore use the
            // loaded TrueType font. Errors are logged and leave the field empty.
            try
            {
                int tablePageNo = form.GetFieldPositions(key).Page();
                PdfContentByte canvasTable = stamp.GetOverContent(tablePageNo);

                Rectangle rect2 = form.GetFieldPositions(key).Position();
                PdfPTable dataTablePdf = new PdfPTable(1);

                float colWidth5 = rect2.Right;
                float colWidth6 = rect2.Left;
                dataTablePdf.SetTotalWidth(new[]
                {
                    rect2.Width
                });
                dataTablePdf.LockedWidth = true;
                dataTablePdf.KeepTogether = true; //是否容许分页
                dataTablePdf.SplitLate = true;
                dataTablePdf.SplitRows = true;

                // With SetLeading(0, 0.5) each row uses 3 points of line spacing at this 6-point
                // size.
                Font font = new Font(Pdf_Font, 6f, 0, BaseColor.Black);
                for (int i = 0; i < dataList.Count; i++)
                {
                    PdfPCell cellValue1 = new PdfPCell(new Paragraph(dataList[i], font));
                    //无边框
                    cellValue1.BorderWidth = 0f;
                    cellValue1.VerticalAlignment = Element.ALIGN_CENTER;
                    cellValue1.HorizontalAlignment = Element.ALIGN_LEFT;
                    cellValue1.SetLeading(0f, 0.5f);

                    dataTablePdf.AddCell(cellValue1);
                }
                dataTablePdf.WriteSelectedRows(0, -1, rect2.Left, rect2.Top, canvasTable);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// 绘制表格数据
        /// </summary>
        private void DrawingSystemLog(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
        {
            // Draws in the same way as DrawingEndorsement. It makes one borderless 6-point cell
            // per string in a table as wide as the field and writes the table from the field's
            // top-left corner.
            try
            {
                int tablePageNo = form.GetFieldPositions(key).Page();
                PdfContentByte canvasTable = stamp.GetOverContent(tablePageNo);

                Rectangle rect2 = form.GetFieldPositions(key).Position();
                PdfPTable dataTablePdf = new PdfPTable(1);

                float colWidth5 = rect2.Right;
                float colWidth6 = rect2.Left;
                dataTablePdf.SetTotalWidth(new[]
                {
                    rect2.Width
                });
                dataTablePdf.LockedWidth = true;
                dataTablePdf.KeepTogether = true; //是否容许分页
                dataTablePdf.SplitLate = true;
                dataTablePdf.SplitRows = true;

                Font font = new Font(Pdf_Font, 6f, 0, BaseColor.Black);
                for (int i = 0; i < dataList.Count; i++)
                {
                    PdfPCell cellValue1 = new PdfPCell(new Paragraph(dataList[i], font));
                    //无边框
                    cellValue1.BorderWidth = 0f;
                    cellValue1.VerticalAlignment = Element.ALIGN_CENTER;
                    cellValue1.HorizontalAlignment = Element.ALIGN_LEFT;
                    cellValue1.SetLeading(0f, 0.5f);

                    dataTablePdf.AddCell(cellValue1);
                }
                dataTablePdf.WriteSelectedRows(0, -1, rect2.Left, rect2.Top, canvasTable);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
            }
        }

        public void SetTextFont(PdfStamper stamp, AcroFields form, Font font, string textName, string text)
        {
            // Writes text with a caller-chosen font directly into the rectangle of a named field
            // using ColumnText, instead of relying on the field's own appearance. If anything
            // fails, it falls back to a plain SetField with the same text.
            try
            {
                int pageNo2 = form.GetFieldPositions(textName).Page();
                Rectangle rect2 = form.GetFieldPositions(textName).Position();

                float x = rect2.Left;
                float x2 = rect2.Right;
                float y = rect2.Top;
                float y2 = rect2.Bottom;

                ColumnText ct = new ColumnText(stamp.GetOverContent(pageNo2));
                Rectangle rect = new Rectangle(x, y2, x2, y);
                // SetSimpleColumn takes lower-left x and y, then upper-right x and y, so the
                // column covers the field exactly. Text that does not fit is not drawn.
                ct.SetSimpleColumn(x, y2, x2, y);
                Paragraph para = new Paragraph(text, font);
                ct.AddElement(para);
                ct.Go();
            }
            catch (Exception)
            {
                form.SetField(textName, text);
            }
        }

        /// <summary>
        /// 打印
        /// </summary>
        public void Printer()
        {
            // Prints the file from the last successful GeneratePDF using the Spire.Pdf library.
            // Nothing happens when no path is stored, and printing errors are logged rather than
            // thrown.
            try
            {
                if (!(string.IsNullOrEmpty(outFilePath)))
                {
                    var doc = new Spire.Pdf.PdfDocument();
                    doc.LoadFromFile(outFilePath);

                    doc.Print();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "PdfUtil Printer => " + ex.StackTrace + ex.Message);
            }
        }



        public int GetPdf_PageSize()
        {
            // Total page count: the summary and chart pages plus the three section counts. For 3
            // data, 2 endorsement and 1 system log page this gives 2 + 3 + 2 + 1 = 8.
            return 2 + Pdf_Data_PageSize + Pdf_Endorsement_PageSize + Pdf_SystemLog_PageSize;
        }

        public List<User> GetUserList()
        {
            // Loads the user list once into _Users, after which GetUser searches it in memory.
            // Exceptions are swallowed and give null, leaving _Users unchanged.
            try
            {
                if (_Users == null)
                {
                    int total = 0;
                    _Users = AppServer._FdaDbService.GetUsers(1, 1000, "", out total);
                }
                return _Users;
            }
            catch (Exception)
            {
            }
            return null;
        }

        public User GetUser(int userId)
        {
            // When the cache is loaded only the cache is searched, and a user missing from it
            // gives null without a database call. Without the cache, each call queries the
            // database by ID.
            if (_Users != null)
            {
                User item = _Users.Find(a => a.ID == userId);
                if (item != null)
                {
                    return item;
                }
            }
            else
            {
                User user = AppServer._FdaDbService.GetUser(userId);
                if (user != null)
                {
                    return user;
                }
            }
            return null;
        }

        public string GetString(string str, int len)
        {
            // Cuts text longer than len to its first len characters and appends "...", so a
            // 20-character name with len 15 becomes 18 characters. Null and short strings come
            // back unchanged.
            if (str != null && str.Length > len)
            {
                return str.Substring(0, len) + "...";
            }
            return str;
        }
        public string ReplaceUnit(string str)
        {
            // Outside zh-CN, the single-character ℃ and ℉ become a degree sign plus C or F. A null
            // input throws here.
            if (AppServer.AppLanguage != "zh-CN")
            {
                return str.Replace("℃", "°C").Replace("℉", "°F");
            }
            return str;
        }
    }
}
