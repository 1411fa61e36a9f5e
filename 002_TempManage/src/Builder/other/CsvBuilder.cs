/*
 * Builds a human-readable recording report for one logger, with device settings, summary
 * statistics, marks and alarm tables, plus an optional reading list and optional signature and
 * audit-log sections, and writes it as a .csv or .txt file under the application's OutPut folder.
 * GenerateCSV keeps the server and report in fields, builds the whole text in one StringBuilder,
 * encodes it according to the application language, writes it, and returns the path, or null after
 * logging any exception. GetUserList caches users in _Users, and GetUser reads that cache when it
 * exists. That is why the signature section loads the cache before resolving user IDs row by row.
 */
using System;
using System.Text;
using System.IO;
using TempManage.Model;
using TempManage.Properties;
using TempManage.Utils;
using Newtonsoft.Json;
using TempManage.Database;
using System.Collections.Generic;

namespace TempManage.Builder.other
{
    /// <summary>
    /// One instance can export several reports; each GenerateCSV call overwrites _AppServer,
    /// _Report, TemperatureUnit and outFilePath, while _Users stays cached across calls.
    /// </summary>
    public class CsvBuilder
    {
        /// <summary>
        /// Only IsShowDataList is read here; it decides whether every stored reading is written
        /// out.
        /// </summary>
        public BuilderOptions Options;
        public AppServer _AppServer;
        public Report _Report;

        /// <summary>
        /// Rejects a null options object up front, because GenerateCSV reads Options without
        /// checking it.
        /// </summary>
        public CsvBuilder(BuilderOptions options)
        {
            if (options == null)
                throw new Exception("BuilderOptions is not null");
            Options = options;
        }

        /// <summary>
        /// Holds the path of the last file written successfully; a failed export leaves the
        /// previous value untouched.
        /// </summary>
        public string outFilePath;
        /// <summary>
        /// Per-export unit label shown in the reading-list header; GenerateCSV replaces this
        /// default from the report's unit setting.
        /// </summary>
        public string TemperatureUnit = "°C";

        /// <summary>
        /// Lazily filled user cache. Once non-null it is never reloaded by this class, so users
        /// added later are not seen by the same instance.
        /// </summary>
        public List<User> _Users;

        /// <summary>
        /// isTxt changes only the file extension; the content is identical for both. Returns null,
        /// not an exception, when anything fails.
        /// </summary>
        public string GenerateCSV(AppServer appServer, Report report, bool isTxt)
        {
            try
            {
                if (appServer == null)
                    throw new Exception("appServer is null");
                if (report == null)
                    throw new Exception("report is null");
                _AppServer = appServer;
                _Report = report;
                // The symbol characters for degrees Celsius and Fahrenheit are reduced to plain
                // "C"/"F". The same replacement is applied to every temperature string below, so
                // the output keeps a single form of the unit.
                TemperatureUnit = AppServer.GetTemperatureUnit(_Report.TemperatureUnit);
                TemperatureUnit = TemperatureUnit.Replace("℃", "C").Replace("℉", "F");

                // A GUID in "N" format (32 hex digits, no hyphens) keeps repeated exports of the
                // same device and serial from overwriting each other, since the file is opened
                // with FileMode.Create.
                var fileName = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                // The path is built by plain concatenation, so AppDataPath must already end with a
                // separator. The OutPut folder is not created here; if it is missing, the write
                // throws and the method returns null.
                var filePath = AppServer.AppDataPath + @"OutPut\" + fileName + ".csv";
                if (isTxt)
                {
                    filePath = AppServer.AppDataPath + @"OutPut\" + fileName + ".txt";
                }


                var sb = new StringBuilder();
                sb.AppendLine(Resources.l_011);
                sb.AppendLine("******************************");
                if (AppServer.IsNeutralVersion)
                {
                    //中性版
                    sb.AppendLine(Resources.l_232 + ":" + "\t   " + _Report.GetDeviceTypeName());
                }
                else
                {
                    sb.AppendLine(Resources.l_232 + ":" + "\t   " + _Report.GetDeviceTypeName());
                }

                // Shows the firmware number with a dot after its first digit, for example 123
                // becomes "1.23" and a one-digit 5 becomes "5.".
                if (AppServer.AppLanguage == "en-US")
                    sb.AppendLine("Firmware Ver:" + "   " + _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));
                else
                    sb.AppendLine(Resources.l_013 + ":" + "   " + _Report.FirmwareVersion.ToString().Substring(0, 1) + "." + _Report.FirmwareVersion.ToString().Substring(1));

                if (AppServer.AppLanguage == "en-US")
                    sb.AppendLine("ID:" + "   " + _Report.DeviceID);
                else
                    sb.AppendLine(Resources.l_012 + ":" + "   " + _Report.DeviceID);

                // StartDelay is in seconds but printed in minutes, so 90 prints "1.5 min".
                // LogInterval stays in seconds, so 60 prints "60 sec".
                sb.AppendLine(Resources.l_027 + ":" + "   " + TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes + " min");
                sb.AppendLine(Resources.l_028 + ":" + "   " + TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " sec");

                sb.AppendLine(Resources.l_031 + ":" + "      " + _Report.Description);


                sb.AppendLine(Resources.l_233 + ":");
                // Formats the template with the machine's local UTC offset (for example "+08:00")
                // and the configured date-time pattern, so readers know how to read the timestamps
                // below.
                sb.AppendLine(string.Format(Resources.l_223, DateTime.Now.ToString("zzzz"), _AppServer.GetDateTimeFormat()));
                sb.AppendLine("");

                sb.AppendLine(Resources.l_234);
                sb.AppendLine("******************************");
                sb.AppendLine(Resources.l_235 + ": " + "\t" + _AppServer.GetDateTime(_Report.BeginTime));
                sb.AppendLine(Resources.l_236 + ":" + "      " + _AppServer.GetDateTime(_Report.EndTime));
                sb.AppendLine(Resources.l_237 + ":" + "      " + _Report.DataCount);
                // TotalTime is treated as milliseconds before being formatted as a duration.
                sb.AppendLine(Resources.l_238 + ":" + "      " + _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(_Report.TotalTime)));


