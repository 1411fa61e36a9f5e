/*
 * Converts between a DeviceConfig and the raw configuration bytes of a TempU04 device, and moves
 * those bytes over USB through the USBManager singleton. GetDeviceConfig_U04_v4 reads a 304-byte
 * block, decodes it field by field into a DeviceConfig, and caches a clone in _DeviceConfig.
 * SetDeviceConfig_U04 builds a fresh 104-byte block for one layout. SetDeviceConfig_U04_v4 reads
 * the current 304-byte block, overwrites the fields it manages and writes the block back to the
 * address it read from. Both setters then re-read the device through GetDeviceConfig and return
 * true only when the compared fields match what was requested, so a false result can mean a failed
 * write or a mismatch.
 */
using System;
using System.Collections.Generic;
using System.Text;
using TempManage.Model;
using TempManage.Utils;

using TZONE.USBLibrary;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Returns null when no TempU04 device is bound, when the USB read fails, or when an
        /// exception escapes the outer try. Otherwise every field is decoded from fixed offsets in
        /// the block. Bad date bytes are skipped quietly by the inner try blocks, so a partly
        /// filled config can still be returned.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U04_v4()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU04)
            {
                return null;
            }

            try
            {
                byte[] cmdData = null;
                // The buffer is 304 bytes, the same size that SetDeviceConfig_U04_v4 reads,
                // modifies and writes back.
                cmdData = new byte[304];
                if (!USBManager.GetInstance().Read(0xEC, 258048, ref cmdData))
                {
                    return null;
                }

                var config = new DeviceConfig(_Device);
                // 模式 0:摄氏 1:华氏
                if (cmdData[3] == 1)
                {
                    config.TemperatureUnit = 1;
                }

                //是否启用 0启用
                if (cmdData[4] == 0) config.StartTime = -1;
                else config.StartTime = 0;

                //按键 0不允许 1启用
                config.IsButtonStop = false;
                if (cmdData[5] == 1) config.IsButtonStop = true;

                //自动重启 0启用
                config.RepeateStart = 0;
                // The flag is stored inverted: a device byte of 0 means RepeateStart = 1, and any
                // other value leaves it at 0.
                if (cmdData[6] == 0) config.RepeateStart = 1;

                //记录间隔 S
                config.Interval = Convert.ToInt32(BitConverter.ToUInt32(cmdData.CloneRange(8, 4), 0));
                //开始延迟 H
                config.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(cmdData.CloneRange(12, 2), 0)) * 60;

                // If the start-date bytes do not form a valid date, Convert.ToDateTime throws and
                // the catch leaves StartTime at 0.
                try
                {
                    if (cmdData[4] == 1)
                    {
                        // The year byte is an offset from 1980. A zero byte is replaced by a fixed
                        // fallback year, so an unset date still parses.
                        string year = cmdData[14] > 0 ? Convert.ToString(cmdData[14] + 1980) : "2018";
                        string month = Convert.ToString(cmdData[15]).PadLeft(2, '0');
                        string day = Convert.ToString(cmdData[16]).PadLeft(2, '0');
                        string hour = Convert.ToString(cmdData[17]).PadLeft(2, '0');
                        string minute = Convert.ToString(cmdData[18]).PadLeft(2, '0');
                        string second = Convert.ToString(cmdData[19]).PadLeft(2, '0');
                        // The text is rebuilt from integers and parsed by Convert.ToDateTime with
                        // the current culture's rules. GetTimestamp then turns it into the numeric
                        // form used for StartTime.
                        config.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(
                            Convert.ToInt32(year) + "/" + Convert.ToInt32(month) + "/" + Convert.ToInt32(day) + " " + Convert.ToInt32(hour) + ":" + Convert.ToInt32(minute) + ":" + Convert.ToInt32(second)));
                    }
                }
                catch (Exception)
                {

                }



                //时区±
                int timeZone = 0;
                // Byte 20 is a signed hour offset. 0 gives 0, values 244..255 become negative (248
                // → -8), and 1..12 are used as they are. Any other value (13..243) leaves timeZone
                // at 0.
                if (cmdData[20] == 0)
                {
                    timeZone = 0;
                }
                else if (cmdData[20] >= 244)
                {
                    timeZone = (256 - cmdData[20]) * (-1);
                }
                else if (cmdData[20] <= 12)
                {
                    timeZone = cmdData[20];
                }
                config.Timezone[0] = timeZone;

                // Byte 21 holds the extra minutes of the time zone and is stored as read.
                int minuteZone = Convert.ToInt32(cmdData[21]);
                if (minuteZone < 0 && minuteZone > 60) minuteZone = 0;
                config.Timezone[1] = minuteZone;

                // Only an exact 1 turns DST on. Any other byte value counts as off.
                config.DST = cmdData[22] == 1 ? 1 : 0;

                //时间格式
                config.TimeFormat = 0;
                // Byte 23 maps 0x1A to TimeFormat 1 and 0x01 to TimeFormat 2. Any other value
                // stays 0, which is the same mapping the setters write.
                if (cmdData[23] == 0x1A)
                {
                    config.TimeFormat = 1;
                }
                else if (cmdData[23] == 0x01)
                {
                    config.TimeFormat = 2;
                }

                // Bytes 24..29 hold the device clock with the same 1980 year offset. If parsing
                // fails, DeviceDateTime keeps whatever value the new DeviceConfig had.
                try
                {
                    string year = Convert.ToString(cmdData[24] + 1980);
                    string month = Convert.ToString(cmdData[25]);
                    string day = Convert.ToString(cmdData[26]);
                    string hour = Convert.ToString(cmdData[27]);
                    string minute = Convert.ToString(cmdData[28]);
                    string second = Convert.ToString(cmdData[29]);
                    config.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + minute + ":" + second));

                }
                catch (Exception)
                {

                }


                //温度校正值
                short temperatureCalibration = Convert.ToInt16(BitConverter.ToString(cmdData, 31, 1).PadLeft(2, '0') + BitConverter.ToString(cmdData, 30, 1).PadLeft(2, '0'), 16);
                // Bytes 30 (low) and 31 (high) become a four-digit hex string, high byte first,
                // which is parsed as a signed 16-bit count of tenths. For example, 0x0F,0x00 gives
                // "000F" = 15 → 1.5, and 0xF6,0xFF gives "FFF6" = -10 → -1.0.
                config.TemperatureCalibration = Convert.ToDouble(temperatureCalibration) / 10;

                config.LCD = Convert.ToInt32(cmdData[34]);

                //PDF语言
                if (cmdData[35] == 0x1A)
                {
                    // Byte 35 selects the language: 0x1A gives ja, 0x3E gives zh-CN, and anything
                    // else gives en-US. The result also picks the text encoding used to decode the
                    // description further down.
                    config.PDFLanguage = "ja";
                }
                else if (cmdData[35] == 0x3E)
                {
                    config.PDFLanguage = "zh-CN";
                }
                else
                {
                    config.PDFLanguage = "en-US";
                }

                // Bytes 36, 37 and 39 are decoded the same way. Each recognised code maps to a
                // number, and anything unrecognised falls back to 0.
                config.ChartSet = 0;
                if (cmdData[36] == 0x1A)
                {
                    config.ChartSet = 1;
                }

                config.FileType = 0;
                if (cmdData[37] == 0x01)
                {
                    config.FileType = 1;
                }
                else if (cmdData[37] == 0x02)
                {
                    config.FileType = 2;
                }

                config.PdfTempStop = 0;
                if (cmdData[39] == 0x01)
                {
                    config.PdfTempStop = 1;
                }

                // Each alarm occupies a 16-byte block. Bytes 0-1 are the low enable and type (0x1A
                // means on/1), bytes 2-3 the low threshold, and bytes 4-7 the low delay. Bytes
                // 8-15 repeat this layout for the high side.
                int start = 64;
                var la1 = new AlarmSetting();
                la1.L_Enable = cmdData[start] == 0x1A ? true : false;
                la1.L_AlarmType = cmdData[start + 1] == 0x1A ? 1 : 0;
                double num;
                // Thresholds are little-endian 16-bit two's-complement tenths. For example,
                // 0xFA,0x00 = 250 → 25.0, and 0x38,0xFF = 65336 > 32767 → (65336 − 65536)/10 =
                // −20.0.
                num = (double)(cmdData[start + 3] * 256 + cmdData[start + 2]);
                if (num > 32767)
                {
                    num = (num - 65536) / 10;
                }
                else
                {
                    num = num / 10;
                }
                la1.L = num;
                // The four delay bytes are read as an unsigned 32-bit value and widened to long.
                la1.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(cmdData.CloneRange(start + 4, 4), 0));


                la1.H_Enable = cmdData[start + 8] == 0x1A ? true : false;
                la1.H_AlarmType = cmdData[start + 9] == 0x1A ? 1 : 0;
                num = (double)(cmdData[start + 11] * 256 + cmdData[start + 10]);
                if (num > 32767)
                {
                    num = (num - 65536) / 10;
                }
                else
                {
                    num = num / 10;
                }
                la1.H = num;
                la1.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(cmdData.CloneRange(start + 12, 4), 0));


                // The second alarm block at offset 80 uses exactly the same layout as the first
                // block at 64.
                int start1 = 80;
                var la2 = new AlarmSetting();
                la2.L_Enable = cmdData[start1] == 0x1A ? true : false;
                la2.L_AlarmType = cmdData[start1 + 1] == 0x1A ? 1 : 0;
                num = (double)(cmdData[start1 + 3] * 256 + cmdData[start1 + 2]);
                if (num > 32767)
                {
                    num = (num - 65536) / 10;
                }
                else
                {
                    num = num / 10;
                }
                la2.L = num;
                la2.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(cmdData.CloneRange(start1 + 4, 4), 0));


                la2.H_Enable = cmdData[start1 + 8] == 0x1A ? true : false;
                la2.H_AlarmType = cmdData[start1 + 9] == 0x1A ? 1 : 0;
                num = (double)(cmdData[start1 + 11] * 256 + cmdData[start1 + 10]);
                if (num > 32767)
                {
                    num = (num - 65536) / 10;
                }
                else
                {
                    num = num / 10;
                }
                la2.H = num;
                la2.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(cmdData.CloneRange(start1 + 12, 4), 0));

                // The list always holds two entries, the block at 64 first and the block at 80
                // second. The setters compare alarms by these positions.
                config.TemperatureAlarmList = new List<AlarmSetting>();
                config.TemperatureAlarmList.Add(la1);
                config.TemperatureAlarmList.Add(la2);

                // Bytes 96..97 hold LogDay as an unsigned 16-bit value.
                config.LogDay = Convert.ToInt32(BitConverter.ToUInt16(cmdData.CloneRange(96, 2), 0));

                // All six bytes at 98..103 are decoded as ASCII, so zero padding ends up as '\0'
                // characters in the string.
                config.PDFPassword = Encoding.ASCII.GetString(cmdData.CloneRange(98, 6));

                config.Description = "";

                // The description field is 120 bytes (128..247). The text ends at the position
                // IndexOf reports; when it reports none (negative), all 120 bytes are used.
                var descriptionByte = cmdData.CloneRange(128, 120);
                int index = descriptionByte.IndexOf<byte>(0, 0, descriptionByte.Length);
                if (index < 0) index = descriptionByte.Length;
                if (index > 0)
                {
                    // The encoding follows PDFLanguage: Encoding.Default for zh-CN, Shift-JIS for
                    // ja, and ASCII otherwise. The setters pick the encoding the same way.
                    if (config.PDFLanguage == "zh-CN")
                    {
                        config.Description = Encoding.Default.GetString(descriptionByte.CloneRange(0, index));
                    }
                    else if (config.PDFLanguage == "ja")
                    {
                        config.Description = Encoding.GetEncoding("shift_jis").GetString(descriptionByte.CloneRange(0, index));
                    }
                    else
                    {
                        config.Description = Encoding.ASCII.GetString(descriptionByte.CloneRange(0, index));
                    }
                }

                // A clone is cached in _DeviceConfig. The caller receives that cached instance
                // itself, not a further copy.
                _DeviceConfig = (DeviceConfig)config.Clone();
                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                // Any exception outside the inner date blocks, such as an index or encoding error,
                // is logged and turned into a null result.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " GetDeviceConfig_U04_v4 => " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Encodes one config into a fresh 104-byte block, writes it to address 98304 and then
        /// verifies it by reading back. Returns false when the device is missing, the write fails,
        /// any compared field differs, or anything throws.
        /// </summary>
        private bool SetDeviceConfig_U04(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU04)
            {
                return false;
            }

            try
            {
                // The buffer starts all zero and is not pre-read from the device, so every byte
                // not set below is written as zero.
                byte[] cmdData = new byte[104];

                // Bytes 0..2 are a fixed prefix that both setters write before the fields.
                cmdData[0] = 0x5A;
                cmdData[1] = 0xA5;
                cmdData[2] = 0x01;

                // 模式 0:摄氏 1:华氏
                if (config.TemperatureUnit == 1)
                {
                    cmdData[3] = 0x01;
                }
                else
                {
                    cmdData[3] = 0x00;
                }

                int delay = 0;
                // Only the first alarm in the list is encoded in this layout.
                if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                {
                    var la = config.TemperatureAlarmList[0];
                    //警报高温
                    if (la.H_Enable && la.H > -1000d)
                    {
                        // The threshold becomes rounded tenths, stored little-endian. For example,
                        // 25.04 → 250.4 → 250 → 0xFA,0x00.
                        short high = Convert.ToInt16(Math.Round((Convert.ToDouble(la.H)) * 10, 0));
                        cmdData[4] = (byte)(high);
                        cmdData[5] = (byte)(high >> 8);
                        delay = (int)la.H_DelayTime;
                    }
                    //警报低温
                    if (la.L_Enable && la.L > -1000d)
                    {
                        short low = (Convert.ToInt16(Math.Round((Convert.ToDouble(la.L)) * 10, 0)));
                        cmdData[6] = (byte)(low);
                        cmdData[7] = (byte)(low >> 8);
                        // Bytes 16..17 carry a single shared delay. The high-alarm delay wins, and
                        // the low delay is used only when the high one left delay at 0.
                        if (delay == 0)
                        {
                            delay = (int)la.L_DelayTime;
                        }
                    }
                }

                //记录间隔
                var interval = config.Interval;
                // The interval is split into low and high bytes. For example, 600 gives 600 −
                // 2·256 = 88 (0x58) and 2.
                cmdData[12] = (byte)(interval - ((interval / 256) * 256));
                cmdData[13] = (byte)(interval / 256);

                //开始延迟
                Int16 DelayTime = Convert.ToInt16((config.DelayTime / 60));
                // Integer division by 60 drops any remainder (150 → 2), and only the low byte is
                // stored.
                cmdData[14] = (byte)(DelayTime);

                //时区±
                int timeZone = config.Timezone[0];
                // Positive offsets are stored as they are. Zero or negative offsets are stored as
                // 256 + value, so -5 → 251 and 0 → 256, which truncates to 0.
                if (timeZone > 0)
                {
                    cmdData[15] = (byte)(timeZone);
                }
                else
                {
                    cmdData[15] = (byte)(256 + timeZone);
                }
                cmdData[16] = (byte)(delay);
                cmdData[17] = (byte)(delay >> 8);

                cmdData[18] = 0x00;
                if (config.IsButtonStop)
                {
                    cmdData[18] = 0x01;
                }

                cmdData[19] = 0x00;
                // This layout has a code only for zh-CN. Every other language is written as 0.
                if (config.PDFLanguage == "zh-CN")
                {
                    cmdData[19] = 0x3E;
                }
                var startTime = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                cmdData[20] = (byte)(startTime.Year - 188);//年
                cmdData[21] = (byte)(startTime.Month);//月
                cmdData[22] = (byte)(startTime.Day);//日
                cmdData[23] = (byte)(startTime.Hour);//时
                cmdData[24] = (byte)(startTime.Minute);//分
                cmdData[25] = (byte)(startTime.Second);//秒
                cmdData[28] = (byte)(config.Timezone[1]);

                // The time format uses the same codes as byte 23 of the 304-byte layout.
                if (config.TimeFormat == 2)
                {
                    cmdData[29] = 0x01;
                }
                else if (config.TimeFormat == 1)
                {
                    cmdData[29] = 0x1A;
                }
                else
                {
                    cmdData[29] = 0x00;
                }

                cmdData[30] = 0x00;
                if (config.ChartSet == 1)
                {
                    cmdData[30] = 0x1A;
                }

                // Convert.ToInt32 rounds half to even, so 1.25 → 12.5 → 12. A value of -1.5 → -15
                // is stored as 0xF1,0xFF.
                short temperatureCalibration = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                cmdData[32] = (byte)(temperatureCalibration);
                cmdData[33] = (byte)(temperatureCalibration >> 8);

                // A StartTime of 0 or -1 leaves bytes 36..41 at zero.
                if (config.StartTime > 0)
                {
                    startTime = DateTimeUtil.GetDateTime(config.StartTime);
                    cmdData[36] = (byte)(startTime.Year - 188);//年
                    cmdData[37] = (byte)(startTime.Month);//月
                    cmdData[38] = (byte)(startTime.Day);//日
                    cmdData[39] = (byte)(startTime.Hour);//时
                    cmdData[40] = (byte)(startTime.Minute);//分
                    cmdData[41] = (byte)(startTime.Second);//秒
                }

                // An LCD value of -1 means the byte is not set and stays 0.
                if (config.LCD > -1) cmdData[42] = (byte)(config.LCD);

                // The flag is 1 for StartTime 0 or a timestamp, and 0 only when StartTime is
                // negative.
                cmdData[43] = (byte)(config.StartTime > -1 ? 1 : 0);

                byte[] descriptionByte = null;

                if (config.PDFLanguage == "zh-CN")
                    descriptionByte = Encoding.Default.GetBytes(config.Description);
                else
                    descriptionByte = Encoding.ASCII.GetBytes(config.Description);




                if (descriptionByte != null)
                {
                    // The description starts at byte 48 with no length cap. Text longer than 56
                    // encoded bytes runs past the 104-byte buffer, throws, and the catch returns
                    // false.
                    for (int i = 0; i < descriptionByte.Length; i++)
                    {
                        cmdData[48 + i] = descriptionByte[i];
                    }
                }

                if (!USBManager.GetInstance().Write(0xCE, 98304, cmdData))
                {
                    return false;
                }

                // Verification re-reads through GetDeviceConfig. If that returns null, the
                // property access throws and the catch turns it into false.
                var lastConfig = GetDeviceConfig();
                if (lastConfig.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }

                // The first alarm is compared only when both the device and the request have one.
                // IsSame decides whether they match.
                if (lastConfig.TemperatureAlarmList != null && lastConfig.TemperatureAlarmList.Count > 0)
                {
                    var la = lastConfig.TemperatureAlarmList[0];
                    if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                    {
                        if (!la.IsSame(config.TemperatureAlarmList[0]))
                        {
                            return false;
                        }
                    }
                }

                if (lastConfig.Interval != config.Interval)
                {
                    return false;
                }

                if (lastConfig.DelayTime != config.DelayTime)
                {
                    return false;
                }

                if (lastConfig.Timezone[0] != config.Timezone[0] || lastConfig.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }

                if (lastConfig.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                // The device clock may differ from the requested DeviceDateTime by at most 5000
                // timestamp units and still pass.
                if (Math.Abs(lastConfig.DeviceDateTime - config.DeviceDateTime) > 5 * 1000)
                {
                    return false;
                }

                if (lastConfig.TimeFormat != config.TimeFormat)
                {
                    return false;
                }
                if (lastConfig.ChartSet != config.ChartSet)
                {
                    return false;
                }

                // This is an exact double comparison. Both sides pass through whole tenths, so
                // values finer than 0.1 will not match.
                if (lastConfig.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }

                if (lastConfig.StartTime != config.StartTime)
                {
                    return false;
                }
                // LCD is compared only when the request set it, meaning any value other than -1.
                if (config.LCD > -1 && lastConfig.LCD != config.LCD)
                {
                    return false;
                }
                if (lastConfig.Description != config.Description)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_U04 => " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Performs a read-modify-write of the 304-byte block at address 258048, the same block
        /// GetDeviceConfig_U04_v4 decodes. It then verifies the result through GetDeviceConfig.
        /// Returns false on a missing device, a failed read or write, a mismatch, or any exception.
        /// </summary>
        private bool SetDeviceConfig_U04_v4(DeviceConfig config)
        {
            if (_Device == null || _Device.DType != DeviceType.TempU04)
            {
                return false;
            }

            try
            {
                byte[] cmdData = new byte[304];

                // Pre-reading keeps the device's current value in every byte this method does not
                // assign. A failed read returns false before anything is written.
                if (!USBManager.GetInstance().Read(0xEC, 258048, ref cmdData))
                {
                    return false;
                }

                cmdData[0] = 0x5A;
                cmdData[1] = 0xA5;
                cmdData[2] = 0x01;

                // 模式 0:摄氏 1:华氏
                cmdData[3] = 0x00;
                if (config.TemperatureUnit == 1)
                {
                    cmdData[3] = 0x01;
                }

                // 启动
                cmdData[4] = 0x00;
                // The start flag is set only for a positive StartTime. StartTime 0 and -1 both
                // write 0x00.
                if (config.StartTime > 0)
                {
                    cmdData[4] = 0x01;
                }

                // 按钮开停
                cmdData[5] = 0x00;
                if (config.IsButtonStop)
                {
                    cmdData[5] = 0x01;
                }

                // 自动重启动
                cmdData[6] = 0x01;
                // The auto-restart byte is inverted, mirroring the read side: RepeateStart 1 is
                // written as 0x00.
                if (config.RepeateStart == 1)
                {
                    cmdData[6] = 0x00;
                }

                // 记录间隔
                var temp = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                // Convert.ToUInt32 throws on a negative interval, which leads to false. The bytes
                // are in host order, matching how the reader decodes them.
                cmdData[8] = temp[0];
                cmdData[9] = temp[1];
                cmdData[10] = temp[2];
                cmdData[11] = temp[3];

                //开始延时
                UInt16 delayTime = Convert.ToUInt16((config.DelayTime / 60));
                // Stored as a 16-bit little-endian value of DelayTime/60. For example, 150 → 2, so
                // the remainder is lost and the read side returns 120.
                cmdData[12] = (byte)(delayTime);
                cmdData[13] = (byte)(delayTime >> 8);

                // The start date is cleared first, so a non-positive StartTime leaves all six
                // bytes zero.
                cmdData[14] = 0x00;
                cmdData[15] = 0x00;
                cmdData[16] = 0x00;
                cmdData[17] = 0x00;
                cmdData[18] = 0x00;
                cmdData[19] = 0x00;
                if (config.StartTime > 0)
                {
                    var startTime = DateTimeUtil.GetDateTime(config.StartTime);
                    // The year is stored as an offset from 1980, which the reader adds back.
                    cmdData[14] = (byte)(startTime.Year - 1980);//年
                    cmdData[15] = (byte)(startTime.Month);//月
                    cmdData[16] = (byte)(startTime.Day);//日
                    cmdData[17] = (byte)(startTime.Hour);//时
                    cmdData[18] = (byte)(startTime.Minute);//分
                    cmdData[19] = (byte)(startTime.Second);//秒
                }
                //时区±
                int timeZone = config.Timezone[0];
                // Uses the same encoding as the 104-byte layout: -8 → 248, which the reader maps
                // back to -8 because it is at least 244.
                if (timeZone > 0)
                {
                    cmdData[20] = (byte)(timeZone);
                }
                else
                {
                    cmdData[20] = (byte)(256 + timeZone);
                }
                cmdData[21] = (byte)(config.Timezone[1]);



                cmdData[22] = 0x00;
                if (config.DST == 1)
                {
                    cmdData[22] = 0x01;
                }

                cmdData[23] = 0x00;
                if (config.TimeFormat == 1)
                {
                    cmdData[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    cmdData[23] = 0x01;
                }

                // The device clock is zeroed unless DeviceDateTime is positive, and is then filled
                // with the same 1980 year offset.
                cmdData[24] = 0x00;
                cmdData[25] = 0x00;
                cmdData[26] = 0x00;
                cmdData[27] = 0x00;
                cmdData[28] = 0x00;
                cmdData[29] = 0x00;
                if (config.DeviceDateTime > 0)
                {
                    var deviceTime = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    cmdData[24] = (byte)(deviceTime.Year - 1980);//年
                    cmdData[25] = (byte)(deviceTime.Month);//月
                    cmdData[26] = (byte)(deviceTime.Day);//日
                    cmdData[27] = (byte)(deviceTime.Hour);//时
                    cmdData[28] = (byte)(deviceTime.Minute);//分
                    cmdData[29] = (byte)(deviceTime.Second);//秒
                }



                //温度校正值
                short temperatureCalibration = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                // The calibration is written little-endian. The reader's high-byte-first hex parse
                // recovers the same signed value.
                cmdData[30] = (byte)(temperatureCalibration);
                cmdData[31] = (byte)(temperatureCalibration >> 8);


                if (config.LCD > -1) cmdData[34] = (byte)(config.LCD);


                //语言
                cmdData[35] = 0x00;
                // 0x3E means zh-CN and 0x1A means ja. Any other language is written as 0x00, which
                // the reader decodes as en-US.
                if (config.PDFLanguage == "zh-CN")
                {
                    cmdData[35] = 0x3E;
                }
                else if (config.PDFLanguage == "ja")
                {
                    cmdData[35] = 0x1A;
                }

                //规格
                cmdData[36] = 0x00;
                if (config.ChartSet == 1)
                {
                    cmdData[36] = 0x1A;
                }

                cmdData[37] = 0x00;
                // FileType 1 and 2 are written as their own values. Anything else is written as 0.
                if (config.FileType == 1)
                {
                    cmdData[37] = 1;
                }
                else if (config.FileType == 2)
                {
                    cmdData[37] = 2;
                }

                cmdData[39] = 0x00;
                if (config.PdfTempStop == 1)
                {
                    cmdData[39] = 0x01;
                }




                // Each 8-byte half has only its first six bytes cleared: enable, type, threshold
                // and the low two delay bytes. The top two delay bytes keep the values read from
                // the device unless an enabled alarm below rewrites the whole half.
                int start = 64;
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start + 8 + i] = 0x00;
                }
                int start1 = 80;
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start1 + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start1 + 8 + i] = 0x00;
                }

                // Each enabled side writes 0x1A, its type code, the threshold and a 32-bit delay,
                // mirroring the decoder's layout.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        var la1 = config.TemperatureAlarmList[0];
                        if (la1.L_Enable)
                        {
                            cmdData[start] = 0x1A;
                            cmdData[start + 1] = la1.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            // Convert.ToInt16 rounds half to even and throws beyond about ±3276.7,
                            // which the catch turns into false. For example, -20.5 → -205 →
                            // 0x33,0xFF.
                            short value = Convert.ToInt16(la1.L * 10);
                            cmdData[start + 2] = (byte)(value);
                            cmdData[start + 3] = (byte)(value >> 8);
                            // The delay is cast to int and written as four little-endian bytes,
                            // which the reader takes back as an unsigned 32-bit value.
                            int delay = (int)la1.L_DelayTime;
                            cmdData[start + 4] = (byte)(delay);
                            cmdData[start + 5] = (byte)(delay >> 8);
                            cmdData[start + 6] = (byte)(delay >> 16);
                            cmdData[start + 7] = (byte)(delay >> 24);
                        }
                        if (la1.H_Enable)
                        {
                            cmdData[start + 8] = 0x1A;
                            cmdData[start + 9] = la1.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short value = Convert.ToInt16(la1.H * 10);
                            cmdData[start + 10] = (byte)(value);
                            cmdData[start + 11] = (byte)(value >> 8);
                            int delay = (int)la1.H_DelayTime;
                            cmdData[start + 12] = (byte)(delay);
                            cmdData[start + 13] = (byte)(delay >> 8);
                            cmdData[start + 14] = (byte)(delay >> 16);
                            cmdData[start + 15] = (byte)(delay >> 24);
                        }
                    }
                    // The block at 80 is filled only when the list has a second alarm. Otherwise
                    // it stays cleared.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        var la2 = config.TemperatureAlarmList[1];
                        if (la2.L_Enable)
                        {
                            cmdData[start1] = 0x1A;
                            cmdData[start1 + 1] = la2.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short value = Convert.ToInt16(la2.L * 10);
                            cmdData[start1 + 2] = (byte)(value);
                            cmdData[start1 + 3] = (byte)(value >> 8);
                            int delay = (int)la2.L_DelayTime;
                            cmdData[start1 + 4] = (byte)(delay);
                            cmdData[start1 + 5] = (byte)(delay >> 8);
                            cmdData[start1 + 6] = (byte)(delay >> 16);
                            cmdData[start1 + 7] = (byte)(delay >> 24);
                        }
                        if (la2.H_Enable)
                        {
                            cmdData[start1 + 8] = 0x1A;
                            cmdData[start1 + 9] = la2.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;
                            short value = Convert.ToInt16(la2.H * 10);
                            cmdData[start1 + 10] = (byte)(value);
                            cmdData[start1 + 11] = (byte)(value >> 8);
                            int delay = (int)la2.H_DelayTime;
                            cmdData[start1 + 12] = (byte)(delay);
                            cmdData[start1 + 13] = (byte)(delay >> 8);
                            cmdData[start1 + 14] = (byte)(delay >> 16);
                            cmdData[start1 + 15] = (byte)(delay >> 24);
                        }
                    }
                }

                // The blocks at 272 and 288 are cleared with the same six-bytes-per-half pattern
                // and are not filled afterwards.
                int start2 = 272;
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start2 + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start2 + 8 + i] = 0x00;
                }
                int start3 = 288;
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start3 + i] = 0x00;
                }
                for (int i = 0; i < 6; i++)
                {
                    cmdData[start3 + 8 + i] = 0x00;
                }



                cmdData[96] = 0x00;
                cmdData[97] = 0x00;
                // A LogDay of 0 or less writes zero.
                if (config.LogDay > 0)
                {
                    Int16 logDay = Convert.ToInt16(config.LogDay);
                    cmdData[96] = (byte)(logDay);
                    cmdData[97] = (byte)(logDay >> 8);
                }

                for (int i = 0; i < 6; i++)
                {
                    cmdData[98 + i] = 0x00;
                }
                // The password bytes are cleared, and a password is stored only when it has
                // exactly six characters and is not blank. Any other value leaves the field all
                // zero.
                if (!string.IsNullOrWhiteSpace(config.PDFPassword) && config.PDFPassword.Length == 6)
                {
                    byte[] pws = Encoding.ASCII.GetBytes(config.PDFPassword);
                    for (int i = 0; i < 6; i++)
                    {
                        if (i < pws.Length)
                        {
                            cmdData[98 + i] = pws[i];
                        }
                        else
                        {
                            cmdData[98 + i] = 0x00;
                        }
                    }
                }


                byte[] descriptionByte = null;
                // The encoding is chosen by PDFLanguage, using the same rule the reader uses to
                // decode the description.
                if (config.PDFLanguage == "zh-CN")
                {
                    descriptionByte = Encoding.Default.GetBytes(config.Description);
                }
                else if (config.PDFLanguage == "ja")
                {
                    descriptionByte = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    descriptionByte = Encoding.ASCII.GetBytes(config.Description);
                }



                if (descriptionByte != null)
                {
                    // Text longer than the 120-byte field is cut to 120 bytes.
                    if (descriptionByte.Length > 120)
                    {
                        Array.Resize(ref descriptionByte, 120);
                    }
                    descriptionByte.CopyTo(cmdData, 128);
                    // A single zero byte goes right after the text so the reader can find its end.
                    // For 120 bytes of text it lands at 248, just outside the field.
                    var lenByte = new byte[1];
                    lenByte.CopyTo(cmdData, 128 + descriptionByte.Length);
                }
                // The rest of the field is zeroed after the terminator. For example, 10 bytes of
                // text leave the terminator at 138 and zeros at 139..248.
                int len = 120 - descriptionByte.Length;
                if (len > 0)
                {
                    for (int i = 0; i < len; i++)
                    {
                        cmdData[128 + descriptionByte.Length + 1 + i] = 0x00;
                    }
                }
                // The block is written back to the same address it was read from.
                if (!USBManager.GetInstance().Write(0xCE, 258048, cmdData))
                {
                    return false;
                }

                // A null result from GetDeviceConfig throws on access, and the catch turns it into
                // false.
                var lastConfig = GetDeviceConfig();
                if (lastConfig.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }

                // Each alarm position is compared only when both the device and the request have
                // an entry there.
                if (lastConfig.TemperatureAlarmList != null)
                {
                    if (lastConfig.TemperatureAlarmList.Count > 0)
                    {
                        var la1 = lastConfig.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            if (!la1.IsSame(config.TemperatureAlarmList[0]))
                            {
                                return false;
                            }
                        }
                    }
                    if (lastConfig.TemperatureAlarmList.Count > 1)
                    {
                        var la2 = lastConfig.TemperatureAlarmList[1];
                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (!la2.IsSame(config.TemperatureAlarmList[1]))
                            {
                                return false;
                            }
                        }
                    }
                }

                // When LogDay is positive, only LogDay is compared and Interval is not checked.
                // Otherwise Interval must match.
                if (config.LogDay > 0)
                {
                    if (lastConfig.LogDay != config.LogDay)
                    {
                        return false;
                    }
                }
                else if (lastConfig.Interval != config.Interval)
                {
                    return false;
                }


                if (lastConfig.DelayTime != config.DelayTime)
                {
                    return false;
                }

                if (lastConfig.Timezone[0] != config.Timezone[0] || lastConfig.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }

                if (lastConfig.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                // The same 5000-unit tolerance on the device clock applies here as in the 104-byte
                // setter.
                if (Math.Abs(lastConfig.DeviceDateTime - config.DeviceDateTime) > 5 * 1000)
                {
                    return false;
                }
                if (lastConfig.TimeFormat != config.TimeFormat)
                {
                    return false;
                }
                if (lastConfig.ChartSet != config.ChartSet)
                {
                    return false;
                }
                if (lastConfig.FileType != config.FileType)
                {
                    return false;
                }
                if (lastConfig.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }

                if (lastConfig.StartTime != config.StartTime)
                {
                    return false;
                }
                if (config.LCD > -1 && lastConfig.LCD != config.LCD)
                {
                    return false;
                }
                // The read-back text is decoded with the encoding chosen by its language, so
                // truncated or unencodable characters make this comparison fail.
                if (lastConfig.Description != config.Description)
                {
                    return false;
                }

                // DST, RepeateStart, PdfTempStop, the language and the password are written but
                // not compared before this returns true.
                return true;
            }
            catch (Exception ex)
            {
                // Any exception, including overflow in the numeric conversions, is logged with the
                // method name and turned into false.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_U04_v4 => " + ex.Message);
                return false;
            }
        }

    }
}
