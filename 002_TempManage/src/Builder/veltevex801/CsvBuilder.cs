/*
 * Builds a plain-text report of one logger recording and writes it to a .csv or .txt file under
 * the application's OutPut folder. GenerateCSV builds the text in a fixed order: a device header,
 * a summary, up to six marked readings and three alarm tables. It then adds an optional
 * per-reading data list and, when FDA mode is on, endorsement and system-log sections, encodes the
 * text by UI language and writes it. GetUserList fills the _Users cache that GetUser searches, and
 * GenerateCSV calls it before the FDA rows so user lookups hit the cache instead of the database.
 * Any failure is logged and the method returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Resources;
using System.Text;
using TempManage.Database;
using TempManage.Model;
using TempManage.Properties;
using TempManage.Utils;

namespace TempManage.Builder.veltevex801
{
    /// <summary>
    /// One instance holds the options it was built with, plus the server and report from its latest
    /// GenerateCSV call. _Users stays cached across calls, so reusing an instance keeps the first
    /// user list it loaded.
    /// </summary>
    public class CsvBuilder
    {
        /// <summary>
        /// Required, since the constructor rejects null. GenerateCSV reads only IsShowDataList from
        /// it, to decide whether the per-reading table is written.
        /// </summary>
        public BuilderOptions Options;
        public AppServer _AppServer;
        public Report _Report;

        /// <summary>
        /// Set only after the file has been written. A failed call leaves the previous value in
        /// place.
        /// </summary>
        public string outFilePath;
        /// <summary>
        /// Each GenerateCSV call overwrites this default with the report's unit, mapping ℃ and ℉ to
        /// plain C and F. It is then used in the data-list column headings.
        /// </summary>
        public string TemperatureUnit = "°C";
        /// <summary>
        /// Cache of at most the first 1000 users returned by the FDA database service. It is null
        /// until GetUserList loads it and is never cleared.
        /// </summary>
        public List<User> _Users;
        public CsvBuilder(BuilderOptions options)
        {
            // A null argument throws here rather than failing later, when GenerateCSV reads
            // Options.IsShowDataList.
            if (options == null)
            {
                throw new Exception("BuilderOptions is not null");
            }

            Options = options;
        }
        /// <summary>
        /// csv转换
        /// </summary>
        /// <returns></returns>
        public string GenerateCSV(AppServer appServer, Report report, bool isTxt)
        {
            // The argument checks below sit inside the try as well. A null argument, or any parse,
            // format or I/O error, is logged, and the method returns null instead of throwing.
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
                // These fields are stored before anything is written, so they hold the latest
                // inputs even when the call later fails.
                _AppServer = appServer;
                _Report = report;

                TemperatureUnit = AppServer.GetTemperatureUnit(_Report.TemperatureUnit);
                // ℃ and ℉ are mapped to C and F here and on every formatted reading and alarm
                // value below, so units are written with plain letters in every encoding.
                TemperatureUnit = TemperatureUnit.Replace("℃", "C").Replace("℉", "F");

                //保存文件名称
                string fileName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                //文件保存目录
                string outFile = AppServer.AppDataPath + @"OutPut\" + fileName + ".csv";

                // The GUID in N format adds 32 hex digits, so each call gets a new name and
                // FileMode.Create never replaces an earlier report. Only the extension differs
                // between the CSV and text variants. AppDataPath is joined by plain concatenation,
                // so it has to end with a path separator.
                if (isTxt)
                {
                    outFile = AppServer.AppDataPath + @"OutPut\" + fileName + ".txt";
                }

                StringBuilder sb = new StringBuilder();

                sb.AppendLine(Resources.l_011);
                sb.AppendLine("******************************");

                if (AppServer.IsNeutralVersion)
                {
                    sb.AppendLine(Resources.l_232 + ":\t   " + _Report.GetDeviceTypeName());
                }
                else
                {
                    sb.AppendLine(Resources.l_232 + ":\t   " + _Report.GetDeviceTypeName());
                }

                if (AppServer.AppLanguage == "en-US")
                {
                    // The firmware number is shown with a dot after its first character. A value
                    // whose string is 123 prints as 1.23, and a single digit 5 prints as "5.". An
                    // empty string would make Substring throw, ending the whole call with null.
                    sb.AppendLine("Firmware Ver:   " + _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
                }
                else
                {
                    sb.AppendLine(Resources.l_013 + ":   " + _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
                }

                if (AppServer.AppLanguage == "en-US")
                {
                    sb.AppendLine("ID:   " + _Report.DeviceID);
                }
                else
                {
                    sb.AppendLine(Resources.l_012 + ":   " + _Report.DeviceID);
                }

                // StartDelay and LogInterval are both in seconds. A delay of 90 prints as 1.5 min,
                // and an interval of 60 prints unchanged as 60 sec.
                sb.AppendLine(Resources.l_027 + ":   " + TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes + " min");
                sb.AppendLine(Resources.l_028 + ":   " + TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " sec");
                sb.AppendLine(Resources.l_031 + ":      " + _Report.Description);
                sb.AppendLine(Resources.l_233 + ":");
                // Fills the l_223 template with the machine's local UTC offset, taken from
                // DateTime.Now, and the date format that GetDateTime uses for every timestamp in
                // the file.
                sb.AppendLine(string.Format(Resources.l_223, DateTime.Now.ToString("zzzz"), _AppServer.GetDateTimeFormat()));
                sb.AppendLine("");
                sb.AppendLine(Resources.l_234);
                sb.AppendLine("******************************");
                sb.AppendLine(Resources.l_235 + ": \t" + _AppServer.GetDateTime(_Report.BeginTime));
                sb.AppendLine(Resources.l_236 + ":      " + _AppServer.GetDateTime(_Report.EndTime));
                sb.AppendLine(Resources.l_237 + ":      " + _Report.DataCount);
                // TotalTime is read as milliseconds before AppServer formats the span.
                sb.AppendLine(Resources.l_238 + ":      " + _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)).ToString());
                // StartMode 1, 2 and 3 get their own labels. Any other value, including 0, keeps
                // l_151.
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
                sb.AppendLine(Resources.l_029 + ":      " + startMode);

                // StopMode codes 1, 2, 4, 5, 6, 7, 10 and 11 have their own labels. Every other
                // code, such as 0, 3, 8 or 9, keeps l_153.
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
                sb.AppendLine(Resources.l_030 + ":      " + stopMode);
                // Max, min and average combine the main temperature, the second temperature and
                // humidity according to DType, joined with a slash. The MKT line passes NaN as
                // humidity, so it carries temperature values only.
                sb.AppendLine(Resources.l_092 + ":        " + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Max, _Report.T1_Max, _Report.TemperatureUnit, _Report.H_Max, "/").Replace("℃", "C").Replace("℉", "F"));
                sb.AppendLine(Resources.l_093 + ":        " + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Min, _Report.T1_Min, _Report.TemperatureUnit, _Report.H_Min, "/").Replace("℃", "C").Replace("℉", "F"));
                sb.AppendLine(Resources.l_024 + ":        " + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Average, _Report.T1_Average, _Report.TemperatureUnit, _Report.H_Average, "/").Replace("℃", "C").Replace("℉", "F"));
                sb.AppendLine(Resources.l_025 + ":" + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.MKT, _Report.MKT1, _Report.TemperatureUnit, double.NaN, "/").Replace("℃", "C").Replace("℉", "F"));

                sb.AppendLine("");
                sb.AppendLine(Resources.l_239);
                sb.AppendLine("******************************");

                // Only the first six marks are written, numbered 1 to 6, and any further marks are
                // ignored. A null or empty list writes N/A followed by one blank line.
                List<TerminalData> markList = _Report.GetMarkList();
                if (markList != null && markList.Count > 0)
                {
                    sb.AppendLine("1." + _AppServer.GetDateTime(markList[0].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[0].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(markList[0].Humidity));
                    if (markList.Count > 1)
                    {
                        sb.AppendLine("2." + _AppServer.GetDateTime(markList[1].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[1].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(markList[1].Humidity));
                    }

                    if (markList.Count > 2)
                    {
                        sb.AppendLine("3." + _AppServer.GetDateTime(markList[2].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[2].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(markList[2].Humidity));
                    }

                    if (markList.Count > 3)
                    {
                        sb.AppendLine("4." + _AppServer.GetDateTime(markList[3].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[3].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(markList[3].Humidity));
                    }

                    if (markList.Count > 4)
                    {
                        sb.AppendLine("5." + _AppServer.GetDateTime(markList[4].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[4].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(markList[4].Humidity));
                    }

                    if (markList.Count > 5)
                    {
                        sb.AppendLine("6." + _AppServer.GetDateTime(markList[5].CreateTime) + " " + AppServer.GetShowStringTemperature(markList[5].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(markList[5].Humidity));
                    }

                }
                else
                {
                    sb.AppendLine("N/A");
                    sb.AppendLine("");
                }

                sb.AppendLine(Resources.l_240 + "    \t ," + Resources.l_241 + "    \t ," + Resources.l_440 + "    \t ," + Resources.l_242 + "        \t ," + Resources.l_243 + "        \t ," + Resources.l_244 + "        \t ," + Resources.l_245);
                sb.AppendLine("******************************,******************************,******************************,******************************,******************************");

                sb.AppendLine("[" + Resources.l_472 + "]" + Resources.l_075);
                // Each alarm row needs at least eight entries. Entries 0, 1, 2, 4, 5 and 7 become
                // columns, entry 6 is skipped and entry 3 is a timestamp. A null or shorter row
                // produces an empty line, and a null or empty array prints N/A.
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > 0)
                {
                    foreach (string[] tempAlarmInfo in _Report.TempAlarmInfo)
                    {
                        string tempAlarmInfoText = "";
                        if (tempAlarmInfo != null && tempAlarmInfo.Length >= 8)
                        {
                            tempAlarmInfoText += tempAlarmInfo[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            tempAlarmInfoText += tempAlarmInfo[1].ToString() + ",";
                            tempAlarmInfoText += tempAlarmInfo[2].ToString() + ",";

                            // Entry 3 must parse as a long, or the whole call fails and returns
                            // null. A value of 0 or below prints the all-zero placeholder instead
                            // of a date.
                            if (long.Parse(tempAlarmInfo[3]) > 0)
                            {
                                tempAlarmInfoText += _AppServer.GetDateTime(long.Parse(tempAlarmInfo[3])).ToString() + ",";
                            }
                            else
                            {
                                tempAlarmInfoText += "00/00/00 00:00:00,";
                            }
                            tempAlarmInfoText += tempAlarmInfo[4].ToString() + ",";
                            tempAlarmInfoText += tempAlarmInfo[5].ToString() + ",";
                            tempAlarmInfoText += tempAlarmInfo[7].ToString();
                        }

                        sb.AppendLine(tempAlarmInfoText);
                    }
                }
                else
                {
                    sb.AppendLine("N/A");
                }

                sb.AppendLine("");
                sb.AppendLine("[" + Resources.l_472 + "]" + Resources.l_076);

                // Humidity alarms follow the same row layout and rules as the first temperature
                // table.
                if (_Report.RhAlarmInfo != null && _Report.RhAlarmInfo.Length > 0)
                {
                    foreach (string[] rhAlarmInfo in _Report.RhAlarmInfo)
                    {
                        string rhAlarmInfoText = "";
                        if (rhAlarmInfo != null && rhAlarmInfo.Length >= 8)
                        {
                            rhAlarmInfoText += rhAlarmInfo[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            rhAlarmInfoText += rhAlarmInfo[1].ToString() + ",";
                            rhAlarmInfoText += rhAlarmInfo[2].ToString() + ",";

                            if (long.Parse(rhAlarmInfo[3]) > 0)
                            {
                                rhAlarmInfoText += _AppServer.GetDateTime(long.Parse(rhAlarmInfo[3])).ToString() + ",";
                            }
                            else
                            {
                                rhAlarmInfoText += "00/00/00 00:00:00,";
                            }
                            rhAlarmInfoText += rhAlarmInfo[4].ToString() + ",";
                            rhAlarmInfoText += rhAlarmInfo[5].ToString() + ",";
                            rhAlarmInfoText += rhAlarmInfo[7].ToString();
                        }
                        sb.AppendLine(rhAlarmInfoText);
                    }
                }
                else
                {
                    sb.AppendLine("N/A");
                }

                sb.AppendLine("");
                sb.AppendLine("[" + Resources.l_473 + "]" + Resources.l_075);
                // The same layout again, for the second temperature channel labelled l_473.
                if (_Report.Temp1AlarmInfo != null && _Report.Temp1AlarmInfo.Length > 0)
                {
                    foreach (string[] temp1AlarmInfo in _Report.Temp1AlarmInfo)
                    {
                        string temp1AlarmInfoText = "";
                        if (temp1AlarmInfo != null && temp1AlarmInfo.Length >= 8)
                        {
                            temp1AlarmInfoText += temp1AlarmInfo[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            temp1AlarmInfoText += temp1AlarmInfo[1].ToString() + ",";
                            temp1AlarmInfoText += temp1AlarmInfo[2].ToString() + ",";

                            if (long.Parse(temp1AlarmInfo[3]) > 0)
                            {
                                temp1AlarmInfoText += _AppServer.GetDateTime(long.Parse(temp1AlarmInfo[3])).ToString() + ",";
                            }
                            else
                            {
                                temp1AlarmInfoText += "00/00/00 00:00:00,";
                            }
                            temp1AlarmInfoText += temp1AlarmInfo[4].ToString() + ",";
                            temp1AlarmInfoText += temp1AlarmInfo[5].ToString() + ",";
                            temp1AlarmInfoText += temp1AlarmInfo[7].ToString();
                        }
                        sb.AppendLine(temp1AlarmInfoText);

                    }
                }
                else
                {
                    sb.AppendLine("N/A");
                }

                sb.AppendLine("");

                // Each reading becomes one row, with the formatted timestamp split at spaces into
                // a date column and a time column. A format with no space makes index 1 throw and
                // the call returns null. A format with more spaces keeps only its first two parts.
                if (Options.IsShowDataList)
                {
                    sb.AppendLine("");
                    sb.AppendLine(Resources.l_265 + "," + Resources.l_077 + ",[" + Resources.l_472 + "]" + Resources.l_075 + "(" + TemperatureUnit + "),[" + Resources.l_472 + "]" + Resources.l_076 + "(%),[" + Resources.l_473 + "]" + Resources.l_075 + "(" + TemperatureUnit + ")");
                    sb.AppendLine("******************************,******************************,******************************,******************************");
                    foreach (var row in _Report.Datas)
                    {
                        sb.AppendLine(_AppServer.GetDateTime(row.CreateTime).Split(' ')[0] + "," + _AppServer.GetDateTime(row.CreateTime).Split(' ')[1] + ", " + AppServer.GetStringTemperature(row.Temperature) + "," + AppServer.GetStringHumidity(row.Humidity) + "," + AppServer.GetStringTemperature(row.Temperature1));
                    }
                    sb.AppendLine("");
                }

                // GetUserList runs first so that GetUser, called up to four times per row below,
                // searches the cached list. If loading failed, every GetUser call queries the
                // database for that one user instead.
                if (_AppServer.AppSetting.FDA)
                {
                    GetUserList();

                    sb.AppendLine("");
                    sb.AppendLine(Resources.l_290);
                    sb.AppendLine("******************************");
                    sb.AppendLine(Resources.l_089 + "," + Resources.l_291 + "," + Resources.l_292 + "," + Resources.l_293 + "," + Resources.l_294);
                    sb.AppendLine("******************************,******************************,******************************,******************************,******************************");
                    int total;
                    // Only the first page of up to 1000 endorsements is read, and total is filled
                    // but not used. Rows are numbered from 1. A user ID that is not found leaves
                    // the user name and full name columns empty.
                    List<ReportEndorsement> reportEndorsements = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out total);
                    if (reportEndorsements != null && reportEndorsements.Count > 0)
                    {
                        for (int i = 0; i < reportEndorsements.Count; i++)
                        {
                            ReportEndorsement endorsement = reportEndorsements[i];
                            sb.AppendLine((i + 1)
                                + "," + (GetUser(endorsement.UserID) != null ? GetUser(endorsement.UserID).UserName : "")
                                + "," + (GetUser(endorsement.UserID) != null ? GetUser(endorsement.UserID).FullName : "")
                                + "," + endorsement.EndorsementName
                                + "," + _AppServer.GetDateTime(endorsement.CreateTime));
                        }
                    }
                    else
                    {
                        sb.AppendLine("N/A");
                    }


                    sb.AppendLine("");
                    sb.AppendLine("");
                    sb.AppendLine(Resources.l_286);
                    sb.AppendLine("******************************");
                    sb.AppendLine(Resources.l_077 + "," + Resources.l_302 + "," + Resources.l_299 + "," + Resources.l_303);
                    sb.AppendLine("******************************,******************************,******************************,******************************");

                    // System logs are read with a condition built from the report's ID, and only
                    // the first page of up to 1000 rows is used.
                    List<SystemLog> systemLogs = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + _Report.ID, out total);
                    if (systemLogs != null && systemLogs.Count > 0)
                    {
                        for (int i = 0; i < systemLogs.Count; i++)
                        {
                            SystemLog systemLog = systemLogs[i];
                            // The operation name comes from the resource named l_424_ followed by
                            // the numeric Operate value, so an Operate of 3 reads l_424_3. A
                            // missing resource yields null, leaving the column empty.
                            sb.AppendLine(_AppServer.GetDateTime(systemLog.CreateTime)
                                + "," + (GetUser(systemLog.UserID) != null ? GetUser(systemLog.UserID).UserName : "")
                                + "," + Resources.ResourceManager.GetObject("l_424_" + (int)systemLog.Operate)?.ToString()
                                + "," + systemLog.Details);
                        }
                    }
                    else
                    {
                        sb.AppendLine("N/A");
                    }

                    sb.AppendLine("");
                }

                byte[] buffer = null;
                // The text is encoded by UI language: GB2312 for zh-CN, Shift-JIS for ja and UTF-8
                // for all others. Encoding.GetBytes writes no byte-order mark. Characters the
                // legacy code pages cannot hold are replaced by the encoder's fallback character.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    buffer = System.Text.Encoding.GetEncoding("gb2312").GetBytes(sb.ToString());
                }
                else if (AppServer.AppLanguage == "ja")
                {
                    buffer = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(sb.ToString());
                }
                else
                {
                    buffer = System.Text.Encoding.UTF8.GetBytes(sb.ToString());
                }
                // FileMode.Create creates the file or truncates an existing one. If the OutPut
                // directory does not exist, the FileStream constructor throws and the call returns
                // null.
                using (var fs = new FileStream(outFile, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }
                outFilePath = outFile;
                return outFile;
            }
            catch (Exception ex)
            {
                // The log holds the stack trace and message. It is the only record of why a call
                // returned null.
                LogHelper.WriteLog(LogFile.Error, "CsvUtil GenerateCSV => " + ex.StackTrace + ex.Message);
            }
            return null;
        }



        /// <summary>
        /// Loads the user cache once per instance and returns it on later calls without querying
        /// again. A failing query is swallowed and null is returned, leaving _Users null so that
        /// the next call tries again.
        /// </summary>
        public List<User> GetUserList()
        {
            try
            {
                if (_Users == null)
                {
                    int total;
                    _Users = AppServer._FdaDbService.GetUsers(1, 1000, "", out total);
                }
                return _Users;
            }
            catch (Exception)
            {

            }
            return null;
        }

        /// <summary>
        /// With a loaded cache it searches only the cache, so a user outside the first 1000 returns
        /// null. Without a cache it asks the database for that ID on every call and does not store
        /// the result.
        /// </summary>
        public User GetUser(int userId)
        {
            if (_Users != null)
            {
                User user = _Users.Find(delegate (User a) { return a.ID == userId; });
                if (user != null)
                {
                    return user;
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
    }
}
