/*
 * Uploads one local file to an OSS bucket with a single signed PUT request. The signature is
 * HMAC-SHA1 over the method, an empty Content-MD5, the content type, the date and the bucket/key
 * resource. The object goes under dub/ with the file's base name, so two files with the same name
 * overwrite each other.
 */
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Aliyun.OSS.Samples
{
    public class PutObjectSample
    {
        /// <summary>
        /// 上传文件到 OSS（PUT Object，OSS 签名），返回对象名
        /// </summary>
        public static string PutObjectWithHeader(string bucketName, string fileName)
        {
            // For example, C:\a\b.mp3 becomes dub/b.mp3.
            string key = "dub/" + Path.GetFileName(fileName);
            string contentType = "audio/mpeg";
            DateTime now = DateTime.UtcNow;
            // The date is formatted as RFC 1123 GMT and must equal the Date header sent below,
            // which is why both come from the same now value.
            string stringToSign = "PUT\n\n" + contentType + "\n" + now.ToString("r") + "\n/" + bucketName + "/" + key;
            string signature;
            using (HMACSHA1 hmac = new HMACSHA1(Encoding.UTF8.GetBytes(Config.AccessKeySecret)))
            {
                signature = Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(stringToSign)));
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create("https://" + bucketName + "." + Config.Endpoint + "/" + key);
            request.Method = "PUT";
            request.ContentType = contentType;
            // HttpWebRequest writes Date in RFC 1123 GMT form, matching the signed string.
            request.Date = now;
            request.Headers.Add("Authorization", "OSS " + Config.AccessKeyId + ":" + signature);
            // The whole file is read into memory before sending.
            byte[] data = File.ReadAllBytes(fileName);
            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            // The response is disposed at once; a non-success status throws a WebException, so
            // reaching the return means the server accepted the upload.
            using (request.GetResponse())
            {
            }
            return key;
        }
    }
}
