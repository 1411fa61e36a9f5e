/*
 * Sets up the application at startup. It picks the data folder from the OS version and whether a
 * database file is present, relaunches itself elevated when not running as administrator, and
 * makes sure the data subfolders exist. It then sets the thread culture from the saved language
 * setting. The data path is stored on AppServer, so the folder steps depend on the path branch
 * running first.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Windows;
using TempManage.Model;

namespace TempManage
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// When the current identity is not in the Administrators role, relaunches the executable
        /// through the shell with the runas verb; UseShellExecute must be true for a verb to apply.
        /// Whether the relaunch starts or throws (the exception is swallowed), this process then
        /// exits with code 0, so only an elevated instance gets past this call.
        /// </summary>
        private void CheckAdministrator()
        {
            WindowsPrincipal pricipal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
            bool hasAdministrator = pricipal.IsInRole(WindowsBuiltInRole.Administrator);
            if (!hasAdministrator)
            {
                ProcessStartInfo processInfo = new ProcessStartInfo(Assembly.GetExecutingAssembly().CodeBase);
                processInfo.UseShellExecute = true;
                processInfo.Verb = "runas";
                try
                {
                    Process.Start(processInfo);
                }
                catch (Exception)
                {

                }
                Environment.Exit(0);
            }
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            try
            {
                var os = Environment.OSVersion.Version;
                var eightDotOne = new Version("6.2");
                // On version 6.2 or later the path and the elevation check change only when
                // DB\TM.db already exists in the working directory; otherwise AppDataPath keeps
                // the value it had.
                if (os.CompareTo(eightDotOne) >= 0)
                {
                    if (File.Exists(Directory.GetCurrentDirectory() + "\\DB\\TM.db"))
                    {
                        AppServer.AppDataPath = Directory.GetCurrentDirectory() + "\\";
                        CheckAdministrator();
                    }
                }
                else
                {
                    AppServer.AppDataPath = Directory.GetCurrentDirectory() + "\\TM\\";
                    CheckAdministrator();
                }
                // Each subfolder path is built by appending to AppDataPath, which relies on the
                // path ending in a backslash as set above. Any exception here is shown in a
                // message box and startup carries on.
                if (!Directory.Exists(AppServer.AppDataPath))
                {
                    Directory.CreateDirectory(AppServer.AppDataPath);
                }
                if (!Directory.Exists(AppServer.AppDataPath + "OutPut\\"))
                {
                    Directory.CreateDirectory(AppServer.AppDataPath + "OutPut\\");
                }
                if (!Directory.Exists(AppServer.AppDataPath + "DB\\"))
                {
                    Directory.CreateDirectory(AppServer.AppDataPath + "DB\\");
                }
                if (!Directory.Exists(AppServer.AppDataPath + "Temp\\"))
                {
                    Directory.CreateDirectory(AppServer.AppDataPath + "Temp\\");
                }
                if (!Directory.Exists(AppServer.AppDataPath + "Logs\\"))
                {
                    Directory.CreateDirectory(AppServer.AppDataPath + "Logs\\");
                }
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            // Language defaults to en-US and switches to zh-CN only on an exact match, which
            // includes the case where no settings are returned (null).
            string lang = "en-US";
            Setting appSetting = AppConfigUtil.GetAppSettingConfigFile();
            if(appSetting != null)
            {
                if(appSetting.SysLanguage == "zh-CN")
                {
                    lang = "zh-CN";
                }
            }
            AppServer.AppLanguage = lang;
            Thread.CurrentThread.CurrentUICulture = new CultureInfo(lang);
            Thread.CurrentThread.CurrentCulture = new CultureInfo(lang);
        }
    }
}
