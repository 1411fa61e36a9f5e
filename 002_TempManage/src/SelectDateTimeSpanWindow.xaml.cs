/*
 * Lets the user edit a begin and an end time shown as yyyy-MM-dd HH:mm:ss text. The caller passes
 * two timestamps in and, after a true dialog result, reads the parsed values back from BeginTime
 * and EndTime.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TempManage.Utils;
using static TempManage.AppServer;

namespace TempManage
{
    /// <summary>
    /// SelectDateTimeSpanWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SelectDateTimeSpanWindow : Window
    {
        public long BeginTime;
        public long EndTime;
        public SelectDateTimeSpanWindow(long beginTime, long endTime)
        {
            InitializeComponent();

            this.BeginTime = beginTime;
            this.EndTime = endTime;
            txtDataBeginTime.Text = DateTimeUtil.GetDateTime(this.BeginTime).ToString("yyyy-MM-dd HH:mm:ss");
            txtDataEndTime.Text = DateTimeUtil.GetDateTime(this.EndTime).ToString("yyyy-MM-dd HH:mm:ss");
        }
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // Convert.ToDateTime throws FormatException on text it can't parse, and then
            // DialogResult is never set. BeginTime is assigned before the end text is parsed.
            this.BeginTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataBeginTime.Text.Trim()));
            this.EndTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(txtDataEndTime.Text.Trim()));
            this.DialogResult = true;
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
