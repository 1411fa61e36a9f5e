/*
 * Converts strings to and from Base64 over their UTF-8 bytes. Both directions turn null, empty or
 * whitespace-only input into an empty string instead of encoding or decoding it.
 */
using System;

namespace TempManage.Utils
{
    /// <summary>
    /// 字符串encode 扩展方法
    /// </summary>
    public static class Base64Extension
    {
        /// <summary>
        /// 将普通的字符串转为base64格式
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static String ToBase64String(this String str)
        {
            if (string.IsNullOrWhiteSpace(str))
            {
                return "";
            }

            // For example, "hi" becomes "aGk=".
            return Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(str));
        }

        /// <summary>
        /// 解密BASE64字符串
        /// </summary>
        /// <param name="base64String"></param>
        /// <returns></returns>
        public static String FromBase64String(this String base64String)
        {
            if (string.IsNullOrWhiteSpace(base64String))
            {
                return "";
            }

            try
            {
                return System.Text.Encoding.UTF8.GetString(Convert.FromBase64String(base64String));
            }
            catch (Exception)
            {
                // Input that is not valid Base64 comes back unchanged, so a caller cannot tell
                // decoded text from text that was never encoded. For example, "abc" has a length
                // that is not a multiple of four.
                return base64String;
            }

        }
    }
}
