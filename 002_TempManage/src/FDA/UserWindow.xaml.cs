/*
 * Adds a new account or edits an existing one, and also serves as the first-registration screen.
 * The constructor chooses add or edit mode from whether a User is passed and prepares the
 * controls. The save handler validates the form, creates or updates the User through the database
 * service, shows a message and writes a system log entry. _User is the mode flag: null means add,
 * otherwise it is the object being edited. _IsFirstRegister decides whether save and cancel end a
 * dialog or move on to the login window or application shutdown.
 */
using System;
using System.Collections.Generic;
using TempManage.Model;
using System.Text.RegularExpressions;
using TempManage.Utils;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using OxyPlot;
using OxyPlot.Series;
using System.Timers;
using TempManage.Database;
using TempManage.Properties;

namespace TempManage.FDA
{
    /// <summary>
    /// 用户窗口
    /// </summary>
    public partial class UserWindow : Window
    {
        #region 变量
        /// <summary>
        /// 数据库服务接口对象
        /// </summary>
        public FdaDbService _FdaService = AppServer._FdaDbService;

        /// <summary>
        /// 原始对象信息
        /// </summary>
        public User _User = null;

        /// <summary>
        /// 是否是第一次注册
        /// </summary>
        public bool _IsFirstRegister = false;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public UserWindow(User user, bool isFirstRegister)
        {
            InitializeComponent();

            _IsFirstRegister = isFirstRegister;

            try
            {
                int num = 0;
                List<User> users = _FdaService.GetUsers(1, 1000, "", out num);
                // With no existing users, the account being created is forced to the first radio
                // button (Administrator) and the choice is locked, so it cannot be made an
                // ordinary user. A failing query is swallowed and leaves the radio buttons
                // unchanged.
                if (users == null || users.Count == 0)
                {
                    rbtnUserType1.IsChecked = true;
                    rbtnUserType2.IsChecked = false;

                    rbtnUserType1.IsEnabled = false;
                    rbtnUserType2.IsEnabled = false;
                }
            }
            catch (Exception)
            {
            }

            // Add mode makes the names and both password boxes editable and hides the
            // change-password check box, because save always validates a password for a new
            // account.
            if (user == null)
            {
                Title = Properties.Resources.l_336;
                //添加
                txtUserName.IsEnabled = true;
                txtFullName.IsEnabled = true;

                ccbIsUpdatePassword.Visibility = Visibility.Collapsed;
                txtPassword.IsEnabled = true;
                txtConfirmPassword.IsEnabled = true;
            }
            else
            {
                // Edit mode makes the name fields read-only and keeps the password boxes disabled
                // until the change-password box is ticked (see ccbIsUpdatePassword_Click).
                Title = Properties.Resources.l_337;
                //编辑
                txtUserName.IsEnabled = false;
                txtFullName.IsEnabled = false;

                ccbIsUpdatePassword.Visibility = Visibility.Visible;
                txtPassword.IsEnabled = false;
                txtConfirmPassword.IsEnabled = false;

                txtUserName.Text = user.UserName;
                txtFullName.Text = user.FullName;
                txtJob.Text = user.Job;
                if (user.UserType == UserType.Administrator)
                {
                    rbtnUserType1.IsChecked = true;
                }
                else
                {
                    rbtnUserType2.IsChecked = true;
                }

                // The account with ID 1 keeps its current type: its radio buttons are disabled, so
                // save writes the same type back.
                if (user.ID == 1)
                {
                    rbtnUserType1.IsEnabled = false;
                    rbtnUserType2.IsEnabled = false;
                }

                // Keeping the reference switches btnSave_Click into edit mode, and save writes the
                // form values into this same object.
                _User = user;
            }
        }
        #endregion

