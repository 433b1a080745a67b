/*
 * Lists the user's saved dubbing works from the local SQLite "works" table in a grid, and lets the
 * user play, share, inspect, re-edit, export, delete or clear them. Search fills the grid and the
 * _li field, and the button handlers act on the selected row. When human-dubbing rows are still
 * pending, a 60-second DispatcherTimer starts; each tick polls the server through getResult and
 * writes the new status back to the database. Human-dubbing audio is cached as temp\<id>.mp3 and
 * downloaded from the row's OssKey on first use. PageLoadParameter.WorksPageParameter carries data
 * both ways between this page and MainWindow's other tabs.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using elteNia.api;
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using elteNia.windows;

namespace elteNia.pages
{
    public partial class WorksPage : Page
    {
        public WorksPage()
        {
            InitializeComponent();
        }

        //播放
        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = dataGrid.SelectedItem as Works;
                // When nothing is selected, the first row is selected and used instead; if the
                // grid is empty the item stays null and the user is told there is no audio. The
                // other handlers repeat this pattern.
                if (works == null)
                {
                    dataGrid.SelectedIndex = 0;
                    works = dataGrid.SelectedItem as Works;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                }
                else
                {
                    // Machine-synthesized rows keep a local audio path in FileName, so it is
                    // opened directly; human-dubbing rows must first be marked finished ("完成") by
                    // the server poll.
                    if ("机器合成".Equals(works.Type))
                    {
                        System.Diagnostics.Process.Start(works.FileName);
                    }
                    else if ("真人配音".Equals(works.Type))
                    {
                        //判断是否完成
                        if ("完成".Equals(works.Status))
                        {
                            // This is a path relative to the working directory, e.g. id abc gives
                            // temp\abc.mp3. ChangeBgMusicBtn_Click builds the same path, so a
                            // download made here also serves there.
                            var fileName = "temp\\" + works.FileName + ".mp3";
                            //判断缓存
                            if (!File.Exists(fileName))
                            {
                                //下载文件
                                OperateHttpWeb.HttpDownload(works.OssKey, fileName);
                            }
                            // Process.Start hands the file to the shell, which opens it with the
                            // default player for its extension.
                            System.Diagnostics.Process.Start(fileName);
                        }
                        else
                        {
                            MessageBox.Show("配音制作中,尚未完成。");
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        //转到手机播放
        private void ToPhoneBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //判断是否登录
                if (!Properties.Settings.Default.isRegistered)
                {
                    MessageBox.Show("未注册");
                    return;
                }
                //验证卡密是否有效
                if (Properties.Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
                Works works = dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    dataGrid.SelectedIndex = 0;
                    works = dataGrid.SelectedItem as Works;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                }
                else
                {
                    if ("机器合成".Equals(works.Type))
                    {
                        //判断是否是标准版,标准版无法使用该功能
                        if ("标准版".Equals(Properties.Settings.Default.Version))
                        {
                            MessageBox.Show("标准版不能使用该功能");
                            return;
                        }
                        var ossKey = works.OssKey;
                        // An empty OssKey means this synthesized file was never uploaded. It is
                        // converted, uploaded once, and the key is saved to both the row and the
                        // object, so later clicks reuse it without uploading again.
                        if (string.IsNullOrWhiteSpace(ossKey))
                        {
                            //先将wav文件转换为mp3文件
                            var mp3FileName = works.FileName.Replace(".wav", ".mp3");
                            if (!File.Exists(mp3FileName))
                            {
                                using (var reader = new NAudio.Wave.AudioFileReader(works.FileName))
                                using (var writer = new NAudio.Lame.LameMP3FileWriter(mp3FileName, reader.WaveFormat, NAudio.Lame.LAMEPreset.ABR_128))
                                    reader.CopyTo(writer);
                            }
                            ossKey = uploadMixResultFile(mp3FileName);
                            // The row is matched on id, which holds the same value as FileName
                            // (see Search). A null key is stored as an empty string.
                            SqLiteFactory.GetInstance().UpdateValues("works",
                                new string[] { "oss_key" },
                                new string[] { ossKey == null ? "" : ossKey }
                                , "id", works.FileName);
                            works.OssKey = ossKey;
                        }
                        // The share link carries the key as its query string; it is copied to the
                        // clipboard before the user is asked whether to open it.
                        var url = "https://dubshare.example/share.html?" + ossKey;
                        Clipboard.SetText(url);
                        if (MessageBox.Show("音频连接已复制，是否查看连接？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        {
                            System.Diagnostics.Process.Start(url);
                        }
                    }
                    else if ("真人配音".Equals(works.Type))
                    {
                        //判断是否完成
                        if ("完成".Equals(works.Status))
                        {
                            // For human dubbing, OssKey already holds the link returned by the
                            // poll, so it is copied as is. The browser opens it only if it parses
                            // as an absolute http or https URI.
                            Clipboard.SetText(works.OssKey);
                            if (MessageBox.Show("音频连接已复制，是否查看连接？", "提示", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                            {
                                Uri link;
                                if (isWebLink(works.OssKey, out link))
                                {
                                    System.Diagnostics.Process.Start(link.AbsoluteUri);
                                }
                            }
                        }
                        else
                        {
                            MessageBox.Show("配音制作中,尚未完成。");
                        }
                    }
                }

            }
            catch (Exception)
            {

            }
        }

        //详情
        private void DetailBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    dataGrid.SelectedIndex = 0;
                    works = dataGrid.SelectedItem as Works;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                }
                else
                {
                    // Stored codes are turned into display names. Machine rows show the full voice
                    // and background settings; other types show only the voice, the bg_music value
                    // labelled as a reference sample, and the text.
                    object voiceName = getVoiceName(works.Voice_name);
                    object bgMusic = getBgMusic(works.Bg_music);
                    string msg = string.Format("发音人:{0}，音量:{1}，语速:{2}，语调:{3}", new Object[] { voiceName, works.Volume, works.Speed, works.Pitch })
                        + string.Format("\n\r背景音乐:{0}，音量1:{1}，音量2:{2}", bgMusic, works.BgVolume1, works.BgVolume2)
                        + "\n\r内容：\n\r" + works.Ptext;
                    if (!"机器合成".Equals(works.Type))
                    {
                        msg = string.Format("发音人:{0}", voiceName)
                        + string.Format("\n\r参考样音:{0}", bgMusic)
                        + "\n\r内容：\n\r" + works.Ptext;
                    }
                    MessageBox.Show(msg);
                }

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Returns true only for absolute URIs whose scheme is http or https, so plain paths and
        /// other schemes are never passed to Process.Start.
        /// </summary>
        private static bool isWebLink(string value, out Uri link)
        {
            return Uri.TryCreate(value, UriKind.Absolute, out link)
                && (link.Scheme == Uri.UriSchemeHttp || link.Scheme == Uri.UriSchemeHttps);
        }

        /// <summary>
        /// Treats App.fyr as a two-column table, where Length / 2 is the row count (a 5×2 array has
        /// Length 10, giving 5 rows). The first row whose column 0 equals the code yields its
        /// column 1; with no match, the code itself is returned.
        /// </summary>
        private object getVoiceName(string voice_name)
        {
            for (int i = 0; i < App.fyr.Length / 2; i++)
            {
                if (voice_name.Equals(App.fyr[i, 0]))
                {
                    return App.fyr[i, 1];
                }
            }
            return voice_name;
        }

        /// <summary>
        /// Treats App.bg as a three-column table (Length / 3 rows) and returns column 0 of the
        /// first row whose column 2 equals the stored value. Otherwise it returns the text after
        /// the last backslash, or after the last slash if there is none, e.g. C:\music\a.mp3 gives
        /// a.mp3. A value with neither separator is returned whole.
        /// </summary>
        private object getBgMusic(string bg_music)
        {
            for (int i = 0; i < App.bg.Length / 3; i++)
            {
                if (bg_music.Equals(App.bg[i, 2]))
                {
                    return App.bg[i, 0];
                }
            }
            int index = bg_music.LastIndexOf("\\");
            if (index < 0)
            {
                index = bg_music.LastIndexOf("/");
            }
            if (index > -1)
            {
                return bg_music.Substring(index + 1);
            }
            return bg_music;
        }

        //重新调整
        private void ChangeBgMusicBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //判断是否登录
                if (!Properties.Settings.Default.isRegistered)
                {
                    MessageBox.Show("未注册");
                    return;
                }
                //验证卡密是否有效
                if (Properties.Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
                {
                    MessageBox.Show("您已经退出登录，请重新注册");
                    return;
                }
                Works works = dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    dataGrid.SelectedIndex = 0;
                    works = dataGrid.SelectedItem as Works;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                }
                else
                {
                    //判断是否是标准版,标准版无法使用该功能
                    if ("机器合成".Equals(works.Type))
                    {
                        if ("标准版".Equals(Properties.Settings.Default.Version))
                        {
                            MessageBox.Show("标准版不能使用该功能");
                            return;
                        }
                        // Machine rows put their stored Detail text into the shared
                        // PageLoadParameter slot before MainWindow switches to tab 3.
                        var mainWNd = Window.GetWindow(this) as MainWindow;
                        PageLoadParameter.WorksPageParameter = works.Detail;
                        mainWNd.TabControl(3);
                    }
                    else if ("真人配音".Equals(works.Type))
                    {
                        //判断是否完成
                        if ("完成".Equals(works.Status))
                        {
                            // Human rows are made available in the local cache first. Then the
                            // whole Works object is serialized to JSON, so tab 3 receives every
                            // field of the row rather than a detail string.
                            var fileName = "temp\\" + works.FileName + ".mp3";
                            //判断缓存
                            if (!File.Exists(fileName))
                            {
                                //下载文件
                                OperateHttpWeb.HttpDownload(works.OssKey, fileName);
                            }
                            var mainWNd = Window.GetWindow(this) as MainWindow;
                            PageLoadParameter.WorksPageParameter = JsonConvert.SerializeObject(works);
                            mainWNd.TabControl(3);
                        }
                        else
                        {
                            MessageBox.Show("配音制作中,尚未完成。");
                        }

                    }
                }

            }
            catch (Exception)
            {

            }
        }

        //删除
        private void DelBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var works = dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }
                if (MessageBox.Show("确认删除该条配音记录吗？", "确认", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    // The loop only confirms that the selected object is in _li before deleting
                    // it. The break after Remove is required, because changing an
                    // ObservableCollection during foreach makes the next iteration throw.
                    foreach (var item in _li)
                    {
                        if (item.Equals(works))
                        {
                            // Single quotes in the id are doubled so the value stays a valid SQL
                            // string literal, e.g. a'b is sent as 'a''b'.
                            SqLiteFactory.GetInstance().DeleteValuesAND("works"
                                , new string[] { "id" }
                                , new string[] { "'" + (works.FileName ?? "").Replace("'", "''") + "'" }
                                , new string[] { "=" }
                                );
                            _li.Remove(works);
                            break;
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Holds the rows currently bound to the grid. Each Search replaces it, and deletion,
        /// clearing and openTimer read it.
        /// </summary>
        private ObservableCollection<Works> _li;
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            List<ComboBoxItem> list = new List<ComboBoxItem>();
            var item = new ComboBoxItem();
            item.Content = "--全部--";
            list.Add(item);
            item = new ComboBoxItem();
            item.Content = "机器合成";
            list.Add(item);
            item = new ComboBoxItem();
            item.Content = "真人配音";
            list.Add(item);
            TypeComboBox.ItemsSource = list;
            TypeComboBox.SelectedItem = list[0];
            // If another page left a type label in WorksPageParameter, that filter is preselected
            // and the parameter is cleared, so a later load starts from the full list.
            foreach (var li in list)
            {
                if (li.Content.ToString().Equals(PageLoadParameter.WorksPageParameter))
                {
                    TypeComboBox.SelectedItem = li;
                    PageLoadParameter.WorksPageParameter = null;
                }
            }
            bool isHaveNew = false;
            //表格数据
            Search(out isHaveNew);
            // Polling starts only when Search found a human-dubbing row that is not finished.
            if (isHaveNew)
            {
                //打开定时器
                openTimer();
            }

        }


        /// <summary>
        /// Reads the newest 100 rows by create_time and binds a fresh collection to the grid. The
        /// "--全部--" entry reads every type except 'dub'; any other entry reads only the chosen
        /// type. isHaveNew returns true when any human-dubbing row is unfinished. Failures are
        /// swallowed, and the grid keeps its earlier ItemsSource, since the source is set only at
        /// the end.
        /// </summary>
        private void Search(out bool isHaveNew)
        {
            isHaveNew = false;
            try
            {
                string type = (TypeComboBox.SelectedItem as ComboBoxItem).Content.ToString();
                SQLiteDataReader rdr = null;
                string[] columns = new string[] { "id", "title", "type", "create_time", "status", "oss_key", "voice_name", "speed", "volume", "pitch", "rdn", "ptext", "bg_music", "detail", "bg_volume1", "bg_volume2" };
                if ("--全部--".Equals(type))
                {
                    string[] columns1 = new string[] { "type" };
                    string[] ops1 = new string[] { "!=" };
                    string[] values1 = new string[] { "'dub'" };
                    rdr = SqLiteFactory.GetInstance().ReadTable("works", columns, columns1, ops1, values1, "order by create_time desc limit 0,100");
                }
                else
                {
                    string[] columns1 = new string[] { "type" };
                    string[] ops1 = new string[] { "=" };
                    // The combo label is quoted directly as the filter value, so it must match the
                    // stored type text exactly.
                    string[] values1 = new string[] { "'" + type + "'" };
                    rdr = SqLiteFactory.GetInstance().ReadTable("works", columns, columns1, ops1, values1, "order by create_time desc limit 0,100");
                }
                _li = new ObservableCollection<Works>();
                while (rdr.Read())
                {
                    var id = rdr.GetString(rdr.GetOrdinal("id"));
                    var title = rdr.GetString(rdr.GetOrdinal("title"));
                    // The type variable is reused here for each row's own type, which the pending
                    // check below depends on.
                    type = rdr.GetString(rdr.GetOrdinal("type"));
                    var create_time = rdr.GetString(rdr.GetOrdinal("create_time"));
                    var status = rdr.GetString(rdr.GetOrdinal("status"));
                    var oss_key = rdr.GetString(rdr.GetOrdinal("oss_key"));
                    Works works = new Works();
                    // The id column becomes FileName. Machine rows use it as their local audio
                    // path, and all handlers use it as the database key and the cache file name.
                    works.FileName = id;
                    works.Title = title;
                    works.Type = type;
                    works.Create_time = create_time;
                    works.Status = status;
                    if (!"完成".Equals(status) && "真人配音".Equals(type))
                    {
                        isHaveNew = true;
                    }
                    works.OssKey = oss_key;
                    works.Voice_name = rdr.GetString(rdr.GetOrdinal("voice_name"));
                    // The numeric settings are read with GetInt32, so these columns must hold
                    // integers.
                    works.Volume = rdr.GetInt32(rdr.GetOrdinal("volume"));
                    works.Speed = rdr.GetInt32(rdr.GetOrdinal("speed"));
                    works.Pitch = rdr.GetInt32(rdr.GetOrdinal("pitch"));
                    works.Bg_music = rdr.GetString(rdr.GetOrdinal("bg_music"));
                    works.Ptext = rdr.GetString(rdr.GetOrdinal("ptext"));
                    works.BgVolume1 = rdr.GetInt32(rdr.GetOrdinal("bg_volume1"));
                    works.BgVolume2 = rdr.GetInt32(rdr.GetOrdinal("bg_volume2"));
                    works.Detail = rdr.GetString(rdr.GetOrdinal("detail"));
                    _li.Add(works);
                }
                rdr.Close();
                dataGrid.ItemsSource = _li;
            }
            catch
            {

            }
        }

        /// <summary>
        /// Runs the search again for the new filter, and restarts polling if pending human-dubbing
        /// rows are now shown.
        /// </summary>
        private void TypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //表格数据
            bool isHaveNew = false;
            Search(out isHaveNew);
            if (isHaveNew)
            {
                //打开定时器
                openTimer();
            }
        }

        DispatcherTimer timer;
        /// <summary>
        /// Snapshot of the unfinished rows, taken when the timer starts. Ticks poll only these
        /// objects, which are the same instances the grid shows.
        /// </summary>
        List<Works> newLi;
        private void openTimer()
        {
            try
            {
                // The earlier timer is stopped before a new one is created, so it does not keep
                // ticking alongside the new one.
                if (timer != null)
                {
                    timer.Stop();
                }
                newLi = new List<Works>();
                foreach (var item in _li)
                {
                    // Every unfinished row is collected, whatever its type.
                    if (!"完成".Equals(item.Status))
                    {
                        newLi.Add(item);
                    }
                }
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(60);
                timer.Tick += new EventHandler(timer_tick);
                timer.Start();
            }
            catch
            {

            }
        }
        /// <summary>
        /// 任务
        /// </summary>
        private void timer_tick(object sender, EventArgs e)
        {
            try
            {
                // Each pending row is polled in turn, and the grid is refreshed once afterwards
                // because the Works objects change in place. An exception from any poll ends that
                // tick without a refresh.
                foreach (var works in newLi)
                {
                    //配音任务轮询
                    getResult(works);
                }
                dataGrid.Items.Refresh();
            }
            catch
            {

            }
        }


        //获取配音任务状态
        private void getResult(Works w)
        {
            // Asks /dubTask/getTaskDub for the task with this id. The reply's Status and Result
            // are copied onto the row object, with Result becoming OssKey, and both are written to
            // the works row, with nulls stored as empty strings.
            string result = "";
            string requestUrl = "/dubTask/getTaskDub";
            Dictionary<string, string> dic = new Dictionary<string, string>();
            dic.Add("id", w.FileName);
            result = ApiUtil.get(requestUrl, dic);
            Works works = JsonConvert.DeserializeObject<Works>(result);
            w.Status = works.Status;
            w.OssKey = works.Result;
            //更新
            SqLiteFactory.GetInstance().UpdateValues("works",
                           new string[] { "oss_key", "status" },
                           new string[] { w.OssKey == null ? "" : w.OssKey, w.Status == null ? "" : w.Status }
                           , "id", w.FileName);

        }

        private string uploadMixResultFile(string fileName)
        {
            // Uploads the local file to the dub bucket and returns what PutObjectWithHeader
            // returns; ToPhoneBtn_Click stores that value as the row's OssKey.
            return Aliyun.OSS.Samples.PutObjectSample.PutObjectWithHeader(Aliyun.OSS.Samples.Config.dubBucketName, fileName);
        }


        //导出配音
        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works works = dataGrid.SelectedItem as Works;
                if (works == null)
                {
                    dataGrid.SelectedIndex = 0;
                    works = dataGrid.SelectedItem as Works;
                }
                if (works == null)
                {
                    MessageBox.Show("没有音频文件");
                }
                else
                {
                    if ("机器合成".Equals(works.Type))
                    {
                        // The working directory is saved and restored around the save dialog,
                        // because the dialog can change it and relative paths such as temp\ depend
                        // on it.
                        string appPath = Environment.CurrentDirectory;
                        var fileName = works.FileName;
                        string filePath = FileDialogUtil.SelectSaveFile("", "mp3文件|*.mp3|wav文件|*.wav");
                        Environment.CurrentDirectory = appPath;
                        if (string.IsNullOrEmpty(filePath))
                        {
                            return;
                        }
                        // The save dialog has already asked before an existing file is
                        // replaced, so the copy overwrites it.
                        if (filePath.EndsWith(".wav"))
                        {
                            File.Copy(fileName, filePath, true);
                        }
                        else
                        {
                            // Any chosen name not ending in .wav is encoded as MP3 at bitrate 32
                            // through LAME when the OS major version is 6 or later; older systems
                            // convert through FFmpegUtil instead.
                            if (Environment.OSVersion.Version.Major >= 6)
                            {
                                using (var reader = new NAudio.Wave.WaveFileReader(fileName))
                                using (var writer = new NAudio.Lame.LameMP3FileWriter(filePath, reader.WaveFormat, 32))
                                    reader.CopyTo(writer);
                            }
                            else
                            {
                                FFmpegUtil.Convert(fileName, filePath, 16000, 16, 1, true);
                            }
                        }
                        MessageBox.Show("导出完成");
                    }
                    else if ("真人配音".Equals(works.Type))
                    {
                        if ("完成".Equals(works.Status))
                        {
                            string appPath = Environment.CurrentDirectory;
                            // This cache path is absolute, built from the saved directory. It
                            // names the same file as the relative temp\ path used elsewhere, as
                            // long as the working directory is unchanged.
                            var temp = appPath + "\\temp\\" + works.FileName + ".mp3";
                            string filePath = FileDialogUtil.SelectSaveFile("", "mp3文件|*.mp3");
                            Environment.CurrentDirectory = appPath;
                            if (string.IsNullOrEmpty(filePath))
                            {
                                return;
                            }
                            //判断缓存
                            if (!File.Exists(temp))
                            {
                                //下载文件
                                OperateHttpWeb.HttpDownload(works.OssKey, temp);
                            }
                            File.Copy(temp, filePath, true);
                            MessageBox.Show("导出完成");
                        }
                        else
                        {
                            MessageBox.Show("配音制作中,尚未完成。");
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stopping and dropping the timer keeps it from polling and refreshing the grid
                // after the page is unloaded; openTimer creates a new one when it is needed.
                if (null != timer)
                {
                    timer.Stop();
                    timer = null;
                }
            }
            catch
            {

            }
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MessageBox.Show("是否清空所有数据及缓存？", "清空", MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return;
                }
                //清除缓存
                DirectoryInfo d = new DirectoryInfo("temp\\");
                FileInfo[] infos = d.GetFiles();
                // The inner try lets the database clear go ahead even if a cached file cannot be
                // deleted, although any files after the failing one are left in place.
                try
                {
                    foreach (FileInfo fileInfo in infos)
                    {
                        File.Delete(fileInfo.FullName);
                    }
                }
                catch
                {
                }
                //清空数据
                SqLiteFactory.GetInstance().DeleteValuesAND("works"
                           , new string[] { "id" }
                           , new string[] { "'dub001'" }
                            , new string[] { "!=" }
                           );
                // The bound list is emptied in place, so the grid empties without being searched
                // again.
                _li.Clear();
                dataGrid.Items.Refresh();
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

    }
}
