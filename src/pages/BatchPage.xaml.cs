/*
 * Runs text-to-speech over a batch of chosen .txt, .doc and .docx files and saves each result as a
 * .wav next to its source. Files picked with the add button become Works rows in _li, which is
 * bound to the grid. The voice, background music, yusu and yudiao values come from combo boxes
 * filled when the page loads. The start button checks registration, copies the combo selections
 * into fields, then runs doDub off the UI thread; doDub reads, synthesizes, mixes and exports each
 * file in turn. Progress reaches the UI only through Dispatcher.BeginInvoke in showMsg and
 * ChangeUI, and the grid links then play, reveal or remove a row's result.
 */
using Microsoft.Win32;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;
using elteNia.business;
using elteNia.model;
using elteNia.util;
using elteNia.windows;

namespace elteNia.pages
{
    /// <summary>
    /// BatchPage.xaml 的交互逻辑
    /// </summary>
    public partial class BatchPage : Page
    {
        /// <summary>
        /// Rows shown in the grid, which the worker thread reads during a run; each add replaces
        /// the whole collection with the newly chosen files.
        /// </summary>
        private ObservableCollection<Works> _li = null;
        /// <summary>
        /// voiceName and skas are set on the UI thread just before a run and only read by the
        /// worker; skas is left null when a built-in voice is chosen.
        /// </summary>
        private String voiceName;
        private String bgMusic;
        private ServerKeyAndSecret skas;

        /// <summary>
        /// Both start at 50, matching index 50 preselected in Page_Loaded, and are overwritten from
        /// the combos when a run starts; yusu feeds Speed and yudiao feeds Pitch.
        /// </summary>
        private int yusu = 50;
        private int yudiao = 50;
        public BatchPage()
        {
            InitializeComponent();
        }

        private void addFileBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String[] s = CommonTools.chooseFile("可选文件|*.doc;*.docx;*.txt;", true);
                // Each chosen path becomes a row with status 新添加; Type keeps the extension with
                // its dot, which getContent matches case-insensitively.
                _li = new ObservableCollection<Works>();
                foreach (String f in s)
                {
                    Works w = new Works();
                    w.FileName = f;
                    w.Type = Path.GetExtension(f);
                    w.Status = "新添加";
                    _li.Add(w);
                }

