/*
 * Asks the logged-in user to re-enter their password and reports the result through DialogResult.
 * The constructor loads the user the same way the user info window does. The submit handler
 * compares the entry with the stored password and counts failures on the user record, locking it
 * once the configured limit is reached.
 */
using System.Windows;
using TempManage.Database;
using TempManage.Model;

namespace TempManage
{
    /// <summary>
    /// VerifyPasswordWindow.xaml 的交互逻辑
    /// </summary>
    public partial class VerifyPasswordWindow : Window
    {
        public FdaDbService _FdaService = AppServer._FdaDbService;
        public AppServer _AppServer;
        public User _User;
        public VerifyPasswordWindow(AppServer appServer)
        {
            InitializeComponent();
            _AppServer = appServer;
            if (_AppServer == null)
            {
                Loaded += (s, e) => DialogResult = false;
                return;
            }
            txtUserName.IsEnabled = false;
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
                return;
            }
            MessageBox.Show(TempManage.Properties.Resources.l_317, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            Loaded += (s, e) => DialogResult = false;
        }
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            // A wrong entry increments FailedCount, then always saves and logs the record, whether
            // or not it became locked.
            if (txtPassword.Password.ToString() != _User.Password)
            {
                bool IsLocked = false;
                _User.FailedCount++;
                // Locks when the count reaches FDASetting.LoginErrorCount. With a limit of 3, the
                // wrong entry that brings FailedCount to 3 locks the user, pushes the lock message
                // and closes with false, while earlier misses leave the dialog open for another
                // try.
                if (_User.FailedCount >= _AppServer.FDASetting.LoginErrorCount)
                {
                    _User.IsLocked = true;
                    AppServer.UserLockedPushMessage(_User);
                    IsLocked = true;
                }
                _FdaService.UserUpdate(_User);
                AppServer.InSystemLog(LogType.System, OP.Login, string.Format(TempManage.Properties.Resources.l_377, _User.UserName));
                if (IsLocked)
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_309, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    DialogResult = false;
                }
                else
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_310, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Exclamation, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
                return;
            }
            // A matching password closes the dialog with true.
            DialogResult = true;
        }
    }
}
