/*
 * Second help page control; its constructor only loads the XAML layout and adds no behavior.
 */
using System.Windows.Controls;

namespace elteNia.control.help
{
    /// <summary>
    /// HelpUserControl2.xaml 的交互逻辑
    /// </summary>
    public partial class HelpUserControl2 : UserControl
    {
        public HelpUserControl2()
        {
            InitializeComponent();
        }
    }
}
