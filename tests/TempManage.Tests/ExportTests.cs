/*
 * Exercises each way a stored report leaves the program (chart PNG, PDF, CSV/TXT, XML .dat and
 * print) against the real builders and services on a temporary database. StoredReport writes
 * readings, one endorsement and two audit-log entries, then returns a regenerated clone. Each test
 * runs a builder with a fresh BuilderOptions and inspects the file it wrote. PNG size comes from
 * the IHDR header; PDF page counts and text come through PageText and AppendText; CSV text is read
 * whole. The setting enables FDA mode, which is what puts endorsement and audit-log sections in
 * the PDF and CSV; one test switches it off.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using iTextSharp.text.pdf;
using TempManage.Builder;
using TempManage.Model;
using TempManage.Utils;
using Xunit;

namespace TempManage.Tests
{
    /// <summary>
    /// Exporting a stored report: chart PNG, PDF, CSV/TXT, .dat and print, as MainWindow's handlers do.
    /// </summary>
    [Collection("TempDb")]
    public class ExportTests : IDisposable
    {
        // 481 readings: one full data page (5 x 96) and one more reading on a second page.
        private const int Readings = 481;

        /// <summary>
        /// Field initializers run in declaration order before the constructor, so TempDb points the
        /// static data, database and log paths at a fresh folder before the AppServer below is
        /// created.
        /// </summary>
        private readonly TempDb _db = new TempDb();
        private readonly AppServer _app = new AppServer { AppSetting = new Setting { WebUrl = "www.example.test", FDA = true } };

        public ExportTests()
        {
            // Dir ends with a directory separator, so concatenation yields a subfolder; the folder
            // must exist before Start and before any builder writes its output.
            Directory.CreateDirectory(_db.Dir + "OutPut"); // as App.OnStartup does
            _app.Start();
        }

        public void Dispose()
        {
            // The server is disposed first, and only then is the temporary folder that holds its
            // database removed.
            _app.Dispose();
            _db.Dispose();
        }

        /// <summary>
        /// Stores a report with readings (some above the high limit), a user's endorsement and two audit-log
        /// entries, and loads it back as MainWindow.ShowReport does.
        /// </summary>
        private Report StoredReport(DeviceType type, string deviceId)
        {
            var stored = TempDb.StoreReport(type, deviceId, Readings);

            // The user name is built from the device ID, so two StoredReport calls in one test (as
            // in the PNG and CSV tests) add two distinct users.
            AppServer._FdaDbService.UserAdd(new User { UserName = "qa" + deviceId, FullName = "Quality " + deviceId, Password = "x" });
            // Read back by name to get the ID the database assigned, which the endorsement and log
            // rows reference.
            var user = AppServer._FdaDbService.GetUserByName("qa" + deviceId);
            var now = DateTimeUtil.GetTimestamp(DateTime.Now.AddMinutes(-1));
            AppServer._FdaDbService.ReportEndorsementAdd(new ReportEndorsement { ReportID = stored.ID, UserID = user.ID, EndorsementName = "Approved", CreateTime = now });
            AppServer._FdaDbService.SystemLogAdd(new SystemLog { ReportID = stored.ID, UserID = user.ID, SystemLogType = LogType.FDA, Operate = OP.DataEndorsement, Details = "Endorsed " + deviceId, CreateTime = now });
            // The second entry is one timestamp unit after the first, so the two log rows never
            // share a CreateTime.
            AppServer._FdaDbService.SystemLogAdd(new SystemLog { ReportID = stored.ID, UserID = user.ID, SystemLogType = LogType.System, Operate = OP.DataExport, Details = "Exported " + deviceId, CreateTime = now + 1 });

            // The assertions take TempAlarmInfo and RhAlarmInfo from this generated clone, so the
            // expected strings match what the builders see.
            var shown = (Report)stored.Clone();
            shown.Generate();
            return shown;
        }

        /// <summary>
        /// A PNG starts with an 8-byte signature, then the IHDR chunk's 4-byte length and 4-byte
        /// type, so width and height are the big-endian ints at bytes 16 and 20. For example, 700
        /// is stored as 00 00 02 BC.
        /// </summary>
        private static int[] PngSize(string path)
        {
            var header = File.ReadAllBytes(path).Skip(16).Take(8).ToArray();
            return new[] { header[0] << 24 | header[1] << 16 | header[2] << 8 | header[3], header[4] << 24 | header[5] << 16 | header[6] << 8 | header[7] };
        }

        /// <summary>
        /// The strings a PDF page shows: its content stream and the form XObjects (flattened fields) it draws.
        /// </summary>
        private static string PageText(PdfReader reader, int page)
        {
            var sb = new StringBuilder();
            // The page's own resources are passed along so that form XObjects drawn on it can be
            // found and read too.
            AppendText(sb, reader.GetPageContent(page), reader.GetPageN(page).GetAsDict(PdfName.Resources));
            return sb.ToString();
        }

        private static void AppendText(StringBuilder sb, byte[] content, PdfDictionary resources)
        {
            // Only string tokens are kept, each followed by a newline, so an assertion on value +
            // "\n" matches a whole shown string rather than a prefix of a longer one.
            var tokens = new PrTokeniser(content);
            while (tokens.NextToken())
            {
                if (tokens.TokenType == PrTokeniser.TK_STRING)
                {
                    sb.Append(tokens.StringValue).Append('\n');
                }
            }
            // A page or form without resources, or without an XObject dictionary, contributes only
            // its own strings.
            var xobjects = resources?.GetAsDict(PdfName.Xobject);
            if (xobjects == null)
            {
                return;
            }
            foreach (PdfName key in xobjects.Keys)
            {
                // GetPdfObject resolves indirect references; images and other non-form XObjects
                // are skipped, and nested forms are read recursively with their own resources.
                if (PdfReader.GetPdfObject(xobjects.Get(key)) is PrStream form && PdfName.Form.Equals(form.GetAsName(PdfName.Subtype)))
                {
                    AppendText(sb, PdfReader.GetStreamBytes(form), form.GetAsDict(PdfName.Resources));
                }
            }
        }

        /// <summary>
        /// Checks only the image dimensions, not the drawing.
        /// </summary>
        [Fact]
        public void PngChart_WritesA700x350ChartForEachChannel()
        {
            var report = StoredReport(DeviceType.TempU06L60, "U06000001");
            var chart = new Builder.other.PngChartUtil(new BuilderOptions()).GeneratePngChart(_app, report);
            Assert.Equal(new[] { 700, 350 }, PngSize(chart));

            var velt = StoredReport(DeviceType.VELTEVEX801_L40, "V40000001");
            var chart0 = new Builder.veltevex801.PngChartUtil(new BuilderOptions()).GeneratePngChart(_app, velt);
            var chart1 = new Builder.veltevex801.PngChartUtil(new BuilderOptions()).GeneratePngChart1(_app, velt);
            // The two channel charts are written to different paths.
            Assert.NotEqual(chart0, chart1);
            Assert.Equal(new[] { 700, 350 }, PngSize(chart0));
            Assert.Equal(new[] { 700, 350 }, PngSize(chart1));
        }

        [Fact]
        public void Pdf_HoldsSummaryEveryReadingEndorsementAndAuditLog()
        {
            var report = StoredReport(DeviceType.TempU06L60, "U06000002");
            var chart = new Builder.other.PngChartUtil(new BuilderOptions()).GeneratePngChart(_app, report);
            var path = new Builder.other.PdfBuilder(new BuilderOptions()).GeneratePDF(_app, report, chart);

            var pdf = new PdfReader(path);
            // 481 readings do not fit on one data page, so the single extra reading adds a page;
            // page numbers are counted over all five pages.
            Assert.Equal(5, pdf.NumberOfPages); // summary, 2 data pages, endorsements, audit log
            // The raw file bytes are searched, so a stray AcroForm reference anywhere, even in the
            // trailer, would fail the test.
            Assert.DoesNotContain("/AcroForm", Encoding.ASCII.GetString(File.ReadAllBytes(path))); // flattened: no form, nor a reference to an unwritten one
            var summary = PageText(pdf, 1);
            Assert.Contains("U06000002", summary);
            Assert.Contains("Trip of U06000002", summary);
            // Row 1 of TempAlarmInfo is expected on the summary with the ℃ sign written as °C, as
            // a whole string.
            Assert.Contains(report.TempAlarmInfo[1][0].Replace("℃", "°C") + "\n", summary);
            // Element 3 of that row is a timestamp; it is expected in the form GetDateTime gives.
            Assert.Contains(_app.GetDateTime(long.Parse(report.TempAlarmInfo[1][3])) + "\n", summary);
            Assert.Contains("1/5", summary);
            var data = PageText(pdf, 2) + PageText(pdf, 3);
            // Each reading must appear as its time string immediately followed by its temperature
            // string, so every row is checked, not just its values.
            Assert.All(report.Datas, d => Assert.Contains(_app.GetDateTime(d.CreateTime) + "\n" + AppServer.GetStringTemperature(d.Temperature) + "\n", data));
            // The 481st reading lands on the second data page.
            Assert.Contains(_app.GetDateTime(report.Datas.Last().CreateTime), PageText(pdf, 3));
            var endorsements = PageText(pdf, 4);
            Assert.Contains("qaU06000002", endorsements);
            Assert.Contains("Approved", endorsements);
            var log = PageText(pdf, 5);
            Assert.Contains("Endorsed U06000002", log);
            Assert.Contains("Exported U06000002", log);
            Assert.Contains("5/5", log);
        }

        [Fact]
        public void Pdf_WithoutTheDataList_NumbersItsPagesOfThree()
        {
            var report = StoredReport(DeviceType.TempU06L60, "U06000008");
            var chart = new Builder.other.PngChartUtil(new BuilderOptions()).GeneratePngChart(_app, report);
            var path = new Builder.other.PdfBuilder(new BuilderOptions { IsShowDataList = false }).GeneratePDF(_app, report, chart);

            var pdf = new PdfReader(path);
            Assert.Equal(3, pdf.NumberOfPages); // summary, endorsements, audit log
            // A leading "\n" is added so the first string on the page can also match as a whole,
            // and "1/3" cannot match inside a longer string.
            Assert.Contains("\n1/3\n", "\n" + PageText(pdf, 1));
            Assert.Contains("\n3/3\n", "\n" + PageText(pdf, 3));
        }

        [Fact]
        public void Pdf_Veltevex801_AddsChartPageAndSecondChannel()
        {
            var report = StoredReport(DeviceType.VELTEVEX801_L40, "V40000002");
            var charts = new[]
            {
                new Builder.veltevex801.PngChartUtil(new BuilderOptions()).GeneratePngChart(_app, report),
                new Builder.veltevex801.PngChartUtil(new BuilderOptions()).GeneratePngChart1(_app, report)
            };
            var path = new Builder.veltevex801.PdfBuilder(new BuilderOptions()).GeneratePDF(_app, report, charts);

            var pdf = new PdfReader(path);
            // The second channel's chart gets its own page after the summary, so every page after
            // it moves up by one.
            Assert.Equal(6, pdf.NumberOfPages); // summary, charts, 2 data pages, endorsements, audit log
            Assert.Contains("V40000002", PageText(pdf, 1));
            Assert.Contains("2/6", PageText(pdf, 2));
            var data = PageText(pdf, 3) + PageText(pdf, 4);
            // A row here holds four strings in order: time, temperature, humidity and the second
            // temperature.
            Assert.All(report.Datas, d => Assert.Contains(_app.GetDateTime(d.CreateTime) + "\n" + AppServer.GetStringTemperature(d.Temperature) + "\n"
                + AppServer.GetStringHumidity(d.Humidity) + "\n" + AppServer.GetStringTemperature(d.Temperature1) + "\n", data));
            Assert.Contains("Approved", PageText(pdf, 5));
            Assert.Contains("Exported V40000002", PageText(pdf, 6));
        }

        [Fact]
        public void CsvAndTxt_HoldDeviceSummaryAlarmsReadingsEndorsementsAndLog()
        {
            var report = StoredReport(DeviceType.TempU06L60, "U06000004");
            var csv = new Builder.other.CsvBuilder(new BuilderOptions()).GenerateCSV(_app, report, false);
            var txt = new Builder.other.CsvBuilder(new BuilderOptions()).GenerateCSV(_app, report, true);
            Assert.EndsWith(".csv", csv);
            Assert.EndsWith(".txt", txt);

            var text = File.ReadAllText(csv);
            Assert.Contains("ID:   U06000004", text);
            Assert.Contains("Trip of U06000004", text);
            // Elements 5 and 7 of alarm row 1 are expected side by side, separated by a comma.
            Assert.Contains(report.TempAlarmInfo[1][5] + "," + report.TempAlarmInfo[1][7], text);
            Assert.Contains(report.RhAlarmInfo[1][0], text);
            // Date and time go in separate columns: the space in the formatted time becomes a
            // comma before ", " and the readings.
            Assert.All(report.Datas, d => Assert.Contains(_app.GetDateTime(d.CreateTime).Replace(' ', ',') + ", " + AppServer.GetStringTemperature(d.Temperature) + "," + AppServer.GetStringHumidity(d.Humidity), text));
            // The endorsement row starts with 1, then the user name, full name and endorsement
            // name.
            Assert.Contains("1,qaU06000004,Quality U06000004,Approved,", text);
            Assert.Contains("Exported U06000004", text);
            Assert.Equal(text, File.ReadAllText(txt));

            var velt = StoredReport(DeviceType.VELTEVEX801_L40, "V40000004");
            var veltText = File.ReadAllText(new Builder.veltevex801.CsvBuilder(new BuilderOptions()).GenerateCSV(_app, velt, false));
            Assert.All(velt.Datas, d => Assert.Contains(AppServer.GetStringHumidity(d.Humidity) + "," + AppServer.GetStringTemperature(d.Temperature1), veltText));
            Assert.Contains("Exported V40000004", veltText);
        }

        [Fact]
        public void Csv_OfAFahrenheitReportOutsideFdaMode_HeadsReadingsInFAndLeavesOutEndorsementsAndLog()
        {
            // The FDA flag is changed after Start and still takes effect, because it is read at
            // export time.
            _app.AppSetting.FDA = false;
            var report = StoredReport(DeviceType.TempU06L60, "U06000005");
            // Unit 1 is set on the loaded report only, and the header then carries (F).
            report.TemperatureUnit = 1;
            var text = File.ReadAllText(new Builder.other.CsvBuilder(new BuilderOptions()).GenerateCSV(_app, report, false));
            Assert.Contains(Properties.Resources.l_075 + "(F)," + Properties.Resources.l_076, text);
            Assert.Contains(_app.GetDateTime(report.Datas.Last().CreateTime).Replace(' ', ','), text);
            Assert.DoesNotContain("Approved", text);
            Assert.DoesNotContain("Exported U06000005", text);
        }

        [Fact]
        public void Dat_RoundTripsAndImportsAsANewReport()
        {
            var report = StoredReport(DeviceType.VELTEVEX801_L40, "V40000006");
            var serializer = new XmlSerializer(typeof(Report));
            // Export (MainWindow.btnExportXML_Click): the report with its endorsements and audit log.
            int total;
            // One page of up to 1000 endorsements for this report is enough for the single one
            // stored.
            report.Endorsements = AppServer._FdaDbService.GetReportEndorsements(1, 1000, report.ID, "", out total);
            // Logs from time 0 up to now, filtered by a raw SQL condition on this report's ID.
            report.SystemLogs = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + report.ID, out total);
            var file = Path.Combine(_db.Dir, "export.dat");
            using (var writer = new StreamWriter(file, false))
            {
                serializer.Serialize(writer, report);
            }

            Report read;
            using (var reader = new StreamReader(file))
            {
                read = (Report)serializer.Deserialize(reader);
            }
            Assert.Equal(report.DType, read.DType);
            Assert.Equal(report.TemperatureAlarmList1[0].H, read.TemperatureAlarmList1[0].H);
            // Readings are compared as joined strings, so a change in any of the four values or in
            // their order fails.
            Assert.Equal(report.Datas.Select(d => d.CreateTime + "/" + d.Temperature + "/" + d.Humidity + "/" + d.Temperature1),
                read.Datas.Select(d => d.CreateTime + "/" + d.Temperature + "/" + d.Humidity + "/" + d.Temperature1));

            // Import (MainWindow.btnImportXML_Click) into another installation's database.
            using (new TempDb())
            {
                // The nested TempDb has already repointed the static paths, so this server and the
                // calls below use a second, empty database.
                var other = new AppServer();
                other.Start();
                AppServer._ReportDbService.Create(read);
                // The imported report is read back to get the ID it received in the new database.
                var imported = AppServer._ReportDbService.GetReport(read.DeviceID, read.SerialID);
                foreach (var endorsement in read.Endorsements)
                {
                    // Endorsements still carry the exporting database's report ID; they are
                    // re-pointed at the imported report before being added.
                    endorsement.ReportID = imported.ID;
                    AppServer._FdaDbService.ReportEndorsementAdd(endorsement);
                }
                Assert.Equal(report.SerialID, imported.SerialID);
                Assert.Equal(Readings, imported.Datas.Count);
                Assert.Equal(report.HumidityAlarmList[0].L, imported.HumidityAlarmList[0].L);
                Assert.Equal("Approved", AppServer._FdaDbService.GetReportEndorsements(1, 1000, imported.ID, "", out total).Single().EndorsementName);
                // Disposed inside the using block, so the server is stopped before the nested
                // TempDb removes its folder.
                other.Dispose();
            }
        }

        [Fact]
        public void Print_HandsTheGeneratedPdfToThePrinter()
        {
            var spool = Path.Combine(_db.Dir, "spool");
            // The printer path reads this variable; it is cleared in finally so later tests do not
            // see it.
            Environment.SetEnvironmentVariable("TEMPMANAGE_PRINT_SPOOL", spool);
            try
            {
                var report = StoredReport(DeviceType.TempU06L60, "U06000007");
                var builder = new Builder.other.PdfBuilder(new BuilderOptions());
                // No chart path is given, and the PDF is still produced.
                var path = builder.GeneratePDF(_app, report, null);
                builder.Printer();
                // The spool folder must hold exactly one file, byte-for-byte the generated PDF.
                Assert.Equal(File.ReadAllBytes(path), File.ReadAllBytes(Directory.GetFiles(spool).Single()));
            }
            finally
            {
                Environment.SetEnvironmentVariable("TEMPMANAGE_PRINT_SPOOL", null);
            }
        }
    }
}
