/*
 * Hashing and signing helpers. CreateToken gives a Base64 HMAC-SHA256 of ASCII bytes.
 * HmacSHA1Encrypt and MD5 hash UTF-8 bytes and return lowercase hex through byteArrayToHexString.
 * GetMd5Str_16 returns 16 uppercase hex characters taken from the middle of an MD5 digest.
 */
using System;
using System.Text;

namespace elteNia.util
{
    class EncryptUtil
    {
        private static String[] HexCode = { "0", "1", "2", "3", "4", "5", "6", "7", "8", "9", "a", "b", "c", "d", "e", "f" };
        /// <summary>
        /// 计算并返回源串的SHA签名
        /// </summary>
        /// <param name="message">源串</param>
        /// <param name="secret">密钥</param>
        /// <returns>源串的Base64编码SHA签名</returns>
        public static String CreateToken(String message, String secret)
        {
            // A null secret becomes an empty key. ASCIIEncoding turns each non-ASCII character
            // into '?', so secrets or messages that differ only in such characters give the same
            // token.
            secret = secret ?? "";
            var enc = new System.Text.ASCIIEncoding();
            byte[] key = enc.GetBytes(secret);
            byte[] messageBytes = enc.GetBytes(message);
            // HMAC-SHA256 gives a 32-byte result, 44 Base64 characters.
            using (var hmacsha256 = new System.Security.Cryptography.HMACSHA256(key))
            {
                byte[] hashmessage = hmacsha256.ComputeHash(messageBytes);
                return Convert.ToBase64String(hashmessage);
            }
        }

        /**
       * HMAC-SHA1签名方法
       * @param encryptText 签名串
       * @param encryptKey 密钥
       * @return
       */
        public static String HmacSHA1Encrypt(String encryptText, String encryptKey)
        {
            System.Security.Cryptography.HMACSHA1 hMACSHA1 = new System.Security.Cryptography.HMACSHA1();
            hMACSHA1.Key = System.Text.Encoding.UTF8.GetBytes(encryptKey);

            byte[] dataBuffer = System.Text.Encoding.UTF8.GetBytes(encryptText);
            // HMAC-SHA1 yields 20 bytes, which become 40 hex characters.
            byte[] hashBytes = hMACSHA1.ComputeHash(dataBuffer);
            return byteArrayToHexString(hashBytes);
        }

        /**
        * MD5签名方法
        * @param str 签名串
        * @return
        */
        public static String MD5(String pstr)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5Hasher = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] hashedDataBytes;
            // MD5 yields 16 bytes, which become 32 hex characters.
            hashedDataBytes = md5Hasher.ComputeHash(System.Text.Encoding.UTF8.GetBytes(pstr));
            return byteArrayToHexString(hashedDataBytes);
        }

        /// <summary>
        ///   获取16位的MD5十六进制字符串（大写）
        /// </summary>
        /// <param name="ConvertString"></param>
        public static string GetMd5Str_16(string ConvertString)
        {
            System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            // Takes digest bytes 4 through 11, which BitConverter formats as uppercase pairs
            // joined by dashes. Removing the dashes leaves 16 characters. It hashes
            // Encoding.Default bytes, not UTF-8, so non-ASCII input can hash differently from
            // MD5().
            string t2 = BitConverter.ToString(md5.ComputeHash(System.Text.Encoding.Default.GetBytes(ConvertString)), 4, 8);
            t2 = t2.Replace("-", "");
            return t2;

        }
        /// <summary>
        /// 将字节转换成16进制字符串
        /// </summary>
        /// <param name="b"></param>
        /// <returns></returns>
        public static String byteToHexString(byte b)
        {
            int n = b;
            if (n < 0)
                n = 256 + n;
            // Splits the byte into its high and low nibbles. For example, 0xAF = 175 gives 10 and
            // 15, which produce "af".
            int d1 = n / 16;
            int d2 = n % 16;
            return HexCode[d1] + HexCode[d2];
        }

        public static String byteArrayToHexString(byte[] b)
        {
            // Builds the string by concatenating two characters per byte, in array order.
            string resultString = "";
            for (int i = 0; i < b.Length; i++)
                resultString += byteToHexString(b[i]);
            return resultString;
        }
    }
}
