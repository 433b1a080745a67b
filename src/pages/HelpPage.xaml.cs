/*
 * Hosts three help panels in the page's container and uses three buttons to switch between them.
 * The panels are built once with the page and added on Loaded, each with top alignment and margin.
 * Each click handler then shows one panel and collapses the other two, so a panel keeps its state
 * across switches.
 */
using System.Windows;
using System.Windows.Controls;
using elteNia.control.help;

using elteNia.business;
using elteNia.model;
using Newtonsoft.Json;
namespace elteNia.pages
{
    /// <summary>
    /// HelpPage.xaml 的交互逻辑
    /// </summary>
    public partial class HelpPage : Page
    {
        /// <summary>
        /// Created once for each page instance. Until Page_Loaded has added them to the tree, the
        /// click handlers change their Visibility but nothing shows on screen.
        /// </summary>
        HelpUserControl1 page1 = new HelpUserControl1();
        HelpUserControl2 page2 = new HelpUserControl2();
        HelpUserControl3 page3 = new HelpUserControl3();
        public HelpPage()
        {
            InitializeComponent();

        }

       

        private void button_Click(object sender, RoutedEventArgs e)
        {
            // Exactly one panel stays Visible; the others are Collapsed so they give up their
            // layout slot in the StackPanel and the chosen panel is drawn at the top.
            this.page1.Visibility = Visibility.Visible;
            this.page2.Visibility = Visibility.Collapsed;
            this.page3.Visibility = Visibility.Collapsed;
        }

        private void button_Copy_Click(object sender, RoutedEventArgs e)
        {
            this.page1.Visibility = Visibility.Collapsed;
            this.page2.Visibility = Visibility.Visible;
            this.page3.Visibility = Visibility.Collapsed;
        }

      

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                // If Loaded fires again while these panels already belong to this container, Add
                // throws and the empty catch skips the rest of the setup for that call.
                this.frame.Children.Add(page1);
                this.frame.Children.Add(page2);
                this.frame.Children.Add(page3);
                this.page1.VerticalAlignment = VerticalAlignment.Top;
                this.page2.VerticalAlignment = VerticalAlignment.Top;
                this.page3.VerticalAlignment = VerticalAlignment.Top;

                this.page1.Margin = new Thickness(0, 50, 0, 0);
                this.page2.Margin = new Thickness(0, 50, 0, 0);
                this.page3.Margin = new Thickness(0, 50, 0, 0);

                // Hidden, unlike the Collapsed used by the buttons, keeps each panel's layout
                // slot. So page2 and page3 still reserve space below page1 until a button is first
                // clicked.
                this.page1.Visibility = Visibility.Visible;
                this.page2.Visibility = Visibility.Hidden;
                this.page3.Visibility = Visibility.Hidden;
            }
            catch
            {

            }
        }

        private void AdviceBtn_Click(object sender, RoutedEventArgs e)
        {
            this.page1.Visibility = Visibility.Collapsed;
            this.page2.Visibility = Visibility.Collapsed;
            this.page3.Visibility = Visibility.Visible;
        }
    }
}
