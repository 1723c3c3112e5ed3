/*
 * Creates its own view model, linked back to this control, instead of taking one from the caller.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.CloudPhone;

namespace ZalveLix.Views.Main;

/// <summary>
/// 购买
/// </summary>
public partial class BuyView : UserControl
{
    public BuyView()
    {
        DataContext = new BuyViewModel { View = this };
        InitializeComponent();
    }
}
