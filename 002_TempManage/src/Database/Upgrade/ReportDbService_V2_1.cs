/*
 * Reads report rows from the "ReportN" table into Report objects and can then drop that table.
 * Unlike the flat-column layout, this schema keeps each alarm list as a JSON column and stores
 * Description in encoded form. The calls follow the same order: check with IsExistTable, read with
 * GetAllReports, remove with Delete. Exceptions are logged and turned into false, null or nothing.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage.Database.Upgrade
{
    public class ReportDbService_V2_1 : DbServiceBase
    {
        /// <summary>
        /// The table name is concatenated into every SQL statement in this class.
        /// </summary>
        public string TableName { get; private set; } = "ReportN";

        public bool IsExistTable()
        {
            try
            {
                SQLiteHelper.CheckDatabase(DatabaseName);
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + TableName + "' order by name");
                // A null result or zero matching rows is reported as a missing table.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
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
            // Reached after an exception too, so an error cannot be told apart from absence.
            return false;
        }

        /// <summary>
        /// 获取所有记录
        /// </summary>
        /// <returns></returns>
        public List<Report> GetAllReports()
        {
            try
            {
                List<Report> results = new List<Report>();
                System.Text.StringBuilder strSql = new System.Text.StringBuilder();
                strSql.Append("select * from [" + TableName + "] where ");
                // Rows flagged as deleted are skipped, and the rest come back oldest first by
                // CreateTime.
                strSql.Append(" IsDelete = 0");
                strSql.Append(" order by CreateTime asc");
                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, strSql.ToString());
                // With no rows the list is returned empty. Null comes only from the catch below.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        Report item = new Report();
                        item.ID = TypeConvert.GetInt(row["ID"]);
                        item.DeviceID = TypeConvert.GetString(row["DeviceID"]);
                        item.SerialID = TypeConvert.GetString(row["SerialID"]);
                        item.DType = (DeviceType)TypeConvert.GetInt(row["DeviceType"]);
                        item.FirmwareVersion = TypeConvert.GetInt(row["FirmwareVersion"]);
                        item.TemperatureUnit = TypeConvert.GetInt(row["TemperatureUnit"]);
                        item.StartDelay = TypeConvert.GetInteger(row["StartDelay"]);
                        item.LogInterval = TypeConvert.GetInteger(row["LogInterval"]);
                        // The column text goes through the FromBase64String extension before it is
                        // stored on the report.
                        item.Description = TypeConvert.GetString(row["Description"]).FromBase64String ();
                        item.BeginTime = TypeConvert.GetInteger(row["BeginTime"]);
                        item.EndTime = TypeConvert.GetInteger(row["EndTime"]);
                        item.DataCount = TypeConvert.GetInt(row["DataCount"]);
                        item.TotalTime = TypeConvert.GetInteger(row["TotalTime"]);
                        item.StartMode = TypeConvert.GetInt(row["StartMode"]);
                        item.StopMode = TypeConvert.GetInt(row["StopMode"]);
                        item.T_Max = TypeConvert.GetDouble(row["T_Max"]);
                        item.T_Min = TypeConvert.GetDouble(row["T_Min"]);
                        item.T_Average = TypeConvert.GetDouble(row["T_Average"]);
                        item.H_Max = TypeConvert.GetDouble(row["H_Max"]);
                        item.H_Min = TypeConvert.GetDouble(row["H_Min"]);
                        item.H_Average = TypeConvert.GetDouble(row["H_Average"]);
                        item.MKT = TypeConvert.GetDouble(row["MKT"]);
                        // Each list has as many entries as were serialized, with no fixed count
                        // per device type. Malformed JSON throws, which makes the whole call
                        // return null.
                        item.TemperatureAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["TemperatureAlarmJson"]));
                        item.HumidityAlarmList = JsonConvert.DeserializeObject<List<AlarmSetting>>(TypeConvert.GetString(row["HumidityAlarmJson"]));
                        item.Status = TypeConvert.GetInt(row["Status"]);
                        item.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        item.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                        results.Add(item);
                    }
                }
                return results;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReports ex:" + ex.StackTrace + ex.Message);
            }
            // Partial results are dropped on any exception.
            return null;
        }

        public void Delete()
        {
            try
            {
                // Removes the table together with all of its rows, including soft-deleted ones, so
                // any rows still needed must be read first.
                string strSql = "drop table [" + TableName + "]";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);
            }
            catch (Exception ex)
            {
                // Failure is logged only, and the table may still exist afterwards.
                LogHelper.WriteLog(LogFile.Error, " Delete ex:" + ex.StackTrace + ex.Message);
            }
        }
    }
}
