// Login checks (LoginWindow.btnLogin_Click) and the report-table upgrade (StartWindow.DataUpgrade)
// through the database services the windows call; the windows themselves need WPF and do not run here.
using System.Collections.Generic;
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
        // LoginWindow.btnLogin_Click's branches, in its order, without its message boxes, mail and log:
        // the resource key of the message it shows, or "first"/"main" for the window it opens.
        private static string Login(FdaDbService service, string userName, string password)
        {
            FDASetting fdaSetting = new FDASetting();
            User user = service.GetUserByName(userName);
            if (user == null)
                return "l_308";
            if (user.IsLocked)
                return "l_309";
            if (user.Password != password)
            {
                user.FailedCount += 1;
                if (user.FailedCount >= fdaSetting.LoginErrorCount)
                    user.IsLocked = true;
                service.UserUpdate(user);
                return user.IsLocked ? "l_309" : "l_310";
            }
            bool isFirstLogin = user.UserType == UserType.User && System.Math.Abs(user.LastLoginTime - user.CreateTime) < 2 * 1000;
            if (!isFirstLogin)
                user.LastLoginTime = DateTimeUtil.GetTimestamp(System.DateTime.Now);
            user.FailedCount = 0;
            service.UserUpdate(user);
            return isFirstLogin ? "first" : "main";
        }

        private static FdaDbService UsersWith(string userName, string password)
        {
            FdaDbService service = AppServer._FdaDbService;
            service.initialize();
            Assert.True(service.UserAdd(new User { UserName = userName, Password = password, FullName = "Alice" }));
            return service;
        }

        [Fact]
        public void UnknownUserNameGivesNoUserMessage()
        {
            using (new TempDb())
            {
                FdaDbService service = UsersWith("alice", "abc123");
                Assert.Equal("l_308", Login(service, "bob", "abc123"));
            }
        }

        [Fact]
        public void WrongPasswordsAreCountedUpToTheLock()
        {
            using (new TempDb())
            {
                FdaDbService service = UsersWith("alice", "abc123");
                Assert.Equal("l_310", Login(service, "alice", "wrong"));
                Assert.Equal("l_310", Login(service, "alice", "wrong"));
                Assert.Equal(2, service.GetUserByName("alice").FailedCount);
                Assert.Equal("l_309", Login(service, "alice", "wrong"));
                Assert.True(service.GetUserByName("alice").IsLocked);
                Assert.Equal("l_309", Login(service, "alice", "abc123"));
            }
        }

        [Fact]
        public void RightPasswordClearsTheCountAndAsksANewUserForANewPassword()
        {
            using (new TempDb())
            {
                FdaDbService service = UsersWith("alice", "abc123");
                Assert.Equal("l_310", Login(service, "alice", "wrong"));
                Assert.Equal("first", Login(service, "alice", "abc123"));
                Assert.Equal(0, service.GetUserByName("alice").FailedCount);
            }
        }

        // StartWindow.DataUpgrade's calls, in its order.
        private static void DataUpgrade()
        {
            ReportDbService_V1_3_28 v1_3_28 = new ReportDbService_V1_3_28();
            ReportDbService_V2_1 v2_1 = new ReportDbService_V2_1();
            bool isV1_3_28 = v1_3_28.IsExistTable(), isV2_1 = v2_1.IsExistTable();
            ReportDbService service = new ReportDbService();
            service.initialize();
            List<Report> reports = new List<Report>();
            if (isV1_3_28) reports.AddRange(v1_3_28.GetAllReports());
            if (isV2_1) reports.AddRange(v2_1.GetAllReports());
            foreach (Report report in reports)
                service.Copy(report);
            if (isV1_3_28) v1_3_28.Delete();
            if (isV2_1) v2_1.Delete();
        }

        // The columns both older report tables share; the readers read every one of them.
        private const string Columns = "ID INTEGER PRIMARY KEY, DeviceID TEXT, SerialID TEXT, DeviceType INT, FirmwareVersion INT, TemperatureUnit INT, StartDelay INTEGER, LogInterval INTEGER, Description TEXT, BeginTime INTEGER, EndTime INTEGER, DataCount INT, TotalTime INTEGER, StartMode INT, StopMode INT, T_Max REAL, T_Min REAL, T_Average REAL, H_Max REAL, H_Min REAL, H_Average REAL, MKT REAL, Status INT, CreateTime INTEGER, IsDelete INT";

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
                Execute("INSERT INTO ReportN (DeviceID, SerialID, DeviceType, Description, MKT, TemperatureAlarmJson, HumidityAlarmJson, CreateTime, IsDelete) VALUES ('D1', 'S1', "
                    + (int)DeviceType.TempU03 + ", '" + "Freezer".ToBase64String() + "', 20.5, '[{\"L_Enable\":true,\"L\":2.0,\"H_Enable\":true,\"H\":8.0}]', '[]', 5000, 0)");
                DataUpgrade();
                Report report = new ReportDbService().GetReport("D1", "S1");
                Assert.Equal(DeviceType.TempU03, report.DType);
                Assert.Equal("Freezer", report.Description);
                Assert.Equal(20.5, report.MKT);
                Assert.Equal(8.0, report.TemperatureAlarmList[0].H);
                Assert.False(new ReportDbService_V2_1().IsExistTable());
            }
        }

        [Fact]
        public void EmptyReportNTableIsDropped()
        {
            using (new TempDb())
            {
                Execute("CREATE TABLE ReportN (" + Columns + ", TemperatureAlarmJson TEXT, HumidityAlarmJson TEXT)");
                DataUpgrade();
                Assert.False(new ReportDbService_V2_1().IsExistTable());
            }
        }

        [Fact]
        public void V1_3_28ReportTableIsCarriedIntoReportV2_1()
        {
            using (new TempDb())
            {
                Execute("CREATE TABLE Report (" + Columns + ", LT REAL, LT_AlarmType INT, LT_DelayTime INTEGER, HT REAL, HT_AlarmType INT, HT_DelayTime INTEGER,"
                    + " LH REAL, LH_AlarmType INT, LH_DelayTime INTEGER, HH REAL, HH_AlarmType INT, HH_DelayTime INTEGER)");
                Execute("INSERT INTO Report (DeviceID, SerialID, DeviceType, Description, LT, LT_AlarmType, LT_DelayTime, HT, HT_AlarmType, HT_DelayTime,"
                    + " LH, LH_AlarmType, LH_DelayTime, HH, HH_AlarmType, HH_DelayTime, CreateTime, IsDelete) VALUES ('D1', 'S1', "
                    + (int)DeviceType.TempU03 + ", 'Freezer', -5, 1, 60, 25, 0, 120, 20, 0, 0, 80, 1, 30, 5000, 0)");
                DataUpgrade();
                Report report = new ReportDbService().GetReport("D1", "S1");
                Assert.Equal("Freezer", report.Description);
                AlarmSetting temperature = report.TemperatureAlarmList[0], humidity = report.HumidityAlarmList[0];
                Assert.Equal(new object[] { -5.0, 1, 60L, 25.0, 0, 120L }, new object[] { temperature.L, temperature.L_AlarmType, temperature.L_DelayTime, temperature.H, temperature.H_AlarmType, temperature.H_DelayTime });
                Assert.Equal(new object[] { 20.0, 80.0, 1, 30L }, new object[] { humidity.L, humidity.H, humidity.H_AlarmType, humidity.H_DelayTime });
                Assert.False(new ReportDbService_V1_3_28().IsExistTable());
            }
        }
    }
}
