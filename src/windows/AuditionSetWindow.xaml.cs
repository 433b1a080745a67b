/*
 * Lets the user enter credentials for each listed entry and play its sample clip. On load,
 * InitAuditionSet fetches the entries from the server, overlays the check state and credentials
 * kept in an AES-encrypted local file, and binds the merged list to the grid. A radio button picks
 * an id prefix, and ResetSence fills the scene combo box for that prefix; choosing a scene
 * installs an AuditionPersonFilter on the collection view the grid shares. The check-box handlers
 * copy or clear credentials across rows, and OkBtn_Click writes the whole list back to the same
 * file.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using elteNia.api;
using elteNia.model;
using elteNia.util;

namespace elteNia.windows
{
    /// <summary>
    /// AuditionSetWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditionSetWindow : Window
    {

        /// <summary>
        /// Current clip player, kept so that the next play or a stop can halt it; null when nothing
        /// has been opened or after a stop.
        /// </summary>
        MediaPlayer mediaPlaer;

        /// <summary>
        /// Master list of entries, shared by the grid, the filter view and the save; filtering
        /// hides rows but never removes them from here.
        /// </summary>
        private ObservableCollection<AuditionPerson> _li;
        /// <summary>
        /// Default collection view of _li, which is also what the grid displays, so assigning its
        /// Filter changes the visible rows.
        /// </summary>
        private ListCollectionView view;
        public AuditionSetWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Saves the whole list, all providers, encrypted, using the same path and Encoding.Default
        /// that ReadLocalInit expects. "保存成功" only appears when the write completed; a failure
        /// is shown in its place.
        /// </summary>
        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                // Serialises _li rather than the view, so rows hidden by the current prefix or
                // scene filter are saved too.
                string json = JsonConvert.SerializeObject(_li);
                // The key must match the one ReadLocalInit decrypts with; otherwise the next load
                // silently falls back to an empty local list and every credential appears blank.
                json = AESUtil.AesEncrypt(json, AESUtil.AESPW);
                //保存文件到本地
                string fileName = Environment.CurrentDirectory + "//auditionSet.data";
                //判断文件是否存在，存在则删除
                if (File.Exists(fileName))
                {
                    // The path is built from the working directory, not the executable folder, so
                    // a different start directory reads and writes a different file.
                    File.Delete(fileName);
                }
                //写文件
                StreamWriter sw = new StreamWriter(fileName, false, System.Text.Encoding.Default);
                sw.Write(json);
                //清空缓冲区
                sw.Flush();
                //关闭流
                sw.Close();
                msgTB.Text = "保存成功";
            }
            catch (Exception ex)
            {
                msgTB.Text = "保存失败：" + ex.Message;
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void QueryBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                msgTB.Text = "";
                // The button's label text, not its name, selects the branch, so a label change in
                // the markup must be matched here.
                string s = (sender as RadioButton).Content.ToString();
                // Fallback prefix: a label matching no branch keeps "baidu_" and leaves the input
                // headers as they were.
                string filter = "baidu_";
                cRUID.Visibility = Visibility.Visible;

                if ("阿里".Equals(s))
                {
                    filter = "ali_";
                    appid.Header = "AccessKeyID";
                    secretkey.Header = "Secret";
                    appKey.Header = "Appkey";

                    // Three-field services show appKey; the two-field branches hide it without
                    // resetting its header, which is harmless because a hidden field is not read
                    // here.
                    appKey.Visibility = Visibility.Visible;
                    appid.Visibility = Visibility.Visible;
                    secretkey.Visibility = Visibility.Visible;

                }
                else if ("腾讯".Equals(s))
                {
                    filter = "T_";
                    appid.Header = "SecretId";
                    secretkey.Header = "SecretKey";

                    appKey.Visibility = Visibility.Hidden;
                    appid.Visibility = Visibility.Visible;
                    secretkey.Visibility = Visibility.Visible;
                }
                else if ("百度".Equals(s))
                {
                    filter = "baidu_";
                    appid.Header = "apiKey";
                    secretkey.Header = "secretKey";

                    appKey.Visibility = Visibility.Hidden;
                    appid.Visibility = Visibility.Visible;
                    secretkey.Visibility = Visibility.Visible;
                }
                else if ("讯飞在线".Equals(s))
                {
                    filter = "WebTTSWS_";

                    appid.Header = "APPID";
                    secretkey.Header = "APISecret";
                    appKey.Header = "APIKey";

                    appKey.Visibility = Visibility.Visible;
                    appid.Visibility = Visibility.Visible;
                    secretkey.Visibility = Visibility.Visible;
                }
                else if ("思必驰".Equals(s))
                {
                    filter = "speech_";

                    appid.Header = "APPID";
                    secretkey.Header = "APISecret";
                    appKey.Header = "APIKey";

                    appKey.Visibility = Visibility.Visible;
                    appid.Visibility = Visibility.Visible;
                    secretkey.Visibility = Visibility.Visible;
                }
                else if ("aws".Equals(s))
                {
                    filter = "aws_";

                    appid.Header = "awsAccessKeyId";
                    secretkey.Header = "awsSecretAccessKey";

                    appKey.Visibility = Visibility.Hidden;
                    appid.Visibility = Visibility.Visible;
                    secretkey.Visibility = Visibility.Visible;
                }
                else if ("讯飞高品质离线版".Equals(s))
                {
                    filter = "ifly_offline_";
                    // The two offline prefixes hide all credential inputs and cRUID and only show
                    // the message; their rows can still be filtered and played.
                    msgTB.Text = "离线版请联系软件开发商";
                    appKey.Visibility = Visibility.Hidden;
                    appid.Visibility = Visibility.Hidden;
                    secretkey.Visibility = Visibility.Hidden;
                    cRUID.Visibility = Visibility.Hidden;
                }
                else if ("讯飞普通离线版".Equals(s))
                {
                    filter = "ifly_offline2_";
                    msgTB.Text = "离线版请联系软件开发商";
                    appKey.Visibility = Visibility.Hidden;
                    appid.Visibility = Visibility.Hidden;
                    secretkey.Visibility = Visibility.Hidden;
                    cRUID.Visibility = Visibility.Hidden;

                }
                //设定当前显示场景
                ResetSence(filter);

            }
            catch (Exception ex)
            {

            }
        }

        private void ResetSence(string filter)
        {
            // Distinct scenes among entries whose id starts with the prefix; e.g. entries "ali_1"
            // (scene A), "ali_2" (scene A) and "T_1" (scene B) with prefix "ali_" give just {A}.
            HashSet<string> sc = new HashSet<string>();
            for (int i = 0; i < _li.Count; i++)
            {
                AuditionPerson ap = _li.ElementAt(i);
                if (ap.id.StartsWith(filter))
                {
                    sc.Add(ap.scene);
                }
            }

            List<ComboBoxItem> cbiLi = new List<ComboBoxItem>();
            ComboBoxItem cbi = new ComboBoxItem();
            // Placeholder first item whose text AuditionPersonFilter treats as "all scenes", so
            // index 0 shows every entry of the prefix.
            cbi.Content = "使用场景";
            // The prefix travels in each item's DataContext so the selection handler can rebuild
            // the filter from the chosen item alone.
            cbi.DataContext = filter;
            cbiLi.Add(cbi);
            for (int i = 0; i < sc.Count; i++)
            {
                ComboBoxItem cbi2 = new ComboBoxItem();
                cbi2.Content = sc.ElementAt(i);
                cbi2.DataContext = filter;
                cbiLi.Add(cbi2);
            }
            // Clearing first and then assigning the new list makes the combo box drop its old
            // items before the new prefix's scenes appear.
            senceComboBox.ItemsSource = null;
            senceComboBox.ItemsSource = cbiLi;
            senceComboBox.SelectedIndex = 0;
        }

        private void QueryTb_KeyDown(object sender, KeyEventArgs e)
        {
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                InitAuditionSet();
            }
            catch (Exception ex)
            {
                // Closed so that OkBtn_Click cannot save the unloaded list over the saved keys.
                MessageBox.Show(ex.Message);
                this.Close();
            }
        }

        private void InitAuditionSet()
        {

            string url = "/dubDubber/selectByMachine";
            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("machine", "1");
            // If the post returns nothing that parses, li is null and the foreach throws; the
            // Loaded handler reports the exception and closes the window.
            List<AuditionPerson> li = JsonConvert.DeserializeObject<List<AuditionPerson>>(ApiUtil.post(url, dict));
            // Server names that are null become empty strings before binding.
            _li = new ObservableCollection<AuditionPerson>();
            foreach (AuditionPerson ap1 in li)
            {
                //避免name为null出现null
                ap1.name = ap1.name == null ? "" : ap1.name;
                _li.Add(ap1);
            }
            //加载本地缓存
            List<AuditionPerson> l = ReadLocalInit();
            // Merge by id: only the check state and the three credentials come from the local
            // file; name and scene always come from the server. A locally saved id that the server
            // no longer returns is dropped and is gone after the next save.
            foreach (AuditionPerson ap2 in _li)
            {
                foreach (AuditionPerson ap3 in l)
                {
                    if (ap3.id.Equals(ap2.id))
                    {
                        ap2.ischecked = ap3.ischecked;
                        ap2.appId = ap3.appId;
                        ap2.secretKey = ap3.secretKey;
                        ap2.appKey = ap3.appKey;
                        break;
                    }
                }
            }

            dataGrid.ItemsSource = _li;
            DataContext = _li;
            // The cast holds because the source is an ObservableCollection, whose default view is
            // a ListCollectionView.
            view = (ListCollectionView)CollectionViewSource.GetDefaultView(_li);
            view.CurrentChanged += view_CurrentChanged;
            view_CurrentChanged(this, null);

            // Checking the button raises its Checked event, which selects the "baidu_" prefix and
            // builds the scene list before the user acts.
            bdRB.IsChecked = true;
            RadioButton_Checked(null,null);
        }

        /// <summary>
        /// 读取本地缓存的配置
        /// </summary>
        /// <returns></returns>
        private List<AuditionPerson> ReadLocalInit()
        {
            try
            {
                //文件路径
                //读取结果json
                StreamReader reader = new StreamReader(Environment.CurrentDirectory + "//auditionSet.data", System.Text.Encoding.Default);
                string json = reader.ReadToEnd();
                reader.Close();
                json = AESUtil.AesDecrypt(json, AESUtil.AESPW);

                return JsonConvert.DeserializeObject<List<AuditionPerson>>(json);

            }
            catch (Exception ex)
            {
            }
            return new List<AuditionPerson>();
        }

        /// <summary>
        /// Only writes a marker line to the console; it is called once directly after wiring.
        /// </summary>
        void view_CurrentChanged(object sender, EventArgs e)
        {
            Console.WriteLine("mmmm");
        }

        private void ckbSelectedAll_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                //全选CheckBox事件
                dataGrid.SelectAll();
                // Rows outside the visible area have no container, so their data item is set
                // directly and the binding shows it when the row is generated.
                CheckBox checkBox = (CheckBox)sender;
                for (int i = 0, length = dataGrid.Items.Count; i < length; i++)
                {

                    //得到当前行
                    DataGridRow dgr = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    //不在可见区域的行没有容器，直接设置数据项，显示时再由绑定读出
                    if (dgr == null)
                    {
                        ((AuditionPerson)dataGrid.Items[i]).ischecked = checkBox.IsChecked == true;
                        continue;
                    }
                    CheckBox ck = (CheckBox)dataGrid.Columns[0].GetCellContent(dgr);
                    // Visible rows are changed through the cell's check box in column 0, which
                    // assumes the first column holds a CheckBox.
                    ck.IsChecked = checkBox.IsChecked;

                }
            }
            catch
            {

            }

        }

        private void ckbSelectedAll_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                //全选CheckBox事件
                dataGrid.UnselectAll();
                CheckBox checkBox = (CheckBox)sender;
                for (var i = 0; i < dataGrid.Items.Count; i++)
                {
                    //得到当前行
                    DataGridRow dgr = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    if (dgr == null)
                    {
                        ((AuditionPerson)dataGrid.Items[i]).ischecked = checkBox.IsChecked == true;
                        continue;
                    }
                    CheckBox ck = (CheckBox)dataGrid.Columns[0].GetCellContent(dgr);
                    ck.IsChecked = checkBox.IsChecked;

                }
            }
            catch
            {

            }
        }

        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Flips the check box of the selected row, so a click anywhere on a row toggles
                // it; any failure, such as no row being selected, is ignored.
                DataGridRow dgr = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(dataGrid.SelectedIndex);
                CheckBox ck = (CheckBox)dataGrid.Columns[0].GetCellContent(dgr);
                if (true == ck.IsChecked)
                {
                    ck.IsChecked = false;
                }
                else
                {
                    ck.IsChecked = true;
                }
            }
            catch { }


        }

        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {

            //内容变成全选后，后续填写的声学库将被禁用
            //锁定当前选择行所在的声学库
            try
            {
                // Fills only rows with a blank appId whose prefix matches the selected row; e.g.
                // after entering keys on "ali_1", row "ali_2" with no appId receives them, while
                // "T_1" and any "ali_" row that already has an appId keep their values.
                AuditionPerson ap = dataGrid.SelectedItem as AuditionPerson;
                foreach (AuditionPerson ap1 in _li)
                {
                    //只有空白单元才能赋值
                    if (string.IsNullOrWhiteSpace(ap1.appId) && isSameSoundLibrary(ap, ap1))
                    {
                        ap1.appId = ap.appId;
                        ap1.secretKey = ap.secretKey;
                        ap1.appKey = ap.appKey;
                        ap1.ischecked = ap.ischecked;
                    }
                }
                // The selected index is saved and reapplied around Refresh so the row being edited
                // stays selected.
                int index = dataGrid.SelectedIndex;
                dataGrid.Items.Refresh();
                dataGrid.SelectedIndex = index;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 是否为相同声音库
        /// </summary>
        /// <param name="ap"></param>
        /// <param name="ap1"></param>
        /// <returns></returns>
        private bool isSameSoundLibrary(AuditionPerson ap, AuditionPerson ap1)
        {
            // The prefix runs up to and including the first underscore: "ali_1" gives "ali_";
            // "ifly_offline_3" and "ifly_offline2_1" both give "ifly_"; an id with no underscore
            // gives "" and matches only other ids without one.
            int index = ap.id.IndexOf("_");
            string prefix = ap.id.Substring(0, index + 1);
            index = ap1.id.IndexOf("_");
            string prefix2 = ap1.id.Substring(0, index + 1);
            if (prefix.Equals(prefix2))
            {
                return true;
            }
            return false;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            //由选择转为取消选择„
            //锁定当前选择行所在的声学库
            //重置之前所有行
            try
            {
                AuditionPerson ap = dataGrid.SelectedItem as AuditionPerson;
                foreach (AuditionPerson ap1 in _li)
                {
                    // Matches on appId alone, not on prefix, so any other row holding the same
                    // appId is cleared; the selected row itself keeps its credentials.
                    if (!ap.id.Equals(ap1.id) && ap.appId.Equals(ap1.appId))
                    {
                        ap1.appId = null;
                        ap1.secretKey = null;
                        ap1.appKey = null;
                        ap1.ischecked = false;
                    }
                }
                int index = dataGrid.SelectedIndex;
                dataGrid.Items.Refresh();
                dataGrid.SelectedIndex = index;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 播放试听文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void palyHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                AuditionPerson ap = dataGrid.SelectedItem as AuditionPerson;
                if (ap == null)
                {
                    // With no selection the first row is used, and the message is shown only when
                    // the grid has no rows at all.
                    dataGrid.SelectedIndex = 0;
                    ap = dataGrid.SelectedItem as AuditionPerson;
                }
                if (ap == null)
                {
                    MessageBox.Show("没有音频文件");
                    return;
                }
                // The previous player is stopped and closed before a new one is made, so two clips
                // never play at once.
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer.Close();
                    mediaPlaer = null;
                }
                mediaPlaer = new MediaPlayer();
                // Clips are cached under the relative "audition" folder by entry id; a cached file
                // is played without any download.
                string path = "audition//" + ap.id + ".mp3";
                //不存在则去远程下载
                if (!File.Exists(path))
                {
                    string url = "https://media.dubtool.example/%E8%AF%95%E5%90%AC/" + ap.id + ".mp3";
                    // The download is synchronous on the UI thread, so the window does not respond
                    // until it finishes; a failed download is reported by the catch below.
                    downLoadMediaFile(url, path);
                }
                mediaPlaer.Open(new System.Uri(path, UriKind.RelativeOrAbsolute));
                mediaPlaer.Play();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Writes the response to the given path, overwriting an existing file.
        /// </summary>
        private static void downLoadMediaFile(string url, string name)
        {
            using (WebClient wc = new WebClient())
            {
                wc.DownloadFile(new Uri(url), name);
            }
        }

        private void openHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    // Stops playback and drops the reference; the next play creates a fresh
                    // player.
                    mediaPlaer = null;
                }
            }
            catch { }

        }

        private void textBlock_MouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // The clicked TextBlock's name picks the page to open, and any other name opens
                // the general audition page.
                string name = (sender as TextBlock).Name;
                string url = "https://www.dubtool.example/shiting.html";
                if ("bdTB".Equals(name)) url = "https://ai.baidu.com/tech/speech/tts_online";
                else if ("aliTB".Equals(name)) url = "https://ai.aliyun.com/nls/tts";
                else if ("txTB".Equals(name)) url = "https://cloud.tencent.com/product/tts";
                else if ("xfOnlineTB".Equals(name)) url = "https://www.xfyun.cn/services/online_tts";
                else if ("xfOff1TB".Equals(name)) url = "https://www.xfyun.cn/services/offline_tts";
                else if ("xfOff2TB".Equals(name)) url = "https://www.xfyun.cn/services/offline_tts";
                // Opens the address with the system's default handler; failures are ignored.
                System.Diagnostics.Process.Start(url);
            }
            catch (Exception ex)
            {

            }
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.dubtool.example/helpDub.html?%E9%9F%B3%E5%BA%93%E8%AE%BE%E7%BD%AE%E6%8C%87%E5%8D%97");
            }
            catch (Exception ex)
            {

            }

        }

        private void senceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // Only the newly selected item is used; a change that adds no item ends in the
                // catch and keeps the previous filter.
                ComboBoxItem cbi = e.AddedItems[0] as ComboBoxItem;
                //检索前缀
                String filter = cbi.DataContext as String;
                //使用场景
                String scene = cbi.Content as String;
                AuditionPersonFilter fp = new AuditionPersonFilter(filter, scene);
                // Assigning Filter makes the view re-evaluate every row at once.
                view.Filter = new Predicate<object>(fp.FilterItem);
            }
            catch (Exception ex)
            {

            }
        }
    }

    /// <summary>
    /// Predicate for the collection view: a row passes when its id starts with the prefix and
    /// either its scene equals the chosen scene or the placeholder is chosen. Example: prefix "T_"
    /// with the placeholder passes every "T_" row; with scene B it passes only "T_" rows whose
    /// scene is B.
    /// </summary>
    class AuditionPersonFilter
    {
        String filter;   //过滤插件名称
        String filter2;   //过滤场景
        public AuditionPersonFilter(String filter, string filter2)
        {
            this.filter = filter;
            this.filter2 = filter2;
        }

        internal bool FilterItem(object obj)
        {
            AuditionPerson ap = obj as AuditionPerson;
            // Non-entry objects are always rejected.
            if (ap == null) return false;
            if (ap.id.StartsWith(filter))
            {
                if (ap.scene.Equals(filter2) || "使用场景".Equals(filter2)) return true;
            }
            return false;
        }
    }
}
