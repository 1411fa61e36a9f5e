/*
 * Translates between a DeviceConfig object and a 304-byte configuration image kept at device
 * address 0x3F000, moved over USB through the USBManager singleton. SetDeviceConfig_U07RT packs
 * every setting into the image, writes it, then reads the device back through GetDeviceConfig and
 * compares field by field. GetDeviceConfig_U02A_N reads the same address, decodes the same byte
 * layout into a new DeviceConfig, and caches a clone of it in _DeviceConfig. Both check _Device
 * and its DType first, catch any exception, log it, and return a failure value (false or null)
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

using System.Windows;
using System.Windows.Controls;

using System.Net.Sockets;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;

using System.Security.Cryptography;
using System.Runtime;
using System.ComponentModel;
using System.Security.Principal;

using TempManage.Model;
using TempManage.Utils;
using TZONE.USBLibrary;

namespace TempManage.Services
{
    public partial class DeviceService : IDisposable
    {
        /// <summary>
        /// Returns true only if the write succeeds and the settings read back match the requested
        /// ones. Multi-byte numbers are packed low byte first, dates as six bytes with the year
        /// stored as an offset from 1980, and alarms as 16-byte blocks.
        /// </summary>
        private bool SetDeviceConfig_U07RT(DeviceConfig config)
        {         
            // Any other device type, or no device, is rejected before anything is sent.
            if (_Device == null || _Device.DType != DeviceType.TempU07TH) { return false; }
            try
            {
                // A new array starts as all zeros, so bytes never assigned below (7, 38, 40 to 63,
                // 104 to 127, 248 to 271) are sent as zero.
                byte[] Config = new byte[304];
                Config[0] = 0x5A;
                Config[1] = 0xA5;
                Config[2] = 0x01;

                // Only unit 1 gives flag 1; every other value is written as 0, and the reader maps
                // anything but 0x01 back to 0.
                if (config.TemperatureUnit == 1)
                {
                    Config[3] = 0x01;
                }
                else
                {
                    Config[3] = 0x00;
                }
                Config[4] = 0x00;
                // The start flag depends only on whether a start timestamp is given; the reader
                // turns flag 0 into StartTime -1.
                if (config.StartTime > 0)
                {
                    Config[4] = 0x01;
                }
                Config[5] = 0x00;
                if (config.IsButtonStop)
                {
                    Config[5] = 0x01;
                }
                // The sense is inverted: RepeateStart 1 writes 0x00, and every other value writes
                // 0x01.
                Config[6] = 0x01;
                if (config.RepeateStart == 1)
                {
                    Config[6] = 0x00;
                }

                // BitConverter uses host byte order for these four bytes, while the other
                // multi-byte fields are split low byte first with explicit shifts.
                byte[] bInterval = BitConverter.GetBytes(Convert.ToUInt32(config.Interval));
                Config[8] = bInterval[0];
                Config[9] = bInterval[1];
                Config[10] = bInterval[2];
                Config[11] = bInterval[3];

                // The delay is stored in whole minutes by integer division, so 150 s becomes 2 and
                // reads back as 120. A negative delay, or one over 65535 minutes, makes Convert
                // throw, and the catch returns false.
                UInt16 iDelayTime = Convert.ToUInt16(config.DelayTime / 60);
                Config[12] = (byte)iDelayTime;
                Config[13] = (byte)(iDelayTime >> 8);

                Config[14] = 0x00;
                Config[15] = 0x00;
                Config[16] = 0x00;
                Config[17] = 0x00;
                Config[18] = 0x00;
                Config[19] = 0x00;
                // Without a start time all six date bytes stay zero. With one, 2024-03-05 08:07:09
                // becomes 44, 3, 5, 8, 7, 9, since 2024 minus 1980 is 44.
                if (config.StartTime > 0)
                {
                    DateTime sd = DateTimeUtil.GetDateTime(config.StartTime);
                    Config[14] = (byte)((sd.Year - 1980));
                    Config[15] = (byte)(sd.Month);
                    Config[16] = (byte)(sd.Day);
                    Config[17] = (byte)(sd.Hour);
                    Config[18] = (byte)(sd.Minute);
                    Config[19] = (byte)(sd.Second);
                }

                // The hour offset is written as a two's-complement byte, so -5 becomes 256 - 5 =
                // 251, which the reader maps back to -5. An offset of 0 goes to the else branch
                // and is cast to byte 0.
                int timezone = config.Timezone[0];
                if (timezone > 0)
                {
                    Config[20] = (byte)timezone;
                }
                else
                {
                    Config[20] = (byte)(256 + timezone);
                }
                // The second Timezone element holds the extra minutes; the reader resets anything
                // above 60 to 0.
                Config[21] = (byte)(config.Timezone[1]);

                Config[22] = 0x00;
                if (config.DST == 1)
                {
                    Config[22] = 0x01;
                }

                Config[23] = 0x00;
                // TimeFormat 1 and 2 map to two different flag bytes; any other value is written
                // as 0x00.
                if (config.TimeFormat == 1)
                {
                    Config[23] = 0x1A;
                }
                else if (config.TimeFormat == 2)
                {
                    Config[23] = 0x01;
                }
                Config[24] = 0x00;
                Config[25] = 0x00;
                Config[26] = 0x00;
                Config[27] = 0x00;
                Config[28] = 0x00;
                Config[29] = 0x00;
                // The device clock is set from DeviceDateTime using the same six-byte layout as
                // the start time.
                if (config.DeviceDateTime > 0)
                {
                    DateTime sd = DateTimeUtil.GetDateTime(config.DeviceDateTime);
                    Config[24] = (byte)((sd.Year - 1980));
                    Config[25] = (byte)(sd.Month);
                    Config[26] = (byte)(sd.Day);
                    Config[27] = (byte)(sd.Hour);
                    Config[28] = (byte)(sd.Minute);
                    Config[29] = (byte)(sd.Second);
                }
                // Calibrations are stored in tenths as signed 16-bit values, rounded by Convert. A
                // value of 1.5 becomes 15 (0x0F, 0x00), and -0.3 becomes -3 (0xFD, 0xFF).
                Int16 t = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.TemperatureCalibration) * 10));
                Config[30] = (byte)(t);
                Config[31] = (byte)(t >> 8);
                Int16 h = Convert.ToInt16(Convert.ToInt32(Convert.ToDouble(config.HumidityCalibration) * 10));
                Config[32] = (byte)(h);
                Config[33] = (byte)(h >> 8);

                Config[34] = 0x00;
                // Zero and negative LCD values leave the byte at 0x00.
                if (config.LCD > 0)
                {
                    Config[34] = (byte)(config.LCD);      //显示屏
                }

                Config[35] = 0x00;   //语言 [zh-CN 62,ja 26,other 0]
                if (config.PDFLanguage == "zh-CN")
                {
                    Config[35] = 0x3E;  
                }
                else if(config.PDFLanguage == "ja")
                {
                    Config[35] = 0x1A;
                }

                // ChartSet 1 maps to flag 0x1A; every other value is written as 0x00.
                Config[36] = 0x00;
                if (config.ChartSet == 1)
                {
                    Config[36] = 0x1A;
                }

                Config[37] = 0x00;   //  0:PDF,1:CSV
                // FileType 0 and any value other than 1 or 2 leave the byte at 0x00.
                if (config.FileType == 1)
                {
                    Config[37] = 0x01;
                }  
                else if (config.FileType == 2)
                {
                    Config[37] = 0x02;
                }

                Config[39] = 0x00;
                if (config.PdfTempStop == 1)
                {
                    Config[39] = 0x01;
                }

                // The two temperature alarm blocks are 16 bytes each, at 64 and 80. In each block,
                // bytes 0 to 7 hold the low side and bytes 8 to 15 the high side: an enable flag,
                // a type flag, the limit in signed tenths, and a 32-bit delay.
                int AlarmTempLOffset = 64;
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmTempLOffset + j] = 0x00;
                }
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmTempLOffset + 8 + j] = 0x00;
                }

                int AlarmTempHOffset = 80;
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmTempHOffset + j] = 0x00;
                }
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmTempHOffset + 8 + j] = 0x00;
                }

                // Only the first two entries of the list are written; a null or empty list leaves
                // both blocks zeroed, so their alarms are disabled.
                if (config.TemperatureAlarmList != null)
                {
                    if (config.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting a = config.TemperatureAlarmList[0];
                        if (a.L_Enable)
                        {
                            Config[AlarmTempLOffset + 0] = 0x1A;
                            Config[AlarmTempLOffset + 1] = a.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            // The limit is scaled to tenths, so -20.5 becomes -205 (0x33, 0xFF). A
                            // limit outside Int16 range after scaling throws and ends the method
                            // with false.
                            Int16 li = Convert.ToInt16(a.L * 10);
                            Config[AlarmTempLOffset + 2] = (byte)(li);
                            Config[AlarmTempLOffset + 3] = (byte)(li >> 8);
                            // The delay is cast to int and written as four bytes, lowest first,
                            // with no unit conversion.
                            int st = (int)a.L_DelayTime;
                            Config[AlarmTempLOffset + 4] = (byte)(st);
                            Config[AlarmTempLOffset + 5] = (byte)(st >> 8);
                            Config[AlarmTempLOffset + 6] = (byte)(st >> 16);
                            Config[AlarmTempLOffset + 7] = (byte)(st >> 24);
                        }
                        if (a.H_Enable)
                        {
                            Config[AlarmTempLOffset + 8 + 0] = 0x1A;
                            Config[AlarmTempLOffset + 8 + 1] = a.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 hi = Convert.ToInt16(a.H * 10);
                            Config[AlarmTempLOffset + 8 + 2] = (byte)(hi);
                            Config[AlarmTempLOffset + 8 + 3] = (byte)(hi >> 8);
                            int st = (int)a.H_DelayTime;
                            Config[AlarmTempLOffset + 8 + 4] = (byte)(st);
                            Config[AlarmTempLOffset + 8 + 5] = (byte)(st >> 8);
                            Config[AlarmTempLOffset + 8 + 6] = (byte)(st >> 16);
                            Config[AlarmTempLOffset + 8 + 7] = (byte)(st >> 24);
                        }
                    }


                    // The second list entry goes to the block at offset 80, using the same layout
                    // as the first.
                    if (config.TemperatureAlarmList.Count > 1)
                    {
                        AlarmSetting a = config.TemperatureAlarmList[1];
                        if (a.L_Enable)
                        {
                            Config[AlarmTempHOffset + 0] = 0x1A;
                            Config[AlarmTempHOffset + 1] = a.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 li = Convert.ToInt16(a.L * 10);
                            Config[AlarmTempHOffset + 2] = (byte)(li);
                            Config[AlarmTempHOffset + 3] = (byte)(li >> 8);
                            int st = (int)a.L_DelayTime;
                            Config[AlarmTempHOffset + 4] = (byte)(st);
                            Config[AlarmTempHOffset + 5] = (byte)(st >> 8);
                            Config[AlarmTempHOffset + 6] = (byte)(st >> 16);
                            Config[AlarmTempHOffset + 7] = (byte)(st >> 24);
                        }
                        if (a.H_Enable)
                        {
                            Config[AlarmTempHOffset + 8 + 0] = 0x1A;
                            Config[AlarmTempHOffset + 8 + 1] = a.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 hi = Convert.ToInt16(a.H * 10);
                            Config[AlarmTempHOffset + 8 + 2] = (byte)(hi);
                            Config[AlarmTempHOffset + 8 + 3] = (byte)(hi >> 8);
                            int st = (int)a.H_DelayTime;
                            Config[AlarmTempHOffset + 8 + 4] = (byte)(st);
                            Config[AlarmTempHOffset + 8 + 5] = (byte)(st >> 8);
                            Config[AlarmTempHOffset + 8 + 6] = (byte)(st >> 16);
                            Config[AlarmTempHOffset + 8 + 7] = (byte)(st >> 24);
                        }
                    }

                }

                //HumidityAlarmList
                int AlarmHumidityLOffset = 272;
                // The humidity blocks sit at 272 and 288 and use the same 16-byte layout; the
                // second ends exactly at the end of the 304-byte image.
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmHumidityLOffset + j] = 0x00;
                }
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmHumidityLOffset + 8 + j] = 0x00;
                }

                int AlarmHumidityHOffset = 288;
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmHumidityHOffset + j] = 0x00;
                }
                for (int j = 0; j < 8; j++)
                {
                    Config[AlarmHumidityHOffset + 8 + j] = 0x00;
                }

                // As with temperature, at most two humidity entries are written, and a null list
                // leaves both blocks at zero.
                if (config.HumidityAlarmList != null)
                {
                    if (config.HumidityAlarmList.Count > 0)
                    {
                        AlarmSetting a = config.HumidityAlarmList[0];
                        if (a.L_Enable)
                        {
                            Config[AlarmHumidityLOffset + 0] = 0x1A;
                            Config[AlarmHumidityLOffset + 1] = a.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 li = Convert.ToInt16(a.L * 10);
                            Config[AlarmHumidityLOffset + 2] = (byte)(li);
                            Config[AlarmHumidityLOffset + 3] = (byte)(li >> 8);
                            int st = (int)a.L_DelayTime;
                            Config[AlarmHumidityLOffset + 4] = (byte)(st);
                            Config[AlarmHumidityLOffset + 5] = (byte)(st >> 8);
                            Config[AlarmHumidityLOffset + 6] = (byte)(st >> 16);
                            Config[AlarmHumidityLOffset + 7] = (byte)(st >> 24);
                        }

                        if (a.H_Enable)
                        {
                            Config[AlarmHumidityLOffset + 8 + 0] = 0x1A;
                            Config[AlarmHumidityLOffset + 8 + 1] = a.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 hi = Convert.ToInt16(a.H * 10);
                            Config[AlarmHumidityLOffset + 8 + 2] = (byte)(hi);
                            Config[AlarmHumidityLOffset + 8 + 3] = (byte)(hi >> 8);
                            int st = (int)a.H_DelayTime;
                            Config[AlarmHumidityLOffset + 8 + 4] = (byte)(st);
                            Config[AlarmHumidityLOffset + 8 + 5] = (byte)(st >> 8);
                            Config[AlarmHumidityLOffset + 8 + 6] = (byte)(st >> 16);
                            Config[AlarmHumidityLOffset + 8 + 7] = (byte)(st >> 24);
                        }
                    }


                    if (config.HumidityAlarmList.Count > 1)
                    {
                        AlarmSetting a = config.HumidityAlarmList[1];
                        if (a.L_Enable)
                        {
                            Config[AlarmHumidityHOffset + 0] = 0x1A;
                            Config[AlarmHumidityHOffset + 1] = a.L_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 li = Convert.ToInt16(a.L * 10);
                            Config[AlarmHumidityHOffset + 2] = (byte)(li);
                            Config[AlarmHumidityHOffset + 3] = (byte)(li >> 8);
                            int st = (int)a.L_DelayTime;
                            Config[AlarmHumidityHOffset + 4] = (byte)(st);
                            Config[AlarmHumidityHOffset + 5] = (byte)(st >> 8);
                            Config[AlarmHumidityHOffset + 6] = (byte)(st >> 16);
                            Config[AlarmHumidityHOffset + 7] = (byte)(st >> 24);
                        }

                        if (a.H_Enable)
                        {
                            Config[AlarmHumidityHOffset + 8 + 0] = 0x1A;
                            Config[AlarmHumidityHOffset + 8 + 1] = a.H_AlarmType == 1 ? (byte)0x1A : (byte)0x00;

                            Int16 hi = Convert.ToInt16(a.H * 10);
                            Config[AlarmHumidityHOffset + 8 + 2] = (byte)(hi);
                            Config[AlarmHumidityHOffset + 8 + 3] = (byte)(hi >> 8);
                            int st = (int)a.H_DelayTime;
                            Config[AlarmHumidityHOffset + 8 + 4] = (byte)(st);
                            Config[AlarmHumidityHOffset + 8 + 5] = (byte)(st >> 8);
                            Config[AlarmHumidityHOffset + 8 + 6] = (byte)(st >> 16);
                            Config[AlarmHumidityHOffset + 8 + 7] = (byte)(st >> 24);
                        }
                    }

                }

                // Zero or negative LogDay values are written as 0; values above 32767 make Convert
                // throw.
                Config[96] = 0x00;
                Config[97] = 0x00;
                if (config.LogDay > 0)
                {
                    Int16 lod = Convert.ToInt16(config.LogDay);
                    Config[96] = (byte)(lod);
                    Config[97] = (byte)(lod >> 8);
                }

                for (int i = 0; i < 6; i++)
                {
                    Config[98 + i] = 0x00;
                }
                // The password is copied only when it has exactly six characters; any other length
                // leaves six zero bytes. ASCII encoding turns non-ASCII characters into '?'.
                if (!string.IsNullOrWhiteSpace(config.PDFPassword) && config.PDFPassword.Length == 6)
                {
                    byte[] bpassword = System.Text.Encoding.ASCII.GetBytes(config.PDFPassword);
                    for (int i = 0; i < 6; i++)
                    {
                        if (i < bpassword.Length)
                        {
                            Config[98 + i] = bpassword[i];
                        }
                        else
                        {
                            Config[98 + i] = 0x00;
                        }
                    }
                }

                // The description's encoding follows PDFLanguage, and GetDeviceConfig_U02A_N uses
                // the same rule to decode it. A null Description makes GetBytes throw, and the
                // catch returns false.
                byte[] description = null;
                if(config.PDFLanguage == "zh-CN")
                {
                    // Encoding.Default is the system default encoding, so the bytes written depend
                    // on the machine running the program.
                    description = System.Text.Encoding.Default.GetBytes(config.Description);
                }
                else if(config.PDFLanguage == "ja")
                {
                    description = Encoding.GetEncoding("shift_jis").GetBytes(config.Description);
                }
                else
                {
                    description = System.Text.Encoding.ASCII.GetBytes(config.Description);
                }

                // Up to 120 bytes are copied to offset 128 and the rest are zero-filled. Longer
                // text is cut at 120 bytes, which can split a multi-byte character.
                if (description != null)
                {
                    for (int i = 0; i < 120; i++)
                    {
                        if (i < description.Length)
                        {
                            Config[128 + i] = description[i];
                        }
                        else
                        {
                            Config[128 + i] = 0x00;
                        }
                    }
                }

                // Written with command byte 0xCE to the same address the reader uses; a failed
                // write returns false without any read-back.
                if (!USBManager.GetInstance().Write(0xCE, 0x3F000, Config))
                {
                    return false;
                }


                // Verification rereads the device through GetDeviceConfig and returns false at the
                // first field that differs from the request.
                var dc = GetDeviceConfig();
                if (dc.TemperatureUnit != config.TemperatureUnit)
                {
                    return false;
                }

                // Only the first entry of each alarm list is compared, and only when both the
                // device and the request have one.
                if (dc.TemperatureAlarmList != null)
                {
                    if (dc.TemperatureAlarmList.Count > 0)
                    {
                        AlarmSetting s = dc.TemperatureAlarmList[0];
                        if (config.TemperatureAlarmList != null)
                        {
                            if (config.TemperatureAlarmList.Count > 0)
                            {
                                if (!s.IsSame(config.TemperatureAlarmList[0]))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                if (dc.HumidityAlarmList != null)
                {
                    if (dc.HumidityAlarmList.Count > 0)
                    {
                        AlarmSetting s = dc.HumidityAlarmList[0];
                        if (config.HumidityAlarmList != null)
                        {
                            if (config.HumidityAlarmList.Count > 0)
                            {
                                if (!s.IsSame(config.HumidityAlarmList[0]))
                                {
                                    return false;
                                }
                            }
                        }
                    }
                }

                if (dc.Interval != config.Interval)
                {
                    return false;
                }
                // Because the delay is stored in minutes, any requested delay that is not a
                // multiple of 60 fails this comparison.
                if (dc.DelayTime != config.DelayTime)
                {
                    return false;
                }
                // Both the hour and minute parts of the offset must survive the round trip; hours
                // outside -12 to 12 decode to 0 and fail here.
                if (dc.Timezone[0] != config.Timezone[0] || dc.Timezone[1] != config.Timezone[1])
                {
                    return false;
                }
                if (dc.IsButtonStop != config.IsButtonStop)
                {
                    return false;
                }
                if (dc.RepeateStart != config.RepeateStart)
                {
                    return false;
                }
                if (dc.PdfTempStop != config.PdfTempStop)
                {
                    return false;
                }

                // The device clock keeps running after the write, so a difference of up to 5000 in
                // DateTimeUtil's timestamp units is accepted.
                if (Math.Abs(dc.DeviceDateTime - config.DeviceDateTime) > 5000)
                {
                    return false;
                }
                if (dc.TimeFormat != config.TimeFormat)
                {
                    return false;
                }
                if (dc.ChartSet != config.ChartSet)
                {
                    return false;
                }
                if (dc.TemperatureCalibration != config.TemperatureCalibration)
                {
                    return false;
                }
                if (dc.HumidityCalibration != config.HumidityCalibration)
                {
                    return false;
                }
                // Start times must match exactly, so a requested StartTime of 0 only passes if the
                // device reports 0 as well.
                if (dc.StartTime != config.StartTime)
                {
                    return false;
                }
                // An LCD value of -1 or below skips this comparison.
                if (config.LCD > -1 && dc.LCD != config.LCD)
                {
                    return false;
                }

                // FileType, PDFLanguage, DST, LogDay and the password are written but not
                // compared, so they do not affect the result.
                if (dc.Description != config.Description)
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Any exception from conversion, encoding or USB access is logged with the method
                // name and reported as false.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " SetDeviceConfig_U07RT => " + ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Returns null on a wrong device type, a failed read or an exception. On success it
        /// returns the same object it stores in _DeviceConfig, so changes made by the caller also
        /// change the cached copy.
        /// </summary>
        private DeviceConfig GetDeviceConfig_U02A_N()
        {
            if (_Device == null || _Device.DType != DeviceType.TempU02A_N) { return null; }
            try
            {
                byte[] Config = null;
                Config = new byte[304];
                // Reads with command byte 0xEC from the address that SetDeviceConfig_U07RT writes
                // to, filling the 304-byte buffer passed by ref.
                if (!USBManager.GetInstance().Read(0xEC, 0x3F000, ref Config))
                {
                    return null;
                }

                DeviceConfig ret = new DeviceConfig(_Device);

                ret.TemperatureUnit = 0;
                if (Config[3] == 0x01)
                {
                    ret.TemperatureUnit = 1;
                }

                //Stat_Flag: 0x00 = FALSE; 0xFF=WILL START; 0x01=TRUE;
                if (Config[4] == 0x00)
                {
                    // StartTime becomes -1 for flag 0x00 and 0 for any other flag; only flag 0x01
                    // goes on to decode a real date below.
                    ret.StartTime = -1;
                }
                else
                {
                    ret.StartTime = 0;
                }

                ret.IsButtonStop = false;
                if (Config[5] == 0x01)
                {
                    ret.IsButtonStop = true;
                }

                ret.Interval = Convert.ToInt32(BitConverter.ToUInt32(BytesUtil.CloneRange(Config, 8, 4), 0));
                // The stored minutes are multiplied back to seconds, so a stored 2 becomes 120.
                ret.DelayTime = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(Config, 12, 2), 0)) * 60;

                try
                {
                    if (Config[4] == 0x01)
                    {
                        // A stored year byte of 0 falls back to 2018. Other parts are not
                        // range-checked, so month 0 makes the date conversion throw, and StartTime
                        // stays 0.
                        string year = Config[14] > 0 ? Convert.ToString(Config[14] + 1980) : "2018";
                        string month = Convert.ToString((int)Config[15]).PadLeft(2, '0');
                        string day = Convert.ToString((int)Config[16]).PadLeft(2, '0');
                        string hour = Convert.ToString((int)Config[17]).PadLeft(2, '0');
                        string min = Convert.ToString((int)Config[18]).PadLeft(2, '0');
                        string second = Convert.ToString((int)Config[19]).PadLeft(2, '0');
                        // The date is built as text like "2024/3/5 8:7:9" and parsed with
                        // Convert.ToDateTime, which uses the current culture. A parse failure is
                        // swallowed by the empty catch.
                        ret.StartTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(Convert.ToInt32(year).ToString() + "/" +
                        Convert.ToInt32(month).ToString() + "/" +
                        Convert.ToInt32(day).ToString() + " " +
                        Convert.ToInt32(hour).ToString() + ":" +
                        Convert.ToInt32(min).ToString() + ":" +
                        Convert.ToInt32(second).ToString()));
                    }
                }
                catch (Exception ex)
                {

                }

                //Local_X
                int timezone = 0;
                // Bytes 244 to 255 are negative offsets and 1 to 12 positive ones; bytes 13 to 243
                // keep timezone at 0. For example, 251 gives -(256 - 251) = -5.
                if (Config[20] == 0)
                {
                    timezone = 0;
                }
                else if (Config[20] >= 244)
                {
                    timezone = (char)(256 - (char)Config[20]) * -1;
                }
                else if (Config[20] <= 12)
                {
                    timezone = (char)Config[20];
                }

                ret.Timezone[0] = timezone;
                int mins;
                // A byte can never be negative, so in practice only values above 60 are reset to
                // 0.
                mins = Convert.ToInt32((Config[21]));
                if (mins < 0 || mins > 60)
                {
                    mins = 0;
                }
                ret.Timezone[1] = mins;

                ret.DST = 0;
                if (Config[22] == 0x01)
                {
                    ret.DST = 1;
                }

                ret.TimeFormat = 0;
                if (Config[23] == 0x1A)
                {
                    ret.TimeFormat = 1;
                }
                else if (Config[23] == 0x01)
                {
                    ret.TimeFormat = 2;
                }

                try
                {
                    string year = Convert.ToString(Config[24] + 1980);
                    string month = Convert.ToString((int)Config[25]);
                    string day = Convert.ToString((int)Config[26]);
                    string hour = Convert.ToString((int)Config[27]);
                    string mi = Convert.ToString((int)Config[28]);
                    string second = Convert.ToString((int)Config[29]);

                    // A stored date of all zeros gives month 0 and day 0, which fails to parse.
                    // DeviceDateTime then keeps whatever value DeviceConfig gives it.
                    ret.DeviceDateTime = DateTimeUtil.GetTimestamp(Convert.ToDateTime(year + "/" + month + "/" + day + " " + hour + ":" + mi + ":" + second));
                }
                catch (Exception ex)
                {

                }

                // The display byte is not decoded here; -1 is the value that the setter's LCD
                // comparison skips.
                ret.LCD = -1;

                // Any byte other than the two known language codes decodes as "en-US", which also
                // chooses ASCII when decoding the description below.
                if (Config[35] == 0x1A)
                {
                    ret.PDFLanguage = "ja";
                }
                else if (Config[35] == 0x3E)
                {
                    ret.PDFLanguage = "zh-CN";
                }
                else
                {
                    ret.PDFLanguage = "en-US";
                }

                //ChartSet
                ret.ChartSet = 0;
                if (Config[36] == 0x1A)
                {
                    ret.ChartSet = 1;
                }


                ret.FileType = 0;   //PDF
                if (Config[37] == 0x01)
                {
                    ret.FileType = 1;//CSV
                }
                else if (Config[37] == 0x02)
                {
                    ret.FileType = 2;
                }


                //PdfTempStop
                ret.PdfTempStop = 0; 
                if (Config[39] == 0x01)
                {
                    ret.PdfTempStop = 1;
                }

                // Each 16-byte block is decoded into one AlarmSetting: L from offset 64 and H from
                // offset 80, and both are always added to the list.
                int AlarmTempLOffset = 64;

                AlarmSetting L = new AlarmSetting();
                L.L_Enable = (Config[AlarmTempLOffset + 0] == 0x1A);
                L.L_AlarmType = (Config[AlarmTempLOffset + 1] == 0x1A) ? 1 : 0; //0x00 = Nomal @x1A = cumulative
                // The two bytes are combined low byte first and read as signed tenths. Bytes 0xFD,
                // 0xFF give 65533, which is above 32767, so 65533 - 65536 = -3, or -0.3.
                double tl = ((Config[AlarmTempLOffset + 3] * 256) + Config[AlarmTempLOffset + 2]);
                if (tl > Int16.MaxValue)
                {
                    tl = (tl - 65536) / 10;
                }
                else
                {
                    tl = tl / 10;
                }

                L.L = tl;
                // The 32-bit delay is read in host byte order and widened to long without any unit
                // conversion.
                L.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(Config, AlarmTempLOffset + 4, 4), 0));
                L.H_Enable = (Config[AlarmTempLOffset + 8 + 0] == 0x1A);
                L.H_AlarmType = (Config[AlarmTempLOffset + 8 + 1] == 0x1A) ? 1 : 0;
                double th = ((Config[AlarmTempLOffset + 8 + 3] * 256) + Config[AlarmTempLOffset + 8 + 2]);
                if (th > Int16.MaxValue)
                {
                    th = (th - 65536) / 10;
                }
                else
                {
                    th = th / 10;
                }
                L.H = th;
                L.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(Config, AlarmTempLOffset + 8 + 4, 4), 0));

                int AlarmTempHOffset = 80;
                AlarmSetting H = new AlarmSetting();
                H.L_Enable = (Config[AlarmTempHOffset + 0] == 0x1A);
                H.L_AlarmType = (Config[AlarmTempHOffset + 1] == 0x1A) ? 1 : 0; //0x00 = Nomal @x1A = cumulative
                tl = ((Config[AlarmTempHOffset + 3] * 256) + Config[AlarmTempHOffset + 2]);
                if (tl > Int16.MaxValue)
                {
                    tl = (tl - 65536) / 10;
                }
                else
                {
                    tl = tl / 10;
                }

                H.L = tl;
                H.L_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(Config, AlarmTempHOffset + 4, 4), 0));
                H.H_Enable = (Config[AlarmTempHOffset + 8 + 0] == 0x1A);
                H.H_AlarmType = (Config[AlarmTempHOffset + 8 + 1] == 0x1A) ? 1 : 0;
                th = ((Config[AlarmTempHOffset + 8 + 3] * 256) + Config[AlarmTempHOffset + 8 + 2]);
                if (th > Int16.MaxValue)
                {
                    th = (th - 65536) / 10;
                }
                else
                {
                    th = th / 10;
                }
                H.H = th;
                H.H_DelayTime = Convert.ToInt64(BitConverter.ToUInt32(BytesUtil.CloneRange(Config, AlarmTempHOffset + 8 + 4, 4), 0));

                // Humidity alarm blocks at 272 and 288 are not decoded, so HumidityAlarmList keeps
                // whatever DeviceConfig gives it.
                ret.TemperatureAlarmList = new List<AlarmSetting>();
                ret.TemperatureAlarmList.Add(L);
                ret.TemperatureAlarmList.Add(H);

                // The two LogDay bytes are read as unsigned, so the result ranges from 0 to 65535.
                ret.LogDay = Convert.ToInt32(BitConverter.ToUInt16(BytesUtil.CloneRange(Config, 96, 2), 0));

                // All six bytes are decoded, zeros included, so an unset password comes back as
                // six NUL characters rather than an empty string.
                ret.PDFPassword = System.Text.Encoding.ASCII.GetString(BytesUtil.CloneRange(Config, 98, 6));

                //Description(120bytes)
                ret.Description = "";
                byte[] des = BytesUtil.CloneRange(Config, 128, 120);
                // The text ends at the first zero byte, or covers all 120 bytes if there is none.
                // A zero in the first byte leaves Description as "".
                int zindex = BytesUtil.IndexOf<byte>(des, 0, 0, des.Length);
                if (zindex < 0)
                {
                    zindex = des.Length;
                }
                if (zindex > 0)
                {
                    // The decoding follows the language byte decoded above, matching the encoding
                    // choice that SetDeviceConfig_U07RT makes when writing.
                    if(ret.PDFLanguage == "zh-CN")
                    {
                        ret.Description = Encoding.Default.GetString(BytesUtil.CloneRange(des, 0, zindex));
                    }
                    else if (ret.PDFLanguage == "ja")
                    {
                        ret.Description = Encoding.GetEncoding("shift_jis").GetString(BytesUtil.CloneRange(des, 0, zindex));
                    }
                    else
                    {
                        ret.Description = System.Text.Encoding.ASCII.GetString(BytesUtil.CloneRange(des, 0, zindex));
                    }
                }

                // A clone is cached, so the local ret is not shared, but the cached clone itself
                // is what the caller receives.
                this._DeviceConfig = (DeviceConfig)ret.Clone();
                return _DeviceConfig;

            }
            catch (Exception ex)
            {
                // Any exception in buffer handling or decoding is logged with the method name and
                // reported as null, without updating _DeviceConfig.
                LogHelper.WriteLog(LogFile.Error, GetType().ToString() + " GetDeviceConfig_U02A_N => " + ex.Message);
                return null;
            }
        }

    }
}
