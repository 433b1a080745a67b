/*
 * Converts a text part into an audio file by one of two routes. WebTTSWS signs a WebSocket URL,
 * sends the whole text in one frame when the socket opens, and appends each base64 audio chunk it
 * receives to a 16 kHz, 16-bit mono WAV file; the calling thread blocks on a semaphore until the
 * Closed or Error handler releases it. That route keeps its socket, writer, file name and
 * parameters in static fields shared with the event handlers, so calls to it must not overlap. T2S
 * instead posts the text and voice settings to a backend path chosen by the voice-name prefix and
 * downloads the result, and "x_" voices go through a request id and a polled download. The
 * remaining helpers map settings to a synthesis dictionary, download a URL to a file, and post a
 * multipart form.
 */
using NAudio.Wave;
using Newtonsoft.Json.Linq;
using SuperSocket.ClientEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Authentication;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Web;
using WebSocket4Net;
using elteNia.api;
using elteNia.Properties;
using elteNia.util;

namespace elteNia.business
{
    internal class KDXFT2S_Web
    {
        /// <summary>
        /// ws 语音合成
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="fileName"></param>
        public static void WebTTSWS(model.KDXFText2SoundParamter paramter, model.Part part, string fileName)
        {

            try
            {

                // Initial count 0 and maximum 1, so WaitOne below blocks until a handler releases
                // once; the handlers null the field after releasing, so a second event (Error
                // followed by Closed) skips the release.
                semaphore = new Semaphore(0, 1);

                string url = "wss://tts-api.xfyun.cn/v2/tts";


                // The part's own settings take precedence over the shared defaults; the chosen
                // object goes into a static field because Websocket_Opened reads it later, on the
                // socket's thread.
                if (part.param != null)
                {
                    kDXFText2SoundParamter = part.param;
                }
                else
                {
                    kDXFText2SoundParamter = paramter;

                }

                // This writes the text into whichever object was chosen, so the passed-in defaults
                // are changed when the part has no own settings.
                kDXFText2SoundParamter.Ptext = part.Text;

                // Stored statically so the message handler knows where to create the WAV file on
                // the first audio frame.
                fileName_ = fileName;

                var APISecret = Aliyun.OSS.Samples.Config.iFly_tts_APISecret;
                var APIKey = Aliyun.OSS.Samples.Config.iFly_tts_APIKey;

                // The key pair comes from the chosen object, like the app id in Websocket_Opened.
                if (kDXFText2SoundParamter.ServerKeyAndSecret != null)
                {
                    APISecret = kDXFText2SoundParamter.ServerKeyAndSecret.secretKey;
                    APIKey = kDXFText2SoundParamter.ServerKeyAndSecret.appKey;
                }

                var host = "tts-api.xfyun.cn";

                // The key pair signs the request, and host has to match the host in url.
                string authUrl = IFlyAuth.getAuthUrl(url, APISecret, APIKey, host);

                // All handlers are attached before Open, so the Opened event cannot fire before
                // its handler is there.
                websocket = new WebSocket(authUrl);
                websocket.Opened += Websocket_Opened;
                websocket.Error += Websocket_Error;
                websocket.Closed += Websocket_Closed;
                websocket.MessageReceived += Websocket_MessageReceived;
                websocket.Open();
                // No timeout: the call returns only after Closed or Error has run and released the
                // semaphore.
                semaphore.WaitOne();


            }
            catch
            {
                // Thrown on, so doT2S marks the part as failed instead of keeping a missing file.
                throw;
            }

        }



        /// <summary>
        /// Each WebTTSWS call replaces these static fields, and the handlers read whatever the
        /// latest call set.
        /// </summary>
        private static WebSocket websocket;

        private static Semaphore semaphore;

        private static model.KDXFText2SoundParamter kDXFText2SoundParamter;

        private static string fileName_;

        /// <summary>
        /// Created on the first audio frame, then disposed and reset to null by Closed or Error, so
        /// each call starts a new file.
        /// </summary>
        private static WaveFileWriter writer;

