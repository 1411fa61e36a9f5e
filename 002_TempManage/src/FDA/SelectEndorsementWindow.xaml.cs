/*
 * Lists the electronic signature names assigned to one user and lets the operator pick one of
 * them. The constructor loads endorsements from the database service and keeps, in the order of
 * the user's own ID array, the names whose IDs match, so the list box holds plain strings. Submit
 * copies the selected string to OutputName and closes with a true result. Cancel, a missing
 * selection or a null user close with false.
 */
using System;
using System.Collections.Generic;
using TempManage.Model;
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
    /// 用户电子签名窗口
    /// </summary>
    public partial class SelectEndorsementWindow : Window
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
        /// 输出窗口操作名称
        /// </summary>
        public string OutputName;
        #endregion

        #region 构造函数
        /// <summary>
        /// 构造函数
        /// </summary>
        public SelectEndorsementWindow(User m)
        {
            InitializeComponent();

            if (m == null)
            {
                // DialogResult cannot be set before the window is shown as a dialog, so closing is
                // deferred to Loaded. The dialog then opens and closes at once with false.
                Loaded += (s, ev) => DialogResult = false;
                return;
            }

            {
                labUserName.Content = m.UserName;
                int[] endorsements = m.Endorsements;
                int num = 0;
                List<Endorsement> sigList = _FdaService.GetEndorsements(1, 1000, "", out num);
                // Either list being null leaves the box empty. An ID in the user's array with no
                // matching record in the returned list is skipped.
                if (sigList != null && endorsements != null)
                {
                    for (int i = 0; i < endorsements.Length; i++)
                    {
                        Endorsement sig = sigList.Find(a =>
                        {
                            return a.ID == endorsements[i];
                        });
                        if (sig != null)
                        {
                            lbxEndorsement.Items.Add(sig.EndorsementName);
                        }
                    }
                }
            }

        }
        #endregion

        #region 事件
        /// <summary>
        /// 提交响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnSubmit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // SelectedValue is null when nothing is selected, so ToString throws. The catch
                // then falls through to a false result, which closes the dialog instead of keeping
                // it open.
                string value = lbxEndorsement.SelectedValue.ToString();
                if (!string.IsNullOrEmpty(value))
                {
                    OutputName = value;
                    DialogResult = true;
                    return;
                }
            }
            catch (Exception)
            {
            }

            DialogResult = false;
        }

        /// <summary>
        /// 取消响应函数
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
        #endregion
    }
}
