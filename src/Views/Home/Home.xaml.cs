using System.Windows.Controls;

namespace ZalveLix.Views.Home
{
    /// <summary>
    /// The home page; the monitor reaches its phone list through Instance.
    /// </summary>
    public partial class Home : UserControl
    {
        public static Home Instance { get; private set; }

        public Home()
        {
            Instance = this;
            DataContext = new HomeViewModel();
            InitializeComponent();
        }
    }
}
