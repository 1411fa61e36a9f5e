namespace TempManage.Model
{
    public class FDASetting
    {

        /// <summary>
        /// 登录错误次数
        /// </summary>
        public int LoginErrorCount { get; set; }

        /// <summary>
        /// 登录保护锁定时间
        /// </summary>
        public int LoginProtectionTime { get; set; }

        /// <summary>
        /// 密码失效时间
        /// </summary>
        public int PasswordExpireTime { get; set; }
    

        /// <summary>
        /// 邮箱名称
        /// </summary>
        public string MailName { get; set; }

        /// <summary>
        /// 邮箱密码
        /// </summary>
        public string MailPassword { get; set; }

        /// <summary>
        /// 邮箱SMTP
        /// </summary>
        public string MailSMTP { get; set; }

        /// <summary>
        /// 邮箱SSL开关
        /// </summary>
        public bool MailSSL { get; set; }

        /// <summary>
        /// 邮箱端口
        /// </summary>
        public int MailPort { get; set; }

        /// <summary>
        /// 发送测试邮件的接收邮箱
        /// </summary>
        public string ToMailName { get; set; }

        public FDASetting()
        {
            this.LoginErrorCount = 3;
            this.LoginProtectionTime = 0;
            this.PasswordExpireTime = 90;
            this.MailName = "name@example.com";
            this.MailSMTP = "smtp.example.com";
            this.MailPort = 25;
        }
    }
}
