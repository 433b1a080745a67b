/*
 * Plays voice samples for the buttons in this window. A button's caption is looked up in App.fyr
 * to get an id, and the matching mp3 is downloaded into a local audition folder if it is absent.
 * One shared MediaPlayer, created on the first click, then plays the file. Hover handlers restyle
 * buttons, two handlers open a web page in the default browser, and closing the window stops and
 * releases the player.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace elteNia.windows
{
    /// <summary>
    /// AuditionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditionWindow : Window
    {
        public AuditionWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Highlights a hovered button with a 2-pixel red border at half opacity; Button_MouseLeave
        /// undoes exactly these three settings.
        /// </summary>
        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as Button).BorderBrush = Brushes.Red;
            (sender as Button).BorderThickness = new Thickness(2);
            (sender as Button).Opacity = 0.5;
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as Button).BorderBrush = null;
            (sender as Button).BorderThickness = new Thickness(0);
            (sender as Button).Opacity = 1;
        }

        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Process.Start with a web address launches the default browser; if that throws, a
            // message suggests copying the address by hand.
            try
            {
                System.Diagnostics.Process.Start("https://www.dub-voices.example/shiting.html");
            }
            catch (Exception)
            {
                MessageBox.Show("打开失败,您可手动复制网址在浏览器中打开");
            }
        }

        /// <summary>
        /// One player is reused across clicks, so opening a new sample replaces the one playing;
        /// Window_Closing releases it.
        /// </summary>
        System.Windows.Media.MediaPlayer mediaPlaer = null;

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {

                string content = (sender as Button).Content.ToString();
                string id = getIdByName(content);
                if (mediaPlaer == null)
                {
                    mediaPlaer = new System.Windows.Media.MediaPlayer();
                }

                // The path is relative, so it resolves against the working directory; downloaded
                // files act as a cache for later clicks.
                string audPath = "audition//" + id + ".mp3";
                if (!System.IO.File.Exists(audPath))
                {
                    // The download runs synchronously on the UI thread, so the window blocks until
                    // it finishes or throws into the catch below.
                    downLoadMediaFile("https://dub-samples.example/%E8%AF%95%E5%90%AC/" + id + ".mp3", audPath);
                }
                mediaPlaer.Open(new Uri(audPath, UriKind.RelativeOrAbsolute));
                mediaPlaer.Play();

            }
            catch (Exception ex)
            {
                MessageBox.Show("试听失败！" + ex.Message);
            }

        }

        private string getIdByName(string content)
        {
            string id = string.Empty;
            // Length of a 2D array counts every element, so with two columns Length / 2 is the row
            // count: 10 elements give rows 0 to 4. With no match, the empty id is returned.
            for (int i = 0; i < App.fyr.Length / 2; i++)
            {
                string name = App.fyr[i, 1];

                if (content.Equals(name))
                {
                    id = App.fyr[i, 0];
                    break;
                }
            }

            return id;
        }

        private static void downLoadMediaFile(string url, string name)
        {
            using (System.Net.WebClient client = new System.Net.WebClient())
            {
                client.DownloadFile(new Uri(url), name);
            }
        }

        /// <summary>
        /// Stops, closes and clears the player so playback ends with the window.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mediaPlaer != null)
            {
                mediaPlaer.Stop();
                mediaPlaer.Close();
                mediaPlaer = null;
            }
        }

        /// <summary>
        /// Same action as TextBlock_MouseLeftButtonDown, for a button.
        /// </summary>
        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("https://www.dub-voices.example/shiting.html");
            }
            catch (Exception)
            {
                MessageBox.Show("打开失败,您可手动复制网址在浏览器中打开");
            }
        }
    }
}
