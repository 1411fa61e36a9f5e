/*
 * Stores and reads users, audit log entries, endorsement names and per-report endorsement records
 * in a SQLite database, using SQLiteHelper and the DatabaseName inherited from DbServiceBase.
 * initialize must run first: it creates each of the four tables and its CreateTime index when
 * absent, and seeds three endorsement names. Every other method builds one SQL string by
 * concatenation, passes text values through EscapeSql, and runs it; reads map DataSet rows back
 * onto model objects with TypeConvert. Failures are written to the error log and returned as false
 * or null rather than thrown. Listing methods share one paging pattern: a LIMIT page query plus a
 * separate count query with the same filter.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Threading;
using TempManage.Utils;
using TempManage.Model;

namespace TempManage.Database
{
    /// <summary>
    /// Declares no fields of its own, so the methods share nothing but DatabaseName. Every read
    /// hides rows with IsDelete = 1, yet every insert writes IsDelete = 0, and no method here sets
    /// it to 1.
    /// </summary>
    public class FdaDbService : DbServiceBase
    {
        /// <summary>
        /// 初始化数据库，若数据库不存在则创建数据库及相关表
        /// </summary>
        public void initialize()
        {
            // All setup runs in one try, so an exception stops the remaining steps. Each table is
            // checked separately, so running this again creates whatever is still missing.
            try
            {
                // Sets the calling thread's culture for the rest of the thread's life, not only
                // for this method. Numbers formatted afterwards on that thread follow en-US rules;
                // the same line opens each of the four insert methods.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                // 检查数据库是否存在，不存在，创建数据库、初始表结构及数据
                SQLiteHelper.CheckDatabase(DatabaseName);
                DataSet ds;
                // 创建User
                ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='User' order by name");
                // A table counts as missing when the query returns no DataSet or no row with that
                // name. sqlite_master lists each table once, so one row means the table exists.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    //创建User表
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE TABLE User" +
                                                        " (ID INTEGER PRIMARY KEY UNIQUE,UserType INT,UserName TEXT,Password TEXT,FullName TEXT,Job TEXT,FailedCount INT,IsLocked INT,LastUpdatePassword INTEGER,LastLoginTime INTEGER,Permissions TEXT,Endorsements TEXT,CreateTime INTEGER,IsDelete INT);");
                    // The CreateTime index serves the order by CreateTime that GetUsers uses for
                    // paging.
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX idx_User ON User ( CreateTime ASC )");
                }
                // 创建SystemLog
                ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='SystemLog' order by name");
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    //创建SystemLog表
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE TABLE SystemLog" +
                                                        " (ID INTEGER PRIMARY KEY UNIQUE,UserID INT,ReportID INT,SystemLogType INT,Operate INT,Details TEXT,CreateTime INTEGER,IsDelete INT);");
                    // GetSystemLogs filters on a CreateTime range and sorts by it descending,
                    // which this index serves.
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX idx_SystemLog ON SystemLog ( CreateTime ASC )");
                }
                // 创建Endorsement
                ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='Endorsement' order by name");
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    //创建Endorsement表
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE TABLE Endorsement" +
                                                        " (ID INTEGER PRIMARY KEY UNIQUE,EndorsementName TEXT,CreateTime INTEGER,IsDelete INT);");
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX idx_Endorsement ON Endorsement ( CreateTime ASC )");
                    // The seeds run only in the branch that has just created the table, so
                    // initialize never restores these rows once they are renamed or deleted. Each
                    // insert takes its own timestamp from DateTime.Now.
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "INSERT INTO Endorsement (EndorsementName,CreateTime,IsDelete) VALUES ('Approve'," + DateTimeUtil.GetTimestamp(DateTime.Now) + ",0) ");
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "INSERT INTO Endorsement (EndorsementName,CreateTime,IsDelete) VALUES ('Check'," + DateTimeUtil.GetTimestamp(DateTime.Now) + ",0) ");
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "INSERT INTO Endorsement (EndorsementName,CreateTime,IsDelete) VALUES ('Invalid'," + DateTimeUtil.GetTimestamp(DateTime.Now) + ",0) ");
                }
                // 创建ReportEndorsement
                ds = SQLiteHelper.ExecuteDataSet(DatabaseName, "SELECT name FROM sqlite_master WHERE type='table' and name ='ReportEndorsement' order by name");
                // ReportEndorsement stores EndorsementName as text rather than an Endorsement ID,
                // so each record keeps the name that was current when it was added.
                if (ds == null || ds.Tables[0].Rows.Count == 0)
                {
                    //创建ReportEndorsement表
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE TABLE ReportEndorsement" +
                                                        " (ID INTEGER PRIMARY KEY UNIQUE,ReportID INT,UserID INT,EndorsementName TEXT,CreateTime INTEGER,IsDelete INT);");
                    SQLiteHelper.ExecuteNonQuery(DatabaseName, "CREATE INDEX idx_ReportEndorsement ON ReportEndorsement ( CreateTime ASC )");
                }
            }
            catch (Exception ex)
            {
                // The error is only logged, so callers get no signal that setup failed.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " initialize ex:" + ex.StackTrace + ex.Message);
            }
        }

        /// <summary>
        /// Doubles each single quote so a value can sit inside a '...' SQL literal, e.g. O'Brien
        /// becomes O''Brien. Null returns null, and concatenating null gives an empty string, so
        /// the column receives ''.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region User

        /// <summary>
        /// Returns false both when the name is taken and when an exception occurs, so the result
        /// alone cannot tell the two apart.
        /// </summary>
        public bool UserAdd(User m)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                // Counts every row with this UserName, including rows with IsDelete = 1, so a
                // soft-deleted name still blocks reuse. SQLite's default collation makes the match
                // case-sensitive.
                string strSql = "SELECT count(*) FROM [User] where UserName = '" + EscapeSql(m.UserName) + "';";
                if (TypeConvert.GetInt(SQLiteHelper.ExecuteScalar(DatabaseName, strSql)) > 0)
                {
                    return false;
                }

                // ID is left out, so SQLite assigns the next rowid. Permissions is saved as a
                // comma-joined list, e.g. {1,0,1} becomes '1,0,1'. Endorsements starts as '' and
                // IsDelete is always 0. m.Permissions must not be null: Array.ConvertAll throws on
                // null, and the catch then returns false.
                strSql = "INSERT INTO [User] (UserType,UserName,Password,FullName,Job,FailedCount,IsLocked,LastUpdatePassword,LastLoginTime,Permissions,Endorsements,CreateTime,IsDelete) " +
                    "VALUES (" + ((int)m.UserType).ToString() + ",'" + EscapeSql(m.UserName) + "','" + EscapeSql(m.Password) + "','" + EscapeSql(m.FullName) + "','" + EscapeSql(m.Job) + "'," + m.FailedCount.ToString() + "," + (m.IsLocked == true ? 1 : 0).ToString() + "," +
                    m.LastUpdatePassword.ToString() + "," + m.LastLoginTime.ToString() + ",'" + string.Join(",", Array.ConvertAll(m.Permissions, input => input.ToString())) + "','',"
                    + m.CreateTime.ToString() + ",0) ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " UserAdd ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Rewrites the type, password, name, job, counters, lock flag and timestamps of the row
        /// with m.ID. UserName, Permissions, Endorsements, CreateTime and IsDelete stay as stored;
        /// permissions and endorsements change only through UserPermissions and UserEndorsements.
        /// An ID that matches no row changes nothing and still returns true.
        /// </summary>
        public bool UserUpdate(User m)
        {
            try
            {
                // LastLoginTime is written inside quotes. The column has INTEGER affinity, so
                // SQLite stores the numeric text as an integer.
                string strSql = "UPDATE [User] SET UserType = " + ((int)m.UserType).ToString() + ",Password = '" + EscapeSql(m.Password) +"',FullName = '" + EscapeSql(m.FullName) +"',Job = '" + EscapeSql(m.Job) + "',FailedCount = " + m.FailedCount.ToString() + ",IsLocked = " + (m.IsLocked == true ? 1 : 0).ToString() +
                        ",LastLoginTime = '" + m.LastLoginTime.ToString() + "',LastUpdatePassword = " + m.LastUpdatePassword.ToString() + " WHERE id = " + m.ID.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " UserUpdate ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Locking also clears FailedCount, so failed attempts are counted again from zero after an
        /// unlock.
        /// </summary>
        public bool UserLock(int id)
        {
            try
            {
                string strSql = "UPDATE [User] SET IsLocked = 1,FailedCount = 0 WHERE id = " + id.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " UserLock ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Clears both the lock and FailedCount. As with UserLock, an unknown id changes nothing
        /// and still returns true.
        /// </summary>
        public bool UserUnLock(int id)
        {
            try
            {
                string strSql = "UPDATE [User] SET IsLocked = 0,FailedCount = 0 WHERE id = " + id.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " UserUnLock ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Replaces the whole Permissions list with the comma-joined values, e.g. {0,1,1,0,0,1}
        /// becomes '0,1,1,0,0,1'. An empty array stores '', which the readers turn back into six
        /// zeros.
        /// </summary>
        public bool UserPermissions(int id, int[] permissions)
        {
            try
            {
                string strSql = "UPDATE [User] SET Permissions = '" + string.Join(",", Array.ConvertAll(permissions, input => input.ToString())) + "' WHERE id = " + id.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " UserPermissions ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same format as permissions, but an empty array stores '', which the readers
        /// turn into a null Endorsements array rather than an empty one.
        /// </summary>
        public bool UserEndorsements(int id, int[] endorsements)
        {
            try
            {
                string strSql = "UPDATE [User] SET Endorsements = '" + string.Join(",", Array.ConvertAll(endorsements, input => input.ToString())) + "' WHERE id = " + id.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " UserEndorsements ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Matches the exact name among rows with IsDelete = 0. Returns null when nothing matches
        /// or on any error; a found user has an ID above zero.
        /// </summary>
        public User GetUserByName(string userName)
        {
            try
            {
                User t = new User();

                string tableName = "User";
                string tsql_where = "UserName = '" + EscapeSql(userName) + "' and IsDelete = 0";
                string tsql = "select * from [" + tableName + "] where " + tsql_where;

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                // If several live rows share the name, the loop leaves the last row's values in t.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        t.ID = TypeConvert.GetInt(row["ID"]);
                        t.UserType = (UserType)TypeConvert.GetInt(row["UserType"]);
                        t.UserName = TypeConvert.GetString(row["UserName"]);
                        t.Password = TypeConvert.GetString(row["Password"]);
                        t.FullName = TypeConvert.GetString(row["FullName"]);
                        t.Job = TypeConvert.GetString(row["Job"]);
                        t.FailedCount = TypeConvert.GetInt(row["FailedCount"]);
                        t.IsLocked = (TypeConvert.GetInt(row["IsLocked"]) == 1) ? true : false;
                        t.LastUpdatePassword = TypeConvert.GetInteger(row["LastUpdatePassword"]);
                        t.LastLoginTime = TypeConvert.GetInteger(row["LastLoginTime"]);
                        // An empty Permissions column becomes six zeros; any other value is split
                        // on commas and parsed. A non-numeric entry makes int.Parse throw, and the
                        // catch returns null.
                        t.Permissions = string.IsNullOrEmpty(TypeConvert.GetString(row["Permissions"])) ? new int[6] : Array.ConvertAll(TypeConvert.GetString(row["Permissions"]).Split(','), int.Parse);
                        // Unlike permissions, empty endorsements become null, so callers must
                        // check before iterating.
                        t.Endorsements = string.IsNullOrEmpty(TypeConvert.GetString(row["Endorsements"])) ? null : Array.ConvertAll(TypeConvert.GetString(row["Endorsements"]).Split(','), int.Parse);
                        t.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        t.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                    }
                }
                // ID keeps the 0 of a new User when no row was read, which is how a missing user
                // is detected.
                return t.ID > 0 ? t : null;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetUser ex:" + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Unlike GetUserByName, a missing or soft-deleted id returns an empty User with ID 0, not
        /// null. Null comes only from an exception, which also happens when the helper returns a
        /// null DataSet.
        /// </summary>
        public User GetUser(int id)
        {
            try
            {
                User t = new User();

                string tableName = "User";
                string tsql_where = "id = " + id.ToString() + " and IsDelete = 0";
                string tsql = "select * from [" + tableName + "] where " + tsql_where;

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        t.ID = TypeConvert.GetInt(row["ID"]);
                        t.UserType = (UserType)TypeConvert.GetInt(row["UserType"]);
                        t.UserName = TypeConvert.GetString(row["UserName"]);
                        t.Password = TypeConvert.GetString(row["Password"]);
                        t.FullName = TypeConvert.GetString(row["FullName"]);
                        t.Job = TypeConvert.GetString(row["Job"]);
                        t.FailedCount = TypeConvert.GetInt(row["FailedCount"]);
                        t.IsLocked = (TypeConvert.GetInt(row["IsLocked"]) == 1) ? true : false;
                        t.LastUpdatePassword = TypeConvert.GetInteger(row["LastUpdatePassword"]);
                        t.LastLoginTime = TypeConvert.GetInteger(row["LastLoginTime"]);
                        t.Permissions = string.IsNullOrEmpty(TypeConvert.GetString(row["Permissions"])) ? new int[6] : Array.ConvertAll(TypeConvert.GetString(row["Permissions"]).Split(','), int.Parse);
                        t.Endorsements = string.IsNullOrEmpty(TypeConvert.GetString(row["Endorsements"])) ? null : Array.ConvertAll(TypeConvert.GetString(row["Endorsements"]).Split(','), int.Parse);
                        t.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        t.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                    }
                }
                return t;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetUser ex:" + ex.StackTrace + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// pageIndex is 1-based and the offset is (pageIndex - 1) * pageSize. For example, page 3
        /// with pageSize 20 gives limit 40,20, which skips 40 rows and returns up to 20. Results
        /// are live users, oldest first.
        /// </summary>
        public List<User> GetUsers(int pageIndex, int pageSize, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            try
            {
                List<User> lst = new List<User>();

                string tableName = "User";
                int startIndex = (pageIndex - 1) * pageSize;
                string tsql_record = "select * from [" + tableName + "] where IsDelete = 0";
                // tsql_where is appended verbatim after AND, so it must be a complete SQLite
                // condition with any text literals already quoted. Wrap an OR inside it in
                // parentheses so it stays bound to the IsDelete filter.
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_record += " and " + tsql_where;
                }
                tsql_record += " order by CreateTime asc";
                tsql_record += " limit " + startIndex.ToString() + "," + pageSize.ToString();
                // The count query repeats the same filter without LIMIT, so totalCount covers all
                // matching users across every page.
                string tsql_counts = " select count(*) from [" + tableName + "] where IsDelete = 0";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_counts += " and " + tsql_where;
                }

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_record);
                // An empty page leaves lst empty, but the count still runs, so a pageIndex past
                // the end returns no rows with a non-zero total.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        User t = new User();
                        t.ID = TypeConvert.GetInt(row["ID"]);
                        t.UserType = (UserType)TypeConvert.GetInt(row["UserType"]);
                        t.UserName = TypeConvert.GetString(row["UserName"]);
                        t.Password = TypeConvert.GetString(row["Password"]);
                        t.FullName = TypeConvert.GetString(row["FullName"]);
                        t.Job = TypeConvert.GetString(row["Job"]);
                        t.FailedCount = TypeConvert.GetInt(row["FailedCount"]);
                        t.IsLocked = (TypeConvert.GetInt(row["IsLocked"]) == 1) ? true : false;
                        t.LastUpdatePassword = TypeConvert.GetInteger(row["LastUpdatePassword"]);
                        t.LastLoginTime = TypeConvert.GetInteger(row["LastLoginTime"]);
                        t.Permissions = string.IsNullOrEmpty(TypeConvert.GetString(row["Permissions"])) ? new int[6] : Array.ConvertAll(TypeConvert.GetString(row["Permissions"]).Split(','), int.Parse);
                        t.Endorsements = string.IsNullOrEmpty(TypeConvert.GetString(row["Endorsements"])) ? null : Array.ConvertAll(TypeConvert.GetString(row["Endorsements"]).Split(','), int.Parse);
                        t.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        t.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                        lst.Add(t);
                    }
                }

                DataSet ds1 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_counts);
                if (ds1.Tables.Count > 0)
                {
                    // count(*) always yields exactly one row, so Rows[0][0] holds the total.
                    totalCount = TypeConvert.GetInt(ds1.Tables[0].Rows[0][0]);
                }
                return lst;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetUsers ex:" + ex.StackTrace + ex.Message);
            }
            // Reached only after an exception; totalCount then keeps the 0 set at the start.
            return null;
        }

        #endregion

        #region SystemLog

        /// <summary>
        /// CreateTime is taken as given from m, not stamped here. Details is the only escaped
        /// field, because the other values are numbers or enum values cast to int.
        /// </summary>
        public bool SystemLogAdd(SystemLog m)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                string strSql = "INSERT INTO [SystemLog] (UserID,ReportID,SystemLogType,Operate,Details,CreateTime,IsDelete) " +
                    "VALUES (" + m.UserID.ToString() + "," + m.ReportID.ToString() + "," + ((int)m.SystemLogType).ToString() + "," + ((int)m.Operate).ToString() + ",'" + EscapeSql(m.Details) + "'," + m.CreateTime + ",0) ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " SystemLogAdd ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Both time bounds are exclusive, so a log whose CreateTime equals beginTime or endTime is
        /// left out. Rows come newest first, and paging works as in GetUsers.
        /// </summary>
        public List<SystemLog> GetSystemLogs(int pageIndex, int pageSize, long beginTime, long endTime, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            try
            {
                List<SystemLog> lst = new List<SystemLog>();

                string tableName = "SystemLog";
                int startIndex = (pageIndex - 1) * pageSize;
                string tsql_record = "select * from [" + tableName + "] where ( CreateTime > " + beginTime.ToString() + " and CreateTime < " + endTime.ToString() + " )";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_record += " and " + tsql_where;
                }
                // Here IsDelete is appended after the caller's fragment, while the other listings
                // put it before the fragment.
                tsql_record += " and IsDelete = 0";
                tsql_record += " order by CreateTime desc";
                tsql_record += " limit " + startIndex.ToString() + "," + pageSize.ToString();
                string tsql_counts = " select count(*) from [" + tableName + "] where ( CreateTime > " + beginTime.ToString() + " and CreateTime < " + endTime.ToString() + " )";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_counts += " and " + tsql_where;
                }
                tsql_counts += " and IsDelete = 0";

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_record);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        SystemLog t = new SystemLog();
                        t.ID = TypeConvert.GetInt(row["ID"]);
                        t.UserID = TypeConvert.GetInt(row["UserID"]);
                        t.ReportID = TypeConvert.GetInt(row["ReportID"]);
                        // Stored integers are cast directly to LogType and OP. A value outside
                        // those enums is kept as a plain number rather than rejected.
                        t.SystemLogType = (LogType)TypeConvert.GetInt(row["SystemLogType"]);
                        t.Operate = (OP)TypeConvert.GetInt(row["Operate"]);
                        t.Details = TypeConvert.GetString(row["Details"]);
                        t.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        t.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                        lst.Add(t);
                    }
                }

                DataSet ds1 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_counts);
                if (ds1.Tables.Count > 0)
                {
                    totalCount = TypeConvert.GetInt(ds1.Tables[0].Rows[0][0]);
                }
                return lst;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetSystemLogs ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        #endregion

        #region Endorsement

        /// <summary>
        /// Names must be unique across all Endorsement rows, matched exactly. A taken name and an
        /// error both return false.
        /// </summary>
        public bool EndorsementAdd(Endorsement m)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                string strSql = "SELECT count(*) FROM [Endorsement] where EndorsementName = '" + EscapeSql(m.EndorsementName) + "';";
                if (TypeConvert.GetInt(SQLiteHelper.ExecuteScalar(DatabaseName, strSql)) > 0)
                {
                    return false;
                }

                strSql = "INSERT INTO [Endorsement] (EndorsementName,CreateTime,IsDelete) " +
                    "VALUES ('" + EscapeSql(m.EndorsementName) + "'," + m.CreateTime.ToString() + ",0) ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " EndorsementAdd ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only EndorsementName changes. ReportEndorsement rows hold their own copy of the name, so
        /// they keep the old text.
        /// </summary>
        public bool EndorsementUpdate(Endorsement m)
        {
            try
            {
                string strSql = "UPDATE [Endorsement] SET EndorsementName = '" + EscapeSql(m.EndorsementName) + "' WHERE id = " + m.ID.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " EndorsementUpdate ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Removes the row outright instead of setting IsDelete, so EndorsementAdd accepts the name
        /// again. Copied names in ReportEndorsement rows and the integer lists saved by
        /// UserEndorsements are not changed.
        /// </summary>
        public bool EndorsementDelete(int id)
        {
            try
            {
                string strSql = "DELETE FROM [Endorsement] WHERE id = " + id.ToString() + " ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);
                
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " EndorsementDelete ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Uses the same paging and filter rules as GetUsers, oldest first. On a freshly created
        /// database the three seeded names are the oldest rows, so they lead page 1.
        /// </summary>
        public List<Endorsement> GetEndorsements(int pageIndex, int pageSize, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            try
            {
                List<Endorsement> lst = new List<Endorsement>();

                string tableName = "Endorsement";
                int startIndex = (pageIndex - 1) * pageSize;
                string tsql_record = "select * from [" + tableName + "] where IsDelete = 0";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_record += " and " + tsql_where;
                }
                tsql_record += " order by CreateTime asc";
                tsql_record += " limit " + startIndex.ToString() + "," + pageSize.ToString();
                string tsql_counts = " select count(*) from [" + tableName + "] where IsDelete = 0";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_counts += " and " + tsql_where;
                }

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_record);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        Endorsement t = new Endorsement();
                        t.ID = TypeConvert.GetInt(row["ID"]);
                        t.EndorsementName = TypeConvert.GetString(row["EndorsementName"]);
                        t.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        t.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                        lst.Add(t);
                    }
                }

                DataSet ds1 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_counts);
                if (ds1.Tables.Count > 0)
                {
                    totalCount = TypeConvert.GetInt(ds1.Tables[0].Rows[0][0]);
                }
                return lst;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetEndorsements ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        #endregion

        #region ReportEndorsement

        /// <summary>
        /// Records one endorsement of a report by a user. Nothing checks for an existing row, so
        /// the same user can add the same name to the same report more than once.
        /// </summary>
        public bool ReportEndorsementAdd(ReportEndorsement m)
        {
            try
            {
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");

                string strSql = "INSERT INTO [ReportEndorsement] (ReportID,UserID,EndorsementName,CreateTime,IsDelete) " +
                    "VALUES (" + m.ReportID.ToString() + "," + m.UserID.ToString() + ",'" + EscapeSql(m.EndorsementName) + "'," + m.CreateTime.ToString() + ",0) ";
                SQLiteHelper.ExecuteNonQuery(DatabaseName, strSql);

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " ReportEndorsementAdd ex:" + ex.StackTrace + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Limits results to one reportID before the caller's fragment is applied. Rows come oldest
        /// first, so the list reads as the report's endorsement history; paging and the count work
        /// as in GetUsers.
        /// </summary>
        public List<ReportEndorsement> GetReportEndorsements(int pageIndex, int pageSize, int reportID, string tsql_where, out int totalCount)
        {
            totalCount = 0;
            try
            {
                List<ReportEndorsement> lst = new List<ReportEndorsement>();

                string tableName = "ReportEndorsement";
                int startIndex = (pageIndex - 1) * pageSize;
                string tsql_record = "select * from [" + tableName + "] where ReportID = " + reportID.ToString() + " and IsDelete = 0";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_record += " and " + tsql_where;
                }
                tsql_record += " order by CreateTime asc";
                tsql_record += " limit " + startIndex.ToString() + "," + pageSize.ToString();
                string tsql_counts = " select count(*) from [" + tableName + "] where ReportID = " + reportID.ToString() + " and IsDelete = 0";
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    tsql_counts += " and " + tsql_where;
                }

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_record);
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    foreach (DataRow row in ds.Tables[0].Rows)
                    {
                        ReportEndorsement t = new ReportEndorsement();
                        t.ID = TypeConvert.GetInt(row["ID"]);
                        t.ReportID = TypeConvert.GetInt(row["ReportID"]);
                        t.UserID = TypeConvert.GetInt(row["UserID"]);
                        t.EndorsementName = TypeConvert.GetString(row["EndorsementName"]);
                        t.CreateTime = TypeConvert.GetInteger(row["CreateTime"]);
                        t.IsDelete = TypeConvert.GetInt(row["IsDelete"]);
                        lst.Add(t);
                    }
                }

                DataSet ds1 = SQLiteHelper.ExecuteDataSet(DatabaseName, tsql_counts);
                if (ds1.Tables.Count > 0)
                {
                    totalCount = TypeConvert.GetInt(ds1.Tables[0].Rows[0][0]);
                }
                return lst;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, " GetReportEndorsements ex:" + ex.StackTrace + ex.Message);
            }
            return null;
        }

        #endregion
    }
}
