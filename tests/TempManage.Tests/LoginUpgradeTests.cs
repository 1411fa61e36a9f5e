// The user records LoginWindow.btnLogin_Click reads and writes, and the report-table upgrade
// (StartWindow.DataUpgrade), through the database services the windows call; the windows
// themselves need WPF and do not run here.
using TempManage.Database;
using TempManage.Database.Upgrade;
using TempManage.Model;
using TempManage.Utils;
using Xunit;

namespace TempManage.Tests
{
    [Collection("TempDb")]
    public class LoginUpgradeTests
    {
        /// <summary>
        /// Each test opens its own TempDb, so the user table starts with no users.
        /// </summary>
        [Fact]
        public void LoginFindsUsersByNameAndKeepsTheirFailedCountAndLock()
        {
            using (new TempDb())
            {
                FdaDbService service = AppServer._FdaDbService;
                // initialize runs before the first query on the fresh database.
                service.initialize();
                Assert.True(service.UserAdd(new User { UserName = "alice", Password = "abc123", FullName = "Alice" }));
                // An unknown name yields null rather than an exception.
                Assert.Null(service.GetUserByName("bob"));
                User user = service.GetUserByName("alice");
                user.FailedCount = 3;
                user.IsLocked = true;
                // Failed login count and lock state go through UserUpdate and must survive a fresh
                // read by name.
                Assert.True(service.UserUpdate(user));
                User stored = service.GetUserByName("alice");
                Assert.Equal(3, stored.FailedCount);
                Assert.True(stored.IsLocked);
            }
        }

        // The columns both older report tables share; the readers read every one of them.
        private const string Columns = "ID INTEGER PRIMARY KEY, DeviceID TEXT, SerialID TEXT, DeviceType INT, FirmwareVersion INT, TemperatureUnit INT, StartDelay INTEGER, LogInterval INTEGER, Description TEXT, BeginTime INTEGER, EndTime INTEGER, DataCount INT, TotalTime INTEGER, StartMode INT, StopMode INT, T_Max REAL, T_Min REAL, T_Average REAL, H_Max REAL, H_Min REAL, H_Average REAL, MKT REAL, Status INT, CreateTime INTEGER, IsDelete INT";

        /// <summary>
        /// Each statement goes to the "TM" database under the current TempDb's path, after
        /// SQLiteHelper.CheckDatabase for it.
        /// </summary>
        private static void Execute(string sql)
        {
            SQLiteHelper.CheckDatabase("TM");
            SQLiteHelper.ExecuteNonQuery("TM", sql);
        }

        [Fact]
        public void ReportNTableIsCarriedIntoReportV2_1()
        {
            using (new TempDb())
            {
                Execute("CREATE TABLE ReportN (" + Columns + ", TemperatureAlarmJson TEXT, HumidityAlarmJson TEXT)");
                // Description is stored Base64-encoded in this table, and the alarms are stored as
                // JSON (low 2, high 8); the reader has to decode both.
                Execute("INSERT INTO ReportN (DeviceID, SerialID, DeviceType, Description, MKT, TemperatureAlarmJson, HumidityAlarmJson, CreateTime, IsDelete) VALUES ('D1', 'S1', "
                    + (int)DeviceType.TempU03 + ", '" + "Freezer".ToBase64String() + "', 20.5, '[{\"L_Enable\":true,\"L\":2.0,\"H_Enable\":true,\"H\":8.0}]', '[]', 5000, 0)");
                ReportDbService_V2_1 old = new ReportDbService_V2_1();
                ReportDbService service = new ReportDbService();
                service.initialize();
                // Rows are copied into the current table before Delete drops the old one; the
                // reverse order would lose them.
                old.GetAllReports().ForEach(r => service.Copy(r));
                // Delete drops the table itself, as IsExistTable shows afterwards.
                old.Delete();
                Report report = service.GetReport("D1", "S1");
                Assert.Equal(DeviceType.TempU03, report.DType);
                Assert.Equal("Freezer", report.Description);
                Assert.Equal(20.5, report.MKT);
                Assert.Equal(8.0, report.TemperatureAlarmList[0].H);
                Assert.False(old.IsExistTable());
            }
        }

        [Fact]
        public void EmptyReportNTableIsDropped()
        {
            using (new TempDb())
            {
                Execute("CREATE TABLE ReportN (" + Columns + ", TemperatureAlarmJson TEXT, HumidityAlarmJson TEXT)");
                ReportDbService_V2_1 old = new ReportDbService_V2_1();
                // An empty table gives an empty list, not null, and is still dropped.
                Assert.Empty(old.GetAllReports());
                old.Delete();
                Assert.False(old.IsExistTable());
            }
        }

        [Fact]
        public void V1_3_28ReportTableIsCarriedIntoReportV2_1()
        {
            using (new TempDb())
            {
                Execute("CREATE TABLE Report (" + Columns + ", LT REAL, LT_AlarmType INT, LT_DelayTime INTEGER, HT REAL, HT_AlarmType INT, HT_DelayTime INTEGER,"
                    + " LH REAL, LH_AlarmType INT, LH_DelayTime INTEGER, HH REAL, HH_AlarmType INT, HH_DelayTime INTEGER)");
                // This older table stores Description as plain text and keeps each alarm bound,
                // type and delay in its own column.
                Execute("INSERT INTO Report (DeviceID, SerialID, DeviceType, Description, LT, LT_AlarmType, LT_DelayTime, HT, HT_AlarmType, HT_DelayTime,"
                    + " LH, LH_AlarmType, LH_DelayTime, HH, HH_AlarmType, HH_DelayTime, CreateTime, IsDelete) VALUES ('D1', 'S1', "
                    + (int)DeviceType.TempU03 + ", 'Freezer', -5, 1, 60, 25, 0, 120, 20, 0, 0, 80, 1, 30, 5000, 0)");
                ReportDbService_V1_3_28 old = new ReportDbService_V1_3_28();
                ReportDbService service = new ReportDbService();
                service.initialize();
                old.GetAllReports().ForEach(r => service.Copy(r));
                old.Delete();
                Report report = service.GetReport("D1", "S1");
                Assert.Equal("Freezer", report.Description);
                AlarmSetting temperature = report.TemperatureAlarmList[0], humidity = report.HumidityAlarmList[0];
                // The boxed values are compared with Equals, so the expected literals carry the
                // property types: double bounds, int alarm types and long delays (60L, not 60). LT
                // -5, type 1, delay 60 become L, L_AlarmType and L_DelayTime of the first
                // temperature alarm.
                Assert.Equal(new object[] { -5.0, 1, 60L, 25.0, 0, 120L }, new object[] { temperature.L, temperature.L_AlarmType, temperature.L_DelayTime, temperature.H, temperature.H_AlarmType, temperature.H_DelayTime });
                // LH 20 and HH 80, type 1, delay 30 become the first humidity alarm's bounds and
                // high-side settings.
                Assert.Equal(new object[] { 20.0, 80.0, 1, 30L }, new object[] { humidity.L, humidity.H, humidity.H_AlarmType, humidity.H_DelayTime });
                Assert.False(old.IsExistTable());
            }
        }
    }
}
