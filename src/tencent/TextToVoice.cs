/*
 * Calls the Tencent Cloud speech-synthesis API with an HMAC-SHA1 query signature. It adds the id,
 * timestamp and nonce to the caller's sorted parameter map, signs "POST" + host + "/?" + the
 * joined pairs, then posts every pair, signature included, as a URL-encoded form. The reply's
 * Response object becomes a WebException when it holds Error; otherwise it is turned into the
 * SDK's TextToVoiceResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using elteNia.model;
using Newtonsoft.Json.Linq;
using TencentCloud.Aai.V20180522.Models;

namespace elteNia.tencent
{
    /// <summary>
    /// 腾讯云语音合成 TextToVoice（HmacSHA1 签名）
    /// </summary>
    class TextToVoice
    {
        private const string host = "tts.tencentcloudapi.com";

        public static TextToVoiceResponse TTSNew(SortedDictionary<string, object> param, ServerKeyAndSecret keys)
        {
            // Writes into the caller's map, so pass a fresh map each call; a Signature left over
            // from an earlier call would be joined into the next signed string.
            param["SecretId"] = keys.appId;
            // Seconds since the Unix epoch, not milliseconds.
            param["Timestamp"] = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
            param["Nonce"] = new Random().Next(1, int.MaxValue);
            // The map's comparer sets the key order, and values are joined raw, not URL-encoded;
            // for example, {Text:"hi", Action:"TextToVoice"} gives "Action=TextToVoice&Text=hi".
            string query = string.Join("&", param.Select(p => p.Key + "=" + p.Value));
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(keys.secretKey)))
            {
                // Signature is added only after the string is built, so it is not part of what it
                // signs.
                param["Signature"] = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes("POST" + host + "/?" + query)));
            }
            // The body URL-encodes each value in UTF-8, while the signed string used the raw
            // values.
            byte[] body = Encoding.UTF8.GetBytes(string.Join("&", param.Select(p => p.Key + "=" + HttpUtility.UrlEncode(p.Value.ToString(), Encoding.UTF8))));
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://" + host + "/");
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(body, 0, body.Length);
            }
            string reply;
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                reply = reader.ReadToEnd();
            }
            JObject result = (JObject)JObject.Parse(reply)["Response"];
            // The API reports failures inside a normal reply, so the code and message are rethrown
            // as a WebException.
            if (result["Error"] != null)
            {
                throw new WebException((string)result["Error"]["Code"] + ": " + (string)result["Error"]["Message"]);
            }
            return result.ToObject<TextToVoiceResponse>();
        }
    }
}
