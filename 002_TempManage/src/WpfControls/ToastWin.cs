/*
 * Shows a message in a borderless, topmost, centered window that sizes to its text and closes
 * itself after two seconds.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TempManage.WpfControls
{
    /// <summary>
    /// 提示消息：短时显示后自动关闭
    /// </summary>
    public class ToastWin : Window
    {
        public static void Show(string message)
        {
            // ShowActivated and ShowInTaskbar set to false keep the toast from taking focus or
            // adding a taskbar entry.
            ToastWin toast = new ToastWin
            {
                WindowStyle = WindowStyle.None,
                ResizeMode = ResizeMode.NoResize,
                SizeToContent = SizeToContent.WidthAndHeight,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = false,
                ShowActivated = false,
                Topmost = true,
                Background = new SolidColorBrush(Color.FromRgb(0x40, 0x40, 0x40)),
                Content = new TextBlock { Text = message, Foreground = Brushes.White, Margin = new Thickness(20, 12, 20, 12) }
            };
            // The DispatcherTimer ticks on the thread that created it, so Tick may close the
            // window; stopping the timer first keeps it from firing again.
            DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(2) };
            timer.Tick += (sender, e) =>
            {
                timer.Stop();
                toast.Close();
            };
            toast.Show();
            timer.Start();
        }
    }
}
