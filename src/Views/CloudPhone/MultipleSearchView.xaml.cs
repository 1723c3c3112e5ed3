using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// MultipleSearchView.xaml 的交互逻辑
    /// </summary>
    public partial class MultipleSearchView : UserControl
    {
        /// <summary>
        /// The view model is created here with View set, so that its Close finds the hosting dialog.
        /// </summary>
        public MultipleSearchView()
        {
            DataContext = new ViewModels.CloudPhone.MultipleSearchViewModel { View = this };
            InitializeComponent();
        }
    }
}
