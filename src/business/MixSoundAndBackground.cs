/*
 * Produces one 16 kHz, 16-bit stereo WAV in which voice parts play one after another with
 * background music beneath them, and can also encode an audio file to MP3 at a path the user
 * picks. doMix has transform2Same resample MP3 parts and the background to that format, then
 * places each part on an NAudio mixer at a running offset. It can repeat the parts to fill the
 * background, then adds background clips per part through CombineBgSound and AddOneBgSound.
 * doMix4XP reaches a similar result by joining, scaling and mixing files through the FFmpeg
 * helpers. doMix writes converted file names and measured durations back into the parts and
 * background settings, and both mix paths write files with fixed names in the working directory,
 * so each run replaces the last one's output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using NAudio.Wave;
using elteNia.model;
using System.IO;
using NAudio.MediaFoundation;
using NAudio.Wave.SampleProviders;
using System.Windows;
using Microsoft.Win32;

namespace elteNia.business
{
    class MixSoundAndBackground
    {
        /// <summary>
        /// Settings for the voice parts; only Volume is read, as a percentage.
        /// </summary>
        MixProperties sound;
        /// <summary>
        /// Background settings: FileName is replaced by resampled or looped copies during doMix,
        /// Volume sets the level over pauses and Volume2 the level under voice parts.
        /// </summary>
        MixProperties bgSound;
        /// <summary>
        /// Common format for every voice and background stream: 16 kHz, 16-bit, two channels; every
        /// conversion and resampling step targets it.
        /// </summary>
        private WaveFormat baseWaveFormat = new WaveFormat(16000, 16, 2);


        /// <summary>
        /// Leaves sound and bgSound null; doMix reads sound for any part with a file, and bgSound
        /// is read unless isWbjy is set.
        /// </summary>
        public MixSoundAndBackground()
        {

        }

        public MixSoundAndBackground(MixProperties sound, MixProperties bgSound)
        {
            this.sound = sound;
            this.bgSound = bgSound;
        }

        /// <summary>
        /// Resamples MP3 parts and, unless isWbjy is set, the background to baseWaveFormat, writing
        /// WAV files and pointing FileName at them. Parts with other extensions are left as they
        /// are. Returns true if at least one MP3 part or the background was opened; doMix ignores
        /// the value.
        /// </summary>
        private bool transform2Same(List<Part> parts, bool isWbjy = false)
        {
            bool flag = false;


            try
            {


                foreach (Part p in parts)
                {
                    if (p.FileName != null && p.FileName.EndsWith(".mp3", StringComparison.OrdinalIgnoreCase))
                    {

                        using (MediaFoundationReader reader = new MediaFoundationReader(p.FileName))
                        {

                            //生成新文件
                            if (!baseWaveFormat.Equals(reader.WaveFormat))
                            {

                                // The WAV is written next to the source with the same base name,
                                // replacing any file already there.
                                string newFileName = Path.ChangeExtension(p.FileName, ".wav");

                                using (var resampler = new MediaFoundationResampler(reader, baseWaveFormat))
                                {
                                    WaveFileWriter.CreateWaveFile(newFileName, resampler);
                                }



                                // Later steps open this name with WaveFileReader, which reads WAV
                                // only.
                                p.FileName = newFileName;
                            }
                            flag = true;
                        }
                    }

                }

                // The background is opened with MediaFoundationReader whatever its extension.
                if (!isWbjy)
                {
                    using (MediaFoundationReader reader = new MediaFoundationReader(bgSound.FileName))
                    {

                        if (!baseWaveFormat.Equals(reader.WaveFormat))
                        {

                            // Fixed name in the working directory, so each run overwrites the
                            // previous resampled background.
                            string newFileName = "baseWaveFormatbg.wav";

                            using (var resampler = new MediaFoundationResampler(reader, baseWaveFormat))
                            {
                                WaveFileWriter.CreateWaveFile(newFileName, resampler);
                            }

                            bgSound.FileName = newFileName;
                        }
                        flag = true;

                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }





            return flag;
        }

        /// <summary>
        /// Builds out.wav in the working directory by laying voice parts end to end on one
        /// timeline, then optionally layering background music under them. A failure is written
        /// to the console and thrown on to the caller.
        /// </summary>
        public string doMix(List<Part> parts, bool isWbjy = false, bool isNTimes = false)
        {
            //1.转换成统一格式
            this.transform2Same(parts, isWbjy);

            // Relative path, so the result lands in the current working directory; any existing
            // file is deleted before writing.
            string outfile = "out.wav";


            try
            {

                //把音频拼接到一起
                WaveMixerStream32 mixer32 = new WaveMixerStream32();
                // With AutoStop the mixer ends when its last input ends, so the output length is
                // the end of the latest clip.
                mixer32.AutoStop = true;

                // Position on the output timeline where the next part starts; it grows by each
                // part's positive Time.
                TimeSpan shift = new TimeSpan();

                // Readers are kept open until the output is written, because the mixer reads from
                // them during CreateWaveFile.
                List<WaveFileReader> waveFileReaderList = new List<WaveFileReader>();

                for (int i = 0; i < parts.Count; i++)
                {

                    Part p = parts.ElementAt(i);

                    // A part without a file is a pause: a positive Time moves the timeline forward
                    // by that much, a zero or negative Time adds nothing.
                    if (string.IsNullOrWhiteSpace(p.FileName))
                    {
                        if (p.Time.CompareTo(new TimeSpan()) > 0)
                        {
                            shift += p.Time;
                        }

                        continue;
                    }


                    WaveFileReader reader = new WaveFileReader(p.FileName);
                    // A zero Time means the whole file plays; the measured length is written back
                    // into the Part, so the background pass and the caller see it. A nonzero Time
                    // cuts the file to that length.
                    if (p.Time.CompareTo(new TimeSpan()) == 0)
                    {
                        p.Time = reader.TotalTime;
                    }

                    waveFileReaderList.Add(reader);



                    // The part is converted to the base format, delayed by shift and cut to
                    // p.Time, then widened to 32-bit float for the mixer.
                    var waveChannel32 = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader))
                    {
                        StartTime = shift,
                        SourceLength = p.Time
                    })
                    {
                        // Volume is a percentage, e.g. 80 gives a gain of 0.8.
                        Volume = sound.Volume / 100f
                    };
                    mixer32.AddInputStream(waveChannel32);
                    if (p.Time.CompareTo(new TimeSpan()) > 0)
                    {
                        shift += p.Time;
                    }


                }


                List<WaveFileReader> bgReaderList = new List<WaveFileReader>();
                //背景音处理
                if (!isWbjy)
                {
                    // The background is opened only to measure its length and is disposed straight
                    // away.
                    MediaFoundationReader readerback = new MediaFoundationReader(bgSound.FileName);


                    TimeSpan totalBgLen = readerback.TotalTime;
                    readerback.Dispose();


                    // If the voice timeline is longer than the background, the background is
                    // replaced by a looped copy and totalBgLen becomes that copy's length, so from
                    // here totalBgLen is at least shift.
                    totalBgLen = CombineBgSound(shift, totalBgLen);
                    if (isNTimes)
                    {
                        //小于总长度倍数
                        //算出倍数
                        int count = (int)(totalBgLen.TotalMilliseconds / shift.TotalMilliseconds);
                        //余数
                        int remainder = (int)(totalBgLen.TotalMilliseconds % shift.TotalMilliseconds);
                        // With isNTimes the parts are repeated to fill the background: for a 60 s
                        // background and 25 s of parts, count is 2 and remainder 10000, so one
                        // more copy of the parts plus a 10 s pause is appended, ending at 60 s.
                        List<Part> newParts = new List<Part>();
                        for (int i = 0; i < count - 1; i++)
                        {
                            newParts.AddRange(parts);
                        }
                        // The trailing pause is added only when at least one extra copy exists;
                        // with count 1 nothing is appended.
                        if (count > 1 && remainder > 0)
                        {
                            Part p = new Part();
                            p.Time = TimeSpan.FromMilliseconds(remainder);
                            newParts.Add(p);
                        }

                        // Same placement as the first pass, continuing from where it ended.
                        for (int i = 0; i < newParts.Count; i++)
                        {

                            Part p = newParts.ElementAt(i);

                            if (string.IsNullOrWhiteSpace(p.FileName))
                            {
                                if (p.Time.CompareTo(new TimeSpan()) > 0)
                                {
                                    shift += p.Time;
                                }

                                continue;
                            }

                            WaveFileReader reader = new WaveFileReader(p.FileName);
                            // The same part objects as in the first pass, so a Time set there stays.
                            if (p.Time.CompareTo(new TimeSpan()) == 0)
                            {
                                p.Time = reader.TotalTime;
                            }

                            waveFileReaderList.Add(reader);

                            var waveChannel32 = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(baseWaveFormat, reader))
                            {
                                StartTime = shift,
                                SourceLength = p.Time
                            })
                            {
                                Volume = sound.Volume / 100f
                            };
                            mixer32.AddInputStream(waveChannel32);
                            if (p.Time.CompareTo(new TimeSpan()) > 0)
                            {
                                shift += p.Time;
                            }


                        }
                        // The caller's list grows to include the repeats and the pause, so the
                        // background pass below covers them and the caller sees the longer list.
                        parts.AddRange(newParts);
                    }




                    // bgStart and bgEnd follow the same timeline as shift, one segment per part
                    // with nonzero Time.
                    TimeSpan bgStart = new TimeSpan();

                    TimeSpan bgEnd = new TimeSpan();
                    for (int i = 0; i < parts.Count; i++)
                    {
                        Part p = parts.ElementAt(i);

                        if (p.Time.CompareTo(new TimeSpan()) == 0)
                        {
                            continue;
                        }

                        bgEnd = bgStart.Add(p.Time);

                        // Each segment gets its own background clip, so the level can differ
                        // between pauses and voice.
                        AddOneBgSound(mixer32, bgStart, bgEnd, p, totalBgLen, bgReaderList);


                        bgStart = bgEnd;
                    }
                }









                if (File.Exists(outfile))
                {
                    File.Delete(outfile);
                }
                // Wave32To16Stream turns the mixed 32-bit float samples back into 16-bit samples
                // for the file.
                WaveFileWriter.CreateWaveFile(outfile, new Wave32To16Stream(mixer32));

                // Readers are closed only after the file is complete; closing earlier would leave
                // the mixer reading disposed streams.
                for (int i = 0; i < waveFileReaderList.Count; i++)
                {
                    if (waveFileReaderList[i] != null)
                    {
                        waveFileReaderList[i].Close();
                        waveFileReaderList[i].Dispose();
                    }
                }

                for (int i = 0; i < bgReaderList.Count; i++)
                {
                    if (bgReaderList[i] != null)
                    {
                        bgReaderList[i].Close();
                        bgReaderList[i].Dispose();
                    }

                }
                // Disposing the mixer disposes its inputs and their format conversion streams.
                mixer32.Dispose();


            }
            catch (Exception ex)
            {
                // The message goes to the console and the same exception continues to the caller.
                Console.WriteLine(ex.Message);
                throw;
            }

            return outfile;
        }

        /// <summary>
        /// 如果配音总时长大于背景音时长，则背景音循环拼接
        /// </summary>
        /// <param name="totolTime"></param>
        /// <param name="bgLen"></param>
        /// <returns></returns>
        private TimeSpan CombineBgSound(TimeSpan totolTime, TimeSpan bgLen)
        {
            // When totolTime exceeds bgLen, the background file is concatenated ceil(totolTime /
            // bgLen) times: 25 s over a 10 s background gives 2 with a remainder, so count 3 and a
            // 30 s file. Otherwise the length is returned and nothing is written.
            if (totolTime.CompareTo(bgLen) > 0)
            {
                int count = (int)totolTime.TotalMilliseconds / (int)bgLen.TotalMilliseconds;

                if ((int)totolTime.TotalMilliseconds % (int)bgLen.TotalMilliseconds > 0)
                {
                    count++;
                }

                List<string> lists = new List<string>();
                for (int i = 0; i < count; i++)
                {
                    lists.Add(bgSound.FileName);
                }
                // The looped file is named after the current background path, and bgSound.FileName
                // switches to it, so AddOneBgSound reads the looped copy.
                string outFile = bgSound.FileName + "combine.wav";
                util.AudioUtil.CombineWav(lists, outFile);
                bgSound.FileName = outFile;
                // The returned length is count whole backgrounds, computed rather than measured.
                return TimeSpan.FromMilliseconds(bgLen.TotalMilliseconds * count);
            }
            else
            {
                return bgLen;
            }
        }


        //把一段声音加进去
        private void AddOneBgSound(WaveMixerStream32 mixer32, TimeSpan start, TimeSpan end, Part p, TimeSpan bgLen, List<WaveFileReader> readers)
        {
            // Adds background under one segment; end is not read, and the length comes from
            // p.Time. Pauses use bgSound.Volume and voice parts Volume2.
            float volume = 1;
            if (string.IsNullOrWhiteSpace(p.FileName))
            {
                volume = bgSound.Volume / 100f;
            }
            else
            {
                volume = bgSound.Volume2 / 100f;
            }

            // Position within the looping background: with a 30 s background and start at 35 s,
            // Shift is 5 s.
            TimeSpan Shift = TimeSpan.FromMilliseconds(start.TotalMilliseconds % bgLen.TotalMilliseconds);

            // p.Time capped at what remains of the background after Shift: with Shift 5 s, p.Time
            // 10 s gives 10 s, and p.Time 28 s gives 25 s.
            TimeSpan sourceLen = p.Time.CompareTo(bgLen.Subtract(Shift)) <= 0 ? p.Time : bgLen.Subtract(Shift);


            WaveFileReader bgReader = new WaveFileReader(bgSound.FileName);

            // Reading begins at Shift in the background, and the clip is placed at output time
            // Shift.
            WaveChannel32 waveChannel32 = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(this.baseWaveFormat, bgReader))
            {
                SourceOffset = Shift,
                StartTime = Shift,
                SourceLength = sourceLen
            })
            {
                Volume = volume
            };
            mixer32.AddInputStream(waveChannel32);

            // The reader goes into doMix's list, which closes it after the output is written.
            readers.Add(bgReader);

            // Number of whole background lengths in p.Time; the loop adds count - 1 full-length
            // clips placed at output time zero.
            int count = (int)(p.Time.TotalMilliseconds / bgLen.TotalMilliseconds);
            for (int i = 1; i < count; i++)
            {
                WaveFileReader readerTemp = new WaveFileReader(bgSound.FileName);

                var waveChannel32Temp = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(this.baseWaveFormat, readerTemp))
                {
                    StartTime = new TimeSpan(),
                    SourceLength = bgLen
                })
                {
                    Volume = volume
                };
                mixer32.AddInputStream(waveChannel32Temp);
                readers.Add(readerTemp);
            }

            // A last clip is added only when p.Time is longer than sourceLen plus count whole
            // lengths, with the difference as its length; e.g. p.Time 40 s, start 25 s and a 30 s
            // background give Shift 25 s, sourceLen 5 s, count 1 and a 5 s clip.
            if (p.Time.CompareTo(sourceLen.Add(TimeSpan.FromMilliseconds(bgLen.TotalMilliseconds * count))) > 0)
            {
                WaveFileReader readerTemp = new WaveFileReader(bgSound.FileName);

                var waveChannel32Temp = new WaveChannel32(new WaveOffsetStream(new WaveFormatConversionStream(this.baseWaveFormat, readerTemp))
                {
                    StartTime = new TimeSpan(),
                    SourceLength = p.Time.Subtract(sourceLen.Add(TimeSpan.FromMilliseconds(bgLen.TotalMilliseconds * count)))
                })
                {
                    Volume = volume
                };
                mixer32.AddInputStream(waveChannel32Temp);
                readers.Add(readerTemp);
            }



        }


        public bool transform2Mp3(string sound)
        {

            // Takes the first MP3 output type Media Foundation reports; ElementAt(0) throws if
            // there is none.
            MediaType mediaType = this.TryGetSupportedMediaTypes();


            // The source is opened before the dialog, so a missing file fails before the user is
            // asked for a target.
            using (MediaFoundationReader reader = new MediaFoundationReader(sound))
            {

                string fileName = this.SelectSaveFile("MP3", ".mp3");

                // Cancelling the dialog returns false without writing anything.
                if (fileName == null)
                {
                    return false;
                }
                using (var encoder = new MediaFoundationEncoder(mediaType))
                {
                    encoder.Encode(fileName, reader);
                }
            }
            return true;
        }

        private string SelectSaveFile(string formatName, string extension)
        {
            var dlg = new SaveFileDialog
            {
                Filter = formatName + "|*" + extension,

            };

            // ShowDialog returns a nullable bool, so only an explicit true counts as a choice;
            // otherwise null is returned.
            if (dlg.ShowDialog() == true)
            {
                return dlg.FileName;
            }
            else
            {
                return null;
            }
        }

        private MediaType TryGetSupportedMediaTypes()
        {
            return MediaFoundationEncoder.GetOutputMediaTypes(AudioSubtypes.MFAudioFormat_MP3).ElementAt(0);
        }


        /// <summary>
        /// Builds the same mix with the FFmpeg helpers, writing intermediate files into temp\ and
        /// the working directory. Errors are shown in a message box and thrown on to the caller.
        /// </summary>
        internal void doMix4XP(List<Part> list, bool isWbjy = false, bool isNTimes = false)
        {




            try
            {

                //静音的wav文件
                string mute = @"bg\mute.wav";
                //每一段生成的wav文件列表
                List<String> mixList = new List<string>();

                //用于记录总的时间长度，方便循环背景音的次数
                TimeSpan ts = new TimeSpan();


                for (int i = 0; i < list.Count; i++)
                {

                    Part p = list.ElementAt(i);

                    // Each part gets its own numbered file in temp\, so the index keeps the join
                    // order.
                    string outFile = string.Format(@"temp\{0}temp.wav", i);

                    if (string.IsNullOrWhiteSpace(p.FileName))
                    {
                        if (p.Time.CompareTo(new TimeSpan()) > 0)
                        {
                            // A pause is cut for p.Time from the start of bg\mute.wav; a zero or
                            // negative Time writes nothing for that index.
                            util.FFmpegUtil.GetSegment(mute, outFile, new TimeSpan(), p.Time);
                        }
                    }
                    else
                    {
                        //如果是MP3格式的，则转换格式
                        if (p.FileName.EndsWith(".mp3", StringComparison.CurrentCultureIgnoreCase))
                        {
                            util.FFmpegUtil.Convert(p.FileName, outFile);
                        }
                        else
                        {
                            // Non-MP3 files are joined as they are, without conversion.
                            outFile = p.FileName;
                        }
                        // Time is replaced by the measured length of the source file, so a cutting
                        // Time set on the part has no effect on this path.
                        p.Time = util.FFmpegUtil.GetVideoDuration(p.FileName);
                    }
                    ts = ts.Add(p.Time);
                    mixList.Add(outFile.Replace(@"\", "/"));

                }


                //混背景音
                if (!isWbjy && isNTimes)
                {
                    //背景的长度
                    TimeSpan bgTs = util.FFmpegUtil.GetVideoDuration(bgSound.FileName);
                    //小于总长度倍数
                    //算出倍数
                    int count = (int)(bgTs.TotalMilliseconds / ts.TotalMilliseconds);

                    // Counts how often the voice fits in the background: 60 s over 25 s gives 2,
                    // so one extra copy of the list is joined, and ts takes the background's 60 s.
                    List<string> newPie = new List<string>();

                    for (int i = 0; i < count - 1; i++)
                    {
                        newPie.AddRange(mixList);
                    }

                    if (count > 0)
                    {
                        ts = bgTs;

                        mixList.AddRange(newPie);
                    }



                }


                //拼接到一个音频文件。用于叠加声音
                util.FFmpegUtil.join(mixList, @"sound.wav");

                // With isWbjy the joined voice becomes out.wav directly, replacing any earlier
                // file.
                if (isWbjy)
                {

                    if (File.Exists("out.wav"))
                    {
                        File.Delete("out.wav");
                    }

                    File.Move("sound.wav", "out.wav");
                }
                else
                {



                    // The background is repeated to cover ts, scaled by Volume2 (Volume is not
                    // used on this path) and mixed with the joined voice into out.wav.
                    util.FFmpegUtil.join(getBgList(ts, bgSound.FileName), @"bgSoundPre.wav");

                    util.FFmpegUtil.volume("bgSoundPre.wav", "bgSound.wav", bgSound.Volume2);

                    util.FFmpegUtil.Mix("sound.wav", "bgSound.wav", "out.wav");
                }




            }
            catch (Exception ex)
            {
                // Shows the message to the user and passes the same exception on.
                MessageBox.Show(ex.Message);
                throw;
            }



        }

        private List<String> getBgList(TimeSpan ts, string fileName)
        {
            TimeSpan bgTs = util.FFmpegUtil.GetVideoDuration(fileName);
            // ts / background + 1, truncated: 60 s over 25 s gives 3.4, so 3 copies (75 s), at
            // least ts.
            int count = (int)(ts.TotalMilliseconds / bgTs.TotalMilliseconds + 1d);
            List<String> lists = new List<string>();
            for (int i = 0; i < count; i++)
            {
                lists.Add(fileName);
            }
            return lists;

        }
    }
}
