/*
 * Runs two SQLite queries on the database named by DatabaseName: one returns a table's rows whose
 * CreateTime lies strictly between two bounds, optionally filtered, sorted ascending and paged,
 * and the other counts every matching row. The rows fill the returned DataTable and the count goes
 * to totalCount. Exceptions are logged, and the caller still receives a table.
 */
using System;
using System.Data;
using System.Linq;
using TempManage.Utils;

namespace TempManage.Database
{
    /// <summary>
    /// 数据库服务类
    /// </summary>
    public abstract class DbServiceBase
    {
        protected DbServiceBase()
        { 
            
        }

        /// <summary>
        /// 用于操作的数据库的名字
        /// </summary>
        public readonly string DatabaseName = "TM";

        

        /// <summary>
        /// 根据查询条件，返回datatable
        /// </summary>
        public DataTable GetTable(
            string tabName,
            bool allowPaging, //是否将进行分页
            int pageIndex,
            int pageSize,
            long beginTime,
            long endTime,
            string tsql_where,//sql查询条件
            out int totalCount)
        {
            totalCount = 0;

            // An empty table named after tabName is returned if the query yields no table or
            // throws.
            DataTable dt = new DataTable(tabName);

            try
            {
                // Doubling "]" keeps the name inside the bracketed identifier; a null name becomes
                // empty.
                string safeTabName = (tabName ?? "").Replace("]", "]]");
                // pageIndex is 1-based: page 3 of size 20 gives 40, so "limit 40,20" skips 40
                // rows.
                int startIndexM1 = (pageIndex - 1) * pageSize;
                string retsql = string.Format("select * from [" + safeTabName + "] where ( CreateTime > {0} and CreateTime < {1} )", beginTime, endTime);
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    retsql = retsql + " and ( " + tsql_where + " )";
                }

                retsql = retsql + " order by CreateTime asc";

                if (allowPaging)
                {
                    retsql = retsql + " limit " + startIndexM1 + "," + pageSize;
                }

                string viewsql = "";

                // The count uses the same filter but no limit, so totalCount covers every page,
                // not just this one.
                viewsql = string.Format(" select count(*) from [" + safeTabName + "] where ( CreateTime > {0} and CreateTime < {1} )", beginTime, endTime);
                if (!string.IsNullOrEmpty(tsql_where))
                {
                    viewsql = viewsql + " and ( " + tsql_where + " )";
                }

                DataSet ds = SQLiteHelper.ExecuteDataSet(DatabaseName, retsql);

                if (ds.Tables.Count > 0)
                {
                    dt = ds.Tables[0];
                }

                DataSet dca = SQLiteHelper.ExecuteDataSet(DatabaseName, viewsql);
                if (dca.Tables.Count > 0)
                {
                    DataTable ss = dca.Tables[0];
                    totalCount = TypeConvert.GetInt(ss.Rows[0][0]);
                }
            }
            catch (Exception ex)
            {
                // On failure, totalCount stays 0 unless the count had already been read.
                LogHelper.WriteLog(LogFile.Error, " GetTable ex:" + ex.StackTrace + ex.Message);
            }

            return dt;
        }


    }
}
