// Stand-in for the WPF.DazzleUI2 skin library (not served): plain WPF controls under its names,
// so the program's windows and pages load with the default look.
using System.Windows;
using System.Windows.Controls;

namespace WPF.DazzleUI2.Controls
{
    public class DazzleWindow : Window
    {
    }

    public class DazzleTabControl : TabControl
    {
    }

    public class DazzleTabItem : TabItem
    {
    }

    public class DazzleButton : Button
    {
    }
}
