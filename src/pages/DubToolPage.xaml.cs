/*
 * Hosts a set of tool buttons that switch the main window's tool area between audio tool pages.
 * Each click handler finds the MainWindow hosting this page, builds a fresh tool page and assigns
 * it to that window's toolFrame, replacing the page shown there. The ToAudioPage,
 * FormatConvertPage and QualityChange pages receive the frame in their constructors, and the other
 * pages are built without arguments. Hovering a button shows its Tag in the Tb text block as a
 * hint, and leaving the button clears it.
 */
using HaoYiXunAudioDLL;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;

namespace elteNia.pages
{
    /// <summary>
    /// DubToolPage.xaml 的交互逻辑
    /// </summary>
    public partial class DubToolPage : Page
    {
        public DubToolPage()
        {
            // InitializeComponent builds the elements from the page's XAML, including Tb, so it
            // must run before any handler touches them.
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Window.GetWindow finds the window that contains this page. The as-cast yields null
            // when that window is not a MainWindow, and the next line then throws
            // NullReferenceException, so every handler here needs a MainWindow host.
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            ToAudioPage page = new ToAudioPage(mainWindow.toolFrame);
            // Setting Content replaces the current tool page. A new instance is built on every
            // click, so values entered during an earlier visit are not kept.
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            FormatConvertPage page = new FormatConvertPage(mainWindow.toolFrame);
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            QualityChange page = new QualityChange(mainWindow.toolFrame);
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            // From here on, the tool pages are built without a frame reference.
            AccompanimentSeparate page = new AccompanimentSeparate();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            QualityChange page = new QualityChange(mainWindow.toolFrame);
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            CropPage page = new CropPage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            MergePage page = new MergePage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            VoiceChangePage page = new VoiceChangePage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            NoiseReductionPage page = new NoiseReductionPage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            ToVideoPage page = new ToVideoPage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            VolumeChangePage page = new VolumeChangePage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            BatchPage page = new BatchPage();
            mainWindow.toolFrame.Content = page;
        }

        private void Button_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                // If sender is not a Button, or its Tag is null, this throws. The empty catch
                // swallows the exception and Tb keeps its previous text.
                var tag = (sender as Button).Tag;
                Tb.Text = tag.ToString();
            }
            catch { }
        }

        private void Button_MouseLeave(object sender, MouseEventArgs e)
        {
            // Clearing the text here pairs with MouseEnter, so the hint disappears once the
            // pointer leaves a button.
            Tb.Text = "";
        }

        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            MainWindow mainWindow = System.Windows.Window.GetWindow(this) as MainWindow;
            // Opens a new VoiceChangePage, as Button_Click_7 does.
            VoiceChangePage page = new VoiceChangePage();
            mainWindow.toolFrame.Content = page;
        }
    }
}
