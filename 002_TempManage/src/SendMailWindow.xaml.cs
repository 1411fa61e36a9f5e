/*
 * Gathers mail details into public fields that the caller reads after the dialog returns true:
 * recipient, subject, body and whether to attach PDF and CSV.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace TempManage
{
    /// <summary>
    /// SendMailWindow.xaml 的交互逻辑
    /// </summary>
    public partial class SendMailWindow : Window
    {
        public string ReceiveEmail;
        public string Subject;
        public bool PDF;
        public bool CSV;
        public string MsgContent;
        public SendMailWindow()
        {
            InitializeComponent();
        }
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                ReceiveEmail = txtReceiveEmail.Text.Trim();
                Subject = txtSubject.Text.Trim();
                // IsChecked is a nullable bool, so an unchecked or indeterminate box gives false.
                PDF = ccbPDF.IsChecked == true ? true : false;
                CSV = ccbCSV.IsChecked == true ? true : false;
                MsgContent = txtContent.Text.Trim();
                // If anything above throws, the catch ignores it and DialogResult stays unset, so
                // the dialog stays open.
                DialogResult = true;
            }
            catch (Exception ex)
            {                                
            }            
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
