/*
 * Uninstalls a Windows Installer product by starting msiexec with /x and a fixed product code.
 * When asked, it first clears settings files and every subfolder from a folder under the roaming
 * application data directory. Progress and errors go to the console and, through
 * LogHelper.WriteLog, to a per-day log file in that same folder. Main runs the optional cleanup
 * before launching the uninstaller.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace Uninstall
{
    class Program
    {
        /// <summary>
        /// Ends with a backslash because the log writes and the deletes append file names directly
        /// to it.
        /// </summary>
        public static string AppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WELDAZO\\";
        /// <summary>
        /// The date is fixed when the class initialises, so one run writes to a single file, and
        /// runs on the same day share it.
        /// </summary>
        public static string LogFileName = "Uninstall_" + DateTime.Now.ToString("yyyyMMdd");
        static void Main(string[] args)
        {
            // Cleanup runs only when the first argument is exactly DeleteAppData (case-sensitive);
            // the uninstall step runs either way.
            if (args != null && args.Count() > 0 && args[0] == "DeleteAppData")
                DeleteAppDataFolders();

            UninstallProgram("{190EF2D7-B1DA-4B1B-A529-714B0D6BCDD0}");
        }


        static void DeleteAppDataFolders()
        {
            if (Directory.Exists(AppDataPath))
            {
                // Any failure stops the remaining deletions, and deletions already done stay done.
                try
                {
                    if (File.Exists(AppDataPath + "Setting.config"))
                        File.Delete(AppDataPath + "Setting.config");
                    if (File.Exists(AppDataPath + "Setting.xml"))
                        File.Delete(AppDataPath + "Setting.xml");
                    if (File.Exists(AppDataPath + "FDASetting.config"))
                        File.Delete(AppDataPath + "FDASetting.config");
                    if (File.Exists(AppDataPath + "FDASetting.xml"))
                        File.Delete(AppDataPath + "FDASetting.xml");

                    // Only subfolders are removed, recursively; files in the folder itself other
                    // than the four above, including the log file, stay in place.
                    foreach (var directoryPath in Directory.GetDirectories(AppDataPath))
                    {
                        Directory.Delete(directoryPath, true);
                        LogHelper.WriteLog(AppDataPath, LogFileName, "Delete the directory " + directoryPath + ".");
                    }

                    LogHelper.WriteLog(AppDataPath, LogFileName, "All file have been successfully deleted.");
                    Console.WriteLine("All file have been successfully deleted.");
                }
                catch (Exception ex)
                {
                    LogHelper.WriteLog(AppDataPath, LogFileName, "Error deleting file: " + ex.Message);
                    Console.WriteLine("Error deleting file: " + ex.Message);
                }
            }
            else
            {
                // This write recreates the missing folder, because CreateFile creates the log
                // file's parent folder.
                LogHelper.WriteLog(AppDataPath, LogFileName, "The specified directory does not exist.");
                Console.WriteLine("The specified directory does not exist.");
            }
        }

        private static void UninstallProgram(string productCode)
        {
            try
            {
                ProcessStartInfo uninstallProcessInfo = new ProcessStartInfo
                {
                    FileName = Path.Combine(Environment.SystemDirectory, "msiexec.exe"),
                    Arguments = "/x " + productCode
                };

                using (Process uninstallProcess = new Process())
                {
                    uninstallProcess.StartInfo = uninstallProcessInfo;
                    // Start returns once msiexec is launched; disposing the Process object
                    // afterwards does not stop that process.
                    uninstallProcess.Start();
                }

                LogHelper.WriteLog(AppDataPath, LogFileName, "Uninstallation process completed.");
                Console.WriteLine("Uninstallation process completed.");
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(AppDataPath, LogFileName, "Error during uninstallation: " + ex.Message);
                Console.WriteLine("Error during uninstallation: " + ex.Message);
            }
        }
    }
}
