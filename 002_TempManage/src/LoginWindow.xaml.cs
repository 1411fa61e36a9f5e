/*
 * Checks a typed user name and password against the user record from AppServer's shared FDA
 * database service. On success it opens either a first-password window or the main window. The
 * constructor loads FDASetting from the config file, or a default instance if there is none; its
 * LoginErrorCount decides how many wrong passwords lock an account. Each rejected attempt shows a
 * warning and re-enables the login button. Lock and failure-count changes are saved through
 * UserUpdate and logged through AppServer.InSystemLog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TempManage.Database;
using TempManage.Model;
using Newtonsoft.Json;
using TempManage.Utils;
using System.Xml.Serialization;
using TempManage.FDA;
using TempManage.Properties;
using static TempManage.AppServer;

namespace TempManage
{
    /// <summary>
    /// LoginWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LoginWindow : Window
    {
        /// <summary>
        /// Set to a non-null instance by the constructor, since a missing config falls back to a
        /// new FDASetting.
        /// </summary>
        public FDASetting _FDASetting;
        public XmlSerializer FDASettingXmlConvert = new XmlSerializer(typeof(FDASetting));
        /// <summary>
        /// Taken from AppServer's static _FdaDbService when the window is created; all user lookups
        /// and updates below go through it.
        /// </summary>
        public FdaDbService _FdaService = _FdaDbService;
        public LoginWindow()
        {
            InitializeComponent();

            FDASetting fdaSetting = AppConfigUtil.GetFDASettingConfigFile();
            if (fdaSetting == null)
            {
                fdaSetting = new FDASetting();
            }
            _FDASetting = fdaSetting;
        }
        #region 登入

        /// <summary>
        /// 登入
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnLogin_Click(object sender, RoutedEventArgs e)
        {
            // The button stays disabled during the attempt; each rejecting branch and the catch
            // re-enable it, while the success path closes the window instead.
            btnLogin.IsEnabled = false;
            try
            {
                #region 验证登入数据
                if (string.IsNullOrEmpty(txtUserName.Text.Trim()))
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_306,TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnLogin.IsEnabled = true;
                    return;
                }
                // Blank checks use trimmed text, so a whitespace-only password is refused here,
                // but the comparison below uses the password untrimmed and surrounding spaces must
                // match.
                if (string.IsNullOrEmpty(txtPassword.Password.Trim()))
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_307,TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnLogin.IsEnabled = true;
                    return;
                }
                #endregion

                #region 判断用户
                string userName = txtUserName.Text.Trim();
                string password = txtPassword.Password;

                User user = _FdaService.GetUserByName(userName);
                if (user == null)
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_308,TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnLogin.IsEnabled = true;
                    return;
                }
                else if (user.IsLocked)
                {
                    // The lock is checked before the password, so a locked account is refused and
                    // logged even when the right password is given.
                    MessageBox.Show(TempManage.Properties.Resources.l_309, TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    btnLogin.IsEnabled = true;
                    AppServer.InSystemLog(LogType.System, OP.Login, String.Format(TempManage.Properties.Resources.l_376, user.ID, user.UserName));
                    return;
                }
                else if (user.Password != password)
                {
                    MessageBox.Show(TempManage.Properties.Resources.l_310,TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    // Example with LoginErrorCount 3: two wrong attempts raise FailedCount to 1
                    // and 2, and the third reaches 3 >= 3 and locks the account. A LoginErrorCount
                    // of 0 or 1 locks on the first failure.
                    user.FailedCount += 1;
                    if (user.FailedCount >= _FDASetting.LoginErrorCount)
                    {
                        user.IsLocked = true;
                        AppServer.UserLockedPushMessage(user);
                    }
                    // Saved whether or not the account locked, so the failure count carries over
                    // to later attempts.
                    _FdaService.UserUpdate(user);
                    if (user.IsLocked)
                    {
                        MessageBox.Show(TempManage.Properties.Resources.l_309,TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    }
                    btnLogin.IsEnabled = true;
                    AppServer.InSystemLog(LogType.System, OP.Login, user.ID, 0, String.Format(TempManage.Properties.Resources.l_377, user.UserName));
                    return;
                }
                else
                {
                    bool isFirstLogin = false;
                    // A plain User whose LastLoginTime is within 2000 timestamp units of
                    // CreateTime counts as a first login; other user types never do. On that path
                    // LastLoginTime is left unchanged, so the check keeps matching until something
                    // else updates it.
                    if (user.UserType == UserType.User && Math.Abs(user.LastLoginTime - user.CreateTime) < 2 * 1000)
                    {
                        isFirstLogin = true;
                    }
                    else
                    {
                        user.LastLoginTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                    }
                    // A correct password resets the counter, so locking needs LoginErrorCount
                    // failures in a row.
                    user.FailedCount = 0;
                    _FdaService.UserUpdate(user);
                    AppServer.InSystemLog(LogType.System, OP.Login, user.ID, 0, String.Format(TempManage.Properties.Resources.l_378, user.UserName));
                    // The static login fields are filled before the next window is constructed, so
                    // that window can read them from AppServer.
                    AppServer.LoginUserID = user.ID;
                    AppServer.LoginUserName = user.UserName;
                    AppServer.LoginUserPermissions = user.Permissions;
                    AppServer.LoginUserEndorsements = user.Endorsements;
                    AppServer.LoginUser = user;

                    if (isFirstLogin)
                    {
                        FirstPasswordWindow window = new FirstPasswordWindow(user);
                        window.Show();
                    }
                    else
                    {
                        MainWindow window = new MainWindow();
                        window.Show();
                    }    
                    this.Close();
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any exception from the lookup, the update or window creation lands here;
                // re-enabling the button lets the user try again.
                MessageBox.Show(TempManage.Properties.Resources.l_311,TempManage.Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                btnLogin.IsEnabled = true;
            }
        }
        #endregion

        #region 关闭
        /// <summary>
        /// 关闭
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Closing the window is followed by an explicit Shutdown, so the application ends
                // from the login screen; exceptions here are ignored.
                this.Close();
                Application.Current.Shutdown();
            }
            catch (Exception ex)
            {
               
            }            
        }
        #endregion
    }


}
