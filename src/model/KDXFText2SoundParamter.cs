/*
 * Holds one synthesis request's voice settings and splits its marked-up text into an ordered list
 * of Part items. getAllPart scans Ptext with a single regex: text between marks becomes a spoken
 * part, a pause mark becomes a silent part, a tone mark becomes a file part, and a voice header
 * changes the voice attached to all text after it. The list is cached in allPart, and setAllPart
 * can replace it, so edits to Ptext after the first call are not seen.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace elteNia.model
{
    /// <summary>
    /// 一次语音合成的参数，语速、音量、语调为 0-100
    /// </summary>
    public class KDXFText2SoundParamter
    {
        /// <summary>
        /// Pauses [0.5秒]..[60秒], tones [经典提示音]/[机场提示音] and voice headers {语速S，音量V，语调P，NAME}：
        /// </summary>
        private static readonly Regex marks = new Regex(@"\[(0\.5|1|2|30|60)秒\]|\[(经典提示音|机场提示音)\]|\{语速(\d+)，音量(\d+)，语调(\d+)，(.*?)\}：");

        /// <summary>
        /// Null until the first getAllPart or setAllPart call.
        /// </summary>
        private List<Part> allPart;

        public String Voice_name { get; set; }
        public int Speed { get; set; }
        public int Volume { get; set; }
        public int Pitch { get; set; }
        public int Rdn { get; set; }
        public int Sample_rate { get; set; }
        public String Text_encoding { get; set; }
        public String Ptext { get; set; }
        public ServerKeyAndSecret ServerKeyAndSecret { get; set; }

        /// <summary>
        /// 讯飞离线引擎的参数串
        /// </summary>
        public string paramterStr()
        {
            // Comma-separated "key = value" pairs in a fixed order; for example, Speed 50 appears
            // as "speed = 50", and null strings print as empty.
            return string.Format("voice_name = {0}, text_encoding = {1}, sample_rate = {2}, speed = {3}, volume = {4}, pitch = {5}, rdn = {6}",
                Voice_name, Text_encoding, Sample_rate, Speed, Volume, Pitch, Rdn);
        }

        public void setAllPart(List<Part> parts)
        {
            allPart = parts;
        }

        /// <summary>
        /// Parses Ptext once; later calls return the same list, whose parts Text2Sound fills in
        /// place.
        /// </summary>
        public List<Part> getAllPart()
        {
            if (allPart == null)
            {
                allPart = new List<Part>();
                string text = Ptext ?? "";
                // Stays null until the first voice header, so text before any header gets a null
                // param and uses the root voice.
                KDXFText2SoundParamter voice = null;
                int start = 0;
                foreach (Match m in marks.Matches(text))
                {
                    // The text between the end of the previous match and the start of this one;
                    // addText drops gaps that are empty or only whitespace.
                    addText(text.Substring(start, m.Index - start), voice);
                    start = m.Index + m.Length;
                    if (m.Groups[1].Success)
                    {
                        // Invariant culture, so "0.5" parses as half a second even under a locale
                        // that uses a decimal comma.
                        allPart.Add(new Part { Time = TimeSpan.FromSeconds(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)) });
                    }
                    else if (m.Groups[2].Success)
                    {
                        // The tone name becomes a relative wav path; for example, [机场提示音] gives
                        // bg/机场提示音.wav.
                        allPart.Add(new Part { FileName = "bg/" + m.Groups[2].Value + ".wav" });
                    }
                    else
                    {
                        // A new object for each header, so its settings last only until the next
                        // header, and it takes nothing from the root's Speed, Volume or Pitch.
                        voice = new KDXFText2SoundParamter();
                        // \d+ ensures digits only, but a very long digit run overflows int and
                        // throws.
                        voice.Speed = int.Parse(m.Groups[3].Value);
                        voice.Volume = int.Parse(m.Groups[4].Value);
                        voice.Pitch = int.Parse(m.Groups[5].Value);
                        // An unknown display name falls back to the root's Voice_name.
                        voice.Voice_name = getVoiceName(m.Groups[6].Value) ?? Voice_name;
                        // These three values are fixed here, not copied from the root.
                        voice.Rdn = 2;
                        voice.Sample_rate = 16000;
                        voice.Text_encoding = "gb2312";
                    }
                }
                // The text after the last mark, or the whole text when there is no mark.
                addText(text.Substring(start), voice);
            }
            return allPart;
        }

        private void addText(string text, KDXFText2SoundParamter voice)
        {
            if (!string.IsNullOrWhiteSpace(text))
            {
                allPart.Add(new Part { Text = text, param = voice });
            }
        }

        /// <summary>
        /// 发音人显示名称对应的发音人 id，没有则为 null
        /// </summary>
        private static string getVoiceName(string name)
        {
            // Length / 2 is the row count only while App.fyr has two columns; column 1 is compared
            // with the name and column 0 is returned.
            for (int i = 0; i < App.fyr.Length / 2; i++)
            {
                if (name.Equals(App.fyr[i, 1]))
                {
                    return App.fyr[i, 0];
                }
            }
            return null;
        }
    }
}
