/*
 * Speaks text with the Windows System.Speech synthesizer into an in-memory wav stream, then
 * encodes that wav to an mp3 file with LAME at an average bit rate of 128 kbps. Volume, speed and
 * pitch are first mapped into the synthesizer's ranges and an SSML prosody element.
 */
using System;
using System.IO;
using System.Security;
using System.Speech.Synthesis;
using elteNia.model;
using NAudio.Lame;
using NAudio.Wave;

namespace elteNia.speech
{
    /// <summary>
    /// 离线语音合成（Windows 的 System.Speech），结果保存为 mp3
    /// </summary>
    class SpeechTextTooVoice
    {
        /// <summary>
        /// 离线合成不需要密钥
        /// </summary>
        public SpeechTextTooVoice(ServerKeyAndSecret serverKeyAndSecret)
        {
        }

        /// <summary>
        /// volume 为 0-100，pitch 为倍数（1 为正常），speed 为语速滑块的 0-1（0.5 为正常）；voiceName 未安装时用系统默认发音人
        /// </summary>
        public void Synthesis(string text, string fileName, string voiceName, int volume, float pitch, float speed)
        {
            using (SpeechSynthesizer synthesizer = new SpeechSynthesizer())
            using (MemoryStream wav = new MemoryStream())
            {
                try
                {
                    synthesizer.SelectVoice(voiceName);
                }
                catch (ArgumentException)
                {
                }
                // Clamped into the synthesizer's 0-100 range.
                synthesizer.Volume = Math.Max(0, Math.Min(100, volume));
                // Maps 0-1 onto the Rate range of -10 to 10: speed 0.5 gives 0, 0.8 gives 6, and
                // results outside that range are clamped.
                synthesizer.Rate = Math.Max(-10, Math.Min(10, (int)Math.Round((speed - 0.5) * 20)));
                PromptBuilder builder = new PromptBuilder();
                // The pitch factor becomes a signed percent: 1.2 gives "+20%", 0.9 gives "-10%", 1
                // gives "+0%". The text is XML-escaped, so < or & cannot break the markup.
                builder.AppendSsmlMarkup(string.Format("<prosody pitch=\"{0:+0;-0;+0}%\">{1}</prosody>", (pitch - 1) * 100, SecurityElement.Escape(text)));
                synthesizer.SetOutputToWaveStream(wav);
                synthesizer.Speak(builder);
                // Rewinds so the reader starts at the header the synthesizer just wrote.
                wav.Position = 0;
                using (WaveFileReader reader = new WaveFileReader(wav))
                using (LameMP3FileWriter writer = new LameMP3FileWriter(fileName, reader.WaveFormat, LAMEPreset.ABR_128))
                {
                    reader.CopyTo(writer);
                }
            }
        }
    }
}
