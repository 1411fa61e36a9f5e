/*
 * Converts between a DeviceConfig object and the 256-byte configuration block of the four U06
 * device types and the U08, which is read and written through the USBManager singleton. Each
 * reader fetches the block and decodes fixed byte offsets into a new DeviceConfig, then stores a
 * clone in _DeviceConfig. The offsets hold flags, little-endian 16-bit values, signed tenths, date
 * fields counted from 1980 and a 120-byte description. Each writer reads the current block first
 * so bytes it does not own keep their device values, overwrites its fields, writes the block back,
 * then reads it again through GetDeviceConfig and returns false on the first field that differs.
 * The U08 pair repeats the U06 layout except for its device type check and byte 6, which only the
 * U06 pair maps to RepeateStart. All four methods log any exception and return null or false
 * instead of throwing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using TempManage.Model;
using TempManage.Utils;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        #region U06, U08

        /// <summary>
        /// Returns null when there is no device, when the device is not one of the U06 types, when
        /// the block read fails or when an exception escapes. Otherwise it returns a config decoded
        /// from fixed offsets in the block, and that returned object is also the one left in
        /// _DeviceConfig.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U06()
        {
            // Only the four U06 types pass this gate, so a U08 device gets null here and must go
            // through GetDeviceConfig_U08 instead.
            if (_Device == null || (_Device.DType != DeviceType.TempU06L60 && _Device.DType != DeviceType.TempU06L80 && _Device.DType != DeviceType.TempU06L100 && _Device.DType != DeviceType.TempU06L200))
            {
                return null;
            }

            try
            {
                byte[] writebyte = null;
                // The buffer must hold 256 bytes because decoding reaches offset 247, the end of
                // the description area. Read receives it by ref, and everything below relies on
                // Read having filled it.
                writebyte = new byte[256];

                // A failed read returns before _DeviceConfig is assigned, so the cached config
                // keeps whatever the last successful read stored.
                if (!USBManager.GetInstance().Read(236, 65536 + 32768, ref writebyte))
                {
                    return null;
                }

                DeviceConfig deviceConfig = new DeviceConfig(_Device);

                // Only the value 1 selects Fahrenheit; any other byte leaves the unit the
                // DeviceConfig constructor chose.
                if (writebyte[3] == 1)
                {
                    deviceConfig.TemperatureUnit = (int)TemperatureUnit.Fahrenheit;
                }

                // Byte 4 equal to 0 gives StartTime -1, and any other value gives 0. Only the
                // value 1 is later replaced by the decoded start time, so a value of 2, or a start
                // date that fails to parse, leaves StartTime at 0.
                if (writebyte[4] == 0)
                {
                    deviceConfig.StartTime = -1L;
                }
                else
                {
                    deviceConfig.StartTime = 0L;
                }

                deviceConfig.IsButtonStop = false;
                if (writebyte[5] == 1)
                {
                    deviceConfig.IsButtonStop = true;
                }

                // The mapping is inverted: byte 6 equal to 1 gives RepeateStart 0, and every other
                // value gives 1. SetDeviceConfig_U06 writes the exact inverse.
                deviceConfig.RepeateStart = 1;
                if (writebyte[6] == 1)
                {
                    deviceConfig.RepeateStart = 0;
                }

                // This is a little-endian 16-bit value with byte 8 low and byte 9 high. For
                // example, 0x2C and 0x01 give 1 * 256 + 44 = 300.
                deviceConfig.Interval = (writebyte[9] * 256 + writebyte[8]);
                // Byte 12 stores whole minutes and is scaled by 60 here, which undoes the division
                // by 60 in the writer. The result therefore ranges from 0 to 255 * 60 = 15300.
                deviceConfig.DelayTime = (writebyte[12] * 60);

                // This inner try keeps a bad stored start date from discarding the whole config;
                // only StartTime is lost.
                try
                {
                    if (writebyte[4] == 1)
                    {
                        // The year byte counts years from 1980. A zero byte uses the fixed year
                        // literal in place of 1980.
                        var year = writebyte[14] > 0 ? Convert.ToString(writebyte[14] + 1980) : "2018";
                        var month = Convert.ToString(writebyte[15]).PadLeft(2, '0');
                        var day = Convert.ToString(writebyte[16]).PadLeft(2, '0');
                        var hour = Convert.ToString(writebyte[17]).PadLeft(2, '0');
                        var minute = Convert.ToString(writebyte[18]).PadLeft(2, '0');
                        var second = Convert.ToString(writebyte[19]).PadLeft(2, '0');

                        // Convert.ToDateTime parses the "year/month/day hour:minute:second" string
                        // using the current culture. A field such as month 0 or day 32 throws, the
                        // empty catch swallows it, and StartTime stays 0.
                        deviceConfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime((Convert.ToInt32(year)).ToString() + "/" + (Convert.ToInt32(month)).ToString() + "/" + (Convert.ToInt32(day)).ToString() + " " + (Convert.ToInt32(hour)).ToString() + ":" + (Convert.ToInt32(minute)).ToString() + ":" + (Convert.ToInt32(second)).ToString()));
                    }
                }
                catch (Exception)
                {
                }

                // Hour offsets are decoded as follows: 0 gives 0; 244 to 255 give -12 to -1, e.g.
                // 251 gives (256 - 251) * -1 = -5; 1 to 12 are kept as is. Bytes 13 to 243 match
                // no branch and read as 0.
                var hourZone = 0;
                if (writebyte[20] == 0)
                {
                    hourZone = 0;
                }
                else if (writebyte[20] >= 244)
                {
                    hourZone = (256 - writebyte[20]) * -1;
                }
                else if (writebyte[20] <= 12)
                {
                    hourZone = writebyte[20];
                }

                deviceConfig.Timezone[0] = hourZone;
                // The minute offset is kept only from 0 to 60; any larger byte reads as 0.
                var minutezone = Convert.ToInt32(writebyte[21]);
                if (minutezone < 0 || minutezone > 60)
                {
                    minutezone = 0;
                }
                deviceConfig.Timezone[1] = minutezone;

                // Only the value 1 turns DST on; every other byte reads as 0.
                deviceConfig.DST = 0;
                if (writebyte[22] == 1)
                {
                    deviceConfig.DST = 1;
                }
                deviceConfig.TimeFormat = 0;
                // 0x1A gives TimeFormat 1, 0x01 gives 2, and any other value gives 0. This mirrors
                // the writer's mapping.
                if (writebyte[23] == 0x1A)
                {
                    deviceConfig.TimeFormat = 1;
                }
                else if (writebyte[23] == 0x01)
                {
                    deviceConfig.TimeFormat = 2;
                }


                // The device clock in bytes 24 to 29 uses the same offset-from-1980 year with no
                // fallback year. If parsing fails, DeviceDateTime keeps the value the DeviceConfig
                // constructor gave it.
                try
                {
                    var year = Convert.ToString(writebyte[24] + 1980);
                    var month = Convert.ToString(writebyte[25]);
                    var day = Convert.ToString(writebyte[26]);
                    var hour = Convert.ToString(writebyte[27]);
                    var minute = Convert.ToString(writebyte[28]);
                    var second = Convert.ToString(writebyte[29]);

                    deviceConfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));
                }
                catch (Exception)
                {
                }

                // Calibration is a signed 16-bit value in tenths, stored low byte first.
                // BitConverter.ToString gives two hex digits per byte, so byte 31 followed by byte
                // 30 forms four digits that Convert.ToInt16 with base 16 reads as two's
                // complement. For example, 0xF1 and 0xFF give "FFF1", which is -15 and becomes
                // -1.5.
                var hCali = Convert.ToInt16(BitConverter.ToString(writebyte, 31, 1).PadLeft(2, '0') + BitConverter.ToString(writebyte, 30, 1).PadLeft(2, '0'), 16);
                deviceConfig.TemperatureCalibration = Convert.ToDouble(hCali) / 10;

                // The raw byte from 0 to 255 is taken without any mapping. The writer leaves it
                // untouched when LCD is negative.
                deviceConfig.LCD = Convert.ToInt32(writebyte[34]);

                // Besides the report language, this byte selects the text encoding used to decode
                // Description below. 0x1A maps to ja, 0x3E to zh-CN, and anything else to en-US.
                if (writebyte[35] == 0x1A)
                {
                    deviceConfig.PDFLanguage = "ja";
                }
                else if (writebyte[35] == 0x3E)
                {
                    deviceConfig.PDFLanguage = "zh-CN";
                }
                else
                {
                    deviceConfig.PDFLanguage = "en-US";
                }

                // Only 0x1A gives ChartSet 1; every other byte gives 0.
                deviceConfig.ChartSet = 0;
                if (writebyte[36] == 0x1A)
                {
                    deviceConfig.ChartSet = 1;
                }

                // The first alarm uses bytes 64 to 69 for the low limit and 72 to 77 for the high
                // limit. Its enable and type flags are true only for 0x1A.
                var alarmSetting = new AlarmSetting();
                alarmSetting.L_Enable = writebyte[64] == 0x1A;
                alarmSetting.L_AlarmType = writebyte[65] == 0x1A ? 1 : 0;
                // Each limit is a signed 16-bit count of tenths, so an unsigned value above 32767
                // has 65536 subtracted. For example, 0x38, 0xFF gives 65336, then -200, then
                // -20.0, while 0x31, 0x01 gives 305, then 30.5.
                double l = writebyte[67] * 256 + writebyte[66];
                if (l > 32767)
                {
                    l = (l - 65536) / 10;
                }
                else
                {
                    l = l / 10;
                }
                alarmSetting.L = l;
                // The delay is an unsigned little-endian 16-bit value from 0 to 65535, with no
                // scaling.
                alarmSetting.L_DelayTime = writebyte[69] * 256 + writebyte[68];

                alarmSetting.H_Enable = writebyte[72] == 0x1A;
                alarmSetting.H_AlarmType = writebyte[73] == 0x1A ? 1 : 0;
                double h = writebyte[75] * 256 + writebyte[74];
                if (h > 32767)
                {
                    h = (h - 65536) / 10;
                }
                else
                {
                    h = h / 10;
                }
                alarmSetting.H = h;
                alarmSetting.H_DelayTime = writebyte[77] * 256 + writebyte[76];

                // The second alarm uses the same layout 16 bytes later: 80 to 85 for the low limit
                // and 88 to 93 for the high limit.
                var alarmSetting2 = new AlarmSetting();
                alarmSetting2.L_Enable = writebyte[80] == 0x1A;
                alarmSetting2.L_AlarmType = writebyte[81] == 0x1A ? 1 : 0;
                l = writebyte[83] * 256 + writebyte[82];
                if (l > 32767)
                {
                    l = (l - 65536) / 10;
                }
                else
                {
                    l = l / 10;
                }
                alarmSetting2.L = l;
                alarmSetting2.L_DelayTime = writebyte[85] * 256 + writebyte[84];

                alarmSetting2.H_Enable = writebyte[88] == 0x1A;
                alarmSetting2.H_AlarmType = writebyte[89] == 0x1A ? 1 : 0;
                h = writebyte[91] * 256 + writebyte[90];
                if (h > 32767)
                {
                    h = (h - 65536) / 10;
                }
                else
                {
                    h = h / 10;
                }
                alarmSetting2.H = h;
                alarmSetting2.H_DelayTime = writebyte[93] * 256 + writebyte[92];

                // A successful read always yields exactly two alarm entries, whether or not either
                // one is enabled.
                deviceConfig.TemperatureAlarmList = new List<AlarmSetting>();
                deviceConfig.TemperatureAlarmList.Add(alarmSetting);
                deviceConfig.TemperatureAlarmList.Add(alarmSetting2);

                // The description occupies the 120 bytes from offset 128 through 247.
                const int maxLength = 120;
                deviceConfig.Description = "";
                // Trailing zero bytes are treated as padding. Stripping every trailing '0'
                // character can also take the low nibble of the last real byte, so one '0' is
                // added back when the length is odd. For example, 41 40 00 00 gives "41400000",
                // then "414", then "4140", which is bytes 41 40. An all-zero area gives an empty
                // Description.
                var newbytes = BytesUtil.ToHexString(BytesUtil.CloneRange(writebyte, 128, maxLength)).TrimEnd('0');
                if ((newbytes.Length % 2) != 0)
                {
                    newbytes += "0";
                }
                // The encoding follows the language byte just decoded, and the writer chooses its
                // encoding the same way. Text therefore round-trips only when the stored language
                // byte matches the one used when it was written.
                if (deviceConfig.PDFLanguage == "zh-CN")
                {
                    deviceConfig.Description = Encoding.Default.GetString(BytesUtil.FromHexString(newbytes));
                }
                else if (deviceConfig.PDFLanguage == "ja")
                {
                    deviceConfig.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(newbytes));
                }
                else
                {
                    deviceConfig.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(newbytes));
                }

                // The clone is stored in _DeviceConfig, and that same object is returned. Callers
                // therefore hold the instance the field points to.
                _DeviceConfig = (DeviceConfig)deviceConfig.Clone();
                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                // Any exception from the read, the helpers or the encodings is logged with the
                // method name, and null is returned.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " GetDeviceConfig_U06 => " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This writer reads the block, patches its fields, writes the block back and verifies the
        /// result by reading it again. It returns true only when the write succeeds and every
        /// compared field matches config.
        /// </summary>
        private bool SetDeviceConfig_U06(TempManage.Model.DeviceConfig config)
        {
            // The same U06 type gate as the reader applies; any other device returns false without
            // any USB traffic.
            if (_Device == null || (_Device.DType != DeviceType.TempU06L60 && _Device.DType != DeviceType.TempU06L80 && _Device.DType != DeviceType.TempU06L100 && _Device.DType != DeviceType.TempU06L200))
            {
                return false;
            }

            try
            {
                byte[] writebyte = new byte[256];

                // Reading first keeps every byte this method never assigns at its device value,
                // such as 7, 10, 11, 13, 32, 33, 37 to 63, 94 to 127 and 248 to 255. Byte 34 is
                // also kept when LCD is negative. A failed read returns false before anything is
                // written.
                if (!USBManager.GetInstance().Read(236, 65536 + 32768, ref writebyte))
                {
                    return false;
                }
                // Bytes 0 to 2 get the same fixed values on every write; the reader never inspects
                // them.
                writebyte[0] = 0x5A;
                writebyte[1] = 0xA5;
                writebyte[2] = 0x01;
                writebyte[3] = 0x00;
                if (config.TemperatureUnit == (int)TemperatureUnit.Fahrenheit)
                {
                    writebyte[3] = 0x01;
                }

                writebyte[4] = 0x00;
                // Only a StartTime above zero sets the flag to 1. Zero or a negative value writes
                // 0, which the reader turns back into -1.
                if (config.StartTime > 0L)
                {
                    writebyte[4] = 0x01;
                }

                writebyte[5] = 0x00;
                if (config.IsButtonStop)
                {
                    writebyte[5] = 0x01;
                }

                writebyte[6] = 0x01;
                // This is the inverse of the reader: RepeateStart 1 stores 0, and any other value
                // stores 1.
                if (config.RepeateStart == 1)
                {
                    writebyte[6] = 0x00;
                }

                // Convert.ToUInt16 throws OverflowException for negative intervals or those above
                // 65535, and the outer catch turns that into false. The low byte goes to offset 8
                // and the high byte to 9.
                var interval = Convert.ToUInt16(config.Interval);
                writebyte[8] = (byte)interval;
                writebyte[9] = (byte)(interval >> 8);

                // Only whole minutes fit into the single byte, and the byte cast keeps just the
                // low 8 bits. Because DelayTime is compared exactly later, verification passes
                // only for multiples of 60 up to 15300.
                var alarmDelayTime = Convert.ToUInt16(config.DelayTime / 60);
                writebyte[12] = (byte)alarmDelayTime;

                // These fields are cleared first so that a StartTime of zero or below leaves them
                // at zero, which matches flag byte 4 being 0.
                writebyte[14] = 0x00;   //bYear
                writebyte[15] = 0x00;   //bMonth
                writebyte[16] = 0x00;   //bDay
                writebyte[17] = 0x00;   //bHour
                writebyte[18] = 0x00;  //bMin
                writebyte[19] = 0x00;  //bSec

                if (config.StartTime > 0)
                {
                    var dt = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored as an offset from 1980; the byte cast wraps years before
                    // 1980 or after 2235.
                    writebyte[14] = (byte)(dt.Year - 1980); //bYear
                    writebyte[15] = (byte)(dt.Month);     //bMonth
                    writebyte[16] = (byte)(dt.Day);       //bDay
                    writebyte[17] = (byte)(dt.Hour);       //bHour
                    writebyte[18] = (byte)(dt.Minute);      //bMin
                    writebyte[19] = (byte)(dt.Second);      //bSec
                }


                // Positive hours are stored as is. Zero and negative hours become 256 + hour, so
                // -5 gives 251, and 0 gives 256, which the byte cast turns into 0. The reader maps
                // 251 back to -5, but only hours from -12 to 12 survive a read.
                var hourZone = config.Timezone[0];
                if (hourZone > 0)
                {
                    writebyte[20] = (byte)hourZone;
                }
                else
                {
                    writebyte[20] = (byte)(256 + hourZone);
                }

                // The minute offset is written with a plain byte cast; the reader treats any
                // stored value above 60 as 0.
                writebyte[21] = (byte)config.Timezone[1];
                writebyte[22] = 0x00;
                if (config.DST == 1)  //Daylight Saving Time 1 0
                {
                    writebyte[22] = 0x01;
                }
                writebyte[23] = 0x00; //12 24 时制
                if (config.TimeFormat == 1)
                {
                    writebyte[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    writebyte[23] = 0x01;
                }
                writebyte[24] = 0x00;   //年
                writebyte[25] = 0x00;   //月
                writebyte[26] = 0x00;   //日
                writebyte[27] = 0x00;   //时
                writebyte[28] = 0x00;   //分
                writebyte[29] = 0x00;   //秒

                // The device clock fields stay zero unless DeviceDateTime is positive.
                // Verification later accepts a readback within 5000 timestamp units of this value.
                if (config.DeviceDateTime > 0)
                {
                    var dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    writebyte[24] = (byte)(dt.Year - 1980);   //年
                    writebyte[25] = (byte)(dt.Month);   //月
                    writebyte[26] = (byte)(dt.Day);   //日
                    writebyte[27] = (byte)(dt.Hour);   //时
                    writebyte[28] = (byte)(dt.Minute);   //分
                    writebyte[29] = (byte)(dt.Second);   //秒
                }

                // The value is scaled to tenths and rounded by Convert.ToInt32, then
                // Convert.ToInt16 throws outside the signed 16-bit range. For example, -1.5 gives
                // -15, which is 0xFFF1, so byte 30 is 0xF1 and byte 31 is 0xFF.
                short hCali = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                writebyte[30] = (byte)hCali;
                writebyte[31] = (byte)(hCali >> 8);

                // An LCD of -1 or lower leaves the byte the device already held; the LCD check
                // after the write is skipped in that case.
                if (config.LCD > -1)
                {
                    writebyte[34] = (byte)config.LCD;
                }

                // Any language other than zh-CN or ja stores 0, which reads back as en-US. The
                // language is not compared after the write.
                writebyte[35] = 0x00;
                if (config.PDFLanguage == "zh-CN")
                {
                    writebyte[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    writebyte[35] = 0x1A;
                }

                writebyte[36] = 0x00;
                if (config.ChartSet == 1)
                {
                    writebyte[36] = 0x1A;
                }

                // All four limit blocks are cleared before filling. A disabled alarm or a missing
                // list entry therefore stores zeros, and the reader sees it as disabled with limit
                // 0 and delay 0.
                writebyte[64] = 0x00;   //是否打开下限报警
                writebyte[65] = 0x00;   //PDF报警还是帮助文档
                writebyte[66] = 0x00;   //下限值2个字节有符号
                writebyte[67] = 0x00;   //下限值2个字节有符号
                writebyte[68] = 0x00;   //下限时间
                writebyte[69] = 0x00;   //下限时间

                writebyte[72] = 0x00;   //是否打开上限报警
                writebyte[73] = 0x00;   //PDF报警还是帮助文档
                writebyte[74] = 0x00;   //上限值2个字节有符号
                writebyte[75] = 0x00;   //上限值2个字节有符号
                writebyte[76] = 0x00;   //上限时间
                writebyte[77] = 0x00;   //上限时间

                writebyte[80] = 0x00;   //是否打开下限报警
                writebyte[81] = 0x00;   //PDF报警还是帮助文档
                writebyte[82] = 0x00;   //下限值2个字节有符号
                writebyte[83] = 0x00;   //下限值2个字节有符号
                writebyte[84] = 0x00;   //下限时间
                writebyte[85] = 0x00;   //下限时间

                writebyte[88] = 0x00;   //是否打开上限报警
                writebyte[89] = 0x00;   //PDF报警还是帮助文档
                writebyte[90] = 0x00;   //上限值2个字节有符号
                writebyte[91] = 0x00;   //上限值2个字节有符号
                writebyte[92] = 0x00;   //上限时间
                writebyte[93] = 0x00;   //上限时间

                // A null list leaves both alarms cleared. Only the first two entries are used; any
                // further entries are ignored.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        var alarmSetting = config.TemperatureAlarmList[0];
                        if (alarmSetting.L_Enable)
                        {
                            writebyte[64] = 0x1A;   //是否打开下限报警
                            writebyte[65] = alarmSetting.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            // The limit is converted to tenths, and Convert.ToInt16 rounds to the
                            // nearest whole number. It throws outside -3276.8 to 3276.7, which is
                            // caught and returns false. For example, 30.5 gives 305, so byte 66 is
                            // 0x31 and byte 67 is 0x01.
                            short temp1 = Convert.ToInt16(alarmSetting.L * 10);
                            writebyte[66] = (byte)temp1;   //下限值2个字节有符号
                            writebyte[67] = (byte)(temp1 >> 8);   //下限值2个字节有符号'
                            // Only the low 16 bits of the delay reach the two bytes, so 70000
                            // would be stored as 70000 - 65536 = 4464.
                            int temp2 = (int)alarmSetting.L_DelayTime;
                            writebyte[68] = (byte)temp2;   //下限时间
                            writebyte[69] = (byte)(temp2 >> 8);   //下限时间
                        }

                        if (alarmSetting.H_Enable)
                        {
                            writebyte[72] = 0x1A;   //是否打开上限报警
                            writebyte[73] = alarmSetting.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.H * 10);
                            writebyte[74] = (byte)temp1;   //上限值2个字节有符号
                            writebyte[75] = (byte)(temp1 >> 8);   //上限值2个字节有符号'
                            int temp2 = (int)alarmSetting.H_DelayTime;
                            writebyte[76] = (byte)temp2;   //上限时间
                            writebyte[77] = (byte)(temp2 >> 8);   //上限时间
                        }
                    }

                    // The second list entry fills the block 16 bytes further on, with the same
                    // flag, limit and delay rules as the first.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        var alarmSetting = config.TemperatureAlarmList[1];
                        if (alarmSetting.L_Enable)
                        {
                            writebyte[80] = 0x1A;   //是否打开下限报警
                            writebyte[81] = alarmSetting.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.L * 10);
                            writebyte[82] = (byte)temp1;   //下限值2个字节有符号
                            writebyte[83] = (byte)(temp1 >> 8);   //下限值2个字节有符号'
                            int temp2 = (int)alarmSetting.L_DelayTime;
                            writebyte[84] = (byte)temp2;   //下限时间
                            writebyte[85] = (byte)(temp2 >> 8);   //下限时间
                        }

                        if (alarmSetting.H_Enable)
                        {
                            writebyte[88] = 0x1A;   //是否打开上限报警
                            writebyte[89] = alarmSetting.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.H * 10);
                            writebyte[90] = (byte)temp1;   //上限值2个字节有符号
                            writebyte[91] = (byte)(temp1 >> 8);   //上限值2个字节有符号'
                            int temp2 = (int)alarmSetting.H_DelayTime;
                            writebyte[92] = (byte)temp2;   //上限时间
                            writebyte[93] = (byte)(temp2 >> 8);   //上限时间
                        }
                    }
                }

                // The encoding is chosen by the same language test the reader uses, which keeps
                // the stored text decodable.
                byte[] chineseBytes = null;
                if (config.PDFLanguage == "zh-CN")
                {
                    chineseBytes = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    chineseBytes = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    chineseBytes = Encoding.ASCII.GetBytes(config.Description);
                }

                if (chineseBytes != null)
                {
                    // Exactly 120 bytes are written. Shorter text is zero-padded, and the reader
                    // strips that padding; longer text is cut off. Cut text, or characters the
                    // chosen encoding cannot represent, read back differently and make the
                    // Description check fail.
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < chineseBytes.Length)
                        {
                            writebyte[128 + i] = chineseBytes[i];
                        }
                        else
                        {
                            writebyte[128 + i] = 0x00;
                        }
                    }
                }

                // If the write fails, false is returned without any readback.
                if (!USBManager.GetInstance().Write(206, 65536 + 32768, writebyte))
                {
                    return false;
                }

                // If GetDeviceConfig returns null, the first member access below throws
                // NullReferenceException, and the catch turns that into false.
                var d = GetDeviceConfig();
                if (d.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }
                // An alarm entry is compared only when both the readback and config have that
                // index; IsSame decides whether they are equal.
                if (d.TemperatureAlarmList != null)
                {
                    if (d.TemperatureAlarmList.Count > 0)
                    {
                        var item = d.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0 && !item.IsSame(config.TemperatureAlarmList[0]))
                        {
                            return false;
                        }
                    }

                    if (d.TemperatureAlarmList.Count > 1)
                    {
                        var item = d.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1 && !item.IsSame(config.TemperatureAlarmList[1]))
                        {
                            return false;
                        }
                    }
                }

                // DST, PDFLanguage and RepeateStart are written but never compared, so a
                // difference in them alone still returns true.
                if (d.Interval != config.Interval)
                {
                    return false;
                }

                if (d.DelayTime != config.DelayTime)
                {
                    return false;
                }

                if (d.Timezone[0] != config.Timezone[0] || d.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }

                if (d.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }

                // The device clock is allowed to drift by up to 5000 timestamp units between the
                // write and this readback.
                if (Math.Abs(d.DeviceDateTime - config.DeviceDateTime) > 5 * 1000)
                {
                    return false;
                }

                if (d.TimeFormat != config.TimeFormat)
                {
                    return false;
                }

                if (d.ChartSet != config.ChartSet)
                {
                    return false;
                }

                if (d.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }

                // StartTime must match exactly. The readback is rebuilt from whole-second fields,
                // and a non-positive value comes back as -1.
                if (d.StartTime != config.StartTime)
                {
                    return false;
                }

                if (config.LCD > -1 && d.LCD != config.LCD)
                {
                    return false;
                }

                // The text comparison uses the decoded readback, so padding and encoding effects
                // from the 120-byte area show up here.
                if (d.Description != config.Description)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_U06 => " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// This decodes the same byte layout as GetDeviceConfig_U06; only the device type gate and
        /// RepeateStart differ.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U08()
        {
            // Only TempU08 passes this gate, so the U06 types get null here.
            if (_Device == null || _Device.DType != DeviceType.TempU08)
            {
                return null;
            }

            try
            {
                byte[] writebyte = null;
                writebyte = new byte[256];

                // The same 256-byte block is read with the same arguments as for the U06, and a
                // failure returns null with _DeviceConfig unchanged.
                if (!USBManager.GetInstance().Read(236, 65536 + 32768, ref writebyte))
                {
                    return null;
                }

                DeviceConfig deviceConfig = new DeviceConfig(_Device);

                if (writebyte[3] == 1)
                {
                    deviceConfig.TemperatureUnit = (int)TemperatureUnit.Fahrenheit;
                }

                if (writebyte[4] == 0)
                {
                    deviceConfig.StartTime = -1L;
                }
                else
                {
                    deviceConfig.StartTime = 0L;
                }

                deviceConfig.IsButtonStop = false;
                if (writebyte[5] == 1)
                {
                    deviceConfig.IsButtonStop = true;
                }

                // Byte 6 is not decoded for this device, so RepeateStart is always -1 after a U08
                // read.
                deviceConfig.RepeateStart = -1;
                deviceConfig.Interval = (writebyte[9] * 256 + writebyte[8]);
                deviceConfig.DelayTime = (writebyte[12] * 60);

                try
                {
                    if (writebyte[4] == 1)
                    {
                        var year = writebyte[14] > 0 ? Convert.ToString(writebyte[14] + 1980) : "2018";
                        var month = Convert.ToString(writebyte[15]).PadLeft(2, '0');
                        var day = Convert.ToString(writebyte[16]).PadLeft(2, '0');
                        var hour = Convert.ToString(writebyte[17]).PadLeft(2, '0');
                        var minute = Convert.ToString(writebyte[18]).PadLeft(2, '0');
                        var second = Convert.ToString(writebyte[19]).PadLeft(2, '0');

                        deviceConfig.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime((Convert.ToInt32(year)).ToString() + "/" + (Convert.ToInt32(month)).ToString() + "/" + (Convert.ToInt32(day)).ToString() + " " + (Convert.ToInt32(hour)).ToString() + ":" + (Convert.ToInt32(minute)).ToString() + ":" + (Convert.ToInt32(second)).ToString()));
                    }
                }
                catch (Exception)
                {
                }

                // The hour offset uses the same decoding as for the U06: 244 to 255 map to -12 to
                // -1, 1 to 12 are kept, and everything else reads as 0.
                var hourZone = 0;
                if (writebyte[20] == 0)
                {
                    hourZone = 0;
                }
                else if (writebyte[20] >= 244)
                {
                    hourZone = (256 - writebyte[20]) * -1;
                }
                else if (writebyte[20] <= 12)
                {
                    hourZone = writebyte[20];
                }

                deviceConfig.Timezone[0] = hourZone;
                var minutezone = Convert.ToInt32(writebyte[21]);
                if (minutezone < 0 || minutezone > 60)
                {
                    minutezone = 0;
                }
                deviceConfig.Timezone[1] = minutezone;
                deviceConfig.DST = 0;
                if (writebyte[22] == 1)
                {
                    deviceConfig.DST = 1;
                }
                deviceConfig.TimeFormat = 0;
                if (writebyte[23] == 0x1A)
                {
                    deviceConfig.TimeFormat = 1;
                }
                else if (writebyte[23] == 0x01)
                {
                    deviceConfig.TimeFormat = 2;
                }


                try
                {
                    var year = Convert.ToString(writebyte[24] + 1980);
                    var month = Convert.ToString(writebyte[25]);
                    var day = Convert.ToString(writebyte[26]);
                    var hour = Convert.ToString(writebyte[27]);
                    var minute = Convert.ToString(writebyte[28]);
                    var second = Convert.ToString(writebyte[29]);

                    deviceConfig.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));
                }
                catch (Exception)
                {
                }

                // Calibration is read the same way as for the U06: bytes 31 and 30 form a signed
                // 16-bit count of tenths, e.g. "FFF1" gives -1.5.
                var hCali = Convert.ToInt16(BitConverter.ToString(writebyte, 31, 1).PadLeft(2, '0') + BitConverter.ToString(writebyte, 30, 1).PadLeft(2, '0'), 16);
                deviceConfig.TemperatureCalibration = Convert.ToDouble(hCali) / 10;

                deviceConfig.LCD = Convert.ToInt32(writebyte[34]);

                if (writebyte[35] == 0x1A)
                {
                    deviceConfig.PDFLanguage = "ja";
                }
                else if (writebyte[35] == 0x3E)
                {
                    deviceConfig.PDFLanguage = "zh-CN";
                }
                else
                {
                    deviceConfig.PDFLanguage = "en-US";
                }

                deviceConfig.ChartSet = 0;
                if (writebyte[36] == 0x1A)
                {
                    deviceConfig.ChartSet = 1;
                }

                // The alarm limits use the same signed-tenths decoding as for the U06, e.g. 0x38,
                // 0xFF gives -20.0.
                var alarmSetting = new AlarmSetting();
                alarmSetting.L_Enable = writebyte[64] == 0x1A;
                alarmSetting.L_AlarmType = writebyte[65] == 0x1A ? 1 : 0;
                double l = writebyte[67] * 256 + writebyte[66];
                if (l > 32767)
                {
                    l = (l - 65536) / 10;
                }
                else
                {
                    l = l / 10;
                }
                alarmSetting.L = l;
                alarmSetting.L_DelayTime = writebyte[69] * 256 + writebyte[68];

                alarmSetting.H_Enable = writebyte[72] == 0x1A;
                alarmSetting.H_AlarmType = writebyte[73] == 0x1A ? 1 : 0;
                double h = writebyte[75] * 256 + writebyte[74];
                if (h > 32767)
                {
                    h = (h - 65536) / 10;
                }
                else
                {
                    h = h / 10;
                }
                alarmSetting.H = h;
                alarmSetting.H_DelayTime = writebyte[77] * 256 + writebyte[76];

                var alarmSetting2 = new AlarmSetting();
                alarmSetting2.L_Enable = writebyte[80] == 0x1A;
                alarmSetting2.L_AlarmType = writebyte[81] == 0x1A ? 1 : 0;
                l = writebyte[83] * 256 + writebyte[82];
                if (l > 32767)
                {
                    l = (l - 65536) / 10;
                }
                else
                {
                    l = l / 10;
                }
                alarmSetting2.L = l;
                alarmSetting2.L_DelayTime = writebyte[85] * 256 + writebyte[84];

                alarmSetting2.H_Enable = writebyte[88] == 0x1A;
                alarmSetting2.H_AlarmType = writebyte[89] == 0x1A ? 1 : 0;
                h = writebyte[91] * 256 + writebyte[90];
                if (h > 32767)
                {
                    h = (h - 65536) / 10;
                }
                else
                {
                    h = h / 10;
                }
                alarmSetting2.H = h;
                alarmSetting2.H_DelayTime = writebyte[93] * 256 + writebyte[92];

                deviceConfig.TemperatureAlarmList = new List<AlarmSetting>();
                deviceConfig.TemperatureAlarmList.Add(alarmSetting);
                deviceConfig.TemperatureAlarmList.Add(alarmSetting2);

                const int maxLength = 120;
                deviceConfig.Description = "";
                // Trailing zero padding is removed with the same trim-then-repair step as in the
                // U06 reader before the text is decoded.
                var newbytes = BytesUtil.ToHexString(BytesUtil.CloneRange(writebyte, 128, maxLength)).TrimEnd('0');
                if ((newbytes.Length % 2) != 0)
                {
                    newbytes += "0";
                }
                if (deviceConfig.PDFLanguage == "zh-CN")
                {
                    deviceConfig.Description = Encoding.Default.GetString(BytesUtil.FromHexString(newbytes));
                }
                else if (deviceConfig.PDFLanguage == "ja")
                {
                    deviceConfig.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(newbytes));
                }
                else
                {
                    deviceConfig.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(newbytes));
                }

                // As in the U06 reader, the cached clone is also the returned object.
                _DeviceConfig = (DeviceConfig)deviceConfig.Clone();
                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " GetDeviceConfig_U08 => " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// This is the same read-patch-write-verify sequence as SetDeviceConfig_U06, except that
        /// byte 6 keeps the device's value because RepeateStart is not written.
        /// </summary>
        private bool SetDeviceConfig_U08(TempManage.Model.DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU08)
            {
                return false;
            }

            try
            {
                byte[] writebyte = new byte[256];

                // A failed read returns false before any write, and the bytes this method skips,
                // byte 6 included, keep their device values.
                if (!USBManager.GetInstance().Read(236, 65536 + 32768, ref writebyte))
                {
                    return false;
                }
                writebyte[0] = 0x5A;
                writebyte[1] = 0xA5;
                writebyte[2] = 0x01;
                writebyte[3] = 0x00;
                if (config.TemperatureUnit == (int)TemperatureUnit.Fahrenheit)
                {
                    writebyte[3] = 0x01;
                }

                writebyte[4] = 0x00;
                if (config.StartTime > 0L)
                {
                    writebyte[4] = 0x01;
                }

                writebyte[5] = 0x00;
                if (config.IsButtonStop)
                {
                    writebyte[5] = 0x01;
                }

                // Intervals outside 0 to 65535 throw here, and the outer catch turns that into
                // false.
                var interval = Convert.ToUInt16(config.Interval);
                writebyte[8] = (byte)interval;
                writebyte[9] = (byte)(interval >> 8);

                var alarmDelayTime = Convert.ToUInt16(config.DelayTime / 60);
                writebyte[12] = (byte)alarmDelayTime;

                writebyte[14] = 0x00;   //bYear
                writebyte[15] = 0x00;   //bMonth
                writebyte[16] = 0x00;   //bDay
                writebyte[17] = 0x00;   //bHour
                writebyte[18] = 0x00;  //bMin
                writebyte[19] = 0x00;  //bSec

                if (config.StartTime > 0)
                {
                    var dt = DateTimeUtil.GetDateTime(config.StartTime);
                    writebyte[14] = (byte)(dt.Year - 1980); //bYear
                    writebyte[15] = (byte)(dt.Month);     //bMonth
                    writebyte[16] = (byte)(dt.Day);       //bDay
                    writebyte[17] = (byte)(dt.Hour);       //bHour
                    writebyte[18] = (byte)(dt.Minute);      //bMin
                    writebyte[19] = (byte)(dt.Second);      //bSec
                }


                // Zero and negative hours are stored as 256 + hour, e.g. -3 gives 253, which the
                // reader maps back to -3.
                var hourZone = config.Timezone[0];
                if (hourZone > 0)
                {
                    writebyte[20] = (byte)hourZone;
                }
                else
                {
                    writebyte[20] = (byte)(256 + hourZone);
                }

                writebyte[21] = (byte)config.Timezone[1];
                writebyte[22] = 0x00;
                if (config.DST == 1)  //Daylight Saving Time 1 0
                {
                    writebyte[22] = 0x01;
                }
                writebyte[23] = 0x00; //12 24 时制
                if (config.TimeFormat == 1)
                {
                    writebyte[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    writebyte[23] = 0x01;
                }
                writebyte[24] = 0x00;   //年
                writebyte[25] = 0x00;   //月
                writebyte[26] = 0x00;   //日
                writebyte[27] = 0x00;   //时
                writebyte[28] = 0x00;   //分
                writebyte[29] = 0x00;   //秒

                if (config.DeviceDateTime > 0)
                {
                    var dt = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    writebyte[24] = (byte)(dt.Year - 1980);   //年
                    writebyte[25] = (byte)(dt.Month);   //月
                    writebyte[26] = (byte)(dt.Day);   //日
                    writebyte[27] = (byte)(dt.Hour);   //时
                    writebyte[28] = (byte)(dt.Minute);   //分
                    writebyte[29] = (byte)(dt.Second);   //秒
                }

                // Calibration is scaled to tenths and stored low byte first, as in the U06 writer,
                // e.g. 2.3 gives 23, so byte 30 is 0x17 and byte 31 is 0x00.
                short hCali = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                writebyte[30] = (byte)hCali;
                writebyte[31] = (byte)(hCali >> 8);

                if (config.LCD > -1)
                {
                    writebyte[34] = (byte)config.LCD;
                }

                writebyte[35] = 0x00;
                if (config.PDFLanguage == "zh-CN")
                {
                    writebyte[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    writebyte[35] = 0x1A;
                }

                writebyte[36] = 0x00;
                if (config.ChartSet == 1)
                {
                    writebyte[36] = 0x1A;
                }

                writebyte[64] = 0x00;   //是否打开下限报警
                writebyte[65] = 0x00;   //PDF报警还是帮助文档
                writebyte[66] = 0x00;   //下限值2个字节有符号
                writebyte[67] = 0x00;   //下限值2个字节有符号
                writebyte[68] = 0x00;   //下限时间
                writebyte[69] = 0x00;   //下限时间

                writebyte[72] = 0x00;   //是否打开上限报警
                writebyte[73] = 0x00;   //PDF报警还是帮助文档
                writebyte[74] = 0x00;   //上限值2个字节有符号
                writebyte[75] = 0x00;   //上限值2个字节有符号
                writebyte[76] = 0x00;   //上限时间
                writebyte[77] = 0x00;   //上限时间

                writebyte[80] = 0x00;   //是否打开下限报警
                writebyte[81] = 0x00;   //PDF报警还是帮助文档
                writebyte[82] = 0x00;   //下限值2个字节有符号
                writebyte[83] = 0x00;   //下限值2个字节有符号
                writebyte[84] = 0x00;   //下限时间
                writebyte[85] = 0x00;   //下限时间

                writebyte[88] = 0x00;   //是否打开上限报警
                writebyte[89] = 0x00;   //PDF报警还是帮助文档
                writebyte[90] = 0x00;   //上限值2个字节有符号
                writebyte[91] = 0x00;   //上限值2个字节有符号
                writebyte[92] = 0x00;   //上限时间
                writebyte[93] = 0x00;   //上限时间

                // Only the first two list entries are written; a null list leaves both alarm
                // blocks cleared.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        var alarmSetting = config.TemperatureAlarmList[0];
                        if (alarmSetting.L_Enable)
                        {
                            writebyte[64] = 0x1A;   //是否打开下限报警
                            writebyte[65] = alarmSetting.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.L * 10);
                            writebyte[66] = (byte)temp1;   //下限值2个字节有符号
                            writebyte[67] = (byte)(temp1 >> 8);   //下限值2个字节有符号'
                            int temp2 = (int)alarmSetting.L_DelayTime;
                            writebyte[68] = (byte)temp2;   //下限时间
                            writebyte[69] = (byte)(temp2 >> 8);   //下限时间
                        }

                        if (alarmSetting.H_Enable)
                        {
                            writebyte[72] = 0x1A;   //是否打开上限报警
                            writebyte[73] = alarmSetting.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.H * 10);
                            writebyte[74] = (byte)temp1;   //上限值2个字节有符号
                            writebyte[75] = (byte)(temp1 >> 8);   //上限值2个字节有符号'
                            int temp2 = (int)alarmSetting.H_DelayTime;
                            writebyte[76] = (byte)temp2;   //上限时间
                            writebyte[77] = (byte)(temp2 >> 8);   //上限时间
                        }
                    }

                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        var alarmSetting = config.TemperatureAlarmList[1];
                        if (alarmSetting.L_Enable)
                        {
                            writebyte[80] = 0x1A;   //是否打开下限报警
                            writebyte[81] = alarmSetting.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.L * 10);
                            writebyte[82] = (byte)temp1;   //下限值2个字节有符号
                            writebyte[83] = (byte)(temp1 >> 8);   //下限值2个字节有符号'
                            int temp2 = (int)alarmSetting.L_DelayTime;
                            writebyte[84] = (byte)temp2;   //下限时间
                            writebyte[85] = (byte)(temp2 >> 8);   //下限时间
                        }

                        if (alarmSetting.H_Enable)
                        {
                            writebyte[88] = 0x1A;   //是否打开上限报警
                            writebyte[89] = alarmSetting.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;   //PDF报警还是帮助文档
                            short temp1 = Convert.ToInt16(alarmSetting.H * 10);
                            writebyte[90] = (byte)temp1;   //上限值2个字节有符号
                            writebyte[91] = (byte)(temp1 >> 8);   //上限值2个字节有符号'
                            int temp2 = (int)alarmSetting.H_DelayTime;
                            writebyte[92] = (byte)temp2;   //上限时间
                            writebyte[93] = (byte)(temp2 >> 8);   //上限时间
                        }
                    }
                }

                byte[] chineseBytes = null;
                if (config.PDFLanguage == "zh-CN")
                {
                    chineseBytes = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    chineseBytes = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    chineseBytes = Encoding.ASCII.GetBytes(config.Description);
                }

                if (chineseBytes != null)
                {
                    // The 120-byte area is fully rewritten each time, so a shorter description
                    // clears any leftover text from a longer one.
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < chineseBytes.Length)
                        {
                            writebyte[128 + i] = chineseBytes[i];
                        }
                        else
                        {
                            writebyte[128 + i] = 0x00;
                        }
                    }
                }

                // If the write fails, false is returned before any readback.
                if (!USBManager.GetInstance().Write(206, 65536 + 32768, writebyte))
                {
                    return false;
                }

                // A null result from GetDeviceConfig throws on the next line, and the catch
                // returns false.
                var d = GetDeviceConfig();
                if (d.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }
                if (d.TemperatureAlarmList != null)
                {
                    if (d.TemperatureAlarmList.Count > 0)
                    {
                        var item = d.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0 && !item.IsSame(config.TemperatureAlarmList[0]))
                        {
                            return false;
                        }
                    }

                    if (d.TemperatureAlarmList.Count > 1)
                    {
                        var item = d.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1 && !item.IsSame(config.TemperatureAlarmList[1]))
                        {
                            return false;
                        }
                    }
                }

                // As in the U06 writer, DST and PDFLanguage are not verified, so only the listed
                // fields decide the result.
                if (d.Interval != config.Interval)
                {
                    return false;
                }

                if (d.DelayTime != config.DelayTime)
                {
                    return false;
                }

                if (d.Timezone[0] != config.Timezone[0] || d.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }

                if (d.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }

                // The same 5000-unit tolerance as for the U06 applies to the device clock.
                if (Math.Abs(d.DeviceDateTime - config.DeviceDateTime) > 5 * 1000)
                {
                    return false;
                }

                if (d.TimeFormat != config.TimeFormat)
                {
                    return false;
                }

                if (d.ChartSet != config.ChartSet)
                {
                    return false;
                }

                if (d.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }

                if (d.StartTime != config.StartTime)
                {
                    return false;
                }

                if (config.LCD > -1 && d.LCD != config.LCD)
                {
                    return false;
                }

                if (d.Description != config.Description)
                {
                    return false;
                }


                // True is reached only after every compared field matched the readback.
                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_U08 => " + ex.Message);
                return false;
            }
        }
        #endregion
    }
}
