/*
 * Manages SQLite database files under FilePath and runs raw SQL against them. CheckDatabase and
 * CreateDatabase make sure a database file exists and can be opened. The Execute methods each open
 * a fresh connection from GetConnectionString, run one SQL string and close it. Every method
 * catches its own exceptions and logs them to the Error log through LogHelper; failure is
 * signalled by false, -1 or null, or for CheckDatabase only through the log.
 */
using System.Data;
using System.Data.SQLite;            // SQLite 数据库 提供程序

namespace TempManage.Utils
{
    /// <summary>
    /// SQLite 数据库 操作辅助类
    /// </summary>
    public class SQLiteHelper
    {
        #region 数据库文件存放地址

        /// <summary>
        /// 存储路径
        /// </summary>
        private static string filePath = string.Empty;
        /// <summary>
        /// Same lazy default as LogHelper.LogPath: empty means unset, and the getter fills in
        /// AppServer.AppDataPath plus the DB folder.
        /// </summary>
        public static string FilePath
        {
            get
            {
                if (filePath == string.Empty)
                {
                    filePath = AppServer.AppDataPath + "DB\\";
                }
                return filePath;
            }
            set
            {
                filePath = value;
            }
        }

        #endregion

        #region 建库操作

        /// <summary>
        /// 创建数据库。该代码判断数据库文件是否存在，如果不存在，则自动创建。如果文件已存在，则不改动文件中的任何内容。
        /// </summary>
        public static bool CreateDatabase(string databaseName)
        {
            try
            {
                // Database names map to files as FilePath + name + ".db". GetConnectionString uses
                // the same rule, so the two must change together.
                string dbFile = FilePath + databaseName + ".db";

                if (!System.IO.Directory.Exists(FilePath))
                {
                    System.IO.Directory.CreateDirectory(FilePath);
                }

                // An existing file is left untouched even if it is empty or unreadable;
                // CheckDatabase handles the unreadable case.
                if (System.IO.File.Exists(dbFile) == false)
                {
                    SQLiteConnection.CreateFile(dbFile);
                }
                return true;
            }
            catch (System.Exception error)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper CreateDatabase => " + error.StackTrace + error.Message);
                return false;
            }
        }

        public static void CheckDatabase(string databaseName)
        {
            try
            {
                string dbFile = FilePath + databaseName + ".db";

                // Only a file that fails to Open is treated as damaged; a file that opens is kept
                // as is.
                if (System.IO.File.Exists(dbFile) == true)
                {
                    //有文件 检查文件是否可以访问，如果不能访问，则备份后删除，再建一个新的
                    bool bupDBFile = true;
                    try
                    {
                        using (SQLiteConnection SQLConn = new SQLiteConnection(GetConnectionString(databaseName)))
                        {
                            SQLConn.Open();
                            bupDBFile = false;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                    // The damaged file is renamed, not deleted, to the name plus "_" and 32 hex
                    // digits plus ".db". This frees the original name so the CreateDatabase call
                    // below makes a new empty file. Calling CreateDatabase first would see the old
                    // file and keep it.
                    if (bupDBFile)
                    {
                        //把数据库文件备份后删除，再建一个新的
                        System.IO.File.Move(dbFile, FilePath + databaseName + "_" + System.Guid.NewGuid().ToString("N") + ".db");
                    }
                }

                CreateDatabase(databaseName);//建库操作 
            }
            catch (System.Exception error)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper CheckDatabase => " + error.StackTrace + error.Message);
            }
        }

        #endregion

        /// <summary>
        /// 生成连接的字符串
        /// </summary>
        /// <param name="databaseName"></param>
        /// <returns></returns>
        public static string GetConnectionString(string databaseName)
        {
            // FailIfMissing=false lets Open create a missing file, and Pooling=true lets closed
            // connections be reused. With databaseName "main" the result is "data source=" +
            // FilePath + "main.db;Pooling=true;FailIfMissing=false".
            string str = "data source=" + FilePath + databaseName + ".db;Pooling=true;FailIfMissing=false";
            return str;
        }

        /// <summary>
        /// 执行SQL语句
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static int ExecuteNonQuery(string databaseName, string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(databaseName)))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        // Returns the affected row count reported by the database, while -1 from
                        // the catch below marks a failure. The SQL runs exactly as given, with no
                        // parameters.
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception error)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper ExecuteNonQuery => " + error.StackTrace + error.Message);
                return -1;
            }
        }

        /// <summary>
        /// 调用这个函数返回第一行第一列的值
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static System.Object ExecuteScalar(string databaseName, string sql)
        {
            try
            {
                using (SQLiteConnection conn = new SQLiteConnection(SQLiteHelper.GetConnectionString(databaseName)))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand())
                    {
                        cmd.CommandText = sql;
                        cmd.Connection = conn;
                        // A query with no rows gives null, the same as a failure. A SQL NULL value
                        // gives DBNull.Value, which TypeConvert maps to defaults.
                        return cmd.ExecuteScalar();
                    }
                }
            }
            catch (System.Exception error)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper ExecuteScalar => " + error.StackTrace + error.Message);
                return null;
            }
        }

        /// <summary>
        /// 调用这个函数返回dataSet
        /// </summary>
        /// <param name="databaseName"></param>
        /// <param name="sql"></param>
        /// <returns></returns>
        public static DataSet ExecuteDataSet(string databaseName, string sql)
        {
            try
            {
                DataSet ds = new DataSet();
                using (SQLiteConnection conn = new SQLiteConnection(GetConnectionString(databaseName)))
                {
                    conn.Open();
                    SQLiteDataAdapter da = new SQLiteDataAdapter(sql, conn);
                    // Fill adds one DataTable per result set, and the returned DataSet stays
                    // usable after the connection is closed.
                    da.Fill(ds);
                    return ds;
                }
            }
            catch (System.Exception error)
            {
                LogHelper.WriteLog(LogFile.Error, "SQLiteHelper ExecuteDataSet => " + error.StackTrace + error.Message);
                return null;
            }
        }
    }
}
