/*
 * Encrypts strings to AES byte arrays and decrypts them back. Both directions build a fresh
 * RijndaelManaged with the key from SecretKey, ECB mode and PKCS7 padding, so ToAesDecrypt
 * reverses ToAesEncrypt.
 */
using System.Security.Cryptography;
using System.Text;

namespace TempManage.Utils
{
    /// <summary>
    /// 加密解密辅助类
    /// </summary>
    public static class CryptoHelper
    {
        /// <summary>
        /// 对称加解密秘钥
        /// </summary>
        private static readonly string SecretKey = "REPLACE_WITH_32_BYTE_SECRET_KEY!";

        /// <summary>
        /// AES加密(填充待PKCS7)
        /// </summary>
        /// <param name="str"></param>
        /// <returns></returns>
        public static byte[] ToAesEncrypt(this string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return null;
            }

            RijndaelManaged aesAlg = new RijndaelManaged();
            // The UTF-8 bytes of SecretKey become the key, so its encoded length must be 16, 24 or
            // 32 bytes or this assignment throws.
            aesAlg.Key = Encoding.UTF8.GetBytes(SecretKey);

            aesAlg.Mode = CipherMode.ECB;
            aesAlg.Padding = PaddingMode.PKCS7;

            ICryptoTransform aesEncryptor = aesAlg.CreateEncryptor();
            byte[] inputBytes = Encoding.UTF8.GetBytes(str);
            // PKCS7 pads to whole 16-byte blocks, so a 5-byte input yields 16 bytes and a 16-byte
            // input yields 32.
            byte[] encryptedBytes = aesEncryptor.TransformFinalBlock(inputBytes, 0, inputBytes.Length);

            return encryptedBytes;
        }

        /// <summary>
        /// AES解密(填充PKCS7)
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static string ToAesDecrypt(this byte[] bytes)
        {
            if (bytes == null)
            {
                return "";
            }

            RijndaelManaged aesAlg = new RijndaelManaged();
            aesAlg.Key = Encoding.UTF8.GetBytes(SecretKey);
            aesAlg.Mode = CipherMode.ECB;
            aesAlg.Padding = PaddingMode.PKCS7;
            ICryptoTransform aesDecryptor = aesAlg.CreateDecryptor();
            // If the length is not a multiple of 16 or the padding does not check out,
            // TransformFinalBlock throws, and nothing here catches it. Empty text encrypts to
            // null, which decrypts back to "".
            byte[] decryptedBytes = aesDecryptor.TransformFinalBlock(bytes, 0, bytes.Length);
            return Encoding.UTF8.GetString(decryptedBytes);
        }
    }
}
