/*
 * Lets the user pick extra voices from a server list, preview them and save the choices in an
 * encrypted local file. On load, the server list is merged with the checked flags read back from
 * moreAuditionSet.data and bound to the grid. The header checkbox handlers push one state to every
 * row, and the OK button writes the whole list back, encrypted with a key derived from the
 * register code. Previews play mp3 files cached in the audition folder, downloading a missing one
 * first, through a MediaPlayer that is replaced on each play.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO; 
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Controls;
using elteNia.model;
using elteNia.api;
using elteNia.util;
using System.Windows.Media.Animation;

namespace elteNia.windows
{
    /// <summary>
    /// MoreAuditionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MoreAuditionWindow : Window
    {
        /// <summary>
        /// Only one preview sounds at a time, because palyHLink_Click and openHLink_Click stop and
        /// drop this player before doing anything else.
        /// </summary>
        private MediaPlayer mediaPlaer;
        /// <summary>
        /// The bound list; OkBtn_Click serializes it as it stands, so each row's ischecked, as set
        /// through the grid, is what gets saved.
        /// </summary>
        private ObservableCollection<AuditionPerson> _li;
        private ListCollectionView view;
        public MoreAuditionWindow()
        {
            InitializeComponent();
           
        }
       


        /// <summary>
        /// Header checkbox: selects every row and copies the header's state into the first-column
        /// checkbox of each row that has a container.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
               dataGrid.SelectAll();
               CheckBox checkbox = (CheckBox)sender;
                for (int i =0; i<this.dataGrid.Items.Count;i++){

                    DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row == null)
                    {
                        // A row scrolled out of view has no container; its item takes the state
                        // and the row shows it once it is drawn.
                        ((AuditionPerson)dataGrid.Items[i]).ischecked = checkbox.IsChecked == true;
                        continue;
                    }
                    // Column 0 must hold a CheckBox; if this cast fails, the empty catch ends the
                    // loop and the later rows keep their old state.
                    CheckBox checkbox_temp = (CheckBox)dataGrid.Columns[0].GetCellContent(row);
                    checkbox_temp.IsChecked = checkbox.IsChecked;
                }
                
            }
            catch { }

        }

        /// <summary>
        /// Mirror of CheckBox_Checked for unchecking: it clears the selection and gives every row
        /// the header's state, which is unchecked here.
        /// </summary>
        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                dataGrid.UnselectAll();
                CheckBox checkbox = (CheckBox)sender;
                for (int i = 0; i < this.dataGrid.Items.Count; i++)
                {

                    DataGridRow row = (DataGridRow)dataGrid.ItemContainerGenerator.ContainerFromIndex(i);
                    if (row == null)
                    {
                        ((AuditionPerson)dataGrid.Items[i]).ischecked = checkbox.IsChecked == true;
                        continue;
                    }
                    CheckBox checkbox_temp = (CheckBox)dataGrid.Columns[0].GetCellContent(row);
                    checkbox_temp.IsChecked = checkbox.IsChecked;
                }

            }
            catch { }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the 标准版 edition, which RegisterWindow stores, is refused; any other stored
                // version may save.
                if ("标准版".Equals(Properties.Settings.Default.Version))
                {
                    System.Windows.MessageBox.Show("标准版不能扩展发音人");
                    return;
                }
                String jsonData = JsonConvert.SerializeObject(_li);
                // The 16-character MD5 of the register code is the AES key; ReadLocalInit derives
                // the same key, so the file reads back only under the code it was saved with.
                String key = EncryptUtil.GetMd5Str_16(Properties.Settings.Default.RegisterCode);
                jsonData = AESUtil.AesEncrypt(jsonData, key);
                string filename = Environment.CurrentDirectory + @"//moreAuditionSet.data";
                // The file is rewritten whole, never appended to.
                if (File.Exists(filename))
                {
                    File.Delete(filename);
                }
                using (StreamWriter fs = new StreamWriter(filename, false, Encoding.Default))
                {
                    fs.Write(jsonData);
                    fs.Flush();
                }
                this.msgTB.Text = "保存成功";
            }
            catch (Exception ex)
            {

                // A failed save replaces any earlier "保存成功" in msgTB.
                Console.WriteLine(ex.Message);
                this.msgTB.Text = "保存失败：" + ex.Message;
            }


        }

        private void palyHLink_Click(object sender, RoutedEventArgs e)
        {
           
            try
            {
                // With nothing selected, the first row is selected and played; an empty grid
                // leaves SelectedItem null and reaches the message below.
                AuditionPerson ap = dataGrid.SelectedItem as AuditionPerson;
                if (ap == null)
                {
                    dataGrid.SelectedIndex = 0;
                    ap = (AuditionPerson)dataGrid.SelectedItem;
                }
                if (ap == null)
                {
                    System.Windows.MessageBox.Show("没有音频文件");
                    return;
                }

                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }

                mediaPlaer = new System.Windows.Media.MediaPlayer();
                // Files are cached by voice id under audition in the working directory, so a
                // preview is downloaded only while its file is missing.
                String local = "audition//" + ap.id + ".mp3";
                if (!File.Exists(local))
                {
                    String oss = "https://media.example/%E8%AF%95%E5%90%AC/" + ap.id + ".mp3";
                    // The download is synchronous, so the file is fully written before it is
                    // opened below.
                    downLoadMediaFile(oss, local);
                }

                mediaPlaer.Open(new System.Uri(local, System.UriKind.RelativeOrAbsolute));
                mediaPlaer.Play();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Blocking download of url to the path in name; any error propagates to the message box in
        /// palyHLink_Click.
        /// </summary>
        private static void downLoadMediaFile(String url, String name)
        {
            System.Net.WebClient web = new System.Net.WebClient();
            web.DownloadFile(new Uri(url), name);
        }

        /// <summary>
        /// Only stops and drops the current preview.
        /// </summary>
        private void openHLink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (mediaPlaer != null)
                {
                    mediaPlaer.Stop();
                    mediaPlaer = null;
                }

            }
            catch { }
        }

        private void dataGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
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
                // Closed so that OkBtn_Click cannot save the unloaded list over the saved flags.
                System.Windows.MessageBox.Show(ex.Message);
                this.Close();
            }
            
        }

        /// <summary>
        /// Server list first, then saved flags: for each server entry, the first saved entry with
        /// the same id supplies ischecked, and entries with no saved match keep the server's value.
        /// Saved entries whose id the server no longer lists are left out of the next save.
        /// </summary>
        private void InitAuditionSet()
        {
            
            String url = "/dubDubber/selectByMachine";
            Dictionary<String, String> param = new Dictionary<String, String>();
            param.Add("machine", "1");
            param.Add("registerCode", Properties.Settings.Default.RegisterCode);
            param.Add("ttype", "more");
         

            List<AuditionPerson> list = JsonConvert.DeserializeObject<List<AuditionPerson>>(ApiUtil.post(url, param));
            // An empty reply parses to null and becomes an empty list, so the grid binds without
            // error; no reply at all throws, and the Loaded handler reports it.
            _li = list == null ? new ObservableCollection<AuditionPerson>() : new ObservableCollection<AuditionPerson>(list);
            List<AuditionPerson> dblist = ReadLocalInit();
            foreach (AuditionPerson ap in _li)
            {
                foreach (AuditionPerson ap1 in dblist) {
                    if (ap1.id.Equals(ap.id)) {
                        ap.ischecked = ap1.ischecked;
                        break;
                    }
                }
               
            }
            dataGrid.ItemsSource = _li;
            this.DataContext = _li;
            view = (ListCollectionView)CollectionViewSource.GetDefaultView(_li);
            // The handler is subscribed and then called once by hand right away; it only logs.
            view.CurrentChanged += new System.EventHandler(view_CurrentChanged);
            view_CurrentChanged(this, null);

          

        }

        private void view_CurrentChanged(object sender, System.EventArgs e)
        {
            System.Console.WriteLine("view_CurrentChanged");
        }

        /// <summary>
        /// Any failure, such as a missing file or a decrypt or parse error, is swallowed and yields
        /// an empty list, so the merge finds no saved flags.
        /// </summary>
        private List<AuditionPerson> ReadLocalInit()
        {
            try
            {
                StreamReader sr = new StreamReader((Environment.CurrentDirectory + @"//moreAuditionSet.data"), System.Text.Encoding.Default);
                string data = sr.ReadToEnd();
                sr.Close();
                String key = EncryptUtil.GetMd5Str_16(Properties.Settings.Default.RegisterCode);
                data = AESUtil.AesDecrypt(data, key);
                return JsonConvert.DeserializeObject<List<AuditionPerson>>(data);
            }
            catch (Exception ex)
            {

            }
            return new List<AuditionPerson>();
        }

       
      
      
    }
}
