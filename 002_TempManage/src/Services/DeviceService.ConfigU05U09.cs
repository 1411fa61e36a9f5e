/*
 * Reads and writes the configuration blocks of three temperature logger models over USB,
 * translating between each model's fixed byte layout and a DeviceConfig. Each reader checks that
 * _Device is the matching model, reads one raw block through the USBManager singleton with a
 * model-specific command and address, and decodes fields by byte offset. It then caches a clone in
 * _DeviceConfig and returns it. SetDeviceConfig_U09 reads the current block, overwrites the fields
 * it knows and writes the block back. It then re-reads through GetDeviceConfig and compares the
 * result field by field, so the write counts as successful only when the values survive the device
 * round trip. Single-byte flags mostly use 0x1A or 0x01 to mean "set", and multi-byte numbers are
 * stored low byte first.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using TempManage.Model;
using TempManage.Utils;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Digests;
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using TempManage.Services;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Decodes a TempU05 block into a new DeviceConfig. It returns null when there is no
        /// device, the type differs, the read fails or an exception escapes. Fields with no bytes
        /// in this layout (PDF language, chart, file type, LCD, calibrations) get fixed values. The
        /// interval is read as a 32-bit value from bytes 8-11, and the delay as 16-bit minutes from
        /// bytes 12-13 multiplied by 60, so 30 becomes 1800 seconds.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U05_v57()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU05)
            {
                return null;
            }
            try
            {
                byte[] buffer = new byte[256];
                // Reads 256 bytes with command 0xE8 at an address that BytesUtil builds from a hex
                // string. A false return gives null without logging, while exceptions thrown later
                // reach the logging catch at the end.
                if (!USBManager.GetInstance().Read(0xE8, BytesUtil.BytesToInt(BytesUtil.FromHexString("D0003000")), ref buffer))
                {
                    return null;
                }
                // The new DeviceConfig starts from _Device. Fields not assigned below keep their
                // constructor values; for example TemperatureUnit changes only when byte 3 is
                // exactly 0x01.
                var config = new DeviceConfig(_Device);

                // Temperature unit
                if (buffer[3] == 0x01)
                {
                    config.TemperatureUnit = (int)TemperatureUnit.Fahrenheit;
                }
                // Start mode
                if (buffer[4] == 0x00)
                {
                    // Byte 4 equal to zero means immediate start. Any other value gives 0 here,
                    // and a decoded timestamp replaces it only when byte 4 is exactly 0x01.
                    config.StartTime = (long)StartModes.Immediately;
                }
                else
                {
                    // Start by time, timestamp not fetched yet.
                    config.StartTime = 0;
                }
                // Stop mode
                config.IsButtonStop = false;
                if (buffer[5] == 0x01)
                {
                    config.IsButtonStop = true;
                }
                // Recording interval (s)
                config.Interval = Convert.ToInt32(BitConverter.ToUInt32(buffer.CloneRange(8, 4), 0));
                // Delayed start (s) / Minutes * 60
                config.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(buffer.CloneRange(12, 2), 0)) * 60;
                // Start time
                try
                {
                    // Only for byte 4 equal to 0x01 are bytes 14-19 (year offset, month, day,
                    // hour, minute, second) joined into a "y/m/d h:m:s" string and parsed by
                    // Convert.ToDateTime, which follows the current culture. A parse failure, such
                    // as a zero month, is swallowed and leaves StartTime at 0.
                    if (buffer[4] == 0x01)
                    {
                        // A zero year byte falls back to a fixed default year; otherwise the byte
                        // is added to a base year, so the year is stored as a one-byte offset. The
                        // padded strings are turned back into integers before the date string is
                        // built, so the padding never reaches the parser.
                        var strYear = buffer[14] > 0 ? Convert.ToString(buffer[14] + 1980) : "2018";
                        var strMonth = Convert.ToString(buffer[15]).PadLeft(2, '0');
                        var strDay = Convert.ToString(buffer[16]).PadLeft(2, '0');
                        var strHour = Convert.ToString(buffer[17]).PadLeft(2, '0');
                        var strMinute = Convert.ToString(buffer[18]).PadLeft(2, '0');
                        var strSecond = Convert.ToString(buffer[19]).PadLeft(2, '0');
                        config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(strYear) + "/" + Convert.ToInt32(strMonth) + "/" + Convert.ToInt32(strDay) + " " + Convert.ToInt32(strHour) + ":" + Convert.ToInt32(strMinute) + ":" + Convert.ToInt32(strSecond)));
                    }
                }
                catch (Exception ex)
                {
                }
                // Time zone - hours / minutes
                int timeZoneHour = 0;
                // Byte 20 holds a signed hour offset: 0 stays 0, 244-255 are negatives in two's
                // complement, 1-12 are positives, and 13-243 leave 0. Example: 0xF8 (248) gives
                // (256 - 248) * -1 = -8, and 0x05 gives +5.
                if (buffer[20] == 0)
                {
                    timeZoneHour = 0;
                }
                else if (buffer[20] >= 244)
                {
                    timeZoneHour = (256 - buffer[20]) * -1;
                }
                else if (buffer[20] <= 12)
                {
                    timeZoneHour = buffer[20];
                }
                // Timezone must already be an array with at least two slots: index 0 holds hours
                // and index 1 holds minutes.
                config.Timezone[0] = timeZoneHour;
                // Minutes are taken straight from byte 21 as a value from 0 to 255.
                int timeZoneMinute = Convert.ToInt32(buffer[21]);
                if (timeZoneMinute < 0 && timeZoneMinute > 60)
                {
                    timeZoneMinute = 0;
                }
                config.Timezone[1] = timeZoneMinute;
                // DST
                config.DST = buffer[22] == 0x01 ? 1 : 0;
                // Time format
                config.TimeFormat = 0;
                // Byte 23 maps 0x1A to format 1, 0x01 to format 2 and anything else to 0.
                // SetDeviceConfig_U09 writes the inverse of this mapping.
                if (buffer[23] == 0x1A)
                {
                    config.TimeFormat = 1;
                }
                else if (buffer[23] == 0x01)
                {
                    config.TimeFormat = 2;
                }
                // Device time
                try
                {
                    // The device clock uses bytes 24-29 in the same order as the start time, but
                    // with no year fallback. A zero month or day makes the parse fail; the error
                    // is swallowed and DeviceDateTime keeps its constructor value.
                    var deviceYear = Convert.ToString(buffer[24] + 1980);
                    var deviceMonth = Convert.ToString(buffer[25]);
                    var deviceDay = Convert.ToString(buffer[26]);
                    var deviceHour = Convert.ToString(buffer[27]);
                    var deviceMinute = Convert.ToString(buffer[28]);
                    var deviceSecond = Convert.ToString(buffer[29]);
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(deviceYear + "/" + deviceMonth + "/" + deviceDay + " " + deviceHour + ":" + deviceMinute + ":" + deviceSecond));
                }
                catch (Exception ex)
                {
                }
                // PDF language
                config.PDFLanguage = "en-US";
                // Chart setup
                config.ChartSet = (int)ChartSets.Image;
                // Task Mode
                config.FileType = (int)FileTypes.Canonical;
                //报告未手动停止录制
                config.PdfTempStop = 0;
                // Only an exact 0x01 in byte 39 sets PdfTempStop; any other value leaves it at 0.
                if (buffer[39] == (byte)0x01)
                {
                    config.PdfTempStop = 1;
                }
                // Temperature alarm
                var address = 0x0040;
                // This layout has one alarm group at offset 0x40 (64). Enable flags are at +0 and
                // +8 (0x1A means enabled), and values are 16-bit little-endian at +2/+3 and
                // +10/+11. Alarm type and delay are not read, so they keep AlarmSetting defaults.
                var alarmSetting = new AlarmSetting();
                alarmSetting.L_Enable = buffer[address] == 0x1A;
                // The raw value is unsigned and is folded into a signed tenth-of-a-degree value.
                // For example, +3 = 0xFF and +2 = 0x9C give 65436, which is above 32767, so the
                // result is (65436 - 65536) / 10 = -10.0. Bytes 0x00 and 0xFA give 250, so 25.0.
                Double tempValue = buffer[address + 3] * 256 + buffer[address + 2];
                if (tempValue > 32767)
                {
                    tempValue = (tempValue - 65536) / 10;
                }
                else
                {
                    tempValue = tempValue / 10;
                }
                alarmSetting.L = tempValue;
                alarmSetting.H_Enable = buffer[address + 8] == 0x1A;
                tempValue = buffer[address + 11] * 256 + buffer[address + 10];
                if (tempValue > 32767)
                {
                    tempValue = (tempValue - 65536) / 10;
                }
                else
                {
                    tempValue = tempValue / 10;
                }
                alarmSetting.H = tempValue;
                // The list always holds exactly one setting for this model.
                config.TemperatureAlarmList = new List<AlarmSetting>();
                config.TemperatureAlarmList.Add(alarmSetting);
                // Data storage record
                config.LogDay = Convert.ToInt32(BitConverter.ToUInt16(buffer.CloneRange(96, 2), 0));
                // Task name
                config.Description = "";
                // The task name occupies bytes 128-247 and ends at the first zero byte.
                var taskData = buffer.CloneRange(128, 120);
                var taskDataIndex = taskData.IndexOf<byte>(0x00, 0, taskData.Length);
                // IndexOf returns a negative value when there is no zero byte, in which case all
                // 120 bytes are used. A zero at index 0 leaves Description as the empty string set
                // above.
                if (taskDataIndex < 0) taskDataIndex = taskData.Length;
                if (taskDataIndex > 0)
                {
                    // PDFLanguage is fixed to "en-US" earlier in this method, so only the ASCII
                    // branch can run here. Bytes above 0x7F decode as '?'.
                    if (config.PDFLanguage == "zh-CN")
                    {
                        config.Description = System.Text.Encoding.Default.GetString(taskData.CloneRange(0, taskDataIndex));
                    }
                    else if (config.PDFLanguage == "ja")
                    {
                        config.Description = System.Text.Encoding.GetEncoding("shift_jis").GetString(taskData.CloneRange(0, taskDataIndex));
                    }
                    else
                    {
                        config.Description = System.Text.Encoding.ASCII.GetString(taskData.CloneRange(0, taskDataIndex));
                    }
                }
                // An LCD of -1 and the InvalidateNumber calibrations mark values this layout does
                // not carry. SetDeviceConfig_U09 also skips the LCD byte when LCD is -1.
                config.LCD = -1;
                config.TemperatureCalibration = AppGlobal.InvalidateNumber;
                config.HumidityCalibration = AppGlobal.InvalidateNumber;
                // A clone is cached in _DeviceConfig, and that same cached reference is returned,
                // not the local config. A caller that changes the returned object therefore
                // changes the cache too.
                _DeviceConfig = (DeviceConfig)config.Clone();

                return this._DeviceConfig;
            }
            catch (Exception ex)
            {
                // The log line combines the runtime type name, the method name and the exception
                // message. The caller only sees null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U05_v57 => " + ex.Message);
                return null;
            }
        }
        private bool SetDeviceConfig_U05(DeviceConfig config)
        {
            if (_Device != null)
            {
                switch (_Device.DType)
                {
                    case DeviceType.TempU05:
                        break;
                }
            }
            return false;
        }
        /// <summary>
        /// Decodes a TempU09 block. Bytes 3-29 follow the same layout as U05, but the interval is
        /// 16-bit at 8-9, the delay is a single byte of minutes at 12, and the block adds
        /// calibration, LCD, language, chart and two alarm groups with types and delays.
        /// SetDeviceConfig_U09 writes back exactly these offsets, and its verification step depends
        /// on this decoding.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U09()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU09)
            {
                return null;
            }
            try
            {
                byte[] buffer = new byte[256];
                // Reads with command 0xEC at address 0x18000, the same address that
                // SetDeviceConfig_U09 writes to with command 0xCE.
                if (!USBManager.GetInstance().Read(0xEC, 0x18000, ref buffer))
                {
                    return null;
                }
                var config = new DeviceConfig(_Device);
                // Temperature unit
                if (buffer[3] == 0x01)
                {
                    config.TemperatureUnit = (int)TemperatureUnit.Fahrenheit;
                }
                // Start mode
                if (buffer[4] == 0x00)
                {
                    config.StartTime = (long)StartModes.Immediately;
                }
                else
                {
                    // Start by time, timestamp not fetched yet.
                    config.StartTime = 0;
                }
                // Stop mode
                config.IsButtonStop = false;
                // Only an exact 0x01 in byte 5 turns on button stop. RepeateStart is then fixed at
                // -1 because this layout has no loop-record byte.
                if (buffer[5] == 0x01)
                {
                    config.IsButtonStop = true;
                }
                // Loop record
                config.RepeateStart = -1;
                // Interval
                config.Interval = buffer[9] * 256 + buffer[8];
                // Delay Start
                config.DelayTime = buffer[12] * 60;
                // Start Time
                try
                {
                    // The start time is decoded exactly as in the U05 reader: only for byte 4
                    // equal to 0x01, with parse failures swallowed.
                    if (buffer[4] == 0x01)
                    {
                        var strYear = buffer[14] > 0 ? Convert.ToString(buffer[14] + 1980) : "2018";
                        var strMonth = Convert.ToString(buffer[15]).PadLeft(2, '0');
                        var strDay = Convert.ToString(buffer[16]).PadLeft(2, '0');
                        var strHour = Convert.ToString(buffer[17]).PadLeft(2, '0');
                        var strMinute = Convert.ToString(buffer[18]).PadLeft(2, '0');
                        var strSecond = Convert.ToString(buffer[19]).PadLeft(2, '0');
                        config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(strYear) + "/" + Convert.ToInt32(strMonth) + "/" + Convert.ToInt32(strDay) + " " + Convert.ToInt32(strHour) + ":" + Convert.ToInt32(strMinute) + ":" + Convert.ToInt32(strSecond)));
                    }
                }
                catch (Exception ex)
                {
                }
                // Time Zone
                int timeZoneHour = 0;
                // Same hour rule as U05: 244-255 are negative, 1-12 are positive and anything else
                // is 0. For example, 0xFB (251) gives -5.
                if (buffer[20] == 0)
                {
                    timeZoneHour = 0;
                }
                else if (buffer[20] >= 244)
                {
                    timeZoneHour = (256 - buffer[20]) * -1;
                }
                else if (buffer[20] <= 12)
                {
                    timeZoneHour = buffer[20];
                }
                config.Timezone[0] = timeZoneHour;
                int timeZoneMinute = Convert.ToInt32(buffer[21]);
                if (timeZoneMinute < 0 && timeZoneMinute > 60)
                {
                    timeZoneMinute = 0;
                }
                config.Timezone[1] = timeZoneMinute;
                // DST
                config.DST = buffer[22] == 0x01 ? 1 : 0;
                // Time format
                config.TimeFormat = 0;
                if (buffer[23] == 0x1A)
                {
                    config.TimeFormat = 1;
                }
                else if (buffer[23] == 0x01)
                {
                    config.TimeFormat = 2;
                }
                // Device time
                try
                {
                    var deviceYear = Convert.ToString(buffer[24] + 1980);
                    var deviceMonth = Convert.ToString(buffer[25]);
                    var deviceDay = Convert.ToString(buffer[26]);
                    var deviceHour = Convert.ToString(buffer[27]);
                    var deviceMinute = Convert.ToString(buffer[28]);
                    var deviceSecond = Convert.ToString(buffer[29]);
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(deviceYear + "/" + deviceMonth + "/" + deviceDay + " " + deviceHour + ":" + deviceMinute + ":" + deviceSecond));
                }
                catch (Exception ex)
                {
                }
                // Temperature calibration
                var tempCalibration = Convert.ToInt16(BitConverter.ToString(buffer, 31, 1).PadLeft(2, '0') + "" + BitConverter.ToString(buffer, 30, 1).PadLeft(2, '0'), 16);
                // Bytes 31 and 30 are rendered as two hex digits each, high byte first, and
                // Convert.ToInt16 with base 16 reads the text as two's complement. Example: 31 =
                // 0xFF and 30 = 0xEC give "FFEC" = -20, stored as -2.0.
                config.TemperatureCalibration = Convert.ToDouble(tempCalibration) / 10;
                // LCD
                config.LCD = Convert.ToInt32(buffer[34]);
                // PDF language
                if (buffer[35] == 0x1A)
                {
                    // Byte 35 maps 0x1A to "ja", 0x3E to "zh-CN" and anything else to "en-US".
                    // This has to be decoded before the task name because it picks the text
                    // encoding used there.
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
                // Chart
                config.ChartSet = (int)ChartSets.Image;
                // Only 0x1A in byte 36 selects LineChart; every other value gives Image.
                if (buffer[36] == 0x1A)
                {
                    config.ChartSet = (int)ChartSets.LineChart;
                }
                // Temperature alarm - first group
                var alarmSetting = new AlarmSetting();
                // The first group spans bytes 64-77. Enable flags are at 64 and 72, alarm types at
                // 65 and 73 (0x1A means Multiple), values at 66-67 and 74-75, and delays at 68-69
                // and 76-77, all 16-bit values low byte first.
                alarmSetting.L_Enable = buffer[64] == 0x1A;
                alarmSetting.L_AlarmType = buffer[65] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                // Same signed tenths folding as U05. For example, 67 = 0xFF and 66 = 0x9C give
                // -10.0, and 0x01 with 0x2C gives 300, so 30.0.
                Double alarmValue = buffer[67] * 256 + buffer[66];
                if (alarmValue > 32767)
                {
                    alarmValue = (alarmValue - 65536) / 10;
                }
                else
                {
                    alarmValue = alarmValue / 10;
                }
                alarmSetting.L = alarmValue;
                // The delay stays an unsigned 16-bit number. For example, 69 = 0x01 and 68 = 0x2C
                // give 300.
                alarmSetting.L_DelayTime = buffer[69] * 256 + buffer[68];
                alarmSetting.H_Enable = buffer[72] == 0x1A;
                alarmSetting.H_AlarmType = buffer[73] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                alarmValue = buffer[75] * 256 + buffer[74];
                if (alarmValue > 32767)
                {
                    alarmValue = (alarmValue - 65536) / 10;
                }
                else
                {
                    alarmValue = alarmValue / 10;
                }
                alarmSetting.H = alarmValue;
                alarmSetting.H_DelayTime = buffer[77] * 256 + buffer[76];
                // Temperature alarm - second group
                var alarmSetting2 = new AlarmSetting();
                // The second group uses the first group's layout shifted by 16 bytes, covering
                // 80-93.
                alarmSetting2.L_Enable = buffer[80] == 0x1A;
                alarmSetting2.L_AlarmType = buffer[81] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                alarmValue = buffer[83] * 256 + buffer[82];
                if (alarmValue > 32767)
                {
                    alarmValue = (alarmValue - 65536) / 10;
                }
                else
                {
                    alarmValue = alarmValue / 10;
                }
                alarmSetting2.L = alarmValue;
                alarmSetting2.L_DelayTime = buffer[85] * 256 + buffer[84];
                alarmSetting2.H_Enable = buffer[88] == 0x1A;
                alarmSetting2.H_AlarmType = buffer[89] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                alarmValue = buffer[91] * 256 + buffer[90];
                if (alarmValue > 32767)
                {
                    alarmValue = (alarmValue - 65536) / 10;
                }
                else
                {
                    alarmValue = alarmValue / 10;
                }
                alarmSetting2.H = alarmValue;
                alarmSetting2.H_DelayTime = buffer[93] * 256 + buffer[92];
                // Index 0 always holds the first group and index 1 the second. SetDeviceConfig_U09
                // relies on this order when writing.
                config.TemperatureAlarmList = new List<AlarmSetting>();
                config.TemperatureAlarmList.Add(alarmSetting);
                config.TemperatureAlarmList.Add(alarmSetting2);
                // Task name
                config.Description = "";
                // The 120 name bytes from 0x80 are turned into hex text, trailing '0' characters
                // are trimmed, and one '0' is added back when the length is odd. Example: bytes 41
                // 50 00 ... give "415000...", then "415", then "4150", which decodes to "AP". Zero
                // bytes inside the name are kept, unlike in the U05 and U07 readers.
                string strDescription = BytesUtil.ToHexString(BytesUtil.CloneRange(buffer, 0x80, 120)).TrimEnd('0');
                if (strDescription.Length % 2 != 0)
                {
                    strDescription = strDescription + "0";
                }
                // The encoding follows the PDFLanguage decoded from byte 35. zh-CN uses
                // Encoding.Default, the process default encoding, and ja uses Shift-JIS.
                if (config.PDFLanguage == "zh-CN")
                {
                    config.Description = Encoding.Default.GetString(BytesUtil.FromHexString(strDescription));
                }
                else if (config.PDFLanguage == "ja")
                {
                    config.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.FromHexString(strDescription));
                }
                else
                {
                    config.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(strDescription));
                }
                // As in the other readers, the cached clone itself is returned.
                _DeviceConfig = (DeviceConfig)config.Clone();
                return this._DeviceConfig;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U09 => " + ex.Message);
                return null;
            }
        }
        /// <summary>
        /// Writes a TempU09 configuration as read-modify-write, then verifies it by reading it
        /// back. It returns true only if the USB write succeeds and every compared field reads back
        /// equal. Any exception, including overflow in a conversion, is logged and gives false.
        /// </summary>
        private bool SetDeviceConfig_U09(DeviceConfig config)
        {
            if (this._Device == null || this._Device.DType != DeviceType.TempU09)
            {
                return false;
            }
            try
            {
                byte[] buffer = new byte[256];
                // The current block is read first, so bytes this method never sets are written
                // back unchanged. These are 6-7, 10-11, 13, 32-33, 37-63, 70-71, 78-79, 86-87,
                // 94-127 and 248-255, plus byte 34 when LCD is -1.
                if (!USBManager.GetInstance().Read(0xEC, 0x18000, ref buffer))
                {
                    return false;
                }
                // ===================================================
                // Data model
                // ===================================================
                buffer[0] = 0x5A;
                // Bytes 0-2 are forced to the same fixed three values on every write.
                buffer[1] = 0xA5;
                buffer[2] = 0x01;

                // ===================================================
                // Temperature unit
                buffer[3] = 0x00;
                if (config.TemperatureUnit == (int)TemperatureUnit.Fahrenheit)
                {
                    buffer[3] = 0x01;
                }
                // Start mode
                buffer[4] = 0x00;
                // Any StartTime above zero selects timed start. Zero or a negative value writes
                // immediate start and leaves bytes 14-19 zero.
                if (config.StartTime > 0)
                {
                    // Start by time
                    buffer[4] = 0x01;
                }
                // Stop mode
                buffer[5] = 0x00;
                // Stop by button
                if (config.IsButtonStop)
                {
                    buffer[5] = 0x01;
                }
                // Recording interval (s)
                var tmp_Interval = Convert.ToUInt16(config.Interval);
                // Convert.ToUInt16 throws OverflowException for an interval below 0 or above
                // 65535, which the catch turns into false. The value is stored low byte first; for
                // example, 300 becomes 0x2C at 8 and 0x01 at 9.
                buffer[8] = (byte)(tmp_Interval);
                buffer[9] = (byte)(tmp_Interval >> 8);
                // Delayed start (m)
                var tmp_DelayStart = Convert.ToUInt16(config.DelayTime / 60);
                // The delay is cut to whole minutes and only the low byte is stored. DelayTime
                // must be a multiple of 60 no larger than 255 minutes for the check below to pass.
                // For example, 90 seconds writes 1 and reads back as 60, and 18000 seconds (300
                // minutes) keeps only 44.
                buffer[12] = (byte)(tmp_DelayStart);
                // Start time
                buffer[14] = 0x00;
                buffer[15] = 0x00;
                buffer[16] = 0x00;
                buffer[17] = 0x00;
                buffer[18] = 0x00;
                buffer[19] = 0x00;
                if (config.StartTime > 0)
                {
                    DateTime startTime = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored as an offset from the same base year that the reader adds
                    // back. The remaining fields are written as raw bytes in reader order.
                    buffer[14] = (byte)(startTime.Year - 1980);
                    buffer[15] = (byte)(startTime.Month);
                    buffer[16] = (byte)(startTime.Day);
                    buffer[17] = (byte)(startTime.Hour);
                    buffer[18] = (byte)(startTime.Minute);
                    buffer[19] = (byte)(startTime.Second);
                }
                // Time zone
                int timeZoneHour = config.Timezone[0];
                // Positive hours are written as they are; zero and negative hours are written as
                // 256 plus the value. For example, -8 becomes 248, and 0 becomes 256, which the
                // byte cast cuts to 0. Each result decodes back to the original through the
                // reader's rule.
                if (timeZoneHour > 0)
                {
                    buffer[20] = (byte)timeZoneHour;
                }
                else
                {
                    buffer[20] = (byte)(256 + timeZoneHour);
                }
                // Minutes are written as one raw byte. The reader takes them back unchanged for
                // values 0-255.
                buffer[21] = (byte)(config.Timezone[1]);
                // DST
                buffer[22] = 0x00;
                if (config.DST == 1)
                {
                    buffer[22] = 0x01;
                }
                // Time format
                buffer[23] = 0x00;
                if (config.TimeFormat == 1)
                {
                    // These codes are the inverse of the reader mapping: format 1 becomes 0x1A,
                    // format 2 becomes 0x01, and any other value becomes 0x00.
                    buffer[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    buffer[23] = 0x01;
                }
                // Device time
                buffer[24] = 0x00;
                buffer[25] = 0x00;
                buffer[26] = 0x00;
                buffer[27] = 0x00;
                buffer[28] = 0x00;
                buffer[29] = 0x00;
                // The device clock is written only when DeviceDateTime is above zero. Otherwise
                // bytes 24-29 stay zero, a date the reader cannot parse, so DeviceDateTime keeps
                // its default on read-back.
                if (config.DeviceDateTime > 0)
                {
                    DateTime deviceDateTime = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    buffer[24] = (byte)(deviceDateTime.Year - 1980);
                    buffer[25] = (byte)(deviceDateTime.Month);
                    buffer[26] = (byte)(deviceDateTime.Day);
                    buffer[27] = (byte)(deviceDateTime.Hour);
                    buffer[28] = (byte)(deviceDateTime.Minute);
                    buffer[29] = (byte)(deviceDateTime.Second);
                }
                // Temperature calibration
                var tmp_TemperatureCalibration = Convert.ToInt16((Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10)));
                // The calibration is multiplied by 10, rounded by Convert.ToInt32, and stored low
                // byte at 30 and high byte at 31. For example, -2.0 becomes -20, written as 0xEC
                // and 0xFF. A value with more than one decimal place reads back different and
                // fails the exact comparison below.
                buffer[30] = (byte)tmp_TemperatureCalibration;
                buffer[31] = (byte)(tmp_TemperatureCalibration >> 8);
                // LCD
                if (config.LCD > -1)
                {
                    // An LCD of -1 leaves the device's own byte 34 as it was read.
                    buffer[34] = (byte)config.LCD;
                }
                // PDF language
                buffer[35] = 0x00;
                if (config.PDFLanguage == "zh-CN")
                {
                    // "zh-CN" is written as 0x3E, "ja" as 0x1A, and every other language as 0x00,
                    // which the reader turns into "en-US".
                    buffer[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    buffer[35] = 0x1A;
                }
                // Chart
                buffer[36] = 0x00;
                if (config.ChartSet == (int)ChartSets.LineChart)
                {
                    buffer[36] = 0x1A;
                }
                // Temperature alarm
                // First group
                buffer[64] = 0x00;
                // All four alarm slots (64-69, 72-77, 80-85, 88-93) are cleared first. A disabled
                // side or a missing group is therefore written as all zeros, including its type
                // and delay.
                buffer[65] = 0x00;
                buffer[66] = 0x00;
                buffer[67] = 0x00;
                buffer[68] = 0x00;
                buffer[69] = 0x00;

                buffer[72] = 0x00;
                buffer[73] = 0x00;
                buffer[74] = 0x00;
                buffer[75] = 0x00;
                buffer[76] = 0x00;
                buffer[77] = 0x00;
                // Second group
                buffer[80] = 0x00;
                buffer[81] = 0x00;
                buffer[82] = 0x00;
                buffer[83] = 0x00;
                buffer[84] = 0x00;
                buffer[85] = 0x00;

                buffer[88] = 0x00;
                buffer[89] = 0x00;
                buffer[90] = 0x00;
                buffer[91] = 0x00;
                buffer[92] = 0x00;
                buffer[93] = 0x00;
                // A null list, or one with fewer than two settings, leaves the remaining groups
                // cleared. Settings after index 1 are ignored.
                if (config.TemperatureAlarmList != null)
                {
                    // First group
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        var alarmSetting = config.TemperatureAlarmList[0];
                        if (alarmSetting.L_Enable)
                        {
                            buffer[64] = 0x1A;
                            buffer[65] = alarmSetting.L_AlarmType == (int)AlarmTypes.Multiple ? (byte)0x1A : (byte)0x00;
                            // Convert.ToInt16 rounds L×10 to the nearest integer (ties to even)
                            // and throws OverflowException outside the Int16 range. For example,
                            // -12.5 becomes -125 = 0xFF83, so 66 = 0x83 and 67 = 0xFF.
                            var low = Convert.ToInt16(alarmSetting.L * 10);
                            buffer[66] = (byte)(low);
                            buffer[67] = (byte)(low >> 8);
                            // The delay is cast to int and only its low two bytes are stored, so a
                            // delay above 65535 loses its higher bits.
                            var delay = (int)alarmSetting.L_DelayTime;
                            buffer[68] = (byte)(delay);
                            buffer[69] = (byte)(delay >> 8);
                        }
                        if (alarmSetting.H_Enable)
                        {
                            buffer[72] = 0x1A;
                            buffer[73] = alarmSetting.H_AlarmType == (int)AlarmTypes.Multiple ? (byte)0x1A : (byte)0x00;
                            // The high threshold is encoded the same way as the low one and read
                            // back by the same signed tenths rule.
                            var high = Convert.ToInt16(alarmSetting.H * 10);
                            buffer[74] = (byte)(high);
                            buffer[75] = (byte)(high >> 8);
                            var delay = (int)alarmSetting.H_DelayTime;
                            buffer[76] = (byte)(delay);
                            buffer[77] = (byte)(delay >> 8);
                        }
                    }
                    // Second group
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        // The second group mirrors the first, with every offset 16 bytes higher.
                        var alarmSetting = config.TemperatureAlarmList[1];
                        if (alarmSetting.L_Enable)
                        {
                            buffer[80] = 0x1A;
                            buffer[81] = alarmSetting.L_AlarmType == (int)AlarmTypes.Multiple ? (byte)0x1A : (byte)0x00;
                            var low = Convert.ToInt16(alarmSetting.L * 10);
                            buffer[82] = (byte)(low);
                            buffer[83] = (byte)(low >> 8);
                            var delay = (int)alarmSetting.L_DelayTime;
                            buffer[84] = (byte)(delay);
                            buffer[85] = (byte)(delay >> 8);
                        }
                        if (alarmSetting.H_Enable)
                        {
                            buffer[88] = 0x1A;
                            buffer[89] = alarmSetting.H_AlarmType == (int)AlarmTypes.Multiple ? (byte)0x1A : (byte)0x00;
                            var high = Convert.ToInt16(alarmSetting.H * 10);
                            buffer[90] = (byte)(high);
                            buffer[91] = (byte)(high >> 8);
                            var delay = (int)alarmSetting.H_DelayTime;
                            buffer[92] = (byte)(delay);
                            buffer[93] = (byte)(delay >> 8);
                        }
                    }
                }
                // Task name
                byte[] desValue = null;
                if (config.PDFLanguage == "zh-CN")
                {
                    // The encoding must match the reader's choice for the same PDFLanguage, or the
                    // Description comparison fails. A null Description makes GetBytes throw, which
                    // gives false, and ASCII turns non-ASCII characters into '?'.
                    desValue = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    desValue = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    desValue = Encoding.ASCII.GetBytes(config.Description);
                }
                if (desValue != null)
                {
                    // Up to 120 encoded bytes are copied into 128-247 and the rest are
                    // zero-filled. A longer name is cut off, then reads back shorter and fails the
                    // comparison.
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < desValue.Length)
                        {
                            buffer[128 + i] = desValue[i];
                        }
                        else
                        {
                            buffer[128 + i] = 0x00;
                        }
                    }
                }
                // ===================================================
                if (!USBManager.GetInstance().Write(0xCE, 0x18000, buffer))
                {
                    // A failed USB write returns false before any read-back is attempted.
                    return false;
                }

                // ===================================================
                // 验证配置信息是否正确
                var config2 = GetDeviceConfig();
                // config2 comes from GetDeviceConfig; if that returns null, this access throws and
                // the catch turns it into false. DST, PDFLanguage and the alarm lists' lengths are
                // not compared on their own.
                if (config2.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }
                if (config2.TemperatureAlarmList != null)
                {
                    // First group
                    if (config2.TemperatureAlarmList.Count > 0)
                    {
                        var alarmSetting = config2.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            // An alarm group is compared only when both the read-back list and the
                            // requested list have it, using AlarmSetting.IsSame.
                            if (!alarmSetting.IsSame(config.TemperatureAlarmList[0]))
                            {
                                return false;
                            }
                        }
                    }
                    // Second group
                    if (config2.TemperatureAlarmList.Count > 1)
                    {
                        var alarmSetting = config2.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (!alarmSetting.IsSame(config.TemperatureAlarmList[1]))
                            {
                                return false;
                            }
                        }
                    }
                }
                // Recording interval
                if (config2.Interval != config.Interval)
                {
                    return false;
                }
                // Delayed start
                if (config2.DelayTime != config.DelayTime)
                {
                    return false;
                }
                // Time zone
                if (config2.Timezone[0] != config.Timezone[0] || config2.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }
                // Stop mode
                if (config2.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                // Device time
                if (Math.Abs(config2.DeviceDateTime - config.DeviceDateTime) > 5000)
                {
                    // The device time may differ from the requested value by up to 5000 units of
                    // the timestamp; anything further apart fails.
                    return false;
                }
                // Time format
                if (config2.TimeFormat != config.TimeFormat)
                {
                    return false;
                }
                // Chart
                if (config2.ChartSet != config.ChartSet)
                {
                    return false;
                }
                // Temperature calibration
                if (config2.TemperatureCalibration != config.TemperatureCalibration)
                {
                    // This is exact double equality, so it holds only for calibrations that
                    // survive the tenths rounding, such as -2.0 or 1.5.
                    return false;
                }
                // Start time
                if (config2.StartTime != config.StartTime)
                {
                    // A timed start must read back to the same timestamp. An immediate-start
                    // request passes only if config.StartTime already equals the value the reader
                    // assigns for byte 4 equal to zero.
                    return false;
                }
                // LCD
                if (config.LCD > -1 && config2.LCD != config.LCD)
                {
                    // LCD is checked only when it was written, which mirrors the LCD > -1 guard
                    // above.
                    return false;
                }
                // Task name
                if (config2.Description != config.Description)
                {
                    // The name is compared after the full encode and decode round trip, including
                    // the trimming of trailing '0' characters in the U09 reader.
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // The log line names this method, and the caller sees false.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U09 => " + ex.Message);
                return false;
            }
        }
        /// <summary>
        /// Decodes a TempU07 block of 304 bytes. It adds a loop-record flag, a file type, a
        /// six-byte PDF password taken from bytes 98-103 without trimming at a zero byte, and a
        /// log-day count from bytes 96-97. The two alarm groups carry 32-bit delays. The returned
        /// object is the cached clone, as in the other readers.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U07()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU07)
            {
                return null;
            }
            try
            {
                byte[] buffer = new byte[304];
                // Reads with command 0xEC at address 0x3F000, into a buffer larger than the 256
                // bytes used by the other models.
                if (!USBManager.GetInstance().Read(0xEC, 0x3F000, ref buffer))
                {
                    return null;
                }
                var config = new DeviceConfig(_Device);
                // Temperature unit
                if (buffer[3] == 0x01)
                {
                    config.TemperatureUnit = (int)TemperatureUnit.Fahrenheit;
                }
                // Start mode
                if (buffer[4] == 0x00)
                {
                    config.StartTime = (long)StartModes.Immediately;
                }
                else
                {
                    // Start by time, timestamp not fetched yet.
                    config.StartTime = 0;
                }
                // Stop mode
                config.IsButtonStop = false;
                if (buffer[5] == 0x01)
                {
                    config.IsButtonStop = true;
                }
                // Loop record
                config.RepeateStart = (int)RepeatStarts.Off;
                // Byte 6 equal to zero means loop record On, and any non-zero value means Off.
                if (buffer[6] == 0x00)
                {
                    config.RepeateStart = (int)RepeatStarts.On;
                }
                // Recording interval (s)
                config.Interval = Convert.ToInt32(BitConverter.ToUInt32(buffer.CloneRange(8, 4), 0));
                // Delayed start (s) / Minutes * 60
                config.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(buffer.CloneRange(12, 2), 0)) * 60;
                // Start time
                try
                {
                    // The start time uses the same decoding as U05 and U09, with parse failures
                    // swallowed.
                    if (buffer[4] == 0x01)
                    {
                        var strYear = buffer[14] > 0 ? Convert.ToString(buffer[14] + 1980) : "2018";
                        var strMonth = Convert.ToString(buffer[15]).PadLeft(2, '0');
                        var strDay = Convert.ToString(buffer[16]).PadLeft(2, '0');
                        var strHour = Convert.ToString(buffer[17]).PadLeft(2, '0');
                        var strMinute = Convert.ToString(buffer[18]).PadLeft(2, '0');
                        var strSecond = Convert.ToString(buffer[19]).PadLeft(2, '0');
                        config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(strYear) + "/" + Convert.ToInt32(strMonth) + "/" + Convert.ToInt32(strDay) + " " + Convert.ToInt32(strHour) + ":" + Convert.ToInt32(strMinute) + ":" + Convert.ToInt32(strSecond)));
                    }
                }
                catch (Exception ex)
                {
                }
                // Time zone - hours / minutes
                int timeZoneHour = 0;
                // Same hour rule as the other readers. For example, 0xF4 (244) gives -12, the
                // lowest negative offset accepted.
                if (buffer[20] == 0)
                {
                    timeZoneHour = 0;
                }
                else if (buffer[20] >= 244)
                {
                    timeZoneHour = (256 - buffer[20]) * -1;
                }
                else if (buffer[20] <= 12)
                {
                    timeZoneHour = buffer[20];
                }
                config.Timezone[0] = timeZoneHour;
                int timeZoneMinute = Convert.ToInt32(buffer[21]);
                if (timeZoneMinute < 0 && timeZoneMinute > 60)
                {
                    timeZoneMinute = 0;
                }
                config.Timezone[1] = timeZoneMinute;
                // DST
                config.DST = buffer[22] == 0x01 ? 1 : 0;
                // Time format
                config.TimeFormat = 0;
                if (buffer[23] == 0x1A)
                {
                    config.TimeFormat = 1;
                }
                else if (buffer[23] == 0x01)
                {
                    config.TimeFormat = 2;
                }
                // Device time
                try
                {
                    var deviceYear = Convert.ToString(buffer[24] + 1980);
                    var deviceMonth = Convert.ToString(buffer[25]);
                    var deviceDay = Convert.ToString(buffer[26]);
                    var deviceHour = Convert.ToString(buffer[27]);
                    var deviceMinute = Convert.ToString(buffer[28]);
                    var deviceSecond = Convert.ToString(buffer[29]);
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(deviceYear + "/" + deviceMonth + "/" + deviceDay + " " + deviceHour + ":" + deviceMinute + ":" + deviceSecond));
                }
                catch (Exception ex)
                {
                }
                // Temperature calibration
                var tempCalibration = Convert.ToInt16(BitConverter.ToString(buffer, 31, 1).PadLeft(2, '0') + "" + BitConverter.ToString(buffer, 30, 1).PadLeft(2, '0'), 16);
                // Same two's-complement calibration decoding as U09. For example, bytes 31 = 0x00
                // and 30 = 0x0F give 15, so 1.5.
                config.TemperatureCalibration = Convert.ToDouble(tempCalibration) / 10;
                // LCD
                config.LCD = Convert.ToInt32(buffer[34]);
                // PDF language
                if (buffer[35] == 0x1A)
                {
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
                // Chart
                config.ChartSet = (int)ChartSets.Image;
                if (buffer[36] == 0x1A)
                {
                    config.ChartSet = (int)ChartSets.LineChart;
                }
                // Task Mode
                config.FileType = (int)FileTypes.Canonical;
                // Byte 37 maps 0x01 to Simple, 0x02 to Condensed and anything else to Canonical.
                if (buffer[37] == 0x01)
                {
                    config.FileType = (int)FileTypes.Simple;
                }
                else if (buffer[37] == 0x02)
                {
                    config.FileType = (int)FileTypes.Condensed;
                }
                //报告未手动停止录制
                config.PdfTempStop = 0;
                if (buffer[39] == (byte)0x01)
                {
                    config.PdfTempStop = 1;
                }
                // Temperature alarm - first group
                var address = 0x0040;
                // Each group is 16 bytes long, the first at 0x40 and the second at 0x50. Flags are
                // at +0 and +8, types at +1 and +9, and values at +2/+3 and +10/+11. Delays are
                // 4-byte values at +4 and +12, where U09 uses 2 bytes.
                var alarmSetting = new AlarmSetting();
                alarmSetting.L_Enable = buffer[address] == 0x1A;
                alarmSetting.L_AlarmType = buffer[address + 1] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                Double tempValue = buffer[address + 3] * 256 + buffer[address + 2];
                if (tempValue > 32767)
                {
                    tempValue = (tempValue - 65536) / 10;
                }
                else
                {
                    tempValue = tempValue / 10;
                }
                alarmSetting.L = tempValue;
                // BitConverter reads in the host byte order, which is little-endian on common
                // Windows machines. Bytes 2C 01 00 00 then give 300.
                alarmSetting.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(buffer.CloneRange(address + 4, 4), 0));
                alarmSetting.H_Enable = buffer[address + 8] == 0x1A;
                alarmSetting.H_AlarmType = buffer[address + 9] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                tempValue = buffer[address + 11] * 256 + buffer[address + 10];
                if (tempValue > 32767)
                {
                    tempValue = (tempValue - 65536) / 10;
                }
                else
                {
                    tempValue = tempValue / 10;
                }
                alarmSetting.H = tempValue;
                alarmSetting.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(buffer.CloneRange(address + 12, 4), 0));
                // Temperature alarm - second group
                address = 0x0050;
                // The second group repeats the first group's decoding at offset 0x50.
                var alarmSetting2 = new AlarmSetting();
                alarmSetting2.L_Enable = buffer[address] == 0x1A;
                alarmSetting2.L_AlarmType = buffer[address + 1] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                tempValue = buffer[address + 3] * 256 + buffer[address + 2];
                if (tempValue > 32767)
                {
                    tempValue = (tempValue - 65536) / 10;
                }
                else
                {
                    tempValue = tempValue / 10;
                }
                alarmSetting2.L = tempValue;
                alarmSetting2.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(buffer.CloneRange(address + 4, 4), 0));
                alarmSetting2.H_Enable = buffer[address + 8] == 0x1A;
                alarmSetting2.H_AlarmType = buffer[address + 9] == 0x1A ? (int)AlarmTypes.Multiple : (int)AlarmTypes.OneTime;
                tempValue = buffer[address + 11] * 256 + buffer[address + 10];
                if (tempValue > 32767)
                {
                    tempValue = (tempValue - 65536) / 10;
                }
                else
                {
                    tempValue = tempValue / 10;
                }
                alarmSetting2.H = tempValue;
                alarmSetting2.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(buffer.CloneRange(address + 12, 4), 0));
                config.TemperatureAlarmList = new List<AlarmSetting>();
                config.TemperatureAlarmList.Add(alarmSetting);
                config.TemperatureAlarmList.Add(alarmSetting2);
                // Data storage record
                config.LogDay = Convert.ToInt32(BitConverter.ToUInt16(buffer.CloneRange(96, 2), 0));
                // Report encrypted
                config.PDFPassword = Encoding.ASCII.GetString(buffer.CloneRange(98, 6));
                // Task name
                config.Description = "";
                // The task name ends at the first zero byte within bytes 128-247, and all 120
                // bytes are used when there is none.
                var taskData = buffer.CloneRange(128, 120);
                var taskDataIndex = taskData.IndexOf<byte>(0x00, 0, taskData.Length);
                if (taskDataIndex < 0) taskDataIndex = taskData.Length;
                if (taskDataIndex > 0)
                {
                    // Unlike U05, the language here comes from byte 35, so Japanese or Chinese
                    // names can decode correctly.
                    if (config.PDFLanguage == "zh-CN")
                    {
                        config.Description = Encoding.Default.GetString(taskData.CloneRange(0, taskDataIndex));
                    }
                    else if (config.PDFLanguage == "ja")
                    {
                        config.Description = Encoding.GetEncoding("shift_jis").GetString(taskData.CloneRange(0, taskDataIndex));
                    }
                    else
                    {
                        config.Description = Encoding.ASCII.GetString(taskData.CloneRange(0, taskDataIndex));
                    }
                }
                // The clone is cached and the cached reference is returned, as in the other
                // readers.
                _DeviceConfig = (DeviceConfig)config.Clone();
                return this._DeviceConfig;
            }
            catch (Exception ex)
            {
                // Any exception during decoding, such as an overflow in Convert.ToInt32 for a
                // 32-bit interval above int.MaxValue, is logged here and gives null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_U07 => " + ex.Message);
                return null;
            }
        }
    }
}
