/*
 * Checks the building blocks that the screens rely on: splitting text into parts and caching the
 * list, the engine's parameter string, API gateway signing of form posts, iFly WebSocket auth
 * URLs, text file encoding detection, and WAV headers. Each signature test rebuilds the expected
 * string to sign by hand and compares it with Hmac256. Relative file names resolve inside the
 * fixture's temp folder.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using aliyun_api_gateway_sdk.Util;
using elteNia.model;
using elteNia.util;
using NAudio.Wave;
using Xunit;

namespace elteNia.Tests
{
    /// <summary>
    /// The rules the screens rest on.
    /// </summary>
    [Collection("app")]
    public class RuleTests
    {
        /// <summary>
        /// Returns Base64 of the HMAC-SHA256 of the UTF-8 text under the UTF-8 key; the signing
        /// tests recompute the expected signature with it.
        /// </summary>
        private static string Hmac256(string key, string text)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.UTF8.GetBytes(text)));
            }
        }

        [Fact]
        public void GetAllPartSplitsPausesTonesAndTextOnce()
        {
            // From the asserts: text up to the first tag stays one part with its CR LF, each [n秒]
            // is a pause of n seconds, (p500) stays inside its text, each [..提示音] is a file part
            // bg/<name>.wav with zero time, and the line breaks between tags leave no part of
            // their own.
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter { Ptext = "第一句\r\n第二句[0.5秒][1秒]\r\n[2秒]中(p500)间[30秒][60秒][经典提示音]\r\n[机场提示音]结尾" };
            List<Part> parts = paramter.getAllPart();

            Assert.Equal(new[] { "第一句\r\n第二句", null, null, null, "中(p500)间", null, null, null, null, "结尾" }, parts.Select(p => p.Text));
            Assert.Equal(new[] { 0, 0.5, 1, 2, 0, 30, 60, 0, 0, 0 }, parts.Select(p => p.Time.TotalSeconds));
            Assert.Equal("bg/经典提示音.wav", parts[7].FileName);
            Assert.Equal("bg/机场提示音.wav", parts[8].FileName);
            Assert.All(parts.Where(p => p.FileName == null && p.Text == null), p => Assert.True(p.Time > TimeSpan.Zero));
            Assert.All(parts, p => Assert.Null(p.param));

            // getAllPart keeps the list from its first call, so changing Ptext afterwards returns
            // the same list; only setAllPart replaces it.
            paramter.Ptext = "改了";
            Assert.Same(parts, paramter.getAllPart());
            List<Part> other = new List<Part>();
            paramter.setAllPart(other);
            Assert.Same(other, paramter.getAllPart());
            // With Ptext never set, getAllPart gives an empty list, not null and not an exception.
            Assert.Empty(new KDXFText2SoundParamter().getAllPart());
        }

        [Fact]
        public void ParamterStrIsTheEnginesKeyValueList()
        {
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter { Voice_name = "xiaoxin", Text_encoding = "gb2312", Sample_rate = 16000, Speed = 60, Volume = 70, Pitch = 40, Rdn = 2 };
            // paramterStr writes each engine field as "name = value", joins them with ", " and
            // keeps this fixed order.
            Assert.Equal("voice_name = xiaoxin, text_encoding = gb2312, sample_rate = 16000, speed = 60, volume = 70, pitch = 40, rdn = 2", paramter.paramterStr());
        }

        [Fact]
        public async Task HttpPostSignsHeadersQueryAndForm()
        {
            // Gets a free loopback port the same way AppFolder does, for a one-off HttpListener.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            string host = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(host + "/");
            listener.Start();
            // Takes exactly one request on a background thread and returns its headers and body
            // for the asserts.
            Task<Tuple<NameValueCollection, string>> received = Task.Run(() =>
            {
                HttpListenerContext context = listener.GetContext();
                string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                context.Response.Close();
                return Tuple.Create(context.Request.Headers, body);
            });

            Dictionary<string, string> headers = new Dictionary<string, string>();
            headers.Add("Content-Type", "application/x-www-form-urlencoded; charset=utf-8");
            headers.Add("Accept", "application/json; charset=utf-8");
            // The expected string to sign reads a-header1 from this dictionary, after
            // Utf8ToIso88591, rather than from the headers the listener received.
            headers.Add("b-header2", MessageDigestUtil.Utf8ToIso88591("headervalue1"));
            headers.Add("a-header1", MessageDigestUtil.Utf8ToIso88591("headervalue2处理"));
            Dictionary<string, string> querys = new Dictionary<string, string>();
            querys.Add("b-query2", "queryvalue2");
            querys.Add("a-query1", "queryvalue1");
            Dictionary<string, string> bodys = new Dictionary<string, string>();
            bodys.Add("text", "你好 & 再见");
            bodys.Add("empty", "");
            // X-Ca-Timestamp is listed as a signed header but never set here, so HttpPost must add
            // it itself; the response is closed at once.
            HttpUtil.HttpPost(host, "/xfDub/ttsMy", "key", "secret", 5000, headers, querys, bodys, new List<string> { "X-Ca-Timestamp", "b-header2", "a-header1" }).Close();
            Tuple<NameValueCollection, string> request = await received;
            NameValueCollection sent = request.Item1;
            listener.Stop();

            // The body is UTF-8 URL-encoded with lowercase hex and + for spaces, fields stay in
            // insertion order, and an empty value is sent as "empty=".
            Assert.Equal("text=%e4%bd%a0%e5%a5%bd+%26+%e5%86%8d%e8%a7%81&empty=", request.Item2);
            Assert.Equal("key", sent["X-Ca-Key"]);
            // Signed header names come sorted ordinally: X-Ca-Timestamp sorts ahead of a-header1
            // because uppercase letters sort before lowercase ones.
            Assert.Equal("X-Ca-Timestamp,a-header1,b-header2", sent["X-Ca-Signature-Headers"]);
            // Built in the API gateway layout: method, Accept, an empty Content-MD5 line,
            // Content-Type, an empty Date line, and each signed header as name:value. Then comes
            // the path with query and form fields merged and sorted by name, not URL-encoded, with
            // the empty field written as its bare name.
            string stringToSign = "POST\napplication/json; charset=utf-8\n\napplication/x-www-form-urlencoded; charset=utf-8\n\n"
                + "X-Ca-Timestamp:" + sent["X-Ca-Timestamp"] + "\na-header1:" + headers["a-header1"] + "\nb-header2:" + sent["b-header2"] + "\n"
                + "/xfDub/ttsMy?a-query1=queryvalue1&b-query2=queryvalue2&empty&text=你好 & 再见";
            Assert.Equal(Hmac256("secret", stringToSign), sent["X-Ca-Signature"]);
        }

        [Fact]
        public void IFlyAuthUrlCarriesASignatureOfHostDateAndRequestLine()
        {
            // getAuthUrl appends host, date and authorization to the URL. Authorization is Base64
            // of a text that names the key, the algorithm and the signed headers, plus the
            // HMAC-SHA256 of host, date and the GET request line under the secret.
            string url = IFlyAuth.getAuthUrl("wss://tts-api.xfyun.cn/v2/tts", "apiSecret", "apiKey", "tts-api.xfyun.cn");
            Assert.StartsWith("wss://tts-api.xfyun.cn/v2/tts?", url);
            NameValueCollection query = HttpUtility.ParseQueryString(new Uri(url).Query);
            Assert.Equal("tts-api.xfyun.cn", query["host"]);
            // date has to parse as the current time; one minute leaves room for the call and the
            // clock.
            Assert.True(DateTime.Now - DateTime.Parse(query["date"]) < TimeSpan.FromMinutes(1));
            string signature = Hmac256("apiSecret", "host: tts-api.xfyun.cn\ndate: " + query["date"] + "\nGET /v2/tts HTTP/1.1");
            Assert.Equal("api_key=\"apiKey\", algorithm=\"hmac-sha256\", headers=\"host date request-line\", signature=\"" + signature + "\"",
                Encoding.UTF8.GetString(Convert.FromBase64String(query["authorization"])));
        }

        [Fact]
        public void EncodingTypeDetectsUtf8AndUnicodeForTxtRead()
        {
            File.WriteAllText("ascii.txt", "abc", new UTF8Encoding(false));
            File.WriteAllText("bom.txt", "文本", new UTF8Encoding(true));
            File.WriteAllText("le.txt", "文本", Encoding.Unicode);
            File.WriteAllText("be.txt", "文本", Encoding.BigEndianUnicode);
            // A BOM-less ASCII file and a UTF-8 BOM file both count as UTF-8. The two UTF-16 BOMs
            // select Unicode or BigEndianUnicode, and TxtRead decodes each file back to the text
            // that was written.
            Assert.Equal(Encoding.UTF8, EncodingType.GetType("ascii.txt"));
            Assert.Equal(Encoding.UTF8, EncodingType.GetType("bom.txt"));
            Assert.Equal(Encoding.Unicode, EncodingType.GetType("le.txt"));
            Assert.Equal(Encoding.BigEndianUnicode, EncodingType.GetType("be.txt"));
            Assert.Equal(new[] { "abc", "文本", "文本", "文本" }, new[] { "ascii.txt", "bom.txt", "le.txt", "be.txt" }.Select(TxtUtil.TxtRead));
        }

        [Fact]
        public void WaveHeaderDescribesThePcmData()
        {
            // The arguments are 16000 Hz, 1 channel, 16 bits, 32000 bytes per second and 640 data
            // bytes. The RIFF size is 36 + 640 = 676. At 32000 bytes/s, 640 bytes last 20 ms, and
            // NAudio confirms this by reading the header followed by 640 zero bytes.
            byte[] header = WaveHeaderUtil.getWaveFileHeader(16000, 1, 16, 32000, 640);
            Assert.Equal(44, header.Length);
            Assert.Equal("RIFF", Encoding.ASCII.GetString(header, 0, 4));
            Assert.Equal(36 + 640, BitConverter.ToInt32(header, 4));
            Assert.Equal("WAVEfmt ", Encoding.ASCII.GetString(header, 8, 8));
            Assert.Equal("data", Encoding.ASCII.GetString(header, 36, 4));
            Assert.Equal(640, BitConverter.ToInt32(header, 40));
            using (WaveFileReader reader = new WaveFileReader(new MemoryStream(header.Concat(new byte[640]).ToArray())))
            {
                Assert.Equal(new WaveFormat(16000, 16, 1), reader.WaveFormat);
                Assert.Equal(TimeSpan.FromMilliseconds(20), reader.TotalTime);
            }
        }
    }
}
