/*
 * Shows the logged-in user's details as read-only and lets them change their password. The
 * constructor loads the user through the shared FdaDbService by AppServer.LoginUserID and keeps it
 * in _User. The save handler checks the entered passwords against format rules and against that
 * user record, then writes the changed record back. Any failure closes the dialog with
 * DialogResult false.
 */
using System;
using System.Windows;
using TempManage.Database;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage
{
    /// <summary>
    /// UserInfoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class UserInfoWindow : Window
    {
        public FdaDbService _FdaService = AppServer._FdaDbService;
        public AppServer _AppServer;
        public User _User;
        public UserInfoWindow(AppServer appServer)
        {
            InitializeComponent();
            _AppServer = appServer;
            // DialogResult cannot be set before the window is shown as a dialog, so each early
            // exit defers it to Loaded, which closes the dialog as soon as it appears.
            if (_AppServer == null)
            {
                Loaded += (s, e) => DialogResult = false;
                return;
            }
            txtUserName.IsEnabled = false;
            txtFullName.IsEnabled = false;
            txtCreateTime.IsEnabled = false;
            // A LoginUserID above zero is treated as a logged-in user; zero or less falls through
            // to the message at the end.
            if (AppServer.LoginUserID > 0)
            {
                _User = _FdaService.GetUser(AppServer.LoginUserID);
                if (_User is null)
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_308, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    Loaded += (s, e) => DialogResult = false;
                    return;
                }
                txtUserName.Text = _User.UserName;
                txtFullName.Text = _User.FullName;
                txtCreateTime.Text = _AppServer.GetDateTime(_User.CreateTime);
                return;
            }
            MessageBox.Show(TempManage.Properties.Resources.l_317, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            Loaded += (s, e) => DialogResult = false;
        }
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The checks run in a fixed order and stop at the first failure, each with its own
                // message: old password present, new password format, confirmation match, and then
                // old password equal to the stored one.
                if (string.IsNullOrEmpty(txtOldPassword.Password.ToString()))
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_318, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                // The new password must be 6 to 15 characters with no line breaks, including at
                // least one digit and one ASCII letter; \A and \z anchor the whole string. For
                // example, abc123 passes, abcdef fails for lacking a digit, and a1 fails for
                // length.
                if (!System.Text.RegularExpressions.Regex.IsMatch(txtPassword.Password.ToString(), @"\A(?=.*[0-9])(?=.*[a-zA-Z]).{6,15}\z", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace))
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_319, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                if (txtPassword.Password.ToString() != txtConfirmPassword.Password.ToString())
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_320, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                if(_User.Password != txtOldPassword.Password)
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_321, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                // The record is changed in memory before saving, with the change time stored as a
                // timestamp from DateTimeUtil. On success the change is logged and the dialog
                // closes with true.
                _User.Password = txtPassword.Password.ToString();
                _User.LastUpdatePassword = DateTimeUtil.GetTimestamp(DateTime.Now);
                if (_FdaService.UserUpdate(_User))
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_322, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    AppServer.InSystemLog(LogType.System, OP.UserEdit, TempManage.Properties.Resources.l_375);
                    DialogResult = true;
                }
                else
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_323, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    DialogResult = false;
                }
            }
            catch (Exception)
            {
                // An exception anywhere above gets the same message as a failed update and closes
                // the dialog with false.
                MessageBox.Show(TempManage.Properties.Resources.l_323, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                DialogResult = false;
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
