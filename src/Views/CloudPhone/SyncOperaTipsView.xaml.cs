/*
 * A tip dialog whose button closes the hosting window. If the checkbox is ticked, it also writes
 * id 1 with sync_op 1 into the local SQLite tips table.
 */
using System.Windows;
using System.Windows.Controls;
using ZalveLix.Foundation;

namespace ZalveLix.Views.CloudPhone
{
    /// <summary>
    /// SyncOperaTipsView.xaml 的交互逻辑
    /// </summary>
    public partial class SyncOperaTipsView : UserControl
    {
        /// <summary>
        /// Looked up on every access, so it finds the dialog that hosts this control at click time.
        /// </summary>
        private Window Window => VDialogPageView.Get(this);
        public SyncOperaTipsView()
        {
            InitializeComponent();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Window.Close();
            if (ckSelected.IsChecked.Value == true)
            {
                VSQLite.ExecuteNonQuery($"replace into tips(id,sync_op) values('1','1')");
            }
        }
    }
}
