/*
 * Signs GET and POST requests with an HMAC-SHA256 signature and sends them over HttpWebRequest.
 * HttpGet and HttpPost only choose the method and body and pass through to DoHttp. DoHttp writes
 * the key, a millisecond timestamp, a random nonce and the signed-header list into the caller's
 * headers dictionary, then calls Sign over those same headers, so Sign must run after every signed
 * header is set. It then builds the URL and form body with Encode. Sign reads the raw query and
 * form values, while the request carries URL-encoded ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Web;
using aliyun_api_gateway_sdk.Constant;

namespace aliyun_api_gateway_sdk.Util
{
    /// <summary>
    /// 阿里云 API 网关的签名请求
    /// </summary>
    public class HttpUtil
    {
        /// <summary>
        /// Passes null as the body, so Sign sees only the query parameters and no request stream is
        /// written.
        /// </summary>
        public static HttpWebResponse HttpGet(String host, String path, String appKey, String appSecret, int timeout, Dictionary<String, String> headers, Dictionary<String, String> querys, List<String> signHeaderPrefixList)
        {
            return DoHttp(HttpMethod.GET, host, path, appKey, appSecret, timeout, headers, querys, null, signHeaderPrefixList);
        }

        /// <summary>
        /// Form fields in bodys are sent URL-encoded in the request body and also merged with
        /// querys into the signed string.
        /// </summary>
        public static HttpWebResponse HttpPost(String host, String path, String appKey, String appSecret, int timeout, Dictionary<String, String> headers, Dictionary<String, String> querys, Dictionary<String, String> bodys, List<String> signHeaderPrefixList)
        {
            return DoHttp(HttpMethod.POST, host, path, appKey, appSecret, timeout, headers, querys, bodys, signHeaderPrefixList);
        }

        /// <summary>
        /// Adds X-Ca-Key, X-Ca-Timestamp, X-Ca-Nonce, X-Ca-Signature-Headers and X-Ca-Signature, then
        /// sends the request. An error status still returns its response.
        /// </summary>
        private static HttpWebResponse DoHttp(String method, String host, String path, String appKey, String appSecret, int timeout, Dictionary<String, String> headers, Dictionary<String, String> querys, Dictionary<String, String> bodys, List<String> signHeaderPrefixList)
        {
            // Writes into the caller's dictionary, so headers must be non-null and writable, and
            // it still holds the signing headers after the call.
            headers[SystemHeader.X_CA_KEY] = appKey;
            // Milliseconds since the Unix epoch in UTC; for example, 1.5 seconds after the epoch
            // gives "1500".
            headers[SystemHeader.X_CA_TIMESTAMP] = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds).ToString();
            headers[SystemHeader.X_CA_NONCE] = Guid.NewGuid().ToString();
            // The ordinal sort fixes one order that is used both for the X-Ca-Signature-Headers
            // value and for the name:value lines in Sign, so the two always agree; for example,
            // ["b","a"] becomes "a,b".
            List<String> signHeaders = signHeaderPrefixList.OrderBy(h => h, StringComparer.Ordinal).ToList();
            headers[SystemHeader.X_CA_SIGNATURE_HEADERS] = String.Join(",", signHeaders);
            // Must be the last header written before signing, because a signed header changed
            // later would no longer match the signature.
            headers[SystemHeader.X_CA_SIGNATURE] = Sign(method, path, appSecret, headers, querys, bodys, signHeaders);

            String url = host + path;
            // An empty query dictionary adds no "?", the same as Sign, which adds none when there
            // are no parameters.
            if (querys != null && querys.Count > 0)
            {
                url += "?" + Encode(querys);
            }
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = method;
            request.Timeout = timeout;
            // Headers.Add throws for restricted names, so Accept and Content-Type are set through
            // their own properties instead.
            foreach (KeyValuePair<String, String> header in headers)
            {
                if (HttpHeader.HTTP_HEADER_ACCEPT.Equals(header.Key))
                {
                    request.Accept = header.Value;
                }
                else if (HttpHeader.HTTP_HEADER_CONTENT_TYPE.Equals(header.Key))
                {
                    request.ContentType = header.Value;
                }
                else
                {
                    request.Headers.Add(header.Key, header.Value);
                }
            }
            if (bodys != null && bodys.Count > 0)
            {
                // The body uses the same UTF-8 URL-encoded form as the query string; its
                // Content-Type comes only from the caller's headers.
                byte[] data = Encoding.UTF8.GetBytes(Encode(bodys));
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
            }
            try
            {
                return (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex)
            {
                // No response means a transport failure such as a timeout, so the exception is
                // rethrown; an HTTP error status carries a response, which the caller must read
                // and dispose.
                if (ex.Response == null)
                {
                    throw;
                }
                return (HttpWebResponse)ex.Response;
            }
        }

        /// <summary>
        /// Base64 HMAC-SHA256 with appSecret over: method, Accept, Content-MD5, Content-Type and Date
        /// lines, one "name:value" line per signed header, then the path with the query and form
        /// values sorted by name.
        /// </summary>
        private static String Sign(String method, String path, String appSecret, Dictionary<String, String> headers, Dictionary<String, String> querys, Dictionary<String, String> bodys, List<String> signHeaders)
        {
            StringBuilder sb = new StringBuilder();
            sb.Append(method).Append("\n");
            foreach (String name in new String[] { HttpHeader.HTTP_HEADER_ACCEPT, HttpHeader.HTTP_HEADER_CONTENT_MD5, HttpHeader.HTTP_HEADER_CONTENT_TYPE, HttpHeader.HTTP_HEADER_DATE })
            {
                // A missing header leaves value null, and Append(null) adds nothing, so that line
                // is just "\n".
                String value;
                headers.TryGetValue(name, out value);
                sb.Append(value).Append("\n");
            }
            foreach (String name in signHeaders)
            {
                String value;
                headers.TryGetValue(name, out value);
                sb.Append(name).Append(":").Append(value).Append("\n");
            }
            // Query and form values share one ordinal-sorted map; a form field with the same name
            // as a query field replaces it, because bodys is copied second.
            SortedDictionary<String, String> parameters = new SortedDictionary<String, String>(StringComparer.Ordinal);
            foreach (Dictionary<String, String> dict in new Dictionary<String, String>[] { querys, bodys })
            {
                if (dict != null)
                {
                    foreach (KeyValuePair<String, String> p in dict)
                    {
                        parameters[p.Key] = p.Value;
                    }
                }
            }
            sb.Append(path);
            if (parameters.Count > 0)
            {
                // Empty or null values sign as the bare name; for example, {b:"2", a:""} gives
                // "?a&b=2".
                sb.Append("?").Append(String.Join("&", parameters.Select(p => String.IsNullOrEmpty(p.Value) ? p.Key : p.Key + "=" + p.Value)));
            }
            // The key is the UTF-8 bytes of appSecret, and the digest is returned Base64 encoded.
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(appSecret)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(sb.ToString())));
            }
        }

        private static String Encode(Dictionary<String, String> values)
        {
            // Keys and values are UTF-8 URL-encoded in the dictionary's own order; a null value is
            // sent as empty, so key "k" with null becomes "k=".
            return String.Join("&", values.Select(p => HttpUtility.UrlEncode(p.Key, Encoding.UTF8) + "=" + HttpUtility.UrlEncode(p.Value ?? "", Encoding.UTF8)));
        }
    }
}
