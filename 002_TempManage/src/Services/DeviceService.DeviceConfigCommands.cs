/*
 * Builds and parses the raw configuration sectors of two USB data loggers. SetDeviceConfig_U02A_N
 * reads the 304-byte sector at 0x3F000 with command 0xEC and overwrites the fields it manages from
 * a DeviceConfig. It writes the whole buffer back with command 0xCE, then reads the configuration
 * again through GetDeviceConfig and returns true only if the compared fields match.
 * GetDeviceConfig_VELTEVEX801 reads 336 bytes at 0x80000, decodes them into a new DeviceConfig and
 * keeps a clone in _DeviceConfig. Both methods first require _Device to be of their own device
 * type, talk through the shared USBManager instance, and turn any exception into a logged false or
 * null.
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
    /// DeviceService - Device configuration commands
    /// 设备配置命令：设置和读取设备采集配置
    /// </summary>
    public partial class DeviceService
    {
        #region 设备配置

        /// <summary>
        /// 设置设备采集配置
        /// </summary>
        /// <param name="config">配置对象</param>
        /// <returns>设置是否成功</returns>
        private bool SetDeviceConfig_U02A_N(DeviceConfig config)
        {
            // 设备未连接则返回错误
            if (_Device == null || _Device.DType != DeviceType.TempU02A_N)
            {
                // A missing device or a device of another type fails here, before any USB traffic.
                return false;
            }

            // Reads the sector, patches fields in place, writes it back and verifies by reading it
            // again, in that order. Any step that fails or throws gives false, so a true result
            // means the write succeeded and the compared fields matched.
            try
            {
                // 读取配置扇区
                byte[] buf = new byte[304];
                // The sector is read first, so bytes this method never assigns (6-7, 30-33, 38,
                // 40-63, 104-127 and 248-271) are written back with the values the device already
                // holds.
                bool ret = USBManager.GetInstance().Read(0xEC, 0x3F000, ref buf);
                if (!ret)
                {
                    return false;
                }

                // Temporary holder for the four bytes of the measurement interval.
                byte[] buf1 = null;

                // 设置参数数组
                // 0-3 标识 
                buf[0] = 0x5A;
                buf[1] = 0xA5;
                buf[2] = 0x01;
                // Only TemperatureUnit 1 sets 0x01; any other value, not just 0, leaves 0x00.
                buf[3] = 0x00; // 摄氏温标
                if (config.TemperatureUnit == 1)
                {
                    buf[3] = 0x01; // 华氏温标
                }
                buf[4] = 0x00;//立即启动
                // A StartTime of zero or less means immediate start, and bytes 14-19 then stay
                // zero.
                if (config.StartTime > 0)
                {
                    buf[4] = 0x01;// 定时启动
                }
                buf[5] = 0x00; // 按键启停无效
                // The button flag is a plain 0x00/0x01 byte, unlike the alarm flags further down,
                // which use 0x1A.
                if (config.IsButtonStop)
                {
                    buf[5] = 0x01; // 按键启停有效
                }

                // 8-11 测量间隔
                buf1 = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                // BitConverter.GetBytes follows machine byte order, which is low byte first on the
                // usual platforms; for example, Interval 60 gives 3C 00 00 00. Convert.ToUInt32
                // throws on a negative Interval, and the catch turns that into false.
                buf[8] = buf1[0]; // 低位在前
                buf[9] = buf1[1];
                buf[10] = buf1[2];
                buf[11] = buf1[3];

                // 12-13 延时间隔
                ushort delayTime = Convert.ToUInt16(config.DelayTime / 60);
                // DelayTime is stored divided by 60 with integer division, so 150 becomes 2 and is
                // written as 02 00. The VELTEVEX801 reader below multiplies this field by 60, so
                // that value would read back as 120.
                buf[12] = (byte)delayTime;
                buf[13] = (byte)(delayTime >> 8);

                // 14-19 启动时间
                buf[14] = 0x00;
                buf[15] = 0x00;
                buf[16] = 0x00;
                buf[17] = 0x00;
                buf[18] = 0x00;
                buf[19] = 0x00;
                if (config.StartTime > 0)
                {
                    // The start time is stored as six single bytes, with the year as an offset
                    // from 1980. The byte cast keeps only the low 8 bits, so only years 1980
                    // through 2235 are represented.
                    DateTime dt1 = DateTimeUtil.GetDateTime(config.StartTime);
                    buf[14] = (byte)(dt1.Year - 1980); // 年
                    buf[15] = (byte)dt1.Month; // 月
                    buf[16] = (byte)dt1.Day; // 日
                    buf[17] = (byte)dt1.Hour; // 小时
                    buf[18] = (byte)dt1.Minute; // 分
                    buf[19] = (byte)dt1.Second; // 秒
                }

                // 20-23 时区
                int iTimeZone1 = config.Timezone[0];
                // Hours are stored as an 8-bit two's complement value: -5 becomes 256 - 5 = 251
                // (0xFB), and +8 stays 8. A zero offset takes the else branch, and 256 cast to
                // byte in the default unchecked context gives 0.
                if (iTimeZone1 > 0)
                {
                    buf[20] = (byte)iTimeZone1;
                }
                else
                {
                    buf[20] = (byte)(256 + iTimeZone1);
                }
                // Minutes are cast directly with no range check; the VELTEVEX801 reader below maps
                // anything over 60 to 0.
                buf[21] = (byte)config.Timezone[1]; // 分钟
                buf[22] = 0x00;
                // Only DST value 1 sets the flag; every other value writes 0x00.
                if (config.DST == 1)
                {
                    buf[22] = 0x01; // 时令(固定)
                }
                buf[23] = 0x00; // 关闭
                // TimeFormat 1 maps to 0x1A, 2 maps to 0x01, and anything else leaves 0x00. This
                // is the inverse of the decoding in GetDeviceConfig_VELTEVEX801.
                if (config.TimeFormat == 1)
                {
                    buf[23] = 0x1A; // 24小时制
                }
                if (config.TimeFormat == 2)
                {
                    buf[23] = 0x01; // 12小时制
                }

                // 24-29 设备时间
                buf[24] = 0x00;
                buf[25] = 0x00;
                buf[26] = 0x00;
                buf[27] = 0x00;
                buf[28] = 0x00;
                buf[29] = 0x00;
                // The device clock uses the same six-byte, 1980-based layout as the start time,
                // and a DeviceDateTime of zero or less leaves all six bytes zero.
                if (config.DeviceDateTime > 0)
                {
                    DateTime dt1 = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    buf[24] = (byte)(dt1.Year - 1980); // 年
                    buf[25] = (byte)dt1.Month; // 月
                    buf[26] = (byte)dt1.Day; // 日
                    buf[27] = (byte)dt1.Hour; // 小时
                    buf[28] = (byte)dt1.Minute; // 分
                    buf[29] = (byte)dt1.Second; // 秒
                }

                // 34-36 预留
                buf[34] = 0x00;
                buf[35] = 0x00;
                buf[36] = 0x00;

                // Byte 37 selects the export file type. FileType values other than 1 or 2 write
                // 0x00.
                buf[37] = 0x00; // 默认无，PDF和EXCEL文件自动导出
                if (config.FileType == 1)
                {
                    buf[37] = 0x01; // PDF
                }
                else if (config.FileType == 2)
                {
                    buf[37] = 0x02; // EXCEL
                }

                // 39 停止后自动导出 PDF 文件
                buf[39] = 0x00;
                // Only PdfTempStop 1 sets byte 39; any other value clears it.
                if (config.PdfTempStop == 1)
                {
                    buf[39] = 0x01; // 当前值，统计数据停止后自动导出 PDF 文件
                }

                // 64-79 室温报警1
                int index_64 = 64;
                {
                    // Each 16-byte alarm block is cleared only at offsets 0-5 and 8-13. Offsets 6,
                    // 7, 14 and 15 keep the values read from the device unless an enabled alarm
                    // below overwrites the whole half.
                    for (int i = 0; i < 6; i++)
                    {
                        buf[index_64 + i] = 0x00; // 预留
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        buf[index_64 + 8 + i] = 0x00; // 预留
                    }

                    // 80-95 室温报警2
                    int index_80 = 80;
                    for (int i = 0; i < 6; i++)
                    {
                        buf[index_80 + i] = 0x00; // 预留
                    }
                    for (int i = 0; i < 6; i++)
                    {
                        buf[index_80 + 8 + i] = 0x00; // 预留
                    }

                    // A null or empty alarm list leaves both blocks cleared. Entry 0 goes to the
                    // block at 64, entry 1 to the block at 80, and any further entries are
                    // ignored.
                    if (config.TemperatureAlarmList != null)
                    {
                        if (config.TemperatureAlarmList.Count > 0)
                        {
                            AlarmSetting alarm = config.TemperatureAlarmList[0];

                            // The low half of a block is laid out as: offset 0 is the enable flag,
                            // 1 is the single/repeat flag, 2-3 is the limit in tenths, low byte
                            // first, and 4-7 is the delay, low byte first. A disabled half keeps
                            // the cleared bytes.
                            if (alarm.L_Enable)
                            {
                                buf[index_64 + 0] = 0x1A; // 低温报警是否启用
                                buf[index_64 + 1] = (alarm.L_AlarmType == 1) ? (byte)0x1A : (byte)0x00; // 单次报警：0X1A，0X00：重复报警 
                                // The limit is scaled by 10 and stored as a signed 16-bit value:
                                // -5.7 becomes -57, written as C7 FF. Convert.ToInt16 rounds to
                                // the nearest integer and throws beyond the Int16 range, which
                                // ends in false through the catch.
                                short templ1 = Convert.ToInt16(alarm.L * 10);
                                buf[index_64 + 2] = (byte)templ1;
                                buf[index_64 + 3] = (byte)(templ1 >> 8);
                                // The delay is cast to int and split with shifts, so the byte
                                // order is low first on any platform; 600 becomes 58 02 00 00.
                                int delaytime = (int)alarm.L_DelayTime;
                                buf[index_64 + 4] = (byte)delaytime;
                                buf[index_64 + 5] = (byte)(delaytime >> 8);
                                buf[index_64 + 6] = (byte)(delaytime >> 16);
                                buf[index_64 + 7] = (byte)(delaytime >> 24);
                            }

                            // The high half uses the same layout as the low half, shifted by 8
                            // bytes (offsets 8-15).
                            if (alarm.H_Enable)
                            {
                                buf[index_64 + 8] = 0x1A; // 高温报警是否启用
                                buf[index_64 + 9] = (alarm.H_AlarmType == 1) ? (byte)0x1A : (byte)0x00; // 单次报警：0X1A，0X00：重复报警          
                                short temph1 = Convert.ToInt16(alarm.H * 10);
                                buf[index_64 + 10] = (byte)temph1;
                                buf[index_64 + 11] = (byte)(temph1 >> 8);
                                int delaytime = (int)alarm.H_DelayTime;
                                buf[index_64 + 12] = (byte)delaytime;
                                buf[index_64 + 13] = (byte)(delaytime >> 8);
                                buf[index_64 + 14] = (byte)(delaytime >> 16);
                                buf[index_64 + 15] = (byte)(delaytime >> 24);
                            }
                        }

                        // The second list entry is encoded exactly as the first, into the block
                        // starting at 80.
                        if (config.TemperatureAlarmList.Count > 1)
                        {
                            AlarmSetting alarm = config.TemperatureAlarmList[1];

                            if (alarm.L_Enable)
                            {
                                buf[index_80 + 0] = 0x1A; // 低温报警是否启用
                                buf[index_80 + 1] = (alarm.L_AlarmType == 1) ? (byte)0x1A : (byte)0x00; // 单次报警：0X1A，0X00：重复报警 
                                short templ1 = Convert.ToInt16(alarm.L * 10);
                                buf[index_80 + 2] = (byte)templ1;
                                buf[index_80 + 3] = (byte)(templ1 >> 8);
                                int delaytime = (int)alarm.L_DelayTime;
                                buf[index_80 + 4] = (byte)delaytime;
                                buf[index_80 + 5] = (byte)(delaytime >> 8);
                                buf[index_80 + 6] = (byte)(delaytime >> 16);
                                buf[index_80 + 7] = (byte)(delaytime >> 24);
                            }

                            if (alarm.H_Enable)
                            {
                                buf[index_80 + 8] = 0x1A; // 高温报警是否启用
                                buf[index_80 + 9] = (alarm.H_AlarmType == 1) ? (byte)0x1A : (byte)0x00; // 单次报警：0X1A，0X00：重复报警          
                                short temph1 = Convert.ToInt16(alarm.H * 10);
                                buf[index_80 + 10] = (byte)temph1;
                                buf[index_80 + 11] = (byte)(temph1 >> 8);
                                int delaytime = (int)alarm.H_DelayTime;
                                buf[index_80 + 12] = (byte)delaytime;
                                buf[index_80 + 13] = (byte)(delaytime >> 8);
                                buf[index_80 + 14] = (byte)(delaytime >> 16);
                                buf[index_80 + 15] = (byte)(delaytime >> 24);
                            }
                        }
                    }

                    // 272-303 预留
                    {
                        // Bytes 272-303 are two more 16-byte blocks, cleared with the same offset
                        // pattern (0-5 and 8-13 of each). Nothing in this method writes values
                        // into them.
                        int index = 272;
                        for (int i = 0; i < 6; i++)
                        {
                            buf[index + i] = 0x00; // 预留
                        }
                        for (int i = 0; i < 6; i++)
                        {
                            buf[index + 8 + i] = 0x00; // 预留
                        }
                        int index_96 = 288;
                        for (int i = 0; i < 6; i++)
                        {
                            buf[index_96 + i] = 0x00; // 预留
                        }
                        for (int i = 0; i < 6; i++)
                        {
                            buf[index_96 + 8 + i] = 0x00; // 预留
                        }
                    }

                    {
                        // 96-97 数据有效时间间隔，单位：天，范围：0-1095，为0时表示不监控  
                        buf[96] = 0x00;
                        buf[97] = 0x00;
                        // LogDay of zero or less keeps 0, which the field's comment defines as no
                        // monitoring. Convert.ToInt16 throws above 32767, and 365 is written as 6D
                        // 01.
                        if (config.LogDay > 0)
                        {
                            short logday1 = Convert.ToInt16(config.LogDay);
                            buf[96] = (byte)logday1;
                            buf[97] = (byte)(logday1 >> 8);
                        }

                        // 98-103 PDF加密
                        for (int i = 0; i < 6; i++)
                        {
                            // The password bytes are cleared first, so a blank password, or one
                            // that is not exactly six characters, leaves bytes 98-103 all zero.
                            buf[98 + i] = 0x00;
                        }
                        if (!string.IsNullOrWhiteSpace(config.PDFPassword) && config.PDFPassword.Length == 6)
                        {
                            // ASCII encoding yields one byte per character and replaces characters
                            // outside ASCII with '?', so a six-character password always fills
                            // exactly bytes 98-103.
                            byte[] array11 = System.Text.Encoding.ASCII.GetBytes(config.PDFPassword);
                            for (int i = 0; i < 6; i++)
                            {
                                if (i < array11.Length)
                                {
                                    buf[98 + i] = array11[i];
                                }
                                else
                                {
                                    buf[98 + i] = 0x00;
                                }
                            }
                        }

                        // 128-247 设备描述
                        byte[] arrayDesc = null;
                        // The description encoding follows PDFLanguage: zh-CN uses
                        // Encoding.Default, ja uses Shift-JIS, and everything else uses ASCII. A
                        // null Description makes GetBytes throw, which the catch turns into false.
                        if (config.PDFLanguage == "zh-CN")
                        {
                            arrayDesc = Encoding.Default.GetBytes(config.Description);
                        }
                        else if (config.PDFLanguage == "ja")
                        {
                            arrayDesc = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                        }
                        else
                        {
                            arrayDesc = Encoding.ASCII.GetBytes(config.Description);
                        }
                        if (arrayDesc != null)
                        {
                            // Encoded descriptions longer than 120 bytes are cut to 120 bytes,
                            // which can split a multi-byte character.
                            if (arrayDesc.Length > 120)
                            {
                                Array.Resize(ref arrayDesc, 120);
                            }
                            // The text is copied starting at byte 128, and a single zero byte is
                            // written right after it as a terminator.
                            arrayDesc.CopyTo(buf, 128);

                            byte[] array14 = new byte[1];
                            array14.CopyTo(buf, 128 + arrayDesc.Length);
                        }
                        // The bytes after the terminator are zeroed, so no text from an earlier,
                        // longer description survives in the sector.
                        int num9 = 120 - arrayDesc.Length;
                        if (num9 > 0)
                        {
                            for (int i = 0; i < num9; i++)
                            {
                                buf[128 + arrayDesc.Length + 1 + i] = 0x00;
                            }
                        }
                    }
                }

                // 写入配置数据
                bool bl1 = USBManager.GetInstance().Write(0xCE, 0x3F000, buf);
                if (!bl1)
                {
                    return false;
                }

                // 验证配置是否设置成功
                DeviceConfig dc1 = GetDeviceConfig();
                if (dc1.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }
                // Each alarm entry is compared with IsSame only when both the read-back list and
                // the supplied list have that index. A null read-back list skips the alarm check
                // entirely.
                if (dc1.TemperatureAlarmList != null)
                {
                    if (dc1.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting alarm = dc1.TemperatureAlarmList[0];

                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 0)
                        {
                            if (!alarm.IsSame(config.TemperatureAlarmList[0]))
                            {
                                return false;
                            }
                        }
                    }

                    if (dc1.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting alarm = dc1.TemperatureAlarmList[1];

                        if (config.TemperatureAlarmList != null && config.TemperatureAlarmList.Count > 1)
                        {
                            if (!alarm.IsSame(config.TemperatureAlarmList[1]))
                            {
                                return false;
                            }
                        }
                    }
                }
                // The remaining checks compare fields one by one, and the first mismatch returns
                // false.
                if (dc1.LogDay != config.LogDay)
                {
                    return false;
                }
                if (dc1.Interval != config.Interval)
                {
                    return false;
                }
                if (dc1.DelayTime != config.DelayTime)
                {
                    return false;
                }
                if ((dc1.Timezone[0] != config.Timezone[0]) || (dc1.Timezone[1] != config.Timezone[1]))
                {
                    return false;
                }
                if (dc1.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                if (dc1.PdfTempStop != config.PdfTempStop)
                {
                    return false;
                }
                // The device clock has already moved by the time it is read back, so a difference
                // of up to 5000 timestamp units is accepted.
                if (Math.Abs(dc1.DeviceDateTime - config.DeviceDateTime) > 5000)
                {
                    // 设置时有误差
                    return false;
                }
                if (dc1.TimeFormat != config.TimeFormat)
                {
                    return false;
                }

                // FileType, DST and PDFPassword are written above but are not among the compared
                // fields.
                if (dc1.StartTime != config.StartTime)
                {
                    return false;
                }
                if (dc1.Description != config.Description)
                {
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                // USB errors, conversion overflows and encoding failures all end here. The method
                // name is logged along with the message.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " SetDeviceConfig_U02A_N => " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// 获取设备配置
        /// </summary>
        /// <returns>配置对象</returns>
        private DeviceConfig GetDeviceConfig_VELTEVEX801()
        {
            // 设备未连接则返回错误
            if (_Device == null ||
                _Device.DType != DeviceType.VELTEVEX801_L40)
            {
                // Null means the device is not connected or is not a VELTEVEX801_L40.
                return null;
            }

            try
            {
                byte[] buf = null;

                // 读取配置区(0x80000)
                buf = new byte[336];
                // 524288 is 0x80000, and the 336 bytes cover every field decoded below, up to the
                // second probe alarm block ending at byte 335.
                bool ret = USBManager.GetInstance().Read(0xEC, 524288, ref buf);
                if (!ret)
                {
                    return null;
                }

                // Fields that are not assigned below keep whatever the DeviceConfig constructor
                // sets for this device.
                DeviceConfig config_1 = new DeviceConfig(_Device);

                // 3-3 温标
                if (buf[3] == 0x01)
                {
                    // Only 0x01 changes TemperatureUnit; any other byte leaves the constructor's
                    // value.
                    config_1.TemperatureUnit = 1; // 华氏
                }

                // StartTime is always set to -1; bytes 4 and 14-19 are not read.
                config_1.StartTime = -1; // 立即启动

                // 5-5 启停
                config_1.IsButtonStop = false; // 按键启停无效
                if (buf[5] == 0x01)
                {
                    config_1.IsButtonStop = true; // 按键启停
                }

                // 6-6 重复启动
                config_1.RepeateStart = 0; // 允许
                // The byte value 0x00 maps to RepeateStart 1, and any other byte maps to 0.
                if (buf[6] == 0x00)
                {
                    config_1.RepeateStart = 1; // 不允许
                }

                // 8-11 测量间隔
                config_1.Interval = Convert.ToInt32(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, 8, 4), 0));

                // 12-13 延时间隔
                config_1.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(buf, 12, 2), 0)) * 60;

                // 20-23 时区
                int timezone1 = 0;
                // This reverses the two's complement hour byte: 0xFB gives (256 - 251) * -1 = -5,
                // 0x00 gives 0 and 0x08 gives 8. Bytes from 0x0D to 0xF3 fall through every branch
                // and leave 0.
                if (buf[20] == 0)
                {
                    timezone1 = 0;
                }
                else if (buf[20] >= 0xF4)
                {
                    timezone1 = (256 - buf[20]) * (-1);
                }
                else if (buf[20] <= 0x0C)
                {
                    timezone1 = buf[20];
                }
                config_1.Timezone[0] = timezone1;
                // A byte cannot be negative, so only values above 60 are reset to 0 here.
                int timezone2 = Convert.ToInt32(buf[21]);
                if (timezone2 < 0 || timezone2 > 60)
                {
                    timezone2 = 0;
                }
                config_1.Timezone[1] = timezone2;

                // 22-22 TM中固定为0
                config_1.DST = 0;// OFF

                // 23-23 时间格式
                config_1.TimeFormat = 0; // 关闭
                // 0x1A maps to 1 and 0x01 maps to 2; any other byte leaves TimeFormat at 0.
                if (buf[23] == 0x1A)
                {
                    config_1.TimeFormat = 1; // 24小时制
                }
                else if (buf[23] == 0x01)
                {
                    config_1.TimeFormat = 2; // 12小时制
                }

                // 24-29 设备时间（当设备开机未连接电脑时将获取不到）
                try
                {
                    // The six bytes are joined into a text date and parsed with
                    // Convert.ToDateTime, which uses the current culture. An invalid value such as
                    // month 0 throws, the inner catch swallows it, and DeviceDateTime keeps its
                    // previous value.
                    string year1 = Convert.ToString(buf[24] + 1980); // 年
                    string month1 = Convert.ToString(buf[25]); // 月
                    string day1 = Convert.ToString(buf[26]); // 日
                    string hour1 = Convert.ToString(buf[27]); // 小时
                    string minute1 = Convert.ToString(buf[28]);// 分
                    string second1 = Convert.ToString(buf[29]); // 秒
                    config_1.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year1 + "/" + month1 + "/" + day1 + " " + hour1 + ":" + minute1 + ":" + second1));
                }
                catch (Exception)
                {
                }

                // 37-37 文件类型
                config_1.FileType = 0; // 1:PDF 2 EXCEL
                // Byte values other than 0x01 and 0x02 leave FileType at 0.
                if (buf[37] == 0x01)
                {
                    config_1.FileType = 1; // 1:PDF 2 EXCEL
                }
                else if (buf[37] == 0x02)
                {
                    config_1.FileType = 2; // 1:PDF 2 EXCEL
                }

                config_1.PdfTempStop = 0;
                // Only 0x01 sets PdfTempStop; any other byte gives 0.
                if (buf[39] == 0x01)
                {
                    config_1.PdfTempStop = 1; // 1: 当前值，统计数据停止后自动导出PDF文件
                }

                // The two temperature alarm blocks at 64 and 80 are always decoded in full,
                // whether or not their enable flags are set.
                int start_index = 64;
                {
                    // 64-79 室温报警1
                    AlarmSetting alarm1 = new AlarmSetting();
                    alarm1.L_Enable = (buf[start_index + 0] == 0x1A);
                    alarm1.L_AlarmType = (buf[start_index + 1] == 0x1A) ? 1 : 0;
                    // Two bytes form an unsigned value, high byte times 256 plus low byte, and
                    // values over 32767 are shifted down by 65536 to restore the sign. For
                    // example, C7 FF gives 65479, which becomes -57 and then -5.7; F4 01 gives
                    // 500, which becomes 50.0.
                    double templ1 = (buf[start_index + 3] * (256) + buf[start_index + 2]); // C7 FF
                    if (templ1 > 32767) // 负数
                    {
                        templ1 = (templ1 - 65536) / 10;
                    }
                    else // 正数
                    {
                        templ1 = templ1 / 10;
                    }
                    alarm1.L = templ1;

                    // The low-alarm delay is four bytes read in machine byte order, then widened
                    // to long.
                    alarm1.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index + 4, 4), 0));

                    alarm1.H_Enable = (buf[start_index + 8] == 0x1A);
                    alarm1.H_AlarmType = (buf[start_index + 9] == 0x1A) ? 1 : 0;
                    double temph = (buf[start_index + 11] * 256 + buf[start_index + 10]);
                    if (temph > 32767)
                    {
                        temph = (temph - 65536) / 10;
                    }
                    else
                    {
                        temph = temph / 10;
                    }
                    alarm1.H = temph;

                    alarm1.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index + 12, 4), 0));

                    // 80-95 室温报警2
                    int start_index_alarm2 = start_index + 16;
                    AlarmSetting alarm2 = new AlarmSetting();
                    alarm2.L_Enable = (buf[start_index_alarm2 + 0] == 0x1A);
                    alarm2.L_AlarmType = (buf[start_index_alarm2 + 1] == 0x1A) ? 1 : 0;
                    templ1 = (buf[start_index_alarm2 + 3] * (256) + buf[start_index_alarm2 + 2]); // C7 FF
                    if (templ1 > 32767) // 负数
                    {
                        templ1 = (templ1 - 65536) / 10;
                    }
                    else // 正数
                    {
                        templ1 = templ1 / 10;
                    }
                    alarm2.L = templ1;

                    alarm2.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_alarm2 + 4, 4), 0));

                    alarm2.H_Enable = (buf[start_index_alarm2 + 8] == 0x1A);
                    alarm2.H_AlarmType = (buf[start_index_alarm2 + 9] == 0x1A) ? 1 : 0;
                    temph = (buf[start_index_alarm2 + 11] * 256 + buf[start_index_alarm2 + 10]);
                    if (temph > 32767)
                    {
                        temph = (temph - 65536) / 10;
                    }
                    else
                    {
                        temph = temph / 10;
                    }
                    alarm2.H = temph;

                    alarm2.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_alarm2 + 12, 4), 0));

                    // The list always holds exactly two entries, even when both alarms are
                    // disabled.
                    config_1.TemperatureAlarmList = new List<AlarmSetting>();
                    config_1.TemperatureAlarmList.Add(alarm1);
                    config_1.TemperatureAlarmList.Add(alarm2);
                }

                int start_index_272 = 272;
                {
                    // 272-287 湿度报警1
                    AlarmSetting alarm1 = new AlarmSetting();
                    alarm1.L_Enable = (buf[start_index_272 + 0] == 0x1A);
                    // Unlike the temperature blocks, these humidity blocks read their type, limit
                    // and delay only when the enable byte is 0x1A. Otherwise those members keep
                    // the defaults of a new AlarmSetting.
                    if (alarm1.L_Enable)
                    {
                        alarm1.L_AlarmType = (buf[start_index_272 + 1] == 0x1A) ? 1 : 0;
                        double limitLow = (buf[start_index_272 + 3] * (256) + buf[start_index_272 + 2]);
                        if (limitLow > 32767) // 负数
                        {
                            limitLow = (limitLow - 65536) / 10;
                        }
                        else // 正数
                        {
                            limitLow = limitLow / 10;
                        }
                        alarm1.L = limitLow;

                        alarm1.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_272 + 4, 4), 0));
                    }

                    alarm1.H_Enable = (buf[start_index_272 + 8] == 0x1A);
                    // The high half is likewise decoded only when its own enable flag is set,
                    // independently of the low half.
                    if (alarm1.H_Enable)
                    {
                        alarm1.H_AlarmType = (buf[start_index_272 + 9] == 0x1A) ? 1 : 0;
                        double limitHigh = (buf[start_index_272 + 11] * 256 + buf[start_index_272 + 10]);
                        if (limitHigh > 32767)
                        {
                            limitHigh = (limitHigh - 65536) / 10;
                        }
                        else
                        {
                            limitHigh = limitHigh / 10;
                        }
                        alarm1.H = limitHigh;

                        alarm1.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_272 + 12, 4), 0));
                    }

                    // 288-303 湿度报警2
                    int start_index_alarm2 = start_index_272 + 16;
                    AlarmSetting alarm2 = new AlarmSetting();
                    alarm2.L_Enable = (buf[start_index_alarm2 + 0] == 0x1A);
                    // The second humidity block at 288 follows the same enable-gated decoding.
                    if (alarm2.L_Enable)
                    {
                        alarm2.L_AlarmType = (buf[start_index_alarm2 + 1] == 0x1A) ? 1 : 0;
                        double limitLow = (buf[start_index_alarm2 + 3] * (256) + buf[start_index_alarm2 + 2]);
                        if (limitLow > 32767) // 负数
                        {
                            limitLow = (limitLow - 65536) / 10;
                        }
                        else // 正数
                        {
                            limitLow = limitLow / 10;
                        }
                        alarm2.L = limitLow;
                        alarm2.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_alarm2 + 4, 4), 0));
                    }
                    alarm2.H_Enable = (buf[start_index_alarm2 + 8] == 0x1A);
                    if (alarm2.H_Enable)
                    {
                        alarm2.H_AlarmType = (buf[start_index_alarm2 + 9] == 0x1A) ? 1 : 0;
                        double limitHigh = (buf[start_index_alarm2 + 11] * 256 + buf[start_index_alarm2 + 10]);
                        if (limitHigh > 32767)
                        {
                            limitHigh = (limitHigh - 65536) / 10;
                        }
                        else
                        {
                            limitHigh = limitHigh / 10;
                        }
                        alarm2.H = limitHigh;

                        alarm2.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_alarm2 + 12, 4), 0));
                    }

                    // HumidityAlarmList always gets two entries, enabled or not.
                    config_1.HumidityAlarmList = new List<AlarmSetting>();
                    config_1.HumidityAlarmList.Add(alarm1);
                    config_1.HumidityAlarmList.Add(alarm2);
                }

                int start_index_304 = 304;
                {
                    // 304-319 探头一报警1
                    AlarmSetting alarm1 = new AlarmSetting();
                    // The probe alarm blocks at 304 and 320 are decoded in full like the
                    // temperature blocks, using the same sign and tenths conversion.
                    alarm1.L_Enable = (buf[start_index_304 + 0] == 0x1A);
                    alarm1.L_AlarmType = (buf[start_index_304 + 1] == 0x1A) ? 1 : 0;
                    double probel1 = (buf[start_index_304 + 3] * (256) + buf[start_index_304 + 2]); // C7 FF
                    if (probel1 > 32767) // 负数
                    {
                        probel1 = (probel1 - 65536) / 10;
                    }
                    else // 正数
                    {
                        probel1 = probel1 / 10;
                    }
                    alarm1.L = probel1;

                    alarm1.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_304 + 4, 4), 0));

                    alarm1.H_Enable = (buf[start_index_304 + 8] == 0x1A);
                    alarm1.H_AlarmType = (buf[start_index_304 + 9] == 0x1A) ? 1 : 0;
                    double probeh1 = (buf[start_index_304 + 11] * 256 + buf[start_index_304 + 10]);
                    if (probeh1 > 32767)
                    {
                        probeh1 = (probeh1 - 65536) / 10;
                    }
                    else
                    {
                        probeh1 = probeh1 / 10;
                    }
                    alarm1.H = probeh1;

                    alarm1.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_304 + 12, 4), 0));


                    // 320-335 探头一报警2
                    int start_index_alarm2 = start_index_304 + 16;
                    AlarmSetting alarm2 = new AlarmSetting();
                    alarm2.L_Enable = (buf[start_index_alarm2 + 0] == 0x1A);
                    alarm2.L_AlarmType = (buf[start_index_alarm2 + 1] == 0x1A) ? 1 : 0;
                    probel1 = (buf[start_index_alarm2 + 3] * (256) + buf[start_index_alarm2 + 2]);
                    if (probel1 > 32767) // 负数
                    {
                        probel1 = (probel1 - 65536) / 10;
                    }
                    else // 正数
                    {
                        probel1 = probel1 / 10;
                    }
                    alarm2.L = probel1;
                    alarm2.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_alarm2 + 4, 4), 0));
                    alarm2.H_Enable = (buf[start_index_alarm2 + 8] == 0x1A);
                    alarm2.H_AlarmType = (buf[start_index_alarm2 + 9] == 0x1A) ? 1 : 0;
                    probeh1 = (buf[start_index_alarm2 + 11] * 256 + buf[start_index_alarm2 + 10]);
                    if (probeh1 > 32767)
                    {
                        probeh1 = (probeh1 - 65536) / 10;
                    }
                    else
                    {
                        probeh1 = probeh1 / 10;
                    }
                    alarm2.H = probeh1;
                    alarm2.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(buf, start_index_alarm2 + 12, 4), 0));

                    // The two probe alarms go to TemperatureAlarmList1, which is separate from
                    // TemperatureAlarmList.
                    config_1.TemperatureAlarmList1 = new List<AlarmSetting>();
                    config_1.TemperatureAlarmList1.Add(alarm1);
                    config_1.TemperatureAlarmList1.Add(alarm2);
                }

                // 96-97 数据有效时间间隔，单位：天，范围：0-1095，为0时表示不监控(不删除数据)
                config_1.LogDay = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(buf, 96, 2), 0));

                // 98-103 PDF密码
                config_1.PDFPassword = "";
                // A non-zero first byte decodes all six bytes as ASCII, so any zero bytes inside
                // the field are kept as characters. A zero first byte gives an empty password.
                if (buf[98] != 0x00)
                {
                    config_1.PDFPassword = Encoding.ASCII.GetString(BytesUtil.CloneRange(buf, 98, 6));
                }

                // 115-116 蜂鸣器工作时间
                config_1.BuzzerTime = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(buf, 115, 2), 0));

                // 128-247 记录仪描述信息(数据清除后又开始使用依然会从第一位置开始写入)
                string strDescHex = BytesUtil.ToHexString(BytesUtil.CloneRange(buf, 128, 120)).TrimEnd('0');
                // The hex text has its trailing '0' characters trimmed to drop the zero padding,
                // then one '0' is put back if the length became odd. For example, bytes 41 42 00
                // 00 become "4142", and bytes 41 50 become "415", which is restored to "4150".
                if (strDescHex.Length % 2 != 0)
                {
                    strDescHex = strDescHex + "0";
                }
                // Only zh-CN decodes with Encoding.Default; every other PDFLanguage, ja included,
                // decodes as ASCII. PDFLanguage here is whatever the new DeviceConfig was given by
                // its constructor.
                if (config_1.PDFLanguage == "zh-CN")
                {
                    config_1.Description = Encoding.Default.GetString(BytesUtil.FromHexString(strDescHex));
                }
                else
                {
                    config_1.Description = Encoding.ASCII.GetString(BytesUtil.FromHexString(strDescHex));
                }

                // The clone is stored in the shared _DeviceConfig field, and that stored instance
                // is returned, so the caller and the field hold the same object.
                _DeviceConfig = (DeviceConfig)config_1.Clone();

                return _DeviceConfig;
            }
            catch (Exception ex)
            {
                // Any exception other than the swallowed date parse is logged, and the method then
                // falls through to return null.
                LogHelper.WriteLog(LogFile.Error, this.GetType().ToString() + " GetDeviceConfig_VELTEVEX801 => " + ex.Message);
            }
            return null;
        }

        #endregion
    }
}
