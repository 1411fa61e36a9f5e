/*
 * Produces a single PDF report for one device report and can print the result. GeneratePDF
 * validates its inputs, lets the report compute its values, and splits the readings, endorsements
 * and system logs into page-sized slices. It then fills a PDF form template for each page in
 * memory: one summary page, then data, endorsement and system-log pages. Finally it merges them
 * with PdfCopy into a file under the application data folder. The section methods read the fields
 * GeneratePDF sets (page counts, slices, font, logo, chart, unit), so they only work after those
 * assignments. Page numbers come from adding up the section page counts.
 */
using iTextSharp.text.pdf;
using iTextSharp.text;
using System;
using System.Collections.Generic;
using System.IO;
using TempManage.Model;
using TempManage.Properties;
using TempManage.Utils;
using DataType = TempManage.Model.DataType;
using FontStyle = iTextSharp.text.Font;

namespace TempManage.Builder.other
{
	public class PdfBuilder
	{
		/// <summary>
		/// Settings passed to the constructor; IsShowDataList decides whether readings are split
		/// and rendered as data pages.
		/// </summary>
		public BuilderOptions Options;

		/// <summary>
		/// Server object supplied to GeneratePDF; instance helpers such as GetDateTime and the
		/// application settings are read through it.
		/// </summary>
		public AppServer _AppServer;

        public Report _Report;

        /// <summary>
        /// Full path of the logo image, or null when no logo file applies; the summary page checks
        /// the file exists, the other page types only check for null.
        /// </summary>
        public string PdfLogo;
		public string PdfChart;

		/// <summary>
		/// Page counts per section, filled by GeneratePDF and added up in GetPdf_PageSize; a
		/// section with no rows keeps its previous value (zero on a new instance).
		/// </summary>
		public int Pdf_Data;
		public int Pdf_Endorsement;
		public int Pdf_SystemLog;

		/// <summary>
		/// One list per data page, each holding up to Pdf_Row_Size * Pdf_Data_Column_Size readings
		/// in report order.
		/// </summary>
		public List<TerminalData>[] TerminalDatas;

		public List<ReportEndorsement>[] Endorsements;

		public List<SystemLog>[] SystemLogs;

		/// <summary>
		/// Rows per printed column; every slicing and paging formula in this class divides by it.
		/// </summary>
		public static int Pdf_Row_Size = 96;

		/// <summary>
		/// Columns of readings on one data page, so a data page holds 96 * 5 = 480 readings.
		/// </summary>
		public static int Pdf_Data_Column_Size = 5;

		/// <summary>
		/// Row groups per endorsement page, so an endorsement page holds 96 * 2 = 192 endorsements.
		/// </summary>
		public static int Pdf_Endorsement_Column_Size = 2;

		public string TemperatureUnit = "°C";

		/// <summary>
		/// Font given to form fields as a substitution font; GeneratePDF replaces it according to
		/// the application language.
		/// </summary>
		private BaseFont Pdf_Font = BaseFont.CreateFont();

		/// <summary>
		/// Path of the last file GeneratePDF merged; Printer prints it and does nothing while it is
		/// empty.
		/// </summary>
		public string outFilePath;

		/// <summary>
		/// User cache filled by GetUserList; while it is null, GetUser queries the database on each
		/// call.
		/// </summary>
		public List<User> _Users;

        /// <summary>
        /// Rejects a null options object by throwing, so Options is never null afterwards.
        /// </summary>
        public PdfBuilder(BuilderOptions options)
		{
			if (options == null)
			{
				throw new Exception("Options is not null");
			}
			Options = options;
		}

