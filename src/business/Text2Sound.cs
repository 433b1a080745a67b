/*
 * Turns the text parts of a KDXFText2SoundParamter into audio files, one per Part, choosing a
 * speech engine from the prefix of the voice name. DoText2Sound first fetches credentials from the
 * gateway for the root voice and for each distinct part voice. It then handles the parts in order:
 * each non-blank part is looked up in the SQLite cache_table, synthesized on a miss, recorded in
 * the cache, and its audio path is stored in part.FileName. Engine output goes to GUID-named files
 * under temp. An exception in a part sets its FileName to null and Time to zero, and a usage log
 * goes to AlibabaLog at the end.
 */
using Baidu.Aip.Speech;
using Newtonsoft.Json;
using Amazon.Polly;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using elteNia.log;
using elteNia.model;
using elteNia.speech;
using elteNia.sqlLite;
using TencentCloud.Aai.V20180522.Models;
using System.Net.Http;
using elteNia.util;

namespace elteNia.business
{
    class Text2Sound
    {
        #region 讯飞
        /// <summary>
        /// The native entry point is bound twice so the build that matches the process bitness can
        /// be chosen at run time. Both take the parameter string and the text, and KDXF_T2S treats
        /// a non-zero return as failure.
        /// </summary>
        [DllImport(@"x86\\Win32Project1.dll", EntryPoint = "text_to_speech_me", CharSet = CharSet.Ansi, SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int text_to_speech_me_x86(string param, string ptext);

        [DllImport(@"x64\\Win32Project1.dll", EntryPoint = "text_to_speech_me", CharSet = CharSet.Ansi, SetLastError = true,
            CallingConvention = CallingConvention.StdCall)]
        private static extern int text_to_speech_me_x64(string param, string ptext);
        #endregion

        #region  baidu
        /// <summary>
        /// Created with built-in keys. Baidu_T2S replaces it when server credentials exist, and the
        /// replacement stays for later parts and for Baidu_T2SRepeat.
        /// </summary>
        Tts _ttsClient;
        public Text2Sound()
        {
            _ttsClient = new Tts("YOUR_BAIDU_API_KEY", "YOUR_BAIDU_SECRET_KEY"); // 初始化AipSpeech
        }
        #endregion
        /// <summary>
        /// 文字转语音
        /// </summary>
        /// <param name="paramter"></param>
        /// <returns></returns>
        public bool DoText2Sound(KDXFText2SoundParamter paramter)
        {
            // On Windows versions below 6 a certificate callback is installed for the whole
            // process and stays installed after this call.
            if (Environment.OSVersion.Version.Major < 6)
            {
                ServicePointManager.ServerCertificateValidationCallback = new System.Net.Security.RemoteCertificateValidationCallback(CheckValidationResult);
            }
            // The parts in this list are the objects that receive credentials and file names;
            // PrepareKeyAndSecret calls getAllPart again only to count parts for WebTTSWS_ voices.
            List<Part> li = paramter.getAllPart();
            // Credentials are fetched before any synthesis, because several engine methods read
            // ServerKeyAndSecret from the root or part parameters.
            PrepareKeyAndSecret(paramter, li);
            for (int n = 0; n < li.Count; n++)
            {
                // Parts run one after another. A failure in one part does not stop the rest,
                // because doT2S catches its own exceptions.
                doT2S(paramter, li.ElementAt(n), n);
            }

            //保存日志
            SaveLog(paramter);
            // Returns true even when every part failed; callers must check each part's FileName.
            return true;
        }
        /// <summary>
        /// 验证SSL证书
        /// </summary>
        private bool CheckValidationResult(object sender, X509Certificate certificate, X509Chain chain, System.Net.Security.SslPolicyErrors sslPolicyErrors)
        {
            // Accepts a certificate only when SslPolicyErrors is None, that is, with no name
            // mismatch, no chain error and a certificate present.
            return sslPolicyErrors == System.Net.Security.SslPolicyErrors.None;
        }
        /// <summary>
        /// Asks the gateway path /getDubKeyAndSecret for credentials: first for the root voice,
        /// only when it has none, then for each part voice that lacks them. The local dic lets a
        /// voice fetched once in this call be reused for later parts. datas is reused between
        /// requests, so its keys are removed before being added again, because Dictionary.Add
        /// throws on a duplicate key. registerCode is added only in the root branch, so part
        /// requests carry it only when the root also needed fetching.
        /// </summary>
        private void PrepareKeyAndSecret(KDXFText2SoundParamter root_paramter, List<Part> li)
        {
            try
            {
                Dictionary<string, ServerKeyAndSecret> dic = new Dictionary<string, ServerKeyAndSecret>();
                string path = "/getDubKeyAndSecret";
                Dictionary<string, string> datas = new Dictionary<string, string>();
                if (root_paramter.ServerKeyAndSecret == null)
                {
                    datas.Add("registerCode", Properties.Settings.Default.RegisterCode);
                    datas.Add("voiceName", root_paramter.Voice_name);
                    datas.Add("content", "elteNia");
                    // The length sent is the part count for WebTTSWS_ voices, or 1 if splitting
                    // throws. For other voices it is the text length in characters, e.g. 120 for a
                    // 120-character Ptext.
                    if (root_paramter.Voice_name.StartsWith("WebTTSWS_"))
                    {
                        int count = 1;
                        try
                        {
                            count = root_paramter.getAllPart().Count;
                        }
                        catch { }
                        datas.Add("length", count.ToString());
                    }
                    else
                    {
                        datas.Add("length", root_paramter.Ptext.Length.ToString());
                    }


                    // A null reply from post, or a body that fails to deserialize, leaves
                    // ServerKeyAndSecret null and keeps the voice out of dic. Parts with that
                    // voice then query again.
                    string ret = api.ApiUtil.post(path, datas);
                    ServerKeyAndSecret serverKeyAndSecret = null;
                    try
                    {
                        serverKeyAndSecret = JsonConvert.DeserializeObject<ServerKeyAndSecret>(ret);
                        root_paramter.ServerKeyAndSecret = serverKeyAndSecret;
                        dic.Add(root_paramter.Voice_name, serverKeyAndSecret);
                    }
                    catch { }
                }
                foreach (Part item in li)
                {
                    // Only parts with their own parameters and no credentials are filled; parts
                    // without param use the root parameters in doT2S.
                    if (item.param != null && item.param.ServerKeyAndSecret == null)
                    {
                        // A voice already fetched in this call is reused without another request;
                        // this includes the root voice when it was fetched above.
                        if (dic.ContainsKey(item.param.Voice_name))
                        {
                            item.param.ServerKeyAndSecret = dic[item.param.Voice_name];
                            continue;
                        }
                        else
                        {
                            datas.Remove("voiceName");
                            datas.Remove("content");
                            datas.Remove("length");
                            datas.Add("voiceName", item.param.Voice_name);
                            datas.Add("content", "elteNia");
                            // Part requests always report length 1, whatever the length of the
                            // part's text.
                            datas.Add("length", "1");
                            string ret = api.ApiUtil.post(path, datas);
                            try
                            {
                                ServerKeyAndSecret serverKeyAndSecret = JsonConvert.DeserializeObject<ServerKeyAndSecret>(ret);
                                item.param.ServerKeyAndSecret = serverKeyAndSecret;
                                dic.Add(item.param.Voice_name, serverKeyAndSecret);
                            }
                            catch { }
                        }
                    }
                }
            }
            catch
            {

            }
        }
        /// <summary>
        /// 执行转换
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        private void doT2S(KDXFText2SoundParamter root_paramter, Part part, int n)
        {
            // Whitespace-only parts are skipped before any cache lookup or engine call and keep
            // the FileName they had.
            try
            {
                if (String.IsNullOrWhiteSpace(part.Text))
                {
                    return;
                }
                KDXFText2SoundParamter paramter = root_paramter;
                // When a part has its own parameters they replace the root ones for that part,
                // both for cache matching and for choosing the engine.
                if (part.param != null)
                {
                    paramter = part.param;
                }
                //先尝试从缓存中查找
                if (GetFromCache(paramter, part))
                {
                    return;
                }
                // A cache hit returns before any engine call and before SaveCacheInfo, so no
                // duplicate row is added. Prefixes are case-sensitive and tested top to bottom.
                // 'speech2_x' does not start with 'speech_', so those two branches never overlap,
                // and any name that matches no prefix goes to the native DLL.
                if (paramter.Voice_name.StartsWith("baidu_"))
                {
                    Baidu_T2S(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("x_"))
                {
                    KDXF_T2S_Web(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("speech_"))
                {
                    Speech_T2S_MyServer(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("speech2_"))
                {
                    Speech_T2S_Local(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("T_"))
                {
                    Tencent_T2S(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("ali_"))
                {
                    Ali_T2S(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("my_"))
                {
                    // x_, my_ and base_ voices all go to the same web engine.
                    KDXF_T2S_Web(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("base_"))
                {
                    KDXF_T2S_Web(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("WebTTSWS_"))
                {
                    KDXF_WebTTSWS(paramter, part, n);
                }
                else if (paramter.Voice_name.StartsWith("aws_"))
                {
                    Aws_T2S(paramter, part, n);
                }
                else
                {
                    //讯飞的TTS
                    KDXF_T2S(paramter.paramterStr(), part, n);
                }
                // Runs only when the engine returned without throwing, and records part.FileName
                // as it stands at that point.
                SaveCacheInfo(paramter, part);
            }
            catch (Exception e)
            {
                // Marks the part as failed. Time is reset too, so callers see no duration.
                part.FileName = null;
                part.Time = TimeSpan.Zero;
            }
        }
        /// <summary>
        /// 从缓存中查找
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <returns></returns>
        private bool GetFromCache(KDXFText2SoundParamter paramter, Part part)
        {
            // Looks up cache_table rows that match voice, speed, volume, pitch, rdn and the exact
            // text. Values are passed as literal SQL fragments. The two text columns are wrapped
            // in single quotes with inner quotes doubled, e.g. It's becomes 'It''s', and the
            // numbers are plain ToString output.
            try
            {
                string[] fileds = new string[] { "id" };

                string[] columnNames = new string[] { "voice_name", "speed", "volume", "pitch", "rdn", "ptext" };
                string[] compareOperators = new string[] { "=", "=", "=", "=", "=", "=" };
                string[] values = new string[] { "'" + (paramter.Voice_name ?? "").Replace("'", "''") + "'", paramter.Speed.ToString(), paramter.Volume.ToString(), paramter.Pitch.ToString(), paramter.Rdn.ToString(), "'" + (part.Text ?? "").Replace("'", "''") + "'" };
                // Only the id column is read; it holds the audio file path stored by
                // SaveCacheInfo.
                var r = SqLiteFactory.GetInstance().ReadTable("cache_table", fileds, columnNames, compareOperators, values, null);
                while (r.Read())
                {
                    bool success = false;
                    var id = r.GetString(r.GetOrdinal("id"));
                    if (File.Exists(id))
                    {
                        part.FileName = id;
                        success = true;
                    }
                    // A row may name an .mp3 while the file on disk is .wav. If both exist, the
                    // .wav path wins because it is checked second. For example, with temp\a.mp3
                    // missing and temp\a.wav present, FileName becomes temp\a.wav.
                    var id2 = id.Replace(".mp3", ".wav");
                    if (File.Exists(id2))
                    {
                        part.FileName = id2;
                        success = true;
                    }
                    if (success)
                    {
                        r.Close();
                        return true;
                    }
                    else
                    {
                        // When neither file exists the row is deleted. The delete uses the same
                        // six conditions, so it removes every row for this text and these
                        // settings, not only this id.
                        SqLiteFactory.GetInstance().DeleteValuesAND("cache_table", columnNames, values, compareOperators);
                    }
                }
                r.Close();
            }
            catch
            {

            }
            // Any database error counts as a miss, so synthesis runs instead.
            return false;
        }
        /// <summary>
        /// 保存缓存信息
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <returns></returns>
        private void SaveCacheInfo(KDXFText2SoundParamter paramter, Part part)
        {
            try
            {
                // Values are given by position, so their order must match the columns of
                // cache_table, with the file path first as the id that GetFromCache reads.
                SqLiteFactory.GetInstance().InsertValues(
                   "cache_table",
                   new string[]{
                            part.FileName,
                            paramter.Voice_name,
                            paramter.Speed.ToString(),
                            paramter.Volume.ToString(),
                            paramter.Pitch.ToString(),
                            paramter.Rdn.ToString(),
                            part.Text
                   });
            }
            catch
            {

            }
        }

        /// <summary>
        /// Sends the serialized root parameters to AlibabaLog, with the stream chosen by voice
        /// prefix in the same way as doT2S. Prefixes not listed here, such as speech2_ and
        /// WebTTSWS_, fall into the last branch. Logging errors are ignored.
        /// </summary>
        private void SaveLog(KDXFText2SoundParamter paramter)
        {
            try
            {
                string info = JsonConvert.SerializeObject(paramter);
                if (paramter.Voice_name.StartsWith("baidu_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Baidu, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("pyg_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Pyg, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("x_"))
                {
                    AlibabaLog.PutData(AlibabaLog.X, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("speech_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Speech, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("ali_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Ali, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("T_"))
                {
                    AlibabaLog.PutData(AlibabaLog.T, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("base_"))
                {
                    AlibabaLog.PutData(AlibabaLog.Base, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("my_"))
                {
                    AlibabaLog.PutData(AlibabaLog.My, info, "s2t");
                }
                else if (paramter.Voice_name.StartsWith("aws_"))
                {
                    AlibabaLog.PutData(AlibabaLog.AWS, info, "s2t");
                }
                else
                {
                    //讯飞的TTS
                    AlibabaLog.PutData(AlibabaLog.IFly, info, "s2t");
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// 基于legacy Speech sdk 的语音合成
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="n"></param>
        private void Speech_T2S_MyServer(KDXFText2SoundParamter paramter, Part part, int n)
        {
            // Maps Speed inversely: 0 gives 1.5, 50 gives 1.0 and 100 gives 0.5 for
            // SpeechT2SMyServer.
            float speed = 1.5f - paramter.Speed / 100f;
            var volume = paramter.Volume;
            string sourceText = part.Text.Trim();
            string voiceName = paramter.Voice_name.Replace("speech_", "");
            // The GUID in N format, 32 hex digits, makes each output name unique, so parts do not
            // overwrite each other in temp.
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";
            SpeechT2SMyServer.T2S(speed, volume, sourceText, voiceName, fn);
            part.FileName = fn;

        }
        /// <summary>
        /// 基于新 Speech sdk 的语音合成-离线
        /// </summary> 
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="n"></param>
        private void Speech_T2S_Local(KDXFText2SoundParamter paramter, Part part, int n)
        {
            // Speed is scaled directly here, e.g. 50 gives 0.5. Pitch is fixed at 1, and the
            // credentials go to SpeechTextTooVoice.
            float speed = paramter.Speed / 100f;
            var volume = paramter.Volume;
            string sourceText = part.Text.Trim();
            string voiceName = paramter.Voice_name.Replace("speech2_", "");
            float p = 1F, s = speed;
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";

            var tooVoice = new SpeechTextTooVoice(paramter.ServerKeyAndSecret);
            tooVoice.Synthesis(part.Text, fn, voiceName, volume, p, s);

            part.FileName = fn;

        }
        /// <summary>
        /// WebTTSWS_ output is saved as .wav, while the other web path uses .mp3.
        /// </summary>
        private void KDXF_WebTTSWS(KDXFText2SoundParamter paramter, Part part, int n)
        {
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".wav";
            KDXFT2S_Web.WebTTSWS(paramter, part, fn);
            part.FileName = fn;

        }
        /// <summary>
        /// Shared by x_, my_ and base_ voices; KDXFT2S_Web writes the audio to fn.
        /// </summary>
        private void KDXF_T2S_Web(KDXFText2SoundParamter paramter, Part part, int n)
        {
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";
            KDXFT2S_Web.T2S(paramter, part, fn);
            part.FileName = fn;

        }

        /// <summary>
        /// 讯飞 TTS
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        private void KDXF_T2S(string paramterStr, Part part, int n)
        {
            #region 调用讯飞sdk
            int ret;
            // IntPtr.Size is 8 in a 64-bit process, which selects the x64 DLL; otherwise the x86
            // one is used.
            if (IntPtr.Size == 8)
            {
                ret = text_to_speech_me_x64(paramterStr, part.Text);
            }
            else
            {
                ret = text_to_speech_me_x86(paramterStr, part.Text);
            }
            #endregion
            // A failed call leaves the tts_sample.wav of an earlier part, which must not be kept.
            if (ret != 0)
            {
                throw new Exception("讯飞合成失败，错误码：" + ret);
            }
            // The native call leaves its output in tts_sample.wav in the working directory. That
            // fixed name is shared by all parts, so the file is copied to a unique name under
            // temp, overwrite allowed, before the next part replaces it.
            string fn1 = "tts_sample.wav";
            //保存下来
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".wav";
            // Creates temp if it does not exist before copying into it.
            if (!Directory.Exists("temp"))
            {
                Directory.CreateDirectory("temp");
            }

            File.Copy(fn1, fn, true);
            part.FileName = fn;

        }
        /// <summary>
        /// 百度 TTS
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        private void Baidu_T2S(KDXFText2SoundParamter paramter, Part part, int n)
        {
            try
            {
                // Settings are divided by 10 with integer truncation, e.g. Speed 55 gives spd 5.
                // The number after baidu_ becomes per, so baidu_4 gives 4, and a non-numeric
                // suffix throws.
                int spd = paramter.Speed / 10;
                int vol = paramter.Volume / 10;
                int pit = paramter.Pitch / 10;
                int per = int.Parse(paramter.Voice_name.Replace("baidu_", ""));
                var option = new Dictionary<string, object>()
                {
                    {"spd", spd},
                    {"vol", vol},
                    {"pit", pit},
                    {"per", per}
                };
                // On Windows below version 6 the protocol is set to TLS for the call and set back
                // to SSL3 or TLS afterwards. This setting applies to the whole process.
                if (Environment.OSVersion.Version.Major < 6)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
                }
                // paramter is already the part's own parameters when it has them, so both checks
                // usually read the same object. If credentials are found, _ttsClient is replaced
                // and keeps them for later calls.
                ServerKeyAndSecret ss = null;
                if (paramter.ServerKeyAndSecret != null)
                {
                    ss = paramter.ServerKeyAndSecret;
                }
                if (part.param != null && part.param.ServerKeyAndSecret != null)
                {
                    ss = part.param.ServerKeyAndSecret;
                }
                if (ss != null)
                {
                    _ttsClient = new Tts(ss.appId, ss.secretKey);
                }
                var result = _ttsClient.Synthesis(part.Text, option);
                if (Environment.OSVersion.Version.Major < 6)
                {
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
                }
                string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";
                // A non-zero ErrorCode writes no file and leaves FileName as it was, without
                // throwing.
                if (result.ErrorCode == 0)
                {
                    //result.Data 为二进制数据，将其保存到文件中即可。
                    File.WriteAllBytes(fn, result.Data);
                    part.FileName = fn;
                }
            }
            catch (Exception e)
            {
                // Any exception, including a bad voice suffix, leads to a 5-second wait and one
                // more try. An exception in the retry is not caught here and reaches doT2S, which
                // marks the part failed.
                System.Threading.Thread.Sleep(5000);
                Baidu_T2SRepeat(paramter, part, n);
            }
        }
        /// <summary>
        /// 百度 TTS
        /// </summary>
        /// <param name="name"></param>
        /// <param name="text"></param>
        private void Baidu_T2SRepeat(KDXFText2SoundParamter paramter, Part part, int n)
        {
            // Sends the same request as Baidu_T2S, but without its try and without building a
            // client. It uses whatever _ttsClient the first attempt left, including one rebuilt
            // with server credentials.
            int spd = paramter.Speed / 10;
            int vol = paramter.Volume / 10;
            int pit = paramter.Pitch / 10;
            int per = int.Parse(paramter.Voice_name.Replace("baidu_", ""));
            var option = new Dictionary<string, object>()
                {
                    {"spd", spd},
                    {"vol", vol},
                    {"pit", pit},
                    {"per", per}
                };
            if (Environment.OSVersion.Version.Major < 6)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls;
            }
            var result = _ttsClient.Synthesis(part.Text, option);
            if (Environment.OSVersion.Version.Major < 6)
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Ssl3 | SecurityProtocolType.Tls;
            }
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";
            if (result.ErrorCode == 0)
            {
                //result.Data 为二进制数据，将其保存到文件中即可。
                File.WriteAllBytes(fn, result.Data);
                part.FileName = fn;
            }
        }
        /// <summary>
        /// 腾讯 TTS
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="n"></param>
        private void Tencent_T2S(KDXFText2SoundParamter paramter, Part part, int n)
        {
            #region 参考https://cloud.tencent.com/document/product/441/7497

            #endregion
            // Speed is divided by 20 and then lowered by 2, e.g. 50 gives 0, 100 gives 3 and 0
            // gives -2. The number after T_ becomes VoiceType.
            int spd = paramter.Speed / 20 - 2;
            int vol = paramter.Volume / 10;
            int pit = paramter.Pitch / 10;
            int per = int.Parse(paramter.Voice_name.Replace("T_", ""));
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".wav";
            TextToVoiceResponse ttvr = tencent.TextToVoice.TTSNew(new SortedDictionary<string, object>(StringComparer.Ordinal) { 
                {"Version","2019-08-23"},
                {"Action","TextToVoice"},
                {"Region","ap-shanghai"},
                {"Text", part.Text},
                {"SessionId", Guid.NewGuid().ToString("N")},
                {"ModelType",1},
                {"ProjectId",10182598},
                {"Volume",10}, 
                {"Speed",spd}, 
                {"VoiceType",per}, 
                {"PrimaryLanguage",1}, 
                {"SampleRate",16000},
                {"Codec","wav"}
            }, paramter.ServerKeyAndSecret);

            bool big = false;
            // Base64 text whose length is not a multiple of 4 is padded with '=' before decoding,
            // e.g. length 10 gets two '=' to reach 12.
            if (ttvr.Audio.Length % 4 > 0)
            {
                ttvr.Audio = ttvr.Audio.PadRight(ttvr.Audio.Length + 4 - (ttvr.Audio.Length % 4), '=');
            }
            // For VoiceType above 999, bytes 4 to 7 of the decoded audio are overwritten with
            // bytes 4 to 7 of a header that WaveHeaderUtil builds from 16000, 1, 16, 32000 and the
            // audio length minus 8. In a WAV file those bytes hold the RIFF chunk size.
            if (per > 999)
            {
                big = true;
            }
            byte[] bytes = Convert.FromBase64String(ttvr.Audio);
            byte[] header = WaveHeaderUtil.getWaveFileHeader(16000, 1, 16, 32000, bytes.Length - 8);

            FileStream fs = new FileStream(fn, FileMode.Create); //创建写入文件, 
            if (big)
            {
                for (int x = 4; x < 8; x++)
                {
                    bytes[x] = header[x];
                }
            }
            fs.Write(bytes, 0, bytes.Length);
            fs.Flush();
            fs.Close();
            part.FileName = fn;

        }
        /// <summary>
        /// 阿里 TTS
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="n"></param>
        private void Ali_T2S(KDXFText2SoundParamter paramter, Part part, int n)
        {
            #region 参考 https://help.aliyun.com/document_detail/92814.html?spm=a2c4g.11186631.4.1.6b371336mSNPml

            #endregion
            // Speed and Pitch are cut to tens, centred on 50 and scaled by 100, e.g. 50 gives 0,
            // 80 gives 300 and 20 gives -300. Volume is passed through unchanged.
            int spd = (paramter.Speed / 10 - 5) * 100;
            int vol = paramter.Volume;
            int pit = (paramter.Pitch / 10 - 5) * 100;
            string per = paramter.Voice_name.Replace("ali_", "");
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";
            var sp = new dub.ali.SpeechSynthesizerRESTFull(paramter.ServerKeyAndSecret);
            sp.Synthesis(part.Text, fn, per, vol, spd, pit);
            part.FileName = fn;
        }
        /// <summary>
        /// 亚马逊 TTS
        /// </summary>
        /// <param name="paramter"></param>
        /// <param name="part"></param>
        /// <param name="n"></param>
        private void Aws_T2S(KDXFText2SoundParamter paramter, Part part, int n)
        {
            // Part credentials override root credentials, as in Baidu_T2S. A Polly client in the
            // CNNorthWest1 region is built only when credentials exist.
            ServerKeyAndSecret ss = null;
            if (paramter.ServerKeyAndSecret != null)
            {
                ss = paramter.ServerKeyAndSecret;
            }
            if (part.param != null && part.param.ServerKeyAndSecret != null)
            {
                ss = part.param.ServerKeyAndSecret;
            }
            AmazonPollyClient client = null;
            if (ss != null)
            {
                client = new AmazonPollyClient(ss.appId, ss.secretKey, Amazon.RegionEndpoint.CNNorthWest1);
            }
            string voiceName = paramter.Voice_name.Replace("aws_", "");
            // The text after aws_ becomes the VoiceId. Output is MP3 at a 16000 sample rate,
            // copied from the response stream into a unique file.
            var request = new Amazon.Polly.Model.SynthesizeSpeechRequest()
            {
                LexiconNames = new List<string>(),
                OutputFormat = Amazon.Polly.OutputFormat.Mp3,
                SampleRate = "16000",
                Text = part.Text,
                TextType = Amazon.Polly.TextType.Text,
                VoiceId = voiceName
            };
            var result = client.SynthesizeSpeech(request);
            var stream = result.AudioStream;
            string fn = @"temp\tts_sample" + Guid.NewGuid().ToString("N") + ".mp3";
            FileStream fs = new FileStream(fn, FileMode.Create); //创建写入文件, 
            stream.CopyTo(fs); //写进去
            fs.Flush();
            fs.Close();
            part.FileName = fn;
        }
    }
}
