/*
 * Click handlers for a WPF page of links. The first two open a modal 512 by 512 window whose
 * background is an image packed into the application. The other four pass a web address to
 * Process.Start and show a message box if that throws. The handlers share no state, and the popup
 * handlers ignore any error in silence.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace elteNia.pages
{
    /// <summary>
    /// ToolsPage.xaml 的交互逻辑
    /// </summary>
    public partial class ToolsPage : Page
    {
        public ToolsPage()
        {
            // Builds the page's controls from the companion XAML; it must run before any named
            // control on the page is touched.
            InitializeComponent();
        }
        /// <summary>
        /// 配音专家手机版
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Window window = new Window()
                {
                    Width = 512,
                    Height = 512,
                    Title = "星声配音专家手机版"
                };
                // The pack URI points at an image built into the application's resources; if it
                // cannot be loaded, the exception falls into the empty catch and no window
                // appears.
                BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Skin/image/phone.jpg"));
                window.Background = new ImageBrush(image);
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                // ShowDialog blocks this handler until the popup closes; no Owner is set, so
                // CenterScreen centres it on the screen rather than on the main window.
                window.ShowDialog();
            }
            catch
            {

            }
            
        }

        private void Hyperlink_Click_1(object sender, RoutedEventArgs e)
        {
            try
            {
                Window window = new Window()
                {
                    Width = 512,
                    Height = 512,
                    Title = "星声配音专家微信小程序版"
                };
                // Same image as the phone popup, so the two windows differ only in their titles.
                BitmapImage image = new BitmapImage(new Uri("pack://application:,,,/Skin/image/phone.jpg"));
                window.Background = new ImageBrush(image);
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                window.ShowDialog();
            }
            catch
            {

            }
        }

        private void Hyperlink_Click_2(object sender, RoutedEventArgs e)
        {
            try
            {
                // Process.Start with a URL relies on the shell opening the default browser; when no
                // handler is registered the user is asked to open the address by hand.
                Process.Start("https://www.dubbing-studio.example");
            }
            catch
            {
                MessageBox.Show("打开失败,您可手动复制网址在浏览器中打开");
            }
        }

        private void guanwangH_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.dubbing-studio.example");
            }
            catch
            {
                MessageBox.Show("打开失败,您可手动复制网址在浏览器中打开");
            }
        }

        private void taobaoH_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("https://www.dubbing-studio.example");
            }
            catch
            {
                MessageBox.Show("打开失败,您可手动复制网址在浏览器中打开");
            }
        }

        private void srfH_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike the other three link handlers, this one uses plain http for the same
                // host.
                Process.Start("http://www.dubbing-studio.example");
            }
            catch
            {
                MessageBox.Show("打开失败,您可手动复制网址在浏览器中打开");
            }
        }
    }
}
