// Shared test fixture: points the program's data folder (AppServer.AppDataPath), database folder
// (SQLiteHelper.FilePath) and log folder (LogHelper.LogPath) at a fresh temporary directory,
// removed again on Dispose. These paths are static, so every test class that uses TempDb
// belongs to the "TempDb" collection, which runs on its own.
using System;
using System.Data.SQLite;
using System.IO;
using TempManage.Utils;
using Xunit;

namespace TempManage.Tests
{
    [CollectionDefinition("TempDb", DisableParallelization = true)]
    public class TempDbCollection
    {
    }

    public sealed class TempDb : IDisposable
    {
        public string Dir { get; }

        public TempDb()
        {
            Dir = Path.Combine(Path.GetTempPath(), "tm-test-" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(Dir);
            AppServer.AppDataPath = Dir;
            SQLiteHelper.FilePath = Dir + "DB" + Path.DirectorySeparatorChar;
            LogHelper.LogPath = Dir + "Logs" + Path.DirectorySeparatorChar;
        }

        public void Dispose()
        {
            SQLiteConnection.ClearAllPools();
            try
            {
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
