/*
 * Turns text into an audio file with two GET requests to the SpeechHost setting: the first sends
 * the escaped text with voice, speed and volume, and its response body serves as an id; the second
 * downloads that id's file to fileName.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;

namespace elteNia.business
{
    public class SpeechT2SMyServer
    {
        public static void T2S(float speed, int volume, string text, string voiceId, string fileName)
        {
            string url = string.Format(Properties.Settings.Default.SpeechHost + "/speech/t2s?text={0}&voiceId={1}&speed={2}&volume={3}", Uri.EscapeDataString(text ?? string.Empty), voiceId, speed, volume);
            using (var wc = new WebClient())
            {
                // Errors from either request reach the caller as WebException.
                var result = wc.DownloadString(url);
                downLoadMediaFile(result, fileName);
            }
        }
        private static void downLoadMediaFile(string taskId, string fileName)
        {
            string url = Properties.Settings.Default.SpeechHost + "/speech/download?dataId=" + taskId;

            using (var wc = new WebClient())
            {
                wc.DownloadFile(url, fileName);
            }

        }
    }
}
