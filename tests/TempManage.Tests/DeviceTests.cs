/*
 * Tests the logger device jobs end to end: identifying the logger, reading its configuration,
 * status and record, writing the configuration back, unplugging, and round-tripping a
 * configuration through XML. Each test builds an Image of the logger's memory blocks with the
 * static builders, and a Logger plugs it in and starts an AppServer. The Logger's event handlers
 * chain each server answer into the next request and queue an event name for each. The test then
 * waits on those names in order with Expect and checks the fields the handlers captured. Reports
 * stored during a read are counted through the server's GetReports, and a fresh TempDb is disposed
 * after each test.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using TempManage.Model;
using TempManage.Utils;
using Xunit;

namespace TempManage.Tests
{
    /// <summary>
    /// The device jobs through AppServer on the USB logger stand-in: each test lays out a logger's
    /// memory image, starts AppServer (its poll finds the logger) and follows its events the way
    /// MainWindow chains them.
    /// </summary>
    [Collection("TempDb")]
    public class DeviceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so every test gets its own TempDb and
        /// disposes it in Dispose. The TempDb collection makes xUnit run these tests one at a time,
        /// and they also share the process-wide TZONE_USB_DEVICE variable.
        /// </summary>
        private readonly TempDb _db = new TempDb();

        public void Dispose()
        {
            _db.Dispose();
        }

        // ---- memory images ----

        /// <summary>A logger memory image, written as the stand-in reads it: one block per line.</summary>
        private sealed class Image
        {
            /// <summary>
            /// Each entry is command byte, address and data bytes, kept in the order Block was
            /// called. That order is the order of the lines Plug writes.
            /// </summary>
            private readonly List<Tuple<byte, uint, byte[]>> _Blocks = new List<Tuple<byte, uint, byte[]>>();
            /// <summary>
            /// Every Image gets its own file in the temp folder, named with a fresh GUID, so images
            /// never share a file.
            /// </summary>
            private readonly string _Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "logger-" + Guid.NewGuid().ToString("N") + ".txt");

            /// <summary>
            /// Returns the live array it stores, so a caller can fill it with Put after this call.
            /// The fill only reaches the file if it happens before Plug. The array is never shorter
            /// than the start bytes: Block(0xEC, 0x2100, 12) gives 12 zero bytes, and a 4-byte
            /// start with length 2 gives 4 bytes.
            /// </summary>
            public byte[] Block(byte cmd, uint address, int length, params byte[] start)
            {
                byte[] block = new byte[Math.Max(length, start.Length)];
                start.CopyTo(block, 0);
                _Blocks.Add(Tuple.Create(cmd, address, block));
                return block;
            }

            /// <summary>
            /// Points TZONE_USB_DEVICE at this image's file and then writes the file, so all block
            /// edits must be done first. Plugging again rewrites the file from the same blocks.
            /// </summary>
            public void Plug()
            {
                Environment.SetEnvironmentVariable("TZONE_USB_DEVICE", _Path);
                // One line per block: the command as two hex digits, the address as eight, then
                // the data bytes separated by spaces. For command 0xEC, address 0x2100 and data 1A
                // FF, the line is "EC 00002100 1A FF".
                File.WriteAllLines(_Path, _Blocks.Select(b => b.Item1.ToString("X2") + " " + b.Item2.ToString("X8") + " " + BitConverter.ToString(b.Item3).Replace('-', ' ')));
            }

            /// <summary>
            /// Deletes only the file. TZONE_USB_DEVICE still names the deleted path until the next
            /// Plug.
            /// </summary>
            public void Unplug()
            {
                File.Delete(_Path);
            }
        }

        /// <summary>
        /// Array.CopyTo throws if the bytes run past the end of the block, so an offset that is too
        /// large fails the test instead of being cut short.
        /// </summary>
        private static void Put(byte[] block, int at, params byte[] bytes)
        {
            bytes.CopyTo(block, at);
        }

        /// <summary>
        /// Writes the string with no length byte or terminator. The bytes after it stay as they
        /// were, which is zero in a fresh block.
        /// </summary>
        private static void Put(byte[] block, int at, string ascii)
        {
            Put(block, at, Encoding.ASCII.GetBytes(ascii));
        }

        /// <summary>
        /// A 16-bit little-endian word from the low 16 bits of value. Word(300) gives 0x2C,0x01,
        /// and Word(-5) gives 0xFB,0xFF, because the shift keeps the sign.
        /// </summary>
        private static byte[] Word(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        /// <summary>A 16-byte alarm block of the 304/336/256-byte layouts: [enable][type][value:2][delay:4] for L, then H.</summary>
        private static void Alarm(byte[] block, int at, double? low, double? high, int highType = 0, int highDelay = 0)
        {
            // The low half takes enable 0x1A, type 0 and the value in tenths. For low -20,
            // Math.Round(-200) becomes Word(-200), which is 0x38,0xFF at at+2. No low delay is
            // written. A null low leaves all eight bytes zero.
            if (low.HasValue) { Put(block, at, 0x1A, 0x00); Put(block, at + 2, Word((int)Math.Round(low.Value * 10))); }
            // The high half starts at at+8. Its type byte is 0x1A only for highType 1. The delay
            // is written as four bytes in machine byte order by BitConverter. For high 25 the
            // value is Word(250), which is 0xFA,0x00 at at+10.
            if (high.HasValue) { Put(block, at + 8, 0x1A, (byte)(highType == 1 ? 0x1A : 0)); Put(block, at + 10, Word((int)Math.Round(high.Value * 10))); Put(block, at + 12, BitConverter.GetBytes(highDelay)); }
        }

        /// <summary>The 'T','U' record header; the start section (length 12) is filled by the caller from byte 8.</summary>
        private static byte[] Header(Image image, byte cmd, uint address)
        {
            // The returned array is the header block itself, so a builder's Put calls land in the
            // record header written to the file.
            return image.Block(cmd, address, 64, (byte)'T', (byte)'U', 0x01, 0x03, 0x26, 0x26, 12, 0);
        }

        /// <summary>TempU03, firmware 5.10 (hardware 0104): config block B at EC 0x3F000, a T+RH record with a mark.</summary>
        private static Image TempU03v5(string id)
        {
            // The builders share one pattern: a six-byte identity block, a 12-byte serial at the
            // identity address, a config block that opens with 0x5A,0xA5,0x01, a record header,
            // and the data pages. Only the TempU03v5 and Veltevex builders add a second 'T','U'
            // block at 0x07000000.
            var image = new Image();
            image.Block(0xEC, 0x04000000, 6, 0x03, 0x01, 0x01, 0x04, 0x05, 0x10);
            Put(image.Block(0xEC, 0x2100, 12), 0, id);

            // The remaining config fields are set at fixed byte offsets within this 304-byte
            // block. The two alarm blocks go at 0x40 and 0x110.
            byte[] c = image.Block(0xEC, 0x3F000, 304, 0x5A, 0xA5, 0x01);
            c[3] = 1;                                   // °F
            c[4] = 1;                                   // timed start at [14..19]
            c[5] = 1;                                   // stop by button
            c[6] = 0;                                   // repeat start on
            Put(c, 8, 60, 0, 0, 0);                     // interval 60 s
            Put(c, 12, Word(2));                        // delay 2 min
            Put(c, 14, 44, 6, 1, 8, 0, 0);              // start 2024-06-01 08:00:00
            Put(c, 20, 0xFB, 30);                       // time zone -5:30
            c[23] = 0x1A;                               // 24 h
            Put(c, 24, 44, 5, 1, 12, 0, 0);             // device clock
            Put(c, 30, Word(-5));                       // temperature calibration -0.5
            Put(c, 32, Word(10));                       // humidity calibration 1.0
            c[34] = 1;                                  // LCD
            c[36] = 0x1A;                               // chart
            c[37] = 2;                                  // file type
            c[39] = 1;                                  // PDF on stop
            Alarm(c, 0x40, -20, 25, highType: 1, highDelay: 60);
            Alarm(c, 0x110, 30, 70);
            Put(c, 128, "Cold room 3");

            // Record: 5 points from 2024-05-01 10:00 device time, T at 0x1000, RH at 0x2000, one mark (point 2).
            byte[] h = Header(image, 0xEC, 0x05000000);
            Put(h, 8, 1, 2, 5, 0, 24, 5, 1, 10, 0, 0, 0xEA, 0x00);      // start 1, stop 2, count 5, MKT 23.4
            Put(h, 20, 12, 0, 0, 1, 0x00, 0x10, 0, 0, 0x00, 0x20, 0, 0);  // T and RH addresses
            Put(h, 34, 3, 0, 1, 0, 2);                                  // marks: 1 entry of 2 bytes
            image.Block(0xEC, 0x07000000, 64, (byte)'T', (byte)'U', 0, 0, 0x26, (byte)'M', 8, 0, 0, 0, 0, 0, 1, 0, 0xFF, 0xFF);
            image.Block(0xEC, 0x01001000, 10, 0xC3, 0x00, 0xDC, 0x00, 0x04, 0x01, 0x09, 0x01, 0x0F, 0x80);  // 19.5 22.0 26.0 26.5 -1.5
            image.Block(0xEC, 0x01002000, 10, 0xC2, 0x01, 0xD1, 0x01, 0xD6, 0x01, 0xE0, 0x01, 0xEF, 0x01);  // 45.0 46.5 47.0 48.0 49.5
            return image;
        }

        /// <summary>TempU03, firmware 3.50 (hardware 0104): the legacy 0x68-byte config at EC 0x18000, a wrapped T record.</summary>
        private static Image TempU03Legacy(string id)
        {
            var image = new Image();
            image.Block(0xEC, 0x04000000, 6, 0x03, 0x01, 0x01, 0x04, 0x03, 0x50);
            Put(image.Block(0xEC, 0x2100, 12), 0, id);
            byte[] c = image.Block(0xEC, 0x18000, 0x68, 0x5A, 0xA5, 0x01);
            Put(c, 4, Word(300));                       // T high 30.0
            Put(c, 6, Word(-100));                      // T low -10.0
            Put(c, 8, Word(800));                       // RH high 80
            Put(c, 10, Word(200));                      // RH low 20
            Put(c, 12, Word(300));                      // interval 300 s
            c[15] = 8;                                  // time zone +8
            Put(c, 20, 44, 5, 1, 12, 0, 0);             // device clock
            c[29] = 0x01;                               // 12 h
            Put(c, 48, "Legacy");

            // Record: 3 T points from 10:00, no MKT; the area has wrapped, the oldest point sits 31998 points in.
            byte[] h = Header(image, 0xEC, 0x05000000);
            // This Put starts at byte 6, so it overwrites the two section-length bytes that Header
            // set at 6 and 7.
            Put(h, 6, 16, 0, 0, 1, 3, 0, 24, 5, 1, 10, 0, 0, 0xFF, 0xFF, 0xFE, 0x7C, 0, 0);
            Put(h, 24, 12, 0, 0, 0, 0x00, 0x10, 0, 0);
            // The end-of-area block comes before the start-of-area block, so the expected series
            // is 25.0, 31.0, then 24.0.
            image.Block(0xEC, 0x010109FC, 4, 0xFA, 0x00, 0x36, 0x01);                 // 25.0 31.0 at the end of the area
            image.Block(0xEC, 0x01001000, 2, 0xF0, 0x00);                             // 24.0 at its start
            return image;
        }

        /// <summary>TempU02, firmware 5.08: identity on E8, config at C7 0x3FC0, plain int16 readings in E8 pages.</summary>
        private static Image TempU02(string id)
        {
            var image = new Image();
            image.Block(0xE8, 0x05000000, 6, 0x05, 0x01, 0x01, 0x00, 0x05, 0x08);
            Put(image.Block(0xE8, 0x01000100, 12), 0, id);
            byte[] c = image.Block(0xC7, 0x3FC0, 21);
            Put(c, 4, Word(20));                        // T low 2.0
            Put(c, 6, Word(80));                        // T high 8.0
            c[8] = 1;                                   // time zone +1
            Put(c, 12, Word(600));                      // interval 600 s
            c[14] = 1;                                  // delay 1 min
            Put(c, 15, 44, 5, 1, 12, 0, 0);             // device clock
            // This block and the one at 16368 are the places the TempU02 keeps its stop mode and
            // record start. No 'T','U' header is built for this model.
            image.Block(0xE8, 14960, 7, 0, 0, 1);                                        // stop mode 1
            image.Block(0xE8, 16368, 16, 44, 5, 1, 10, 0, 0, 0, 0, 0, 0, 0, 0, 3, 0);   // 2024-05-01 10:00, 3 points
            image.Block(0xE8, 0x01030000, 6, 0x32, 0x00, 0xF1, 0xFF, 0x5A, 0x00);       // 5.0 -1.5 9.0
            return image;
        }

        /// <summary>VELTEVEX801_L40, firmware 1.00: config at EC 0x80000 with probe alarms, T+RH+second T record, one lost point.</summary>
        private static Image Veltevex(string id)
        {
            // Unlike the other builders, this one fills three alarm blocks (temperature, humidity
            // and a second temperature probe) plus log days, PDF password and buzzer.
            var image = new Image();
            image.Block(0xEC, 0x04000000, 6, 0x08, 0x01, 0x01, 0x00, 0x01, 0x00);
            Put(image.Block(0xEC, 0x2100, 12), 0, id);
            byte[] c = image.Block(0xEC, 0x80000, 336, 0x5A, 0xA5, 0x01);
            c[6] = 1;                                   // repeat start off
            Put(c, 8, 120, 0, 0, 0);                    // interval 120 s
            c[20] = 2;                                  // time zone +2
            c[23] = 0x1A;
            Put(c, 24, 44, 5, 1, 14, 0, 0);
            c[37] = 1;
            Alarm(c, 64, 0, 30);
            Alarm(c, 272, null, 80);
            Alarm(c, 304, -30, 5);
            Put(c, 96, Word(30));                       // log days
            Put(c, 98, "123456");                       // PDF password
            Put(c, 115, Word(10));                      // buzzer
            Put(c, 128, "Probe");

            // Record: 3 points from 12:00 01/05/2024 device time (hour, min, day, month, year, sec), point 3 lost.
            byte[] h = Header(image, 0xEC, 0x05000000);
            // This model's header gives the time as hour, minute, day, month and year. The other
            // builders give the date first.
            Put(h, 8, 0, 1, 3, 0, 12, 0, 1, 5, 24, 0, 0xC8, 0x00);     // stop 1, count 3, MKT 20.0
            Put(h, 20, 16, 0, 0, 3, 0x00, 0x10, 0, 0, 0x00, 0x20, 0, 0, 0x00, 0x30, 0, 0);
            Put(h, 38, 3, 0, 1, 0, 2);                                // lost points: 1 entry of 2 bytes
            image.Block(0xEC, 0x07000000, 64, (byte)'T', (byte)'U', 0, 0, 0x26, 0x4D, 8, 0, 0, 0, 0, 0, 2, 0, 0xFF, 0xFF);
            image.Block(0xEC, 0x01001000, 6, 0xC8, 0x00, 0xD2, 0x00, 0xFF, 0xFF);     // 20.0 21.0 --
            image.Block(0xEC, 0x01002000, 6, 0xF4, 0x01, 0x26, 0x02, 0xFF, 0xFF);     // 50.0 55.0 --
            image.Block(0xEC, 0x01003000, 6, 0xB9, 0x80, 0x3C, 0x00, 0xFF, 0xFF);     // -18.5 6.0 --
            return image;
        }

        /// <summary>TempU12, firmware 1.20: everything on E8, config at 0xD0003000, record header at 0x06000000.</summary>
        private static Image TempU12(string id)
        {
            var image = new Image();
            image.Block(0xE8, 0x05000000, 6, 0x05, 0x10, 0x01, 0x00, 0x01, 0x20);
            Put(image.Block(0xE8, 0x01000100, 12), 0, id);
            // The config and the record header both use the E8 command here. The ReadStatus test
            // relies on that to cover a header read on E8.
            byte[] c = image.Block(0xE8, 0xD0003000, 256, 0x5A, 0xA5, 0x01);
            c[3] = 1;                                   // °F
            c[5] = 1;
            Put(c, 8, Word(300));
            Put(c, 20, 0xF8, 0);                        // time zone -8
            c[23] = 0x01;                               // 12 h
            Put(c, 24, 44, 5, 1, 20, 0, 0);
            c[34] = 2;                                  // LCD
            c[39] = 1;
            Alarm(c, 64, -5, 45);
            Put(c, 128, "Freezer");

            byte[] h = Header(image, 0xE8, 0x06000000);
            Put(h, 8, 1, 0, 2, 0, 8, 30, 1, 5, 24, 0, 0x19, 0x80);     // start 1, count 2, 08:30 01/05/2024, MKT -2.5
            Put(h, 20, 12, 0, 0, 0, 0x00, 0x10, 0, 0);
            image.Block(0xE8, 0x01001000, 4, 0x1E, 0x80, 0x0F, 0x00);                 // -3.0 1.5
            return image;
        }

        // ---- AppServer, driven as MainWindow drives it ----

        private sealed class Logger : IDisposable
        {
            /// <summary>
            /// Public so tests can call requests such as GetReport, RemoveDevice and GetReports
            /// directly, outside the chain.
            /// </summary>
            public readonly AppServer Server = new AppServer();
            private readonly Image _Image;
            /// <summary>
            /// Handlers only add event names here. Expect takes them in arrival order, so the test
            /// sees the chain order exactly as the server produced it.
            /// </summary>
            private readonly BlockingCollection<string> _Events = new BlockingCollection<string>();
            /// <summary>
            /// Once ReadConfig sets this, it stays set for this Logger. A later config event then
            /// ends the chain there instead of asking for status.
            /// </summary>
            private bool _OnlyReadConfig;

            public Device Device;
            public DeviceConfig Config;
            public bool StatusRead;
            public int StartMode;
            public int StopMode;
            public Report Report;
            public bool Written;

            /// <summary>
            /// The image is plugged and every handler attached before Server.Start, so the first
            /// connection finds the file and no event fires without a handler.
            /// </summary>
            public Logger(Image image)
            {
                _Image = image;
                image.Plug();
                // Chain: connected, then info. Info asks for config only for a known device type.
                // Config asks for status unless only the config was wanted. Status always asks for
                // the report, even when ok is false.
                Server.OnConnected += () => { _Events.Add("connected"); Server.GetDeviceInfo(); };
                Server.OnDisconnected += () => _Events.Add("disconnected");
                Server.OnDeviceInfo += device =>
                {
                    Device = device;
                    _Events.Add("info");
                    // A null device or DeviceType.Unknown ends the chain after "info". The
                    // Identify test waits to prove that no further event comes.
                    if (device != null && device.DType != DeviceType.Unknown) { Server.GetDeviceConfig(); }
                };
                Server.OnGetDeviceConfig += config =>
                {
                    Config = config;
                    _Events.Add("config");
                    // A null config also ends the chain, so status and report are never requested.
                    if (config != null && !_OnlyReadConfig) { Server.GetDeviceStatus(); }
                };
                Server.OnGetDeviceStatus += (ok, startMode, stopMode) =>
                {
                    StatusRead = ok; StartMode = startMode; StopMode = stopMode;
                    _Events.Add("status");
                    // The report is requested whether or not the status read succeeded. The
                    // TempU02 status test expects a Report despite StatusRead being false.
                    Server.GetReport();
                };
                Server.OnGetReport += report => { Report = report; _Events.Add("report"); };
                Server.OnSetDeviceConfig += ok => { Written = ok; _Events.Add("set"); };
                // Start comes last, after all handlers are attached.
                Server.Start();
            }

            /// <summary>Waits for the next events, in this order.</summary>
            public void Expect(params string[] names)
            {
                foreach (string name in names)
                {
                    string e;
                    // Each name gets up to 20 seconds to arrive. A missing event fails with the
                    // expected name, and a wrong one fails on the Equal check.
                    Assert.True(_Events.TryTake(out e, 20000), "no event, expected " + name);
                    Assert.Equal(name, e);
                }
            }

            public void ExpectNothingFor(int ms)
            {
                string e;
                // If an event does arrive within ms, the assert fails and its message names that
                // event.
                Assert.False(_Events.TryTake(out e, ms), "unexpected event " + e);
            }

            /// <summary>Connects and runs the whole chain: info, config, status, report.</summary>
            public Logger Read()
            {
                Expect("connected", "info", "config", "status", "report");
                return this;
            }

            /// <summary>The read-config button: config only.</summary>
            public DeviceConfig ReadConfig()
            {
                // The flag is set before the request, so the config answer does not start a status
                // read.
                _OnlyReadConfig = true;
                Server.GetDeviceConfig();
                Expect("config");
                return Config;
            }

            /// <summary>
            /// Waits for "set" and returns the ok value that OnSetDeviceConfig delivered.
            /// </summary>
            public bool Write(DeviceConfig config)
            {
                Server.SetDeviceConfig(config);
                Expect("set");
                return Written;
            }

            public int StoredReports()
            {
                int total;
                // Counts stored reports whose DeviceID matches this logger's serial. The filter is
                // built by putting Device.ID into quotes, so it needs an info event to have filled
                // Device first.
                Server.GetReports(1, 10, 0, long.MaxValue, "DeviceID = '" + Device.ID + "'", out total);
                return total;
            }

            public void Dispose()
            {
                Server.Dispose();
                _Image.Unplug();
            }
        }

        /// <summary>
        /// Timestamps from DateTimeUtil.GetTimestamp. The tests compare these with configuration
        /// times such as StartTime.
        /// </summary>
        private static long Local(int y, int M, int d, int h, int m)
        {
            return DateTimeUtil.GetTimestamp(new DateTime(y, M, d, h, m, 0));
        }

        /// <summary>
        /// Timestamps from DateTimeUtil.GetUTCTimestamp. The tests compare these with record point
        /// times.
        /// </summary>
        private static long Utc(int y, int M, int d, int h, int m)
        {
            return DateTimeUtil.GetUTCTimestamp(new DateTime(y, M, d, h, m, 0));
        }

        // ---- job 1: identify ----

        [Theory]
        [InlineData("U03", DeviceType.TempU03, 510)]   // EC identity, firmware kept whole
        [InlineData("U02", DeviceType.TempU02, 508)]   // E8 identity after EC fails
        [InlineData("X", DeviceType.Unknown, 100)]     // hardware the code does not know
        public void Identify_TypeFirmwareAndSerial(string model, DeviceType type, int firmware)
        {
            // The id is always 12 characters. "IDU03" padded with zeros becomes "IDU030000000",
            // and "IDX" becomes "IDX000000000".
            string id = ("ID" + model + "0000000000").Substring(0, 12);
            Image image;
            switch (model)
            {
                case "U03": image = TempU03v5(id); break;
                case "U02": image = TempU02(id); break;
                default:
                    image = new Image();
                    // An identity block whose bytes the code maps to DeviceType.Unknown. A serial
                    // is still given, so ID and DeviceID can be checked.
                    image.Block(0xEC, 0x04000000, 6, 0x09, 0x09, 0x01, 0x00, 0x01, 0x00);
                    Put(image.Block(0xEC, 0x2100, 12), 0, id);
                    break;
            }
            using (var logger = new Logger(image))
            {
                // The info event carries the identity. Firmware 5.10 is expected as 510 and 5.08
                // as 508.
                logger.Expect("connected", "info");
                Assert.Equal(type, logger.Device.DType);
                Assert.Equal(firmware, logger.Device.FirmwareVersion);
                Assert.Equal(id, logger.Device.ID);
                Assert.Equal(id, logger.Server.DeviceID);
                if (type == DeviceType.Unknown)
                {
                    // Waits 1.5 seconds to confirm that no config, status or report event follows
                    // the unknown type.
                    logger.ExpectNothingFor(1500);   // the chain stops at an unknown logger
                }
                else
                {
                    logger.Expect("config", "status", "report");
                }
            }
        }

        // ---- job 2: configuration ----

        [Fact]
        public void ReadConfig_TempU03v5()
        {
            using (var logger = new Logger(TempU03v5("CFGU03V50001")))
            {
                // Read runs the whole chain, so Config holds what the config event delivered.
                DeviceConfig c = logger.Read().Config;
                Assert.Equal(60, c.Interval);
                // The block stores the delay as 2 minutes, and the test expects 120, which is
                // seconds.
                Assert.Equal(120, c.DelayTime);
                Assert.Equal(Local(2024, 6, 1, 8, 0), c.StartTime);
                // The time zone comes back as a pair of hour and minute.
                Assert.Equal(new[] { -5, 30 }, c.Timezone);
                Assert.Equal(1, c.TemperatureUnit);
                Assert.True(c.IsButtonStop);
                // The block has 0 at byte 6, which its comment calls repeat start on, and the test
                // expects RepeateStart as 1.
                Assert.Equal(1, c.RepeateStart);
                Assert.Equal(1, c.TimeFormat);
                // Calibrations were stored as tenths: Word(-5) reads back as -0.5 and Word(10) as
                // 1.0.
                Assert.Equal(-0.5, c.TemperatureCalibration);
                Assert.Equal(1.0, c.HumidityCalibration);
                Assert.Equal(2, c.FileType);
                Assert.Equal("Cold room 3", c.Description);
                AlarmSetting t = c.TemperatureAlarmList[0];
                // The high alarm delay of 60 was written as four bytes and reads back as a long
                // 60.
                Assert.Equal(new object[] { true, -20.0, true, 25.0, 1, 60L }, new object[] { t.L_Enable, t.L, t.H_Enable, t.H, t.H_AlarmType, t.H_DelayTime });
                Assert.False(c.TemperatureAlarmList[1].L_Enable || c.TemperatureAlarmList[1].H_Enable);
                AlarmSetting rh = c.HumidityAlarmList[0];
                Assert.Equal(new object[] { 30.0, 70.0 }, new object[] { rh.L, rh.H });
            }
        }

        [Fact]
        public void ReadConfig_LegacyU03AndU02_AlarmLowAndHighInPlace()
        {
            using (var logger = new Logger(TempU03Legacy("CFGU03OLD001")))
            {
                DeviceConfig c = logger.Read().Config;
                Assert.Equal(300, c.Interval);
                Assert.Equal(new[] { 8, 0 }, c.Timezone);
                // The legacy byte 0x01 is labelled 12 h in the builder and is expected as
                // TimeFormat 2. The v5 0x1A is labelled 24 h and expected as 1.
                Assert.Equal(2, c.TimeFormat);
                // The legacy image sets no start time, and -1 is expected.
                Assert.Equal(-1, c.StartTime);
                Assert.Equal("Legacy", c.Description);
                Assert.Equal(new[] { -10.0, 30.0 }, new[] { c.TemperatureAlarmList[0].L, c.TemperatureAlarmList[0].H });
                Assert.Equal(new[] { 20.0, 80.0 }, new[] { c.HumidityAlarmList[0].L, c.HumidityAlarmList[0].H });
            }
            using (var logger = new Logger(TempU02("CFGU02000001")))
            {
                DeviceConfig c = logger.Read().Config;
                Assert.Equal(600, c.Interval);
                // TempU02 byte 14 holds a 1-minute delay and is expected as 60.
                Assert.Equal(60, c.DelayTime);
                Assert.Equal(new[] { 2.0, 8.0 }, new[] { c.TemperatureAlarmList[0].L, c.TemperatureAlarmList[0].H });
            }
        }

        // ---- job 3: status ----

        [Fact]
        public void ReadStatus_StartAndStopMode()
        {
            using (var logger = new Logger(TempU03v5("STAU03V50001")).Read())
            {
                // Start and stop modes come from the header bytes 1 and 2 set at offset 8 in
                // TempU03v5.
                Assert.Equal(new object[] { true, 1, 2 }, new object[] { logger.StatusRead, logger.StartMode, logger.StopMode });
            }
            using (var logger = new Logger(TempU12("STAU12000001")).Read())   // header on E8
            {
                Assert.Equal(new object[] { true, 1, 0 }, new object[] { logger.StatusRead, logger.StartMode, logger.StopMode });
            }
            using (var logger = new Logger(TempU02("STAU02000001")).Read())   // no header: false, the report is read anyway
            {
                // No status could be read from the TempU02, yet the chain still delivered a
                // report.
                Assert.False(logger.StatusRead);
                Assert.NotNull(logger.Report);
            }
        }

        // ---- job 4: record ----

        [Fact]
        public void ReadRecord_ReportStoredOnce()
        {
            using (var logger = new Logger(TempU03v5("RECU03V50001")).Read())
            {
                Report r = logger.Report;
                Assert.Equal("RECU03V50001", r.DeviceID);
                // Readings are tenths in signed 16-bit words: 0xC3,0x00 is 195, which gives 19.5.
                Assert.Equal(new[] { 19.5, 22.0, 26.0, 26.5, -1.5 }, r.Datas.Select(p => p.Temperature));
                Assert.Equal(new[] { 45.0, 46.5, 47.0, 48.0, 49.5 }, r.Datas.Select(p => p.Humidity));
                // 10:00 device time at zone -5:30 is expected as UTC 15:30. Points then step by
                // the 60-second interval, which is 60000 ms.
                long begin = Utc(2024, 5, 1, 15, 30);      // 10:00 at -5:30
                Assert.Equal(Enumerable.Range(0, 5).Select(i => begin + i * 60000L), r.Datas.Select(p => p.CreateTime));
                // point 2 marked; point 4 is the second above 25.0, past the 60 s alarm delay
                Assert.Equal(new[] { DataType.Normal, DataType.Mark, DataType.Normal, DataType.Alarm_H, DataType.Normal }, r.Datas.Select(p => p.DataTypeID).ToArray());
                Assert.Equal(1, r.Status);
                // The average is (19.5 + 22.0 + 26.0 + 26.5 - 1.5) / 5 = 92.5 / 5 = 18.5. MKT 23.4
                // is the value in the header.
                Assert.Equal(new[] { 26.5, -1.5, 18.5, 23.4 }, new[] { r.T_Max, r.T_Min, r.T_Average, r.MKT });
                Assert.Equal(new[] { 49.5, 45.0 }, new[] { r.H_Max, r.H_Min });
                Assert.Equal(new object[] { 1, 2, 5, 60L }, new object[] { r.StartMode, r.StopMode, r.DataCount, r.LogInterval });
                Assert.True(r.ID > 0);
                Assert.Equal(1, logger.StoredReports());

                int id = r.ID;
                // Reading the same record again must give back the stored report's ID and leave
                // the stored count at 1.
                logger.Server.GetReport();                  // the same record again
                logger.Expect("report");
                Assert.Equal(id, logger.Report.ID);
                Assert.Equal(1, logger.StoredReports());
            }
        }

        [Fact]
        public void ReadRecord_EachModel()
        {
            using (var logger = new Logger(TempU03Legacy("RECU03OLD001")).Read())
            {
                Report r = logger.Report;
                // Wrapped data is read oldest first, from the end of the area and then its start.
                Assert.Equal(new[] { 25.0, 31.0, 24.0 }, r.Datas.Select(p => p.Temperature));
                Assert.Equal(new[] { -1000.0, -1000.0, -1000.0 }, r.Datas.Select(p => p.Humidity));
                // 10:00 at zone +8 is UTC 02:00. The step is the 300-second interval.
                Assert.Equal(Enumerable.Range(0, 3).Select(i => Utc(2024, 5, 1, 2, 0) + i * 300000L), r.Datas.Select(p => p.CreateTime));
                Assert.Equal(new[] { DataType.Normal, DataType.Alarm_H, DataType.Normal }, r.Datas.Select(p => p.DataTypeID).ToArray());
                // 31.0 is above the legacy high of 30.0, so it is flagged Alarm_H.
                Assert.Equal(27.1, r.MKT);                  // none in the header: worked out from the readings
            }
            using (var logger = new Logger(TempU02("RECU02000001")).Read())
            {
                Report r = logger.Report;
                Assert.Equal(new[] { 5.0, -1.5, 9.0 }, r.Datas.Select(p => p.Temperature));
                // 10:00 at zone +1 is UTC 09:00, and the points step by 600 seconds.
                Assert.Equal(Enumerable.Range(0, 3).Select(i => Utc(2024, 5, 1, 9, 0) + i * 600000L), r.Datas.Select(p => p.CreateTime));
                // -1.5 is below the low of 2.0 and 9.0 is above the high of 8.0.
                Assert.Equal(new[] { DataType.Normal, DataType.Alarm_L, DataType.Alarm_H }, r.Datas.Select(p => p.DataTypeID).ToArray());
                Assert.Equal(new object[] { 1, 1 }, new object[] { r.StopMode, r.Status });
            }
            using (var logger = new Logger(Veltevex("RECVEL000001")).Read())
            {
                Report r = logger.Report;
                Assert.Equal(new[] { 20.0, 21.0, -1000 }, r.Datas.Select(p => p.Temperature));
                Assert.Equal(new[] { 50.0, 55.0, -1000 }, r.Datas.Select(p => p.Humidity));
                Assert.Equal(new[] { -18.5, 6.0, -1000 }, r.Datas.Select(p => p.Temperature1));
                Assert.Equal(Enumerable.Range(0, 3).Select(i => Utc(2024, 5, 1, 10, 0) + i * 120000L), r.Datas.Select(p => p.CreateTime));
                // The second point is Alarm_H because its probe reading of 6.0 exceeds the probe
                // high of 5.0. The third point, listed as lost in the header, reads -1000 in every
                // channel and is typed LostData.
                Assert.Equal(new[] { DataType.Normal, DataType.Alarm_H, DataType.LostData }, r.Datas.Select(p => p.DataTypeID).ToArray());
                // MKT comes from the header. T1 max and min come from the probe series, with the
                // lost point left out.
                Assert.Equal(new[] { 6.0, -18.5, 20.0 }, new[] { r.T1_Max, r.T1_Min, r.MKT });
                Assert.Equal(1, r.Status);
            }
            using (var logger = new Logger(TempU12("RECU12000001")).Read())
            {
                Report r = logger.Report;
                Assert.Equal(new[] { -3.0, 1.5 }, r.Datas.Select(p => p.Temperature));
                // 08:30 at zone -8 is UTC 16:30, and the second point follows 300 seconds later.
                Assert.Equal(new[] { Utc(2024, 5, 1, 16, 30), Utc(2024, 5, 1, 16, 35) }, r.Datas.Select(p => p.CreateTime));
                Assert.Equal(-2.5, r.MKT);
                Assert.Equal(0, r.Status);
            }
        }

        // ---- job 5: write ----

        [Fact]
        public void WriteConfig_ReadBackChecked()
        {
            using (var logger = new Logger(TempU03v5("SETU03V50001")).Read())
            {
                DeviceConfig c = logger.Config;
                // Several fields are changed at once, then all are checked after a separate config
                // read.
                c.Interval = 300;
                c.DelayTime = 0;
                c.StartTime = Local(2024, 7, 1, 9, 30);
                c.Timezone[0] = 8;
                c.Timezone[1] = 0;
                c.TemperatureUnit = 0;
                c.TemperatureAlarmList[0].H = 30;
                c.Description = "Changed";
                // Each write in these tests sets DeviceDateTime to the current time first.
                c.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                Assert.True(logger.Write(c));
                // ReadConfig sets the config-only flag, so this read does not start a status and
                // report chain.
                DeviceConfig back = logger.ReadConfig();
                Assert.Equal(new object[] { 300, 0, Local(2024, 7, 1, 9, 30), 8, 0, 30.0, "Changed" },
                    new object[] { back.Interval, back.DelayTime, back.StartTime, back.Timezone[0], back.TemperatureUnit, back.TemperatureAlarmList[0].H, back.Description });
            }
        }

        [Fact]
        public void WriteConfig_EachModel()
        {
            // Each image gets its own Logger and file. Interval 900 must survive a write and
            // read-back on the legacy, Veltevex and TempU12 layouts.
            foreach (Image image in new[] { TempU03Legacy("SETU03OLD001"), Veltevex("SETVEL000001"), TempU12("SETU12000001") })
            {
                using (var logger = new Logger(image).Read())
                {
                    DeviceConfig c = logger.Config;
                    c.Interval = 900;
                    c.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                    Assert.True(logger.Write(c), logger.Device.DType.ToString());
                    Assert.Equal(900, logger.ReadConfig().Interval);
                }
            }
            // For the TempU02, the set event reports false, even when the config written back is
            // the one just read.
            using (var logger = new Logger(TempU02("SETU02000001")).Read())   // the code refuses to write a TempU02
            {
                Assert.False(logger.Write(logger.Config));
            }
        }

        [Fact]
        public void WriteConfig_LcdLeftAtMinusOneAndAFullDescription()
        {
            var u08 = new Image();
            u08.Block(0xEC, 0x04000000, 6, 0x04, 0x03, 0x04, 0x01, 0x01, 0x00);
            Put(u08.Block(0xEC, 0x2100, 12), 0, "SETU08000001");
            byte[] c8 = u08.Block(0xEC, 0x18000, 256, 0x5A, 0xA5, 0x01);
            Put(c8, 8, Word(60));
            // LCD 5 is stored in the device, and the write below sends -1 for it.
            c8[34] = 5;                                 // LCD
            using (var logger = new Logger(u08).Read())
            {
                // Sending -1 must leave the stored 5 in place, as the read-back shows.
                logger.Config.LCD = -1;                 // keep the logger's own
                logger.Config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                Assert.True(logger.Write(logger.Config));
                Assert.Equal(5, logger.ReadConfig().LCD);
            }

            var u02an = new Image();
            u02an.Block(0xEC, 0x04000000, 6, 0x02, 0x01, 0x01, 0x00, 0x01, 0x00);
            Put(u02an.Block(0xEC, 0x2100, 12), 0, "SETU02AN0001");
            byte[] c2 = u02an.Block(0xEC, 0x3F000, 304, 0x5A, 0xA5, 0x01);
            Put(c2, 8, 60, 0, 0, 0);
            // 120 characters fill offsets 128 to 247 of the 304-byte block. The test expects the
            // whole string to be read back and written back.
            Put(c2, 128, new string('A', 120));
            using (var logger = new Logger(u02an).Read())
            {
                Assert.Equal(new string('A', 120), logger.Config.Description);
                logger.Config.Interval = 900;
                logger.Config.Description = new string('B', 120);
                logger.Config.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);
                Assert.True(logger.Write(logger.Config));
                DeviceConfig back = logger.ReadConfig();
                Assert.Equal(new object[] { 900, new string('B', 120) }, new object[] { back.Interval, back.Description });
            }
        }

        // ---- job 6: unplug and plug back ----

        [Fact]
        public void Unplug_DisconnectsAndReconnects()
        {
            Image image = TempU03v5("USBU03V50001");
            using (var logger = new Logger(image).Read())
            {
                // The file is removed first, then RemoveDevice is called, and only one
                // disconnected event is expected.
                image.Unplug();
                logger.Server.RemoveDevice(false);
                logger.Expect("disconnected");
                Assert.False(logger.Server.IsConnected);

                image.Plug();
                // After Plug rewrites the file, the whole connect chain runs again without any
                // call from the test.
                logger.Read();                              // the poll finds it again
                Assert.Equal("USBU03V50001", logger.Device.ID);

                // The file is still there this time, yet for four seconds no event follows, so no
                // reconnect happens.
                logger.Server.RemoveDevice(false);          // disconnected by the user while plugged in
                logger.Expect("disconnected");
                logger.ExpectNothingFor(4000);              // stays off
            }
        }

        // ---- job 7: config templates ----

        [Fact]
        public void ConfigTemplate_RoundTripsThroughXmlSerializer()
        {
            using (var logger = new Logger(Veltevex("TPLVEL000001")).Read())
            {
                // The config is written to a uniquely named temp file and read back. The checks
                // cover the probe alarm list and the Veltevex-only fields that the XML must carry.
                var xml = new XmlSerializer(typeof(DeviceConfig));
                string path = Path.Combine(Path.GetTempPath(), "template-" + Guid.NewGuid().ToString("N") + ".config");
                using (var writer = new StreamWriter(path, false))
                {
                    xml.Serialize(writer, logger.Config);
                }
                DeviceConfig opened;
                using (var reader = new StreamReader(path))
                {
                    opened = (DeviceConfig)xml.Deserialize(reader);
                }
                File.Delete(path);

                Assert.Equal(new object[] { 120, new[] { 2, 0 }, 10, "123456", "Probe", 30 },
                    new object[] { opened.Interval, opened.Timezone, opened.BuzzerTime, opened.PDFPassword, opened.Description, opened.LogDay });
                Assert.Equal(new[] { 2, 2, 2 }, new[] { opened.TemperatureAlarmList.Count, opened.HumidityAlarmList.Count, opened.TemperatureAlarmList1.Count });
                Assert.Equal(new[] { -30.0, 5.0 }, new[] { opened.TemperatureAlarmList1[0].L, opened.TemperatureAlarmList1[0].H });

                // The deserialized config, with a fresh device time, must still be accepted by the
                // logger.
                opened.DeviceDateTime = DateTimeUtil.GetTimestamp(DateTime.Now);   // as the open button does
                Assert.True(logger.Write(opened));
            }
        }
    }
}
