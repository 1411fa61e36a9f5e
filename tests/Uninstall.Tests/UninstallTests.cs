/*
 * Runs the built Uninstall.exe under mono in a child process with a throwaway HOME. Each test then
 * checks three things: the standard output, the single log file written into the application-data
 * folder, and which files survive. RepoRoot walks up from the test binaries to the solution file
 * so that the stubs folder can be put first on PATH. Without arguments the uninstall leaves
 * application data alone. With DeleteAppData it removes the four setting files and every
 * subfolder, keeps other files, and still uninstalls; with no application-data folder at all it
 * reports that and still uninstalls.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Uninstall.Tests
{
    // Runs the built Uninstall.exe as the README starts it: stubs/ first on PATH, MONO_IOMAP=all,
    // and a temporary HOME so that %AppData% (~/.config under Mono) is a temp folder.
    public class UninstallTests
    {
        /// <summary>
        /// The uninstall command line that must appear in the captured output.
        /// </summary>
        const string MsiLine = "msiexec.exe /x {190EF2D7-B1DA-4B1B-A529-714B0D6BCDD0}";
        const string Done = "Uninstallation process completed.";

        static string RepoRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            // Walks up parent folders until one holds the solution file; reaching the root yields
            // null, and Assert.NotNull fails.
            while (dir != null && !File.Exists(Path.Combine(dir.FullName, "TempManage.slnx")))
                dir = dir.Parent;
            Assert.NotNull(dir);
            return dir.FullName;
        }

        static string Run(string home, string args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Uninstall.exe");
            // The exe path is quoted so a build path with spaces stays one argument.
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            // Unix PATH uses ':' as its separator; the stubs folder goes first so its msiexec.exe
            // is found before any other.
            psi.EnvironmentVariables["PATH"] = Path.Combine(RepoRoot(), "stubs") + ":" + Environment.GetEnvironmentVariable("PATH");
            psi.EnvironmentVariables["HOME"] = home;
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            // Removed so the config folder is derived from the temporary HOME.
            psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
            using (var p = Process.Start(psi))
            {
                // Reads to the end, which also waits for the msiexec stand-in sharing the pipe.
                string output = p.StandardOutput.ReadToEnd();
                // Waiting only after the output has been read to the end avoids a hang when the
                // output pipe's buffer fills.
                p.WaitForExit();
                return output;
            }
        }

        static string Log(string weldazo)
        {
            // Exactly one log is expected, named Uninstall_ followed by eight digits.
            var logs = Directory.GetFiles(weldazo, "Uninstall_*.Log");
            Assert.Single(logs);
            Assert.Matches(@"^Uninstall_\d{8}\.Log$", Path.GetFileName(logs[0]));
            return File.ReadAllText(logs[0]);
        }

        static string NewHome()
        {
            var home = Path.Combine(Path.GetTempPath(), "uninst-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        [Fact]
        public void Uninstall_StartsMsiexecAndLogs_LeavesAppData()
        {
            var home = NewHome();
            // The folder Mono maps the application-data location to under this HOME.
            var weldazo = Path.Combine(home, ".config", "WELDAZO");
            Directory.CreateDirectory(Path.Combine(weldazo, "Data"));
            File.WriteAllText(Path.Combine(weldazo, "Setting.config"), "x");

            var output = Run(home, "");

            Assert.Contains(MsiLine, output);
            Assert.Contains(Done, output);
            // Without DeleteAppData, nothing is reported as deleted.
            Assert.DoesNotContain("deleted", output);
            Assert.Contains(Done, Log(weldazo));
            Assert.True(File.Exists(Path.Combine(weldazo, "Setting.config")));
            Assert.True(Directory.Exists(Path.Combine(weldazo, "Data")));
            Directory.Delete(home, true);
        }

        [Fact]
        public void DeleteAppData_DeletesSettingsAndFolders_ThenUninstalls()
        {
            var home = NewHome();
            var weldazo = Path.Combine(home, ".config", "WELDAZO");
            string[] settings = { "Setting.config", "Setting.xml", "FDASetting.config", "FDASetting.xml" };
            Directory.CreateDirectory(Path.Combine(weldazo, "Log"));
            Directory.CreateDirectory(Path.Combine(weldazo, "Data", "Sub"));
            File.WriteAllText(Path.Combine(weldazo, "Data", "Sub", "db.db"), "x");
            foreach (var f in settings)
                File.WriteAllText(Path.Combine(weldazo, f), "x");
            // A file outside the settings list, used to show that only the listed files are
            // removed.
            File.WriteAllText(Path.Combine(weldazo, "Other.txt"), "x");

            var output = Run(home, "DeleteAppData");

            Assert.Contains("All file have been successfully deleted.", output);
            Assert.Contains(MsiLine, output);
            Assert.Contains(Done, output);
            foreach (var f in settings)
                Assert.False(File.Exists(Path.Combine(weldazo, f)), f);
            Assert.True(File.Exists(Path.Combine(weldazo, "Other.txt")));
            // Every subfolder goes, including the nested Data/Sub with a file in it.
            Assert.Empty(Directory.GetDirectories(weldazo));
            var log = Log(weldazo);
            Assert.Contains("Delete the directory", log);
            // The log names each deleted folder followed by a full stop.
            Assert.Contains("Log.", log);
            Assert.Contains("Data.", log);
            Assert.Contains("All file have been successfully deleted.", log);
            Assert.Contains(Done, log);
            Directory.Delete(home, true);

            // Without the WELDAZO folder: says so and still uninstalls.
            home = NewHome();
            output = Run(home, "DeleteAppData");
            Assert.Contains("The specified directory does not exist.", output);
            Assert.Contains(MsiLine, output);
            Assert.Contains(Done, output);
            Directory.Delete(home, true);
        }
    }
}
