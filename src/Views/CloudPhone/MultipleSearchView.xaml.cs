using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// MultipleSearchView.xaml 的交互逻辑
    /// </summary>
    public partial class MultipleSearchView : UserControl
    {
        /// <summary>
        /// Code-behind holds no logic; everything is bound in XAML.
        /// </summary>
        public MultipleSearchView()
        {
            InitializeComponent();
        }
    }
}