        /// <summary>
        /// Each frame is JSON with code, sid, message and a data object holding base64 audio and a
        /// status; status "2" marks the last frame.
        /// </summary>
        private static void Websocket_MessageReceived(object sender, MessageReceivedEventArgs e)
        {
            try
            {

                JObject result = JObject.Parse(e.Message);


                // A frame missing any of these keys gives null here and throws; the empty catch
                // below drops that frame.
                var code = result.GetValue("code").ToString();
                var sid = result.GetValue("sid").ToString();
                var message = result.GetValue("message").ToString();

                // Any nonzero code closes the socket without writing audio; the Closed handler
                // then disposes the writer and releases the caller, so the next call cannot start
                // before this socket has closed.
                if (!"0".Equals(code))
                {
                    websocket.Close();
                    return;
                }

                // data is turned back into a string and parsed again as its own JObject.
                JObject data = JObject.Parse(result.GetValue("data").ToString());

                byte[] audio = Convert.FromBase64String(data.GetValue("audio").ToString());

                //创建文件
                if (writer == null) writer = new WaveFileWriter(fileName_, new WaveFormat(16000, 16, 1));

                writer.Write(audio, 0, audio.Length);
                // Flushing after each chunk keeps what has arrived on disk even if a later frame
                // fails.
                writer.Flush();

                var status = data.GetValue("status").ToString();

                // On the last frame the socket is closed and the writer closed; the Closed handler
                // then disposes it and wakes the caller.
                if ("2".Equals(status))
                {

                    websocket.Close();

                    writer.Close();

                }

            }
            catch
            {

            }

        }

        /// <summary>
        /// The writer is disposed before the release, so the file is complete by the time WebTTSWS
        /// returns.
        /// </summary>
        private static void Websocket_Closed(object sender, EventArgs e)
        {
            try
            {

                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }


                if (semaphore != null)
                {
                    semaphore.Release();
                    semaphore = null;
                }

            }
            catch
            {

            }

        }

        /// <summary>
        /// Same cleanup as Closed; whichever handler runs first releases the caller, and the null
        /// checks make the other do nothing.
        /// </summary>
        private static void Websocket_Error(object sender, SuperSocket.ClientEngine.ErrorEventArgs e)
        {

            try
            {

                if (writer != null)
                {
                    writer.Dispose();
                    writer = null;
                }

                if (semaphore != null)
                {
                    semaphore.Release();
                    semaphore = null;
                }

            }
            catch
            {

            }


        }

        /// <summary>
        /// Builds the single request frame: common carries the app id, business the encoding,
        /// voice, pitch and speed, and data the status and base64 text.
        /// </summary>
        private static void Websocket_Opened(object sender, EventArgs e)
        {
            try
            {

                JObject data_param = new JObject();
                JObject business = new JObject();
                JObject common = new JObject();

                JObject data = new JObject();

                var appid = Aliyun.OSS.Samples.Config.iFly_tts_APPID;

                if (kDXFText2SoundParamter.ServerKeyAndSecret != null)
                {

                    appid = kDXFText2SoundParamter.ServerKeyAndSecret.appId;

                }

                //合成参数
                var vicn = kDXFText2SoundParamter.Voice_name.Replace("WebTTSWS_", "");

                common.Add("app_id", appid);

                business.Add("aue", "raw");
                business.Add("tte", "UTF8");
                business.Add("ent", "intp65");
                business.Add("vcn", vicn);
                business.Add("pitch", kDXFText2SoundParamter.Pitch);
                business.Add("speed", kDXFText2SoundParamter.Speed);

                var text = kDXFText2SoundParamter.Ptext;

                // Only these two pause markers are turned from parentheses into brackets; other
                // parenthesised text is sent unchanged.
                text = text.Replace("(p1000)", "[p1000]").Replace("(p500)", "[p500]");

                data.Add("status", 2);  // 一次写完
                try
                {

                    // If encoding throws, the frame is still sent, just without a text field.
                    data.Add("text", Convert.ToBase64String(Encoding.UTF8.GetBytes(text)));

                }
                catch (Exception err)
                {
                    Console.WriteLine(err.Message);
                }

                //形成参数
                data_param.Add("common", common);
                data_param.Add("business", business);
                data_param.Add("data", data);
                // Replies to this frame arrive in Websocket_MessageReceived.
                websocket.Send(data_param.ToString());
            }
            catch
            {

            }

        }

