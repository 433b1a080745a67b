/*
 * Turns one part's text into speech by posting the text and voice settings to a remote endpoint,
 * then writing the returned Base64 audio to the given file and recording that path on the part.
 */
using NPOI.Util;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.RegularExpressions;
using elteNia.model;

namespace elteNia.jingdong {
    class JDTTSWeb {

        internal static void T2S(KDXFText2SoundParamter paramter,Part part,String newName) {

            // Each CR and each LF becomes a full-width full stop, so a CRLF pair yields two stops.
            String text = Regex.Replace(part.Text, @"[\r\n]", "。");

            string url = "/xfDub/ttsMy";

            Dictionary<String, String> paramDir = new Dictionary<string, string>();
            paramDir.Add("text",text.Trim());
            paramDir.Add("speed",paramter.Speed+"");
            paramDir.Add("volume", paramter.Volume+"");
            paramDir.Add("pitch", paramter.Pitch+"");
            paramDir.Add("voiceName", paramter.Voice_name);
            paramDir.Add("registerCode",Properties.Settings.Default.RegisterCode);
            String result = elteNia.api.ApiUtil.post(url,paramDir);
            ResponseBody body =  Newtonsoft.Json.JsonConvert.DeserializeObject<ResponseBody>(result);
            // On any other code no file is written and part.FileName keeps its earlier value.
            if ("10000".Equals(body.code)) {
                byte[] bytes = Convert.FromBase64String(body.result.audio);
                using (FileStream fileStream = new FileStream(newName, FileMode.Create))
                {
                    fileStream.Write(bytes, 0, bytes.Length);
                    fileStream.Flush();
                }
                part.FileName = newName;

            }
           

        }
    }
}