                //启动触发
                string startType = Resources.l_151;
                // Start modes 1, 2 and 3 have their own labels; every other value, including 0,
                // keeps the default label.
                if (_Report.StartMode == 1)
                {
                    startType = Resources.l_152;
                }
                else if (_Report.StartMode == 2)
                {
                    startType = Resources.l_433;
                }
                else if (_Report.StartMode == 3)
                {
                    startType = Resources.l_471;
                }

                sb.AppendLine(Resources.l_029 + ":" + "      " + startType);

                //停止触发
                string stopType = Resources.l_153;
                // Only stop modes 1, 2, 4, 5, 6, 7, 10 and 11 are mapped; any other value, such as
                // 3, 8 or 9, prints the default label.
                if (_Report.StopMode == 1)
                {
                    stopType = Resources.l_154;
                }
                else if (_Report.StopMode == 2)
                {
                    stopType = Resources.l_155;
                }
                else if (_Report.StopMode == 4)
                {
                    stopType = Resources.l_156;
                }
                else if (_Report.StopMode == 5)
                {
                    stopType = Resources.l_434;
                }
                else if (_Report.StopMode == 6)
                {
                    stopType = Resources.l_457;
                }
                else if (_Report.StopMode == 7)
                {
                    stopType = Resources.l_458;
                }
                else if (_Report.StopMode == 10)
                {
                    stopType = Resources.l_435;
                }
                else if (_Report.StopMode == 11)
                {
                    stopType = Resources.l_459;
                }

