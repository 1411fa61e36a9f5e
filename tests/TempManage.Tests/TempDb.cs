// Shared test fixture: points the program's data folder (AppServer.AppDataPath), database folder
// (SQLiteHelper.FilePath) and log folder (LogHelper.LogPath) at a fresh temporary directory,
// removed again on Dispose; StoreReport puts a report into its database. These paths are static,
// so every test class that uses TempDb belongs to the "TempDb" collection, which runs on its own.
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using TempManage.Model;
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

        /// <summary>
        /// Stores a report of the given readings, one a minute from two days ago (the 26th, 76th, ... above
        /// the 2..8 limits), and reads it back as the database holds it.
        /// </summary>
        public static Report StoreReport(DeviceType type, string deviceId, int readings)
        {
            var begin = DateTimeUtil.GetTimestamp(DateTime.Now.Date.AddDays(-2));
            var report = new Report
            {
                DeviceID = deviceId,
                DType = type,
                FirmwareVersion = 101,
                LogInterval = 60,
                Description = "Trip of " + deviceId,
                TemperatureAlarmList = new List<AlarmSetting> { new AlarmSetting(true, 2, true, 8, 0, 0, 0, 0) },
                HumidityAlarmList = new List<AlarmSetting> { new AlarmSetting(true, 20, true, 80, 0, 0, 0, 0) },
                TemperatureAlarmList1 = new List<AlarmSetting> { new AlarmSetting(true, -30, true, -10, 0, 0, 0, 0) },
                Datas = Enumerable.Range(0, readings).Select(i => new TerminalData
                {
                    CreateTime = begin + i * 60000L,
                    Temperature = 4 + (i % 50 == 25 ? 6 : i % 3),
                    Humidity = 40 + i % 7,
                    Temperature1 = -18 - i % 4
                }).ToList()
            };
            report.Generate();
            AppServer._ReportDbService.Create(report);
            return AppServer._ReportDbService.GetReport(deviceId, report.SerialID);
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
