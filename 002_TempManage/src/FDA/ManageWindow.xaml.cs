/*
 * Runs an administration window with four areas: a user roster with add, edit, lock and unlock; a
 * permission editor that moves entries between an unassigned and an assigned list for the user
 * chosen in dgUser2; an endorsement grid whose checkboxes record which entries the user chosen in
 * dgUser3 holds; and security and mail settings held in one FDASetting object. Permission and
 * endorsement changes are saved through FdaDbService on each click, and a failed save reloads the
 * view from the stored user. Settings are written only by the two save buttons, through
 * SaveSetting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Xml.Serialization;
using TempManage.Database;
using TempManage.Model;

namespace TempManage.FDA
{
    /// <summary>
    /// ManageWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ManageWindow : Window
    {
        /// <summary>
        /// Paging arguments passed to GetUsers when the roster loads; TotalCount receives the
        /// service's out value on each load.
        /// </summary>
        public int PageIndex = 1;
        public int PageSize = 1000;//默认1000条
        public int TotalCount = 0;

        public XmlSerializer SettingXmlConvert = new XmlSerializer(typeof(FDASetting));
        /// <summary>
        /// Holds the settings shown in both the security and mail areas. Each save handler writes
        /// its fields into this one object and persists the whole object, so saving one area also
        /// persists whatever the other area last stored in it.
        /// </summary>
        public FDASetting _FDASetting;

        /// <summary>
        /// Fills every tab when the window opens. The roster loads first because the permission and
        /// endorsement views read the selected row of dgUser2 and dgUser3, which only have rows
        /// once ShowUserList has bound them. Selecting index 0 makes the first user the initial
        /// target of both editors.
        /// </summary>
        public ManageWindow()
        {
            InitializeComponent();

            //用户名单
            ShowUserList();

            //用户权限
            dgUser2.SelectedIndex = 0;
            ShowPermissionList();

            //会签权限
            dgUser3.SelectedIndex = 0;
            ShowEndorsementList();

            //安全设置
            _FDASetting = AppConfigUtil.GetFDASettingConfigFile();
            // When no settings object is returned, a default FDASetting is used, so the controls
            // below show its default values and a later save persists that object.
            if (_FDASetting == null)
            {
                _FDASetting = new FDASetting();
            }
            // The three counters are shown as text here and read back with Convert.ToInt32 when
            // the security area is saved.
            updownLoginErrorCount.Text = _FDASetting.LoginErrorCount.ToString();
            updownLoginProtectionTime.Text = _FDASetting.LoginProtectionTime.ToString();
            updownPasswordExpireTime.Text = _FDASetting.PasswordExpireTime.ToString();

            //邮件设置
            txtEmailName.Text = _FDASetting.MailName;
            // The stored mail password is loaded into the password box; btnSaveEmail_Click only
            // overwrites it when that box is non-empty.
            txtEmailPassword.Password = _FDASetting.MailPassword;
            txtEmailSMTP.Text = _FDASetting.MailSMTP;

            // Any value other than true leaves the SSL box unchecked.
            if (_FDASetting.MailSSL == true)
            {
                ccbEmailSSL.IsChecked = true;
            }
            else
            {
                ccbEmailSSL.IsChecked = false;
            }
            txtEmailPort.Text = _FDASetting.MailPort.ToString();
            txtToEmailName.Text = _FDASetting.ToMailName;
        }

        /// <summary>
        /// Field initializers run before the constructor body, so this service reference is already
        /// taken from AppServer when the constructor calls ShowUserList.
        /// </summary>
        public FdaDbService _FdaService = AppServer._FdaDbService;

        #region 用户名单

        /// <summary>
        /// Loads up to PageSize users from page PageIndex with an empty keyword and turns each into
        /// a display row: UserType 0 shows the l_359 text and any other type l_360; IsLocked true
        /// shows l_417, otherwise l_418. The same sequence is bound to the roster grid and both
        /// selector grids, so one call refreshes all three.
        /// </summary>
        public void ShowUserList()
        {
            try
            {
                string keyword = "";//关键词
                // Select is deferred, so each grid that enumerates UserList runs the projection
                // itself and gets its own DataGridUser objects; the GetUsers call and its
                // TotalCount output happen once, here.
                IEnumerable<DataGridUser> UserList = _FdaService.GetUsers(PageIndex, PageSize, keyword, out TotalCount).Select(a => new DataGridUser
                {
                    ID = a.ID,
                    UserType = (int)a.UserType == 0 ? Properties.Resources.l_359 : Properties.Resources.l_360,
                    UserName = a.UserName,
                    FullName = a.FullName,
                    Job = a.Job,
                    IsLocked = a.IsLocked == true ? Properties.Resources.l_417 : Properties.Resources.l_418
                });
                dgUser.ItemsSource = UserList;
                dgUser.Items.Refresh();

                dgUser2.ItemsSource = UserList;
                dgUser2.Items.Refresh();

                dgUser3.ItemsSource = UserList;
                dgUser3.Items.Refresh();
            }
            catch (Exception ex)
            {
                // Any failure while loading or refreshing is reported by its message in an error
                // box.
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 添加用户
        /// </summary>
        private void btnUserAdd_Click(object sender, RoutedEventArgs e)
        {
            // Opens the user dialog with no user; the roster is reloaded only when the dialog
            // returns true.
            UserWindow add = new UserWindow(null, false);//true编辑 false添加
            if (add.ShowDialog() == true)
            {
                ShowUserList();
            }
        }

        /// <summary>
        /// 编辑用户
        /// </summary>
        private void btnUserUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // With no selected row the as-cast yields null and reading ID throws, which the
                // catch reports with the same l_420 text used for a non-positive ID.
                int selectid = (dgUser.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    // The dialog receives the user freshly fetched by ID rather than the grid row,
                    // and a true dialog result reloads all three user grids.
                    UserWindow update = new UserWindow(_FdaService.GetUser(selectid), false);//true编辑 false添加                    
                    if (update.ShowDialog() == true)
                    {
                        ShowUserList();
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_420, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.l_420, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 锁定
        /// </summary>
        private void btnUserLock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectid = (dgUser.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    // The user is fetched before locking so its UserName can go into the log text
                    // for either outcome.
                    TempManage.Model.User model = _FdaService.GetUser(selectid);
                    // ID 1 is never sent to UserLock: selectid > 1 short-circuits, so that user
                    // falls into the failure branch, which logs the l_380 text and shows l_382. A
                    // false return from UserLock takes the same branch, and only success reloads
                    // the grids.
                    if (selectid > 1 && _FdaService.UserLock(selectid))
                    {
                        MessageBox.Show(Properties.Resources.l_381, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        AppServer.InSystemLog(LogType.System, OP.UserLocked, string.Format(Properties.Resources.l_379, model.UserName));
                        ShowUserList();
                    }
                    else
                    {
                        AppServer.InSystemLog(LogType.System, OP.UserLocked, string.Format(Properties.Resources.l_380, model.UserName));
                        MessageBox.Show(Properties.Resources.l_382, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_383, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.l_383, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 解锁
        /// </summary>
        private void btnUserUnLock_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectid = (dgUser.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    // Unlock has no ID limit: any positive ID reaches UserUnLock, and success and
                    // failure are both logged with the user's name fetched here.
                    TempManage.Model.User model = _FdaService.GetUser(selectid);
                    if (_FdaService.UserUnLock(selectid))
                    {
                        AppServer.InSystemLog(LogType.System, OP.UserUnlock, string.Format(Properties.Resources.l_384, model.UserName));
                        MessageBox.Show(Properties.Resources.l_385, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        ShowUserList();
                    }
                    else
                    {
                        AppServer.InSystemLog(LogType.System, OP.UserUnlock, string.Format(Properties.Resources.l_386, model.UserName));
                        MessageBox.Show(Properties.Resources.l_387, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    }

                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_388, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.l_388, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        #endregion

        #region 用户权限

        /// <summary>
        /// Six permission entries whose list position equals their ID; the permission code indexes
        /// AllPermission by position and the saved array by ID, and both rely on this match. ID 0
        /// acts as the all-permissions flag.
        /// </summary>
        public List<ListBoxPermission> AllPermission = new List<ListBoxPermission>()
        {
            new ListBoxPermission(){ ID = 0, Permission = Properties.Resources.l_419_0},//超级权限
            new ListBoxPermission(){ ID = 1, Permission =   Properties.Resources.l_419_1},
            new ListBoxPermission(){ ID = 2, Permission =   Properties.Resources.l_419_2},
            new ListBoxPermission(){ ID = 3, Permission =   Properties.Resources.l_419_3},
            new ListBoxPermission(){ ID = 4, Permission =   Properties.Resources.l_419_4},
            new ListBoxPermission(){ ID = 5, Permission =   Properties.Resources.l_419_5},
        };

        /// <summary>
        /// Backing lists for the two list boxes: ListBoxPermission1 holds entries the user lacks,
        /// ListBoxPermission2 those the user has. The move buttons edit these lists and rebind
        /// them, and the saved array is built only from ListBoxPermission2.
        /// </summary>
        private List<ListBoxPermission> ListBoxPermission1 = new List<ListBoxPermission>();//左
        private List<ListBoxPermission> ListBoxPermission2 = new List<ListBoxPermission>();//右

        /// <summary>
        /// Rebuilds both lists for the user selected in dgUser2. An administrator (UserType 0) gets
        /// IDs 1 to 5 on the right with all move buttons disabled. Otherwise the stored Permissions
        /// array is used only when its length matches AllPermission: a 1 in slot 0 puts IDs 1 to 5
        /// on the right, else each slot 1 to 5 goes right when 1 and left otherwise, so ID 0 is not
        /// shown. A missing or wrongly sized array puts all six entries, ID 0 included, on the
        /// left.
        /// </summary>
        public void ShowPermissionList()
        {
            try
            {
                // Clearing first keeps entries from the previously selected user out of the
                // rebuilt lists.
                ListBoxPermission1.Clear();
                ListBoxPermission2.Clear();

                int selectid = (dgUser2.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    var model = _FdaService.GetUser(selectid);
                    if ((int)model.UserType == 0)//如果是管理员则默认拥有全部权限
                    {
                        foreach (var item in AllPermission)
                        {
                            if(item.ID > 0)
                                ListBoxPermission2.Add(item);
                        }
                        btnLeftAll.IsEnabled = false;
                        btnLeft.IsEnabled = false;
                        btnRight.IsEnabled = false;
                        btnRightAll.IsEnabled = false;
                    }
                    else
                    {
                        btnLeftAll.IsEnabled = true;
                        btnLeft.IsEnabled = true;
                        btnRight.IsEnabled = true;
                        btnRightAll.IsEnabled = true;
                        var pers = model.Permissions;
                        // For example pers = {0,1,0,1,0,0} puts IDs 1 and 3 on the right and 2, 4
                        // and 5 on the left; a five-element array fails the length check and falls
                        // to the all-left case.
                        if (pers != null && pers.Length == AllPermission.Count)
                        {
                            if (pers[0] == 1)//超级权限
                            {
                                foreach (var item in AllPermission)
                                {
                                    if (item.ID > 0)
                                        ListBoxPermission2.Add(item);
                                }
                            }
                            else
                            {
                                for (int i = 1; i < AllPermission.Count; i++)
                                {
                                    if (pers[i] == 1)
                                        ListBoxPermission2.Add(AllPermission[i]);
                                    else
                                        ListBoxPermission1.Add(AllPermission[i]);
                                }
                            }
                        }
                        else
                        {
                            foreach (var item in AllPermission)
                            {
                                ListBoxPermission1.Add(item);
                            }
                        }
                    }
                    // Setting ItemsSource to the same List instance does not make the box reread
                    // it, and List raises no change events, so Items.Refresh is called after each
                    // rebind.
                    lboxPermissionList1.ItemsSource = ListBoxPermission1;
                    lboxPermissionList1.Items.Refresh();

                    lboxPermissionList2.ItemsSource = ListBoxPermission2;
                    lboxPermissionList2.Items.Refresh();
                }
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Clicking the grid and changing its selection both rebuild the permission lists for the
        /// selected user.
        /// </summary>
        private void dgUser2_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowPermissionList();
        }

        private void dgUser2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowPermissionList();
        }

        /// <summary>
        /// 全部向右
        /// </summary>
        private void btnRightAll_Click(object sender, RoutedEventArgs e)
        {
            // Moves every unassigned entry to the assigned list, then saves the assigned set at
            // once. For example, a right list holding IDs 2 and 4 is saved as {0,0,1,0,1,0}.
            try
            {
                int selectid = (dgUser2.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    var model = _FdaService.GetUser(selectid);
                    foreach (var item in ListBoxPermission1)
                    {
                        ListBoxPermission2.Add(item);
                    }
                    ListBoxPermission1.Clear();
                    lboxPermissionList1.ItemsSource = ListBoxPermission1;
                    lboxPermissionList1.Items.Refresh();

                    lboxPermissionList2.ItemsSource = ListBoxPermission2;
                    lboxPermissionList2.Items.Refresh();

                    //保存数据
                    int[] userPermission = new int[6];
                    // The array length 6 matches the AllPermission count and each right-hand
                    // entry's ID is its index; an entry with ID 0 on the right sets the flag that
                    // ShowPermissionList reads from slot 0.
                    foreach (ListBoxPermission l in ListBoxPermission2)
                    {
                        userPermission[l.ID] = 1;
                    }
                    // A false result from UserPermissions becomes an exception carrying l_173, so
                    // the catch shows that text and ShowPermissionList rebuilds both lists from
                    // the stored user, undoing the on-screen move.
                    if (!_FdaService.UserPermissions(selectid, userPermission)) throw new Exception(Properties.Resources.l_173);
                    AppServer.InSystemLog(LogType.System, OP.PermissionUpdate, string.Format(Properties.Resources.l_389, model.UserName));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowPermissionList();
            }
        }

        /// <summary>
        /// 向右
        /// </summary>
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectid = (dgUser2.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    var model = _FdaService.GetUser(selectid);
                    // With nothing selected in the left box no entry moves, but the current right
                    // list is still saved and a log entry written.
                    ListBoxPermission selectitem = lboxPermissionList1.SelectedItem as ListBoxPermission;
                    if (selectitem != null)
                    {
                        ListBoxPermission1.Remove(selectitem);
                        ListBoxPermission2.Add(selectitem);
                        lboxPermissionList1.ItemsSource = ListBoxPermission1;
                        lboxPermissionList1.Items.Refresh();

                        lboxPermissionList2.ItemsSource = ListBoxPermission2;
                        lboxPermissionList2.Items.Refresh();
                    }
                    //保存数据
                    int[] userPermission = new int[6];
                    foreach (ListBoxPermission l in ListBoxPermission2)
                    {
                        userPermission[l.ID] = 1;
                    }
                    if (!_FdaService.UserPermissions(selectid, userPermission)) throw new Exception(Properties.Resources.l_173);
                    AppServer.InSystemLog(LogType.System, OP.PermissionUpdate, string.Format(Properties.Resources.l_389, model.UserName));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowPermissionList();
            }
        }

        /// <summary>
        /// 向左
        /// </summary>
        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectid = (dgUser2.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    var model = _FdaService.GetUser(selectid);
                    // With nothing selected in the right box no entry moves, but the unchanged
                    // right list is still saved and logged.
                    ListBoxPermission selectitem = lboxPermissionList2.SelectedItem as ListBoxPermission;
                    if (selectitem != null)
                    {
                        ListBoxPermission2.Remove(selectitem);
                        ListBoxPermission1.Add(selectitem);
                        lboxPermissionList1.ItemsSource = ListBoxPermission1;
                        lboxPermissionList1.Items.Refresh();

                        lboxPermissionList2.ItemsSource = ListBoxPermission2;
                        lboxPermissionList2.Items.Refresh();
                    }
                    //保存数据
                    int[] userPermission = new int[6];
                    foreach (ListBoxPermission l in ListBoxPermission2)
                    {
                        userPermission[l.ID] = 1;
                    }
                    if (!_FdaService.UserPermissions(selectid, userPermission)) throw new Exception(Properties.Resources.l_173);
                    AppServer.InSystemLog(LogType.System, OP.PermissionUpdate, string.Format(Properties.Resources.l_389, model.UserName));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowPermissionList();
            }
        }

        /// <summary>
        /// 全部向左
        /// </summary>
        private void btnLeftAll_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectid = (dgUser2.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    var model = _FdaService.GetUser(selectid);
                    foreach (var item in ListBoxPermission2)
                    {
                        ListBoxPermission1.Add(item);
                    }
                    // After this clear the saved array is all zeros, removing every permission
                    // including the slot 0 flag.
                    ListBoxPermission2.Clear();
                    lboxPermissionList1.ItemsSource = ListBoxPermission1;
                    lboxPermissionList1.Items.Refresh();

                    lboxPermissionList2.ItemsSource = ListBoxPermission2;
                    lboxPermissionList2.Items.Refresh();

                    //保存数据
                    int[] userPermission = new int[6];
                    foreach (ListBoxPermission l in ListBoxPermission2)
                    {
                        userPermission[l.ID] = 1;
                    }
                    if (!_FdaService.UserPermissions(selectid, userPermission)) throw new Exception(Properties.Resources.l_173);
                    AppServer.InSystemLog(LogType.System, OP.PermissionUpdate, string.Format(Properties.Resources.l_389, model.UserName));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowPermissionList();
            }
        }

        #endregion

        #region 会签权限

        /// <summary>
        /// Marks each endorsement as checked when its ID is in the Endorsements array of the user
        /// selected in dgUser3; a null array leaves every box unchecked. The endorsements come from
        /// the first page of up to 1000 entries with an empty keyword.
        /// </summary>
        public void ShowEndorsementList()
        {
            try
            {
                // With no selected user the as-cast yields null and this line throws, and the
                // empty catch leaves the grid as it was.
                int selectid = (dgUser3.SelectedItem as DataGridUser).ID;
                var model = _FdaService.GetUser(selectid);
                int[] selectids = model.Endorsements;

                int totalcount = 0;
                // selectids is captured by the deferred projection, so IsChecked is computed
                // whenever the grid enumerates the sequence.
                IEnumerable<DataGridEndorsement> EndorsementList = _FdaService.GetEndorsements(1, 1000, "", out totalcount).Select(a => new DataGridEndorsement
                {
                    ID = a.ID,
                    EndorsementName = a.EndorsementName,
                    IsChecked = selectids != null ? selectids.Contains(a.ID) : false
                });
                this.DataGridEndorsement.ItemsSource = EndorsementList;
                this.DataGridEndorsement.Items.Refresh();
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// 添加会签
        /// </summary>
        private void btnEndorsementAdd_Click(object sender, RoutedEventArgs e)
        {
            // Opens the endorsement dialog empty and reloads the grid only on a true result.
            EndorsementWindow add = new EndorsementWindow(null);
            if (add.ShowDialog() == true)
            {
                ShowEndorsementList();
            }
        }

        /// <summary>
        /// 编辑会签
        /// </summary>
        private void btnEndorsementUpdate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridEndorsement selected = this.DataGridEndorsement.SelectedItem as DataGridEndorsement;
                if (selected != null)
                {
                    // The dialog gets a new Endorsement built from the grid row's ID and name, not
                    // a record fetched from the service.
                    EndorsementWindow add = new EndorsementWindow(new Endorsement
                    {
                        ID = selected.ID,
                        EndorsementName = selected.EndorsementName
                    });
                    if (add.ShowDialog() == true)
                    {
                        ShowEndorsementList();
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_390, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.l_390, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// 删除会签
        /// </summary>
        private void btnEndorsementDelete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DataGridEndorsement selected = this.DataGridEndorsement.SelectedItem as DataGridEndorsement;
                if (selected != null)
                {
                    // The prompt text is l_391 followed by the endorsement's name; answering No
                    // returns without deleting.
                    if (MessageBox.Show(Properties.Resources.l_391 + selected.EndorsementName, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        return;
                    }
                    // Success and failure are each logged with the endorsement name; only success
                    // reloads the grid.
                    if (_FdaService.EndorsementDelete(selected.ID))
                    {
                        MessageBox.Show(Properties.Resources.l_261, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        AppServer.InSystemLog(LogType.System, OP.EndorsementDelete, string.Format(Properties.Resources.l_392, selected.EndorsementName));
                        ShowEndorsementList();
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.l_262, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                        AppServer.InSystemLog(LogType.System, OP.EndorsementDelete, string.Format(Properties.Resources.l_393, selected.EndorsementName));
                    }
                }
                else
                {
                    MessageBox.Show(Properties.Resources.l_390, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Properties.Resources.l_390, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
            }
        }

        /// <summary>
        /// Clicking the grid and changing its selection both reload the endorsement checkboxes for
        /// the selected user.
        /// </summary>
        private void dgUser3_MouseDown(object sender, MouseButtonEventArgs e)
        {
            ShowEndorsementList();
        }

        private void dgUser3_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ShowEndorsementList();
        }

        /// <summary>
        /// Runs after a checkbox click and rebuilds the user's full endorsement ID set from every
        /// grid row rather than toggling one ID, then saves that set in one call.
        /// </summary>
        private void DataGridEndorsement_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                int selectid = (dgUser3.SelectedItem as DataGridUser).ID;
                if (selectid > 0)
                {
                    var model = _FdaService.GetUser(selectid);
                    List<int> selectnewids = new List<int>();
                    for (int i = 0; i < this.DataGridEndorsement.Items.Count; i++)
                    {
                        // ContainerFromIndex returns null for rows whose containers are not
                        // generated, such as rows scrolled out of view under virtualization; for
                        // those the bound DataGridEndorsement's IsChecked is read instead.
                        DataGridRow row = (DataGridRow)this.DataGridEndorsement.ItemContainerGenerator.ContainerFromIndex(i);
                        if (row == null)
                        {
                            DataGridEndorsement item = this.DataGridEndorsement.Items[i] as DataGridEndorsement;
                            if (item != null && item.IsChecked == true)
                            {
                                selectnewids.Add(item.ID);
                            }
                            continue;
                        }
                        // For generated rows the first column's CheckBox gives the state and the
                        // second column's TextBlock text is parsed as the endorsement ID, so this
                        // depends on the grid keeping the checkbox first and the ID second.
                        if ((this.DataGridEndorsement.Columns[0].GetCellContent(row) as System.Windows.Controls.CheckBox).IsChecked == true)
                        {
                            selectnewids.Add(Convert.ToInt32((this.DataGridEndorsement.Columns[1].GetCellContent(row) as TextBlock).Text));
                        }
                    }
                    // A false save becomes an exception; the catch shows l_173 and reloads the
                    // grid from the stored user so the checkboxes match what is stored.
                    if (!_FdaService.UserEndorsements(selectid, selectnewids.ToArray())) throw new Exception(Properties.Resources.l_173);
                    AppServer.InSystemLog(LogType.System, OP.EndorsementAssign, string.Format(Properties.Resources.l_394, model.UserName));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                ShowEndorsementList();
            }
        }

        #endregion

        #region 安全设置

        /// <summary>
        /// Persists the whole _FDASetting object through AppConfigUtil, creating a default one
        /// first if it is null; any exception from the write is caught and reported as false.
        /// </summary>
        public bool SaveSetting()
        {
            try
            {
                if (_FDASetting == null)
                {
                    _FDASetting = new FDASetting();
                }
                AppConfigUtil.SetFDASettingConfigFile(_FDASetting);
                return true;
            }
            catch (Exception ex)
            {

            }
            return false;
        }

        /// <summary>
        /// 保存安全设置
        /// </summary>
        private void btnSaveSecurity_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A non-numeric entry makes Convert.ToInt32 throw and the catch falls through to
                // the l_173 failure box. Fields assigned before the throw stay changed in
                // _FDASetting and are written by the next successful save of either area.
                _FDASetting.LoginErrorCount = Convert.ToInt32(updownLoginErrorCount.Text);
                _FDASetting.LoginProtectionTime = Convert.ToInt32(updownLoginProtectionTime.Text);
                _FDASetting.PasswordExpireTime = Convert.ToInt32(updownPasswordExpireTime.Text);
                // Success shows l_172 plus l_450, logs the change and returns before the failure
                // box below.
                if (SaveSetting())
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_172+" "+Properties.Resources.l_450, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    AppServer.InSystemLog(LogType.System, OP.SystemSettingUpdate, Properties.Resources.l_395);
                    return;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached when SaveSetting returns false or any step above threw.
            System.Windows.MessageBox.Show(Properties.Resources.l_173, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
        }

        /// <summary>
        /// 保存邮箱设置
        /// </summary>
        private void btnSaveEmail_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The sender and recipient fields are required; each empty one stops with its own
                // warning before the confirmation prompt.
                if (string.IsNullOrEmpty(txtEmailName.Text))
                {
                    MessageBox.Show(Properties.Resources.l_396, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                if (string.IsNullOrEmpty(txtToEmailName.Text))
                {
                    MessageBox.Show(Properties.Resources.l_397, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    return;
                }
                // Answering No leaves _FDASetting untouched and writes nothing.
                if (MessageBox.Show(Properties.Resources.l_398, Properties.Resources.l_146, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
                _FDASetting.MailName = txtEmailName.Text;
                // A blank password box keeps the stored MailPassword, so the password need not be
                // retyped to change other mail fields.
                if (!string.IsNullOrEmpty(txtEmailPassword.Password))
                {
                    _FDASetting.MailPassword = txtEmailPassword.Password;
                }
                _FDASetting.MailSMTP = txtEmailSMTP.Text;
                if (ccbEmailSSL.IsChecked == true)
                {
                    _FDASetting.MailSSL = true;
                }
                else
                {
                    _FDASetting.MailSSL = false;
                }
                // A non-numeric port throws here after the earlier mail fields were already set on
                // _FDASetting; the catch leads to the failure box and nothing is written on this
                // click.
                _FDASetting.MailPort = Convert.ToInt32(txtEmailPort.Text);
                _FDASetting.ToMailName = txtToEmailName.Text;
                if (SaveSetting())
                {
                    System.Windows.MessageBox.Show(Properties.Resources.l_172, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
                    AppServer.InSystemLog(LogType.System, OP.SystemSettingUpdate, Properties.Resources.l_399);
                    return;
                }
            }
            catch (Exception ex)
            {

            }
            // Reached when SaveSetting returns false or any step above threw; this failure text
            // appends l_450 to l_173.
            System.Windows.MessageBox.Show(Properties.Resources.l_173+" "+ Properties.Resources.l_450, Properties.Resources.l_146, MessageBoxButton.OK, MessageBoxImage.Error, MessageBoxResult.None, MessageBoxOptions.ServiceNotification);
        }
        #endregion
    }
}