        /// <summary>
        /// 通用语音合成
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="fileName"></param>
        public static void T2S(model.KDXFText2SoundParamter paramter, model.Part part, string fileName)
        {

            //预处理文本
            var T2S_text = Regex.Replace(part.Text, @"[\r\n]", "。");


            // Stays empty if the voice name matches none of the prefixes below, and the request is
            // then posted with that empty path.
            string API_url = string.Empty;

            if (paramter.Voice_name.StartsWith("base_"))
            {

                API_url = "/xfDub/ttsBase";

            }
            else if (paramter.Voice_name.StartsWith("my_"))
            {

                API_url = "/xfDub/ttsMy";

                // Voices with the "my_" prefix get "[n2]" at the start and "[n1]" after each 电话
                // and 热线, e.g. "电话123" becomes "[n2]电话[n1]123".
                T2S_text = "[n2]" + T2S_text;

                //分开处理数字
                T2S_text = T2S_text.Replace("电话", "电话[n1]").Replace("热线", "热线[n1]");

            }
            else if (paramter.Voice_name.StartsWith("x_"))
            {

                // "x_" voices skip the rest of this method and use the request-id route.
                T2S_X(paramter, part, fileName);

                return;

            }


            Dictionary<string, string> postParamter = new Dictionary<string, string>();

            postParamter.Add("text", T2S_text.Trim());
            postParamter.Add("speed", paramter.Speed.ToString());
            postParamter.Add("volume", paramter.Volume.ToString());
            postParamter.Add("pitch", paramter.Pitch.ToString());
            postParamter.Add("voiceName", paramter.Voice_name);

            // The stored registration code is sent with every synthesis request.
            postParamter.Add("registerCode", Settings.Default.RegisterCode);

            //下载
            ApiUtil.postAndDownload(API_url, postParamter, fileName);

            return;
        }


        /// <summary>
        /// Two steps: the first post returns a request id, then the audio is downloaded by that id
        /// until a valid file exists.
        /// </summary>
        private static void T2S_X(model.KDXFText2SoundParamter paramter, model.Part part, string fileName)
        {

            string API_url = "/xfDub/tts2.0";


            Dictionary<string, string> postParamter = new Dictionary<string, string>();

            //预处理文本
            var T2S_text = Regex.Replace(part.Text, @"[\r\n]", "。");

            postParamter.Add("text", T2S_text.Trim());
            postParamter.Add("speed", paramter.Speed.ToString());
            postParamter.Add("volume", paramter.Volume.ToString());
            postParamter.Add("pitch", paramter.Pitch.ToString());
            postParamter.Add("voiceName", paramter.Voice_name);

            postParamter.Add("registerCode", Settings.Default.RegisterCode);


            var reqId = ApiUtil.post(API_url, postParamter);

            //下载
            DownLoadFile_T2S_X(reqId, fileName);


        }

        //多次下载直到文件有效
        private static void DownLoadFile_T2S_X(string reqId, string fileName)
        {
            var API_url = "/xfDub/tts_download";


            Dictionary<string, string> postParamter = new Dictionary<string, string>();
            postParamter.Add("reqId", reqId);

            //下载
            ApiUtil.postAndDownload(API_url, postParamter, fileName);

            // Re-downloads every 10 seconds; if the server returns no file over 100 bytes within
            // 30 tries, the part fails.
            int times = 0;
            while (!IsRightFile(fileName))
            {

                // After 30 failed checks the method throws, so there are 31 downloads and 30 × 10
                // s = 300 s of sleep at most.
                if (++times > 30)
                {
                    throw new TimeoutException("语音下载超时：" + reqId);
                }
                Thread.Sleep(10000);
                ApiUtil.postAndDownload(API_url, postParamter, fileName);

            }


        }

