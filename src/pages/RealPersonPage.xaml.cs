/*
 * Drives a WPF page where the user types or imports text, picks a voice actor and a sample
 * template fetched from the server, sees a live price, and submits a paid order or a trial order.
 * Init loads the actor combo box, whose selection loads that actor's templates into the grid; the
 * price label is recomputed from the text, the actor and the selected template. makeOrTry checks
 * text length and registration, reads the balance and trial count from the server, confirms with
 * the user, posts the task and records it in the local SQLite works table. The play, stop and
 * export handlers share one MediaPlayer field and a cache folder under "audition" in the working
 * directory.
 */
using elteNia.model;
using elteNia.sqlLite;
using elteNia.util;
using elteNia.api;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Media;
using elteNia.windows;
using NAudio.Wave;
using System.Timers;
using System.Windows.Documents;
using System.Threading;
using elteNia.business;
using Newtonsoft.Json;
using System.Linq;
using System.Text;
using elteNia.Properties;
using System.Net;
using System.Windows.Input;

namespace elteNia.pages
{
    /// <summary>
    /// RealPersonPage.xaml 的交互逻辑
    /// </summary>
    public partial class RealPersonPage : Page
    {
        private bool isTransformed = false;
        Semaphore _s = new Semaphore(0, 1);
        List<ComboBoxItem> fyrlist;
        List<ComboBoxItem> bgTypelist;
        List<ComboBoxItem> bglist;
        /// <summary>
        /// Rows bound to dataGrid by showTemplates; the selected DubWork is read by the pricing,
        /// order and audio handlers.
        /// </summary>
        ObservableCollection<DubWork> _li;

