/*
 * Mixes a voice track over a background track and shows the planned timeline before mixing.
 * displayGraphics reads the text boxes and both files' lengths into _mixPageModel (times in
 * milliseconds) and draws the voice repeats in red and the background repeats in green on
 * CanvasMy. Playing copies the volumes into _sound and _bgSound and turns the model into a list of
 * timed parts with getParts. It then mixes on a background thread and plays out.wav through
 * mediaElement, with a one-second timer keeping SliderOut in step. Export writes that same out.wav
 * as MP3 or copies it as WAV.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;
using System.Windows.Threading;
using System.IO;
using System.Windows.Media;
using System.Windows.Shapes;
using NAudio.Wave;
using Microsoft.Win32;
using elteNia.util;
using elteNia.business;
using elteNia.model;
using NAudio.Lame;
namespace elteNia.pages
{
    /// <summary>
    /// MixPage.xaml 的交互逻辑
    /// </summary>
    public partial class MixPage : Page
    {
        /// <summary>
        /// Replaced on each MediaOpened. Every second it copies the playback position into
        /// SliderOut.
        /// </summary>
        private DispatcherTimer timer;
        /// <summary>
        /// True only while timer_tick sets SliderOut, so SliderOut_ValueChanged can tell a timer
        /// update from a user drag.
        /// </summary>
        private bool isTimerTick = false;

        /// <summary>
        /// Both are filled by SoundAndBackgroundSoundProperties just before each mix and handed to
        /// MixSoundAndBackground.
        /// </summary>
        MixProperties _sound = new MixProperties();
        MixProperties _bgSound = new MixProperties();

        /// <summary>
        /// Null when the voice is a single file. It is set from the JSON part list in Page_Loaded,
        /// and choosing a new voice file sets it back to null.
        /// </summary>
        List<Part> _persionFiles = null;

         /// <summary>
         /// Holds the timeline that displayGraphics last computed without error. getParts reads it,
         /// so the mix follows the latest drawing, not the raw text boxes.
         /// </summary>
         MixPageModel _mixPageModel = new MixPageModel();

        public MixPage()
        {
            InitializeComponent();          
        }

        private void ChoosePersonFileBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only the first chosen file is used.
                string[] filenames = CommonTools.chooseFile();
                if (filenames == null ||filenames.Count()<1)
                {
                    return;
                }
                this.personFileText.Text = filenames[0];

                // Cleared so displayGraphics measures the new file rather than summing the parts
                // of the earlier list.
                _persionFiles = null;

                displayGraphics();

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void ChooseBgFileBtn_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string[] filenames = CommonTools.chooseFile();
                if (filenames == null || filenames.Count() < 1)
                {
                    return;
                }
                this.bgFileText.Text = filenames[0];

                displayGraphics();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void Slider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // The cast truncates, so 57.8 shows as 57.
                this.soundVolume.Text = ((int)e.NewValue).ToString();
            }
            catch (Exception)
            {
            }
        }

        private void SliderOut_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // SliderOut counts seconds, because MediaOpened sets its Maximum from the total
            // seconds of the media.
            TimeSpan curTimeSpan = TimeSpan.FromSeconds(this.SliderOut.Value);
            // Moving the slider also seeks playback. timer_tick writes the slider every second
            // from the playing position, and that change does not seek.
            if (!isTimerTick)
            {
                this.mediaElement.Position = curTimeSpan;
            }
            this.curTime.Text = curTimeSpan.ToString(@"hh\:mm\:ss");
        }

        private void MediaElement_MediaOpened(object sender, RoutedEventArgs e)
        {
            try
            {
                // NaturalDuration.TimeSpan throws when the media has no known duration. That case
                // goes to ShowException and no timer starts.
                SliderOut.Maximum = this.mediaElement.NaturalDuration.TimeSpan.TotalSeconds;
                totalTime.Text = this.mediaElement.NaturalDuration.TimeSpan.ToString(@"hh\:mm\:ss");

                // A new timer is made on every open; the one of the earlier open is stopped, so
                // replaying does not stack timers that all update the slider.
                if (timer != null)
                {
                    timer.Stop();
                }
                timer = new DispatcherTimer();
                timer.Interval = TimeSpan.FromSeconds(1);
                timer.Tick += new EventHandler(timer_tick);
                timer.Start();

            }
            catch (Exception ex)
            {
                ShowException(ex);
            }
        }

        private void timer_tick(object sender, EventArgs e)
        {
            try
            {
                isTimerTick = true;
                SliderOut.Value = this.mediaElement.Position.TotalSeconds;
                isTimerTick = false;
            }
            catch
            {
            }


        }

        private void SliderBg_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                this.bgSoundVolume.Text = ((int)e.NewValue).ToString();
            }
            catch (Exception)
            {
            }
        }

        private void stopSound()
        {
            this.mediaElement.Stop();
            //blank Source mediaelement is better than stop
            this.mediaElement.Source = null;
        }

        /// <summary>
        /// The relative path resolves against the working directory. The stop label set here also
        /// serves as the play state that PlayBtn_Click checks.
        /// </summary>
        private void playSound()
        {
            this.mediaElement.Source = new Uri("out.wav", UriKind.Relative);
            this.mediaElement.Play();
            this.PlayBtnTextBlock.Text = "停止";
        }



        private void PlayBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button text is the only play or stop flag. While it shows the stop label, a
            // click stops playback and restores the listen label without remixing.
            if ("停止".Equals(PlayBtnTextBlock.Text))
            {
                stopSound();
                PlayBtnTextBlock.Text = "试听";
                return;
            }

            if (!SoundAndBackgroundSoundProperties())
            {
                return;
            }

            MixSoundAndBackgroundSound();

        }

        /// <summary>
        /// Each typed volume goes through its slider first, so a value outside the slider's range
        /// is coerced into it before it is stored. Any parse error is shown, and false stops the
        /// mix.
        /// </summary>
        private bool SoundAndBackgroundSoundProperties()
        {
            try
            {

                //音量
                this.Slider.Value = double.Parse(this.soundVolume.Text);
                this.SliderBg.Value = double.Parse(this.bgSoundVolume.Text);
                this.SliderBg_Copy.Value = double.Parse(this.bgSoundVolume_Copy.Text);


                _sound.FileName = this.personFileText.Text;
                _sound.Volume = (int)(this.Slider.Value);

                _bgSound.FileName = this.bgFileText.Text;
                _bgSound.Volume = (int)(this.SliderBg.Value);
                _bgSound.Volume2 = (int)(this.SliderBg_Copy.Value);

                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return false;

            }

        }

        private void MixSoundAndBackgroundSound()
        {
            // These checks use the file names just copied from the text boxes. An empty box stops
            // the mix before the worker thread starts.
            if (string.IsNullOrEmpty(_sound.FileName))
            {
                MessageBox.Show("请先选择混音的声音文件");
                return;
            }
            if (string.IsNullOrEmpty(_bgSound.FileName))
            {
                MessageBox.Show("请先选择混音的背景声音文件");
                return;
            }

            // The mix runs off the UI thread. Every control change inside it is sent back through
            // the Dispatcher at SystemIdle priority.
            Action mixAction = new Action(() =>
            {
                this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.PlayBtn.IsEnabled = false;
                        this.ExportBtn.IsEnabled = false;
                        stopSound();
                        this.msgTextBlock.Text = "正在合成音频，请稍后...";

                    }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);

                try
                {
                    List<Part> parts = new List<Part>();
                    // The parts come from _mixPageModel, so the timing comes from the last
                    // successful displayGraphics call.
                    getParts(parts);

                    if (parts.Count > 0)
                    {
                        MixSoundAndBackground msobg = new MixSoundAndBackground(_sound, _bgSound);

                        // A major version of 6 or more means Windows Vista or later. Older systems
                        // take the XP path.
                        if (Environment.OSVersion.Version.Major >= 6)
                            msobg.doMix(parts);
                        else
                            msobg.doMix4XP(parts);
                    }
                }
                catch (Exception ex)
                {
                    // ShowException puts the buttons back, and the return skips the success
                    // message and playback.
                    ShowException(ex);
                    return;
                }

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.PlayBtn.IsEnabled = true;
                    this.ExportBtn.IsEnabled = true;
                    this.msgTextBlock.Text = "合成音频成功";
                    playSound();
                }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);

            });

            mixAction.BeginInvoke(null, null);

        }

        /// <summary>
        /// Builds the timeline in order. First comes a start gap, then for each loop the voice (one
        /// file, or every stored part), an interval gap between loops but not after the last, and
        /// finally a tail gap when nBgEndTime is above 0. Gaps carry a null FileName and only a
        /// duration. For example, start 2000, 3 loops, voiceLen 5000, interval 1000 and end 3000
        /// give gaps and voices of 2000, 5000, 1000, 5000, 1000, 5000 and 3000 ms. With 0 loops
        /// only the start gap and the optional tail remain.
        /// </summary>
        private void getParts(List<Part> parts)
        {

            Part soundStartPart = new Part();
            soundStartPart.FileName = null;
            soundStartPart.Time = TimeSpan.FromMilliseconds(_mixPageModel.nSoundStartTime);

            parts.Add(soundStartPart);

            for (int i = 0; i < _mixPageModel.nSoundLoopTimes; i++)
            {
                if (_persionFiles == null)
                {
                    Part person = new Part();
                    person.FileName = _mixPageModel.voiceFileName;
                    person.Time = TimeSpan.FromMilliseconds(_mixPageModel.voiceLen);

                    parts.Add(person);
                }
                else
                {
                    parts.AddRange(_persionFiles);
                }

                if (i < _mixPageModel.nSoundLoopTimes - 1)
                {
                    Part interval = new Part();
                    interval.FileName = null;
                    interval.Time = TimeSpan.FromMilliseconds(_mixPageModel.nSoudLoopInterval);
                    parts.Add(interval);
                }


            }

            if (_mixPageModel.nBgEndTime > 0)
            {
                Part soundEndPart = new Part();
                soundEndPart.FileName = null;
                soundEndPart.Time = TimeSpan.FromMilliseconds(_mixPageModel.nBgEndTime);

                parts.Add(soundEndPart);
            }

        }


        private void ExportBtn_Click(object sender, RoutedEventArgs e)
        {

            try
            {
                 string fileName = null;
                 SaveFileDialog saveFileDialog = new SaveFileDialog();
                // Only a name ending in .mp3 (in any case) is encoded. Any other name gets a byte
                // copy of the WAV.
                saveFileDialog.Filter = @"mp3文件(.mp3)|*.mp3|wav文件(.wav)|*.wav";
                saveFileDialog.RestoreDirectory = true;

                if (saveFileDialog.ShowDialog() == true)
                {
                    fileName = saveFileDialog.FileName;
                }
                else
                {
                    return;
                }
                string outFile = "out.wav";
                if (fileName.EndsWith(".mp3",StringComparison.InvariantCultureIgnoreCase))
                {
                    using (var reader = new AudioFileReader(outFile))
                    {
                        // The output is encoded by LAME at 128 kbps, using the sample format of
                        // the reader.
                        using (var writer = new LameMP3FileWriter(fileName, reader.WaveFormat, 128))
                            reader.CopyTo(writer);
                    }
                }
                else
                {
                    // An existing file with the chosen name is overwritten.
                    File.Copy(outFile, fileName, true);
                }
              
                MessageBox.Show("导出成功");

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Called from the mix thread, so it passes the message and the button re-enabling to the
        /// Dispatcher.
        /// </summary>
        private void ShowException(Exception ex)
        {
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                this.msgTextBlock.Text = ex.Message;
                this.PlayBtn.IsEnabled = true;
                this.ExportBtn.IsEnabled = true;

            }), System.Windows.Threading.DispatcherPriority.SystemIdle, null);
        }

        /// <summary>
        /// 声音的编辑页面中的修改背景音乐音量的处理函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SliderBg_Copy_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                this.bgSoundVolume_Copy.Text = ((int)e.NewValue).ToString();
            }
            catch (Exception)
            {
            }
        }

        private void soundStartTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // The parsed value is only a check and is then dropped. displayGraphics parses the
                // box again itself.
                int curvalue = int.Parse((sender as TextBox).Text);

                displayGraphics();
            }
            catch
            {
                // The check guards against msgTextBlock being null, since these handlers can fire
                // during InitializeComponent before that element exists.
                if (msgTextBlock != null)
                    this.msgTextBlock.Text = "开始播放时间必须是数字";
            }

        }

        private void soundLoopTimes_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int curvalue = int.Parse((sender as TextBox).Text);

                displayGraphics();
            }
            catch
            {
                if (msgTextBlock != null)
                    this.msgTextBlock.Text = "重复次数必须是数字";
            }
        }

        private void soudLoopInterval_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                int curvalue = int.Parse((sender as TextBox).Text);

                displayGraphics();
            }
            catch
            {
                if (msgTextBlock != null)
                    this.msgTextBlock.Text = "重复间隔必须是数字";
            }
        }

        /// <summary>
        /// Recomputes the whole timeline and redraws it. If any parse or file read fails, the catch
        /// shows the message and the canvas keeps its earlier drawing, because it is cleared only
        /// after all values are read. Model fields set before the failure stay updated.
        /// </summary>
        private void displayGraphics()
        {
            try
            {
                this.msgTextBlock.Text = string.Empty;

                double totalMilliSeconds = 0;

                // The boxes hold seconds, and the model keeps milliseconds.
                _mixPageModel.nSoundStartTime = int.Parse(this.soundStartTime.Text) * 1000;
                _mixPageModel.nSoundLoopTimes = int.Parse(this.soundLoopTimes.Text);
                _mixPageModel.nSoudLoopInterval = int.Parse(this.soudLoopInterval.Text) * 1000;
                _mixPageModel.voiceFileName = this.personFileText.Text;
            
                if (_persionFiles == null)
                {
                    // Each redraw opens a new reader to measure length and disposes it once read.
                    MediaFoundationReader personreader = new MediaFoundationReader(this.personFileText.Text);
                    _mixPageModel.voiceLen = (int)personreader.TotalTime.TotalMilliseconds;
                    personreader.Dispose();
                }
                else
                {
                    _mixPageModel.voiceLen = getLen();
                }

                MediaFoundationReader bgreader = new MediaFoundationReader(this.bgFileText.Text);

                double bgmilliseconds = bgreader.TotalTime.TotalMilliseconds;
                bgreader.Dispose();

                int bgtimes = 1;
                // The ∞ choice makes the background repeat until it covers the voice timeline, and
                // the tail becomes the rest of the last repeat. For example, start 2000, voiceLen
                // 5000, 3 loops and interval 1000 give ptotalLen 19000. With an 8000 ms background
                // the remainder is 3000, so bgtimes is 3, the total is 24000 and nBgEndTime is
                // 5000.
                if ("∞".Equals(this.endTime.SelectedValue.ToString()))
                {
                    int ptotalLen = _mixPageModel.nSoundStartTime + _mixPageModel.voiceLen * _mixPageModel.nSoundLoopTimes + _mixPageModel.nSoudLoopInterval * (_mixPageModel.nSoundLoopTimes - 1);
                    if (ptotalLen % bgmilliseconds > 0)
                    {
                        bgtimes = (int)(ptotalLen / bgmilliseconds) + 1;
                        totalMilliSeconds = bgtimes * bgmilliseconds;
                        _mixPageModel.nBgEndTime = (int)totalMilliSeconds - ptotalLen;
                    }
                    else
                    {
                        // This is an exact multiple, such as 16000 over 8000. Two whole repeats
                        // end with the voice, so no tail is added.
                        totalMilliSeconds = ptotalLen;
                        bgtimes = (int)(totalMilliSeconds / bgmilliseconds);
                        _mixPageModel.nBgEndTime = 0;
                    }

                }
                else
                {
                    // The choice holds a whole number of seconds plus a unit character, which is
                    // removed before the number is parsed. The total is the voice timeline plus
                    // that tail. bgtimes rounds up, so 24000 over a 10000 ms background gives 3.
                    _mixPageModel.nBgEndTime = int.Parse(this.endTime.SelectedValue.ToString().Replace("秒", "")) * 1000;
                    totalMilliSeconds = _mixPageModel.nSoundStartTime + _mixPageModel.voiceLen * _mixPageModel.nSoundLoopTimes + _mixPageModel.nSoudLoopInterval * (_mixPageModel.nSoundLoopTimes - 1) + _mixPageModel.nBgEndTime;
                    if (totalMilliSeconds % bgmilliseconds > 0)
                    {
                        bgtimes = (int)(totalMilliSeconds / bgmilliseconds) + 1;
                    }
                    else
                    {
                        bgtimes = (int)(totalMilliSeconds / bgmilliseconds);
                    }
                }

                // This estimate is replaced by the real duration when the mixed file opens in
                // MediaOpened.
                this.totalTime.Text = TimeSpan.FromMilliseconds(totalMilliSeconds).ToString(@"hh\:mm\:ss");
                CanvasMy.Children.Clear();
                // The slider width is the scale, so the drawing lines up with SliderOut. A time t
                // maps to t / total × width. With a total of 24000 and a width of 480, loop 1 runs
                // from 8000 to 13000 ms, which is 160 to 260 px.
                double canvaslen = this.SliderOut.ActualWidth;
                for (int i = 0; i < _mixPageModel.nSoundLoopTimes; i++)
                {

                    double fromhoriPoint = (_mixPageModel.nSoundStartTime + (_mixPageModel.voiceLen + _mixPageModel.nSoudLoopInterval) * i) / totalMilliSeconds * canvaslen;
                    double tohoriPoint = (_mixPageModel.nSoundStartTime + (_mixPageModel.voiceLen + _mixPageModel.nSoudLoopInterval) * i + _mixPageModel.voiceLen) / totalMilliSeconds * canvaslen;
                    LineGeometry linelengeo = new LineGeometry();
                    linelengeo.StartPoint = new Point(fromhoriPoint, 6);
                    linelengeo.EndPoint = new Point(tohoriPoint, 6);
                    System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
                    path.Stroke = Brushes.Red;
                    path.StrokeThickness = 1;
                    path.Data = linelengeo;
                    CanvasMy.Children.Add(path);
                }

                // Green segments at y=14 mark each background repeat.
                for (int i = 0; i < bgtimes; i++)
                {
                    double fromhoriPoint = bgmilliseconds * i / totalMilliSeconds * canvaslen;
                    double tohoriPoint = bgmilliseconds * (i + 1) / totalMilliSeconds * canvaslen;

                    LineGeometry linelengeo = new LineGeometry();
                    linelengeo.StartPoint = new Point(fromhoriPoint, 14);
                    linelengeo.EndPoint = new Point(tohoriPoint, 14);
                    System.Windows.Shapes.Path path = new System.Windows.Shapes.Path();
                    path.Stroke = Brushes.Green;
                    path.StrokeThickness = 1;
                    path.Data = linelengeo;
                    CanvasMy.Children.Add(path);

                    // A 4-pixel dot with its top at 12 is centred on the green line. It marks
                    // every repeat boundary except the one at the origin.
                    if (fromhoriPoint > 0)
                    {
                        Ellipse ellipse = new Ellipse();
                        ellipse.Width = 4;
                        ellipse.Height = 4;
                        ellipse.Stroke = new SolidColorBrush(Colors.Green);
                        ellipse.Fill = new SolidColorBrush(Colors.Green);
                        ellipse.SetValue(Canvas.LeftProperty, fromhoriPoint);
                        ellipse.SetValue(Canvas.TopProperty, (double)12);
                        CanvasMy.Children.Add(ellipse);
                    }

                }
            }
            catch (Exception ex)
            {
                if (msgTextBlock != null)
                    this.msgTextBlock.Text = ex.Message;
            }

        }

        /// <summary>
        /// Adds up the durations of all stored parts and truncates the total to whole milliseconds.
        /// </summary>
        private int getLen()
        {
            TimeSpan timeSpan = TimeSpan.Zero;

            foreach (Part part in _persionFiles)
            {
                timeSpan = timeSpan.Add(part.Time);
            }

            return (int)(timeSpan.TotalMilliseconds);
        }

        private void endTime_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            displayGraphics();
        }

        /// <summary>
        /// The x positions scale with the width, so any resize needs a redraw.
        /// </summary>
        private void CanvasMy_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            displayGraphics();
        }

        /// <summary>
        /// The parameter is a one-shot string left by another page. It is first read as a Works
        /// object, which points the voice at temp\&lt;FileName&gt;.mp3. If that deserialization
        /// throws, the string is read as a JSON list of parts instead and also placed in the voice
        /// box.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(PageLoadParameter.WorksPageParameter))
                return;

            try
            {
                Works works = JsonConvert.DeserializeObject<Works>(PageLoadParameter.WorksPageParameter);
                if (works != null)
                {
                    string audioFile = "temp\\"+ works.FileName + ".mp3";
                    this.personFileText.Text = audioFile;
                }
            }
            catch
            {
                string fileContent = PageLoadParameter.WorksPageParameter;
                this.personFileText.Text = fileContent;

                _persionFiles = JsonConvert.DeserializeObject<List<Part>>(fileContent);
            }

            // Cleared so a later load of this page does not apply the same parameter again.
            PageLoadParameter.WorksPageParameter = null;

            displayGraphics();
        }
    }
}
