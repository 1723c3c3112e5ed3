using System.Windows.Controls;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// MultiSelectCountView.xaml 的交互逻辑
    /// </summary>
    public partial class MultiSelectCountView : UserControl
    {
        /// <summary>
        /// The view model is created here with View set, so that its Close finds the hosting dialog.
        /// </summary>
        public MultiSelectCountView()
        {
            DataContext = new ViewModels.CloudPhone.MultiSelectCountViewModel { View = this };
            InitializeComponent();
        }
           
    }
}
