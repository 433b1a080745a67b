/*
 * Help page control with no logic of its own; its constructor only loads the XAML layout.
 */
using System.Windows.Controls;

namespace elteNia.control.help
{
    /// <summary>
    /// HelpUserControl1.xaml 的交互逻辑
    /// </summary>
    public partial class HelpUserControl1 : UserControl
    {
        public HelpUserControl1()
        {
            InitializeComponent();
        }
    }
}
