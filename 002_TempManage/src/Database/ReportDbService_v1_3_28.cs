/*
 * Reads and manages the SQLite Report table through SQLiteHelper, using the DatabaseName from
 * DbServiceBase. IsExistTable looks the table up in sqlite_master. GetAllReports maps every
 * non-deleted row into a Report and rebuilds its alarm settings from flat limit columns. Delete
 * drops the table itself. Every method catches and logs its exceptions, so callers get false, null
 * or nothing instead of an error.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using TempManage.Model;
using TempManage.Utils;


namespace TempManage.Database
{
    public class ReportDbService_v1_3_28 : DbServiceBase
    {
        /// <summary>
        /// Table name used by every statement here. The private setter lets only this class change
        /// it, and none of these methods do.
        /// </summary>
        public string TableName { get; private set; } = "Report";

        //返回此表是否存在
        public bool IsExistTable()
        {
            try
            {
                // CheckDatabase runs before the query. The table counts as existing only when
                // sqlite_master returns a row for this exact name.
                SQLiteHelper.CheckDatabase(DatabaseName);
                DataSet DataSet = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + this.TableName + "' order by name");
                // A null DataSet and an empty result both give false, and a logged exception also
                // gives false.
                if (DataSet == null || DataSet.Tables[0].Rows.Count == 0)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " IsExistTable ex:" + ex.StackTrace + ex.Message);
            }
            return false;
        }

        public List<Report> GetAllReports()
        {
            try
            {
                List<Report> list = new List<Report>();
                // The query selects all columns of rows with IsDelete = 0, oldest CreateTime
                // first.
                var sql = "select * from [" + this.TableName + "] where ";


                sql += " IsDelete = 0";

                sql += " order by CreateTime asc";
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, sql);
                // Returns null, not an empty list, when no rows match, and also after any
                // exception, so callers must check for null.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow dr in ds.Tables[0].Rows)
                    {
                        Report report = new Report();
                        report.ID = TypeConvert.GetInt(dr["ID"]);
                        report.DeviceID = TypeConvert.GetString(dr["DeviceID"]);
                        report.SerialID = TypeConvert.GetString(dr["SerialID"]);

                        // The stored integer is cast straight to DeviceType, and the humidity
                        // branch below depends on this value.
                        report.DType = (DeviceType)TypeConvert.GetInt(dr["DeviceType"]);
                        report.FirmwareVersion = TypeConvert.GetInt(dr["FirmwareVersion"]);
                        report.TemperatureUnit = TypeConvert.GetInt(dr["TemperatureUnit"]);
                        report.StartDelay = TypeConvert.GetInteger(dr["StartDelay"]);
                        report.LogInterval = TypeConvert.GetInteger(dr["LogInterval"]);
                        report.Description = TypeConvert.GetString(dr["Description"]);
                        report.BeginTime = TypeConvert.GetInteger(dr["BeginTime"]);
                        report.EndTime = TypeConvert.GetInteger(dr["EndTime"]);
                        report.DataCount = TypeConvert.GetInt(dr["DataCount"]);
                        report.TotalTime = TypeConvert.GetInteger(dr["TotalTime"]);
                        report.StartMode = TypeConvert.GetInt(dr["StartMode"]);
                        report.StopMode = TypeConvert.GetInt(dr["StopMode"]);

                        report.T_Max = TypeConvert.GetDouble(dr["T_Max"]);
                        report.T_Min = TypeConvert.GetDouble(dr["T_Min"]);
                        report.T_Average = TypeConvert.GetDouble(dr["T_Average"]);
                        report.H_Max = TypeConvert.GetDouble(dr["H_Max"]);
                        report.H_Min = TypeConvert.GetDouble(dr["H_Min"]);
                        report.H_Average = TypeConvert.GetDouble(dr["H_Average"]);
                        report.MKT = TypeConvert.GetDouble(dr["MKT"]);

                        // Alarm limits are stored as flat columns: low and high temperature with
                        // their alarm type and delay, then the same set for humidity.
                        double LT = TypeConvert.GetDouble(dr["LT"]);
                        int lt_AlarmType = TypeConvert.GetInt(dr["LT_AlarmType"]);
                        long lt_DelayTime = TypeConvert.GetInteger(dr["LT_DelayTime"]);
                        double HT = TypeConvert.GetDouble(dr["HT"]);
                        int ht_AlarmType = TypeConvert.GetInt(dr["HT_AlarmType"]);
                        long ht_DelayTime = TypeConvert.GetInteger(dr["HT_DelayTime"]);


                        double LH = TypeConvert.GetDouble(dr["LH"]);
                        int lh_AlarmType = TypeConvert.GetInt(dr["LH_AlarmType"]);
                        long lh_DelayTime = TypeConvert.GetInteger(dr["LH_DelayTime"]);
                        double HH = TypeConvert.GetDouble(dr["HH"]);
                        int hh_AlarmType = TypeConvert.GetInt(dr["HH_AlarmType"]);
                        long hh_DelayTime = TypeConvert.GetInteger(dr["HH_DelayTime"]);
                        report.TemperatureAlarmList = new List<AlarmSetting>();
                        report.HumidityAlarmList = new List<AlarmSetting>();
                        // The temperature limits always form the first temperature alarm, with
                        // both the low and high limit enabled.
                        report.TemperatureAlarmList.Add(new AlarmSetting(true, LT, true, HT, lt_AlarmType, lt_DelayTime, ht_AlarmType, ht_DelayTime));
                        // Where the humidity limits go depends on the device type. TempU03 and
                        // TempU04 put them in HumidityAlarmList. The TempU06 variants and TempU08
                        // add them as a second temperature alarm. Any other type drops them and
                        // leaves HumidityAlarmList empty.
                        if (report.DType == DeviceType.TempU03 || report.DType == DeviceType.TempU04)
                        {
                            report.HumidityAlarmList.Add(new AlarmSetting(true, LH, true, HH, lh_AlarmType, lh_DelayTime, hh_AlarmType, hh_DelayTime));
                        }
                        else if (report.DType == DeviceType.TempU06L60 || report.DType == DeviceType.TempU06L80 || report.DType == DeviceType.TempU06L100 || report.DType == DeviceType.TempU06L200 || report.DType == DeviceType.TempU08)
                        {
                            report.TemperatureAlarmList.Add(new AlarmSetting(true, LH, true, HH, lh_AlarmType, lh_DelayTime, hh_AlarmType, hh_DelayTime));
                        }

                        report.Status = TypeConvert.GetInt(dr["Status"]);
                        report.CreateTime = TypeConvert.GetInteger(dr["CreateTime"]);
                        report.IsDelete = TypeConvert.GetInt(dr["IsDelete"]);
                        list.Add(report);
                    }
                    return list;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReports ex:" + ex.StackTrace + ex.Message);
                return null;
            }
        }

        //delete table
        public void Delete()
        {
            try
            {
                // Drops the whole Report table, structure and rows, rather than only deleted rows.
                // Errors such as the table not existing are logged and swallowed.
                string sql = "drop table " + "[" + TableName + "]";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, sql);
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " Delete ex:" + ex.StackTrace + ex.Message);
            }
        }
    }
}
