using System.Windows;

namespace ZalveLix;

public partial class MainWindow : Window
{
    public MainWindowViewModel VM { get; } = new();

    public MainWindow()
    {
        VM.View = this;
        DataContext = VM;
        InitializeComponent();
        VM.ToHome();
    }
}
