/*
 * Fills the window's wrap panel, each time it loads, with ten audition controls. Each control is
 * built from an AuditionPerson with an indexed name, a fixed label and a one-item list holding a
 * sample mp3 entry, and is preceded by an empty 50-wide TextBlock used as spacing.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using elteNia.control;
using elteNia.model;

namespace elteNia.windows
{
    /// <summary>
    /// AuditionRealPersonWindow.xaml 的交互逻辑
    /// </summary>
    public partial class AuditionRealPersonWindow : Window
    {
        public AuditionRealPersonWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Clearing first keeps a repeated Loaded event from adding a second set of controls.
            MyWrapPanel.Children.Clear();
            for (int i = 0; i < 10; i++)
            {
                TextBlock tb = new TextBlock();
                tb.Width = 50;
                MyWrapPanel.Children.Add(tb);
                List<AudioOnWeb> aows = new List<AudioOnWeb>();   
                var aow=new AudioOnWeb();
                aow.name= "样例广告.mp3";
                aow.url= "http://www.baidu.com";
                aows.Add(aow);

                AuditionUserControl onLinePlayUserControl = new AuditionUserControl(new AuditionPerson("张三" + i, "白字5元", aows));
                MyWrapPanel.Children.Add(onLinePlayUserControl);
            }
        }
    }
}