		/// <summary>
		/// Returns the path of the merged PDF, or null after logging when any step throws. The
		/// order matters: Generate, then logo, chart and slicing, then font and unit, then page
		/// rendering, then merging.
		/// </summary>
		public string GeneratePDF(AppServer appServer, Model.Report report, string pdfChart)
		{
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

				// Runs before DataCount and Datas are read below, since the slicing relies on what
				// Generate leaves in the report.
				_Report.Generate();

                // A custom logo from the settings is used only if it exists in the Resources
                // folder; otherwise the bundled logo.png is used unless the neutral build is
                // active, in which case PdfLogo is left unchanged.
                if (!string.IsNullOrEmpty(_AppServer.AppSetting.Logo) && File.Exists(Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo))
				{
					PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\" + _AppServer.AppSetting.Logo;
				}
				else if (!AppServer.IsNeutralVersion)
				{
                    PdfLogo = Directory.GetCurrentDirectory() + "\\Resources\\logo.png";
				}
				// A chart path that does not exist on disk is ignored, so the summary page is
				// drawn without a chart image.
				if (File.Exists(pdfChart))
				{
					PdfChart = pdfChart;
				}
				int totalCount = 0;
				if (report.DataCount > 0 && Options.IsShowDataList)
				{
					// Rounds up to whole pages of 480 readings: 1000 readings give 1000 / 480 = 2
					// with remainder 40, so Pdf_Data = 3.
					Pdf_Data = ((report.DataCount % (Pdf_Row_Size * Pdf_Data_Column_Size) > 0) ? (report.DataCount / (Pdf_Row_Size * Pdf_Data_Column_Size) + 1) : (report.DataCount / (Pdf_Row_Size * Pdf_Data_Column_Size)));
					TerminalDatas = new List<TerminalData>[Pdf_Data];
					for (int i = 0; i < TerminalDatas.Length; i++)
					{
						int skip = Pdf_Row_Size * Pdf_Data_Column_Size * i;
						// The last slice takes only what remains: with 1000 readings the slices
						// are 480, 480 and 40, so GetRange never reads past the list.
						int takeCount = report.DataCount - skip > Pdf_Row_Size * Pdf_Data_Column_Size ? Pdf_Row_Size * Pdf_Data_Column_Size : report.DataCount - skip;
						TerminalDatas[i] = _Report.Datas.GetRange(skip, takeCount);
					}
				}
				totalCount = 0;
				// Fetches the first page of up to 1000 endorsements for this report; totalCount is
				// returned through the out parameter and not used here.
				List<ReportEndorsement> reportEndorsements = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out totalCount);
				if (reportEndorsements != null && reportEndorsements.Count > 0)
				{
					// Same rounding as the data pages, with 192 per page: 200 endorsements give 2
					// pages holding 192 and 8.
					Pdf_Endorsement = ((reportEndorsements.Count % (Pdf_Row_Size * Pdf_Endorsement_Column_Size) > 0) ? (reportEndorsements.Count / (Pdf_Row_Size * Pdf_Endorsement_Column_Size) + 1) : (reportEndorsements.Count / (Pdf_Row_Size * Pdf_Endorsement_Column_Size)));
					Endorsements = new List<ReportEndorsement>[Pdf_Endorsement];
					for (int j = 0; j < Endorsements.Length; j++)
					{
						int skip2 = Pdf_Row_Size * Pdf_Endorsement_Column_Size * j;
						int takeCount2 = (reportEndorsements.Count - skip2 > Pdf_Row_Size * Pdf_Endorsement_Column_Size) ? (Pdf_Row_Size * Pdf_Endorsement_Column_Size) : (reportEndorsements.Count - skip2);
						Endorsements[j] = reportEndorsements.GetRange(skip2, takeCount2);
					}
				}
				totalCount = 0;
				// Asks for system logs between timestamp 0 and now, filtered by a condition string
				// on this report's ID, limited to the first 1000.
				List<SystemLog> systemLogs = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0L, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + _Report.ID, out totalCount);
				if (systemLogs != null && systemLogs.Count > 0)
				{
					// System logs use one 96-row group per page: 97 logs give 2 pages holding 96
					// and 1.
					Pdf_SystemLog = ((systemLogs.Count % Pdf_Row_Size > 0) ? (systemLogs.Count / Pdf_Row_Size + 1) : (systemLogs.Count / Pdf_Row_Size));
					SystemLogs = new List<SystemLog>[Pdf_SystemLog];
					for (int k = 0; k < SystemLogs.Length; k++)
					{
						int skip3 = Pdf_Row_Size * k;
						int takeCount3 = (systemLogs.Count - skip3 > Pdf_Row_Size) ? Pdf_Row_Size : (systemLogs.Count - skip3);
						SystemLogs[k] = systemLogs.GetRange(skip3, takeCount3);
					}
				}
				// The report's unit code is turned into display text, which the data pages print
				// in each column header.
				TemperatureUnit = AppServer.GetTemperatureUnit(_Report.TemperatureUnit);
				// Chinese and Japanese load simhei.ttf with Identity-H encoding, not embedded.
				// Other languages use the default base font, and both of those branches rewrite
				// the single-character ℃ and ℉ symbols as °C and °F.
				if (AppServer.AppLanguage == "zh-CN")
				{
					Pdf_Font = BaseFont.CreateFont(Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf", "Identity-H", embedded: false);
				}
				else if (AppServer.AppLanguage == "ja")
				{
					Pdf_Font = BaseFont.CreateFont(Directory.GetCurrentDirectory() + "\\Resources\\Fonts\\simhei.ttf", "Identity-H", embedded: false);
					TemperatureUnit = TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
				}
				else
				{
					Pdf_Font = BaseFont.CreateFont();
					TemperatureUnit = TemperatureUnit.Replace("℃", "°C").Replace("℉", "°F");
				}
				// The section order here is the page order of the final file; each call returns
				// in-memory PDFs, and the data section is skipped when IsShowDataList is off.
				MemoryStream memoryStreamSummary = GeneratePDF_Summary();
				MemoryStream[] memoryStreamDatas = null;
				if (Options.IsShowDataList)
				{
					memoryStreamDatas = GeneratePDF_Data();
				}
				MemoryStream[] memoryStreamEndorsements = GeneratePDF_Endorsement();
				MemoryStream[] memoryStreamSystemLogs = GeneratePDF_SystemLog();
				// The file name is DeviceID-SerialID- followed by a 32-digit GUID in N format, so
				// repeated exports of the same report don't overwrite each other.
				string guid = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
				string filePathTmp2 = AppServer.AppDataPath + "OutPut\\" + guid + ".pdf";
				// The output is written straight to its final path; on a failure while merging,
				// the catch below removes it.
				FileStream fstmp = new FileStream(filePathTmp2, FileMode.Create);
				try
				{
				// PdfCopy appends every page of each in-memory PDF to one document, in the order
				// the readers are added.
				Document doctmp = new Document();
				PdfCopy copytmp = new PdfCopy(doctmp, fstmp);
				doctmp.Open();
				// A null summary stream makes ToArray throw here, which goes through the cleanup
				// catch and ends in the outer catch returning null.
				PdfReader readertmp = new PdfReader(memoryStreamSummary.ToArray());
				doctmp.NewPage();
				copytmp.AddDocument(readertmp);
				if (memoryStreamDatas != null)
				{
					for (int l = 0; l < memoryStreamDatas.Length; l++)
					{
						readertmp = new PdfReader(memoryStreamDatas[l].ToArray());
						doctmp.NewPage();
						copytmp.AddDocument(readertmp);
					}
				}
				if (memoryStreamEndorsements != null)
				{
					for (int m = 0; m < memoryStreamEndorsements.Length; m++)
					{
						readertmp = new PdfReader(memoryStreamEndorsements[m].ToArray());
						doctmp.NewPage();
						copytmp.AddDocument(readertmp);
					}
				}
				if (memoryStreamSystemLogs != null)
				{
					for (int n = 0; n < memoryStreamSystemLogs.Length; n++)
					{
						readertmp = new PdfReader(memoryStreamSystemLogs[n].ToArray());
						doctmp.NewPage();
						copytmp.AddDocument(readertmp);
					}
				}
				// Closing the document finishes the merged PDF; outFilePath is set only after this
				// succeeds.
				doctmp.Close();
				}
				catch
				{
					// Releases the file handle before deleting the partial file, then rethrows so
					// the outer catch logs the error and returns null.
					fstmp.Dispose();
					File.Delete(filePathTmp2);
					throw;
				}
				outFilePath = filePathTmp2;
				return filePathTmp2;
			}
			catch (Exception e)
			{
				// Every failure ends here; callers get null, not an exception, and must check for
				// it.
				LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF => " + e.StackTrace + e.Message);
				return null;
			}
		}

		/// <summary>
		/// Fills the summary template (page 1) and returns it as a flattened in-memory PDF, or null
		/// after logging if anything throws.
		/// </summary>
		private MemoryStream GeneratePDF_Summary()
		{
			try
			{
                string file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_summary.pdf";
				// zh-CN has its own template; every other language uses the default template.
				if (AppServer.AppLanguage == "zh-CN")
				{
                    file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_summary_zh_CN.pdf";
				}
				MemoryStream ms = new MemoryStream();
				PdfReader reader = new PdfReader(file);
				// The stamper writes the filled copy of the template into ms, which is returned
				// after ps.Close completes it.
				PdfStamper ps = new PdfStamper(reader, ms);
				AcroFields form = ps.AcroFields;
				// Field text that the template's own font cannot show is rendered with Pdf_Font,
				// which is how the Chinese and Japanese fonts reach the form.
				form.AddSubstitutionFont(Pdf_Font);
				if (PdfLogo != null && File.Exists(PdfLogo))
				{
					// Each image is placed over the page that holds the named placeholder field,
					// scaled to fit its rectangle and anchored at its lower-left corner.
					int page = form.GetFieldPositions("ImageLogo_af_image").Page();
					Rectangle rect = form.GetFieldPositions("ImageLogo_af_image").Position();
					float x = rect.Left;
					float y = rect.Bottom;
					Image image = Image.GetInstance(PdfLogo);
					PdfContentByte over = ps.GetOverContent(page);
					image.ScaleToFit(rect.Width, rect.Height);
					image.SetAbsolutePosition(x, y);
					over.AddImage(image);
				}
                // Status 1 selects x.png as the alarm icon, any other status v.png; a missing file
                // leaves the placeholder empty.
                string text = Directory.GetCurrentDirectory() + "\\Resources\\v.png";
                if (_Report.Status == 1)
				{
                    text = Directory.GetCurrentDirectory() + "\\Resources\\x.png";
				}
				if (text != null && File.Exists(text))
				{
					int page2 = form.GetFieldPositions("ImageAlarm_af_image").Page();
					Rectangle rect2 = form.GetFieldPositions("ImageAlarm_af_image").Position();
					float x2 = rect2.Left;
					float y2 = rect2.Bottom;
					Image image2 = Image.GetInstance(text);
					PdfContentByte over2 = ps.GetOverContent(page2);
					image2.ScaleToFit(rect2.Width, rect2.Height);
					image2.SetAbsolutePosition(x2, y2);
					over2.AddImage(image2);
				}
				if (PdfChart != null && File.Exists(PdfChart))
				{
					int page3 = form.GetFieldPositions("ImageChart_af_image").Page();
					Rectangle rect3 = form.GetFieldPositions("ImageChart_af_image").Position();
					float x3 = rect3.Left;
					float y3 = rect3.Bottom;
					Image image3 = Image.GetInstance(PdfChart);
					PdfContentByte over3 = ps.GetOverContent(page3);
					image3.ScaleToFit(rect3.Width, rect3.Height);
					image3.SetAbsolutePosition(x3, y3);
					over3.AddImage(image3);
				}
				form.SetField("txtDeviceID", _Report.DeviceID);
				// Status 1 also selects the alarm text resource for this field instead of the
				// normal one.
				form.SetField("txtAlarm", (_Report.Status == 1) ? Resources.l_226 : Resources.l_179);
				form.SetField("txtAppVersion", "App(Windows):v" + AppServer.GetAppVersion());
				form.SetField("txtCreateTime", _AppServer.GetDateTime(_Report.CreateTime));
				// The note combines the local UTC offset (the "zzzz" format, for example +08:00)
				// and the application date format in upper case.
				form.SetField("txtNote", string.Format(Resources.l_223, DateTime.Now.ToString("zzzz"), _AppServer.GetDateTimeFormat().ToUpper()));
				if (AppServer.IsNeutralVersion)
				{
					form.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
				}
				else
				{
					form.SetField("txtDeviceType", _Report.GetDeviceTypeName() ?? "");
				}
				form.SetField("txtDeviceID2", _Report.DeviceID);
                // StartDelay is in seconds and printed as minutes: 300 gives "5" followed by the
                // minutes label.
                form.SetField("txtStartDelay", TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes.ToString() + " " + Resources.l_041);
                form.SetField("txtDescription", _Report.Description);
				// The first digit of the firmware number becomes the major part: 123 is printed as
				// "1.23". A single-digit number prints as that digit followed by a dot.
				form.SetField("txtFirmwareVersion", _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
				// LogInterval is in seconds; going through TimeSpan and back prints the same
				// number of seconds.
				form.SetField("txtLogInterval", TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds.ToString() + " " + Resources.l_042);
				form.SetField("txtFirstPoint", _AppServer.GetDateTime(_Report.BeginTime));
				form.SetField("txtStopTime", _AppServer.GetDateTime(_Report.EndTime));
				form.SetField("txtNumberOfPoints", _Report.DataCount.ToString());
				// TotalTime is taken as milliseconds and formatted by the server's time-span
				// helper.
				form.SetField("txtTripLength", _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));
                // Stop modes 1, 2, 4, 5, 6, 7, 10 and 11 each map to their own text; any other
                // value, 0 included, keeps this default text.
                string stopMode = Resources.l_153;
				if (_Report.StopMode == 1)
				{
                    stopMode = Resources.l_154;
                }
				else if (_Report.StopMode == 2)
				{
                    stopMode = Resources.l_155;
                }
				else if (_Report.StopMode == 4)
				{
                    stopMode = Resources.l_156;
				}
				else if (_Report.StopMode == 5)
				{
					stopMode = Resources.l_434;
				}
				else if (_Report.StopMode == 6)
				{
					stopMode = Resources.l_457;
				}
				else if (_Report.StopMode == 7)
				{
					stopMode = Resources.l_458;
				}
				else if (_Report.StopMode == 10)
				{
					stopMode = Resources.l_435;
				}
				else if (_Report.StopMode == 11)
				{
					stopMode = Resources.l_459;
				}
				form.SetField("txtStopMode", stopMode);
				// The display string from the helper is normalized to °C and °F for every
				// language, unlike the alarm conditions below.
				form.SetField("txtMax", AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Max, _Report.T1_Max, _Report.TemperatureUnit, _Report.H_Max).Replace("℃", "°C").Replace("℉", "°F"));
				form.SetField("txtMin", AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Min, _Report.T1_Min, _Report.TemperatureUnit, _Report.H_Min).Replace("℃", "°C").Replace("℉", "°F"));
				form.SetField("txtAverage", AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Average, _Report.T1_Average, _Report.TemperatureUnit, _Report.H_Average).Replace("℃", "°C").Replace("℉", "°F"));
				// MKT has no humidity part, so NaN goes in the humidity slot.
				form.SetField("txtMKT", AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.MKT, _Report.MKT1, _Report.TemperatureUnit, double.NaN).Replace("℃", "°C").Replace("℉", "°F"));
				// Start modes 1, 2 and 3 map to their own text; any other value keeps the default.
				string startMode = Resources.l_151;
				if (_Report.StartMode == 1)
				{
					startMode = Resources.l_152;
				}
				else if (_Report.StartMode == 2)
				{
					startMode = Resources.l_433;
				}
				else if (_Report.StartMode == 3)
				{
					startMode = Resources.l_471;
				}
				form.SetField("txtStartMode", startMode);
				// Up to six marked readings are written to txtMark1 through txtMark6, each
				// numbered and showing time, temperature and humidity; any further marks are not
				// printed.
				List<TerminalData> markList = _Report.GetMarkList();
				if (markList != null && markList.Count > 0)
				{
					form.SetField("txtMark1", "1." + _AppServer.GetDateTime(markList[0].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[0].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(markList[0].Humidity));
					if (markList.Count > 1)
					{
						form.SetField("txtMark2", "2." + _AppServer.GetDateTime(markList[1].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[1].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(markList[1].Humidity));
					}
					if (markList.Count > 2)
					{
						form.SetField("txtMark3", "3." + _AppServer.GetDateTime(markList[2].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[2].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(markList[2].Humidity));
					}
					if (markList.Count > 3)
					{
						form.SetField("txtMark4", "4." + _AppServer.GetDateTime(markList[3].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[3].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(markList[3].Humidity));
					}
					if (markList.Count > 4)
					{
						form.SetField("txtMark5", "5." + _AppServer.GetDateTime(markList[4].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[4].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(markList[4].Humidity));
					}
					if (markList.Count > 5)
					{
						form.SetField("txtMark6", "6." + _AppServer.GetDateTime(markList[5].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[5].Temperature, _Report.TemperatureUnit) + " " + AppServer.GetStringHumidity(markList[5].Humidity));
					}
				}
				else
				{
					form.SetField("txtMark1", "N/A");
				}
				new FontStyle(Pdf_Font, 7.3f, 0, BaseColor.Black);
				new FontStyle(Pdf_Font, 7.3f, 0, BaseColor.Red);
				// At most four temperature alarm entries are printed, filling the field rows
				// numbered 1 to 4.
				if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length != 0)
				{
					for (int i = 0; i < _Report.TempAlarmInfo.Length && i < 4; i++)
					{
						string[] alarmInfo = _Report.TempAlarmInfo[i];
						int index = i + 1;
						// An entry is used only when it holds at least eight values. In order they
						// are condition, two delay parts, first-violation timestamp, violation
						// time, violation count, a flag and a status text.
						if (alarmInfo != null && alarmInfo.Length >= 8)
						{
							if (AppServer.AppLanguage != "zh-CN")
							{
								form.SetField("txtAlarmCondition" + index, alarmInfo[0].Replace("℃", "°C").Replace("℉", "°F"));
							}
							else
							{
								form.SetField("txtAlarmCondition" + index, alarmInfo[0]);
							}
                            // For the TempU02 and TempU05 device types the delay columns are not
                            // filled per row; only the unnumbered txtAlarmDelay field gets blank
                            // text.
                            if (_Report.DType == DeviceType.TempU02 || _Report.DType == DeviceType.TempU05)
                            {
                                form.SetField("txtAlarmDelay", "                           ");
							}
							else
							{                                
                                form.SetField("txtAlarmDelay" + index, alarmInfo[1] + "         " + alarmInfo[2]);
                            }
							// A timestamp of zero or less prints the 00/00/00 placeholder; text
							// that is not a number throws here, and the summary then returns null.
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
							// A positive flag writes the status into the field whose name repeats
							// the index, for example txtAlarmStatus11 for row 1; otherwise into
							// txtAlarmStatus1.
							if (Convert.ToInt32(alarmInfo[6]) > 0)
							{
								form.SetField("txtAlarmStatus" + index + index, alarmInfo[7]);
							}
							else
							{
								form.SetField("txtAlarmStatus" + index, alarmInfo[7]);
							}
						}
					}
                }
                // Humidity alarms follow the same rules but fill rows 5 to 8, so they sit below
                // the temperature rows; their delay column is always filled.
                if (_Report.RhAlarmInfo != null && _Report.RhAlarmInfo.Length != 0)
                {
                    for (int i = 0; i < _Report.RhAlarmInfo.Length && i < 4; i++)
                    {
                        string[] alarmInfo = _Report.RhAlarmInfo[i];
                        int index = i + 5;
                        if (alarmInfo != null && alarmInfo.Length >= 8)
                        {
                            if (AppServer.AppLanguage != "zh-CN")
                            {
                                form.SetField("txtAlarmCondition" + index, alarmInfo[0].Replace("℃", "°C").Replace("℉", "°F"));
                            }
                            else
                            {
                                form.SetField("txtAlarmCondition" + index, alarmInfo[0]);
                            }
                            form.SetField("txtAlarmDelay" + index, alarmInfo[1] + "         " + alarmInfo[2]);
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
                            if (Convert.ToInt32(alarmInfo[6]) > 0)
                            {
                                form.SetField("txtAlarmStatus" + index + index, alarmInfo[7]);
                            }
                            else
                            {
                                form.SetField("txtAlarmStatus" + index, alarmInfo[7]);
                            }
                        }
                    }
                }

                form.SetField("txtWebUrl", _AppServer.AppSetting.WebUrl);
                if (Options.IsShowDataList)
				{
					// The summary is always page 1 of the total from GetPdf_PageSize.
					form.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
				}
				else
				{
					form.SetField("txtPageIndex", "1/" + GetPdf_PageSize());
				}
				// Flattening turns the filled fields into fixed page content, so the values stay
				// visible after the pages are copied into one file.
				ps.FormFlattening = true;
				ps.Close();
				return ms;
			}
			catch (Exception e)
			{
				LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Summary => " + e.StackTrace + e.Message);
			}
			return null;
		}

		/// <summary>
		/// Renders one data page per TerminalDatas slice, each showing up to five columns of 96
		/// readings. Returns null after logging if any page fails.
		/// </summary>
		private MemoryStream[] GeneratePDF_Data()
		{
			try
			{
				// Data pages come straight after the summary, so numbering starts at 2 and
				// pageIndex - 2 selects the slice.
				int pageIndex = 2;
				MemoryStream[] memoryStreams = new MemoryStream[Pdf_Data];
				for (int i = 0; i < memoryStreams.Length; i++)
				{
                    string file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data.pdf";
					if (AppServer.AppLanguage == "zh-CN")
					{
                        file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_data_zh_CN.pdf";
					}
					memoryStreams[i] = new MemoryStream();
					PdfReader reader = new PdfReader(file);
					PdfStamper ps = new PdfStamper(reader, memoryStreams[i]);
					AcroFields form = ps.AcroFields;
					form.AddSubstitutionFont(Pdf_Font);
					if (PdfLogo != null)
					{
						int page = form.GetFieldPositions("ImageLogo_af_image").Page();
						Rectangle rect = form.GetFieldPositions("ImageLogo_af_image").Position();
						float x = rect.Left;
						float y = rect.Bottom;
						Image image = Image.GetInstance(PdfLogo);
						PdfContentByte over = ps.GetOverContent(page);
						image.ScaleToFit(rect.Width, rect.Height);
						image.SetAbsolutePosition(x, y);
						over.AddImage(image);
					}
					form.SetField("txtWebUrl2", _AppServer.AppSetting.WebUrl);
					form.SetField("txtPageIndex2", pageIndex + "/" + GetPdf_PageSize());
					form.SetField("txtT1", "  " + TemperatureUnit + "   %RH");
					form.SetField("txtT2", "  " + TemperatureUnit + "   %RH");
					form.SetField("txtT3", "  " + TemperatureUnit + "   %RH");
					form.SetField("txtT4", "  " + TemperatureUnit + "   %RH");
					form.SetField("txtT5", "  " + TemperatureUnit + "   %RH");
					List<TerminalData> datas = TerminalDatas[pageIndex - 2];
					// Counts the 96-row columns this page needs: a final slice of 40 readings
					// needs one column, so only txtList1 is drawn.
					int Pdf_Data_Rows = datas.Count / Pdf_Row_Size;
					if (datas.Count % Pdf_Row_Size > 0)
					{
						Pdf_Data_Rows++;
					}
					for (int r = 0; r < Pdf_Data_Rows; r++)
					{
						string key = "txtList" + (r + 1);
						// Column r gets readings 96*r up to the end of the slice, drawn into field
						// txtList(r+1).
						DrawingTable(ps, form, key, datas.GetRange(Pdf_Row_Size * r, (datas.Count - Pdf_Row_Size * r > Pdf_Row_Size) ? Pdf_Row_Size : (datas.Count - Pdf_Row_Size * r)));
					}
					ps.FormFlattening = true;
					ps.Close();
					pageIndex++;
				}
				return memoryStreams;
			}
			catch (Exception e)
			{
				LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Data => " + e.StackTrace + e.Message);
			}
			return null;
		}

		/// <summary>
		/// Renders the endorsement pages, each holding up to two groups of 96 rows with four
		/// columns: user name, full name, endorsement name and time. Returns null after logging if
		/// any page fails.
		/// </summary>
		private MemoryStream[] GeneratePDF_Endorsement()
		{
			try
			{
				// Endorsement pages follow the data pages, so the first number is 2 + Pdf_Data,
				// and subtracting it again selects the slice.
				int pageIndex = 2 + Pdf_Data;
				MemoryStream[] memoryStreams = new MemoryStream[Pdf_Endorsement];
				for (int i = 0; i < memoryStreams.Length; i++)
				{
                    string file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_endorsement.pdf";
					if (AppServer.AppLanguage == "zh-CN")
					{
                        file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_endorsement_zh_CN.pdf";
					}
					memoryStreams[i] = new MemoryStream();
					PdfReader reader = new PdfReader(file);
					PdfStamper ps = new PdfStamper(reader, memoryStreams[i]);
					AcroFields form = ps.AcroFields;
					form.AddSubstitutionFont(Pdf_Font);
					if (PdfLogo != null)
					{
						int page = form.GetFieldPositions("ImageLogo_af_image").Page();
						Rectangle rect = form.GetFieldPositions("ImageLogo_af_image").Position();
						float x = rect.Left;
						float y = rect.Bottom;
						Image image = Image.GetInstance(PdfLogo);
						PdfContentByte over = ps.GetOverContent(page);
						image.ScaleToFit(rect.Width, rect.Height);
						image.SetAbsolutePosition(x, y);
						over.AddImage(image);
					}
					form.SetField("txtWebUrl3", _AppServer.AppSetting.WebUrl);
					form.SetField("txtPageIndex3", pageIndex + "/" + GetPdf_PageSize());
					List<ReportEndorsement> endorsements = Endorsements[pageIndex - (2 + Pdf_Data)];
					// Number of 96-row groups on this page: 192 endorsements give 2 groups, 8 give
					// 1.
					int Pdf_Endorsements_Rows = endorsements.Count / Pdf_Row_Size;
					if (endorsements.Count % Pdf_Row_Size > 0)
					{
						Pdf_Endorsements_Rows++;
					}
					for (int r = 0; r < Pdf_Endorsements_Rows; r++)
					{
						List<ReportEndorsement> datas = endorsements.GetRange(Pdf_Row_Size * r, (endorsements.Count - Pdf_Row_Size * r > Pdf_Row_Size) ? Pdf_Row_Size : (endorsements.Count - Pdf_Row_Size * r));
						List<string> List1 = new List<string>();
						List<string> List2 = new List<string>();
						List<string> List3 = new List<string>();
						List<string> List4 = new List<string>();
						foreach (ReportEndorsement endorsement in datas)
						{
							// Names and endorsement titles longer than 15 characters are cut and
							// given "..."; an unknown user prints as an empty cell.
							List1.Add(GetString((GetUser(endorsement.UserID) != null) ? GetUser(endorsement.UserID).UserName : "", 15));
							List2.Add(GetString((GetUser(endorsement.UserID) != null) ? GetUser(endorsement.UserID).FullName : "", 15));
							List3.Add(GetString(endorsement.EndorsementName, 15));
							List4.Add(_AppServer.GetDateTime(endorsement.CreateTime));
						}
						// Field names join group and column numbers: group 1 fills txtList11 to
						// txtList14, group 2 fills txtList21 to txtList24.
						DrawingEndorsement(ps, form, "txtList" + (r + 1) + "1", List1);
						DrawingEndorsement(ps, form, "txtList" + (r + 1) + "2", List2);
						DrawingEndorsement(ps, form, "txtList" + (r + 1) + "3", List3);
						DrawingEndorsement(ps, form, "txtList" + (r + 1) + "4", List4);
					}
					ps.FormFlattening = true;
					ps.Close();
					pageIndex++;
				}
				return memoryStreams;
			}
			catch (Exception e)
			{
				LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_Endorsement => " + e.StackTrace + e.Message);
			}
			return null;
		}

		/// <summary>
		/// Renders the system-log pages, up to 96 entries each, in four columns: time, user name,
		/// operation and details. Returns null after logging if any page fails.
		/// </summary>
		private MemoryStream[] GeneratePDF_SystemLog()
		{
			try
			{
				// System-log pages come last, numbered after the summary, data and endorsement
				// pages.
				int pageIndex = 2 + Pdf_Data + Pdf_Endorsement;
				MemoryStream[] memoryStreams = new MemoryStream[Pdf_SystemLog];
				for (int i = 0; i < memoryStreams.Length; i++)
				{
                    string file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_systemlog.pdf";
					if (AppServer.AppLanguage == "zh-CN")
					{
                        file = Directory.GetCurrentDirectory() + "\\Resources\\Pdf\\template_systemlog_zh_CN.pdf";
					}
					memoryStreams[i] = new MemoryStream();
					PdfReader reader = new PdfReader(file);
					PdfStamper ps = new PdfStamper(reader, memoryStreams[i]);
					AcroFields form = ps.AcroFields;
					form.AddSubstitutionFont(Pdf_Font);
					if (PdfLogo != null)
					{
						int page = form.GetFieldPositions("ImageLogo_af_image").Page();
						Rectangle rect = form.GetFieldPositions("ImageLogo_af_image").Position();
						float x = rect.Left;
						float y = rect.Bottom;
						Image image = Image.GetInstance(PdfLogo);
						PdfContentByte over = ps.GetOverContent(page);
						image.ScaleToFit(rect.Width, rect.Height);
						image.SetAbsolutePosition(x, y);
						over.AddImage(image);
					}
					form.SetField("txtWebUrl4", _AppServer.AppSetting.WebUrl);
					form.SetField("txtPageIndex4", pageIndex + "/" + GetPdf_PageSize());
					List<SystemLog> datasList = SystemLogs[pageIndex - (2 + Pdf_Data + Pdf_Endorsement)];
					List<string> List1 = new List<string>();
					List<string> List2 = new List<string>();
					List<string> List3 = new List<string>();
					List<string> List4 = new List<string>();
					foreach (SystemLog data in datasList)
					{
						List1.Add(_AppServer.GetDateTime(data.CreateTime));
						List2.Add(GetString((GetUser(data.UserID) != null) ? GetUser(data.UserID).UserName : "", 15));
						// The operation text comes from the resource named "l_424_" plus the
						// numeric operation code; a code without such a resource makes ToString
						// throw and the method returns null.
						string showStr = GetString(Resources.ResourceManager.GetObject("l_424_" + (int)data.Operate).ToString(), 15);
						List3.Add(showStr);
						// Details are cut to 70 characters, with "..." appended when longer.
						List4.Add(GetString(data.Details, 70));
					}
					DrawingSystemLog(ps, form, "txtList1", List1);
					DrawingSystemLog(ps, form, "txtList2", List2);
					DrawingSystemLog(ps, form, "txtList3", List3);
					DrawingSystemLog(ps, form, "txtList4", List4);
					ps.FormFlattening = true;
					ps.Close();
					pageIndex++;
				}
				return memoryStreams;
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogFile.Error, "PdfUtil GeneratePDF_SystemLog => " + ex.StackTrace + ex.Message);
			}
			return null;
		}

		/// <summary>
		/// Draws one column of readings over the page holding field key, as a one-column table the
		/// width of the field. Each row nests a three-cell table for time, temperature and
		/// humidity.
		/// </summary>
		private void DrawingTable(PdfStamper stamp, AcroFields form, string key, List<TerminalData> dataList)
		{
			try
			{
				int page = form.GetFieldPositions(key).Page();
				PdfContentByte content = stamp.GetOverContent(page);
				Rectangle rectangle = form.GetFieldPositions(key).Position();
				_ = rectangle.Right;
				float x = rectangle.Left;
				// The outer table is locked to the field's width, so rows line up with the
				// template's column.
				PdfPTable pdfPTable = new PdfPTable(1);
				pdfPTable.SetTotalWidth(new float[1]
				{
					rectangle.Width
				});
				pdfPTable.LockedWidth = true;
				pdfPTable.KeepTogether = true;
				pdfPTable.SplitLate = true;
				pdfPTable.SplitRows = true;
				// A fresh default base font is created for every column drawn.
				BaseFont baseFont = BaseFont.CreateFont();
				FontStyle fontStyle = new FontStyle(baseFont, 6f, 0, BaseColor.Black);
				FontStyle fontStyleHt = new FontStyle(baseFont, 6f, 0, BaseColor.Red);
				FontStyle fontStyleLt = new FontStyle(baseFont, 6f, 0, BaseColor.Blue);
				FontStyle fontStyleMark = new FontStyle(baseFont, 6f, 0, new BaseColor(4, 120, 4));
				for (int i = 0; i < dataList.Count; i++)
				{
					TerminalData termianlData = dataList[i];
					// Each row is a fixed 100-point table whose cells share the width in the ratio
					// 60:19:22.
					PdfPTable ptableIn = new PdfPTable(3);
					ptableIn.HorizontalAlignment = 0;
					ptableIn.TotalWidth = 100f;
					ptableIn.LockedWidth = true;
					ptableIn.SetWidths(new float[3]
					{
						60f,
						19f,
						22f
					});
					ptableIn.SpacingBefore = 0f;
					ptableIn.SpacingAfter = 0f;
					PdfPCell pdfPCell1 = new PdfPCell(new Paragraph(_AppServer.GetDateTime(termianlData.CreateTime), fontStyle));
					PdfPCell pdfPCell2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(termianlData.Temperature), fontStyle));
					PdfPCell pdfPCell3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(termianlData.Humidity), fontStyle));
					// Marked readings are shown entirely in green; unmarked readings are colored
					// per value below.
					if (termianlData.DataTypeID == DataType.Mark || termianlData.DataTypeID == DataType.MarkAlarm)
					{
						pdfPCell1 = new PdfPCell(new Paragraph(_AppServer.GetDateTime(termianlData.CreateTime), fontStyleMark));
						pdfPCell2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(termianlData.Temperature), fontStyleMark));
						pdfPCell3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(termianlData.Humidity), fontStyleMark));
					}
					else
					{
						// Values at or below AppGlobal.InvalidateNumber, and limits at or below
						// it, are treated as absent, so no color is applied. A value above the
						// high limit is red, below the low limit blue. The low check runs second,
						// so it wins if both match.
						if (termianlData.Temperature > AppGlobal.InvalidateNumber)
						{
							if (_Report.HT > AppGlobal.InvalidateNumber && termianlData.Temperature > _Report.HT)
							{
								pdfPCell2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(termianlData.Temperature), fontStyleHt));
							}
							if (_Report.LT > AppGlobal.InvalidateNumber && termianlData.Temperature < _Report.LT)
							{
								pdfPCell2 = new PdfPCell(new Paragraph(AppServer.GetStringTemperature(termianlData.Temperature), fontStyleLt));
							}
						}
						if (termianlData.Humidity > AppGlobal.InvalidateNumber)
						{
							if (_Report.HH > AppGlobal.InvalidateNumber && termianlData.Humidity > _Report.HH)
							{
								pdfPCell3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(termianlData.Humidity), fontStyleHt));
							}
							if (_Report.LH > AppGlobal.InvalidateNumber && termianlData.Humidity < _Report.LH)
							{
								pdfPCell3 = new PdfPCell(new Paragraph(AppServer.GetStringHumidity(termianlData.Humidity), fontStyleLt));
							}
						}
					}
					pdfPCell1.BorderWidth = 0f;
					pdfPCell1.SetLeading(0f, 0.5f);
					pdfPCell2.BorderWidth = 0f;
					pdfPCell2.SetLeading(0f, 0.5f);
					pdfPCell3.BorderWidth = 0f;
					pdfPCell3.SetLeading(0f, 0.5f);
					ptableIn.AddCell(pdfPCell1);
					ptableIn.AddCell(pdfPCell2);
					ptableIn.AddCell(pdfPCell3);
					PdfPCell pdfPCell = new PdfPCell();
					pdfPCell.AddElement(ptableIn);
					pdfPCell.BorderWidth = 0f;
					pdfPCell.VerticalAlignment = 1;
					pdfPCell.HorizontalAlignment = 0;
					pdfPCell.SetLeading(0f, 0.5f);
					pdfPCell.Padding = 0f;
					pdfPTable.AddCell(pdfPCell);
				}
				// WriteSelectedRows(0, -1) writes every row, with the table's top-left corner at
				// the field's top-left corner, directly onto the page content.
				pdfPTable.WriteSelectedRows(0, -1, x, rectangle.Top, content);
			}
			catch (Exception ex)
			{
				// A failure is only logged, so the page is still produced with this column
				// missing.
				LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingTable => " + ex.StackTrace + ex.Message);
			}
		}

		/// <summary>
		/// Draws one column of endorsement text over field key using Pdf_Font, so names in the
		/// chosen language's script can be shown; failures are logged and skipped.
		/// </summary>
		private void DrawingEndorsement(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
		{
			try
			{
				int page = form.GetFieldPositions(key).Page();
				PdfContentByte content = stamp.GetOverContent(page);
				Rectangle rectangle = form.GetFieldPositions(key).Position();
				_ = rectangle.Right;
				float x = rectangle.Left;
				PdfPTable pdfPTable = new PdfPTable(1);
				pdfPTable.SetTotalWidth(new float[1]
				{
					rectangle.Width
				});
				pdfPTable.LockedWidth = true;
				pdfPTable.KeepTogether = true;
				pdfPTable.SplitLate = true;
				pdfPTable.SplitRows = true;
				FontStyle fontStyle = new FontStyle(Pdf_Font, 6f, 0, BaseColor.Black);
				for (int i = 0; i < dataList.Count; i++)
				{
					PdfPCell pdfPCell = new PdfPCell(new Paragraph(dataList[i], fontStyle));
					pdfPCell.BorderWidth = 0f;
					pdfPCell.VerticalAlignment = 1;
					pdfPCell.HorizontalAlignment = 0;
					pdfPCell.SetLeading(0f, 0.5f);
					pdfPTable.AddCell(pdfPCell);
				}
				pdfPTable.WriteSelectedRows(0, -1, x, rectangle.Top, content);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
			}
		}

		/// <summary>
		/// Draws one column of system-log text over field key the same way; failures are logged and
		/// the rest of the page is still produced.
		/// </summary>
		private void DrawingSystemLog(PdfStamper stamp, AcroFields form, string key, List<string> dataList)
		{
			try
			{
				int page = form.GetFieldPositions(key).Page();
				PdfContentByte content = stamp.GetOverContent(page);
				Rectangle rectangle = form.GetFieldPositions(key).Position();
				_ = rectangle.Right;
				float x = rectangle.Left;
				PdfPTable pdfPTable = new PdfPTable(1);
				pdfPTable.SetTotalWidth(new float[1]
				{
					rectangle.Width
				});
				pdfPTable.LockedWidth = true;
				pdfPTable.KeepTogether = true;
				pdfPTable.SplitLate = true;
				pdfPTable.SplitRows = true;
				FontStyle fontStyle = new FontStyle(Pdf_Font, 6f, 0, BaseColor.Black);
				for (int i = 0; i < dataList.Count; i++)
				{
					PdfPCell pdfPCell = new PdfPCell(new Paragraph(dataList[i], fontStyle));
					pdfPCell.BorderWidth = 0f;
					pdfPCell.VerticalAlignment = 1;
					pdfPCell.HorizontalAlignment = 0;
					pdfPCell.SetLeading(0f, 0.5f);
					pdfPTable.AddCell(pdfPCell);
				}
				pdfPTable.WriteSelectedRows(0, -1, x, rectangle.Top, content);
			}
			catch (Exception ex)
			{
				LogHelper.WriteLog(LogFile.Error, "PdfUtil DrawingEndorsement => " + ex.StackTrace + ex.Message);
			}
		}

		/// <summary>
		/// Draws text in the given font inside the rectangle of field textName on its page. If that
		/// fails, it falls back to setting the field value.
		/// </summary>
		public void SetTextFont(PdfStamper stamp, AcroFields form, FontStyle font, string textName, string text)
		{
			try
			{
				int page = form.GetFieldPositions(textName).Page();
				Rectangle rect = form.GetFieldPositions(textName).Position();
				float left = rect.Left;
				float right = rect.Right;
				float bottom = rect.Bottom;
				ColumnText columnText = new ColumnText(stamp.GetOverContent(page));
				Rectangle rectangle = new Rectangle(left, bottom, right, rect.Top);
				columnText.SetSimpleColumn(left, bottom, right, rect.Top);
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
		/// Prints the file from the last successful GeneratePDF with the Spire.Pdf library; errors
		/// are logged, not thrown.
		/// </summary>
		public void Printer()
		{
			try
			{
				if (!string.IsNullOrEmpty(outFilePath))
				{
                    Spire.Pdf.PdfDocument doc = new Spire.Pdf.PdfDocument();
                    doc.LoadFromFile(outFilePath);
                    doc.Print();
                }
			}
			catch (Exception ex)
			{
                LogHelper.WriteLog(LogFile.Error, "PdfUtil Printer => " + ex.StackTrace + ex.Message);
            }
		}

		/// <summary>
		/// One summary page plus the three section counts: 3 data, 2 endorsement and 1 log page
		/// give 7.
		/// </summary>
		public int GetPdf_PageSize()
		{
			return 1 + Pdf_Data + Pdf_Endorsement + Pdf_SystemLog;
		}

		/// <summary>
		/// Loads up to 1000 users once and caches them in _Users; later calls return the cache, and
		/// a failure returns null and leaves the cache unset.
		/// </summary>
		public List<User> GetUserList()
		{
			try
			{
				if (_Users == null)
				{
					int totalCount = 0;
					_Users = AppServer._FdaDbService.GetUsers(1, 1000, "", out totalCount);
					return _Users;
				}
				return _Users;
			}
			catch (Exception)
			{
			}
			return null;
		}

		/// <summary>
		/// With a loaded cache, a user missing from it returns null without a database query.
		/// Without a cache, each call queries the database.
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
		/// Cuts str to len characters and appends "...": a 20-character name with len 15 becomes 18
		/// characters. A null str throws.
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
