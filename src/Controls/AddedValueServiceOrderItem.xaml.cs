/*
 * Shows one order as a card whose details expand and collapse with a check box, and which gains a
 * blue drop shadow while the pointer is over it. When finishPay is 2, it either shows the expired
 * panel or counts down the time left until closeTime. The constructor fills in blank text fields
 * on the order and then makes it the DataContext. The countdown lives in a single DispatcherTimer
 * field that Loaded starts and Unloaded stops.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using ZalveLix.Foundation.Extensions;
using ZalveLix.Foundation.Utils;
using ZalveLix.Models;

namespace ZalveLix.Controls;

public partial class AddedValueServiceOrderItem : UserControl
{
    /// <summary>
    /// Registered under the name "IsSelected" with a default of false; the IsSelected property
    /// below reads and writes through it.
    /// </summary>
    private static DependencyProperty isSelectedProperty =
        DependencyProperty.Register("IsSelected", typeof(bool), typeof(AddedValueServiceOrderItem),
            new PropertyMetadata(false));

    public bool IsSelected
    {
        get => (bool)GetValue(isSelectedProperty);
        set => SetValue(isSelectedProperty, value);
    }

    public OrderModel Order { get; private set; }

    private DispatcherTimer timer;
    public AddedValueServiceOrderItem(OrderModel order)
    {
        InitializeComponent();

        // A null coupon value becomes empty and blank preferential text becomes 无, so the bound
        // fields never show null; these writes land on the same object that Order then holds.
        order.couponValue ??= "";
        if (string.IsNullOrWhiteSpace(order.preferentialContent))
        {
            order.preferentialContent = "无";
        }

        Order = order;
        DataContext = Order;
    }

    /// <summary>
    /// A Height of NaN is WPF's Auto, so checking lets spInfo grow to fit its content, and
    /// unchecking clips it back to a fixed 49.
    /// </summary>
    private void CheckBox_Checked(object sender, RoutedEventArgs e) => spInfo.Height = double.NaN;
    private void CheckBox_Unchecked(object sender, RoutedEventArgs e) => spInfo.Height = 49;

    private void UserControl_MouseEnter(object sender, MouseEventArgs e)
    {
        // A Direction of -90 with a ShadowDepth of 3 puts the shadow just below the card;
        // MouseLeave removes it by setting Effect back to null.
        Effect = new DropShadowEffect
        {
            BlurRadius = 8,
            Color = "#3666F2".Color(),
            Opacity = 0.2,
            ShadowDepth = 3,
            Direction = -90
        };
    }

    private void UserControl_MouseLeave(object sender, MouseEventArgs e)
    {
        Effect = null;
    }

    private void UserControl_Loaded(object sender, RoutedEventArgs e)
    {
        // Both times are in seconds and are multiplied by 10,000,000, the number of 100-nanosecond
        // ticks in a second, before they are compared; SystemTime.Value throws if SystemTime is
        // null.
        if (Order.finishPay == 2)
        {
            // 是否已超时
            var serverTime = V.GetDateTimeUTC1970FromTicks(Order.SystemTime.Value * 10000000L);
            var orderTime = V.GetDateTimeUTC1970FromTicks(Order.closeTime * 10000000L);
            if (orderTime < serverTime)
            {
                // 直接变为已过期
                spTimer.Visibility = Visibility.Hidden;
                // For an expired order the timer panel is Hidden, which keeps its layout space,
                // while spFinishPay is Collapsed and takes none.
                spPay.Visibility = Visibility.Visible;
                spFinishPay.Visibility = Visibility.Collapsed;
            }
            else
            {
                // #待支付
                var dt = orderTime - serverTime;
                var minute = dt.Minutes;
                var second = dt.Seconds;
                // Counts a local copy once per second rather than re-reading the clock. The ??=
                // keeps a repeated Loaded event from starting a second timer; Start resumes the
                // one that Unloaded stopped.
                timer ??= VTimer.Timer(1000, t =>
                {
                    // Example: with 2 min 5 s left, the ticks show 02:04 down to 02:00. The next
                    // tick makes second -1, which borrows to 59 and drops minute to 1, showing
                    // 01:59. lbTimer is written only from this callback.
                    second--;
                    // 分钟走完了但是补位秒存在
                    if (minute > 0 && second < 0)
                    {
                        // 秒位还没走完  增加分钟补位
                        second = 59;
                        if (minute > 0)
                        {
                            minute--;
                        }
                    }

                    // 倒计时走完
                    if (minute == 0 && second <= 0)
                    {
                        second = 0;
                        // At 00:01 the next tick reaches 0 here, so the timer stops and the field
                        // is cleared; a later Loaded then builds a new timer instead of resuming
                        // this one.
                        timer?.Stop();
                        timer = null;
                    }

                    var strTime = $"{minute:00}:{second:00}";
                    lbTimer.Content = strTime;
                });
                timer.Start();
            }
        }

        // spDiskName is switched to Visible only when the order has a disk name; otherwise its
        // visibility is left untouched.
        if (!string.IsNullOrWhiteSpace(Order.diskName))
        {
            spDiskName.Visibility = Visibility.Visible;
        }
    }

    /// <summary>
    /// Stopping here but not clearing the field means a later Loaded event starts the same timer
    /// again, with the time it had left, rather than a new one.
    /// </summary>
    private void UserControl_Unloaded(object sender, RoutedEventArgs e)
    {
        timer?.Stop();
    }
}
