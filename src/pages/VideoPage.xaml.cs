/*
 * Edits a list of subtitle rows in a DataGrid, plays a chosen video beside them, and turns the
 * rows into a dubbed audio track that can be exported. The rows live in _li, which the grid shows.
 * The grid handlers, the editor controls (rich text, time pickers, speed and pitch combo boxes,
 * voice combo box) and the timer that shows the row under the video position all share this list.
 * Each edit clears _isTransformed. Button_Click then runs doDubNew off the UI thread: getAllPart
 * builds timed Parts, which are synthesized and mixed into out.wav, and back on the dispatcher
 * out.wav is opened in _mediaPlaer. Play and export are enabled only when that run succeeded, and
 * Button_Click_1 writes out.wav as wav, mp3, srt or mp4. Init, run from Page_Loaded, must fill the
 * combo boxes before the add and insert handlers read their selections.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using NAudio.Lame;
using NAudio.Wave;
using elteNia.business;
using elteNia.model;
using elteNia.util;

namespace elteNia.pages
{
    /// <summary>
    /// VideoPage.xaml 的交互逻辑
    /// </summary>
    public partial class VideoPage : Page
    {
        /// <summary>
        /// The subtitle rows the grid shows. It stays null until the first add, insert or import,
        /// and each row's Index is kept 1-based and in sequence by the insert and delete handlers.
        /// </summary>
        ObservableCollection<Srt> _li;

        /// <summary>
        /// Set by ExportBtn_Click from the save dialog. While it is null, SaveBtn_Click asks for a
        /// path; once set, later saves write to it without asking.
        /// </summary>
        private String outputFileName;

        /// <summary>
        /// Created anew in MyMediaElement_MediaOpened for each opened video, ticks once a second,
        /// and is stopped while the slider is dragged.
        /// </summary>
        DispatcherTimer timer;
        /// <summary>
        /// 是否处理过
        /// </summary>
        private Boolean _isTransformed = false;

        /// <summary>
        /// Plays the generated out.wav. It is null before the first dub and during a dub, and the
        /// play, pause, stop and seek code mirrors MyMediaElement onto it only when it is set.
        /// </summary>
        private MediaPlayer _mediaPlaer;

        /// <summary>
        /// Path of the last chosen video; the mp4 export copies it to bin\temp.mp4.
        /// </summary>
        string _videoPath;

        // 构造函数
        public VideoPage()
        {
            // Builds the XAML controls; the combo box items are filled later by Init when the page
            // loads.
            InitializeComponent();
        }
        /// <summary>
        /// Appends a 3-second row that starts where the last row ends. Example: last EndTime
        /// "00:00:07,500" gives 00:00:07,500 to 00:00:10,500 and Index Count+1. Any exception, such
        /// as no voice selected, is swallowed and no row is added.
        /// </summary>
        private void AddRowBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Srt srt = new Srt();
                // A null or empty list is replaced by a new collection, and this first row gets 50
                // for Speed and Pitch instead of the combo box values.
                if (_li == null || _li.Count==0)
                {
                    _li = new ObservableCollection<Srt>();
                    srt.Index = _li.Count + 1;
                    srt.StartTime = "00:00:00,000";
                    srt.EndTime = "00:00:03,000";
                    String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                    // The DataContext is an AuditionPerson for account voices and a string id for
                    // built-in voices; getAllPart tells the two apart when it resolves the voice.
                    Object fyrId = ((ComboBoxItem)FyrComboBox.SelectedItem).DataContext;
                    srt.Fyr = fyr;
                    srt.FyrId = fyrId;

                    srt.Speed = 50;
                    srt.Pitch = 50;
                }
                else
                {
                    Srt lastSrt =  _li.Last();
                    srt.Index = _li.Count + 1;
                    TimeSpan time = TimeSpan.Zero;
                    // If the last EndTime does not parse, time stays zero and the new row starts
                    // at 00:00:00,000.
                    TimeSpan.TryParseExact(lastSrt.EndTime, @"hh\:mm\:ss\,fff", null, out time);
                    srt.StartTime = time.ToString(@"hh\:mm\:ss\,fff");
                    srt.EndTime = time.Add(TimeSpan.FromSeconds(3)).ToString(@"hh\:mm\:ss\,fff");
                    String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                    Object fyrId = ((ComboBoxItem)FyrComboBox.SelectedItem).DataContext;
                    srt.Fyr = fyr;
                    srt.FyrId = fyrId;

                    // The combo boxes hold 0 to 100 (see Init), so their content always parses as
                    // an integer.
                    srt.Speed = Int32.Parse(((ComboBoxItem)yusuComBox.SelectedItem).Content.ToString());
                    srt.Pitch = Int32.Parse(((ComboBoxItem)yudiaoComBox.SelectedItem).Content.ToString());
                }



                _li.Add(srt);
                // Reassigned because _li may be a new collection created above.
                dataGrid.ItemsSource = _li;

                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Inserts a fixed 0 to 3 second row at the selected position, or at the top when nothing
        /// is selected, and shifts the Index of the rows after it. Example: rows 1,2,3 with the
        /// second selected (position 1): the new row gets Index 2 and goes to position 1, and the
        /// old rows 2 and 3 become 3 and 4.
        /// </summary>
        private void InsertRowBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectedIndex = 0;
                if (_li == null)
                {
                    _li = new ObservableCollection<Srt>();
                    Srt srtNew = new Srt();
                    srtNew.Index = _li.Count + 1;
                    srtNew.StartTime = "00:00:00,000";
                    srtNew.EndTime = "00:00:03,000";
                    String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                    // Here FyrId holds the string form of the DataContext, not the object itself
                    // as in AddRowBtn_Click. getAllPart's AuditionPerson cast then yields null,
                    // and the string is used as the voice name.
                    String fyrId = ((ComboBoxItem)FyrComboBox.SelectedItem).DataContext.ToString();
                    srtNew.Fyr = fyr;
                    srtNew.FyrId = fyrId;

                    srtNew.Speed = Int32.Parse(((ComboBoxItem)yusuComBox.SelectedItem).Content.ToString());
                    srtNew.Pitch = Int32.Parse(((ComboBoxItem)yudiaoComBox.SelectedItem).Content.ToString());

                    _li.Add(srtNew);
                }
                else
                {
                   selectedIndex = dataGrid.SelectedIndex;
                    // SelectedIndex is -1 with no selection, so the row goes to position 0.
                    if (selectedIndex < 0) selectedIndex = 0;
                    Srt srtNew = new Srt();
                    srtNew.Index = selectedIndex + 1;

                    srtNew.StartTime = "00:00:00,000";
                    srtNew.EndTime = "00:00:03,000";
                    String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                    String fyrId = ((ComboBoxItem)FyrComboBox.SelectedItem).DataContext.ToString();
                    srtNew.Fyr = fyr;
                    srtNew.FyrId = fyrId;
                    srtNew.Speed = Int32.Parse(((ComboBoxItem)yusuComBox.SelectedItem).Content.ToString());
                    srtNew.Pitch = Int32.Parse(((ComboBoxItem)yudiaoComBox.SelectedItem).Content.ToString());
                    _li.Insert(selectedIndex, srtNew);
                    // Only rows after the inserted one are shifted; rows before it keep their
                    // numbers.
                    for (int i = selectedIndex + 1; i < _li.Count; i++)
                    {
                        _li[i].Index = _li[i].Index + 1;
                    }
                }

                // Clearing ItemsSource before setting it again makes the grid rebuild every row,
                // so the changed Index values show.
                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource = _li;
                // Selecting the new row through dataGrid_SelectionChanged loads it into the
                // editors.
                dataGrid.SelectedIndex = selectedIndex;
                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Removes the selected row and lowers the Index of every row after it. Example: rows 1 to
        /// 4, delete row 2 at position 1; the old rows 3 and 4 move to positions 1 and 2 with Index
        /// 2 and 3. With no selection it only shows a message.
        /// </summary>
        private void DeleteRowBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Srt selected = dataGrid.SelectedItem as Srt;
                if (selected == null)
                {
                    MessageBox.Show("请先选择要删除的列");
                    return;
                }

                int selectedIndex = 0;
                // Finds the row's position with Equals, removes it and keeps the position for
                // renumbering.
                for (int i = 0; i < _li.Count; i++)
                {
                    if (_li.ElementAt(i).Equals(selected))
                    {
                        _li.Remove(selected);
                        selectedIndex = i;
                        break;
                    }
                }

                // After removal, the rows from selectedIndex on are exactly those that followed
                // the deleted row.
                for (int i = selectedIndex; i < _li.Count; i++)
                {
                    _li.ElementAt(i).Index -= 1;
                }

                dataGrid.ItemsSource = null;
                dataGrid.ItemsSource =_li;
                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception)
            {

            }
            
        }
        private void ClearBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clear keeps the same collection, so the binding stays; outputFileName is left as
                // it was.
                if (_li == null) return;
                _li.Clear();
                dataGrid.ItemsSource = _li;

                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception)
            {

            }
        }
        /// <summary>
        /// Reads a .srt or .txt file through SrtUtil and replaces all rows with its contents,
        /// resetting each row's Speed and Pitch to 50. The extension test ignores case, and errors
        /// are shown in a message box.
        /// </summary>
        private void ImportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String[] paths = CommonTools.chooseFile("所有支持的文件(*.srt;*.txt)|*.srt;*.txt|srt字幕文件(*.srt)|*.srt|记事本文件(*.txt)|*.txt;", false);
                if (paths == null || paths.Count() < 1)
                {
                    return;
                }

                List<Srt> _li2=null;

                if (paths[0].EndsWith(".srt", StringComparison.CurrentCultureIgnoreCase))
                {
                    _li2 = SrtUtil.ReadSrtFile(paths[0]);
                }
                else if (paths[0].EndsWith(".txt", StringComparison.CurrentCultureIgnoreCase))
                {
                    _li2= SrtUtil.ReadTxtFile(paths[0]);
                }



               // An existing collection is cleared and refilled rather than replaced, so the grid
               // keeps the same object.
               if(_li==null)
                   _li = new ObservableCollection<Srt>();
               else
                   _li.Clear();

                foreach (Srt srt in _li2)
	            {
                    srt.Speed = 50;
                    srt.Pitch = 50;
			        _li.Add(srt);
	            }
                
                dataGrid.ItemsSource = _li;
                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Asks for a save path, writes the rows as srt, and keeps the path in outputFileName for
        /// SaveBtn_Click.
        /// </summary>
        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The current directory is saved and restored around the dialog because out.wav
                // and the bin temp files are found relative to Environment.CurrentDirectory.
                String oldPath = Environment.CurrentDirectory;

                outputFileName = FileDialogUtil.SelectSaveFile("", "srt文件|*.srt");

                Environment.CurrentDirectory = oldPath;

                // A cancelled dialog ends here without writing a file.
                if (string.IsNullOrEmpty(outputFileName))
                {
                    return;
                }

                SrtUtil.WriteSrtFile(_li, outputFileName);

                MessageBox.Show("导出成功");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// The first save goes through ExportBtn_Click to pick a path; later saves overwrite that
        /// same file.
        /// </summary>
        private void SaveBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (outputFileName == null)
                {
                    ExportBtn_Click(sender, e);
                }
                else
                {
                    SrtUtil.WriteSrtFile(_li, outputFileName);
                    MessageBox.Show("保存成功");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }
        /// <summary>
        /// Accepts only .mp4. Setting Source opens the media, which raises MediaOpened and sets up
        /// the slider and timer, and the path is kept for export.
        /// </summary>
        private void AddVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            String[] paths = CommonTools.chooseFile("video files|*.mp4", false);
            if (paths == null || paths.Count() < 1)
            {
                return;
            }

            MyMediaElement.Source = new Uri(paths[0]);

            _videoPath = paths[0];
        }

        /// <summary>
        /// Loads the newly selected row into the editors and seeks the video and the dubbed track
        /// to the row's start.
        /// </summary>
        private void dataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // When the selection is cleared, AddedItems is empty, the [0] access throws, and
                // the editors keep their old values.
                Srt newSrt = e.AddedItems[0] as Srt;

                Run run = new Run(newSrt.Content);
                Paragraph p = new Paragraph();
                p.Inlines.Add(run);

                // Detached so that filling the box does not run MyRichText_TextChanged, which
                // would write the text back and clear _isTransformed.
                MyRichText.TextChanged -= MyRichText_TextChanged;
                MyRichText.Document.Blocks.Clear();
                MyRichText.Document.Blocks.Add(p);
                MyRichText.TextChanged += MyRichText_TextChanged;

                TimeSpan start = TimeSpan.Zero;
                TimeSpan end = TimeSpan.Zero;

                TimeSpan.TryParseExact(newSrt.StartTime, @"hh\:mm\:ss\,fff", null, out start);
                TimeSpan.TryParseExact(newSrt.EndTime, @"hh\:mm\:ss\,fff", null, out end);

                // The time and combo box handlers are detached while their values are set in code,
                // so they do not write the same values back into the row.
                StartTimePicker.ValueChanged -= ValueChanged;
                StartTimePicker2.ValueChanged -= ValueChanged;
                EndTimePicker.ValueChanged -= ValueChanged;
                EndTimePicker2.ValueChanged -= ValueChanged;
                yusuComBox.SelectionChanged -= yusuComBox_SelectionChanged;
                yudiaoComBox.SelectionChanged -= yudiaoComBox_SelectionChanged;

                StartTimePicker.Value = start;
                EndTimePicker.Value = end;
                // Substring(9) skips "hh:mm:ss," and leaves the milliseconds. Example:
                // "00:01:02,500" gives 500.
                StartTimePicker2.Value = Int32.Parse(newSrt.StartTime.Substring(9));
                EndTimePicker2.Value = Int32.Parse(newSrt.EndTime.Substring(9));

                // SelectedIndex equals the value because Init adds the items 0 to 100 in order.
                yusuComBox.SelectedIndex = newSrt.Speed;
                yudiaoComBox.SelectedIndex = newSrt.Pitch;

                StartTimePicker.ValueChanged += ValueChanged;
                StartTimePicker2.ValueChanged += ValueChanged;
                EndTimePicker.ValueChanged += ValueChanged;
                EndTimePicker2.ValueChanged += ValueChanged;
                yusuComBox.SelectionChanged += yusuComBox_SelectionChanged;
                yudiaoComBox.SelectionChanged += yudiaoComBox_SelectionChanged;

                //播放
                TimeTextBlock.Text = newSrt.StartTime + "/" + newSrt.EndTime;
                SrtTextBlock.Text = newSrt.Content;
                // The dubbed track exists only after a finished dub, so it is moved only when set.
                if (_mediaPlaer != null)
                {
                    _mediaPlaer.Position = start;
                }
                MyMediaElement.Position = start;
                // The slider works in seconds; its Maximum is set in MyMediaElement_MediaOpened.
                MySlider.Value = start.TotalSeconds;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Copies the edited text into the selected row and its grid cell, trimmed and cut to the
        /// first 80 characters, with a message when it is cut. Example: 95 characters keep the
        /// first 80. With no row selected the cell or index access throws and the edit is dropped.
        /// </summary>
        private void MyRichText_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Any earlier message is cleared first, so the warning stays only while the text
                // is too long.
                showMsg("");

                TextRange textRange = new TextRange(MyRichText.Document.ContentStart, MyRichText.Document.ContentEnd);

                String str = textRange.Text.Trim();
                String subStr = str;
                if (str.Length > 80)
                {
                    subStr = str.Substring(0, 80);
                    showMsg("每行长度不超过40字");
                }

                SrtTextBlock.Text = subStr;

                int index = dataGrid.SelectedIndex;

                (dataGrid.Columns[6].GetCellContent(dataGrid.SelectedItem) as TextBlock).Text = subStr;
                // The grid's rows are _li in order, so the grid's SelectedIndex addresses the same
                // row in the list.
                _li.ElementAt(index).Content = subStr;

                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception)
            {
           
            }
        }

       /// <summary>
       /// Toggles on the button text: play starts the video and the dubbed track together, so both
       /// run from the same position, and the text and icon switch to the other state.
       /// </summary>
       private void PalyVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                String btnText = playTB.Text;
                if ("播放".Equals(btnText))
                {
                    MyMediaElement.Play();
                    if (_mediaPlaer != null)
                    {
                        _mediaPlaer.Play();
                    }
                    playTB.Text = "暂停";
                    PlayVideoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/Pause.png"));
                }
                else
                {
                    if (_mediaPlaer != null)
                    {
                        _mediaPlaer.Pause();
                    }
                    MyMediaElement.Pause();
                    playTB.Text = "播放";
                    PlayVideoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/start.png"));
                }
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Stops both the video and the dubbed track and resets the button; errors only go to the
        /// console.
        /// </summary>
        private void StopVideoBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (_mediaPlaer != null)
                {
                    _mediaPlaer.Stop();
                }
                MyMediaElement.Stop();
                playTB.Text = "播放";
                PlayVideoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/start.png"));
            }
            catch (Exception err)
            {
                Console.WriteLine(err.Message);
            }
        }
        /// <summary>
        /// Resets the button to the play state when the video ends; the dubbed track is not stopped
        /// here.
        /// </summary>
        private void MyMediaElement_MediaEnded(object sender, RoutedEventArgs e)
        {
            try
            {
                MyMediaElement.Stop();
                playTB.Text = "播放";
                PlayVideoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/start.png"));
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Play followed at once by Pause leaves the element paused, not playing.
        /// </summary>
        private void MyMediaElement_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                MyMediaElement.Play();
                MyMediaElement.Pause();
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// Once the video's length is known, shows 00:00:00,000/total, sets the slider range in
        /// seconds and starts the position timer. Media without a TimeSpan duration skips all of
        /// this.
        /// </summary>
        private void MyMediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                if (MyMediaElement.NaturalDuration.HasTimeSpan)
                {
                    TimeSpan ts = MyMediaElement.NaturalDuration.TimeSpan;
                    // Example: 125.5 seconds is shown as "00:02:05,500".
                    string totaltime = ts.ToString(@"hh\:mm\:ss\,fff");
                    TimeTextBlock.Text = "00:00:00,000/" + totaltime;
                    MySlider.Maximum = MyMediaElement.NaturalDuration.TimeSpan.TotalSeconds;
                    // The timer of a video opened before is stopped, so only one ticks.
                    if (timer != null)
                    {
                        timer.Stop();
                    }
                    timer = new DispatcherTimer();
                    timer.Interval = TimeSpan.FromSeconds(1);
                    timer.Tick += new EventHandler(timer_tick);
                    timer.Start();
                }
            }
            catch (Exception)
            {
                
            }
            
        }

        /// <summary>
        /// Every second, moves the slider, shows current/total time and shows the first row whose
        /// span covers the position. Example: at "00:00:04,000", the row 00:00:03,000 to
        /// 00:00:06,000 matches; the start is exclusive and the end inclusive.
        /// </summary>
        private void timer_tick(object sender, EventArgs e)
        {
            try
            {
                MySlider.Value = MyMediaElement.Position.TotalSeconds;
                TimeSpan totalTs = MyMediaElement.NaturalDuration.TimeSpan;
                string totaltime = totalTs.ToString(@"hh\:mm\:ss\,fff");
                string currtime = MyMediaElement.Position.ToString(@"hh\:mm\:ss\,fff");
                TimeTextBlock.Text = currtime + "/" + totaltime;

                SrtTextBlock.Text = "";

                foreach (Srt srt in _li)
                {
                    // These are plain string comparisons. They order like times because both sides
                    // use the zero-padded fixed-width hh:mm:ss,fff form.
                    if (srt.StartTime.CompareTo(currtime) < 0 && srt.EndTime.CompareTo(currtime) >= 0)
                    {
                        SrtTextBlock.Text = srt.Content;
                        break;
                    }
                }
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Stops the timer so its ticks do not pull the slider back during the drag; before any
        /// video is opened the timer is null and the error is swallowed.
        /// </summary>
        private void MySlider_DragStarted(object sender, System.Windows.Controls.Primitives.DragStartedEventArgs e)
        {
            try
            {
                timer.Stop();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Seeks the video to where the slider was dropped, updates the time text and restarts the
        /// timer; the dubbed track is not moved.
        /// </summary>
        private void MySlider_DragCompleted(object sender, System.Windows.Controls.Primitives.DragCompletedEventArgs e)
        {
            try
            {
                MyMediaElement.Position = TimeSpan.FromSeconds(MySlider.Value);
                TimeSpan totalTs = MyMediaElement.NaturalDuration.TimeSpan;
                string totaltime = totalTs.ToString(@"hh\:mm\:ss\,fff");
                string currtime = MyMediaElement.Position.ToString(@"hh\:mm\:ss\,fff");
                TimeTextBlock.Text = currtime + "/" + totaltime;
                timer.Start();
            }
            catch (Exception)
            {
                
            }
        }

       

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Fills the voice, speed and pitch combo boxes that the row handlers read.
            Init();
        }

        /// <summary>
        /// Builds the voice list in order. First come checked account entries from
        /// ReadLocalInit(null, 0) with non-blank appId and secretKey, whose DataContext is the
        /// AuditionPerson. Then a separator, then built-in voices from App.fyr, whose DataContext
        /// is the id string. Last come checked entries from the second ReadLocalInit call, whose
        /// DataContext is p.id. Speed and pitch each get items 0 to 100 and default to 50.
        /// </summary>
        private void Init()
        {
            try
            {
                List<ComboBoxItem> fyrLi = new List<ComboBoxItem>();

                Boolean hasNewList = false;

                List<AuditionPerson> ps = App.ReadLocalInit(null, 0);

                foreach (AuditionPerson p in ps)
                {
                    if (p.ischecked && p.appId != null && p.appId.Trim() != "" && p.secretKey != null && p.secretKey.Trim() != "")
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = p.name;
                        item.DataContext = p;
                        fyrLi.Add(item);
                        hasNewList = true;
                    }
                }

                // hasNewList is set only when an account entry was added, so the separator appears
                // only after such entries. It is itself a selectable item with a string
                // DataContext.
                if (ps.Count > 0 && hasNewList)
                {
                    ComboBoxItem itemusername = new ComboBoxItem();
                    itemusername.Content = "------------";
                    itemusername.DataContext = "test";
                    fyrLi.Add(itemusername);
                }

                // App.fyr is a two-column array, so Length/2 is its row count. Example: a 60 by 2
                // array has Length 120, giving 60 voices.
                int maxNum = App.fyr.Length/2;

                // For any Version other than "高级版", only the first 35 built-in voices are listed.
                if (!"高级版".Equals(Properties.Settings.Default.Version))
                {
                    maxNum = 35;
                }


                for (int i = 0; i < maxNum; i++)
                {
                    ComboBoxItem item = new ComboBoxItem();

                    item.Content = App.fyr[i, 1];
                    item.DataContext = App.fyr[i, 0];

                    fyrLi.Add(item);
                }



                List<AuditionPerson> ps2 = App.ReadLocalInit(Properties.Settings.Default.RegisterCode, 1);

                foreach (AuditionPerson p in ps2)
                {
                    if (p.ischecked)
                    {
                        ComboBoxItem item = new ComboBoxItem();
                        item.Content = p.name;
                        item.DataContext = p.id;
                        fyrLi.Add(item);
                    }
                }
                // Selecting index 0 raises FyrComboBox_SelectionChanged; with no grid row
                // selected, its row update throws and is swallowed.
                FyrComboBox.ItemsSource = fyrLi;
                if (fyrLi.Count > 0) { FyrComboBox.SelectedIndex = 0; }

                FyrComboBox.ItemsSource = fyrLi;
                if (fyrLi.Count > 0) { FyrComboBox.SelectedIndex = 0; }

                List<ComboBoxItem> yudiaoLi = new List<ComboBoxItem>();
                List<ComboBoxItem> yusuLi = new List<ComboBoxItem>();
                // 101 items, 0 to 100, so an item's index equals its value, which
                // dataGrid_SelectionChanged and FyrCheckBox_Checked rely on.
                for (int i = 0; i < 101; i++)
                {
                    ComboBoxItem item = new ComboBoxItem();
                    item.Content = i;
                    item.DataContext = i;
                    yudiaoLi.Add(item);

                    ComboBoxItem item2 = new ComboBoxItem();
                    item2.Content = i;
                    item2.DataContext = i;
                    yusuLi.Add(item2);
                }

                yusuComBox.ItemsSource = yusuLi;
                yudiaoComBox.ItemsSource = yudiaoLi;


                // 50 matches the Speed and Pitch that new and imported rows get.
                yusuComBox.SelectedIndex = 50;
                yudiaoComBox.SelectedIndex = 50;
            }
            catch (Exception)
            {
                
            }
            
        }
        /// <summary>
        /// 时间改变事件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ValueChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // Joins each picker's time text and millisecond value with a comma and writes the
            // result to the grid cells and the selected row. Example: "00:01:02" and "500" give
            // "00:01:02,500". Other code parses this with hh\:mm\:ss\,fff and treats any text that
            // does not match as zero.
            try
            {
                String startDateTimeStr = StartTimePicker.Text + ',' + StartTimePicker2.Text;
                String endDateTimeStr = EndTimePicker.Text + ',' + EndTimePicker2.Text;

                (dataGrid.Columns[1].GetCellContent(dataGrid.SelectedItem) as TextBlock).Text = startDateTimeStr;
                (dataGrid.Columns[2].GetCellContent(dataGrid.SelectedItem) as TextBlock).Text = endDateTimeStr;

                int index = dataGrid.SelectedIndex;

                _li.ElementAt(index).StartTime = startDateTimeStr;
                _li.ElementAt(index).EndTime = endDateTimeStr;

                //设置为未处理状态
                _isTransformed = false;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Applies the chosen voice to the selected row and its grid cell.
        /// </summary>
        private void FyrComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            try
            {
                // AddedItems[0] throws when the selection is cleared, and the error is swallowed.
                ComboBoxItem item = e.AddedItems[0] as ComboBoxItem;
                int index = FyrComboBox.Items.IndexOf(item);

                // With Version "标准版", items past the 35th are refused for the row, but the combo
                // box keeps the new selection; Button_Click checks the same limit again.
                if (index > 34 && "标准版".Equals(Properties.Settings.Default.Version))
                {
                    MessageBox.Show("标准版只能选择前35位发音人");
                    return;
                }

                String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                Object fyrId = ((ComboBoxItem)FyrComboBox.SelectedItem).DataContext;

                (dataGrid.Columns[3].GetCellContent(dataGrid.SelectedItem) as TextBlock).Text = fyr;

                // index now addresses the grid row, no longer the combo box item.
                index = dataGrid.SelectedIndex;

                _li.ElementAt(index).Fyr = fyr;
                _li.ElementAt(index).FyrId = fyrId;
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// 批量设置发音人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FyrCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Gives only the rows with a blank voice the current voice, speed and pitch; rows that
            // already have a voice are untouched. The grid selection is saved and set back around
            // the Refresh.
            try
            {
                String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                Object fyrId = ((ComboBoxItem)FyrComboBox.SelectedItem).DataContext;

                // These indexes are used as values because the items run 0 to 100 in order.
                int yusu = yusuComBox.SelectedIndex;
                int yudiao = yudiaoComBox.SelectedIndex;
                foreach (Srt s in _li)
                {
                    if (String.IsNullOrWhiteSpace(s.Fyr))
                    {
                        s.Fyr = fyr;
                        s.FyrId = fyrId;
                        s.Speed = yusu;
                        s.Pitch = yudiao;
                    }
                }

                int index = dataGrid.SelectedIndex;
                dataGrid.Items.Refresh();
                dataGrid.SelectedIndex = index;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// 清除设置的发音人
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void FyrCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Clears the voice and resets Speed and Pitch to 50 on every row whose voice name
            // equals the current selection, including rows that were set to it by hand.
            try
            {
                String fyr = ((ComboBoxItem)FyrComboBox.SelectedItem).Content.ToString();
                foreach (Srt s in _li)
                {
                    if (fyr.Equals(s.Fyr))
                    {
                        s.Fyr = null;
                        s.FyrId = null;
                        s.Speed = 50;
                        s.Pitch = 50;
                    }
                }

                int index = dataGrid.SelectedIndex;
                dataGrid.Items.Refresh();
                dataGrid.SelectedIndex = index;
            }
            catch (Exception)
            {
                
            }
        }
        /// <summary>
        /// 试听文本到语音功能
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Checks limits in order: more than 500 rows, more than 3 rows when unregistered, a
            // voice past the 35th on "标准版", more than 10 tries when unregistered, and for
            // registered users a Verification reply containing "success". Any failure stops with a
            // message before anything is disabled.
            try
            {
                if(_li.Count>500)
                {
                    MessageBox.Show("内容过长,最多500行");
                    return;
                }


                if (!Properties.Settings.Default.isRegistered && _li.Count > 3)
                {
                    MessageBox.Show("未注册用户转换行数不能超过3");
                    return;
                }
                if ("标准版".Equals(Properties.Settings.Default.Version) && FyrComboBox.SelectedIndex > 34)
                {
                    MessageBox.Show("标准版只能选择前35位发音人");
                    return;
                }

                
                if (!Properties.Settings.Default.isRegistered && Properties.Settings.Default.TryNum > 10)
                {
                    MessageBox.Show("试用次数超过限制，最多10次");
                    return;
                }

                if (Properties.Settings.Default.isRegistered)
                {
                    if (OperateHttpWeb.Verification().IndexOf("success") == -1)
                    {
                        MessageBox.Show("您已经退出登录，请重新注册");
                        return;
                    }
                }

                // Play and export stay off while out.wav is being rebuilt.
                PalyVideoBtn.IsEnabled = false;
                StopVideoBtn.IsEnabled = false;
                PlayBtn.IsEnabled = false;
                ExportMediaBtn.IsEnabled = false;
                
                MyMediaElement.Stop();
                playTB.Text = "播放";
                PlayVideoImage.Source = new BitmapImage(new Uri("pack://application:,,,/Skin/start.png"));



                // The previous player is stopped, closed and dropped, so a fresh one opens the new
                // out.wav.
                if (_mediaPlaer != null)
                {
                    _mediaPlaer.Stop();
                    _mediaPlaer.Close();
                    _mediaPlaer = null;
                }



                // Runs on a worker thread through the delegate's BeginInvoke; doDubNew reports
                // progress only through showMsg, which posts to the dispatcher.
                Action action = delegate()
                {
                    // Play and export are offered only when this run made a new out.wav.
                    _isTransformed = doDubNew();

                    // The UI updates run back on the dispatcher thread. out.wav is opened whether
                    // or not the run succeeded, and TryNum goes up for every run that reaches this
                    // point.
                    Dispatcher.BeginInvoke(
                        new Action(
                        delegate()
                        {
                            _mediaPlaer = new MediaPlayer();
                            // The path depends on the current directory, which is why the save
                            // dialogs restore it.
                            _mediaPlaer.Open(new Uri(Environment.CurrentDirectory + "\\out.wav"));
                            _mediaPlaer.Pause();

                            PlayBtn.IsEnabled = _isTransformed;
                            ExportMediaBtn.IsEnabled = _isTransformed;
                            PalyVideoBtn.IsEnabled = true;
                            StopVideoBtn.IsEnabled = true;

                            // Saved at once, so the limit of 10 tries holds across restarts.
                            Properties.Settings.Default.TryNum = Properties.Settings.Default.TryNum + 1;
                            Properties.Settings.Default.Save();


                        }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);

                };
                action.BeginInvoke(null, null); 

            }
            catch (Exception)
            {
                
            }

           
        }

        /// <summary>
        /// Sets run defaults (pitch and speed 50, 16000 sample rate, gb2312, voice my_xiaoyan,
        /// volume 100) and attaches the per-row Parts from getAllPart. It then synthesizes them,
        /// mixes them with no background, and copies out.wav to a uniquely named file under temp.
        /// Returns true only if every step finishes; any exception goes to the message label and
        /// gives false.
        /// </summary>
        private bool doDubNew()
        {
            try
            {
                KDXFText2SoundParamter kdxfText2SoundParamter = new KDXFText2SoundParamter();
                kdxfText2SoundParamter.Pitch = 50;
                kdxfText2SoundParamter.Rdn = 2;
                kdxfText2SoundParamter.Speed = 50;
                kdxfText2SoundParamter.Sample_rate = 16000;
                kdxfText2SoundParamter.Text_encoding = "gb2312";
                kdxfText2SoundParamter.Voice_name = "my_xiaoyan";
                kdxfText2SoundParamter.ServerKeyAndSecret = null;
                kdxfText2SoundParamter.Volume = 100;
                kdxfText2SoundParamter.Ptext = "";
                String soundPath = "tts_sample.wav";

                Text2Sound text2Sound = new Text2Sound();
                kdxfText2SoundParamter.setAllPart(getAllPart());

                showMsg("开始配音...");
                text2Sound.DoText2Sound(kdxfText2SoundParamter);

                showMsg("正在配音...");

                MixProperties sound = new MixProperties();
                sound.FileName = soundPath;
                sound.Volume = 100;
                MixProperties bgSound = new MixProperties();
                bgSound.FileName = null;
                bgSound.Volume = 0;
                bgSound.Volume2 = 0;

               MixSoundAndBackground mixSAndB =  new MixSoundAndBackground(sound, bgSound);

               // Windows major version 6 or above (Vista onward) uses doMix; older systems use
               // doMix4XP.
               if (Environment.OSVersion.Version.Major >= 6)
               {
                   mixSAndB.doMix(kdxfText2SoundParamter.getAllPart(), true, false);
               }
               else
               {
                   mixSAndB.doMix4XP(kdxfText2SoundParamter.getAllPart(), true, false);
               }
                
              

               // Format "N" gives 32 hex digits without dashes, so each run's copy has its own
               // name. The copy throws if the temp folder does not exist, and the run then counts
               // as failed.
               String newfile = "temp\\out" + Guid.NewGuid().ToString("N") + ".wav";
               File.Copy("out.wav", newfile);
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
        /// Walks the rows in order, adding a silent Part for each gap and a speech Part for each
        /// row's span. Example: rows 2 to 5 s and 6 to 8 s give silence 2 s, speech 3 s, silence 1
        /// s, speech 2 s. Overlapping rows give no gap, a row with end at or before start gives no
        /// speech, and times that do not parse count as zero.
        /// </summary>
        private List<Part> getAllPart()
        {
            List<Part> allLi = new List<Part>();
            TimeSpan preTime = TimeSpan.Zero;
            for (int i = 0; i < _li.Count; i++)
            {
                Srt srt = _li[i];

                TimeSpan start = TimeSpan.Zero;
                TimeSpan end = TimeSpan.Zero;

                TimeSpan.TryParseExact(srt.StartTime, @"hh\:mm\:ss\,fff", null, out start);
                TimeSpan.TryParseExact(srt.EndTime, @"hh\:mm\:ss\,fff", null, out end);

                if (start.CompareTo(preTime) > 0)
                {
                    Part p = new Part();
                    p.Text = null;
                    p.Time = start.Subtract(preTime);
                    p.FileName = null;

                    allLi.Add(p);
                }


                if (end.CompareTo(start) > 0)
                {
                    Part p = new Part();
                    p.Text = srt.Content;
                    p.Time = end.Subtract(start);
                    p.FileName = null;

                    KDXFText2SoundParamter param = new KDXFText2SoundParamter();
                    try
                    {
                        // When FyrId is not an AuditionPerson, the cast gives null and the member
                        // access throws. The catch then uses FyrId's string form, a built-in voice
                        // id, as the voice name, with no key set; a line without a voice gets
                        // my_xiaoyan, the run's default voice in doDubNew.
                        AuditionPerson auditionPerson = srt.FyrId as AuditionPerson;
                        param.Voice_name = auditionPerson.id;
                        ServerKeyAndSecret s = new ServerKeyAndSecret();
                        s.voiceName = auditionPerson.id;
                        s.appId = auditionPerson.appId;
                        s.appKey = auditionPerson.appKey;
                        s.secretKey = auditionPerson.secretKey;
                        param.ServerKeyAndSecret = s;
                        
                    }
                    catch
                    {
                        param.Voice_name = (srt.FyrId ?? "my_xiaoyan").ToString();
                    }


                    // Each row's own Speed and Pitch override the run defaults set in doDubNew.
                    param.Speed = srt.Speed;
                    param.Pitch = srt.Pitch;

                    param.Volume = 100;

                    p.param = param;

                    allLi.Add(p);
                }

                // preTime moves to this row's end even when no Part was added, so the next gap is
                // measured from it.
                preTime = end;
            }
            return allLi;
        }

        private void generateAudio()
        {
            try
            {
                // Builds Parts from the per-row audio that doDubOne made, then mixes them.
                List<Part> allLi =  prapareGenerateAudio();

                doGenerateAudio(allLi);
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
            }
        }
        /// <summary>
        /// 配音准备
        /// </summary>
        private List<Part> prapareGenerateAudio()
        {
            // Like getAllPart, but a row's speech comes from its Parts, sized by the real length
            // of their audio files.
            try
            {
                List<Part> allLi = new List<Part>();
                Srt preSrt = new Srt();
                // "00:00:00" does not match hh:mm:ss,fff, so preEnd parses as zero for the first
                // row, the same as a start at time zero.
                preSrt.StartTime = "00:00:00";
                preSrt.EndTime = "00:00:00";

                foreach (Srt srt in _li)
                {
                    TimeSpan start = TimeSpan.Zero;
                    TimeSpan preEnd = TimeSpan.Zero;
                    TimeSpan.TryParseExact(srt.StartTime, @"hh\:mm\:ss\,fff", null, out start);
                    TimeSpan.TryParseExact(preSrt.EndTime, @"hh\:mm\:ss\,fff", null, out preEnd);

                    preSrt = srt;

                    //补空白数值
                    if (start.CompareTo(preEnd) > 0)
                    {
                        Part p = new Part();
                        p.Text = null;
                        p.Time = start.Subtract(preEnd);
                        p.FileName = null;

                        allLi.Add(p);

                    }
                    //把字幕中的内容转换成part
                    allLi.AddRange(getContentParts(srt));
                }

                return allLi;
            }
            catch 
            {
                
            }
            return null;
        }

        /// <summary>
        /// Adds up the row's Part durations through getTime and pads with silence so the total
        /// fills the row's span. Example: a 3 s span with parts of 1.2 s and 0.8 s gets a 1 s pad.
        /// Audio longer than the span gets no pad and is not cut.
        /// </summary>
        private IEnumerable<Part> getContentParts(Srt srt)
        {
            try
            {
                if (String.IsNullOrWhiteSpace(srt.Content)) return null;

                TimeSpan start = TimeSpan.Zero;
                TimeSpan end = TimeSpan.Zero;

                TimeSpan.TryParseExact(srt.StartTime, @"hh\:mm\:ss\,fff", null, out start);
                TimeSpan.TryParseExact(srt.EndTime, @"hh\:mm\:ss\,fff", null, out end);

                TimeSpan time = end.Subtract(start);
               

                List<Part> li = new List<Part>();


                TimeSpan allTime = TimeSpan.Zero;

                foreach (Part part in srt.Parts)
                {
                    allTime = allTime.Add(getTime(part));
                    li.Add(part);
                }

                if(time.CompareTo(allTime)>0)
                {
                    //补齐时间
                    Part p = new Part();
                    p.Text = null;
                    p.Time = time.Subtract(allTime);
                    p.FileName = null;

                    li.Add(p);
                }

                return li;
            }
            catch
            {

            }
            return null;
        }

        /// <summary>
        /// 获取语音文件的时间
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        private TimeSpan getTime(Part p)
        {
            // Reads the length with NAudio's MediaFoundationReader and also stores it in p.Time; a
            // missing or unreadable file gives zero and leaves p.Time unchanged.
            try
            {
                using (MediaFoundationReader reader = new MediaFoundationReader(p.FileName))
                {
                    p.Time = reader.TotalTime;
                    return reader.TotalTime;
                }
            }
            catch
            {
            }
            return TimeSpan.Zero;
        }
        /// <summary>
        /// 进行配音
        /// </summary>
        /// <param name="allLi"></param>
        private void doGenerateAudio(List<Part> allLi)
        {

            // Mixes the given Parts with no background sound, using the same Windows version split
            // as doDubNew.
            MixProperties sound = new MixProperties();
            sound.FileName = null;
            sound.Volume = 100;
            MixProperties bgSound = new MixProperties();
            bgSound.FileName = null;
            bgSound.Volume = 0;
            bgSound.Volume2 = 0;

            MixSoundAndBackground mixSAndB = new MixSoundAndBackground(sound, bgSound);
            if (Environment.OSVersion.Version.Major >= 6)
            {
                mixSAndB.doMix(allLi, true, false);
                
            }
            else
            {
                mixSAndB.doMix4XP(allLi, true, false);
            }


        }
        /// <summary>
        /// 进行配音
        /// </summary>
        private void doDub()
        {
            try
            {

                // Synthesizes each row with non-blank content separately through doDubOne,
                // stopping at the first exception with its message shown.
                showMsg("正在转换...长时间不出结果请点击这里");

                foreach (Srt srt in _li)
                {
                    if (!String.IsNullOrWhiteSpace(srt.Content))
                    {
                        doDubOne(srt);
                    }
                }
                showMsg("转换完成");
            }
            catch (Exception ex)
            {
                showMsg(ex.Message);
            }

        }
        /// <summary>
        /// 显示消息
        /// </summary>
        /// <param name="msg"></param>
        private void showMsg(String msg)
        {
            // Posts to the dispatcher, so it can be called from the worker thread in doDubNew.
            // Messages at the same priority run in the order they were posted, after the UI is
            // otherwise idle.
            Dispatcher.BeginInvoke(
                new Action(
                delegate()
                {
                    msgLabel.Content = msg;

                }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
        }

        private void doDubOne(Srt srt)
        {
            // Resolves the row's voice the same way getAllPart does and sets Ptext to the row's
            // content. The Parts are stored on the row before synthesis so getContentParts can
            // later read their files' durations.
            KDXFText2SoundParamter kdxfText2SoundParamter = new KDXFText2SoundParamter();
            kdxfText2SoundParamter.Speed = 50;
            kdxfText2SoundParamter.Sample_rate = 16000;
            kdxfText2SoundParamter.Text_encoding = "gb2312";
            try
            {
                AuditionPerson auditionPerson = srt.FyrId as AuditionPerson;
                kdxfText2SoundParamter.Voice_name = auditionPerson.id;
                ServerKeyAndSecret s = new ServerKeyAndSecret();
                s.voiceName = auditionPerson.id;
                s.appId = auditionPerson.appId;
                s.appKey = auditionPerson.appKey;
                s.secretKey = auditionPerson.secretKey;
                kdxfText2SoundParamter.ServerKeyAndSecret = s;

            }
            catch
            {
                kdxfText2SoundParamter.Voice_name = (srt.FyrId ?? "my_xiaoyan").ToString();
            }
            kdxfText2SoundParamter.Pitch = 50;
            kdxfText2SoundParamter.Rdn = 50;
            kdxfText2SoundParamter.Volume = 100;

            kdxfText2SoundParamter.Ptext = srt.Content;

            srt.Parts = kdxfText2SoundParamter.getAllPart();

            Text2Sound text2Sound = new Text2Sound();
            kdxfText2SoundParamter.setAllPart(kdxfText2SoundParamter.getAllPart());
            text2Sound.DoText2Sound(kdxfText2SoundParamter);
        }
        /// <summary>
        /// 导出媒体文件
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                // Export needs a successful dub after the last edit; any edit clears
                // _isTransformed.
                if (!_isTransformed)
                {
                    return;
                }

                // Captured before the dialog; out.wav and the bin temp files are resolved from it.
                String oldFilePath = Environment.CurrentDirectory;
                String soundFilePath = oldFilePath + "\\out.wav";

                String outputPath = FileDialogUtil.SelectSaveFile("", "MP4视频带字幕|*.MP4|mp4视频不带字幕|*.mp4|mp3音频文件|*.mp3|wav音频文件|*.wav|srt字幕文件|*.srt");


                Environment.CurrentDirectory = oldFilePath;

                if (string.IsNullOrEmpty(outputPath))
                {
                    return;
                }



                // The choice is made from the extension with case-sensitive EndsWith. Uppercase
                // ".MP4" means with subtitles and lowercase ".mp4" without; both reach the last
                // branch.
                if (outputPath.EndsWith(".wav"))
                {
                    // The save dialog has already asked before an existing file is replaced, so
                    // the copy overwrites it.
                    File.Copy(soundFilePath, outputPath, true);
                    MessageBox.Show("导出完成");
                }
                else if (outputPath.EndsWith(".mp3"))
                {
                    // On Vista and later, NAudio.Lame encodes at ABR 128; older systems go through
                    // FFmpegUtil.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        using (var reader = new WaveFileReader(soundFilePath))
                        {
                            using (LameMP3FileWriter writer = new LameMP3FileWriter(outputPath, reader.WaveFormat, LAMEPreset.ABR_128, null))
                            {
                                reader.CopyTo(writer);
                            }
                        }
                    }
                    else
                    {
                        FFmpegUtil.Convert(soundFilePath, outputPath, 16000, 16, 1, true);
                    }
                    MessageBox.Show("导出完成");
                }
                else if (outputPath.EndsWith(".srt"))
                {
                    SrtUtil.WriteSrtFile(_li, outputPath);
                    MessageBox.Show("导出完成");
                }
                else
                {

                    Boolean isMp4 = false;

                    if (outputPath.EndsWith(".MP4"))
                    {
                        isMp4 = true;
                    }

                    Boolean isMute = false;


                    // IsChecked is a nullable bool, so an unset box counts as not muted.
                    isMute = muteCheckBox.IsChecked == true;

                    // addSrtTitle receives no input paths; the subtitles, mp3 and video are
                    // written beforehand under these fixed names in bin.
                    String srtPath = oldFilePath + "\\bin\\temp.srt";
                    SrtUtil.WriteSrtFile(_li, srtPath);

                    String tempMp3Path = oldFilePath + "\\bin\\temp.mp3";
                    if (File.Exists(tempMp3Path))
                    {
                        File.Delete(tempMp3Path);
                    }



                    // The mp3 for the video uses the same Windows version split as the mp3 export.
                    if (Environment.OSVersion.Version.Major >= 6)
                    {
                        using (var reader = new WaveFileReader(soundFilePath))
                        {
                            using (LameMP3FileWriter writer = new LameMP3FileWriter(tempMp3Path, reader.WaveFormat, LAMEPreset.ABR_128, null))
                            {
                                reader.CopyTo(writer);
                            }
                        }
                    }
                    else
                    {
                        FFmpegUtil.Convert(soundFilePath, tempMp3Path, 16000, 16, 1, true);
                    }
                   

                    String tempMp4Path = oldFilePath + "\\bin\\temp.mp4";
                    // File.Copy without overwrite throws on an existing file, so the old copy is
                    // deleted first.
                    if (File.Exists(tempMp4Path))
                    {
                        File.Delete(tempMp4Path);
                    }
                    // With no video chosen _videoPath is null, File.Copy throws, and the message
                    // box shows the error.
                    File.Copy(_videoPath, tempMp4Path);
                   

                   

                    // No completion message is shown on this branch.
                    FFmpegUtil.addSrtTitle(isMute, isMp4, outputPath);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }
        private void msgLabel_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        private void playAllBtn_Click(object sender, RoutedEventArgs e)
        {
        }

        private void muteCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mutes only the preview; the export reads the same box as isMute.
                MyMediaElement.IsMuted = true;
            }
            catch (Exception)
            {
                
            }
        }

        private void muteCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                MyMediaElement.IsMuted = false;
            }
            catch (Exception)
            {
                
            }
        }

        private void yusuComBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the speed to grid column 4 and the selected row's Speed. When Init sets the
            // default with no row selected, this throws and is swallowed.
            try
            {
                String yusu = ((ComboBoxItem)yusuComBox.SelectedItem).Content.ToString();
                (dataGrid.Columns[4].GetCellContent(dataGrid.SelectedItem) as TextBlock).Text = yusu;

                int yusuInt = int.Parse(yusu);

                int index = dataGrid.SelectedIndex;

                _li.ElementAt(index).Speed = yusuInt;
            }
            catch (Exception)
            {
                
            }
        }

        private void yudiaoComBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Writes the pitch to grid column 5 and the selected row's Pitch, with the same
            // swallowed error when no row is selected.
            try
            {
                String yudiao = ((ComboBoxItem)yudiaoComBox.SelectedItem).Content.ToString();
                (dataGrid.Columns[5].GetCellContent(dataGrid.SelectedItem) as TextBlock).Text = yudiao;

                int yudiaoInt = int.Parse(yudiao);

                int index = dataGrid.SelectedIndex;

                _li.ElementAt(index).Pitch = yudiaoInt;
            }
            catch (Exception)
            {
                
            }
        }
    }
}
