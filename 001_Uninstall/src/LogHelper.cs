/*
 * Appends timestamped lines to a log file named from a folder path and a base name plus a .Log
 * extension. When the file is missing, it first creates the file and its parent folder. WriteLog
 * checks FileExists, calls CreateFile (which calls FolderCreate), and then appends.
 */
using System;
using System.IO;
using System.Text;

namespace Uninstall
{
    public class LogHelper
    {
        public static void WriteLog(string path, string fileName, string msg)
        {
            // Any failure while creating or writing is caught and ignored, so logging problems do
            // not reach the caller.
            try
            {
                // The path is joined as is, so it must end with a separator; for example,
                // "C:\Logs\" and "Run" give "C:\Logs\Run.Log".
                string filePath = path + fileName + ".Log";
                if (!LogHelper.FileExists(filePath))
                {
                    LogHelper.CreateFile(filePath, "");
                }
                using (StreamWriter sw = File.AppendText(filePath))
                {
                    msg += "\r\n";
                    sw.WriteLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss: ") + msg);
                    sw.Close();
                }
            }
            catch (Exception ex)
            {
            }
        }

        public static bool FileExists(string filename)
        {
            return File.Exists(filename);
        }

        public static void CreateFile(string filename, string pagestr)
        {
            // Slashes become backslashes so that everything before the last backslash can be
            // created as the parent folder first; a bare file name skips that step.
            filename = filename.Replace("/", "\\");
            if (filename.IndexOf("\\") > -1)
            {
                FolderCreate(filename.Substring(0, filename.LastIndexOf("\\")));
            }
            StreamWriter writeFile = new StreamWriter(filename, false, Encoding.GetEncoding("GB2312"));
            writeFile.Write(pagestr);
            writeFile.Close();
        }

        public static void FolderCreate(string Path)
        {
            if (!System.IO.Directory.Exists(Path))
            {
                System.IO.Directory.CreateDirectory(Path);
            }
        }
    }
}
