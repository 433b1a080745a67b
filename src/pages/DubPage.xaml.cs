/*
 * Turns text typed or imported into the editor into synthesized speech mixed with optional
 * background music, then plays it or exports it as WAV or MP3. On load the voice and background
 * combos are filled and a saved snapshot row ("dub001" in the works table) is restored into them
 * and the sliders. A conversion reads the settings on the UI thread and runs doDub on a worker
 * delegate: Text2Sound writes tts_sample.wav, MixSoundAndBackground writes out.wav, and the result
 * is copied into temp and logged in the works table. The flags isWbjy, isNTimes and isTransformed
 * are shared between the event handlers, doDub, playback and export. Relative paths such as
 * out.wav depend on Environment.CurrentDirectory, so every file dialog saves and restores it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

using System.Windows.Media.TextFormatting;
using System.Media;
using NAudio.Wave;
using NAudio.Lame;
using elteNia.model;
using System.Text.RegularExpressions;
using elteNia.business;
using Newtonsoft.Json;
using elteNia.sqlLite;
using elteNia.util;
using System.IO;
using elteNia.windows;
using System.Data.SQLite;
using Microsoft.Win32;

namespace elteNia.pages
{
    /// <summary>
    /// DubPage.xaml 的交互逻辑
    /// </summary>
    public partial class DubPage : Page
    {
        /// <summary>
        /// 试听发音人列表
        /// </summary>
        private List<ComboBoxItem> fyrlist = null;

        /// <summary>
        /// 背景音乐分类列表
        /// </summary>
        private List<ComboBoxItem> bgTypelist = null;

        /// <summary>
        /// 背景音乐分类下背景音乐列表
        /// </summary>
        private List<ComboBoxItem> bglist = null;

        /// <summary>
        /// True only when the latest doDub finished without an exception; it gates the play and
        /// export buttons and whether a new player is created for out.wav.
        /// </summary>
        private bool isTransformed = false;

        private System.Threading.Semaphore _s = new System.Threading.Semaphore(0, 1);

        /// <summary>
        /// Player for out.wav; it is stopped and disposed before each new conversion and before
        /// each new Play, so only one player is live at a time.
        /// </summary>
        private SoundPlayer mediaPlaer = null;

        /// <summary>
        /// 自定义背景音乐(需导入的文件名不包含路径)
        /// </summary>
        private string zdyInputFile = null;

        /// <summary>
        /// Set when the background type is "wbjy" or when no background item is selected at
        /// conversion time; passed to the mixer. It is cleared on every background type change, so
        /// once set by a conversion it stays set until the type combo changes.
        /// </summary>
        private bool isWbjy = false;

        /// <summary>
        /// Recomputed from nTimesRadioBtn on every conversion and snapshot save, and passed to the
        /// mixer.
        /// </summary>
        private bool isNTimes = false;

        /// <summary>
        /// Chosen by right-clicking the play button; decides between PlayLooping and Play on the
        /// next play.
        /// </summary>
        private bool isRepeatPlay = false;

        public DubPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 界面加载开始执行
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Page_Loaded(Object sender, RoutedEventArgs e)
        {
            // The one-time radio is set first so that Snapshot, which runs last, can switch it to
            // n-times; InitFyr and InitBg must run before Snapshot because it selects rows in the
            // combos they fill.
            oneTimesRadioBtn.IsChecked = true;
            InitFyr();
            InitBg();
            Snapshot();

        }

       

        /// <summary>
        /// 初始化发音人下拉框
        /// </summary>
        private void InitFyr()
        {
            // Rows are built in a fixed order: checked local voices that have credentials
            // (DataContext is the AuditionPerson), a disabled separator, the built-in App.fyr
            // voices and the checked registered voices (DataContext is an id string), then the
            // "more" row. Row positions matter because the standard edition allows only indices 0
            // to 34.
            fyrlist = new List<ComboBoxItem>();
            bool hasNewList = false;
            List<AuditionPerson> list = App.ReadLocalInit(null, 0);
            foreach (AuditionPerson item in list)
            {
                if (item.ischecked && !string.IsNullOrWhiteSpace(item.appId) && !string.IsNullOrWhiteSpace(item.secretKey))
                {
                    ComboBoxItem fyritem = new ComboBoxItem();
                    fyritem.Content = item.name;
                    fyritem.DataContext = item;
                    fyrlist.Add(fyritem);
                    hasNewList = true;
                }
            }
            // The separator is added only if at least one local voice was listed; its DataContext
            // is a string, not an AuditionPerson. It is disabled, so it cannot be chosen as a voice.
            if (list.Count > 0 && hasNewList)
            {
                ComboBoxItem fyritem = new ComboBoxItem();
                fyritem.Content = "------------";
                fyritem.DataContext = "test";
                fyritem.IsEnabled = false;
                fyrlist.Add(fyritem);
            }

            // App.fyr has two columns, so Length counts both; for example 80 elements give 40
            // rows, with column 0 the voice id and column 1 the display name.
            int len = App.fyr.Length / 2;
            // On OS major versions below 6 the "WebTTSWS_" prefix is removed from the shared
            // App.fyr array itself; later calls find nothing to replace, so repeating InitFyr is
            // harmless.
            if (Environment.OSVersion.Version.Major < 6)
            {
                for (int i = 0; i < len; i++)
                {
                    App.fyr[i, 0] = App.fyr[i, 0].Replace("WebTTSWS_", "");
                }
            }
            for (int i = 0; i < len; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = App.fyr[i, 1];
                item.DataContext = App.fyr[i, 0];
                fyrlist.Add(item);
            }

            // These rows carry only the id string, so a conversion with one of them goes through
            // the string path in transformBtn_Click rather than the AuditionPerson path.
            List<AuditionPerson> list2 = App.ReadLocalInit(Properties.Settings.Default.RegisterCode, 1);
            foreach (AuditionPerson item in list2)
            {
                if (item.ischecked)
                {
                    ComboBoxItem fyritem = new ComboBoxItem();
                    fyritem.Content = item.name;
                    fyritem.DataContext = item.id;
                    fyrlist.Add(fyritem);
                }
            }

            ComboBoxItem itemLast = new ComboBoxItem();
            itemLast.Content = "扩展发音人...";
            itemLast.DataContext = "more";
            fyrlist.Add(itemLast);

            comboBoxFayinren.ItemsSource = fyrlist;

            // The count is at least one here, since the "more" row is always added; selecting row
            // 0 raises comboBoxFayinren_SelectionChanged.
            if (fyrlist.Count > 0)
            {
                comboBoxFayinren.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// 初始化背景音乐分类下拉框
        /// </summary>
        private void InitBg()
        {
            bgTypelist = new List<ComboBoxItem>();
            // App.bgType rows hold the display name in column 0 and the type code ("zdy", "wbjy"
            // or a category) in column 1; selecting row 0 raises comboBoxBgType_SelectionChanged,
            // which fills the background list through setBg.
            int len = App.bgType.Length / 2;
            for (int i = 0; i < len; i++)
            {
                ComboBoxItem item = new ComboBoxItem();
                item.Content = App.bgType[i, 0];
                item.DataContext = App.bgType[i, 1];
                bgTypelist.Add(item);

            }

            comboBoxBgType.ItemsSource = bgTypelist;
            if (bgTypelist.Count > 0)
            {
                comboBoxBgType.SelectedIndex = 0;
            }
        }

        private void halfBtn_Click(object sender, RoutedEventArgs e)
        {
            // Pause tags go into the text itself; for WebTTSWS_ voices the 0.5 and 1 second tags
            // are rewritten to (p500) and (p1000) before synthesis.
            this.Insert("[0.5秒]");
        }

        private void oneBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Insert("[1秒]");
        }

        private void twoBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Insert("[2秒]");
        }

        private void thirtyBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Insert("[30秒]");
        }

        private void sixtyBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Insert("[60秒]");
        }

        private void transformBtn_Click(object sender, RoutedEventArgs e)
        {
            // GetText ends every paragraph with "\r\n", so those two characters count toward the
            // length limits below.
            string text = GetText(richTextBox);
            if (text.Length > 10240)
            {
                MessageBox.Show("内容过长,最多5000字");
                return;
            }
            // Each check below shows a message and returns before any button is disabled or any
            // work starts.
            if (!Properties.Settings.Default.isRegistered && text.Length > 60)
            {
                MessageBox.Show("未注册用户转换字数不能超过40");
                return;
            }
            if ("标准版".Equals(Properties.Settings.Default.Version)) {
                if (comboBoxFayinren.SelectedIndex > 34) {
                    MessageBox.Show("标准版只能选择前35位发音人");
                    return;
                }
            }

            if (!Properties.Settings.Default.isRegistered && Properties.Settings.Default.TryNum > 10) {
                MessageBox.Show("试用次数超过限制，最多10次");
                return;
            }
            // Verification is an HTTP call made on the UI thread; the conversion continues only
            // when its reply contains "success".
            if (Properties.Settings.Default.isRegistered && !util.OperateHttpWeb.Verification().Contains("success")) {
                MessageBox.Show("您已经退出登录，请重新注册");
                return;
            }
            msgLabel.Content = "正在转换...长时间不出结果请点击这里";


            // For rows whose DataContext is not an AuditionPerson, the "as" cast gives null and
            // person.id throws a NullReferenceException; the catch below then takes the id
            // straight from the DataContext string.
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter();
            try
            {
                AuditionPerson person = ((ComboBoxItem)comboBoxFayinren.SelectedItem).DataContext as AuditionPerson;
                paramter.Voice_name = person.id;
                ServerKeyAndSecret ent = new ServerKeyAndSecret();
                ent.voiceName = person.id;
                ent.appId = person.appId;
                ent.appKey = person.appKey;
                ent.secretKey = person.secretKey;
                paramter.ServerKeyAndSecret = ent;

            }
            catch
            {
                // For the last row this yields "more", so that row reaches the synthesizer as a
                // voice name; the separator row is disabled and cannot be selected.
                paramter.Voice_name = ((ComboBoxItem)comboBoxFayinren.SelectedItem).DataContext.ToString();
                // On OS major versions below 6 InitFyr has already stripped this prefix, so there
                // the pause tags are left unchanged.
                if (paramter.Voice_name.StartsWith("WebTTSWS_"))
                {
                    text = text.Replace("[1秒]", "(p1000)").Replace("[0.5秒]", "(p500)");
                }

            }

            // Slider values are truncated toward zero when cast, so 49.8 becomes 49.
            paramter.Speed = (int)sliderYusu.Value;
            paramter.Volume = (int)sliderFyrYinliang.Value;
            paramter.Pitch = (int)sliderFyrYinliang_Copy.Value;
            paramter.Ptext = text;
            isNTimes = false;
            if (nTimesRadioBtn.IsChecked == true)
            {
                isNTimes = true;
            }
            // With no background the file name stays null and isWbjy is forced on, which tells the
            // mixer to mix without background.
            string bgFileName = null;
            if (isWbjy || comboBoxBg.SelectedItem == null)
            {
                bgFileName = null;
                isWbjy = true;
            }
            else
            {
                bgFileName = ((ComboBoxItem)comboBoxBg.SelectedItem).DataContext.ToString();
            }
            int bgVolume = (int)sliderBgYinliang.Value;
            int bgVolume2 = (int)sliderBgYinliang2.Value;


            // Buttons stay disabled until the worker finishes, so a second conversion cannot start
            // while out.wav is being rewritten; the old player is stopped and disposed so it is no
            // longer playing the old out.wav.
            this.transformBtn.IsEnabled = false;
            this.playBtn.IsEnabled = false;
            this.exportBtn.IsEnabled = false;
            this.importBtn.IsEnabled = false;
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
                mediaPlaer.Dispose();
            }
            this.playTB.Text = "播放";

            // Action.BeginInvoke runs doDub on a thread-pool thread; button states and the try
            // counter are updated back on the UI thread through the dispatcher.
            new Action(() =>
            {
                // isTransformed is set only when doDub made a new out.wav, so Play and Export
                // never open one left over from an earlier run.
                isTransformed = doDub(paramter, bgVolume, bgVolume2, bgFileName);
                Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.transformBtn.IsEnabled = true;
                    this.playBtn.IsEnabled = isTransformed;
                    this.exportBtn.IsEnabled = isTransformed;
                    this.importBtn.IsEnabled = true;
                    // The try counter grows after every run, successful or not, and feeds the
                    // limit of 10 checked for unregistered users.
                    Properties.Settings.Default.TryNum++;
                    Properties.Settings.Default.Save();
                }), System.Windows.Threading.DispatcherPriority.SystemIdle);
            }).BeginInvoke(null, null);

        }

        private void playBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                //播放
                if ("播放".Equals(playTB.Text))
                {
                    if (mediaPlaer != null)
                    {
                        mediaPlaer.Stop();
                        mediaPlaer.Dispose();

                    }


                    if (isTransformed)
                    {
                        mediaPlaer = new SoundPlayer();
                        // Playback reads out.wav from the current directory, where the mixer wrote it
                        // and export copies it from.
                        mediaPlaer.SoundLocation = Environment.CurrentDirectory + "\\out.wav";
                    }

                    // SoundPlayer.Play and PlayLooping return at once and play in the background.
                    if (isRepeatPlay)
                    {
                        mediaPlaer.PlayLooping();
                    }
                    else
                    {
                        mediaPlaer.Play();
                    }
                    playTB.Text = "停止";
                    

                }
                //停止
                else if ("停止".Equals(playTB.Text))
                {
                    // Stop leaves the player alive, so a later play click disposes it and builds a
                    // new one.
                    mediaPlaer.Stop();
                    playTB.Text = "播放";
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }


        }

        private void exportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isTransformed)
                {
                    return;
                }
                // The directory is saved before the dialog and restored after it, so the relative
                // paths used by later conversions still point to the working folder.
                string path = Environment.CurrentDirectory;
                string outFileName = path + "\\out.wav";

                string file = FileDialogUtil.SelectSaveFile("", "mp3文件|*.mp3|wav文件|*.wav");
                Environment.CurrentDirectory = path;
                if (String.IsNullOrEmpty(file))
                {
                    return;
                }

                // The chosen extension picks the format: a .wav file is a byte copy of out.wav,
                // any other name is encoded as MP3.
                if (file.EndsWith(".wav", StringComparison.InvariantCultureIgnoreCase))
                {
                    // The save dialog has already asked before an existing file is replaced, so
                    // the copy overwrites it.
                    File.Copy(outFileName, file, true);
                }
                else
                {
                    // From OS major version 6 NAudio's LAME writer encodes at average bitrate 128
                    // using the source wave format; older systems go through FFmpegUtil instead.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        using (var reader = new WaveFileReader(outFileName))
                        {
                            using (var writer = new LameMP3FileWriter(file, reader.WaveFormat, LAMEPreset.ABR_128))
                                reader.CopyTo(writer);
                        }
                    }
                    else
                    {
                        // 16000 matches the sample rate doDub requests from the synthesizer.
                        FFmpegUtil.Convert(outFileName, file, 16000, 16, 1, true);
                    }

                }
                MessageBox.Show("导出完成");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Imported text replaces the whole editor content; Encoding.Default reads the file in the
        /// system ANSI code page.
        /// </summary>
        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string path = Environment.CurrentDirectory;
                OpenFileDialog dialog = new OpenFileDialog();
                dialog.Filter = "文本文件|*.txt;";
                if (true == dialog.ShowDialog())
                {
                    string allText = File.ReadAllText(dialog.FileName, Encoding.Default);
                    this.SetText(allText);
                }
                Environment.CurrentDirectory = path;
            }
            catch (Exception ex)
            {

                MessageBox.Show("导入失败" + ex.Message);
            }

        }

        private void msgLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the help page in the default browser; any failure to start it is ignored.
            try
            {
                System.Diagnostics.Process.Start("https://help.voice-studio.example/pyzjhelp.html");
            }
            catch { }

        }

        private void sliderYusu_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // ValueChanged can fire while InitializeComponent is still setting slider values,
            // before the label exists, hence the null check.
            if (labelYusu != null)
            {
                int value = (int)e.NewValue;
                labelYusu.Content = "" + value;
            }
        }

        private void sliderFyrYinliang_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (labelFyrYinliang != null)
            {
                int value = (int)e.NewValue;
                labelFyrYinliang.Content = "" + value;
            }
        }

        private void comboBoxBgType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Every type change clears the no-background flag; only the "wbjy" branch sets it
            // again.
            isWbjy = false;
            foreach (ComboBoxItem item in e.AddedItems)
            {
                if ("zdy".Equals(item.DataContext.ToString()))
                {
                    // Unregistered users are sent back to the previous type; that reselection
                    // raises this handler again for the earlier item.
                    if (!Properties.Settings.Default.isRegistered)
                    {
                        MessageBox.Show("未注册用户不能自定义背景音乐");
                        comboBoxBgType.SelectedItem = e.RemovedItems[0];
                        return;
                    }

                    // A chosen file that opens as audio is copied into the "other" folder,
                    // replacing a file with the same name, and remembered as a path relative to
                    // the working folder; on cancel or an unreadable file the earlier choice is
                    // kept and the folder list is still rebuilt.
                    string path = Environment.CurrentDirectory;
                    OpenFileDialog dialog = new OpenFileDialog();
                    dialog.Filter = "音频文件(*.mp3;*.wav;*.wma)|*.mp3;*.wav;*.wma;";
                    if (true == dialog.ShowDialog())
                    {
                        if (TryOpenInputFile(dialog.FileName))
                        {
                            File.Copy(dialog.FileName, path + "\\other\\" + dialog.SafeFileName, true);
                            zdyInputFile = "other\\" + dialog.SafeFileName;
                        }

                    }
                    Environment.CurrentDirectory = path;
                    setBg("zdy", zdyInputFile);
                }
                else if ("wbjy".Equals(item.DataContext.ToString()))
                {
                    // The "wbjy" type still fills the background list, but isWbjy makes
                    // conversions ignore the selection.
                    setBg(item.DataContext.ToString());
                    isWbjy = true;
                }
                else
                {
                    setBg(item.DataContext.ToString());
                    zdyInputFile = null;
                }
            }
        }

        private void sliderBgYinliang_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (labelBgYinliang != null)
            {
                int value = (int)e.NewValue;
                labelBgYinliang.Content = "" + value;
            }
        }

        private void label1_Copy_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the event handled stops the click from reaching parent elements once the
            // dialog has opened.
            e.Handled = true;
            BgMusicWindow window = new BgMusicWindow();
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        private void FlowDocument_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The gray welcome paragraph is ordinary document text; it is cleared only when the
            // editor holds exactly that one paragraph plus the "\r\n" GetText appends.
            string text = GetText(richTextBox);
            if ("欢迎使用好声澜配音专家，我们专注语音识别、语音合成软件，淘宝搜声澜科技2017。\r\n".Equals(text))
            {
                richTextBox.Document.Blocks.Clear();
            }
            this.ShowBtn();
        }

        private void richTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            // When the editor holds nothing but line breaks, the gray welcome paragraph is put
            // back.
            string text = GetText(richTextBox);
            text = text.Replace("\r\n", "");
            if ("".Equals(text))
            {
                this.richTextBox.Document.Blocks.Clear();
                Paragraph p1 = new Paragraph();
                p1.Inlines.Add("欢迎使用好声澜配音专家，我们专注语音识别、语音合成软件，淘宝搜声澜科技2017。");
                p1.Foreground = Brushes.Gray;
                richTextBox.Document.Blocks.Add(p1);
            }
        }

        private void richTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {

        }

        private void playBtn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The choice applies from the next play click; a loop already running is unaffected.
            if (MessageBox.Show("是否开启重复播放", "播放设置", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                isRepeatPlay = true;
            }
            else
            {
                isRepeatPlay = false;
            }
        }

        /// <summary>
        /// 发音人改变事件，当发音人切换到扩展发音人时，打开扩展发音人窗口
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void comboBoxFayinren_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indexing AddedItems throws when nothing was added; the empty catch covers that and
            // any other failure.
            try {
                ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
                // This check only warns and leaves the row selected; transformBtn_Click repeats
                // the check and blocks the conversion.
                if (comboBoxFayinren.Items.IndexOf(item) > 34 && "标准版".Equals(Properties.Settings.Default.Version)) {
                    MessageBox.Show("标准版只能选择前35位发音人");
                    return;
                }
                string val = item.DataContext.ToString();
                if ("more".Equals(val))
                {
                    e.Handled = true;
                    // After the extension-voice window closes, InitFyr rebuilds the list and
                    // selects row 0, which raises this handler again for that row.
                    MoreAuditionWindow window = new MoreAuditionWindow();
                    window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    window.ShowDialog();
                    InitFyr();
                }
            }
            catch (Exception) { }

        }

        private void sliderFyrYinliang_Copy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (labelFyrYinliang_Copy != null)
            {
                int value = (int)e.NewValue;
                labelFyrYinliang_Copy.Content = "" + value;
            }
        }

        private void sliderBgYinliang2_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (labelBgYinliang2 != null)
            {
                int value = (int)e.NewValue;
                labelBgYinliang2.Content = "" + value;
            }
        }

        private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            AuditionWindow window = new AuditionWindow();
            window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
            window.ShowDialog();
        }

        #region 函数封装

        /// <summary>
        /// 获取富文本编辑器内容
        /// </summary>
        /// <param name="richTextBox"></param>
        /// <returns></returns>
        private string GetText(RichTextBox richTextBox)
        {
            // The range spans the whole document, and TextRange.Text puts "\r\n" after each
            // paragraph.
            TextRange textRange = new TextRange(
                richTextBox.Document.ContentStart,
                richTextBox.Document.ContentEnd
            );
            return textRange.Text;
        }

        private void SetText(string str)
        {
            TextRange textRange = new TextRange(
                richTextBox.Document.ContentStart,
                richTextBox.Document.ContentEnd
            );
            // Assigning Text replaces every block with plain text, so earlier formatting is
            // dropped.
            textRange.Text = str;
        }

        private void ShowBtn()
        {
            this.showTb.Visibility = Visibility.Visible;
            this.halfBtn.Visibility = Visibility.Visible;
            this.oneBtn.Visibility = Visibility.Visible;
            this.twoBtn.Visibility = Visibility.Visible;
            this.thirtyBtn.Visibility = Visibility.Visible;
            this.sixtyBtn.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 配音 
        /// </summary>
        /// <param name="fyrParam">发音人参数</param>
        /// <param name="bgVolume">背景音乐音量</param>
        /// <param name="bgFileName">背景音乐文件 </param>
        private bool doDub(KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, string bgFileName)
        {
            // Any exception in synthesis, mixing, copying or the database insert is shown in the
            // status label and yields false, which keeps play and export disabled.
            try
            {
                // A fresh parameter object is filled with the user's settings plus fixed values:
                // Rdn 2, 16000 Hz sample rate and gb2312 text encoding; the part list is copied
                // over from the caller's object.
                KDXFText2SoundParamter kdxfP1 = new KDXFText2SoundParamter();
                kdxfP1.Pitch = fyrParam.Pitch;
                kdxfP1.Rdn = 2;
                kdxfP1.Speed = fyrParam.Speed;
                kdxfP1.Sample_rate = 16000;
                kdxfP1.Text_encoding = "gb2312";
                kdxfP1.Voice_name = fyrParam.Voice_name;
                kdxfP1.ServerKeyAndSecret = fyrParam.ServerKeyAndSecret;
                kdxfP1.Volume = fyrParam.Volume;
                kdxfP1.Ptext = fyrParam.Ptext;
                // The mixer reads the speech from this relative file name, which is where the
                // synthesizer output is expected in the working folder.
                string soundFile = "tts_sample.wav";
                Text2Sound text2Sound = new Text2Sound();
                kdxfP1.setAllPart(fyrParam.getAllPart());
                showMsg("开始配音...");
                text2Sound.DoText2Sound(kdxfP1);
                showMsg("正在配音...");
                MixProperties sound = new MixProperties();
                sound.FileName = soundFile;
                sound.Volume = fyrParam.Volume;
                MixProperties bgSound = new MixProperties();
                bgSound.FileName = bgFileName;
                bgSound.Volume = bgVolume;
                bgSound.Volume2 = bgVolume2;
                MixSoundAndBackground mix = new MixSoundAndBackground(sound, bgSound);
                // From OS major version 6 doMix is used; older systems use doMix4XP; both receive
                // the part list and the two mode flags.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    mix.doMix(kdxfP1.getAllPart(), isWbjy, isNTimes);
                }
                else
                {
                    mix.doMix4XP(kdxfP1.getAllPart(), isWbjy, isNTimes);
                }

                // The "N" format gives 32 hex digits with no dashes, so each history entry keeps
                // its own copy while out.wav is overwritten by the next conversion.
                string newGuid = "temp\\out" + Guid.NewGuid().ToString("N") + ".wav";
                File.Copy("out.wav", newGuid);
                string allPartJson = JsonConvert.SerializeObject(kdxfP1.getAllPart());
                // Titles longer than 40 characters are cut; a 50-character text gives its first 40
                // characters followed by "...".
                string title = kdxfP1.Ptext.Length > 40 ? kdxfP1.Ptext.Substring(0, 40) + "..." : kdxfP1.Ptext;
                // Values are positional; CameraBtn_Click writes the same positions for the
                // snapshot row and stores isNTimes where this row stores the title, which Snapshot
                // reads back from the title column.
                SqLiteFactory.GetInstance().InsertValues(
                        "works", new string[] {newGuid , kdxfP1.Voice_name ,
                            kdxfP1.Speed.ToString(),
                            kdxfP1.Volume.ToString(),
                            kdxfP1.Pitch.ToString(),
                            kdxfP1.Rdn.ToString(),
                            kdxfP1.Ptext ,
                            bgFileName ,
                            "机器合成" ,
                            DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString(),
                            "完成",
                            title,
                            allPartJson,
                            "" ,
                            bgVolume.ToString() ,
                            bgVolume2.ToString()
                        });
                showMsg("配音完成。");
                return true;
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
                return false;
            }


        }

        /// <summary>
        /// 显示配音状态
        /// </summary>
        /// <param name="msg"></param>
        private void showMsg(string msg)
        {
            // doDub runs on a worker thread, so label updates are posted to the UI thread; at
            // SystemIdle priority they appear once the dispatcher has no other work.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                this.msgLabel.Content = msg;
            }), System.Windows.Threading.DispatcherPriority.SystemIdle);

        }

        /// <summary>
        /// 插入文本
        /// </summary>
        /// <param name="text"></param>
        private void Insert(string text)
        {
            // The selection is replaced by itself plus the tag, so with an empty selection the tag
            // lands at the caret and with a selection it follows the selected text.
            if (richTextBox.Selection != null)
            {
                //转换选中
                richTextBox.Selection.Text = richTextBox.Selection.Text + text;
                
            }
        }
        /// <summary>
        /// 插入发音人试听文本
        /// </summary>
        /// <param name="text"></param>
        private void InsertFYR(string text)
        {
            if (richTextBox.Selection != null)
            {
                //转换选中
                richTextBox.Selection.Text = richTextBox.Selection.Text + text;
                // Red marks the voice header inserted by Button_Click.
                richTextBox.Selection.ApplyPropertyValue(RichTextBox.ForegroundProperty, Brushes.Red);
            }
        }
        private bool TryOpenInputFile(string file)
        {
            bool opened = false;
            try
            {
                // From OS major version 6 the file counts as usable if MediaFoundationReader can
                // open it, and the reader is closed at once; older systems accept any file without
                // a check.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    using (var reader = new MediaFoundationReader(file))
                        opened = true;
                }
                else
                {
                    opened = true;
                }
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(string.Format("Not a supported input file ({0})", ex.Message));
            }
            return opened;
        }

        /// <summary>
        /// 更新背景音乐下拉框并选中指定的背景音频
        /// </summary>
        /// <param name="bgType">背景类型</param>
        /// <param name="bgName">待选中的背景音频名称</param>
        private void setBg(string bgType, string bgName = null)
        {
            // In "zdy" mode every file in the "other" folder is listed with its full path as
            // DataContext; in any other mode the App.bg rows whose type column contains bgType are
            // listed with their file column as DataContext.
            bglist = new List<ComboBoxItem>();
            int idx = 0;
            if ("zdy".Equals(bgType))
            {
                string[] filePaths = Directory.GetFiles(Environment.CurrentDirectory + "\\other");
                for (int i = 0; i < filePaths.Length; i++)
                {
                    string filePath = filePaths.ElementAt(i);
                    ComboBoxItem item = new ComboBoxItem();
                    string name = filePath.Substring(filePath.LastIndexOf('\\') + 1);
                    item.Content = name;
                    item.DataContext = filePath;
                    bglist.Add(item);
                    // The last listed file whose name occurs in bgName is selected; for example
                    // bgName "other\\rain.mp3" matches the file named rain.mp3.
                    if (bgName != null && bgName.Contains(name))
                    {
                        idx = i;
                    }
                }

            }
            else
            {
                // App.bg has three columns, display name, type and file, so Length / 3 is the row
                // count.
                int len = App.bg.Length / 3;
                for (int i = 0; i < len; i++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    if (App.bg[i, 1].Contains(bgType))
                    {
                        item.Content = App.bg[i, 0];
                        item.DataContext = App.bg[i, 2];
                        bglist.Add(item);
                    }
                }
            }
            comboBoxBg.ItemsSource = bglist;
            if (bglist.Count > 0)
            {
                // Outside "zdy" mode idx stays 0, so the first listed item is selected whatever
                // bgName holds.
                comboBoxBg.SelectedIndex = idx;
            }
        }

        #endregion 函数封装

        private void CopyBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Clipboard.SetText(GetText(richTextBox));
                MessageBox.Show("复制成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex);
            }

        }

        private void PasteBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string content = Clipboard.GetText();
                // Pasted text is trimmed and added at the end of the document, not at the caret.
                richTextBox.AppendText(content.Trim());
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
            }

        }

        private void TextTemplateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                TextTemplateWindow window = new TextTemplateWindow();
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // The editor is replaced only when the template window closes with a true dialog
                // result.
                if (window.ShowDialog() == true)
                {
                    richTextBox.Document.Blocks.Clear();
                    Paragraph p1 = new Paragraph();
                    p1.Inlines.Add(window.TemplateContent);
                    richTextBox.Document.Blocks.Add(p1);
                }
            }
            catch (Exception ex)
            {

                MessageBox.Show("出错误" + ex.Message);
            }

        }

        private void Save2TextTemplateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string content = GetText(richTextBox);
                if (string.IsNullOrWhiteSpace(content))
                {
                    showMsg("内容为空");
                    return;
                }
                // The new text is placed before the existing file content; if the file already
                // contains it, the file is rewritten unchanged, so the same text is not stored
                // twice.
                content = content + "\r\n\r\n";
                string path = Environment.CurrentDirectory + @"//txt//我的.txt";
                if (File.Exists(path))
                {

                    StreamReader s = new StreamReader(path, Encoding.Default);
                    string all = s.ReadToEnd();
                    if (!all.Contains(content))
                    {
                        content += all;
                    }
                    else
                    {
                        content = all;
                    }
                    s.Close();
                }

                StreamWriter sw = new StreamWriter(path, false, Encoding.Default);
                sw.Write(content);
                sw.Flush();
                sw.Close();

                showMsg("保存成功");
            }
            catch (Exception ex)
            {

                MessageBox.Show("出错了" + ex.Message);
            }
        }

        private void BeautifyBtn_Click(object sender, RoutedEventArgs e)
        {
            string text = GetText(richTextBox);
            // Cleanup order: drop the listed symbols, turn each line break into "。", collapse
            // whitespace runs to one space, then merge repeated "。"; for example "a\r\n\r\nb\r\n"
            // becomes "a。b。".
            string[] forbids = { "@", "#", "$", "^", "&", "~", "*", "'", "\"" };
            foreach (string forbid in forbids)
            {
                text = text.Replace(forbid, "");
            }
            text = text.Replace("\r\n", "。");
            text = Regex.Replace(text, @"\s+", " ");
            text = Regex.Replace(text, @"[。]+", "。");
            this.SetText(text);
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            this.richTextBox.Document.Blocks.Clear();
        }

        /// <summary>
        /// Toggles the snapshot row "dub001": an existing row is deleted and nothing is saved,
        /// otherwise the current settings are inserted in its place.
        /// </summary>
        private void CameraBtn_Click(object sender, RoutedEventArgs e)
        {
            string text = GetText(richTextBox);
            KDXFText2SoundParamter paramter = new KDXFText2SoundParamter();
            // This reads the DataContext directly, so for local-voice rows the stored name is the
            // AuditionPerson's ToString result rather than its id.
            paramter.Voice_name = ((ComboBoxItem)comboBoxFayinren.SelectedItem).DataContext.ToString();
            paramter.Speed = (int)sliderYusu.Value;
            paramter.Volume = (int)sliderFyrYinliang.Value;
            paramter.Pitch = (int)sliderFyrYinliang_Copy.Value;
            paramter.Ptext = text;
            isNTimes = false;
            if (nTimesRadioBtn.IsChecked == true)
            {
                isNTimes = true;
            }
            string bgFileName = null;
            if (isWbjy || comboBoxBg.SelectedItem == null)
            {
                bgFileName = null;
                isWbjy = true;
            }
            else
            {
                bgFileName = ((ComboBoxItem)comboBoxBg.SelectedItem).DataContext.ToString();
            }
            int bgVolume = (int)sliderBgYinliang.Value;
            int bgVolume2 = (int)sliderBgYinliang2.Value;

            SQLiteDataReader dr = SqLiteFactory.GetInstance().ReadTable("works",
                new string[] { "id" },
                new string[] { "id" },
                new string[] { "=" },
                new string[] { "'dub001'" }, null);
            // The reader is closed before the delete or the insert runs on the same database.
            if (dr.Read())
            {
                dr.Close();
                SqLiteFactory.GetInstance().DeleteValuesAND("works",
                new string[] { "id" },
                new string[] { "'dub001'" },
                new string[] { "=" });
                showMsg("快照已删除");
                return;
            }
            dr.Close();
            SqLiteFactory.GetInstance().InsertValues(
                        "works", new string[] {"dub001" , paramter.Voice_name ,
                            paramter.Speed.ToString(),
                            paramter.Volume.ToString(),
                            paramter.Pitch.ToString(),
                            paramter.Rdn.ToString(),
                            paramter.Ptext ,
                            bgFileName ,
                            "dub" ,
                            DateTime.Now.ToLongDateString() +  DateTime.Now.ToShortTimeString(),
                            "完成",
                            isNTimes.ToString(),
                            "" ,
                            "",
                            bgVolume.ToString() ,
                            bgVolume2.ToString()
                        });
            showMsg("快照已保存");
        }

        /// <summary>
        /// Runs on page load; any exception, such as a missing table or a null column, is
        /// swallowed, and the restores after the failing read are skipped.
        /// </summary>
        private void Snapshot()
        {
            try
            {
                string[] columns = { "id", "title", "type", "create_time", "status", "oss_key", "voice_name", "speed", "volume", "pitch", "rdn", "ptext", "bg_music", "detail", "bg_volume1", "bg_volume2" };
                SQLiteDataReader dr = SqLiteFactory.GetInstance().ReadTable("works",
                    columns,
                    new string[] { "id" },
                    new string[] { "=" },
                    new string[] { "'dub001'" }, null);
                if (dr.Read())
                {
                    string fileNmae = dr.GetString(dr.GetOrdinal("id"));
                    string title = dr.GetString(dr.GetOrdinal("title"));
                    string type = dr.GetString(dr.GetOrdinal("type"));
                    string create_time = dr.GetString(dr.GetOrdinal("create_time"));
                    string status = dr.GetString(dr.GetOrdinal("status"));
                    string oss_key = dr.GetString(dr.GetOrdinal("oss_key"));
                    Works works = new Works();
                    works.FileName = fileNmae;
                    works.Voice_name = dr.GetString(dr.GetOrdinal("voice_name"));
                    works.Volume = dr.GetInt32(dr.GetOrdinal("volume"));
                    works.Speed = dr.GetInt32(dr.GetOrdinal("speed"));
                    works.Pitch = dr.GetInt32(dr.GetOrdinal("pitch"));
                    works.Bg_music = dr.GetString(dr.GetOrdinal("bg_music"));
                    works.Ptext = dr.GetString(dr.GetOrdinal("ptext"));
                    works.BgVolume1 = dr.GetInt32(dr.GetOrdinal("bg_volume1"));
                    works.BgVolume2 = dr.GetInt32(dr.GetOrdinal("bg_volume2"));
                    // Voice and background are restored before the sliders, so a failure in either
                    // leaves the sliders at their XAML values.
                    setPersion(works.Voice_name);
                    setBg_music(works.Bg_music);
                    setNtimes(title);
                    sliderYusu.Value = works.Speed;
                    sliderFyrYinliang.Value = works.Volume;
                    sliderFyrYinliang_Copy.Value = works.Pitch;
                    sliderBgYinliang.Value = works.BgVolume1;
                    sliderBgYinliang2.Value = works.BgVolume2;

                }
                dr.Close();

            }
            catch (Exception) { }
        }

        private void setNtimes(string title)
        {
            // "True" is what bool.ToString gives for the flag CameraBtn_Click stored in the title
            // column.
            if ("True".Equals(title))
            {
                nTimesRadioBtn.IsChecked = true;
            }
            else
            {
                oneTimesRadioBtn.IsChecked = true;
            }

        }

        private void setBg_music(string bg_music)
        {
            // Only built-in backgrounds from App.bg can be matched; a custom file from the "other"
            // folder finds no row and leaves the background combos unchanged.
            int len = App.bg.Length / 3;
            for (int i = 0; i < len; i++)
            {

                if (bg_music.Equals(App.bg[i, 2]))
                {
                    string type = App.bg[i, 1];
                    // Changing the type raises comboBoxBgType_SelectionChanged, which already
                    // rebuilds the list; setBg then rebuilds it again for the same type.
                    setBgType(type);
                    setBg(type, App.bg[i, 0]);
                    return;
                }
            }
        }

        private void setBgType(string type)
        {

            int len = App.bgType.Length / 2;
            for (int i = 0; i < len; i++)
            {

                // Matches on the type code column and selects that row, which fires the type
                // change handler.
                if (type.Equals(App.bgType[i, 1]))
                {
                    comboBoxBgType.SelectedIndex = i;
                    return;
                }
            }
        }

        private void setPersion(string voice_name)
        {
            int len = comboBoxFayinren.Items.Count;
            for (int i = 0; i < len; i++)
            {
                // Selects the combo row whose DataContext is the saved voice id.
                if (voice_name.Equals(((ComboBoxItem)comboBoxFayinren.Items[i]).DataContext))
                {
                    comboBoxFayinren.SelectedIndex = i;
                    return;
                }
            }
        }

        /// <summary>
        /// Like the pause buttons, tone tags are inserted into the text after the selection.
        /// </summary>
        private void BtnTone1_Click(object sender, RoutedEventArgs e)
        {
            this.Insert("[经典提示音]");
        }

        private void BtnTone2_Click(object sender, RoutedEventArgs e)
        {
            this.Insert("[机场提示音]");
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if ("标准版".Equals(Properties.Settings.Default.Version))
            {
                if (comboBoxFayinren.SelectedIndex > 34)
                {
                    MessageBox.Show("标准版只能选择前35位发音人");
                    return;
                }
            }

            string fyrName = ((ComboBoxItem)comboBoxFayinren.SelectedItem).Content.ToString();
            int speed = (int)sliderYusu.Value;
            int volume = (int)sliderFyrYinliang.Value;
            int pitch = (int)sliderFyrYinliang_Copy.Value;
            // With speed 50, volume 80, pitch 50 and a voice named X the header reads
            // "{语速50，音量80，语调50，X}：".
            string auditonText = "{" + string.Format("语速{0}，音量{1}，语调{2}，{3}", speed, volume, pitch, fyrName) + "}：" ;

            this.InsertFYR("\r\n"+auditonText+"\r");

            // Leading whitespace of the whole document is removed so a header inserted at the
            // start does not begin with a blank line.
            string text = GetText(richTextBox);
            text = text.TrimStart();
            this.SetText(text);
        }

        private void textBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                e.Handled = true;
                // The voice settings window can change which voices are checked, so the list is
                // rebuilt after it closes.
                AuditionSetWindow window = new AuditionSetWindow();
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                window.ShowDialog();
                InitFyr();
            }
            catch (Exception) { }
        }
    }
}
