/*
 * Countdown window that closes itself unless OK or Cancel is pressed first, with isExit reporting
 * the outcome. A one-second DispatcherTimer runs only while the window is loaded, and each tick
 * rewrites the cancel button's caption with the seconds left.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Window = System.Windows.Window;

namespace ZalveLix.Pages.CloudPhone;

public partial class NoneOpWindow : Window
{
    private readonly DispatcherTimer timer;
    /// <summary>
    /// True after Cancel or when the countdown ends; false after OK or any other close.
    /// </summary>
    public bool isExit { get; private set; }
    private uint secondsLeft = 10;

    public NoneOpWindow()
    {
        InitializeComponent();
        Loaded += NoneOpWindow_Loaded;
        Unloaded += NoneOpWindow_Unloaded;
        timer = new DispatcherTimer();
        timer.Interval = TimeSpan.FromSeconds(1);
        timer.Tick += Timer_Tick;
    }

    private void NoneOpWindow_Loaded(object sender, RoutedEventArgs e)
    {
        timer.Start();
    }

    private void NoneOpWindow_Unloaded(object sender, RoutedEventArgs e)
    {
        timer.Stop();
    }

    private void Timer_Tick(object sender, EventArgs e)
    {
        // secondsLeft starts at 10, so ticks 1 to 10 show 10 down to 1 and the eleventh tick,
        // about 11 seconds after load, closes the window; checking zero before decrementing also
        // stops the uint from wrapping.
        if (secondsLeft == 0)
        {
            isExit = true;
            Close();
            return;
        }

        btnCancel.Content = $"退出({secondsLeft}秒)";
        secondsLeft--;
    }


    private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        // Called only from a left-button-down handler, which DragMove requires.
        DragMove();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        isExit = true;
        Close();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        isExit = false;
        Close();
    }
}
