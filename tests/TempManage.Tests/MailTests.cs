/*
 * Sends the program's mail jobs to a live SMTP server and inspects what arrives. SmtpBox runs
 * aiosmtpd as a child process on a free loopback port, and each delivered message lands as a file
 * in a Maildir; Take loads those files and deletes them. MailTests shares one SmtpBox per class
 * through IClassFixture. Each test instance empties the box, sets up a temporary database and an
 * AppServer whose mail settings point at the box, then calls SendMail or UserLockedPushMessage.
 * Assertions cover sender, recipients, subject, HTML body and attachments, decoded and parsed as
 * PDF or read as text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using iTextSharp.text.pdf;
using MimeKit;
using TempManage.Builder;
using TempManage.Model;
using TempManage.Utils;
using Xunit;

namespace TempManage.Tests
{
    /// <summary>A real SMTP server on a free port of 127.0.0.1: Debian's aiosmtpd, each message it gets stored in a Maildir.</summary>
    public sealed class SmtpBox : IDisposable
    {
        /// <summary>
        /// Chosen before the server starts, so the same port goes into its command line and into
        /// the readiness check.
        /// </summary>
        public readonly int Port = FreePort();
        readonly string dir = Path.Combine(Path.GetTempPath(), "tm-mail-" + Guid.NewGuid().ToString("N"));
        readonly Process server;

        public SmtpBox()
        {
            // -l sets the listen address, and the Mailbox handler class takes the Maildir path as
            // its argument.
            server = Process.Start(new ProcessStartInfo("/usr/bin/python3", $"-m aiosmtpd -n -l 127.0.0.1:{Port} -c aiosmtpd.handlers.Mailbox {dir}") { UseShellExecute = false });
            // Polls up to 100 times, 100 ms apart: a successful TCP connect returns, a refused one
            // is swallowed, and the loop's increment step sleeps before the next try.
            for (int i = 0; i < 100; i++, Thread.Sleep(100))
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; } catch (SocketException) { }
            }
            throw new Exception("aiosmtpd did not start");
        }

        public static int FreePort()
        {
            // Binding to port 0 lets the system pick an unused port, which is read back and then
            // released by Stop.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        /// <summary>The messages received since the last call.</summary>
        public List<MimeMessage> Take()
        {
            // Delivered messages are files in the Maildir's new subfolder; deleting them after
            // loading makes the next Take return only later ones.
            var files = Directory.GetFiles(Path.Combine(dir, "new"));
            var mails = files.Select(f => MimeMessage.Load(f)).ToList();
            foreach (var f in files) File.Delete(f);
            return mails;
        }

        public void Dispose()
        {
            // The server is stopped and waited for before its Maildir is deleted, so nothing is
            // written into the folder during the delete.
            server.Kill();
            server.WaitForExit();
            Directory.Delete(dir, true);
        }
    }

    /// <summary>
    /// The two mail jobs, sent over System.Net.Mail (SSL off) to a real SMTP server on 127.0.0.1.
    /// </summary>
    [Collection("TempDb")]
    public class MailTests : IClassFixture<SmtpBox>, IDisposable
    {
        private readonly SmtpBox _box;

        private readonly TempDb _db = new TempDb();

        private readonly AppServer _server = new AppServer();

        public MailTests(SmtpBox box)
        {
            _box = box;
            // xUnit builds a new instance for every test, and this discards anything an earlier
            // test left in the shared box.
            _box.Take();
            Directory.CreateDirectory(_db.Dir + "OutPut"); // as App.OnStartup does
            _server.Start();
            // Assigned after Start, so these mail settings are the ones SendMail uses.
            _server.AppSetting = new Setting { MailName = "logger@example.com", MailPassword = "secret", MailSMTP = "127.0.0.1", MailPort = box.Port };
        }

        public void Dispose()
        {
            _server.Dispose();
            _db.Dispose();
        }

        private static byte[] Content(MimeEntity attachment)
        {
            // DecodeTo undoes the transfer encoding, giving the attached file's raw bytes.
            var stream = new MemoryStream();
            ((MimePart)attachment).Content.DecodeTo(stream);
            return stream.ToArray();
        }

        [Fact]
        public void Report_mail_goes_to_the_typed_address_with_the_ticked_PDF_and_CSV()
        {
            Report report = TempDb.StoreReport(DeviceType.TempU06L60, "U06000001", 10);
            report.Generate();
            string chart = new Builder.other.PngChartUtil(new BuilderOptions()).GeneratePngChart(_server, report);

            // The two trailing flags tick PDF and CSV; the second chart is null for this device
            // type. An empty string means no error.
            string errMsg = _server.SendMail("Cold room", "Readings attached", report, chart, null, "qa@example.com", true, true);

            Assert.Equal("", errMsg);
            MimeMessage mail = Assert.Single(_box.Take());
            Assert.Equal("logger@example.com", mail.From.Mailboxes.Single().Address);
            Assert.Equal("qa@example.com", mail.To.Mailboxes.Single().Address);
            Assert.Equal("Cold room", mail.Subject);
            // The received body may begin with a byte-order mark, which is stripped before
            // comparing.
            Assert.Equal("Readings attached", mail.HtmlBody.TrimStart('\uFEFF'));
            List<MimeEntity> files = mail.Attachments.ToList();
            Assert.Equal(2, files.Count);
            Assert.EndsWith(".pdf", files[0].ContentDisposition.FileName);
            // With 10 readings and this Setting, the PDF is only a summary page and one data page.
            Assert.Equal(2, new PdfReader(Content(files[0])).NumberOfPages); // summary, data
            Assert.EndsWith(".csv", files[1].ContentDisposition.FileName);
            Assert.Contains("Trip of U06000001", Encoding.UTF8.GetString(Content(files[1])));
        }

        [Fact]
        public void Report_mail_of_a_VELTEVEX801_with_only_PDF_ticked_carries_its_two_chart_PDF()
        {
            Report report = TempDb.StoreReport(DeviceType.VELTEVEX801_L40, "V40000001", 10);
            report.Generate();
            string chart = new Builder.veltevex801.PngChartUtil(new BuilderOptions()).GeneratePngChart(_server, report);
            string chart1 = new Builder.veltevex801.PngChartUtil(new BuilderOptions()).GeneratePngChart1(_server, report);

            Assert.Equal("", _server.SendMail("Freezer", "", report, chart, chart1, "qa@example.com", true, false));

            MimeEntity file = Assert.Single(Assert.Single(_box.Take()).Attachments);
            Assert.EndsWith(".pdf", file.ContentDisposition.FileName);
            // The second channel's chart adds one page to the PDF.
            Assert.Equal(3, new PdfReader(Content(file)).NumberOfPages); // summary, charts, data
        }

        [Fact]
        public void Locked_user_alert_goes_to_each_address_of_ToMailName_over_the_FDA_server()
        {
            // The locked-user alert takes its server and recipients from the FDA settings file,
            // not from AppSetting; ToMailName lists two addresses separated by a semicolon.
            AppConfigUtil.SetFDASettingConfigFile(new FDASetting { MailName = "fda@example.com", MailSMTP = "127.0.0.1", MailPort = _box.Port, ToMailName = "admin@example.com;qa@example.com" });

            AppServer.UserLockedPushMessage(new User { UserName = "alice" });

            // Sorting by recipient makes the comparison independent of the order in which the
            // messages arrive.
            List<MimeMessage> mails = _box.Take().OrderBy(m => m.To.ToString()).ToList();
            Assert.Equal(new[] { "admin@example.com", "qa@example.com" }, mails.Select(m => m.To.Mailboxes.Single().Address));
            foreach (MimeMessage mail in mails)
            {
                Assert.Equal("fda@example.com", mail.From.Mailboxes.Single().Address);
                Assert.Equal(Properties.Resources.l_429, mail.Subject);
                Assert.Equal(string.Format(Properties.Resources.l_430, "alice"), mail.HtmlBody.TrimStart('\uFEFF'));
                Assert.Empty(mail.Attachments);
            }
        }

        [Fact]
        public void A_mail_server_that_is_not_there_or_not_set_gives_the_error_in_errMsg()
        {
            // A freshly released port has no listener, so the connection fails.
            _server.AppSetting.MailPort = SmtpBox.FreePort();

            string errMsg = _server.SendMail("Cold room", "Readings attached", new Report(), null, null, "qa@example.com", false, false);

            // The error text starts with the recipient's address and a colon.
            Assert.StartsWith("qa@example.com:", errMsg);
            _server.AppSetting.MailSMTP = "";
            Assert.NotEmpty(_server.SendMail("Cold room", "Readings attached", new Report(), null, null, "qa@example.com", false, false));
            // Neither failing send reached the box.
            Assert.Empty(_box.Take());
        }
    }
}
