namespace TempManage.FDA
{
    public class DataGridUser
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 用户类型
        /// </summary>
        public string UserType { get; set; }

        /// <summary>
        /// 用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 姓名
        /// </summary>
        public string FullName { get; set; }

        /// <summary>
        /// 职务
        /// </summary>
        public string Job { get; set; }

        /// <summary>
        /// 是否被锁定
        /// </summary>
        public string IsLocked { get; set; }
    }

    public class ListBoxPermission
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 权限
        /// </summary>
        public string Permission { get; set; }
    }

    public class DataGridEndorsement
    {
        /// <summary>
        /// ID
        /// </summary>
        public int ID { get; set; }

        /// <summary>
        /// 电子签名名称
        /// </summary>
        public string EndorsementName { get; set; }

        /// <summary>
        /// 是否选择
        /// </summary>
        public bool IsChecked { get; set; }
    }
}
