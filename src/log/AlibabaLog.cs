/*
 * Sends one log record to a log-service logstore through its web-tracking GET endpoint, with
 * topic, source and content carried as URL-encoded query parameters. The public static strings are
 * source labels for callers to pass in. Each send runs on a thread-pool thread, so the caller
 * never waits for the network.
 */
using System;
using System.Threading;
using System.Web;
using elteNia.webClient;

namespace elteNia.log
{
    /// <summary>
    /// 阿里云日志服务（WebTracking）
    /// </summary>
    class AlibabaLog
    {
        private const string project = "YOUR_LOG_PROJECT";
        private const string endpoint = "cn-hangzhou.log.aliyuncs.com";
        private const string logstore = "YOUR_LOG_STORE";

        public static string Login = "login";
        public static string Baidu = "baidu";
        public static string Pyg = "pyg";
        public static string X = "x";
        public static string Speech = "speech";
        public static string Ali = "ali";
        public static string T = "tencent";
        public static string Base = "base";
        public static string My = "my";
        public static string AWS = "aws";
        public static string IFly = "ifly";

        /// <summary>
        /// Sends the record in the background; failures are ignored.
        /// </summary>
        public static void PutData(string topic, string content, string source)
        {
            // Each value is URL-encoded, so spaces or ampersands in content cannot break the query
            // string.
            string url = string.Format("http://{0}.{1}/logstores/{2}/track?APIVersion=0.6.0&__topic__={3}&__source__={4}&content={5}",
                project, endpoint, logstore, HttpUtility.UrlEncode(topic), HttpUtility.UrlEncode(source), HttpUtility.UrlEncode(content));
            // Every exception is swallowed, so the caller never learns whether the record arrived;
            // the 10-second timeout limits how long a pool thread stays busy.
            ThreadPool.QueueUserWorkItem(state =>
            {
                try
                {
                    using (WebClientEx client = new WebClientEx())
                    {
                        client.Timeout = 10000;
                        client.DownloadString(url);
                    }
                }
                catch (Exception)
                {
                }
            });
        }
    }
}
