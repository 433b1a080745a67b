using System;
using System.Text;

namespace aliyun_api_gateway_sdk.Util
{
    public class MessageDigestUtil
    {
        /// <summary>
        /// UTF-8 bytes of the text as ISO-8859-1 characters, the form HTTP headers carry.
        /// </summary>
        public static String Utf8ToIso88591(String text)
        {
            return Encoding.GetEncoding("ISO-8859-1").GetString(Encoding.UTF8.GetBytes(text));
        }
    }
}
