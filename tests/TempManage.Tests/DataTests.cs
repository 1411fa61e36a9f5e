/*
 * Runs TempManage's database and settings code against stored data: reports with their readings
 * and statistics, data tables in an older layout, paged and filtered listing and deletion of
 * reports, users, the audit log, endorsements, and the encrypted setting files. Each test gets a
 * new TempDb and a started AppServer from the constructor and releases both in Dispose. The static
 * services AppServer._ReportDbService and AppServer._FdaDbService, and SQLiteHelper, work on that
 * same database. Reports come from NewReport and are stored through Save, which returns the stored
 * copy so IDs and serial numbers can be compared. List filters are passed as SQL condition text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using TempManage.Database;
using TempManage.Model;
using TempManage.Utils;
using Xunit;

namespace TempManage.Tests
{
    /// <summary>
    /// The data jobs against a database and log folder in a temporary directory. AppServer.Start
    /// creates the schema, as it does when the program starts.
    /// </summary>
    [Collection("TempDb")]
    public class DataTests : IDisposable
    {
        /// <summary>
        /// Fixed start time, so every timestamp in the tests is reproducible; the other reports
        /// start whole days later.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2024, 5, 1, 10, 0, 0);

        /// <summary>
        /// Created before the server starts, as field initializers run ahead of the constructor.
        /// </summary>
        private readonly TempDb _db = new TempDb();

        private readonly AppServer _server = new AppServer();

        public DataTests()
        {
            _server.Start();
        }

        /// <summary>
        /// The server is disposed before the TempDb that backs it.
        /// </summary>
        public void Dispose()
        {
            _server.Dispose();
            _db.Dispose();
        }

        /// <summary>
        /// Timestamps are compared as the long values DateTimeUtil produces, the same form as the
        /// reports' BeginTime and EndTime.
        /// </summary>
        private static long Ts(DateTime time)
        {
            return DateTimeUtil.GetTimestamp(time);
        }

        /// <summary>
        /// A report as read from a logger: one reading a minute from begin, the second one marked.
        /// </summary>
        private static Report NewReport(string deviceId, DateTime begin, params double[] temperatures)
        {
            // Interval and Description come back as LogInterval and Description; the quote in the
            // description checks that it survives storage.
            var config = new DeviceConfig(new Device { ID = deviceId, DType = DeviceType.TempU03, FirmwareVersion = 510 });
            config.Interval = 60;
            config.Description = "Cold room 'B'";
            var report = new Report(config);
            var datas = new List<TerminalData>();
            for (int i = 0; i < temperatures.Length; i++)
            {
                // Readings are one minute apart, humidity climbs by 1 from 45, and IDs start at 1.
                datas.Add(new TerminalData
                {
                    ID = i + 1,
                    Temperature = temperatures[i],
                    Humidity = 45 + i,
                    DataTypeID = i == 1 ? DataType.Mark : DataType.Normal,
                    CreateTime = Ts(begin.AddMinutes(i)),
                });
            }
            // Generate derives BeginTime and the other report values from the readings; CreateTime
            // then copies BeginTime.
            report.Generate(datas);
            report.CreateTime = report.BeginTime;
            return report;
        }

        private static Report Save(Report report)
        {
            // Create does not return the stored report, so the report is read back as the device's
            // last one to get its ID and serial.
            AppServer._ReportDbService.Create(report);
            return AppServer._ReportDbService.GetLastReport(report.DeviceID);
        }

        /// <summary>
        /// The first report of a device gets serial 000001, and its readings go into a table named
        /// after the device and serial. Readings of 21.5, 22.0 and -1.5 give a maximum of 22.0 and
        /// a minimum of -1.5, humidity runs from 45 to 47, and the span runs from the first minute
        /// to the third.
        /// </summary>
        [Fact]
        public void Report_is_saved_and_read_back_with_its_readings_and_statistics()
        {
            Report report = NewReport("U03SIM000001", Day, 21.5, 22.0, -1.5);
            report.TemperatureAlarmList.Add(new AlarmSetting(true, 2, true, 8, 0, 600, 1, 300));

            Assert.Equal("TerminalData_U03SIM000001-000001", AppServer._ReportDbService.Create(report));
            Report back = _server.GetReport(AppServer._ReportDbService.GetLastReport("U03SIM000001").ID);

            Assert.Equal("000001", back.SerialID);
            Assert.Equal(DeviceType.TempU03, back.DType);
            Assert.Equal("Cold room 'B'", back.Description);
            Assert.Equal(60, back.LogInterval);
            Assert.Equal(Ts(Day), back.BeginTime);
            Assert.Equal(Ts(Day.AddMinutes(2)), back.EndTime);
            Assert.Equal(3, back.DataCount);
            Assert.Equal(22.0, back.T_Max);
            Assert.Equal(-1.5, back.T_Min);
            Assert.Equal(report.T_Average, back.T_Average);
            Assert.Equal(report.MKT, back.MKT);
            Assert.Equal(47, back.H_Max);
            Assert.Equal(45, back.H_Min);
            Assert.True(report.TemperatureAlarmList[0].IsSame(back.TemperatureAlarmList.Single()));
            Assert.Equal(new[] { 21.5, 22.0, -1.5 }, back.Datas.Select(d => d.Temperature));
            Assert.Equal(new double[] { 45, 46, 47 }, back.Datas.Select(d => d.Humidity));
            Assert.Equal(report.Datas.Select(d => d.CreateTime), back.Datas.Select(d => d.CreateTime));
            // The mark that NewReport puts on the second reading comes back in place.
            Assert.Equal(new[] { DataType.Normal, DataType.Mark, DataType.Normal }, back.Datas.Select(d => d.DataTypeID).ToArray());
        }

        /// <summary>
        /// The table is created by hand with Temperature but no Temperature1 column. The log folder
        /// is deleted first, so a folder that appears afterwards means an error was logged.
        /// </summary>
        [Fact]
        public void Readings_go_into_an_older_data_table_without_Temperature1()
        {
            const string table = "TerminalData_U03OLD000001-000001";
            SQLiteHelper.ExecuteNonQuery("TM", "CREATE TABLE [" + table + "] (ID INTEGER PRIMARY KEY UNIQUE, Temperature REAL, Humidity REAL, Mark INT, CreateTime INTEGER, IsDelete INT)");
            if (Directory.Exists(LogHelper.LogPath))
            {
                Directory.Delete(LogHelper.LogPath, true);
            }
            var service = new TerminalDataDbService(table);
            // Create is called on the table that already exists, and must not log an error either.
            service.Create();

            service.Add(NewReport("U03OLD000001", Day, 20.5, 21.0).Datas);

            Assert.Equal(new[] { 20.5, 21.0 }, service.GetTerminalDatas().Select(d => d.Temperature));
            Assert.False(Directory.Exists(LogHelper.LogPath), "an error was logged");
        }

        /// <summary>
        /// Serials count per device, so the third DEV-A report is 000003. Pages are numbered from
        /// 1: with two per page, page 1 holds a1 and a2 and page 2 holds a3, while total stays 3.
        /// </summary>
        [Fact]
        public void Reports_are_listed_by_page_time_span_and_device_and_deleted()
        {
            Report a1 = Save(NewReport("DEV-A", Day, 20, 21));
            Report a2 = Save(NewReport("DEV-A", Day.AddDays(1), 22, 23));
            Report a3 = Save(NewReport("DEV-A", Day.AddDays(2), 24, 25));
            Save(NewReport("DEV-B", Day.AddDays(1), 5, 6));
            Assert.Equal("000003", a3.SerialID);

            int total;
            List<Report> page1 = _server.GetReports(1, 2, 0, long.MaxValue, "DeviceID = 'DEV-A'", out total);
            Assert.Equal(3, total);
            Assert.Equal(new[] { a1.ID, a2.ID }, page1.Select(r => r.ID));
            Assert.Equal(new[] { a3.ID }, _server.GetReports(2, 2, 0, long.MaxValue, "DeviceID = 'DEV-A'", out total).Select(r => r.ID));

            // The span starts one unit before the second day, so the two reports that begin then,
            // one per device, fall inside it; with a null condition both devices are listed.
            List<Report> secondDay = _server.GetReports(1, 10, Ts(Day.AddDays(1)) - 1, Ts(Day.AddDays(2)), null, out total);
            Assert.Equal(2, total);
            Assert.Equal(new[] { "DEV-A", "DEV-B" }, secondDay.Select(r => r.DeviceID).OrderBy(d => d));

            // DelReports returns how many reports it deleted. The report then disappears from
            // lists and lookups, and so does its data table, so reading the table gives null.
            Assert.Equal(1, _server.DelReports(new[] { a2.ID }));
            Assert.Equal(new[] { a1.ID, a3.ID }, _server.GetReports(1, 10, 0, long.MaxValue, "DeviceID = 'DEV-A'", out total).Select(r => r.ID));
            Assert.Equal(2, total);
            Assert.Null(_server.GetReport(a2.ID));
            Assert.Null(new TerminalDataDbService("TerminalData_DEV-A-000002").GetTerminalDatas());
        }

        /// <summary>
        /// A second user with the same name is refused. Apostrophes in the name and full name pass
        /// through unchanged, a user added without a type reads back as a plain User, and the list
        /// keeps the order of adding.
        /// </summary>
        [Fact]
        public void Users_are_added_once_locked_unlocked_and_given_permissions_and_endorsements()
        {
            FdaDbService fda = AppServer._FdaDbService;
            Assert.True(fda.UserAdd(new User { UserName = "o'neil", Password = "pw1", FullName = "Pat O'Neil", Job = "QA" }));
            Assert.False(fda.UserAdd(new User { UserName = "o'neil", Password = "other" }));
            Assert.True(fda.UserAdd(new User { UserName = "admin", Password = "pw2", UserType = UserType.Administrator }));

            User user = fda.GetUserByName("o'neil");
            Assert.Equal("Pat O'Neil", user.FullName);
            Assert.Equal(UserType.User, user.UserType);
            int total;
            Assert.Equal(new[] { "o'neil", "admin" }, fda.GetUsers(1, 10, null, out total).Select(u => u.UserName));
            Assert.Equal(2, total);

            // Locking and unlocking change only the user named by the ID.
            Assert.True(fda.UserLock(user.ID));
            Assert.True(fda.GetUser(user.ID).IsLocked);
            Assert.False(fda.GetUserByName("admin").IsLocked);
            Assert.True(fda.UserUnLock(user.ID));
            Assert.False(fda.GetUser(user.ID).IsLocked);

            // Permissions and endorsements are stored as the given arrays and read back in order;
            // a user whose permissions were never set reads six zeros.
            Assert.True(fda.UserPermissions(user.ID, new[] { 0, 1, 0, 1, 0, 1 }));
            Assert.True(fda.UserEndorsements(user.ID, new[] { 1, 3 }));
            User back = fda.GetUser(user.ID);
            Assert.Equal(new[] { 0, 1, 0, 1, 0, 1 }, back.Permissions);
            Assert.Equal(new[] { 1, 3 }, back.Endorsements);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 0 }, fda.GetUserByName("admin").Permissions);
        }

        /// <summary>
        /// InSystemLog refuses an entry for user 0 and records the others. A window of 60000
        /// timestamp units on each side of now finds the three entries, and a window after that
        /// finds none. The condition text filters on Operate, UserID, Details with LIKE, or
        /// SystemLogType.
        /// </summary>
        [Fact]
        public void Audit_log_entries_are_listed_and_filtered()
        {
            Assert.False(AppServer.InSystemLog(LogType.System, OP.Login, 0, 0, "no user logged in"));
            Assert.True(AppServer.InSystemLog(LogType.System, OP.Login, 7, 0, "pat logged in"));
            Assert.True(AppServer.InSystemLog(LogType.FDA, OP.DataDelete, 7, 12, "report 12 deleted"));
            Assert.True(AppServer.InSystemLog(LogType.System, OP.Logout, 8, 0, "kim logged out"));

            FdaDbService fda = AppServer._FdaDbService;
            long now = Ts(DateTime.Now);
            int total;
            List<SystemLog> all = fda.GetSystemLogs(1, 10, now - 60000, now + 60000, null, out total);
            Assert.Equal(3, total);
            Assert.Equal(new[] { "kim logged out", "pat logged in", "report 12 deleted" }, all.Select(l => l.Details).OrderBy(d => d));
            Assert.Empty(fda.GetSystemLogs(1, 10, now + 60000, now + 120000, null, out total));

            SystemLog deleted = fda.GetSystemLogs(1, 10, 0, long.MaxValue, "Operate = " + (int)OP.DataDelete, out total).Single();
            Assert.Equal(LogType.FDA, deleted.SystemLogType);
            Assert.Equal(7, deleted.UserID);
            Assert.Equal(12, deleted.ReportID);
            Assert.Equal(2, fda.GetSystemLogs(1, 10, 0, long.MaxValue, "UserID = 7", out total).Count);
            Assert.Equal(2, fda.GetSystemLogs(1, 10, 0, long.MaxValue, "Details like '%logged%'", out total).Count);
            Assert.Single(fda.GetSystemLogs(1, 10, 0, long.MaxValue, "SystemLogType <> " + (int)LogType.System, out total));
        }

        /// <summary>
        /// After the schema is created, the catalogue holds Approve, Check and Invalid. A report
        /// endorsement is listed under its own report ID only.
        /// </summary>
        [Fact]
        public void Endorsement_catalogue_starts_with_three_entries_and_a_report_endorsement_is_stored()
        {
            FdaDbService fda = AppServer._FdaDbService;
            int total;
            Assert.Equal(new[] { "Approve", "Check", "Invalid" }, fda.GetEndorsements(1, 10, null, out total).Select(e => e.EndorsementName));
            Assert.Equal(3, total);

            Assert.True(fda.ReportEndorsementAdd(new ReportEndorsement { ReportID = 5, UserID = 7, EndorsementName = "Approve" }));
            ReportEndorsement stored = fda.GetReportEndorsements(1, 10, 5, null, out total).Single();
            Assert.Equal(7, stored.UserID);
            Assert.Equal("Approve", stored.EndorsementName);
            Assert.Empty(fda.GetReportEndorsements(1, 10, 6, null, out total));
        }

        /// <summary>
        /// Before anything is saved neither file exists, so both reads give null. Once saved,
        /// neither the password nor the mail values appear in a file's bytes read as UTF-8 text,
        /// and reading the files back restores every field.
        /// </summary>
        [Fact]
        public void Setting_and_FDASetting_round_trip_through_encrypted_files()
        {
            Assert.Null(AppConfigUtil.GetAppSettingConfigFile());
            Assert.Null(AppConfigUtil.GetFDASettingConfigFile());

            AppConfigUtil.SetAppSettingConfigFile(new Setting { DateTimeFormat = 1, MailName = "lab@example.com", MailPassword = "s3cret", MailSMTP = "smtp.example.com", MailSSL = true, MailPort = 465, SysLanguage = "zh-CN", FDA = true });
            AppConfigUtil.SetFDASettingConfigFile(new FDASetting { LoginErrorCount = 5, LoginProtectionTime = 10, PasswordExpireTime = 30, MailPassword = "s3cret", ToMailName = "boss@example.com" });

            foreach (string file in new[] { "Setting.config", "FDASetting.config" })
            {
                string raw = Encoding.UTF8.GetString(File.ReadAllBytes(_db.Dir + file));
                Assert.DoesNotContain("s3cret", raw);
                Assert.DoesNotContain("example.com", raw);
            }
            Setting setting = AppConfigUtil.GetAppSettingConfigFile();
            Assert.Equal(1, setting.DateTimeFormat);
            Assert.Equal("lab@example.com", setting.MailName);
            Assert.Equal("s3cret", setting.MailPassword);
            Assert.True(setting.MailSSL);
            Assert.Equal(465, setting.MailPort);
            Assert.Equal("zh-CN", setting.SysLanguage);
            Assert.True(setting.FDA);
            FDASetting fdaSetting = AppConfigUtil.GetFDASettingConfigFile();
            Assert.Equal(5, fdaSetting.LoginErrorCount);
            Assert.Equal(10, fdaSetting.LoginProtectionTime);
            Assert.Equal(30, fdaSetting.PasswordExpireTime);
            Assert.Equal("s3cret", fdaSetting.MailPassword);
            Assert.Equal("boss@example.com", fdaSetting.ToMailName);
        }
    }
}
