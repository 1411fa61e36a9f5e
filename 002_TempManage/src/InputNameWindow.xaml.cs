/*
 * Dialog asking for a name: Submit trims the text into OutputName and closes with DialogResult
 * true only if something is left; a blank entry keeps it open, and Cancel closes it with false.
 */
using System;
using System.Windows;

namespace TempManage
{
    /// <summary>
    /// InputNameWindow.xaml 的交互逻辑
    /// </summary>
    public partial class InputNameWindow : Window
    {
        public string OutputName;
        public InputNameWindow()
        {
            InitializeComponent();
        }

        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                this.OutputName = this.txtName.Text.Trim();
                if (!string.IsNullOrEmpty(this.OutputName))
                {
                    this.DialogResult = true;
                }
            }
            catch (Exception)
            {

            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}
