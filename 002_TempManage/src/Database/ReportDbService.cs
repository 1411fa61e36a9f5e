/*
 * Stores and reads summary records of logged device recordings in a SQLite table, and ties each
 * record to a separate per-recording data table named "TerminalData_" + DeviceID + "-" + SerialID.
 * Call initialize first, because every other method assumes the summary table exists. Create fills
 * in the serial number when it is missing, builds the data table through TerminalDataDbService,
 * inserts the summary row and then writes the samples. Reads match on DeviceID and SerialID to
 * find the data table again, and deletes mark the row with IsDelete = 1 and drop that table. All
 * SQL is built by string concatenation, so text values go through EscapeSql and numbers are
 * formatted under the en-US culture.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Data.SQLite;
using TempManage.Utils;
using TempManage.Model;
using System.Threading;
using System.Globalization;

namespace TempManage.Database
{
    /// <summary>
    /// Data access for the report summary table. DatabaseName comes from DbServiceBase, and every
    /// query in this class runs against it.
    /// </summary>
    public class ReportDbService : DbServiceBase
    {
        /// <summary>
        /// The name of the summary table. It is used both to check whether the table exists and to
        /// name its CreateTime index.
        /// </summary>
        public string TableName { get; private set; } = "Report_V2_1";

        /// <summary>
        /// Makes a value usable inside a single-quoted SQL literal by doubling each quote, so a'b
        /// becomes a''b. A null value becomes an empty literal rather than throwing.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? "").Replace("'", "''");
        }

        /// <summary>
        /// Creates the summary table and its index when they are not already in the database. Any
        /// failure is logged and not rethrown, so the caller gets no signal that setup failed.
        /// </summary>
        public void initialize()
        {
            try
            {
                // The en-US culture is set on the calling thread here and is not reset when this
                // method returns.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                SQLiteHelper.CheckDatabase(DatabaseName);

                // Looks the table up by name in sqlite_master. A null DataSet or zero rows both
                // count as "table missing".
                DataSet dataSet_Check = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + TableName + "' order by name");
                if (dataSet_Check == null || dataSet_Check.Tables[0].Rows.Count == 0)
                {
                    // ID INTEGER PRIMARY KEY makes ID an alias of SQLite's rowid, so inserts that
                    // leave ID out get the next id automatically. Time values are stored as
                    // INTEGER, statistics as REAL, and the three alarm lists as JSON text.
                    // IsDelete is the soft-delete flag that every read filters on.
                    string sql_CreateTable = "CREATE TABLE "
                                          + TableName + " ("
                                          + "ID INTEGER PRIMARY KEY UNIQUE,"
                                          + "DeviceID TEXT,"
                                          + "SerialID TEXT,"
                                          + "DeviceType INT,"
                                          + "FirmwareVersion INT,"
                                          + "TemperatureUnit INT,"
                                          + "StartDelay INTEGER,"
                                          + "LogInterval INTEGER,"
                                          + "Description TEXT,"
                                          + "BeginTime INTEGER,"
                                          + "EndTime INTEGER,"
                                          + "DataCount INT,"
                                          + "TotalTime INTEGER,"
                                          + "StartMode INT,"
                                          + "StopMode INT,"
                                          + "T_Max REAL,"
                                          + "T_Min REAL,"
                                          + "T_Average REAL,"
                                          + "H_Max REAL,"
                                          + "H_Min REAL,"
                                          + "H_Average REAL,"
                                          + "T1_Max REAL,"
                                          + "T1_Min REAL,"
                                          + "T1_Average REAL,"
                                          + "MKT REAL,"
                                          + "MKT1 REAL,"
                                          + "TemperatureAlarmJson TEXT,"
                                          + "HumidityAlarmJson TEXT,"
                                          + "Temperature1AlarmJson TEXT,"
                                          + "Status INT,"
                                          + "CreateTime INTEGER,"
                                          + "IsDelete INT"
                                          + ");";
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql_CreateTable);
                    // The index on CreateTime backs the "order by CreateTime" used by
                    // GetLastReport and GetReports. With the current table name the index is
                    // called idx_Report_V2_1.
                    string sql_CreateIndex = "CREATE INDEX idx_" + TableName + " ON " + TableName + " ( CreateTime ASC )";
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql_CreateIndex);
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "" + this.GetType().ToString() + " initialize ex:" + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Registers a new recording. It returns the name of its data table on success, or null
        /// when the input is rejected or any step throws.
        /// </summary>
        public string Create(Report report)
        {
            // A report without a DeviceID is rejected before anything is written, because DeviceID
            // is part of the data table name.
            if (report == null || string.IsNullOrEmpty(report.DeviceID))
                return null;

            string tableName = null;
            // The caller's culture is saved here and put back in the finally block, whether the
            // method returns normally or through the catch.
            CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
            try
            {
                // en-US makes the double and long ToString calls below write '.' as the decimal
                // mark. Under a culture that uses ',' a value like 1.5 would become 1,5 and split
                // into two SQL values.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                //获取产生新的SerialID流水部分
                string sql = "SELECT count(*) FROM [" + this.TableName + "] where DeviceID = '" + EscapeSql(report.DeviceID) + "';";
                // The count covers every row for this device, soft-deleted ones included. For
                // example, a device with four existing rows (one of them deleted) gets serial
                // 000005.
                int serialCount = TypeConvert.GetInt(SQLiteHelper.ExecuteScalar(DatabaseName, sql));
                // The generated serial is only used when the caller supplied none. It is padded to
                // six digits, so a count of 41 gives "000042". The value is written back into
                // report.SerialID.
                if (string.IsNullOrEmpty(report.SerialID))
                    report.SerialID = (serialCount + 1).ToString().PadLeft(6, '0');

                //创建数据表
                tableName = "TerminalData_" + report.DeviceID + "-" + report.SerialID;
                // The data table gets its name from the same pattern that GetReport and DelReport
                // rebuild later. For DeviceID D1 and serial 000005 the name is
                // TerminalData_D1-000005. The table is created before the summary row is inserted.
                var terminalDataDbService = new TerminalDataDbService(tableName);
                terminalDataDbService.Create();

                // The summary insert uses its own connection and transaction. The samples are
                // written afterwards by TerminalDataDbService and are not part of this
                // transaction.
                using (var conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(this.DatabaseName)))
                {
                    conn.Open();
                    var transaction = conn.BeginTransaction();
                    using (var cmd = new SQLiteCommand())
                    {
                        // ID is left out of the column list so SQLite assigns it, and IsDelete is
                        // always written as 0. Text fields are quoted and passed through
                        // EscapeSql. Description is encoded with ToBase64String and decoded with
                        // FromBase64String when read back. The alarm lists are serialized to JSON
                        // with Json.NET.
                        cmd.Connection = conn;
                        //插入总表数据
                        sql = "INSERT INTO [" + this.TableName + "] "
                        + "(DeviceID,SerialID,DeviceType,FirmwareVersion,TemperatureUnit,StartDelay,LogInterval,Description,BeginTime,EndTime,DataCount,TotalTime,StartMode,StopMode,T_Max,T_Min,T_Average,H_Max,H_Min,H_Average,T1_Max,T1_Min,T1_Average,MKT,MKT1,TemperatureAlarmJson,HumidityAlarmJson,Temperature1AlarmJson,Status,CreateTime,IsDelete)"
                        + " VALUES ('"
                        + EscapeSql(report.DeviceID) + "','"
                        + EscapeSql(report.SerialID) + "',"
                        + ((int)report.DType).ToString() + ","
                        + report.FirmwareVersion.ToString() + ","
                        + report.TemperatureUnit.ToString() + ","
                        + report.StartDelay.ToString() + ","
                        + report.LogInterval.ToString() + ",'"
                        + report.Description.ToBase64String() + "',"
                        + report.BeginTime.ToString() + ","
                        + report.EndTime.ToString() + ","
                        + report.DataCount.ToString() + ","
                        + report.TotalTime.ToString() + ","
                        + report.StartMode.ToString() + ","
                        + report.StopMode.ToString() + ","
                        + report.T_Max.ToString() + ","
                        + report.T_Min.ToString() + ","
                        + report.T_Average.ToString() + ","
                        + report.H_Max.ToString() + ","
                        + report.H_Min.ToString() + ","
                        + report.H_Average.ToString() + ","
                        + report.T1_Max.ToString() + ","
                        + report.T1_Min.ToString() + ","
                        + report.T1_Average.ToString() + ","
                        + report.MKT.ToString() + ","
                        + report.MKT1.ToString() + ",'"
                        + EscapeSql(JsonConvert.SerializeObject(report.TemperatureAlarmList)) + "','"
                        + EscapeSql(JsonConvert.SerializeObject(report.HumidityAlarmList)) + "','"
                        + EscapeSql(JsonConvert.SerializeObject(report.TemperatureAlarmList1)) + "',"
                        + report.Status.ToString() + ","
                        + report.CreateTime.ToString() + ",0)";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    // The insert becomes visible to other connections only after this commit.
                    transaction.Commit();
                }
                // The samples are written only after the summary row is committed. They go into
                // the table created above.
                terminalDataDbService.Add(report.Datas); //插入数据表数据
            }
            catch (Exception ex)
            {
                // Any exception is logged and turns into a null result. Steps that already ran,
                // such as creating the data table or committing the summary row, stay in place.
                LogHelper.WriteLog(LogFile.Error, "" + this.GetType().ToString() + " Create ex:" + ex.StackTrace + ex.Message);
                return null;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCulture;
            }
            return tableName;
        }

        /// <summary>
        /// Inserts a summary row exactly as given, with the same column mapping as Create. Unlike
        /// Create, it does not generate a SerialID, does not create a data table and does not write
        /// samples. Failures are only logged, and the caller gets no result.
        /// </summary>
        public void Copy(Report report)
        {
            if (report == null || string.IsNullOrEmpty(report.DeviceID))
                return;

            try
            {
                // en-US keeps the decimal mark as '.' in the numeric values joined into the insert
                // below.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                using (var conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(this.DatabaseName)))
                {
                    conn.Open();
                    var transaction = conn.BeginTransaction();
                    using (var cmd = new SQLiteCommand())
                    {
                        cmd.Connection = conn;
                        //插入总表数据
                        var sql = "INSERT INTO [" + this.TableName + "] "
                        + "(DeviceID,SerialID,DeviceType,FirmwareVersion,TemperatureUnit,StartDelay,LogInterval,Description,BeginTime,EndTime,DataCount,TotalTime,StartMode,StopMode,T_Max,T_Min,T_Average,H_Max,H_Min,H_Average,T1_Max,T1_Min,T1_Average,MKT,MKT1,TemperatureAlarmJson,HumidityAlarmJson,Temperature1AlarmJson,Status,CreateTime,IsDelete)"
                        + " VALUES ('"
                        + EscapeSql(report.DeviceID) + "','"
                        + EscapeSql(report.SerialID) + "',"
                        + ((int)report.DType).ToString() + ","
                        + report.FirmwareVersion.ToString() + ","
                        + report.TemperatureUnit.ToString() + ","
                        + report.StartDelay.ToString() + ","
                        + report.LogInterval.ToString() + ",'"
                        + report.Description.ToBase64String() + "',"
                        + report.BeginTime.ToString() + ","
                        + report.EndTime.ToString() + ","
                        + report.DataCount.ToString() + ","
                        + report.TotalTime.ToString() + ","
                        + report.StartMode.ToString() + ","
                        + report.StopMode.ToString() + ","
                        + report.T_Max.ToString() + ","
                        + report.T_Min.ToString() + ","
                        + report.T_Average.ToString() + ","
                        + report.H_Max.ToString() + ","
                        + report.H_Min.ToString() + ","
                        + report.H_Average.ToString() + ","
                        + report.T1_Max.ToString() + ","
                        + report.T1_Min.ToString() + ","
                        + report.T1_Average.ToString() + ","
                        + report.MKT.ToString() + ","
                        + report.MKT1.ToString() + ",'"
                        + EscapeSql(JsonConvert.SerializeObject(report.TemperatureAlarmList)) + "','"
                        + EscapeSql(JsonConvert.SerializeObject(report.HumidityAlarmList)) + "','"
                        + EscapeSql(JsonConvert.SerializeObject(report.TemperatureAlarmList1)) + "',"
                        + report.Status.ToString() + ","
                        + report.CreateTime.ToString() + ",0)";
                        cmd.CommandText = sql;
                        cmd.ExecuteNonQuery();
                    }
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, "" + this.GetType().ToString() + " Copy ex:" + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Returns the newest non-deleted report for a device by CreateTime, or null when there is
        /// none or the query fails. Datas is not loaded here, unlike in GetReport.
        /// </summary>
        public Report GetLastReport(string deviceId)
        {
            try
            {
                // "limit 0,1" keeps only the first row after the descending sort, which is the one
                // with the highest CreateTime.
                string sql_Query = "select * from [" + TableName + "] where DeviceID = '" + EscapeSql(deviceId) + "' and IsDelete = 0 order by CreateTime desc limit 0,1";
                DataSet dataSet = SQLiteHelper.ExecuteDataSet(this.DatabaseName, sql_Query);
                if (dataSet.Tables.Count > 0)
                {
                    DataTable dataTable = dataSet.Tables[0];
                    if (dataTable.Rows.Count > 0)
                    {
                        var row = dataTable.Rows[0];

                        // Maps each column back to the model. The alarm columns are deserialized
                        // from the JSON that Create wrote, and Description is decoded from Base64.
                        return new Report()
                        {
                            ID = TypeConvert.GetInt(row["ID"]),
                            DeviceID = TypeConvert.GetString(row["DeviceID"]),
                            SerialID = TypeConvert.GetString(row["SerialID"]),
                            DType = (DeviceType)TypeConvert.GetInt(row["DeviceType"]),
                            FirmwareVersion = TypeConvert.GetInt(row["FirmwareVersion"]),
                            TemperatureUnit = TypeConvert.GetInt(row["TemperatureUnit"]),
                            StartDelay = TypeConvert.GetInteger(row["StartDelay"]),
                            LogInterval = TypeConvert.GetInteger(row["LogInterval"]),
                            Description = TypeConvert.GetString(row["Description"]).FromBase64String(),
                            BeginTime = TypeConvert.GetInteger(row["BeginTime"]),
                            EndTime = TypeConvert.GetInteger(row["EndTime"]),
                            DataCount = TypeConvert.GetInt(row["DataCount"]),
                            TotalTime = TypeConvert.GetInteger(row["TotalTime"]),
                            StartMode = TypeConvert.GetInt(row["StartMode"]),
                            StopMode = TypeConvert.GetInt(row["StopMode"]),
                            T_Max = TypeConvert.GetDouble(row["T_Max"]),
                            T_Min = TypeConvert.GetDouble(row["T_Min"]),
                            T_Average = TypeConvert.GetDouble(row["T_Average"]),
                            H_Max = TypeConvert.GetDouble(row["H_Max"]),
                            H_Min = TypeConvert.GetDouble(row["H_Min"]),
                            H_Average = TypeConvert.GetDouble(row["H_Average"]),
                            T1_Max = TypeConvert.GetDouble(row["T1_Max"]),
                            T1_Min = TypeConvert.GetDouble(row["T1_Min"]),
                            T1_Average = TypeConvert.GetDouble(row["T1_Average"]),
                            MKT = TypeConvert.GetDouble(row["MKT"]),
                            MKT1 = TypeConvert.GetDouble(row["MKT1"]),
                            TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["TemperatureAlarmJson"])),
                            HumidityAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["HumidityAlarmJson"])),
                            TemperatureAlarmList1 = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["Temperature1AlarmJson"])),
                            Status = TypeConvert.GetInt(row["Status"]),
                            CreateTime = TypeConvert.GetInteger(row["CreateTime"]),
                            IsDelete = TypeConvert.GetInt(row["IsDelete"])
                        };
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors here, including a failed JSON or Base64 decode, are logged and fall
                // through to return null.
                LogHelper.WriteLog(LogFile.Error, " GetLastReport ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Loads one non-deleted report by its ID together with all its samples. It returns null
        /// when no such row exists or anything throws.
        /// </summary>
        public Report GetReport(int id)
        {
            try
            {
                var report = new Report();
                // The id is an int, so it is written into the SQL as a plain number with no
                // quoting.
                string sql_Query = "select * from [" + TableName + "] where id = " + id.ToString() + " and IsDelete = 0";
                DataSet dataSet = SQLiteHelper.ExecuteDataSet(this.DatabaseName, sql_Query);
                // An empty result returns null before the data table is touched.
                if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                    return null;
                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    // ID is the primary key, so at most one row comes back and the loop copies it
                    // into the single report object.
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        report.ID = TypeConvert.GetInt(row["ID"]);
                        report.DeviceID = TypeConvert.GetString(row["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(row["SerialID"]);
                        report.DType = (DeviceType)TypeConvert.GetInt(row["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(row["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(row["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(row["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(row["LogInterval"]);
                        report.Description = TypeConvert.GetString(row["Description"]).FromBase64String();
                        report.BeginTime = TypeConvert.GetInteger(row["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(row["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(row["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(row["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(row["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(row["StopMode"]);
                        report.T_Max = TypeConvert.GetDouble(row["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(row["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(row["T_Average"]);
                        report.H_Max = TypeConvert.GetDouble(row["H_Max"]);
                        report.H_Min = TypeConvert.GetDouble(row["H_Min"]);
                        report.H_Average = TypeConvert.GetDouble(row["H_Average"]);
                        report.T1_Max = TypeConvert.GetDouble(row["T1_Max"]);
                        report.T1_Min = TypeConvert.GetDouble(row["T1_Min"]);
                        report.T1_Average = TypeConvert.GetDouble(row["T1_Average"]);
                        report.MKT = TypeConvert.GetDouble(row["MKT"]);
                        report.MKT1 = TypeConvert.GetDouble(row["MKT1"]);
                        report.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["TemperatureAlarmJson"]));
                        report.HumidityAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["HumidityAlarmJson"]));
                        report.TemperatureAlarmList1 = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["Temperature1AlarmJson"]));
                        report.Status = TypeConvert.GetInt(row["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                    }
                }
                // Datas starts as an empty list, so a report returned from here never has a null
                // Datas even when no samples are found.
                report.Datas = new List<TerminalData>();
                // Rebuilds the data table name from the stored DeviceID and SerialID, with the
                // same pattern Create used.
                var descriptionDbService = new TerminalDataDbService("TerminalData_" + report.DeviceID + "-" + report.SerialID);
                var datas = descriptionDbService.GetTerminalDatas();
                if (datas != null && datas.Count > 0)
                    report.Datas.AddRange(datas);
                return report;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReport ex:" + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Loads a non-deleted report by device and serial, plus its samples. It returns null when
        /// nothing matches or anything throws.
        /// </summary>
        public Report GetReport(string deviceId, string serialID)
        {
            try
            {
                var report = new Report();
                // Both values go through EscapeSql because they are placed inside quoted literals.
                string sql_Query = "select * from [" + TableName + "] where DeviceID = '" + EscapeSql(deviceId) + "' and SerialID = '" + EscapeSql(serialID) + "' and IsDelete = 0";
                DataSet dataSet = SQLiteHelper.ExecuteDataSet(this.DatabaseName, sql_Query);
                if (dataSet.Tables.Count == 0 || dataSet.Tables[0].Rows.Count == 0)
                    return null;
                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    // Nothing in the schema makes DeviceID and SerialID unique; Copy, for example,
                    // can insert a second row with the same pair. If several rows match, each one
                    // overwrites the same object and the last row returned wins.
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        report.ID = TypeConvert.GetInt(row["ID"]);
                        report.DeviceID = TypeConvert.GetString(row["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(row["SerialID"]);
                        report.DType = (DeviceType)TypeConvert.GetInt(row["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(row["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(row["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(row["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(row["LogInterval"]);
                        report.Description = TypeConvert.GetString(row["Description"]).FromBase64String();
                        report.BeginTime = TypeConvert.GetInteger(row["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(row["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(row["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(row["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(row["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(row["StopMode"]);
                        report.T_Max = TypeConvert.GetDouble(row["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(row["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(row["T_Average"]);
                        report.H_Max = TypeConvert.GetDouble(row["H_Max"]);
                        report.H_Min = TypeConvert.GetDouble(row["H_Min"]);
                        report.H_Average = TypeConvert.GetDouble(row["H_Average"]);
                        report.T1_Max = TypeConvert.GetDouble(row["T1_Max"]);
                        report.T1_Min = TypeConvert.GetDouble(row["T1_Min"]);
                        report.T1_Average = TypeConvert.GetDouble(row["T1_Average"]);
                        report.MKT = TypeConvert.GetDouble(row["MKT"]);
                        report.MKT1 = TypeConvert.GetDouble(row["MKT1"]);
                        report.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["TemperatureAlarmJson"]));
                        report.HumidityAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["HumidityAlarmJson"]));
                        report.TemperatureAlarmList1 = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["Temperature1AlarmJson"]));
                        report.Status = TypeConvert.GetInt(row["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                    }
                }
                report.Datas = new List<TerminalData>();
                // The samples come from the table named after the matched row's DeviceID and
                // SerialID.
                var descriptionDbService = new TerminalDataDbService("TerminalData_" + report.DeviceID + "-" + report.SerialID);
                var datas = descriptionDbService.GetTerminalDatas();
                if (datas != null && datas.Count > 0)
                    report.Datas.AddRange(datas);
                return report;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReport ex:" + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Returns one page of non-deleted reports, without samples, plus the total number of
        /// matching rows through totalCount. It returns null on any exception.
        /// </summary>
        public List<Report> GetReports(int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            try
            {
                var list = new List<Report>();
                // Pages are numbered from 1. For example, pageIndex 3 with pageSize 20 gives
                // startIndex 40, which becomes "limit 40,20".
                int startIndex = (pageIndex - 1) * pageSize;
                // Both bounds are strict: a report is included only when its BeginTime is greater
                // than beginTime and its EndTime is less than endTime.
                string tsql_GetList = "select * from [" + TableName + "] where ( BeginTime > " + beginTime.ToString() + " and EndTime < " + endTime.ToString() + " )";
                // tsql_where is a raw SQL fragment that is joined with "and" without escaping, so
                // the caller must supply valid SQL written against this table's columns.
                if (!string.IsNullOrEmpty(tsql_where))
                    tsql_GetList = tsql_GetList + " and " + tsql_where;
                tsql_GetList = tsql_GetList + " and IsDelete = 0";
                tsql_GetList = tsql_GetList + " order by CreateTime asc";
                tsql_GetList = tsql_GetList + " limit " + startIndex.ToString() + "," + pageSize.ToString();
                // The count query repeats the same filters without the order and limit, so
                // totalCount covers all pages.
                string tsql_GetCount = " select count(*) from [" + TableName + "] where ( BeginTime > " + beginTime.ToString() + " and EndTime < " + endTime.ToString() + " )";
                if (!string.IsNullOrEmpty(tsql_where))
                    tsql_GetCount = tsql_GetCount + " and " + tsql_where;
                tsql_GetCount = tsql_GetCount + " and IsDelete = 0";
                DataSet dataSet = SQLiteHelper.ExecuteDataSet(this.DatabaseName, tsql_GetList);
                // A page with no rows still goes on to run the count query and returns an empty
                // list, not null.
                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        Report report = new Report();
                        report.ID = TypeConvert.GetInt(row["ID"]);
                        report.DeviceID = TypeConvert.GetString(row["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(row["SerialID"]);
                        report.DType = (DeviceType)TypeConvert.GetInt(row["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(row["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(row["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(row["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(row["LogInterval"]);
                        report.Description = TypeConvert.GetString(row["Description"]).FromBase64String();
                        report.BeginTime = TypeConvert.GetInteger(row["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(row["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(row["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(row["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(row["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(row["StopMode"]);
                        report.T_Max = TypeConvert.GetDouble(row["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(row["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(row["T_Average"]);
                        report.H_Max = TypeConvert.GetDouble(row["H_Max"]);
                        report.H_Min = TypeConvert.GetDouble(row["H_Min"]);
                        report.H_Average = TypeConvert.GetDouble(row["H_Average"]);
                        report.T1_Max = TypeConvert.GetDouble(row["T1_Max"]);
                        report.T1_Min = TypeConvert.GetDouble(row["T1_Min"]);
                        report.T1_Average = TypeConvert.GetDouble(row["T1_Average"]);
                        report.MKT = TypeConvert.GetDouble(row["MKT"]);
                        report.MKT1 = TypeConvert.GetDouble(row["MKT1"]);
                        report.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["TemperatureAlarmJson"]));
                        report.HumidityAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["HumidityAlarmJson"]));
                        report.TemperatureAlarmList1 = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["Temperature1AlarmJson"]));
                        report.Status = TypeConvert.GetInt(row["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                        list.Add(report);
                    }
                }
                // The count runs as a second, separate query after the page query.
                DataSet dataSet1 = SQLiteHelper.ExecuteDataSet(this.DatabaseName, tsql_GetCount);
                if (dataSet1.Tables.Count > 0)
                {
                    // count(*) always yields one row, so Rows[0][0] holds the total.
                    totalCount = TypeConvert.GetInt(dataSet1.Tables[0].Rows[0][0]);
                }

                return list;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReports ex:" + ex.StackTrace + ex.Message);
            }
            // Reached only after an exception. totalCount keeps whatever value it had by then: 0,
            // or the total if the failure came after the count.
            return null;
        }

        /// <summary>
        /// Deletes each id independently through DelReport and returns how many succeeded. A
        /// failing id does not stop the rest.
        /// </summary>
        public int DelReports(int[] ids)
        {
            int successed_count = 0;
            for (int i = 0; i < ids.Count(); i++)
            {
                if (DelReport(ids[i]))
                    successed_count++;
            }
            return successed_count;
        }

        /// <summary>
        /// Soft-deletes a summary row and drops its data table. It returns true only when both
        /// statements ran without throwing.
        /// </summary>
        public bool DelReport(int id)
        {
            try
            {
                // This lookup does not filter on IsDelete, so an already deleted row is found
                // again and processed a second time.
                string sql = "select * from [" + TableName + "] where id = " + id.ToString() + " limit 0,1";
                string deviceId = "";
                string serialId = "";
                DataSet dataSet = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);
                if (dataSet.Tables.Count > 0 && dataSet.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in dataSet.Tables[0].Rows)
                    {
                        deviceId = TypeConvert.GetString(row["DeviceID"]);
                        serialId = TypeConvert.GetString(row["SerialID"]);
                    }
                }
                // A missing row leaves both values empty and the method returns false without
                // changing anything.
                if (!string.IsNullOrEmpty(deviceId) && !string.IsNullOrEmpty(serialId))
                {
                    // SQLite compares identifiers without regard to case, so isdelete matches the
                    // IsDelete column. Because ID has integer affinity, the quoted id is compared
                    // as a number.
                    sql = "update [" + TableName + "] set isdelete = 1 where id = '" + id.ToString() + "'";
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql);
                    // The table name is wrapped in double quotes, with any embedded double quote
                    // doubled, so the '-' in the name is read as part of the identifier. The drop
                    // runs after the flag update; if it throws, the row stays marked deleted and
                    // the method returns false.
                    sql = "drop table \"" + ("TerminalData_" + deviceId + "-" + serialId).Replace("\"", "\"\"") + "\"";
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, sql);
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " DelReport ex:" + ex.StackTrace + ex.Message);
            }
            // Reached when the row is missing, either identifier is empty, or an exception was
            // logged.
            return false;
        }
    }
}
