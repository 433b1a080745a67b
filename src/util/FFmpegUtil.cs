/*
 * Runs bin\ffmpeg.exe as a child process for each audio or video step: converting formats,
 * cutting, joining, changing volume, mixing, and muxing dubbed audio and subtitles into video.
 * Each public method builds an argument string and hands it to run, which waits for ffmpeg to exit
 * and throws with its log on a non-zero exit code. The duration probe is the one exception: it
 * turns that check off and parses the log. codec adds a little-endian PCM codec of the given bit
 * depth only when the output ends in .wav.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace elteNia.util
{
    /// <summary>
    /// bin\ffmpeg.exe 的封装。Wav outputs are 16-bit PCM at 16000 Hz, stereo unless told otherwise, so
    /// the pieces of a mix can be joined.
    /// </summary>
    class FFmpegUtil
    {
        /// <summary>
        /// 转换格式，overwrite 为 false 时不覆盖已有文件
        /// </summary>
        public static void Convert(string input, string output, int sampleRate = 16000, int bits = 16, int channels = 2, bool overwrite = true)
        {
            // -y overwrites the output and -n keeps an existing one; for example, defaults with
            // a.wav give -y -i "in" -ar 16000 -ac 2 -acodec pcm_s16le "a.wav".
            run((overwrite ? "-y" : "-n") + " -i " + quote(input) + " -ar " + sampleRate + " -ac " + channels + codec(output, bits) + " " + quote(output));
        }

        /// <summary>
        /// 截取 start 开始、长度 length 的一段
        /// </summary>
        public static void GetSegment(string input, string output, TimeSpan start, TimeSpan length)
        {
            // -ss and -t come before -i, so they apply to the input; a 1.5 s start and a 2 s
            // length pass -ss 1.5 -t 2.
            run("-y -ss " + seconds(start) + " -t " + seconds(length) + " -i " + quote(input) + " -ar 16000 -ac 2" + codec(output, 16) + " " + quote(output));
        }

        /// <summary>
        /// 媒体文件的时长
        /// </summary>
        public static TimeSpan GetVideoDuration(string input)
        {
            // ffmpeg given only an input exits non-zero because it has no output, so the check is
            // off and the Duration line is read from the log.
            Match m = Regex.Match(run("-i " + quote(input), false), @"Duration: (\d+:\d+:\d+\.\d+)");
            if (!m.Success)
            {
                throw new InvalidDataException("无法读取时长：" + input);
            }
            // For example, "00:01:02.50" parses as 62.5 seconds.
            return TimeSpan.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// 按顺序拼接
        /// </summary>
        public static void join(List<string> inputs, string output)
        {
            StringBuilder args = new StringBuilder("-y");
            StringBuilder filter = new StringBuilder();
            for (int i = 0; i < inputs.Count; i++)
            {
                args.Append(" -i ").Append(quote(inputs[i]));
                // Each input's audio becomes a concat pad in list order; two inputs give
                // [0:a][1:a]concat=n=2:v=0:a=1.
                filter.Append("[").Append(i).Append(":a]");
            }
            filter.Append("concat=n=").Append(inputs.Count).Append(":v=0:a=1");
            run(args + " -filter_complex " + quote(filter.ToString()) + " -ar 16000 -ac 2" + codec(output, 16) + " " + quote(output));
        }

        /// <summary>
        /// 调整音量，percent 为 0-100
        /// </summary>
        public static void volume(string input, string output, int percent)
        {
            // percent 50 becomes volume=0.5; invariant culture keeps the decimal point a dot.
            run("-y -i " + quote(input) + " -af volume=" + (percent / 100.0).ToString(CultureInfo.InvariantCulture) + codec(output, 16) + " " + quote(output));
        }

        /// <summary>
        /// 人声叠加背景音，长度为人声长度
        /// </summary>
        public static void Mix(string voice, string background, string output)
        {
            // duration=first ends the output when the voice, the first input, ends.
            run("-y -i " + quote(voice) + " -i " + quote(background) + " -filter_complex amix=inputs=2:duration=first" + codec(output, 16) + " " + quote(output));
        }

        /// <summary>
        /// 由 bin\temp.mp4、bin\temp.mp3、bin\temp.srt 生成视频：配音作为声音，静音时去掉视频原声，否则原声垫在配音下；
        /// isMp4 时烧入字幕
        /// </summary>
        public static void addSrtTitle(bool isMute, bool isMp4, string outputPath)
        {
            // Fixed relative paths, so the three temp files must already be in bin under the
            // current directory.
            string args = "-y -i bin/temp.mp4 -i bin/temp.mp3";
            if (isMute)
            {
                // Video from the first input, audio only from the dubbed track.
                args += " -map 0:v -map 1:a";
            }
            else
            {
                // The original sound runs under the dub until the longer one ends; the video input
                // must have an audio stream for [0:a] to resolve.
                args += " -filter_complex \"[0:a][1:a]amix=inputs=2:duration=longest[a]\" -map 0:v -map \"[a]\"";
            }
            // Burning in subtitles needs the video re-encoded; the other branch copies the video
            // stream unchanged.
            args += isMp4 ? " -vf subtitles=bin/temp.srt" : " -c:v copy";
            run(args + " -c:a aac " + quote(outputPath));
        }

        private static string codec(string output, int bits)
        {
            return output.EndsWith(".wav", StringComparison.OrdinalIgnoreCase) ? " -acodec pcm_s" + bits + "le" : "";
        }

        private static string seconds(TimeSpan time)
        {
            // Up to three decimals: 1.25 s gives "1.25", 2 s gives "2".
            return time.TotalSeconds.ToString("0.###", CultureInfo.InvariantCulture);
        }

        private static string quote(string path)
        {
            // The quotes keep paths with spaces as single arguments.
            return "\"" + path + "\"";
        }

        /// <summary>
        /// 运行 ffmpeg 并等待结束，返回它的输出
        /// </summary>
        private static string run(string arguments, bool check = true)
        {
            // The path resolves against the current directory; -nostdin stops ffmpeg from reading
            // the console, and -hide_banner shortens the log.
            ProcessStartInfo info = new ProcessStartInfo(Path.GetFullPath(Path.Combine("bin", "ffmpeg.exe")), "-nostdin -hide_banner " + arguments);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;
            info.RedirectStandardError = true;
            using (Process process = Process.Start(info))
            {
                // stderr is read to the end before WaitForExit; waiting first could hang once
                // ffmpeg fills the pipe buffer.
                string log = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (check && process.ExitCode != 0)
                {
                    // The message carries the full arguments and ffmpeg's log.
                    throw new InvalidOperationException("ffmpeg " + arguments + "\r\n" + log);
                }
                return log;
            }
        }
    }
}
