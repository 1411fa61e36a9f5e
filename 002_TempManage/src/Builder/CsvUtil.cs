/*
 * Builds a text export of one device report and writes it to a uniquely named .csv or .txt file
 * under the application data OutPut folder. GenerateCSV stores the server and report in instance
 * fields and appends sections to a StringBuilder in a fixed order: device settings, summary
 * statistics, up to six marks, temperature and humidity alarm rows, an optional reading table and,
 * when the FDA setting is on, endorsement and audit log tables. It then encodes the text by
 * application language and writes it in one go. GetUserList loads and caches users on the
 * instance, and GetUser reads that cache, so the FDA section calls GetUserList before any GetUser
 * lookup. Any exception during generation is logged and becomes a null return.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Builder
{
    /// <summary>
    /// State lives in public fields. Each GenerateCSV call overwrites _AppServer, _Report and
    /// TemperatureUnit, while _Users survives across calls on the same instance.
    /// </summary>
    public class CsvUtil
    {
        /// <summary>
        /// Set once by the constructor and read during generation only for IsShowDataList.
        /// </summary>
        public BuilderOptions Options;
        public AppServer _AppServer;
        public Report _Report;
        /// <summary>
        /// Set to the written path only after the file write succeeds, so a failed call leaves the
        /// previous value in place.
        /// </summary>
        public string outFilePath;
        /// <summary>
        /// The default "°C" is replaced on every GenerateCSV call by the report's own unit, with
        /// the ℃ and ℉ signs turned into C and F.
        /// </summary>
        public string TemperatureUnit= "°C";
        /// <summary>
        /// User cache filled by GetUserList and null until then. It is never cleared, so later
        /// exports on this instance reuse the first loaded list.
        /// </summary>
        public List<User> _Users;

        public CsvUtil(BuilderOptions options)
        {

            // A null options argument throws here, before any field is assigned.
            if (options == null)
            {
                throw new Exception("BuilderOptions is not null");
            }
            Options = options;
        }

        /// <summary>
        /// Returns the full path of the written file, or null when a check, parse, lookup or write
        /// throws. isTxt changes only the extension; the content is identical.
        /// </summary>
        public string GenerateCSV(AppServer appServer, Report report, bool isTxt)
        {
            try
            {
                // These checks throw inside the try, so null arguments also end in the catch and a
                // null return instead of reaching the caller.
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

                TemperatureUnit = _Report.GetTemperatureUnit();
                // Folds the single-character degree signs into plain letters, so every unit
                // appended after this point uses C or F.
                TemperatureUnit = TemperatureUnit.Replace("℃","C").Replace("℉", "F");

                // Device ID, serial ID and a GUID in "N" format (32 hex digits, no dashes) make
                // each call's file name unique, so FileMode.Create below does not replace an
                // earlier export.
                var fname = _Report.DeviceID + "-" + _Report.SerialID + "-" + Guid.NewGuid().ToString("N");
                // AppDataPath is concatenated directly, so it has to end with a separator. If the
                // OutPut folder does not exist, the FileStream constructor throws and the method
                // returns null.
                string path = AppServer.AppDataPath + "OutPut\\" + fname + ".csv";
                if (isTxt)
                {
                    path = AppServer.AppDataPath + "OutPut\\" + fname + ".txt";
                }


                //写新文件
                var csv = new StringBuilder();
                csv.AppendLine(Properties.Resources.l_011);
                csv.AppendLine("******************************");
                if (AppServer.IsNeutralVersion)
                {
                    csv.AppendLine(Properties.Resources.l_232 + ":\t   " + this._Report.GetDeviceTypeName());
                }
                else
                {
                    csv.AppendLine(Properties.Resources.l_232 + ":\t   " + this._Report.GetDeviceTypeName());
                }
                if (AppServer.AppLanguage == "en-US")
                {
                    // The integer version is split after its first digit: 123 becomes "1.23" and a
                    // one-digit 5 becomes "5.". English builds use a fixed label instead of
                    // resource l_013.
                    csv.AppendLine("Firmware Ver:   " + this._Report.FirmwareVersion.ToString().Substring(0,1)+"."+ this._Report.FirmwareVersion.ToString().Substring(1));
                }else
                {
                    csv.AppendLine(Properties.Resources.l_013+":   " + this._Report.FirmwareVersion.ToString().Substring(0, 1) + "." + this._Report.FirmwareVersion.ToString().Substring(1));
                }
                if(AppServer.AppLanguage == "en-US")
                {
                    csv.AppendLine("ID:   " + this._Report.DeviceID);
                }else
                    csv.AppendLine(Properties.Resources.l_012 + ":   " + this._Report.DeviceID);
                // StartDelay is in seconds and is shown as minutes, so 90 gives "1.5 min".
                // LogInterval is also in seconds and passes through TimeSpan unchanged, so 60
                // gives "60 sec".
                csv.AppendLine(Properties.Resources.l_027 + ":   " + TimeSpan.FromSeconds(_Report.StartDelay).TotalMinutes +" min");
                csv.AppendLine(Properties.Resources.l_028 + ":   " + TimeSpan.FromSeconds(_Report.LogInterval).TotalSeconds + " sec");
                csv.AppendLine(Properties.Resources.l_031 + ":      " + this._Report.Description);
                csv.AppendLine(Properties.Resources.l_233 + ":");
                // l_223 is used as a format string that receives the local UTC offset, formatted
                // with "zzzz", and the server's date-time format.
                csv.AppendLine(string.Format(Properties.Resources.l_223, DateTime.Now.ToString("zzzz"), this._AppServer.GetDateTimeFormat()));

                csv.AppendLine("");
                csv.AppendLine(Properties.Resources.l_234);
                csv.AppendLine("******************************");
                csv.AppendLine(Properties.Resources.l_235 + ": \t" + _AppServer.GetDateTime(this._Report.BeginTime));
                csv.AppendLine(Properties.Resources.l_236 + ":      " + _AppServer.GetDateTime(this._Report.EndTime));
                csv.AppendLine(Properties.Resources.l_237 + ":      " + this._Report.DataCount.ToString());
                // TotalTime is in milliseconds and is turned into a TimeSpan before the server
                // formats it.
                csv.AppendLine(Properties.Resources.l_238 + ":      " + _AppServer.GetTimeSpan(TimeSpan.FromMilliseconds(this._Report.TotalTime)).ToString());

                //StartMode
                string startMode = Properties.Resources.l_151;
                // StartMode codes 1, 2 and 3 get their own labels; any other code keeps the l_151
                // default.
                if (((int)this._Report.StartMode) == 1)
                {
                    startMode = Properties.Resources.l_152;
                }
                else if (((int)this._Report.StartMode) == 2)
                {
                    startMode = Properties.Resources.l_433;
                }
                else if (((int)this._Report.StartMode) == 3)
                {
                    startMode = Properties.Resources.l_471;
                }
                csv.AppendLine(Properties.Resources.l_029 + ":      " + startMode);
                //Stop Mode
                string stopMode = Properties.Resources.l_153;
                // Only StopMode codes 1, 2, 4, 5, 6, 7, 10 and 11 get their own labels. Every
                // other code, including 3, 8 and 9, keeps the l_153 default.
                if (((int)this._Report.StopMode) == 1)
                {
                    stopMode = Properties.Resources.l_154;
                }
                else if (((int)this._Report.StopMode) == 2)
                {
                    stopMode = Properties.Resources.l_155;
                }
                else if (((int)this._Report.StopMode) == 4)
                {
                    stopMode = Properties.Resources.l_156;
                }
                else if (((int)this._Report.StopMode) == 5)
                {
                    stopMode = Properties.Resources.l_434;
                }
                else if (((int)this._Report.StopMode) == 6)
                {
                    stopMode = Properties.Resources.l_457;
                }
                else if (((int)this._Report.StopMode) == 7)
                {
                    stopMode = Properties.Resources.l_458;
                }
                else if (((int)this._Report.StopMode) == 10)
                {
                    stopMode = Properties.Resources.l_435;
                }
                else if (((int)this._Report.StopMode) == 11)
                {
                    stopMode = Properties.Resources.l_459;
                }
                csv.AppendLine(Properties.Resources.l_030 + ":      " + stopMode);


                //********Max/Min/Average
                csv.AppendLine( Properties.Resources.l_092 + ":        " + _Report.GetStringTemperature(_Report.T_Max) + TemperatureUnit + "/" + _Report.GetStringHumidity(_Report.H_Max) + "%RH");
                // Each of these rows pairs a formatted temperature and the report unit with a
                // formatted humidity and "%RH", separated by a slash. The MKT row below carries
                // temperature only.
                csv.AppendLine(Properties.Resources.l_093 + ":        " + _Report.GetStringTemperature(_Report.T_Min) + TemperatureUnit + "/" + _Report.GetStringHumidity(_Report.H_Min) + "%RH");
                csv.AppendLine(Properties.Resources.l_024 + ":        " + _Report.GetStringTemperature(_Report.T_Average) + TemperatureUnit + "/" + _Report.GetStringHumidity(_Report.H_Average) + "%RH");
                csv.AppendLine(Properties.Resources.l_025 + ":" + _Report.GetStringTemperature(_Report.MKT) + TemperatureUnit);


                csv.AppendLine("");
                csv.AppendLine(Properties.Resources.l_239);
                csv.AppendLine("******************************");
                // Marks come from the report itself, and each one supplies a time, a temperature
                // and a humidity.
                List<TerminalData> terminalDatas = _Report.GetMarkList();
                // At most the first six marks are written, numbered 1 to 6, and any further marks
                // are dropped. A null or empty list writes N/A followed by a blank line.
                if (terminalDatas != null && terminalDatas.Count > 0)
                {
                    csv.AppendLine("1." + _AppServer.GetDateTime(terminalDatas[0].CreateTime) + " " + _Report.GetStringTemperature(terminalDatas[0].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(terminalDatas[0].Humidity) + "%RH");
                    if (terminalDatas.Count > 1)
                        csv.AppendLine("2." + _AppServer.GetDateTime(terminalDatas[1].CreateTime) + " " + _Report.GetStringTemperature(terminalDatas[1].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(terminalDatas[1].Humidity) + "%RH");
                    if (terminalDatas.Count > 2)
                        csv.AppendLine("3." + _AppServer.GetDateTime(terminalDatas[2].CreateTime) + " " + _Report.GetStringTemperature(terminalDatas[2].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(terminalDatas[2].Humidity) + "%RH");
                    if (terminalDatas.Count > 3)
                        csv.AppendLine("4." + _AppServer.GetDateTime(terminalDatas[3].CreateTime) + " " + _Report.GetStringTemperature(terminalDatas[3].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(terminalDatas[3].Humidity) + "%RH");
                    if (terminalDatas.Count > 4)
                        csv.AppendLine("5." + _AppServer.GetDateTime(terminalDatas[4].CreateTime) + " " + _Report.GetStringTemperature(terminalDatas[4].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(terminalDatas[4].Humidity) + "%RH");
                    if (terminalDatas.Count > 5)
                        csv.AppendLine("6." + _AppServer.GetDateTime(terminalDatas[5].CreateTime) + " " + _Report.GetStringTemperature(terminalDatas[5].Temperature) + TemperatureUnit + " " + _Report.GetStringHumidity(terminalDatas[5].Humidity) + "%RH");
                }
                else
                {
                    csv.AppendLine("N/A");
                    csv.AppendLine("");
                }

                //********AlarmInfo

                csv.AppendLine( Properties.Resources.l_240 + "    \t " + "," + Properties.Resources.l_241 + "    \t " + "," + Properties.Resources.l_440 + "    \t " + "," + Properties.Resources.l_242  + "        \t " 
                    + "," + Properties.Resources.l_243  + "        \t " + "," + Properties.Resources.l_244  + "        \t " + "," + Properties.Resources.l_245);
                csv.AppendLine("******************************"+","+ "******************************" + "," + "******************************" + "," + "******************************" + "," + "******************************");
                //temperature alarm:
                if (_Report.TempAlarmInfo != null && _Report.TempAlarmInfo.Length > 0)
                {
                    foreach (var alarmData in _Report.TempAlarmInfo)
                    {
                        string alarmInfo = "";
                        // Each alarm entry is a string array that needs at least eight items. A
                        // null or shorter entry still emits an empty line. Item 6 is never
                        // written, and item 0 gets the same ℃/℉ substitution as the header unit.
                        if (alarmData != null && alarmData.Length >= 8)
                        {
                            alarmInfo += alarmData[0].Replace("℃", "C").Replace("℉", "F") + ",";

                            // For TempU02 and TempU05, items 1 and 2 are replaced by empty
                            // columns, which keeps the later columns in the same positions.
                            if (_Report.DType == DeviceType.TempU02 || _Report.DType == DeviceType.TempU05)
                            {
                                alarmInfo += ",";
                                alarmInfo += ",";
                            }
                            else
                            {
                                alarmInfo += alarmData[1].ToString() + ",";
                                alarmInfo += alarmData[2].ToString() + ",";
                            }

                            // Item 3 holds a timestamp as text. long.Parse throws on non-numeric
                            // text, which ends the whole export with null. Zero or a negative
                            // value writes a fixed all-zero placeholder instead of a date.
                            if (long.Parse(alarmData[3]) > 0)
                            {
                                alarmInfo += _AppServer.GetDateTime(long.Parse(alarmData[3])).ToString() + ",";
                            }
                            else
                            {
                                alarmInfo += "00/00/00 00:00:00" + ",";
                            }
                            alarmInfo += alarmData[4].ToString() + ",";
                            alarmInfo += alarmData[5].ToString() + ",";
                            alarmInfo += alarmData[7].ToString();
                        }
                        csv.AppendLine(alarmInfo);
                    }
                }
                else
                {
                    // With no temperature alarms, a single N/A line takes the place of the rows; a
                    // blank line follows in both cases.
                    csv.AppendLine("N/A");
                }
                csv.AppendLine("");
                //humidity alarm:
                if (_Report.RhAlarmInfo != null && _Report.RhAlarmInfo.Length > 0)
                {
                    foreach (var alarmData in _Report.RhAlarmInfo)
                    {
                        string alarmInfo = "";
                        // Humidity alarms use the same column layout as temperature alarms but
                        // always write items 1 and 2, whatever the device type.
                        if (alarmData != null && alarmData.Length >= 8)
                        {
                            alarmInfo += alarmData[0].Replace("℃", "C").Replace("℉", "F") + ",";
                            alarmInfo += alarmData[1].ToString() + ",";
                            alarmInfo += alarmData[2].ToString() + ",";

                            if (long.Parse(alarmData[3]) > 0)
                            {
                                alarmInfo += _AppServer.GetDateTime(long.Parse(alarmData[3])).ToString() + ",";
                            }
                            else
                            {
                                alarmInfo += "00/00/00 00:00:00" + ",";
                            }
                            alarmInfo += alarmData[4].ToString() + ",";
                            alarmInfo += alarmData[5].ToString() + ",";
                            alarmInfo += alarmData[7].ToString();
                        }
                        csv.AppendLine(alarmInfo);
                    }
                }
                else
                {
                    csv.AppendLine("N/A");
                }
                csv.AppendLine("");
                //********Data List
                if (Options.IsShowDataList)
                {
                    // The reading table is written only when Options.IsShowDataList is set, with
                    // one row per entry in _Report.Datas in list order.
                    csv.AppendLine("");
                    //矩阵标题
                    csv.AppendLine(Properties.Resources.l_265 + "," + Properties.Resources.l_077 + "," + Properties.Resources.l_075 +"(" + TemperatureUnit + ")" + "," + Properties.Resources.l_076 + "(%RH)");
                    csv.AppendLine("******************************" + "," + "******************************" + "," + "******************************" + "," + "******************************");

                    //矩阵数据
                    for (int k = 0; k < _Report.Datas.Count; k++)
                    {
                        // The server's formatted date-time is split on spaces. The first part
                        // fills the date column and the second the time column; any further part
                        // is not written.
                        csv.AppendLine(_AppServer.GetDateTime(_Report.Datas[k].CreateTime).Split(' ')[0] + "," + _AppServer.GetDateTime(_Report.Datas[k].CreateTime).Split(' ')[1] + ", " + _Report.GetStringTemperature(_Report.Datas[k].Temperature) + "," + _Report.GetStringHumidity(_Report.Datas[k].Humidity));
                    }

                    csv.AppendLine("");


                }

                #region 添加读取设备后的用户签名
                // The endorsement and audit sections appear only with the FDA setting on.
                // GetUserList runs first so that the GetUser calls below read the cached list
                // instead of querying for each user.
                if (_AppServer.AppSetting.FDA)
                {
                    GetUserList();
                    csv.AppendLine("");
                    csv.AppendLine(Properties.Resources.l_290);
                    csv.AppendLine("******************************");
                    csv.AppendLine(Properties.Resources.l_089 + "," + Properties.Resources.l_291 + "," + Properties.Resources.l_292 + "," + Properties.Resources.l_293 + "," + Properties.Resources.l_294);
                    csv.AppendLine("******************************" + "," + "******************************" + "," + "******************************" + "," + "******************************" + "," + "******************************");

                    var totalCount = 0;
                    // Endorsements are requested for this report's ID. totalCount receives an
                    // output value that is not read afterwards.
                    var list = AppServer._FdaDbService.GetReportEndorsements(1, 1000, _Report.ID, "", out totalCount);
                    if (list != null && list.Count > 0)
                    {
                        for (int i = 0; i < list.Count; i++)
                        {
                            var endorsement = list[i];
                            // Rows are numbered from 1. A user ID not found by GetUser leaves the
                            // user name and full name columns empty.
                            csv.AppendLine((i + 1).ToString() + ","
                                + (GetUser(endorsement.UserID) != null ? GetUser(endorsement.UserID).UserName : "") + ","
                                + (GetUser(endorsement.UserID) != null ? GetUser(endorsement.UserID).FullName : "") + ","
                                + endorsement.EndorsementName + ","
                                + _AppServer.GetDateTime(endorsement.CreateTime)
                                );
                        }
                    }
                    else
                    {
                        csv.AppendLine("N/A");
                    }
                    csv.AppendLine("");
                    #endregion

                    #region FDA审计记录
                    csv.AppendLine("");
                    csv.AppendLine(Properties.Resources.l_286);
                    csv.AppendLine("******************************");
                    csv.AppendLine(Properties.Resources.l_077 + "," + Properties.Resources.l_302 + "," + Properties.Resources.l_299 + "," + Properties.Resources.l_303);
                    csv.AppendLine("******************************" + "," + "******************************" + "," + "******************************" + "," + "******************************" );

                    // Audit logs are requested with 0, the current timestamp from DateTimeUtil and
                    // a filter text built from the report ID. totalCount is reused for the output
                    // value.
                    var list1 = AppServer._FdaDbService.GetSystemLogs(1, 1000, 0, DateTimeUtil.GetTimestamp(DateTime.Now), " ReportID = " + _Report.ID, out totalCount);

                    if (list1 != null && list1.Count > 0)
                    {
                        for (int i = 0; i < list1.Count; i++)
                        {
                            var logInfo = list1[i];
                            // The operation label is the resource named "l_424_" plus the numeric
                            // Operate code. When no such resource exists, ?. yields null and the
                            // column stays empty.
                            csv.AppendLine(_AppServer.GetDateTime(logInfo.CreateTime) +","
                                + (GetUser(logInfo.UserID) != null ? GetUser(logInfo.UserID).UserName : "") + ","
                                + Properties.Resources.ResourceManager.GetObject("l_424_" + (int)logInfo.Operate)?.ToString() + ","
                                + logInfo.Details);
                        }
                    }
                    else
                    {
                        csv.AppendLine("N/A");
                    }

                    csv.AppendLine("");
                }

                #endregion
                byte[] buffer = null;
                // zh-CN output is encoded as GB2312 and ja output as Shift-JIS. Every other
                // language gets UTF-8 from GetBytes, which adds no byte-order mark.
                if (AppServer.AppLanguage == "zh-CN")
                {
                    buffer = System.Text.Encoding.GetEncoding("gb2312").GetBytes(csv.ToString());
                }
                else if (AppServer.AppLanguage == "ja")
                {
                    buffer = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(csv.ToString());
                }
                else
                {
                    buffer = System.Text.Encoding.UTF8.GetBytes(csv.ToString());
                }
                // FileMode.Create creates the file or truncates an existing one. The whole buffer
                // is written in one call, and the using block closes the stream.
                using (FileStream fs = new FileStream(path, FileMode.Create))
                {
                    fs.Write(buffer, 0, buffer.Length);
                }

                outFilePath = path;

                return path;

            }
            catch (Exception ex)
            {
                // The log entry records the stack trace followed by the message; the caller sees
                // only the null return.
                LogHelper.WriteLog(LogFile.Error, "CsvUtil GenerateCSV => "+ ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads users once per instance and returns the cached list afterwards. A failed load is
        /// swallowed and returns null, leaving _Users null so the next call tries again.
        /// </summary>
        public List<User> GetUserList()
        {
            try
            {
                if (_Users == null)
                {
                    var totalCount = 0;
                    _Users = AppServer._FdaDbService.GetUsers(1, 1000, "", out totalCount);
                }

                return _Users;
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// When a cached list exists, the user is looked up only there, and null is returned if the
        /// ID is absent, without a database query. Only when no list has been loaded does it query
        /// the single user directly.
        /// </summary>
        public User GetUser(int userId)
        {
            if (_Users != null)
            {
                var user = _Users.Find(a => a.ID == userId);
                if (user != null)
                {
                    return user;
                }
            }
            else
            {
                //备用，获取一个用户
                var user = AppServer._FdaDbService.GetUser(userId);
                if (user != null)
                {
                    return user;
                }
            }

            return null;
        }

    }

}
