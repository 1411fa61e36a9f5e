/*
 * Extension helpers for byte and list buffers: searching and slicing a range, converting byte
 * arrays to and from hex or binary text, and reading a big-endian 32-bit integer. The methods are
 * independent and share no state. None of the range methods checks that its offsets or lengths fit
 * the source, so out-of-range arguments throw from the indexer or from Array.Copy.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace TempManage.Utils
{
    /// <summary>
    /// 命令字节函数定义
    /// </summary>
    public static class BytesUtil
    {
        /// <summary>
        /// 查找数组中某个元素的下标
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source"></param>
        /// <param name="target"></param>
        /// <param name="pos">开始位置</param>
        /// <param name="length">寻找的数组长度</param>
        /// <returns></returns>
        public static int IndexOf<T>(this IList<T> source, T target, int pos, int length) where T : IEquatable<T>
        {
            // Scans only the window [pos, pos + length) and returns the absolute index, not one
            // relative to pos. For {1,2,3,2} with target 2, pos 2 and length 2, index 2 holds 3
            // and index 3 matches, so the result is 3.
            for (int i = pos; i < pos + length; i++)
            {
                if (source[i].Equals(target))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// 截取数组,良好的动态适应性
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="source">原始的数组</param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        /// <returns></returns>
        public static T[] CloneRange<T>(this IList<T> source, int offset, int length)
        {
            // Arrays take the Array.Copy fast path and other lists are copied element by element.
            // Either way, {a,b,c,d} with offset 1 and length 2 gives {b,c}.
            if (source is T[] t)
            {
                var result = new T[length];
                Array.Copy(t, offset, result, 0, length);
                return result;
            }
            else
            {
                var result = new T[length];
                for (var index = 0; index < length; ++index)
                {
                    result[index] = source[offset + index];
                }

                return result;
            }
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes)
        {
            return ToHexString(bytes, "");
        }

        /// <summary>
        /// 字节数组转16进制字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="separator">每个字节之间的分隔符</param>
        /// <returns></returns>
        public static string ToHexString(this byte[] bytes, string separator)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    // The separator follows every byte, including the last: {0x0A, 0xFF} with " "
                    // yields "0A FF ".
                    strB.Append(bytes[i].ToString("X2") + separator);
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// 16进制字符串转字节数组
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        public static byte[] FromHexString(this string hexString)
        {
            // Spaces are stripped and letters upper-cased before parsing, so "0a ff" becomes
            // "0AFF" and then {0x0A, 0xFF}. hexString must not be null.
            hexString = hexString.Replace(" ", "");
            hexString = hexString.ToUpper();
            // An odd digit count, or any pair that is not two hex digits, makes the whole call
            // return null rather than a partial array.
            if ((hexString.Length % 2) != 0)
                return null;

            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                string temp = hexString.Substring(i * 2, 2);
                if (Regex.IsMatch(temp, "[A-F0-9]{2}"))
                {
                    returnBytes[i] = Convert.ToByte(temp, 16);
                }
                else
                {
                    return null;
                }
            }
            return returnBytes;
        }
        /// <summary>
        /// 字节数组转0,1字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToBitString(this byte[] bytes)
        {
            return ToBitString(bytes, "");
        }

        /// <summary>
        /// 字节数组转0,1字符串
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="separator">每个字节之间的分隔符</param>
        /// <returns></returns>
        public static string ToBitString(this byte[] bytes, string separator)
        {
            string hexString = string.Empty;
            if (bytes != null)
            {
                StringBuilder strB = new StringBuilder();

                for (int i = 0; i < bytes.Length; i++)
                {
                    // Each byte becomes exactly eight digits, most significant bit first, so 5
                    // gives "00000101".
                    strB.Append(Convert.ToString(bytes[i], 2).PadLeft(8, '0') + separator);
                }
                hexString = strB.ToString();
            }
            return hexString;
        }

        /// <summary>
        /// 字节数组到int, 取前4个字节，高字节在前
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static int BytesToInt(this byte[] bytes)
        {
            // Reads bytes 0 to 3 with byte 0 as the most significant and ignores any further
            // bytes. {0x00,0x00,0x01,0x02} gives 258, and a first byte of 0x80 or above gives a
            // negative result. Arrays shorter than four bytes throw.
            return (((bytes[3] & 0xff)) | ((bytes[2] & 0xff) << 8) | (((bytes[1] & 0xff)) << 16) | (((bytes[0] & 0xff)) << 24));
        }

    }
}
