/*
 * Sends requests to the gateway host read from application settings, through HttpUtil, and returns
 * the reply as text or writes it to a file. The three methods build the same fixed header set and
 * the same list of header names to sign, then add their own queries or body. postAndDownload lets
 * exceptions reach the caller. When anything throws, post returns null and get returns an empty
 * string. PrepareKeyAndSecret in Text2Sound uses post to fetch per-voice credentials.
 */
using aliyun_api_gateway_sdk.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace elteNia.api
{
    public class ApiUtil
    {
        /// <summary>
        /// Sent with every request to HttpUtil together with appSecret; all three methods use the
        /// same pair.
        /// </summary>
        private const string appKey = "YOUR_APP_KEY";
        private const string appSecret = "YOUR_APP_SECRET";

        /// <summary>
        /// Read on every access, so a changed ApiHost setting applies from the next request on.
        /// </summary>
        private static string host { get { return Properties.Settings.Default.ApiHost; } }

        /// <summary>
        /// Posts bodys as a form to path, streams the raw reply into filePath and returns filePath
        /// unchanged. FileMode.Create replaces any existing file. Nothing is caught here, so
        /// network or file errors reach the caller, and the file may hold only part of the reply
        /// when reading fails.
        /// </summary>
        public static string postAndDownload(string path, Dictionary<string, string> bodys,string filePath)
        {

            Dictionary<string, string> headers = new Dictionary<string, string>();
            Dictionary<string, string> querys = new Dictionary<string, string>();
            List<string> headerKeysToSign = new List<string>();


            // Same header set as post; the a- and b- header values pass through Utf8ToIso88591
            // before use.
            headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=utf-8");
            headers.Add("Accept", "application/json; charset=utf-8");
            headers.Add("b-header2", MessageDigestUtil.Utf8ToIso88591("headervalue1"));
            headers.Add("a-header1", MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));

            querys.Add("b-query2", "queryvalue2");
            querys.Add("a-query1", "queryvalue1");

            // Header names handed to HttpUtil for signing; keep this list in step with the keys
            // added to headers above.
            headerKeysToSign.Add("X-Ca-Timestamp");
            headerKeysToSign.Add("a-header1");
            headerKeysToSign.Add("b-header2");
            using (HttpWebResponse response = HttpUtil.HttpPost(host, path, appKey, appSecret, 30000, headers, querys, bodys, headerKeysToSign))
            {
                Stream responseStream = response.GetResponseStream();
                using (Stream fileStream = new FileStream(filePath, FileMode.Create))
                {
                    //创建缓存数组（可根据带宽大小调整数组大小）  
                    byte[] tmp = new byte[1024];
                    // Copies in 1024-byte chunks until Read returns 0, which marks the end of the
                    // response body.
                    int num = responseStream.Read(tmp, 0, tmp.Length);
                    //循环读取流  
                    while (num > 0)
                    {
                        //写入本地文件  
                        fileStream.Write(tmp, 0, num);
                        num = responseStream.Read(tmp, 0, tmp.Length);
                    }
                }
                //释放资源  
                responseStream.Close();
                return filePath;
            }
        }
        /// <summary>
        /// Http POST访问（使用si方式）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="bodys"></param>
        /// <returns></returns>
        public static string post(string path, Dictionary<string, string> bodys)
        {
            // Any exception from building the request, the call or reading the reply is swallowed
            // and null is returned, so callers must handle a null result.
            try
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();

                Dictionary<string, string> querys = new Dictionary<string, string>();

                List<string> headerKeysToSign = new List<string>();
                headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=utf-8");
                headers.Add("Accept", "application/json; charset=utf-8");
                headers.Add("b-header2", MessageDigestUtil.Utf8ToIso88591("headervalue1"));
                headers.Add("a-header1", MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));

                querys.Add("b-query2", "queryvalue2");
                querys.Add("a-query1", "queryvalue1");

                headerKeysToSign.Add("X-Ca-Timestamp");
                headerKeysToSign.Add("a-header1");
                headerKeysToSign.Add("b-header2");

                //bodys
                string ret = string.Empty;
                using (HttpWebResponse response = HttpUtil.HttpPost(host, path, appKey, appSecret, 30000, headers, querys, bodys, headerKeysToSign))
                {
                    Stream responseStream = response.GetResponseStream();

                    // Decodes the whole reply as UTF-8, whatever charset the server declares.
                    StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                    ret = reader.ReadToEnd();

                    reader.Close();
                    responseStream.Flush();
                    responseStream.Close();
                }
                return ret;
            }catch(Exception e)
            {

            }
            return null;
        }


        /// <summary>
        /// Http GET访问（使用si方式）
        /// </summary>
        /// <param name="path"></param>
        /// <param name="querys"></param>
        /// <returns></returns>
        public static string get(string path, Dictionary<string, string> querys)
        {
            // On any exception the method returns an empty string rather than null, unlike post.
            try
            {
                Dictionary<string, string> headers = new Dictionary<string, string>();
                List<string> headerKeysToSign = new List<string>();

                // GET sends text content types, where post sends form and JSON ones.
                headers.Add("Content-Type", "application/text; charset=utf-8");
                headers.Add("Accept", "application/text; charset=utf-8");
                headers.Add("b-header2", MessageDigestUtil.Utf8ToIso88591("headervalue1"));
                headers.Add("a-header1", MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));

                // Writes into the caller's dictionary, adding or replacing the dt key with the
                // current short time string. A null querys throws here and ends in the
                // empty-string return.
                querys["dt"] = DateTime.Now.ToShortTimeString();

                headerKeysToSign.Add("X-Ca-Timestamp");
                headerKeysToSign.Add("a-header1");
                headerKeysToSign.Add("b-header2");
                string ret = string.Empty;
                using (HttpWebResponse response = HttpUtil.HttpGet(host, path, appKey, appSecret, 30000, headers, querys, headerKeysToSign))
                {
                    Stream responseStream = response.GetResponseStream();

                    StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
                    ret = reader.ReadToEnd();

                    reader.Close();
                    responseStream.Flush();
                    responseStream.Close();
                }
                return ret;
            
        }catch(System.Exception ex)
            {
            }
            return string.Empty;
        }
    }
}
