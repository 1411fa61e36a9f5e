/*
 * Converts the U08B device's 304-byte configuration block, read and written through USBManager, to
 * and from a DeviceConfig. GetDeviceConfig_U08B decodes fields at fixed byte offsets (flag bytes,
 * little-endian words, signed tenths, years counted from 1980) and caches a clone in
 * _DeviceConfig. SetDeviceConfig_U08B first reads the current block so that bytes it does not set
 * keep their device values. It then overwrites its own fields with the inverse encodings, writes
 * the block back, and reads it again through GetDeviceConfig to compare field by field. Both
 * methods need _Device to be a TempU08B device, and they turn any exception into a logged null or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TempManage.Model;
using TempManage.Utils;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    /// <summary>
    /// 设备服务
    /// </summary>
    public partial class DeviceService : IDisposable
    {
        #region 温度 U08B 系列
        /// <summary>
        /// 获取温度设备 U08B 系列配置数据
        /// </summary>
        /// <returns>设备配置信息</returns>
        private DeviceConfig GetDeviceConfig_U08B()
        {
            // Both U08B methods begin with this guard. With no device, or one whose DType is not
            // TempU08B, nothing is read and null comes back, so a config is never decoded from
            // another model's byte layout.
            if (_Device == null || _Device.DType != DeviceType.TempU08B) return null;
            try
            {
                // 0、读取配置数据
                byte[] buffer = null;
                // The 304-byte buffer covers every offset decoded below. The furthest read is the
                // second humidity alarm block, which ends at 288 + 13 = 301.
                buffer = new byte[304]; // 数据区字节数
                // Read fills the buffer by ref and reports success as a bool. SetDeviceConfig_U08B
                // reads the same block with the same constants before it edits it.
                if (!USBManager.GetInstance().Read((byte)236, 98304, ref buffer))
                {
                    return null;
                }
                // DeviceConfig is built around _Device and then filled from fixed offsets. A field
                // whose byte matches none of the branches keeps the value set here or just above
                // it.
                DeviceConfig config = new DeviceConfig(_Device);

                // 1、摄氏度(0)，华氏度(1)
                if (buffer[3] == 1)
                {
                    // Only the byte value 1 selects the second unit. Any other value leaves
                    // TemperatureUnit as the constructor set it.
                    config.TemperatureUnit = 1;
                }
                // 2、立即启动(0)，定时启动(1)
                if (buffer[4] == 0)
                {
                    // A StartTime of -1 marks an immediate start. For a timed start it is first
                    // set to 0 and then replaced below by the decoded timestamp, so 0 remains only
                    // when that timestamp fails to parse.
                    config.StartTime = -1;
                }
                else
                {
                    config.StartTime = 0;
                }
                // 3、按键开始(0)，按键开始/停止(1)
                config.IsButtonStop = false;
                // Only the byte value 1 turns button stop on; every other value reads as false.
                if (buffer[5] == 1)
                {
                    config.IsButtonStop = true;
                }

                // 5、记录间隔
                config.RepeateStart = -1;
                // The interval is a little-endian 16-bit word: byte 8 = 0x2C and byte 9 = 0x01
                // give 1 * 256 + 44 = 300. The delay byte that follows counts minutes and is
                // multiplied by 60, so 5 becomes 300.
                config.Interval = buffer[9] * 256 + buffer[8];

                // 6、延时启动(默认记录分钟)
                config.DelayTime = buffer[12] * 60;

                // 10、延时启动记录开始时间
                try
                {
                    // The stored start moment is decoded only for a timed start. The surrounding
                    // empty catch swallows parse failures, so one bad date does not abort the
                    // whole read.
                    if (buffer[4] == 1)
                    {
                        // The year byte is an offset from 1980, so 44 gives 2024. A zero year byte
                        // falls back to 2018 rather than 1980.
                        string dateY = (buffer[14] > 0) ? Convert.ToString(buffer[14] + 1980) : "2018";
                        string dateM = Convert.ToString((int)buffer[15]).PadLeft(2, '0');
                        string dateD = Convert.ToString((int)buffer[16]).PadLeft(2, '0');
                        string timeH = Convert.ToString((int)buffer[17]).PadLeft(2, '0');
                        string timeM = Convert.ToString((int)buffer[18]).PadLeft(2, '0');
                        string timeS = Convert.ToString((int)buffer[19]).PadLeft(2, '0');
                        // The parts are joined as "Y/M/D H:M:S" and parsed by Convert.ToDateTime
                        // under the current culture, then turned into a timestamp by DateTimeUtil.
                        // A month or day of 0 throws, and the catch below swallows it.
                        config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(dateY) + "/" + Convert.ToInt32(dateM) + "/" + Convert.ToInt32(dateD) + " " + Convert.ToInt32(timeH) + ":" + Convert.ToInt32(timeM) + ":" + Convert.ToInt32(timeS)));
                    }
                }
                catch (Exception)
                { }
                // 12、时差 - 小时
                int tzh = 0;
                // The hour offset is a two's-complement signed byte. 0 stays 0, 244 to 255 map to
                // -12 to -1 (251 gives -(256 - 251) = -5), and 1 to 12 are taken as they are.
                if (buffer[20] == 0)
                {
                    tzh = 0;
                }
                else if (buffer[20] >= 244)
                {
                    tzh = (256 - buffer[20]) * (-1);
                }
                else if (buffer[20] <= 12)
                {
                    // Values 13 to 243 match no branch, so tzh keeps its initial 0.
                    tzh = buffer[20];
                }
                config.Timezone[0] = tzh;
                // 13、时差 - 分钟
                int tzm = Convert.ToInt32(buffer[21]);
                // A byte converted to int is never negative, so in practice only values above 60
                // are reset to 0.
                if (tzm < 0 || tzm > 60)
                {
                    tzm = 0;
                }
                // Timezone is written here, not created, so it must already hold at least two
                // slots (hour, then minute) after construction. Otherwise the indexing throws and
                // the outer catch returns null.
                config.Timezone[1] = tzm;
                // 14、夏时制
                config.DST = (buffer[22] == 1) ? 1 : 0;
                // 15、时间显示格式：24小时(0)，12小时(1)，12小时(2)
                config.TimeFormat = 0;
                // Two marker values are recognised: 0x1A maps to format 1 and 0x01 to format 2.
                // Anything else stays 0, which matches how SetDeviceConfig_U08B encodes
                // TimeFormat.
                if (buffer[23] == 0x1A)
                {
                    config.TimeFormat = 1;
                }
                else if (buffer[23] == 0x01)
                {
                    config.TimeFormat = 2;
                }

                // 17、设备时间
                try
                {
                    // The device clock uses the same 1980 year offset as the start time but has no
                    // fallback year. An all-zero block gives "1980/0/0 0:0:0", which fails to
                    // parse and leaves DeviceDateTime unassigned through the empty catch.
                    string devDateY = Convert.ToString(buffer[24] + 1980);
                    string devDateM = Convert.ToString((int)buffer[25]);
                    string devDateD = Convert.ToString((int)buffer[26]);
                    string devTimeH = Convert.ToString((int)buffer[27]);
                    string devTimeM = Convert.ToString((int)buffer[28]);
                    string devTimes = Convert.ToString((int)buffer[29]);
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(devDateY + "/" + devDateM + "/" + devDateD + " " + devTimeH + ":" + devTimeM + ":" + devTimes));
                }
                catch (Exception)
                { }

                // 20、温度校准
                int tempCalibration_int = Convert.ToInt16(BitConverter.ToString(buffer, 31, 1).PadLeft(2, '0') + BitConverter.ToString(buffer, 30, 1).PadLeft(2, '0'), 16);
                // Calibration is a signed 16-bit value in tenths. It is built by hex-printing byte
                // 31 and then byte 30 and parsing the result as Int16: 0xEC and 0xFF give "FFEC" =
                // -20, and -20 / 10 = -2.0.
                config.TemperatureCalibration = Convert.ToDouble(tempCalibration_int) / 10L;

                // 23、液晶屏的亮度
                config.LCD = Convert.ToInt32(buffer[34]);

                // 24、PDF语言：中文(0x3E)，日文(0x1A)，其他为英文
                if (buffer[35] == 0x1A)
                {
                    // PDFLanguage also chooses the text encoding for the description decoded at
                    // the end of this method. This mapping must stay in step with that branch and
                    // with the writer's byte codes.
                    config.PDFLanguage = "ja";
                }
                else if (buffer[35] == 0x3E)
                {
                    config.PDFLanguage = "zh-CN";
                }
                else
                {
                    config.PDFLanguage = "en-US";
                }

                // 25、图例和曲线, 温度、湿度、温湿度
                config.ChartSet = 0;
                // ChartSet is 1 only for the marker 0x1A; any other byte reads as 0.
                if (buffer[36] == 0x1A)
                {
                    config.ChartSet = 1;
                }

                // 29、温度报警
                int t_startIndex = 64;
                // Each alarm block is 16 bytes. Offset 0 is the low-enable flag, 1 the low type,
                // 2–3 the low limit and 4–5 the low delay; offset 8 is the high-enable flag, 9 the
                // high type, 10–11 the high limit and 12–13 the high delay. Bytes 6, 7, 14 and 15
                // are not decoded.
                AlarmSetting t1 = new AlarmSetting();
                t1.L_Enable = (buffer[t_startIndex] == 0x1A);
                t1.L_AlarmType = (buffer[t_startIndex + 1] == 0x1A) ? 1 : 0;
                // Limits are little-endian words read as unsigned, moved into the signed range
                // when above 32767, then scaled from tenths. Bytes 0x38 and 0xFF give 65336; minus
                // 65536 that is -200, so the limit is -20.0.
                double t_value = (buffer[t_startIndex + 3] * 256 + buffer[t_startIndex + 2]);
                if (t_value > 32767)
                {
                    t_value = (t_value - 65536) / 10;
                }
                else
                {
                    t_value = t_value / 10;
                }
                t1.L = t_value;
                // Delay times are plain unsigned little-endian words from 0 to 65535, with no sign
                // handling or scaling.
                t1.L_DelayTime = buffer[t_startIndex + 5] * 256 + buffer[t_startIndex + 4];
                t1.H_Enable = (buffer[t_startIndex + 8] == 0x1A);
                t1.H_AlarmType = (buffer[t_startIndex + 9] == 0x1A) ? 1 : 0;
                t_value = (buffer[t_startIndex + 11] * 256 + buffer[t_startIndex + 10]);
                if (t_value > 32767)
                {
                    t_value = (t_value - 65536) / 10;
                }
                else
                {
                    t_value = t_value / 10;
                }
                t1.H = t_value;
                t1.H_DelayTime = buffer[t_startIndex + 13] * 256 + buffer[t_startIndex + 12];
                // The second temperature alarm uses the same 16-byte layout, starting at offset
                // 80.
                int t_startIndex2 = 80;
                AlarmSetting t2 = new AlarmSetting();
                t2.L_Enable = (buffer[t_startIndex2] == 0x1A);
                t2.L_AlarmType = (buffer[t_startIndex2 + 1] == 0x1A) ? 1 : 0;
                t_value = (buffer[t_startIndex2 + 3] * 256 + buffer[t_startIndex2 + 2]);
                if (t_value > 32767)
                {
                    t_value = (t_value - 65536) / 10;
                }
                else
                {
                    t_value = t_value / 10;
                }
                t2.L = t_value;
                t2.L_DelayTime = buffer[t_startIndex2 + 5] * 256 + buffer[t_startIndex2 + 4];
                t2.H_Enable = (buffer[t_startIndex2 + 8] == 0x1A);
                t2.H_AlarmType = (buffer[t_startIndex2 + 9] == 0x1A) ? 1 : 0;
                t_value = (buffer[t_startIndex2 + 11] * 256 + buffer[t_startIndex2 + 10]);
                if (t_value > 32767)
                {
                    t_value = (t_value - 65536) / 10;
                }
                else
                {
                    t_value = t_value / 10;
                }
                t2.H = t_value;
                t2.H_DelayTime = buffer[t_startIndex2 + 13] * 256 + buffer[t_startIndex2 + 12];
                // The list is rebuilt with exactly two entries in block order.
                // SetDeviceConfig_U08B and its read-back check match entries by the same indexes.
                config.TemperatureAlarmList = new List<AlarmSetting>();
                config.TemperatureAlarmList.Add(t1);
                config.TemperatureAlarmList.Add(t2);

                // 33、湿度报警
                int h_startIndex = 272;
                // Humidity alarms use the same 16-byte layout and tenths scaling, in two blocks
                // starting at 272 and 288.
                AlarmSetting h1 = new AlarmSetting();
                h1.L_Enable = (buffer[h_startIndex] == 0x1A);
                h1.L_AlarmType = (buffer[h_startIndex + 1] == 0x1A) ? 1 : 0;
                double h_value = (buffer[h_startIndex + 3] * 256 + buffer[h_startIndex + 2]);
                if (h_value > 32767)
                {
                    h_value = (h_value - 65536) / 10;
                }
                else
                {
                    h_value = h_value / 10;
                }
                h1.L = h_value;
                h1.L_DelayTime = buffer[h_startIndex + 5] * 256 + buffer[h_startIndex + 4];
                h1.H_Enable = (buffer[h_startIndex + 8] == 0x1A);
                h1.H_AlarmType = (buffer[h_startIndex + 9] == 0x1A) ? 1 : 0;
                h_value = (buffer[h_startIndex + 11] * 256 + buffer[h_startIndex + 10]);
                if (h_value > 32767)
                {
                    h_value = (h_value - 65536) / 10;
                }
                else
                {
                    h_value = h_value / 10;
                }
                h1.H = h_value;
                h1.H_DelayTime = buffer[h_startIndex + 13] * 256 + buffer[h_startIndex + 12];
                int h_startIndex2 = 288;
                AlarmSetting h2 = new AlarmSetting();
                h2.L_Enable = (buffer[h_startIndex2] == 0x1A);
                h2.L_AlarmType = (buffer[h_startIndex2 + 1] == 0x1A) ? 1 : 0;
                h_value = (buffer[h_startIndex2 + 3] * 256 + buffer[h_startIndex2 + 2]);
                if (h_value > 32767)
                {
                    h_value = (h_value - 65536) / 10;
                }
                else
                {
                    h_value = h_value / 10;
                }
                h2.L = h_value;
                h2.L_DelayTime = buffer[h_startIndex2 + 5] * 256 + buffer[h_startIndex2 + 4];
                h2.H_Enable = (buffer[h_startIndex2 + 8] == 0x1A);
                h2.H_AlarmType = (buffer[h_startIndex2 + 9] == 0x1A) ? 1 : 0;
                h_value = (buffer[h_startIndex2 + 11] * 256 + buffer[h_startIndex2 + 10]);
                if (h_value > 32767)
                {
                    h_value = (h_value - 65536) / 10;
                }
                else
                {
                    h_value = h_value / 10;
                }
                h2.H = h_value;
                h2.H_DelayTime = buffer[h_startIndex2 + 13] * 256 + buffer[h_startIndex2 + 12];
                config.HumidityAlarmList = new List<AlarmSetting>();
                config.HumidityAlarmList.Add(h1);
                config.HumidityAlarmList.Add(h2);

                // 37、备注
                config.Description = "";
                // The 120 bytes from offset 128, the region the writer fills, are turned into hex
                // and trailing '0' characters are stripped. This drops the zero padding, so
                // "41420000" becomes "4142".
                string hexStr_description = BytesUtil.ToHexString(BytesUtil.CloneRange<byte>(buffer, 128, 120)).TrimEnd('0');
                // Trimming works per character, so a last real byte ending in 0 loses a nibble.
                // Appending one "0" restores an even length: "4140" trims to "414" and becomes
                // "4140" again.
                if (hexStr_description.Length % 2 != 0)
                {
                    hexStr_description += "0";
                }
                if (config.PDFLanguage == "zh-CN")
                {
                    // Chinese descriptions use Encoding.Default, the same encoding the writer
                    // uses. Both sides must therefore run with the same default encoding for the
                    // text to round-trip.
                    config.Description = System.Text.Encoding.Default.GetString(BytesUtil.FromHexString(hexStr_description));
                }
                else if (config.PDFLanguage == "ja")
                {
                    // Japanese descriptions use Shift_JIS. If GetEncoding cannot supply that code
                    // page it throws, and the outer catch turns that into a null result.
                    config.Description = System.Text.Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(hexStr_description));
                }
                else
                {
                    // Every other language decodes the bytes as ASCII, matching the writer's
                    // fallback branch.
                    config.Description = System.Text.Encoding.ASCII.GetString(BytesUtil.FromHexString(hexStr_description));
                }

                // The clone is stored in _DeviceConfig and that same reference is returned, so
                // whatever the caller does to the result also affects the cached field.
                _DeviceConfig = (DeviceConfig)config.Clone();
                return _DeviceConfig;
            }
            catch (Exception e)
            {
                // Any exception, whether from indexing, parsing or encoding, is logged with the
                // method name and returned as null. Callers therefore see a failed USB read and an
                // unexpected error the same way.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U08B => " + e.Message);
                return null;
            }
        }
        /// <summary>
        /// 设置温度设备 U08B 系列配置数据
        /// </summary>
        /// <param name="config">配置信息</param>
        /// <returns>是否成功</returns>
        private bool SetDeviceConfig_U08B(DeviceConfig config)
        {
            // This is the same device guard as in the reader; it returns false without touching
            // the device.
            if (_Device == null || _Device.DType != DeviceType.TempU08B) return false;
            try
            {
                // 1、读取设备原有数据
                byte[] buffer = new byte[304]; // 数据区字节数
                // The current block is read first and edited in place. Bytes not set below, such
                // as 6–7, 10–11, 13, 32–33, 37–63 and 96–127, are written back unchanged.
                if (!USBManager.GetInstance().Read((byte)236, 98304, ref buffer))
                {
                    return false;
                }

                // 5-. 在原有数据上构建配置数据
                // 0、数据头部标识
                buffer[0] = 0x5A;
                // Bytes 0–2 are always overwritten with the header 0x5A 0xA5 and the format byte
                // 0x01, whatever the device returned.
                buffer[1] = 0xA5;
                // 1、数据格式
                buffer[2] = 0x01;
                // 2、摄氏度(0)，华氏度(1)
                buffer[3] = 0x00;
                // Only a TemperatureUnit of 1 writes 1; every other value writes 0.
                if (config.TemperatureUnit == 1)
                {
                    buffer[3] = 1;
                }
                // 3、立即启动(0)，定时启动(1)
                buffer[4] = 0x00;
                // Any positive StartTime selects a timed start. A StartTime of 0 or below writes
                // an immediate start, which the reader reports back as -1.
                if (config.StartTime > 0)
                {
                    buffer[4] = 1;
                }
                // 4、按键开始(0)，按键开始/停止(1)
                buffer[5] = 0x00;
                // IsButtonStop writes 1 or 0, and the reader treats only 1 as true.
                if (config.IsButtonStop)
                {
                    buffer[5] = 1;
                }

                // 5、记录间隔
                ushort record_interval = Convert.ToUInt16(config.Interval);
                // Convert.ToUInt16 throws for an interval below 0 or above 65535, which ends in
                // the catch and returns false. Otherwise the low byte goes to offset 8 and the
                // high byte to offset 9, so 300 gives 0x2C, 0x01.
                buffer[8] = (byte)record_interval;
                buffer[9] = (byte)(record_interval >> 8);

                // 6、延时启动(默认记录分钟)
                ushort record_delay = Convert.ToUInt16(config.DelayTime / 60);
                // Only the low byte of the minute count is stored, so delays round-trip only for 0
                // to 255 whole minutes. A DelayTime that is not a multiple of 60 reads back as a
                // different value and fails the final comparison.
                buffer[12] = (byte)record_delay;

                // 10、延时启动记录开始时间
                buffer[14] = 0x00;
                // The six start-time bytes are cleared first so that an immediate start leaves no
                // stale date behind.
                buffer[15] = 0x00;
                buffer[16] = 0x00;
                buffer[17] = 0x00;
                buffer[18] = 0x00;
                buffer[19] = 0x00;
                if (config.StartTime > 0)
                {
                    DateTime tmpDatetime = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored in one byte as an offset from 1980, so 2024 becomes 44;
                    // the reader adds 1980 back.
                    buffer[14] = (byte)(tmpDatetime.Year - 1980);
                    buffer[15] = (byte)tmpDatetime.Month;
                    buffer[16] = (byte)tmpDatetime.Day;
                    buffer[17] = (byte)tmpDatetime.Hour;
                    buffer[18] = (byte)tmpDatetime.Minute;
                    buffer[19] = (byte)tmpDatetime.Second;
                }
                // 12、时差 - 小时
                int tzh = Convert.ToInt32(config.Timezone[0]);
                // Positive hours are stored as they are. Zero and negative hours are stored as 256
                // + tzh, so -5 becomes 251, and 0 becomes 256, which the byte cast turns into 0.
                if (tzh > 0)
                {
                    buffer[20] = (byte)tzh;
                }
                else
                {
                    buffer[20] = (byte)(256 + tzh);
                }
                // 13、时差 - 分钟
                int tzm = Convert.ToInt32(config.Timezone[1]);
                // The minute value is cast without a range check; on reading, anything above 60
                // becomes 0.
                buffer[21] = (byte)tzm;
                // 14、夏时制
                buffer[22] = (byte)0x00;
                if (config.DST == 1)
                {
                    buffer[22] = (byte)0x01;
                }
                // 15、时间显示格式：24小时(0)，12小时(1)，12小时(2)
                buffer[23] = (byte)0x00;
                // Formats 1 and 2 map to 0x1A and 0x01, mirroring the reader; any other value
                // writes 0.
                if (config.TimeFormat == 1)
                {
                    buffer[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    buffer[23] = 0x01;
                }
                // 17、设备时间(默认不设置， 时间设置都为0)
                buffer[24] = 0x00;
                // The device clock bytes are zeroed and filled only when DeviceDateTime is
                // positive. They use the same 1980 year offset as the start time.
                buffer[25] = 0x00;
                buffer[26] = 0x00;
                buffer[27] = 0x00;
                buffer[28] = 0x00;
                buffer[29] = 0x00;
                if (config.DeviceDateTime > 0)
                {
                    DateTime tmpDatetime = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    buffer[24] = (byte)(tmpDatetime.Year - 1980);
                    buffer[25] = (byte)tmpDatetime.Month;
                    buffer[26] = (byte)tmpDatetime.Day;
                    buffer[27] = (byte)tmpDatetime.Hour;
                    buffer[28] = (byte)tmpDatetime.Minute;
                    buffer[29] = (byte)tmpDatetime.Second;
                }

                // 20、温度校准
                Int16 tempCalibration_int = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                // Calibration is stored in tenths as a little-endian Int16, so -2.0 gives -20,
                // written as 0xEC, 0xFF. Convert.ToInt32 rounds, so 0.15 becomes 2, reads back as
                // 0.2 and fails the later equality check.
                buffer[30] = (byte)tempCalibration_int;
                buffer[31] = (byte)(tempCalibration_int >> 8);

                // 23、液晶屏的亮度
                if (config.LCD > -1)
                {
                    // An LCD of -1 or below leaves the brightness byte as it was read from the
                    // device, and the read-back check skips it.
                    buffer[34] = (byte)config.LCD;
                }

                // 24、PDF语言：中文(0x3E)，英文(0x00)，日文(0x1A)
                buffer[35] = 0x00;
                // The language codes mirror the reader: "zh-CN" gives 0x3E, "ja" gives 0x1A and
                // anything else gives 0x00, which reads back as "en-US".
                if (config.PDFLanguage == "zh-CN")
                {
                    buffer[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    buffer[35] = 0x1A;
                }
                // 25、图例和曲线, 温度、湿度、温湿度
                buffer[36] = 0x00;
                // A ChartSet of 1 writes 0x1A; any other value writes 0.
                if (config.ChartSet == 1)
                {
                    buffer[36] = 0x1A;
                }

                // 29、温度报警
                int t_startIndex = 64;
                // Offsets 0–5 and 8–13 of both temperature blocks are cleared first. A null list,
                // a missing entry or a disabled limit therefore leaves zeros (disabled, limit 0,
                // delay 0) rather than old device values.
                for (int i = 0; i < 6; i++)
                {
                    buffer[t_startIndex + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    buffer[t_startIndex + 8 + i] = 0x00;
                }
                int t_startIndex2 = 80;
                for (int i = 0; i < 6; i++)
                {
                    buffer[t_startIndex2 + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    buffer[t_startIndex2 + 8 + i] = 0x00;
                }
                // Entries are matched by index: item 0 goes to the block at 64 and item 1 to the
                // block at 80. Further items are not written.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting t1 = config.TemperatureAlarmList[0];
                        if (t1.L_Enable)
                        {
                            buffer[t_startIndex] = 0x1A;
                            buffer[t_startIndex + 1] = (t1.L_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            // Limits are converted to tenths. Convert.ToInt16 throws outside
                            // -32768 to 32767 (4000.0 gives 40000), which ends in false. The cast
                            // and the shift split the two's-complement word, so -20.0 gives -200,
                            // written as 0x38, 0xFF.
                            Int16 t_value = Convert.ToInt16(t1.L * 10);
                            buffer[t_startIndex + 2] = (byte)t_value;
                            buffer[t_startIndex + 3] = (byte)(t_value >> 8);
                            // Delays are truncated to int, and only their low 16 bits reach
                            // offsets 4–5.
                            int t_value2 = (int)(t1.L_DelayTime);
                            buffer[t_startIndex + 4] = (byte)t_value2;
                            buffer[t_startIndex + 5] = (byte)(t_value2 >> 8);
                        }
                        if (t1.H_Enable)
                        {
                            buffer[t_startIndex + 8] = 0x1A;
                            buffer[t_startIndex + 9] = (t1.H_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 t_value = Convert.ToInt16(t1.H * 10);
                            buffer[t_startIndex + 10] = (byte)t_value;
                            buffer[t_startIndex + 11] = (byte)(t_value >> 8);
                            int t_value2 = (int)(t1.H_DelayTime);
                            buffer[t_startIndex + 12] = (byte)t_value2;
                            buffer[t_startIndex + 13] = (byte)(t_value2 >> 8);
                        }
                    }
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting t1 = config.TemperatureAlarmList[1];
                        if (t1.L_Enable)
                        {
                            buffer[t_startIndex2] = 0x1A;
                            buffer[t_startIndex2 + 1] = (t1.L_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 t_value = Convert.ToInt16(t1.L * 10);
                            buffer[t_startIndex2 + 2] = (byte)t_value;
                            buffer[t_startIndex2 + 3] = (byte)(t_value >> 8);
                            int t_value2 = (int)(t1.L_DelayTime);
                            buffer[t_startIndex2 + 4] = (byte)t_value2;
                            buffer[t_startIndex2 + 5] = (byte)(t_value2 >> 8);
                        }
                        if (t1.H_Enable)
                        {
                            buffer[t_startIndex2 + 8] = 0x1A;
                            buffer[t_startIndex2 + 9] = (t1.H_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 t_value = Convert.ToInt16(t1.H * 10);
                            buffer[t_startIndex2 + 10] = (byte)t_value;
                            buffer[t_startIndex2 + 11] = (byte)(t_value >> 8);
                            int t_value2 = (int)(t1.H_DelayTime);
                            buffer[t_startIndex2 + 12] = (byte)t_value2;
                            buffer[t_startIndex2 + 13] = (byte)(t_value2 >> 8);
                        }
                    }
                }

                // 33、湿度报警
                int h_startIndex = 272;
                // The humidity blocks at 272 and 288 are cleared and filled exactly like the
                // temperature blocks, taking items 0 and 1 of HumidityAlarmList.
                for (int i = 0; i < 6; i++)
                {
                    buffer[h_startIndex + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    buffer[h_startIndex + 8 + i] = 0x00;
                }
                int h_startIndex2 = 288;
                for (int i = 0; i < 6; i++)
                {
                    buffer[h_startIndex2 + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    buffer[h_startIndex2 + 8 + i] = 0x00;
                }
                if (config.HumidityAlarmList != null)
                {
                    if (config.HumidityAlarmList.Count > 0)
                    {
                        AlarmSetting h1 = config.HumidityAlarmList[0];
                        if (h1.L_Enable)
                        {
                            buffer[h_startIndex] = 0x1A;
                            buffer[h_startIndex + 1] = (h1.L_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 h_value = Convert.ToInt16(h1.L * 10);
                            buffer[h_startIndex + 2] = (byte)h_value;
                            buffer[h_startIndex + 3] = (byte)(h_value >> 8);
                            int h_value2 = (int)(h1.L_DelayTime);
                            buffer[h_startIndex + 4] = (byte)h_value2;
                            buffer[h_startIndex + 5] = (byte)(h_value2 >> 8);
                        }
                        if (h1.H_Enable)
                        {
                            buffer[h_startIndex + 8] = 0x1A;
                            buffer[h_startIndex + 9] = (h1.H_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 h_value = Convert.ToInt16(h1.H * 10);
                            buffer[h_startIndex + 10] = (byte)h_value;
                            buffer[h_startIndex + 11] = (byte)(h_value >> 8);
                            int h_value2 = (int)(h1.H_DelayTime);
                            buffer[h_startIndex + 12] = (byte)h_value2;
                            buffer[h_startIndex + 13] = (byte)(h_value2 >> 8);
                        }
                    }
                    if (config.HumidityAlarmList.Count > 1)
                    {
                        AlarmSetting h1 = config.HumidityAlarmList[1];
                        if (h1.L_Enable)
                        {
                            buffer[h_startIndex2] = 0x1A;
                            buffer[h_startIndex2 + 1] = (h1.L_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 h_value = Convert.ToInt16(h1.L * 10);
                            buffer[h_startIndex2 + 2] = (byte)h_value;
                            buffer[h_startIndex2 + 3] = (byte)(h_value >> 8);
                            int h_value2 = (int)(h1.L_DelayTime);
                            buffer[h_startIndex2 + 4] = (byte)h_value2;
                            buffer[h_startIndex2 + 5] = (byte)(h_value2 >> 8);
                        }
                        if (h1.H_Enable)
                        {
                            buffer[h_startIndex2 + 8] = 0x1A;
                            buffer[h_startIndex2 + 9] = (h1.H_AlarmType == 1) ? (byte)0x1A : (byte)0x00;
                            Int16 h_value = Convert.ToInt16(h1.H * 10);
                            buffer[h_startIndex2 + 10] = (byte)h_value;
                            buffer[h_startIndex2 + 11] = (byte)(h_value >> 8);
                            int h_value2 = (int)(h1.H_DelayTime);
                            buffer[h_startIndex2 + 12] = (byte)h_value2;
                            buffer[h_startIndex2 + 13] = (byte)(h_value2 >> 8);
                        }
                    }
                }

                // 37、备注
                byte[] buffer_2 = null;
                // The encoding follows PDFLanguage, as in the reader, so the description is
                // decoded with the encoding it was written in. A null Description makes GetBytes
                // throw, and the method then returns false.
                if (config.PDFLanguage == "zh-CN")
                {
                    buffer_2 = System.Text.Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    buffer_2 = System.Text.Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    buffer_2 = System.Text.Encoding.ASCII.GetBytes(config.Description);
                }
                if (buffer_2 != null)
                {
                    // Exactly 120 bytes from offset 128 are written. Shorter encodings are
                    // zero-padded, which the reader trims off; longer ones are cut at 120 bytes
                    // and then fail the description comparison.
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < buffer_2.Length)
                        {
                            buffer[128 + i] = buffer_2[i];
                        }
                        else
                        {
                            buffer[128 + i] = 0x00;
                        }
                    }
                }

                // 7、下发数据
                if (!USBManager.GetInstance().Write((byte)206, 98304, buffer))
                {
                    // A failed Write returns false before any read-back, and the device's block is
                    // left as the Write call left it.
                    return false;
                }
                // 配置成功需要读取设备配置信息验证是否正确
                DeviceConfig dvConfig = GetDeviceConfig();
                // 2、摄氏度(0)，华氏度(1)
                if (dvConfig.TemperatureUnit != config.TemperatureUnit) return false;
                // 18、温度 - 报警配置
                if (dvConfig.TemperatureAlarmList != null)
                {
                    // Alarm entries are compared with AlarmSetting.IsSame only at indexes where
                    // both the read-back and the requested list have an entry.
                    if (dvConfig.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting t_temp = dvConfig.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0 && !t_temp.IsSame(config.TemperatureAlarmList[0])) return false;
                    }
                    if (dvConfig.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting t_temp = dvConfig.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1 && !t_temp.IsSame(config.TemperatureAlarmList[1])) return false;
                    }
                }
                // 27、湿度 - 报警配置
                if (dvConfig.HumidityAlarmList != null)
                {
                    if (dvConfig.HumidityAlarmList.Count > 0)
                    {
                        AlarmSetting h_temp = dvConfig.HumidityAlarmList[0];
                        if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 0 && !h_temp.IsSame(config.HumidityAlarmList[0])) return false;
                    }
                    if (dvConfig.HumidityAlarmList.Count > 1)
                    {
                        AlarmSetting h_temp = dvConfig.HumidityAlarmList[1];
                        if (config.HumidityAlarmList != null && config.HumidityAlarmList.Count > 1 && !h_temp.IsSame(config.HumidityAlarmList[1])) return false;
                    }
                }
                // 5、记录间隔
                if (dvConfig.Interval != config.Interval) return false;
                // 6、延时启动(默认记录分钟)
                if (dvConfig.DelayTime != config.DelayTime) return false;
                // 12-13、时区
                if (dvConfig.Timezone[0] != config.Timezone[0] || dvConfig.Timezone[1] != config.Timezone[1]) return false;
                // 4、按键开始 / 按键开始/停止
                if (dvConfig.IsButtonStop != config.IsButtonStop) return false;
                // 17、设备时间
                if (Math.Abs(dvConfig.DeviceDateTime - config.DeviceDateTime) > 5000) return false;
                // 15、时间显示格式
                if (dvConfig.TimeFormat != config.TimeFormat) return false;
                // 25、图例和曲线
                if (dvConfig.ChartSet != config.ChartSet) return false;
                // 20、温度校准
                if (dvConfig.TemperatureCalibration != config.TemperatureCalibration) return false;
                // 10、启动时间
                if (dvConfig.StartTime != config.StartTime) return false;
                // 23、液晶屏的亮度
                if (config.LCD > -1 && dvConfig.LCD != config.LCD) return false;
                // 37、备注
                if (dvConfig.Description != config.Description) return false;
                // All checked fields matched. Every false returned after the Write already follows
                // a change on the device. A null read-back makes the first member access throw
                // into the catch. The device time may differ by up to 5000 timestamp units; every
                // other checked field must match exactly.
                return true;
            }
            catch (Exception e)
            {
                // Exceptions from conversions, encodings or the read-back are logged and returned
                // as false. A false result therefore does not tell whether the block reached the
                // device.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U08B => " + e.Message);
                return false;
            }
        }
        #endregion
    }
}