        /// <summary>
        /// A bad path that makes FileInfo throw counts as not valid, as does a file of 100 bytes or
        /// less.
        /// </summary>
        private static bool IsRightFile(string fileName)
        {

            FileInfo fileInfo = null;
            try
            {

                fileInfo = new FileInfo(fileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }

            return fileInfo != null && fileInfo.Exists && fileInfo.Length > 100;

        }



        /// <summary>
        /// Speed buckets: up to 20 is x-slow, 21–40 slow, 41–60 medium, 61–80 fast and above 80
        /// x-fast; e.g. Speed 55 gives "medium".
        /// </summary>
        private static Dictionary<string, string> getSynthParamter(model.KDXFText2SoundParamter paramter)
        {

            string speed = "medium";

            if (paramter.Speed <= 20)
            {
                speed = "x-slow";
            }
            else if (paramter.Speed > 20 && paramter.Speed <= 40)
            {
                speed = "slow";
            }
            else if (paramter.Speed > 40 && paramter.Speed <= 60)
            {
                speed = "medium";
            }
            else if (paramter.Speed > 60 && paramter.Speed <= 80)
            {
                speed = "fast";
            }
            else if (paramter.Speed > 80)
            {
                speed = "x-fast";
            }

            return new Dictionary<string, string>() {

                {"vcn",paramter.Voice_name },

                {"vol", (paramter.Volume/10).ToString() },

                {"spd", speed },

                {"text_put", paramter.Ptext },
                {"text_type", "cn" }


            };
        }


        /// <summary>
        /// The WebClient is disposed by using even if the download throws.
        /// </summary>
        private static void downLoadMediaFile(string downUrl, string fileName)
        {
            using (var downloader = new WebClient())
            {
                //下载到对应的本地文件地址
                downloader.DownloadFile(downUrl, fileName);
            }

        }

        /// <summary>
        /// Builds the whole multipart body in memory, sets its length, writes it, and returns the
        /// response body read as UTF-8.
        /// </summary>
        private static string HttpPostData(string url, int timeOut, Dictionary<string, string> stringDict)
        {
            string responseContent;
            var memStream = new MemoryStream();


            var webRequest = (HttpWebRequest)WebRequest.Create(url);

            //边界符 
            var boundary = "---------------" + DateTime.Now.Ticks.ToString("x");
            //边界符 
            byte[] beginBoundary = Encoding.ASCII.GetBytes("--" + boundary + "\r\n");
            byte[] endBoundary = Encoding.ASCII.GetBytes("--" + boundary + "--\r\n");




            webRequest.Method = "POST";
            webRequest.Timeout = timeOut;
            // The body is built as multipart parts separated by the boundary.
            webRequest.ContentType = "multipart/form-data; boundary=" + boundary;
            webRequest.KeepAlive = true;
            webRequest.AllowAutoRedirect = true;
            webRequest.UserAgent = "Mozilla/5.0 (Windows NT 10.0; WOW64) AppleWebKit/537.36 (KHTML, like Gecko) Chrome/52.0.2743.116 Safari/537.36";
            // The Host header is set explicitly instead of being taken from url.
            webRequest.Host = "www.xfyun.cn";




            //写入POST数据 
            var stringKeyHeader = "\r\n--" + boundary + "\r\nContent-Disposition: form-data; name=\"{0}\"\r\n\r\n{1}\r\n";

            // Evaluated lazily in the foreach below; values are encoded as UTF-8.
            var result = stringDict.Keys.Select(key => string.Format(stringKeyHeader, key, stringDict[key])).Select(formitem => Encoding.UTF8.GetBytes(formitem));


            foreach (var ba in result)
            {
                memStream.Write(ba, 0, ba.Length);
            }

            //添加最后一个边界 
            memStream.Write(endBoundary, 0, endBoundary.Length);
            // ContentLength must be set before GetRequestStream is called.
            webRequest.ContentLength = memStream.Length;

            var requestStream = webRequest.GetRequestStream();

            // The stream is rewound because the writes left its position at the end.
            memStream.Position = 0;
            var tempBuffer = new byte[memStream.Length];
            memStream.Read(tempBuffer, 0, tempBuffer.Length);
            memStream.Close();

            requestStream.Write(tempBuffer, 0, tempBuffer.Length);

            requestStream.Close();

            // GetResponse throws WebException for error status codes, and nothing here catches it.
            var httpWebResponse = (HttpWebResponse)webRequest.GetResponse();

            using (var httpStreamReader = new StreamReader(httpWebResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")))
            {
                responseContent = httpStreamReader.ReadToEnd();

            }
            httpWebResponse.Close();

            webRequest.Abort();



            return responseContent;
        }
    }




}
