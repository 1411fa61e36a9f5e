/*
 * Converts backslashes and slashes in a folder path to Path.AltDirectorySeparatorChar and
 * collapses doubled separators; with '/', a\b//c becomes a/b/c.
 */
using System.IO;

namespace WELDAZO
{
    public class DirectoryService
    {
        public static string FixFolderPathSeparators(string folderPath)
        {
            return folderPath.Replace('\\', Path.AltDirectorySeparatorChar).Replace('/', Path.AltDirectorySeparatorChar).Replace("//", Path.AltDirectorySeparatorChar.ToString());
        }
    }
}
