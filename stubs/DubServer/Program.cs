// Stand-in for the program's own server and its speech server (not available here). Listens on
// 127.0.0.1 only, on the port given on the command line, and answers every path the program
// calls: lists from dubserver.json beside it, speech made with espeak-ng and ffmpeg, real-person
// tasks kept in memory, feedback appended to advice.txt. The licence paths always refuse.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DubServer
{
    class Program
    {
        static readonly string home = AppDomain.CurrentDomain.BaseDirectory;
        static readonly string audioDir = Path.Combine(Path.GetTempPath(), "dubserver" + Process.GetCurrentProcess().Id);
        static JObject data;
        static readonly Dictionary<string, JObject> tasks = new Dictionary<string, JObject>();

        static void Main(string[] args)
        {
            data = JObject.Parse(File.ReadAllText(Path.Combine(home, "dubserver.json")));
            Directory.CreateDirectory(audioDir);
            HttpListener listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
            listener.Start();
            Console.WriteLine("DubServer listening on http://127.0.0.1:" + args[0] + "/");
            while (true)
            {
                HttpListenerContext context = listener.GetContext();
                try
                {
                    Handle(context);
                }
                catch (Exception ex)
                {
                    Reply(context, 500, "text/plain", Encoding.UTF8.GetBytes(ex.Message));
                }
            }
        }

        static void Handle(HttpListenerContext context)
        {
            NameValueCollection form = HttpUtility.ParseQueryString(context.Request.Url.Query);
            if (context.Request.HasEntityBody)
            {
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    form.Add(HttpUtility.ParseQueryString(reader.ReadToEnd()));
                }
            }
            switch (context.Request.Url.AbsolutePath)
            {
                case "/sysOther/getSoftVersion":
                    Json(context, data["version"]);
                    break;
                case "/dubDubber/selectByMachine":
                    Json(context, data["0".Equals(form["machine"]) ? "dubbers" : "more".Equals(form["ttype"]) ? "moreVoices" : "voices"]);
                    break;
                case "/dubWorks/selectByDubber":
                    Json(context, new JArray(data["samples"].Where(s => form["dubber"] == (string)s["dubber"])));
                    break;
                case "/getDubKeyAndSecret":
                    Json(context, new JObject { { "voiceName", form["voiceName"] }, { "appId", "" }, { "appKey", "" }, { "secretKey", "" } });
                    break;
                case "/xfDub/ttsMy":
                case "/xfDub/ttsBase":
                    Reply(context, 200, "audio/mpeg", File.ReadAllBytes(Speak(form["text"], Num(form["speed"]) * 1.9 + 80, Num(form["volume"]) * 2, Num(form["pitch"]))));
                    break;
                case "/xfDub/tts2.0":
                    Text(context, Path.GetFileNameWithoutExtension(Speak(form["text"], Num(form["speed"]) * 1.9 + 80, Num(form["volume"]) * 2, Num(form["pitch"]))));
                    break;
                case "/xfDub/tts_download":
                    Reply(context, 200, "audio/mpeg", File.ReadAllBytes(Recorded(form["reqId"])));
                    break;
                case "/speech/t2s":
                    Text(context, Path.GetFileNameWithoutExtension(Speak(form["text"], 175 / Num(form["speed"]), Num(form["volume"]) * 2, 50)));
                    break;
                case "/speech/download":
                    Reply(context, 200, "audio/mpeg", File.ReadAllBytes(Recorded(form["dataId"])));
                    break;
                case "/dubTask/addTaskDub":
                    tasks[form["id"]] = new JObject { { "Status", form["status"] }, { "Result", "" } };
                    Text(context, "success");
                    break;
                case "/dubTask/getTaskDub":
                    Json(context, tasks[form["id"]]);
                    break;
                case "/sysOther/advice":
                    File.AppendAllText(Path.Combine(home, "advice.txt"), DateTime.Now.ToString("s") + "\t" + form["tel"] + "\t" + form["content"].Replace("\r", " ").Replace("\n", " ") + Environment.NewLine);
                    Text(context, "success");
                    break;
                case "/sysRegister/verification":
                case "/sysRegister/register":
                    Text(context, "fail: 注册码无效");
                    break;
                default:
                    Reply(context, 404, "text/plain", Encoding.UTF8.GetBytes("not found"));
                    break;
            }
        }

        /// <summary>
        /// Speaks the text into an MP3 under audioDir and returns its path. The engine's inline marks
        /// such as [n2] are dropped. wordsPerMinute, amplitude 0-200 and pitch 0-99 are espeak-ng's.
        /// </summary>
        static string Speak(string text, double wordsPerMinute, double amplitude, double pitch)
        {
            string id = Guid.NewGuid().ToString("N");
            string baseName = Path.Combine(audioDir, id);
            File.WriteAllText(baseName + ".txt", Regex.Replace(text ?? "", @"\[[a-z]\d*\]", ""), new UTF8Encoding(false));
            Run("espeak-ng", string.Format(CultureInfo.InvariantCulture, "-v cmn -s {0:0} -a {1:0} -p {2:0} -w \"{3}.wav\" -f \"{3}.txt\"",
                wordsPerMinute, amplitude, Math.Min(99, pitch), baseName));
            Run("ffmpeg", "-y -loglevel error -i \"" + baseName + ".wav\" -ar 16000 -ac 1 \"" + baseName + ".mp3\"");
            File.Delete(baseName + ".txt");
            File.Delete(baseName + ".wav");
            return baseName + ".mp3";
        }

        static string Recorded(string id)
        {
            return Path.Combine(audioDir, Path.GetFileName(id) + ".mp3");
        }

        static double Num(string value)
        {
            return double.Parse(value, CultureInfo.InvariantCulture);
        }

        static void Run(string fileName, string arguments)
        {
            using (Process p = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false }))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                {
                    throw new InvalidOperationException(fileName + " failed with exit code " + p.ExitCode);
                }
            }
        }

        static void Json(HttpListenerContext context, JToken value)
        {
            Reply(context, 200, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(value.ToString(Formatting.None)));
        }

        static void Text(HttpListenerContext context, string text)
        {
            Reply(context, 200, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));
        }

        static void Reply(HttpListenerContext context, int status, string contentType, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
