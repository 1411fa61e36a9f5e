/*
 * Converts values read from database rows into CLR types, mapping DBNull.Value to 0, 0.0, false,
 * DateTime.MinValue or an empty string. Other values go through System.Convert, whose exceptions
 * pass to the caller except in GetDateTime.
 */
using System;

namespace TempManage.Utils
{
    /// <summary>
    /// 类型转换类
    /// </summary>
    public class TypeConvert
    {
        /// <summary>
        /// object类型转int类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static int GetInt(object obj)
        {
            if (obj != DBNull.Value)
            {
                // An Int64 beyond the Int32 range throws OverflowException. A double is rounded to
                // the nearest even integer on ties, so 2.5 gives 2.
                return Convert.ToInt32(obj);
            }
            return 0;
        }

        /// <summary>
        /// object类型转double类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static double GetDouble(object obj)
        {
            if (obj != DBNull.Value)
            {
                return Convert.ToDouble(obj);
            }
            return 0.0;
        }

        /// <summary>
        /// object类型转DateTime类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static DateTime GetDateTime(object obj)
        {
            if (obj != DBNull.Value)
            {
                try
                {
                    // Only this method catches conversion errors, so unparsable text also becomes
                    // DateTime.MinValue.
                    return Convert.ToDateTime(obj);
                }
                catch
                {
                    return DateTime.MinValue;
                }
            }
            return DateTime.MinValue;
        }

        /// <summary>
        /// 和C#不一样的是，数据库表结构的int数据类型为64位，而C#的int还是32位
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static Int64 GetInteger(object obj)
        {
            if (obj != DBNull.Value)
            {
                // SQLite INTEGER columns come back as Int64, so this avoids the overflow GetInt
                // would hit above 2147483647.
                return Convert.ToInt64(obj);
            }
            return 0;
        }

        /// <summary>
        /// object类型转bool类型
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static bool GetBool(object obj)
        {
            // Numbers convert with nonzero meaning true, but text must be "True" or "False" in any
            // letter case, so "1" throws FormatException.
            return obj != DBNull.Value && Convert.ToBoolean(obj);
        }

        /// <summary>
        /// object类型转string类型，数据库空值返回空字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string GetString(object obj)
        {
            if (obj != DBNull.Value)
            {
                // A plain null, unlike DBNull.Value, reaches ToString and throws.
                return obj.ToString();
            }
            return "";
        }
    }
}
