/*
 * Makes a user set a new password in place of the current one: the entry must match a pattern,
 * equal its confirmation and differ from the stored password before the user row is updated
 * through the shared FdaDbService. On success the change is logged, MainWindow opens and this
 * window closes; any failure shows a message box and leaves the window open.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TempManage.Database;
using TempManage.Model;
using TempManage.Utils;

namespace TempManage
{
    /// <summary>
    /// FirstPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class FirstPasswordWindow : Window
    {
        public User _User;
        /// <summary>
        /// Same static instance as AppServer._FdaDbService, so the database set up in
        /// AppServer.Start is reused.
        /// </summary>
        public FdaDbService _FdaService = AppServer._FdaDbService;

        public FirstPasswordWindow(User m)
        {
            InitializeComponent();
            this._User = m;
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Needs 6 to 15 characters with at least one digit and one ASCII letter: "abc123"
                // passes, "abcdef" and "ab1" fail.
                if (!System.Text.RegularExpressions.Regex.IsMatch(txtPassword.Password.ToString(), @"\A(?=.*[0-9])(?=.*[a-zA-Z]).{6,15}\z", System.Text.RegularExpressions.RegexOptions.Multiline | System.Text.RegularExpressions.RegexOptions.IgnorePatternWhitespace))
                {
                    MessageBox.Show(Properties.Resources.l_319, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                if (txtPassword.Password.ToString() != txtConfirmPassword.Password.ToString())
                {
                    MessageBox.Show(Properties.Resources.l_320, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                // Compared as plain text with the stored Password, so reusing the current password
                // is refused.
                if (this._User.Password == txtPassword.Password.ToString())
                {
                    MessageBox.Show(Properties.Resources.l_431, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                this._User.Password = txtPassword.Password.ToString();
                // Both stamps get the current time through DateTimeUtil.GetTimestamp.
                this._User.LastUpdatePassword = DateTimeUtil.GetTimestamp(DateTime.Now);
                this._User.LastLoginTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                if (this._FdaService.UserUpdate(this._User))
                {
                    MessageBox.Show(Properties.Resources.l_322, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Asterisk, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    // Logged under AppServer.LoginUserID; when that is 0 nothing is written.
                    AppServer.InSystemLog(LogType.System, OP.UserEdit, Properties.Resources.l_375);

                    // MainWindow is shown before Close, so an open window remains when this one
                    // closes.
                    Window window = new MainWindow();
                    window.Show();
                    this.Close();
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_323, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }
    }
}
