// Stand-in for Spire.Pdf's PdfDocument (Spire.Pdf is not served; TempManage only prints with it).
// A printer is a device: Print hands the loaded PDF to a spool folder, named by the environment
// variable TEMPMANAGE_PRINT_SPOOL, else the temp folder, where a run can see what was printed.
using System;
using System.IO;

namespace Spire.Pdf
{
    public class PdfDocument
    {
        private string fileName;

        public void LoadFromFile(string filename)
        {
            if (!File.Exists(filename))
            {
                throw new FileNotFoundException("PDF file not found", filename);
            }
            fileName = filename;
        }

        public void Print()
        {
            if (fileName == null)
            {
                throw new InvalidOperationException("No document loaded");
            }
            var spool = Environment.GetEnvironmentVariable("TEMPMANAGE_PRINT_SPOOL");
            if (string.IsNullOrEmpty(spool))
            {
                spool = Path.GetTempPath();
            }
            Directory.CreateDirectory(spool);
            var name = fileName.Substring(fileName.LastIndexOfAny(new[] { '\\', '/' }) + 1);
            File.Copy(fileName, Path.Combine(spool, DateTime.Now.ToString("yyyyMMddHHmmssfff") + "-" + name), true);
        }
    }
}
