using System.Windows;

namespace ZalveLix.Pages.User;

/// <summary>
/// Shows the agreement text of the given index, fetched from the service.
/// </summary>
public partial class Agreement : Window
{
    private readonly string index;

    public Agreement(string index)
    {
        this.index = index;
        InitializeComponent();
        Owner = V.MainWindow;
    }

    private async void Window_Loaded(object sender, RoutedEventArgs e)
    {
        var result = await VLogic.GetAgreement(index);
        if (result?.IsSuccess != true)
        {
            txtContent.Text = result?.msg ?? "协议加载失败";
            return;
        }
        Title = result.As<string>("data.title");
        txtContent.Text = result.As<string>("data.content");
    }
}
