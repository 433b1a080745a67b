/*
 * A dialog that loads text templates from a "txt" folder under the current directory. Each file's
 * name minus ".txt" becomes its type, and blank-line-separated blocks become separate entries.
 * Every file except "我的.txt" is AES-decrypted first. The grid shows the list through its default
 * collection view, whose Filter is rebuilt from the chosen radio type and the query text. OK hands
 * the chosen entry back through TemplateContent with DialogResult true.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using elteNia.model;
using elteNia.util;

namespace elteNia.windows
{
    /// <summary>
    /// 文本模板选择窗口
    /// </summary>
    public partial class TextTemplateWindow : Window
    {
        /// <summary>
        /// Set only in Read. A filter handler that runs before then throws on the null view, and
        /// its empty catch swallows the error.
        /// </summary>
        private ListCollectionView view;
        private ObservableCollection<TextTemplate> _li = new ObservableCollection<TextTemplate>();
        /// <summary>
        /// Remembers the radio choice, so a keyword query keeps filtering by the same type.
        /// </summary>
        private string type = "全部";

        public TextTemplateWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 选中的模板内容
        /// </summary>
        public string TemplateContent { get; internal set; }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Read();
        }

        /// <summary>
        /// 读取txt目录下的模板文件
        /// </summary>
        private void Read()
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Environment.CurrentDirectory + "//txt");
                foreach (FileInfo file in dir.GetFiles())
                {
                    StreamReader reader = new StreamReader(file.FullName, Encoding.Default);
                    string text = reader.ReadToEnd();
                    reader.Close();
                    //除了“我的”以外的模板文件都是加密的
                    if (!"我的.txt".Equals(file.Name))
                    {
                        // The whole file is treated as one Base64 ciphertext. A file that fails to
                        // decrypt jumps to the catch, which skips the remaining files and the grid
                        // binding.
                        text = AESUtil.AesDecrypt(text, AESUtil.AESPW);
                    }
                    // For example, "a\r\n\r\nb" yields two templates. A file with bare "\n" line
                    // ends yields one.
                    string[] separator = new string[] { "\r\n\r\n" };
                    foreach (string item in text.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                    {
                        if (!string.IsNullOrWhiteSpace(item))
                        {
                            TextTemplate template = new TextTemplate();
                            template.Content = item.Trim();
                            // For example, "我的.txt" gives the type "我的", which the radio filter
                            // compares with its button text.
                            template.type = file.Name.Replace(".txt", "");
                            _li.Add(template);
                        }
                    }
                }
                dataGrid.ItemsSource = _li;
                this.DataContext = _li;
                // This is the same default view the grid binds to through ItemsSource, so setting
                // its Filter filters the grid.
                view = (ListCollectionView)CollectionViewSource.GetDefaultView(_li);
                view.CurrentChanged += new EventHandler(view_CurrentChanged);
                view_CurrentChanged(this, null);
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex.Message);
            }
        }

        private void view_CurrentChanged(object sender, EventArgs e)
        {
        }

        private void OkBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                TextTemplate selected = (TextTemplate)dataGrid.SelectedItem;
                if (selected == null)
                {
                    // With no selection, the first row is used. If the list is empty, selected
                    // stays null and the resulting exception is shown in a message box while the
                    // dialog stays open.
                    dataGrid.SelectedIndex = 0;
                    selected = (TextTemplate)dataGrid.SelectedItem;
                }
                TemplateContent = selected.Content;
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("出错了" + ex.Message);
            }
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void RadioButton_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                RadioButton radioButton = sender as RadioButton;
                // The button's Content text becomes the filter type, so it must match a file's
                // name or "全部".
                type = radioButton.Content.ToString();
                string keyword = QueryTb.Text;
                TextTemplateByTypeKeywordsFilter filter = new TextTemplateByTypeKeywordsFilter(type, keyword);
                view.Filter = new Predicate<object>(filter.FilterItem);
            }
            catch (Exception)
            {
            }
        }

        private void QueryBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string keyword = QueryTb.Text;
                TextTemplateByTypeKeywordsFilter filter = new TextTemplateByTypeKeywordsFilter(type, keyword);
                view.Filter = new Predicate<object>(filter.FilterItem);
            }
            catch
            {
            }
        }

        private void QueryTb_KeyDown(object sender, KeyEventArgs e)
        {
            // Reruns the query on every key press, so filtering follows typing rather than waiting
            // for Enter. It is wired to KeyUp, when the text box already holds the key just pressed.
            QueryBtn_Click(null, null);
        }
    }
}
