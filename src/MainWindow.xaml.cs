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
        // Unless the options say to exit directly, closing hides the window and the program stays in the tray.
        Closing += (_, e) =>
        {
            if (V.UserOptions.WhetherToExitDirectly) return;
            e.Cancel = true;
            Hide();
            NotifyHandler.ShowIcon();
        };
    }
}
