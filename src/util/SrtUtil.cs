/*
 * Converts between files and lists of Srt. ReadSrtFile parses SRT blocks, ReadTxtFile makes
 * back-to-back three-second cues from text lines, and WriteSrtFile writes any list in SRT layout.
 * Both readers use TxtUtil.TxtRead for the encoding and turn CRLF into LF before splitting. They
 * number kept entries from 1 in order, so source numbers and gaps are not kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using elteNia.model;

namespace elteNia.util
{
    class SrtUtil
    {
        /// <summary>
        /// 读取 srt 字幕：序号、hh:mm:ss,fff --> hh:mm:ss,fff、文本行、空行
        /// </summary>
        public static List<Srt> ReadSrtFile(string path)
        {
            List<Srt> list = new List<Srt>();
            // RemoveEmptyEntries drops the empty pieces from runs of blank lines. For example,
            // "a\n\n\nb" gives "a" and "\nb", and Trim('\n') below removes that leading newline.
            string[] blocks = TxtUtil.TxtRead(path).Replace("\r\n", "\n").Split(new string[] { "\n\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string block in blocks)
            {
                string[] lines = block.Trim('\n').Split('\n');
                // A block whose second line has no --> is skipped. The first line, the source's
                // own number, is never read.
                if (lines.Length < 2 || lines[1].IndexOf("-->") < 0)
                {
                    continue;
                }
                // Start and end stay as the text written around -->, trimmed but not checked
                // against hh:mm:ss,fff.
                string[] times = lines[1].Split(new string[] { "-->" }, StringSplitOptions.None);
                Srt srt = new Srt();
                srt.Index = list.Count + 1;
                srt.StartTime = times[0].Trim();
                srt.EndTime = times[1].Trim();
                // Lines from the third on are joined with CRLF. A cue with no text line gets an
                // empty Content.
                srt.Content = string.Join("\r\n", lines, 2, lines.Length - 2);
                list.Add(srt);
            }
            return list;
        }

        /// <summary>
        /// 读取文本，每个非空行一条字幕，每条 3 秒，依次排列
        /// </summary>
        public static List<Srt> ReadTxtFile(string path)
        {
            List<Srt> list = new List<Srt>();
            foreach (string line in TxtUtil.TxtRead(path).Replace("\r\n", "\n").Split('\n'))
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    continue;
                }
                Srt srt = new Srt();
                srt.Index = list.Count + 1;
                // The kept line n (counting from 0) runs from 3n to 3n+3 seconds. For example, the
                // third kept line gives 00:00:06,000 --> 00:00:09,000.
                srt.StartTime = TimeSpan.FromSeconds(3 * list.Count).ToString(@"hh\:mm\:ss\,fff");
                srt.EndTime = TimeSpan.FromSeconds(3 * list.Count + 3).ToString(@"hh\:mm\:ss\,fff");
                srt.Content = line.Trim();
                list.Add(srt);
            }
            return list;
        }

        /// <summary>
        /// 写 srt 字幕文件（UTF-8）
        /// </summary>
        public static void WriteSrtFile(IEnumerable<Srt> list, string path)
        {
            StringBuilder text = new StringBuilder();
            foreach (Srt srt in list)
            {
                text.Append(srt.Index).Append("\r\n")
                    .Append(srt.StartTime).Append(" --> ").Append(srt.EndTime).Append("\r\n")
                    .Append(srt.Content).Append("\r\n\r\n");
            }
            // Written as UTF-8 without a byte-order mark. Entries keep their own Index and are not
            // renumbered here.
            File.WriteAllText(path, text.ToString(), new UTF8Encoding(false));
        }
    }
}
