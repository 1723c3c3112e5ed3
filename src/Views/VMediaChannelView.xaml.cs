/*
 * A window that shows one cloud phone and turns local input into view-model calls. Keys and typed
 * text go to KeyDown, KeyUp and SendText. A left-button drag on the screen element becomes one
 * touch: a down, moves, then an up, in the element's coordinates. The constructor links the view
 * model and hooks Loaded, Closed and the idle timer. Loaded starts the timer and Closed stops it,
 * frees any touch id still held, removes the phone's id from V.OpenedWindows and notifies the view
 * model. Every preview input resets the idle clock that the timer checks.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ZalveLix.Foundation.AndroidTouch;
using ZalveLix.Pages.CloudPhone;

namespace ZalveLix.Views;

public partial class VMediaChannelView : Window
{
    /// <summary>
    /// The timer only checks the idle time, so the prompt can appear up to 10 seconds after the
    /// limit passes.
    /// </summary>
    private readonly DispatcherTimer idleTimer = new() { Interval = TimeSpan.FromSeconds(10) };
    private DateTime lastInput = DateTime.Now;
    /// <summary>
    /// A value of -1 means no finger is down; otherwise it holds an id from TouchIdManager.
    /// </summary>
    private int touchId = -1;
    /// <summary>
    /// The last point sent, after clamping. It is used for the move threshold and for the lift when
    /// capture is lost.
    /// </summary>
    private Point lastTouch;

    public VMediaChannelViewModel ViewModel { get; }

    public VMediaChannelView(VMediaChannelViewModel viewModel)
    {
        ViewModel = viewModel;
        ViewModel.View = this;
        DataContext = viewModel;
        InitializeComponent();
        VMediaChannelViewModel.Set(this, viewModel.Phone.id, viewModel.IsSynchronize);
        Loaded += VMediaChannelView_Loaded;
        Closed += VMediaChannelView_Closed;
        idleTimer.Tick += IdleTimer_Tick;
    }

    private void VMediaChannelView_Loaded(object sender, RoutedEventArgs e)
    {
        ViewModel.Loaded();
        screen.Focus();
        idleTimer.Start();
        if (ViewModel.Phone.overdue)
            VMaskLayer.Show("ADViewPopup", new GotoRenewalDialog { phoneObj = ViewModel.Phone }, this);
    }

    private void VMediaChannelView_Closed(object sender, EventArgs e)
    {
        idleTimer.Stop();
        if (touchId >= 0) TouchIdManager.Release(touchId);
        V.OpenedWindows.TryRemove(ViewModel.Phone.id, out _);
        ViewModel.Unloaded(this);
        ViewModel.Closed?.Invoke();
    }

    /// <summary>
    /// After the configured minutes without input, asks whether to stay; no answer or Cancel
    /// closes the window.
    /// </summary>
    private void IdleTimer_Tick(object sender, EventArgs e)
    {
        var minutes = VSettings.Get().NoneOpMinutes;
        // A setting of zero or less turns the idle check off.
        if (minutes <= 0 || DateTime.Now - lastInput < TimeSpan.FromMinutes(minutes))
            return;

        // The timer is stopped while the modal dialog runs, so no further tick can open a second
        // prompt inside its nested message loop.
        idleTimer.Stop();
        var dialog = new NoneOpWindow { Owner = this, Title = "提示", SizeToContent = SizeToContent.WidthAndHeight, WindowStartupLocation = WindowStartupLocation.CenterOwner };
        dialog.xTitle.Content = ViewModel.Phone.diskName;
        dialog.lblContent.Text = $"您已{minutes}分钟未操作云手机，是否继续使用？";
        dialog.btnOK.Content = "继续使用";
        dialog.ShowDialog();
        if (dialog.isExit)
        {
            Close();
            return;
        }

        // The clock is reset after the user chooses to stay, so the next prompt needs a full new
        // idle period.
        lastInput = DateTime.Now;
        idleTimer.Start();
    }

    private void Window_PreviewInput(object sender, InputEventArgs e)
    {
        lastInput = DateTime.Now;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
        if (e.OriginalSource is TextBox) return;
        e.Handled = ViewModel.KeyDown(e.Key);
    }

    private void Window_KeyUp(object sender, KeyEventArgs e)
    {
        if (e.OriginalSource is TextBox) return;
        ViewModel.KeyUp(e.Key);
    }

    private void Window_TextInput(object sender, TextCompositionEventArgs e)
    {
        // Carriage return, backspace and escape characters are not sent as text; those keys are
        // left to the KeyDown path.
        if (e.OriginalSource is TextBox || e.Text is "\r" or "\b" or "\u001b") return;
        ViewModel.SendText(e.Text);
    }

    private void Screen_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        screen.Focus();
        // Only one touch is active at a time. Mouse capture keeps move and up events coming even
        // when the pointer leaves the screen, so a failed capture starts no touch.
        if (touchId >= 0 || !screen.CaptureMouse()) return;
        touchId = TouchIdManager.Allocate();
        Touch(KeyTouch.ACTION_DOWN, e.GetPosition(screen));
    }

    private void Screen_MouseMove(object sender, MouseEventArgs e)
    {
        if (touchId < 0) return;
        var p = e.GetPosition(screen);
        // Moves under 3 pixels of combined X and Y distance are dropped. For example, from (10,10)
        // to (11,11) is 2 and is skipped, while (12,11) is 3 and is sent.
        if (Math.Abs(p.X - lastTouch.X) + Math.Abs(p.Y - lastTouch.Y) < 3) return;
        Touch(KeyTouch.ACTION_MOVE, p);
    }

    private void Screen_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        if (touchId < 0) return;
        Touch(KeyTouch.ACTION_UP, e.GetPosition(screen));
        TouchIdManager.Release(touchId);
        // touchId is reset before the capture is released. Releasing raises LostMouseCapture,
        // which then sees -1 and does not send a second up.
        touchId = -1;
        screen.ReleaseMouseCapture();
    }

    /// <summary>
    /// Losing the mouse mid-drag lifts the finger where it last was.
    /// </summary>
    private void Screen_LostMouseCapture(object sender, MouseEventArgs e)
    {
        if (touchId < 0) return;
        Touch(KeyTouch.ACTION_UP, lastTouch);
        TouchIdManager.Release(touchId);
        touchId = -1;
    }

    private void Touch(int action, Point p)
    {
        var w = screen.ActualWidth;
        var h = screen.ActualHeight;
        // The point is clamped to the element's bounds, and the size is sent truncated. For
        // example, with a width of 360.6 and X at 400, it sends x 360 with width 360.
        lastTouch = new Point(Math.Clamp(p.X, 0, w), Math.Clamp(p.Y, 0, h));
        ViewModel.SendTouch(action, (int)lastTouch.X, (int)lastTouch.Y, (int)w, (int)h, touchId);
    }
}
