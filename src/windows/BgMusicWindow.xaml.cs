/*
 * Plays previews of background music tracks. A button's caption is matched against the first
 * column of the App.bg table, and the third column of the matching row is opened as a URI and
 * played. Playback goes through one MediaPlayer that the window creates on the first click and
 * then reuses. Hover handlers mark the button under the pointer, and closing the window stops
 * playback.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using elteNia.model;
using elteNia.util;
using Color = System.Windows.Media.Color;
using FontStyle = System.Windows.FontStyle;
using TextBox = System.Windows.Controls.TextBox;
using elteNia.api;
using Newtonsoft.Json;
using Microsoft.Win32;
using System.Windows.Threading;

namespace elteNia.windows
{
    /// <summary>
    /// BgMusicWindow.xaml 的交互逻辑
    /// </summary>
    public partial class BgMusicWindow : Window
    {
        /// <summary>
        /// Created lazily by Button_Click and reused, so a new click replaces the current track
        /// instead of layering sounds; Window_Closing stops it and clears it.
        /// </summary>
        private System.Windows.Media.MediaPlayer mediaPlaer;


        public BgMusicWindow() 
        {
            InitializeComponent();
           
        }
       

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The caption doubles as the lookup key, so it must equal a name in App.bg
                // exactly; a non-button sender or null content throws here and ends in the message
                // box.
                String content = (sender as System.Windows.Controls.Button).Content.ToString();
                String id = getIdByName(content);
                if (mediaPlaer == null) {
                    mediaPlaer = new System.Windows.Media.MediaPlayer();
                }
                mediaPlaer.Open(new System.Uri(id, System.UriKind.RelativeOrAbsolute));
                mediaPlaer.Play();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show("试听失败！" + ex.Message);
            }
        }

        /// <summary>
        /// Restores the look that Button_MouseEnter sets: no border and full opacity.
        /// </summary>
        private void Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Button).BorderBrush = null;
            (sender as System.Windows.Controls.Button).BorderThickness = new Thickness(0);
            (sender as System.Windows.Controls.Button).Opacity = 1;
           
        }

        private void Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as System.Windows.Controls.Button).BorderBrush = System.Windows.Media.Brushes.Red;
            (sender as System.Windows.Controls.Button).BorderThickness = new Thickness(2);
            (sender as System.Windows.Controls.Button).Opacity = 0.5;
          
        }
        /// <summary>
        /// Linear scan over the rows of App.bg, where column 0 holds the name and column 2 the
        /// value returned; the first matching row wins, and with no match String.Empty comes back.
        /// </summary>
        private String getIdByName(String content)
        {
            String id = String.Empty;
            for (int i = 0; i < App.bg.GetLength(0); i++) {
                String name = App.bg[i,0]; 
                if(content.Equals(name)){
                      id=App.bg[i, 2];
                      break;
                }
            }
            return id;
        }

        /// <summary>
        /// Stops the shared player so that sound does not go on after the window is gone.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (mediaPlaer != null) {
                mediaPlaer.Stop();
                mediaPlaer = null;
            }
        }

       
       





    }
}
