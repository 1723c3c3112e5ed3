/*
 * Creates its own view model, sets this control as its View, then loads the markup.
 */
using System.Windows.Controls;
using ZalveLix.ViewModels.Main;

namespace ZalveLix.Views.Main;

/// <summary>
/// 设置
/// </summary>
public partial class OptionsView : UserControl
{
    public OptionsView()
    {
        DataContext = new OptionsViewModel { View = this };
        InitializeComponent();
    }
}
