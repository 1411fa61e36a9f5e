using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace TempManage
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// 载入界面 MainWindowLayout.xaml，按名称填入控件字段，挂接事件
        /// </summary>
        private void InitializeComponent()
        {
            Title = "TempManage";
            Width = 1100;
            Height = 760;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            FrameworkElement layout = (FrameworkElement)Application.LoadComponent(new Uri("/TempManage;component/mainwindowlayout.xaml", UriKind.Relative));
            Content = layout;
            foreach (FieldInfo field in typeof(MainWindow).GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
            {
                if (field.IsAssembly)
                {
                    field.SetValue(this, layout.FindName(field.Name));
                }
            }

            HookLayoutEvents();
            pagerData.FirstPage += pagerData_FirstPage;
            pagerData.PreviousPage += pagerData_PreviousPage;
            pagerData.NextPage += pagerData_NextPage;
            pagerData.LastPage += pagerData_LastPage;
            pagerSystemLog.FirstPage += pagerSystemLog_FirstPage;
            pagerSystemLog.PreviousPage += pagerSystemLog_PreviousPage;
            pagerSystemLog.NextPage += pagerSystemLog_NextPage;
            pagerSystemLog.LastPage += pagerSystemLog_LastPage;
            ((CheckBox)layout.FindName("dgDataAllSelet")).Click += dgDataAllSelet_Click;
        }
    }
}
