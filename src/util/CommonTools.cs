/*
 * Audio helpers for picking files, turning an MP3 into a WAV beside it, choosing split points and
 * cutting a file into numbered MP3 parts. IntelligenceSplit turns a list of raw time points into
 * the positions that splitFile cuts at. Both PrepareFormat and splitFile drop the last four
 * characters of a path, so they expect a four-character extension such as ".mp3" or ".wav".
 * splitFile writes its parts into a folder with the file's name minus that extension.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace elteNia.util
{
    class CommonTools
    {
        #region 文件选择对话框
        /// <summary>
        /// 打开选择框
        /// </summary>
        /// <param name="filter">类型限制</param>
        /// <param name="Multiselect">是否可以多选</param>
        /// <returns>选中返回列表，没选中返回空</returns>
        public static string[] chooseFile(string filter = null, bool Multiselect = false)
        {
            OpenFileDialog dialog = new OpenFileDialog();
            if (filter == null)
            {
                // The default filter, used when no filter is passed, limits the dialog to common
                // audio extensions.
                dialog.Filter = "Audio files|*.mp3;*.wav;*.wma;*.aiff;*.aac;*.m4a";
            }
            else
            {
                dialog.Filter = filter;
            }

            dialog.RestoreDirectory = true;
            dialog.Multiselect = Multiselect;

            // ShowDialog returns a nullable bool, and only an explicit confirm yields true. A
            // cancel or close returns null instead of an empty array. With Multiselect false,
            // FileNames holds one path.
            if (dialog.ShowDialog() == true)
            {

                return dialog.FileNames;
            }
            else
            {
                return null;
            }
        }
        #endregion


        #region 临时文件转wav

        /// <summary>
        /// Only paths ending in ".mp3", matched case-insensitively, are decoded. Any other path is
        /// returned unchanged, so callers always get a path to use.
        /// </summary>
        internal static string PrepareFormat(string path)
        {
            if (path.ToLower().EndsWith(".mp3"))
            {
                // For example, "song.MP3" becomes "song.wav" in the same folder.
                string temp = path.Substring(0, path.Length - 4) + ".wav";
                using (var reader = new NAudio.Wave.MediaFoundationReader(path))
                using (var writer = new NAudio.Wave.MediaFoundationResampler(reader, CreateOutputFormat(reader.WaveFormat)))
                {
                    NAudio.Wave.WaveFileWriter.CreateWaveFile(temp, writer);
                }
                return temp;
            }
            else
            {


                return path;
            }
        }

        private static NAudio.Wave.WaveFormat CreateOutputFormat(NAudio.Wave.WaveFormat inputFormat)
        {
            // Keeps the input's sample rate, bit depth and channel count, so for example 44100 Hz,
            // 16-bit stereo stays the same. The conversion only decodes to PCM and does not
            // resample.
            return new NAudio.Wave.WaveFormat(inputFormat.SampleRate, inputFormat.BitsPerSample, inputFormat.Channels);
        }
        #endregion
        #region 分割模块

        internal static void splitFile(List<TimeSpan> _splitPositions, string temp)
        {
            // For example, "a\song.wav" gives the folder "a\song", which is created if missing.
            String dirPath = temp.Substring(0, temp.Length - 4);
            if (!Directory.Exists(dirPath))
            {
                DirectoryInfo dirInfo = new DirectoryInfo(dirPath);
                dirInfo.Create();
            }

            // n split points give n+1 parts.
            for (int i = 0; i < _splitPositions.Count + 1; i++)
            {
                // The file is reopened for every part so that each offset stream starts from a
                // fresh reader.
                using (var mp3Reader = new NAudio.Wave.MediaFoundationReader(temp))
                {
                    var splitStream = new NAudio.Wave.WaveOffsetStream(mp3Reader);
                    // Captured before SourceLength is overwritten, so it holds the full file
                    // length used for the last part.
                    var sourceLength = splitStream.SourceLength;
                    splitStream.StartTime = new TimeSpan(0, 0, 0);
                    if (i > 0)
                    {
                        // Part i starts at the previous split point. The first part starts at
                        // zero.
                        splitStream.SourceOffset = _splitPositions.ElementAt(i - 1);
                    }
                    else
                    {
                        splitStream.SourceOffset = new TimeSpan(0, 0, 0);
                    }
                    if (i > 0)
                    {
                        // For example, with points [10s, 25s] and a 40s file, the parts are 0–10s,
                        // then 10s long 15s, then 25s long 15s.
                        if (i == _splitPositions.Count)
                        {
                            //最后一个位置的长度调整为文件总长度减去上次分割点的位置
                            splitStream.SourceLength = sourceLength - _splitPositions.ElementAt(i - 1);
                        }
                        else
                        {
                            splitStream.SourceLength = _splitPositions.ElementAt(i) - _splitPositions.ElementAt(i - 1);
                        }
                    }

                    else
                    {
                        // With an empty list the only part is the whole file; points must be
                        // ascending or lengths go negative.
                        splitStream.SourceLength = _splitPositions.Count > 0 ? _splitPositions.ElementAt(0) : sourceLength;
                    }

                    // The part goes through a 32-bit channel and mixer stage and is brought back
                    // to 16-bit PCM before MP3 encoding.
                    var channelStream = new NAudio.Wave.WaveChannel32(splitStream);
                    var mixerStream = new NAudio.Wave.WaveMixerStream32();
                    mixerStream.AddInputStream(channelStream);
                    var pcmStream = new NAudio.Wave.Wave32To16Stream(mixerStream);
                    // Parts are named 1.mp3, 2.mp3 and so on inside the folder, and are encoded
                    // with the LAME ABR_32 preset.
                    using (var writer = new NAudio.Lame.LameMP3FileWriter(temp.Substring(0, temp.Length - 4) + "//" + (i + 1) + ".mp3", pcmStream.WaveFormat, NAudio.Lame.LAMEPreset.ABR_32))
                    {
                        pcmStream.CopyTo(writer);
                    }
                }
            }
        }

        #endregion


        #region 音频智能拆分
        /// <summary>
        /// Two passes over ascending time points. The first pass keeps the first point, then skips
        /// any point less than 5 s after the input point before it. The second pass replaces every
        /// gap over one minute with steps of 60 s.
        /// </summary>
        internal static List<TimeSpan> IntelligenceSplit(List<TimeSpan> tempLi)
        {
            List<TimeSpan> resultLi = new List<TimeSpan>();
            //首位保留
            if (tempLi.Count > 0)
            {
                resultLi.Add(tempLi.ElementAt(0));
            }
            //清除副木
            for (int i = 1; i < tempLi.Count; i++)
            {
                var before = tempLi.ElementAt(i - 1);
                var current = tempLi.ElementAt(i);
                //如果小于5就跳过，并更换后面的时间点（保证合理）
                while (current.Subtract(before).CompareTo(new TimeSpan(0, 0, 5)) < 0)
                {
                    i++;
                    if (i >= tempLi.Count)
                    {
                        break;
                    }
                    current = tempLi.ElementAt(i);
                }
                resultLi.Add(current);
            }

            //大的拆分
            for (int i = 1; i < resultLi.Count; )
            {
                var before = resultLi.ElementAt(i - 1);
                var current = resultLi.ElementAt(i);
                // A gap of exactly one minute is left whole, because only a comparison greater
                // than zero splits.
                if (current.Subtract(before).CompareTo(new TimeSpan(0, 1, 0)) > 0)
                {
                    resultLi.RemoveAt(i);
                    var tempResultLi = SplitBig(before, current);
                    resultLi.InsertRange(i, tempResultLi);
                    // SplitBig's last element is the removed point itself, so jumping past the
                    // inserted points continues from there. For example, 10s→150s becomes 70s,
                    // 130s, 150s.
                    i = i + tempResultLi.Count;
                }
                else
                {
                    i++;
                }
            }
            return resultLi;
        }
        /// <summary>
        /// 将一个时间范围平均切割
        /// </summary>
        private static List<TimeSpan> SplitBig(TimeSpan ts1, TimeSpan ts2)
        {
            List<TimeSpan> resultLi = new List<TimeSpan>();
            // Steps forward 60 s from ts1 and clamps the last step to ts2. For example, 10s→150s
            // yields 70, 130, then 150 instead of 190. It returns an empty list when ts1 is not
            // before ts2.
            var d = new TimeSpan(0, 0, 60);
            TimeSpan temp = ts1;
            while (temp.CompareTo(ts2) < 0)
            {
                temp = temp.Add(d);
                if (temp > ts2)
                {
                    resultLi.Add(ts2);
                }
                else
                {
                    resultLi.Add(temp);
                }
            }
            return resultLi;
        }
        #endregion

    }
}