                this.dataGrid.ItemsSource = _li;
            }
            catch (Exception ex)
            {

                this.msgLabel.Content = ex.Message;
            }
        }

        private void setBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                AuditionSetWindow asw = new AuditionSetWindow();
                asw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                asw.ShowDialog();
                // ShowDialog blocks until the settings window closes, so the voice list is rebuilt
                // from the local settings as they are at that point; any exception here is
                // swallowed.
                this.InitFyr();
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Builds the voice combo in three groups. First come the checked AuditionPerson entries
        /// with a nonblank appId and secretKey, each carrying the person as DataContext. Then comes
        /// a disabled separator, if any were added, and finally the built-in voices, whose
        /// DataContext is a plain string. transformBtn_Click tells the two kinds apart by whether
        /// the cast to AuditionPerson succeeds.
        /// </summary>
        private void InitFyr()
        {
            try
            {
                List<ComboBoxItem> fyri = new List<ComboBoxItem>();

                Boolean hasNewList = false;

                List<AuditionPerson> ads = App.ReadLocalInit(null, 0);
                foreach (AuditionPerson ad in ads)
                {
                    if (ad.ischecked)
                    {
                        if (!string.IsNullOrWhiteSpace(ad.appId) && !string.IsNullOrWhiteSpace(ad.secretKey))
                        {
                            ComboBoxItem cbi = new ComboBoxItem();
                            cbi.Content = ad.name;
                            cbi.DataContext = ad;
                            fyri.Add(cbi);

                            hasNewList = true;
                        }
                    }
                }

                // This separator's DataContext is a string rather than an AuditionPerson. It is
                // disabled, so it cannot be selected and used as the voice name.
                if (ads.Count > 0 && hasNewList)
                {
                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = "------------";
                    cbi.DataContext = "test";
                    cbi.IsEnabled = false;
                    fyri.Add(cbi);

                }

                // App.fyrBatch is a two-column array, so Length / 2 is its row count: with 12
                // elements the loop adds 6 items, showing column 1 and keeping column 0 as the
                // voice name.
                for (int i = 0; i < ((App.fyrBatch.Length) / 2); i++)
                {


                    ComboBoxItem cbi = new ComboBoxItem();
                    cbi.Content = App.fyrBatch[i, 1];
                    cbi.DataContext = App.fyrBatch[i, 0];
                    fyri.Add(cbi);
                }
                fyrComBox.ItemsSource = fyri;
                // Index 0 is the first account voice if there is one, otherwise the first built-in
                // voice; the separator is never first.
                if (fyri.Count > 0)
                {
                    fyrComBox.SelectedIndex = 0;
                }
            }
            catch (Exception er)
            {
                MessageBox.Show(er.Message);
            }
        }

        private void transformBtn_Click(object sender, RoutedEventArgs e)
        {
            // Gates are checked in order: local registration, then the edition string, then a
            // server check whose reply must contain success. Any failure returns before the
            // buttons are disabled.
            if (!Properties.Settings.Default.isRegistered)
            {
                MessageBox.Show("未注册用户不支持批量合成");
                return;
            }


            if ("标准版".Equals(Properties.Settings.Default.Version))
            {
                MessageBox.Show("标准版暂不支持批量合成");
                return;
            }

            if (Properties.Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
            {
                MessageBox.Show("您已经退出登录，请重新注册");
                return;
            }

            msgLabel.Content = "正在合成...长时间不出结果请点击这里";
            // Both buttons stay disabled until the background run finishes, so a second run cannot
            // start and _li cannot be replaced mid-run.
            addFileBtn.IsEnabled = false;
            transformBtn.IsEnabled = false;
            try
            {

                // The cast succeeds only for account entries built from AuditionPerson. A built-in
                // entry's string DataContext throws InvalidCastException, and the catch then uses
                // that string as the voice name with no credentials.
                AuditionPerson ac = (AuditionPerson)((ComboBoxItem)fyrComBox.SelectedItem).DataContext;

                voiceName = ac.id;
                skas = new ServerKeyAndSecret();
                skas.voiceName = ac.id;
                skas.appId = ac.appId;
                skas.appKey = ac.appKey;
                skas.secretKey = ac.secretKey;
            }
            catch
            {
                skas = null;
                voiceName = ((ComboBoxItem)fyrComBox.SelectedItem).DataContext.ToString();
            }
            // All combo values are read here on the UI thread because the worker cannot touch the
            // controls. DataContext holds wbjyy for no music, or else the value from App.bg column
            // 2 or the path of a copied custom file.
            bgMusic = ((ComboBoxItem)bgMusicComBox.SelectedItem).DataContext.ToString();

            // The items built in Page_Loaded hold the integers 0 to 100, so parsing their text
            // yields the chosen number.
            yusu = Int32.Parse(((ComboBoxItem)yusuComBox.SelectedItem).DataContext.ToString());
            yudiao = Int32.Parse(((ComboBoxItem)yudiaoComBox.SelectedItem).DataContext.ToString());
            // Action.BeginInvoke runs doDub on a thread pool thread. The queued UI-thread
            // continuation re-enables the buttons and counts TryNum once per run, whatever
            // happened to the individual files.
            new Action(() =>
            {
                doDub();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    addFileBtn.IsEnabled = true;
                    transformBtn.IsEnabled = true;
                    Properties.Settings.Default.TryNum++;
                    Properties.Settings.Default.Save();
                }), DispatcherPriority.SystemIdle, null);
            }).BeginInvoke(null, null);
        }

        private void doDub()
        {
            try
            {
                showMsg("开始...");
                // _li is null until files have been added. The resulting exception is caught below
                // and shown as the message. A copy is walked, so a row deleted meanwhile on the UI
                // thread does not end the batch.
                foreach (Works w in new List<Works>(_li))
                {
                    doDubOne(w);
                }
                showMsg("结束");
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
            }
        }

        /// <summary>
        /// Processes one row: reads its text, synthesizes it, then mixes in background music or
        /// just joins the parts. It then copies out.wav from the current directory to the source
        /// path plus -合成结果.wav. Status is updated at each stage, and any exception is written into
        /// Status and shown, so doDub moves on to the next file.
        /// </summary>
        private void doDubOne(Works w)
        {
            try
            {
                String content = getContent(w);
                KDXFText2SoundParamter ttpm = new KDXFText2SoundParamter();
                ttpm.Pitch = yudiao;
                // The synthesis settings are fixed at Rdn 2, a 16000 Hz sample rate, gb2312 text
                // encoding and volume 100; only pitch, speed and voice vary per run.
                ttpm.Rdn = 2;
                ttpm.Speed = yusu;
                ttpm.Sample_rate = 16000;
                ttpm.Text_encoding = "gb2312";
                ttpm.Voice_name = voiceName;
                ttpm.ServerKeyAndSecret = skas;
                ttpm.Volume = 100;
                ttpm.Ptext = content;

                String p = "tts_sample.wav";

                Text2Sound t2s = new Text2Sound();
                ttpm.setAllPart(ttpm.getAllPart());
                showMsg(w.FileName + "开始配音...");
                w.Status = "合成中...";
                ChangeUI();
                t2s.DoText2Sound(ttpm);
                showMsg(w.FileName + "干音完成...");


                MixProperties mp1 = new MixProperties();
                mp1.FileName = p;
                mp1.Volume = 100;

                MixProperties mp2 = new MixProperties();
                // isWbjy starts true for the no-music case. Choosing a background track clears it
                // and puts the track into mp2, so mp2.FileName stays null only when wbjyy is
                // selected.
                Boolean isWbjy = true;
                mp2.FileName = null;
                if (bgMusic.Equals("wbjyy"))
                {
                    w.Status = "拼接...";
                    ChangeUI();
                }
                else
                {
                    w.Status = "加背景音乐...";
                    ChangeUI();
                    isWbjy = false;
                    mp2.FileName = bgMusic;
                }
                // The background is mixed at 40 against the voice's 100.
                mp2.Volume = 40;
                mp2.Volume2 = 40;
                MixSoundAndBackground msab = new MixSoundAndBackground(mp1, mp2);
                // An OSVersion major of 6 and above uses doMix; older systems use doMix4XP with
                // the same arguments.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    msab.doMix(ttpm.getAllPart(), isWbjy, false);
                }
                else
                {
                    msab.doMix4XP(ttpm.getAllPart(), isWbjy, false);
                }


                if (!isWbjy)
                {
                    showMsg(w.FileName + "添加背景音乐完成...");

                }
                else
                {
                    showMsg(w.FileName + "拼接完成...");

                }

                w.Status = "导出...";
                ChangeUI();

                // The export copies a fixed out.wav under the current directory, so that file must
                // exist there once the mix step returns.
                string outFileName = Environment.CurrentDirectory + "\\" + "out.wav";
                String resultFile = w.FileName + "-合成结果.wav";
                // File.Copy without overwrite throws when the destination exists, so an earlier
                // result is deleted first and rerunning a file replaces its output.
                if (File.Exists(resultFile))
                {
                    File.Delete(resultFile);
                }
                if (resultFile.EndsWith(".wav"))
                {
                    File.Copy(outFileName, resultFile);
                }

                showMsg(w.FileName + "制作完成");
                w.Status = "完成";
                ChangeUI();
            }
            catch (Exception ex)
            {
                // The exception message becomes the row status, so the grid shows which file
                // failed and why.
                w.Status = ex.Message;
                ChangeUI();
                showMsg(ex.Message);
            }
        }

        private String getContent(Works w)
        {
            // Chooses the reader by extension, lower-cased so .TXT and .Docx match. Any other
            // extension yields null, which is then passed on as Ptext.
            if (w.Type.ToLower().EndsWith(".txt"))
            {
                return TxtUtil.TxtRead(w.FileName);
            }
            else if (w.Type.ToLower().EndsWith(".doc") || w.Type.ToLower().EndsWith(".docx"))
            {
                return WordUtil.WordRead(w.FileName);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Fills all four combos once the page is loaded; transformBtn_Click later reads their
        /// selections through DataContext as strings or integers.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            this.InitFyr();

            List<ComboBoxItem> bgmi = new List<ComboBoxItem>();
            ComboBoxItem cbi_wbjyy = new ComboBoxItem();
            cbi_wbjyy.Content = "--无背景音乐--";
            // wbjyy is the marker doDubOne checks to skip background music.
            cbi_wbjyy.DataContext = "wbjyy";
            bgmi.Add(cbi_wbjyy);

            // App.bg has three columns, so Length / 3 is its row count. Column 0 is the label and
            // column 2 the value passed on as bgMusic, so with 9 elements 3 tracks follow the
            // no-music entry.
            for (int i = 0; i < ((App.bg.Length) / 3); i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = App.bg[i, 0];
                cbi.DataContext = App.bg[i, 2];
                bgmi.Add(cbi);
            }
            bgMusicComBox.ItemsSource = bgmi;
            if (bgmi.Count > 0)
            {
                bgMusicComBox.SelectedIndex = 0;
            }

            List<ComboBoxItem> ypi = new List<ComboBoxItem>();
            // Separate item lists are needed because a WPF element can have only one logical
            // parent, so one ComboBoxItem cannot sit in both combos.
            List<ComboBoxItem> ysi = new List<ComboBoxItem>();
            for (int i = 0; i <= 100; i++)
            {
                ComboBoxItem cbi1 = new ComboBoxItem();
                cbi1.Content = i;
                cbi1.DataContext = i;
                ysi.Add(cbi1);

                ComboBoxItem cbi2 = new ComboBoxItem();
                cbi2.Content = i;
                cbi2.DataContext = i;
                ypi.Add(cbi2);
            }
            yusuComBox.ItemsSource = ysi;

            yudiaoComBox.ItemsSource = ypi;
            // Items run from 0 to 100 in order, so index 50 selects the value 50.
            yusuComBox.SelectedIndex = 50;
            yudiaoComBox.SelectedIndex = 50;

        }


        /// <summary>
        /// Queues status text on the UI thread at SystemIdle priority so the worker can report
        /// progress. A message starting with Wrong Local header signature also shows a box and
        /// opens a help page, ignoring any failure to launch it.
        /// </summary>
        private void showMsg(String msg)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                msgLabel.Content = msg;
                if (msg.StartsWith("Wrong Local header signature"))
                {
                    MessageBox.Show(msg);
                    try
                    {
                        Process.Start("https://www.dubhelp.example/helpDub.html?Wrong Local header signature");
                    }
                    catch
                    {
                    }
                }
            }), DispatcherPriority.SystemIdle, null);

        }

        /// <summary>
        /// Re-binding ItemsSource through null forces the grid to rebuild its rows, so Status
        /// values changed on the worker thread appear even if Works raises no change notifications.
        /// A nonblank msg also replaces the label text.
        /// </summary>
        private void ChangeUI(String msg = null)
        {
            //在异步方法更新dataGrid
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                //重新绑定
                this.dataGrid.ItemsSource = null;
                this.dataGrid.ItemsSource = _li;
                if (!String.IsNullOrWhiteSpace(msg))
                {
                    this.msgLabel.Content = msg;
                }
            }), DispatcherPriority.SystemIdle, null);

        }

        /// <summary>
        /// 播放此条
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void palyHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected, the first row is selected and used; an empty grid leaves
                // it null and shows a message.
                Works w = dataGrid.SelectedItem as Works;
                if (w == null)
                {
                    dataGrid.SelectedIndex = 0;
                    w = (Works)dataGrid.SelectedItem;
                }
                if (w == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }


                String inputFile = w.FileName + "-合成结果.wav";


                if (!File.Exists(inputFile))
                {
                    MessageBox.Show("合成结果不存在");
                    return;
                }



                // Starting a file path opens it with the program associated with .wav files.
                Process.Start(inputFile);



            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }



        }
        /// <summary>
        /// 此条数据打开配音文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void openHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // As with playing, a missing selection falls back to the first row.
                Works w = dataGrid.SelectedItem as Works;
                if (w == null)
                {
                    dataGrid.SelectedIndex = 0;
                    w = (Works)dataGrid.SelectedItem;
                }
                if (w == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }

                String inputFile = w.FileName + "-合成结果.wav";
                if (!File.Exists(inputFile))
                {
                    MessageBox.Show("合成结果不存在");
                    return;
                }
                ProcessStartInfo psi = new ProcessStartInfo("Explorer.exe");
                // The /select switch makes Explorer open the containing folder with the result
                // file highlighted.
                psi.Arguments = @" /select," + inputFile;
                Process.Start(psi);




            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// 从列表删除
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void deleteHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Works w = dataGrid.SelectedItem as Works;
                if (w == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }
                // The loop breaks right after Remove because enumerating a changed
                // ObservableCollection further throws. A null _li or any other error is silently
                // swallowed.
                foreach (Works wi in _li)
                {

                    if (wi.Equals(w))
                    {

                        _li.Remove(w);
                        break;
                    }

                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Reports whether a chosen music file can be decoded. On OSVersion major 6 and above it
        /// opens and disposes an NAudio MediaFoundationReader; on older systems it accepts the file
        /// unchecked. A failure shows the reason and returns false.
        /// </summary>
        private bool TryOpenInputFile(string file)
        {
            
            bool success = false;
            try
            {
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    using (var reader = new MediaFoundationReader(file))
                        success = true;
                }
                else
                {
                    success = true;
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("Not a supported input file ({0})", ex.Message));
            }
            
            return success;
        }

        #region 20210623添加批量合成
        /// <summary>
        /// 自定义背景音乐
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Lets a registered user add a custom background track. The file is checked, copied
            // into the other folder under the current directory (overwriting a same-named file)
            // and added as the selected music entry.
            if (!Properties.Settings.Default.isRegistered)
            {
                MessageBox.Show("未注册用户不能自定义背景音乐");
                return;
            }

            // The current directory is saved first and restored on every exit path, since the open
            // dialog can change it and both out.wav and the other folder are located through it.
            String currentDir = Environment.CurrentDirectory;
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Filter = "音频文件(*.mp3;*.wav;*.wma)|*.mp3;*.wav;*.wma;";
            if (dlg.ShowDialog() == false || !TryOpenInputFile(dlg.FileName))
            {
                Environment.CurrentDirectory = currentDir;
                return;
            }
            File.Copy(dlg.FileName, currentDir + "\\other\\" + dlg.SafeFileName, true);

            List<ComboBoxItem> bgmi = new List<ComboBoxItem>();
            ComboBoxItem cbi_wbjyy = new ComboBoxItem();
            cbi_wbjyy.Content = "--无背景音乐--";
            cbi_wbjyy.DataContext = "wbjyy";
            bgmi.Add(cbi_wbjyy);

            // The list is rebuilt from the built-in tracks plus only this file, so a custom track
            // added earlier is no longer offered.
            for (int i = 0; i < ((App.bg.Length) / 3); i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = App.bg[i, 0];
                cbi.DataContext = App.bg[i, 2];
                bgmi.Add(cbi);
            }
            ComboBoxItem cbi2 = new ComboBoxItem();
            cbi2.Content = dlg.SafeFileName;
            cbi2.DataContext = currentDir + "\\other\\" + dlg.SafeFileName;
            bgmi.Add(cbi2);
            bgMusicComBox.ItemsSource = bgmi;
            // Selecting the new item makes transformBtn_Click pass the full path of the copy as
            // bgMusic.
            bgMusicComBox.SelectedItem = cbi2;

            Environment.CurrentDirectory = currentDir;
        }
        #endregion
    }

}
