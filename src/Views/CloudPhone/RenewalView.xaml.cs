/*
 * A plain UserControl that only loads its XAML and sets no view model here.
 */
using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// RenewalView.xaml 的交互逻辑
    /// </summary>
    public partial class RenewalView : UserControl
    {
        public RenewalView()
        {
            InitializeComponent();
        }
    }
}
