/*
 * Appends timestamped lines to per-day text files named from LogPath, LogFielPrefix, the log kind
 * and the current date. WriteLog builds the name and, when the file is missing, creates it and its
 * folder through CreateFile and FolderCreate, then appends. Any exception during this is
 * swallowed, so logging never throws to the caller.
 */
using System;
using System.IO;
using System.Text;

namespace TempManage.Utils
{
    /// <summary>
    /// 日志辅助类
    /// </summary>
    public class LogHelper
    {
        /// <summary>
        /// 日志总开关
        /// </summary>
        public static readonly bool IsOpen = true;

        #region 日志记录路径

        /// <summary>
        /// Empty means unset, and the LogPath getter then fills in the default. Setting it back to
        /// empty restores that default on the next read.
        /// </summary>
        private static string logPath = string.Empty;
        private static string logFielPrefix = string.Empty;
        public static string LogPath
        {
            get
            {
                if (logPath == string.Empty)
                {
                    logPath = AppServer.AppDataPath + "Logs\\";
                }
                return logPath;
            }
            set
            {
                logPath = value;
            }
        }

        public static string LogFielPrefix
        {
            get { return logFielPrefix; }
            set
            {
                logFielPrefix = value;
            }
        }
        #endregion

        /// <summary>
        /// 写日志记录
        /// </summary>
        /// <param name="logFile"></param>
        /// <param name="msg"></param>
        private static void WriteLog(string logFile, string msg)
        {
            try
            {
                if (!IsOpen)
                {
                    return;
                }
                // With an empty prefix and logFile "Error", the name ends in "Error_" followed by
                // the yyyyMMdd date and ".Log", so a new file starts each day.
                string fileName = LogPath + LogFielPrefix + logFile + "_" + System.DateTime.Now.ToString("yyyyMMdd") + ".Log";//文件的绝对路径

                if (!FileExists(fileName))
                {
                    //不存在则创建文件   
                    CreateFile(fileName, "");
                }
                using (StreamWriter sr = File.AppendText(fileName))
                {
                    // WriteLine adds its own line break after the "\r\n" added here, so each entry
                    // is followed by a blank line.
                    msg += "\r\n";
                    sr.WriteLine(System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg);
                    sr.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 写日志记录
        /// </summary>
        /// <param name="logFile"></param>
        /// <param name="msg"></param>
        public static void WriteLog(LogFile logFile, string msg)
        {
            // The enum member's name becomes the file stem, so each LogFile value writes to its
            // own daily file.
            LogHelper.WriteLog(logFile.ToString(), msg);
        }

        public static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        /// <summary>
        /// 创建文件
        /// </summary>
        /// <param name="filename">路径</param>
        /// <param name="pagestr">文本内容</param>
        public static void CreateFile(string filename, string pagestr)
        {
            // Slashes are turned into backslashes so the folder part can be cut at the last
            // backslash. A name with no backslash gets no folder created.
            filename = filename.Replace("/", "\\");
            if (filename.IndexOf("\\") > -1)
            {
                FolderCreate(filename.Substring(0, filename.LastIndexOf("\\")));
            }

            StreamWriter fileWriter = new StreamWriter(filename, false, Encoding.GetEncoding("GB2312"));
            fileWriter.Write(pagestr);
            fileWriter.Close();
        }

        /// <summary>
        /// 创建文件夹	
        /// </summary>
        /// <param name="Path">绝对路径</param>
        public static void FolderCreate(string Path)
        {
            if (!Directory.Exists(Path))
            {
                Directory.CreateDirectory(Path);
            }
        }
    }
}
