/*
 * Synthesizes speech through the Alibaba Cloud NLS REST endpoint in Shanghai and saves the MP3
 * reply to a file. Constructing SpeechSynthesizerRESTFull first gets an access token from AcsUtil,
 * which calls CreateToken through the Aliyun core SDK with the server-supplied key pair or a
 * built-in one. Synthesis then fixes the format and sample rate and posts a JSON body that carries
 * the app key and the token. Token errors of the two caught kinds and non-audio replies are
 * written to the console instead of thrown, which leaves an empty token or no output file.
 */
using Aliyun.Acs.Core.Profile;
using Aliyun.Acs.Core;
using System.Text;
using RestSharp.Contrib;
using System.Net.Http;
using System.Linq;
using System.IO;
using System;
using Newtonsoft.Json.Linq;
using elteNia.model;
using Newtonsoft.Json;

namespace dub.ali
{
    class AcsUtil
    {
        /// <summary>
        /// Uses appId and secretKey from serverKeyAndSecret as the access key pair when it is
        /// given, otherwise the built-in pair. Returns the token Id from the CreateToken reply, or
        /// an empty string when a caught exception occurs.
        /// </summary>
        public static string GenerateToken(ServerKeyAndSecret serverKeyAndSecret)
        {
            string accessKeyId = "YOUR_ACCESS_KEY_ID";
            string accessKeySecret = "YOUR_ACCESS_KEY_SECRET";
            if(serverKeyAndSecret != null)
            {
                accessKeyId = serverKeyAndSecret.appId;
                accessKeySecret = serverKeyAndSecret.secretKey;
            }
            string token = string.Empty;
            IClientProfile profile = DefaultProfile.GetProfile("cn-shanghai", accessKeyId, accessKeySecret);
            if(serverKeyAndSecret != null)
            {
                profile = DefaultProfile.GetProfile("cn-shanghai", serverKeyAndSecret.appId, serverKeyAndSecret.secretKey);
            }
            DefaultAcsClient client = new DefaultAcsClient(profile);
            try
            {
                #region -- 通用Request的例子 --
                var tokenRequest = new CommonRequest();
                tokenRequest.Domain = "nls-meta.cn-shanghai.aliyuncs.com";
                tokenRequest.Version = "2019-02-28";
                tokenRequest.Action = "CreateToken";

                CommonResponse cr = client.GetCommonResponse(tokenRequest);
                // The JSON reply is mapped onto CommonResponseData and only Token.Id is kept, so
                // each new SpeechSynthesizerRESTFull requests a fresh token.
                token = Newtonsoft.Json.JsonConvert.DeserializeObject<CommonResponseData>(cr.Data).Token.Id;

                #endregion

            }
            catch (System.Runtime.Remoting.ServerException e)
            {
                System.Console.WriteLine(e.ToString());
            }
            catch (Aliyun.Acs.Core.Exceptions.ClientException e)
            {
                System.Console.WriteLine(e.ToString());
            }
            return token;
        }
    }


    /// <summary>
    /// Shape of the CreateToken JSON reply, matched to Json.NET by property name.
    /// </summary>
    class CommonResponseData
    {

        public string NlsRequestId { get; set; }

        public string RequestId { get; set; }

        public CommonResponseDataToken Token { get; set; }
    }
    class CommonResponseDataToken
    {
        public long ExpireTime { get; set; }
        public string Id { get; set; }
        public string UserId { get; set; }
    }

    class SpeechSynthesizerRESTFull
    {

        /// <summary>
        /// Replaced by serverKeyAndSecret.appKey when one is given. token is filled once in the
        /// constructor and reused by every request of this instance.
        /// </summary>
        private string appKey = "YOUR_NLS_APP_KEY";
        private string token = string.Empty;
        public SpeechSynthesizerRESTFull(ServerKeyAndSecret serverKeyAndSecret)
        {
            if (serverKeyAndSecret != null)
            {
                appKey = serverKeyAndSecret.appKey;
            }
            GenerateToken(serverKeyAndSecret);
        }
        private void GenerateToken(ServerKeyAndSecret serverKeyAndSecret)
        {
            token = AcsUtil.GenerateToken(serverKeyAndSecret);
        }
        /// <summary>
        /// Builds the body from the arguments and posts it synchronously by blocking on Result. The
        /// file is written only for a success status whose Content-Type is exactly audio/mpeg. A
        /// type with parameters, or any error status, prints the status and body instead and leaves
        /// audioSaveFile unwritten.
        /// </summary>
        public void processPOSTRequest(string text, string audioSaveFile, string format, int sampleRate,
            string voice, int volume, int speech_rate, int pitch_rate)
        {
            //创建HttpClient
            /*
             * 服务端在对请求内容作用SSL加密后并发送，这样可以防止请求内容在公网上的窃取和篡改，从而增加系统的安全性；
             * HTTP也支持不用SSL加密的处理。
             */
            String url = "https://nls-gateway.cn-shanghai.aliyuncs.com/stream/v1/tts";

            //设置HTTP POST请求参数必须采用POST方法
            JObject body = new JObject();
            body["appkey"] = appKey;
            body["token"] = token;
            body["text"] = text;
            body["format"] = format;
            body["sample_rate"] = sampleRate;
            body["voice"] = voice;
            body["volume"] = volume;
            body["speech_rate"] = speech_rate;
            body["pitch_rate"] = pitch_rate;
            StringContent requestBody = new StringContent(body.ToString(), UTF8Encoding.UTF8, "application/json");

            System.Net.Http.HttpClient httpClient = new System.Net.Http.HttpClient();
            HttpResponseMessage response = httpClient.PostAsync(url, requestBody).Result;

            string contentType = null;

            if (response.IsSuccessStatusCode)
            {
                // 处理成功
                string[] values = response.Content.Headers.GetValues("Content-Type").ToArray();
                if (values.Length != 0)
                {
                    contentType = values.First();
                }
            }
            if ("audio/mpeg".Equals(contentType))
            {
                byte[] bytes = response.Content.ReadAsByteArrayAsync().Result;

                //写入文件
                using (FileStream fs = new FileStream(audioSaveFile, FileMode.Create))
                {
                    fs.Write(bytes, 0, bytes.Length);
                    fs.Flush();
                }

                Console.WriteLine("The POST request succeed!");
            }
            else
            {
                //ContentType非预期，打印接口返回内容，可能包含错误原因
                Console.WriteLine("Response status code and reason phrase: " + response.StatusCode + " " + response.ReasonPhrase);
                String errorResult = response.Content.ReadAsStringAsync().Result;
                Console.WriteLine("The POST request failed: " + errorResult);
            }
            response.Dispose();
            httpClient.Dispose();

        }
        public void Synthesis(string text, string audioSaveFile, string voice, int volume, int speech_rate, int pitch_rate)
        {
            // Prints the text percent-encoded, with spaces as %20, * as %2A and ~ left literal,
            // for display only; the request body carries the raw text.
            Console.WriteLine(HttpUtility.UrlEncode(text, System.Text.Encoding.UTF8)
            .Replace("+", "%20")
            .Replace("*", "%2A")
            .Replace("%7E", "~"));
            // Format and sample rate are fixed here, so every file written is 16 kHz MP3.
            string format = "mp3";
            int sampleRate = 16000;
            processPOSTRequest(text, audioSaveFile, format, sampleRate, voice, volume, speech_rate, pitch_rate);
        }
    }
}