                sb.AppendLine(Resources.l_030 + ":" + "      " + stopType);
                // The helper receives the device type and both sensor values so it can decide how
                // many readings to show; "/" is passed as the separator.
                sb.AppendLine(Resources.l_092 + ":" + "        " + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Max, _Report.T1_Max, _Report.TemperatureUnit, _Report.H_Max, "/").Replace("℃", "C").Replace("℉", "F"));
                sb.AppendLine(Resources.l_093 + ":" + "        " + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Min, _Report.T1_Min, _Report.TemperatureUnit, _Report.H_Min, "/").Replace("℃", "C").Replace("℉", "F"));
                sb.AppendLine(Resources.l_024 + ":" + "        " + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.T_Average, _Report.T1_Average, _Report.TemperatureUnit, _Report.H_Average, "/").Replace("℃", "C").Replace("℉", "F"));
                // MKT has no humidity counterpart, so NaN is passed in the humidity slot.
                sb.AppendLine(Resources.l_025 + ":" + AppServer.GetShowStringTemperatureHumidity(_Report.DType, _Report.MKT, _Report.MKT1, _Report.TemperatureUnit, double.NaN, "/").Replace("℃", "C").Replace("℉", "F"));


                sb.AppendLine("");
                sb.AppendLine(Resources.l_239);
                sb.AppendLine("******************************");

                // At most the first six marks are printed, numbered 1 to 6; further marks are
                // ignored. With no marks, "N/A" is followed by an extra blank line.
                var list = _Report.GetMarkList();
                if (list != null && list.Count > 0)
                {

                    sb.AppendLine("1." + _AppServer.GetDateTime(list[0].CreateTime) + " " + AppServer.GetShowStringTemperature(list[0].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(list[0].Humidity));
                    if (list.Count > 1)
                        sb.AppendLine("2." + _AppServer.GetDateTime(list[1].CreateTime) + " " + AppServer.GetShowStringTemperature(list[1].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(list[1].Humidity));
                    if (list.Count > 2)
                        sb.AppendLine("3." + _AppServer.GetDateTime(list[2].CreateTime) + " " + AppServer.GetShowStringTemperature(list[2].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(list[2].Humidity));
                    if (list.Count > 3)
                        sb.AppendLine("4." + _AppServer.GetDateTime(list[3].CreateTime) + " " + AppServer.GetShowStringTemperature(list[3].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(list[3].Humidity));
                    if (list.Count > 4)
                        sb.AppendLine("5." + _AppServer.GetDateTime(list[4].CreateTime) + " " + AppServer.GetShowStringTemperature(list[4].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(list[4].Humidity));
                    if (list.Count > 5)
                        sb.AppendLine("6." + _AppServer.GetDateTime(list[5].CreateTime) + " " + AppServer.GetShowStringTemperature(list[5].Temperature, _Report.TemperatureUnit).Replace("℃", "C").Replace("℉", "F") + " " + AppServer.GetShowStringHumidity(list[5].Humidity));
                }
                else
                {
                    sb.AppendLine("N/A");
                    sb.AppendLine("");
                }

                // Column header for the alarm tables: commas split the columns and the tabs and
                // spaces only pad them for a text viewer.
                sb.AppendLine(Resources.l_240 + "    " + "\t ," + Resources.l_241 + "    " + "\t ," + Resources.l_440 + "    " + "\t ," + Resources.l_242 + "        " + "\t ," + Resources.l_243 + "        " + "\t ," + Resources.l_244 + "        " + "\t ," + Resources.l_245);
                sb.AppendLine("******************************,******************************,******************************,******************************,******************************");
                // Each alarm row is a string array that needs at least eight entries. Indexes 0-5
                // and 7 are written and index 6 is skipped. A null or short row still produces an
                // empty line, keeping one output line per entry.
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > 0)
                {
                    foreach (string[] arr in _Report.TempAlarmInfo)
                    {
                        var strs = "";
                        if (arr != null && arr.Length >= 8)
                        {
                            strs += arr[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            // TempU02 and TempU05 rows leave columns 1 and 2 empty, but still
                            // write the commas so later columns stay aligned.
                            if (_Report.DType == DeviceType.TempU02 || _Report.DType == DeviceType.TempU05)
                            {
                                strs += "" + ",";
                                strs += "" + ",";
                            }
                            else
                            {
                                strs += arr[1].ToString() + ",";
                                strs += arr[2].ToString() + ",";
                            }
                            // arr[3] is a timestamp text; zero or negative prints a placeholder
                            // date. Non-numeric text makes long.Parse throw, which aborts the
                            // whole export and returns null.
                            if (long.Parse(arr[3]) > 0)
                                strs += _AppServer.GetDateTime(long.Parse(arr[3])).ToString() + ",";
                            else
                                strs += "00/00/00 00:00:00" + ",";
                            strs += arr[4].ToString() + ",";
                            strs += arr[5].ToString() + ",";
                            strs += arr[7].ToString();
                        }
                        sb.AppendLine(strs);
                    }
                }
                else
                    sb.AppendLine("N/A");

                sb.AppendLine("");


                // Humidity alarms use the same column layout as the temperature table above,
                // except that no device-type check blanks any columns. They share that table's
                // header, separated only by a blank line.
                if (_Report.RhAlarmInfo != null && _Report.RhAlarmInfo.Length > 0)
                {
                    foreach (string[] arr in _Report.RhAlarmInfo)
                    {
                        var strs = "";
                        if (arr != null && arr.Length >= 8)
                        {
                            strs += arr[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            strs += arr[1].ToString() + ",";
                            strs += arr[2].ToString() + ",";
                            if (long.Parse(arr[3]) > 0)
                                strs += _AppServer.GetDateTime(long.Parse(arr[3])).ToString() + ",";
                            else
                                strs += "00/00/00 00:00:00" + ",";
                            strs += arr[4].ToString() + ",";
                            strs += arr[5].ToString() + ",";
                            strs += arr[7].ToString();
                        }
                        sb.AppendLine(strs);
                    }
                }
                else
                    sb.AppendLine("N/A");

                sb.AppendLine("");

                // Each reading's formatted date-time is split at spaces into a date column and a
                // time column. A format without a space would make index 1 throw and fail the
                // export.
                if (Options.IsShowDataList)
                {
                    sb.AppendLine("");
                    sb.AppendLine(Resources.l_265 + "," + Resources.l_077 + "," + Resources.l_075 + "(" + TemperatureUnit + ")," + Resources.l_076 + "(%RH)");
                    sb.AppendLine("******************************,******************************,******************************,******************************");
                    foreach (var item in _Report.Datas)
                    {
                        sb.AppendLine(_AppServer.GetDateTime(item.CreateTime).Split(' ')[0] + "," + _AppServer.GetDateTime(item.CreateTime).Split(' ')[1] + ", " + AppServer.GetStringTemperature(item.Temperature) + "," + AppServer.GetStringHumidity(item.Humidity));
                    }
                    sb.AppendLine("");
                }
                // The user list is loaded before the loops so each GetUser call searches memory.
                // If loading fails, GetUser falls back to a database query, issued several times
                // per row.
                if (_AppServer.AppSetting.FDA)
                {
                    //输出电子签名
                    GetUserList();

                    sb.AppendLine("");
                    sb.AppendLine(Resources.l_290);
                    sb.AppendLine("******************************");
                    sb.AppendLine(Resources.l_089 + "," + Resources.l_291 + "," + Resources.l_292 + "," + Resources.l_293 + "," + Resources.l_294);
                    sb.AppendLine("******************************,******************************,******************************,******************************,******************************");

                    int total = 0;
                    // Requests page 1 with size 1000, so only the first 1000 endorsements are
                    // listed; the total count is not used.
                    var list1 = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out total);
                    if (list1 != null && list1.Count > 0)
                    {
                        for (int i = 0; i < list1.Count; i++)
                        {
                            var log = list1[i];
                            sb.AppendLine(
                                (i + 1) + ","
                                + (GetUser(log.UserID) != null ? GetUser(log.UserID).UserName : "") + ","
                                + (GetUser(log.UserID) != null ? GetUser(log.UserID).FullName : "") + ","
                                + log.EndorsementName + ","
                                + _AppServer.GetDateTime(log.CreateTime)
                                );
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

                    // Reads system logs from timestamp 0 up to now, filtered by this report's ID,
                    // again limited to the first 1000.
                    List<SystemLog> list2 = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + _Report.ID, out total);
                    if (list2 != null && list2.Count > 0)
                    {
                        for (int i = 0; i < list2.Count; i++)
                        {
                            var log = list2[i];
                            sb.AppendLine(
                                _AppServer.GetDateTime(log.CreateTime) + ","
                                + (GetUser(log.UserID) != null ? GetUser(log.UserID).UserName : "") + ","
                                + Resources.ResourceManager.GetObject("l_424_" + (int)log.Operate)?.ToString() + ","
                                + log.Details
                                );
                        }
                    }
                    else
                    {
                        sb.AppendLine("N/A");
                    }
                    sb.AppendLine("");
                }


                byte[] data = null;
                // Chinese uses GB2312 and Japanese Shift-JIS so spreadsheet tools on those systems
                // read the text. Every other language gets UTF-8 bytes; GetBytes adds no
                // byte-order mark.
                if (AppServer.AppLanguage == "zh-CN")
                    data = Encoding.GetEncoding("gb2312").GetBytes(sb.ToString());
                else if (AppServer.AppLanguage == "ja")
                    data = Encoding.GetEncoding("shift_jis").GetBytes(sb.ToString());
                else
                    data = Encoding.UTF8.GetBytes(sb.ToString());

                // FileMode.Create creates the file or truncates an existing one.
                using (FileStream fs = new FileStream(filePath, FileMode.Create))
                {
                    fs.Write(data, 0, data.Length);
                }
                // Set only after the bytes are written, so a non-null outFilePath always names a
                // completed file.
                outFilePath = filePath;
                return filePath;
            }
            catch (Exception ex)
            {
                // Every failure in the export ends here; callers must treat a null return as "no
                // file".
                LogHelper.WriteLog(LogFile.Error, "CsvUtil GenerateCSV => " + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads at most the first 1000 users, only once. An exception is swallowed and leaves
        /// _Users null, so a later call tries again.
        /// </summary>
        public List<User> GetUserList()
        {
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

        /// <summary>
        /// With a loaded cache, only the cache is searched; a user outside the first 1000 returns
        /// null without a database query. Without a cache, each call queries the database for that
        /// single ID.
        /// </summary>
        public User GetUser(int userId)
        {
            if (_Users != null)
            {
                User userTmp = _Users.Find(a => { return a.ID == userId; });
                if (userTmp != null)
                {
                    return userTmp;
                }
            }
            else
            {
                User userTmp = AppServer._FdaDbService.GetUser(userId);
                if (userTmp != null)
                {
                    return userTmp;
                }
            }
            return null;
        }

    }
}
