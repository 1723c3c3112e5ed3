/*
 * Sets View and DataContext before InitializeComponent so the markup's bindings find the model.
 */
using System.Windows.Controls;

namespace ZalveLix.Views;

public partial class ClipboardStatusListView : UserControl
{
    public ClipboardStatusListView(ClipboardStatusListViewModel vm)
    {
        vm.View = this;
        DataContext = vm;
        InitializeComponent();
    }
}
