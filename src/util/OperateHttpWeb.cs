/*
 * Wraps plain HTTP downloads through WebClientEx, which turn any exception into false or an empty
 * string, and the two registration checks, which post the stored registration code through
 * ApiUtil.post and return the server's reply text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using elteNia.api;
using elteNia.webClient;

namespace elteNia.util
{
    class OperateHttpWeb
    {
        /// <summary>
        /// 下载文件，成功返回 true
        /// </summary>
        public static bool HttpDownload(string url, string path)
        {
            try
            {
                using (WebClientEx client = new WebClientEx())
                {
                    client.Timeout = 60000;
                    client.DownloadFile(url, path);
                }
                return true;
            }
            catch (Exception)
            {
                // Every exception becomes false and its cause is not kept, whether it comes from a
                // bad URL, a timeout or a path that cannot be written.
                return false;
            }
        }

        /// <summary>
        /// 读取网页内容，失败返回空字符串
        /// </summary>
        public static string GetUrltoHtml(string url, string encodingName)
        {
            try
            {
                using (WebClientEx client = new WebClientEx())
                {
                    client.Timeout = 30000;
                    // Encoding.GetEncoding throws for an unknown name, and the catch turns that
                    // into an empty string too, so an empty result cannot be told apart from an
                    // empty page.
                    client.Encoding = Encoding.GetEncoding(encodingName);
                    return client.DownloadString(url);
                }
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// 验证注册码，返回服务器的回复，含 success 为有效
        /// </summary>
        public static string Verification()
        {
            return registerCodePost("/sysRegister/verification");
        }

        /// <summary>
        /// 注册，返回服务器的回复，含 fail 为失败
        /// </summary>
        public static string Register()
        {
            return registerCodePost("/sysRegister/register");
        }

        /// <summary>
        /// Both registration calls send the single form field registerCode from the user settings.
        /// A null reply from ApiUtil.post becomes an empty string, which contains neither success
        /// nor fail.
        /// </summary>
        private static string registerCodePost(string path)
        {
            Dictionary<string, string> bodys = new Dictionary<string, string>();
            bodys.Add("registerCode", Properties.Settings.Default.RegisterCode);
            return ApiUtil.post(path, bodys) ?? "";
        }
    }
}
