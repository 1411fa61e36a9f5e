/*
 * A busy overlay: a half-transparent white Grid with an indeterminate progress bar in its center;
 * because the background is not null, it takes clicks meant for what lies beneath while visible.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace TempManage.WpfControls
{
    /// <summary>
    /// 加载中遮罩：Visibility 可见时盖住窗口并显示进度
    /// </summary>
    public class LoadingControl : Grid
    {
        public LoadingControl()
        {
            Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF));
            Children.Add(new ProgressBar
            {
                IsIndeterminate = true,
                Width = 200,
                Height = 16,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            });
        }
    }
}
