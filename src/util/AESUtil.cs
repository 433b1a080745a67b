/*
 * Encrypts strings to Base64 text and decrypts them back with AES in ECB mode and PKCS7 padding.
 * Both methods build the same cipher settings from the key's UTF-8 bytes, so text made by
 * AesEncrypt is read back by AesDecrypt only with the same key.
 */
using System;
using System.Text;

namespace elteNia.util
{
    class AESUtil
    {
        /// <summary>
        /// Shared key passed in by callers; TextTemplateWindow uses it to decrypt every template
        /// file except its own plain one.
        /// </summary>
        public static string AESPW = "YOUR_AES_KEY_16B";
        /// <summary>
        /// 加密
        /// </summary>
        /// <param name="str">明文（待加密）</param>
        /// <param name="key">密钥</param>
        public static string AesEncrypt(string str, string key)
        {
            // Null or empty input gives null rather than an empty ciphertext, and AesDecrypt
            // mirrors this.
            if (string.IsNullOrEmpty(str)) return null;
            Byte[] toEncryptArray = Encoding.UTF8.GetBytes(str);
            // The key's UTF-8 byte count must be a valid AES key size (16, 24 or 32 bytes), or
            // setting Key throws. ECB uses no IV, so none is set or stored.
            System.Security.Cryptography.RijndaelManaged rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateEncryptor();
            // PKCS7 pads up to the next 16-byte block: a 5-byte string becomes 16 bytes (24 Base64
            // characters), and a 16-byte string becomes 32 bytes.
            Byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
            return Convert.ToBase64String(resultArray, 0, resultArray.Length);
        }

        /// <summary>
        /// 解密
        /// </summary>
        /// <param name="str">密文（待解密）</param>
        /// <param name="key">密钥</param>
        public static string AesDecrypt(string str, string key)
        {
            if (string.IsNullOrEmpty(str)) return null;
            // Input that is not valid Base64 throws FormatException here.
            Byte[] toDecryptArray = Convert.FromBase64String(str);

            System.Security.Cryptography.RijndaelManaged rm = new System.Security.Cryptography.RijndaelManaged
            {
                Key = Encoding.UTF8.GetBytes(key),
                Mode = System.Security.Cryptography.CipherMode.ECB,
                Padding = System.Security.Cryptography.PaddingMode.PKCS7
            };

            System.Security.Cryptography.ICryptoTransform cTransform = rm.CreateDecryptor();
            // A wrong key usually fails the padding check and throws rather than returning garbled
            // text.
            Byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray, 0, toDecryptArray.Length);
            return Encoding.UTF8.GetString(resultArray);
        }
    }
}
