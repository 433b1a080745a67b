/*
 * Tests each screen's logic without its window, by calling the classes that screen uses. Server
 * calls go through ApiUtil and OperateHttpWeb to DubServer. Speech goes through Text2Sound with
 * its file cache, templates and voice settings are AES-encrypted, and .txt and .docx import is
 * covered too. Mixing and subtitled video are built with ffmpeg, and works rows are stored in
 * SQLite. Every test runs in the shared AppFolder, so relative paths land in its temp folder.
 * Several tests insert works rows, and WorksUpdatesDeletesAndListsNewestFirst deletes every row
 * except dub001 before it checks the order.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using elteNia.api;
using elteNia.business;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using elteNia.windows;
using NAudio.Wave;
using Newtonsoft.Json;
using NPOI.XWPF.UserModel;
using Xunit;

namespace elteNia.Tests
{
    /// <summary>
    /// One test per screen, through the classes the screen calls.
    /// </summary>
    [Collection("app")]
    public class ScreenTests
    {
        /// <summary>
        /// Used only to find advice.txt in the server's folder.
        /// </summary>
        private readonly AppFolder app;

        public ScreenTests(AppFolder app)
        {
            this.app = app;
        }

        /// <summary>
        /// The select list for Search. Search reads values by column name, so the order here does
        /// not have to match the order used by WorksRow.
        /// </summary>
        private static readonly string[] columns = { "id", "title", "type", "create_time", "status", "oss_key", "voice_name", "speed", "volume", "pitch", "rdn", "ptext", "bg_music", "detail", "bg_volume1", "bg_volume2" };

        /// <summary>
        /// Reads the works rows as WorksPage.Search does, with its query and its getters.
        /// </summary>
        private static List<Works> Search()
        {
            // Returns at most 100 rows, newest create_time first, and skips rows of type 'dub';
            // the where value carries its own SQL quotes.
            SQLiteDataReader rdr = SqLiteFactory.GetInstance().ReadTable("works", columns, new string[] { "type" }, new string[] { "!=" }, new string[] { "'dub'" }, "order by create_time desc limit 0,100");
            List<Works> li = new List<Works>();
            while (rdr.Read())
            {
                li.Add(new Works
                {
                    FileName = rdr.GetString(rdr.GetOrdinal("id")),
                    Title = rdr.GetString(rdr.GetOrdinal("title")),
                    Type = rdr.GetString(rdr.GetOrdinal("type")),
                    Create_time = rdr.GetString(rdr.GetOrdinal("create_time")),
                    Status = rdr.GetString(rdr.GetOrdinal("status")),
                    OssKey = rdr.GetString(rdr.GetOrdinal("oss_key")),
                    Voice_name = rdr.GetString(rdr.GetOrdinal("voice_name")),
                    Volume = rdr.GetInt32(rdr.GetOrdinal("volume")),
                    Speed = rdr.GetInt32(rdr.GetOrdinal("speed")),
                    Pitch = rdr.GetInt32(rdr.GetOrdinal("pitch")),
                    Bg_music = rdr.GetString(rdr.GetOrdinal("bg_music")),
                    Ptext = rdr.GetString(rdr.GetOrdinal("ptext")),
                    BgVolume1 = rdr.GetInt32(rdr.GetOrdinal("bg_volume1")),
                    BgVolume2 = rdr.GetInt32(rdr.GetOrdinal("bg_volume2")),
                    Detail = rdr.GetString(rdr.GetOrdinal("detail"))
                });
            }
            rdr.Close();
            return li;
        }

        /// <summary>
        /// InsertValues takes values in the table's own column order, not the order of columns. The
        /// asserts show that index 3 is volume (60) and index 12 is detail.
        /// </summary>
        private static string[] WorksRow(string id, string type, string createTime, string bgMusic)
        {
            return new string[] { id, "my_xiaoyan", "50", "60", "40", "2", "文本", bgMusic, type, createTime, "完成", "标题", "[]", "", "50", "40" };
        }

        private static double Seconds(string file)
        {
            // Turns backslash file names into slash names so ffmpeg on this host can open them.
            return FFmpegUtil.GetVideoDuration(file.Replace('\\', '/')).TotalSeconds;
        }

        private static void WriteSilence(string file, double seconds)
        {
            // 16000 Hz 16-bit stereo uses 4 bytes per frame, so 1 second is 16000 frames, or 64000
            // zero bytes.
            using (WaveFileWriter writer = new WaveFileWriter(file, new WaveFormat(16000, 16, 2)))
            {
                writer.Write(new byte[(int)(seconds * 16000) * 4], 0, (int)(seconds * 16000) * 4);
            }
        }

        [Fact]
        public void StartShowsTheServersVersion()
        {
            Dictionary<String, String> bodyParams = new Dictionary<string, string>();
            bodyParams.Add("soft", "dubPC");
            SysVersion sysVersion = JsonConvert.DeserializeObject<SysVersion>(ApiUtil.get("/sysOther/getSoftVersion", bodyParams));
            Assert.Equal("1.0.0.0", sysVersion.version);
            Assert.StartsWith("https://", sysVersion.url);
        }

        [Fact]
        public void RegisterAndVerificationAreRefused()
        {
            Properties.Settings.Default.RegisterCode = "ANY-CODE";
            foreach (string reply in new[] { OperateHttpWeb.Register(), OperateHttpWeb.Verification() })
            {
                Assert.Contains("fail", reply);
                Assert.DoesNotContain("success", reply);
            }
        }

        [Fact]
        public void DubSpeaksEveryPartCachesItAndKeepsTheWork()
        {
            // Splits into four parts: the text before [1秒], a one-second pause, the text after it
            // with its line break, and the prompt tone file.
            string ptext = "It's 你好，欢迎光临。[1秒]今天全场八折。\r\n[经典提示音]";
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter { Voice_name = "my_xiaoyan", Speed = 50, Volume = 50, Pitch = 50, Rdn = 2, Ptext = ptext };
            List<Part> parts = paramter.getAllPart();
            // DoText2Sound sets FileName on the parts of the list getAllPart already returned,
            // because that list is cached; the asserts read parts directly.
            Assert.True(new Text2Sound().DoText2Sound(paramter));

            Assert.Equal(4, parts.Count);
            Assert.True(Seconds(parts[0].FileName) > 0.5);
            Assert.True(Seconds(parts[2].FileName) > 0.5);
            // Different texts must get different audio files.
            Assert.NotEqual(parts[0].FileName, parts[2].FileName);
            Assert.Null(parts[1].FileName);
            Assert.Equal(TimeSpan.FromSeconds(1), parts[1].Time);
            Assert.True(File.Exists(parts[3].FileName));

            // Mono maps Windows separators when a file is opened, not in File.Exists, which the cache
            // lookup uses: give the files their Windows names too.
            foreach (Part part in parts.Where(p => p.Text != null))
            {
                System.Diagnostics.Process.Start("ln", part.FileName.Replace('\\', '/') + " '" + part.FileName + "'").WaitForExit();
            }
            // A new parameter object with the same voice, settings and text must reuse the files
            // already made, not create new ones.
            KDXFText2SoundParamter again = new KDXFText2SoundParamter { Voice_name = "my_xiaoyan", Speed = 50, Volume = 50, Pitch = 50, Rdn = 2, Ptext = ptext };
            new Text2Sound().DoText2Sound(again);
            Assert.Equal(parts[0].FileName, again.getAllPart()[0].FileName);
            Assert.Equal(parts[2].FileName, again.getAllPart()[2].FileName);

            // A speech_ voice with Pitch and Rdn left unset must still give audio longer than half
            // a second.
            KDXFText2SoundParamter speech = new KDXFText2SoundParamter { Voice_name = "speech_xijunm", Speed = 50, Volume = 80, Ptext = "小军为您播报" };
            new Text2Sound().DoText2Sound(speech);
            Assert.True(Seconds(speech.getAllPart()[0].FileName) > 0.5);

            // A unique id, and a far-future create_time so the row stays within Search's newest
            // 100.
            string id = "temp\\out" + Guid.NewGuid().ToString("N") + ".wav";
            string detail = JsonConvert.SerializeObject(parts);
            string[] row = WorksRow(id, "机器合成", "2999-01-01 00:00", null);
            row[12] = detail;
            SqLiteFactory.GetInstance().InsertValues("works", row);
            Works works = Search().First(w => w.FileName == id);
            // The null bg_music passed to InsertValues reads back as an empty string, so GetString
            // in Search does not hit a null.
            Assert.Equal("", works.Bg_music);
            Assert.Equal(60, works.Volume);
            // Detail stores the parts as JSON, so the file names survive the round trip through
            // the table.
            Assert.Equal(parts[0].FileName, JsonConvert.DeserializeObject<List<Part>>(works.Detail)[0].FileName);
        }

        [Fact]
        public void TemplatesDecryptSplitAndFilter()
        {
            string file = Path.Combine("txt", "促销.txt");
            // Templates are stored AES-encrypted in the default encoding. After decryption a blank
            // line separates templates, and each template's type is the file name without its
            // extension.
            File.WriteAllText(file, AESUtil.AesEncrypt("全场八折，欢迎选购\r\n\r\n新店开业，全场九折\r\n\r\n", AESUtil.AESPW), Encoding.Default);
            string text = AESUtil.AesDecrypt(File.ReadAllText(file, Encoding.Default), AESUtil.AESPW);
            List<TextTemplate> li = text.Split(new string[] { "\r\n\r\n" }, StringSplitOptions.RemoveEmptyEntries)
                .Select(item => new TextTemplate { Content = item.Trim(), type = Path.GetFileNameWithoutExtension(file) }).ToList();

            Assert.Equal(2, li.Count);
            // Type 全部 matches any type and a one-space keyword matches both. 促销 with 九折 keeps only
            // the second template, and 开业 matches no type even though it appears in the text.
            Assert.Equal(2, li.Count(new TextTemplateByTypeKeywordsFilter("全部", " ").FilterItem));
            Assert.Equal(new[] { li[1] }, li.Where(new TextTemplateByTypeKeywordsFilter("促销", "九折").FilterItem));
            Assert.Empty(li.Where(new TextTemplateByTypeKeywordsFilter("开业", "").FilterItem));
        }

        [Fact]
        public void VoiceSettingsReadBackOnlyWithTheirKey()
        {
            // Settings encrypted with the fixed AESPW decrypt back with the flag and secret
            // intact.
            List<AuditionPerson> list = new List<AuditionPerson> { new AuditionPerson { id = "baidu_5", name = "度小娇", ischecked = true, appId = "apiKey", secretKey = "secret" } };
            string saved = AESUtil.AesEncrypt(JsonConvert.SerializeObject(list), AESUtil.AESPW);
            AuditionPerson read = JsonConvert.DeserializeObject<List<AuditionPerson>>(AESUtil.AesDecrypt(saved, AESUtil.AESPW))[0];
            Assert.True(read.ischecked);
            Assert.Equal("secret", read.secretKey);

            // Settings keyed by GetMd5Str_16 of one code decrypt only with that code; another
            // code's key makes AesDecrypt throw a CryptographicException.
            string more = AESUtil.AesEncrypt(JsonConvert.SerializeObject(list), EncryptUtil.GetMd5Str_16("CODE-A"));
            Assert.Equal("baidu_5", JsonConvert.DeserializeObject<List<AuditionPerson>>(AESUtil.AesDecrypt(more, EncryptUtil.GetMd5Str_16("CODE-A")))[0].id);
            Assert.ThrowsAny<CryptographicException>(() => AESUtil.AesDecrypt(more, EncryptUtil.GetMd5Str_16("CODE-B")));
        }

        [Fact]
        public void BatchReadsTextAndWordDocuments()
        {
            File.WriteAllText("utf8.txt", "批量合成，第一段。", new UTF8Encoding(false));
            // These GBK bytes carry no BOM, so TxtRead must still detect GBK and decode them.
            File.WriteAllBytes("gbk.txt", Encoding.GetEncoding("GBK").GetBytes("批量合成，第二段。"));
            Assert.Equal("批量合成，第一段。", TxtUtil.TxtRead("utf8.txt"));
            Assert.Equal("批量合成，第二段。", TxtUtil.TxtRead("gbk.txt"));

            XWPFDocument document = new XWPFDocument();
            document.CreateParagraph().CreateRun().SetText("第一段");
            document.CreateParagraph().CreateRun().SetText("第二段");
            using (FileStream fs = File.Create("batch.docx"))
            {
                document.Write(fs);
            }
            // WordRead ends each paragraph with CR LF. batch.doc does not exist, so the
            // NotSupportedException comes from the extension alone, before any file is opened.
            Assert.Equal("第一段\r\n第二段\r\n", WordUtil.WordRead("batch.docx"));
            Assert.Throws<NotSupportedException>(() => WordUtil.WordRead("batch.doc"));
        }

        [Fact]
        public void RealPersonListsDubbersSamplesAndCountsWords()
        {
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("machine", "0");
            List<AuditionPerson> dubbers = JsonConvert.DeserializeObject<List<AuditionPerson>>(ApiUtil.post("/dubDubber/selectByMachine", param));
            Assert.NotEmpty(dubbers);
            // Each dubber the screen lists must have a positive price and minPrice.
            Assert.All(dubbers, d => Assert.True(d.price > 0 && d.minPrice > 0));

            param = new Dictionary<string, string>();
            param.Add("dubber", dubbers[0].id);
            List<DubWork> works = JsonConvert.DeserializeObject<List<DubWork>>(ApiUtil.post("/dubWorks/selectByDubber", param));
            Assert.NotEmpty(works);
            // selectByDubber returns only the works of the dubber it was asked for.
            Assert.All(works, w => Assert.Equal(dubbers[0].id, w.dubber));

            // Counts to 9: the 8 Chinese characters plus the full-width comma, with spaces and CR
            // LF not counted.
            Assert.Equal(9, WordsUtil.GetLength(" 真人配音，价格\r\n按字 "));
        }

        [Fact]
        public void MixLoopsTheBackgroundAndBuildsTheXpMix()
        {
            WriteSilence("temp/clip.wav", 1);
            // Three one-second clips joined end to end give a three-second loop.
            AudioUtil.CombineWav(new List<string> { "temp/clip.wav", "temp/clip.wav", "temp/clip.wav" }, "temp/loop.wav");
            using (WaveFileReader reader = new WaveFileReader("temp/loop.wav"))
            {
                Assert.Equal(TimeSpan.FromSeconds(3), reader.TotalTime);
            }

            // Builds the speech track in steps: a 2-second cut of mute.wav, the converted mp3,
            // then the prompt tone, joined to about 5 seconds.
            FFmpegUtil.GetSegment("bg/mute.wav", "temp/0temp.wav", TimeSpan.Zero, TimeSpan.FromSeconds(2));
            FFmpegUtil.Convert("bg/001075.mp3", "temp/1temp.wav");
            FFmpegUtil.join(new List<string> { "temp/0temp.wav", "temp/1temp.wav", "bg/经典提示音.wav" }, "sound.wav");
            Assert.Equal(5, Seconds("sound.wav"), 1);
            // The background is two 3-second loops, 6 seconds in all, at volume 40. Mix keeps the
            // speech track's 5 seconds, so the longer background is cut to fit.
            FFmpegUtil.join(new List<string> { "temp/loop.wav", "temp/loop.wav" }, "bgSoundPre.wav");
            FFmpegUtil.volume("bgSoundPre.wav", "bgSound.wav", 40);
            Assert.Equal(6, Seconds("bgSound.wav"), 1);
            FFmpegUtil.Mix("sound.wav", "bgSound.wav", "out.wav");
            Assert.Equal(5, Seconds("out.wav"), 1);

            MixSoundAndBackground mix = new MixSoundAndBackground(new MixProperties { Volume = 100 }, new MixProperties());
            // A part whose file is missing makes doMix throw FileNotFoundException instead of
            // producing a mix.
            Assert.Throws<FileNotFoundException>(() => mix.doMix(new List<Part> { new Part { FileName = "temp/missing.wav" } }, true));
        }

        [Fact]
        public void VideoReadsWritesSubtitlesAndMakesTheVideo()
        {
            File.WriteAllText("in.srt", "1\r\n00:00:00,500 --> 00:00:01,500\r\n第一行\r\n\r\n2\r\n00:00:01,500 --> 00:00:02,000\r\n第二行\r\n", new UTF8Encoding(false));
            List<Srt> srt = SrtUtil.ReadSrtFile("in.srt");
            Assert.Equal(new[] { "00:00:00,500", "00:00:01,500" }, srt.Select(s => s.StartTime));
            Assert.Equal(new[] { "第一行", "第二行" }, srt.Select(s => s.Content));

            File.WriteAllText("in.txt", "第一行\r\n\r\n第二行\r\n", Encoding.UTF8);
            List<Srt> txt = SrtUtil.ReadTxtFile("in.txt");
            // A plain text file gives one cue per non-empty line, numbered from 1 and three
            // seconds apart, so they end at 3 s and 6 s.
            Assert.Equal(new[] { 1, 2 }, txt.Select(s => s.Index));
            Assert.Equal(new[] { "00:00:03,000", "00:00:06,000" }, txt.Select(s => s.EndTime));

            // End times and text survive a write and read back. addSrtTitle takes no input paths,
            // so the subtitle, video and audio files are created under the bin names it reads.
            SrtUtil.WriteSrtFile(srt, "bin/temp.srt");
            Assert.Equal(srt.Select(s => s.EndTime + s.Content), SrtUtil.ReadSrtFile("bin/temp.srt").Select(s => s.EndTime + s.Content));

            // ffmpeg makes a 2-second 160x120 test video with a tone, and a 2-second 440 Hz mp3.
            System.Diagnostics.Process.Start("ffmpeg", "-loglevel error -y -f lavfi -i testsrc=s=160x120:d=2 -f lavfi -i sine=d=2 -shortest -pix_fmt yuv420p bin/temp.mp4").WaitForExit();
            System.Diagnostics.Process.Start("ffmpeg", "-loglevel error -y -f lavfi -i sine=f=440:d=2 bin/temp.mp3").WaitForExit();
            FFmpegUtil.addSrtTitle(false, true, "temp/video.mp4");
            // The subtitled video lasts about as long as its 2-second inputs.
            Assert.Equal(2, Seconds("temp/video.mp4"), 0);
        }

        [Fact]
        public void WorksUpdatesDeletesAndListsNewestFirst()
        {
            SqLiteFactory db = SqLiteFactory.GetInstance();
            // Deletes every row except dub001 that earlier tests left, so the order assert sees
            // only the rows inserted here.
            db.DeleteValuesAND("works", new string[] { "id" }, new string[] { "'dub001'" }, new string[] { "!=" });
            db.InsertValues("works", WorksRow("dub001", "dub", "2000-01-01 00:00", "bg/001075.mp3"));
            // The id task'1 contains a quote. InsertValues and UpdateValues take it as it is, but
            // DeleteValuesAND takes a SQL literal, which is why it is written 'task''1' below.
            db.InsertValues("works", WorksRow("task'1", "真人配音", "2000-01-02 00:00", ""));
            db.InsertValues("works", WorksRow("temp\\out1.wav", "机器合成", "2000-01-03 00:00", "bg/001075.mp3"));

            db.UpdateValues("works", new string[] { "oss_key", "status" }, new string[] { "https://media.example/a.mp3", "配音中" }, "id", "task'1");
            // Search skips the dub row and lists newest first, so the 01-03 row comes before the
            // 01-02 row.
            Assert.Equal(new[] { "temp\\out1.wav", "task'1" }, Search().Select(w => w.FileName));
            Assert.Equal("https://media.example/a.mp3", Search()[1].OssKey);

            db.DeleteValuesAND("works", new string[] { "id" }, new string[] { "'task''1'" }, new string[] { "=" });
            db.DeleteValuesAND("works", new string[] { "id" }, new string[] { "'dub001'" }, new string[] { "!=" });
            Assert.Empty(Search());
            SQLiteDataReader snapshot = db.ReadTable("works", new string[] { "id" }, new string[] { "id" }, new string[] { "=" }, new string[] { "'dub001'" }, null);
            Assert.True(snapshot.Read());
            // dub001 survives the earlier deletes, and deleting it now returns 1, the number of
            // rows removed.
            Assert.Equal(1, db.DeleteValuesAND("works", new string[] { "id" }, new string[] { "'dub001'" }, new string[] { "=" }));
        }

        [Fact]
        public void FeedbackReachesTheServer()
        {
            // The unique content proves that this request, not an earlier one, was written to
            // advice.txt in the server's folder.
            string content = "意见" + Guid.NewGuid().ToString("N");
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("tel", "13800000000");
            dict.Add("content", content);
            Assert.Equal("success", ApiUtil.post("/sysOther/advice", dict));
            Assert.Contains(content, File.ReadAllText(Path.Combine(app.ServerDir, "advice.txt")));
        }
    }
}
