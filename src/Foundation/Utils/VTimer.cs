/*
 * Starts a dispatcher timer whose first tick comes after one interval. The callback gets the timer
 * so it can stop itself, since nothing here stops it.
 */
using System.Windows.Threading;

namespace ZalveLix.Foundation.Utils
{
    public static class VTimer
    {
        /// <summary>
        /// 创建并启动一个 UI 线程计时器，每 ms 毫秒调用一次 tick。
        /// </summary>
        public static DispatcherTimer Timer(int ms, Action<DispatcherTimer> tick)
        {
            var timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(ms) };
            timer.Tick += (_, _) => tick(timer);
            timer.Start();
            return timer;
        }
    }
}
