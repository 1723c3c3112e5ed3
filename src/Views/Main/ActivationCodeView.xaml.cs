using System.Windows.Controls;
using ZalveLix.ViewModels.Main;

namespace ZalveLix.Views.Main;

/// <summary>
/// 激活码: the codes are typed into rtbCodes, whose document the view model reads.
/// </summary>
public partial class ActivationCodeView : UserControl
{
    public ActivationCodeView()
    {
        var vm = new ActivationCodeViewModel { View = this };
        DataContext = vm;
        InitializeComponent();
        vm.GetFlowDocument = () => rtbCodes.Document;
    }
}
