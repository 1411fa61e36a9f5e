/*
 * Plain settings record holding the date format, outgoing mail account, logo file, web address,
 * interface language and the FDA mode switch. It has no logic, and only the constructor supplies
 * its starting values.
 */
namespace TempManage.Model
{
    /// <summary>
    /// Model class for user settings.
    /// </summary>
    public class Setting
    {
        /// <summary>
        /// Get or set date and time format.
        /// </summary>
        public int DateTimeFormat { get; set; }
        /// <summary>
        /// Get or set a mail name.
        /// </summary>
        public string MailName { get; set; }
        /// <summary>
        /// Get or set a mail password.
        /// </summary>
        public string MailPassword { get; set; }
        /// <summary>
        /// Get or set a mail smtp.
        /// </summary>
        public string MailSMTP { get; set; }
        /// <summary>
        /// Get or set a mail ssl.
        /// </summary>
        public bool MailSSL { get; set; }
        /// <summary>
        /// Get or set a mail port.
        /// </summary>
        public int MailPort { get; set; }
        /// <summary>
        /// Get or set a company logo file name.
        /// </summary>
        public string Logo { get; set; }
        /// <summary>
        /// Get or set the web page url.
        /// </summary>
        public string WebUrl { get; set; }
        /// <summary>
        /// Get or set system language.
        /// </summary>
        public string SysLanguage { get; set; }
        /// <summary>
        /// Get or set use FDA mode or not.
        /// </summary>
        public bool FDA { get; set; }

        /// <summary>
        /// Gives a new settings object its starting values: format 0, port 25, language "en-US" and
        /// FDA mode off. MailPassword stays null and MailSSL stays false because the constructor
        /// leaves them unset, so code that reads them must allow for null.
        /// </summary>
        public Setting()
        {
            DateTimeFormat = 0;
            MailName = "name@example.com";
            MailSMTP = "smtp.example.com";
            MailPort = 25;
            Logo = "";
            WebUrl = "";
            SysLanguage = "en-US";
            FDA = false;
        }
    }
}
