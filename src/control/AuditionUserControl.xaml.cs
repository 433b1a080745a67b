/*
 * Card showing one voice actor; the AuditionPerson passed in becomes the DataContext for the
 * markup's bindings.
 */
using System.Windows.Controls;
using elteNia.model;

namespace elteNia.control
{
    /// <summary>
    /// 配音老师样音卡片
    /// </summary>
    public partial class AuditionUserControl : UserControl
    {
        public AuditionUserControl(AuditionPerson person)
        {
            InitializeComponent();
            this.DataContext = person;
        }
    }
}
