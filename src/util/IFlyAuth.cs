/*
 * Builds the authorized WebSocket address for an iFlytek API. The signed text is made from the
 * host, the date and the URL's path, signed by EncryptUtil.CreateToken, then wrapped with apiKey
 * into a Base64 query parameter.
 */
using System;
using System.Text;
using System.Web;

namespace elteNia.util
{
    class IFlyAuth
    {
        /// <summary>
        /// 讯飞 WebSocket 接口的鉴权地址：host、date、请求行的 HMAC-SHA256 签名
        /// </summary>
        public static string getAuthUrl(string url, string apiSecret, string apiKey, string host)
        {
            // The "r" format gives the RFC 1123 GMT form, and this one string is both signed and
            // sent, so the two always match.
            string date = DateTime.UtcNow.ToString("r");
            string signatureOrigin = "host: " + host + "\ndate: " + date + "\nGET " + new Uri(url).AbsolutePath + " HTTP/1.1";
            string signature = EncryptUtil.CreateToken(signatureOrigin, apiSecret);
            string authorization = string.Format("api_key=\"{0}\", algorithm=\"hmac-sha256\", headers=\"host date request-line\", signature=\"{1}\"", apiKey, signature);
            return url + "?authorization=" + HttpUtility.UrlEncode(Convert.ToBase64String(Encoding.UTF8.GetBytes(authorization)))
                + "&date=" + HttpUtility.UrlEncode(date) + "&host=" + HttpUtility.UrlEncode(host);
        }
    }
}