        #region 事件
        /// <summary>
        /// 保存按键单击响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // The user name must be 4 to 15 ASCII letters or digits: 'ab12' passes, while 'abc'
            // (too short) and 'user_1' (underscore) fail. Checks run in order and stop at the
            // first failure, leaving the window open.
            if (!Regex.IsMatch(txtUserName.Text.ToString(), "^[A-Za-z0-9]{4,15}$"))
            {
                MessageBox.Show(Properties.Resources.l_361, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }
            if (string.IsNullOrEmpty(txtFullName.Text.ToString()))
            {
                MessageBox.Show(Properties.Resources.l_362, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                return;
            }

            bool result = false;
            if (_User == null)
            {
                // The password needs at least one digit and one ASCII letter, and 6 to 15
                // characters in total. The two lookaheads are checked from \A: 'abc123' passes,
                // while 'abcdef' and '123456' fail.
                if (!Regex.IsMatch(txtPassword.Password.ToString(), @"\A(?=.*[0-9])(?=.*[a-zA-Z]).{6,15}\z", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace))
                {
                    MessageBox.Show(Properties.Resources.l_319, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                // A confirmation that differs from the password returns before anything is saved.
                if (txtPassword.Password.ToString() != txtConfirmPassword.Password.ToString())
                {
                    MessageBox.Show(Properties.Resources.l_320, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }

                User newUser = new User();
                // A checked first radio button gives Administrator. Any other state, including an
                // unset one, gives UserType.User.
                newUser.UserType = rbtnUserType1.IsChecked.GetValueOrDefault() ? UserType.Administrator : UserType.User;
                newUser.UserName = txtUserName.Text.ToString();
                newUser.Password = txtPassword.Password.ToString();
                newUser.FullName = txtFullName.Text.ToString();
                newUser.Job = string.IsNullOrEmpty(txtJob.Text.ToString()) ? "" : txtJob.Text.ToString();
                // Success and failure each show a message and log the user name. Only success sets
                // result, so a failed add keeps the window open for another try.
                if (_FdaService.UserAdd(newUser))
                {
                    result = true;

                    MessageBox.Show(Properties.Resources.l_363, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                    AppServer.InSystemLog(LogType.System, OP.UserAdd, string.Format(Properties.Resources.l_371, newUser.UserName));
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_364, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                    AppServer.InSystemLog(LogType.System, OP.UserAdd, string.Format(Properties.Resources.l_372, newUser.UserName));
                }
            }
            else
            {
                // Form values are written into _User before the password checks and before
                // UserUpdate. An early return or a failed update therefore still leaves the
                // caller's object changed in memory.
                _User.UserType = rbtnUserType1.IsChecked.GetValueOrDefault() ? UserType.Administrator : UserType.User;
                _User.FullName = txtFullName.Text.ToString();
                _User.Job = string.IsNullOrEmpty(txtJob.Text.ToString()) ? "" : txtJob.Text.ToString();
                // The password is replaced only while the box is ticked. Otherwise the stored
                // password and LastUpdatePassword are left as they were.
                if (ccbIsUpdatePassword.IsChecked.GetValueOrDefault())
                {
                    if (!Regex.IsMatch(txtPassword.Password.ToString(), @"\A(?=.*[0-9])(?=.*[a-zA-Z]).{6,15}\z", RegexOptions.Multiline | RegexOptions.IgnorePatternWhitespace))
                    {
                        MessageBox.Show(Properties.Resources.l_319, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return;
                    }
                    if (txtPassword.Password.ToString() != txtConfirmPassword.Password.ToString())
                    {
                        MessageBox.Show(Properties.Resources.l_320, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        return;
                    }
                    _User.Password = txtPassword.Password.ToString();
                    _User.LastUpdatePassword = DateTimeUtil.GetTimestamp(DateTime.Now);
                }

                if (_FdaService.UserUpdate(_User))
                {
                    result = true;

                    MessageBox.Show(Properties.Resources.l_365, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                    AppServer.InSystemLog(LogType.System, OP.UserEdit, string.Format(Properties.Resources.l_373, _User.UserName));
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_366, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);

                    AppServer.InSystemLog(LogType.System, OP.UserEdit, string.Format(Properties.Resources.l_374, _User.UserName));
                }

            }

            if (result)
            {
                // In first registration the window opens a new login window and closes itself.
                // Otherwise setting DialogResult to true closes the dialog and reports success to
                // the caller.
                if (_IsFirstRegister)
                {
                    LoginWindow loginWindow = new LoginWindow();
                    loginWindow.Show();
                    Close();
                }
                else
                {
                    DialogResult = true;
                }
            }
        }

        /// <summary>
        /// 取消按键单击响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Cancelling the first registration ends the whole application instead of returning a
            // result to a caller.
            if (_IsFirstRegister)
            {
                this.Close();
                Application.Current.Shutdown();
            }
            else
            {
                DialogResult = false;
            }
        }

        /// <summary>
        /// 更改密码复选框更改响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ccbIsUpdatePassword_Click(object sender, RoutedEventArgs e)
        {
            // In add mode the check box is collapsed and the password boxes are already enabled,
            // so nothing needs to change.
            if (_User == null)
            {
                return;
            }

            // Both password boxes are enabled or disabled together to follow the check box, and
            // save reads them only while it is ticked.
            if (ccbIsUpdatePassword.IsChecked.GetValueOrDefault())
            {
                txtPassword.IsEnabled = true;
                txtConfirmPassword.IsEnabled = true;
            }
            else
            {
                txtPassword.IsEnabled = false;
                txtConfirmPassword.IsEnabled = false;
            }
        }
        #endregion
    }
}
