/*
 * Stores and reads one terminal's temperature and humidity readings in its own SQLite table,
 * reached through SQLiteHelper and the inherited DatabaseName. Create makes the table and a
 * CreateTime index if they are absent. Add adds the Temperature1 column to older tables, then
 * inserts readings in batches of 50 inside one transaction. Both reads skip rows with IsDelete set
 * and rebuild TerminalData objects, mapping the Mark column back to a data type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Data.SQLite;
using TempManage.Model;
using TempManage.Utils;
using System.Threading;
using System.Globalization;

namespace TempManage.Database {
    public class TerminalDataDbService : DbServiceBase {
        /// <summary>
        /// Set only in the constructor. Create and both reads return early when it is null or
        /// empty, but Add does not check it.
        /// </summary>
        public string TableName { get; private set; }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="tableName">表名</param>
        public TerminalDataDbService(string tableName) {
            TableName = tableName;
        }

        /// <summary>
        /// 不存在则创建表
        /// </summary>
        public void Create() {
            if (string.IsNullOrEmpty(TableName)) {
                return;
            }

            // An empty result means no table of that name exists. A null DataSet is treated the
            // same way.
            DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='" + TableName + "' order by name");

            if (ds == null || ds.Tables[0].Rows.Count == 0) {
                // The index on CreateTime supports the time-ordered and time-ranged reads.
                // Temperature1 is part of new tables, so Add's column check finds nothing to alter
                // for them.
                SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE TABLE [" + TableName + "] ( ID INTEGER PRIMARY KEY UNIQUE, Temperature REAL, Humidity REAL , Temperature1 REAL , Mark INT , CreateTime INTEGER, IsDelete INT )");
                SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX [idx_" + TableName + "] ON [" + TableName + "] ( CreateTime ASC )");
            }
        }

        public void Add(List<TerminalData> terminalDatas) {
            // Doubles are joined into the SQL text using the thread culture. Under a culture with
            // a comma decimal separator, 23.5 would become "23,5" and add an extra value to
            // VALUES. So en-US is forced here, and the finally block puts the caller's culture
            // back even on failure.
            CultureInfo originalCulture = Thread.CurrentThread.CurrentCulture;
            try {
                //设置线程为美国区域
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                string sql = "";
                
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(DatabaseName))) {
                    conn.Open();
                    // Commit is reached only if the column change and every batch succeed. Any
                    // exception skips it and goes to the catch below.
                    var transaction = conn.BeginTransaction();

                    using (SQLiteCommand cmd = new SQLiteCommand()) {
                        cmd.Connection = conn;

                        string column = nameof(TerminalData.Temperature1);
                        // Counts tables with this name whose stored CREATE statement lacks the
                        // text Temperature1. A result of 1 marks a table created before that
                        // column existed.
                        cmd.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type='table' AND name=@tableName AND sql NOT LIKE '%" + column + "%';";
                        cmd.Parameters.AddWithValue("@tableName", TableName);
                        int missingColumn = Convert.ToInt32(cmd.ExecuteScalar());
                        // Cleared so the batch commands below, which use no parameters, do not
                        // carry @tableName along.
                        cmd.Parameters.Clear();
                        if (missingColumn > 0) {
                            cmd.CommandText = "ALTER TABLE [" + TableName + "] ADD COLUMN " + column + " REAL;";
                            cmd.ExecuteNonQuery();
                        }

                        //设置每次插入50条数据，分批插入
                        int num = 50;
                        // count + 1 passes cover the remainder. With 120 readings, count is 2:
                        // pass 0 takes 0–49, pass 1 takes 50–99, and pass 2 takes 100–119. With
                        // exactly 100, pass 2 gets no rows, and the empty-string check skips it.
                        int count = terminalDatas.Count() / num;

                        for (int i = 0; i < count + 1; i++) {
                            sql = "";

                            for (int j = 0; j < num && j < terminalDatas.Count() - i * num; j++) {
                                TerminalData terminalData = terminalDatas[i * num + j];
                                sql = sql + "INSERT INTO [" + TableName + "](" +
                                    nameof(TerminalData.Temperature) + "," +
                                    nameof(TerminalData.Humidity) + "," +
                                    nameof(TerminalData.Temperature1) + "," +
                                    "Mark," +
                                    nameof(TerminalData.CreateTime) + "," +
                                    "IsDelete) " +
                                    "VALUES (" +
                                    terminalData.Temperature + "," +
                                    terminalData.Humidity + "," +
                                    terminalData.Temperature1 + "," +
                                    ((terminalData.DataTypeID == DataType.Mark || terminalData.DataTypeID == DataType.MarkAlarm) ? 1 : 0) + "," +
                                    terminalData.CreateTime + "," +
                                    "0);";
                            }
                            if (sql != "") {
                                // Drops the last semicolon, and up to 50 INSERT statements go to
                                // SQLite as one command text.
                                sql = sql.Trim(';');
                                cmd.CommandText = sql;
                                cmd.ExecuteNonQuery();
                            }
                        }                        
                    }
                    transaction.Commit();                    
                }
            } catch (Exception ex) {
                // The failure is only logged and not rethrown, so the caller cannot tell that
                // nothing was committed.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " Insert ex:" + ex.StackTrace + ex.Message);
            } finally {
                Thread.CurrentThread.CurrentCulture = originalCulture;
            }
        }

        /// <summary>
        /// 获取终端数据集合
        /// </summary>
        /// <param name="beginTime">开始时间戳</param>
        /// <param name="endTime">结束时间戳</param>
        /// <returns></returns>
        public List<TerminalData> GetTerminalDatas(long beginTime, long endTime) {
            if (string.IsNullOrEmpty(TableName)) {
                return null;
            }

            int recordCount = 0;
            List<TerminalData> terminalDatas = new List<TerminalData>();
            // Only rows with IsDelete = 0 are requested. recordCount is filled but never used
            // afterwards.
            DataTable table = GetTable(TableName, false, 1, 0, beginTime, endTime, "IsDelete = 0", out recordCount);

            if (table.Rows.Count > 0) {
                foreach (DataRow dr in table.Rows) {
                    TerminalData terminalData = new TerminalData();
                    terminalData.ID = TypeConvert.GetInt(dr["ID"]);
                    terminalData.Temperature = TypeConvert.GetDouble(dr[nameof(TerminalData.Temperature)]);
                    terminalData.Humidity = TypeConvert.GetDouble(dr[nameof(TerminalData.Humidity)]);
                    // Older tables may lack this column. Their readings keep the default
                    // Temperature1 instead of throwing on a missing column.
                    if (table.Columns.Contains(nameof(TerminalData.Temperature1))) {
                        terminalData.Temperature1 = TypeConvert.GetDouble(dr[nameof(TerminalData.Temperature1)]);
                    }
                    // Any Mark value other than 1, including NULL converted by TypeConvert,
                    // becomes Normal.
                    terminalData.DataTypeID = (DataType)(TypeConvert.GetInt(dr["Mark"]) == 1 ? DataType.Mark : DataType.Normal);
                    terminalData.CreateTime = TypeConvert.GetInteger(dr[nameof(TerminalData.CreateTime)]);
                    terminalData.IsDelete = TypeConvert.GetInt(dr[nameof(TerminalData.IsDelete)]);
                    terminalDatas.Add(terminalData);
                }
            }
            return terminalDatas;
        }

        /// <summary>
        /// 获取终端数据集合
        /// </summary>
        /// <returns></returns>
        public List<TerminalData> GetTerminalDatas() {
            try {
                if (string.IsNullOrEmpty(TableName)) {
                    return null;
                }

                var terminalDatas = new List<TerminalData>();

                // Returns every row that is not deleted, oldest first, with no time bounds.
                string selectSQL = "select * from [" + TableName + "] where IsDelete = 0 order by CreateTime asc";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, selectSQL);

                // A null DataSet throws here and is caught below, so the method returns null.
                if (ds.Tables.Count > 0) {
                    DataTable table = ds.Tables[0];
                    if (table.Rows.Count > 0) {
                        foreach (DataRow dr in table.Rows) {
                            TerminalData terminalData = new TerminalData();
                            terminalData.ID = TypeConvert.GetInt(dr["ID"]);
                            terminalData.Temperature = TypeConvert.GetDouble(dr[nameof(TerminalData.Temperature)]);
                            terminalData.Humidity = TypeConvert.GetDouble(dr[nameof(TerminalData.Humidity)]);
                            if (table.Columns.Contains(nameof(TerminalData.Temperature1))) {
                                terminalData.Temperature1 = TypeConvert.GetDouble(dr[nameof(TerminalData.Temperature1)]);
                            }
                            terminalData.DataTypeID = (DataType)(TypeConvert.GetInt(dr["Mark"]) == 1 ? DataType.Mark : DataType.Normal);
                            terminalData.CreateTime = TypeConvert.GetInteger(dr[nameof(TerminalData.CreateTime)]);
                            terminalData.IsDelete = TypeConvert.GetInt(dr[nameof(TerminalData.IsDelete)]);
                            terminalDatas.Add(terminalData);
                        }
                    }
                }
                return terminalDatas;
            } catch (Exception ex) {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " GetList ex:" + ex.StackTrace + ex.Message);
            }
            // Null signals an error or a missing table name, while a table with no rows gives an
            // empty list.
            return null;
        }
    }
}