        /// <summary>
        /// The single player in use; each play handler stops and drops the previous one before
        /// creating a new one, and the stop handlers set it to null.
        /// </summary>
        MediaPlayer mediaPlaer;
        public RealPersonPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event, so each run rebuilds the actor list from the server.
            Init();
        }
        private void Init()
        {
            fyrlist = new List<ComboBoxItem>();
            // Asks the server for the actors with machine set to "0" and turns each into a
            // ComboBoxItem whose DataContext holds the AuditionPerson, so later handlers can read
            // id, name, price and minPrice back from the selected item.
            string url = "/dubDubber/selectByMachine";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("machine", "0");
            String resp = ApiUtil.post(url, param);
            List<AuditionPerson> dubbers = JsonConvert.DeserializeObject<List<AuditionPerson>>(resp);

            for (int i = 0; i < dubbers.Count; i++)
            {
                ComboBoxItem cbi = new ComboBoxItem();
                cbi.Content = dubbers[i].name + "--(" + dubbers[i].type + "类)";
                cbi.DataContext = dubbers[i];
                fyrlist.Add(cbi);
            }
            comboBoxFayinren.ItemsSource = fyrlist;
            if (fyrlist.Count > 0)
            {
                // Setting the index raises SelectionChanged, which loads the first actor's
                // templates and refreshes the price label.
                comboBoxFayinren.SelectedIndex = 0;
            }
        }
        private void importBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The file dialog can change the process working directory, and this page builds
                // relative paths (the audition cache, the txt folder) from it, so it is saved here
                // and restored afterwards.
                string s = Environment.CurrentDirectory;
                OpenFileDialog openFileDialog1 = new OpenFileDialog();
                openFileDialog1.Filter = "文本文件|*.txt;";
                if (openFileDialog1.ShowDialog() == true)
                {
                    // Encoding.Default reads the file with the system's default code page, so a
                    // file saved in another encoding may come in garbled.
                    StreamReader sr = new StreamReader(openFileDialog1.FileName, Encoding.Default);
                    string text = sr.ReadToEnd();
                    sr.Close();
                    SetText(text);
                }
                Environment.CurrentDirectory = s;
            }catch(Exception eee)
            {
                MessageBox.Show("导入失败"+eee.Message);
            }
        }

        private void msgLabel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.dubbing-vendor.example/pyzjhelp.html");
            }
            catch
            {

            }
            
        }

        private void FlowDocument_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            String text = GetText(richTextBox);
            // TextRange.Text ends each paragraph with "\r\n", so the placeholder paragraph only
            // matches with that suffix; clicking clears it so the user starts from an empty box.
            if ("真人配音已开放试运行，充值享优惠。\r\n".Equals(text))
            {
                richTextBox.Document.Blocks.Clear();
            }
        }

        private void richTextBox_MouseLeave(object sender, MouseEventArgs e)
        {
            String text = GetText(richTextBox);
            // Line breaks are removed first, so a document holding only empty paragraphs also
            // counts as empty and gets the gray placeholder back.
            text = text.Replace("\r\n", "");
            if ("".Equals(text))
            {
                richTextBox.Document.Blocks.Clear();
                Paragraph p = new Paragraph();
                p.Inlines.Add("真人配音已开放试运行，充值享优惠。");
                p.Foreground = Brushes.Gray;
               
                richTextBox.Document.Blocks.Add(p);
            }
        }

        private void richTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            tishi();
           
        }
        /// <summary>
        /// Recomputes the price hint from the trimmed text; any failure, such as no actor being
        /// selected yet, is swallowed and the label keeps its old message.
        /// </summary>
        private void tishi()
        {
            try
            {
                var text = GetText(richTextBox).Trim();
              
                int length = WordsUtil.GetLength(text);
                AuditionPerson ap = (comboBoxFayinren.SelectedItem as ComboBoxItem).DataContext as AuditionPerson;
                float cost = oneCost(length, ap);
                // oneCost returns a value that is divided by 100 for display, e.g. 120 characters
                // at price 5 gives 600, shown as 6.
                showMsg (string.Format("已输入{0}字，根据您选中的配音老师及参考样音，价格为{1}元", length, cost / 100));
            }
            catch {

            }
        }
        private void playBtn_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            String text = GetText(richTextBox);
            if ("欢迎使用好示例配音专家，我们专注语音识别、语音合成软件，淘宝搜示例科技2017。\r\n".Equals(text))
            {
                richTextBox.Document.Blocks.Clear();
            }
        }
        private void comboBoxFayinren_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // AddedItems[0] throws when nothing was added; the empty catch then skips the
                // template reload and the price update.
                AuditionPerson ap = (e.AddedItems[0] as ComboBoxItem).DataContext as AuditionPerson;
                showTemplates(ap);
                tishi();
            }
            catch (Exception)
            {
            }
        }
        private void showTemplates(AuditionPerson ap)
        {
            fyrlist = new List<ComboBoxItem>();
            // Fetches the templates of the chosen actor by id and replaces the grid's collection,
            // which clears any previous template selection.
            string url = "/dubWorks/selectByDubber";
            Dictionary<string, string> param = new Dictionary<string, string>();
            param.Add("dubber", ap.id);
            String resp = ApiUtil.post(url, param);
            List<DubWork> works = JsonConvert.DeserializeObject<List<DubWork>>(resp);

            _li = new ObservableCollection<DubWork>();
            foreach (DubWork work in  works)
            {
                _li.Add(work);
            }
            dataGrid.ItemsSource = _li;
            dataGrid.Items.Refresh();
          
        }

        private void label1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;//阻止原来的单击事件
            try
            {
                System.Diagnostics.Process.Start("http://downloads.dubbing-vendor.example");
            }
            catch (System.Exception)
            {
            }
        }
        /// <summary>
        /// Returns the plain text of the whole document, with "\r\n" after every paragraph
        /// including the last.
        /// </summary>
        private String GetText(RichTextBox richTextBox)
        {
            TextRange textRange = new TextRange(
            // TextPointer to the start of content in the RichTextBox.
            richTextBox.Document.ContentStart,

            // TextPointer to the end of content in the RichTextBox.
            richTextBox.Document.ContentEnd);
            // The Text property on a TextRange object returns a string
            // representing the plain text content of the TextRange.
            return textRange.Text;
        }

        /// <summary>
        /// Replaces the whole document content with the given string.
        /// </summary>
        private void SetText(string str)
        {
            TextRange textRange = new TextRange(
            // TextPointer to the start of content in the RichTextBox.
            richTextBox.Document.ContentStart,

            // TextPointer to the end of content in the RichTextBox.
            richTextBox.Document.ContentEnd);
            textRange.Text = str;
        }

        /// <summary>
        /// Restores the working directory after the dialog for the same reason as the import
        /// handler; returns null when the user cancels.
        /// </summary>
        private string SelectSaveFile(object name, string extension)
        {
            string s = Environment.CurrentDirectory;
            SaveFileDialog saveFile = new SaveFileDialog();
            saveFile.FileName = Path.GetFileNameWithoutExtension("yixun配音");
            saveFile.Filter = extension;
            string fileName = null;
            if (saveFile.ShowDialog() == true)
            {
                fileName = saveFile.FileName;

            }
            Environment.CurrentDirectory = s;
            return fileName;
        }
       

        /// <summary>
        /// Copies the caller's voice settings into a fresh parameter object with a fixed sample
        /// rate of 16000 and gb2312 text encoding, synthesizes to tts_sample.wav, then mixes that
        /// file with the background file using two background volumes. Errors from synthesis or
        /// mixing end up in the message label rather than propagating.
        /// </summary>
        void doDub(KDXFText2SoundParamter fyrParam, int bgVolume, int bgVolume2, String bgFileName)
        {
            try
            {
                KDXFText2SoundParamter kDXFText2SoundParamter = new KDXFText2SoundParamter();
                kDXFText2SoundParamter.Pitch = fyrParam.Pitch;
                kDXFText2SoundParamter.Rdn = 2;
                kDXFText2SoundParamter.Speed = fyrParam.Speed;
                kDXFText2SoundParamter.Sample_rate = 16000;
                kDXFText2SoundParamter.Text_encoding = "gb2312";
                kDXFText2SoundParamter.Voice_name = fyrParam.Voice_name;
                kDXFText2SoundParamter.Volume = fyrParam.Volume;
                kDXFText2SoundParamter.Ptext = fyrParam.Ptext;
                string path = "tts_sample.wav";


                Text2Sound text2Sound = new Text2Sound();
                kDXFText2SoundParamter.setAllPart(fyrParam.getAllPart());
                showMsg("开始配音...");
                text2Sound.DoText2Sound(kDXFText2SoundParamter);

                showMsg("正在配音...");
                MixProperties mixProperties1 = new MixProperties();
                // The mixer reads the speech from the same relative file name the synthesis step
                // wrote, so both steps depend on the same working directory.
                mixProperties1.FileName = path;
                mixProperties1.Volume = fyrParam.Volume;
                MixProperties mixProperties2 = new MixProperties();
                mixProperties2.FileName = bgFileName;
                mixProperties2.Volume = bgVolume;
                mixProperties2.Volume2 = bgVolume2;
                MixSoundAndBackground mixSoundAndBackground = new MixSoundAndBackground(mixProperties1, mixProperties2);
                // Major version 6 or higher means Windows Vista or later; older systems use the
                // separate doMix4XP path.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    mixSoundAndBackground.doMix(kDXFText2SoundParamter.getAllPart(), isWbjy, isNTimes);
                }
                else
                {
                    mixSoundAndBackground.doMix4XP(kDXFText2SoundParamter.getAllPart(), isWbjy, isNTimes);
                }
                showMsg("配音完成。");
            }
            catch (Exception e)
            {
                showMsg (e.Message);
            }

        }
        private void showMsg(string msg)
        {
            // BeginInvoke lets worker threads call this; at SystemIdle priority the label changes
            // only after all other pending dispatcher work, so quick successive messages may
            // appear late.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                msgLabel.Content = msg;
            }
            ), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
        }
        private void Insert(string text)
        {
            // Appends to the selected text, so the inserted text lands after the current selection
            // instead of replacing it.
            if (richTextBox.Selection != null)
            {
                richTextBox.Selection.Text += text;
            }
        }
        /// <summary>
        /// Both flags are passed unchanged to the mixing call in doDub.
        /// </summary>
        private bool isWbjy;
        private bool isNTimes;
        private bool isRepeatPlay;
        private string zdyInputFile;
        private bool TryOpenInputFile(String file)
        {
            bool flag = false;
            try
            {
                // On Vista or later the file is opened with NAudio's MediaFoundationReader and
                // disposed at once to prove it can be decoded; on older systems no check is made
                // and true is returned.
                if (Environment.OSVersion.Version.Major >= 6)
                {
                    using (new MediaFoundationReader(file))
                    {
                    }
                }
                flag = true;
            }
            catch (Exception e)
            {
                MessageBox.Show(string.Format("Not a supported input file ({0})", e.Message));
            }
            return flag;
        }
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
                String text = Clipboard.GetText();
                // The clipboard text is trimmed and appended at the end of the document, not at
                // the caret.
                richTextBox.AppendText(text.Trim());
            }
            catch (System.Exception exception)
            {
                showMsg (exception.Message);
            }
            
        }
        private void TextTemplateBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                e.Handled = true;
                TextTemplateWindow ttw = new TextTemplateWindow();
                ttw.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                if (ttw.ShowDialog() == true)
                {
                    // A confirmed template replaces the whole document with a single paragraph.
                    richTextBox.Document.Blocks.Clear();
                    Paragraph paragraph = new Paragraph();
                    paragraph.Inlines.Add(ttw.TemplateContent);
                    richTextBox.Document.Blocks.Add(paragraph);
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
                string text = GetText(richTextBox);
                if (String.IsNullOrWhiteSpace(text))
                {
                    showMsg("内容为空");
                    return;
                }
                // Each saved entry ends with a blank line so entries in the file stay separated.
                text = text + "\r\n\r\n";
                string filePath =Environment.CurrentDirectory+ "//txt//我的.txt";
                if (File.Exists (filePath))
                {
                    StreamReader sr = new StreamReader(filePath, System.Text.Encoding.Default);
                    string next = sr.ReadToEnd();
                    // New entries are put in front of the existing ones; if the file already
                    // contains this exact entry the file content is written back unchanged. For
                    // example, saving "A" into a file holding "B\r\n\r\n" produces
                    // "A\r\n\r\n\r\n\r\nB\r\n\r\n" (the paragraph break from GetText plus the two
                    // added line breaks).
                    if (!next.Contains(text)) {
                        text = text + next;
                    }
                    else
                    {
                        text = next;
                    }
                    sr.Close();
                }
               
                // Overwrites the file with the combined text; if the txt folder does not exist the
                // writer throws and the catch shows the error.
                StreamWriter sw = new StreamWriter(filePath, false, System.Text.Encoding.Default);
                //开始写入

                sw.Write(text);
                //清空缓冲区

                sw.Flush();
                //关闭流

                sw.Close();
                showMsg("保存成功");
            }
            catch (Exception ex)
            {
               MessageBox.Show ("出错了" + ex.Message);
            }
        }

        private void BeautifyBtn_Click(object sender, RoutedEventArgs e)
        {
            // Strips these marker symbols and turns every line break into a full-width period,
            // e.g. "a@b\r\nc\r\n" becomes "ab。c。".
            String[] ss = new string[] { "@", "#", "$", "^", "&", "~", "*" };
            var text = GetText(richTextBox);
            foreach (String s in ss)
            {
                text = text.Replace(s, "");
            }
            text = text.Replace("\r\n", "。");
            SetText(text);
        }

        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            richTextBox.Document.Blocks.Clear();
        }

        private void AuditionBtn_Click(object sender, RoutedEventArgs e)
        {
            makeOrTry(true);
        }

        private void MakeBtn_Click(object sender, RoutedEventArgs e)
        {
            makeOrTry(false);
        }
        /// <summary>
        /// Shared by the trial and paid buttons; isTry chooses between spending a trial and
        /// charging the balance, and the rest of the flow is the same.
        /// </summary>
        private void makeOrTry(bool isTry=false)
        {
            String text = GetText(richTextBox);
            // The limits are on raw character count of the document including paragraph breaks,
            // not on WordsUtil's length used for pricing.
            if (text.Length> 10240)
            {
                MessageBox.Show("内容过长,最多5000字");
                return;
            }
            if (!Settings.Default.isRegistered &&  text.Length > 60)
            {
                MessageBox.Show("未注册用户转换字数不能超过40");
                return;
            }
            // A registered user must also pass a server check whose response contains "success";
            // otherwise the order is refused.
            if (Settings.Default.isRegistered && OperateHttpWeb.Verification().IndexOf("success") == -1)
            {
                MessageBox.Show("您已经退出登录，请重新注册");
                return;
            }
            try
            {
                String bgFileName = string.Empty;

                var work = dataGrid.SelectedItem as DubWork;
                if (work != null)
                {
                    bgFileName = work.name;
                }
                // The default Guid string is 36 characters with hyphens, so taking the first 32
                // keeps the hyphens and drops the last 4 hex digits.
                String taskId = Guid.NewGuid().ToString().Substring(0, 32);

                // With no actor selected ap is null and the next line throws, which the outer
                // catch shows as a message box.
                AuditionPerson ap = (ComboBoxItem)comboBoxFayinren.SelectedItem != null ? ((ComboBoxItem)comboBoxFayinren.SelectedItem).DataContext as AuditionPerson : null;

                String fyr = ap.id;
                String fyrName = ap.name;

                String ptext = GetText(richTextBox).Trim();

                String registerCode = Settings.Default.RegisterCode;
                // The remark is an HMAC-SHA1 over the uppercased MD5 of register code plus task
                // id, keyed with a configured value, and is sent with the task.
                String remark = EncryptUtil.HmacSHA1Encrypt(EncryptUtil.MD5(registerCode + taskId).ToUpper(), Aliyun.OSS.Samples.Config.dubAppsecretKey);

                String status = "配音新建";
                String timeStr = OperateHttpWeb.GetUrltoHtml("https://api.dubbing-vendor.example/xfYun/getTime?registerCode=" + Settings.Default.RegisterCode, "utf-8");
                SysBill bill = null;
                try {
                    // If the response cannot be parsed bill stays null, leaving balance and trial
                    // count at 0, so a trial is refused and a paid order is refused whenever its
                    // cost is above 0.
                    bill = JsonConvert.DeserializeObject<SysBill>(timeStr);
                }
                catch
                {

                }
                // Pricing uses WordsUtil's length of the trimmed text, the same measure tishi
                // shows.
                int length = WordsUtil.GetLength(text.Trim());
                float js = 0;
                int tryTimes = 0;
                if (bill != null)
                {
                    js = bill.words;
                    tryTimes = bill.tryTimes;
                }
                bool pass = true;
                string tip = null;
                if (isTry)
                {
                    status = "试音新建";
                    tip = string.Format("配音字数：{0}\n配音老师：{1}\n参考模板：{2}\n消耗试音次数：{3}次\n剩余试音次数：{4}次", length, fyrName, bgFileName, 1, tryTimes);
                    if (tryTimes < 1)
                    {
                        tip = tip + "\n试音次数不足";
                        pass = false;
                    }
                }
                else 
                {
                    float cost = oneCost(length, ap);
                    tip = string.Format("配音字数：{0}\n配音老师：{1}\n参考模板：{2}\n扣费金额：{3}元\n您的余额：{4}元", length, fyrName, bgFileName, cost / 100, js / 100);
                    // Cost and balance are compared in the same units and both divided by 100 only
                    // for display.
                    if (cost > js)
                    {
                        tip = tip + "\n余额不足";
                        pass = false;
                    }
                }
                if (!pass)
                {
                    MessageBox.Show(tip, "提示", MessageBoxButton.OK);
                    return;
                }
                // Only an explicit Yes goes on; closing the box counts as No.
                MessageBoxResult result = MessageBox.Show(tip, "是否确认提交订单", MessageBoxButton.YesNo);
                if (result.Equals(MessageBoxResult.No))
                {
                    return;
                }
                fyrlist = new List<ComboBoxItem>();
                string url = "/dubTask/addTaskDub";
                Dictionary<string, string> param = new Dictionary<string, string>();
                param.Add("id", taskId);
                param.Add("fyr", fyr);
                param.Add("bgmusic",bgFileName);
                param.Add("content",ptext);
                // Speed, pitch and volume values are fixed here, and the same values are written
                // into the local row below.
                param.Add("fyrYusu", "50");
                param.Add("fyrYudiao", "50");
                param.Add("fyrYinliang", "100");
                param.Add("bgYinliang1", "100");
                param.Add("bgYinliang2", "40");
                param.Add("status", status);
                param.Add("registerCode", registerCode);
                param.Add("machineCode", "pc");
                param.Add("remark", remark);
                String resp = ApiUtil.post(url, param);
                // Only an exact "success" response records the task locally; any other response
                // text is shown to the user as is.
                if ("success".Equals(resp))
                {
                    string list="";
                    // The local title is the first 40 characters plus "..." for longer text, e.g.
                    // 100 characters become 40 characters and "...".
                    string outFile = ptext.Length > 40 ? ptext.Substring(0, 40) + "..." : ptext;
                    // Values are positional and must follow the column order of the works table.
                    SqLiteFactory.GetInstance().InsertValues("works",
                    new String[] { taskId, fyrName, "50", "100", "50", "50", ptext, bgFileName,
                    "真人配音", DateTime.Now.ToLongDateString() + " " + DateTime.Now.ToShortTimeString(),
                    status,outFile,list,"", "100","40"});
                    MessageBox.Show("配音任务已提交，可以在“我的作品”查看进度");
                    return;
                }
                else
                {
                    MessageBox.Show(resp);
                    return;
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return;
            }
        }

        /// <summary>
        /// Uses the selected template's price per character if a template is selected, otherwise
        /// the actor's price, then raises the result to the actor's minPrice. For example 10
        /// characters at price 5 gives 50, and with minPrice 100 the result is 100.
        /// </summary>
        private float oneCost(int len, AuditionPerson ap)
        {
            var work = dataGrid.SelectedItem as DubWork;
            float cost = -1;
            if (work == null)
            {
                cost = len * ap.price;
            }
            else
            {
                cost = len * work.price;
            }
            
            if (cost < ap.minPrice)
            {
                cost = ap.minPrice;
            }
            return cost; 
        }
        private void MyWorksBtn_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = Window.GetWindow(this) as MainWindow;
            // The parameter is set before switching tabs so the works page can read which category
            // to show when it loads.
            PageLoadParameter.WorksPageParameter = "真人配音";
            mainWindow.TabControl(5);
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the click as handled so it does not bubble to parent elements; the link opens
            // in the default browser and failures are ignored.
            e.Handled = true;//阻止原来的单击事件
            try
            {
                System.Diagnostics.Process.Start("https://www.dubbing-vendor.example/111.html?" + Settings.Default.RegisterCode);
            }
            catch (System.Exception)
            {
            }
        }

        private void TextBlock_MouseLeftButtonDown_1(object sender, MouseButtonEventArgs e)
        {
            // Same as above: the click stops here and any failure to open the browser is ignored.
            e.Handled = true;//阻止原来的单击事件
            try
            {
                System.Diagnostics.Process.Start("https://item.taobao.com/item.htm?id=626817319690");
            }
            catch (System.Exception)
            {
            }
        }

      
        private void openHLink_Click(object sender, RoutedEventArgs e)
        {
            try {
                // Stops playback started by any of the play handlers; errors while stopping are
                // ignored.
                if (mediaPlaer != null) {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }  
            }
            catch
            {

            }
        }

        private void palyHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no row selected the first row is selected and used; an empty grid ends with
                // a message.
                var work = dataGrid.SelectedItem as DubWork;
                if (work == null)
                {
                    dataGrid.SelectedIndex = 0;
                    work = dataGrid.SelectedItem as DubWork;
                }
                if (work == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }
                mediaPlaer = new MediaPlayer();

                // Samples are cached under audition/<work.dubber>/<work.name>.mp3;
                // CheckAuditionPath throws before any folder is created or any download starts if
                // that path leaves the audition folder.
                String saveDir = "audition//" + work.dubber;
                String localFile = saveDir + "//" + work.name+".mp3";
                CheckAuditionPath(saveDir, localFile);
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }
                ComboBoxItem cbi = comboBoxFayinren.SelectedItem as ComboBoxItem;
                // The download URL is built from the selected actor's display name, while the
                // cache folder uses the work's dubber field.
                String loginName = (cbi.DataContext as AuditionPerson).name;
                if (!File.Exists(localFile))
                {
                    // Downloads only when the file is not cached yet, so a later play reads the
                    // local copy.
                    downLoadMediaFile("https://media.dubbing-vendor.example/RealPerson/"+ loginName +"/"+work.name, localFile);
                }

                mediaPlaer.Open(new Uri(localFile, UriKind.RelativeOrAbsolute));
                mediaPlaer.Volume = 1;
                mediaPlaer.Play();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            tishi();
            
        }

        private static void downLoadMediaFile(string url, string name)
        {
            // DownloadFile is synchronous, so the UI thread waits until the download finishes or
            // fails.
            WebClient web = new WebClient();
            web.DownloadFile(new Uri(url), name);
        }

        /// <summary>
        /// Resolves all paths to full form against the working directory and throws unless the
        /// folder is audition itself or below it and the file is below it. For example dubber "x"
        /// and name "y" give audition\x\y.mp3 and pass, while dubber ".." resolves to the parent of
        /// audition and throws.
        /// </summary>
        private static void CheckAuditionPath(string saveDir, string localFile)
        {
            char[] seps = new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string baseDir = Path.GetFullPath("audition").TrimEnd(seps);
            string fullDir = Path.GetFullPath(saveDir).TrimEnd(seps);
            string fullFile = Path.GetFullPath(localFile);
            // The trailing separator stops a sibling folder whose name only starts with "audition"
            // from passing the prefix test.
            string prefix = baseDir + Path.DirectorySeparatorChar;
            bool dirInside = fullDir.Equals(baseDir, StringComparison.OrdinalIgnoreCase)
                || fullDir.StartsWith(prefix, StringComparison.OrdinalIgnoreCase);
            if (!dirInside || !fullFile.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException("无效的样音文件名");
            }
        }
        
        private void dataGrid_Selected(object sender, RoutedEventArgs e)
        {

        }
        //播放
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same flow as palyHLink_Click: default to the first row, stop the old player,
                // check the path, download if needed, then play at full volume.
                var work = dataGrid.SelectedItem as DubWork;
                if (work == null)
                {
                    dataGrid.SelectedIndex = 0;
                    work = dataGrid.SelectedItem as DubWork;
                }
                if (work == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }
                mediaPlaer = new MediaPlayer();

                String saveDir = "audition//" + work.dubber;
                String localFile = saveDir + "//" + work.name + ".mp3";
                CheckAuditionPath(saveDir, localFile);
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }
                ComboBoxItem cbi = comboBoxFayinren.SelectedItem as ComboBoxItem;
                String dubberName = (cbi.DataContext as AuditionPerson).name;
                if (!File.Exists(localFile))
                {
                    downLoadMediaFile("https://media.dubbing-vendor.example/RealPerson/" + dubberName + "/" + work.name, localFile);
                }

                mediaPlaer.Open(new Uri(localFile, UriKind.RelativeOrAbsolute));
                mediaPlaer.Volume = 1;
                mediaPlaer.Play();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        //停止
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Stops and drops the current player; errors while stopping are ignored.
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }
            }
            catch
            {

            }
        }
        //导出
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Makes sure the sample is in the local cache the same way as playback, then
                // copies it to a place the user picks.
                var work = dataGrid.SelectedItem as DubWork;
                if (work == null)
                {
                    dataGrid.SelectedIndex = 0;
                    work = dataGrid.SelectedItem as DubWork;
                }
                if (work == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
              
                String saveDir = "audition//" + work.dubber;
                String localFile = saveDir + "//" + work.name + ".mp3";
                CheckAuditionPath(saveDir, localFile);
                if (!Directory.Exists(saveDir))
                {
                    Directory.CreateDirectory(saveDir);
                }
                ComboBoxItem cbi = comboBoxFayinren.SelectedItem as ComboBoxItem;
                String dubberName = (cbi.DataContext as AuditionPerson).name;
                if (!File.Exists(localFile))
                {
                    downLoadMediaFile("https://media.dubbing-vendor.example/RealPerson/" + dubberName + "/" + work.name, localFile);
                }
                // The save dialog can change the working directory, which the cache paths depend
                // on, so it is restored right after.
                string localDir = Environment.CurrentDirectory;
                string targetFile = FileDialogUtil.SelectSaveFile2(work.name, "mp3文件|*.mp3");
                Environment.CurrentDirectory = localDir;
                if (String.IsNullOrEmpty(targetFile))
                {
                    return;
                }
                // File.Copy does not overwrite by default, so choosing an existing file throws and
                // the catch shows the error.
                File.Copy(localFile, targetFile);
                MessageBox.Show("导出成功");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Reuses the play handler; it never reads sender or the event args, so passing null is
            // enough.
            Button_Click(null, null);
        }
    }
}
